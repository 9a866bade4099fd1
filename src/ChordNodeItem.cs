/*
 * Draws a guitar-style chord diagram inside a Unity UI rect: a fret-and-string grid built as a
 * Vectrosity line, finger dots, a bar for a finger that covers several strings, markers for
 * non-positive frets, optional tone names, the chord name and a base-fret label. configUI applies
 * the public style fields, optionally set first through a delegate, and lays out the margins
 * through initSize. setChordData stores the chord and works out the base fret and the grid line
 * count. It then redraws the grid and positions child objects cloned from template objects. Those
 * clones are pooled per string index in the cached lists and reused on later calls. Clicks on the
 * body or the extend button are reported through ChordClickCallback with an ExtendButtonType.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;
using XLua;
using Vectrosity;

[CSharpCallLua]
public class ChordNodeItem : MonoBehaviour
{
    /// <summary>
    /// Invoked by both OnExtendButtonClick and OnChordClick. The body click listener is only
    /// attached when this is non-null at the time configUI runs, so assign it before configUI.
    /// </summary>
    public ClickDelegate ChordClickCallback;

    public enum ChordNodeStyle
    {
        Lite,
        Normal,
        Game,
        BIG
    }

    public enum ChordDirection
    {
        Horizontal,//横向
        Vertical //竖向
    }

    /// <summary>
    /// Non-negative values are cast to int to index buttonImages in configUI, so Add, Close, Expand
    /// and Lock use sprites 0 to 3. Hidden hides the button instead. OnChordClick also reports
    /// Hidden for a plain body click and Lock when the lock view is showing.
    /// </summary>
    public enum ExtendButtonType
    {
        Hidden = -1,
        Add = 0,
        Close,
        Expand,
        Lock
    }

    public delegate void ClickDelegate(ChordNodeItem configItem, ChordNodeInfor chordInfor, ExtendButtonType type);

    /// <summary>
    /// In Vertical, fret lines run across the x axis and strings run down it, with string 0 at the
    /// right edge. In Horizontal, fret lines are vertical and strings stack from the top.
    /// </summary>
    public ChordDirection CHORD_DIRECTION;
    public Vector2 CHORD_SIZE;
    public bool SHOW_CHORD_NAME = true;
    public bool SHOW_CHORD_NAME_ONLY;
    public float BORDER_MARGIN_LEFT;
    public float BORDER_MARGIN_RIGHT;
    public float BORDER_MARGIN_TOP;
    public float BORDER_MARGIN_BOTTOM;

    /// <summary>
    /// The grid starts with 5 fret lines, giving 4 cells. calChordLineNum switches to 6 lines when
    /// the fretted span reaches 5.
    /// </summary>
    private const int DEFAULT_LINE_NUM = 5;

    private float width;
    private float height;
    /// <summary>
    /// Spacing between adjacent string lines, computed as the string-axis extent divided by
    /// (stringNum - 1). For example, a width of 120 with 6 strings gives 24. lineWidthPadding is
    /// the same for fret lines.
    /// </summary>
    private float stringWidthPadding;
    private float lineWidthPadding;
    private ChordNodeInfor currentChordInfo;
    private int[] fretArr;
    private int[] fingerArr;
    private int baseFret;
    private int lineNum;// 线的数量
    /// <summary>
    /// -1 means no chord has been set yet. setChordData uses this to tell a real change in string
    /// count apart from the first call.
    /// </summary>
    private int stringNum = -1; // 弦的数量
    public Text chordNameText;
    public Text baseFretText;
    public GameObject chordBgNodeObj;
    private GameObject chordLineNodeObj;
    private GameObject chordCrossFingerObj;
    public GameObject chordFingerNodeObj;
    private VectorLine chordBorderLine;

    public GameObject chordFingerDotObj;
    public GameObject chordFingerOXObj;
    public GameObject chordToneNameObj;
    public GameObject chordExtendButtonObj;
    public GameObject lockView;

    public Sprite[] buttonImages;
    public Sprite[] oxImages;
    public Outline outLine;

    public ExtendButtonType EXTEND_BUTTON_TYPE = ExtendButtonType.Hidden;

    public bool SHOW_FINGER_NUM = true;
    public bool SHOW_TONE_NAME = true;

    public Vector2 EXTEND_BUTTON_SIZE = new Vector2(30, 30);

    public float OOXX_WIDTH = 20;
    public float FINGER_DOT_WIDTH = 20;

    public TextAnchor CHORD_NAME_ANCHOR = TextAnchor.MiddleCenter;
    public int CHORD_NAME_FONT_SIZE = 50;
    public int TONE_NAME_SIZE = 20;

    public Color BORDER_COLOR = Color.white;

    public Color BORDER_BG_COLOR = Color.clear;

    public Color CHORD_BG_COLOR = new Color(0.1f, 0.11f, 0.2f);

    public Color TEXT_COLOR = Color.white;

    public Color OOXX_COLOR = Color.white;

    public Color FINGER_COLOR = Color.white;

    public Color FINGER_NUM_COLOR = Color.white;

    private readonly Color32[] fingerColorArr = {
        new Color32(78, 87 , 145, 255 ),
        new Color32( 154 ,42 , 186, 255),
        new Color32( 000 ,198 , 255,255),
        new Color32( 206 ,116 , 36,255),
        new Color32( 217 ,73 , 144,255)
    };

    /// <summary>
    /// Pools of cloned children where entry i belongs to string i. Entries are hidden rather than
    /// destroyed when unused, and trimmed when the string count shrinks.
    /// </summary>
    private List<GameObject> cachedDotObjs;

    private List<GameObject> cachedOXObjs;

    private List<GameObject> cachedToneObjs;

    private void Awake()
    {
        lineNum = DEFAULT_LINE_NUM;

        cachedDotObjs = new List<GameObject>();
        cachedOXObjs = new List<GameObject>();
        cachedToneObjs = new List<GameObject>();
    }

    [CSharpCallLua]
    public delegate void ConfigDelegate(ChordNodeItem configItem);

    /// <summary>
    /// The delegate runs before anything is applied, so it can overwrite the public style fields
    /// that the rest of this method reads. This method only styles and sizes the node. Dots and
    /// grid are redrawn only by setChordData or refreshChordLayout.
    /// </summary>
    public void configUI(ConfigDelegate @delegate = null)
    {
        if(@delegate != null)
        {
            @delegate(this);
        }

        chordNameText.gameObject.SetActive(SHOW_CHORD_NAME);
        gameObject.setContentSize(CHORD_SIZE);
        chordNameText.fontSize = CHORD_NAME_FONT_SIZE;
        // The name text is made 10 units taller than its font size.
        chordNameText.gameObject.setContentSizeY(CHORD_NAME_FONT_SIZE + 10);
        chordNameText.color = TEXT_COLOR;
        chordNameText.alignment = CHORD_NAME_ANCHOR;
        chordBgNodeObj.GetComponent<Image>().color = BORDER_BG_COLOR;
        GetComponent<Image>().color = CHORD_BG_COLOR;

        baseFretText.color = TEXT_COLOR;
        // The base-fret label is reset to size 14 on each configure. calChordLineNum may shrink it
        // to 10 for two-digit base frets.
        baseFretText.fontSize = 14;

        if (EXTEND_BUTTON_TYPE == ExtendButtonType.Hidden)
            chordExtendButtonObj.SetActive(false);
        else
        {
            chordExtendButtonObj.SetActive(true);
            chordExtendButtonObj.setContentSize(EXTEND_BUTTON_SIZE);
            chordExtendButtonObj.GetComponent<Image>().sprite = buttonImages[(int)EXTEND_BUTTON_TYPE];
        }

        if (ChordClickCallback != null)
        {
            // Click handling is registered only when a callback already exists; setting
            // ChordClickCallback later will not attach it.
            ClickListener.Get(gameObject).onClick = OnChordClick;
        }

        initSize(CHORD_SIZE);
    }

    public void showOutLine(bool isShow)
    {
        outLine.enabled = isShow;
        if (isShow == true)
        {
            outLine.effectColor = FINGER_COLOR;
        }
    }

    public void showLock(bool isLock)
    {
        lockView.SetActive(isLock);
    }

    /// <summary>
    /// Drops the current grid object and redraws everything from the stored chord. This needs
    /// setChordData to have been called once, since currentChordInfo is dereferenced.
    /// </summary>
    public void refreshChordLayout()
    {
        if (chordLineNodeObj != null)
        {
            chordLineNodeObj.removeFromParent();
            chordLineNodeObj = null;
        }

        setChordData(currentChordInfo);
    }

    /// <summary>
    /// The string count is taken from fretArr.Length. fingerArr is indexed by the same positions in
    /// drawFingerPoints, so it must be at least as long.
    /// </summary>
    public void setChordData(ChordNodeInfor chordInfor)
    {
        currentChordInfo = chordInfor;

        // 弦的数量改变 重新布局画线
        if (stringNum != -1 && chordInfor.fretArr.Length != stringNum)
        {
            // stringNum is updated before configUI so that initSize computes its paddings and the
            // base-fret label size with the new count.
            stringNum = chordInfor.fretArr.Length;
            configUI();
            drawChordLine();
        }
        stringNum = chordInfor.fretArr.Length;

        chordNameText.color = TEXT_COLOR;
        chordNameText.text = chordInfor.name;

        // Must run before drawChordLine, because it sets baseFret and lineNum, which the grid
        // uses. It can also trigger its own redraw when lineNum changes.
        calChordLineNum();
        drawChordLine();
        // In name-only mode the grid is removed, and every pooled object, template, bar and
        // base-fret label is hidden or cleared, leaving just the name text.
        if (SHOW_CHORD_NAME_ONLY)
        {
            if (chordLineNodeObj != null)
            {
                chordLineNodeObj.removeFromParent();
            }
            for (int i = 0; i < cachedDotObjs.Count; i++)
            {
                cachedDotObjs[i].SetActive(false);
            }
            for (int i = 0; i < cachedOXObjs.Count; i++)
            {
                cachedOXObjs[i].SetActive(false);
            }
            for (int i = 0; i < cachedToneObjs.Count; i++)
            {
                cachedToneObjs[i].SetActive(false);
            }
            chordFingerDotObj.SetActive(false);
            chordFingerOXObj.SetActive(false);
            baseFretText.text = string.Empty;
            if (chordCrossFingerObj != null)
            {
                chordCrossFingerObj.SetActive(false);
            }
        }
        else
        {
            calChordLineNum();
            drawFingerPoints();
            drawOOXX();
            drawToneName();
            // The background is moved to the first sibling so it renders behind the other
            // children.
            chordBgNodeObj.transform.SetAsFirstSibling();
        }
    }

    /// <summary>
    /// Applies the margins and derives width, height and both paddings from the background rect. In
    /// name-only mode only the overall size is set.
    /// </summary>
    private void initSize(Vector2 size)
    {
        gameObject.setContentSize(size);
        if (SHOW_CHORD_NAME_ONLY)
        {
            return;
        }
        // Each margin shrinks the background inward from the matching edge. The finger node
        // receives the same offsets below, so dots share the grid's coordinate frame.
        float marginLeft = BORDER_MARGIN_LEFT;
        float marginRight = BORDER_MARGIN_RIGHT;
        float marginBottom = BORDER_MARGIN_BOTTOM;
        float marginTop = BORDER_MARGIN_TOP;



        // 改变弟弟
        ((RectTransform)chordBgNodeObj.transform).offsetMin = new Vector2(marginLeft, marginBottom);
        ((RectTransform)chordBgNodeObj.transform).offsetMax = new Vector2(-marginRight, -marginTop);

        // 弟弟的border的offset同步给chordFinger节点
        ((RectTransform)chordFingerNodeObj.transform).offsetMax = ((RectTransform)chordBgNodeObj.transform).offsetMax;
        ((RectTransform)chordFingerNodeObj.transform).offsetMin = ((RectTransform)chordBgNodeObj.transform).offsetMin;

        // 改儿子
        ((RectTransform)chordNameText.gameObject.transform).offsetMin = new Vector2(marginLeft, ((RectTransform)chordNameText.gameObject.transform).offsetMin.y);
        ((RectTransform)chordNameText.gameObject.transform).offsetMax = new Vector2(-marginRight, ((RectTransform)chordNameText.gameObject.transform).offsetMax.y);

        // width and height are the grid's size after margins. Every later position in the drawing
        // methods is derived from these two values.
        this.width = chordBgNodeObj.getContentRectSize().x;
        this.height = chordBgNodeObj.getContentRectSize().y;

        if (CHORD_DIRECTION == ChordDirection.Vertical)
        {
            stringWidthPadding = width / (stringNum - 1);
            lineWidthPadding = height / (lineNum - 1);
        }
        else
        {
            stringWidthPadding = height / (stringNum - 1);
            lineWidthPadding = width / (lineNum - 1);
        }

        // The base-fret label sits in the margin beside the first fret cell. In Vertical it goes
        // in the left margin at the top, one cell tall. In Horizontal it goes in the bottom
        // margin, one cell wide.
        baseFretText.gameObject.setContentSize(new Vector2(marginLeft, marginTop));

        if (CHORD_DIRECTION == ChordDirection.Vertical)
        {
            baseFretText.gameObject.setPosition(new Vector2(0, -marginTop));
            baseFretText.gameObject.setContentSize(new Vector2(marginLeft, lineWidthPadding));
        }
        else
        {
            baseFretText.gameObject.setPosition(new Vector2(marginLeft, -size.y + marginBottom));
            baseFretText.gameObject.setContentSize(new Vector2(lineWidthPadding, marginBottom));
        }
    }

    /// <summary>
    /// Finds the lowest positive fret and the highest fret, then decides which base fret to show
    /// and whether the grid needs 5 or 6 lines. The local stringNum shadows the field with the same
    /// value.
    /// </summary>
    private void calChordLineNum()
    {

        int stringNum = 0;
        int finNum = 0;

        int maxValue = 0;

        int minValueTemp = -1;

        int delValue = 0;
        fretArr = currentChordInfo.fretArr;
        fingerArr = currentChordInfo.fingerArr;
        stringNum = fretArr.Length;
        finNum = fingerArr.Length;


        // The first non-zero fret seeds minValueTemp. A -1 seed stays -1 until a positive fret
        // overwrites it, so the result is the smallest positive fret, or -1 if there is none. For
        // example, frets [-1,3,5,5,4,3] give min 3, max 5 and span 3.
        for (int i = 0; i < stringNum; i++)
        {
            if (minValueTemp == -1 && fretArr[i] != 0)
            {
                minValueTemp = fretArr[i];
            }
            if (fretArr[i] > 0)
            {
                minValueTemp = fretArr[i] < minValueTemp ? fretArr[i] : minValueTemp;
            }
            maxValue = fretArr[i] > maxValue ? fretArr[i] : maxValue;
        }

        delValue = maxValue - minValueTemp + 1;

        baseFret = currentChordInfo.baseFret;

        // 默认 baseFret
        if (minValueTemp + delValue - baseFret >= lineNum)
        {
            baseFret = minValueTemp;
        }

        if (baseFret >= 10)
        {
            baseFretText.fontSize = 10;
        }
        // A base fret of 1 hides the label, and drawChordLine thickens the first fret line
        // instead.
        if (baseFret == 1)
            baseFretText.gameObject.SetActive(false);
        else
        {
            baseFretText.gameObject.SetActive(true);
            baseFretText.text = baseFret.ToString();
            baseFretText.resizeTextForBestFit = false;
            baseFretText.horizontalOverflow = HorizontalWrapMode.Overflow;
            // Labels of two or more characters are left-aligned with overflow allowed, so they are
            // not clipped by the narrow label rect.
            if (baseFretText.text.Length > 1)
            {
                baseFretText.alignment = TextAnchor.MiddleLeft;
            }
            else
            {
                baseFretText.alignment = TextAnchor.MiddleCenter;
            }
        }


        // 不够格子 添加一行
        if (delValue >= DEFAULT_LINE_NUM)
        {
            if (lineNum != DEFAULT_LINE_NUM + 1)
            {
                lineNum = DEFAULT_LINE_NUM + 1;
                drawChordLine();
            }
        }
        else
        {
            if (lineNum != 5)
            {
                lineNum = 5;
                drawChordLine();
            }
        }
    }

    /// <summary>
    /// Rebuilds the grid as one Discrete VectorLine, where each consecutive pair of points is a
    /// separate segment. Both paddings are recomputed here from the current counts.
    /// </summary>
    private void drawChordLine()
    {
        if (chordLineNodeObj != null)
        {
            chordLineNodeObj.removeFromParent();
        }

        List<Vector2> points = new List<Vector2>();

        if (CHORD_DIRECTION == ChordDirection.Vertical)
        {
            stringWidthPadding = width / (stringNum - 1);
            lineWidthPadding = height / (lineNum - 1);

            // Fret lines are added first, so segment 0 is always the fret line at offset 0.
            // SetWidth below targets that segment.
            for (int i = 0; i < lineNum; i++)
            {
                points.Add(new Vector2(0, -lineWidthPadding * i));
                points.Add(new Vector2(width, -lineWidthPadding * i));
            }

            for (int i = 0; i < stringNum; i++)
            {
                points.Add(new Vector2(stringWidthPadding * i, 0));
                points.Add(new Vector2(stringWidthPadding * i, -height));
            }
        }
        else
        {
            stringWidthPadding = height / (stringNum - 1);
            lineWidthPadding = width / (lineNum - 1);

            for (int i = 0; i < lineNum; i++)
            {
                points.Add(new Vector2(i * lineWidthPadding, 0));
                points.Add(new Vector2(i * lineWidthPadding, -height));
            }

            for (int i = 0; i < stringNum; i++)
            {
                points.Add(new Vector2(0, -stringWidthPadding * i));
                points.Add(new Vector2(width, -stringWidthPadding * i));
            }
        }

        // The line is first attached to an object named "Canvas", or "UIRoot" if that is missing.
        // After Draw it is reparented under the background.
        chordBorderLine = new VectorLine("ChordLine", points, 1.0f, LineType.Discrete );
        GameObject canvas = null;
        canvas = GameObject.Find("Canvas");
        if (canvas == null)
        {
            canvas = GameObject.Find("UIRoot");
        }
        chordBorderLine.SetCanvas(canvas);
        
        if (baseFret == 1)
        {
            chordBorderLine.SetWidth(4.0f, 0);
        }
        chordBorderLine.joins = Joins.Fill;
        chordBorderLine.color = BORDER_COLOR;
        chordBorderLine.Draw();
        // Top-left anchors with pivot (0,0) make the segment coordinates, which run into negative
        // y from the top-left, line up with the background's top-left corner.
        chordBorderLine.rectTransform.anchorMax = new Vector2(0, 1);
        chordBorderLine.rectTransform.anchorMin = new Vector2(0, 1);
        chordBorderLine.rectTransform.pivot = new Vector2(0, 0);
        chordLineNodeObj = chordBorderLine.rectTransform.gameObject;
        chordLineNodeObj.setScale(1.0f);

        chordLineNodeObj.setParent(chordBgNodeObj);
        chordLineNodeObj.setPosition(Vector3.zero);
    }


    /// <summary>
    /// Places one dot per fretted string. A finger number used on two or more strings also gets a
    /// bar spanning from the first to the last of those strings.
    /// </summary>
    private void drawFingerPoints()
    {
        int stringNum = fretArr.Length;
        int fingerNum = fingerArr.Length;

        int collectFinger = 0;
        int collectFret = 0;
        int collectLen = 0;


        // Counts how often each non-zero finger value occurs. Each repeat records that finger and
        // its running count as the candidate.
        Dictionary<int, int> fingerFrequencyDict = new Dictionary<int, int>();
        for (int i = 0; i < fingerNum; i++)
        {
            var fingerValue = fingerArr[i];
            if (fingerValue == 0)
            {
                continue;
            }
            if (fingerFrequencyDict.ContainsKey(fingerValue))
            {
                fingerFrequencyDict[fingerValue] = fingerFrequencyDict[fingerValue] + 1;
                collectFret = fretArr[i];
                collectFinger = fingerValue;
                collectLen = fingerFrequencyDict[fingerValue];
            }
            else
            {
                fingerFrequencyDict[fingerValue] = 1;
            }
        }

        // Only a strictly larger count replaces the candidate. With fingers [1,1,2,2,2] finger 2
        // wins with 3. With [1,1,2,2] it is also finger 2, because it was the last finger seen
        // repeating.
        foreach(KeyValuePair<int,int> kv in fingerFrequencyDict)
        {
            if(kv.Value > collectLen)
            {
                collectFinger = kv.Key;
                collectLen = kv.Value;
            }
        }

        int firstIndex = -1;
        int lastIndex = -1;
        // firstIndex and lastIndex are the outermost strings using the chosen finger. collectFret
        // ends as the fret of the last such string, which sets the bar's cell.
        if (collectLen > 1 && collectFinger > 0)
        {
            for (int i = 0; i < fingerNum; i++)
            {
                if (fingerArr[i] == collectFinger)
                {
                    if (firstIndex == -1)
                    {
                        firstIndex = i;
                    }
                    else
                    {
                        lastIndex = i;
                    }
                    collectFret = fretArr[i];
                }
            }
            // The bar is cloned once from the dot template, given no sprite and no text, and
            // reused afterwards.
            if (chordCrossFingerObj == null)
            {
                chordCrossFingerObj = chordFingerDotObj.clone(true);
                chordCrossFingerObj.name = "crossDotObj";
                chordCrossFingerObj.GetComponent<Image>().sprite = null;
                chordFingerNodeObj.addChild(chordCrossFingerObj);
                chordCrossFingerObj.getChildByName("Text").SetActive(false);

            }

            chordCrossFingerObj.SetActive(true);
            // It is put first among the finger node's children so dots render on top of it.
            chordCrossFingerObj.transform.SetAsFirstSibling();

            chordCrossFingerObj.setColor(FINGER_COLOR);

            int bigLineIndex = collectFret - baseFret;
            if (CHORD_DIRECTION == ChordDirection.Vertical)
            {
                (chordCrossFingerObj.transform as RectTransform).pivot = new Vector2(1, 0.5f);
                // Pivot x of 1 anchors the bar's right end on string firstIndex. With string 0 at
                // the right edge, its length of (lastIndex - firstIndex) * stringWidthPadding runs
                // toward lastIndex.
                var xPos = width - firstIndex * stringWidthPadding;
                // Cell centre: with height 100, 5 lines (spacing 25) and bigLineIndex 0, y is 100
                // - 0 - 12.5 = 87.5.
                var yPos = height - bigLineIndex * lineWidthPadding - lineWidthPadding / 2;
                chordCrossFingerObj.setPosition(new Vector2(xPos, yPos));
                chordCrossFingerObj.setContentSize(new Vector2((lastIndex - firstIndex) * stringWidthPadding, FINGER_DOT_WIDTH));
            }
            else
            {
                (chordCrossFingerObj.transform as RectTransform).pivot = new Vector2(0.5f, 1);
                var xPos = bigLineIndex * lineWidthPadding + lineWidthPadding / 2;
                var yPos = height - firstIndex * stringWidthPadding;
                chordCrossFingerObj.setPosition(new Vector2(xPos, yPos));
                chordCrossFingerObj.setContentSize(new Vector2(FINGER_DOT_WIDTH, (lastIndex - firstIndex) * stringWidthPadding));
            }
        }
        else
        {
            // Without a repeated finger, any bar left from an earlier chord is removed.
            if(chordCrossFingerObj != null)
            {
                chordCrossFingerObj.removeFromParent();
            }
        }

        for (int i = 0; i < stringNum; i++)
        {
            int fretVl = fretArr[i];
            int fingerVl = fingerArr[i];

            GameObject dotObj = null;
            // Only positive frets get a dot. Its cell is fret - baseFret, counted from the first
            // fret line.
            if (fretVl > 0)
            {
                int bigLineIndex = fretVl - baseFret;
                if (i < cachedDotObjs.Count)
                {
                    dotObj = cachedDotObjs[i];
                    dotObj.SetActive(true);
                }
                else
                {
                    dotObj = chordFingerDotObj.clone(true);
                    dotObj.SetActive(true);
                    chordFingerNodeObj.addChild(dotObj);
                    cachedDotObjs.Add(dotObj);
                }

                dotObj.setContentSize(new Vector2(FINGER_DOT_WIDTH, FINGER_DOT_WIDTH));

                if (SHOW_FINGER_NUM)
                {
                    var text = dotObj.getChildByName("Text");
                    text.SetActive(true);
                    text.GetComponent<Text>().text = fingerArr[i].ToString();
                    text.GetComponent<Text>().color = FINGER_NUM_COLOR;
                }
                else
                {
                    var text = dotObj.getChildByName("Text");
                    text.SetActive(false);
                }

                dotObj.setColor(FINGER_COLOR);


                if (CHORD_DIRECTION == ChordDirection.Vertical)
                {
                    var xPos = width - i * stringWidthPadding;
                    var yPos = height - bigLineIndex * lineWidthPadding - lineWidthPadding / 2;
                    dotObj.setPosition(new Vector2(xPos, yPos));
                }
                else
                {
                    var xPos = bigLineIndex * lineWidthPadding + lineWidthPadding / 2;
                    var yPos = height - i * stringWidthPadding;
                    dotObj.setPosition(new Vector2(xPos, yPos));
                }
                // Dots are moved last so they draw over the bar and the markers.
                dotObj.transform.SetAsLastSibling();
                dotObj.setPositionZ(1);
            }
            else if (i < cachedDotObjs.Count)
            {
                dotObj = cachedDotObjs[i];
                dotObj.SetActive(false);
            }
        }
        // Removing at index stringNum repeatedly trims the pool. With 6 cached and 4 strings, the
        // loop runs for i = 6 and 5, leaving 4 entries.
        if (stringNum < cachedDotObjs.Count)
        {
            for (int i = cachedDotObjs.Count; i > stringNum; --i)
            {
                cachedDotObjs[stringNum].removeFromParent();
                cachedDotObjs.RemoveAt(stringNum);
            }
        }
        // The template is hidden so only its clones appear.
        chordFingerDotObj.SetActive(false);
    }

    /// <summary>
    /// Gives each string whose fret is zero or below a marker outside the grid: above it in
    /// Vertical, left of it in Horizontal.
    /// </summary>
    private void drawOOXX()
    {
        int stringNum = fretArr.Length;
        int fingerNum = fingerArr.Length;

        for (int i = 0; i < stringNum; i++)
        {
            int fretVl = fretArr[i];
            GameObject oxObj = null;
            if (fretVl <= 0)
            {
                if (i < cachedOXObjs.Count)
                {
                    oxObj = cachedOXObjs[i];
                    oxObj.SetActive(true);
                }
                else
                {
                    oxObj = chordFingerOXObj.clone(true);
                    oxObj.SetActive(true);
                    chordFingerNodeObj.addChild(oxObj);
                    cachedOXObjs.Add(oxObj);
                }
                // A fret of -1 uses oxImages[0]; any other non-positive fret uses oxImages[1].
                oxObj.GetComponent<Image>().sprite = oxImages[fretVl == -1 ? 0 : 1];
                oxObj.setColor(OOXX_COLOR);

                oxObj.setContentSize(new Vector2(OOXX_WIDTH, OOXX_WIDTH));
                if (CHORD_DIRECTION == ChordDirection.Vertical)
                {
                    var xPos = width - i * stringWidthPadding;
                    var yPos = height + OOXX_WIDTH;
                    oxObj.setPosition(new Vector2(xPos, yPos));
                }
                else
                {
                    var xPos = -OOXX_WIDTH;
                    var yPos = height - i * stringWidthPadding;
                    oxObj.setPosition(new Vector2(xPos, yPos));
                }
            }
            else if (i < cachedOXObjs.Count)
            {
                oxObj = cachedOXObjs[i];
                oxObj.SetActive(false);
            }
        }
        // Pool trimming works the same way as for the dots.
        if (stringNum < cachedOXObjs.Count)
        {
            for (int i = cachedOXObjs.Count; i > stringNum; --i)
            {
                cachedOXObjs[stringNum].removeFromParent();
                cachedOXObjs.RemoveAt(stringNum);
            }
        }
        chordFingerOXObj.SetActive(false);
    }

    /// <summary>
    /// Tone names are shown only when enabled and when there is exactly one name per string.
    /// Otherwise every pooled label is hidden and nothing is created.
    /// </summary>
    private void drawToneName()
    {
        if (!SHOW_TONE_NAME || currentChordInfo.toneNameArr == null || currentChordInfo.toneNameArr.Length != stringNum)
        {
            for (int i = 0; i < cachedToneObjs.Count; i++)
            {
                cachedToneObjs[i].SetActive(false);
            }
            return;
        }
        int toneNum = currentChordInfo.toneNameArr.Length;

        for (int i = 0; i < toneNum; i++)
        {
            string fretText = currentChordInfo.toneNameArr[i];
            GameObject toneObj = null;
            if (i < cachedToneObjs.Count)
            {
                toneObj = cachedToneObjs[i];
                toneObj.SetActive(true);
            }
            else
            {
                toneObj = chordToneNameObj.clone(true);
                toneObj.SetActive(true);
                chordFingerNodeObj.addChild(toneObj);
                cachedToneObjs.Add(toneObj);
            }

            toneObj.GetComponent<Text>().text = fretText;
            // Tone labels use OOXX_COLOR rather than TEXT_COLOR.
            toneObj.setColor(OOXX_COLOR);

            toneObj.setContentSize(new Vector2(TONE_NAME_SIZE, TONE_NAME_SIZE));
            // Labels are placed on the side opposite the markers: below the grid in Vertical,
            // right of it in Horizontal.
            if (CHORD_DIRECTION == ChordDirection.Vertical)
            {
                var xPos = width - i * stringWidthPadding;
                var yPos = -TONE_NAME_SIZE;
                toneObj.setPosition(new Vector2(xPos, yPos));
            }
            else
            {
                var xPos = width + TONE_NAME_SIZE;
                var yPos = height - i * stringWidthPadding;
                toneObj.setPosition(new Vector2(xPos, yPos));
            }

        }
        if (toneNum < cachedToneObjs.Count)
        {
            for (int i = cachedToneObjs.Count; i > toneNum; --i)
            {
                cachedToneObjs[toneNum].removeFromParent();
                cachedToneObjs.RemoveAt(toneNum);
            }
        }
    }

    /// <summary>
    /// Reports the configured EXTEND_BUTTON_TYPE along with the current chord.
    /// </summary>
    public void OnExtendButtonClick()
    {
        if (ChordClickCallback != null)
        {
            ChordClickCallback(this, currentChordInfo, EXTEND_BUTTON_TYPE);
        }
    }

    /// <summary>
    /// A body click reports Lock while the lock view is active and Hidden otherwise, so receivers
    /// can tell it apart from extend-button clicks.
    /// </summary>
    private void OnChordClick(GameObject gameObject)
    {
        if (ChordClickCallback != null)
        {

            if (lockView.activeSelf)
            {
                ChordClickCallback(this, currentChordInfo, ExtendButtonType.Lock);
            }
            else
            {
                ChordClickCallback(this, currentChordInfo, ExtendButtonType.Hidden);
            }

        }
    }

    /// <summary>
    /// Copies the style inside the configUI delegate so it is applied in the same call.
    /// EXTEND_BUTTON_TYPE, EXTEND_BUTTON_SIZE and FINGER_NUM_COLOR are not copied and keep their
    /// current values.
    /// </summary>
    public void setStyleData(ChordNodeStyleData styleData)
    {
        configUI(item => 
        {
            item.CHORD_DIRECTION = styleData.CHORD_DIRECTION;
            item.CHORD_SIZE = styleData.CHORD_SIZE;
            item.SHOW_CHORD_NAME = styleData.SHOW_CHORD_NAME;
            item.SHOW_FINGER_NUM = styleData.SHOW_FINGER_NUM;
            item.SHOW_TONE_NAME = styleData.SHOW_TONE_NAME;
            item.SHOW_CHORD_NAME_ONLY = styleData.SHOW_CHORD_NAME_ONLY;
            item.BORDER_MARGIN_LEFT = styleData.BORDER_MARGIN_LEFT;
            item.BORDER_MARGIN_RIGHT = styleData.BORDER_MARGIN_RIGHT;
            item.BORDER_MARGIN_TOP = styleData.BORDER_MARGIN_TOP;
            item.BORDER_MARGIN_BOTTOM = styleData.BORDER_MARGIN_BOTTOM;
            item.FINGER_DOT_WIDTH = styleData.FINGER_DOT_WIDTH;
            item.OOXX_WIDTH = styleData.OOXX_WIDTH;
            item.CHORD_NAME_ANCHOR = styleData.CHORD_NAME_ANCHOR;
            item.CHORD_NAME_FONT_SIZE = styleData.CHORD_NAME_FONT_SIZE;
            item.TONE_NAME_SIZE = styleData.TONE_NAME_SIZE;
            item.BORDER_COLOR = styleData.BORDER_COLOR;
            item.BORDER_BG_COLOR = styleData.BORDER_BG_COLOR;
            item.CHORD_BG_COLOR = styleData.CHORD_BG_COLOR;
            item.TEXT_COLOR = styleData.TEXT_COLOR;
            item.OOXX_COLOR = styleData.OOXX_COLOR;
            item.FINGER_COLOR = styleData.FINGER_COLOR;
        });
    }

    /// <summary>
    /// Builds style data from the preset through ChordNodeStyleData.GenerateStyleData and applies
    /// it. Call setChordData or refreshChordLayout afterwards to redraw the chord.
    /// </summary>
    public void setStyle(ChordNodeStyle style)
    {
        setStyleData(ChordNodeStyleData.GenerateStyleData(style));
    }

}
