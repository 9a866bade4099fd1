/*
 * Builds the sprite nodes for one measure of a string-based stave under a pooled GameObject: bar
 * lines, stems, flags, beams, dots, tuplet brackets, the measure number, tempo, key, tuning and
 * capo labels. The caller fills the public fields (measureRender, the render arrays, spriteSet,
 * spriteNode, yArr, stringNum, spacing), then calls initMeasureNode, which takes the node from the
 * pool and derives radius, bottomY and glyph scales. Only after that may drawMeasureNode or
 * drawCapoTune run. drawMeasureNode calls drawSplit first because the x offset it returns
 * positions the number, tempo and key labels. When the measure shader is on and noShader is false,
 * the bar and stems come from a per-measure mesh and most sprite stem and beam nodes are skipped.
 */
using UnityEngine;
using System.Collections.Generic;
using RALVEBEXParse;

/// <summary>
/// Every drawn element is a clone of spriteNode added as a child of gameObject, so positions are
/// local to the measure node.
/// </summary>
public class CCMeasureNode : CCNode{

	// 光标长度
	public float cursorOffsetWidth = 0;

	// ccNode上方养生的小节序号，拍速，调号，调弦等信息的高度
	public float spaceHeight = 0;

	// 基础音符的长度
	public float baseNoteWidth = 0;

	// 乐谱的节拍的列表
	public BeatRender[] beatRenderArr = null;

	// 乐谱节拍列表的长度
	public int beatCount = 0;

	/// <summary>
	/// When true, the measure number is drawn at 0.8 of measureIndexScale.
	/// </summary>
	public bool scaleSizeFlag = false;

	// 小节渲染信息对象
	public MeasureRender measureRender = null;

	// 所有小节渲染的信息
	public MeasureRender[] measureRenderArr = null;

	/// <summary>
	/// Compared with measureRenderIndex so the sprite path adds a closing bar line only on the last
	/// measure.
	/// </summary>
	public int measureCount = 0;

	// 音符图片集合
	public CCStaveSpriteSet spriteSet = null;

	// 乐谱的弦的数量
	public int stringNum = 0;

	// 基础图片对象
	public GameObject spriteNode = null;

	// 不使用小节图片的shader
	public bool noShader = false;

	// 音符绘制的 y 轴起点位置
	private float bottomY = 0;

	// 音符球球的半径
	private float radius = 0;

	// 弦高度的索引
	public float[] yArr = null;

	// 附点缩放的大小
	private float dottedScale = 0;
	// 小节序号的缩放大小
	private float measureIndexScale = 0;
	// 连音数字的缩放大小
	private float tupleNumScale = 0;
	// 节拍数字的缩放大小
	private float timeSignScale = 0;

	// 是否为竖线模式
	private bool verticalMode = false;

	public CCMeasureNode() : base(){
	}

	// 初始化小节渲染节点
	public void initMeasureNode() {
		// Must run before any draw call, because every draw method adds children to this
		// gameObject and reads radius and bottomY set below.
		gameObject = (ObjectPool.getInstance()["ccNode"] as GameObject);
		// The node sits at the measure's own offset plus the cursor offset, with y at 0, so all
		// later coordinates are relative to the measure's left edge.
		var ccNode1X = measureRender.measureOffsetWidth + cursorOffsetWidth;
		
		gameObject.name = "ccNode-" + measureRender.measureRenderIndex.ToString ();
		gameObject.setAnchorPoint (new Vector2 (0, 0));
		gameObject.setPosition (new Vector2 (ccNode1X, 0));
		
		// Half the note background width; stems are drawn at beatOffsetMeasureWidth + radius so
		// they line up with the note centre.
		radius = spriteSet.noteBackgroundSprite.rect.width / 2;
		// Stems, beams and tuplets start below the stave. For example, spaceHeight 20 gives
		// bottomY -16.
		bottomY = -spaceHeight * 0.8f;

		dottedScale = 0.6f;
		measureIndexScale = 0.5f;
		tupleNumScale = 0.8f;
		timeSignScale = 0.8f;
	}

	// 绘制小节渲染节点
	public void drawMeasureNode(bool vMode = false, bool topicMode = false) {
		// drawSplit must come first: its returned x shifts the number, tempo and key to match the
		// shifted bar line.
		verticalMode = vMode;
		float x = drawSplit();
		drawNoteBar();
		drawTuplet();
		drawMeasureRenderIndex(x, topicMode);
		// In topic mode, tempo and key labels are left out and the measure number is shown one
		// higher.
		if (!topicMode) {
			drawTempo(x); drawKeySignature(x);
		}
	}

