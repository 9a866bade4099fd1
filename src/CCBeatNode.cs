using System;
using System.Collections.Generic;
using UnityEngine;

public class CCBeatNode : CCNode
{
	public float cursorOffsetWidth;

	public float spaceHeight;

	public float baseNoteWidth;

	public RALVEBEXParse.MeasureRender[] measureRenderArr;

	public RALVEBEXParse.BeatRender beatRender;

	public RALVEBEXParse.BeatRender[] beatRenderArr;

	public int beatCount;

	public CCStaveSpriteSet spriteSet;

	public int stringNum;

	public GameObject spriteNode;

	public bool scaleSizeFlag;

	public bool noShader;

	private float radius;

	public float[] yArr;

	private float dottedScale;

	private float deadScale;

	private float fretScale;

	private bool matchChord;

	private bool hasStroke;

	public sbyte[] findFretArr;

	private bool verticalMode;

	public static int BeatBallPathWidth = 4;

	public void initBeatNode()
	{
		gameObject = (ObjectPool.getInstance()["ccNode"] as GameObject);
		float x = beatRender.beatOffsetWidth + cursorOffsetWidth;
		gameObject.name = "ccNode-" + beatRender.beatRenderIndex.ToString();
		gameObject.setAnchorPoint(new Vector2(0f, 0f));
		gameObject.setPosition(new Vector2(x, 0f));
		radius = (float)spriteSet.noteBackgroundSprite.rect.width / 2f;
		dottedScale = 60f / 100f;
		deadScale = 80f / 100f * ((!scaleSizeFlag) ? 1f : 80f / 100f);
		fretScale = 1f * ((!scaleSizeFlag) ? 1f : 80f / 100f);
	}

	public void drawBeatNode(bool vMode = false)
	{
		verticalMode = vMode;
		_findPreChord();
		_calChordMatch();
		drawBeatNoteGroup();
		drawBeatEffect();
		if (noShader && !string.IsNullOrEmpty(beatRender.text) && beatRender.text.Contains("COLOR:"))
		{
			string param = StaveMultipleChoiceManager.getParam(beatRender.text, "COLOR");
			Color color = Color.red;
			if (param.Equals("RED"))
			{
				color = Color.red;
			}
			else if (param.Equals("YELLOW"))
			{
				color = Color.yellow;
			}
			else if (param.Equals("BLUE"))
			{
				color = Color.blue;
			}
			else if (param.Equals("GREEN"))
			{
				color = Color.green;
			}
			else
			{
				color = UtilTools.hexToColor(param);
			}
			drawSelected(color);
		}
	}

	private void _findPreChord()
	{
		int num = beatRender.beatInMeasureIndex;
		int num2 = beatRender.beatRenderIndex;
		findFretArr = beatRender.fretArr;
		while (num != 0)
		{
			if (beatRender.fretArr != null)
			{
				findFretArr = beatRender.fretArr;
				break;
			}
			RALVEBEXParse.BeatRender preBeatRender = beatRenderArr[--num2];
			if (preBeatRender.fretArr != null)
			{
				findFretArr = preBeatRender.fretArr;
				break;
			}
			if (num == 0)
			{
				break;
			}
			num = preBeatRender.beatInMeasureIndex;
		}
	}

	private void _calChordMatch()
	{
		RALVEBEXParse.NoteRender[] noteRenderArr = beatRender.noteRenderArr;
		sbyte[] array = findFretArr;
		if (noteRenderArr != null && array != null)
		{
			int num = noteRenderArr.Length;
			for (int i = 0; i < num; i++)
			{
				RALVEBEXParse.NoteRender noteRender = noteRenderArr[i];
				int fret = noteRender.fret;
				if (array[noteRender.index] == fret)
				{
					matchChord = true;
					continue;
				}
				matchChord = false;
				break;
			}
		}
		else
		{
			matchChord = false;
		}
		if (beatRender.upStroke != 0 || beatRender.downStroke != 0)
		{
			hasStroke = true;
		}
		else
		{
			hasStroke = false;
		}
	}

