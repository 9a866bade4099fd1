/*
 * Draws the horizontal string lines of one stave row and shares drag gestures between an outer
 * ScrollRect and this cell's own horizontal ScrollRect. Start caches the line size and builds the
 * lines. setScrollMode moves the content nodes into the inner scroll content, and rebuilds the
 * lines when the width has changed. recycelCell undoes that move, clears the note, chord and lyric
 * children, and hands the cell to the pool. Drags go to the outer rect unless they are mostly
 * horizontal while the inner view is active. The inner rect is switched off again shortly after
 * its scrolling stops.
 */
using UnityEngine;
using RALVEBEXParse;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

public class CCStaveCell : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler {
    public LineRender lineRender;
	public RenderInfor renderInfor;

	public GameObject stringContentNode;
	public GameObject contentNode;
	public GameObject chordNode;
	public GameObject lyricsNode;


	public GameObject spriteNode;
	CCStaveSpriteSet spriteSet;

	Vector2 contentSize;

	public GameObject scrollViewObj;
	public GameObject scrollContent;

	public ScrollRect parentScrollRect;
	public ScrollRect thisScrollRect;


	void Start()
    {
		// Cached so setScrollMode can tell whether the line width has changed since the lines were
		// built.
		contentSize = new Vector2 (lineRender.lineWidth, lineRender.lineHeight);
		spriteSet = CCStaveSpriteSet.Instance;
		dealStringContentNode (lineRender.stringNum, renderInfor.spaceHeight);
		stringContentNode.setPositionZ (10f);
    }
		
    void dealStringContentNode(int strNum, float spaceHeight)
    {
		stringContentNode.removeAllChildren ();
		Sprite spr = spriteSet.unitBarSprite;
		// Horizontal scale that stretches the unit sprite across the full width; for example, a
		// 1000 wide line and a 4 pixel sprite give 250.
		float barX = contentSize.x / spr.rect.size.x;
		// Sprites taller than one pixel keep their height, and one-pixel sprites are doubled.
		float barY = spr.rect.size.y > 1 ? 1 : 2;

		float startHeight = spaceHeight / 2f;

        for (int s = 0; s < strNum; s++)
        {
			var pos = new Vector2 ();
			pos.x = contentSize.x / 2f;
			// Lines sit in the middle of each gap; with spaceHeight 20 they fall at 10, 30, 50 and
			// so on.
			pos.y = startHeight + spaceHeight * s;
			GameObject item = spriteNode.clone (true, string.Empty);
			item.setSprite (spr.clone (false, string.Empty), true);
			item.name = string.Empty + s;
			item.setPosition (pos);
			item.setAnchorPoint (new Vector2 (1, 0.5f));
			item.setScale(barX, barY);
			item.setColor (Color.grey);
			stringContentNode.addChild (item);
        }
    }

	public void setScrollMode(bool flag) {
		if (flag) {
			scrollViewObj.SetActive (true);
			scrollContent.setContentSizeX (lineRender.lineWidth);
			stringContentNode.setParent (scrollContent);
			contentNode.setParent (scrollContent);
			chordNode.setParent (scrollContent);
			lyricsNode.setParent (scrollContent);
		}
		// spriteSet is only set in Start, so before Start this skips the rebuild.
		if (spriteSet != null) {
			// Rebuilds only when the width differs by more than one unit.
			if (Math.Abs(contentSize.x - lineRender.lineWidth) > 1) {
				contentSize = new Vector2 (lineRender.lineWidth, lineRender.lineHeight);
				stringContentNode.removeAllChildren ();
				dealStringContentNode (lineRender.stringNum, renderInfor.spaceHeight);
			}
		}
	}

	void recycelCell() {
		string key = "staveVerticalCell";
		// The cell goes back to the pool only if that pool exists, but it is reparented and
		// cleared either way.
		if (ObjectPool.getInstance().hasPool(key)) {
			this.gameObject.transform.SetParent (ObjectPool.getInstance ().rootObject.transform, false);
			ObjectPool.getInstance () [key] = this.gameObject;
		}
		scrollViewObj.SetActive (false);
		stringContentNode.setParent (this.gameObject);
		contentNode.setParent (this.gameObject);
		chordNode.setParent (this.gameObject);
		lyricsNode.setParent (this.gameObject);

		contentNode.removeAllChildren ();
		chordNode.removeAllChildren ();
		lyricsNode.removeAllChildren ();
	}

	/// <summary>
	/// Keeps the begin event so the inner rect can be started partway through a drag.
	/// </summary>
	PointerEventData tempData;
	public void OnBeginDrag (PointerEventData eventData)
    {
		tempData = eventData;
		parentScrollRect.OnBeginDrag (eventData);
    }

    public void OnDrag (PointerEventData eventData)
    {
		if (scrollViewObj.activeSelf) {
			// Movement that is mostly horizontal goes to the inner view, and anything else goes to
			// the outer one.
			if (Math.Abs (eventData.delta.x) > Math.Abs (eventData.delta.y)) {
				if (!thisScrollRect.enabled) {
					thisScrollRect.enabled = true;
					thisScrollRect.OnBeginDrag (tempData);
				}
					thisScrollRect.OnDrag (eventData);
			} else {
				parentScrollRect.OnDrag (eventData);
			}
		} else {
			parentScrollRect.OnDrag (eventData);
		}
    }

    public void OnEndDrag (PointerEventData eventData)
    {
		parentScrollRect.OnEndDrag (eventData);
		// The inner rect gets an end event only if this drag enabled it.
		if (thisScrollRect.enabled) {
			thisScrollRect.OnEndDrag (eventData);
		}
    }

	public void OnThisScrollValueChanged(Vector2 point) {
		// Each change restarts the 0.135 second timer, so the inner rect is switched off only
		// after scrolling has stayed still for that long.
		CancelInvoke ("disableThisScrollRect");
		Invoke ("disableThisScrollRect", 0.135f);
	}

	void disableThisScrollRect() {
		thisScrollRect.enabled = false;
	}

}