	// 绘制单个音符
	private void drawSingle(int index) {
		// Draws the stem, flag stubs and dot of a beat that is not beamed. Index is absolute into
		// beatRenderArr, not relative to the measure.
		float x1 = 0; float y1 = 0;
		float x2 = 0; float y2 = 0;
		float scaleX = 0; float scaleY = 0;
		float localY = 0;
		Vector2 v;
		GameObject node = null;

		// One flag step is four unit-bar heights; localY first holds the short stem length for
		// duration 2 and is later reused as the flag height.
		v = spriteSet.unitBarSprite.rect.size;
		localY = v.y * 4;
		float noteRadius = spriteSet.noteBackgroundSprite.rect.width / 2;
		
		BeatRender beatRender = beatRenderArr [index];
		int duration = beatRender.duration;
		// The stem ends at the first note's string. yArr is read in reverse order, so string_index
		// 0 maps to yArr[stringNum - 1].
		int string_index = beatRender.noteRenderArr[0].index;
		int isDotted = beatRender.isDotted;
		int isDoubleDotted = beatRender.isDoubleDotted;

		// A duration of 1 draws nothing; every larger duration gets at least a stem.
		if (duration > 1) {
			x1 = beatRender.beatOffsetMeasureWidth + radius;
			x2 = x1; y1 = bottomY; 

			// Duration 2 gets a short stem of two flag steps above bottomY; every other duration
			// reaches up to its note's string.
			if (duration == 2) {
				y2 = y1 + 2 * localY;
			} else {
				y2 = yArr [stringNum - 1 - string_index];	
			}

			// When the measure mesh is in use (shader on and noShader false), no sprite stem is
			// added; only the dot below is drawn either way.
			if (!CCCalculationManager.useMeasureShader || noShader) {
				// A unit bar of width 1 or less is doubled horizontally; scaleY stretches the
				// sprite over the stem length y2 - y1.
				scaleX = v.x > 1 ? 1 : 2; scaleY = (y2 - y1) / v.y;
				node = spriteNode.clone (true, "unitBarNode");
				node.setAnchorPoint (new Vector2 (0.5f, 0));
				node.setPosition (new Vector2 (x1, y1 + scaleY));
				node.setScale (scaleX, scaleY);
				node.setColor (Color.black);
				gameObject.addChild (node);
			}
		
			localY = 0;
			// Each pass adds one horizontal stub of width noteRadius and halves duration. For
			// example, 16 draws two stubs (16, then 8), 8 draws one, and 4 draws none.
			while (duration > 4) {
				x1 = beatRender.beatOffsetMeasureWidth + radius;
				x2 = x1 + noteRadius; y1 = bottomY + localY; y2 = y1;
				
				if (!CCCalculationManager.useMeasureShader || noShader) {
					scaleX = (x2 - x1) / v.x; scaleY = 4 / v.y;
					
					node = spriteNode.clone (true, "unitBarNode");
					node.setAnchorPoint (new Vector2 (0, 0));
					node.setPosition (new Vector2 (x1 + scaleX, y1 + scaleY));
					node.setScale (scaleX, scaleY);
					node.setColor (Color.black);
					gameObject.addChild (node);
				}
				
				localY += v.y * 4;
				duration /= 2;
			}
			
			// The dot sits half a note radius right of the stem, at the height reached after the
			// flags, so it clears them.
			if (isDotted == 1 || isDoubleDotted == 1) {
				x1 += noteRadius / 2; y1 = bottomY + localY;
				if (isDotted == 1) {
					node = spriteNode.clone (true, "dottedNode");
				} else {
					node = spriteNode.clone (true, "doubleDottedNode");
				}
				
				node.setAnchorPoint (new Vector2 (0, 0));
				node.setPosition (new Vector2 (x1, y1));
				node.setScale (dottedScale, dottedScale);
				node.setColor (Color.black);
				
				gameObject.addChild (node);
			}
		}
	}

