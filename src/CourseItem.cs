/*
 * Fills a reusable course list entry from a NewCourceData record and keeps its scale and download
 * indicator in step with outside state. Refresh stores the record, sets cover sprite, texts and
 * lock overlay by study state, then calls ResetDownloadStatus, which reads that stored record.
 * UpdateState is driven separately to enlarge the current entry.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;


public class CourseItem : ItemBase
{
    public Image stateImage;

    public Image iconImag;
    public Image downjiantouImage;
    public Text courcenameTxt, courceindexTxt;
    public Text level;
    public Button clickBtn;
    public GameObject blockGo;
    public GameObject downloadIcon;

    [HideInInspector]
    public NewCourceData courcedata;


    private StudyStatus studystate;
    int rotateInt;
    [HideInInspector]
    public CanvasGroup canvasGroup;

    public void Refresh(NewCourceData Cdata)
    {

        // The item may have been hidden or rotated on earlier use, so visibility and rotation are
        // restored before the new state is applied.
        thisGo.SetActive(true);
        courcedata = Cdata;
        transform.localRotation = Quaternion.identity;

        // Re-enabled on every refresh because a Hidden record turns it off, and the next record
        // might not be Hidden.
        clickBtn.transform.parent.gameObject.SetActive(true);
        studystate = Cdata.state;
        //隐藏;
        if (Cdata.state == StudyStatus.Hidden)
        {
            //应该隐藏状态; 
            clickBtn.transform.parent.gameObject.SetActive(false);
        }
        //完成;
        else if (Cdata.state == StudyStatus.Completed)
        {
            PanelManager.Instance.overrideSprite(stateImage, "biyefengmian@2x"); 
        }
        else
        {
            PanelManager.Instance.overrideSprite(stateImage, "kechengfengmian@2x");
        }
        level.gameObject.SetActive(Cdata.state == StudyStatus.Completed);
        
        courcenameTxt.text = Cdata.courcename;
        courceindexTxt.text = Cdata.courcesubtitle;
        Singleton<LoadManager>.Instance.LoadImage(Cdata.iconurl, iconImag);
        //如果是锁或者付费;
        blockGo.SetActive(Cdata.state == StudyStatus.Locked || Cdata.state == StudyStatus.Unpaid);

        ResetDownloadStatus();

        // Runs after the texts are set, so a Diploma entry ends with only the subtitle line
        // filled.
        if (Cdata.state==StudyStatus.Diploma)
        {
            courceindexTxt.text = "毕业证书";
            courcenameTxt.text = string.Empty;
        }



    }

    public void UpdateState(bool iscur, float scale)
    {
        //修改scale 
        if (iscur)
        {
            // Maps scale 0 to 0.78 and 405 to 1.0; for example 202.5 gives 0.89. Values outside
            // that range are not clamped.
            float scaseLast = scale / 405f * 0.22f + 0.78f;
            transform.localScale = new Vector3(scaseLast, scaseLast, 1);
        }
        else
        {

            if (rotateInt == 0)
            {
                transform.localScale = new Vector3(0.78f, 0.78f, 1);
            }
            else
            {
                transform.localScale = new Vector3(0.78f, 0.78f, 1);
            }

            rotateInt++;
            //大于10还原
            if (rotateInt == 10)
            {
                rotateInt = 0;
            }
        }
    }


    public void ResetDownloadStatus()
    {
        // Needs courcedata set first, which Refresh does before calling this.
        string cId = courcedata.id.ToString();
        // Stops any running spin so repeated refreshes do not stack infinite tweens on the icon.
        downloadIcon.transform.DOKill();

        if (LessonDownloadManager.Instance.isDownloading && LessonDownloadManager.Instance.lessonId == cId)
        {
            downloadIcon.SetActive(true);
            downjiantouImage.gameObject.SetActive(true);
            // Adds -360 degrees each second and restarts forever, until the next DOKill.
            downloadIcon.transform.DORotate(new Vector3(0, 0, -360), 1, RotateMode.LocalAxisAdd).SetLoops(-1, LoopType.Restart);
        }
        else
        {
            downloadIcon.SetActive(false);
            downjiantouImage.gameObject.SetActive(false);
        }
    }
}