	private void drawFretNum(int index, int num, Vector2 point)
	{
		int num2 = 0;
		GameObject gameObject = null;
		GameObject gameObject2 = null;
		Sprite sprite = null;
		Sprite sprite2 = null;
		sbyte[] array = findFretArr;
		string text = num.ToString();
		num2 = text.Length;
		if (array != null && array[index] == num)
		{
			gameObject = spriteNode.clone(true, "deadNode");
			gameObject.setColor(Color.black);
			gameObject.setAnchorPoint(new Vector2(0.5f, 0.5f));
			gameObject.setPosition(point);
			gameObject.setScale(deadScale);
		}
		else
		{
			gameObject = spriteNode.clone(isClone: true, "noteNumNode-" + text[0].ToString());
			sprite = gameObject.getSprite();
			gameObject.setColor(Color.black);
			gameObject.setScale(fretScale);
			if (num2 > 1)
			{
				float width = 0f;
				float width2 = 0f;
				gameObject2 = spriteNode.clone(isClone: true, "noteNumNode-" + text[1].ToString());
				sprite2 = gameObject2.getSprite();
				width = sprite.rect.width;
				width2 = sprite2.rect.width;
				gameObject.setAnchorPoint(new Vector2(0.5f, 0.5f));
				gameObject.setPosition(new Vector2(point.x - width / 2f, point.y));
				gameObject2.setAnchorPoint(new Vector2(0.5f, 0.5f));
				gameObject2.setPosition(new Vector2(point.x + width2 / 2f, point.y));
				gameObject2.setColor(Color.black);
				gameObject2.setScale(fretScale);
			}
			else
			{
				gameObject.setAnchorPoint(new Vector2(0.5f, 0.5f));
				gameObject.setPosition(point);
			}
		}
		this.gameObject.addChild(gameObject);
		if ((UnityEngine.Object)gameObject2 != (UnityEngine.Object)null)
		{
			this.gameObject.addChild(gameObject2);
		}
	}