	// 绘制连杆音符
	private void drawGroup(int index, int length) {
		// Draws one beamed group of length beats starting at absolute index: stems, the main beam,
		// extra beam levels, then dots.
		float x1 = 0; float y1 = 0;
		float x2 = 0; float y2 = 0;
		float scaleX = 0; float scaleY = 0;
		float localY = 0;
		int duration = 0;
		Vector2 v;
		GameObject node = null;
		Sprite sprite = null;

		// Extra beam levels are tried for durations 16, 32 and 64, each one flag step above the
		// previous level.
		duration = 16;
		v = spriteSet.unitBarSprite.rect.size;
		localY = v.y * 4;

		float noteRadius = spriteSet.noteBackgroundSprite.rect.width / 2;

		if (!CCCalculationManager.useMeasureShader || noShader) {
			// One stem per beat, each running from bottomY to that beat's first note string.
			for (var i = index; i < index + length; i++) {
				int string_index = 0;
				node = spriteNode.clone (true, "unitBarNode");
				string_index = beatRenderArr [i].noteRenderArr [0].index;
				x1 = beatRenderArr [i].beatOffsetMeasureWidth + radius;
				x2 = x1; y1 = bottomY; y2 = yArr [stringNum - 1 - string_index];
				scaleX = v.x > 1 ? 1 : 2; scaleY = (y2 - y1) / v.y;
				node.setAnchorPoint (new Vector2 (0.5f, 0));
				node.setPosition (new Vector2 (x1, y1 + scaleY));
				node.setScale (scaleX, scaleY);
				node.setColor (Color.black);
				gameObject.addChild (node);
			}

			// The main beam joins the first and last stems at bottomY and is drawn for every
			// group.
			x1 = beatRenderArr [index].beatOffsetMeasureWidth + radius;
			x2 = beatRenderArr [index + length - 1].beatOffsetMeasureWidth + radius;
			y1 = bottomY; y2 = y1;
			scaleX = (x2 - x1) / v.x;
			scaleY = 4 / v.y;
			node = spriteNode.clone (true, "unitBarNode");
			node.setAnchorPoint (new Vector2 (0, 0));
			node.setPosition (new Vector2 (x1 + scaleX, y1 + scaleY));
			node.setScale (scaleX, scaleY);
			node.setColor (Color.black);
			gameObject.addChild (node);


			// At each level, a beat reaching the level draws nothing if beat i-1 also reaches it
			// (that beat's segment already covers the gap). It draws a full segment to beat i+1 if
			// that beat also reaches it, and otherwise a half stub. For example, durations
			// [8,16,16,8] at level 16 give one segment from beat 1 to beat 2. Durations [16,8]
			// give a right stub on beat 0.
			while (duration <= 64) {
				for (int i = index; i < index + length; i++) {
					int draw = 1;
					int orientation = 0;
					if (beatRenderArr [i].duration >= duration) {
						if (i - 1 >= index) {
							BeatRender nextBeatRender = beatRenderArr [i - 1];
							if (nextBeatRender.duration >= duration) {
								draw = 0;
							}
						}
						if (i + 1 < index + length) {
							BeatRender prevBeatRender = beatRenderArr [i + 1];
							if (prevBeatRender.duration >= duration) {
								draw = 1;
							} else if (draw != 0) {
								if (i - 1 >= index) {
									BeatRender nextBeatRender = beatRenderArr [i - 1];
									// An isolated beat's stub points toward the neighbour with the
									// larger duration: left if beat i-1 has the larger duration,
									// right otherwise.
									if (nextBeatRender.duration > prevBeatRender.duration) {
										orientation = -1;
									} else {
										orientation = 1;
									}
								} else {
									orientation = 1;
								}
							}
						} else if (draw != 0) {
							orientation = -1;
						}

						if (draw != 0) {
							x1 = beatRenderArr [i].beatOffsetMeasureWidth + radius;
							y1 = bottomY + localY;
							if (orientation == 0) {
								x2 = beatRenderArr [i + 1].beatOffsetMeasureWidth + radius;
								y2 = y1;
							} else if (orientation == -1) {
								x2 = x1 - noteRadius;
								y2 = y1;
							} else if (orientation == 1) {
								x2 = x1 + noteRadius;
								y2 = y1;
							}
							scaleX = (x2 - x1) / v.x;
							scaleY = 4 / v.y;
							node = spriteNode.clone (true, "unitBarNode");
							node.setAnchorPoint (new Vector2 (0, 0));
							node.setPosition (new Vector2 (x1 + scaleX, y1 + scaleY));
							node.setScale (scaleX, scaleY);
							node.setColor (Color.black);
							gameObject.addChild (node);
						}
					}
				}
				// Raise the next level by one flag step and double the duration threshold, so 16,
				// 32 and 64 sit at one, two and three steps.
				localY += v.y * 4;
				duration *= 2;
			}
		}

		// Dots are drawn for beamed beats even when the mesh is used, because this loop sits
		// outside the shader check.
		for (var i = index; i < index + length; i++) {
			BeatRender beatRender = beatRenderArr [i];
			int tempDuration = 0;
			int isDotted = 0;
			int isDoubleDotted = 0;
			int localIndex = 0;
			int localDuration = 1;
			duration = beatRender.duration;
			isDotted = beatRender.isDotted;
			isDoubleDotted = beatRender.isDoubleDotted;

			localY = v.y * 4;
			if (isDotted == 1 || isDoubleDotted == 1) {
				x1 = beatRender.beatOffsetMeasureWidth + radius;
				if (isDotted == 1) {
					node = spriteNode.clone (true, "dottedNode");
				} else {
					node = spriteNode.clone (true, "doubleDottedNode");
				}

				sprite = node.getSprite ();

				// The first beat's dot goes right and the last beat's dot goes left. A middle
				// beat's dot goes left when beat i-1 has a larger duration than beat i+1, so it
				// points away from the denser beaming.
				if (i == index) {
					x1 += noteRadius / 2;
				} else if (i == index + length - 1) {
					x1 -= noteRadius / 2;
				} else {
					tempDuration = beatRenderArr [i - 1].duration;
					localIndex = beatRenderArr [i + 1].duration;
					if (tempDuration > localIndex) {
						x1 -= noteRadius / 2;
					} else {
						x1 += noteRadius / 2;
					}
				}

				// Counts beam levels above 8 to raise the dot over them. For example, 8 gives
				// localDuration 1, 16 gives 2 and 32 gives 3, so y1 is bottomY plus that many flag
				// steps.
				while (duration > 8) {
					duration /= 2; localDuration++;
				}

				y1 = bottomY + localY * localDuration;
				node.setAnchorPoint (new Vector2 (0, 0));
				node.setPosition (new Vector2 (x1, y1));
				node.setScale (dottedScale, dottedScale);
				node.setColor(Color.gray);
				gameObject.addChild (node);
			}
		}
	}

	// 绘制音符杠
	private void drawNoteBar() {
		int[] groupArr;
		int groupLength = 0;
		int index = 0;
		
		// groupArr splits the measure's beats into consecutive runs; index walks through them
		// relative to beatOffsetLength. For example, [1,3] with beatOffsetLength 10 draws single
		// beat 10, then group 11–13.
		groupArr = measureRender.parseInfor.groupArr;
		groupLength = measureRender.parseInfor.groupLength;
		for (int i = 0; i < groupLength; i++) {
			int length = groupArr [i];
			if (length > 1) {
				drawGroup (index + measureRender.beatOffsetLength, length);
			} else {
				BeatRender beatRender = beatRenderArr [index + measureRender.beatOffsetLength];
				// Single beats flagged isEmpty draw no stem.
				if (beatRender.isEmpty == 0) {
					drawSingle (index + measureRender.beatOffsetLength);
				}
			}
			index += length;
		}
	}

