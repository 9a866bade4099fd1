using System;
using System.Collections.Generic;
using BIT;
using BITModel;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Linq;

public class TimeLineBar : MonoBehaviour
{
	public delegate void onEventRemove(int eventTime);

	private GameObject flagMarkObj;

	private GameObject detailObj;

	private EventDetail eventDetail;

	private int eventCount = 10;

	private int totalLength;

	private int markWidth = 48;

	private int trunkHight = 30;

	private const int cursorWidth = 20;

	private int totalTime = 1;

	private int currentMode;

	private int timelineLockTime;

	private int currentLockStartTime;

	private float currentSelectEventMarkPosX = -1f;

	private float currentSlideValue;

	private SortedDictionary<float, GameObject> markObjPositionXMap = new SortedDictionary<float, GameObject>();

	private SortedDictionary<float, BITEventNodeInfo> eventMarkInfoMap = new SortedDictionary<float, BITEventNodeInfo>();

	private bool isUserChangeSliderValue;

	private bool bLockModeClick;

	private Color32 colorShow = new Color32(248, 185, 0, byte.MaxValue);

	private Color32 colorPractice = new Color32(243, 119, 89, byte.MaxValue);

	private onEventRemove eventRemoveCallback;

	private CallbackDelegate.VoidCallback onPointerDownCallback;

	public void setEventRemoveCallback(onEventRemove callback)
	{
		eventRemoveCallback = callback;
	}

	public void setOnPointerDownCallback(CallbackDelegate.VoidCallback callback)
	{
		onPointerDownCallback = callback;
	}

	public int getCurrentMode()
	{
		int result = 0;
		result = currentMode;
		return result;
	}

	public void setMode(int mode)
	{
		if (currentMode != mode)
		{
			updateMode(mode);
		}
		currentMode = mode;
	}

	private void Awake()
	{
		detailObj = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/EventDetail")) as GameObject;
		flagMarkObj = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/EventMark")) as GameObject;
	}

	private void Start()
	{
		eventDetail = detailObj.GetComponent<EventDetail>();
		EventTriggerListener.Get(base.gameObject).onClick += onTimeLineClick;
	}

	private void showMarkMode(GameObject[] objArr, int mode)
	{
		int num = 0;
		if (objArr != null)
		{
			num = objArr.Length;
			for (int i = 0; i < num; i++)
			{
				GameObject gameObject = objArr[i];
				GameObject childByName = GameObjectPanelExtend.getChildByName(gameObject, "NumText");
				GameObject childByName2 = GameObjectPanelExtend.getChildByName(gameObject, "FrameImg");
				GameObject childByName3 = GameObjectPanelExtend.getChildByName(gameObject, "BackgroundImg");
				GameObject childByName4 = GameObjectPanelExtend.getChildByName(gameObject, "SpotImg");
				if (mode == 1 || mode == 2)
				{
					GameObjectPanelExtend.setVisible(childByName, false);
					GameObjectPanelExtend.setVisible(childByName3, false);
					GameObjectPanelExtend.setVisible(childByName2, false);
				}
				else
				{
					GameObjectPanelExtend.setVisible(childByName, true);
					GameObjectPanelExtend.setVisible(childByName3, true);
					GameObjectPanelExtend.setVisible(childByName2, true);
				}
				GameObjectPanelExtend.setVisible(childByName4, true);
			}
		}
	}

	private void showSpotOnly(GameObject[] objArr)
	{
		showMarkMode(objArr, 1);
	}

	private void showFullMark(GameObject[] objArr)
	{
		showMarkMode(objArr, 0);
	}

	private void updateMode(int mode)
	{
		GameObject[] array = markObjPositionXMap.Values.ToArray();
		if (mode == 0)
		{
			showFullMark(array);
			return;
		}
		hiddenDetail();
		showSpotOnly(array);
	}

	public void clear()
	{
		int num = 0;
		GameObject[] array = markObjPositionXMap.Values.ToArray();
		if (array != null)
		{
			num = array.Length;
		}
		for (int i = 0; i < num; i++)
		{
			GameObject obj = array[i];
			GameObjectPanelExtend.destroy(obj);
		}
		currentSelectEventMarkPosX = -1f;
		markObjPositionXMap.Clear();
		eventMarkInfoMap.Clear();
	}

