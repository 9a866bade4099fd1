/*
 * A vertical tab bar: a click slides a cursor to the item's y, swaps a star highlight from the old
 * item to the new one, and passes the index to onTabbarItemChanged listeners.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;
using System.Collections.Generic;
using MissileUniverse;
using UtilExtend;
using UnityEngine.UI;
using Assets.Scripts.Utils;

public class LeftTabbarNode : MonoBehaviour
{
	[Serializable]
	public class TabbarEvent : UnityEvent<int>
	{

	}

	/// <summary>
	/// Listeners receive the index that was clicked.
	/// </summary>
	public TabbarEvent onTabbarItemChanged;

	public List<GameObject> items;
	public GameObject cursorObj;

	private GameObject curItem;
	private Color lightColor = Color.white;
	private Color normalColor = Util.hexToColor ("F584C8");

	void Awake ()
	{
		// The first item is assumed current at start, but its star is not animated or recolored
		// here.
		curItem = items [0];
	}

	public void OnItemClick (int index)
	{
		AudioHelper.Instance.PlaySoundEffect (AudioHelper.SoundEffect.Open);
		GameObject item = items [index];
		cursorObj.transform.DOLocalMoveY (item.transform.localPosition.y, 0.3f).SetEase (Ease.OutBack).SetAutoKill ();
		// Clicking the current item again unhighlights and then rehighlights it, so the star
		// animation replays.
		setItemHighlight (curItem, false);

		curItem = item;
		setItemHighlight (curItem, true);

		onTabbarItemChanged.Invoke (index);
	}

	private void setItemHighlight (GameObject item, bool flag)
	{
		List<GameObject> children = item.getChildren ();
		for (int i = 0; i < children.Count; i++) {
			GameObject child = children [i];
			if (child.name == "Star") {
				Image image = child.GetComponent<Image> ();
				// DOComplete jumps any running tweens on the star's transform to their end, so
				// rapid clicks start from settled values.
				child.transform.DOComplete ();
				if (flag) {
					// With From(), the star flies in from 140 units below, from zero scale and
					// from a 180° turn, while its color fades to white. Unhighlighting only fades
					// the color back.
					child.transform.DOLocalMove (new Vector3 (0, -140f, 0), 0.3f).From ().SetAutoKill ();
					child.transform.DOScale (new Vector3 (0, 0, 0), 0.3f).From ().SetAutoKill ();
					child.transform.DORotate (new Vector3 (0, 0, 180), 0.3f).From ().SetAutoKill ();
					image.DOColor (lightColor, 0.3f).SetAutoKill ();
				}
				else {
					image.DOColor (normalColor, 0.3f).SetAutoKill ();
				}
			}
		}
	}
}