	// 设置小节线，并设置小节线的 x 轴偏移量
	private float drawSplit() {
		// Mesh path: the vertices, triangles and uv for this measure are looked up by
		// measureRenderIndex in CCCalculationManager's arrays.
		if (CCCalculationManager.useMeasureShader && !noShader) {
			GameObject barNode = spriteNode.clone (false, "measureNode");
			MeshFilter tempFilter = barNode.GetComponent<MeshFilter> ();
			// Clearing first keeps Unity from checking the new vertex array against the old
			// triangle indices.
			tempFilter.mesh.Clear ();
			tempFilter.mesh.vertices = CCCalculationManager.measureNodeVertexArr [measureRender.measureRenderIndex];
			tempFilter.mesh.triangles = CCCalculationManager.measureNodeIndexArr [measureRender.measureRenderIndex];
			tempFilter.mesh.uv = CCCalculationManager.measureNodeUvArr [measureRender.measureRenderIndex];
			
			gameObject.addChild (barNode);
			
			// 设置 x 偏移量
			float x = 0;
			
			// Every measure except the first is moved left by half the gap between the previous
			// beat's width and the note background width, capped at baseNoteWidth. For example,
			// beatWidth 60 and note width 20 give diff 40; the offset is -20, or -baseNoteWidth if
			// that is 20 or less. This reads beat beatOffsetLength - 1, so that index must be at
			// least 1.
			if (measureRender.measureRenderIndex != 0) {
				// In vertical mode, a measure at offset below 1 (the start of a line) keeps x at
				// 0.
				if (verticalMode && measureRender.measureOffsetWidth < 1)
					return x; 
				
				int index = measureRender.beatOffsetLength;
				float diff = beatRenderArr [index - 1].beatWidth - spriteSet.noteBackgroundSprite.rect.width;
				if (diff / 2 >= baseNoteWidth) {
					x = -baseNoteWidth;
				} else {
					x = -diff / 2;
				}
			}
			return x;
		} else {
			Vector2 v;
			Sprite sprite = null;
			GameObject node = null;
			float scaleX = 0; float scaleY = 0;
			float x = 0;
			float y = 0;
			float result = 0;

			// 设置竖线
			node = spriteNode.clone (true, "unitBarNode");
			sprite = node.getSprite ();
			v = sprite.rect.size;

			scaleX = v.x > 1 ? 1 : 2;
			// This assignment replaces the one above, so the line width is always 3 / v.x.
			scaleX = 3 / v.x;

			scaleY = ((stringNum - 1) * spaceHeight) / v.y; x = 0;

			node.setAnchorPoint (new Vector2 (0.5f, 0));
			node.setScale (scaleX, scaleY); 
			node.setColor (Color.black);

			// Unlike the mesh path, vertical mode skips the offset for every measure here.
			if (measureRender.measureRenderIndex != 0 && !verticalMode) {
				int index = measureRender.beatOffsetLength;
				float diff = beatRenderArr [index - 1].beatWidth - spriteSet.noteBackgroundSprite.rect.width;

				if (diff / 2 >= baseNoteWidth) {
					x = -baseNoteWidth;
				} else {
					x = -diff / 2;
				}
			}
            
			y = spaceHeight * (stringNum / 2f);
			node.setPosition (new Vector2 (x, y));
			gameObject.addChild (node);

			result = x;

			// 最后一个节拍，设置最后的竖线
			if (measureRender.measureRenderIndex == measureCount - 1) {
				node = spriteNode.clone (true, "spriteNode");
				sprite = spriteSet.unitBarSprite;
				node.setSprite (sprite, true);

				x = measureRender.measureWidth;
				node.setPosition (new Vector2 (x, spaceHeight * (stringNum / 2f)));
				node.setAnchorPoint (new Vector2 (0.5f, 0));
				node.setScale (scaleX, scaleY);
				node.setColor (Color.black);
				gameObject.addChild (node);
			}

			return result;
		}
	}

