/*
 * Shows a popup with one chord diagram and, when the left-hand gesture manager accepts the chord's
 * positions, a hand model. Awake fixes the diagram style once. Each ShowChord call makes the panel
 * visible, draws the chord and passes its frets and fingers to SetFinger, whose result shows or
 * hides the hand, its image and the drop-down button together.
 */
using UnityEngine;
using UnityEngine.UI;
using com.talnotia.iguitar;

public class ChordAlertPanel : MonoBehaviour {
	public ChordNodeItem chordNodeItem;
	public RawImage rawImage;
	public Image rawImage2;
	private GameObject ImageObj;
	public LeftHandGestureMgr leftHandGestureMgr;
	public GameObject handObj;
	public GameObject DrapDownBtnObj;

	void Awake () {
		// ImageObj comes from rawImage when set, otherwise from rawImage2, so either image type
		// can back the hand picture; it stays null if neither is assigned.
		if (rawImage != null) {
			ImageObj = rawImage.gameObject;
		} else if (rawImage2 != null) {
			ImageObj = rawImage2.gameObject;
		}
		ChordNodeStyleData style = ChordNodeStyleData.GenerateStyleData (ChordNodeItem.ChordNodeStyle.Normal);
		style.CHORD_SIZE = new Vector2(300, 400);
		style.BORDER_MARGIN_TOP = 80;
		style.SHOW_CHORD_NAME = true;
		style.SHOW_FINGER_NUM = true;
		style.SHOW_TONE_NAME = false;
		style.SHOW_CHORD_NAME_ONLY = false;
		style.BORDER_MARGIN_LEFT = 30;
		style.BORDER_MARGIN_RIGHT = 30;
		style.BORDER_MARGIN_TOP = 80;
		style.BORDER_MARGIN_BOTTOM = 20;
		style.FINGER_DOT_WIDTH = 25;
		style.OOXX_WIDTH = 20;
		chordNodeItem.FINGER_NUM_COLOR = Color.black;
		chordNodeItem.setStyleData (style);
	}
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {

	
	}

	public void ShowChord(ChordNodeInfor infor){
		GameObjectPanelExtend.setVisible (gameObject, true);
		chordNodeItem.setChordData (infor);
		SetFinger (infor);
	}
	/// <summary>
	/// Converts the parsed chord's sbyte fret and finger arrays to int and copies its name and base
	/// fret, so the drawing and hand logic are shared with the other overload.
	/// </summary>
	public void ShowChord(RALVEBEXParse.ChordRender infor){
		GameObjectPanelExtend.setVisible (gameObject, true);
		ChordNodeInfor info = new ChordNodeInfor ();
		info.fretArr = UtilTools.sbyteArrToIntArr (infor.fretArr);
		info.fingerArr = UtilTools.sbyteArrToIntArr (infor.fingerArr);
		info.name = infor.markName;
		info.baseFret = infor.baseFret;
		chordNodeItem.setChordData (info);
		SetFinger (info);
	}
	public void OnClickClose(){
		GameObjectPanelExtend.setVisible (gameObject, false);
	}
	public void ShowHand(){
		// Acts only when the state changes, and keeps ImageObj in step with handObj.
		if (!handObj.activeSelf) {
			if(ImageObj != null)
				ImageObj.SetActive(true);
			handObj.SetActive (true);
		}
	}
	/// <summary>
	/// 新增使用新的手型纠错系统
	/// </summary>
	/// <param name="infor">Infor.</param>
	public void SetFinger (ChordNodeInfor infor){
		// One row per string, with the fret in column 0 and the finger in column 1. fretArr may
		// hold at most six entries, and fingerArr needs at least as many as fretArr.
		int[,] iArrPos = new int[6, 2];//二维数组，代表符号的坐标
		for( int strIdx = 0; strIdx < infor.fretArr.Length; strIdx++ ){
			iArrPos[strIdx,0] = infor.fretArr[strIdx];//取品数
			iArrPos[strIdx,1] = infor.fingerArr[strIdx];//取手指
		}
		bool flag = leftHandGestureMgr.SetHandPosition(iArrPos,0);
		if (!flag) {
			DrapDownBtnObj.SetActive (false);
			HideHand ();
		}else{
			DrapDownBtnObj.SetActive (true);
			ShowHand ();
		}
		
	}
	public void HideHand(){
		if (handObj.activeSelf) {
			if(ImageObj != null)
				ImageObj.SetActive(false );
			handObj.SetActive (false);
		}
	}
}
