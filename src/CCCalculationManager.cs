/*
 * Precomputes mesh data for a string-based stave and lyric placement, and keeps it all in static
 * arrays that drawing code reads later. Each Cal method takes parsed render records and rebuilds
 * its own jagged arrays of vertices, UVs and triangle indices, one entry per path, beat or
 * measure, with null entries where nothing is drawn. Quads are written through calUVI, which
 * advances shared vertex and index cursors, so each caller must size its arrays at four vertices
 * and six indices per quad. The static radius, stringYArr, stringNum and spaceHeight must be set
 * before CalNoteBackNodeUVI or CalMeasureNodeUVI runs, since both read them. CalLyricsSpan instead
 * measures lyrics with a UI Text and stores a width and offsets for each lyric.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UtilExtend;

public class CCCalculationManager
{
	public static bool useBallPathShader  = true;
	public static bool useBackNodeShader  = true;
	public static bool useMeasureShader   = true;

	/// <summary>
	/// Pixel size of each note background quad; half its width also sets the length of short beam
	/// stubs and single-beat flags.
	/// </summary>
	public static Vector2 noteBackgroundSize = new Vector2(30,30);
	/// <summary>
	/// Unit for bar and beam sizes; with x at 1, stems come out 2 wide, and beams are 4 high and
	/// stacked 8 apart.
	/// </summary>
	private static Vector2 unitBarSize       = new Vector2(1,1);

	public CCCalculationManager()
	{
	}

	/// <summary>
	/// Added to a beat's beatOffsetMeasureWidth to reach the note center; read here but never set
	/// here.
	/// </summary>
	public static float radius;
	/// <summary>
	/// Read in reverse: a note index of 0 maps to stringYArr[stringNum-1].
	/// </summary>
	public static float[] stringYArr;
	public static int stringNum;
	/// <summary>
	/// Gap between strings; bar lines span stringNum-1 gaps, and stems and beams start one gap
	/// below zero.
	/// </summary>
	public static float spaceHeight;
	public static Vector3[][] beatBallVertexArr;
	public static Vector2[][] beatBallUvArr;
	public static int[][] beatBallIndexArr;

	/// <summary>
	/// One entry per beat; the three color arrays hold white, green and red for the same vertex
	/// slots as the geometry.
	/// </summary>
	public static Vector3[][] beatBackVertexArr;
	public static Vector2[][] beatBackUvArr;
	public static int[][] beatBackIndexArr;
	public static Color[][] beatBackColorArr;
	public static Color[][] beatBackRightColorArr;
	public static Color[][] beatBackWrongColorArr;

	/// <summary>
	/// One entry per measure, covering bar lines, stems, beams and flags.
	/// </summary>
	public static Vector3[][] measureNodeVertexArr;
	public static Vector2[][] measureNodeUvArr;
	public static int[][] measureNodeIndexArr;

	/// <summary>
	/// Indexed like the lyricsRenderArr passed to CalLyricsSpan.
	/// </summary>
	public static float[] lyricsWidth;
	public static float[] lyricsLeftSpan;
	public static float[] lyricsTopSpan;



	/// <summary>
	/// Measures each lyric's trimmed width through textCompent, which leaves its text set to the
	/// last non-null lyric. When the previous lyric is wider than its beat, this one moves to the
	/// other row (0 or -30), unless the overflow is under 10 and the previous lyric sits on row 0;
	/// then it stays on row 0, shifted 12 right. Example: a previous width of 55 over a 50-wide
	/// beat gives left 12 and top 0, while a width of 80 gives top -30.
	/// </summary>
	public static void CalLyricsSpan(Text textCompent,RALVEBEXParse.BeatRender[] beatRenderArr,RALVEBEXParse.LyricsRender[] lyricsRenderArr) {
		int size = lyricsRenderArr.Length;
		lyricsWidth = new float[size];
		lyricsLeftSpan = new float[size];
		lyricsTopSpan = new float[size];

		for(int i=0;i<size;i++) {
			RALVEBEXParse.LyricsRender lyricsRender = lyricsRenderArr[i];
			string data = lyricsRender.data;

			// Null data gets zero width, so it never pushes the next lyric off its row.
			if(data != null) {
				textCompent.text = data.Trim();
				lyricsWidth[i] = textCompent.GetPreferredWidth();
				lyricsLeftSpan[i] = 0;
				lyricsTopSpan[i] = 0;
				// Only the previous entry is compared, so a run of wide lyrics alternates between
				// rows 0 and -30.
				if(lyricsRender.lyricsRenderIndex > 0) {
					float prevWidth = lyricsWidth[i-1];
					int prevBeatRenderIndex = lyricsRenderArr[i-1].beatRenderIndex;
					float prevBeatWidth = beatRenderArr[prevBeatRenderIndex].beatWidth;
					if(prevWidth > prevBeatWidth) {
						if(lyricsTopSpan[i-1] == -30) {
							lyricsTopSpan[i] = 0;
						}else{
							lyricsTopSpan[i] = -30;
						}
						if(prevWidth-prevBeatWidth < 10 && lyricsTopSpan[i-1] == 0) {
							lyricsLeftSpan[i] = 12;
							lyricsTopSpan[i] = 0;
						}

					}
				}

			}else{
				lyricsWidth[i] = 0;
				lyricsLeftSpan[i] = 0;
				lyricsTopSpan[i] = 0;
			}
		}

	}




	 /// <summary>
	 /// Writes one quad with its corner at (x, y) and size w by h, scaled by 1/100 (x 150 becomes
	 /// 1.5). UVs go on the texture corners, and the two triangles are (0,3,1) and (3,2,1) relative
	 /// to the first vertex. vIndex grows by 4 and iIndex by 6, so writing past the allocated space
	 /// throws IndexOutOfRangeException.
	 /// </summary>
	 private static void calUVI(float x, float y, float w, float h, ref int vIndex, ref int iIndex, ref Vector3[] vertexArr, ref Vector2[] uvArr, ref int[] indexArr)
	{
		float x1;float y1;
		float x2;float y2;
		float x3;float y3;
		float x4;float y4;

		float unitRate = 100;
		x1 = (x)/unitRate;y1 = (y)/unitRate;
		x2 = (x+w)/unitRate;y2 = (y)/unitRate;
		x3 = (x+w)/unitRate;y3 = (y+h)/unitRate;
		x4 = (x)/unitRate;y4 = (y+h)/unitRate;



		vertexArr[vIndex++] = new Vector3(x1,y1,0);
		vertexArr[vIndex++] = new Vector3(x2,y2,0);
		vertexArr[vIndex++] = new Vector3(x3,y3,0);
		vertexArr[vIndex++] = new Vector3(x4,y4,0);
		uvArr[vIndex-4] = new Vector2(0,0);
		uvArr[vIndex-3] = new Vector2(1,0);
		uvArr[vIndex-2] = new Vector2(1,1);
		uvArr[vIndex-1] = new Vector2(0,1);

		indexArr[iIndex++] = vIndex-4;
		indexArr[iIndex++] = vIndex-1;
		indexArr[iIndex++] = vIndex-3;
		indexArr[iIndex++] = vIndex-1;
		indexArr[iIndex++] = vIndex-2;
		indexArr[iIndex++] = vIndex-3;
	}

	/// <summary>
	/// Grows the arrays by addSize quads, keeping their contents, at the same four-vertex and
	/// six-index rate that calUVI uses.
	/// </summary>
	private static void resizeUVIArray(int addSize,  ref Vector3[] vertexArr, ref Vector2[] uvArr, ref int[] indexArr) {
		Array.Resize<Vector3>(ref vertexArr,vertexArr.Length+addSize*4);
		Array.Resize<Vector2>(ref uvArr,uvArr.Length+addSize*4);
		Array.Resize<int>(ref indexArr,indexArr.Length+addSize*6);
	}


	/// <summary>
	/// Builds one mesh per path: sample i becomes a 2 by 2 quad at x = i times BeatBallPathWidth
	/// and y = the sample.
	/// </summary>
	public static void CalBeatBallUVI(float[][] beatBallYArr) {
		int size = beatBallYArr.Length;
		beatBallVertexArr = new Vector3[size][];
		beatBallUvArr = new Vector2[size][];
		beatBallIndexArr  = new int[size][];


		int width = CCBeatNode.BeatBallPathWidth;


		for(int k=0;k<size;k++) {
			float[] beatBallPath = beatBallYArr[k];

			int pathSize  = beatBallPath.Length;
			int vIndex    = 0;
			int iIndex    = 0;
			// Room for five quads beyond the path; those trailing slots stay zero, so their
			// triangles are degenerate.
			Vector3[] vertexArr = new Vector3[(pathSize+5)*4];
			Vector2[] uvArr     = new Vector2[(pathSize+5)*4];
			int[] indexArr      = new int[(pathSize+5)*6];


			for(int i=0; i< pathSize;i++) {
				float x = i*width;
				float y = beatBallPath[i];

				float w = 2;
				float h = 2;
				calUVI(x,y,w,h,ref vIndex,ref iIndex,ref vertexArr,ref uvArr,ref indexArr);

			}

			beatBallVertexArr[k]   = vertexArr;
			beatBallUvArr[k]       = uvArr;
			beatBallIndexArr[k]    = indexArr;
		}

	}


	/// <summary>
	/// Builds, for each beat, one noteBackgroundSize quad per note centered on (radius, the note's
	/// string y). Example: radius 15 and a string y of 50 give a quad from (0, 0.35) to (0.30,
	/// 0.65) after the 1/100 scale.
	/// </summary>
	public static void CalNoteBackNodeUVI(RALVEBEXParse.BeatRender[] beatRenderArr) {
		int size = beatRenderArr.Length;

		beatBackVertexArr = new Vector3[size][];
		beatBackUvArr = new Vector2[size][];
		beatBackIndexArr  = new int[size][];
		beatBackColorArr  = new Color[size][];
		beatBackRightColorArr  = new Color[size][];
		beatBackWrongColorArr  = new Color[size][];



		byte curIndex = 0;
		Vector2 fixOffset = new Vector2();
		fixOffset.x = radius;

		for(int k=0;k<size;k++) {
			RALVEBEXParse.BeatRender beatRender = beatRenderArr[k];
			RALVEBEXParse.NoteRender[] noteRenderArr = beatRender.noteRenderArr;

			Vector3[] vertexArr = null;
			Vector2[] uvArr = null;
			int[] indexArr = null;

			Color[] colorArr = null;
			Color[] rightColorArr = null;
			Color[] wrongColorArr = null;
			// Beats with no note array, or with a nonzero isEmpty, keep null in all six per-beat
			// arrays.
			if(noteRenderArr != null && beatRender.isEmpty == 0) {
				int noteRenderSize = noteRenderArr.Length;
				int vIndex = 0;
				int iIndex = 0;
				vertexArr = new Vector3[noteRenderSize*4];
				uvArr     = new Vector2[noteRenderSize*4];
				indexArr  = new int[noteRenderSize*6];
				colorArr  = new Color[noteRenderSize*4];
				rightColorArr  = new Color[noteRenderSize*4];
				wrongColorArr  = new Color[noteRenderSize*4];

				for(int i=0; i<noteRenderSize;i++) {

					RALVEBEXParse.NoteRender noteRender = noteRenderArr[i];
					curIndex = noteRender.index;

					// With stringNum 6, index 0 reads stringYArr[5].
					fixOffset.y = stringYArr[stringNum-1-curIndex];

					float x,y,patchWidth,patchHeight,_left,_bottom;
					float unitRate = 100;
					patchWidth = noteBackgroundSize.x;
					patchHeight = noteBackgroundSize.y;

					x = fixOffset.x-patchWidth/2;
					y = fixOffset.y-patchHeight/2;


					_left = (x)/unitRate;
					_bottom = (y)/unitRate;

					// Same vertex order, UVs and triangles as calUVI, with the color arrays filled
					// at the same four slots.
					vertexArr[vIndex++] = new Vector3(_left,_bottom,0);
					vertexArr[vIndex++] = new Vector3((x+patchWidth)/unitRate,(y)/unitRate,0);
					vertexArr[vIndex++] = new Vector3((x+patchWidth)/unitRate,(y+patchHeight)/unitRate,0);
					vertexArr[vIndex++] = new Vector3((x)/unitRate,(y+patchHeight)/unitRate,0);
					uvArr[vIndex-4] = new Vector2(0,0);
					uvArr[vIndex-3] = new Vector2(1,0);
					uvArr[vIndex-2] = new Vector2(1,1);
					uvArr[vIndex-1] = new Vector2(0,1);

					colorArr[vIndex-4] = Color.white;
					colorArr[vIndex-3] = Color.white;
					colorArr[vIndex-2] = Color.white;
					colorArr[vIndex-1] = Color.white;

					rightColorArr[vIndex-4] = Color.green;
					rightColorArr[vIndex-3] = Color.green;
					rightColorArr[vIndex-2] = Color.green;
					rightColorArr[vIndex-1] = Color.green;

					wrongColorArr[vIndex-4] = Color.red;
					wrongColorArr[vIndex-3] = Color.red;
					wrongColorArr[vIndex-2] = Color.red;
					wrongColorArr[vIndex-1] = Color.red;


					indexArr[iIndex++] = vIndex-4;
					indexArr[iIndex++] = vIndex-1;
					indexArr[iIndex++] = vIndex-3;
					indexArr[iIndex++] = vIndex-1;
					indexArr[iIndex++] = vIndex-2;
					indexArr[iIndex++] = vIndex-3;

				}
			}

			beatBackVertexArr[k] = vertexArr;
			beatBackUvArr[k]     = uvArr;
			beatBackIndexArr[k]  = indexArr;
			beatBackColorArr[k]  = colorArr;
			beatBackRightColorArr[k]  = rightColorArr;
			beatBackWrongColorArr[k]  = wrongColorArr;



		}
	}

	/// <summary>
	/// Counts the quads a measure needs: a base of 2, plus, for each beat in the range offset to
	/// offset+length whose isEmpty is not 1, 1 for a denominator under 8, 2 for 8, 3 for 16, 4 for
	/// 32 and 5 for any other value. Example: denominators 4, 8 and 16 give 2+1+2+3 = 8.
	/// </summary>
	private static int measureBeatSize(RALVEBEXParse.BeatRender[] beatRenderArr,int offset,int length) {
		int size = 2;//measureNode:one,two,bottom line
		for(int i=length,j=offset;j<offset+i;j++) {
			RALVEBEXParse.BeatRender beatRender = beatRenderArr[j];

			if(beatRender.isEmpty != 1) {
				if(beatRender.denominator < 8) {
					size = size + 1;
				}else if(beatRender.denominator == 8) {
					size = size + 2;
				}else if(beatRender.denominator == 16) {
					size = size + 3;
				}else if(beatRender.denominator == 32) {
					size = size + 4;
				}else {
					size = size + 5;
				}
			}
		}

		return size;
	}


	/// <summary>
	/// Builds one mesh per measure: first the bar lines, then stems, beams and flags for each entry
	/// of parseInfor.groupArr. Group sizes are beat counts walked in order from beatOffsetLength; a
	/// group of more than one beat is drawn beamed, while a single beat gets its own stem and
	/// flags.
	/// </summary>
	public static void CalMeasureNodeUVI(RALVEBEXParse.MeasureRender[] measureRenderArr,RALVEBEXParse.BeatRender[] beatRenderArr,float baseNoteWidth,bool verticalMode=false) {
		int size = measureRenderArr.Length;
		measureNodeVertexArr = new Vector3[size][];
		measureNodeUvArr = new Vector2[size][];
		measureNodeIndexArr  = new int[size][];

		Vector2 fixOffset = new Vector2(0,spaceHeight*stringNum/2);
		float width = 3;
		float height = (stringNum-1)*spaceHeight / unitBarSize.y;
		float bottomHeight = - spaceHeight;

		for(int k=0;k<size;k++) {
			RALVEBEXParse.MeasureRender measureRender = measureRenderArr[k];

			Vector3[] vertexArr = null;
			Vector2[] uvArr = null;
			int[] indexArr = null;

			int vIndex = 0;
			int iIndex = 0;

			// The last measure gets a closing second bar line; in verticalMode, so does a measure
			// whose next measure has measureOffsetWidth 0.
			int size2 = measureRender.measureRenderIndex == size-1 ? 2 : 1;
			if(verticalMode && measureRender.measureRenderIndex != size-1 && measureRenderArr[k+1].measureOffsetWidth == 0)
				size2 = 2;

			// Quad budget is the bar lines plus measureBeatSize over this measure's beats.
			int size1 = size2 + measureBeatSize(beatRenderArr,measureRender.beatOffsetLength,measureRender.length);
			vertexArr = new Vector3[size1*4];//measureNode:one,two,bottom line
			uvArr = new Vector2[size1*4];
			indexArr  = new int[size1*6];


			for(int i=0;i<size2;i++) {

				// The bar line sits left of the measure origin, halfway into the free space of the
				// previous beat, capped at baseNoteWidth. Example: with baseNoteWidth 20, a
				// 70-wide beat and note size 30, (70-30)/2 = 20 gives x = -20, and a 50-wide beat
				// gives -10.
				if(measureRender.measureRenderIndex != 0) {
					int lastBeatRenderIndex = measureRender.beatOffsetLength;
					float lastBeatRenderNoteWidth = beatRenderArr[lastBeatRenderIndex-1].beatWidth-noteBackgroundSize.x;

					if(lastBeatRenderNoteWidth/2>= baseNoteWidth) {
						fixOffset.x = -baseNoteWidth;
					}else{
						fixOffset.x  = -lastBeatRenderNoteWidth/2;
					}
				}



				// The second bar line goes at measureWidth; in verticalMode, a measure with
				// measureOffsetWidth 0 puts its first line at x 0.
				if(verticalMode) {
					if(i==0 && measureRender.measureOffsetWidth == 0) {
						fixOffset.x = 0;
					}
					if(i==1) {
						fixOffset.x = measureRender.measureWidth;
					}
				}else if(i==1){
					fixOffset.x = measureRender.measureWidth;
				}

				float leftBottom ;
				float width1 = width;
				leftBottom = fixOffset.x - width1/2;
				float height1 = height;
				float bottom = fixOffset.y-height1/2;
				calUVI(leftBottom,bottom,width1,height1,ref vIndex,ref iIndex,ref vertexArr,ref uvArr,ref indexArr);

			}


			int[] groupArr = measureRender.parseInfor.groupArr;
			int groupArrSize = measureRender.parseInfor.groupLength;
			int offsetBeatRenderArr = 0;
			for(int i=0;i<groupArrSize;i++) {
				int curGroupArr = groupArr[i];
				// Beamed group: its beats start at beatOffsetLength plus the sizes of the earlier
				// groups.
				if(curGroupArr>1) {
					int roundMeasureRenderIndex = offsetBeatRenderArr + measureRender.beatOffsetLength;
					int endRound = curGroupArr;
					float left = 0; float right =0; float y = 0; float top = 0;

					// One stem per beat, from bottomHeight up to the y of the string of its first
					// note, centered on beatOffsetMeasureWidth + radius.
					for(int pos=roundMeasureRenderIndex;pos<roundMeasureRenderIndex+endRound;pos++){
						int index = 0;
						index = beatRenderArr[pos].noteRenderArr[0].index;
						left = beatRenderArr[pos].beatOffsetMeasureWidth + radius;
						right = left;
						y = bottomHeight;

						top = stringYArr[stringNum-1-index];


						float width2 = unitBarSize.x > 1 ? 1 : 2;
						float height2 = (top-y)/unitBarSize.y;
						left = left-width2/2;

						calUVI(left,y,width2,height2,ref vIndex,ref iIndex,ref vertexArr,ref uvArr,ref indexArr);
					}

					// The main beam runs from one unit left of the first stem to one unit right of
					// the last, 4 high and centered on bottomHeight.
					left = beatRenderArr[roundMeasureRenderIndex].beatOffsetMeasureWidth + radius-unitBarSize.x;
					right = beatRenderArr[roundMeasureRenderIndex + endRound-1].beatOffsetMeasureWidth + radius+unitBarSize.x;
					y = bottomHeight;
					top = y;

					float width1 = (right-left)/unitBarSize.x;
					float height1 = unitBarSize.y*4;
					float leftBottom = left;
					float bottom = y-height1/2;

					calUVI(leftBottom,bottom,width1,height1,ref vIndex,ref iIndex,ref vertexArr,ref uvArr,ref indexArr);

					// Extra beam levels for durations of at least 16, 32 and 64, each 8 higher
					// than the last; the loop ends once beams passes 64.
					int beams= 16;
					int spacingSwitch = 0;
					int tailType = 0;
					float beamHeight = unitBarSize.y*8;

					while(true) {
						if(beams>64)
							break;
						for(int pos=roundMeasureRenderIndex;pos<roundMeasureRenderIndex+endRound;pos++){
							// A beat whose right neighbor also qualifies draws a full segment to
							// it. A beat with no qualifying neighbor draws a stub half a note
							// wide: to the right when it is first in the group or its left
							// duration is not longer than its right one, and otherwise to the
							// left, which includes when it is last. Example: durations 8,16,8 put
							// a right stub on the middle beat. A beat matched only on its left
							// draws nothing, because the left segment already reaches it.
							if(beatRenderArr[pos].duration>=beams) {
								spacingSwitch = 1;
								tailType = 0;
								if(pos-1 >= roundMeasureRenderIndex)
								{
									RALVEBEXParse.BeatRender prevBeatRender = beatRenderArr[pos-1];
									if(prevBeatRender.duration>=beams) {
										spacingSwitch = 0;
									}
								}

								if(pos+1 < roundMeasureRenderIndex+endRound) {
									RALVEBEXParse.BeatRender nextBeatRender = beatRenderArr[pos+1];
									if(nextBeatRender.duration>=beams ) {
										spacingSwitch = 1;
									}else if(spacingSwitch != 0) {
										if(pos-1 >= roundMeasureRenderIndex)
										{
											RALVEBEXParse.BeatRender prevBeatRender = beatRenderArr[pos-1];

											if(prevBeatRender.duration > nextBeatRender.duration) {
												tailType = -1;
											}else{
												tailType = 1;
											}
										}else{
											tailType = 1;
										}
									}
								}else if(spacingSwitch != 0){
									tailType = -1;
								}

								if(spacingSwitch != 0) {
									left = beatRenderArr[pos].beatOffsetMeasureWidth + radius;
									// height1 is 4 here, so each level sits beamHeight above the
									// main beam.
									bottom = y + beamHeight-height1/2;

									if(tailType == 0) {
										right = beatRenderArr[pos+1].beatOffsetMeasureWidth + radius;
										top = bottom;
									}else if(tailType == -1) {
										// A negative width makes calUVI extend the stub leftward
										// from the stem.
										right = left-noteBackgroundSize.x/2;
										top = bottom;
									}else if(tailType == 1) {
										right = left+noteBackgroundSize.x/2;
										top = bottom;
									}

									width1 = (right-left)/unitBarSize.x;
									height1 = unitBarSize.y*4;
									calUVI(left,bottom,width1,height1,ref vIndex,ref iIndex,ref vertexArr,ref uvArr,ref indexArr);
								}

							}
						}

						beamHeight = beamHeight + unitBarSize.y*8;
						beams = 2*beams;
					}

				}else {
					// Single-beat group: empty beats draw nothing.
					RALVEBEXParse.BeatRender beatRender = beatRenderArr[offsetBeatRenderArr + measureRender.beatOffsetLength];

					if(beatRender.isEmpty == 0) {
						Vector2 tempVecA  = new Vector2(0,0);
						Vector2 tempVecB  = new Vector2(0,0);
						float width1      = 0; float minWidth1 = 0;float height1    = 0;float bottom   = 0;
						int tailCount     = 0;


						Vector2 dottedLineLeft;
						int index         =0;
						int isDotted      =0;
						int isDoubleDotted= 0;


						dottedLineLeft = unitBarSize;
						bottom = dottedLineLeft.y*8;
						width1 = unitBarSize.x > 1 ? 1 : 2;
						minWidth1 = noteBackgroundSize.x/2;
						tailCount = beatRender.duration;
						index = beatRender.noteRenderArr[0].index;
						isDotted = beatRender.isDotted;
						isDoubleDotted = beatRender.isDoubleDotted;

						// A tailCount of 1 draws nothing, 2 draws a stem only 16 high, and larger
						// values reach the note's string.
						if(tailCount>1) {

							tempVecA.x = beatRender.beatOffsetMeasureWidth+radius;
							tempVecB.x = tempVecA.x;
							tempVecA.y = bottomHeight;

							if(tailCount == 2) {
								tempVecB.y = tempVecA.y + 2*bottom;
							}else{
								tempVecB.y = stringYArr[stringNum-1-index];
							}

							width1 = unitBarSize.x > 1 ? 1 : 2;
							height1 = (tempVecB.y-tempVecA.y)/unitBarSize.y;
							float leftBottom = tempVecA.x-width1/2;
							float stemBottom = tempVecA.y;

							calUVI(leftBottom,stemBottom,width1,height1,ref vIndex,ref iIndex,ref vertexArr,ref uvArr,ref indexArr);



							// Each pass while tailCount exceeds 4 adds a flag 16 wide from one
							// unit left of the stem, stacked 8 apart from bottomHeight, then
							// halves tailCount: 8 gives one flag, 16 two and 32 three.
							bottom = 0;
							while(tailCount>4) {

								tempVecA.x = beatRender.beatOffsetMeasureWidth+radius-unitBarSize.x;
								tempVecB.x = leftBottom+minWidth1+unitBarSize.x;
								tempVecA.y = bottomHeight + bottom;
								tempVecB.y = stemBottom;

								width1 = (tempVecB.x-tempVecA.x)/unitBarSize.x;
								height1 = unitBarSize.y*4;

								leftBottom = tempVecA.x;
								stemBottom = tempVecA.y;

								calUVI(leftBottom,stemBottom-height1/2,width1,height1,ref vIndex,ref iIndex,ref vertexArr,ref uvArr,ref indexArr);

								bottom = bottom + unitBarSize.y*8;
								tailCount = tailCount / 2;
							}


						}
					}

				}

				// Advances past this group's beats even when it drew nothing.
				offsetBeatRenderArr += curGroupArr;
			}


			measureNodeVertexArr[k]   = vertexArr;
			measureNodeUvArr[k]       = uvArr;
			measureNodeIndexArr[k]    = indexArr;



		}

	}




}
