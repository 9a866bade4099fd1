/*
 * Runs a Unity panel where the student picks a teacher. On start it fills the shared StudentData
 * teacher list, first from JSON cached in PlayerPrefs if there is any and otherwise from a GET
 * request. It then shows the current teacher's name, icons, stars, student count and description,
 * and refreshes one list item per teacher across frames. Every parse ends in Init, which takes the
 * teacher from StudentData or falls back to the first in the list. Confirm stores the choice, asks
 * NewStudyPanel to reload, and slides the panel away; Return only slides it away.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;
using UnityEngine.Events;
using LitJson;
public class SelectTeacherPanle : MonoBehaviour {

    /// <summary>
    /// Assigned in Start, not Awake, so it stays null until this object's Start has run.
    /// </summary>
    public static SelectTeacherPanle _instance;
    public Button Confirm;
    public Button returnBtn;
    
    public Image smallIconImage;
    public Image bigiIconImag;
    public Image[] starArr;
    public Text smallnameTxt;

    public Text bignameTxt;
    public Text studentnumTxt;
    public Text tacherdesTxt;
    public Teacher curTeacher;
    public Transform scrollTras;
    public Transform tweenGo;
    /// <summary>
    /// PlayerPrefs key for the last downloaded teacher JSON; GetTeachers picks cache or network by
    /// whether it holds a value.
    /// </summary>
    private string getselectteacherKey="selectteacher";
    List<TeacherItem> titemList=new List<TeacherItem>();

    public Tweener tweenPosition;
    /// <summary>
    /// Cached JSON text, compared with the next download so an identical response returns before
    /// reparsing.
    /// </summary>
    private string teacherJson;
    void Awake()
    {

    }
    void Start () {
        _instance = this;
        GetTeachers(0);
        EventTriggerListener.Get(Confirm.gameObject).onClick = ClickConfirm;
        EventTriggerListener.Get(returnBtn.gameObject).onClick = ClickReturn;
        // Starts hidden 800 units below; SetTween(true) brings it up to local y 0.
        tweenGo.localPosition = new Vector2(0,-800);
	}

    private void ClickConfirm(GameObject go, PointerEventData eventData)
    {
        smallnameTxt.text = curTeacher.teachername;
        Singleton<LoadManager>.Instance.LoadImage(curTeacher.iconUrlStr, this.smallIconImage);
        SetTween(false);
        
        // StudentData is updated here before RefresTeacher runs on the next line, so NewStudyPanel
        // sees the new teacher.
        Setcurnewteacher();
        NewStudyPanel._instance.RefresTeacher();
        
    }
    void Setcurnewteacher()
    {
        Singleton<StudentData>.Instance.curteacher = curTeacher;
        //切换老师 重新获取体验课列表
        NewStudyPanel._instance.getTutorialCourseLessonData(curTeacher.userid.ToString());

    }
    private void ClickReturn(GameObject go, PointerEventData eventData)
    {
        SetTween(false);
    }
    /// <summary>
    /// Both directions use the same 0.15 s linear move, to y 0 when showing and to y -800 when
    /// hiding, matching Start's offset.
    /// </summary>
    public void SetTween(bool isForward)
    {
        if (isForward)
        {
            tweenGo.DOLocalMoveY(0,0.15f).SetEase(Ease.Linear).SetAutoKill();
        }
        else
        {
            tweenGo.DOLocalMoveY(-800, 0.15f).SetEase(Ease.Linear).SetAutoKill();
        }
    }
    IEnumerator SetTitem()
    {
        List<Teacher> tdatas = Singleton<StudentData>.Instance.teacherlist;
        Singleton<ResourceManager>.Instance.LoadItems<TeacherItem, Teacher>(titemList, tdatas, scrollTras, true);
        // LoadItems runs first, then item i is refreshed with teacher i, one per frame, so
        // titemList must hold at least tdatas.Count items by then.
        for (int i = 0; i < tdatas.Count; i++)
        {
            yield return 0;
            titemList[i].Refresh(tdatas[i]);
        }
    }

    public void Init()
    {
        curTeacher = Singleton<StudentData>.Instance.curteacher;
        // With no current teacher and no list there is nothing to show, so the panel text stays as
        // it was.
        if (curTeacher == null && Singleton<StudentData>.Instance.teacherlist.Count == 0)
        {
            return;
        }
        if (curTeacher == null)
        {
            curTeacher = Singleton<StudentData>.Instance.teacherlist[0];
        }
        smallnameTxt.text = curTeacher.teachername;
        Singleton<LoadManager>.Instance.LoadImage(curTeacher.iconUrlStr, this.smallIconImage);
        Rfresh();
    }
    public void Rfresh()
    {
        // Same fallback as Init, for callers that reach Rfresh without going through Init.
        if (curTeacher == null)
        {
             curTeacher = Singleton<StudentData>.Instance.teacherlist[0];
        }
        bignameTxt.text = curTeacher.teachername;
        studentnumTxt.text = curTeacher.studynum.ToString();
        tacherdesTxt.text = curTeacher.teacherDes;
        
        Singleton<LoadManager>.Instance.LoadImage(curTeacher.iconUrlStr, this.bigiIconImag);
        Singleton<Common>.Instance.RefreshStar(starArr, curTeacher.starlevel);
        StartCoroutine(SetTitem());
    }
    public void GetTeachers(int is_tutorial)
    {
        string str = PlayerPrefs.GetString(getselectteacherKey);
        if (string.IsNullOrEmpty(str))
        {
            DownloadTeachers(is_tutorial);
        }
        else
        {
            JsonEncodTeacher(is_tutorial, str, true);
        }
    }
    private void DownloadTeachers(int is_tutorial)
    {
        string url = string.Empty;
        // 0 asks for teachers with tutorials, 1 for those without, and 2 for all of the instrument
        // type; Start passes 0.
        if (is_tutorial == 2)
        {
            url = "teachers?instrument_type=" + Singleton<StudentData>.Instance.instrument_type;
        }
        else if (is_tutorial == 0)
        {
            url = "teachers?has_tutorials=true" + "&instrument_type=" + Singleton<StudentData>.Instance.instrument_type;
        }
        else if (is_tutorial == 1)
        {
            url = "teachers?has_tutorials=false" + "&instrument_type=" + Singleton<StudentData>.Instance.instrument_type;
        }
        APIRequest.Create("http://api.musicapp.example:2525/v3/").Send("GET", url, null, this, (APIRequest apiRequest, long responseCode, string responseText) =>
        {
            // Only a 200 response with a body is parsed; anything else leaves the current list
            // untouched.
            if (responseCode == 200 && !string.IsNullOrEmpty(responseText))
            {
                JsonEncodTeacher(is_tutorial, responseText, false);
            }


        });

    }

    private void JsonEncodTeacher(int is_tutorial, string json, bool isexit)
    {
        // For example, with cache A, GetTeachers parses A and starts a download; a reply of A
        // returns here, while a reply of B is saved, parsed and shown through Init again.
        if (!isexit)
        {
            if (!string.IsNullOrEmpty(json))
            {
                if (teacherJson == json)
                {
                    return;
                }
                else
                {
                    PlayerPrefs.SetString(getselectteacherKey, json);
                }
            }
        }
        else
        {
            DownloadTeachers(is_tutorial);
            teacherJson = json;
        }
        JsonData jsObj = JsonMapper.ToObject(json);
        int countNum = jsObj["data"].Count;
        // Clears only when the new data array has entries, so an empty payload keeps the previous
        // teachers.
        if (countNum > 0)
        {
            Singleton<StudentData>.Instance.teacherlist.Clear();
        }

        for (int i = 0; i < countNum; i++)
        {
            string score = jsObj["data"][i]["teacher_serve_score"].ToString();
            float scorenum = float.Parse(score);
            
            string description = jsObj["data"][i]["teacher_description"].ToString();
            
            
            string name = jsObj["data"][i]["nickname"].ToString(); 
            
            string avatar_url = jsObj["data"][i]["avatar_url"].ToString();

            int id = (int)jsObj["data"][i]["id"];

            int students_count = (int)jsObj["data"][i]["students_count"];

            // Entries without a voice object are skipped and not added to the list.
            if (jsObj["data"][i]["voice"] != null)
            {
                string voice_a_url = jsObj["data"][i]["voice"]["voice_a_url"].ToString();

                string voice_b_url = jsObj["data"][i]["voice"]["voice_b_url"].ToString();

                string voice_c_url = jsObj["data"][i]["voice"]["voice_c_url"].ToString();

                string voice_d_url = jsObj["data"][i]["voice"]["voice_d_url"].ToString();

                string voice_e_url = jsObj["data"][i]["voice"]["voice_e_url"].ToString();

                string voice_f_url = jsObj["data"][i]["voice"]["voice_f_url"].ToString();

                Teacher teacher =new Teacher(scorenum,description,name,avatar_url,students_count,id, voice_a_url,voice_b_url,voice_c_url,voice_d_url,voice_e_url,voice_f_url);
                Singleton<StudentData>.Instance.teacherlist.Add(teacher);
            }
        }
        // Runs after every parse, so a teacher chosen earlier in StudentData stays selected after
        // the list is rebuilt.
        Init();
    }
}
