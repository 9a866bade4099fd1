/*
 * Places one lyric on the stave. initLyricsNode fetches a node from ObjectPool, sets radius from
 * the note background width and positions it at the lyric's offset. drawLyricsNode then adds the
 * trimmed text 40 high, moved by the row and left offsets that CCCalculationManager.CalLyricsSpan
 * stored under its lyricsRenderIndex, so that method must first have run over the same lyrics.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


public class CCLyricsNode : CCNode
{
	public static int LyricsFontSize = 26;

	public float cursorOffsetWidth;
	public RALVEBEXParse.BeatRender[] beatRenderArr;
	public RALVEBEXParse.LyricsRender[] lyricsRenderArr;
	public RALVEBEXParse.LyricsRender lyricsRender;
	public int lyricsIndex;
	public CCStaveSpriteSet spriteSet;
	public GameObject spriteNode;

	private float radius;

	public CCLyricsNode()
	{
	}



	public void initLyricsNode() {
		gameObject = ObjectPool.getInstance()["ccNode"] as GameObject;
		float x = lyricsRender.lyricsOffsetWidth + cursorOffsetWidth;
		radius = spriteSet.noteBackgroundSprite.rect.width / 2;
		gameObject.name = "ccNode-" + lyricsRender.lyricsRenderIndex;

		gameObject.setAnchorPoint(new Vector2(0,0));
		gameObject.setPosition (new Vector2(x,0));
	}

	/// <summary>
	/// Null data draws nothing; in verticalMode the text is centered on radius using the x of the
	/// size setText returns, and otherwise it starts at radius.
	/// </summary>
	public void drawLyricsNode(bool verticalMode = false) {

		string curData = lyricsRender.data;
		GameObject lyricsNode = null;
		if(curData != null) {
			lyricsNode = spriteNode.clone<GameObject>(true,"lyricsNode");
			lyricsNode.name = "lyricsNode";
			float top = CCCalculationManager.lyricsTopSpan[lyricsRender.lyricsRenderIndex];
			float left = CCCalculationManager.lyricsLeftSpan[lyricsRender.lyricsRenderIndex];

			Vector2 vec = lyricsNode.setText(curData.Trim(),false);
			vec.y = 40;

			lyricsNode.setAnchorPoint(new Vector2(0, 0));
			lyricsNode.setContentSize(vec);
			if(verticalMode) {
				Vector2 vec2 = new Vector2(radius + left-vec.x/2,top);
				lyricsNode.setPosition (vec2);
			}else {
				lyricsNode.setPosition (new Vector2(radius + left,top));
			}


			gameObject.addChild(lyricsNode);
		}

	}




}
