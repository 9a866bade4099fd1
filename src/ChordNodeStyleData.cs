/*
 * Builds and caches the layout and color settings for chord diagrams, one set per ChordNodeStyle.
 * GenerateStyleData is the only entry point. It creates the static CachedDatas map on first use
 * and returns the stored instance for a style it has already built. Otherwise it fills a new
 * instance from the matching switch case and stores it. The same instance goes to every caller of
 * a style, so changing a field on a returned object also changes it for every later caller.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChordNodeStyleData
{

    /* 
     * Chord-PreView-BIG (600,700)
      * Chord-PreView-Normal (200,260)
      * Chord-PreView-Lite (200,230)
    */
    public ChordNodeItem.ChordDirection CHORD_DIRECTION;
    /// <summary>
    /// Width and height of the whole diagram. Lite, Normal and BIG match the sizes in the comment
    /// above, and Game uses 350 by 400.
    /// </summary>
    public Vector2 CHORD_SIZE;
    /// <summary>
    /// These initializers are only fallbacks, because every switch case below sets each flag
    /// explicitly. They apply to instances built with new directly, or to a style that no case
    /// handles.
    /// </summary>
    public bool SHOW_CHORD_NAME = true;
    public  bool SHOW_FINGER_NUM = true;
    public  bool SHOW_TONE_NAME = true;
    public  bool SHOW_CHORD_NAME_ONLY;

    /// <summary>
    /// Finger dots are 15 in Lite and Normal, 30 in Game and 50 in BIG. OOXX_WIDTH is 20 everywhere
    /// except BIG, which uses 30.
    /// </summary>
    public float OOXX_WIDTH = 20;
    public  float FINGER_DOT_WIDTH = 20;
   
    /// <summary>
    /// In every style the top inset is the largest: 50, 80, 150 and 150 against side insets of 30,
    /// 30, 50 and 70.
    /// </summary>
    public float BORDER_MARGIN_LEFT;
    public float BORDER_MARGIN_RIGHT;
    public float BORDER_MARGIN_TOP;
    public float BORDER_MARGIN_BOTTOM;

    public TextAnchor CHORD_NAME_ANCHOR = TextAnchor.MiddleCenter;

    /* 
    * BIG (60,40)
    * Normal (30,20)
    */
    public int CHORD_NAME_FONT_SIZE = 50;
    public  int TONE_NAME_SIZE = 20;

    //颜色修改
    public  Color BORDER_COLOR = Color.white;
    public  Color BORDER_BG_COLOR = Color.clear;
    public  Color CHORD_BG_COLOR = new Color(0.1f, 0.11f, 0.2f, 1);
    public  Color TEXT_COLOR = Color.white;
    public  Color OOXX_COLOR = Color.white;
    public  Color FINGER_COLOR = Color.white;


    /// <summary>
    /// Keyed by style and holds one shared instance per style once it is built. Nothing in this
    /// class removes entries.
    /// </summary>
    public static Dictionary<ChordNodeItem.ChordNodeStyle, ChordNodeStyleData> CachedDatas;
    public static ChordNodeStyleData GenerateStyleData(ChordNodeItem.ChordNodeStyle style)
    {
        // On the first call the map has just been created empty, so the lookup is skipped. Later
        // calls return the stored instance without rebuilding it.
        if (CachedDatas == null)
            CachedDatas = new Dictionary<ChordNodeItem.ChordNodeStyle, ChordNodeStyleData>();
        else if (CachedDatas.ContainsKey(style))
            return CachedDatas[style];

        ChordNodeStyleData data = new ChordNodeStyleData();
        // A style with no case here keeps the field-initializer values, and that default instance
        // is still cached below.
        switch (style)
        {
            // Lite differs from Normal in only three values: height 230 instead of 260, a top
            // margin of 50 instead of 80, and the chord name hidden. Everything else is identical.
            case ChordNodeItem.ChordNodeStyle.Lite:
                data.CHORD_DIRECTION = ChordNodeItem.ChordDirection.Vertical;
                data.CHORD_SIZE = new Vector2(200, 230);
                
                data.SHOW_CHORD_NAME = false;
                data.SHOW_FINGER_NUM = false;
                data.SHOW_TONE_NAME = false;
                data.SHOW_CHORD_NAME_ONLY = false;

                data.BORDER_MARGIN_LEFT = 30;
                data.BORDER_MARGIN_RIGHT = 30;
                data.BORDER_MARGIN_TOP =50;
                data.BORDER_MARGIN_BOTTOM = 20;

                data.FINGER_DOT_WIDTH = 15;
                data.OOXX_WIDTH = 20;

                data.CHORD_NAME_ANCHOR = TextAnchor.MiddleCenter;
                data.CHORD_NAME_FONT_SIZE = 30;
                data.TONE_NAME_SIZE = 20;

                data.BORDER_COLOR = Color.white;
                data.BORDER_BG_COLOR = Color.clear;
                data.CHORD_BG_COLOR = new Color(0.1f, 0.11f, 0.2f, 1);
                data.TEXT_COLOR = Color.white;
                data.OOXX_COLOR = Color.white;
                data.FINGER_COLOR = Color.white;

                break;
            case ChordNodeItem.ChordNodeStyle.Normal:
                data.CHORD_DIRECTION = ChordNodeItem.ChordDirection.Vertical;
                // Normal is Lite plus 30 units of height, and all of it goes to the extra top
                // margin (50 to 80).
                data.CHORD_SIZE = new Vector2(200, 260);
                
                data.SHOW_CHORD_NAME = true;
                data.SHOW_FINGER_NUM = false;
                data.SHOW_TONE_NAME = false;
                data.SHOW_CHORD_NAME_ONLY = false;

                data.BORDER_MARGIN_LEFT = 30;
                data.BORDER_MARGIN_RIGHT = 30;
                data.BORDER_MARGIN_TOP = 80;
                data.BORDER_MARGIN_BOTTOM = 20;

                data.FINGER_DOT_WIDTH = 15;
                data.OOXX_WIDTH = 20;

                data.CHORD_NAME_ANCHOR = TextAnchor.MiddleCenter;
                data.CHORD_NAME_FONT_SIZE = 30;
                data.TONE_NAME_SIZE = 20;

                data.BORDER_COLOR = Color.white;
                data.BORDER_BG_COLOR = Color.clear;
                data.CHORD_BG_COLOR = new Color(0.1f, 0.11f, 0.2f, 1);
                data.TEXT_COLOR = Color.white;
                data.OOXX_COLOR = Color.white;
                data.FINGER_COLOR = Color.white;

                break;
            // Game is the only horizontal style and the only one that anchors the chord name
            // middle-left.
            case ChordNodeItem.ChordNodeStyle.Game:
                data.CHORD_DIRECTION = ChordNodeItem.ChordDirection.Horizontal;
                data.CHORD_SIZE = new Vector2(350, 400);
                
                data.SHOW_CHORD_NAME = true;
                data.SHOW_FINGER_NUM = false;
                data.SHOW_TONE_NAME = false;
                data.SHOW_CHORD_NAME_ONLY = false;

                data.BORDER_MARGIN_LEFT = 50;
                data.BORDER_MARGIN_RIGHT = 50;
                data.BORDER_MARGIN_TOP = 150;
                data.BORDER_MARGIN_BOTTOM = 50;

                data.FINGER_DOT_WIDTH = 30;
                data.OOXX_WIDTH = 20;

                data.CHORD_NAME_ANCHOR = TextAnchor.MiddleLeft;
                data.CHORD_NAME_FONT_SIZE = 50;
                data.TONE_NAME_SIZE = 20;

                data.BORDER_COLOR = Color.white;
                data.BORDER_BG_COLOR = Color.clear;
                // Game and BIG drop the dark chord background that Lite and Normal use and draw on
                // a clear one.
                data.CHORD_BG_COLOR = Color.clear ;
                data.TEXT_COLOR = Color.white;
                data.OOXX_COLOR = Color.white;
                data.FINGER_COLOR = Color.white;

                break;
            // BIG is the only style that turns on finger numbers and tone names. It is also the
            // only one with magenta finger dots.
            case ChordNodeItem.ChordNodeStyle.BIG:
                data.CHORD_DIRECTION = ChordNodeItem.ChordDirection.Vertical;
                data.CHORD_SIZE = new Vector2(600, 700);
                
                data.SHOW_CHORD_NAME = true;
                data.SHOW_FINGER_NUM = true;
                data.SHOW_TONE_NAME = true;
                data.SHOW_CHORD_NAME_ONLY = false;

                data.BORDER_MARGIN_LEFT = 70;
                data.BORDER_MARGIN_RIGHT = 70;
                data.BORDER_MARGIN_TOP = 150;
                data.BORDER_MARGIN_BOTTOM = 50;

                data.FINGER_DOT_WIDTH = 50;
                data.OOXX_WIDTH = 30;

                data.CHORD_NAME_ANCHOR = TextAnchor.MiddleCenter;
                data.CHORD_NAME_FONT_SIZE = 60;
                data.TONE_NAME_SIZE = 40;

                data.BORDER_COLOR = Color.white;
                data.BORDER_BG_COLOR = Color.clear;
                data.CHORD_BG_COLOR = Color.clear;
                data.TEXT_COLOR = Color.white;
                data.OOXX_COLOR = Color.white;
                data.FINGER_COLOR = Color.magenta;

                break;
        }
        // Assigning through the indexer instead of Add means storing cannot throw, even if the key
        // already exists.
        CachedDatas[style] = data;
        return data;
    }
}