	// 绘制连音
	private void drawTuplet() {
		// Draws a gray bracket below each tuplet run: two ticks at the first and last beat, the
		// tuplet number centred between them, and a horizontal segment on each side of the number.
		ParseInfor parseInfor;
		TupletInfor tupletInfor;
		int[] tupletArr;
		int[] indexArr;
		int[] countArr;
		int length;

		GameObject node = null;
		Sprite sprite = null;

		Vector2 v = spriteSet.unitBarSprite.rect.size;

		parseInfor = measureRender.parseInfor;
		tupletInfor = parseInfor.tupletInfor;
		// With no tuplets, nothing is drawn and the arrays below are not read.
		if (tupletInfor.length == 0) {
			return;
		}
		tupletArr = tupletInfor.tupletArr;
		indexArr = tupletInfor.indexArr;
		countArr = tupletInfor.countArr;
		length = tupletInfor.length;
		for (var i = 0; i < length; i++) {
			int index = 0;
			int count = 0;
			int tuplet = 0;
			float x1 = 0, y1 = 0;
			float x2 = 0, y2 = 0;
			float x3 = 0, y3 = 0;
			float x4 = 0, y4 = 0;
			float scaleX = 0, scaleY = 0;
			float height = 0;
			float numWidth = 0;

			index = indexArr [i]; 
			count = countArr [i];
			tuplet = tupletArr [i];

			// indexArr entries are relative to the measure, so beatOffsetLength turns them into
			// indices into beatRenderArr.
			BeatRender leftBeatRender = beatRenderArr [measureRender.beatOffsetLength + index];
			BeatRender rightBeatRender = beatRenderArr [measureRender.beatOffsetLength + index + count - 1];

			x1 = leftBeatRender.beatOffsetMeasureWidth + radius;
			y1 = bottomY - v.y;

			// The ticks run five unit-bar heights down from one bar height below bottomY.
			x3 = x1; y3 = y1 - v.y * 5;
			x2 = rightBeatRender.beatOffsetMeasureWidth + radius; y2 = y1;
			x4 = x2; y4 = y3;

			scaleX = v.x > 1 ? 1 : 2;

			node = spriteNode.clone (true, "unitBarNode");
			height = y1 - y3;
			scaleY = height / v.y;

			node.setAnchorPoint (new Vector2 (0.5f, 0));
			node.setPosition (new Vector2 (x1, y3));
			node.setScale (scaleX, scaleY);
			node.setColor (Color.gray);
			gameObject.addChild (node);

			node = spriteNode.clone (true, "unitBarNode");
			sprite = node.getSprite ();
			scaleX = v.x > 1 ? 1 : 2;
			scaleY = (y2 - y4) / v.y;

			node.setAnchorPoint (new Vector2 (0.5f, 0));
			node.setPosition (new Vector2 (x2, y4));
			node.setScale (scaleX, scaleY);
			node.setColor (Color.gray);
			gameObject.addChild (node);

			// scaleY is reused here as the thickness of the horizontal segments, 1 or 2 like the
			// stem widths.
			scaleY = v.x > 1 ? 1 : 2;
			float x = 0, y = 0;
			x = x1 + (x2 - x1) / 2;
			y = y3 + sprite.rect.height * scaleY - height / 2;
			
			// Type 1 centres the digits on x; the returned width sets the gap left for the number
			// between the two segments.
			numWidth = drawNum (gameObject, tuplet.ToString (), new Vector2(x, y), Color.gray, spriteSet.tupletNumSpriteMap, 1, tupleNumScale);
			node = spriteNode.clone (true, "unitBarNode");
			// Each segment covers half the bracket span minus half the number width, so the two
			// segments stop at the number's edges.
			scaleX = ((x2 - x1) / 2 - numWidth / 2) / v.x;

			node.setAnchorPoint (new Vector2 (0, 0));
			node.setPosition (new Vector2 (x3 + scaleX - 1, y3 - height / 2));
			node.setScale (scaleX, scaleY);
			node.setColor (Color.gray);
			gameObject.addChild (node);

			node = spriteNode.clone (true, "unitBarNode");
			scaleX = ((x2 - x1) / 2 - numWidth / 2) / v.x;
			scaleY = v.x > 1 ? 1 : 2;
			node.setAnchorPoint (new Vector2(0, 0));
			node.setPosition (new Vector2 ((x2 + x1) / 2 + numWidth / 2 + scaleX + 1, y3 - height / 2));
			node.setScale (scaleX, scaleY);
			node.setColor (Color.gray);
			gameObject.addChild (node);
		}
	}

	// 绘制小节序号
	private void drawMeasureRenderIndex(float x, bool topicMode = false) {
		// finalScale is 0.5, or 0.4 when scaleSizeFlag is set.
		float finalScale = measureIndexScale * (scaleSizeFlag ? 0.8f : 1);
		Dictionary<string, Sprite> dict = null;
		GameObject node = null;
		Sprite sprite = null;
		string str;

        dict = spriteSet.measureNumSpriteMap;
		var pointX = x + 5;
        // The number sits 5 units above the top of the stave, starting 5 units right of the
        // bar-line offset.
        var pointY = spaceHeight * stringNum + 5;

        // Each character is looked up in measureNumSpriteMap, so every digit must have a sprite
        // there or the lookup throws.
        str = (measureRender.measureRenderIndex + (topicMode ? 1 : 0)).ToString();
		foreach (var c in str) {
			node = spriteNode.clone (true, "spriteNode");
			sprite = dict [c.ToString ()];
			node.setSprite (sprite, true);
			node.setAnchorPoint (new Vector2 (0, 0));
			node.setPosition (new Vector2 (pointX, pointY - spaceHeight / 6));
			node.setColor (Color.gray);

			node.setScale (finalScale);
			// Digits advance by their scaled widths, so wide and narrow glyphs keep even gaps.
			pointX += sprite.rect.width * finalScale;
            
			gameObject.addChild (node);
		}
	}

	// 绘制节拍
	private void drawTimeSignature(float x) {
		// Stacks beats over beatType with tempo digit sprites. When one number has one digit and
		// the other has two, the single digit is shifted right by half the width difference. For
		// example, "4" over "12" moves x1 by (w1 + w2 - w4) / 2.
		int beats = 4; int beatType = 12;
		float x1 = 0; float y1 = 0;
		float x2 = 0; float y2 = 0;
		float height = 0;
		string beatsStr = beats.ToString ();
		string beatTypeStr = beatType.ToString ();
			
		height = spriteSet.tempoNumSpriteMap ["0"].rect.height;
		x1 = x + radius / 4;
		if (beatsStr.Length == 1 && beatTypeStr.Length == 2) {
			float typeWidth = spriteSet.tempoNumSpriteMap [beatTypeStr [0].ToString ()].rect.width + spriteSet.tempoNumSpriteMap [beatTypeStr [1].ToString ()].rect.width;
			x1 += (typeWidth - spriteSet.tempoNumSpriteMap [beatsStr [0].ToString ()].rect.width) / 2;
		}
		x2 = x + radius / 4;
		if (beatsStr.Length == 2 && beatTypeStr.Length == 1) {
			float beatsWidth = spriteSet.tempoNumSpriteMap [beatsStr [0].ToString ()].rect.width + spriteSet.tempoNumSpriteMap [beatsStr [1].ToString ()].rect.width;
			x2 += (beatsWidth - spriteSet.tempoNumSpriteMap [beatTypeStr [0].ToString ()].rect.width) / 2;
		}
		// The upper number sits just above the stave's middle; the lower one sits a glyph height
		// plus half a radius and 2 units below it.
		y1 = spaceHeight * stringNum / 2 + radius / 2 + 2;
		y2 = y1 - height - radius / 2 - 2;
		//绘制节拍
		drawNum (gameObject, beatsStr, new Vector2 (x1, y1), new Color32((byte)0, (byte)0, (byte)0, (byte)170), spriteSet.tempoNumSpriteMap, 0, timeSignScale);
		drawNum (gameObject, beatTypeStr, new Vector2 (x2, y2), new Color32((byte)0, (byte)0, (byte)0, (byte)170), spriteSet.tempoNumSpriteMap, 0, timeSignScale);
	}

