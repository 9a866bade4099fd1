/*
 * Draws a scaled-down preview of a range of stave measures inside this object's own rectangle.
 * init must run first. It takes the sprite template and layout data from the
 * StaveMultipleChoiceManager, draws one horizontal bar per string and positions the content and
 * chord containers. showStave then rescales the manager's shared chord, beat and measure render
 * arrays in place so the range fits the content width. It adds one node built from each entry to
 * the containers.
 */
using UnityEngine;
using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using LitJson;

public class CCStaveFragment : MonoBehaviour {



	/// <summary>
	/// Set by init. The show and create methods read layout data from it and write rescaled widths
	/// back into its arrays, so none of them work before init.
	/// </summary>
	StaveMultipleChoiceManager smcManager =null;
	public GameObject stringContentNode = null;

	/*
	 * when AB is active,these node according to split to left and right
	 */
	public GameObject contentNode = null;

	public GameObject chordNode = null;

	public GameObject lyricsNode = null;

	/// <summary>
	/// Template object from the manager. It is cloned once per string bar and is also passed to
	/// chord nodes.
	/// </summary>
	GameObject spriteNode = null;

	CCStaveSpriteSet spriteSet = null;

	/// <summary>
	/// Size of this object's rect, captured in init. Its x is the width every shown range is scaled
	/// to fit, and its y is used to centre the strings.
	/// </summary>
	Vector2 contentSize;

	void Awake() {

	}

	void Start() {

	}

	public void init(StaveMultipleChoiceManager manager)
	{
		smcManager = manager;
		spriteNode = smcManager.spriteNode;
		spriteSet = Singleton<CCStaveSpriteSet>.Instance;
		contentSize = gameObject.getContentRectSize ();
		// The bars are built after contentSize is read, because their length and scale come from
		// it.
		dealStringContentNode (smcManager.curStringNum, smcManager.renderInfor.spaceHeight);
		float sh = smcManager.renderInfor.spaceHeight * smcManager.curStringNum;
		// Centres the block of strings vertically: with a height of 200, spaceHeight 20 and 6
		// strings, sh is 120 and y is 40.
		float y = (contentSize.y - sh) / 2.0f;
		// In the same example chordy is 40 + 200 - 40 = 200.
		float chordy = y + contentSize.y - 40;
		stringContentNode.setPositionY (y);
		// String bars get depth 2, while the content and chord containers get -10.
		stringContentNode.setPositionZ (2);

		contentNode.setPositionY (y);
		contentNode.setPositionZ (-10);

		chordNode.setPositionY (chordy);
		chordNode.setPositionZ (-10);

		// Clears nodes added by an earlier showStave so a repeated init starts empty; the string
		// bars were already rebuilt above.
		contentNode.removeAllChildren ();
		chordNode.removeAllChildren ();

	}

	void dealStringContentNode(int strNum, float spaceHeight)
	{
		//remove all exist sprite
		stringContentNode.removeAllChildren ();
		// Rebuilds the string bars from scratch: one clone of the sprite template per string, each
		// named by its string index.
		Sprite barSprite = spriteSet.unitBarSprite;
		Vector2 barContentSize = contentSize;
		Vector2 barPos;
		barPos.x = barContentSize.x / 2.0f;
		Vector2 srcSpriteSize = barSprite.rect.size;
		// Stretches the bar sprite to the full content width. A bar sprite at most 1 pixel tall is
		// drawn at double height.
		float barScaleX = barContentSize.x / srcSpriteSize.x;
		float barScaleY = srcSpriteSize.y > 1 ? 1 : 2;
		float halfSpacey = spaceHeight / 2.0f;

		for (int i = 0; i < strNum; i++) {
			// Each bar sits at the middle of its string's space: with spaceHeight 20, string 0 is
			// at y 10 and string 1 at y 30.
			barPos.y = halfSpacey + spaceHeight * i;
			GameObject cloned = spriteNode.clone (true);
			cloned.setSprite(barSprite.clone(false), true);
			cloned.name = ""+i;
			cloned.setPosition(barPos);
			cloned.setAnchorPoint(new Vector2(1,0.5f));
			cloned.setScale(barScaleX, barScaleY);
			cloned.setColor(Color.grey);
			cloned.setPositionZ(-10);

			stringContentNode.addChild(cloned);
		}
	}

		/// <summary>
		/// Draws a topic range, using topicLength as the number of measures shown.
		/// </summary>
		public void	showStave(TopicInfor topicInfor)
		{
			// Order matters. showChords and showBeats divide by the measure widths still held in
			// the manager, and showMeasures then overwrites those widths with contentSize.x /
			// measureLength. Once that has run, the same formula yields a factor of 1.
			showChords (topicInfor.beatIndex, topicInfor.measureIndex, topicInfor.topicLength);
			showBeats (topicInfor.beatIndex, topicInfor.beatLength, topicInfor.topicLength);
			showMeasures (topicInfor.measureIndex, topicInfor.beatLength, topicInfor.topicLength);
		}


