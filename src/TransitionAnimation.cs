/*
 * Plays a screen transition. A full-screen quad showing texture1 sits in front of a background
 * sprite. The sprite fades from transparent to opaque, then the quad is hidden and the sprite
 * fades back out before the callback runs, 1.5 seconds in total.
 */
using UnityEngine;
using DG.Tweening;

public class TransitionAnimation : MonoBehaviour
{


	private GameObject animationObj;//充满屏幕的片
	private GameObject backgroundObj;

	public void DoTransition(Texture2D texture1,Texture2D texture2,TweenCallback callback,GameObject TransitionQuadNode,GameObject TransitionBGNode)
	{
		animationObj = TransitionQuadNode;
        animationObj.setParent(gameObject);
        animationObj.setScale(Screen.width, Screen.height);
		animationObj.SetActive (true);
        // The quad sits at z -10 and the background at -11, keeping a fixed depth order between
        // them.
        animationObj.setPositionZ(-10);

		backgroundObj = TransitionBGNode;
        backgroundObj.setParent(gameObject);
        backgroundObj.setScale(Screen.width, Screen.height);
		backgroundObj.SetActive (true);
        backgroundObj.setPositionZ(-11);

		Material m = TransitionQuadNode.GetComponent<MeshRenderer> ().material; //别filter 用renderer 穿透性透明
		m.SetColor ("_Color", Color.white);
		m.SetTexture ("_MainTex", texture1);
		SpriteRenderer bgSpriteRenderer = backgroundObj.GetComponent<SpriteRenderer>();
		// Starts as transparent black so the first fade only raises alpha.
		bgSpriteRenderer.color = new Color (0, 0, 0, 0);
		bgSpriteRenderer.DOFade (1, 0.75f).SetEase(Ease.OutSine).OnComplete (
			() => {
				// Hides the quad while the background is fully opaque, so the swap is covered.
				TransitionQuadNode.SetActive (false);
				bgSpriteRenderer.DOFade(0,0.75f).SetEase(Ease.OutSine).OnComplete(callback).SetAutoKill();
			} 
			).SetAutoKill();//淡入结束后触发OnComplete，再淡出
	}
	
}
