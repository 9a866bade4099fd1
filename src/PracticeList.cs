/*
 * Builds a scrollable list of one course's practice materials. OnEnable takes courseId from the
 * current router parameters, Start requests that course's materials, and a response with error 0
 * fills materialsArray and clones one hidden template cell per material into the scroll content. A
 * click finds the material again through the cell's name and, by its type, either fills the shared
 * StavePracticeData singleton and opens the practice page or parses chord data and opens chord
 * practice.
 */
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;
using BestHTTP;

public class PracticeList : MonoBehaviour {
	public GameObject cellTemplate;
	public GameObject scrollGameobject;

    JSONArray materialsArray;

    string courseId;

	void Awake(){
		// The template stays hidden so that only its clones show; processData activates each
		// clone.
		cellTemplate.SetActive (false);
	}

    void OnEnable()
    {
        if (UnityURLRouter.Exists())
        {
            var urlParam = UnityURLRouter.CurrentRouter().GetCurrentParams();
            if (urlParam.ContainsKey("courseId"))
            {
                // Without a router or a courseId parameter, courseId stays null and the request
                // path ends right after "all_materials/", since concatenating null adds nothing.
                courseId = UnityURLRouter.CurrentRouter().GetCurrentParams("courseId");
            }
        }
    }

	void Start () {
        getData();
    }

    /// <summary>
    /// 获取数据
    /// </summary>
    private void getData()
    {
       
        Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, this.gameObject, "加载中...");

        string url = "courses/all_materials/" + courseId;
        //发送请求
		APIRequest.Create("http://api.app.example:2525/v3/").Send(HTTPMethods.Get, url, null, delegate (APIRequest apiRequest, bool isSuccess, string responseText)
        {
            // The loading tip is hidden before success is checked, so it clears on failure too; a
            // failed request or a nonzero error leaves the list empty.
            Singleton<Tipsmanager>.Instance.HideTips();
            if (isSuccess)
            {
                JSONNode node = JSON.Parse(responseText);
                if (node["error"].AsInt == 0)
                {
                    materialsArray = node["data"]["materials"].AsArray;
                    processData();
                }
            }
        }, null);
    }
      
	
	void processData()
	{
        int len = materialsArray.Count;
        for (int i =0; i < len; i++)
        {
            // The cell's name holds its index into materialsArray; onCelllick parses it back, so a
            // renamed cell breaks the lookup.
            string cellID = i.ToString();

            GameObject cell = cellTemplate.clone(); 

			cell.name = cellID;

            PracticeCellItem item = cell.GetComponent<PracticeCellItem>();

            item.titleText.text = (i + 1).ToString() + ". " + (string)materialsArray[i]["name"];

            cell.SetActive(true);

			cell.setScale(1f);

			cell.setParent(scrollGameobject);

			ClickListener.Get(cell).onClick = onCelllick;
        }

        GridLayoutGroup grid = scrollGameobject.GetComponent<GridLayoutGroup>();
        // Each cell counts as its own row: 10 cells 100 high with 20 spacing give a content height
        // of (100 + 20) × 10 = 1200.
        scrollGameobject.setContentSizeY((grid.cellSize.y + grid.spacing.y) * len);
    }

    void onCelllick(GameObject obj)
    {
        int index = int.Parse(obj.name);

        JSONObject item = materialsArray[index].AsObject;

        Debug.Log(index + " : " + (string)item["name"]);

        string type = item["type"];
        string id = item["id"];
        string lessonId = item["lesson_id"];

        // Materials of any type other than demo or chord_group only produce the log line above.
        if (type == "demo")
        {
            Singleton<StavePracticeData>.Instance.jsonNode = item["score"];
            Singleton<StavePracticeData>.Instance.scoreId = id;


            Singleton<StavePracticeData>.Instance.scoreName = item["score"]["name"];
            Singleton<StavePracticeData>.Instance.diff = item["score"]["diff"].AsInt;
            Singleton<StavePracticeData>.Instance.ralvebex_url = item["score"]["url"];
            Singleton<StavePracticeData>.Instance.mp3_url1 = item["score"]["original_url"];
            Singleton<StavePracticeData>.Instance.mp3_url2 = item["score"]["accompaniment_url"];
            Singleton<StavePracticeData>.Instance.video_url = item["url"];

            // Once calibration has been done the practice page opens at once; otherwise the native
            // delay calibration starts and the page opens when its callback fires, and the
            // callback then clears itself so it runs only once.
            if (CalibratePanel.wasCalibrated()) //之前已经校准
                UnityURLRouter.CurrentRouter().Open("unity://loadresource?redirect=class/practice&lessonId=" + lessonId + "&practiceId=" + id);
            else
            {
                NativeBridgeHelper.OpenDelayCal();
                AndroidCallbackHelper.instance.delayTimeCallback = (value, delayTime) => {
                    UnityURLRouter.CurrentRouter().Open("unity://loadresource?redirect=class/practice&lessonId=" + lessonId + "&practiceId=" + id);
                    AndroidCallbackHelper.instance.delayTimeCallback = null;
                };
            }
        }
        else if (type == "chord_group")  //和弦
        {
            BIT.ChordGroupData data = (BIT.ChordGroupData)BITParse.BITParse.ConvertAPIResourceData(item, lessonId);
            // The parsed data is handed over through a static field on ChordPractice, which must
            // be set before the route opens.
            ChordPractice.practiceData = data;
            UnityURLRouter.CurrentRouter().Open("unity://chordPractice");
        }
    }

	public void OnBackClick()
	{
		UnitySingleton<AISceneManager>.Instance.BackScene();
    }
}