	private void drawBeatNoteGroup()
	{
		int num = 0;
		RALVEBEXParse.NoteRender[] noteRenderArr = beatRender.noteRenderArr;
		if (noteRenderArr != null)
		{
			num = noteRenderArr.Length;
			if (CCCalculationManager.useBackNodeShader && !noShader)
			{
				GameObject gameObject = this.spriteNode.clone(isClone: false, "backNode");
				MeshFilter component = gameObject.GetComponent<MeshFilter>();
				component.mesh.Clear();
				component.mesh.vertices = CCCalculationManager.beatBackVertexArr[beatRender.beatRenderIndex];
				component.mesh.triangles = CCCalculationManager.beatBackIndexArr[beatRender.beatRenderIndex];
				component.mesh.uv = CCCalculationManager.beatBackUvArr[beatRender.beatRenderIndex];
				component.mesh.colors = CCCalculationManager.beatBackColorArr[beatRender.beatRenderIndex];
				gameObject.setPositionZ(1f);
				this.gameObject.addChild(gameObject);
			}
			Vector2 vector = new Vector2();
			for (int i = 0; i < num; i++)
			{
				byte fret = noteRenderArr[i].fret;
				byte index = noteRenderArr[i].index;
				vector.x = radius;
				vector.y = yArr[stringNum - 1 - index];
				GameObject gameObject;
				if (!CCCalculationManager.useBackNodeShader || noShader)
				{
					gameObject = this.spriteNode.clone(isClone: true, "backNode1");
					gameObject.setAnchorPoint(new Vector2(0.5f, 0.5f));
					gameObject.setPosition(new Vector3(vector.x, vector.y, 2f));
					gameObject.setColor(Color.white);
					gameObject.setScale(1f, 1f);
					this.gameObject.addChild(gameObject);
				}
				if (!hasStroke || !matchChord)
				{
					if (noteRenderArr[i].isDead != 0)
					{
						GameObject gameObject2 = null;
						Sprite dead1Sprite = spriteSet.dead1Sprite;
						gameObject2 = spriteNode.clone(isClone: true, "spriteNode");
						gameObject2.setSprite(dead1Sprite, isClone: true);
						gameObject2.setAnchorPoint(new Vector2(0.5f, 0.5f));
						gameObject2.setPosition(vector);
						gameObject2.setColor(Color.black);
						gameObject2.setScale((!scaleSizeFlag) ? 1f : 0.7f);
						this.gameObject.addChild(gameObject2);
					}
					else
					{
						drawFretNum(index, fret, vector);
					}
				}
			}
			for (int j = 0; j < num; j++)
			{
				RALVEBEXParse.NoteRender noteRender = noteRenderArr[j];
				if (noteRender.isTied == 1)
				{
					int num2 = 0;
					if (beatRender.beatRenderIndex - 1 >= 0)
					{
						int num3 = beatRenderArr[beatRender.beatRenderIndex - 1].length;
						RALVEBEXParse.NoteRender[] noteRenderArr2 = beatRenderArr[beatRender.beatRenderIndex - 1].noteRenderArr;
						for (int k = 0; k < num3; k++)
						{
							if (noteRender.index == noteRenderArr2[k].index)
							{
								num2 = 1;
								break;
							}
						}
					}
					if (num2 == 1)
					{
						GameObject gameObject3 = null;
						Sprite tileSprite = spriteSet.tileSprite;
						gameObject3 = spriteNode.clone(isClone: true, "spriteNode");
						gameObject3.setSprite(tileSprite, isClone: true);
						Vector2 size = tileSprite.rect.size;
						float width = beatRenderArr[beatRender.beatRenderIndex - 1].beatWidth;
						float num4 = 0f - width + radius;
						float num5 = yArr[stringNum - 1 - noteRender.index] - radius;
						float num6 = 0.6f * fretScale;
						float num7 = width / size.x;
						gameObject3.setScale(num7, num6);
						gameObject3.setAnchorPoint(new Vector2(0f, 0f));
						gameObject3.setPosition(new Vector2(num4 + size.x * num7 / 2f, num5 - num6 * size.y / 2f * ((!scaleSizeFlag) ? 1 : 0)));
						gameObject3.setColor(Color.black);
						this.gameObject.addChild(gameObject3);
					}
				}
			}
			if (verticalMode && beatRender.beatRenderIndex != beatRenderArr.Length - 1)
			{
				RALVEBEXParse.BeatRender nextBeatRender = beatRenderArr[this.beatRender.beatRenderIndex + 1];
				if (nextBeatRender.beatInMeasureIndex == 0 && nextBeatRender.beatOffsetWidth < this.beatRender.beatOffsetWidth && nextBeatRender.noteRenderArr != null)
				{
					int nextNoteCount = nextBeatRender.noteRenderArr.Length;
					for (int l = 0; l < nextNoteCount; l++)
					{
						RALVEBEXParse.NoteRender noteRender2 = nextBeatRender.noteRenderArr[l];
						if (noteRender2.isTied == 1)
						{
							int num8 = 0;
							int length = beatRenderArr[this.beatRender.beatRenderIndex].length;
							RALVEBEXParse.NoteRender[] noteRenderArr3 = beatRenderArr[this.beatRender.beatRenderIndex].noteRenderArr;
							for (int m = 0; m < length; m++)
							{
								if (noteRender2.index == noteRenderArr3[m].index)
								{
									num8 = 1;
									break;
								}
							}
							if (num8 == 1)
							{
								GameObject gameObject4 = null;
								Sprite tileSprite2 = this.spriteSet.tileSprite;
								gameObject4 = this.spriteNode.clone(isClone: true, "spriteNode");
								gameObject4.setSprite(tileSprite2, isClone: true);
								Vector2 size2 = tileSprite2.rect.size;
								float beatWidth = this.beatRender.beatWidth;
								float x = radius;
								float num9 = yArr[stringNum - 1 - noteRender2.index] - radius;
								float num10 = 0.6f * fretScale;
								float num11 = beatWidth / size2.x;
								gameObject4.setScale(num11, num10);
								gameObject4.setAnchorPoint(new Vector2(0f, 0f));
								gameObject4.setPosition(new Vector2(x + size2.x * num11 / 2f, num9 - num10 * size2.y / 2f * ((!scaleSizeFlag) ? 1 : 0)));
								gameObject4.setColor(Color.black);
								this.gameObject.addChild(gameObject4);
							}
						}
					}
				}
			}
		}
		else
		{
			int duration = 0;
			int isDotted = 0;
			int isDoubleDotted = 0;
			GameObject gameObject5 = null;
			Sprite sprite2 = null;
			Vector2 vector2 = new Vector2();
			duration = beatRender.duration;
			isDotted = beatRender.isDotted;
			isDoubleDotted = beatRender.isDoubleDotted;
			vector2.x = radius;
			gameObject5 = spriteNode.clone(isClone: true, "spriteNode");
			if (duration == 1)
			{
				sprite2 = spriteSet.pauseWholeSprite;
			}
			else if (duration == 2)
			{
				sprite2 = spriteSet.pauseHalfSprite;
			}
			else if (duration == 4)
			{
				sprite2 = spriteSet.pauseQuarterSprite;
			}
			else if (duration == 8)
			{
				sprite2 = spriteSet.pauseEighthSprite;
			}
			else if (duration == 16)
			{
				sprite2 = spriteSet.pauseSixteenthSprite;
			}
			else if (duration == 32)
			{
				sprite2 = spriteSet.pauseThirtySecondSprite;
			}
			else
			{
				sprite2 = spriteSet.pauseSixtyFourthSprite;
			}
			vector2.y = (spaceHeight * (float)(stringNum - 1) - sprite2.rect.height) / 2f + sprite2.rect.height / 2f + spaceHeight / 2f;
			gameObject5.setSprite(sprite2, isClone: true);
			gameObject5.setAnchorPoint(new Vector2(0f, 0.5f));
			gameObject5.setPosition(vector2);
			gameObject5.setColor(Color.black);
			gameObject5.setScale(1f, 1f);
			this.gameObject.addChild(gameObject5);
			if (isDotted == 1 || isDoubleDotted == 1)
			{
				GameObject gameObject6 = null;
				vector2.x = sprite2.rect.width + spriteSet.unitBarSprite.rect.width * 4f;
				vector2.y = (float)(stringNum - 1) * spaceHeight / 2f + spaceHeight / 2f;
				gameObject6 = spriteNode.clone(isClone: true, "spriteNode");
				sprite2 = ((isDotted != 1) ? spriteSet.doubleDottedSprite : spriteSet.dottedSprite);
				gameObject6.setSprite(sprite2, isClone: true);
				gameObject6.setAnchorPoint(new Vector2(0f, 0.5f));
				gameObject6.setPosition(vector2);
				gameObject6.setScale(dottedScale, dottedScale);
				gameObject6.setColor(Color.black);
				gameObject6.setScale(1f, 1f);
				this.gameObject.addChild(gameObject6);
			}
		}
	}