	// 绘制tempo
	private void drawTempo(float x) {
		// The tempo is drawn on the first measure and whenever it differs from the previous
		// measure. measureRenderArr must be ordered by measureRenderIndex for this lookup.
		if (measureRender.measureRenderIndex != 0) {
			MeasureRender preRender = measureRenderArr [measureRender.measureRenderIndex - 1];
			if (preRender.tempo == measureRender.tempo) {
				return;
			}
		}
		float x1 = 0; float y1 = 0;

		x1 = x + radius / 2; y1 = spaceHeight * stringNum + 32;
		GameObject node = null;
		Sprite sprite = null;

		node = spriteNode.clone (true, "spriteNode");
		sprite = spriteSet.littleLetterSpriteMap ["music"];
		node.setSprite (sprite, true);
		node.setPosition (new Vector2 (x1 - sprite.rect.width / 2, y1));
		node.setScale (1, 1);
		node.setColor (Color.black);
		gameObject.addChild (node);

		x1 +=  sprite.rect.width;
		// The label is "=" plus the tempo digits, so littleLetterSpriteMap needs "=" and digit
		// keys as well as "music".
		this.drawNum (gameObject, "=" + measureRender.tempo, new Vector2 (x1, y1), Color.black, spriteSet.littleLetterSpriteMap, 0, 1);
	}

	private void drawKeySignature(float x) {
		// The same change check as drawTempo, so a key is shown on the first measure and on each
		// key change.
		if (measureRender.measureRenderIndex != 0) {
			MeasureRender preRender = measureRenderArr [measureRender.measureRenderIndex - 1];
			if (preRender.key == measureRender.key) {
				return;
			}
		}

		float x1 = x + radius / 2;
		// 25 units above the tempo row, so both labels can appear together.
		float y1 = spaceHeight * stringNum + 32 + 25;

		string key = RALVEBEXParse.RALVEBEXParse.GetKeyName(measureRender.key);
		// Each character of the key name is drawn from littleLetterSpriteMap, so every character
		// the name can contain needs a sprite there.
		this.drawNum (gameObject, key, new Vector2 (x1, y1), Color.black, spriteSet.littleLetterSpriteMap, 0, 1);
	}
    
    //绘制变调夹和调弦
	public void drawCapoTune(byte capo, byte[] tuneArr, int instrument, int stringNum, float leftWidth) {
		float x = -leftWidth + this.radius;
		float y = this.spaceHeight * stringNum - this.spaceHeight / 4;
		//调弦间距
		float tuneSpacing = 2.0f;
		//调弦的宽度
		float tuneWidth = 0;
		if (this.needShowTuneArr (tuneArr, instrument, stringNum)) {
			//调弦列数
			int tuneCol = stringNum / 2 + stringNum % 2;
			//弦数行高度
			float tuneRowHeight = 26;
			//调弦高度
			float tuneHeight = tuneRowHeight * tuneCol + tuneSpacing * stringNum + tuneSpacing;
			//开始绘制调弦的x开始位置
			float tuneHStart = x + tuneSpacing;
			//开始绘制调弦的y开始位置
			float tuneYStart = y + tuneHeight - tuneSpacing;
			//音高文字宽度
			float maxTuneNameWidth = 0;
			//音高最远位置
			float tuneHFarthest = 0;
			for (int i = 1; i <= stringNum; i++) {
				GameObject tuneStrNode = this.spriteNode.clone (true, "spriteNode");
				// Each string number sprite is looked up by its 1-based number as a string key.
				Sprite tuneStrSprite = this.spriteSet.strNumSpriteMap [i.ToString ()].clone (false, "");
				tuneStrNode.setSprite (tuneStrSprite, true);
				tuneStrNode.setAnchorPoint (new Vector2 (0, 1.0f));
				tuneStrNode.setPosition (new Vector2 (tuneHStart + tuneStrSprite.rect.width / 2, tuneYStart - tuneStrSprite.rect.height / 2));
				tuneStrNode.setScale (1, 1);
				tuneStrNode.setColor (Color.black);
				this.gameObject.addChild (tuneStrNode);
				string tuneName = this._calTuneName (tuneArr [i - 1]);
				float tuneNodepoint_x = tuneHStart + tuneRowHeight + tuneStrSprite.rect.width / 2 - 3;
				float tuneNodepoint_y = tuneYStart - tuneRowHeight + tuneStrSprite.rect.height / 2;
				float tuneNameWidth = this.drawNum (this.gameObject, "=" + tuneName, new Vector2 (tuneNodepoint_x, tuneNodepoint_y), Color.black, this.spriteSet.littleLetterSpriteMap);
				// The widest name so far, grown by tuneSpacing each string, is what shifts the
				// second column right.
				maxTuneNameWidth = System.Math.Max (maxTuneNameWidth, tuneNameWidth) + tuneSpacing;
				if (tuneHFarthest == 0) {
					tuneHFarthest = tuneNodepoint_x + tuneNameWidth;
				}
				tuneHFarthest = System.Math.Max (tuneHFarthest, tuneNodepoint_x + tuneNameWidth);
				tuneYStart = tuneYStart - tuneRowHeight - tuneSpacing;
				// After the first column's last string, drawing moves right and back up to the top
				// row.
				if (i == tuneCol) { //开始第二列
					tuneHStart = tuneHStart + tuneRowHeight + maxTuneNameWidth + tuneSpacing;
					tuneYStart = y + tuneHeight - tuneSpacing;
				}
			}
			tuneWidth = System.Math.Abs (x) - System.Math.Abs (tuneHFarthest) + tuneSpacing;
			float lineX = x;
			float lineY = y + tuneSpacing;
			//绘制竖线
			this.drawLine (this.gameObject, new Vector2 (lineX, lineY + tuneHeight / 2), new Vector2 (1, tuneHeight));
			this.drawLine (this.gameObject, new Vector2 (lineX + tuneWidth, lineY + tuneHeight / 2), new Vector2 (1, tuneHeight));
			this.drawLine (this.gameObject, new Vector2 (lineX + tuneWidth / 2, lineY), new Vector2 (tuneWidth, 1));
			this.drawLine (this.gameObject, new Vector2 (lineX + tuneWidth / 2, lineY + tuneHeight), new Vector2 (tuneWidth, 1));
		}
		// When tuning is not shown, tuneWidth stays 0, so the capo label starts two spacings right
		// of x.
		x = x + tuneWidth + tuneSpacing * 2;
		// A capo of 0 draws no label.
		if (capo > 0) {
			GameObject capoNode = null;
			Sprite capoSprite = null;
			capoSprite = this.spriteSet.littleLetterSpriteMap ["capo"];
			float capoX = x + capoSprite.rect.width / 2;
			float capoY = y + capoSprite.rect.height;
			capoNode = this.spriteNode.clone (true, "spriteNode");
			capoNode.setSprite (capoSprite, true);
			capoNode.setAnchorPoint (new Vector2 (0, 0.1f));
			capoNode.setPosition (new Vector2 (capoX, capoY));
			capoNode.setScale (1, 1);
			capoNode.setColor (Color.black);
			this.gameObject.addChild (capoNode);
			capoX = capoX + capoSprite.rect.width - radius / 2;
			this.drawNum (this.gameObject, "=" + capo, new Vector2 (capoX, capoY + 3), Color.black, this.spriteSet.littleLetterSpriteMap);
			y += capoSprite.rect.height;
		}
	}
    
