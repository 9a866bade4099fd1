using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using LitJson;

using System.Text.RegularExpressions;
using System.Collections;

using System;
using Assets.Scripts.GameController;

/// <summary>
/// Unity可以接收Native的调用
/// Unity暂时只有一个Canvas，为了减少Unity包的大小，但是需要实现游戏与非游戏界面的切换
/// Native端可以随时调用游戏中的界面
/// Unity端加载界面及资源时为异步加载（不会影响当前帧），在加载完新的Scene后，会强制释放内存中没有被引用的资源
/// 大部分操作都需要由Native进行
/// Android端Unity Activity被销毁时，Unity自动进入Pause
/// iOS中默认进入游戏时，会设置AppDelgate中的rootViewController为UnityViewController， 进入前一个界面时，需要手动设置rootViewController
/// 原则上不要对NativeScene(非Unity场景)操作，使用Unity自带的SceneManager
/// URL并不是真正的URL格式，非游戏与游戏界面切换，都需要传递参数，如对界面对应的Scene名，为了统一获取的方式
/// 增加参数传递，另外是为了为后续界面扩展考虑，可以根据不同的参数，获取不同的界面，不过这部分暂时没做，有需求时再加。
/// </summary>
public class UnityURLRouter : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the last instance to wake wins; Exists is false before any Awake.
    /// </summary>
    private static UnityURLRouter _unityURLRouter;
    /// <summary>
    /// DisableScene skips this object so the router's own coroutines keep running.
    /// </summary>
    private GameObject _unityURLRouterObj;

    // URL Host 对应的场景名称字典，即table 
    private Dictionary<string, string> _registedURLRoutersDict;

    // 默认场景
    private Scene _defaultScene;

    // 场景栈 
    private Stack<Scene> _loadedSceneStack;

    // 场景被加载后需要接收到的参数
    private Dictionary<string, string> _currentParamsDict;
    //当前的URL
    private string _currentURL;

    // 场景异步加载器。
    private AsyncOperation _asyncOp;
    // 跳转的场景名称
    private string loadSceneName;

    public static UnityURLRouter CurrentRouter()
    {
        return _unityURLRouter;
    }

    public static bool Exists()
    {
        return _unityURLRouter != null;
    }

	/// <summary>
	/// Only "type":"buy" messages act: data.type "counseling" or "comment" copies data.left into
	/// the matching counter. For example, {"type":"buy","data":{"type":"comment","left":"3"}} sets
	/// bought_comment_left to 3.
	/// </summary>
	public void SendMessages(string message){
	 
		Debug.Log("receive message : "+message);
		JsonData reMsg = JsonMapper.ToObject (message);
		string msgType = reMsg["type"].ToString();

		if (msgType == "buy") {
			string buyType = reMsg["data"]["type"].ToString();
			if(buyType == "counseling"){
			int boughtNumber = int.Parse(reMsg["data"]["left"].ToString());
				Singleton<LessonData>.Instance.courseData.bought_counseling_left = boughtNumber;
			}
			if(buyType == "comment"){
			int boughtNumber = int.Parse(reMsg["data"]["left"].ToString());
				Singleton<LessonData>.Instance.courseData.bought_comment_left = boughtNumber;
			}
		}
	}

    // 无参的Open URL
    public void Open(string url)
    {
        OpenWithParams(url, null);
    }

    // 带参数的Open URL
    public void OpenWithParams(string url, Dictionary<string, string> paramsDict)
    {
        // Recorded before the lookup, so even an unregistered URL becomes the current one.
        _currentURL = url;
        Debug.Log("Open " + url);
        string baseUrl = string.Empty;
        //如果是以unity://开头的String串的话，切割出scene的名字和需要的参数
        if (url.StartsWith("unity://"))
        {
            string newUrl= url.Substring("unity://".Length,url.Length- "unity://".Length);
            ParseUrl(newUrl, out baseUrl, ref paramsDict);
            _currentParamsDict = paramsDict;
        }
       // 通过Table去查找场景名是否存在
        string sceneName;
        if (_registedURLRoutersDict.TryGetValue(baseUrl, out sceneName))
        {
            //如果场景stack里面没有东西（peek）或者是LoadResourceScene 直接加载
			if (_loadedSceneStack.Count == 0 || sceneName == "LoadResourceScene"||loadSceneName == "LoadResourceScene")
            {
                loadSceneName = sceneName;
                loadScene();
            }
            else
            {
                Singleton<Tipsmanager>.Instance.ShowLogoAnimation(findCurrentCanvas().gameObject);
                loadSceneName = sceneName;
                Invoke("loadScene", 1.25f);

            }
        }
        else
        {
            Debug.Log("UnRegisted url host (" + baseUrl + ") ,url=" + url);
        }
    }

    /// <summary>
    /// Returns the first active, enabled Canvas on a root of the topmost scene, or else any active
    /// Canvas; the result may be null.
    /// </summary>
    private Canvas findCurrentCanvas()
    {
        var scene = getLastScene();
        var rootGameObjs = scene.GetRootGameObjects();

        foreach(var gameObj in rootGameObjs)
        {
            var canvas = gameObj.GetComponent<Canvas>();
            if(canvas !=null && canvas.isActiveAndEnabled)
            {
                return canvas;
            }
        }
        //没找到 一把抓
        return GameObject.FindObjectOfType<Canvas>();
    }

    public void loadScene()
    {
        // The scene that is topmost before loading is captured, so the coroutine can tell when the
        // new scene has arrived.
        var nextScene = getLastScene();
        DisableSceneSystem(nextScene);
        StartCoroutine(LoadSceneAsyncCoroutine(loadSceneName, nextScene));
    }

    public Dictionary<string, string> GetCurrentParams()
    {
        return _currentParamsDict;
    }

    /// <summary>
    /// Null when no parameters were parsed or the key is absent.
    /// </summary>
    public string GetCurrentParams(string key)
    {
        if (_currentParamsDict != null && _currentParamsDict.ContainsKey(key))
        {
            return _currentParamsDict[key];
        }
        return null;
    }

    public string GetCurrentURL()
    {
        return _currentURL;
    }

    public string GetQueryStr()
    {
        Uri uri = new Uri(_currentURL);
        return uri.Query;

    }

    public void BackScene()
    {
        // With stack [A, LoadResourceScene, B], B is popped and unloaded, then the recursive call
        // also drops LoadResourceScene, leaving A active. With one entry or fewer it returns to
        // the default scene.
        if (_loadedSceneStack.Count > 1)
        {
            Scene lastScene = _loadedSceneStack.Pop();
            Scene nextScene = _loadedSceneStack.Peek();
            SceneManager.SetActiveScene(nextScene);
            SceneManager.UnloadScene(lastScene);

			if (nextScene.IsValid()) {
				EnableScene(nextScene);
			} else {
				Debug.Log (_defaultScene.name + " is not valid Scene !!!!!!!!");	
			}
            if(nextScene.name == "LoadResourceScene")
            {
                BackScene();
            }
            Resources.UnloadUnusedAssets();
            System.GC.Collect();
        }
        else
        {
            backToDefaultScene();
        }
    }

    /// <summary>
    /// Needs at least one scene on the stack, because Stack.Pop throws on an empty stack.
    /// </summary>
    private void backToDefaultScene()
    {
        // 需要告诉原生，这里是Blank View
        backToNative();
        SceneManager.SetActiveScene(_defaultScene);
        if (_defaultScene.IsValid())
        {
            EnableScene(_defaultScene);
        }
        else
        {
            Debug.Log(_defaultScene.name + " is not valid Scene !!!!!!!!");
        }
        SceneManager.UnloadScene(_loadedSceneStack.Pop());

        // Drops the references held by these singletons so UnloadUnusedAssets can free what only
        // they used.
        Singleton<CCStaveSpriteSet>.Instance = null;
        Singleton<BITSpriteSet>.Instance = null;
        
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }

    void Awake()
    {
        _unityURLRouter = this;
        _unityURLRouterObj = this.gameObject;

        // Keeps the router alive through single-mode scene loads.
        DontDestroyOnLoad(_unityURLRouter.gameObject);

        // 默认场景 . 目前是DefaultScene作为默认场景，里面有URLRouter object，在Open url时，都会把DefaultScene中的URLRouter object设置为DontDestroyOnLoad
        _defaultScene = this.getLastScene();

        _loadedSceneStack = new Stack<Scene>();

        // 注册URL，这里可以读取一个Json，读取Scene之间的对应管理
        registerURLRouters();

        //注册Scene加载完毕的事件，用于Scene加载之后对Scene的控制，如移除默认Canvas的AudioListener等
        SceneManager.sceneLoaded += SceneManager_secneLoaded;

    }

    void Start()
    {
        Debug.Log("defaultSceneLoaded");
    }

    // 目前URL分为两部分，一部分是Host，一部分是Query
    private void registerURLRouters()
    {
        // Several keys share a scene; Dictionary.Add throws if a key is registered twice.
        _registedURLRoutersDict = new Dictionary<string, string>();

        _registerUrlRouter("ralvebexList", "MIDITest");

        _registerUrlRouter("bleTest", "BLETest");
        _registerUrlRouter("lessonsList", "LessonsList");
        _registerUrlRouter("testStave", "StaveLayer");
        _registerUrlRouter("chordPractice", "ChordPractice");
        _registerUrlRouter("GameScene", "GameScene");

        //设置入口
        _registerUrlRouter("beginnerClass", "CourseList");
        _registerUrlRouter("advancedClass", "MIDITest");

        _registerUrlRouter("class/play", "BITPlayer");

        _registerUrlRouter("class/show","StavePractice");
        _registerUrlRouter("class/practice", "StavePractice");
        _registerUrlRouter("class/record", "BITRecorder");
        // LoadResourceScene is special-cased both when opening and when going back.
        _registerUrlRouter("loadresource", "LoadResourceScene");
        _registerUrlRouter("class/edit", "BITMakerL");
        _registerUrlRouter("class/practiceList", "PracticeList");
        _registerUrlRouter("stave/practice", "StavePractice");

        _registerUrlRouter("tool/tuner", "TunerLand");

        _registerUrlRouter("MusicLibrary", "MusicLibraryScene");
        
        
    }

    // URL主机对应的场景名，没有注册的原样返回
    public string GetSceneName(string host)
    {
        string sceneName;
        // Unregistered keys come back unchanged: "tool/tuner" gives "TunerLand", "foo" gives
        // "foo".
        return _registedURLRoutersDict.TryGetValue(host, out sceneName) ? sceneName : host;
    }

    // 注册URL主机对应的场景名
    private void _registerUrlRouter(string host, string sceneName)
    {
        _registedURLRoutersDict.Add(host, sceneName);
    }

    // 场景切换协程
    // 如果需要显示等待界面，一定要等到场景完全加载后再释放掉当前场景，只释放当前场景的节点，而不是所有节点
    private IEnumerator LoadSceneAsyncCoroutine(string sceneName, Scene lastScene)
    {
        UnitySingleton<AISceneManager>.Instance.Open(sceneName, _currentParamsDict);
        // Polls at the end of every frame until the topmost scene changes, then hides tips and
        // deactivates the old scene's roots.
        while (getLastScene() == lastScene)
        {
            yield return new WaitForEndOfFrame();

        }
        //加载所有的东西完成后 隐藏tips
        Singleton<Tipsmanager>.Instance.HideTips();
        DisableScene(lastScene);
    }

    /// <summary>
    /// Runs for every loaded scene; making the pushed scene active keeps the stack top and the
    /// active scene the same.
    /// </summary>
    private void SceneManager_secneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == "DefaultScene")
        {
            return;
        }
        _loadedSceneStack.Push(scene);
        SceneManager.SetActiveScene(scene);
        Debug.Log("LoadSceneAsyncCoroutine [" + scene.name + "] Loaded. ");
    }

    /// <summary>
    /// 获取最深一层的Scene(注意sceneCount、sceneCountInBuildSettings的区别）
    /// </summary>
    /// <returns>The last scene.</returns>
    private Scene getLastScene()
    {
        // sceneCount counts loaded scenes, so this is the most recently loaded one.
        var lastScene = SceneManager.GetSceneAt(SceneManager.sceneCount - 1);
        return lastScene;
    }


    /// <summary>
    /// 禁止Scene的音频和事件监听
    /// 不要影响下一帧的内容
    /// </summary>
    private void DisableSceneSystem(Scene scene)
    {
        // Turns off only root-level AudioListener and EventSystem components, leaving objects
        // active and drawn while the next scene loads.
        GameObject[] rootGameObjs = scene.GetRootGameObjects();
        foreach (GameObject rGameObj in rootGameObjs)
        {
            AudioListener aL = rGameObj.GetComponent<AudioListener>();
            if (aL != null)
            {
                aL.enabled = false;
            }
            UnityEngine.EventSystems.EventSystem es = rGameObj.GetComponent<UnityEngine.EventSystems.EventSystem>();
            if (es != null)
            {
                es.enabled = false;
            }
        }
    }

    /// <summary>
    /// Deactivating the router's object would stop its coroutines, so that object is skipped.
    /// </summary>
    private void DisableScene(Scene scene)
    {
        GameObject[] rootGameObjs = scene.GetRootGameObjects();
        foreach (GameObject rGameObj in rootGameObjs)
        {
            if (rGameObj != _unityURLRouterObj)
            {
                rGameObj.SetActive(false);
            }
        }
        Debug.Log("=================DisableScene " + scene.name);
    }

    /// <summary>
    /// Reactivates every root and turns both systems back on, reversing DisableScene and
    /// DisableSceneSystem.
    /// </summary>
    private void EnableScene(Scene scene)
    {
        GameObject[] rootGameObjs = scene.GetRootGameObjects();
        foreach (GameObject rGameObj in rootGameObjs)
        {
            rGameObj.SetActive(true);
            AudioListener aL = rGameObj.GetComponent<AudioListener>();
            if (aL != null)
            {
                aL.enabled = true;
            }
            UnityEngine.EventSystems.EventSystem es = rGameObj.GetComponent<UnityEngine.EventSystems.EventSystem>();
            if (es != null)
            {
                es.enabled = true;
            }
        }
        Debug.Log("=================EnableScene " + scene.name);

    }

    // 返回原生界面
    private void backToNative()
    {
        Debug.Log("backToNative");
        NativeURLRouter.BackToNative();
    }

    // 解析URL
    private void ParseUrl(string url, out string baseUrl, ref Dictionary<string, string> paramsDict)
    {
        // For "class/play?id=7&mode=a", '?' is at index 10, so baseUrl is "class/play" and the
        // query gives id=7 and mode=a. A trailing '?' yields only baseUrl.
        if (paramsDict == null)
            paramsDict = new Dictionary<string, string>();
        baseUrl = string.Empty;
        if (url == string.Empty)
        {
            return;
        }

        int queryIndx = url.IndexOf('?');
        if (queryIndx == -1)
        {
            baseUrl = url;
            return;
        }

        baseUrl = url.Substring(0, queryIndx);
        if (queryIndx == url.Length - 1)
        {
            return;
        }

        string queryStr = url.Substring(queryIndx + 1);
        // Keys are word characters, and values run to the next '&' and are not decoded. A pair
        // with an empty value is skipped, and a repeated key makes Add throw.
        Regex re = new Regex(@"(^|&)?(\w+)=([^&]+)(&|$)?", RegexOptions.Compiled);
        MatchCollection mc = re.Matches(queryStr);
        foreach (Match m in mc)
        {
            paramsDict.Add(m.Result("$2"), m.Result("$3"));
        }
    }
}
