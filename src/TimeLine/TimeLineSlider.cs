/*
 * Draws event and group marks on a Unity slider used as a timeline, maps clicks on those marks to
 * detail, removal and adjustment actions, and limits where the slider may move depending on the
 * mode. Event infos come in through showEventLineFlag or addOneNode. Each becomes a cloned mark
 * placed at absoluteTime * width / totalTime and is indexed in sorted maps by pixel x and by
 * absolute time. Click handling, detail display and removal all look marks up through these maps.
 * setTotalTime must be called with a positive value before marks are placed, since positions
 * divide by totalTime. The mode set through setMode decides whether marks show their full badge or
 * only a spot, whether clicks open details, and how slider drags are clamped or frozen.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using BIT;
using BITModel;
using UnityEngine.UI;

namespace TimeLine
{
    public class TimeLineSlider : MonoBehaviour
    {
        /// <summary>
        /// Parent of the event marks; its rect width is read as the timeline's pixel length
        /// (totalLength) before every position calculation.
        /// </summary>
        private GameObject eventMarkContainerObj;
        /// <summary>
        /// Template instantiated in Awake and cloned once per event mark; the clones, not this
        /// object, are positioned and parented.
        /// </summary>
        private GameObject flagMarkObj;
        /// <summary>
        /// Template cloned once per group mark in showEventGroupFlag.
        /// </summary>
        private GameObject groupMarkObj;
        //事件名称
        private GameObject detailObj;
		/// <summary>
		/// Hosts the TimeAdjust component; it is parented to this slider in Start and moved to the
		/// cursor by showTimeAdjustor.
		/// </summary>
		private GameObject timeAdjustObj;
        /// <summary>
        /// Highlight drawn from currentLockStartTime to timelineLockTime, sized and placed by
        /// showLockStatus.
        /// </summary>
        private GameObject lockAreaObj;
        private EventDetail eventDetail;
        private Slider slider;
		private TimeAdjust timeAdjust;
        //标记物体的时间与标记物体的映射表
        private SortedDictionary<int, GameObject> MarkObjTimeMap = new SortedDictionary<int, GameObject>();
        //标记物体坐标与展开物体的映射表
        private SortedDictionary<float, GameObject> markObjPositionXMap = new SortedDictionary<float, GameObject>();
        //标记物体坐标与事件的信息的映射表
		private SortedDictionary<float, BITEventNodeInfo> eventMarkInfoMap = new SortedDictionary<float, BITEventNodeInfo>();
        /// <summary>
        /// Color for marks of every event type except BITEventType_BranchTimeline, which uses
        /// colorPractice below.
        /// </summary>
        private	Color32 colorShow = new Color32(248, 185, 0, 255);
        private Color32 colorPractice = new Color32(243, 119, 89, 255);
		//当前标签总数
        private	int eventCount = 10;
		private const int cursorWidth = 20;
        /// <summary>
        /// Hit width in pixels: event marks match within half of it (24) on either side, group
        /// marks within the full 48 to the right of their x.
        /// </summary>
        private int markWidth = 48;
        /// <summary>
        /// Pixel width of eventMarkContainerObj, re-read before each use so that layout changes are
        /// picked up.
        /// </summary>
        private int totalLength;
        /// <summary>
        /// Minimum vertical offset of a click above the slider's position for it to be tested
        /// against event marks; lower clicks never hit an event mark.
        /// </summary>
        private int trunkHight = 30;
        /// <summary>
        /// Video length in the same units as event absoluteTime; the initial 1 keeps the divisions
        /// defined until setTotalTime is called.
        /// </summary>
        private int totalTime = 1;
        /// <summary>
        /// Compared against ResourceShowMode values and changed only through setMode.
        /// </summary>
        private int currentMode = 0;
        /// <summary>
        /// Earliest allowed time: FirstClickMode keeps the slider at or after it, and the time
        /// adjuster uses it as its lower bound.
        /// </summary>
        private int timelineLockTime = 0;
        private int currentLockStartTime = 0;
        /// <summary>
        /// Slider value captured each frame in Update; LockMode snaps the slider back to it while
        /// the pointer is held.
        /// </summary>
        private float currentSlideValue = 0;
        /// <summary>
        /// Pixel x of the mark whose detail is open, or -1 when none is; that mark stays hidden
        /// while it is selected.
        /// </summary>
        private float currentSelectEventMarkPosX = -1;
        /// <summary>
        /// True between pointer down and pointer up on the slider, so only user drags trigger the
        /// LockMode freeze and the adjuster popup in onSliderValueChanged.
        /// </summary>
        private bool isUserChangeSliderValue = false;               
        /// <summary>
        /// Set when the timeline is clicked in LockMode.
        /// </summary>
        private bool bLockModeClick = false;

        private CallbackDelegate.VoidCallback onPointerDownCallback;

        //群组信息
        private SortedDictionary<float, GameObject> groupMarkObjPositionXMap = new SortedDictionary<float, GameObject>();
        /// <summary>
        /// Group info keyed by the same pixel x as groupMarkObjPositionXMap.
        /// </summary>
        private SortedDictionary<float, BITEventGroupNodeInfo> groupMarkInfoMap = new SortedDictionary<float, BITEventGroupNodeInfo>();
        private onGroupEventRemove groupEventRemoveCallback;
        private TimeLineBar.onEventRemove eventRemoveCallback;
        /// <summary>
        /// Group clicks report the group mark's name parsed as an int; event removals report the
        /// removed event's absolute time.
        /// </summary>
        public void setGroupEventRemoveCallback(onGroupEventRemove callback)
        {
            groupEventRemoveCallback = callback;
        }
        public void setEventRemoveCallback(TimeLineBar.onEventRemove callback)
        {
            eventRemoveCallback = callback;
        }

        /// <summary>
        /// Invoked on every pointer down on the slider, before any click handling.
        /// </summary>
        public void setOnPointerDownCallback(CallbackDelegate.VoidCallback callback)
        {
            onPointerDownCallback = callback;
        }

        /// <summary>
        /// Stored only; nothing is redrawn until showLockStatus is called.
        /// </summary>
        public void setLockStartTime(int time)
        {
            currentLockStartTime = time;
        }

        public int getLockStartTime()
        {
            return currentLockStartTime;
        }

        /// <summary>
        /// Stored only; it takes effect on the next slider change, adjuster popup or showLockStatus
        /// call.
        /// </summary>
        public void setLockTime(int absTime)
        {
            timelineLockTime = absTime;
        }

        public int getLockTime()
        {
            return timelineLockTime;
        }

        public int getCurrentMode()
        {
            int mode = 0;
            mode = currentMode;
            return mode;
        }

        public void onOutSideClick()
        {
            hiddenDetail();
        }

        /// <summary>
        /// updateMode runs only on an actual change, and before currentMode is updated, so marks
        /// are restyled once per switch.
        /// </summary>
        public void setMode(int mode)
        {
            if (currentMode != mode)
            {
                updateMode(mode);
            }
            currentMode = mode;
        }

        //定制化"时间轴"
        private void Awake()
        {
            // Each prefab is loaded from Resources and instantiated once; flagMarkObj and
            // groupMarkObj act as templates whose clones become the marks.
            detailObj = Instantiate(Resources.Load("Prefabs/EventDetail")) as GameObject;
			flagMarkObj = Instantiate(Resources.Load("Prefabs/EventMark")) as GameObject;
            groupMarkObj = Instantiate(Resources.Load("Prefabs/GroupMark")) as GameObject;
			timeAdjustObj = Instantiate(Resources.Load("Prefabs/Event/AdjustTime")) as GameObject;
			
            // Children are found by name, so the slider object must contain children named exactly
            // "LockAreaImg" and "Handle Slide Area".
            lockAreaObj = gameObject.getChildByName("LockAreaImg");
            eventMarkContainerObj = gameObject.getChildByName("Handle Slide Area");
			
        }

        private void Start()
        {
            // Components are fetched in Start, after Awake has created detailObj and
            // timeAdjustObj.
            eventDetail = detailObj.GetComponent<EventDetail>();
            slider = gameObject.GetComponent<Slider>();
			
			timeAdjust = timeAdjustObj.GetComponent<TimeAdjust>();
            // onPointDown and onPointUp bracket a drag by setting and clearing
            // isUserChangeSliderValue; onTimeLineClick handles mark and group hits.
            EventTriggerListener.Get(gameObject).onClick += onTimeLineClick;
            EventTriggerListener.Get(gameObject).onPointerDown += onPointDown;
            EventTriggerListener.Get(gameObject).onPointerUp += onPointUp;
          
            // Assigned with = rather than +=, so this empty method replaces any click handler
            // already on the adjuster.
            EventTriggerListener.Get(timeAdjustObj).onClick = onEmptyClick;
            slider.onValueChanged.AddListener(onSliderValueChanged);
			
            timeAdjustObj.setParent(gameObject);
            timeAdjustObj.setVisible(false);

			timeAdjust.setStepLength(50);
			// The adjuster reports the chosen time through onAdjustCallback, which moves the
			// slider.
			timeAdjust.setAdjustTimeCallback(onAdjustCallback);
        }
		
		void onEmptyClick(GameObject obj, UnityEngine.EventSystems.PointerEventData d)
		{
		}

		void onAdjustCallback(int time)
		{
			// Converts an absolute time into the slider's 0..1 fraction: time 300 with totalTime
			// 1200 gives 0.25. When totalTime is not positive, the slider is left unchanged.
			// Setting slider.value fires onSliderValueChanged, so mode limits still apply.
			float sliderValue = 0;
			if(totalTime > 0)
			{
				sliderValue = time*1.0f/totalTime;
				slider.value = sliderValue;
			}
		}

        void showTimeAdjustor()
        {
            // Places the adjuster above the cursor and opens it at the current time: with slider
            // 0.5, width 800 and totalTime 1200, it sits at x 400 and opens at time 600, bounded
            // below by timelineLockTime.
            float cursorPosX = 0;
            if (timeAdjust != null)
            {
                totalLength = (int)eventMarkContainerObj.getContentRectSize().x;
                cursorPosX = slider.value * totalLength;
                timeAdjustObj.setPositionX(cursorPosX);
                timeAdjustObj.setPositionY(100);
                int curTime = (int)(slider.value * totalTime);
                int earliestTime = timelineLockTime;
                timeAdjust.setup(earliestTime, totalTime, curTime);
                timeAdjust.show();
            }
        }

        public void onSliderValueChanged(float value)
        {
            // In FirstClickMode the slider cannot go below the lock time: lock 300 of total 1200
            // gives a floor of 0.25, so a drag to 0.1 is pushed back to 0.25. The assignment
            // raises this callback again, which then finds the value at the floor.
            if (currentMode == (int)ResourceShowMode.FirstClickMode)
            {
                float maxValue = 0;
                maxValue = timelineLockTime * 1.0f / (totalTime * 1.0f);
                if (value < (float)maxValue)
                {
                    slider.value = maxValue;
                }
            }
            else if (currentMode == (int)ResourceShowMode.LockMode)
            {
                // In LockMode a user drag is undone by restoring the value recorded in the last
                // Update, so the slider stays where it was.
                if (isUserChangeSliderValue)
                {
					
                    slider.value = currentSlideValue;
                }
            }

            // Programmatic changes, made while no pointer is held, don't open the adjuster.
            if (isUserChangeSliderValue)
            { showTimeAdjustor(); }
        }

        private void showMarkMode(GameObject[] objArr, int mode)
        {
            // Applies a mode's look to the given marks: FirstClickMode and LockMode show only the
            // spot, while any other mode also shows the number, background and frame. Null input
            // does nothing.
            int lenMarkObj = 0;
            if (objArr == null)
            {
                return;
            }
            lenMarkObj = objArr.Length;
            GameObject eventobj;
            GameObject spotImg;
            GameObject backgroundImge;
            GameObject frameImg;
            GameObject numberText;
            for (int i = 0; i < lenMarkObj; i++)
            {
                eventobj = objArr[i];
                numberText = eventobj.getChildByName("NumText");
                frameImg = eventobj.getChildByName("FrameImg");
                backgroundImge = eventobj.getChildByName("BackgroundImg");
                spotImg = eventobj.getChildByName("SpotImg");
                if (mode == (int)ResourceShowMode.FirstClickMode || mode == (int)ResourceShowMode.LockMode)
                {
                    numberText.setVisible(false);
                    backgroundImge.setVisible(false);
                    frameImg.setVisible(false);
                }
                else
                {
                    numberText.setVisible(true);
                    backgroundImge.setVisible(true);
                    frameImg.setVisible(true);
                }
                spotImg.setVisible(true);
            }

        }

        private void showSpotOnly(GameObject[] objArr)
        {
            showMarkMode(objArr, (int)ResourceShowMode.FirstClickMode);
        }

        private void showFullMark(GameObject[] objArr)
        {
            showMarkMode(objArr, (int)ResourceShowMode.ClickEventMode);
        }

        

        public void showLockStatus()
        {
            
            // Converts the locked span to pixels: width 800, totalTime 1000, start 250 and lock
            // 500 give x 200 and a 250-pixel span drawn 260 wide. Integer arithmetic truncates
            // both values. When the lock time is not after the start, or totalTime is not
            // positive, visibility is left as it was.
            int posX = 0;
            int lengthX = 0;
            int segLengthX = 0;
            totalLength = (int)eventMarkContainerObj.getContentRectSize().x;
            if (totalTime > 0)
            {
                posX = currentLockStartTime * totalLength / totalTime;
                segLengthX = timelineLockTime - currentLockStartTime;
                if (segLengthX > 0)
                {
                    lengthX = segLengthX * totalLength / totalTime;
                    lockAreaObj.setVisible(true);
                    lockAreaObj.setContentSizeX(lengthX + 10);
                    lockAreaObj.setPositionX(posX);
                }
            }
        }

        public void hiddenLockStatus()
        {
            lockAreaObj.setVisible(false);
        }

        private void updateMode(int mode)
        {
            // ClickEventMode shows full marks and hides the lock area; every other mode first
            // closes the detail, which restores the selected mark, then reduces marks to spots.
            GameObject[] eventMarkGoArr = markObjPositionXMap.Values.ToArray();
            if (mode == (int)ResourceShowMode.ClickEventMode)
            {
                showFullMark(eventMarkGoArr);
                hiddenLockStatus();
            }
            else
            {
                hiddenDetail();
                showSpotOnly(eventMarkGoArr);
            }
        }

        public void clear()
        {
            // Destroys every event mark, then empties all three event maps and the selection;
            // group marks are left untouched.
            int len = 0;
            GameObject eventObj;
            GameObject[] eventMarkGoArr = markObjPositionXMap.Values.ToArray();
            if (eventMarkGoArr != null)
            {
                len = eventMarkGoArr.Length;
            }
            for (int i = 0; i < len; i++)
            {
                eventObj = eventMarkGoArr[i] as GameObject;
                eventObj.destroy();
            }
            currentSelectEventMarkPosX = -1;
            markObjPositionXMap.Clear();
            eventMarkInfoMap.Clear();
            MarkObjTimeMap.Clear();
        }
		//标记进度条事件
		public void showEventLineFlag(BITEventNodeInfo[] events)
		{
			// Rebuilds all event marks from scratch. clear runs first, so when totalTime is not
			// positive the timeline ends up empty.
			GameObject flagMarkObjs;	//时间轴动态生成的事件标签对象
            GameObject spotImg;
            GameObject backgroundImg;
            GameObject frameImg;
            GameObject numberText;
            int arrLen = 0;
            int absTime = 0;
            float posX = 0;
            string numberStr = string.Empty;
			BITEventNodeInfo	info;
			
			clear();
			if(totalTime <= 0)
			{
				return;
			}
            totalLength = (int)eventMarkContainerObj.getContentRectSize().x;
            arrLen = events.Length;
            // eventCount counts every element of events, including recognize events that get no
            // mark.
            eventCount = arrLen;
			for (int i = 0; i < arrLen; i++)
			{
				info = events[i];
                if (info.eventSubType == BITEventType.BITEventType_Recognize)
                {
                    continue;
                }
                absTime = info.absoluteTime;
                numberStr = info.serialNum + string.Empty;
                // Integer arithmetic: time 300, width 800 and totalTime 1200 give x 200. Events
                // landing on the same whole pixel share a key, and the later one replaces the
                // earlier in the maps.
                posX = absTime * totalLength / totalTime;
				flagMarkObjs = GameObjectPanelExtend.clone<GameObject>(flagMarkObj, false);
				flagMarkObjs.setVisible(true);
				flagMarkObjs.setPositionX(posX);
				// The mark's name is its absolute time as text.
				flagMarkObjs.name = absTime + string.Empty;
				flagMarkObjs.setParent(eventMarkContainerObj);
                numberText = flagMarkObjs.getChildByName("NumText");
                numberText.setText(numberStr);
                numberText.setColor(Color.white);
                backgroundImg = flagMarkObjs.getChildByName("BackgroundImg");
                spotImg = flagMarkObjs.getChildByName("SpotImg");
                frameImg = flagMarkObjs.getChildByName("FrameImg");

                // Branch timeline events use colorPractice and all others use colorShow; the
                // number text is always white.
                if (info.eventType == BITEventType.BITEventType_BranchTimeline)
                {
                    backgroundImg.setColor(colorPractice);
                    spotImg.setColor(colorPractice);
                    frameImg.setColor(colorPractice);
                }
                else
                {
                    backgroundImg.setColor(colorShow);
                    spotImg.setColor(colorShow);
                    frameImg.setColor(colorShow);
                }
                
                // All three maps are updated together because click lookup, detail display and
                // group hiding each read a different one.
                markObjPositionXMap[posX] = flagMarkObjs;
                eventMarkInfoMap[posX] = info;
                MarkObjTimeMap[absTime] = flagMarkObjs;
                // Only ClickEventMode gets the full badge; every other mode shows just the spot,
                // matching showMarkMode.
                if (currentMode == (int)ResourceShowMode.ClickEventMode)
                {
                    numberText.setVisible(true);
                    backgroundImg.setVisible(true);
                    frameImg.setVisible(true);
                }
                else
                {
                    numberText.setVisible(false);
                    backgroundImg.setVisible(false);
                    frameImg.setVisible(false);
                }
                spotImg.setVisible(true);
			}
		}

        public void setTotalTime(int totalVideoTime)
        {
            totalTime = totalVideoTime;
        }

        //添加一个事件点
        public void addOneNode(BITEventNodeInfo info)
        {
            // The new mark takes the look of the current mode.
            addOneNode(info, currentMode);
        }

        public void addOneNode(BITEventNodeInfo info, int mode)
        {
            GameObject flagMarkObjs;    
            GameObject spotImg;
            GameObject backgroundImge;
            GameObject frameImg;
            GameObject numberText;
            int absTime = 0;
            float posX = 0;
            string numberStr = string.Empty;
            // Unlike showEventLineFlag, a totalTime of 0 places the mark at x 0 instead of
            // skipping it. x is computed before the recognize check, which then returns without
            // adding anything.
            absTime = info.absoluteTime;
            numberStr = info.serialNum + string.Empty;
            totalLength = (int)eventMarkContainerObj.getContentRectSize().x;
            if (totalTime != 0)
            {
                posX = absTime * totalLength / totalTime;
            }

            if (info.eventSubType == BITEventType.BITEventType_Recognize)
            {
                return;
            }
            flagMarkObjs = flagMarkObj.clone<GameObject>(false);
            flagMarkObjs.setPositionX(posX);
            flagMarkObjs.setVisible(true);
            flagMarkObjs.name = absTime + string.Empty;
            flagMarkObjs.setParent(eventMarkContainerObj);
            numberText = flagMarkObjs.getChildByName("NumText");
            numberText.setText(numberStr);
            numberText.setColor(Color.white);
            backgroundImge = flagMarkObjs.getChildByName("BackgroundImg");
            spotImg = flagMarkObjs.getChildByName("SpotImg");
            frameImg = flagMarkObjs.getChildByName("FrameImg");

            if (info.eventType == BITEventType.BITEventType_BranchTimeline)
            {
                backgroundImge.setColor(colorPractice);
                spotImg.setColor(colorPractice);
                frameImg.setColor(colorPractice);
            }
            else
            {
                backgroundImge.setColor(colorShow);
                spotImg.setColor(colorShow);
                frameImg.setColor(colorShow);
            }

            markObjPositionXMap[posX] = flagMarkObjs;
            eventMarkInfoMap[posX] = info;
            MarkObjTimeMap[absTime] = flagMarkObjs;
            // Raises the bound that onTimeLineClick checks click indices against.
            eventCount++;
            // The mode parameter, not currentMode, decides whether the full badge is shown.
            if (mode == (int)ResourceShowMode.ClickEventMode)
            {
                numberText.setVisible(true);
                backgroundImge.setVisible(true);
                frameImg.setVisible(true);
            }
            else
            {
                numberText.setVisible(false);
                backgroundImge.setVisible(false);
                frameImg.setVisible(false);
            }
            spotImg.setVisible(true);
        }
        //查找当前选择的标记物体
        private int findClickItem(float clickX, float clickY, out float markPosX)
        {
            // Returns the index, in ascending x order, of the first event mark within 24 pixels of
            // the click, with that mark's x in markPosX; otherwise it returns -1 and sets x to -1.
            // The click is made relative to the slider's position: with the slider at x 100, a
            // click at 230 becomes 130 and hits a mark at 120.
            int itemIndex = -1;
            float compValue = 0;
            markPosX = -1;
            float sliderPosX;
            float compX;
            float sliderPosY;
            float compY;
            float[] markPosXArr;
            int listLen = 0;
            sliderPosX = gameObject.getPosition().x;
            compX = clickX - sliderPosX;
            sliderPosY = gameObject.getPosition().y;
            compY = clickY - sliderPosY;
            // Clicks less than trunkHight above the slider's y count as clicks on the bar, not on
            // a mark.
            if (compY < trunkHight)
            {
                markPosX = -1;
                return -1;
            }

			markPosXArr = markObjPositionXMap.Keys.ToArray();
			if(markPosXArr != null)
			{
				listLen = markPosXArr.Length;
				for(int i=0;i<listLen;i++)
				{
					compValue = markPosXArr[i];
					if(Math.Abs(compX-compValue) < markWidth/2)
					{
						itemIndex = i;
						markPosX = compValue;
						return itemIndex;
					}
				}
			}
			return -1;
        }

        void onPointDown(GameObject obj, UnityEngine.EventSystems.PointerEventData eventData)
        {
            // Starts a user drag so that onSliderValueChanged applies the LockMode freeze and
            // shows the adjuster.
            isUserChangeSliderValue = true;
            if (onPointerDownCallback != null)
            {
                onPointerDownCallback();
            }
        }

        void onPointUp(GameObject obj, UnityEngine.EventSystems.PointerEventData eventData)
        { 
            // The flag is cleared before the adjuster is shown, so the adjuster opens once at the
            // release position.
            isUserChangeSliderValue = false; 
            showTimeAdjustor();
        }


        void onTimeLineClick(GameObject obj, UnityEngine.EventSystems.PointerEventData eventData)
        {
            float markPosX;
            int clickIndex;
            int item;
            float groupMarkPosX;
            Vector2 clickPos;
            GameObject showmarkObj;


            // Outside ClickEventMode, clicks only record the LockMode flag; they never open
            // details or groups.
            if (currentMode != (int)ResourceShowMode.ClickEventMode)  //未开启事件模式
            {
                Debug.Log("currentMode___________" + currentMode);
                if (currentMode == (int)ResourceShowMode.LockMode)
                {
                    bLockModeClick = true;
                }
                return;
            }

            

            
            clickPos = eventData.position;
            // Event marks take priority; groups are tested only when no event mark is hit.
            clickIndex = findClickItem(clickPos.x, clickPos.y, out markPosX);
            if ((clickIndex >= 0) && clickIndex < eventCount)
            {
                if (markObjPositionXMap.TryGetValue(markPosX, out showmarkObj))
                {
                    showEventDetail(clickIndex, markPosX);

                    if (slider != null)
                    {
                        // Moves the cursor to 4 pixels left of the mark: for a mark at x 204 with
                        // width 800, the slider goes to 0.25.
                        slider.value = (markPosX - 4) / totalLength;
                    }

                }
            }
            else
            {
                // A group hit hides the group mark and every event mark whose absolute time is
                // listed in the group, then reports the group.
                item =  findClickGroupItem(clickPos.x, clickPos.y, out groupMarkPosX);
                if (item >= 0)
                {
                    if (groupMarkObjPositionXMap.TryGetValue(groupMarkPosX, out showmarkObj))
                    {
                        showmarkObj.setVisible(false);

                        BITEventGroupNodeInfo groupInfo;
                        if (groupMarkInfoMap.TryGetValue(groupMarkPosX, out groupInfo))
                        {
                            int[] evenTimeArr = groupInfo.allEventAbsTime;
                            if (evenTimeArr != null)
                            {
                                int eventTime = 0;
                                int length = evenTimeArr.Length;
                                GameObject eventMark;
                                for (int i = 0; i < length; i++)
                                {
                                    eventTime = evenTimeArr[i];
                                    if (MarkObjTimeMap.TryGetValue(eventTime, out eventMark))
                                    {
                                        eventMark.setVisible(false);
                                    }
                                }
                            }
                        }

                        if (groupEventRemoveCallback != null)
                        {
                            int groupIndex = -1;
                            // The mark's name holds the group's timeTag as text (set in
                            // showEventGroupFlag), so that number is what the callback receives; a
                            // name that doesn't parse as an int skips the callback.
                            if (Int32.TryParse(showmarkObj.name, out groupIndex))
                            {
                                groupEventRemoveCallback(groupIndex);
                            }
                        }
                    }
                }
                else
                {
                    // A click that hits neither an event nor a group closes the detail.
                    hiddenDetail();
                }
            }
           
        }

        //事件标签点击事件回调
        private void showEventDetail(int eventIndex, float eventMarkPosX)
        {
            // Re-shows the previously selected mark, then hides the newly selected one while its
            // detail is open; hiddenDetail reverses this.
            GameObject showmarkObj;
            if (currentSelectEventMarkPosX >= 0 && markObjPositionXMap.TryGetValue(currentSelectEventMarkPosX, out showmarkObj))
            {
                showmarkObj.setVisible(true);
            }
            if (eventMarkPosX >= 0 && markObjPositionXMap.TryGetValue(eventMarkPosX, out showmarkObj))
            {
				
                currentSelectEventMarkPosX = eventMarkPosX;
                showmarkObj.setVisible(false);
                BITEventNodeInfo info;
				if((eventDetail != null)&&(eventMarkInfoMap.TryGetValue(eventMarkPosX, out info)))
				{
                    eventDetail.setupDetailUI(gameObject, info, eventMarkPosX);
                    // Removal from the detail window comes back to onEventDetailRemove with the
                    // event's time and this mark's x.
                    eventDetail.setEventDetailRemoveCallback(onEventDetailRemove);
					Vector2 detailPos = detailObj.getScreenPosition();


				}
            }
        }

        //事件详情窗口移除Marker后回调
        public void onEventDetailRemove(int eventAbsTime, float markPosX)
        {
            // Destroying the mark object and notifying eventRemoveCallback happen only when the x
            // is still in markObjPositionXMap; the info entry is removed separately.
            GameObject markGO;
            if (markObjPositionXMap.TryGetValue(markPosX, out markGO))
            {
                markObjPositionXMap.Remove(markPosX);
                markGO.setVisible(false);
                markGO.destroy();   //销毁选中的标记物体
                if (eventRemoveCallback != null)        //清除数据中数据
                {
                    eventRemoveCallback(eventAbsTime);
                }
            }
            BITEventNodeInfo nodeInfo;
            //移除点击对象
            if (eventMarkInfoMap.TryGetValue(markPosX, out nodeInfo))
            {
                eventMarkInfoMap.Remove(markPosX);
            }
            // Renumbering runs before the rebuild, so the rebuilt marks show serial numbers 1..n
            // with no gap.
            updateEventInfo();


            //再次加载标记点
			BITEventNodeInfo[] events = eventMarkInfoMap.Values.ToArray();
			// events was read before showEventLineFlag calls clear, which empties the maps; the
			// rebuild also drops the removed mark's entry in MarkObjTimeMap.
			showEventLineFlag(events);

        }

        //更新时间节点信息
        public void updateEventInfo()
        {
            // Renumbers serial numbers 1..n in ascending x order, which is timeline order. Keys
            // and values are copied into arrays in the same sorted order, so keys[i] is the key of
            // eventInfoArr[i] and entries can be reassigned during the loop.
            int length = 0;
			BITEventNodeInfo	info;
            float oldkey;
            BITEventNodeInfo temp;
            BITEventNodeInfo[] eventInfoArr;
			float[] keys = eventMarkInfoMap.Keys.ToArray();
			eventInfoArr = eventMarkInfoMap.Values.ToArray();
            if (eventInfoArr == null)
            {
                return;
            }
            length = eventInfoArr.Length;
            for (int i = 0; i < length; i++)
            {
                info = eventInfoArr[i];
                if (info.serialNum != i + 1)
                {
                    oldkey = keys[i];
                    temp = info;
                    // The changed copy is written back under its key so that the map holds the new
                    // number.
                    temp.serialNum = (i + 1);
					eventMarkInfoMap[oldkey] = temp;
                }
            }
            // This local eventCount is only logged; the field of the same name is unchanged.
            int eventCount = eventMarkInfoMap.Count;
            int markCount = markObjPositionXMap.Count;
            Debug.Log("eventCount________________________" + eventCount + "EventMarkCount____" + markCount);

        }

        //关闭事件详情窗口
        public void hiddenDetail()
        {
            // Restores the selected mark and hides the detail window; currentSelectEventMarkPosX
            // is kept, so a later call re-shows the same mark.
            GameObject showmarkObj;
            if (currentSelectEventMarkPosX >= 0 && markObjPositionXMap.TryGetValue(currentSelectEventMarkPosX, out showmarkObj))
            {
                showmarkObj.setVisible(true);
            }
            if (detailObj != null)
            {
                detailObj.setVisible(false);
            }
        }

        /// 显示群组标记点

        public void showEventGroupFlag(BITEventGroupNodeInfo[] events)
        {
            // Group marks use a fixed 800-pixel width over 100000 time units instead of
            // totalLength and totalTime: a timeTag of 50000 gives x 400. Old group marks are
            // destroyed and both group maps are emptied first.
            GameObject flagMarkObjs;    //时间轴动态生成的标签对象
            GameObject nameTextObj;
            BITEventGroupNodeInfo info;
            int arrLen = 0;
            int timeMark = 0;
            float posX = 0;
            string nameStr = string.Empty;
            int lineWIDTH = 0;
            bool IsShowName = false;
            lineWIDTH = 800;
            int groupTotalTime = 100000;
            foreach (GameObject oldGroupMark in groupMarkObjPositionXMap.Values)
            {
                oldGroupMark.destroy();
            }
            groupMarkObjPositionXMap.Clear(); 
            groupMarkInfoMap.Clear();
            arrLen = events.Length;
            // IsShowName is set true before the loop, so every group gets a mark.
            IsShowName = true;
            for (int i = 0; i < arrLen; i++)
            {
                info = events[i];
                if (IsShowName)
                {
                    timeMark = info.timeTag;
                    nameStr = info.groupName;
                    posX = timeMark * lineWIDTH / groupTotalTime;
                    flagMarkObjs = groupMarkObj.clone<GameObject>(false);
                    flagMarkObjs.setPositionX(posX);
                    flagMarkObjs.name = timeMark + string.Empty;
                    // Group marks are parented to the slider itself, not to the event mark
                    // container.
                    flagMarkObjs.setParent(gameObject);
                    nameTextObj = flagMarkObjs.getChildByName("NameText");
                    nameTextObj.setText(nameStr);
                    groupMarkObjPositionXMap[posX] = flagMarkObjs;
                    groupMarkInfoMap[posX] = info;
                    
                }
            }
        }

        //查找群组点
        private int findClickGroupItem(float clickX, float clickY, out float groupMarkPosX)
        {
            // Picks the last group mark whose x is at or left of the click, then accepts it if the
            // click is less than 48 pixels to its right. With marks at 0, 160 and 400, a click at
            // 170 stops at 400, steps back to 160 and hits it (170 - 160 = 10). A click left of
            // the first mark finds nothing. Only x is tested.
            float sliderPosX;
            float compX;
            int itemIndex = -1;
            float compValue = 0;
            sliderPosX = gameObject.getPosition().x;
            compX = clickX - sliderPosX;
           
            float[] markPosXArr = groupMarkObjPositionXMap.Keys.ToArray();
            groupMarkPosX = -1;
            if (markPosXArr != null)
            {
                int listLen = markPosXArr.Length;
                for (int i = 0; i < listLen; i++)
                {
                    compValue = markPosXArr[i];
                    if (compX - compValue < 0)
                    {
                        itemIndex = i-1;
                        break;
                    }
                    if (i == listLen-1)
                    {
                        itemIndex = i;
                    }
                }
            }

            if (itemIndex >= 0)
            {
                compValue = markPosXArr[itemIndex];
                if (compX - compValue < markWidth)
                {
                    groupMarkPosX = compValue;
                    return itemIndex;
                }
            }

            return -1;
        }
        //点击群组按钮显示群组名
        private void showName(GameObject nameTextObj, Text nameText)
        {
            // Fades the name to full alpha over 0.1 seconds and then to transparent over 1.8
            // seconds, ignoring time scale; hiddenName hides the object after the same 1.8
            // seconds.
            nameTextObj.setVisible(true);
            if (nameText != null)
            {
                nameText.CrossFadeAlpha(1.0f, 0.1f, true);
                nameText.CrossFadeAlpha(0f, 1.8f, true);
            }
            StartCoroutine(hiddenName(nameTextObj));
        }
        //GO协同处理群组信息显示时间
        private IEnumerator hiddenName(GameObject nameTextObj)
        {
            yield return new WaitForSeconds(1.8f);
            nameTextObj.setVisible(false);
            yield return 0;
        }

        void Update()
        {
            // Records the slider value each frame for LockMode to restore during drags; because
            // that restore puts the same value back, the recorded value holds steady while the
            // drag lasts.
            currentSlideValue = slider.value;
        }
    }
}
