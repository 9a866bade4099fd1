/*
 * Steps a splash screen between three pages on a horizontal drag, clamping the index to 0–2, and
 * on entry plays a sound, closes the panel and frees unused memory.
 */
using UnityEngine;
using DG.Tweening;
using System;

public class SpalshPanel : MonoBehaviour {

	public GameObject contentNode;
	int currentPageIndex = 0;

	public void OnEndDrag(Vector2 delta)
	{
		if (delta.x < 0) {
			if (currentPageIndex >= 2) {
				return;
			}

			currentPageIndex++;
		} else {
			if (currentPageIndex <= 0) {
				return;
			}

			currentPageIndex--;
		}

		// Each page is 1334 units wide, so page 2 slides the content to x = -2668 over 0.6
		// seconds.
		contentNode.transform.DOLocalMoveX (-1334 * currentPageIndex, 0.6f).SetAutoKill ();
	}

	public void OnEnterClick()
	{
		AudioHelper.Instance.PlaySoundEffect(AudioHelper.SoundEffect.Open);

        PanelManager.Instance.Close (UIName.SpalshPanel);

		Resources.UnloadUnusedAssets ();
		GC.Collect ();
	}

}
