/*
 * The return button closes the help panel through PanelManager; its listener is attached in Start.
 */
using UnityEngine;
using UnityEngine.UI;
using UtilExtend;
using UnityEngine.EventSystems;

public class HelpPanel : MonoBehaviour {

	public Button returnBtn;
	
	// Use this for initialization
	void Start () {
	
		EventTriggerListener.Get (returnBtn.gameObject).onClick=ClickReturn;
	}

	void ClickReturn(GameObject go,PointerEventData eventData)
	{
		PanelManager.Instance.Close(UIName.HelpPanel);
	}
}
