/*
 * Keeps the last drag delta and sends it on when the drag ends.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class Scroll : MonoBehaviour, IEndDragHandler,IDragHandler {

	public SpalshPanel spalshPanel;

	Vector2 delta;
	public void OnDrag (PointerEventData eventData)
	{
		 delta = eventData.delta;  
	}
	public void OnEndDrag (PointerEventData eventData)
	{
		if (spalshPanel!=null) {
			spalshPanel.OnEndDrag (delta);
		}else{
			// With no splash panel, a leftward drag (negative x) passes true to SetCenter.
			CourseListPanel._instance.SetCenter (delta.x < 0);
		}
	}
}
