/*
 * Builds a scrollable list of clickable text rows under a scroll view's Viewport/Content node and
 * sends taps to a URL router. LessonsList fills its rows from a fixed lesson table of id, title
 * and video file. It keeps titles and videos in dictionaries keyed by id, and on Android copies
 * lesson resources from streaming assets into persistent storage with a coroutine. MIDITest lists
 * matching files from a streaming-assets folder and wires scene buttons to router URLs; a tap
 * either parses the tapped file for a game scene or opens a practice URL. Each row's GameObject
 * name is the key that its click handler uses to find the row's data.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UtilExtend;
using Assets.Scripts.Utils;



/// <summary>
/// Lists a fixed set of lessons and opens the play screen for the tapped one, passing its folder,
/// video path and title.
/// </summary>
public class LessonsList : MonoBehaviour
{
	GameObject mainScrollView, sContent;
	GameObject startTuneButton;
	static GameObject tuneText;
	bool isTune;
	Dictionary<string, string> lessonPathArr;
	string lessonsPath;
	/// <summary>
	/// Keyed by lesson id, which is also the row's name; onItemClick indexes this and lessonIdVideo
	/// directly, so a row whose id has no entry throws KeyNotFoundException on click.
	/// </summary>
	Dictionary<string, string> lessonIdName;
	Dictionary<string, string> lessonIdVideo;
	/// <summary>
	/// Each inner array is read by position: index 0 is the id, 1 the displayed title, 2 the video
	/// file name inside that lesson's folder.
	/// </summary>
	string[][] lessonsArr;
	/// <summary>
	/// File names copied by copyFile when mode is 0; each is relative to one lesson folder.
	/// </summary>
	string[] resFileList = new string[]{
		"FluLT6CSEeiAzAd-rkMeweL5OXCz.mp4",
		"Fmcdeqs8HNElRVbb-owMmC3jCIU-",
		"FnwrzhK1uSzTL1nHeZSZNKv57azk",
		"FuH6PSpKQAFhuGkLcVh_CkII8JZN",
		"luViKvE2hnqGQCtPMINctFCkKjiv.mp4",
		"luxCCcTnKmJE-Xt5fg1Osn2nsCWl.mp4",
		"main.json",
	};

	/// <summary>
	/// File names copied by copyFile when mode is not 0, which is the value loadLessonList passes.
	/// </summary>
	string[] resFileListU = new string[]{
		"FinNSH585JZCTWnqeINe-kKP-RVx.mp4",
		"lgj4kKD1xY8ZonBvFwrotB0XjXc-.mp4",
		"lkKMrrw4Fs3I-cvM7HthYIUA9Q7g.mp4",
		"lldniqRZeVjzjRIuzzRFpiYV8L0i.mp4",
		"lmmnRfnXfOZudGdEdb0lIm-ieXig.mp4",
		"lqg7YOtKs83FGEM-K_eBMLxHeF8G.mp4",
		"FhVyRNAj3X_cItvFnDLXg7OQjL6R",
		"FiAMfGKNbBVMmbGAdOLpR2BB721K",
		"FnRSz9QZAEVm0h14Wwp7wsCT4VVz",
		"Fr2Ac6NYsCsuKIq3d1VUZJns3hBC",
		"Fulk8bWAJBhvKKNZUN83nTdA-hxX",
		"main.json",
	};

	void Awake()
	{
		ScreenResolution.SetAppropriateResolution();

		Debug.Log("LessonsList Awake");
    // Android and Windows read lessons from persistent storage instead, which is where copyFile
    // writes them.
    lessonsPath = Application.streamingAssetsPath + "/lessons/";

    if (PlatformUtil.isAndroid() || PlatformUtil.isWin ())
    {
      lessonsPath = Application.persistentDataPath + "/lessons/";
    }

		// The scene must contain an object with this name and a Viewport/Content child chain,
		// because rows are parented to that Content node.
		mainScrollView = GameObject.Find ("mainScrollView");
		sContent = mainScrollView.getChildByName ("Viewport").getChildByName ("Content");
    // Called here, after sContent is set, because every row is added under it.
    loadLessonList ();
	}

	// Use this for initialization
	void Start ()
	{
	}

  void loadLessonList()
  {
    lessonPathArr = new Dictionary<string, string>();
    lessonIdName = new Dictionary<string, string>();
    lessonIdVideo = new Dictionary<string, string>();

    lessonsArr = new string[][]{
      new string[]{
        "10013",
        "第1课,尤克里里持琴姿势",
        "lm36Q0lhVPb0Q6Ni2I1XT0BgLCFT.mp4",
      },
      new string[]{
        "10014",
        "第3课,右手拨弦",
        "lm36Q0lhVPb0Q6Ni2I1XT0BgLCFT.mp4",
      },
      new string[]{
        "10015",
        "第4课,品位及左手按弦",
        "lnI1IbGCbv5nHBd97qnGBX1rTswX.mp4",
      },
      new string[]{
        "10016",
        "第5课,学习1234567",
        "lgVZsrkbTarMEtfC8CwrZrw-e4fE.mp4",
      },
      new string[]{
        "10017",
        "第6课,学习《小星星》",
        "ljkskm0K7OJdBdCVt8jJcFMVX_rJ.mp4",
      },
      new string[]{
        "10018",
        "第7课,学习《铃儿响叮当》",
        "Ftih1Lyrce9lwox6OqCXI0g0ZIjv.mp4",
      },

      new string[]{
        "10023",
        "第8课,学习和弦,C/F切换",
        "lgGdbRig1SJQtz1u1wVKa36HgtAf.mp4",
      },
      new string[]{
        "10024",
        "第9课,弹唱《小蜜蜂》",
        "lj6ChRghI-6_PyVVaioPWgVkABZ6.mp4",
      },
      new string[]{
        "10019",
        "第10课,弹唱《生日快乐歌》",
        "lm36Q0lhVPb0Q6Ni2I1XT0BgLCFT.mp4",
      },
    };

    // On Android and Windows the table is replaced by a single lesson, so only that row is listed
    // there.
    if (PlatformUtil.isAndroid() || PlatformUtil.isWin ())
    {
			lessonsArr = new string[][]{
				new string[]{
					"10019",
					"第10课,弹唱《生日快乐歌》",
					"lqg7YOtKs83FGEM-K_eBMLxHeF8G.mp4",
				},
			};
		}
								
		int length = lessonsArr.Length;
		// y drops by 50 per row, so row i sits at -50*i; after three rows y is -150 and the
		// content height becomes 150, exactly enough for all rows.
		float y = 0;
    for (int i = 0; i < length; i++)
    {
      string id = lessonsArr[i][0];
      string name = lessonsArr[i][1];
      string videoUrl = lessonsArr[i][2];
      lessonPathArr[id] = lessonsPath + id;
      lessonIdName[id] = name;
      lessonIdVideo[id] = videoUrl;

      // The existence check always looks under persistentDataPath, and it only matters on Android,
      // where a missing video starts a copy.
      String videoPath = Application.persistentDataPath + "/lessons/" + id + "/" + videoUrl;
      if (PlatformUtil.isAndroid() && !File.Exists(videoPath))
      {
        // Every lesson with a missing video shows the wait tip and starts its own copy coroutine.
        Singleton<Tipsmanager>.Instance.ShowTips(TipType.wait, gameObject, "正在解包资源文件...");
        StartCoroutine(copyFile(id, 1));
      }

			// The row is named with the id so onItemClick can look the lesson up again.
			_addItem(sContent, id, y, name);

			y -= 50;
			sContent.setContentSize(new Vector2(0, Mathf.Abs(y)));
    }
  }

  /// <summary>
  /// Builds rows from the subfolders of lessonsPath instead of the table, using the folder name as
  /// the id and leaving the label text empty.
  /// </summary>
  void loadFileList()
  {
    lessonPathArr = new Dictionary<string, string>();
    if (Directory.Exists(lessonsPath))
    {
      DirectoryInfo theFolder = new DirectoryInfo(lessonsPath);
      DirectoryInfo[] folderInfo = theFolder.GetDirectories ();
      float y = 0;

      for (int i = 0; i < folderInfo.Length; i++)
      {
        string id = folderInfo[i].Name;
        lessonPathArr[id] = lessonsPath + id;
        _addItem(sContent, id, y);

        y -= 50;
        sContent.setContentSize(new Vector2(0, Mathf.Abs(y)));
      }
    }
  }
    
	/// <summary>
	/// Clones the row prefab, gives it a Text label anchored top-left, sizes it 300 by 50 at
	/// vertical offset y, and attaches the click handler. The row is named with the key the click
	/// handler uses.
	/// </summary>
	void _addItem(GameObject parent, string ralvebexName, float y, string showText="")
	{
		GameObject child = GameObjectPanelExtend.clone<GameObject>(Resources.Load<GameObject>("Prefabs/spriteNode"), true);
		// The Text is added before the setters below run, so GetComponent<Text> finds it.
		child.AddComponent<Text>();
		child.name = ralvebexName;
		child.setColor (Color.white);
		child.setAnchorPoint (new Vector2 (0, 1));
		child.setAnchorsPoint (new Vector2 (0, 1));
		child.setContentSize (new Vector2 (300, 50));
		child.setPosition (new Vector2 (0, y));
		child.setText (showText);
		Text label = child.GetComponent<Text> ();
		label.color = Color.black;
		label.font = (Font)Resources.GetBuiltinResource(typeof(Font), "Arial.ttf");  
		label.fontSize = 30;

    // Assigning onClick replaces any handler already on this object.
    EventTriggerListener.Get (child).onClick = onItemClick;

		parent.addChild(child);
	}

	void onItemClick(GameObject obj, PointerEventData eventData)
	{
    Debug.Log (obj.name+" onItemClick:"+eventData);
    string id=obj.name;
    string lessonPath = lessonsPath + id;
    String videoPath = lessonPath + "/" + lessonIdVideo[id];
    string lessonName = lessonIdName[id];

    // If no router exists, the tap only logs and nothing opens.
    string redirect = "unity://class/play?mode=local";
    Dictionary<string, string> pmDic = new Dictionary<string, string> ();
    pmDic.Add("lessonPath", lessonPath);
    pmDic.Add("videoPath", videoPath);
    pmDic.Add("lessonName", lessonName);

    if (UnityURLRouter.Exists ())
    {
      UnityURLRouter.CurrentRouter().OpenWithParams (redirect, pmDic);
    }

	}

  /// <summary>
  /// Copies each name in the chosen list from the lesson's streaming-assets folder to its
  /// persistent-data folder, one WWW load per file. Files that fail to load are skipped and
  /// existing copies are overwritten. The wait tip is hidden once the loop ends.
  /// </summary>
  IEnumerator copyFile(string lessonName, int mode)
  {
    var currResFileList = mode == 0 ? resFileList : resFileListU;
    int i = 0;
    var len = currResFileList.Length;
    string __fileName = string.Empty;
    string __srcPath = string.Empty;
    string __dstPath = string.Empty;
    while (i < len)
    {
      __fileName = currResFileList[i];
      __srcPath = Application.streamingAssetsPath + "/lessons/" + lessonName + "/" + __fileName;
      __dstPath = Application.persistentDataPath + "/lessons/" + lessonName + "/" + __fileName;
    
      // Incremented before the load, so the continue on error still moves on to the next file.
      i++;

      WWW www = new WWW (__srcPath);  
      // Suspends the coroutine until the WWW request finishes.
      yield return www;  

      if (!string.IsNullOrEmpty (www.error))
      {
        Debug.Log ("www.error:" + www.error);
        www.Dispose();
        continue;
      }

      if (File.Exists(__dstPath))
      {
        File.Delete (__dstPath);
      }

      Debug.Log ("ralvebex www.bytes.Length:"+www.bytes.Length);
      // Creates the lesson's destination folder on first write, since File.Create fails if it does
      // not exist.
      if (!Directory.Exists (Application.persistentDataPath + "/lessons/" + lessonName + "/"))
      {
        Directory.CreateDirectory (Application.persistentDataPath + "/lessons/" + lessonName + "/");
      }
      FileStream fs = File.Create(__dstPath);
      fs.Write(www.bytes, 0, www.bytes.Length);
      fs.Flush();
      fs.Close();

      www.Dispose();
    }

    Singleton<Tipsmanager>.Instance.HideTips();
    yield return 0; 
  }
}


/// <summary>
/// Test scene: lists score files, offers navigation buttons, and holds BLE and tuner callbacks.
/// </summary>
public class MIDITest:MonoBehaviour
{
	GameObject mainScrollView, sContent;
	GameObject startTuneButton;
	static GameObject tuneText;
	bool isTune;
	Dictionary<string, string> ralvebexFils;
	string ralvebexPath;

	void Awake()
	{
		ScreenResolution.SetAppropriateResolution();

    AudioProcess.AudioProcess.resetAudioSession();
    // Keeps the screen from dimming while this scene is open.
    Screen.sleepTimeout = (int)SleepTimeout.NeverSleep;

		Debug.Log ("MIDITest Awake");
	}

	void OnInitialize()
	{
    BLEHelper.instance.StartScan ();
	}
	void OnDeviceDiscoved(BLEDevice device)
	{
    // Only a device whose name exactly equals this string is connected.
    if (device.Name == "iPlayer-Ukulele")
    {
      BLEHelper.instance.ConnectToDevice (device);
    }
  }
	void OnDeviceConnected(BLEDevice device)
	{
    BLEHelper.instance.TurnAllLight (false);
    Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "连接成功！");
  }
	// Use this for initialization
	void Start ()
	{
    ralvebexPath = Application.streamingAssetsPath + "/ralvebex/";
    string ralvebexName = Application.streamingAssetsPath + "/ralvebex/加州旅馆.ralvebex";
    string soundFont = Application.streamingAssetsPath + "/MIDI/default.sf2";

    // Each button below is found by name, so renaming a scene object breaks its wiring with a null
    // reference.
    GameObject.Find ("Start").GetComponent<Button> ().onClick.AddListener (() =>
			{
        UnitySingleton<AISceneManager>.Instance.BackScene();
			});

    GameObject.Find ("Stop").GetComponent<Button> ().onClick.AddListener (() =>
			{
        UnityURLRouter.CurrentRouter().Open ("unity://lessonsList?fortest=1");
      });
    
		startTuneButton = GameObject.Find ("startTune");
		// Kept static so the static tuneCallBack can update it.
		tuneText = startTuneButton.getChildByName ("Text");
		startTuneButton.GetComponent<Button> ().onClick.AddListener (tuneClick);

		mainScrollView = GameObject.Find ("mainScrollView");
		sContent = mainScrollView.getChildByName ("Viewport").getChildByName ("Content");

    // Runs after sContent is assigned, because rows are parented to it.
    loadFileList ();

  	GameObject.Find ("chordPractice").GetComponent<Button> ().onClick.AddListener (() =>
		{
			UnityURLRouter.CurrentRouter().Open ("unity://chordPractice");
		});

    // Opens whatever URL is in the input field; the On*Click methods below fill that field.
    GameObject.Find ("goButton").GetComponent<Button> ().onClick.AddListener (() =>
    {
      string url = GameObject.Find ("UrlInputField").GetComponent<InputField> ().text;
      UnityURLRouter.CurrentRouter().Open (url);
    });

		GameObject.Find ("tuneButton").GetComponent<Button> ().onClick.AddListener (() =>
		{
			UnityURLRouter.CurrentRouter().Open ("unity://tool/tuner");
		});
	}

  void tuneClick()
  {
    UnityURLRouter.CurrentRouter().Open ("unity://bleTest");
  }

	void startTune()
	{
    // The audio calls run in this order: create, init, callback registration, start, then tuning.
    // stopTune pauses before freeing.
    AudioProcess.AudioProcess.create (32000, 2, 1);
		AudioProcess.AudioProcess.audioInit ();
    AudioProcess.AudioProcess.audioCallBackWith<AudioProcess.TuneCallBackDelegate>((AudioProcess.TuneCallBackDelegate)tuneCallBack, 2);
		AudioProcess.AudioProcess.start ();
		AudioProcess.AudioProcess.startTune ();
		isTune = true;
	}
	void stopTune()
	{
		AudioProcess.AudioProcess.pause ();
		AudioProcess.AudioProcess.free ();
		tuneText.setText ("StartTune");
		isTune = false;
	}

  /// <summary>
  /// The attribute lets native code call this static method on AOT platforms. Being static, it can
  /// only reach static state such as tuneText.
  /// </summary>
  [AOT.MonoPInvokeCallback(typeof (AudioProcess.CallBackDelegate))]
  public static void tuneCallBack(float fre, float amp)
  {
    Debug.Log ("tuneCallBack fre:"+fre+" ,amp:"+amp);
    tuneText.setText (""+fre);
  }

	// Update is called once per frame
	void Update ()
	{
	}

	/// <summary>
	/// Lists only the top-level files ending in .ralvebex and keys each by its file name. If the
	/// folder does not exist, no rows are added.
	/// </summary>
	void loadFileList()
	{
		ralvebexFils = new Dictionary<string, string>();
		if (Directory.Exists(ralvebexPath))
		{
			DirectoryInfo theFolder = new DirectoryInfo(ralvebexPath);
			FileInfo[] filesInfo = theFolder.GetFiles("*",SearchOption.TopDirectoryOnly);
			float y = 0;

			for (int i = 0; i < filesInfo.Length; i++) {
				string fileName = filesInfo [i].Name;
				if (fileName.EndsWith (".ralvebex"))
				{
					ralvebexFils [fileName] = ralvebexPath + fileName;
					_addItem (sContent, fileName, y);

					y -= 50;
					sContent.setContentSize(new Vector2(0, Mathf.Abs(y)));
				} else
				{
				}
			}
		}
	}

	/// <summary>
	/// Same row construction as LessonsList._addItem, except the label shows the file name.
	/// </summary>
	void _addItem(GameObject parent, string ralvebexName, float y)
	{
		GameObject child = GameObjectPanelExtend.clone<GameObject>(Resources.Load<GameObject>("Prefabs/spriteNode"), true);
		child.AddComponent<Text>();
		child.name = ralvebexName;
		child.setColor (Color.white);
		child.setAnchorPoint (new Vector2 (0, 1));
		child.setAnchorsPoint (new Vector2 (0, 1));
		child.setContentSize (new Vector2 (300, 50));
		child.setPosition (new Vector2 (0, y));
		child.setText (ralvebexName);
		Text label = child.GetComponent<Text> ();
		label.color = Color.black;
		label.font = (Font)Resources.GetBuiltinResource(typeof(Font), "Arial.ttf");  
		label.fontSize = 30;

    EventTriggerListener.Get (child).onClick = onItemClick;
    
		parent.addChild(child);
	}

	void onItemClick(GameObject obj, PointerEventData eventData)
	{
    Debug.Log (obj.name+" onItemClick:"+eventData);
    // The full path is rebuilt from the folder and the row's name.
    string path = ralvebexPath+obj.name;
    bool isTest = GameObject.Find ("gameToggle").GetComponent<Toggle> ().isOn;

    if (isTest)
    {
      // Screen.height is divided by 20.0f so the result is a float. At 1080 pixels it is 54,
      // giving baseNoteWidth 60/54 ≈ 1.11 and spaceHeight 32/54 ≈ 0.59.
      float height = Screen.height / 20.0f;
      RALVEBEXParse.RenderInfor infor;
      infor = new RALVEBEXParse.RenderInfor ();
      infor.baseNoteWidth = 60 / height;
      infor.spaceHeight = 32 / height;

      RALVEBEXParse.MusicScoreRender render = RALVEBEXParse.RALVEBEXParse.parse(path, 2, infor, 0, 1);
      // The parsed render and the parser's current render pointer are stored before the game scene
      // opens.
      MusicData.Instance.SetData(render, null, RALVEBEXParse.RALVEBEXParse.currentMSRenderPtr());
      UnityURLRouter.CurrentRouter().Open ("unity://GameScene");
    } 
    else
    {
      Dictionary<string, string> pmDic = new Dictionary<string, string> ();
      pmDic.Add ("ralvebexPath", path);
      pmDic.Add ("ralvebexName", obj.name);

      UnityURLRouter.CurrentRouter ().OpenWithParams ("unity://class/practice?test=1", pmDic);
    }
	}

  /// <summary>
  /// These public handlers only put a URL into the input field; goButton opens it.
  /// </summary>
  public void OnStaveClick()
  {
    string text = "unity://class/show";
    ChangeText (text);
  }

  public void OnRecordClick()
  {
    string text = "unity://class/record";
    ChangeText (text);
  }

  public void OnMakerClick()
  {
    string text = "unity://loadresource?redirect=class/edit&lessonId=10001";
    ChangeText (text);
  }

  public void OnPlayClick()
  {
    string text = "unity://loadresource?redirect=class/play&mode=play&lessonId=10001";
    ChangeText (text);
  }

	public void OnEditDemoClick()
	{
    string text = "unity://loadresource?redirect=class/edit&materialId=1636";
		ChangeText (text);
	} 

  void ChangeText(string text)
  {
    GameObject.Find ("UrlInputField").GetComponent<InputField> ().text = text;
  }
}
