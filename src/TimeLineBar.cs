/*
 * Draws event markers along a timeline bar and shows a detail panel for a clicked marker. Markers
 * are clones of one prefab, laid out leftward from the right edge one markWidth apart. Two sorted
 * maps keyed by marker x position hold the marker objects and their event records in step. Mode 0
 * shows full markers with numbers and accepts marker clicks; modes 1 and 2 show only the spot and
 * ignore them. When the detail panel reports a removal, the entry is dropped, the remaining events
 * are renumbered and the whole bar is rebuilt, so the gap closes.
 */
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
	/// <summary>
	/// Receives the absolute time of the removed event.
	/// </summary>
	public delegate void onEventRemove(int eventTime);

	private GameObject flagMarkObj;

	private GameObject detailObj;

	private EventDetail eventDetail;

	/// <summary>
	/// Upper bound for a clicked marker index; refreshed whenever markers are rebuilt or added.
	/// </summary>
	private int eventCount = 10;

	private int totalLength;

	/// <summary>
	/// Horizontal spacing between markers, and also the hit width: a click within half of it (24)
	/// of a marker's x selects that marker.
	/// </summary>
	private int markWidth = 48;

	/// <summary>
	/// findClickItem ignores clicks whose y, measured relative to the bar's position, is below this
	/// value.
	/// </summary>
	private int trunkHight = 30;

	private const int cursorWidth = 20;

	private int totalTime = 1;

	private int currentMode;

	private int timelineLockTime;

	private int currentLockStartTime;

	/// <summary>
	/// The x key of the marker whose detail is open; -1 means none is open.
	/// </summary>
	private float currentSelectEventMarkPosX = -1f;

	private float currentSlideValue;

	/// <summary>
	/// Both maps share the same x keys. SortedDictionary orders them ascending, so the most
	/// recently placed, leftmost marker comes first.
	/// </summary>
	private SortedDictionary<float, GameObject> markObjPositionXMap = new SortedDictionary<float, GameObject>();

	private SortedDictionary<float, BITEventNodeInfo> eventMarkInfoMap = new SortedDictionary<float, BITEventNodeInfo>();

	private bool isUserChangeSliderValue;

	private bool bLockModeClick;

	/// <summary>
	/// colorPractice marks BranchTimeline events; every other event uses colorShow.
	/// </summary>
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

	/// <summary>
	/// updateMode runs only when the mode actually changes, so setting the current mode again
	/// leaves marker visibility as it is.
	/// </summary>
	public void setMode(int mode)
	{
		if (currentMode != mode)
		{
			updateMode(mode);
		}
		currentMode = mode;
	}

	/// <summary>
	/// Loads the detail panel and the marker template once; every marker is a clone of flagMarkObj.
	/// </summary>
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
		int markCount = 0;
		if (objArr != null)
		{
			markCount = objArr.Length;
			for (int i = 0; i < markCount; i++)
			{
				GameObject markObj = objArr[i];
				GameObject numTextObj = GameObjectPanelExtend.getChildByName(markObj, "NumText");
				GameObject frameImgObj = GameObjectPanelExtend.getChildByName(markObj, "FrameImg");
				GameObject backgroundImgObj = GameObjectPanelExtend.getChildByName(markObj, "BackgroundImg");
				GameObject spotImgObj = GameObjectPanelExtend.getChildByName(markObj, "SpotImg");
				// Modes 1 and 2 hide the number, background and frame, and any other mode shows
				// them. The spot stays visible in every mode.
				if (mode == 1 || mode == 2)
				{
					GameObjectPanelExtend.setVisible(numTextObj, false);
					GameObjectPanelExtend.setVisible(backgroundImgObj, false);
					GameObjectPanelExtend.setVisible(frameImgObj, false);
				}
				else
				{
					GameObjectPanelExtend.setVisible(numTextObj, true);
					GameObjectPanelExtend.setVisible(backgroundImgObj, true);
					GameObjectPanelExtend.setVisible(frameImgObj, true);
				}
				GameObjectPanelExtend.setVisible(spotImgObj, true);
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

	/// <summary>
	/// Leaving mode 0 also closes any open detail, since detail clicks are only handled in mode 0.
	/// </summary>
	private void updateMode(int mode)
	{
		GameObject[] markObjArr = markObjPositionXMap.Values.ToArray();
		if (mode == 0)
		{
			showFullMark(markObjArr);
			return;
		}
		hiddenDetail();
		showSpotOnly(markObjArr);
	}

	/// <summary>
	/// Destroys every marker object and empties both maps, so callers must rebuild the markers
	/// afterwards.
	/// </summary>
	public void clear()
	{
		int markCount = 0;
		GameObject[] markObjArr = markObjPositionXMap.Values.ToArray();
		if (markObjArr != null)
		{
			markCount = markObjArr.Length;
		}
		for (int i = 0; i < markCount; i++)
		{
			GameObject obj = markObjArr[i];
			GameObjectPanelExtend.destroy(obj);
		}
		currentSelectEventMarkPosX = -1f;
		markObjPositionXMap.Clear();
		eventMarkInfoMap.Clear();
	}

	/// <summary>
	/// Rebuilds the markers from scratch, placing events[0] at the right edge. With a 480-wide bar
	/// and markWidth 48, indices 0, 1 and 2 land at x 456, 408 and 360. Serial numbers are shown as
	/// stored, not recomputed.
	/// </summary>
	public void showEventLineFlag(BITEventNodeInfo[] events, int mode)
	{
		int eventTotal = 0;
		int absoluteTime = 0;
		float markPosX = 0f;
		BITEventNodeInfo eventInfo = null;
		string serialNumText = string.Empty;
		clear();
		// The width is re-read on each rebuild, so the layout follows the bar's current size.
		totalLength = (int)GameObjectPanelExtend.getContentRectSize(base.gameObject).x;
		eventTotal = events.Length;
		eventCount = eventTotal;
		for (int i = 0; i < eventTotal; i++)
		{
			eventInfo = events[i];
			absoluteTime = eventInfo.absoluteTime;
			serialNumText = eventInfo.serialNum + string.Empty;
			markPosX = totalLength - (i + 0.5f) * markWidth;
			GameObject markObj = GameObjectPanelExtend.clone(flagMarkObj);
			GameObjectPanelExtend.setPositionX(markObj, markPosX);
			markObj.name = absoluteTime + string.Empty;
			GameObjectPanelExtend.setParent(markObj, base.gameObject);
			GameObject numTextObj = GameObjectPanelExtend.getChildByName(markObj, "NumText");
			GameObjectPanelExtend.setText(numTextObj, serialNumText);
			GameObjectPanelExtend.setColor(numTextObj, Color.white);
			GameObject backgroundImgObj = GameObjectPanelExtend.getChildByName(markObj, "BackgroundImg");
			GameObject spotImgObj = GameObjectPanelExtend.getChildByName(markObj, "SpotImg");
			GameObject frameImgObj = GameObjectPanelExtend.getChildByName(markObj, "FrameImg");
			if (eventInfo.eventType == BITEventType.BITEventType_BranchTimeline)
			{
				GameObjectPanelExtend.setColor(backgroundImgObj, colorPractice);
				GameObjectPanelExtend.setColor(spotImgObj, colorPractice);
				GameObjectPanelExtend.setColor(frameImgObj, colorPractice);
			}
			else
			{
				GameObjectPanelExtend.setColor(backgroundImgObj, colorShow);
				GameObjectPanelExtend.setColor(spotImgObj, colorShow);
				GameObjectPanelExtend.setColor(frameImgObj, colorShow);
			}
			markObjPositionXMap[markPosX] = markObj;
			eventMarkInfoMap[markPosX] = eventInfo;
			if (mode == 0)
			{
				GameObjectPanelExtend.setVisible(numTextObj, true);
				GameObjectPanelExtend.setVisible(backgroundImgObj, true);
				GameObjectPanelExtend.setVisible(frameImgObj, true);
			}
			else
			{
				GameObjectPanelExtend.setVisible(numTextObj, false);
				GameObjectPanelExtend.setVisible(backgroundImgObj, false);
				GameObjectPanelExtend.setVisible(frameImgObj, false);
			}
			GameObjectPanelExtend.setVisible(spotImgObj, true);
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

	/// <summary>
	/// Events of the Recognize subtype are skipped entirely. Any other event gets serial count+1
	/// and the next free slot to the left of the existing markers, so a fourth event on a 480-wide
	/// bar gets serial 4 at x 312.
	/// </summary>
	public void addOneNode(BITEventNodeInfo info, int mode)
	{
		int absoluteTime = 0;
		float markPosX = 0f;
		int markCount = 0;
		string serialNumText = string.Empty;
		if (info.eventSubType != BITEventType.BITEventType_Recognize)
		{
			markCount = eventMarkInfoMap.Count;
			absoluteTime = info.absoluteTime;
			info.serialNum = markCount + 1;
			serialNumText = info.serialNum + string.Empty;
			totalLength = (int)GameObjectPanelExtend.getContentRectSize(base.gameObject).x;
			markPosX = totalLength - (markCount + 0.5f) * markWidth;
			GameObject markObj = GameObjectPanelExtend.clone(flagMarkObj);
			GameObjectPanelExtend.setPositionX(markObj, markPosX);
			markObj.name = absoluteTime + string.Empty;
			GameObjectPanelExtend.setParent(markObj, base.gameObject);
			GameObject numTextObj = GameObjectPanelExtend.getChildByName(markObj, "NumText");
			GameObjectPanelExtend.setText(numTextObj, serialNumText);
			GameObjectPanelExtend.setColor(numTextObj, Color.white);
			GameObject backgroundImgObj = GameObjectPanelExtend.getChildByName(markObj, "BackgroundImg");
			GameObject spotImgObj = GameObjectPanelExtend.getChildByName(markObj, "SpotImg");
			GameObject frameImgObj = GameObjectPanelExtend.getChildByName(markObj, "FrameImg");
			if (info.eventType == BITEventType.BITEventType_BranchTimeline)
			{
				GameObjectPanelExtend.setColor(backgroundImgObj, colorPractice);
				GameObjectPanelExtend.setColor(spotImgObj, colorPractice);
				GameObjectPanelExtend.setColor(frameImgObj, colorPractice);
			}
			else
			{
				GameObjectPanelExtend.setColor(backgroundImgObj, colorShow);
				GameObjectPanelExtend.setColor(spotImgObj, colorShow);
				GameObjectPanelExtend.setColor(frameImgObj, colorShow);
			}
			markObjPositionXMap[markPosX] = markObj;
			eventMarkInfoMap[markPosX] = info;
			eventCount = eventMarkInfoMap.Count;
			if (mode == 0)
			{
				GameObjectPanelExtend.setVisible(numTextObj, true);
				GameObjectPanelExtend.setVisible(backgroundImgObj, true);
				GameObjectPanelExtend.setVisible(frameImgObj, true);
			}
			else
			{
				GameObjectPanelExtend.setVisible(numTextObj, false);
				GameObjectPanelExtend.setVisible(backgroundImgObj, false);
				GameObjectPanelExtend.setVisible(frameImgObj, false);
			}
			GameObjectPanelExtend.setVisible(spotImgObj, true);
		}
	}

	/// <summary>
	/// Returns the marker's index in ascending x order together with its x key, or -1 if nothing is
	/// hit. The click is made local by subtracting the bar's position; with a marker at 456, a
	/// local x of 440 is 16 away and counts as a hit. Only BranchTimeline markers count as hits; a
	/// hit on any other marker returns -1, as if nothing were clicked.
	/// </summary>
	private int findClickItem(float clickX, float clickY, out float markPosX)
	{
		int result = -1;
		float markX = 0f;
		markPosX = -1f;
		float barX = GameObjectPanelExtend.getPosition(base.gameObject).x;
		float localClickX = clickX - barX;
		float barY = GameObjectPanelExtend.getPosition(base.gameObject).y;
		float localClickY = clickY - barY;
		if (localClickY < trunkHight)
		{
			markPosX = -1f;
			return -1;
		}
		float[] markPosXArr = markObjPositionXMap.Keys.ToArray();
		if (markPosXArr != null)
		{
			int markCount = markPosXArr.Length;
			for (int i = 0; i < markCount; i++)
			{
				markX = markPosXArr[i];
				if (Math.Abs(localClickX - markX) < markWidth / 2)
				{
					result = i;
					markPosX = markX;
					BITEventNodeInfo value;
					if (eventMarkInfoMap.TryGetValue(markX, out value) && value.eventType != BITEventType.BITEventType_BranchTimeline)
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

	/// <summary>
	/// Outside mode 0, a click only sets bLockModeClick, and only in mode 2. In mode 0, a hit opens
	/// the detail and any other click closes it.
	/// </summary>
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
		int markIndex = findClickItem(position.x, position.y, out markPosX);
		if (markIndex >= 0 && markIndex < eventCount)
		{
			GameObject value;
			if (markObjPositionXMap.TryGetValue(markPosX, out value))
			{
				showEventDetail(markIndex, markPosX);
			}
		}
		else
		{
			hiddenDetail();
		}
	}

	/// <summary>
	/// Restores the previously selected marker, then hides the newly selected one while the detail
	/// panel, built for this bar and event at that x, stands in its place. The removal callback is
	/// registered again each time the panel opens.
	/// </summary>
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
			BITEventNodeInfo eventInfo;
			if (eventDetail != null && eventMarkInfoMap.TryGetValue(eventMarkPosX, out eventInfo))
			{
				eventDetail.setupDetailUI(base.gameObject, eventInfo, eventMarkPosX);
				eventDetail.setEventDetailRemoveCallback(onEventDetailRemove);
				Vector2 detailScreenPos = GameObjectPanelExtend.getScreenPosition(detailObj);
			}
		}
	}

	/// <summary>
	/// Registered with the detail panel as its removal callback. The outer callback fires only if a
	/// marker object existed at that x. After removal, the events are renumbered and reversed so
	/// the rightmost comes first, and showEventLineFlag re-lays all markers from the right edge.
	/// </summary>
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
		BITEventNodeInfo eventInfo;
		if (eventMarkInfoMap.TryGetValue(markPosX, out eventInfo))
		{
			eventMarkInfoMap.Remove(markPosX);
		}
		updateEventInfo();
		BITEventNodeInfo[] events = eventMarkInfoMap.Values.Reverse().ToArray();
		showEventLineFlag(events, currentMode);
	}

	/// <summary>
	/// Walks the events in ascending x order and numbers them downward, so the rightmost event gets
	/// 1; three events at x 360, 408 and 456 get 3, 2 and 1.
	/// </summary>
	public void updateEventInfo()
	{
		int eventTotal = 0;
		float key = 0f;
		float[] markPosXArr = eventMarkInfoMap.Keys.ToArray();
		BITEventNodeInfo eventInfo = null;
		BITEventNodeInfo[] eventInfoArr = eventMarkInfoMap.Values.ToArray();
		if (eventInfoArr != null)
		{
			eventTotal = eventInfoArr.Length;
			for (int i = 0; i < eventTotal; i++)
			{
				eventInfo = eventInfoArr[i];
				if (eventInfo.serialNum != eventTotal - i)
				{
					key = markPosXArr[i];
					eventInfo.serialNum = eventTotal - i;
					eventMarkInfoMap[key] = eventInfo;
				}
			}
		}
		int infoCount = eventMarkInfoMap.Count;
		int markCount = markObjPositionXMap.Count;
		Debug.Log("eventCount________________________" + infoCount + "EventMarkCount____" + markCount);
	}

	/// <summary>
	/// Makes the selected marker visible again and hides the panel; the selection key itself is
	/// kept.
	/// </summary>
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
