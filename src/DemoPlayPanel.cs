/*
 * Shows a demo list of five course cards that all share one sample teacher. Awake wires the close
 * button. Start builds the data, has ResourceManager create item views under ScrollParentTra, then
 * refreshes each view and attaches its click handler. Show and closeClick open and close the panel
 * by name through PanelManager.
 */
using System.Collections.Generic;
using UnityEngine.Events;
using UtilExtend;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class DemoPlayPanel : MonoBehaviour {

	public Transform ScrollParentTra;

	List<HightCourseItem> dataItemList = new List<HightCourseItem> ();
	List<HightCourceData> dataDataList = new List<HightCourceData> ();
	
	// Use this for initialization
	void Awake () {
		EventTriggerListener.Get (GameObjectPanelExtend.getChildByName (gameObject, "CloseButton")).onClick = closeClick;
	}

	void Start(){
		string iconUrl = "http://images.example/avatar/teacher.jpg";
		string CourseUrl = "http://media.example/demo/course";

		Teacher teacher = new Teacher (1.0f, "desc", "示例老师", iconUrl, 1, 11111, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);

		for (int i = 0; i < 5; i++) {
			// Each entry gets a name with its index appended, so cards read 0 to 4; the second
			// argument steps by 10 per card.
			HightCourceData data = new HightCourceData ("测试示范弹奏" + i, i * 10, 15, 3, 1234, false, 10000, CourseUrl, teacher);
			dataDataList.Add (data);
		}

		ResourceManager.Instance.LoadItems<HightCourseItem,HightCourceData> (dataItemList, dataDataList, ScrollParentTra, true);

		// This loop runs to dataItemList.Count and reads dataDataList at the same index, so
		// dataDataList needs an entry for every item.
		for (int i = 0; i < dataItemList.Count; i++) {
			// 0.78 is the same resting scale that HightCourseItem.UpdataState gives to cards that
			// are not current.
			dataItemList [i].transform.localScale = new Vector2 (0.78f, 0.78f);
			dataItemList [i].Refresh (dataDataList [i]);
			// Item views can be reused, so old listeners are cleared first; otherwise one click
			// would fire several handlers.
			dataItemList [i].clickthisBtn.onClick.RemoveAllListeners ();
			// The item is copied into a local so each lambda captures its own card. Capturing i
			// would read 5 at click time.
			HightCourseItem item = dataItemList [i];
			dataItemList [i].clickthisBtn.onClick.AddListener (()=>{
				onHighCourseClick(item);
			});
		}
	}

	void onHighCourseClick(HightCourseItem item){
		Debug.Log ("onDemoPlayClick " + item.coursenameTxt.text);
	}

	public static void Show(GameObject obj)
	{
		PanelManager.Instance.OpenPanle (UIName.DemoPlayPanel, obj);
	}

	void closeClick(GameObject go, PointerEventData eventData){
		PanelManager.Instance.Close (UIName.DemoPlayPanel);
	}
}
