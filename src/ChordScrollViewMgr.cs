/*
 * Drives a horizontally scrolling strip of chord diagrams for a chord practice game, plus an
 * optional rhythm-tick strip that follows it. Init must be called with chords keyed from 1.
 * chordWarp recycles item objects, and OnInit binds each one to a cached ChordNode for key
 * index+1. Each frame, Update tracks the item at currentCheckIndex against anchorTrans and, in
 * auto mode, moves the content at a speed derived from the tempo; in manual modes, MoveNext tweens
 * to one item at a time. When the strip reaches its end, the share of entries in realBeatDic
 * decides pass or fail and a result event is sent.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using DG.Tweening.Core;
using com.talnotia.iguitar;
using ClientDataModel;
using System;
using ChordInfo;

public class ChordScrollViewMgr : MonoBehaviour
{	
	public UIWarpContent chordWarp;
	public UIWarpContent lineWarp;
	public ScrollRect scrollRect;
	public RectTransform contentTrans;
	public bool isShowLine;
	private float currentTime;
	public RectTransform lineContentTrans;
	public UIWarpContentItem currentCheckItem;
	public int currentCheckIndex;
	public Transform anchorTrans;
	public bool isCanMove;
	public bool isCanDrag;
	public bool beginMove;
	/// <summary>
	/// 高音
	/// </summary>
	[SerializeField]
	public Vector2 lineHight=new Vector2(8,30);
	/// <summary>
	/// 低音
	/// </summary>
	public Vector2 lineLow=new Vector2(8,15);
	public bool isCanCheck=true;
	public GameObject GuitarChordObj;
	private CCStaveSpriteSet spriteSet;
	public float beginDis=150;
	public float overDis=30;
	public ScorePracticeHandCtr handCtr;
	public float scaleItem=1.5f;
	public int checktimes;
	public string checkChordName;
	public int auCheckStatus=0;
	public bool isCheckIng;
	public ChordNode curCheckNode;
	public float moveTime=1f;
	private float moveSpeed;
	private List<UIWarpContentItem> itemList;
	private Dictionary<GameObject,ChordNode> chordNodePool;
	private Dictionary<int,ChordData> beatDic;
	public Dictionary<int,int> realBeatDic;
	private bool isMove;
	private UIWarpContentItem checkItem;


	void Start ()
	{
		
	}

		/// <summary>
		/// Runs on every Init, so the item list, realBeatDic and the node cache start empty each
		/// time; the prefab is chosen by instrument before any items are created.
		/// </summary>
		private void InitParams(){
		itemList=new List<UIWarpContentItem>();
		chordWarp=GetComponent<UIWarpContent>();
		realBeatDic=new Dictionary<int, int>();
		chordWarp.onInitializeItem=OnInit;
		lineWarp.onInitializeItem=OnLineInit;
		scrollRect=GetComponent<ScrollRect>();
		contentTrans=scrollRect.content.GetComponent<RectTransform>();
		lineContentTrans=lineWarp.content.GetComponent<RectTransform>();
		spriteSet = CCStaveSpriteSet.Instance;
		chordNodePool=new Dictionary<GameObject, ChordNode>();
		if(ApplicationData.isGuitar()) {
			chordWarp.goItemPrefab = Resources.Load("Prefabs/Chords/ChordNew") as GameObject;
		}else{
			chordWarp.goItemPrefab = Resources.Load("Prefabs/Chords/UkuleleChordNew") as GameObject;
		}
		chordWarp.onValueChange=OnWarpContentValueChange;
		lineWarp.onValueChange=OnLineWarpContentValueChange;
	}


	/// <summary>
	/// 初始化数据
	/// </summary>
	/// <param name="infoDic">Info dic.</param>
	public void Init(Dictionary<int,ChordData> infoDic=null){
		// InitParams must run before contentTrans is read, and the counters are cleared even when
		// infoDic turns out to be null.
		StopAllCoroutines();
		InitParams ();
		checktimes = 0;
		auCheckStatus = 0;
		currentCheckIndex = 0;
		beginMove = false;
		isMove = false;
		if (PracticeGamePanel.instance != null)
			PracticeGamePanel.instance.setRecgnize(false);
		if (contentTrans != null) {
			contentTrans.anchoredPosition = new Vector2 (0, contentTrans.anchoredPosition.y);
		}
		isCanMove = ScorePracticeData.Instance.isAutoMove==1 ? true : false;
		
		currentTime=0;
		if (infoDic == null) {
			Debug.LogError ("has no cordinfo!!!!!!!");
			return;
		}
		beatDic = infoDic;
		if(chordWarp.goItemPrefab==null){
			if(ApplicationData.isGuitar()) {
				chordWarp.goItemPrefab = Resources.Load("Prefabs/Chords/ChordNew") as GameObject;
			}else{
				chordWarp.goItemPrefab = Resources.Load("Prefabs/Chords/UkuleleChordNew") as GameObject;
			}
		}
		chordWarp.paddingLeft= ScorePracticeData.Instance.leftPadding;
		chordWarp.paddingRight= ScorePracticeData.Instance.rightPadding;
		chordWarp.cellWidth= ScorePracticeData.Instance.itemWigth;
		lineWarp.paddingLeft= ScorePracticeData.Instance.leftPadding;
		lineWarp.paddingRight= ScorePracticeData.Instance.rightPadding;
		lineWarp.cellWidth= ScorePracticeData.Instance.itemWigth/2;
		if (ScorePracticeData.Instance.currentGameType == ScorePracticeData.ChordGameType.PrecisionRate
			|| ScorePracticeData.Instance.currentGameType == ScorePracticeData.ChordGameType.AccordingToTheNameGuessChordsPrecisionRate) {
			// anchorTrans is in world units and the strip in UI units, at the same factor of 100
			// that CheckItem uses, so the first cell is shifted left by the anchor's scaled x
			// position.
			chordWarp.paddingLeft = ScorePracticeData.Instance.leftPadding-anchorTrans.position.x*100;
			lineWarp.paddingLeft = ScorePracticeData.Instance.leftPadding-anchorTrans.position.x*100;
			}
		if(ScorePracticeData.Instance.isCanDrag==0){
			StopDrag();
		}else{
			BeginDrag();
		}
		ScorePracticeData.Instance.totalChord = infoDic.Count;
		chordWarp.Init (infoDic.Count);
		if(ScorePracticeData.Instance.hasRhythmLine==1){
			lineWarp.transform.parent.gameObject.SetActive(true);
			// Four tick cells per chord, each half a chord cell wide.
			lineWarp.Init (infoDic.Count*4);

			transform.Find("line").gameObject.SetActive(true);
		}else{
			transform.Find("line").gameObject.SetActive(false);
		}

		itemList= chordWarp.GetListItem;

		if (ScorePracticeData.Instance.currentGameType == ScorePracticeData.ChordGameType.
			SimpleTests || ScorePracticeData.Instance.currentGameType == ScorePracticeData.ChordGameType.TimeTrial) {
			// These modes advance step by step, so the first chord is shown at once.
			MoveNext();
		}
	}

	//开始滚动，自动演唱会
	public void StartScrollView(){
		// Only auto-move mode starts scrolling; checking restarts at the first chord, and the
		// speed is recomputed from the current tempo.
		if (ScorePracticeData.Instance.isAutoMove == 1) {
			currentCheckIndex = 0;
			SetMovementSpeed();
			PracticeGamePanel.instance.setRecgnize(true);
			beginMove=true;
		}else
		{
			beginMove=false;
		}

	}


	void Update ()
	{
		if(ScorePracticeData.Instance.isCanCheck==1){
			CheckItem ();
		}
		if (ScorePracticeData.Instance.isAutoMove == 1 && beginMove) {
			AutoScrollContent();
		}
	}


	void AutoScrollContent(){

		// The position is linear in elapsed time and uses the time from before this frame's
		// increment, so the first frame places the content at x=0.
		contentTrans.anchoredPosition = new UnityEngine.Vector2 (currentTime * moveSpeed , contentTrans.anchoredPosition.y);
		
		currentTime += Time.deltaTime;
	}


	void ScrollToBegin(){
		currentTime=0;
		// Clearing isCanMove stops OnWarpContentValueChange from handling the end of the run
		// again; with currentTime at 0, the call puts the content back at x=0.
		isCanMove=false;
		AutoScrollContent();
		chordWarp.refreshCurrentItem();
		scrollRect.StopMovement ();
	}

	void ScrollToIndex (int index){
		// isMove stops MoveNext from starting another tween until this one completes.
		isMove=true;
		// Example: index 3 with an item width of 200 moves the content to x=-600, over half of
		// moveTime.
		Vector2 endPos = new Vector2 (index*ScorePracticeData.Instance.itemWigth*-1,
		                              contentTrans.anchoredPosition.y);
		contentTrans.DOAnchorPos (endPos, moveTime*0.5f, true).OnComplete(delegate {
			if(index==0)
				chordWarp.refresh();
			
			
			// In manual mode, the node at currentCheckIndex is highlighted, its frets are passed
			// to PracticeGamePanel, and the index is advanced for the next MoveNext.
			if(ScorePracticeData.Instance.isAutoMove==0){
			curCheckNode=GetChordNodeByIndex(currentCheckIndex);
				isCheckIng=true;
				PracticeGamePanel.instance.setChordFret(curCheckNode.fretArr);
			checkChordName=curCheckNode.chordname;
				PracticeGamePanel.instance.setRecgnize(true);
			curCheckNode.setHighLight (true);
			currentCheckIndex++;
			}
			scrollRect.StopMovement ();
			isMove=false;

		});
	}
	public void MoveNext(){
		if (curCheckNode != null && curCheckNode.chordGameObj!=null) {
			curCheckNode.setHighLight (false);
		}
		// currentCheckIndex is 0-based, so a value equal to the chord count means every chord has
		// been shown; the run wraps and currentTimes counts the pass.
		if (currentCheckIndex == beatDic.Count) {
			currentCheckIndex=0;
			ScorePracticeData.Instance.currentTimes++;
		}
		if (!isMove) {
			ScrollToIndex (currentCheckIndex);

		
		// Key currentCheckIndex+1 is the chord about to be shown, because keys start at 1; the
		// hand is set to it in advance.
		if(beatDic.ContainsKey(currentCheckIndex+1)){
			RALVEBEXParse.ChordInfor chordInfo=new RALVEBEXParse.ChordInfor();
				chordInfo.fingerArr=beatDic[currentCheckIndex+1].fingerArr;
				chordInfo.fretArr=beatDic[currentCheckIndex+1].freArr;
				if(handCtr==null)
					handCtr=FindObjectOfType<ScorePracticeHandCtr>().GetComponent<ScorePracticeHandCtr>();
			handCtr.SetFinger(chordInfo);
			}
		}
	}


	public ChordNode GetChordNodeByIndex(int index){
		// Matches by position within 1 unit because items are recycled; returns null when that
		// slot has no live item.
		Vector3 loc=chordWarp.getLocalPositionByIndex (index);
		for (int i=0; i<itemList.Count; i++) {
			if(Mathf.Abs(loc.x - itemList[i].gameObject.transform.localPosition.x)<=1)
				return chordNodePool[itemList[i].gameObject];
		}
		return null;
	}
	private void CheckItem(){
		// The live item for currentCheckIndex is looked up once and stays cached until it passes
		// out of the window.
		if (currentCheckItem == null) {
			for(int i=0;i<itemList.Count;i++){
				if(itemList[i].Index==currentCheckIndex){
					currentCheckItem=itemList[i];
					break;
				}
			}
		}
		if (currentCheckItem != null) {
			float dis=currentCheckItem.transform.position.x - anchorTrans.position.x;
			// Scales the world-unit distance to UI units; a positive value means the item is still
			// to the right of the anchor.
			dis=dis*100;
			if(dis<beginDis&&dis>=0){
			CheckItem(currentCheckItem,1);
			}
			else if(dis<0&&dis>=overDis*-1){
			CheckItem (currentCheckItem,2);
			}
			else if(dis<overDis*-1){
				CheckOver(currentCheckItem);
				currentCheckItem=null;
				if(!realBeatDic.ContainsKey(currentCheckIndex)){
					ChordNode node=GetChordNodeByIndex(currentCheckIndex);
					if(node!=null){
					isCheckIng=false;
						node.setWrong(-1);
					}
				}
				currentCheckIndex++;
			}
		}
	}
	public void SetScaleItem(float mult){
		scaleItem = mult;
		chordWarp.refreshCurrentItem ();
	}
	public void Pause(){
		// In this class, isCanMove only gates the end-of-run handling in OnWarpContentValueChange.
		isCanMove = false;
	}
	public void RePause(){
		isCanMove = true;
	}

	private void OnWarpContentValueChange (Vector2 v2)
	{
		if(ScorePracticeData.Instance.hasRhythmLine==1)
			lineContentTrans.anchoredPosition = contentTrans.anchoredPosition;
		// A v2.x of 1 or more is treated as the end of the run.
		if (v2.x >= 1 && isCanMove) {
			PracticeGamePanel.instance.StopBgMusic();
			ScrollToBegin();
			PracticeGamePanel.instance.setRecgnize(false);
			chordWarp.refresh ();
			ScorePracticeData.Instance.percent=(float)realBeatDic.Count/(float)ScorePracticeData.Instance.totalChord;
			// The run passes when the percentage of entries in realBeatDic meets
			// pass_condition[0][2]; for example, 8 of 10 chords gives 80, which passes a threshold
			// of 75.
			if(((float)realBeatDic.Count/(float)ScorePracticeData.Instance.totalChord)*100 >= ScorePracticeData.Instance.curRule.pass_condition[0][2]){
				ScorePracticeData.Instance.success = true;
				EventManager.Instance.Send("ShowPracticeResult");
			}else{
				ScorePracticeData.Instance.success = false;
				EventManager.Instance.Send("ShowPracticeResult");
			}
			transform.GetComponent<RectTransform>().anchoredPosition=new Vector2(0,-100);
			handCtr.HideHand ();
			beginMove=false;
		}
	}
	
	private void OnLineWarpContentValueChange(Vector2 v2){

	}
		/// <summary>
		/// 初始化
		/// </summary>
		/// <param name="go">Go.</param>
		/// <param name="index">Index.</param>
	void OnInit (GameObject go, int index){
			Vector3 loc=chordWarp.getLocalPositionByIndex (index);
			ChordNode node = null;
			// Nodes are cached per GameObject, so recycled items reuse their ChordNode; the node
			// type follows the instrument.
			chordNodePool.TryGetValue (go, out node);
			if (node == null) {
				if (ApplicationData.isGuitar ()) {
          chordWarp.goItemPrefab = Resources.Load ("Prefabs/Chords/ChordNew") as GameObject;
					node = new ChordNode (go, CCStaveSpriteSet.Instance);
				} else {
					chordWarp.goItemPrefab = Resources.Load ("Prefabs/Chords/UkuleleChordNew") as GameObject;
					node = new UkuleleChordNode (go, CCStaveSpriteSet.Instance);
				}
				chordNodePool.Add (go, node);
			}

			// Item indexes are 0-based and beatDic keys start at 1; items with no data are hidden.
			if (beatDic.ContainsKey (index + 1)) {
				ChordData dat = beatDic [index + 1];
				if (Singleton<ScorePracticeData>.Instance.isOnlyName == 1) {
					node.initChordData (dat.chordName, dat.freArr, dat.fingerArr);
					node.drawChordUI ();
					node.showChordMode (ChordNode.ChordMode.OnlyName);
				} else {
					node.initChordData (dat.chordName, dat.freArr, dat.fingerArr);
					node.drawChordUI ();
				}
			go.SetActive (true);
			} else {
				go.SetActive (false);
			}
		// Applied on every bind, so the refresh in SetScaleItem rescales existing items.
		go.transform.localScale = Vector3.one*scaleItem;
	
	}

		/// <summary>
		/// 屏幕上方的小节时间轴
		/// </summary>
		/// <param name="go">Go.</param>
		/// <param name="index">Index.</param>
		void OnLineInit (GameObject go, int index){
			// Heights alternate: even cells get the taller lineHight, odd cells get lineLow.
			if(index%2!=0)
				go.GetComponent<RectTransform>().sizeDelta=lineLow;
			else
				go.GetComponent<RectTransform>().sizeDelta=lineHight;
	
		}

		private void SetMovementSpeed(){
		// 60/tapo*4 is the length of four beats in seconds. Example: a width of 200 at tempo 120
		// gives 200/2 = 100, so moveSpeed is -100 per second, moving leftward.
		moveSpeed=ScorePracticeData.Instance.itemWigth/(60f/ScorePracticeData.Instance.tapo*4)*-1;
		// In that example, beginDis becomes 0 and overDis 102.4, which leaves only the window just
		// past the anchor for checking.
		beginDis = 0*moveSpeed*-1;
		overDis = 1.024f*moveSpeed*-1;
	}
		/// <summary>
		/// 滑动条失效
		/// </summary>
		public  void StopDrag(){
		scrollRect.horizontal=false;
		// Unrestricted lets code position the content without it being pulled back inside the
		// bounds.
		scrollRect.movementType=ScrollRect.MovementType.Unrestricted;
	}
		/// <summary>
		/// 滑动条生效
		/// </summary>
		public void BeginDrag(){
		scrollRect.horizontal=true;
		scrollRect.movementType=ScrollRect.MovementType.Elastic;
	}

	private void CheckItem(UIWarpContentItem index,int checkStatus){
		RALVEBEXParse.ChordInfor chordInfo=new RALVEBEXParse.ChordInfor();
		// Key Index+1 is this item's chord, so Index+2 pre-positions the hand for the next one.
		if(beatDic.ContainsKey(index.Index+2)){
			chordInfo.fingerArr=beatDic[index.Index+2].fingerArr;
			chordInfo.fretArr=beatDic[index.Index+2].freArr;
			if(handCtr==null)
				handCtr=FindObjectOfType<ScorePracticeHandCtr>().GetComponent<ScorePracticeHandCtr>();
			handCtr.SetFinger(chordInfo);
		}
		// The beat event and chord name are sent only on the first frame an item is checked;
		// CheckOver clears checkItem so that the next item triggers them again.
		if(checkItem!=index){
			curCheckNode=chordNodePool[index.gameObject];
			PracticeGamePanel.instance.SendBeatEvent(curCheckNode,currentCheckIndex,1f);
			checkChordName=curCheckNode.chordname;
		}
		auCheckStatus=checkStatus;
		checkItem=index;
	}
	private void CheckOver(UIWarpContentItem index){
		Debug.Log ("over"+checkChordName);
		checkItem=null;
		auCheckStatus=0;
	}
}
