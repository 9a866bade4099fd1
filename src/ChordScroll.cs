/*
 * Shows a horizontal, scrollable strip of guitar or ukulele chord diagrams, lets the user pick
 * one, and ties the picked chord to native chord recognition and string lights. Show reads
 * ChordGroupData from a BITResource, passes tuning, capo and key to AudioProcess through
 * initAudioWarp, then addChords builds one ChordNode per chord and autoLayout sizes the strip.
 * During playback, Move drives scrolling and DoEvent drives selection; Update advances queued
 * scroll steps each frame. Recognition results arrive on a static callback that reaches the
 * component through the static instance field and updates the selected node. chordObjs and
 * chordNodes are parallel lists, and currentChordIndex of -1 means no chord is selected.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;
using AOT;
using BIT;

public class ChordScroll : MonoBehaviour, IBITResourceChordObject, IBITResourceRecognizeObject, IBITResourceObject, IBITResourceObjectBase
{
	/// <summary>
	/// String count handed to the light control; addChords sets it to 6 for type 0 and 4 for any
	/// other type.
	/// </summary>
	private int stringNum = 6;
	private RectTransform content;
	private ScrollRect scrollRect;
	private GameObject viewObj;
	private GameObject ContentObj;
	private EventTrigger trigger;
	private CCStaveSpriteSet spriteSet;
	/// <summary>
	/// Read by the static audio callback to find its target; Start and initAudioWarp overwrite it,
	/// so only the most recent ChordScroll receives recognition results.
	/// </summary>
	private static ChordScroll instance;

	private int chordType;

	HorizontalLayoutGroup hLayoutGroup;

	Image background;

	private GameObject closeBtnObj;
	private Button closeButton;

	/// <summary>
	/// Passed unchanged to recognizeClickCallback; setRecognizeMode changes it.
	/// </summary>
	private int recongnizeMode = 2;

	/// <summary>
	/// Playback scroll state: _bitPlayTime is the running clock in milliseconds, _scrollMoveTimes
	/// holds absolute times parallel to _scrollMoveData, and _curScrollDataIndex is the next step
	/// to apply.
	/// </summary>
	private int _bitPlayTime;
	private int _curScrollDataIndex;
	private BITEventData_Move[] _scrollMoveData;
	private int[] _scrollMoveTimes;
	private bool _doScrollMoving = false;

	private bool isRecognzeEnable = false;
	private float[] curChordFreArr;

	public int[] turnArr;
	public int capo;
	public int key;

	private BITResource _curBITResource;
	onResRemoveCallBack removeCallback;
	onChordDataCallBack chordDataCallback;
	onSetIndexCallBack setIndexCallback;
	onScrollCallBack scrollCallback;
	onRecognizeClickCallback recognizeClickCallback;

	private int currentChordIndex = -1;
	private int chordW = 164;
	private float chordH = 200.0f;
	private float ScrollH;
	private float ScrollW = 561;
	/// <summary>
	/// Widest the viewport may grow; content wider than this scrolls inside it.
	/// </summary>
	private float ScrollWLimit = 561;
	private int chordCount = 0;
	private float chordPadding = 20;
	/// <summary>
	/// Horizontal padding applied on both sides of the strip, hence the "left * 2" in the width
	/// formulas.
	/// </summary>
	int left = 8;
	/// <summary>
	/// chordObjs[i] is the GameObject drawn by chordNodes[i]; both lists are filled and cleared
	/// together.
	/// </summary>
	private List<GameObject> chordObjs = new List<GameObject>();
	private List<ChordNode> chordNodes = new List<ChordNode>();
  /// <summary>
  /// Templates loaded once per component and cloned for every chord of that type.
  /// </summary>
  GameObject GuitarChordObj;
  GameObject UkuleleChordObj;

	private bool isDragging=false;
	void OnGUI ()
	{
		
		GUI.depth = -1000;
		
		// fully encapsulated scaling-only matrix
		GUI.matrix = Matrix4x4.TRS (new Vector3 (-100, -100, 0), Quaternion.identity, new Vector3 (0.1f, 0.1f, 0.1f));
		
		GUILayout.BeginVertical ("box", GUILayout.MaxWidth (1));
		GUILayout.EndVertical ();
	}

	public BITResource GetBITResource ()
	{
		return _curBITResource;
	}

	public bool isShowing ()
	{
		return this.gameObject.isVisible ();
	}

	public void registerChordDataCallback (onChordDataCallBack callback)
	{
		chordDataCallback = callback;
	}

	public void registerSetIndexCallback (onSetIndexCallBack callback)
	{
		setIndexCallback = callback;
	}

	public void registerScrollCallback (onScrollCallBack callback)
	{
		scrollCallback = callback;
	}

	/// <summary>
	/// Reparents the close button to this object with a top-left anchor and wires its click to
	/// onClose.
	/// </summary>
	public void registerRemoveCallback (GameObject closeObj, onResRemoveCallBack callback)
	{

		if (closeObj != null) {
			closeBtnObj = closeObj;
			closeBtnObj.setAnchorsPoint (new Vector2 (0, 1));//左上角锚
			closeBtnObj.setParent(this.gameObject);
			closeButton = closeBtnObj.GetComponent<Button> ();
			if (closeButton != null) {
				closeButton.onClick.AddListener (
				delegate() {
					onClose ();
				}
				);
			}
		}
		removeCallback = callback;
	}

	/// <summary>
	/// Attaches the remove and recognize controls to this item; it replaces any removeCallback set
	/// earlier.
	/// </summary>
	public void registerOpreateCallback (GameObject oprateObj, ItemOperate itemOperate, onResRemoveCallBack callback, onRecognizeClickCallback callback1)
	{
			
		if (itemOperate != null) {
			itemOperate.addToItem (this.gameObject, ResourceType.ResourceType_Chord, new Vector2 (1, 0), new Vector2 (1, 1), new Vector2 (0, 0));
			EventTriggerListener.Get (itemOperate.removeObj).onClick = onRemoveClick;
			EventTriggerListener.Get (itemOperate.recognizeObj).onClick = onRecognizeClick;
		}
			
		removeCallback = callback;
		recognizeClickCallback = callback1;
	}

		public void onRecognizeClick (GameObject obj, PointerEventData eventData){
		if(recognizeClickCallback!=null){
			recognizeClickCallback(this,ResourceType.ResourceType_Chord,recongnizeMode);
		}
		}

	public void onRemoveClick (GameObject obj, PointerEventData eventData)
	{
		onClose ();
	}

	/// <summary>
	/// The remove callback runs before the object is deactivated, so the callback still sees it
	/// active.
	/// </summary>
	public void onClose ()
	{
		BLEHelper.instance.TurnOffAllLight();
		if (removeCallback != null) {
			removeCallback (this);
		}
		this.gameObject.SetActive (false);
	}


	/// <summary>
	/// The instance is returned inactive; Show parents and activates it.
	/// </summary>
	public static ChordScroll Create ()
	{
		ChordScroll chordScroll;

		GameObject _chordScroll  = GameObject.Instantiate (Resources.Load<GameObject>("Prefabs/Chords/ChordScroll")) as GameObject;
		chordScroll  =_chordScroll.GetComponent<ChordScroll>();

		// 创建的时候应该隐藏
		_chordScroll.SetActive (false);

		return chordScroll;
	}

	public void ShowEvent (GameObject parent, BITResource bitResource, BITShowMode mode, BITEvent showEvent)
	{
		Show (parent, bitResource, mode);
	}

	/// <summary>
	/// Showing the same resource id again keeps the built chords and only clears the selection:
	/// clearHighLight sets currentChordIndex to -1, then setCurrentIndex(-1, -1) matches that
	/// index, resets alpha, turns the lights off and reports -1. A different resource rebuilds the
	/// strip.
	/// </summary>
	public void Show (GameObject parent, BITResource bitResource, BITShowMode mode)
	{
		this.gameObject.setParent (parent);
		this.gameObject.SetActive (true);
		resetShowMode (mode, parent);
		if (_curBITResource != null) {
			if (_curBITResource.id == bitResource.id) {
				clearHighLight ();
				setCurrentIndex (-1, -1);
				return;
			} else {
				clearChord ();
			}
		}
		_curBITResource = bitResource;

		ChordGroupData chordData = (ChordGroupData)bitResource.data;

		// Without tuning values a fixed four-value array is used.
		if (chordData.tunerInfo.values != null && chordData.tunerInfo.values.Length > 0) {
			turnArr = chordData.tunerInfo.values;
		} else {
			turnArr = new int[] {69, 64, 60, 67};
		}
		capo = chordData.capo;
		key = (int)chordData.addKey;

		initAudioWarp (turnArr, capo, key);
		addChords (chordData.type, chordData.chordInforArr);
	}

	/// <summary>
	/// Record and Master modes turn recognition off, Branch turns it on; any other mode leaves it
	/// as it was.
	/// </summary>
	private void resetShowMode (BITShowMode mode, GameObject parent)
	{
		switch (mode) {
		case BITShowMode.BITShowMode_Record:
    case BITShowMode.BITShowMode_Master:
      setRecognizeEnable(false);
      break;
    case BITShowMode.BITShowMode_Branch:
			setRecognizeEnable (true);
			break;
		}
	}

	/// <summary>
	/// Does nothing when already inactive, so lights and recognition are touched only once.
	/// </summary>
	public void Hidden ()
	{
		if (this.isActiveAndEnabled) {
			BLEHelper.instance.TurnOffAllLight();
			this.gameObject.SetActive (false);
			setRecognizeEnable (false);
		}
	}

	public void BITPlay (BITEvent bitEvent, int curTime, bool isPlay,float bitSpeed = 1.0f)
	{
	}

	/// <summary>
	/// Stops only the per-frame scroll steps; the ContentObj position stays where it is.
	/// </summary>
	public void BITPause (BITEvent? bitEvent, bool userPaused)
	{
		_doScrollMoving = false;
	}

	/// <summary>
	/// While playing, the scroll steps are queued and applied frame by frame; otherwise the strip
	/// jumps straight to the position for curTime.
	/// </summary>
	public void Move (BITEvent bitEvent, int curTime, bool isPlay)
	{
		if (this.isActiveAndEnabled) {
			if (bitEvent.type == BITEventType.BITEventType_Scroll) {
				
				BITEvent_Scroll scrollEvent = (BITEvent_Scroll)bitEvent.obj;
				if (isPlay) {
					
					BITEventData_Move[] scrollMoveData = scrollEvent.children;
					StartScrollDataMove (scrollMoveData, bitEvent.absoluteTime, curTime);

				} else {
					
					scrollToTime (scrollEvent, bitEvent.absoluteTime, curTime);
				}
			
			}
		}

	}

	/// <summary>
	/// Child times are deltas added up from eventTime; the x of the last step reached by curTime
	/// wins, or 0 if none is reached. x scales the overflow width: viewport 561 and content 1000
	/// with x 0.5 give position -219.5.
	/// </summary>
	void scrollToTime (BITEvent_Scroll finalEvent, int eventTime, int curTime)
	{

		BITEventData_Move[] moveDatas = finalEvent.children;
		int n = moveDatas.Length;

		float aTime = eventTime;
		float lastX = 0;
		for (int i = 0; i < n; i++) {
			aTime += moveDatas [i].time;
			if (aTime <= curTime) {
				lastX = moveDatas [i].x;
			} else {
				break;
			}
		}
		ContentObj.setAnchorsPoint (new Vector2 (0, 1));
		ContentObj.setPositionX ((this.gameObject.getContentSize ().x - ContentObj.getContentSize ().x) * lastX);
	}

	/// <summary>
	/// Turns the deltas into absolute times and starts at the last step strictly before curTime:
	/// eventTime 1000 with deltas 200, 300, 500 gives 1200, 1500, 2000, and curTime 1600 gives
	/// index 1, which the next frame applies at once.
	/// </summary>
	private void StartScrollDataMove (BITEventData_Move[] moveData, int eventTime, int curTime)
	{
		_bitPlayTime = curTime;
		_scrollMoveData = moveData;
		_curScrollDataIndex = 0;
		int n = moveData.Length;
		
		_scrollMoveTimes = new int[n];
		int aTime = eventTime;
		for (int i = 0; i < n; i++) {
			aTime += _scrollMoveData [i].time;
			_scrollMoveTimes [i] = aTime;
			if (aTime < curTime) {
				_curScrollDataIndex = i;
			}
		}
		ContentObj.setAnchorsPoint (new Vector2 (0, 1));

		_doScrollMoving = true;
	}

	/// <summary>
	/// Applies at most one step per frame, then stops after the last step.
	/// </summary>
	void _updateScrollMove ()
	{
		
		if (_doScrollMoving) {
			// deltaTime is in seconds; the play clock counts milliseconds.
			_bitPlayTime += (int)(Time.deltaTime * 1000);
			int playTime = _scrollMoveTimes [_curScrollDataIndex];
			if (playTime <= _bitPlayTime) {
				BITEventData_Move ed = _scrollMoveData [_curScrollDataIndex];
				ContentObj.setPositionX ((gameObject.getContentSize ().x - ContentObj.getContentSize ().x) * ed.x);
				if (_curScrollDataIndex != _scrollMoveData.Length - 1) {
					_curScrollDataIndex++;
				} else {
					_doScrollMoving = false;
				}
			}
		}
	}

	/// <summary>
	/// Only the paused path does anything, by seeking through the chord data to curTime.
	/// </summary>
	public void PlaybackData (BITEvent bitEvent, int curTime, bool isPlay)
	{
		if (this.isActiveAndEnabled) {
			BITEvent_ChordData chordDataEvent = (BITEvent_ChordData)bitEvent.obj;

			if (isPlay) {
				BITEventData_ChordData[] chordDataSets = chordDataEvent.children;
			} else {
				palybackDataToTime (chordDataEvent, bitEvent.absoluteTime, curTime);

			}
		}
	}

	/// <summary>
	/// Adds up the child time deltas the same way scrollToTime does to reach the status in effect
	/// at curTime.
	/// </summary>
	void palybackDataToTime (BITEvent_ChordData finalEvent, int eventTime, int curTime)
	{
		BITEventData_ChordData[] dataArr = finalEvent.children;
		int n = dataArr.Length;
		int[] lastStatus;
		float aTime = eventTime;
		for (int i = 0; i < n; i++) {
			aTime += dataArr [i].time;
			if (aTime <= curTime) {
				lastStatus = dataArr [i].status;
			} else {
				break;
			}
		}
		Debug.Log ("palybackDataToTime to lastStatus ");
	}

	/// <summary>
	/// SetIndex events change the selection only while this component is active.
	/// </summary>
	public void DoEvent (BITEvent bitEvent, int curTime)
	{
		if (bitEvent.type == BITEventType.BITEventType_SetIndex) {
			
			BITEvent_SetIndex setIndexEvent = (BITEvent_SetIndex)bitEvent.obj;
			if (this.isActiveAndEnabled) {
				setCurrentIndex (setIndexEvent.index, setIndexEvent.beatIndex);				
			}
		}
		if (bitEvent.type == BITEventType.BITEventType_Recognize) {
			BITEvent_SetRecognize recognizeEvent = (BITEvent_SetRecognize)bitEvent.obj;
		}

	}

	/// <summary>
	/// The flag is read by the static audio callback; the native chord calculation is also switched
	/// on or off to match.
	/// </summary>
	public void setRecognizeEnable (bool enable)
	{
		isRecognzeEnable = enable;
		if (enable) {
			startRecognize ();
		} else {
			stopRecognize ();
		}
	}

	public void setRecognizeMode (int mode)
	{
		recongnizeMode = mode;
	}

	/// <summary>
	/// Registers the static callback and the chord settings but leaves calculation off (0) until
	/// startRecognize enables it.
	/// </summary>
	public void initAudioWarp (int[] turnArr, int capo, int key)
	{
		instance = this;
		AudioProcess.AudioProcess.setChordCallBack (audioCallBackWithValid);
		AudioProcess.AudioProcess.setChordInfor (turnArr, capo, key);
		AudioProcess.AudioProcess.enableChordCal (0);
  }

	private void startRecognize ()
	{
		AudioProcess.AudioProcess.enableChordCal (1);
	}

	private void stopRecognize ()
	{
		AudioProcess.AudioProcess.enableChordCal (0);
	}

	/// <summary>
	/// Returns early unless recognition is on. On Android the conversion and update are queued to
	/// the main thread through Loom; on other platforms they run inline. Only the first ToneData
	/// element is used.
	/// </summary>
	[MonoPInvokeCallback(typeof(AudioProcess.ChordToneCallBackDelegate))]
	public static void audioCallBackWithValid (IntPtr toneDataArrPtr, int length)
	{
		if (!instance.isRecognzeEnable) {
			return;
		}
		if (PlatformUtil.isAndroid ()) {
			Loom.QueueOnMainThread (() => {
				AudioProcess.ToneData[] queuedToneDataArr = AudioProcess.AudioProcess.convertToneDataArr (toneDataArrPtr, length);
				AudioProcess.ToneData queuedData = queuedToneDataArr [0];
				instance.setChordStatus (queuedData.chord_status, queuedData.chord_statusArr, queuedData.chord_freArr);
			});
		} else {
			AudioProcess.ToneData[] toneDataArr = AudioProcess.AudioProcess.convertToneDataArr (toneDataArrPtr, length);
			AudioProcess.ToneData data = toneDataArr [0];
			instance.setChordStatus (data.chord_status, data.chord_statusArr, data.chord_freArr);
		}
	}

	/// <summary>
	/// Stores the expected frequencies of the chosen chord; setChordStatus passes them to the node
	/// to compare with the detected ones.
	/// </summary>
	void setChordFre (ChordNode chord)
	{
		int[] setResult = AudioProcess.AudioProcess.fretArrToDataArr (chord.fretArr,0,-1);
		curChordFreArr = AudioProcess.AudioProcess.setChordFreArr (setResult);
	}

	/// <summary>
	/// Ignored when nothing is selected, no per-string array arrived, or the strip is inactive. A
	/// status of 0 is not reported to setIndexCallback, but the node is still updated.
	/// </summary>
	void setChordStatus (int status, int[] statusArr, float[] freArr)
	{
		if (currentChordIndex == -1 || statusArr == null || !this.isActiveAndEnabled) {
			return;
		}
		if (setIndexCallback != null && status != 0) {
			setIndexCallback (this, currentChordIndex, status);
		}
		ChordNode cord = chordNodes [currentChordIndex];
		cord.updateChordStatus (status, statusArr, freArr, curChordFreArr, 0, true);

	}

	public GameObject GetGameObject ()
	{
		return this.gameObject;
	}


	/// <summary>
	/// Expects a "Viewport" child holding a "Content" child; later code moves ContentObj to scroll.
	/// </summary>
	void Awake ()
	{
		scrollRect = this.gameObject.GetComponent<ScrollRect> ();
		viewObj = this.gameObject.getChildByName ("Viewport");
		ContentObj = viewObj.getChildByName ("Content");
		trigger = this.GetComponent<EventTrigger> ();
		scrollRect.onValueChanged.AddListener (onValueChanged);
		hLayoutGroup = ContentObj.GetComponent<HorizontalLayoutGroup> ();
		background = this.gameObject.GetComponent<Image> ();
		spriteSet = CCStaveSpriteSet.Instance;
	}

	// Use this for initialization
	void Start ()
	{
		// Clicks on the strip itself are resolved to a chord by position in onScrollClick.
		instance = this;
		EventTriggerListener.Get (this.gameObject).onScrollClick = onScrollClick;
		showBackgroud (false);
	}

	/// <summary>
	/// Centers the chords vertically using the first chord's height: ScrollH 240 and chordH 200
	/// give 20 at top and bottom.
	/// </summary>
	public void autoLayout ()
	{
		if (chordObjs != null && chordObjs.Count > 0) {
			chordH = chordObjs [0].getContentSize ().y;
		}
		int vPadding = (int)((ScrollH - chordH) / 2f);
		setLayout (left, vPadding, chordPadding);
	}

	/// <summary>
	/// chordPadding is updated before the width is computed. Three chords give (164 + 20) * 3 + 16
	/// = 568, above 561, so the viewport stays at 561 and the content becomes 568 and scrolls. Two
	/// chords give 384, so the viewport shrinks to 384 and the content width is left as addChords
	/// set it.
	/// </summary>
	public void setLayout (int hPadding, int vPadding, float spacing)
	{
		chordPadding = spacing;
		if (hLayoutGroup != null) {
			hLayoutGroup.padding.left = hPadding;
			hLayoutGroup.padding.right = hPadding;
			hLayoutGroup.padding.top = vPadding;
			hLayoutGroup.padding.bottom = vPadding;
			hLayoutGroup.spacing = spacing;
		}
		float w = (chordW + chordPadding) * chordCount + left * 2;
		if (w < ScrollWLimit) {

			this.gameObject.setContentSizeX (w);
			ScrollW = w;
		} else {
			ScrollW = ScrollWLimit;
			this.gameObject.setContentSizeX (ScrollWLimit);
			ContentObj.setContentSizeX (w);
		}



	}

	/// <summary>
	/// Sets padding and spacing only; unlike the other overload it neither changes chordPadding nor
	/// resizes anything.
	/// </summary>
	public void setLayout (int l, int r, int t, int b, float p)
	{
		if (hLayoutGroup != null) {
			hLayoutGroup.padding.left = l;
			hLayoutGroup.padding.right = r;
			hLayoutGroup.padding.top = t;
			hLayoutGroup.padding.bottom = b;
			hLayoutGroup.spacing = p;
		}
	}

	/// <summary>
	/// Fetches the Image on demand when Awake has not yet cached it.
	/// </summary>
	public bool isBackgroundShowing ()
	{
		bool isShowing = false;
		if (background == null) {
			background = this.gameObject.GetComponent<Image> ();
		}
		if (background != null) {
			isShowing = background.enabled;
		}
		return isShowing;
	}

	public void showBackgroud (bool show)
	{
		if (background != null) {
			background.enabled = show;
		}
	}

	/// <summary>
	/// Bounds-checked against chordCount, so no node is touched when nothing is selected.
	/// </summary>
	public void updateChordStatus (int status)
	{
		int index = currentChordIndex;
		if (index >= 0 && index < chordCount) {
			ChordNode node = chordNodes [currentChordIndex];
			if (node != null) {
				
				node.updateChordStatus (status);
			
			}
		}
	}

	/// <summary>
	/// A negative status means a selection change. Picking the selected index again deselects it
	/// and turns the lights off. Any other index is selected: it is highlighted (which lights its
	/// frets) at full alpha while the others drop to 0.8. A status of 0 or more only updates the
	/// node of the current chord.
	/// </summary>
	public void setCurrentIndex (int index, int status)
	{
		if (status < 0) {
			
			if (index == currentChordIndex) {
				currentChordIndex = -1;
				setHighLight (index, false);
				clearAlpha ();
				BLEHelper.instance.TurnOffAllLight();
			} else {
				currentChordIndex = index;
				int n = chordObjs.Count;
				for (int i = 0; i < n; i++) {
					setHighLight (i, index == i);
					GameObject obj = chordObjs [i];
					if (index == i) {
						obj.setAlphaAll (1.0f);
					} else {
						obj.setAlphaAll (0.8f);
					}
				}
			}

			if (setIndexCallback != null) {
				setIndexCallback (this, currentChordIndex, -1);
			}
			// Loads the expected frequencies of the newly selected chord for recognition.
			if (currentChordIndex >= 0) {
				ChordNode chord = chordNodes [currentChordIndex];
				setChordFre (chord);
			}

		} else {
			if (index >= 0 && index == currentChordIndex) {
				ChordNode chord = chordNodes [currentChordIndex];
				chord.updateChordStatus (status);
			}
	
		}
	}
	void clearAlpha(){
		int n = chordObjs.Count;
		for (int i = 0; i < n; i++) {
			GameObject obj = chordObjs [i];
			obj.setAlphaAll (1.0f); 
		}
	}
	/// <summary>
	/// Removes highlights and the selection but leaves alpha and the lights as they are.
	/// </summary>
	void clearHighLight ()
	{
		int n = chordObjs.Count;
		for (int i = 0; i < n; i++) {
			setHighLight (i, false);
		}
		currentChordIndex = -1;
	}

	/// <summary>
	/// Toggles the node highlight without touching the lights.
	/// </summary>
	void switchHighLight (int index)
	{
		if (index >= 0 && index < chordObjs.Count) {
			ChordNode node = chordNodes [index];
			if (node.isHighLight) {
				node.setHighLight (false);
			} else {
				node.setHighLight (true);
			}
		}
	}

	/// <summary>
	/// Turning a highlight on also lights that chord's frets; turning it off does not switch the
	/// lights off.
	/// </summary>
	void setHighLight (int index, bool highLight)
	{
		if (index >= 0 && index < chordObjs.Count) {
			ChordNode node = chordNodes [index];
			node.setHighLight (highLight);
			if (highLight) {
				BLEHelper.instance.TurnOnLight(stringNum, node.fretArr, false, 0);

			}
		}
	}

	/// <summary>
	/// The offset is index * (chordW + chordPadding), so index 2 moves the content to -368; no
	/// clamp is applied.
	/// </summary>
	public void scrollTo (int index)
	{
		if (index >= 0 && index < chordObjs.Count) {
			ContentObj.setAnchorsPoint (new Vector2 (0, 1));
			float x = chordW * index + chordPadding * index;
			ContentObj.setPositionX (-x);
		}
	}

	/// <summary>
	/// Clamps so the last chord ends at the viewport's right edge instead of leaving empty space.
	/// The animation always starts from 0, not from the current position.
	/// </summary>
	public void smoothScrollTo (int index)
	{
		if (index >= 0 && index < chordObjs.Count) {
			ContentObj.setAnchorsPoint (new Vector2 (0, 1));
			float x = chordW * index + chordPadding * index;
			float contentW = ContentObj.getContentSize ().x;
			if (x > contentW - ScrollW) {
				x = contentW - ScrollW;
			}
			StartCoroutine (smoothScroll (0, -x));
		}
	}

	/// <summary>
	/// t grows by 0.01 each frame, so the move lasts about 101 frames whatever the frame rate.
	/// </summary>
	IEnumerator smoothScroll (float current, float des)
	{
		float t = 0;
		while (t <= 1) {
			float testValue = Mathf.Lerp (current, des, t);	
			t += 0.01f;
			ContentObj.setPositionX (testValue);	
			yield return 0;
		}
		yield return 0;
	}

	/// <summary>
	/// The template objects are not children of ContentObj and survive, so later addChords calls
	/// reuse them.
	/// </summary>
	public void clearChord ()
	{
		if (ContentObj != null) {
			ContentObj.removeAllChildren ();
		}
		chordCount = 0;
		currentChordIndex = -1;
		chordObjs.Clear ();
		chordNodes.Clear ();
	}

	/// <summary>
	/// An empty or null array returns without clearing the current chords. ScrollH and ScrollW are
	/// taken from the object's size only on the first call, while ScrollH is still 0.
	/// </summary>
	public void addChords (int type, RALVEBEXParse.ChordInfor[] chordArr)
	{
		if (chordArr == null || chordArr.Length == 0) {
			return;
		}
		if (ScrollH == 0) {//小于1表示还没记录了
			Vector2 size = this.gameObject.getContentSize ();
			ScrollH = size.y;
			ScrollW = size.x;
		}
		clearChord ();
    chordCount = chordArr.Length;
    chordType = type;
    // Type 0 builds guitar nodes; every other type builds ukulele nodes.
    stringNum = type == 0 ? 6 : 4;
    float w = chordCount * chordW + chordCount * chordPadding + left * 2;
    ContentObj.setContentSizeX(w);

    for (int i = 0; i < chordCount; i++)
    {
      RALVEBEXParse.ChordInfor chordInfor = chordArr[i];
      GameObject obj;
      if (chordType == 0)
      {

        if (GuitarChordObj == null)
        {
          GuitarChordObj = Instantiate(Resources.Load("Prefabs/Chords/ChordNew")) as GameObject;
        }
        obj = GuitarChordObj.clone(false, string.Empty);

        ChordNode chord = new ChordNode(obj, spriteSet, chordInfor, chordType, 1f);
        chord.drawChordUI();
        chordNodes.Add(chord);
      }
      else
      {
        if (UkuleleChordObj == null)
        {
          UkuleleChordObj = Instantiate(Resources.Load("Prefabs/Chords/UkuleleChordNew")) as GameObject;
        }
        obj = UkuleleChordObj.clone(false, string.Empty);
        ChordNode chord = new UkuleleChordNode(obj, spriteSet, chordInfor, chordType, 1f);
        chord.drawChordUI();
        chordNodes.Add(chord);
      }

      // The "Chord" + index name lets onItemClick recover the index.
      obj.name = "Chord" + i;
      ContentObj.addChild(obj);
      chordObjs.Add(obj);

    }
		autoLayout ();
	}

	public void onItemClick (GameObject obj, PointerEventData eventData)
	{
		string iName = obj.name.Substring ("Chord".Length);
		int index = -1;
		int.TryParse (iName, out index);
	}

	/// <summary>
	/// Selection by click goes through setCurrentIndex with status -1, so clicking the selected
	/// chord deselects it.
	/// </summary>
	public void onScrollClick (GameObject obj, PointerEventData eventData)
	{
		int index = -1;
		Vector2 pos = eventData.position;
		index = findClickItem (pos.x, pos.y);
		if (index >= 0 && index < chordCount) {
			setCurrentIndex (index, -1);
		}
	}

	/// <summary>
	/// Converts a screen x into content coordinates: find the strip's left edge (shifted back by
	/// anchor x times ScrollW), then add the distance already scrolled. With scrollX 100, anchor 0,
	/// contentX -184 and click 300, the result is 384. A chord is hit when that value is within
	/// half its width of its x position.
	/// </summary>
	private int findClickItem (float clickX, float clickY)
	{
		float scrollX = this.gameObject.getScreenPosition ().x;
		float contentX = ContentObj.getPosition ().x;
		float dstScrollX = scrollX;
		Vector2 achor = this.gameObject.getAnchorPoint ();
		Debug.Log ("ChordScrollClick:" + clickX + "  scrollX" + scrollX + " contentX" + contentX);
		if (achor.x > 0) {
			dstScrollX = scrollX - ScrollW * achor.x;
		
		}
		float relClick = clickX - dstScrollX + Math.Abs(contentX);
		int clickItem = -1;
		for (int spos = 0; spos < chordCount; spos++) {
			GameObject obj = chordObjs [spos];
			if (Math.Abs(relClick - obj.getPosition ().x) < obj.getContentSize ().x / 2f) {
				clickItem = spos;
				break;
			}
		}
		return clickItem;
	}

	/// <summary>
	/// Forwards the ScrollRect's normalized position to scrollCallback.
	/// </summary>
	public void onValueChanged (Vector2 v2)
	{
		float x = v2.x;
		if (scrollCallback != null) {
			scrollCallback (this, v2.x, v2.y);
		}
	}

	public void startDrag (BaseEventData data)
	{
		isDragging=true;
	}

	public void stopDrag (BaseEventData data)
	{
		isDragging=false;
	}
	/// <summary>
	/// These forwarders pass EventTrigger drag events on to the ScrollRect so dragging still
	/// scrolls the strip.
	/// </summary>
	public void onbeginDrag(PointerEventData data){
		scrollRect.OnBeginDrag (data);
	}
	public void onEndDrag(PointerEventData data){
		scrollRect.OnEndDrag(data);
	}
	public void OnDrag0(PointerEventData eventData)
	{
		scrollRect.OnDrag (eventData);
	}

	public void OnDrag(PointerEventData eventData)
	{
		int stopX = (int)scrollRect.transform.position.x;

		int move = (int)eventData.delta.x;
	}
	/// <summary>
	/// Advances playback scrolling once per frame.
	/// </summary>
	void Update ()
	{
		_updateScrollMove ();
	}
}