	public void showEventLineFlag(BITEventNodeInfo[] events, int mode)
	{
		int num = 0;
		int num2 = 0;
		float num3 = 0f;
		BITEventNodeInfo bITEventNodeInfo = null;
		string text = string.Empty;
		clear();
		totalLength = (int)GameObjectPanelExtend.getContentRectSize(base.gameObject).x;
		num = events.Length;
		eventCount = num;
		for (int i = 0; i < num; i++)
		{
			bITEventNodeInfo = events[i];
			num2 = bITEventNodeInfo.absoluteTime;
			text = bITEventNodeInfo.serialNum + string.Empty;
			num3 = totalLength - (i + 0.5f) * markWidth;
			GameObject gameObject = GameObjectPanelExtend.clone(flagMarkObj);
			GameObjectPanelExtend.setPositionX(gameObject, num3);
			gameObject.name = num2 + string.Empty;
			GameObjectPanelExtend.setParent(gameObject, base.gameObject);
			GameObject childByName = GameObjectPanelExtend.getChildByName(gameObject, "NumText");
			GameObjectPanelExtend.setText(childByName, text);
			GameObjectPanelExtend.setColor(childByName, Color.white);
			GameObject childByName2 = GameObjectPanelExtend.getChildByName(gameObject, "BackgroundImg");
			GameObject childByName3 = GameObjectPanelExtend.getChildByName(gameObject, "SpotImg");
			GameObject childByName4 = GameObjectPanelExtend.getChildByName(gameObject, "FrameImg");
			if (bITEventNodeInfo.eventType == BITEventType.BITEventType_BranchTimeline)
			{
				GameObjectPanelExtend.setColor(childByName2, colorPractice);
				GameObjectPanelExtend.setColor(childByName3, colorPractice);
				GameObjectPanelExtend.setColor(childByName4, colorPractice);
			}
			else
			{
				GameObjectPanelExtend.setColor(childByName2, colorShow);
				GameObjectPanelExtend.setColor(childByName3, colorShow);
				GameObjectPanelExtend.setColor(childByName4, colorShow);
			}
			markObjPositionXMap[num3] = gameObject;
			eventMarkInfoMap[num3] = bITEventNodeInfo;
			if (mode == 0)
			{
				GameObjectPanelExtend.setVisible(childByName, true);
				GameObjectPanelExtend.setVisible(childByName2, true);
				GameObjectPanelExtend.setVisible(childByName4, true);
			}
			else
			{
				GameObjectPanelExtend.setVisible(childByName, false);
				GameObjectPanelExtend.setVisible(childByName2, false);
				GameObjectPanelExtend.setVisible(childByName4, false);
			}
			GameObjectPanelExtend.setVisible(childByName3, true);
		}
	}

	public void setTotalTime(int totalVideoTime)
	{
		totalTime = totalVideoTime;
	}

	public void addOneNode(BITEventNodeInfo info)
	{
		addOneNode(info, currentMode);
	}

	public void addOneNode(BITEventNodeInfo info, int mode)
	{
		int num = 0;
		float num2 = 0f;
		int num3 = 0;
		string text = string.Empty;
		if (info.eventSubType != BITEventType.BITEventType_Recognize)
		{
			num3 = eventMarkInfoMap.Count;
			num = info.absoluteTime;
			info.serialNum = num3 + 1;
			text = info.serialNum + string.Empty;
			totalLength = (int)GameObjectPanelExtend.getContentRectSize(base.gameObject).x;
			num2 = totalLength - (num3 + 0.5f) * markWidth;
			GameObject gameObject = GameObjectPanelExtend.clone(flagMarkObj);
			GameObjectPanelExtend.setPositionX(gameObject, num2);
			gameObject.name = num + string.Empty;
			GameObjectPanelExtend.setParent(gameObject, base.gameObject);
			GameObject childByName = GameObjectPanelExtend.getChildByName(gameObject, "NumText");
			GameObjectPanelExtend.setText(childByName, text);
			GameObjectPanelExtend.setColor(childByName, Color.white);
			GameObject childByName2 = GameObjectPanelExtend.getChildByName(gameObject, "BackgroundImg");
			GameObject childByName3 = GameObjectPanelExtend.getChildByName(gameObject, "SpotImg");
			GameObject childByName4 = GameObjectPanelExtend.getChildByName(gameObject, "FrameImg");
			if (info.eventType == BITEventType.BITEventType_BranchTimeline)
			{
				GameObjectPanelExtend.setColor(childByName2, colorPractice);
				GameObjectPanelExtend.setColor(childByName3, colorPractice);
				GameObjectPanelExtend.setColor(childByName4, colorPractice);
			}
			else
			{
				GameObjectPanelExtend.setColor(childByName2, colorShow);
				GameObjectPanelExtend.setColor(childByName3, colorShow);
				GameObjectPanelExtend.setColor(childByName4, colorShow);
			}
			markObjPositionXMap[num2] = gameObject;
			eventMarkInfoMap[num2] = info;
			eventCount = eventMarkInfoMap.Count;
			if (mode == 0)
			{
				GameObjectPanelExtend.setVisible(childByName, true);
				GameObjectPanelExtend.setVisible(childByName2, true);
				GameObjectPanelExtend.setVisible(childByName4, true);
			}
			else
			{
				GameObjectPanelExtend.setVisible(childByName, false);
				GameObjectPanelExtend.setVisible(childByName2, false);
				GameObjectPanelExtend.setVisible(childByName4, false);
			}
			GameObjectPanelExtend.setVisible(childByName3, true);
		}
	}