	private void drawBeatEffect()
	{
		drawArpeggio();
		drawHPS();
		drawTSA();
		drawBend();
		if (!hasStroke)
		{
			drawHarmonic();
			drawPalmMute();
		}
		if (!noShader)
		{
			drawTimeSignature(0f);
		}
	}

	private void drawArpeggio()
	{
		int num = 0;
		RALVEBEXParse.NoteRender[] array = null;
		float y = 0f;
		float y2 = 0f;
		float x = 0f;
		int num2 = 0;
		int type = 0;
		array = beatRender.noteRenderArr;
		num = beatRender.length;
		if (num <= 1 || (beatRender.upStroke == 0 && beatRender.downStroke == 0))
		{
			return;
		}
		hasStroke = true;
		y = yArr[stringNum - 1 - array[0].index];
		y2 = yArr[stringNum - 1 - array[num - 1].index];
		if ((beatRender.upStroke != 0 && beatRender.upStroke <= 16) || (beatRender.downStroke != 0 && beatRender.downStroke <= 16))
		{
			if (num > 1)
			{
				num2 = ((beatRender.upStroke == 0) ? 1 : 0);
				type = 1;
			}
			else
			{
				num2 = ((beatRender.upStroke == 0) ? 1 : 0);
				type = 0;
			}
		}
		else
		{
			num2 = ((beatRender.upStroke == 0) ? 1 : 0);
			type = 0;
		}
		_drawStroke(gameObject, y, y2, x, num2, type);
	}

	private void drawHPS()
	{
		int num = 0;
		RALVEBEXParse.NoteRender[] array;
		int num2 = 0;
		RALVEBEXParse.NoteRender[] array2;
		int num3 = 0;
		int num4 = 0;
		int num6 = 1000;
		num = beatRender.length;
		array = beatRender.noteRenderArr;
		if (beatRender.beatRenderIndex + 1 >= beatCount)
		{
			return;
		}
		array2 = beatRenderArr[beatRender.beatRenderIndex + 1].noteRenderArr;
		num2 = beatRenderArr[beatRender.beatRenderIndex + 1].length;
		for (int i = 0; i < num; i++)
		{
			if (array[i].slide != 0)
			{
				num3 = array[i].index;
				for (int j = 0; j < num2; j++)
				{
					num4 = array2[j].index;
					if (num3 == num4 && array[i].fret != array2[j].fret)
					{
						if (num3 < num6)
						{
							num6 = num3;
						}
						break;
					}
				}
			}
			else
			{
				if (array[i].isHammerOnOrPullOff == 0)
				{
					continue;
				}
				num3 = array[i].index;
				for (int k = 0; k < num2; k++)
				{
					num4 = array2[k].index;
					if (num3 == num4 && array[i].fret != array2[k].fret)
					{
						if (num3 < num6)
						{
							num6 = num3;
						}
						break;
					}
				}
			}
		}
		for (int l = 0; l < num; l++)
		{
			int num9 = 0;
			int num10 = 0;
			if (array[l].slide != 0)
			{
				num3 = array[l].index;
				for (int m = 0; m < num2; m++)
				{
					num4 = array2[m].index;
					if (num3 == num4 && array[l].fret != array2[m].fret)
					{
						num9 = 1;
						break;
					}
				}
			}
			else
			{
				if (array[l].isHammerOnOrPullOff == 0)
				{
					continue;
				}
				num3 = array[l].index;
				for (int n = 0; n < num2; n++)
				{
					num4 = array2[n].index;
					if (num3 == num4 && array[l].fret != array2[n].fret)
					{
						if (array[l].fret < array2[n].fret)
						{
							num10 = 1;
						}
						else
						{
							num10 = 2;
						}
						break;
					}
				}
			}
			if (num9 != 0 || num10 != 0)
			{
				float beatWidth = beatRender.beatWidth;
				float num11 = 0f;
				float num12 = 0f;
				float num13 = 0f;
				num11 = radius;
				num12 = yArr[stringNum - 1 - array[l].index] + radius;
				num13 = _drawUpTie(gameObject, new Vector2(num11, num12), beatWidth);
				if (num3 == num6)
				{
					num11 = radius + beatWidth / 2f;
					num12 = num13;
					if (num9 != 0)
					{
						_drawHPS(gameObject, new Vector2(num11, num12));
					}
					else if (num10 != 0)
					{
						_drawHPS(gameObject, new Vector2(num11, num12), num10);
					}
				}
			}
		}
	}

