/*
 * Lets the user pick guitar or ukulele by marking a "checked" child under one entry of instObjs.
 * The enter button commits the chosen index as the instrument type and fires a change event.
 */
using UnityEngine;
using System.Collections.Generic;
using UtilExtend;
using Assets.Scripts.Utils;
using Assets.Scripts.Common;

public class InstrumentSelectionPanel : MonoBehaviour
{

	public List<GameObject> instObjs;
	public GameObject enterButton;

	/// <summary>
	/// -1 means nothing is selected, and setSelected ignores -1.
	/// </summary>
	private int curSelectedIndex = -1;

	// Use this for initialization
	void OnEnable ()
	{
		enterButton.SetActive (false);
	}

	void Start ()
	{
		// Both checkmarks are cleared, and then only the stored instrument's mark is set; any
		// other type leaves nothing selected.
		setSelected (0, false);
		setSelected (1, false);
		if (Singleton<ApplicationData>.Instance.instrumentType == InstrumentType.guitar) {
			setSelected (0, true);
			curSelectedIndex = 0;
		}
		else if (Singleton<ApplicationData>.Instance.instrumentType == InstrumentType.ukulele) {
			setSelected (1, true);
			curSelectedIndex = 1;
		}
	}

	public void OnInstrumentButtonClick (int index)
	{
		setSelected (curSelectedIndex, false);

		curSelectedIndex = index;
		setSelected (curSelectedIndex, true);

		AudioHelper.PlayOpenSound ();

		// OnEnable hides the enter button each time, so it only appears after a pick made during
		// that activation.
		if (enterButton.activeSelf == false) {
			enterButton.SetActive (true);
		}
	}

	public void OnEnterButtonClick ()
	{
		AudioHelper.PlayOpenSound ();
		if (curSelectedIndex == -1) {
			Singleton<Tipsmanager>.Instance.ShowTips (TipType.none, null, "请先选择乐器！");
			return;
		}
		// The list index is cast straight to InstrumentType, so this matches Start only if guitar
		// is 0 and ukulele is 1, in the same order as instObjs.
		Singleton<ApplicationData>.Instance.instrumentType = (InstrumentType)curSelectedIndex;
		Singleton<EventManager>.Instance.DispatchInstrumentChangedEvent ();
		PanelManager.Instance.Close (UIName.InstrumentSelectionPanel);
	}

	private void setSelected (int index, bool flag)
	{
		if (index != -1) {
			instObjs [index].getChildByName ("checked").SetActive (flag);
		}
	}
}