		/// <summary>
		/// Same as the TopicInfor overload, with measureLength as the measure count.
		/// </summary>
		public void	showStave(AnserInfor anserInfor)
		{
			showChords(anserInfor.beatIndex, anserInfor.measureIndex, anserInfor.measureLength);
			showBeats(anserInfor.beatIndex, anserInfor.beatLength, anserInfor.measureLength);
			showMeasures(anserInfor.measureIndex, anserInfor.beatLength, anserInfor.measureLength);
		}


		/// <summary>
		/// 每次显示不一样
		/// </summary>
		void showChords(int beatOffsetIndex, int measureIndex, int measureLength)
		{

			//从多少节，到多少节结束
			int startIndex = -1;
			int endIndex = -1;
			// Fits measureLength measures of the first shown measure's width into the content
			// width: 800 / (200 * 2) = 2.
			float chordScaleFactor = contentSize.x / (smcManager.measureRenderArr [measureIndex].measureWidth * measureLength) ;

			// Offset of the first shown beat. Chord offsets are rebased on it so the shown range
			// starts at zero.
			float prevBeatOffset = smcManager.beatRenderArr [beatOffsetIndex].beatOffsetWidth;
			//check
			for(int i=0;i<smcManager.chordRenderArr.Length;i++)
			{
				int beatIndex = smcManager.chordRenderArr [i].beatRenderIndex;
				int mIndex = smcManager.beatRenderArr [beatIndex].measureInforIndex;
				// Records the first and last chord index whose beat falls in measures
				// [measureIndex, measureIndex + measureLength). For measureIndex 2 and length 2
				// that is measures 2 and 3. If no chord qualifies, both stay -1 and nothing is
				// drawn.
				if (startIndex == -1 && (mIndex >= measureIndex && mIndex < (measureIndex + measureLength))) {
					startIndex = i;
				}

				if (mIndex >= measureIndex && mIndex < (measureIndex + measureLength)) {
					endIndex = i;
				}
			}

			if (startIndex != -1 && endIndex != -1) {
				// Every chord between the two indices is drawn, and its scaled values are written
				// back into the manager's array.
				for (int i = startIndex; i <= endIndex; i++) {
					smcManager.chordRenderArr [i].chordWidth = smcManager.chordRenderArr [i].chordWidth * chordScaleFactor;
					if (chordScaleFactor != 1) {
						// The offset is rebased and scaled only when the factor is not exactly 1,
						// while the width is multiplied in either case.
						smcManager.chordRenderArr [i].chordOffsetWidth = (smcManager.chordRenderArr [i].chordOffsetWidth - prevBeatOffset) * chordScaleFactor;
					}
					GameObject chordObj = createChordNode (i);
					chordNode.addChild (chordObj);
				}

			}
		}

		/// <summary> show beat
		/// 
		/// </summary>
		/// <param name="beatOffsetIndex">Beat offset index.</param>
		/// <param name="beatCount">Beat count.</param>
		/// <param name="measureLength">Measure length.</param>
		void showBeats(int beatOffsetIndex, int beatCount, int measureLength)
		{
			/// 每一个显示的小节数不一样接口形式都不一样
			int curBeatIndex = beatOffsetIndex;
			// Covers beats from beatOffsetIndex up to, but not including, beatOffsetIndex +
			// beatCount.
			int endBeatIndex = curBeatIndex + beatCount;
			int beatMRenderIndex = smcManager.beatRenderArr[beatOffsetIndex].measureRenderIndex;
			// The factor is taken from the measure the first beat's measureRenderIndex points to,
			// not from a measure index argument as in showChords.
			float scaleFactor = contentSize.x /  (smcManager.measureRenderArr[beatMRenderIndex].measureWidth*measureLength) ;

			// The running offset starts at the manager's radius: with radius 10 and scaled widths
			// 50 and 60, the first two beats get offsets 10 and 60.
			float prevBeatWidth = smcManager.radius;
			for (int i = curBeatIndex; i < endBeatIndex; i++) 
			{



				// When the factor is 1 the stored widths and offsets are kept, but the running sum
				// still advances.
				if (scaleFactor != 1) {
					smcManager.beatRenderArr [i].beatWidth = smcManager.beatRenderArr [i].beatWidth * scaleFactor;
					// The in-measure offset is scaled and then shifted by radius, the same amount
					// the running offset starts at.
					smcManager.beatRenderArr [i].beatOffsetMeasureWidth = smcManager.beatRenderArr [i].beatOffsetMeasureWidth * scaleFactor+smcManager.radius;
					smcManager.beatRenderArr [i].beatOffsetWidth = prevBeatWidth;
				}
		
				prevBeatWidth += smcManager.beatRenderArr [i].beatWidth;

				GameObject beatObj = createBeatNode (i, beatCount);
				
				contentNode.addChild (beatObj);
			}
		}