	private void drawTSA()
	{
	}

	private float _drawUpTie(GameObject parent, Vector2 point, float width)
	{
		GameObject gameObject = null;
		Sprite tileSprite = spriteSet.tileSprite;
		gameObject = spriteNode.clone(isClone: true, "spriteNode");
		gameObject.setSprite(tileSprite, isClone: true);
		Vector2 size = tileSprite.rect.size;
		float num = 0.6f;
		float num2 = width / size.x;
		gameObject.setRotation(180f);
		gameObject.setScale(num2, num);
		gameObject.setPosition(new Vector2(point.x + width / 2f, point.y + tileSprite.rect.height * num / 2f));
		gameObject.setColor(Color.black);
		parent.addChild(gameObject);
		return point.y + tileSprite.rect.height * num;
	}

	private void _drawStroke(GameObject parent, float y1, float y2, float x, int direction, int type = 0)
	{
		GameObject gameObject = null;
		GameObject gameObject2 = null;
		Sprite sprite = null;
		Sprite sprite2 = null;
		float num = 1f;
		float num2 = 1f;
		float num3 = 0f;
		float num4 = 0f;
		float num5 = 0f;
		float num6 = 0f;
		float num7 = 0f;
		num3 = Math.Abs(y1 - y2) + 2f * radius;
		if (type == 0)
		{
			gameObject = spriteNode.clone(isClone: true, "unitBarNode");
			sprite = gameObject.getSprite();
		}
		else
		{
			gameObject = spriteNode.clone(isClone: true, "spriteNode");
			sprite = spriteSet.arpeggioSprite;
			gameObject.setSprite(sprite, isClone: true);
		}
		gameObject2 = spriteNode.clone(isClone: true, "spriteNode");
		sprite2 = ((direction != 0) ? spriteSet.downarrowSprite : spriteSet.uparrowSprite);
		gameObject2.setSprite(sprite2, isClone: true);
		if (type == 0)
		{
			num = 4f / sprite.rect.size.x * ((!scaleSizeFlag) ? 1f : 0.75f);
		}
		float num8 = sprite.rect.width * num;
		num2 = num3 / sprite.rect.height;
		num4 = ((!matchChord) ? (x - sprite.rect.width * num) : (x + radius - sprite.rect.width / 2f * num));
		num5 = ((y1 > y2) ? y2 : y1);
		num5 -= radius;
		gameObject.setAnchorPoint(new Vector2(0f, 0f));
		gameObject.setPosition(new Vector2(num4 + num8 / 2f, num5 + num3 / 2f));
		gameObject.setScale(num, num2);
		gameObject.setColor(Color.black);
		num6 = ((!matchChord) ? (x - sprite.rect.width / 2f * num) : (x + radius));
		num7 = ((direction != 0) ? num5 : (num5 + num3));
		gameObject2.setAnchorPoint(new Vector2(0.5f, 0f));
		gameObject2.setPosition(new Vector2(num6, num7));
		gameObject2.setColor(Color.black);
		gameObject2.setScale(1f, 1f);
		parent.addChild(gameObject);
		parent.addChild(gameObject2);
	}