    private void drawLine(GameObject parent, Vector2 point, Vector2 rect) {
        GameObject lineNode = this.spriteNode.clone(true, "spriteNode");
        Sprite lineSprite = this.spriteSet.unitBarSprite.clone(false, "");
        lineNode.setSprite(lineSprite, true);
        lineNode.setPosition(point);
        // The requested size is halved when applied as the scale of the unit bar sprite.
        lineNode.setScale(rect.x / 2, rect.y / 2);
        lineNode.setColor(Color.black);
        parent.addChild(lineNode);
    }
    
    /**
     * 绘制数字
     */
    private float drawNum(GameObject parent, string str, Vector2 point, Color color, Dictionary<string, Sprite> dict, int type = 0, float scale = 1) {
        float x = point.x; float y = point.y;
        int length = 0;
        string localStr;
        float width = 0;
        float[] numX = null;
        float[] localX = null;
        float centerWidth = 0;

        GameObject node = null;
        Sprite sprite = null;

        localStr = str;
        length = localStr.Length;
        for (int i = 0; i < length; i++) {
            sprite = dict [localStr[i].ToString ()];
            width += sprite.rect.width * scale;
        }
        // For odd lengths, half the middle glyph's width is where both halves begin, so they clear
        // the centred glyph.
        if (length % 2 == 1) {
            sprite = dict [localStr [length / 2].ToString ()];
            centerWidth = (sprite.rect.width / 2) * scale;
        }

        // Type 0 offsets are running widths. For example, "12" with widths 10 and 12 at scale 1
        // gives offsets 0 and 10, and a returned width of 22.
        if (type == 0) {
            float localWidth = 0;
            numX = new float[length];
            for (int i = 0; i < length; i++) {
                sprite = dict[localStr[i].ToString()];
                numX [i] = localWidth;
                localWidth += sprite.rect.width * scale;
            }
        } else if (type == 1) {
            int halfLength = 0;
            float localWidth = centerWidth;
            halfLength = length / 2;
            localX = new float[halfLength];

            for (int i = halfLength - 1, j = 0; i >= 0; i--, j++) {
                sprite = dict [localStr [i].ToString ()];
                localX [j] = localWidth;
                localWidth = localWidth + sprite.rect.width * scale;
            }

            localWidth = centerWidth;
            numX = new float[halfLength];

            // The right half skips the middle character when the length is odd. For example, "123"
            // fills numX only for "3".
            for (int i = halfLength + length % 2, j = 0; i < length; i++, j++) {
                sprite = dict [localStr [i].ToString ()];
                numX [j] = localWidth;
                localWidth = localWidth + sprite.rect.width * scale;
            }
        }
        
        if (type == 0) {
            for (int i = 0; i < length; i++) {
                node = spriteNode.clone(true, "spriteNode");
                sprite = dict [localStr[i].ToString ()];

                node.setSprite (sprite, true);
                node.setAnchorPoint (new Vector2 (0, 0));
                node.setPosition (new Vector2 (x + numX [i], y));
                node.setScale (scale, scale);
                node.setColor (color);
                parent.addChild (node);
            }
        } else if (type == 1) {
            int halfLength = 0;

            halfLength = length / 2;

            for (int i = halfLength - 1, j = 0; i >= 0; i--, j++) {
                node = spriteNode.clone (true, "spriteNode");
                sprite = dict [localStr [i].ToString ()];

                node.setSprite (sprite, true);
                node.setAnchorPoint (new Vector2 (0, 0.5f));
                // Left-half glyphs end at their offset, so their right edge faces the centre.
                node.setPosition (new Vector2 (x - localX [i] - sprite.rect.width, y));
                node.setScale (scale, scale);
                node.setColor (color);
                parent.addChild (node);
            }
                
            halfLength = length / 2 + length % 2;

            for (int i = halfLength, j = 0; i < length; i++, j++) {
                node = spriteNode.clone (true, "spriteNode");
                sprite = dict [localStr [i].ToString ()];

                node.setSprite (sprite, true);
                node.setAnchorPoint (new Vector2 (0, 0.5f));
                node.setPosition (new Vector2 (x + numX [j], y));
                node.setScale (scale, scale);
                node.setColor (color);
                parent.addChild (node);
            } 
                
            // A single character such as "3" has halfLength 0, so only this centred glyph is
            // drawn.
            if (length % 2 == 1) {
                int index = length / 2;
                node = spriteNode.clone (true, "spriteNode");
                sprite = dict [localStr [index].ToString ()];

                node.setSprite (sprite, true);
                node.setAnchorPoint (new Vector2 (0.5f, 0.5f));
                node.setPosition (new Vector2 (x, y));
                node.setScale (scale, scale);
                node.setColor (color);
                parent.addChild (node);
            }
        }
        return width;
    }
    
