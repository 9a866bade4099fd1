/*
 * Builds the on-screen content of one tablature beat as child objects under a node taken from
 * ObjectPool. The caller fills the public fields first: render data, sprite set, string y
 * positions and layout sizes. initBeatNode then fetches the node and computes the radius and
 * scales, and drawBeatNode does the drawing. drawBeatNode finds the chord shape in effect and
 * decides whether the beat matches it. It then draws notes or a rest, then effects and the time
 * signature, and an optional colored highlight. matchChord and hasStroke, set early, decide what
 * later steps skip; drawBallPath is a separate public entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CCBeatNode : CCNode
{
	/// <summary>
	/// Added to the beat's own offset to give the node's x position in initBeatNode.
	/// </summary>
	public float cursorOffsetWidth;

	/// <summary>
	/// Vertical distance between string lines; rest, dot, time signature and highlight positions
	/// are all derived from it.
	/// </summary>
	public float spaceHeight;

	/// <summary>
	/// Upper bound on how far left drawTimeSignature may shift the signature into the previous gap.
	/// </summary>
	public float baseNoteWidth;

	/// <summary>
	/// Indexed by beatRender.measureRenderIndex; the previous entry is compared to decide whether
	/// the time signature is drawn.
	/// </summary>
	public RALVEBEXParse.MeasureRender[] measureRenderArr;

	public RALVEBEXParse.BeatRender beatRender;

	/// <summary>
	/// All beats in order; beatRenderIndex indexes into it, and neighbors are read for the chord
	/// lookup, ties and slides.
	/// </summary>
	public RALVEBEXParse.BeatRender[] beatRenderArr;

	/// <summary>
	/// drawHPS treats a beat as having no successor when beatRenderIndex + 1 reaches this count.
	/// </summary>
	public int beatCount;

	public CCStaveSpriteSet spriteSet;

	/// <summary>
	/// String index i is drawn at yArr[stringNum - 1 - i], so string index 0 maps to the last yArr
	/// entry.
	/// </summary>
	public int stringNum;

	/// <summary>
	/// Template cloned for every child; the name passed to clone selects the variant.
	/// </summary>
	public GameObject spriteNode;

	/// <summary>
	/// When set, shrinks dead marks, fret digits and stroke bars, and drops the downward offset of
	/// ties.
	/// </summary>
	public bool scaleSizeFlag;

	/// <summary>
	/// When set, note backgrounds are per-note sprites instead of one mesh, the time signature is
	/// skipped and the COLOR highlight becomes possible.
	/// </summary>
	public bool noShader;

	/// <summary>
	/// Half the note background sprite width; used as the note center x and as padding in most
	/// offsets.
	/// </summary>
	private float radius;

	public float[] yArr;

	private float dottedScale;

	private float deadScale;

	private float fretScale;

	/// <summary>
	/// True only when every note's fret equals the chord shape's entry for its string; together
	/// with hasStroke it hides fret numbers.
	/// </summary>
	private bool matchChord;

	/// <summary>
	/// True when the beat has an up or down stroke; it suppresses harmonics and palm mute, and
	/// together with matchChord hides fret numbers.
	/// </summary>
	private bool hasStroke;

	/// <summary>
	/// Chord shape indexed by string, taken from this beat or the nearest earlier beat in the same
	/// measure that has one; may stay null.
	/// </summary>
	public sbyte[] findFretArr;

	private bool verticalMode;

	public static int BeatBallPathWidth = 4;

	/// <summary>
	/// Must run before drawBeatNode, since it supplies gameObject, radius and the scales every draw
	/// step reads. Children are positioned in local coordinates from this node's origin.
	/// </summary>
	public void initBeatNode()
	{
		gameObject = (ObjectPool.getInstance()["ccNode"] as GameObject);
		float x = beatRender.beatOffsetWidth + cursorOffsetWidth;
		gameObject.name = "ccNode-" + beatRender.beatRenderIndex.ToString();
		gameObject.setAnchorPoint(new Vector2(0f, 0f));
		gameObject.setPosition(new Vector2(x, 0f));
		radius = (float)spriteSet.noteBackgroundSprite.rect.width / 2f;
		// dottedScale is 0.6; deadScale is 0.8, or 0.64 with scaleSizeFlag; fretScale is 1, or 0.8
		// with scaleSizeFlag.
		dottedScale = 60f / 100f;
		deadScale = 80f / 100f * ((!scaleSizeFlag) ? 1f : 80f / 100f);
		fretScale = 1f * ((!scaleSizeFlag) ? 1f : 80f / 100f);
	}

	public void drawBeatNode(bool vMode = false)
	{
		// The chord lookup must come before the match check, because drawing reads the matchChord
		// and hasStroke values that the check sets.
		verticalMode = vMode;
		_findPreChord();
		_calChordMatch();
		drawBeatNoteGroup();
		drawBeatEffect();
		// The highlight is drawn only in noShader mode and only when the beat text carries a COLOR
		// parameter. Four color names map directly, and any other value goes to
		// UtilTools.hexToColor.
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

	/// <summary>
	/// Starts with this beat's own shape. If there is none, it steps back one beat at a time and
	/// takes the first non-null fretArr it finds. It stops after examining a beat whose
	/// beatInMeasureIndex is 0. For example, a third beat (index 2) with no shape checks beats 1
	/// and 0 of its measure and goes no further. A first beat uses only its own shape.
	/// </summary>
	private void _findPreChord()
	{
		int beatInMeasureIndex = beatRender.beatInMeasureIndex;
		int beatRenderIndex = beatRender.beatRenderIndex;
		findFretArr = beatRender.fretArr;
		while (beatInMeasureIndex != 0)
		{
			if (beatRender.fretArr != null)
			{
				findFretArr = beatRender.fretArr;
				break;
			}
			RALVEBEXParse.BeatRender preBeatRender = beatRenderArr[--beatRenderIndex];
			if (preBeatRender.fretArr != null)
			{
				findFretArr = preBeatRender.fretArr;
				break;
			}
			if (beatInMeasureIndex == 0)
			{
				break;
			}
			beatInMeasureIndex = preBeatRender.beatInMeasureIndex;
		}
	}

	/// <summary>
	/// The loop ends with matchChord true only if every note's fret equals findFretArr at that
	/// note's string index; the first mismatch sets it false and stops. For example, frets 3 and 0
	/// on strings 0 and 2 match a shape holding 3 at index 0 and 0 at index 2. An empty note array
	/// leaves matchChord unchanged.
	/// </summary>
	private void _calChordMatch()
	{
		RALVEBEXParse.NoteRender[] noteRenderArr = beatRender.noteRenderArr;
		sbyte[] fretArr = findFretArr;
		if (noteRenderArr != null && fretArr != null)
		{
			int noteCount = noteRenderArr.Length;
			for (int i = 0; i < noteCount; i++)
			{
				RALVEBEXParse.NoteRender noteRender = noteRenderArr[i];
				int fret = noteRender.fret;
				if (fretArr[noteRender.index] == fret)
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
		// drawArpeggio may set hasStroke to true again later, for beats with more than one note.
		if (beatRender.upStroke != 0 || beatRender.downStroke != 0)
		{
			hasStroke = true;
		}
		else
		{
			hasStroke = false;
		}
	}

	/// <summary>
	/// If the chord shape already holds this fret on this string, a "deadNode" marker at deadScale
	/// is drawn instead of the number. Otherwise each digit is a sprite clone named after its
	/// character. For fret 12, "noteNumNode-1" sits half its width left of the point and
	/// "noteNumNode-2" sits half its width right of it, so the pair straddles the note center. A
	/// null shape always gives a number.
	/// </summary>
	private void drawFretNum(int index, int fret, Vector2 point)
	{
		int digitCount = 0;
		GameObject fretNumNode = null;
		GameObject secondDigitNode = null;
		Sprite sprite = null;
		Sprite secondDigitSprite = null;
		sbyte[] fretArr = findFretArr;
		string fretText = fret.ToString();
		digitCount = fretText.Length;
		if (fretArr != null && fretArr[index] == fret)
		{
			fretNumNode = spriteNode.clone(true, "deadNode");
			fretNumNode.setColor(Color.black);
			fretNumNode.setAnchorPoint(new Vector2(0.5f, 0.5f));
			fretNumNode.setPosition(point);
			fretNumNode.setScale(deadScale);
		}
		else
		{
			fretNumNode = spriteNode.clone(isClone: true, "noteNumNode-" + fretText[0].ToString());
			sprite = fretNumNode.getSprite();
			fretNumNode.setColor(Color.black);
			fretNumNode.setScale(fretScale);
			if (digitCount > 1)
			{
				float width = 0f;
				float secondDigitWidth = 0f;
				secondDigitNode = spriteNode.clone(isClone: true, "noteNumNode-" + fretText[1].ToString());
				secondDigitSprite = secondDigitNode.getSprite();
				width = sprite.rect.width;
				secondDigitWidth = secondDigitSprite.rect.width;
				fretNumNode.setAnchorPoint(new Vector2(0.5f, 0.5f));
				fretNumNode.setPosition(new Vector2(point.x - width / 2f, point.y));
				secondDigitNode.setAnchorPoint(new Vector2(0.5f, 0.5f));
				secondDigitNode.setPosition(new Vector2(point.x + secondDigitWidth / 2f, point.y));
				secondDigitNode.setColor(Color.black);
				secondDigitNode.setScale(fretScale);
			}
			else
			{
				fretNumNode.setAnchorPoint(new Vector2(0.5f, 0.5f));
				fretNumNode.setPosition(point);
			}
		}
		// A second digit node exists only for frets of two digits.
		this.gameObject.addChild(fretNumNode);
		if ((UnityEngine.Object)secondDigitNode != (UnityEngine.Object)null)
		{
			this.gameObject.addChild(secondDigitNode);
		}
	}

	/// <summary>
	/// Beats with notes get backgrounds, numbers, ties from the previous beat and, in vertical
	/// mode, ties into a wrapped next beat; beats without a note array draw a rest and optional
	/// dot.
	/// </summary>
	private void drawBeatNoteGroup()
	{
		int noteCount = 0;
		RALVEBEXParse.NoteRender[] noteRenderArr = beatRender.noteRenderArr;
		if (noteRenderArr != null)
		{
			noteCount = noteRenderArr.Length;
			// In mesh mode, one mesh per beat carries all note backgrounds, built from arrays in
			// CCCalculationManager indexed by beatRenderIndex and placed at z 1.
			if (CCCalculationManager.useBackNodeShader && !noShader)
			{
				GameObject backNode = this.spriteNode.clone(isClone: false, "backNode");
				MeshFilter component = backNode.GetComponent<MeshFilter>();
				component.mesh.Clear();
				component.mesh.vertices = CCCalculationManager.beatBackVertexArr[beatRender.beatRenderIndex];
				component.mesh.triangles = CCCalculationManager.beatBackIndexArr[beatRender.beatRenderIndex];
				component.mesh.uv = CCCalculationManager.beatBackUvArr[beatRender.beatRenderIndex];
				component.mesh.colors = CCCalculationManager.beatBackColorArr[beatRender.beatRenderIndex];
				backNode.setPositionZ(1f);
				this.gameObject.addChild(backNode);
			}
			Vector2 notePoint = new Vector2();
			for (int i = 0; i < noteCount; i++)
			{
				byte fret = noteRenderArr[i].fret;
				byte index = noteRenderArr[i].index;
				// Every note is centered at x = radius inside the beat node; only y varies with
				// the string.
				notePoint.x = radius;
				notePoint.y = yArr[stringNum - 1 - index];
				GameObject noteBackNode;
				// Without the shared mesh, each note gets its own white background sprite at z 2.
				if (!CCCalculationManager.useBackNodeShader || noShader)
				{
					noteBackNode = this.spriteNode.clone(isClone: true, "backNode1");
					noteBackNode.setAnchorPoint(new Vector2(0.5f, 0.5f));
					noteBackNode.setPosition(new Vector3(notePoint.x, notePoint.y, 2f));
					noteBackNode.setColor(Color.white);
					noteBackNode.setScale(1f, 1f);
					this.gameObject.addChild(noteBackNode);
				}
				// A stroked beat whose frets match the chord shape keeps its backgrounds but draws
				// neither numbers nor dead marks.
				if (!hasStroke || !matchChord)
				{
					// Dead notes show dead1Sprite, at 0.7 scale with scaleSizeFlag, instead of a
					// fret number.
					if (noteRenderArr[i].isDead != 0)
					{
						GameObject deadNoteNode = null;
						Sprite dead1Sprite = spriteSet.dead1Sprite;
						deadNoteNode = spriteNode.clone(isClone: true, "spriteNode");
						deadNoteNode.setSprite(dead1Sprite, isClone: true);
						deadNoteNode.setAnchorPoint(new Vector2(0.5f, 0.5f));
						deadNoteNode.setPosition(notePoint);
						deadNoteNode.setColor(Color.black);
						deadNoteNode.setScale((!scaleSizeFlag) ? 1f : 0.7f);
						this.gameObject.addChild(deadNoteNode);
					}
					else
					{
						drawFretNum(index, fret, notePoint);
					}
				}
			}
			// A tied note gets an arc only when the previous beat has a note on the same string
			// index; the first beat never gets one.
			for (int j = 0; j < noteCount; j++)
			{
				RALVEBEXParse.NoteRender noteRender = noteRenderArr[j];
				if (noteRender.isTied == 1)
				{
					int preNoteFound = 0;
					if (beatRender.beatRenderIndex - 1 >= 0)
					{
						// The previous beat's length field bounds the search through its note
						// array.
						int preNoteCount = beatRenderArr[beatRender.beatRenderIndex - 1].length;
						RALVEBEXParse.NoteRender[] preNoteRenderArr = beatRenderArr[beatRender.beatRenderIndex - 1].noteRenderArr;
						for (int k = 0; k < preNoteCount; k++)
						{
							if (noteRender.index == preNoteRenderArr[k].index)
							{
								preNoteFound = 1;
								break;
							}
						}
					}
					if (preNoteFound == 1)
					{
						GameObject tieNode = null;
						Sprite tileSprite = spriteSet.tileSprite;
						tieNode = spriteNode.clone(isClone: true, "spriteNode");
						tieNode.setSprite(tileSprite, isClone: true);
						Vector2 size = tileSprite.rect.size;
						// The arc spans the previous beat's width, starting that far left of this
						// note's center. For example, with a width of 40 and a radius of 10, tieX
						// = -30 and scaleX = 40 / sprite width.
						float width = beatRenderArr[beatRender.beatRenderIndex - 1].beatWidth;
						float tieX = 0f - width + radius;
						float tieY = yArr[stringNum - 1 - noteRender.index] - radius;
						float scaleY = 0.6f * fretScale;
						float scaleX = width / size.x;
						tieNode.setScale(scaleX, scaleY);
						tieNode.setAnchorPoint(new Vector2(0f, 0f));
						// X adds half the scaled width. Y subtracts half the scaled height only
						// when scaleSizeFlag is false, because the multiplier is 1 then and 0
						// otherwise.
						tieNode.setPosition(new Vector2(tieX + size.x * scaleX / 2f, tieY - scaleY * size.y / 2f * ((!scaleSizeFlag) ? 1 : 0)));
						tieNode.setColor(Color.black);
						this.gameObject.addChild(tieNode);
					}
				}
			}
			// Applies when the next beat starts a measure and sits left of this one, so the layout
			// has wrapped. Ties beginning on the next beat are drawn here, reaching right from
			// this note across this beat's own width.
			if (verticalMode && beatRender.beatRenderIndex != beatRenderArr.Length - 1)
			{
				RALVEBEXParse.BeatRender nextBeatRender = beatRenderArr[this.beatRender.beatRenderIndex + 1];
				if (nextBeatRender.beatInMeasureIndex == 0 && nextBeatRender.beatOffsetWidth < this.beatRender.beatOffsetWidth && nextBeatRender.noteRenderArr != null)
				{
					int nextNoteCount = nextBeatRender.noteRenderArr.Length;
					for (int l = 0; l < nextNoteCount; l++)
					{
						RALVEBEXParse.NoteRender nextNoteRender = nextBeatRender.noteRenderArr[l];
						if (nextNoteRender.isTied == 1)
						{
							int curNoteFound = 0;
							int length = beatRenderArr[this.beatRender.beatRenderIndex].length;
							RALVEBEXParse.NoteRender[] curNoteRenderArr = beatRenderArr[this.beatRender.beatRenderIndex].noteRenderArr;
							for (int m = 0; m < length; m++)
							{
								if (nextNoteRender.index == curNoteRenderArr[m].index)
								{
									curNoteFound = 1;
									break;
								}
							}
							if (curNoteFound == 1)
							{
								GameObject tieNode = null;
								Sprite tileSprite2 = this.spriteSet.tileSprite;
								tieNode = this.spriteNode.clone(isClone: true, "spriteNode");
								tieNode.setSprite(tileSprite2, isClone: true);
								Vector2 size2 = tileSprite2.rect.size;
								float beatWidth = this.beatRender.beatWidth;
								float x = radius;
								float tieY = yArr[stringNum - 1 - nextNoteRender.index] - radius;
								float scaleY = 0.6f * fretScale;
								float scaleX = beatWidth / size2.x;
								tieNode.setScale(scaleX, scaleY);
								tieNode.setAnchorPoint(new Vector2(0f, 0f));
								tieNode.setPosition(new Vector2(x + size2.x * scaleX / 2f, tieY - scaleY * size2.y / 2f * ((!scaleSizeFlag) ? 1 : 0)));
								tieNode.setColor(Color.black);
								this.gameObject.addChild(tieNode);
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
			GameObject restNode = null;
			Sprite sprite = null;
			Vector2 point = new Vector2();
			duration = beatRender.duration;
			isDotted = beatRender.isDotted;
			isDoubleDotted = beatRender.isDoubleDotted;
			point.x = radius;
			restNode = spriteNode.clone(isClone: true, "spriteNode");
			// The rest sprite is chosen by duration 1, 2, 4, 8, 16 or 32; any other value falls
			// back to the sixty-fourth rest.
			if (duration == 1)
			{
				sprite = spriteSet.pauseWholeSprite;
			}
			else if (duration == 2)
			{
				sprite = spriteSet.pauseHalfSprite;
			}
			else if (duration == 4)
			{
				sprite = spriteSet.pauseQuarterSprite;
			}
			else if (duration == 8)
			{
				sprite = spriteSet.pauseEighthSprite;
			}
			else if (duration == 16)
			{
				sprite = spriteSet.pauseSixteenthSprite;
			}
			else if (duration == 32)
			{
				sprite = spriteSet.pauseThirtySecondSprite;
			}
			else
			{
				sprite = spriteSet.pauseSixtyFourthSprite;
			}
			// The sprite height cancels out, leaving spaceHeight * stringNum / 2, the staff's
			// vertical middle. For example, 6 strings spaced 20 apart give y = 60.
			point.y = (spaceHeight * (float)(stringNum - 1) - sprite.rect.height) / 2f + sprite.rect.height / 2f + spaceHeight / 2f;
			restNode.setSprite(sprite, isClone: true);
			restNode.setAnchorPoint(new Vector2(0f, 0.5f));
			restNode.setPosition(point);
			restNode.setColor(Color.black);
			restNode.setScale(1f, 1f);
			this.gameObject.addChild(restNode);
			// The dot sits right of the rest by the rest width plus four unit-bar widths, at the
			// same mid-staff height. The double-dot sprite is used whenever isDotted isn't 1.
			if (isDotted == 1 || isDoubleDotted == 1)
			{
				GameObject dotNode = null;
				point.x = sprite.rect.width + spriteSet.unitBarSprite.rect.width * 4f;
				point.y = (float)(stringNum - 1) * spaceHeight / 2f + spaceHeight / 2f;
				dotNode = spriteNode.clone(isClone: true, "spriteNode");
				sprite = ((isDotted != 1) ? spriteSet.doubleDottedSprite : spriteSet.dottedSprite);
				dotNode.setSprite(sprite, isClone: true);
				dotNode.setAnchorPoint(new Vector2(0f, 0.5f));
				dotNode.setPosition(point);
				dotNode.setScale(dottedScale, dottedScale);
				dotNode.setColor(Color.black);
				dotNode.setScale(1f, 1f);
				this.gameObject.addChild(dotNode);
			}
		}
	}

	private void drawBeatEffect()
	{
		// drawArpeggio runs first because it can set hasStroke, which then decides whether
		// harmonics and palm mute are drawn.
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

	/// <summary>
	/// Acts only on beats with more than one note and a nonzero stroke. The bar spans the first and
	/// last notes' strings, and _drawStroke takes the min and absolute difference, so their order
	/// doesn't matter.
	/// </summary>
	private void drawArpeggio()
	{
		int noteCount = 0;
		RALVEBEXParse.NoteRender[] noteRenderArr = null;
		float firstNoteY = 0f;
		float lastNoteY = 0f;
		float x = 0f;
		int direction = 0;
		int type = 0;
		noteRenderArr = beatRender.noteRenderArr;
		noteCount = beatRender.length;
		if (noteCount <= 1 || (beatRender.upStroke == 0 && beatRender.downStroke == 0))
		{
			return;
		}
		hasStroke = true;
		firstNoteY = yArr[stringNum - 1 - noteRenderArr[0].index];
		lastNoteY = yArr[stringNum - 1 - noteRenderArr[noteCount - 1].index];
		// A nonzero stroke value of at most 16 selects type 1, the arpeggio sprite; other stroke
		// values give type 0, a plain bar. Direction is 1 (down arrow) when upStroke is 0, else 0
		// (up arrow).
		if ((beatRender.upStroke != 0 && beatRender.upStroke <= 16) || (beatRender.downStroke != 0 && beatRender.downStroke <= 16))
		{
			if (noteCount > 1)
			{
				direction = ((beatRender.upStroke == 0) ? 1 : 0);
				type = 1;
			}
			else
			{
				direction = ((beatRender.upStroke == 0) ? 1 : 0);
				type = 0;
			}
		}
		else
		{
			direction = ((beatRender.upStroke == 0) ? 1 : 0);
			type = 0;
		}
		_drawStroke(gameObject, firstNoteY, lastNoteY, x, direction, type);
	}

	/// <summary>
	/// The first pass finds the smallest string index among notes whose slide or hammer-on/pull-off
	/// continues on the same string, to a different fret, in the next beat. The second pass draws
	/// an upward arc for each such note, but puts the symbol only over the arc on that smallest
	/// index. For example, slides on strings 1 and 3 give two arcs and one label, above string 1.
	/// </summary>
	private void drawHPS()
	{
		int noteCount = 0;
		RALVEBEXParse.NoteRender[] noteRenderArr;
		int nextNoteCount = 0;
		RALVEBEXParse.NoteRender[] nextNoteRenderArr;
		int stringIndex = 0;
		int nextStringIndex = 0;
		// 1000 is a sentinel above any string index, so it never matches a real note when no link
		// is found.
		int minStringIndex = 1000;
		noteCount = beatRender.length;
		noteRenderArr = beatRender.noteRenderArr;
		// The last beat has no successor to link to, so nothing is drawn.
		if (beatRender.beatRenderIndex + 1 >= beatCount)
		{
			return;
		}
		nextNoteRenderArr = beatRenderArr[beatRender.beatRenderIndex + 1].noteRenderArr;
		nextNoteCount = beatRenderArr[beatRender.beatRenderIndex + 1].length;
		for (int i = 0; i < noteCount; i++)
		{
			if (noteRenderArr[i].slide != 0)
			{
				stringIndex = noteRenderArr[i].index;
				for (int j = 0; j < nextNoteCount; j++)
				{
					nextStringIndex = nextNoteRenderArr[j].index;
					if (stringIndex == nextStringIndex && noteRenderArr[i].fret != nextNoteRenderArr[j].fret)
					{
						if (stringIndex < minStringIndex)
						{
							minStringIndex = stringIndex;
						}
						break;
					}
				}
			}
			else
			{
				if (noteRenderArr[i].isHammerOnOrPullOff == 0)
				{
					continue;
				}
				stringIndex = noteRenderArr[i].index;
				for (int k = 0; k < nextNoteCount; k++)
				{
					nextStringIndex = nextNoteRenderArr[k].index;
					if (stringIndex == nextStringIndex && noteRenderArr[i].fret != nextNoteRenderArr[k].fret)
					{
						if (stringIndex < minStringIndex)
						{
							minStringIndex = stringIndex;
						}
						break;
					}
				}
			}
		}
		for (int l = 0; l < noteCount; l++)
		{
			int hasSlide = 0;
			int hammerOnOrPullOffType = 0;
			if (noteRenderArr[l].slide != 0)
			{
				stringIndex = noteRenderArr[l].index;
				for (int m = 0; m < nextNoteCount; m++)
				{
					nextStringIndex = nextNoteRenderArr[m].index;
					if (stringIndex == nextStringIndex && noteRenderArr[l].fret != nextNoteRenderArr[m].fret)
					{
						hasSlide = 1;
						break;
					}
				}
			}
			else
			{
				if (noteRenderArr[l].isHammerOnOrPullOff == 0)
				{
					continue;
				}
				stringIndex = noteRenderArr[l].index;
				for (int n = 0; n < nextNoteCount; n++)
				{
					nextStringIndex = nextNoteRenderArr[n].index;
					if (stringIndex == nextStringIndex && noteRenderArr[l].fret != nextNoteRenderArr[n].fret)
					{
						// A rise in fret gives type 1 and a fall gives type 2; _drawHPS picks its
						// sprite from this value.
						if (noteRenderArr[l].fret < nextNoteRenderArr[n].fret)
						{
							hammerOnOrPullOffType = 1;
						}
						else
						{
							hammerOnOrPullOffType = 2;
						}
						break;
					}
				}
			}
			if (hasSlide != 0 || hammerOnOrPullOffType != 0)
			{
				float beatWidth = beatRender.beatWidth;
				float pointX = 0f;
				float pointY = 0f;
				float tieTopY = 0f;
				pointX = radius;
				pointY = yArr[stringNum - 1 - noteRenderArr[l].index] + radius;
				tieTopY = _drawUpTie(gameObject, new Vector2(pointX, pointY), beatWidth);
				// For a note that reaches this point, stringIndex holds its own string, set in
				// whichever branch handled it.
				if (stringIndex == minStringIndex)
				{
					// The symbol is centered over the middle of the arc, resting on the arc's top.
					pointX = radius + beatWidth / 2f;
					pointY = tieTopY;
					if (hasSlide != 0)
					{
						_drawHPS(gameObject, new Vector2(pointX, pointY));
					}
					else if (hammerOnOrPullOffType != 0)
					{
						_drawHPS(gameObject, new Vector2(pointX, pointY), hammerOnOrPullOffType);
					}
				}
			}
		}
	}

	private void drawTSA()
	{
	}

	/// <summary>
	/// Rotates the tie sprite by 180 degrees, stretches it to the given width and scales its height
	/// to 0.6. It returns the y of the arc's top so a label can sit on it; for example, a sprite
	/// height of 20 gives point.y + 12.
	/// </summary>
	private float _drawUpTie(GameObject parent, Vector2 point, float width)
	{
		GameObject tieNode = null;
		Sprite tileSprite = spriteSet.tileSprite;
		tieNode = spriteNode.clone(isClone: true, "spriteNode");
		tieNode.setSprite(tileSprite, isClone: true);
		Vector2 size = tileSprite.rect.size;
		float scaleY = 0.6f;
		float scaleX = width / size.x;
		tieNode.setRotation(180f);
		tieNode.setScale(scaleX, scaleY);
		tieNode.setPosition(new Vector2(point.x + width / 2f, point.y + tileSprite.rect.height * scaleY / 2f));
		tieNode.setColor(Color.black);
		parent.addChild(tieNode);
		return point.y + tileSprite.rect.height * scaleY;
	}

	/// <summary>
	/// The bar height covers both note centers plus one radius beyond each. For example, y1 = 20,
	/// y2 = 80 and radius 10 give a height of 80 starting at y = 10. A type 0 bar is squeezed to 4
	/// units wide, or 3 with scaleSizeFlag, while a type 1 sprite keeps scaleX 1.
	/// </summary>
	private void _drawStroke(GameObject parent, float y1, float y2, float x, int direction, int type = 0)
	{
		GameObject lineNode = null;
		GameObject arrowNode = null;
		Sprite sprite = null;
		Sprite arrowSprite = null;
		float scaleX = 1f;
		float scaleY = 1f;
		float lineHeight = 0f;
		float lineX = 0f;
		float lineY = 0f;
		float arrowX = 0f;
		float arrowY = 0f;
		lineHeight = Math.Abs(y1 - y2) + 2f * radius;
		if (type == 0)
		{
			lineNode = spriteNode.clone(isClone: true, "unitBarNode");
			sprite = lineNode.getSprite();
		}
		else
		{
			lineNode = spriteNode.clone(isClone: true, "spriteNode");
			sprite = spriteSet.arpeggioSprite;
			lineNode.setSprite(sprite, isClone: true);
		}
		arrowNode = spriteNode.clone(isClone: true, "spriteNode");
		arrowSprite = ((direction != 0) ? spriteSet.downarrowSprite : spriteSet.uparrowSprite);
		arrowNode.setSprite(arrowSprite, isClone: true);
		if (type == 0)
		{
			scaleX = 4f / sprite.rect.size.x * ((!scaleSizeFlag) ? 1f : 0.75f);
		}
		float lineWidth = sprite.rect.width * scaleX;
		scaleY = lineHeight / sprite.rect.height;
		// When the chord matches and numbers are hidden, the bar is centered on the note at x +
		// radius; otherwise it sits entirely left of x.
		lineX = ((!matchChord) ? (x - sprite.rect.width * scaleX) : (x + radius - sprite.rect.width / 2f * scaleX));
		lineY = ((y1 > y2) ? y2 : y1);
		lineY -= radius;
		lineNode.setAnchorPoint(new Vector2(0f, 0f));
		lineNode.setPosition(new Vector2(lineX + lineWidth / 2f, lineY + lineHeight / 2f));
		lineNode.setScale(scaleX, scaleY);
		lineNode.setColor(Color.black);
		arrowX = ((!matchChord) ? (x - sprite.rect.width / 2f * scaleX) : (x + radius));
		// A down arrow (direction 1) goes at the bottom of the bar, and an up arrow at the top.
		arrowY = ((direction != 0) ? lineY : (lineY + lineHeight));
		arrowNode.setAnchorPoint(new Vector2(0.5f, 0f));
		arrowNode.setPosition(new Vector2(arrowX, arrowY));
		arrowNode.setColor(Color.black);
		arrowNode.setScale(1f, 1f);
		parent.addChild(lineNode);
		parent.addChild(arrowNode);
	}

	/// <summary>
	/// Type 0 uses the slide sprite, and types 1 and 2 pick the two hammer-on/pull-off sprites.
	/// Raising the center by half the sprite height puts the sprite's bottom edge at point.y.
	/// </summary>
	private void _drawHPS(GameObject parent, Vector2 point, int type = 0)
	{
		GameObject hpsNode = null;
		Sprite sprite = null;
		hpsNode = spriteNode.clone(isClone: true, "spriteNode");
		sprite = ((type != 0) ? ((type == 1) ? spriteSet.hammerOnOrPullOff2Sprite : spriteSet.hammerOnOrPullOff1Sprite) : spriteSet.slideSprite);
		hpsNode.setSprite(sprite, isClone: true);
		hpsNode.setAnchorPoint(new Vector2(0.5f, 0.5f));
		hpsNode.setPosition(new Vector2(point.x, point.y + sprite.rect.height / 2f));
		hpsNode.setColor(Color.black);
		hpsNode.setScale(fretScale);
		parent.addChild(hpsNode);
	}

	/// <summary>
	/// Each note with a nonzero bend type is drawn on its own string line.
	/// </summary>
	private void drawBend()
	{
		int noteCount = 0;
		RALVEBEXParse.NoteRender[] noteRenderArr = null;
		RALVEBEXParse.BendRender bendRender;
		float x = 0f;
		float y = 0f;
		int type = 0;
		noteRenderArr = beatRender.noteRenderArr;
		noteCount = beatRender.length;
		for (int i = 0; i < noteCount; i++)
		{
			bendRender = noteRenderArr[i].bendRender;
			type = bendRender.type;
			if (noteCount > 0 && type != 0)
			{
				y = yArr[stringNum - 1 - noteRenderArr[i].index];
				_drawBend(gameObject, x, y, type);
			}
		}
	}

	/// <summary>
	/// The sprite is looked up by the type's decimal string, so bendSpriteMap must hold a key for
	/// every type used. It starts past a full note width (2 * radius) plus half the sprite, and
	/// types above 2 are pulled 8 units left.
	/// </summary>
	private void _drawBend(GameObject parent, float x, float y, int type = 1)
	{
		GameObject bendNode = null;
		Sprite sprite = null;
		float scaleX = 1f;
		float scaleY = 1f;
		float posX = 0f;
		float posY = 0f;
		bendNode = spriteNode.clone(isClone: true, "spriteNode");
		sprite = spriteSet.bendSpriteMap[type.ToString()];
		bendNode.setSprite(sprite, isClone: true);
		posX = x + radius * 2f + sprite.rect.width / 2f;
		posY = y + sprite.rect.height / 2f;
		if (type > 2)
		{
			posX -= 8f;
		}
		bendNode.setAnchorPoint(new Vector2(0f, 0f));
		bendNode.setPosition(new Vector2(posX, posY));
		bendNode.setScale(scaleX, scaleY);
		bendNode.setColor(Color.black);
		parent.addChild(bendNode);
	}

	/// <summary>
	/// Harmonic value 1 uses harmonic1Sprite and any other nonzero value uses harmonic2Sprite; each
	/// appears on its note's string line.
	/// </summary>
	private void drawHarmonic()
	{
		int noteCount = 0;
		RALVEBEXParse.NoteRender[] noteRenderArr = null;
		float x = 0f;
		float y = 0f;
		noteRenderArr = beatRender.noteRenderArr;
		noteCount = beatRender.length;
		for (int i = 0; i < noteCount; i++)
		{
			RALVEBEXParse.NoteRender noteRender = noteRenderArr[i];
			if (noteRender.harmonic != 0)
			{
				y = yArr[stringNum - 1 - noteRenderArr[i].index];
				_drawHarmonic(gameObject, x, y, noteRender.harmonic);
			}
		}
	}

	private void _drawHarmonic(GameObject parent, float x, float y, int type = 1)
	{
		GameObject harmonicNode = null;
		Sprite sprite = null;
		float posX = 0f;
		float posY = 0f;
		harmonicNode = spriteNode.clone(isClone: true, "spriteNode");
		sprite = ((type != 1) ? spriteSet.harmonic2Sprite : spriteSet.harmonic1Sprite);
		harmonicNode.setSprite(sprite, isClone: true);
		// With x = 0, the sprite's center sits half its width left of the node origin, so the
		// sprite ends at x = 0.
		posX = x - sprite.rect.width / 2f;
		posY = y;
		harmonicNode.setAnchorPoint(new Vector2(0.5f, 0.5f));
		harmonicNode.setPosition(new Vector2(posX, posY));
		harmonicNode.setScale(fretScale);
		harmonicNode.setColor(Color.black);
		parent.addChild(harmonicNode);
	}

	/// <summary>
	/// Draws one marker per beat if any note has a positive isPalmMute, placed relative to
	/// yArr[stringNum - 1], the line of string index 0.
	/// </summary>
	private void drawPalmMute()
	{
		int noteCount = 0;
		RALVEBEXParse.NoteRender[] noteRenderArr = null;
		int hasPalmMute = 0;
		float x = 0f;
		float y = 0f;
		noteRenderArr = beatRender.noteRenderArr;
		noteCount = beatRender.length;
		for (int i = 0; i < noteCount; i++)
		{
			hasPalmMute = ((noteRenderArr[i].isPalmMute <= 0) ? hasPalmMute : 1);
		}
		if (hasPalmMute != 0)
		{
			y = yArr[stringNum - 1];
			_drawPalmMute(gameObject, x, y);
		}
	}

	private void _drawPalmMute(GameObject parent, float x, float y)
	{
		GameObject palmMuteNode = null;
		Sprite sprite = null;
		float palmMuteScale = 80f / 100f;
		float posX = 0f;
		float posY = 0f;
		palmMuteNode = spriteNode.clone(isClone: true, "spriteNode");
		sprite = spriteSet.palmMuteSprite;
		palmMuteNode.setSprite(sprite, isClone: true);
		posX = x + radius;
		// The marker is raised by a radius plus the full sprite height above that line and scaled
		// to 0.8 * fretScale.
		posY = y + radius + sprite.rect.height;
		palmMuteNode.setAnchorPoint(new Vector2(0.5f, 0.5f));
		palmMuteNode.setPosition(new Vector2(posX, posY));
		palmMuteNode.setScale(palmMuteScale * fretScale);
		palmMuteNode.setColor(Color.black);
		parent.addChild(palmMuteNode);
	}

	/// <summary>
	/// Drawn only on a measure's first beat, and only for the first measure or when the numerator
	/// or denominator differs from the previous measure's.
	/// </summary>
	private void drawTimeSignature(float x)
	{
		if (beatRender.beatInMeasureIndex != 0)
		{
			return;
		}
		RALVEBEXParse.MeasureRender measureRender = measureRenderArr[beatRender.measureRenderIndex];
		if (measureRender.measureRenderIndex != 0)
		{
			RALVEBEXParse.MeasureRender preMeasureRender = measureRenderArr[measureRender.measureRenderIndex - 1];
			if (preMeasureRender.numerator == measureRender.numerator && preMeasureRender.denominator == measureRender.denominator)
			{
				return;
			}
		}
		// In later measures the signature moves left into the gap after the beat at
		// beatOffsetLength - 1, by half of (its width minus the note background width), capped at
		// baseNoteWidth. For example, a width of 60 and a background of 20 give half a gap of 20.
		// That yields x = -20 if baseNoteWidth is 30, or -15 if it is 15.
		if (measureRender.measureRenderIndex != 0)
		{
			int beatOffsetLength = measureRender.beatOffsetLength;
			float preBeatGapWidth = beatRenderArr[beatOffsetLength - 1].beatWidth - (float)spriteSet.noteBackgroundSprite.rect.width;
			x = ((!(preBeatGapWidth / 2f < baseNoteWidth)) ? (0f - baseNoteWidth) : ((0f - preBeatGapWidth) / 2f));
		}
		// Scales a digit to 60% of half the staff height. For example, 6 strings spaced 20 apart
		// give 60; a 50-tall "0" sprite gives scale 0.72 and digits 36 tall.
		float scale = spaceHeight * (float)stringNum / 2f / (float)spriteSet.tempoNumSpriteMap["0"].rect.height * 60f / 100f;
		int numerator = measureRender.numerator;
		int denominator = measureRender.denominator;
		float digitHeight = (float)spriteSet.tempoNumSpriteMap["0"].rect.height * scale;
		float numeratorX = x + radius * 1.5f;
		// A one-digit numerator over a two-digit denominator is shifted right by half their width
		// difference so it centers; the same is done for the denominator at the next check.
		if (numerator.ToString().Length == 1 && denominator.ToString().Length == 2)
		{
			float denominatorWidth = (float)spriteSet.tempoNumSpriteMap[denominator.ToString()[0] + string.Empty].rect.width * scale + (float)spriteSet.tempoNumSpriteMap[denominator.ToString()[1] + string.Empty].rect.width * scale;
			numeratorX += (denominatorWidth - (float)spriteSet.tempoNumSpriteMap[numerator.ToString()[0] + string.Empty].rect.width * scale) / 2f;
		}
		float denominatorX = x + radius * 1.5f;
		if (numerator.ToString().Length == 2 && denominator.ToString().Length == 1)
		{
			float numeratorWidth = (float)spriteSet.tempoNumSpriteMap[numerator.ToString()[0] + string.Empty].rect.width * scale + (float)spriteSet.tempoNumSpriteMap[numerator.ToString()[1] + string.Empty].rect.width * scale;
			denominatorX += (numeratorWidth - (float)spriteSet.tempoNumSpriteMap[denominator.ToString()[0] + string.Empty].rect.width * scale) / 2f;
		}
		// The numerator sits half a digit above the staff middle, and the denominator a digit
		// height plus half a radius below it; both are drawn black with low alpha.
		float numeratorY = spaceHeight * (float)stringNum / 2f + digitHeight / 2f;
		float denominatorY = numeratorY - digitHeight - radius / 2f;
		drawNum(gameObject, numerator.ToString(), new Vector2(numeratorX, numeratorY), new Color32(0, 0, 0, 34), spriteSet.tempoNumSpriteMap, 0, scale);
		drawNum(gameObject, denominator.ToString(), new Vector2(denominatorX, denominatorY), new Color32(0, 0, 0, 34), spriteSet.tempoNumSpriteMap, 0, scale);
	}

	/// <summary>
	/// Returns the total scaled width of all digit sprites, and every character must be a key in
	/// dict. Type 0 lays digits left to right from point.x. For example, widths 10 and 12 at scale
	/// 1 give offsets 0 and 10 and a return value of 22. Type 1 centers an odd middle digit on
	/// point.x and builds the two halves outward from it.
	/// </summary>
	private float drawNum(GameObject parent, string str, Vector2 point, Color color, Dictionary<string, Sprite> dict, int type = 0, float scale = 1f)
	{
		float x = point.x;
		float y = point.y;
		string numText = str;
		int length = numText.Length;
		float result = 0f;
		for (int i = 0; i < length; i++)
		{
			Sprite sprite = dict[numText[i].ToString()];
			result += (float)sprite.rect.width * scale;
		}
		float[] offsetArr = null;
		float[] leftOffsetArr = null;
		float middleHalfWidth = 0f;
		// middleHalfWidth stays 0 for an even length, so in type 1 the two halves meet exactly at
		// point.x.
		if (length % 2 == 1)
		{
			Sprite sprite = dict[numText[length / 2].ToString()];
			middleHalfWidth = (float)sprite.rect.width / 2f * scale;
		}
		if (type == 0)
		{
			float offsetX = 0f;
			offsetArr = new float[length];
			for (int i = 0; i < length; i++)
			{
				Sprite sprite = dict[numText[i].ToString()];
				offsetArr[i] = offsetX;
				offsetX += (float)sprite.rect.width * scale;
			}
		}
		else if (type == 1)
		{
			int halfLength = 0;
			float offsetX = middleHalfWidth;
			halfLength = length / 2;
			leftOffsetArr = new float[halfLength];
			int i = halfLength - 1;
			for (int j = 0; i >= 0; i--, j++)
			{
				Sprite sprite = dict[numText[i].ToString()];
				leftOffsetArr[j] = offsetX;
				offsetX += (float)sprite.rect.width * scale;
			}
			offsetX = middleHalfWidth;
			offsetArr = new float[halfLength];
			halfLength = length / 2 + length % 2;
			int k = halfLength;
			for (int l = 0; k < length; k++, l++)
			{
				Sprite sprite = dict[numText[k].ToString()];
				offsetArr[l] = offsetX;
				offsetX += (float)sprite.rect.width * scale;
			}
		}
		if (type == 0)
		{
			for (int i = 0; i < length; i++)
			{
				GameObject digitNode = spriteNode.clone(isClone: true, string.Empty);
				Sprite sprite = dict[numText[i].ToString()];
				digitNode.setSprite(sprite, isClone: true);
				digitNode.setAnchorPoint(new Vector2(0f, 0f));
				digitNode.setPosition(new Vector2(x + offsetArr[i], y));
				digitNode.setScale(scale, scale);
				digitNode.setColor(color);
				parent.addChild(digitNode);
			}
		}
		else if (type == 1)
		{
			int halfLength = length / 2;
			int i = halfLength - 1;
			for (; i >= 0; i--)
			{
				GameObject digitNode = spriteNode.clone(isClone: true, string.Empty);
				Sprite sprite = dict[numText[i].ToString()];
				digitNode.setSprite(sprite, isClone: true);
				digitNode.setAnchorPoint(new Vector2(0f, 0.5f));
				digitNode.setPosition(new Vector2(x - leftOffsetArr[i] - sprite.rect.width, y));
				digitNode.setScale(scale, scale);
				digitNode.setColor(color);
				parent.addChild(digitNode);
			}
			halfLength = length / 2 + length % 2;
			int k = halfLength;
			for (int l = 0; k < length; k++, l++)
			{
				GameObject digitNode = spriteNode.clone(isClone: true, string.Empty);
				Sprite sprite = dict[numText[k].ToString()];
				digitNode.setSprite(sprite, isClone: true);
				digitNode.setAnchorPoint(new Vector2(0f, 0.5f));
				digitNode.setPosition(new Vector2(x + offsetArr[l], y));
				digitNode.setScale(scale, scale);
				digitNode.setColor(color);
				parent.addChild(digitNode);
			}
			if (length % 2 == 1)
			{
				GameObject digitNode = spriteNode.clone(isClone: true, string.Empty);
				int middleIndex = length / 2;
				Sprite sprite = dict[numText[middleIndex].ToString()];
				digitNode.setSprite(sprite, isClone: true);
				digitNode.setAnchorPoint(new Vector2(0.5f, 0.5f));
				digitNode.setPosition(new Vector2(x, y));
				digitNode.setScale(scale, scale);
				digitNode.setColor(color);
				parent.addChild(digitNode);
			}
		}
		return result;
	}

	/// <summary>
	/// Stretches the unit bar sprite by 10 by 50 at 40% opacity, starting at the note center x and
	/// the staff's vertical middle.
	/// </summary>
	private void drawSelected(Color color)
	{
		GameObject selectedNode = null;
		Sprite unitBarSprite = spriteSet.unitBarSprite;
		float scaleX = 10f;
		float scaleY = 50f;
		float posX = 0f;
		float posY = 0f;
		selectedNode = spriteNode.clone(isClone: true, "spriteNode");
		selectedNode.setSprite(unitBarSprite, isClone: true);
		posX = radius;
		posY = spaceHeight * (float)stringNum / 2f;
		selectedNode.setAnchorPoint(new Vector2(0f, 0f));
		selectedNode.setPosition(new Vector2(posX, posY));
		selectedNode.setScale(scaleX, scaleY);
		selectedNode.setColor(color);
		selectedNode.setOpacity(0.4f);
		this.gameObject.addChild(selectedNode);
	}

	/// <summary>
	/// In mesh mode, the caller's vertex, index and uv arrays build one mesh and ballYArr isn't
	/// read. Otherwise each ballYArr entry becomes a red sprite at x = i * 4, the same step as
	/// BeatBallPathWidth.
	/// </summary>
	public void drawBallPath(float[] ballYArr, Vector3[] vertexArr = null, Vector2[] uvArr = null, int[] indexArr = null)
	{
		if (CCCalculationManager.useBallPathShader)
		{
			GameObject pointPathNode = this.spriteNode.clone(isClone: false, "pointPath");
			MeshFilter component = pointPathNode.GetComponent<MeshFilter>();
			component.mesh.Clear();
			component.mesh.vertices = vertexArr;
			component.mesh.triangles = indexArr;
			component.mesh.uv = uvArr;
			this.gameObject.addChild(pointPathNode);
		}
		else
		{
			for (int i = 0; i < ballYArr.Length; i++)
			{
				float y = ballYArr[i];
				GameObject ballPathNode = spriteNode.clone(isClone: true, "ballPath");
				ballPathNode.setColor(Color.red);
				ballPathNode.setPosition(new Vector2(i * 4, y));
				ballPathNode.setScale(1f, 1f);
				this.gameObject.addChild(ballPathNode);
			}
		}
	}
}