	private void _drawHPS(GameObject parent, Vector2 point, int type = 0)
	{
		GameObject gameObject = null;
		Sprite sprite = null;
		gameObject = spriteNode.clone(isClone: true, "spriteNode");
		sprite = ((type != 0) ? ((type == 1) ? spriteSet.hammerOnOrPullOff2Sprite : spriteSet.hammerOnOrPullOff1Sprite) : spriteSet.slideSprite);
		gameObject.setSprite(sprite, isClone: true);
		gameObject.setAnchorPoint(new Vector2(0.5f, 0.5f));
		gameObject.setPosition(new Vector2(point.x, point.y + sprite.rect.height / 2f));
		gameObject.setColor(Color.black);
		gameObject.setScale(fretScale);
		parent.addChild(gameObject);
	}

	private void drawBend()
	{
		int num = 0;
		RALVEBEXParse.NoteRender[] array = null;
		RALVEBEXParse.BendRender bendRender;
		float x = 0f;
		float y = 0f;
		int type = 0;
		array = beatRender.noteRenderArr;
		num = beatRender.length;
		for (int i = 0; i < num; i++)
		{
			bendRender = array[i].bendRender;
			type = bendRender.type;
			if (num > 0 && type != 0)
			{
				y = yArr[stringNum - 1 - array[i].index];
				_drawBend(gameObject, x, y, type);
			}
		}
	}

	private void _drawBend(GameObject parent, float x, float y, int type = 1)
	{
		GameObject gameObject = null;
		Sprite sprite = null;
		float a = 1f;
		float b = 1f;
		float x2 = 0f;
		float y2 = 0f;
		gameObject = spriteNode.clone(isClone: true, "spriteNode");
		sprite = spriteSet.bendSpriteMap[type.ToString()];
		gameObject.setSprite(sprite, isClone: true);
		x2 = x + radius * 2f + sprite.rect.width / 2f;
		y2 = y + sprite.rect.height / 2f;
		if (type > 2)
		{
			x2 -= 8f;
		}
		gameObject.setAnchorPoint(new Vector2(0f, 0f));
		gameObject.setPosition(new Vector2(x2, y2));
		gameObject.setScale(a, b);
		gameObject.setColor(Color.black);
		parent.addChild(gameObject);
	}

	private void drawHarmonic()
	{
		int num = 0;
		RALVEBEXParse.NoteRender[] array = null;
		float x = 0f;
		float y = 0f;
		array = beatRender.noteRenderArr;
		num = beatRender.length;
		for (int i = 0; i < num; i++)
		{
			RALVEBEXParse.NoteRender noteRender = array[i];
			if (noteRender.harmonic != 0)
			{
				y = yArr[stringNum - 1 - array[i].index];
				_drawHarmonic(gameObject, x, y, noteRender.harmonic);
			}
		}
	}

	private void _drawHarmonic(GameObject parent, float x, float y, int type = 1)
	{
		GameObject gameObject = null;
		Sprite sprite = null;
		float x2 = 0f;
		float y2 = 0f;
		gameObject = spriteNode.clone(isClone: true, "spriteNode");
		sprite = ((type != 1) ? spriteSet.harmonic2Sprite : spriteSet.harmonic1Sprite);
		gameObject.setSprite(sprite, isClone: true);
		x2 = x - sprite.rect.width / 2f;
		y2 = y;
		gameObject.setAnchorPoint(new Vector2(0.5f, 0.5f));
		gameObject.setPosition(new Vector2(x2, y2));
		gameObject.setScale(fretScale);
		gameObject.setColor(Color.black);
		parent.addChild(gameObject);
	}

	private void drawPalmMute()
	{
		int num = 0;
		RALVEBEXParse.NoteRender[] array = null;
		int num2 = 0;
		float x = 0f;
		float y = 0f;
		array = beatRender.noteRenderArr;
		num = beatRender.length;
		for (int i = 0; i < num; i++)
		{
			num2 = ((array[i].isPalmMute <= 0) ? num2 : 1);
		}
		if (num2 != 0)
		{
			y = yArr[stringNum - 1];
			_drawPalmMute(gameObject, x, y);
		}
	}

