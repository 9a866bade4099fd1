/*
 * Shows a horizontal list of teachers, lets the user pick one, and reports the chosen teacher's id
 * through onSelectedTeacher. On Start it reuses the teacher list cached in StudentData, or fetches
 * it from the API and parses it into Teacher objects before building the item views. The current
 * choice lives in curTeacherItem, which drives both the summary area and the detail panel.
 * OnMoreClick opens the detail panel and its intro video, OnMoreBackClick stops the video, and
 * tapping the video toggles it between a small size and full screen.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using SimpleJSON;
using RenderHeads.Media.AVProVideo;
using DG.Tweening;
using UtilExtend;

public class ChooseTeacherPanel : MonoBehaviour
{
    public delegate void IntCallback(int i);
    public GameObject contentObj;
    public MediaPlayer mediaPlayer;
    public DisplayUGUI playUI;

    // 选择老师的回调
    public IntCallback onSelectedTeacher;

    // 选择面板
    public Image teacherAvatar;
    public Text nickname;
    public Text peopleNumText;
    public Text descText;
    public RectTransform scrollRectTransform;
    public GameObject morePanel;

    // 详情面板
    public Text titleText;
    public Image moreTeacherAvatar;
    public Text moreNicknameText;
    public Text morePeopleNumText;
    public Text moreDescText;
    public GameObject moreDescScrollContentObj;

    private List<TeacherItem> titemList = new List<TeacherItem>();
    private TeacherItem curTeacherItem;

    // 视频全屏
    private bool isFullscreen = false;

    // Use this for initialization
    void Start ()
    {
        // The video tap handler is assigned with =, replacing any earlier handler, while item
        // clicks in showDatas are added with +=.
        ClickListener.Get(playUI.gameObject).onClick = OnVideoClick;
        // A non-empty cached list skips the network request entirely, so the list is fetched at
        // most once until something empties it.
        if (Singleton<StudentData>.Instance.teacherlist.Count > 0) {
            showDatas();
        } else {
            loadData();
        }
        contentObj.setContentSizeY(ScreenResolution.height - 95);
        // Finishing any running tween first keeps the slide-in from starting at a half-moved
        // position; From() then animates from y = -750 to the current position over 0.3 seconds.
        contentObj.transform.DOComplete();
        contentObj.transform.DOLocalMoveY(-750, 0.3f).From().SetEase(Ease.Linear).SetAutoKill();
    }

    private void loadData()
    {
        string levelStr = "?course_level=tutorial&type=one";
        string instrument_type = Singleton<ApplicationData>.Instance.instrumentTypeString;

        APIRequest.Create("https://api.app.example:2525/v3/").Send(BestHTTP.HTTPMethods.Get, "teachers" + levelStr + "&instrument_type=" + instrument_type, null, delegate(APIRequest apiRequest, bool isSuccess, string responseText) {
            // The tip is hidden before any branch runs, so it disappears on success and failure
            // alike.
            Singleton<Tipsmanager>.Instance.HideTips();
            if (isSuccess)
            {
                JSONNode responseJson = JSON.Parse(responseText);
                // Checks run in this order: no parseable JSON or null data, then a non-zero error
                // code, then whether data is an array.
                if (responseJson == null || responseJson["data"].IsNull)
                {
                    Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, this.gameObject, "数据异常！");
                    return ;
                }


                if (responseJson["error"].AsInt != 0)
                {
                    Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, this.gameObject, "错误：" + responseJson["message"]);
                    return;
                }

                //数据请求成功，则获取数据列表
                JSONNode result = responseJson["data"];
                if (result.IsArray)
                {
                    // The cached list is cleared before refilling, so a repeated fetch replaces
                    // teachers instead of appending duplicates.
                    Singleton<StudentData>.Instance.teacherlist.Clear();
                    int length = result.Count;
                    for (int i = 0; i < length; i++) {
                        int id = responseJson["data"][i]["id"].AsInt;
                        string name = responseJson["data"][i]["nickname"];
                        string iconUrlstr = responseJson["data"][i]["avatar_url"];
                        int number = responseJson["data"][i]["students_count"].AsInt;
                        string teacherDes = responseJson["data"][i]["teacher_description"];
                        string teacher_description_url = responseJson["data"][i]["teacher_description_url"];

                        string voicea = responseJson["data"][i]["voice"]["voice_a_url"];
                        string voiceb = responseJson["data"][i]["voice"]["voice_b_url"];
                        string voicec = responseJson["data"][i]["voice"]["voice_c_url"];
                        string voiced = responseJson["data"][i]["voice"]["voice_d_url"];
                        string voicee = responseJson["data"][i]["voice"]["voice_e_url"];
                        string voicef = responseJson["data"][i]["voice"]["voice_f_url"];

                        // The video URL is not a constructor argument, so it is set on the object
                        // afterwards.
                        Teacher teacher = new Teacher(1f, teacherDes, name, iconUrlstr, number, id, voicea, voiceb, voicec, voiced, voicee, voicef);
                        teacher.video_url = teacher_description_url;

                        Singleton<StudentData>.Instance.teacherlist.Add(teacher);
                    }

                    // Rebuilds the list only after every entry has been parsed and cached.
                    showDatas();

                }
                else
                {
                    Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, this.gameObject, "没有数据");
                }
 
             }
            else
            {
                Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, this.gameObject, "网络错误: " + responseText);
            }
        });
    }

    private void showDatas() {
        // Stays -1 when no teacher id has been saved, and then the fallback below selects the
        // first item.
        int lastSelectId = -1;
        bool findLastUserId = false;
        if (PlayerPrefs.HasKey("SELECTED_TEACHER_UID"))
        {
            lastSelectId = PlayerPrefs.GetInt("SELECTED_TEACHER_UID");
        }

        Singleton<ResourceManager>.Instance.LoadItems<TeacherItem, Teacher>(
            titemList, Singleton<StudentData>.Instance.teacherlist, 
            scrollRectTransform
        );


        int count = titemList.Count;
        // Each item takes 300 units plus a 10-unit margin; for example, 4 teachers give a content
        // width of 10 + 4 * 300 = 1210.
        scrollRectTransform.gameObject.setContentSizeX( 10 + count * 300);
        for (int i = 0; i < titemList.Count; i++) {
            // Relies on index i matching between titemList and the cached teacherlist.
            titemList[i].Refresh(Singleton<StudentData>.Instance.teacherlist[i]);
            ClickListener.Get(titemList[i].gameObject).onClick += OnItemClick;
            if (lastSelectId == titemList[i].data.userid) {
                curTeacherItem = titemList[i];
                curTeacherItem.setSelected(true);
                refreshTeacherData(curTeacherItem.data);
                findLastUserId = true;
            }
        }
        // Falls back to the first teacher when the saved id is absent or matches nobody; an empty
        // list leaves curTeacherItem unset.
        if (!findLastUserId && titemList.Count > 0) {
            curTeacherItem = titemList[0];
            curTeacherItem.setSelected(true);
            refreshTeacherData(curTeacherItem.data);
        }
       

    }

    private void OnItemClick(GameObject obj)
    {
        AudioHelper.Instance.PlaySoundEffect(AudioHelper.SoundEffect.Open);

        // The old item is deselected before the reference is replaced, so only one item stays
        // highlighted.
        curTeacherItem.setSelected(false);
        curTeacherItem = obj.GetComponent<TeacherItem>();

        curTeacherItem.setSelected(true);

        refreshTeacherData(curTeacherItem.data);
    }


    /// <summary>
    /// Fills the summary area and the detail panel from the same Teacher, keeping the two in step.
    /// </summary>
    private void refreshTeacherData(Teacher data) {
        Singleton<LoadManager>.Instance.LoadImage(data.iconUrlStr, teacherAvatar);
        nickname.text = data.teachername;
        peopleNumText.text = "已有" + data.studynum + "人选择";
        descText.text = data.teacherDes;

        Singleton<LoadManager>.Instance.LoadImage(data.iconUrlStr, moreTeacherAvatar);
        titleText.text = data.teachername;
        moreNicknameText.text = data.teachername;
        morePeopleNumText.text = "已有" + data.studynum + "人选择";
        moreDescText.text = data.teacherDes;

        // Sizes the description to fit its text and makes the scroll content 20 taller; a
        // preferred height of 300 gives a text height of 300 and a content height of 320.
        float height = moreDescText.preferredHeight;
        moreDescText.gameObject.setContentSizeY(height);
        moreDescScrollContentObj.setContentSizeY(height + 20);
    }

    public void OnMoreClick()
    {
        AudioHelper.Instance.PlaySoundEffect(AudioHelper.SoundEffect.Open);

        morePanel.SetActive(true);

        // The panel opens even without a URL; only the video load is skipped.
        if (!string.IsNullOrEmpty(curTeacherItem.data.video_url)) {
            mediaPlayer.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, curTeacherItem.data.video_url, true);
        }
    }

    public void OnChooseClick()
    {
        AudioHelper.Instance.PlaySoundEffect(AudioHelper.SoundEffect.Open);

        if (onSelectedTeacher != null) {
            // Passes the teacher's userid, not the list index, and then closes the panel even when
            // no callback is set.
            onSelectedTeacher(curTeacherItem.data.userid);
        }

        PanelManager.Instance.Close(UIName.ChooseTeacherPanel);
    }

    public void OnMoreBackClick()
    {
        AudioHelper.Instance.PlaySoundEffect(AudioHelper.SoundEffect.Open);

        morePanel.SetActive(false);
        mediaPlayer.Control.Stop();
    }

    private void OnVideoClick(GameObject obj) {
        // Completing the running size tween first makes each toggle start from a finished size.
        obj.GetComponent<RectTransform>().DOComplete();
        if (isFullscreen) {
            obj.GetComponent<RectTransform>().DOSizeDelta(new Vector2(440, 248), 0.4f).SetAutoKill();
        } else {
            obj.GetComponent<RectTransform>().DOSizeDelta(new Vector2(ScreenResolution.width, ScreenResolution.height), 0.4f).SetAutoKill();
        }

        // The flag flips immediately, before the 0.4-second tween ends.
        isFullscreen = !isFullscreen;
    }
}