    /// <summary>
    /// Maps a pitch value to a name plus an octave digit. For example, 64 gives offset 40, octave 4
    /// and index 4, which is "E4"; 40 gives "E2".
    /// </summary>
    private string _calTuneName(int tuneValue) {
        string[] keyArr = new string[]{ "C", "Db", "D", "Eb", "E", "F", "Gb", "G", "Ab", "A", "Bb", "B" };
        string keyName = null;
        int offset = tuneValue - 20 - 4;
        int octave = offset / 12 + 1;
        int index = offset % 12;
        // A negative offset is folded once by adding 12 and forced to octave 0. For example, 20
        // gives offset -4, then 8, which is "Ab0".
        if (offset < 0) {
            offset += 12;
            octave = 0;
            index = offset;
        }
        keyName = keyArr [index];
        // The octave digit is added only for 0–9; a larger octave leaves just the letter name.
        if (octave >= 0 && octave < 10) {
            keyName += (char)('0' + octave);
        }
        return keyName;
    }
    
    //返回是否需要展示调弦【当传入的标准弦与当前乐器的标准弦不一致时，则认为需要变调）
    private bool needShowTuneArr(byte[] tuneArr, int instrument, int stringNum) {
        if (tuneArr == null) {
            return false;
        }
        int tuneLen = tuneArr.Length;
        for (int i = 0; i < tuneLen; i++) {
            if (tuneArr [i] == 0) {
                return false;
            }
        }
        byte[] standTuneArr = this.getStandardTuneArr (instrument, stringNum);
        // Arrays of a different length from the standard table never count as changed.
        if (tuneArr.Length == standTuneArr.Length) {
            int standLen = standTuneArr.Length;
            for (int i = 0; i < standLen; i++) {
                if (tuneArr [i] != standTuneArr [i]) {
                    return true;
                }
            }
        }
        return false;
    }
    
    /**
     * 获取不同弦的标准调弦
     */
    private byte[] getStandardTuneArr(int instrument, int stringNum) {
        if (instrument >= 24 && instrument <= 31) {
            if (stringNum == 6) {
                return new byte[]{64, 59, 55, 50, 45, 40};
            } else if (stringNum == 7) {
                return new byte[]{64, 59, 55, 50, 45, 40, 35};
            } else if (stringNum == 8) {
                return new byte[]{64, 59, 55, 50, 45, 40, 35, 30};
            }
        }
        
        if (instrument == 105) {
            if (stringNum == 4) {
                return new byte[]{64, 57, 50, 43};
            } else if (stringNum == 5) {
                return new byte[]{62, 59, 55, 48, 67};
            } else if (stringNum == 6) {
                return new byte[]{64, 59, 55, 50, 45, 40};
            }
        }
        
        if (instrument == 106) {
            return new byte[]{69, 64, 60, 67};
        }
        
        if (instrument == 25) {
            return new byte[]{76, 69, 62, 55};
        }
        
        if (instrument >= 32 && instrument <= 39) {
            if (stringNum == 4) {
                return new byte[]{43, 38, 33, 28};
            } else if (stringNum == 5) {
                return new byte[]{43, 38, 33, 28, 23};
            } else if (stringNum == 6) {
                return new byte[]{48, 43, 38, 33, 28, 23};
            } else if (stringNum == 7) {
                return new byte[]{48, 43, 38, 33, 28, 23, 17};
            }
        }
        
        if (instrument == 40) {
            return new byte[]{76, 69, 62, 55};
        }
        
        if (instrument == 41) {
            return new byte[]{69, 62, 55, 48};
        }
        
        if (instrument == 42) {
            return new byte[]{57, 50, 43, 36};
        }
        
        if (instrument == 43) {
            return new byte[]{43, 38, 33, 28};
        }
        
        // Anything unmatched gets a one-element array holding 0, which lines up in needShowTuneArr
        // only with a one-entry tuneArr.
        return new byte[1];
    }
    
}
