/*
 * Scrolls a horizontal strip of chord diagrams leftward across the view. Awake measures the view
 * and finds ContentNode, Start fills chordInderArr with test chords and then clones one diagram
 * per chord into ContentNode while sizing it, and Update moves ContentNode while isGameRuning is
 * set. A click on this object toggles isGameRuning, so tapping starts, pauses and resumes the
 * scroll, and it stops by itself once the strip's end reaches the view.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using AudioProcess;
using RALVEBEXParse;

public class ChordGame : MonoBehaviour {

	private const float GAME_SPEED = 240;
	private const float GAME_LEFT_OFFSET = 800;
	private const float CHORD_PADDING = 200;
	private const float CHORD_WIDTH = 200;
	/// <summary>
	/// Read once in Awake from this object's content rect, so both the strip width and the
	/// end-of-scroll test depend on the view size at startup.
	/// </summary>
	private float GAME_VIEW_WIDTH;

	GameObject contentNode;

	RALVEBEXParse.ChordInfor[] chordInderArr;    //和弦信息存储

	ChordNode[] chordNodeArr;       //和弦结点存储

	bool isGameRuning;

    private int chordType = Constants.CHORD_TYPE_UKULELE;
    private float gameSpeedScale = 1.0f;

	void Awake()
	{
		Application.targetFrameRate = 60;

		GAME_VIEW_WIDTH = gameObject.getContentRectSize().x;

        contentNode = GameObjectPanelExtend.getChildByName(gameObject, "ContentNode");

		EventTriggerListener.Get (gameObject).onClick = onClick;
	}

    // Use this for initialization
    void Start () {
		initTestData ();
		initChordObjs ();
	}

	void Update()
	{
		if (isGameRuning)
        {
			// At GAME_SPEED 240 and scale 1, a 60 fps frame (deltaTime about 1/60) moves the strip
			// 4 units left.
			float posX = contentNode.getPosition ().x - GAME_SPEED * Time.deltaTime * gameSpeedScale;
			contentNode.setPosition (new Vector2 (posX, contentNode.getPosition().y));

			// Stops once the strip's right edge reaches the view's right edge; with 20 chords the
			// content width is 8000 plus the view width, so the test fires at x -8000, about 33
			// seconds at normal speed when starting from x 0.
			if (posX <= -contentNode.getContentSize ().x + GAME_VIEW_WIDTH)
            {
				//运行结束
				isGameRuning = false;
			}
		}
	}

	void initTestData()
    {
		// Twenty entries are filled as four chords (C, Am, F, G) repeated five times, each group
		// of four starting at index i*4.
		int numChord = 20;
		chordInderArr = new RALVEBEXParse.ChordInfor[numChord];

        for (int i = 0; i < 5; i++)
        {
            int index = i * 4;
            chordInderArr[index].name = "C";
            chordInderArr[index].baseFret = 1;
            chordInderArr[index].fretArr = new sbyte[]{ 3, 0, 0, 0 };
            chordInderArr[index].fingerArr = new sbyte[] { 3, -1, -1, -1 };

            index++;
            chordInderArr[index].name = "Am";
            chordInderArr[index].baseFret = 1;
            chordInderArr[index].fretArr = new sbyte[] { 0, 0, 0, 2 };
            chordInderArr[index].fingerArr = new sbyte[] { -1, -1, -1, 2 };

            index++;
            chordInderArr[index].name = "F";
            chordInderArr[index].baseFret = 1;
            chordInderArr[index].fretArr = new sbyte[] { 0, 1, 0, 2 };
            chordInderArr[index].fingerArr = new sbyte[] { -1, 1, -1, 2 };

            index++;
            chordInderArr[index].name = "G";
            chordInderArr[index].baseFret = 1;
            chordInderArr[index].fretArr = new sbyte[] { 2, 3, 2, 0 };
            chordInderArr[index].fingerArr = new sbyte[] { 2, 3, 1, -1 };
        }

        Debug.Log("");
	}

	void initChordObjs()
    {
		int numChord = chordInderArr.Length;
		chordNodeArr = new ChordNode[numChord];

		// A single template is instantiated on the first pass and each chord gets a clone of it;
		// only the clones are added to contentNode.
		GameObject normalChord = null;
		float posX = GAME_LEFT_OFFSET;
		for (int i = 0; i < numChord; i++)
        {
			RALVEBEXParse.ChordInfor chordInfor = chordInderArr [i];

            //是吉他还是尤克里里
            if (chordType == Constants.CHORD_TYPE_UKULELE)
            {
                if (normalChord == null)
                {
                    normalChord = Instantiate(Resources.Load("Prefabs/Chords/UkuleleChordNew")) as GameObject;
                    normalChord.setAnchorsPoint(new Vector2(0, 0.5f));
                    normalChord.setPosition(new Vector2(0, 0));
                }
            }
            else
            {
                if (normalChord == null)
                {
                    normalChord = Instantiate(Resources.Load("Prefabs/Chords/ChordNew")) as GameObject;
                    normalChord.setAnchorsPoint(new Vector2(0, 0.5f));
                    normalChord.setPosition(new Vector2(0, 0));
                }
            }
			GameObject onceChordObj = GameObjectPanelExtend.clone<GameObject> (normalChord);
			onceChordObj.name = ("Chord" + i);
			onceChordObj.setPositionX (posX);

			ChordNode chordNode = new ChordNode (onceChordObj, Singleton<CCStaveSpriteSet>.Instance, chordInfor, chordType, 1);
			chordNode.drawChordUI ();
			chordNodeArr [i] = chordNode;

			GameObjectPanelExtend.addChild (contentNode, onceChordObj);

			// Each chord moves the next left edge on by 400 units (width plus padding), so chord i
			// sits at 800 + 400*i.
			posX += CHORD_WIDTH + CHORD_PADDING;
		}

		// The width is the end of the last chord slot plus one view width, less the starting
		// offset, which is what the end test in Update measures against.
		GameObjectPanelExtend.setContentSizeX (contentNode, posX + GAME_VIEW_WIDTH - GAME_LEFT_OFFSET);
	}

	private void onClick(GameObject obj, PointerEventData data)
	{
		// Each tap flips the flag, so taps alternate between scrolling and pausing.
		bool value = !isGameRuning;
		this.isGameRuning = value;
	}
}