		void showMeasures(int measureIndex, int beatCount, int measureLength)
		{
			int curMeasureIndex = measureIndex;
			int endMeasureIndex = measureIndex + measureLength;

			// All shown measures get equal width: 800 wide with 2 measures gives 400 each, at
			// offsets 0 and 400.
			float measureWidth = contentSize.x / measureLength;

			float prevMeasureWidth = 0;
			int msRenderIndex = 0; //从0开始计算？会有多出的小节吗，暂时不会，都是从0开始
			for (int i = curMeasureIndex; i < endMeasureIndex; i++) {
				// Render indices are renumbered from 0 for the shown range, whatever measureIndex
				// is.
				smcManager.measureRenderArr[i].measureRenderIndex = msRenderIndex++;
				smcManager.measureRenderArr [i].measureWidth = measureWidth;
				smcManager.measureRenderArr [i].measureOffsetWidth = prevMeasureWidth;

				// endMeasureIndex - curMeasureIndex equals measureLength.
				GameObject measureObj = createMeasureNode (i, beatCount, endMeasureIndex - curMeasureIndex);
				measureObj.setPositionZ(3);
				contentNode.addChild (measureObj);

				prevMeasureWidth += smcManager.measureRenderArr [i].measureWidth;
			}
		}



		GameObject createChordNode(int index)
		{

			// Every field is set before initChordNode and drawChordNode run, and the finished
			// object is shrunk to 0.6 scale.
			CCChordNode chordNode = new CCChordNode();

			RALVEBEXParse.ChordRender chordRender = smcManager.chordRenderArr[index];
			chordNode.chordRender = chordRender;
			chordNode.chordRenderIndex =  chordRender.chordRenderIndex;
			chordNode.beatRenderIndex = chordRender.beatRenderIndex;

			chordNode.curStringNum = smcManager.curStringNum;
			chordNode.spriteSet = spriteSet;
			chordNode.spriteNode = spriteNode;
			chordNode.cursorOffsetWidth = 0;
			chordNode.scaleSizeFlag = true;
			chordNode.initChordNode();
			chordNode.drawChordNode(true);
				GameObject obj = chordNode.getGameObject();
				obj.setScale (0.6f);

			return obj;

		}

		/// <summary> createBeatNode
		/// 
		/// </summary>
		/// <returns>The beat node.</returns>
		/// <param name="index">Index.</param>
		/// <param name="beatCount">Beat count.</param>
		GameObject createBeatNode(int index, int beatCount)
		{
			// The beat node receives the whole beat and measure arrays plus the string y
			// positions, and is then initialised and drawn. Its object is named ccNode-b- plus the
			// beat index.
			CCBeatNode beatNode = new CCBeatNode();
			
			RALVEBEXParse.BeatRender beatRender = smcManager.beatRenderArr[index];
			beatNode.beatRender = beatRender;
			beatNode.beatRenderArr = smcManager.beatRenderArr;
			beatNode.beatCount = beatCount;
			beatNode.spaceHeight = smcManager.renderInfor.spaceHeight;
		
			beatNode.spriteSet = spriteSet;
			beatNode.stringNum = smcManager.curStringNum;
			beatNode.spriteNode = smcManager.spriteNode;

			beatNode.measureRenderArr = smcManager.measureRenderArr;
			beatNode.baseNoteWidth = smcManager.renderInfor.baseNoteWidth;
			beatNode.yArr = smcManager.stringYArr;
			beatNode.scaleSizeFlag = true;
			beatNode.noShader = true;
			beatNode.initBeatNode();
		
			beatNode.drawBeatNode(true);
		
			GameObject obj = beatNode.getGameObject();
			obj.name = "ccNode-b-"+index;
			return obj;
		}
		
		GameObject createMeasureNode(int index, int beatCount, int measureCount)
		{
			// Built like a beat node except that scaleSizeFlag is false.
			CCMeasureNode measureNode = new CCMeasureNode();
			
			
			measureNode.beatRenderArr = smcManager.beatRenderArr;
			measureNode.beatCount = beatCount;
			measureNode.measureRenderArr = smcManager.measureRenderArr;
			RALVEBEXParse.MeasureRender measureRender = smcManager.measureRenderArr [index];
			measureNode.measureRender = measureRender;
			measureNode.measureCount = measureCount;
			measureNode.spaceHeight = smcManager.renderInfor.spaceHeight;
			measureNode.baseNoteWidth = smcManager.renderInfor.baseNoteWidth;
			measureNode.spriteSet = spriteSet;
			measureNode.stringNum = smcManager.curStringNum;
			measureNode.spriteNode = smcManager.spriteNode;
			measureNode.yArr = smcManager.stringYArr;
			measureNode.scaleSizeFlag = false;

			measureNode.noShader = true;
			measureNode.initMeasureNode();

			measureNode.drawMeasureNode(true, true);
			
			return measureNode.getGameObject();
		}
}