	private int findClickItem(float clickX, float clickY, out float markPosX)
	{
		int result = -1;
		float num = 0f;
		markPosX = -1f;
		float num2 = GameObjectPanelExtend.getPosition(base.gameObject).x;
		float num3 = clickX - num2;
		float num4 = GameObjectPanelExtend.getPosition(base.gameObject).y;
		float num5 = clickY - num4;
		if (num5 < trunkHight)
		{
			markPosX = -1f;
			return -1;
		}
		float[] array = markObjPositionXMap.Keys.ToArray();
		if (array != null)
		{
			int num6 = array.Length;
			for (int i = 0; i < num6; i++)
			{
				num = array[i];
				if (Math.Abs(num3 - num) < markWidth / 2)
				{
					result = i;
					markPosX = num;
					BITEventNodeInfo value;
					if (eventMarkInfoMap.TryGetValue(num, out value) && value.eventType != BITEventType.BITEventType_BranchTimeline)
					{
						markPosX = -1f;
						return -1;
					}
					return result;
				}
			}
		}
		return -1;
	}

	private void onTimeLineClick(GameObject obj, PointerEventData eventData)
	{
		if (currentMode != 0)
		{
			Debug.Log("currentMode___________" + currentMode);
			if (currentMode == 2)
			{
				bLockModeClick = true;
			}
			return;
		}
		Vector2 position = eventData.position;
		float markPosX;
		int num = findClickItem(position.x, position.y, out markPosX);
		if (num >= 0 && num < eventCount)
		{
			GameObject value;
			if (markObjPositionXMap.TryGetValue(markPosX, out value))
			{
				showEventDetail(num, markPosX);
			}
		}
		else
		{
			hiddenDetail();
		}
	}

	private void showEventDetail(int eventIndex, float eventMarkPosX)
	{
		GameObject value;
		if (currentSelectEventMarkPosX >= 0f && markObjPositionXMap.TryGetValue(currentSelectEventMarkPosX, out value))
		{
			GameObjectPanelExtend.setVisible(value, true);
		}
		if (eventMarkPosX >= 0f && markObjPositionXMap.TryGetValue(eventMarkPosX, out value))
		{
			currentSelectEventMarkPosX = eventMarkPosX;
			GameObjectPanelExtend.setVisible(value, false);
			BITEventNodeInfo value2;
			if (eventDetail != null && eventMarkInfoMap.TryGetValue(eventMarkPosX, out value2))
			{
				eventDetail.setupDetailUI(base.gameObject, value2, eventMarkPosX);
				eventDetail.setEventDetailRemoveCallback(onEventDetailRemove);
				Vector2 vector = GameObjectPanelExtend.getScreenPosition(detailObj);
			}
		}
	}

	public void onEventDetailRemove(int eventAbsTime, float markPosX)
	{
		GameObject value;
		if (markObjPositionXMap.TryGetValue(markPosX, out value))
		{
			markObjPositionXMap.Remove(markPosX);
			GameObjectPanelExtend.setVisible(value, false);
			GameObjectPanelExtend.destroy(value);
			if (eventRemoveCallback != null)
			{
				eventRemoveCallback(eventAbsTime);
			}
		}
		BITEventNodeInfo value2;
		if (eventMarkInfoMap.TryGetValue(markPosX, out value2))
		{
			eventMarkInfoMap.Remove(markPosX);
		}
		updateEventInfo();
		BITEventNodeInfo[] events = eventMarkInfoMap.Values.Reverse().ToArray();
		showEventLineFlag(events, currentMode);
	}

	public void updateEventInfo()
	{
		int num = 0;
		float key = 0f;
		float[] array = eventMarkInfoMap.Keys.ToArray();
		BITEventNodeInfo bITEventNodeInfo = null;
		BITEventNodeInfo[] array2 = eventMarkInfoMap.Values.ToArray();
		if (array2 != null)
		{
			num = array2.Length;
			for (int i = 0; i < num; i++)
			{
				bITEventNodeInfo = array2[i];
				if (bITEventNodeInfo.serialNum != num - i)
				{
					key = array[i];
					bITEventNodeInfo.serialNum = num - i;
					eventMarkInfoMap[key] = bITEventNodeInfo;
				}
			}
		}
		int count = eventMarkInfoMap.Count;
		int count2 = markObjPositionXMap.Count;
		Debug.Log("eventCount________________________" + count + "EventMarkCount____" + count2);
	}

	public void hiddenDetail()
	{
		GameObject value;
		if (currentSelectEventMarkPosX >= 0f && markObjPositionXMap.TryGetValue(currentSelectEventMarkPosX, out value))
		{
			GameObjectPanelExtend.setVisible(value, true);
		}
		if (detailObj != null)
		{
			GameObjectPanelExtend.setVisible(detailObj, false);
		}
	}

	public void onOutSideClick()
	{
		hiddenDetail();
	}

	private void Update()
	{
	}
}
