/*
 * Fills the home screen with promotional text and sends its three buttons to tabs, courses,
 * scores, web pages or the purchase panel. Start writes placeholder text, and refreshView later
 * copies every label, the progress display and button visibility from the ApplicationData
 * singleton. The main button reads welcome_button_type and welcome_button_value, while both cards
 * share processCardAction with their own type and value. Every click first plays a sound and then
 * does nothing more while UserHelper reports that login must be shown.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UtilExtend;
using SimpleJSON;
using Assets.Scripts.Utils;

public class HomePanel : MonoBehaviour
{
	public Button exitAppButton;

	public TabbarNode tabbarNode;
	public Text titleText;
	public Text subTitleText;
	public Text buttonText;
	public GameObject card1Obj;
	public GameObject card2Obj;
	public Text card1TitleText;
	public Text card1DesText;
	public Text card1ButtonText;
	public Text card2TitleText;
	public Text card2DesText;
	public Text card2ButtonText;
	public Text bottomText;
	public ProgressBarView bottomProgressBar;
	public Text bottomProgressText;

	private void Awake ()
	{
		// The exit button stays visible only where the native side reports a navigation bar; it is
		// hidden at wake, before any Start or refresh.
		if (!NativeBridgeHelper.hasNavigationBar ()) {
			exitAppButton.gameObject.SetActive(false);
		}
	}

	// Use this for initialization
	void Start ()
	{
		// Start assigns these five labels, so if refreshView ran before Start, this placeholder
		// text would replace the loaded values.
		titleText.text = "<color=#C3ABFFFF>七天</color>学会尤克里里弹唱";
		subTitleText.text = "让兴趣立即成为<size=48>才华</size>";
		buttonText.text = "立即开始";
		card1DesText.text = "<size=50><b>11</b></size>/12课";
		bottomText.text = "已有xx人毕业，平均学时xxx分钟，赶快加入吧";
	}

	void OnEnable ()
	{
		// This runs on every activation, not only the first, so the light is switched on each time
		// the home panel is shown again.
		BLEHelper.instance.TurnOnAILight ();
	}

	public void refreshView ()
	{
		titleText.text = Singleton<ApplicationData>.Instance.welcome_title;
		subTitleText.text = Singleton<ApplicationData>.Instance.welcome_subtitle;
		buttonText.text = Singleton<ApplicationData>.Instance.welcome_button;
		card1TitleText.text = Singleton<ApplicationData>.Instance.card1_title;
		card1DesText.text = Singleton<ApplicationData>.Instance.card1_desc;
		card1ButtonText.text = Singleton<ApplicationData>.Instance.card1_button;
		card2TitleText.text = Singleton<ApplicationData>.Instance.card2_title;
		card2DesText.text = Singleton<ApplicationData>.Instance.card2_desc;
		card2ButtonText.text = Singleton<ApplicationData>.Instance.card2_button;
		bottomText.text = Singleton<ApplicationData>.Instance.welcome_bottom_text;
		// The bottom label is resized to its preferred width so that the progress bar below can be
		// placed right after the text's real end.
		bottomText.gameObject.setContentSizeX(bottomText.preferredWidth);
		// Both -1 and 100 hide the bar and percentage, and any other value shows them. For
		// example, 45 gives a bar fill of 0.45 and the text "45%", because the 100.0f divisor
		// keeps the fraction.
		if (Singleton<ApplicationData>.Instance.welcome_bottom_progress == -1 || Singleton<ApplicationData>.Instance.welcome_bottom_progress == 100) {
			bottomProgressBar.gameObject.SetActive(false);
			bottomProgressText.gameObject.SetActive(false);
		}
		else {
			bottomProgressBar.gameObject.SetActive(true);
			bottomProgressText.gameObject.SetActive(true);
			bottomProgressBar.SetProgress(Singleton<ApplicationData>.Instance.welcome_bottom_progress / 100.0f);
			bottomProgressText.text = Singleton<ApplicationData>.Instance.welcome_bottom_progress.ToString() + "%";
			// The bar starts 20 units past the end of the text and the percentage starts 300 units
			// past the bar's x. For example, text at x 100 with width 400 puts the bar at 520 and
			// the percentage at 820.
			float posX = bottomText.gameObject.getPosition().x + bottomText.preferredWidth + 20;
			bottomProgressBar.gameObject.setPositionX(posX);
			bottomProgressText.gameObject.setPositionX(posX + 280 + 20);
		}
		// Each label's parent object is what is hidden, so a Hidden type removes the whole button
		// and not just its caption.
		buttonText.gameObject.getParent().SetActive(Singleton<ApplicationData>.Instance.welcome_button_type != WelcomeButtonType.Hidden);
		card1ButtonText.gameObject.getParent().SetActive(Singleton<ApplicationData>.Instance.card1_type != CardButtonType.Hidden);
		card2ButtonText.gameObject.getParent().SetActive(Singleton<ApplicationData>.Instance.card2_type != CardButtonType.Hidden);
	}

	public void OnStartButtonClick ()
	{
		AudioHelper.PlayOpenSound ();
		if (Singleton<UserHelper>.Instance.needShowLogin) {
			return;
		}
		switch (Singleton<ApplicationData>.Instance.welcome_button_type) {
			case WelcomeButtonType.Tutorial:
				// Tutorial and Parenting switch tabs 1 and 2 through OnItemClick. Advance first
				// stores the parsed course id and then selects tab 3 through ClickItem. int.Parse
				// throws on a non-numeric value, so no tab switch happens in that case.
				tabbarNode.OnItemClick (1);
				break;
			case WelcomeButtonType.Parenting:
				tabbarNode.OnItemClick (2);
				break;
			case WelcomeButtonType.Advance:
				Singleton<StudentData>.Instance.courseid = int.Parse (Singleton<ApplicationData>.Instance.welcome_button_value);
				tabbarNode.ClickItem (3);
				break;
			case WelcomeButtonType.Web:
				string url1 = Singleton<ApplicationData>.Instance.welcome_button_value;
				// A null or empty URL is ignored without any message.
				if (!string.IsNullOrEmpty (url1)) {
					NativeBridgeHelper.OpenURL (url1);
				}
				break;
			case WelcomeButtonType.Goods:
				string jsonString = Singleton<ApplicationData>.Instance.welcome_button_value;
				// For Goods the value is JSON. Three fields and the raw string are stored in
				// GoPayPanelData, together with the home-promotion flag, before the pay panel is
				// opened to read them.
				JSONNode node = JSON.Parse (jsonString);
				Singleton<GoPayPanelData>.Instance.goods_id = node ["goods_id"];
				Singleton<GoPayPanelData>.Instance.goods = node ["goods"];
				Singleton<GoPayPanelData>.Instance.title = node ["title"];
				Singleton<GoPayPanelData>.Instance.buyInfoJSON = jsonString;
				Singleton<GoPayPanelData>.Instance.forHomePromotion = true;
				PanelManager.Instance.OpenPanle (UIName.GoPayPanel, null);
				break;
		}
	}

	/// <summary>
	/// Card 1 and card 2 differ only in which ApplicationData type and value they pass to
	/// processCardAction.
	/// </summary>
	public void OnCard1ButtonClick ()
	{
		AudioHelper.PlayOpenSound ();
		CardButtonType type = Singleton<ApplicationData>.Instance.card1_type;
		string value = Singleton<ApplicationData>.Instance.card1_value;
		processCardAction (type, value);
	}

	public void OnCard2ButtonClick ()
	{
		AudioHelper.PlayOpenSound ();
		CardButtonType type = Singleton<ApplicationData>.Instance.card2_type;
		string value = Singleton<ApplicationData>.Instance.card2_value;
		processCardAction (type, value);
	}

	private void processCardAction (CardButtonType type, string value)
	{
		if (Singleton<UserHelper>.Instance.needShowLogin) {
			return;
		}
		switch (type) {
			case CardButtonType.Tutorial:
				tabbarNode.OnItemClick (1);
				break;
			case CardButtonType.Parenting:
				tabbarNode.OnItemClick (2);
				break;
			case CardButtonType.Advance:
				Singleton<StudentData>.Instance.courseid = int.Parse (value);
				tabbarNode.ClickItem (3);
				break;
			case CardButtonType.Scores:
				string scoreId = value;
				UnityURLRouter.CurrentRouter ().Open ("unity://loadresource?redirect=GameScene&scoreId=" + scoreId);
				break;
			case CardButtonType.Web:
				string url1 = value;
				if (!string.IsNullOrEmpty (url1)) {
					NativeBridgeHelper.OpenURL (url1);
				}
				break;
		}
	}

	public void OnExitAppButtonClick ()
	{
		AudioHelper.PlayOpenSound ();
		// The app quits only through the delegate given to the message box; until that runs, the
		// home panel stays as it is.
		Singleton<Tipsmanager>.Instance.ShowMessageBox (gameObject, "提示", "是否退出应用？", "取消", "退出", delegate {
			Application.Quit ();
		});
	}
}
