using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using SimpleJSON;
using LitJson;
public class PassCourse : MonoBehaviour {
    public InputField idInput;
    public Button doPassBtn;
    public ScrollText statusText;
     
       
   
    List<int> lessonIdList = new List<int>();
  
    int curIndex = 0;

    bool isDoingPassing = false;
    // Use this for initialization
    void Start () {
        doPassBtn.onClick.AddListener(doPass);
	}

    void doPass()
    {
        string courseId = idInput.text;
        if (!isDoingPassing)
        {
            isDoingPassing = true;
            lessonIdList.Clear();
            curIndex = 0;
            statusText.setText(string.Empty);
            getLessonListData(courseId);
        }
    }

    /// <summary>
    /// 获取course下所有Lessons的信息
    /// </summary>
    private void getLessonListData(string courseId)
    {
        string url = "courses/" + courseId + "?instrument_type=" + Singleton<ApplicationData>.Instance.instrumentTypeString;
        APIRequest.Create(string.Empty).Send(BestHTTP.HTTPMethods.Get, url, null, (apiRequest, isSuccess, responseText) =>
            {
                if (isSuccess)
                {
                    statusText.setText("成功获取Course数据\r\n");
                    decodeLessonData(responseText);
                }
                else
                {
                    if (!string.Equals(responseText, "Aborted"))
                    {
                        Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "网络错误: " + responseText);
                    }
                    isDoingPassing = false;
                }
            });
    }

    private void decodeLessonData(string json)
    {
        JsonData ret = null;
        try
        {
            ret = JsonMapper.ToObject(json);
        }
        catch (JsonException je)
        {
            Debug.Log("JsonException " + je.Message);
            isDoingPassing = false;
            return;
        }

        if (ret == null || ret["data"] == null)
        {
            Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "ERROR：数据异常！");
            isDoingPassing = false;
            return;
        }

        if (ret["error"].ToString() != "0")
        {
            Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "ERROR：" + ret["message"].ToString());
            isDoingPassing = false;
            return;
        }

        string courseName = ret["data"]["name"].ToString();
        string courseLevel = ret["data"]["level"].ToString();
        int studiedNum = (int)ret["data"]["completed_lessons_count"];
        int totalNum = (int)ret["data"]["lessons_count"];
        int haveLessonNum = ret["data"]["lessons"].Count;
        int courseId = int.Parse(ret["data"]["id"].ToString());
        bool coursePaid = bool.Parse(ret["data"]["purchased"].ToString());
        bool courseCompleted = ret["data"]["study_status"].ToString() == "completed";

        string sText = statusText.text;
        sText = sText + "正在解析Course数据：" + courseName + "\r\n";
        statusText.setText(sText);

        if (ret["data"]["lessons"] != null)
        {
            for (int index = 0; index < haveLessonNum; index++)
            {
                string name = ret["data"]["lessons"][index]["name"].ToString();
                string subName = ret["data"]["lessons"][index]["sub_name"].ToString();
                int lessonId = (int)ret["data"]["lessons"][index]["id"];
                string coverUrl = ret["data"]["lessons"][index]["cover_url"].ToString();
                string studyStatus = ret["data"]["lessons"][index]["study_status"].ToString();

                lessonIdList.Add(lessonId);

                string sStr = statusText.getText();
                sStr = sStr + "已找到lesson:" + name + "ID：" + lessonId + "\r\n";
                statusText.setText(sStr);
                
            }
           
        }
        passAllLesson(lessonIdList, 0);
    
    }

    //全部通关
    private void passAllLesson(List<int> idList, int index)
    {
        if ((null != idList)&&(idList.Count>0))
        {
            if ((index < idList.Count) && (index >= 0))
            {
                var id = idList[index];
                passLessson(id + string.Empty);
            }
            else
            {
                string s =  statusText.getText();
                statusText.text = s + "已完成所有课程\r\n";
                isDoingPassing = false;
            }
            
        }
        else
        {
            string s = statusText.text;
            statusText.text = s + "课程ID数组为空\r\n";
            isDoingPassing = false;
        }
       
    }

    //通关指定课程
    private void passLessson(string lessonId)
    {
        string url = "students/complete_lesson/" + lessonId ;
        string s = statusText.text;
        statusText.text = s + "正在通关lessonID：" + lessonId + "\r\n";
        APIRequest.Create(string.Empty).Send(BestHTTP.HTTPMethods.Get, url, null, (apiRequest, isSuccess, responseText) =>
        {
            if (isSuccess)
            {
                JSONNode respJson = JSON.Parse(responseText);
                if (respJson["error"].AsInt == 0)
                {
                    bool isNextLessonBuy = respJson["data"]["is_next_lesson_purchased"].AsBool;

                    string nextLessonId = (string)respJson["data"]["next_lesson_id"];
                    bool is_course_completed = (bool)respJson["data"]["is_course_completed"];

                     curIndex++;
                     string ss = statusText.text;
                     statusText.text = ss + "已完成通关lessonID：" + lessonId + "\r\n";

                     passAllLesson(lessonIdList, curIndex);
                }
                else
                {
                    Debug.Log("请求报错 " );
                    isDoingPassing = false;
                }
                    
            }
            else
            {
                Debug.Log("请求报错 ");
                isDoingPassing = false;
            }
        });

         
    }
    // Update is called once per frame
    void Update () {
	
	}
}
