/*
 * A Unity panel that lists the shared chord groups in a horizontal warp list and lets the user
 * delete them or reorder them by long-press dragging. Awake wires the warp's item callback and the
 * data's static change callback to this instance, then hides the panel. OnChordNodeChange resizes
 * the list, and OnInit styles each item and attaches its close button and pointer and drag
 * handlers. Show and Hide slide the panel vertically and toggle whether chords may be added. The
 * OK button opens the mode panel, and OnSelectModeClick stores the chosen mode and opens the
 * fingerboard scene.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SimulateFingerboardEntranceCtr : MonoBehaviour
{
	public bool isShow = false;
	private RectTransform rectTransform;
	public UIWarpContent warp;

	public RectTransform contentTrans;

	public GameObject selectModePanel;

	public GameObject okButtonObj;

	private bool deleteMode = true;

	public GameObject closeBtnPrefab;

	public GameObject tipObj;

	/// <summary>
	/// The pending long-press coroutine; there is one field for all items, so it is cleared on
	/// pointer up or when a drag scrolls the list.
	/// </summary>
	public Coroutine scaleCorout;

	// Use this for initialization
	void Awake ()
	{	
		isShow = false;
		UnitySingleton<SimulateFingerboardData>.Instance.Clear ();
		rectTransform = GetComponent<RectTransform> ();
		warp.onInitializeItem = OnInit;
		// Plain assignment replaces any earlier handler, so the static callback always targets the
		// most recently awakened panel.
		SimulateFingerboardData.onChordNodeChange = OnChordNodeChange;
		// Opening the mode panel requires at least one chord group; with none, a toast is shown on
		// the parent instead.
		ClickListener.Get (okButtonObj).onClick = (go) => {
			if (UnitySingleton<SimulateFingerboardData>.Instance.GetChordNodeList ().Count < 1) {
				Singleton<PanelManager>.Instance.ShowToast (1, "请添加和弦组～", transform.parent.gameObject);
			} else {
				selectModePanel.SetActive (true);
			}
		};	

		gameObject.SetActive (false);
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}

	/// <summary>
	/// 和弦组变换
	/// </summary>
	public void OnChordNodeChange (ChordNodeInfor infor, bool isAdd = true)
	{
		int count = UnitySingleton<SimulateFingerboardData>.Instance.GetChordNodeList ().Count;
		if (count > 0) {
			tipObj.SetActive (false);
		} else {
			tipObj.SetActive (true);
		}
		// The first added item initializes the warp with one entry, and later ones grow its data
		// count. Removals are skipped here because the close handler calls DelItem itself.
		if (isAdd) {
			if (count > 1) {
				warp.setDataCount (count);
				warp.refreshCurrentItem ();
			} else {
				warp.Init (1);
			}
		} else {

		}
	}


	/// <summary>
	/// The warp calls this for each item with its data index. The handlers are assigned with "=",
	/// so reinitializing a reused object replaces them rather than stacking them.
	/// </summary>
	private void OnInit (GameObject go, int index)
	{	
		RectTransform rect = go.GetComponent<RectTransform> ();
		ChordNodeInfor infor = UnitySingleton<SimulateFingerboardData>.Instance.GetChordNodeList () [index];
		ChordNodeItem item = go.GetComponent<ChordNodeItem> ();
		item.configUI ((ChordNodeItem castItem) => {
			castItem.CHORD_DIRECTION = ChordNodeItem.ChordDirection.Vertical;
			castItem.CHORD_SIZE = new Vector2 (100f, 110f);
			castItem.SHOW_CHORD_NAME = false;
			castItem.SHOW_FINGER_NUM = true;
			castItem.SHOW_TONE_NAME = true;
			castItem.SHOW_CHORD_NAME_ONLY = false;
			castItem.BORDER_MARGIN_LEFT = 25f;
			castItem.BORDER_MARGIN_RIGHT = 15f;
			castItem.BORDER_MARGIN_TOP = 30f;
			castItem.BORDER_MARGIN_BOTTOM = 10f;
			castItem.FINGER_DOT_WIDTH = 15f;
			castItem.OOXX_WIDTH = 10f;
			castItem.CHORD_NAME_ANCHOR = TextAnchor.MiddleCenter;
			castItem.CHORD_NAME_FONT_SIZE = 10;
			castItem.TONE_NAME_SIZE = 10;
			castItem.BORDER_COLOR = Color.white;
			castItem.BORDER_BG_COLOR = Color.clear;
			castItem.CHORD_BG_COLOR = UtilTools.hexToColor ("0x333333");
			castItem.TEXT_COLOR = Color.white;
			castItem.OOXX_COLOR = Color.white;
			castItem.FINGER_COLOR = UtilTools.hexToColor("0xCC5FEF");
		});
		item.setChordData (infor);

		// A child named "close" is reused if present, so recycled items don't get duplicate
		// buttons.
		Transform closeRect = go.transform.Find ("close");
		if (closeRect == null) {
			closeRect = Instantiate (closeBtnPrefab).transform;
			closeRect.parent = go.transform;
			closeRect.name = "close";
			closeRect.localScale = Vector3.one;
			closeRect.localPosition = Vector3.zero;
			closeRect.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (44, 44);
		}
		// Existing tweens are killed before the endless shake restarts, so reused items don't
		// accumulate shakes.
		closeRect.DOKill ();
		closeRect.DOShakePosition (1f, 1f, 10, 90f, false, true).SetLoops (-1).SetAutoKill ();
		EventTriggerListener.Get (closeRect.gameObject).onClick = (EventData, data) => {
			// The scale is restored after the shrink so the object looks right if the warp reuses
			// it. Index is the shared captured variable, so it reflects any reordering.
			go.transform.DOScale (Vector3.zero, 0.2f).OnComplete (delegate {
				go.transform.localScale = Vector3.one;
				UnitySingleton<SimulateFingerboardData>.Instance.RemoveChordNodeInfor (infor);
				warp.DelItem (index);
			});
		};

		// The neighbour slot indices are captured locals shared by all of this item's handlers, so
		// they persist between events.
		int index1 = index - 1;
		int index2 = index + 1;
		float dragTime = 0;
		float pointStartTime = 0;
		int dragType = 0;

		EventTriggerListener.Get (go).onPointerDown = (EventData, PointerEventData) => {
			pointStartTime = Time.time;
			scaleCorout = StartCoroutine (DelaySetScale (rect, 0.3f));
		};

		EventTriggerListener.Get (go).onPointerUp = (EventData, PointerEventData) => {		
			rect.DOScale (Vector3.one, 0.3f).SetAutoKill ();
			if (scaleCorout != null) {
				StopCoroutine (scaleCorout);
				scaleCorout = null;
			}
		};


		// Bringing the item to the last sibling draws it above its neighbours. A hold longer than
		// 0.3s reorders (type 1); a shorter one scrolls the list (type 2).
		EventTriggerListener.Get (go).onBeginDrag = (EventData, data) => {
			rect.SetAsLastSibling ();
			if (Time.time - pointStartTime > 0.3f) {
				dragType = 1;
			} else {
				dragType = 2;
			}

			// The index is re-read because earlier swaps may have changed it.
			index = go.GetComponent<UIWarpContentItem> ().Index;
			index1 = index - 1;
			index2 = index + 1;
		
			dragTime = 0;
		};

		EventTriggerListener.Get (go).onDrag = (EventData, data) => {
			float extraMoveX = 0f;
			if (dragType != 2) { //拖动
				// Near the right or left 15% of the screen, the content auto-scrolls at 200 units
				// per second within its bounds. extraMoveX keeps the dragged item under the
				// finger; at 60 fps that is about 3.3 units per frame.
				if (contentTrans.anchoredPosition.x <= 1f) {
					if (contentTrans.anchoredPosition.x >= contentTrans.sizeDelta.x * -1f - 1f) {
						if (data.position.x > Screen.width * 0.85f) {
							if (contentTrans.anchoredPosition.x >= contentTrans.sizeDelta.x * -1f + 820f) {
								extraMoveX = Time.deltaTime * 200f;
								contentTrans.localPosition -= new Vector3 (Time.deltaTime * 200f, 0, 0);
							}
						}
						if (data.position.x < Screen.width * 0.15f) {
							if (contentTrans.anchoredPosition.x <= -20f) {
								extraMoveX = Time.deltaTime * 200f * -1f;
								contentTrans.localPosition += new Vector3 (Time.deltaTime * 200f, 0, 0);
							}	
						}
					}
				}

				// Pixel delta is scaled by 800 / Screen.width; on a 1600px-wide screen, a 10px
				// move shifts the item 5 units.
				rect.localPosition += new Vector3 (data.delta.x * 800 / Screen.width + extraMoveX, 0, 0);
				int curIndex = (rect.transform.GetSiblingIndex ());
				// Passing the right slot swaps the item with its neighbour. For example, with
				// index 2 the indices become 3 (left 2, right 4), the data swaps 2↔3, and the
				// neighbour slides to slot 2 with its Index going from 3 to 2.
				if (rect.localPosition.x > warp.getLocalPositionByIndex (index2).x) {
					UIWarpContentItem item = GetWarpItem (index2);
					// If no live item has that index, the swap is skipped for this event, but the
					// item has already moved.
					if (item == null) {
						return;
					}
					index2 = index2 + 1;
					index1 = index1 + 1;
					Debug.LogError (index2);
					UnitySingleton<SimulateFingerboardData>.Instance.SwitchChordNode (index, index2 - 1);
					index = index2 - 1;
					item.transform.DOLocalMoveX (warp.getLocalPositionByIndex (index2 - 2).x, 0.2f);
					item.SetIndex (item.Index - 1);
					rect.GetComponent<UIWarpContentItem> ().Index++;	
				} else if (rect.localPosition.x < warp.getLocalPositionByIndex (index1).x) {
					UIWarpContentItem item = GetWarpItem (index1);
					if (item == null) {
						return;
					}
					index1 = index1 - 1;
					index2 = index2 - 1;
					UnitySingleton<SimulateFingerboardData>.Instance.SwitchChordNode (index, index2 - 1);
					index = index2 - 1;
					item.transform.DOLocalMoveX (warp.getLocalPositionByIndex (index1 + 2).x, 0.2f);
					item.SetIndex (item.Index + 1);
					rect.GetComponent<UIWarpContentItem> ().Index--;	
				}
			} else {
				contentTrans.localPosition += new Vector3 (data.delta.x * 800 / Screen.width, 0, 0);
			
				if (scaleCorout != null) {
					StopCoroutine (scaleCorout);
					scaleCorout = null;
				}
			}
		};

		// index2 - 1 always equals the current index, so the item snaps into its own slot.
		EventTriggerListener.Get (go).onEndDrag = (EventData, data) => {
			rect.DOScale (Vector3.one, 0.1f).SetAutoKill ();
			rect.DOLocalMoveX (warp.getLocalPositionByIndex (index2 - 1).x, 0.3f).OnComplete (delegate {
				
			});
		};
	}

	IEnumerator DelaySetScale (RectTransform rect, float time)
	{
		yield return new WaitForSeconds (time);
		// Vibration and a 1.1 scale signal that the press became a long press.
		Handheld.Vibrate ();
		rect.DOScale (Vector3.one * 1.1f, 0.1f).SetAutoKill ();
	}

	/// <summary>
	/// Linear search over live items; returns null when no item has that index.
	/// </summary>
	public UIWarpContentItem GetWarpItem (int index)
	{
		foreach (UIWarpContentItem item in warp.GetListItem) {
			if (item.Index == index) {
				return item;
			}
		}
		return null;
	}

	public void Show ()
	{
		UnitySingleton<SimulateFingerboardData>.Instance.canAddChordInfor = true;
		if (!isShow) {
			gameObject.SetActive (true);
			// DOComplete jumps any running slide to its end, firing its callback. isShow is set
			// only after the slide finishes, so a Hide during slide-in only clears the flag.
			rectTransform.DOComplete ();
			rectTransform.DOAnchorPosY (-200f, 0.5f).SetAutoKill ().OnComplete (() => {
				isShow = true;
			});
		}
	}

	public void Hide ()
	{
		UnitySingleton<SimulateFingerboardData>.Instance.canAddChordInfor = false;
		if (isShow) {
			rectTransform.DOComplete ();		
			rectTransform.DOAnchorPosY (0, 0.5f).SetAutoKill ().OnComplete (() => {
				gameObject.SetActive (false);
				isShow = false;
			});
		}
	}

	/// <summary>
	/// 选择练习方式（固定节奏 / 自由练习），进入模拟指板
	/// </summary>
	public void OnSelectModeClick (int mode)
	{
		selectModePanel.SetActive (false);
		// The integer from the button is cast directly to the practice mode enum.
		UnitySingleton<SimulateFingerboardData>.Instance.currentType = (SimulateFingerboardType)mode;
		UnitySingleton<AISceneManager>.Instance.Open ("SimulateFingerboardScene");
	}

	void OnDestroy ()
	{
		UnitySingleton<SimulateFingerboardData>.Instance.canAddChordInfor = false;
	}
}