	private void _drawPalmMute(GameObject parent, float x, float y)
	{
		GameObject gameObject = null;
		Sprite sprite = null;
		float num = 80f / 100f;
		float x2 = 0f;
		float y2 = 0f;
		gameObject = spriteNode.clone(isClone: true, "spriteNode");
		sprite = spriteSet.palmMuteSprite;
		gameObject.setSprite(sprite, isClone: true);
		x2 = x + radius;
		y2 = y + radius + sprite.rect.height;
		gameObject.setAnchorPoint(new Vector2(0.5f, 0.5f));
		gameObject.setPosition(new Vector2(x2, y2));
		gameObject.setScale(num * fretScale);
		gameObject.setColor(Color.black);
		parent.addChild(gameObject);
	}

	private void drawTimeSignature(float x)
	{
		if (beatRender.beatInMeasureIndex != 0)
		{
			return;
		}
		RALVEBEXParse.MeasureRender measureRender = measureRenderArr[beatRender.measureRenderIndex];
		if (measureRender.measureRenderIndex != 0)
		{
			RALVEBEXParse.MeasureRender measureRender2 = measureRenderArr[measureRender.measureRenderIndex - 1];
			if (measureRender2.numerator == measureRender.numerator && measureRender2.denominator == measureRender.denominator)
			{
				return;
			}
		}
		if (measureRender.measureRenderIndex != 0)
		{
			int beatOffsetLength = measureRender.beatOffsetLength;
			float x2 = beatRenderArr[beatOffsetLength - 1].beatWidth - (float)spriteSet.noteBackgroundSprite.rect.width;
			x = ((!(x2 / 2f < baseNoteWidth)) ? (0f - baseNoteWidth) : ((0f - x2) / 2f));
		}
		float scale = spaceHeight * (float)stringNum / 2f / (float)spriteSet.tempoNumSpriteMap["0"].rect.height * 60f / 100f;
		int numerator = measureRender.numerator;
		int denominator = measureRender.denominator;
		float num = (float)spriteSet.tempoNumSpriteMap["0"].rect.height * scale;
		float x3 = x + radius * 1.5f;
		if (numerator.ToString().Length == 1 && denominator.ToString().Length == 2)
		{
			float num2 = (float)spriteSet.tempoNumSpriteMap[denominator.ToString()[0] + string.Empty].rect.width * scale + (float)spriteSet.tempoNumSpriteMap[denominator.ToString()[1] + string.Empty].rect.width * scale;
			x3 += (num2 - (float)spriteSet.tempoNumSpriteMap[numerator.ToString()[0] + string.Empty].rect.width * scale) / 2f;
		}
		float x4 = x + radius * 1.5f;
		if (numerator.ToString().Length == 2 && denominator.ToString().Length == 1)
		{
			float num3 = (float)spriteSet.tempoNumSpriteMap[numerator.ToString()[0] + string.Empty].rect.width * scale + (float)spriteSet.tempoNumSpriteMap[numerator.ToString()[1] + string.Empty].rect.width * scale;
			x4 += (num3 - (float)spriteSet.tempoNumSpriteMap[denominator.ToString()[0] + string.Empty].rect.width * scale) / 2f;
		}
		float num4 = spaceHeight * (float)stringNum / 2f + num / 2f;
		float y = num4 - num - radius / 2f;
		drawNum(gameObject, numerator.ToString(), new Vector2(x3, num4), new Color32(0, 0, 0, 34), spriteSet.tempoNumSpriteMap, 0, scale);
		drawNum(gameObject, denominator.ToString(), new Vector2(x4, y), new Color32(0, 0, 0, 34), spriteSet.tempoNumSpriteMap, 0, scale);
	}

