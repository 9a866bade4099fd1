/*
 * Shows a modal prompt for an activation code, taking its title and subtitle from Tipsmanager. It
 * passes a valid entry to Tipsmanager.stringCallback and then closes itself.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Assets.Scripts.Utils;

public class InputPanel : MonoBehaviour
{
	public GameObject panelObj;
	public Text titleText;
	public Text subTitleText;
	public InputField inputField;

	// Use this for initialization
	void Start ()
	{
		titleText.text = Singleton<Tipsmanager>.Instance.Titlesr;
		subTitleText.text = Singleton<Tipsmanager>.Instance.SubTitle;
		// From() makes the panel grow from 0.1 scale to its set scale over 0.3 s with a bounce.
		panelObj.transform.DOScale (new Vector3 (0.1f, 0.1f, 0.1f), 0.3f).From ().SetEase (Ease.OutBounce);
	}

	public void OnOKClick ()
	{
		string password = inputField.text;
		// Empty input and input shorter than 6 characters show a tip and keep the panel open.
		if (string.IsNullOrEmpty (password)) {
			Singleton<Tipsmanager>.Instance.ShowTips (TipType.none, this.gameObject, "请输入激活码");
			return;
		}
		if (password.Length < 6) {
			Singleton<Tipsmanager>.Instance.ShowTips (TipType.none, this.gameObject, "激活码格式不正确！");
			return;
		}
		// The callback is optional; the panel closes whether or not one is set.
		if (Singleton<Tipsmanager>.Instance.stringCallback != null) {
			Singleton<Tipsmanager>.Instance.stringCallback (password);
		}
		PanelManager.Instance.Close (UIName.InputPanel);
	}

	public void OnCloseClick ()
	{
		PanelManager.Instance.Close (UIName.InputPanel);
	}
}
