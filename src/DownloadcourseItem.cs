/*
 * One row in the download list. Refresh stores the data and shows or hides parts by stateInt: 0
 * hides the row, 1 shows the progress views and the download sprite, and 2 shows the fail views.
 * It then copies size, name and progress. Cancel hides the row, drops its data and asks
 * LessonDownloadManager to cancel.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class DownloadcourseItem : ItemBase {
	public Text coursenameTxt;
	public Text progressTxt;
	public Text sizeTxt;

	public Image downstateImage;

	public Button cancaleBtn;
	public Button redownloadBtn;

	public GameObject progressGo;
	public GameObject progressSliderGo;
	public GameObject failGo;
	public GameObject faliMaskGo;

	//1/0隐藏或者进度条设置
	public RectTransform sliderPre;

	DownloadItemData itemdata;

	// Use this for initialization
	void Start () {
		EventTriggerListener.Get (cancaleBtn.gameObject).onClick=ClickCancle;
	}



	void ClickCancle(GameObject go,PointerEventData eventData)
	{
		thisGo.SetActive (false);
		itemdata = null;
		LessonDownloadManager.Instance.Cancel ();
	}

	void Clickredownload(GameObject go)
	{
		// This puts the row back in the downloading state and redraws it through Refresh.
		itemdata.stateInt = 1;
		Refresh (itemdata);
	}

	/// <summary>
	/// 设置进度
	/// </summary>
	/// <param name="value">0-1</param>
	public void setprogress(float value)
	{
		// The fraction is truncated to a whole percent, so 0.456 shows "45%". The bar becomes
		// 0.456 × 244 = 111.264 wide and 8 high.
		progressTxt.text = ((int)(value*100)).ToString()+"%";
		sliderPre.sizeDelta = new Vector2 (value * 244, 8);
	}
		

	public void Refresh(DownloadItemData data)
	{
		itemdata = data;
		//1:DownState 0:PassState 2:FailState

		int state = data.stateInt;

		failGo.SetActive (state == 2);
		faliMaskGo.SetActive (state == 2);

		progressGo.SetActive (state == 1);
		progressSliderGo.SetActive (state == 1);

		// State 0 hides the whole row. The texts and progress below are still written.
		if (state == 0) {
			thisGo.SetActive (false);
		} else if (state == 1) {
			PanelManager.Instance.overrideSprite (downstateImage, "download");
		} else if (state == 2) {
		}

		sizeTxt.text = data.sizeStr;
		coursenameTxt.text = data.coursenameStr;
		setprogress (data.Progress);
	}
}
