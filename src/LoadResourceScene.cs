/*
 * Works as a loading screen between scenes. It reads the target scene and its parameters from the
 * scene manager, asks the server for the lesson, material, combined lesson or score that target
 * needs, and downloads the files the response refers to before opening the target. Each response
 * is parsed into shared singletons and into _redirectParams, and the URLs it holds are appended to
 * two parallel lists of source URLs and local save paths. Downloads run one after another:
 * startDownloadFile fetches one file, and the completion callback advances currentDownloadIndex
 * and starts the next, so the queue must be complete before the first call. When the last file
 * lands, AllResourcesComplete merges the collected parameters into the route parameters and opens
 * the target; a request, data or download failure shows a tip and goes back after two seconds.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using BestHTTP;
using SimpleJSON;
using Umeng;

/// <summary>
/// Awake looks up the child objects named progressText and loadingText by name, so both must exist
/// under the object this component is attached to.
/// </summary>
public class LoadResourceScene: MonoBehaviour {
	
	/// <summary>
	/// Filled image whose fillAmount follows the current file's download progress as a fraction
	/// from 0 to 1. It is assigned outside this code, because Awake does not look it up.
	/// </summary>
	public Image progressLineImage;
	/// <summary>
	/// Percent label for the file being downloaded, updated together with the fill image.
	/// </summary>
	private Text progressText;
	/// <summary>
	/// Label that shows which file of how many is being fetched, written by startDownloadFile.
	/// </summary>
	private Text loadingText;
	/// <summary>
	/// Target scene name, taken from the redirect parameter and mapped through the URL router when
	/// one exists. The score guide fallback can replace it with GameScene, and AllResourcesComplete
	/// opens it.
	/// </summary>
	private string redirectScene;
    private string queryStr;
    /// <summary>
    /// Length of the download queue, refreshed by each add method after it appends. It is compared
    /// with currentDownloadIndex to detect the end of the queue, and the loading label shows it as
    /// the total.
    /// </summary>
    private float needDownloadFileCount;
	/// <summary>
	/// Index of the file being fetched in both download lists, reset to 0 just before each
	/// startDownloadFile call that begins a queue.
	/// </summary>
	private int currentDownloadIndex;
	/// <summary>
	/// Parallel lists: entry i of _downloadUrlArr is fetched to entry i of _savePathArr. Both must
	/// be appended together, as every add method does, or URLs and paths fall out of step.
	/// </summary>
	private List<string> _downloadUrlArr;
	private List<string> _savePathArr;
    private int allSize;
    /// <summary>
    /// Set only on the BITPlayer route. AllResourcesComplete uses it to measure the downloaded
    /// lesson folder.
    /// </summary>
    private string bitLessonId;
    /// <summary>
    /// Lesson name from the lesson or combined-lesson response, recorded with the folder size on
    /// the BITPlayer route.
    /// </summary>
    private string bitLessonName;
    /// <summary>
    /// Transfer tips from a combined lesson, passed on as transferTips only when not empty.
    /// </summary>
    private string bitLessonTips;

    /// <summary>
    /// Values gathered from server responses, such as local file paths, event JSON, names and the
    /// lesson id, that are copied into the route parameters before the target opens. It is filled
    /// with Add, which throws on a key that is already present, so each key can be added only once
    /// per scene instance.
    /// </summary>
    private Dictionary<string, string> _redirectParams;
	
	/// <summary>
	/// Runs before Start, so the labels and the parameter dictionary exist before any request
	/// callback can use them.
	/// </summary>
	void Awake()
	{
		ScreenResolution.SetAppropriateResolution ();
        _redirectParams = new Dictionary<string, string> ();
		
		progressText = gameObject.getChildByName ("progressText").GetComponent<Text>();
        loadingText = gameObject.getChildByName("loadingText").GetComponent<Text>();
		
		APIRequest.resetNativeHeaders();
        // The lesson id and name start empty, so the BITPlayer size record and the labels never
        // read null when a response leaves them unset.
        allSize = 0;
        bitLessonId = string.Empty;
        bitLessonName = string.Empty;
    }
	
	/// <summary>
	/// Chooses a loader from the target scene. Each loader either ends in a download queue or opens
	/// a scene directly. A missing redirect parameter shows a tip and goes back after two seconds.
	/// </summary>
	void Start () {
		if (AISceneManager.Instance.currentParamsDict.ContainsKey("redirect"))
        {
            redirectScene = AISceneManager.Instance.currentParamsDict["redirect"];
            // When a router exists, the redirect value is translated to a scene name first, so the
            // branches below compare against the mapped name and not the raw parameter.
            if (UnityURLRouter.Exists())
            {
                redirectScene = UnityURLRouter.CurrentRouter().GetSceneName(redirectScene);
            }
            // BITMakerL fetches a lesson, a material or both, depending on which ids are present.
            // Both requests are sent back to back without waiting on each other. With neither id
            // nothing is requested and no scene is opened.
            if (redirectScene == "BITMakerL")
            {
                if (AISceneManager.Instance.currentParamsDict.ContainsKey("lessonId"))
                {
                    string lessonId = AISceneManager.Instance.GetParams("lessonId");
                    loadLessonResource(lessonId);
                }
                if (AISceneManager.Instance.currentParamsDict.ContainsKey("materialId"))
                {
                    string materialId = AISceneManager.Instance.GetParams("materialId");
                    loadMaterialResource(materialId);
                }
            } 
            else if (redirectScene == "BITRecorder")
            {
                // BITRecorder loads only a lesson. Its lesson loader lets a missing main video
                // through for this target.
                if (AISceneManager.Instance.currentParamsDict.ContainsKey("lessonId"))
                {
                    string lessonId = AISceneManager.Instance.GetParams("lessonId");
                    loadLessonResource(lessonId);
                }
            }else if (redirectScene == "BITPlayer")
            {
                // BITPlayer reads its parameters with GetParams without checking that they are
                // present. Only mode "play" starts a load, and a combine value of "1" selects the
                // combined-lesson request, which also sends courseId. Any other mode does nothing.
                string mode = AISceneManager.Instance.GetParams("mode");
                string lessonId = AISceneManager.Instance.GetParams("lessonId");
                string combine = AISceneManager.Instance.GetParams("combine");
                string courseId = AISceneManager.Instance.GetParams("courseId");
                // Kept for the download-size record made in AllResourcesComplete once the lesson
                // folder is filled.
                bitLessonId = lessonId;
                if (mode == "play")
                {
                    if ("1".Equals(combine))
                    {
                        loadCombineLessonResource(lessonId,courseId);
                    }
                    else
                    {
                        loadLessonResource(lessonId);
                    }
                }
            }
            else if (redirectScene == "StavePractice" || redirectScene == "StaveVertical")
            {
                // A scoreId takes priority over a lessonId. The lessonId branch asks no server and
                // reuses URLs already held in StavePracticeData.
                if (AISceneManager.Instance.currentParamsDict.ContainsKey("scoreId")) {
                    string scoreId = AISceneManager.Instance.GetParams ("scoreId");
                    loadScoreResourse (scoreId);
                } else if (AISceneManager.Instance.currentParamsDict.ContainsKey("lessonId"))
                {
                    string lessonId = AISceneManager.Instance.GetParams("lessonId");
                    loadPracticeResource(lessonId);
                }
            }
            else if (redirectScene == "GameScene")
            {
                // GameScene always goes through the score request with isGame set. That later sets
                // PlayData.type to 2 and makes AllResourcesComplete parse the downloaded score.
                string scoreId = AISceneManager.Instance.GetParams("scoreId");
                loadScoreResourse(scoreId,true);
            }
            else if (redirectScene == "ScorePractice")
			{
				string scoreId = AISceneManager.Instance.GetParams ("scoreId");
				// ScorePractice asks for the score guide first. The response decides whether
				// ScorePractice opens or the flow falls back to GameScene.
				loadScoreGuide (scoreId);
			}
            else
            {
                // Any other target needs no download and opens without route parameters.
                AISceneManager.Instance.Open(redirectScene);
            }
		}else
        {
			Singleton<Tipsmanager>.Instance.ShowTips (TipType.none, gameObject, "缺少url参数！");
			// BackScene is called by name after two seconds, so the tip stays visible before the
			// scene is left.
			Invoke ("BackScene", 2.0f);
			Debug.Log("缺少参数!");
			return;
		}

	}


    /// <summary>
    /// Requests the guide for a score with instrument_type "0" when ApplicationData.isGuitar() is
    /// true and "1" otherwise. The lambda captures scoreId so the callback can fall back to loading
    /// the full score.
    /// </summary>
    private void loadScoreGuide(string scoreId)
    {

        Dictionary<string,string> p = new Dictionary<string, string>();
        p["score_id"] = scoreId;

        if (ApplicationData.isGuitar())
        {
            p["instrument_type"] = "0";
        }
        else
        {
            p["instrument_type"] = "1";
        }

        APIRequest.Create(string.Empty).Send(HTTPMethods.Get, "score/guide", p, (apiRequest, isSuccess, responseText) => OnScoreGuideRequestFinished(apiRequest, isSuccess, responseText, scoreId));

    }

    /// <summary>
    /// Checks, in this order, that the request succeeded, that the body is not empty, that it
    /// parses to JSON with a non-null data node, and that the error field is 0. Each failure shows
    /// a tip and schedules BackScene after two seconds. A valid response with chords opens
    /// ScorePractice carrying the raw response.
    /// </summary>
    private void OnScoreGuideRequestFinished(APIRequest apiRequest, bool isSuccess, string responseText, string scoreId)
    {
        if (isSuccess)
        {
            if (string.IsNullOrEmpty(responseText))
            {
                Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "请求报错 ");
                Invoke("BackScene", 2.0f);
                return;
            }

            if (PlatformUtil.isEditor()) {
                Debug.Log (responseText);
            }

            JSONNode jsonData = JSON.Parse(responseText);
            if (jsonData == null || jsonData["data"] == null || jsonData["data"].IsNull)
            {
                Debug.Log("ERROR：数据异常！");
                Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "数据异常！");
                Invoke("BackScene", 2.0f);
                return;
            }
            if (jsonData["error"].AsInt != 0)
            {
                Debug.Log("asset_boudle_info：接口报错：" + jsonData["message"] + " " + jsonData["error"]);
                Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "请求报错 ");
                Invoke("BackScene", 2.0f);
                return;
            }

            JSONNode data = jsonData["data"];
            // A missing or empty chords array means there is no guide to show. The target is
            // switched to GameScene and the score is loaded in game mode, so AllResourcesComplete
            // will parse it and open GameScene instead.
            if (data["chords"] == null || data["chords"].AsArray == null || data["chords"].AsArray.Count == 0)
            {
                redirectScene = "GameScene";
                loadScoreResourse(scoreId, true);
                return;
            }
            // The redirect parameters are copied over the route parameters with the indexer, which
            // overwrites existing keys. The raw guide response is then attached as json_data with
            // Add, which throws if a json_data key is already there.
            Dictionary<string, string> routeParams = AISceneManager.Instance.currentParamsDict;
			Dictionary<string,string>.Enumerator iter1 = _redirectParams.GetEnumerator ();
			while(iter1.MoveNext()){
				routeParams[iter1.Current.Key] = iter1.Current.Value;
			}

            routeParams.Add("json_data", responseText);
           
            // This path opens the scene straight away. The guide itself needs no download.
            AISceneManager.Instance.Open(redirectScene, routeParams);
            return;
        }
        // Reached only when the request itself failed. Every other outcome has already returned
        // above.
        Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "请求报错 ");
        Invoke("BackScene", 2.0f);

    }

    /// <summary>
    /// Shows a waiting tip, which the callback hides first, and requests the material by id.
    /// </summary>
    private void loadMaterialResource(string materialId)
	{
        Singleton<Tipsmanager>.Instance.ShowTips(TipType.wait, gameObject, "正在请求资源...");
        string url = "materials/" + materialId;
		APIRequest.Create (string.Empty).Send (HTTPMethods.Get, url, null, (apiRequest, isSuccess, responseText) => OnMaterialRequestFinished(apiRequest, isSuccess, responseText, materialId));
	}

	/// <summary>
	/// On error 0, queues the material's demo video and score file into lesson folder "0" and
	/// passes their final local paths, its name and offset_time to the target through
	/// _redirectParams. A non-zero error shows the error code and message, and a failed request
	/// shows a generic tip; both go back after two seconds.
	/// </summary>
	private void OnMaterialRequestFinished(APIRequest apiRequest, bool isSuccess, string responseText, string materialId)
	{
        Singleton<Tipsmanager>.Instance.HideTips();
        if (isSuccess)
        {
            JSONNode jsonData = JSON.Parse(responseText);
            if(jsonData["error"].AsInt == 0)
            {
                _downloadUrlArr = new List<string>();
                _savePathArr = new List<string>();
                int offsetTime = jsonData["data"]["offset_time"].AsInt;
                string demoUrl = (string)jsonData["data"]["url"];
                string scoreUrl = (string)jsonData["data"]["score"]["url"];
                string scoreName = (string)jsonData["data"]["name"];
                // The demo path is derived with isMp4 true and the score path with false. These
                // are the same paths addDownloadQueue computes for these URLs, so the scene
                // receives the final file names without the .tmp suffix.
                string demoPath = Util.URLtoLessonPath(demoUrl, "0", true);
                string scorePath = Util.URLtoLessonPath(scoreUrl, "0", false);

                // Add throws on a repeated key, so none of these four keys may already be in
                // _redirectParams when this callback runs.
                _redirectParams.Add("offset_time", offsetTime.ToString());
                _redirectParams.Add("scoreName", scoreName);
                _redirectParams.Add("videoFilePath", demoPath);
                _redirectParams.Add("ralvebexFilePath", scorePath);

                // Creates folder "0" before queuing, because addDownloadQueue only checks that a
                // path falls inside the folder and does not create it.
                Util.CreateLessonPath("0");

                // Demo first, score second; downloads run in queue order.
                addDownloadQueue("0", demoUrl, true);
                addDownloadQueue("0", scoreUrl);

                currentDownloadIndex = 0;
                startDownloadFile();
            }
            else
            {
                string msg = string.Format("请求报错 error={0},message={1}", jsonData["error"], jsonData["message"]);
                Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, msg);
                Invoke("BackScene", 2.0f);
            }
        }
        else
        {
            Debug.Log("请求报错 ");
            Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "请求报错 ");
            Invoke("BackScene", 2.0f);
            return;
        }
    }

	private void loadCombineLessonResource(string lessonId,string courseId)
	{
        Singleton<Tipsmanager>.Instance.ShowTips(TipType.wait, gameObject, "正在请求资源...");
		// The ids are joined into the query string as they are, so they must already be valid in a
		// URL.
		string url = "lessons/lesson_info?lesson_id="+ lessonId+ "&course_id="+courseId;
		APIRequest.Create (string.Empty).Send (HTTPMethods.Get, url, null, (apiRequest, isSuccess, responseText) => OnLoadLessCombineRequestFinished(apiRequest, isSuccess, responseText, lessonId));
	}

	/// <summary>
	/// For a combined lesson, fills the shared LessonData with lesson, course and teacher fields.
	/// It then walks each knowledge section: it checks the section id as a folder name, writes the
	/// section's event_data to main.json, and queues its caption, video, practice materials and
	/// event resources into that section's folder. A response that is not a combination queues
	/// nothing, so the download step finishes at once.
	/// </summary>
	private void OnLoadLessCombineRequestFinished(APIRequest apiRequest, bool isSuccess, string responseText, string lessonId)
	{
		Singleton<Tipsmanager>.Instance.HideTips();
		if (isSuccess)
		{
			JSONNode jsonData = JSON.Parse (responseText);
			if(jsonData["error"].AsInt == 0)
			{
				_downloadUrlArr = new List<string> ();
				_savePathArr = new List<string> ();
                // Added before the combination check, so the lesson id reaches the target scene in
                // both cases.
                _redirectParams.Add ("lessonId", lessonId);
                if (jsonData["data"]["is_combination"].AsBool)
                {
                    JSONNode sections = jsonData["data"]["knowledge_set"].AsArray;

                    this.bitLessonName = ((string)jsonData["data"]["name"]);
                    this.bitLessonTips = ((string)jsonData["data"]["transfer_tips"]);
                    Singleton<LessonData>.Instance.lessonId = lessonId;
                    Singleton<LessonData>.Instance.lessonName = (string)jsonData["data"]["name"];
                    Singleton<LessonData>.Instance.order = (int)jsonData["data"]["order"];
                    Singleton<LessonData>.Instance.share_title = (string)jsonData["data"]["share_title"];
                    Singleton<LessonData>.Instance.share_slogan = (string)jsonData["data"]["share_slogan"];
                    Singleton<LessonData>.Instance.sub_share_title = (string)jsonData["data"]["sub_share_title"];
                    Singleton<LessonData>.Instance.cover_url = (string)jsonData["data"]["cover_url"];
                    Singleton<LessonData>.Instance.event_data = (string)jsonData["data"]["event_data"];
                    Singleton<LessonData>.Instance.previous_lesson_id = (string)jsonData["data"]["previous_lesson_id"];
                    Singleton<LessonData>.Instance.next_lesson_id = (string)jsonData["data"]["next_lesson_id"];
                    Singleton<LessonData>.Instance.courseData.courseId = (string)jsonData["data"]["course"]["id"];
                    Singleton<LessonData>.Instance.courseData.courseName = (string)jsonData["data"]["course"]["name"];
                    Singleton<LessonData>.Instance.courseData.bought_counseling_left = jsonData["data"]["course"]["bought_counseling_left"].AsInt;
                    Singleton<LessonData>.Instance.courseData.counseling_package_size = jsonData["data"]["course"]["counseling_package_size"].AsInt;
                    Singleton<LessonData>.Instance.courseData.counseling_package_price = jsonData["data"]["course"]["counseling_package_price"].AsFloat;
                    Singleton<LessonData>.Instance.courseData.bought_comment_left = jsonData["data"]["course"]["bought_comment_left"].AsInt;
                    Singleton<LessonData>.Instance.courseData.comment_package_size = jsonData["data"]["course"]["comment_package_size"].AsInt;
                    Singleton<LessonData>.Instance.courseData.comment_package_price = jsonData["data"]["course"]["comment_package_price"].AsFloat;
                    Singleton<LessonData>.Instance.courseData.teacherUserData.uid = jsonData["data"]["course"]["user"]["id"].AsInt;
                    Singleton<LessonData>.Instance.courseData.teacherUserData.username = (string)jsonData["data"]["course"]["user"]["username"];
                    Singleton<LessonData>.Instance.courseData.teacherUserData.nickname = (string)jsonData["data"]["course"]["user"]["nickname"];
                    Singleton<LessonData>.Instance.courseData.teacherUserData.avatar_url = (string)jsonData["data"]["course"]["user"]["avatar_url"];
                    // Teacher voice URLs are read only when the voice node exists and is not JSON
                    // null. Otherwise the values LessonData already holds stay.
                    if (jsonData["data"]["course"]["user"]["voice"] != null && !jsonData["data"]["course"]["user"]["voice"].IsNull)
                    {
                        Singleton<LessonData>.Instance.courseData.teacherUserData.voiceUrl_A = (string)jsonData["data"]["course"]["user"]["voice"]["voice_a_url"];
                        Singleton<LessonData>.Instance.courseData.teacherUserData.voiceUrl_B = (string)jsonData["data"]["course"]["user"]["voice"]["voice_b_url"];
                        Singleton<LessonData>.Instance.courseData.teacherUserData.voiceUrl_C = (string)jsonData["data"]["course"]["user"]["voice"]["voice_c_url"];
                        Singleton<LessonData>.Instance.courseData.teacherUserData.voiceUrl_D = (string)jsonData["data"]["course"]["user"]["voice"]["voice_d_url"];
                        Singleton<LessonData>.Instance.courseData.teacherUserData.voiceUrl_E = (string)jsonData["data"]["course"]["user"]["voice"]["voice_e_url"];
                        Singleton<LessonData>.Instance.courseData.teacherUserData.voiceUrl_F = (string)jsonData["data"]["course"]["user"]["voice"]["voice_f_url"];
                    }
                    if (sections.Count > 0)
                    {
                        for (int j = 0; j < sections.Count; j++)
                        {
                            string downloadUrlJ = (string)sections[j]["video_url"];
                            string sectionIdJ = (string)sections[j]["id"];
                            // The section id becomes a directory name. An id that is not one plain
                            // name (empty, containing a separator, "." or "..") stops the whole
                            // load before anything is written for that section. Files written and
                            // entries queued for earlier sections remain.
                            if (!IsSinglePathSegment(sectionIdJ))
                            {
                                Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "课件数据异常！");
                                Invoke("BackScene", 2.0f);
                                return;
                            }
                            string event_data = (string)sections[j]["event_data"];
                            string captionJ = (string)sections[j]["caption"];
                            if (!string.IsNullOrEmpty(captionJ))
                            {
                                // The caption is queued before the video, so it is fetched ahead
                                // of that section's video.
                                addDownloadQueue(sectionIdJ, captionJ);
                            }
                            JSONArray materials = sections[j]["practice_materials"].AsArray;
                            Util.CreateLessonPath(sectionIdJ);
                            string path = Util.lessonPath(sectionIdJ) + "main.json";
                            // main.json is written before the video check below, so a section
                            // rejected for a missing video still leaves its main.json on disk.
                            File.WriteAllText(path, event_data);
                            // A missing section video is allowed only when the target is
                            // BITRecorder. Any other target stops the load with a tip.
                            if (string.IsNullOrEmpty(downloadUrlJ) && redirectScene != "BITRecorder")
                            {
                                Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "课件视频都没有！");
                                Invoke("BackScene", 2.0f);
                                return;
                            }
                            addDownloadQueue(sectionIdJ, downloadUrlJ, true);
                            dealLessResource(sectionIdJ, materials);
                            // event_data is parsed again to reach its resources. Each numeric type
                            // selects which fields hold file URLs and whether a file is saved as
                            // video (isMp4 true).
                            if(event_data != null&&event_data!=string.Empty){
                                var jsonNode = JSON.Parse ((string)sections[j]["event_data"]);
                                JSONArray resources = jsonNode["resources"].AsArray;
                                if (resources.Count > 0)
                                {
                                    for (int k = 0; k < resources.Count; k++)
                                    {
                                        int type = resources[k]["type"].AsInt;
                                        // Type 5 carries a list of videos under videoArr, and each
                                        // one is queued as video.
                                        if (type == 5)
                                        {
                                            string[] videoUrlArr = JSONUtil.ConvertStringArr(resources[k]["data"]["videoArr"].AsArray);
                                            if (videoUrlArr != null && videoUrlArr.Length > 0)
                                            {
                                                for (int l = 0; l < videoUrlArr.Length; l++)
                                                {
                                                    addDownloadQueue(sectionIdJ, videoUrlArr[l], true);
                                                }
                                            }
                                        }
                                        else if (type == 8)
                                        {
                                            // Types 8, 7 and 16 queue the same four fields: the
                                            // score file, the original and accompaniment audio as
                                            // plain files, and videoUrl as video.
                                            if (resources[k]["data"]["ralvebexName"] != null)
                                            {
                                                addDownloadQueue(sectionIdJ, (string)resources[k]["data"]["ralvebexName"]);
                                            }
                                            if (resources[k]["data"]["original_url"] != null)
                                            {
                                                addDownloadQueue(sectionIdJ, (string)resources[k]["data"]["original_url"]);
                                            }
                                            if (resources[k]["data"]["accompaniment_url"] != null){
                                                addDownloadQueue(sectionIdJ, (string)resources[k]["data"]["accompaniment_url"]);
                                            }
                                            if (resources[k]["data"]["videoUrl"] != null)
                                            {
                                                addDownloadQueue(sectionIdJ, (string)resources[k]["data"]["videoUrl"],true);
                                            }
                                        }
                                        else if (type == 7||type == 16)
                                        {
                                            if (resources[k]["data"]["ralvebexName"] != null)
                                            {
                                                addDownloadQueue(sectionIdJ, (string)resources[k]["data"]["ralvebexName"]);
                                            }
                                            if (resources[k]["data"]["original_url"] != null)
                                            {
                                                addDownloadQueue(sectionIdJ, (string)resources[k]["data"]["original_url"]);
                                            }
                                            if (resources[k]["data"]["accompaniment_url"] != null)
                                            {
                                                addDownloadQueue(sectionIdJ, (string)resources[k]["data"]["accompaniment_url"]);
                                            }
                                            if (resources[k]["data"]["videoUrl"] != null)
                                            {
                                                addDownloadQueue(sectionIdJ, (string)resources[k]["data"]["videoUrl"], true);
                                            }
                                        }
                                        else if (type == 6)
                                        {
                                            // Type 6 queues the same three non-video fields as
                                            // types 8, 7 and 16, but no video.
                                            if (resources[k]["data"]["ralvebexName"] != null)
                                            {
                                                addDownloadQueue(sectionIdJ, (string)resources[k]["data"]["ralvebexName"]);
                                            }
                                            if (resources[k]["data"]["original_url"] != null)
                                            {
                                                addDownloadQueue(sectionIdJ, (string)resources[k]["data"]["original_url"]);
                                            }
                                            if (resources[k]["data"]["accompaniment_url"] != null)
                                            {
                                                addDownloadQueue(sectionIdJ, (string)resources[k]["data"]["accompaniment_url"]);
                                            }
                                        }
                                        else if (type == 1)
                                        {
                                            // Type 1 queues its url as a plain file, while type 3
                                            // below queues its url as video.
                                            if (resources[k]["data"]["url"] != null)
                                            {
                                                addDownloadQueue(sectionIdJ, (string)resources[k]["data"]["url"]);
                                            }
                                        }
                                        else if (type == 3)
                                        {
                                            if (resources[k]["data"]["url"] != null)
                                            {
                                                addDownloadQueue(sectionIdJ, (string)resources[k]["data"]["url"],true);
                                            }
                                        }
                                        else if (type == 15)
                                        {
                                            // Type 15 stores a whole JSON document as a string in
                                            // data.url, so it is parsed a second time before its
                                            // fields are read.
                                            JSONNode choiceContent = JSON.Parse((string)resources[k]["data"]["url"]);
                                            if (choiceContent["has_ralvebex"].AsBool)
                                            {
                                                addDownloadQueue(sectionIdJ, (string)choiceContent["url"]);
                                            }
                                            if (!string.IsNullOrEmpty((string)choiceContent["tip_audio_url"]))
                                            {
                                                addDownloadQueue(sectionIdJ, (string)choiceContent["tip_audio_url"]);
                                            }
                                            JSONArray questions = choiceContent["question"].AsArray;
                                            for (int m = 0; m < questions.Count; m++)
                                            {
                                                JSONNode question = questions[m];
                                                // Questions marked from_ralvebex are skipped and
                                                // queue nothing.
                                                if (question["from_ralvebex"]==true)
                                                {
                                                    continue;
                                                }
                                                // question_type 2 or 3 is queued as a plain file and
                                                // 6 as video. answer_type below follows the same
                                                // mapping for the url of every option in item.
                                                if (question["question_type"].AsInt == 2 || question["question_type"].AsInt == 3)
                                                {
                                                    addDownloadQueue(sectionIdJ, (string)question["url"]);
                                                } else if(question["question_type"].AsInt == 6){
                                                    addDownloadQueue (sectionIdJ, (string)question ["url"], true);
                                                }
                                                if (question["answer_type"].AsInt == 2 || question["answer_type"].AsInt == 3)
                                                {
                                                    JSONNode options = question["item"].AsArray;
                                                    for (int n = 0; n < options.Count; n++)
                                                    {
                                                        addDownloadQueue(sectionIdJ, (string)options[n]["url"]);
                                                    }
                                                }else if(question["answer_type"].AsInt == 6){
                                                    JSONNode options = question["item"].AsArray;
                                                    for (int n = 0; n < options.Count; n++)
                                                    {
                                                        addDownloadQueue(sectionIdJ, (string)options[n]["url"],true);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
                // Reached for both combined and non-combined responses. With an empty queue,
                // startDownloadFile goes straight to AllResourcesComplete.
                currentDownloadIndex = 0;
                startDownloadFile();
            }
            else
            {
                // On every failure path in this callback the shared lessonId is emptied before
                // going back.
                Singleton<LessonData>.Instance.lessonId = string.Empty;

                string msg = string.Format("请求报错 error={0},message={1}", jsonData["error"], jsonData["message"]);
                Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, msg);
                Invoke("BackScene", 2.0f);
            }
        }
        else
        {
            Singleton<LessonData>.Instance.lessonId = string.Empty;

            Debug.Log("请求报错 ");
            Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "请求报错: "+responseText);
            Invoke("BackScene", 2.0f);
        }
    }



    private void loadLessonResource(string lessonId)
	{
        Singleton<Tipsmanager>.Instance.ShowTips(TipType.wait, gameObject, "正在请求资源...");
        // Asks for the lesson with include_children=true. The id is appended as it is.
        string url = "lessons/" + lessonId+ "?include_children=true";
		APIRequest.Create (string.Empty).Send (HTTPMethods.Get, url, null, (apiRequest, isSuccess, responseText) => OnLoadLessRequestFinished(apiRequest, isSuccess, responseText, lessonId));
	}
	
	/// <summary>
	/// Handles a single lesson. It fills LessonData with lesson, course and teacher fields, saves
	/// event_data as main.json in the lesson folder, and queues the main video, the caption and the
	/// materials there, in that order. mainVideoPath and eventJSON reach the target through
	/// _redirectParams.
	/// </summary>
	private void OnLoadLessRequestFinished(APIRequest apiRequest, bool isSuccess, string responseText, string lessonId)
	{
        Singleton<Tipsmanager>.Instance.HideTips();
        if (isSuccess)
        {
            JSONNode jsonData = JSON.Parse(responseText);
            if(jsonData["error"].AsInt == 0)
            {
                string downloadUrl = (string)jsonData["data"]["video_url"];
                string caption = (string)jsonData["data"]["caption"];
                // This is the final path, without .tmp, and matches what addDownloadQueue returns
                // for the same URL. It is stored before the file exists.
                string demoPath = Util.URLtoLessonPath(downloadUrl, lessonId, true);
                string event_data = (string)jsonData["data"]["event_data"];

                _redirectParams.Add("mainVideoPath", demoPath);
                _redirectParams.Add("eventJSON", event_data);

                this.bitLessonName = ((string)jsonData["data"]["name"]);

                Singleton<LessonData>.Instance.lessonId = lessonId;
                Singleton<LessonData>.Instance.lessonName = (string)jsonData["data"]["name"];
                Singleton<LessonData>.Instance.video_url = demoPath;
                Singleton<LessonData>.Instance.order = (int)jsonData["data"]["order"];
                Singleton<LessonData>.Instance.share_title = (string)jsonData["data"]["share_title"];
                Singleton<LessonData>.Instance.share_slogan = (string)jsonData["data"]["share_slogan"];
                Singleton<LessonData>.Instance.sub_share_title = (string)jsonData["data"]["sub_share_title"];
                Singleton<LessonData>.Instance.cover_url = (string)jsonData["data"]["cover_url"];
                Singleton<LessonData>.Instance.event_data = (string)jsonData["data"]["event_data"];
                Singleton<LessonData>.Instance.previous_lesson_id = (string)jsonData["data"]["previous_lesson_id"];
                Singleton<LessonData>.Instance.next_lesson_id = (string)jsonData["data"]["next_lesson_id"];
                Singleton<LessonData>.Instance.courseData.courseId = (string)jsonData["data"]["course"]["id"];
                Singleton<LessonData>.Instance.courseData.courseName = (string)jsonData["data"]["course"]["name"];
                Singleton<LessonData>.Instance.courseData.bought_counseling_left = jsonData["data"]["course"]["bought_counseling_left"].AsInt;
                Singleton<LessonData>.Instance.courseData.counseling_package_size = jsonData["data"]["course"]["counseling_package_size"].AsInt;
                Singleton<LessonData>.Instance.courseData.counseling_package_price = jsonData["data"]["course"]["counseling_package_price"].AsFloat;
                Singleton<LessonData>.Instance.courseData.bought_comment_left = jsonData["data"]["course"]["bought_comment_left"].AsInt;
                Singleton<LessonData>.Instance.courseData.comment_package_size = jsonData["data"]["course"]["comment_package_size"].AsInt;
                Singleton<LessonData>.Instance.courseData.comment_package_price = jsonData["data"]["course"]["comment_package_price"].AsFloat;
                Singleton<LessonData>.Instance.courseData.teacherUserData.uid = jsonData["data"]["course"]["user"]["id"].AsInt;
                Singleton<LessonData>.Instance.courseData.teacherUserData.username = (string)jsonData["data"]["course"]["user"]["username"];
                Singleton<LessonData>.Instance.courseData.teacherUserData.nickname = (string)jsonData["data"]["course"]["user"]["nickname"];
                Singleton<LessonData>.Instance.courseData.teacherUserData.avatar_url = (string)jsonData["data"]["course"]["user"]["avatar_url"];
                if (jsonData["data"]["course"]["user"]["voice"] != null && !jsonData["data"]["course"]["user"]["voice"].IsNull)
                {
                    Singleton<LessonData>.Instance.courseData.teacherUserData.voiceUrl_A = (string)jsonData["data"]["course"]["user"]["voice"]["voice_a_url"];
                    Singleton<LessonData>.Instance.courseData.teacherUserData.voiceUrl_B = (string)jsonData["data"]["course"]["user"]["voice"]["voice_b_url"];
                    Singleton<LessonData>.Instance.courseData.teacherUserData.voiceUrl_C = (string)jsonData["data"]["course"]["user"]["voice"]["voice_c_url"];
                    Singleton<LessonData>.Instance.courseData.teacherUserData.voiceUrl_D = (string)jsonData["data"]["course"]["user"]["voice"]["voice_d_url"];
                    Singleton<LessonData>.Instance.courseData.teacherUserData.voiceUrl_E = (string)jsonData["data"]["course"]["user"]["voice"]["voice_e_url"];
                    Singleton<LessonData>.Instance.courseData.teacherUserData.voiceUrl_F = (string)jsonData["data"]["course"]["user"]["voice"]["voice_f_url"];
                }
                _downloadUrlArr = new List<string>();
                _savePathArr = new List<string>();

                // The id is checked as a folder name only after LessonData has been filled, so
                // this failure path empties LessonData.lessonId again.
                if (!IsSinglePathSegment(lessonId))
                {
                    Singleton<LessonData>.Instance.lessonId = string.Empty;
                    Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "课件数据异常！");
                    Invoke("BackScene", 2.0f);
                    return;
                }
                Util.CreateLessonPath(lessonId);
                string path = Util.lessonPath(lessonId) + "main.json";
                File.WriteAllText(path, event_data);
                // As with combined lessons, a missing main video is allowed only for BITRecorder,
                // and main.json has already been written by then.
                if (string.IsNullOrEmpty (downloadUrl)&&redirectScene != "BITRecorder") {
					Singleton<Tipsmanager>.Instance.ShowTips (TipType.none, gameObject, "课件视频都没有！");
					Invoke ("BackScene", 2.0f);
					return;
				}
                addDownloadQueue(lessonId, downloadUrl, true);

                if (!string.IsNullOrEmpty(caption))
                {
                    addDownloadQueue(lessonId, caption);
                }
                // Materials are queued after the video and caption, so they download last.
                JSONArray materials = jsonData["data"]["materials"].AsArray;
                dealLessResource(lessonId, materials);

                currentDownloadIndex = 0;
                startDownloadFile();
            }
            else
            {
                Singleton<LessonData>.Instance.lessonId = string.Empty;

                string msg = string.Format("请求报错 error={0},message={1}", jsonData["error"], jsonData["message"]);
                Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, msg);
                Invoke("BackScene", 2.0f);
            }
        }
        else
        {
            Singleton<LessonData>.Instance.lessonId = string.Empty;

            Debug.Log("请求报错 ");
            Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "请求报错: "+responseText);
            Invoke("BackScene", 2.0f);
        }
    }

    private void loadScoreResourse(string scoreId,bool isGame = false)
    {

        // Clears PlayData before the request. The callback then fills it again for the new score.
        Singleton<PlayData>.Instance.clearAll ();


        Singleton<Tipsmanager>.Instance.ShowTips(TipType.wait, gameObject, "正在请求资源...");
		string url = "score/" + scoreId;

		// This request, unlike the others, uses POST and passes its own base address to
		// APIRequest.Create. isGame travels to the callback through the lambda.
		APIRequest.Create ("http://api.score-service.example/v1/").Send (HTTPMethods.Post, url, null, (apiRequest, isSuccess, responseText) => OnLoadScoreRequestFinished(apiRequest, isSuccess, responseText, scoreId, isGame));
	}

	/// <summary>
	/// Success is signalled by errcode 0 in this response. The score file goes to the ralvebex
	/// folder and the audio files to the audio folder under persistentDataPath, and their local
	/// paths are stored in StavePracticeData. ResultData and PlayData receive the score's name,
	/// singer, thumbnail, difficulty, tempo and beats.
	/// </summary>
	private void OnLoadScoreRequestFinished(APIRequest apiRequest, bool isSuccess, string responseText, string scoreId, bool isGame)
	{
		Singleton<Tipsmanager>.Instance.HideTips();
		if (isSuccess)
		{
			JSONNode jsonData = JSON.Parse (responseText);
			if(jsonData["errcode"].AsInt == 0)
			{
				string ralvebexUrl = (string)jsonData["data"]["score"]["bgtsrc"];
                string original_url = (string)jsonData["data"]["score"]["original_url"];
                string accompaniment_url = (string)jsonData["data"]["score"]["accompaniment_url"];

                _downloadUrlArr = new List<string>();
				_savePathArr = new List<string>();

                // PlayData keeps the remote score URL. It is assigned before the next line
                // replaces ralvebexUrl with its local save path.
                Singleton<PlayData>.Instance.ralvebex_src = ralvebexUrl;

                ralvebexUrl = addDownloadRalvebex(ralvebexUrl);
				// Empty here means either that there is no score URL or that its file name would
				// land outside the folder. Both stop the load, because the score file is required.
				if(string.IsNullOrEmpty(ralvebexUrl)){
					Singleton<Tipsmanager>.Instance.ShowTips (TipType.none, gameObject, "bgt链接是空的！");
					Invoke ("BackScene", 2.0f);
					return;
				}
                // An empty audio URL is stored as an empty string and queues nothing. A non-empty
                // one is replaced by its local path, or by an empty string if its name would
                // escape the audio folder.
                if (string.IsNullOrEmpty(original_url))
                {
                    original_url = string.Empty;
                }
                else
                {
                    original_url = addDownloadAudio(original_url);
                }
                if (string.IsNullOrEmpty(accompaniment_url))
                {
                    accompaniment_url = string.Empty;
                }
                else
                {
                    accompaniment_url = addDownloadAudio(accompaniment_url);
                }
                Singleton<ResultData>.Instance.scoreId = scoreId;
				Singleton<ResultData>.Instance.staveName = (string)jsonData["data"]["score"]["name"];
				Singleton<ResultData>.Instance.singer = (string)jsonData["data"]["score"]["singer"];
				Singleton<ResultData>.Instance.thumb = (string)jsonData["data"]["score"]["thumb"];

				Singleton<StavePracticeData>.Instance.jsonNode = jsonData["data"]["score"];
				Singleton<StavePracticeData>.Instance.scoreId = scoreId;
				Singleton<StavePracticeData>.Instance.scoreName = (string)jsonData["data"]["score"]["name"];
				Singleton<StavePracticeData>.Instance.diff = jsonData["data"]["score"]["diff"].AsInt;
				Singleton<StavePracticeData>.Instance.ralvebex_url = ralvebexUrl;
                Singleton<StavePracticeData>.Instance.mp3_url1 = original_url;
                Singleton<StavePracticeData>.Instance.mp3_url2 = accompaniment_url;
                Singleton<StavePracticeData>.Instance.video_url = string.Empty;
				Singleton<StavePracticeData>.Instance.cover_url = (string)jsonData["data"]["score"]["thumb"];

                // type 2 marks the game route and 1 the practice route. instrument is fixed to 0.
                Singleton<PlayData>.Instance.type = isGame ? 2 : 1;
                Singleton<PlayData>.Instance.id = scoreId;
                Singleton<PlayData>.Instance.title = (string)jsonData["data"]["score"]["name"];
                Singleton<PlayData>.Instance.diff = Singleton<StavePracticeData>.Instance.diff;
                Singleton<PlayData>.Instance.tempo = jsonData["data"]["score"]["song"]["tempo"].AsInt;
                // For GameScene this beats value is overwritten in AllResourcesComplete with the
                // count from the parsed score.
                Singleton<PlayData>.Instance.beats_count = jsonData["data"]["score"]["song"]["beats"].AsInt;
                Singleton<PlayData>.Instance.instrument = 0;

				currentDownloadIndex = 0;
				startDownloadFile();
			}
			else
            {
				Singleton<LessonData>.Instance.lessonId = string.Empty;
				string msg = string.Format("请求报错 error={0},message={1}", jsonData["error"], jsonData["message"]);
				Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, msg);
				Invoke("BackScene", 2.0f);
			}
        }
        else
        {
            Singleton<LessonData>.Instance.lessonId = string.Empty;

			Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "请求报错 ");
			Invoke("BackScene", 2.0f);
            return;
        }
    }

	/// <summary>
	/// Needs no request. It downloads the score, two audio files and the video whose URLs
	/// StavePracticeData already holds into the lesson folder, and replaces each URL with its final
	/// local path. A field that is empty, or whose name would fall outside the folder, becomes an
	/// empty string.
	/// </summary>
	private void loadPracticeResource(string lessonId)
	{
		_downloadUrlArr = new List<string>();
		_savePathArr = new List<string>();

		string path = Util.lessonPath(lessonId);
		// The folder is created here because addDownloadQueue only checks that paths fall inside
		// it.
		if (!Directory.Exists(path))
		{
			Directory.CreateDirectory(path);
		}

		Singleton<StavePracticeData>.Instance.ralvebex_url = addDownloadQueue(lessonId, Singleton<StavePracticeData>.Instance.ralvebex_url);
	    Singleton<StavePracticeData>.Instance.mp3_url1 = addDownloadQueue(lessonId, Singleton<StavePracticeData>.Instance.mp3_url1);
        Singleton<StavePracticeData>.Instance.mp3_url2 = addDownloadQueue(lessonId, Singleton<StavePracticeData>.Instance.mp3_url2);
        Singleton<StavePracticeData>.Instance.video_url = addDownloadQueue(lessonId, Singleton<StavePracticeData>.Instance.video_url, true);

        currentDownloadIndex = 0;
		startDownloadFile();
	}

	/// <summary>
	/// Maps each material's type string to the fields that hold file URLs. tuner queues every video
	/// in video_arr; score queues its file and two audio tracks; image queues one file; video
	/// queues one video; demo queues a video plus its score's three files; choice_group queues
	/// question and option files for types 2 and 3 only. Unknown types are ignored, and empty URLs
	/// are dropped by addDownloadQueue.
	/// </summary>
	private void dealLessResource(string lessonId,JSONArray jsonArray){
		int length = jsonArray.Count;
		for (int i = 0; i < length; i++) {
			string type = (string)jsonArray[i]["type"];
			if (type == "tuner") {
				string[] videoUrlArr = JSONUtil.ConvertStringArr(jsonArray[i]["video_arr"].AsArray);
				if (videoUrlArr != null && videoUrlArr.Length > 0)
				{
					for (int j = 0; j < videoUrlArr.Length; j++)
					{
						addDownloadQueue(lessonId, videoUrlArr[j], true);
					}
				}
			} else if (type == "score") {
				addDownloadQueue (lessonId, (string)jsonArray[i]["url"]);
				addDownloadQueue (lessonId, (string)jsonArray [i] ["original_url"]);
				addDownloadQueue (lessonId, (string)jsonArray [i] ["accompaniment_url"]);
			} else if (type == "image") {
				addDownloadQueue (lessonId, (string)jsonArray[i]["url"]);
			} else if (type == "video") {
				addDownloadQueue (lessonId, (string)jsonArray [i] ["url"],true);
			} else if (type == "demo") {
                addDownloadQueue(lessonId, (string)jsonArray[i]["url"],true);
                addDownloadQueue(lessonId, (string)jsonArray[i]["score"]["url"]);
                addDownloadQueue(lessonId, (string)jsonArray[i]["score"]["original_url"]);
                addDownloadQueue(lessonId, (string)jsonArray[i]["score"]["accompaniment_url"]);
            } else if (type == "choice_group") {
				var content = jsonArray [i];
                // The group's own url is queued only when has_ralvebex is true, and tip_audio_url
                // only when it is not empty.
                if (content["has_ralvebex"].AsBool)
                {
                    addDownloadQueue(lessonId, (string)content["url"]);
                }
                if (!string.IsNullOrEmpty((string)content["tip_audio_url"]))
                {
                    addDownloadQueue(lessonId, (string)content["tip_audio_url"]);
                }
                JSONArray questions = content["question"].AsArray;
                for (int k = 0; k < questions.Count; k++)
                {
                    var question = questions[k];
                    if (question["from_ralvebex"].AsBool)
                    {
                        continue;
                    }
                    if (question["question_type"].AsInt == 2 || question["question_type"].AsInt == 3)
                    {
                        addDownloadQueue(lessonId, (string)question["url"]);
                    }
                    if (question["answer_type"].AsInt == 2 || question["answer_type"].AsInt == 3)
                    {
                        JSONNode options = question["item"].AsArray;
                        for (int n = 0; n < options.Count; n++)
                        {
                            addDownloadQueue(lessonId, (string)options[n]["url"]);
                        }
                    }
                }
			}
		}
	}

	/// <summary>
	/// Queues a score file into persistentDataPath/ralvebex/, named after the last part of its URL,
	/// and returns that path. Unlike addDownloadQueue it adds no .tmp suffix, so the file is
	/// written straight to its final name. An empty URL, or a name that resolves outside the
	/// folder, returns an empty string and queues nothing.
	/// </summary>
	private string addDownloadRalvebex(string downloadUrl)
	{
		if(string.IsNullOrEmpty(downloadUrl)){
			return string.Empty;
		}
		string tempDir = Application.persistentDataPath + "/ralvebex/";
		if (!Directory.Exists(tempDir))
		{
			Directory.CreateDirectory(tempDir);
		}
		//获取文件名
		string savePath = tempDir + Util.getLastPath (downloadUrl);
		// For example, if the last part of the URL were "../x", the full path would resolve to
		// persistentDataPath/x, which fails this check.
		if (!IsInsideFolder(savePath, tempDir))
		{
			return string.Empty;
		}
		_downloadUrlArr.Add(downloadUrl);
		_savePathArr.Add(savePath);
        Debug.Log("downloadUrl:" + downloadUrl);
        // The count is refreshed after every append, so it equals the queue length once queuing
        // ends.
        needDownloadFileCount = _downloadUrlArr.Count;
		return savePath;
	}

	/// <summary>
	/// Same as addDownloadRalvebex, but saves into persistentDataPath/audio/ and is used for the
	/// original and accompaniment tracks of a score.
	/// </summary>
	private string addDownloadAudio(string downloadUrl)
	{
		if(string.IsNullOrEmpty(downloadUrl)){
			return string.Empty;
		}
		string tempDir = Application.persistentDataPath + "/audio/";
		if (!Directory.Exists(tempDir))
		{
			Directory.CreateDirectory(tempDir);
		}
		//获取文件名
		string savePath = tempDir + Util.getLastPath (downloadUrl);
		if (!IsInsideFolder(savePath, tempDir))
		{
			return string.Empty;
		}
		_downloadUrlArr.Add(downloadUrl);
		_savePathArr.Add(savePath);
        Debug.Log("downloadUrl:" + downloadUrl);
        needDownloadFileCount = _downloadUrlArr.Count;
		return savePath;
    }

    /// <summary>
    /// Queues a file for a lesson folder. The save path is the result of Util.URLtoLessonPath plus
    /// ".tmp", while the return value is the path without it, where the file sits after
    /// onDownloadCompleteCallback renames it. For example, a computed path P is downloaded to P.tmp
    /// and P is returned. An empty URL, or a path outside Util.lessonPath(lessonId), returns an
    /// empty string and queues nothing.
    /// </summary>
    private string addDownloadQueue(string lessonId, string downloadUrl, bool isMp4 = false)
    {
		if(string.IsNullOrEmpty(downloadUrl)){
			return string.Empty;
		}
        //获取文件名
        string savePath = Util.URLtoLessonPath(downloadUrl, lessonId, isMp4);
        if (!IsInsideFolder(savePath, Util.lessonPath(lessonId)))
        {
            return string.Empty;
        }
        _downloadUrlArr.Add(downloadUrl);
        _savePathArr.Add(savePath+".tmp");
        Debug.Log("downloadUrl:" + downloadUrl);
        needDownloadFileCount = _downloadUrlArr.Count;
        return savePath;
    }

    /// <summary>
    /// True only for a non-empty name that has no directory part and is not "." or "..". Examples:
    /// "42" passes; "a/b" fails because Path.GetFileName returns "b"; ".." fails by the explicit
    /// check.
    /// </summary>
    private static bool IsSinglePathSegment(string name)
    {
        return !string.IsNullOrEmpty(name) && name == Path.GetFileName(name) && name != "." && name != "..";
    }

    /// <summary>
    /// Resolves both paths to absolute form and checks that the path begins with the folder
    /// followed by one separator. The added separator keeps a sibling with a longer name from
    /// matching: for folder /d/12, the path /d/123/f does not begin with /d/12/. The comparison is
    /// ordinal, so letter case must match.
    /// </summary>
    private static bool IsInsideFolder(string path, string folder)
    {
        try
        {
            // Trailing separators are trimmed before exactly one is added, so "/d/12" and "/d/12/"
            // give the same prefix.
            string baseDir = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(baseDir, System.StringComparison.Ordinal);
        }
        catch (System.ArgumentException)
        {
            return false;
        }
    }


    /// <summary>
    /// Starts the download at currentDownloadIndex. The next one is started only from
    /// onDownloadCompleteCallback, so files arrive one at a time in queue order. An empty queue
    /// skips straight to AllResourcesComplete.
    /// </summary>
    private void startDownloadFile()
    {
        if (_downloadUrlArr.Count == 0) {
            AllResourcesComplete ();
			return;
		}

        string downloadUrl = _downloadUrlArr[currentDownloadIndex];
		string savePath = _savePathArr[currentDownloadIndex];

		// Shows a one-based position: with three files queued, the first shows (1/3).
		loadingText.text = string.Format ("正在加载资源({0}/{1})...", currentDownloadIndex + 1, needDownloadFileCount);

        APIRequest.Create(string.Empty).DownloadFile(downloadUrl, savePath, onDownloadProgressCallback, onDownloadCompleteCallback);
    }

    /// <summary>
    /// progress is a fraction from 0 to 1. The N0 format rounds the percentage, so 0.456 shows as
    /// 46%. AllResourcesComplete calls this with a null request and 1.0 to show a full bar, so the
    /// request argument must not be used here.
    /// </summary>
    private void onDownloadProgressCallback(APIRequest apiRequest, float progress)
    {
        progressLineImage.fillAmount = progress;
        progressText.text = string.Format("{0:N0}%", progress*100.0f);
    }

    /// <summary>
    /// On success, advances the index, renames a .tmp file to its final name, then either finishes
    /// or starts the next download. On failure it sends an analytics event with the user id, status
    /// code and URL, shows the code and goes back after two seconds, and the rest of the queue is
    /// not fetched.
    /// </summary>
    private void onDownloadCompleteCallback(APIRequest apiRequest, bool isSuccess, int code, string savePath)
    {
        Debug.Log("onDownloadCompleteCallback " + isSuccess);
        if (isSuccess)
        {
            // Incremented first, so the comparisons below count completed files: after the third
            // of three, the index is 3 and equals the count.
            currentDownloadIndex++;
			if(savePath.EndsWith(".tmp")){
				// Drops the four-character ".tmp" suffix. An existing file at the final name is
				// deleted first, because File.Move fails when the destination exists. If the .tmp
				// file is missing, nothing is renamed. Score and audio files carry no suffix and
				// skip this step.
				string newPath = savePath.Substring (0, savePath.Length - 4);
				if (File.Exists(savePath)) {
					if (File.Exists (newPath)) {
							File.Delete (newPath);
					}
					File.Move (savePath, newPath);
				}
			}
            // The int index is compared with the float count. Equal means the queue is done; a
            // smaller index starts the next file.
            if (currentDownloadIndex == needDownloadFileCount)
            {
                AllResourcesComplete();
            }
            else if (currentDownloadIndex < needDownloadFileCount)
            {
                startDownloadFile();
            }
        }
        else
        {
            string sb = string.Format("下载失败-{0}-{1}",code,apiRequest.url);
            Analytics.Event("error-601", Singleton<UserHelper>.Instance.UID + " - " + sb);
            Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "文件下载失败：" + code);
			Invoke ("BackScene", 2.0f);
        }

    }

    /// <summary>
    /// Runs once the queue is done or was empty. For GameScene it parses the downloaded score with
    /// fixed render sizes, hands the result and the two audio paths to MusicData, and stores
    /// measure, beat and time totals in PlayData. It then copies _redirectParams over the route
    /// parameters, adds transferTips when set, records the lesson folder size for BITPlayer, and
    /// opens the target scene.
    /// </summary>
    private void AllResourcesComplete()
    {
        Debug.Log("AllResourcesComplete");
        onDownloadProgressCallback(null, 1.0f);
        if (redirectScene == "GameScene")
	    {
            // Holds the local save path stored by OnLoadScoreRequestFinished, not the remote URL,
            // which PlayData keeps instead.
            string ralvebex_url = Singleton<StavePracticeData>.Instance.ralvebex_url;
		    string[] audiosUrls = new string[] { Singleton<StavePracticeData>.Instance.mp3_url1, Singleton<StavePracticeData>.Instance.mp3_url2 };
            RALVEBEXParse.RenderInfor render;
            render = new RALVEBEXParse.RenderInfor();
            render.baseNoteWidth = 60f;
            render.spaceHeight = 32f;
            RALVEBEXParse.MusicScoreRender data = RALVEBEXParse.RALVEBEXParse.parse(ralvebex_url, 1, render, 0, 1);
            MusicData.Instance.SetData(data, audiosUrls, RALVEBEXParse.RALVEBEXParse.currentMSRenderPtr());
            Singleton<PlayData>.Instance.measures_count = data.measureRenderLength;
            // The beat count comes from the first track's render data and replaces the value read
            // from the score response. This line needs at least one track in the parsed score.
            Singleton<PlayData>.Instance.beats_count = data.trackRenderArr[0].beatRenderLength;
            // totalTime is cast to int, which drops any fractional part.
            Singleton<PlayData>.Instance.total_time = (int)data.totalTime;
            
        } 

        Dictionary<string, string> routeParams = AISceneManager.Instance.currentParamsDict;
		Dictionary<string,string>.Enumerator iter1 = _redirectParams.GetEnumerator ();
		while(iter1.MoveNext()){
			// The indexer overwrites keys that already exist in the route parameters, so values
			// gathered from responses win over incoming ones.
			routeParams[iter1.Current.Key] = iter1.Current.Value;
		}
		if(!string.IsNullOrEmpty(bitLessonTips)){
			routeParams["transferTips"] = bitLessonTips;
		}
		// The folder size is measured after the downloads finish. Only a positive size is
		// recorded, so an empty folder leaves no entry.
		if("BITPlayer".Equals(redirectScene)){
			string lessonDir = Util.lessonPath(bitLessonId);
			long dataSize = UtilTools.getDirectorySize(lessonDir);
			if(dataSize > 0){
				LessonDownloadManager.Instance.addLessonDownLoadData(bitLessonId,bitLessonName,dataSize);
			}
		}

        AISceneManager.Instance.Open(redirectScene, routeParams);
    }

    /// <summary>
    /// Called by name through Invoke after each failure tip, so renaming it means updating every
    /// Invoke string that refers to it.
    /// </summary>
    private void BackScene()
    {
        AISceneManager.Instance.BackScene();
    }
}