	private float drawNum(GameObject parent, string str, Vector2 point, Color color, Dictionary<string, Sprite> dict, int type = 0, float scale = 1f)
	{
		float x = point.x;
		float y = point.y;
		string text = str;
		int length = text.Length;
		float result = 0f;
		for (int i = 0; i < length; i++)
		{
			Sprite sprite = dict[text[i].ToString()];
			result += (float)sprite.rect.width * scale;
		}
		float[] array = null;
		float[] array2 = null;
		float num = 0f;
		if (length % 2 == 1)
		{
			Sprite sprite = dict[text[length / 2].ToString()];
			num = (float)sprite.rect.width / 2f * scale;
		}
		if (type == 0)
		{
			float num2 = 0f;
			array = new float[length];
			for (int i = 0; i < length; i++)
			{
				Sprite sprite = dict[text[i].ToString()];
				array[i] = num2;
				num2 += (float)sprite.rect.width * scale;
			}
		}
		else if (type == 1)
		{
			int num3 = 0;
			float num4 = num;
			num3 = length / 2;
			array2 = new float[num3];
			int i = num3 - 1;
			for (int j = 0; i >= 0; i--, j++)
			{
				Sprite sprite = dict[text[i].ToString()];
				array2[j] = num4;
				num4 += (float)sprite.rect.width * scale;
			}
			num4 = num;
			array = new float[num3];
			num3 = length / 2 + length % 2;
			int k = num3;
			for (int l = 0; k < length; k++, l++)
			{
				Sprite sprite = dict[text[k].ToString()];
				array[l] = num4;
				num4 += (float)sprite.rect.width * scale;
			}
		}
		if (type == 0)
		{
			for (int i = 0; i < length; i++)
			{
				GameObject gameObject = spriteNode.clone(isClone: true, string.Empty);
				Sprite sprite = dict[text[i].ToString()];
				gameObject.setSprite(sprite, isClone: true);
				gameObject.setAnchorPoint(new Vector2(0f, 0f));
				gameObject.setPosition(new Vector2(x + array[i], y));
				gameObject.setScale(scale, scale);
				gameObject.setColor(color);
				parent.addChild(gameObject);
			}
		}
		else if (type == 1)
		{
			int num3 = length / 2;
			int i = num3 - 1;
			for (; i >= 0; i--)
			{
				GameObject gameObject = spriteNode.clone(isClone: true, string.Empty);
				Sprite sprite = dict[text[i].ToString()];
				gameObject.setSprite(sprite, isClone: true);
				gameObject.setAnchorPoint(new Vector2(0f, 0.5f));
				gameObject.setPosition(new Vector2(x - array2[i] - sprite.rect.width, y));
				gameObject.setScale(scale, scale);
				gameObject.setColor(color);
				parent.addChild(gameObject);
			}
			num3 = length / 2 + length % 2;
			int k = num3;
			for (int l = 0; k < length; k++, l++)
			{
				GameObject gameObject = spriteNode.clone(isClone: true, string.Empty);
				Sprite sprite = dict[text[k].ToString()];
				gameObject.setSprite(sprite, isClone: true);
				gameObject.setAnchorPoint(new Vector2(0f, 0.5f));
				gameObject.setPosition(new Vector2(x + array[l], y));
				gameObject.setScale(scale, scale);
				gameObject.setColor(color);
				parent.addChild(gameObject);
			}
			if (length % 2 == 1)
			{
				GameObject gameObject = spriteNode.clone(isClone: true, string.Empty);
				int num5 = length / 2;
				Sprite sprite = dict[text[num5].ToString()];
				gameObject.setSprite(sprite, isClone: true);
				gameObject.setAnchorPoint(new Vector2(0.5f, 0.5f));
				gameObject.setPosition(new Vector2(x, y));
				gameObject.setScale(scale, scale);
				gameObject.setColor(color);
				parent.addChild(gameObject);
			}
		}
		return result;
	}

	private void drawSelected(Color color)
	{
		GameObject gameObject = null;
		Sprite unitBarSprite = spriteSet.unitBarSprite;
		float x = 10f;
		float y = 50f;
		float x2 = 0f;
		float y2 = 0f;
		gameObject = spriteNode.clone(isClone: true, "spriteNode");
		gameObject.setSprite(unitBarSprite, isClone: true);
		x2 = radius;
		y2 = spaceHeight * (float)stringNum / 2f;
		gameObject.setAnchorPoint(new Vector2(0f, 0f));
		gameObject.setPosition(new Vector2(x2, y2));
		gameObject.setScale(x, y);
		gameObject.setColor(color);
		gameObject.setOpacity(0.4f);
		this.gameObject.addChild(gameObject);
	}

	public void drawBallPath(float[] ballYArr, Vector3[] vertexArr = null, Vector2[] uvArr = null, int[] indexArr = null)
	{
		if (CCCalculationManager.useBallPathShader)
		{
			GameObject gameObject = this.spriteNode.clone(isClone: false, "pointPath");
			MeshFilter component = gameObject.GetComponent<MeshFilter>();
			component.mesh.Clear();
			component.mesh.vertices = vertexArr;
			component.mesh.triangles = indexArr;
			component.mesh.uv = uvArr;
			this.gameObject.addChild(gameObject);
		}
		else
		{
			for (int i = 0; i < ballYArr.Length; i++)
			{
				float y = ballYArr[i];
				GameObject gameObject2 = spriteNode.clone(isClone: true, "ballPath");
				gameObject2.setColor(Color.red);
				gameObject2.setPosition(new Vector2(i * 4, y));
				gameObject2.setScale(1f, 1f);
				this.gameObject.addChild(gameObject2);
			}
		}
	}
}
