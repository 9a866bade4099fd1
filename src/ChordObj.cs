/*
 * Holds the on-screen and scoring state of one chord. Show reuses obj or takes an object from the
 * scene's pool, places it at posX under the given parent and labels it with the chord name. Hide
 * resets its colour, deactivates it and returns it to the pool. CheckCorrect fails when both
 * dictionaries are set and any chordPointDic value is 0; otherwise it vibrates and sets a score
 * from checkType.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
    
public class ChordObj
{
	public GameObject obj;
	public bool isShow;
	public float posX;
	public float sizeDeltaX;
	public int index;
	public ChordNodeInfor infor;

	public Dictionary<GameObject,int> chordPointDic;
	public Dictionary<int,GameObject> fretObjDic;
	public Dictionary<GameObject,int> correspondingString;

	public bool correct;

	public List<int> hasPizzList;

	public bool isCheck;
	public int checkType; //1: 扫弦 0：拨弦
	public int score;
	public bool isMove;
	public ChordObj ()
	{

	}
	
	public void Show (RectTransform parent,Color32[] cur_SFChordColors)
	{
		// This guard stops a repeat call from reparenting the object or resetting isCheck and
		// checkType.
		if (isShow) {
			return;
		}
		GameObject go = null;
		if (obj != null) {
			go = obj;
		} else {
			go = SimulateFingerboardScene.poolMgr.GetObj (SimulateFingerboardScene.CHORDOBJ);
		}
		RectTransform rect = go.GetComponent<RectTransform> ();
		rect.parent = parent;
		rect.localPosition = Vector3.zero;
		rect.localScale = Vector3.one;
		rect.anchoredPosition = new Vector2 (posX, 0);
		go.GetComponentInChildren<Text> ().text = infor.name;
		rect.sizeDelta = new Vector2 (sizeDeltaX, 70);
		obj = go;
		isCheck = false;
		checkType = 0;
		var targrtImg = obj.GetComponentInChildren<Image> ();
		targrtImg.color = cur_SFChordColors [0];
		isShow = true;
	}

	public bool CheckCorrect ()
	{
		bool isCorrect = true;
		// If either dictionary is null, the chord counts as correct.
		if (chordPointDic != null && fretObjDic != null) {
			foreach (var pair in chordPointDic) {
				if (pair.Value == 0) {
					isCorrect = false;
				}
			}
		}
		if (isCorrect) {
			Handheld.Vibrate ();
			if (checkType == 0) {
				score = 50;
			} else if (checkType == 1) {
				score = 60;
			} else {
				score = 40;
			}
		}
		correct = isCorrect;
		return isCorrect;
	}

	public void Hide (Color32[] cur_SFChordColors)
	{
		if (!isShow) {
			return;
		}
		if (obj != null) {
			var targrtImg = obj.GetComponentInChildren<Image> ();
			targrtImg.color = cur_SFChordColors [0];
			obj.SetActive (false);
			SimulateFingerboardScene.poolMgr.PushObj (SimulateFingerboardScene.CHORDOBJ, obj);
			// Clearing obj makes the next Show fetch a pooled object instead of reusing the one
			// just pushed back.
			obj = null;
			isShow = false;
		}
	}
}
