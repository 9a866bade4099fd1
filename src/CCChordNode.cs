/*
 * Draws one chord above the stave, on a node fetched from ObjectPool and placed at the chord's
 * offset. It adds an optional click background, a grid with finger-colored dots, x and o markers,
 * finger numbers and a base fret label, and the chord name above the grid. initChordNode must run
 * first to set gameObject, and drawChordNode then adds children to it. layoutChordTable sets
 * radius from the note background sprite and drawChordName reads it, so the table is laid out
 * before the name.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CCChordNode : CCNode
{
	public float cursorOffsetWidth;
	public RALVEBEXParse.ChordRender chordRender;
	public int chordRenderIndex;
	public int beatRenderIndex;
	public int curStringNum;
	public bool scaleSizeFlag;
	public CCStaveSpriteSet spriteSet;
	public GameObject spriteNode;

	private float radius;
	private float chordTableWidth = 72;
	/// <summary>
	/// Picked by finger index from fingerArr, so a finger value must be 0 to 4.
	/// </summary>
	private Color32[] fingerColorArr = new Color32[] {
		new Color32(78,87,145,255),
		new Color32(154,42,186,255),
		new Color32(0,198,255,255),
		new Color32(206,116,36,255),
		new Color32(217,73,144,255)
	};

	public CCChordNode()
	{
	}

	public void initChordNode() {
		gameObject = ObjectPool.getInstance()["ccNode"] as GameObject;
		float x = chordRender.chordOffsetWidth + cursorOffsetWidth;
		gameObject.name = "ccNode-" + chordRenderIndex;

		gameObject.setAnchorPoint(new Vector2(0,0));
		gameObject.setPosition(new Vector2(x,0));
	}

	/// <summary>
	/// In vMode there is no click background; nothing else is drawn unless markName is set.
	/// </summary>
	public void drawChordNode(bool vMode = false) {
		if(!vMode)
			addClickObj();

		if(chordRender.markName != null) {
			layoutChordTable();
			drawChordName(chordRender.markName);
		}
	}

	private void addClickObj() {

		GameObject clickObj = spriteNode.clone<GameObject> (true,"chordClickBg");
		gameObject.addChild (clickObj);
	}

	private void drawChordName(string chordName) {
		if(chordName != null) {

			GameObject tempChordNameNode = spriteNode.clone<GameObject> (true,"chordNameNode");
			tempChordNameNode.setText(chordName,scaleSizeFlag);
			Text textComponent = tempChordNameNode.GetComponent<Text>();
			if(scaleSizeFlag) {
				textComponent.fontSize = 35;
			}else {
				textComponent.fontSize = 30;
			}


			tempChordNameNode.setAnchorPoint(new Vector2(0,1));
			tempChordNameNode.setAnchorsPoint(new Vector2(0,1));
			tempChordNameNode.setContentSize(new Vector2(250,40));
			// Shifting by 125 centers the 250-wide box over the table center at radius + 36; it
			// sits 45 above the table top, or 49 when scaled.
			Vector2 vec = new Vector2(radius + chordTableWidth/2-125,chordTableWidth+radius+45 + (scaleSizeFlag ? 4 : 0));
			tempChordNameNode.setPosition(vec);

			gameObject.addChild (tempChordNameNode);

		}
	}

	/// <summary>
	/// Draws nothing when fretArr is null, which leaves radius at 0 for drawChordName.
	/// </summary>
	private void layoutChordTable() {
		if(chordRender.fretArr != null) {
			radius = spriteSet.noteBackgroundSprite.rect.width / 2;
			float orginX = chordTableWidth / 2 + radius;
			float orginY = chordTableWidth / 2 + radius;
			sbyte[] fretArr, fingerArr;
			int minFret = 0;
			int curRealFret = 0;
			int curRelativeFret = -1;
			int fretDiff = 0;
			int curCCStringLength = 5;

			fretArr = chordRender.fretArr;
			fingerArr = chordRender.fingerArr;
			int fretArrSize = curStringNum;
			int fingerSize  = curStringNum;

			// Tracks the highest fret, and a low fret seeded from the first non-zero entry and
			// lowered by any smaller positive one. Example on six strings, with frets
			// 0,1,0,2,3,-1: the low fret is 1 and the high fret is 3.
			for(int i=0;i<fretArrSize;i++) {
				if(curRelativeFret == -1 && fretArr[i] != 0) {
					curRelativeFret = fretArr[i];
				}
				if(fretArr[i] > 0) {
					curRelativeFret = fretArr[i] < curRelativeFret ? fretArr[i] : curRelativeFret;
				}


				curRealFret = fretArr[i] > curRealFret ? fretArr[i] : curRealFret;
			}

			fretDiff = curRealFret-curRelativeFret;
			// The grid shows at least 3 rows, otherwise the span plus one. The example gives 3
			// rows and the name 6x4, which uses its own prefab; other sizes look up
			// chordTableSpriteMap, for example frets 5 to 9 give 6x6.
			curCCStringLength = fretDiff<3 ? 3 : fretDiff+1;

			fretDiff = curCCStringLength;
			minFret = curRelativeFret;

			string noteNum = curStringNum.ToString();
			string fretDiffNum = (fretDiff + 1).ToString();
			string csSizeString = noteNum + "x" + fretDiffNum;
			GameObject chordTableObj = null;

			if(fretDiffNum == "4") {
				chordTableObj =  spriteNode.clone<GameObject> (true,String.Format("chordTable{0}x{1}",noteNum,fretDiffNum));
			}else {
				chordTableObj =  spriteNode.clone<GameObject> (true,"spriteNode");
				chordTableObj.name = "chordTable";
				chordTableObj.setSprite(spriteSet.chordTableSpriteMap[csSizeString], true);
			}

			chordTableObj.setColor(Color.black);
			chordTableObj.setPosition(new Vector3(orginX,orginY,1));
			chordTableObj.setScale(0.9f);
			gameObject.addChild(chordTableObj);


			// With 3 rows, each row is 24 high; strings sit 13.5 apart for six strings and 22.5
			// otherwise.
			float stringDistance = chordTableWidth / fretDiff;
			float halfStringDistance = stringDistance / 2;
			float retreatDistance = 1.5f;
			float horizontalStringDistance = ((curStringNum == 6 ? 15 : 25))*0.9f;

			// Switches to the low fret when the highest fret falls past the last row: baseFret 1
			// with 3 rows fits up to fret 3, and a fret of 5 forces the switch.
			int baseFret = chordRender.baseFret;
			if(curRealFret > baseFret+fretDiff-1) {
				baseFret = minFret;
			}

			for(int i=0;i<fretArrSize;i++) {
				int curChordFretValue = fretArr[i];
				GameObject dottedObj = null;
				if(curChordFretValue > 0) {

					// A fret equal to baseFret lands mid top row, at y = 72 + radius - 12 with
					// 24-high rows. String 0 is rightmost, and later strings step left, one extra
					// unit after the first.
					int curDisplayFret = curChordFretValue - baseFret;

					dottedObj = spriteNode.clone<GameObject>(true,"dottedNode");
					dottedObj.setScale(1,1);

					if(fingerArr!=null && fingerArr[i] != -1)
						dottedObj.setColor(fingerColorArr[fingerArr[i]]);
					else
						dottedObj.setColor(Color.black);


					float x = chordTableWidth + radius - i * horizontalStringDistance - retreatDistance - (i != 0 ? 1 : 0);
					float y = chordTableWidth + radius - curDisplayFret * stringDistance - halfStringDistance;



					dottedObj.setPosition(new Vector2(x,y));

					gameObject.addChild(dottedObj);

				}

				// -1 draws an x marker and other non-positive values draw an o, both 7 above the
				// table top.
				if (curChordFretValue <= 0){
					if(curChordFretValue == -1) {
						dottedObj = spriteNode.clone<GameObject>(true,"chord_x");
					}else{
						dottedObj = spriteNode.clone<GameObject>(true,"chord_o");
					}

					dottedObj.setScale(1,1);

					dottedObj.setColor(Color.black);

					float x = chordTableWidth +radius - i * horizontalStringDistance -retreatDistance;
					float y = chordTableWidth +radius +7;
					dottedObj.setPosition(new Vector2(x,y));
					gameObject.addChild(dottedObj);
				}
			}

			if(fingerArr != null) {

				// Finger numbers form a row below the grid only when not scaled; non-positive
				// fingers show a dash.
				if(!scaleSizeFlag) {
					float fingerNumScale = 0.5f;
					for(int i=0;i<fingerSize;i++) {
						int curFingerNumValue = fingerArr[i];
						GameObject fingerNumObj = null;
						if(curFingerNumValue > 0) {
							fingerNumObj = spriteNode.clone<GameObject>(true,"noteNumNode-" + curFingerNumValue.ToString());
						}else {
							fingerNumObj = spriteNode.clone<GameObject>(true,"chord_-");
						}
						fingerNumObj.setScale (fingerNumScale, fingerNumScale);
						fingerNumObj.setPosition (new Vector2 (chordTableWidth + radius - (retreatDistance) - i * horizontalStringDistance,
															   chordTableWidth + radius - halfStringDistance - chordTableWidth));
						fingerNumObj.setColor (Color.black);

						gameObject.addChild (fingerNumObj);
					}
				}

			}

			// Label left of the top row: a single digit appears only above 1; two digits put the
			// units digit at x 0 and the tens digit one scaled digit width to its left, so 12
			// draws 2 with 1 beside it.
			string chordTableBaseFretValueString = baseFret.ToString();

			float tempScale = 0.7f;
			if(chordTableBaseFretValueString.Length == 1) {
				if(baseFret > 1) {
					GameObject tempObj1 = spriteNode.clone<GameObject>(true,"noteNumNode-" + chordTableBaseFretValueString);
					tempObj1.setScale(tempScale);
					tempObj1.setColor(Color.black);
					tempObj1.setPosition(new Vector2(0,chordTableWidth - radius/2 + halfStringDistance));
					gameObject.addChild(tempObj1);

				}
			}else {
				GameObject tempObj1 = spriteNode.clone<GameObject>(true,"noteNumNode-" + chordTableBaseFretValueString[1].ToString());
				GameObject tempObj2 = spriteNode.clone<GameObject>(true,"noteNumNode-" + chordTableBaseFretValueString[0].ToString());
				Sprite tempTempObj1Sprite = tempObj1.getSprite();

				tempObj1.setScale(tempScale);
				tempObj1.setColor(Color.black);
				tempObj1.setPosition(new Vector2(0,chordTableWidth - radius/2 + halfStringDistance));
				tempObj2.setScale( tempScale);
				tempObj2.setColor(Color.black);
				tempObj2.setPosition(new Vector2(-tempTempObj1Sprite.rect.width*tempScale,chordTableWidth - radius/2 + halfStringDistance));

				gameObject.addChild(tempObj1);
				gameObject.addChild(tempObj2);
			}
		}
	}
}
