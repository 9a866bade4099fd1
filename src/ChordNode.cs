/*
 * Draws one chord diagram on a Unity UI object: a grid of strings and frets, the chord name built
 * from per-character sprites, base-fret digits, O/X markers above open or muted strings, and
 * colored finger dots and barres. Chord data enters through the constructors or initChordData,
 * which derive a base fret and barre spans. drawChordUI then removes the "dync"-tagged children
 * from the last draw, recomputes the shared static sizes and rebuilds every layer. init must run
 * first so the sprite clones and child lookups exist. showChordMode, setHighLight, setWrong and
 * updateChordStatus only toggle or animate objects already built.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using DG.Tweening;

public class ChordNode  {
    /// <summary>
    /// Size of the fret grid in UI units; every dot, barre and line position below is measured from
    /// this 104 by 104 box, with y growing upward from the bottom edge.
    /// </summary>
    public static float borderH = 104;
    public static float borderW = 104;
    /// <summary>
    /// The box each name character sprite is fitted into, without upscaling.
    /// </summary>
    public static float originalChordH = 26;
    public static float originalChordW = 26;
    public static float heightPercent = 0.5f;
    /// <summary>
    /// Horizontal distance between strings; this default gives 20.8 for six strings, and
    /// drawChordUI recomputes it per draw, for example 104 / 3 ≈ 34.67 for four strings.
    /// </summary>
    public static float perWidth = (ChordNode.borderW / 5);
    /// <summary>
    /// Lowest number of fret rows a diagram shows; calcFretNum and AddLines clamp up to it.
    /// </summary>
    public static int fretMixLimit = 3;
    /// <summary>
    /// Finger dot size as half a fret row's height: 104 / 3 * 0.5 ≈ 17.33, truncated to 17. Being
    /// static, it and perWidth and barreH are shared by all instances and hold whatever the most
    /// recent drawChordUI set.
    /// </summary>
    public static int pointSize = (int)(borderH / (float)(ChordNode.fretMixLimit) * ChordNode.heightPercent);
    public static int barreH = ChordNode.pointSize;
    /// <summary>
    /// Labels and colors are indexed by the finger number stored in fingerArr, so valid finger
    /// values are 0 to 4.
    /// </summary>
    public static string[] fingerNameArr = new string[] { "T", "1", "2", "3", "4" };
    public static Color32 barreColor = new Color32(21, 234, 32, 255);
    public static Color32 transColor = new Color32(255, 255, 255, 36);
    public static Color32 newStyleColor = new Color32(102, 102, 102, 255);
    public static Color32[] fingerColorArr = { new Color32(78, 87, 145, 255), new Color32(154, 42, 186, 255), new Color32(0, 198, 255, 255), new Color32(206, 116, 36, 255), new Color32(217, 73, 144, 255) };
    public static float[] offsetXArr6 = { 78.5f, 62.5f, 47.5f, 32.5f, 17.5f, 1.5f };
    public static float[] offsetXArr4 = { 78.5f, 52.5f, 27.5f, 1.5f };
    public static float[] offsetYArr4 = { -15, -40, -65 };
    public static float[] offsetYArr5 = { -11, -30, -49, -68 };
    public static float[] offsetYArr6 = { -9, -24, -39, -54.5f, -70 };
    /// <summary>
    /// Templates loaded once from Resources on first use and then cloned for every barre or finger
    /// dot, by all instances.
    /// </summary>
    public static GameObject barreObj = null;
    public static GameObject fingerObj = null;


    public enum ChordMode {
        FullDisplay,
        NoFinger,
        OnlyName
    };

    public string chordname;


    protected byte baseFret;

    protected byte maxFret;

    /// <summary>
    /// One entry per string, with index 0 drawn at the right edge: -1 shows an X, 0 shows an O, and
    /// a positive value is an absolute fret number.
    /// </summary>
    public sbyte[] fretArr;

    /// <summary>
    /// Finger number per string, indexing fingerNameArr and fingerColorArr; negative values are
    /// skipped by calcBarreArr.
    /// </summary>
    protected sbyte[] fingerArr;

    /// <summary>
    /// Parallel arrays filled by calcBarreArr with one entry per distinct finger: the fret taken
    /// from that finger's first string and the first and last string index it covers. barreNum is
    /// the count of filled entries.
    /// </summary>
    protected byte barreNum;
    protected sbyte[] barreFretArr;
    protected sbyte[] barreStartArr;
    protected sbyte[] barreEndArr;

    protected int chordType;

    /// <summary>
    /// Six for guitar (chordType 0), four otherwise; it sizes chordStrings and chordOxObjs and
    /// selects the offset and border sprites.
    /// </summary>
    protected int StringNumber = 6;

    /// <summary>
    /// Number of "nameN" child slots, which is the most characters of a chord name that can be
    /// shown.
    /// </summary>
    protected int nameLimit = 14;

    /// <summary>
    /// Number of fret rows currently drawn, set by calcFretNum during drawChordUI.
    /// </summary>
    protected int fretNum = ChordNode.fretMixLimit;


    //* begin : display object
    public GameObject matchFlag;
    public GameObject wrongFlag;

    protected Text onlyNameText;
    protected Image backgroudImg;
    protected GameObject chordBoxObj;
    protected GameObject chordNameObj;

    public GameObject chordGameObj;
    protected GameObject oxContainerObj;
    protected GameObject chordBorderObj;
    protected GameObject chordOX_Obj1;
    protected GameObject chordOX_Obj2;
    protected GameObject chordOX_Obj3;
    protected GameObject chordOX_Obj4;
    protected GameObject chordOX_Obj5;
    protected GameObject chordOX_Obj6;
    protected GameObject fretBaseObj0;
    protected GameObject fretBaseObj1;

    protected Sprite spChordO;
    protected Sprite spChordX;
    protected Sprite spChordEm;
    protected Sprite spPoint;
    protected Sprite spBarre;
    protected Sprite spGuitarBorder;
    protected Sprite spGuitar6;
    protected Sprite spGuitar5;
    protected Sprite spGuitar4;
    protected Sprite spUkuleleBorder;
    protected Sprite spUkulele6;
    protected Sprite spUkulele5;
    protected Sprite spUkulele4;

    protected CCStaveSpriteSet spriteSet;


    /// <summary>
    /// Per-string bars used by updateChordStatus to show played strings, looked up as "string1"
    /// onward.
    /// </summary>
    protected GameObject[] chordStrings;

    protected List<GameObject> chordNameObjs = new List<GameObject>();

    protected List<GameObject> chordOxObjs = new List<GameObject>();

    /// <summary>
    /// Finger number for each barre entry, written alongside the barre arrays and used to color the
    /// barre.
    /// </summary>
    protected int[] barreColors = new int[5];


    public bool isHighLight = false;
    //* end : display object 


    //* begin : test data 
    private sbyte[] BtFretrArr = { -1, 4, 0, 6, 7, 5 };
    private sbyte[] BtFingerArr = { -1, 1, 2, 3, 4, 0 };
	private sbyte[] DmFretrArr          = {-1,6,8,8,7,6};
	private sbyte[] DmFingerArr         = {-1,1,2,3,4,1};

	private sbyte[] CmFretrArr          = {4,5,6,6,4,0};
	private sbyte[] CmFingerArr         = {1,2,4,3,1,-1};

	private sbyte[] FretrArr1           = {4,5,4,4,4,0};
	private sbyte[] FingerArr1          = {1,2,1,1,1,-1};

	private sbyte[] DmBarreArr          = {6};
	private sbyte[] DmBarreBeginArr     = {1};
	private sbyte[] DmBarreEndArr       = {5};
	//* end : test data 



	protected ChordNode(GameObject chordObj, CCStaveSpriteSet spriteSet1, int chord_type)
    {
		chordGameObj = chordObj;
		spriteSet = spriteSet1;
        chordType = chord_type;
        // Any chord_type other than 0 gives a four-string layout.
        StringNumber = chord_type == 0 ? 6 : 4;
        init();
    }


	public ChordNode(GameObject chordObj, CCStaveSpriteSet spriteSet1)
    {
		chordGameObj = chordObj;
		spriteSet = spriteSet1;
		chordType = 0;
        StringNumber = 6;
        init();
	}



	/// <summary>
	/// Loads the chord data before init so fields are set when children are looked up; nothing is
	/// drawn until drawChordUI runs.
	/// </summary>
	public ChordNode(GameObject chordObj, CCStaveSpriteSet spriteSet1, RALVEBEXParse.ChordInfor infor, int chord_type, float scale = 1.0f)
    {
		chordGameObj = chordObj;
		spriteSet = spriteSet1;
        chordType = chord_type;
        StringNumber = chord_type == 0 ? 6 : 4;
        chordGameObj.setScale(scale);
        initChordData(infor);
        init();
	}

    /// <summary>
    /// Resets every layer to hidden and the background to white, so each showChordMode case starts
    /// from the same state.
    /// </summary>
    private void hideAll()
    {
        GameObject obj = null;
        chordBoxObj.setVisible(false);
        fretBaseObj0.setVisible(false);
        fretBaseObj1.setVisible(false);
        chordNameObj.setVisible(false);
        chordBorderObj.setVisible(false);
        oxContainerObj.setVisible(false);
        onlyNameText.gameObject.setVisible(false);
        backgroudImg.color = Color.white;
        for (int i = 0; i < chordStrings.Length; i++)
        {
            obj = chordStrings[i];
            obj.setVisible(false);
        }
    }

    /// <summary>
    /// Shows the grid, name and O/X layers, hides the highlight box and the per-string status bars.
    /// The second fret digit is shown only for base frets of 10 and above.
    /// </summary>
    private void showFullDisplay()
    {
        GameObject obj = null;
        chordBoxObj.setVisible(false);
        if (baseFret > 9)
        {
            fretBaseObj0.setVisible(true);
        }
        else  if (baseFret> 1)
        {
            fretBaseObj1.setVisible(true);
        }
        fretBaseObj0.setVisible(baseFret > 9);
        chordNameObj.setVisible(true);
        chordBorderObj.setVisible(true);
        oxContainerObj.setVisible(true);
        onlyNameText.gameObject.setVisible(false);
        for (int i = 0; i < chordStrings.Length; i++)
        {
            obj = chordStrings[i];
            obj.setVisible(false);
        }
    }

    /// <summary>
    /// Finger dots and barres are recolored by switchFingerMode on the existing "dync" children, so
    /// this must follow drawChordUI. OnlyName leaves the diagram hidden and shows just the text
    /// over a translucent background.
    /// </summary>
    public void showChordMode(ChordMode mode = ChordMode.FullDisplay)
    {
        this.hideAll();
        switch (mode)
        {
            case ChordMode.FullDisplay:
                this.showFullDisplay();
                this.switchFingerMode(0);
                break;

            case ChordMode.NoFinger:
                this.showFullDisplay();
                this.switchFingerMode(1);
                break;

            case ChordMode.OnlyName:
                backgroudImg.color = transColor;
                onlyNameText.gameObject.setVisible(true);
                break;

            default:
                this.showFullDisplay();
                break;
        }
    }

	public void setHighLight(bool highLight)
    {
        isHighLight = highLight;
        chordBoxObj.setVisible(highLight);
        chordBoxObj.setColor(Color.green);
    }

    /// <summary>
    /// -1 shows the error flag, 1 shows the match flag, and any other value hides both.
    /// </summary>
    public void setWrong(int type)
    {
        if (type == -1)
        {
            matchFlag.setVisible(false);
            wrongFlag.setVisible(true);
        }
        else if(type == 1)
        {
            matchFlag.setVisible(true);
            wrongFlag.setVisible(false);
        }
        else
        {
            matchFlag.setVisible(false);
            wrongFlag.setVisible(false);
        }
     }

	/// <summary>
	/// Recolors the whole object white and the grid, O/X markers, fret digits and name characters
	/// gray; drawChordUI calls it last so it applies to the sprites just set.
	/// </summary>
	public void setWhiteStyleUI(){
        int maxOxC = 0;
        chordGameObj.setColor(Color.white);
        chordBorderObj.setColor(newStyleColor);
        maxOxC = chordOxObjs.Count;
        GameObject obj;
        for (int i = 0; i < maxOxC; i++){
            obj = chordOxObjs[i];
            obj.setColor(newStyleColor);
		}
        fretBaseObj0.setColor(newStyleColor);
        fretBaseObj1.setColor(newStyleColor);
        maxOxC = chordNameObjs.Count;
        for (int i = 0; i < maxOxC; i++)
        {
            obj = chordNameObjs[i];
            obj.setColor(newStyleColor);
        }

    }


	/// <summary>
	/// Status 1 plays a pop from 1.5x down to normal scale with an elastic ease. Any other status
	/// hides the flag and collapses and hides each string bar, stopping at the first missing one.
	/// </summary>
	public void updateChordStatus(int status){
		if (status == 1) {
			matchFlag.setVisible (true);
			matchFlag.transform.localScale = new Vector3 (1.5f, 1.5f, 1.5f);
			matchFlag.transform.DOScale (new Vector3 (1f, 1f, 1f), 0.5f).SetEase (Ease.OutElastic).SetAutoKill ();
		} else {
			matchFlag.setVisible (false);
			GameObject obj = null;
			for (int pos = 0; pos < this.StringNumber; pos++)
			{
				obj = chordStrings[pos];
				if(obj == null)
				{
					return;
				}
                obj.setContentSizeY(0);

				obj.setVisible(false);
			}
		}

	}

	/// <summary>
	/// With status 1 and validStatus 0, every string bar grows to full grid height and the match
	/// flag pops if playRight. Otherwise each string's expected value in baseFreArr is matched
	/// against freArr, and the bar height follows that entry's status.
	/// </summary>
	public void updateChordStatus(int status, int[] statusArr, float[] freArr, float[] baseFreArr, int validStatus=0, bool playRight=true){
		GameObject obj = null;
		if (status == 1 && validStatus == 0) {
			for (int pos = 0; pos < this.StringNumber; pos++)
			{
				obj = chordStrings[pos];
                if(obj == null)
				{
					return;
				}

                obj.setVisible(true);
                RectTransform rect = (RectTransform)(obj.transform);
                rect.DOSizeDelta(new Vector2(4, ChordNode.borderH), 0.2f).SetAutoKill();
			}
			if (playRight) {
                matchFlag.setVisible(true);
				matchFlag.transform.localScale = new Vector3 (1.5f, 1.5f, 1.5f);
				matchFlag.transform.DOScale (new Vector3 (1f, 1f, 1f), 0.5f).SetEase (Ease.OutElastic).SetAutoKill ();
			}
		} else {
            // Strings beyond the length of baseFreArr are left untouched.
            int sz = Math.Min(baseFreArr.Length, StringNumber);
			for (int pos = 0; pos < sz; pos++) {
				obj = chordStrings[pos];
                if(obj == null)
				{
					return;
				}
				int statusvalue = 0;
				bool bRight = false;
				int freArrNum = freArr.Length;
				float freValue = baseFreArr[pos];
				// Only the first freArr entry within 1 of the expected value is considered, and
				// the loop stops there whether or not its status counts; statusArr is read at the
				// same index, so it needs at least as many entries as the matched position.
				for (int j = 0; j < freArrNum; j++) {
					if (Math.Abs (freValue - freArr [j]) < 1) {
						if(statusArr[j] > 2){
							bRight = true;
                            statusvalue = statusArr[j];
                        }
						break;
					}
                }

				obj.setVisible (true);
				if (bRight) {
					float chordH;

                    // Statuses above 2 map linearly to height: status 5 gives 0.8 * 104 * 3 / 5 =
                    // 49.92, and status 7 gives 83.2, which is 80% of the grid.
                    chordH = 0.8f * ChordNode.borderH * (statusvalue - 2) / 5.0f;

                    RectTransform rect = (RectTransform)(obj.transform);
                    rect.DOSizeDelta(new Vector2(4, chordH), 0.2f).SetAutoKill();
                } else {
                    RectTransform rect = (RectTransform)(obj.transform);
                    rect.DOSizeDelta(new Vector2(4, 0), 0.1f).SetAutoKill();
                }
			}
			matchFlag.setVisible (false);
		}
    }


    /// <summary>
    /// A base fret of 0 in the data means "derive it", which calcBaseFret does from the fret array;
    /// barre spans are always recomputed from the fingers.
    /// </summary>
    protected void initChordData(RALVEBEXParse.ChordInfor infor)
    {
		chordname = infor.name;
		baseFret = infor.baseFret;
		fretArr = infor.fretArr;
		fingerArr = infor.fingerArr;

		if (baseFret <= 0) {
			baseFret = calcBaseFret ();
		}
		calcBarreArr ();
	}

    public void initChordData(string chordnameP, sbyte[] fretArrP, sbyte[] fingerArrP)
    {
        chordname = chordnameP;
        fretArr = fretArrP;
        fingerArr = fingerArrP;
        baseFret = calcBaseFret();
        calcBarreArr();
    }

    public void initChordData(string chordnameP, byte baseFtetP, sbyte[] fretArrP, sbyte[] fingerArrP)
    {
        chordname = chordnameP;
        baseFret = baseFtetP;
        fretArr = fretArrP;
        fingerArr = fingerArrP;
        if(baseFret <= 0)
        {
            baseFret = calcBaseFret();
        }
        calcBarreArr();
    }

    /// <summary>
    /// Unlike the other overloads, barre spans come from the caller and calcBarreArr is not run, so
    /// barreColors keeps whatever the previous calcBarreArr left.
    /// </summary>
    public void initChordData(string chordnameP, byte baseFtetP, sbyte[] fretArrP, sbyte[] fingerArrP, sbyte[] barreFretArrP, sbyte[] barreStartArrP, sbyte[] barreEndArrP)
	{
		chordname = chordnameP;
		baseFret = baseFtetP;
		fretArr = fretArrP;
		fingerArr = fingerArrP;

		barreFretArr = barreFretArrP;
		barreStartArr = barreStartArrP;
		barreEndArr = barreEndArrP;
		if (baseFret <= 0) {
			baseFret = calcBaseFret ();
		}
	}

    public void updateChordUI(RALVEBEXParse.ChordInfor infor)
    {
        this.initChordData(infor);
        this.drawChordUI();
    }

    public void UpdateChordUI()
    {
        this.drawChordUI();
    }

    /// <summary>
    /// fretNum must be computed first because pointSize and barreH derive from it. clearUI then
    /// removes the dots, barres and lines of the previous draw before new ones are added, and the
    /// white style is applied last so it covers the freshly set sprites.
    /// </summary>
    public void drawChordUI()
    {
        fretNum = calcFretNum();
        ChordNode.perWidth = ChordNode.borderW / (StringNumber - 1);
        ChordNode.pointSize = (int)(ChordNode.borderH / fretNum * ChordNode.heightPercent);
        ChordNode.barreH = ChordNode.pointSize;
        this.clearUI();
         this.showFullDisplay();
        updateBaseFretAndName(this.chordname, baseFret);
        updateChordBorder(StringNumber, fretNum);
        UpdateBarre();
        UpdateFretFinger();
        setWhiteStyleUI();
    }


	/// <summary>
	/// Looks up the fixed child hierarchy by name. The lists are cleared first so that calling init
	/// again, as initUI does, rebuilds them instead of appending duplicates. chordOxObjs ends up
	/// with exactly StringNumber entries in string order.
	/// </summary>
	protected void initGameObjects(GameObject gameObject){
        chordNameObjs.Clear();
        chordOxObjs.Clear();
        chordStrings = new GameObject[StringNumber];
        backgroudImg = gameObject.GetComponent<Image>();
		matchFlag = gameObject.getChildByName("matchFlag");
        wrongFlag = gameObject.getChildByName("ErrorFlag");
        chordBoxObj = gameObject.getChildByName("chordBox");
        chordBorderObj = gameObject.getChildByName("chordBorder");
        chordNameObj = gameObject.getChildByName("chordNameObj");
		oxContainerObj = gameObject.getChildByName("OXContainer");
        onlyNameText = gameObject.getChildByName("OnlyNameText").GetComponent<Text>();
		fretBaseObj0 = gameObject.getChildByName ("fretBase0");
		fretBaseObj1 = gameObject.getChildByName ("fretBase1");
		chordOX_Obj1 = oxContainerObj.getChildByName ("chordOX_1");
		chordOX_Obj2 = oxContainerObj.getChildByName ("chordOX_2");
		chordOX_Obj3 = oxContainerObj.getChildByName ("chordOX_3");
		chordOX_Obj4 = oxContainerObj.getChildByName ("chordOX_4");
		if(StringNumber == 6){
			chordOX_Obj5 = oxContainerObj.getChildByName ("chordOX_5");
			chordOX_Obj6 = oxContainerObj.getChildByName ("chordOX_6");
		}
		for (int i = 0; i < nameLimit; i++) {
            string childName = "name" + i;
            GameObject chordName = chordNameObj.getChildByName(childName);
            chordNameObjs.Add(chordName);
        }
		for (int i = 0; i < StringNumber; i++) {
			string childName = "string" + (i + 1);
			GameObject chordBorder = chordBorderObj.getChildByName (childName);
			chordStrings [i] = chordBorder;
		}
		chordOxObjs.Add (chordOX_Obj1);
		chordOxObjs.Add (chordOX_Obj2);
		chordOxObjs.Add (chordOX_Obj3);
		chordOxObjs.Add (chordOX_Obj4);
		if(StringNumber == 6){
			chordOxObjs.Add (chordOX_Obj5);
			chordOxObjs.Add (chordOX_Obj6);
		}
    }

	/// <summary>
	/// Clones the sprites this node uses; only the border set matching chordType is loaded, and
	/// updateChordBorder picks from that set by string count.
	/// </summary>
	protected void initRes(CCStaveSpriteSet spriteSet1){
		spriteSet = spriteSet1;
		spriteSet.setOnParent (chordGameObj);
        spChordEm = spriteSet.transparent.clone<Sprite>();
        spPoint = spriteSet.fingerFretPoint.clone<Sprite>();
        spChordO = spriteSet.getChordNameSprite("o").clone<Sprite>();
        spChordX = spriteSet.getChordNameSprite("x").clone<Sprite>();
		if (chordType == 0) {
			spGuitarBorder = spriteSet.guitarBorder.clone<Sprite>();
            spGuitar6 = spriteSet.getChordTableSprite("new_6_6").clone<Sprite>();
			spGuitar5 = spriteSet.getChordTableSprite("new_6_5").clone<Sprite>();
			spGuitar4 = spriteSet.getChordTableSprite("new_6_4").clone<Sprite>();
		} else {
			spUkuleleBorder = spriteSet.ukuleleBorder.clone<Sprite>();
			spUkulele6 = spriteSet.getChordTableSprite ("new_4_6").clone<Sprite> ();
			spUkulele5 = spriteSet.getChordTableSprite ("new_4_5").clone<Sprite> ();
			spUkulele4 = spriteSet.getChordTableSprite ("new_4_4").clone<Sprite> ();
		}
	}

    /// <summary>
    /// Runs data loading, object setup and drawing in that order; instrument_type and scale are not
    /// read.
    /// </summary>
    public void initUI(RALVEBEXParse.ChordInfor infor, int instrument_type, float scale = 1)
    {
        this.initChordData(infor);
        this.init();
        this.drawChordUI();
    }

    public void init()
    {
        /*先初始化图片资源*/
        initRes(spriteSet);
        /*再初始化游戏对象*/
        initGameObjects(chordGameObj);
    }



	/// <summary>
	/// Adds lineCount - 1 evenly spaced horizontal fret lines inside the border. For 6 rows the
	/// spacing is 104 / 6 ≈ 17.33, giving five lines. They are tagged "dync" so clearUI removes
	/// them on the next draw.
	/// </summary>
	public void AddLines(int lineCount)
	{
		if (lineCount < ChordNode.fretMixLimit) {
			lineCount = ChordNode.fretMixLimit;
		}
		float chordH = ChordNode.borderH;
		float lineOffH = chordH / lineCount;
		for (int pos = 1; pos < lineCount; pos++)
		{
			GameObject item = GameObject.Instantiate(Resources.Load("Prefabs/Chords/h_line")) as GameObject;
			item.name = "h_line" + pos;
			item.setParent(this.chordBorderObj);
			Vector2 posV = new Vector3(1, pos * lineOffH, 0);
			item.setScale(1);
			item.tag = "dync";
			item.setAnchorPoint(new Vector2(0, 0.5f));
			item.setAnchorsPoint(new Vector2(0, 0));
			item.setPosition(posV);
		}
	}

	/// <summary>
	/// Builds the name from one sprite per character in the fixed name slots and writes the same
	/// text to onlyNameText. It then shows the base fret as one or two digit sprites at half size.
	/// An empty name hides every slot.
	/// </summary>
	protected void updateBaseFretAndName(string chordname, int baseFret){
		Sprite sp = null;
		GameObject obj = null;
        onlyNameText.text = string.Empty;
        if (!string.IsNullOrEmpty(chordname)) {
            float scale = 1;
            float totalWidth = 0;
			int nameLen = chordname.Length;
			char[] charArr = chordname.ToCharArray ();
            onlyNameText.text = chordname;

            // Names of up to four characters (4 * 26 = 104) get a container exactly 26 per
            // character wide. From five characters on, each glyph is shrunk by 5 / length, for
            // example about 0.714 for seven characters.
            if (ChordNode.originalChordW * nameLen < 128)
            {
                Vector2 chordNameSize = chordNameObj.getContentSize();
                Vector2 rectSize = new Vector2(nameLen * ChordNode.originalChordW, chordNameSize.y);
                chordNameObj.setContentSize(rectSize);
            } else {
				scale = 5.0f / nameLen;
			}
			for (int pos = 0; pos < this.nameLimit; pos++)
			{
                obj = chordNameObjs[pos];
				if(obj == null)
				{
					continue;
				}
				if (pos < nameLen) {
					float scaleX = 1;
					float scaleY = 1;
					float scaleChordName = 1;
					char tChar = charArr [pos];
					string charStr = string.Empty + tChar;

                    obj.setVisible(true);

					// Characters without a sprite fall back to the transparent one, so they keep a
					// slot but show nothing.
					sp = spriteSet.getChordNameSprite (charStr);
					if (sp == null) {
						sp = spChordEm;
					}
					obj.setSprite(sp);
					scaleX = ChordNode.originalChordW / sp.rect.width;
					scaleY = ChordNode.originalChordH/ sp.rect.height;
					// Fits the glyph into the 26 by 26 box keeping its aspect ratio, and never
					// enlarges it.
					scaleChordName = Mathf.Min (scaleY, scaleX);
					if (scaleChordName > 1) {
						scaleChordName = 1;
					}
					totalWidth = totalWidth + sp.rect.width  * scaleChordName * scale;
					if (scale <= 1) {
                        obj.setContentSize(new Vector2(sp.rect.width * scaleChordName * scale, sp.rect.height * scaleChordName * scale));
                    }
				} else {
                    obj.setVisible(false);
                }
            }
            if(scale < 1)
            {
                // The container height uses the last drawn glyph's sprite.
                chordNameObj.setContentSize(new Vector2(totalWidth, sp.rect.height * scale));
            }
		}
        else {
            for (int pos = 0; pos < this.nameLimit; pos++)
            {
                obj = chordNameObjs[pos];
                if (obj != null)
                {
                    obj.setVisible(false);
                }
            }
        }
			
		/*
         * 展示基准指法线
         * */
        if (baseFret > 1) {
	        // The ones digit always goes in fretBase1 and the tens digit in fretBase0: base fret
	        // 12 shows "1" then "2", while base fret 7 shows only "7".
	        sp = spriteSet.getFretSprite (baseFret % 10);
			fretBaseObj1.setSprite (sp);
			fretBaseObj1.setVisible (true);
			fretBaseObj1.setContentSize (new Vector2 (sp.rect.width / 2.0f, sp.rect.height / 2.0f));

            if (baseFret > 9) {
				fretBaseObj0.setVisible(true);
				sp = spriteSet.getFretSprite (baseFret / 10);
				fretBaseObj0.setSprite (sp);
				fretBaseObj0.setContentSize (new Vector2 (sp.rect.width / 2.0f, sp.rect.height / 2.0f));
            } else {
				fretBaseObj0.setVisible(false);
			}
        } else {
			fretBaseObj0.setVisible(false);
			fretBaseObj1.setVisible(false);
		}
    }

	/// <summary>
	/// Draws a bar for each barre entry that spans more than two strings; entries from single-use
	/// fingers and unused slots have start equal to end and are skipped. Dm with frets
	/// {-1,6,8,8,7,6} and base fret 6 has one barre from string 1 to 5, placed at x = 104 - 1 *
	/// 20.8 = 83.2 and y = 104 - 0.5 * 104 / 3 ≈ 86.67.
	/// </summary>
	protected void UpdateBarre()
	{
        sbyte fret;
        int range = 0;
        int color = -1;
		if (barreFretArr == null) {
			return;
		}


		if (ChordNode.barreObj == null) {
			ChordNode.barreObj = GameObject.Instantiate(Resources.Load("Prefabs/Chords/Barre")) as GameObject;
		}
        for (int pos = 0; pos < barreFretArr.Length; pos++)
        {
            fret = barreFretArr[pos];
            range = barreEndArr[pos] - barreStartArr[pos];
            if (range > 1)
            {
                float scaleCoef = 1.0f * ChordNode.barreH / 20;
                // The bar's width scale is (range + 0.8) / (strings - 1), which is 0.96 for the Dm
                // span of 4. The anchor x of 1 - 0.4 / 4.8 ≈ 0.917 places the start string near
                // the right end of the bar, so the bar extends left across higher string indices.
                float barreScale = 0.4f / (range + 0.8f);
                float scaleX = 1.0f * (range + 0.8f) / (StringNumber - 1);

                float posX = ChordNode.borderW - barreStartArr[pos] * ChordNode.perWidth;
                float posY = ChordNode.borderH - (fret - baseFret + 0.5f) * (ChordNode.borderH / fretNum);
                posY = adjustOffY(posY, fretNum, fret - baseFret);

                Vector2 placePos = new Vector2(posX, posY);
                GameObject item = (ChordNode.barreObj.clone<GameObject>());
                color = barreColors[pos];
                Color32 ctemp = ChordNode.fingerColorArr[color];
                // This overwrites the shared static barreColor with the finger color.
                ChordNode.barreColor = ctemp;
                item.tag = "dync";
                // The finger number is kept as the last character of the name so switchFingerMode
                // can recover it later.
                item.name = "barre" + color;
                item.setColorAll(ChordNode.barreColor);
                item.setScale(scaleX, fretNum > 4 ? 0.8f : 1);
                this.chordBorderObj.addChild(item);
                item.setAnchorPoint(new Vector2(1 - barreScale, 0.5f));
                item.setAnchorsPoint(new Vector2(0, 0));
                item.setPosition(placePos);
            }
        }

	}

    /*chord border*/
	protected void updateChordBorder(int stringNum, int fretNum)
    {
        Sprite chordBorderSprite = spGuitarBorder;
        // Three, four and five fret rows use prebuilt grid sprites. Larger counts use the plain
        // border plus lines added by AddLines.
        if (stringNum == 4)
        {
			if (fretNum == 5) {
				chordBorderSprite = spUkulele6;
			} else if(fretNum == 4){
				chordBorderSprite = spUkulele5;
			} else if(fretNum == 3){
				chordBorderSprite = spUkulele4;
			} else {
				chordBorderSprite = spUkuleleBorder;
				AddLines(fretNum);
			}
        }
        else
        {
			if(fretNum == 5){
				chordBorderSprite = spGuitar6;
			} else if(fretNum == 4){
				chordBorderSprite = spGuitar5;
			} else if(fretNum == 3){
				chordBorderSprite = spGuitar4;
			} else {
				chordBorderSprite = spGuitarBorder;
				AddLines(fretNum);
			}
		}
		chordBorderObj.setSprite(chordBorderSprite);
    }

    /// <summary>
    /// For each string, sets an X or O marker, or hides the marker and spawns a colored finger dot.
    /// Dots are positioned like barres: x steps left from the right edge by perWidth, and y is the
    /// middle of the row for fret minus baseFret. Dots are shrunk to 0.8 when more than four rows
    /// are shown.
    /// </summary>
    public void UpdateFretFinger()
    {
        float left,posY;
		int color = -1;
		GameObject obj = null;
		GameObject fingerObj = null;
		GameObject fingerText = null;
		if (ChordNode.fingerObj == null) {
			ChordNode.fingerObj = GameObject.Instantiate(Resources.Load("Prefabs/Chords/FingerPoint")) as GameObject;
		}
		for (int pos = 0; pos < StringNumber && pos < fretArr.Length; pos++) {
			color = -1;
			obj = chordOxObjs [pos];
            if (fretArr[pos] == -1)
            {
                obj.setVisible(true);
                obj.setSprite(spChordX);
            }
            else if (fretArr[pos] == 0)
			{
				obj.setVisible(true);
				obj.setSprite(spChordO);
			}
			else
			{
				obj.setSprite(spChordEm);
				obj.setVisible(false);

				float scaleCoef = ChordNode.pointSize / 20;
				left = ChordNode.borderW - pos * ChordNode.perWidth;
				// Row centre from the top: for fret 8 with base fret 6 and 3 rows this is 104 -
				// 2.5 * 34.67 ≈ 17.33.
				posY = ChordNode.borderH - (fretArr[pos] - this.baseFret + 0.5f) * (ChordNode.borderH / fretNum);
                left = adjustOffX(left, StringNumber, pos);
                posY = adjustOffY(posY, fretNum, fretArr[pos] - baseFret);
				fingerObj = ChordNode.fingerObj.clone<GameObject> ();
                fingerText = fingerObj.getChildByName("Text");
                fingerObj.setScale(fretNum > 4 ? 0.8f : 1);
                this.chordBorderObj.addChild(fingerObj);
                fingerObj.tag = "dync";
                fingerObj.setAnchorPoint(new Vector2(0.5f, 0.5f));
                fingerObj.setAnchorsPoint(new Vector2(0, 0));
                fingerObj.setPosition(new Vector3(left, posY, 0));
                if (fingerArr != null)
                {
                    color = fingerArr[pos];
                    // The name carries the finger number as its last character, which
                    // switchFingerMode reads back.
                    fingerObj.name = "finger" + color;
					fingerObj.setColor(ChordNode.fingerColorArr[color]);
					fingerText.setText(ChordNode.fingerNameArr[color]);
                }
                else {
                    fingerObj.setColor(Color.gray);
                    fingerText.setText(string.Empty);
                }

			}
        }
    }

    /// <summary>
    /// Mode 0 restores finger colors and labels on existing dots and barres, and any other mode
    /// grays them and clears the labels. The finger number is parsed from the last character of
    /// each "dync" child's name, so it works only for single-digit finger values; fret lines match
    /// neither branch.
    /// </summary>
    private void switchFingerMode(int mode)
    {
        int len = 0;
        int colorValue = -1;
        string childName = string.Empty;
        GameObject fingerObj = null;
        GameObject textObj = null;
        List<GameObject> dynList = new List<GameObject>();
        foreach (Transform child in chordBorderObj.transform)
        {
            if (child.CompareTag("dync"))
            {
                dynList.Add(child.gameObject);
            }
        }
        GameObject[] dynObjs = dynList.ToArray();
        len = dynObjs.Length;
        for (int i = 0; i < len; i++)
        {
            fingerObj = dynObjs[i];
            childName = fingerObj.name;
            if (childName.Contains("finger"))
            {
                childName = childName.Substring(childName.Length - 1);
                int.TryParse(childName, out colorValue);
                textObj = fingerObj.getChildByName("Text");
                if (colorValue >= 0)
                {
                    if (mode == 0)
                    {
                        fingerObj.setColor(ChordNode.fingerColorArr[colorValue]);
                        textObj.setText(ChordNode.fingerNameArr[colorValue]);
                    }
                    else
                    {
                        fingerObj.setColor(Color.gray);
                        textObj.setText(string.Empty);
                    }
                }
            }
            else if(childName.Contains("barre"))
            {
                childName = childName.Substring(childName.Length - 1);
                int.TryParse(childName, out colorValue);
                if(colorValue >= 0)
                {
                    if(mode == 0)
                    {
                        fingerObj.setColorAll(ChordNode.fingerColorArr[colorValue]);
                    }
                    else
                    {
                        fingerObj.setColorAll(Color.gray);
                    }
                }
            }
        }
    }

	public void clearChordOxs()
	{
		GameObject chordO_obj;
		for (int pos = 0; pos < StringNumber; pos++)
		{
			chordO_obj = chordOxObjs[pos];

			if (spChordX != null) {
				chordO_obj.setVisible(false);
				chordO_obj.setSprite(spChordEm);
			}
		}
	}


    /// <summary>
    /// Removes every spawned dot, barre and fret line, hides both flags, and empties the name and
    /// fret digits by passing an empty name and base fret 0.
    /// </summary>
    public void clearUI()
    {
		if (this.chordBorderObj != null) {
			this.chordBorderObj.removeChildrenByTag("dync");
		}
		this.matchFlag.setVisible(false);
        wrongFlag.setVisible(false);
		this.updateBaseFretAndName (string.Empty, 0);
		clearChordOxs ();
    }

    /// <summary>
    /// Returns 1 when no fret exceeds 5, otherwise the lowest positive fret. For {-1,6,8,8,7,6} the
    /// maximum is 8, so the base is 6. For {4,5,4,4,4,0} the maximum is 5, so the base is 1.
    /// </summary>
    protected byte calcBaseFret()
    {
        byte baseFret = 1;
        sbyte minFret = 0;
        sbyte maxFret = 0;
        foreach( sbyte value in fretArr)
        {
            if(value > maxFret)
            {
                maxFret = value;
            }
            // While minFret holds no positive value yet it takes the current value, which lets a
            // leading -1 or 0 be replaced by the first positive fret.
            if(minFret <= 0)
            {
                minFret = value;
            }

            if(value > 0 && value < minFret)
            {
                minFret = value;
            }
        }
        if(maxFret <= 5)
        {
            baseFret = 1;
        }
        else
        {
            baseFret = (byte)minFret;
        }

        return baseFret;
    }

    /// <summary>
    /// Counts rows from the base fret to the highest fret used by any string or barre, with at
    /// least fretMixLimit rows. For Dm with base 6 and highest fret 8 this is 8 - 6 + 1 = 3. As a
    /// side effect it also stores that highest fret in maxFret.
    /// </summary>
    protected int calcFretNum()
    {
        int fretNum = 4;
        int maxfret = baseFret;
        foreach (sbyte value in fretArr)
        {
            if (value > maxfret)
            {
                maxfret = value;
            }
        }
        if(barreFretArr != null)
        {
            foreach (sbyte value in barreFretArr)
            {
                if (value > maxfret)
                {
                    maxfret = value;
                }
            }
        }
        fretNum = maxfret - this.baseFret + 1;
        maxFret = (byte)maxfret;
		if (fretNum < ChordNode.fretMixLimit) {
			fretNum = ChordNode.fretMixLimit;
		}
        return fretNum;
    }

	/// <summary>
	/// Groups strings by finger number: the first string using a finger opens an entry, and each
	/// later string using it moves the entry's end. For fingers {1,2,4,3,1,-1} finger 1 spans
	/// strings 0 to 4, while fingers 2, 4 and 3 each get single-string entries. Arrays are
	/// reallocated at size six on each call, so unused slots read as 0.
	/// </summary>
	protected void calcBarreArr(){
		int value = 0;
        bool barreFound = false;
        this.barreFretArr = new sbyte[6];
		this.barreStartArr = new sbyte[6];
		this.barreEndArr = new sbyte[6];
		Dictionary<int,int> filting = new Dictionary<int, int> ();
		if (this.fretArr == null || this.fingerArr == null) {
			return;
		}

		for (int i = 0; i < this.fingerArr.Length; i++) {
            barreFound = false;
            sbyte fingerValue = fingerArr[i];
            if (fingerValue >= 0)
            {
				// A finger already grouped was fully scanned when first seen, so later strings
				// with it are skipped.
				if (filting.ContainsKey (fingerValue)) {
					continue;
				}

                for (int j = i;j < fingerArr.Length; j++)
                {
                    sbyte fingerValue1 = fingerArr[j];
                    if (fingerValue == fingerValue1)
                    {
						if (filting.ContainsKey (fingerValue)) {
							barreEndArr [value] = (sbyte)j;
						} else {
							filting.Add (fingerValue, i);
							barreFretArr [value] = fretArr [i];
							barreStartArr [value] = (sbyte)i;
							barreEndArr [value] = (sbyte)j;
						}
						barreFound = true;
						barreColors [value] = fingerValue;
					}
                }
                if (barreFound)
                {
                    value++;
                }
            }
        }
        // Entries are stored in order of each finger's first string, and barreColors holds the
        // matching finger number.
        barreNum = (byte)value;
    }


	protected float adjustOffX(float originOffX, int stringNumber, int pos){
		float tvalue = originOffX;
		if (tvalue == originOffX) {
			return tvalue;
		}
		if (stringNumber == 6) {
			if (pos < offsetXArr6.Length) {
				tvalue = offsetXArr6 [pos];
			}
		} else {
			if (pos < offsetXArr4.Length) {
				tvalue = offsetXArr4 [pos];
			}
		}
		return tvalue;
	}

	protected float adjustOffY(float originOffY, int fretNum, int pos){
		float tvalue = originOffY;
		if (tvalue == originOffY) {
			return tvalue;
		}
		if (pos < 0) {
			return originOffY;
		}
		if (fretNum == 5) {
			if (pos < offsetYArr6.Length) {
				tvalue = ChordNode.borderH + offsetYArr6 [pos];
			}
		} else if (fretNum == 4) {
			if (pos < offsetYArr5.Length) {
				tvalue = ChordNode.borderH + offsetYArr5 [pos];
			}
		} else if (fretNum == 3) {
			if (pos < offsetYArr4.Length) {
				tvalue = ChordNode.borderH + offsetYArr4 [pos];
			}
		}
		return tvalue;
	}

	/*test data func*/
	public void initTestDataDm()
	{
		initChordData ("#Dm", (byte)6, DmFretrArr, DmFingerArr);
	}

    /// <summary>
    /// Uses the two-argument overload, so calcBaseFret derives the base fret: 1 here, since no fret
    /// exceeds 5.
    /// </summary>
    public void initTestDataNoBaseFret()
    {
        this.initChordData("#Cm1", FretrArr1, FingerArr1);
    }

    public void makeTestDataBT()
    {
        initChordData("#CmAm7", (byte)3, this.BtFretrArr, this.BtFingerArr);
    }
	/*test data func*/

	public virtual void showTestData(){
		this.initTestDataDm ();
		this.drawChordUI ();
	}

};
