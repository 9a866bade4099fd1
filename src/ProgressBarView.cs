/*
 * Draws a horizontal fill bar by resizing the focus image to a fraction of this object's own
 * width.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class ProgressBarView : MonoBehaviour 
{
	public GameObject fouceImageObj;
	public RectTransform fouceImageRect;
	private float maxWidth;
	private float maxHeight;

	private float _progress;
	
	void Awake()
	{
		fouceImageRect = fouceImageObj.GetComponent<RectTransform>();
	}
	/// <summary>
	/// Sets the progress.
	/// </summary>
	public void SetProgress(float value)
	{
		_progress = value;
		// The size is reread on each call, so progress 0.5 on a 400-wide bar gives a 200-wide fill
		// at full height.
		maxWidth = base.gameObject.GetComponent<RectTransform>().sizeDelta.x;
		maxHeight = base.gameObject.GetComponent<RectTransform>().sizeDelta.y;
		fouceImageRect.sizeDelta = new Vector2(maxWidth * _progress, maxHeight);
	}
}
