/*
 * Shows a course graduation certificate and lets the user share a screenshot of it. Start gathers
 * the learner's avatar and nickname and the course's dates, name, certificate number and teacher
 * from shared singletons into a Diploma, and updateUI fills the text and image fields from it. The
 * share handler hides both buttons, saves a full-screen capture to a PNG under the persistent data
 * path, restores the buttons and then opens the share panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class DiplomaPanel : MonoBehaviour
{
    public GameObject backButton;
    public GameObject shareButton;
    public GameObject mainView;
    public GameObject qrView;

    public Text DateText;
    public Text NameText;
    public Text NumberText;
    public Text ClassText;
    public Image TeacherImg;
    public Image AvatarImg;

    public Sprite caomaoSp;
    public Sprite guSp;
    public Sprite xiaotaoSp;

    private const int xiaotaoUID = 1009561;
    private const int gulaoshiUID = 97879545;
    private const int caomaoUID = 97879614;

    // Use this for initialization
    void Start()
    {
        Diploma curdiploma = new Diploma();
        curdiploma.avatar = Singleton<UserHelper>.Instance.myUserData.avatar_url;
        curdiploma.beginTime = Singleton<LessonData>.Instance.courseData.started_at;
        curdiploma.endTime = Singleton<LessonData>.Instance.courseData.graduated_at;
        curdiploma.teacher_id = Singleton<LessonData>.Instance.courseData.teacherUserData.uid;

        // A course whose teacher uid is 0 falls back to the current teacher from StudentData; the
        // fallback is skipped when none is set.
        if (curdiploma.teacher_id == 0 && Singleton<StudentData>.Instance.curteacher != null)
        {
            curdiploma.teacher_id = Singleton<StudentData>.Instance.curteacher.userid;
        }
        curdiploma.className = Singleton<LessonData>.Instance.courseData.courseName;
        curdiploma.name = Singleton<UserHelper>.Instance.myUserData.nickname;
        curdiploma.number = Singleton<LessonData>.Instance.courseData.certificate_no;
        this.updateUI(curdiploma);
    }

    /// <summary>
    /// A null diploma leaves every field unchanged.
    /// </summary>
    public void updateUI(Diploma diplome)
    {
        if (diplome != null)
        {
            // The Unix epoch is moved into the device's time zone, so adding the stored second
            // counts yields local dates for the range text.
            DateTime tz_now = System.TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1, 0, 0, 0));
            DateTime beginTime = tz_now.AddSeconds((double)diplome.beginTime);
            DateTime endTime = tz_now.AddSeconds((double)diplome.endTime);
            DateText.text = string.Format("{0:yyyy年MM月dd日} - {1:yyyy年MM月dd日}", beginTime, endTime);

            this.NameText.text = diplome.name;
            this.ClassText.text = diplome.className;

            this.NumberText.text = diplome.number;
            // With no certificate number, one is built from "10", the end date as yyyyMMdd, and
            // endTime modulo 601 padded to three digits. For example, an endTime of 1600000000
            // leaves 371, and a remainder of 7 becomes "007", so the suffix always lies between
            // 000 and 600.
            if (string.IsNullOrEmpty(diplome.number))
            {
                this.NumberText.text = string.Format("10{0:yyyyMMdd}", endTime) + string.Format("{0:D3}", diplome.endTime % 601);
            }

            Singleton<LoadManager>.Instance.LoadImage(diplome.avatar, this.AvatarImg);

            // Only the gulaoshi and caomao uids pick their own sprite; a uid of 0 and any other id
            // show xiaotaoSp.
            switch (diplome.teacher_id)
            {
                case 0:
                    TeacherImg.sprite = xiaotaoSp;
                    break;
                case gulaoshiUID:
                    TeacherImg.sprite = guSp;
                    break;
                case caomaoUID:
                    TeacherImg.sprite = caomaoSp;
                    break;
                default:
                    TeacherImg.sprite = xiaotaoSp;
                    break;
            }
        }
    }


    public void OnBackButtonClick()
    {
        PanelManager.Instance.Close(UIName.DiplomaPanel);
    }

    public void OnShareButtonClick()
    {
        string path = Application.persistentDataPath + "/share.png";

        // Both buttons are hidden before the capture so they do not appear in the shared image,
        // and they are shown again straight after.
        backButton.SetActive(false);
        shareButton.SetActive(false);

        Texture2D texture = Util.CaptureCamera(Camera.main, new Rect(0, 0, Screen.width, Screen.height));
        byte[] imagebytes = texture.EncodeToPNG();
        System.IO.File.WriteAllBytes(path, imagebytes);

        backButton.SetActive(true);
        shareButton.SetActive(true);

        // The share panel is opened only after the file is written, so the PNG exists by the time
        // it opens.
        PanelManager.Instance.OpenPanle(UIName.SharePanel, this.gameObject);

    }
}
