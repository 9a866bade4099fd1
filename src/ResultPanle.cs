/*
 * Shows the result panel from the ResultData singleton: on enable it lays out one digit image per
 * score digit, places and labels the buttons by result type, and fills in rank, tip and level
 * marks. Update turns a decorative image every frame and, once InitScore raises issetScore, waits
 * 0.7 s before SetScoreFinish reveals the digits, which chains setLevelTween and then setBtnTween.
 * Button clicks forward to optional ResultData callbacks and call StopAllAnimation, which also
 * cancels the delayed auto-click countdowns. Result type 1 turns the next button into a screenshot
 * saved for sharing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ResultPanle : MonoBehaviour
{
    public Transform scoreparentTrans;
    public Transform LevelParentTrans;
    public Transform LineTrans;
    public Transform guangdiTrans;
    public Transform rankparentTrans;
    public GameObject TipsGo;
    private UnityEngine.AudioSource audioScore;
    public Image leveImage;
    public Image scaleImage;
    public Image scoreItemImage;
    public Image rotateImage;
    public Image starImage;
    public Image teacherAvatarImage;
    public GameObject jiaGo;
    private int score;
    private int midInt;
    private int typeint;
    private int levelInt;
    public Button helpBtn;
    public Button sendBtn;
    public Button nextBtn, againBtn, closeBtn;
    public Text rankTxt;
    public Text mingTxt;
    public Text tipTxt;
    public Text playAgainText;
    public Text playNextText;
    public Text ShareText;

    private char[] scoreStrArr;

    /// <summary>
    /// Position tables indexed by the layout value from InitPanle: slot 0 for result type 0, slot 1
    /// for every other type.
    /// </summary>
    private Vector2[] levelpositionArr = new Vector2[2] {new Vector2(423, 0), new Vector2(325, 28)};
    private Vector2[] linepositonArr = new Vector2[2] {new Vector2(-266, 20), new Vector2(50, 40)};
    private Vector2[] scorepositionArr = new Vector2[2] {new Vector2(0, 0), new Vector2(-260, 40)};
    private string[] nextbtnstrArr = new string[2] {"往下学", "保存作品"};

    private bool issetScore = false;
    /// <summary>
    /// Digit slots. Awake adds scoreItemImage as the first slot, and InitScore appends clones when
    /// a score has more digits. The list never shrinks, so unused slots are hidden instead.
    /// </summary>
    private List<Image> scoreitemgoList = new List<Image>()
    {
    };

    /// <summary>
    /// Applied every frame in Update, so rotateImage turns 0.5 degrees about Z per frame and its
    /// speed follows the frame rate.
    /// </summary>
    private Vector3 ratateV3 = new Vector3(0, 0, -0.5f);
    private int scoreimagenumInt = 0;
    private string[] levelnamestrArr = new string[9] {"A", "A", "B", "B", "C", "C", "D", "E", "F"};
    /// <summary>
    /// Seconds counted by setScoretween while issetScore is set, reset to zero when the 0.7 s delay
    /// ends.
    /// </summary>
    private float setscoretimeFloat = 0;
    private float tweentime = 0.2f;


    void Awake()
    {
        // Both labels are found as each button's child named Text, which replaces any inspector
        // value. InitPanle and the countdowns write through them.
        audioScore = this.gameObject.GetComponent<AudioSource>();
        playAgainText = againBtn.gameObject.getChildByName("Text").GetComponent<Text>();
        playNextText = nextBtn.gameObject.getChildByName("Text").GetComponent<Text>();
        scoreitemgoList.Add(scoreItemImage);
    }

    // Use this for initialization
    void Start()
    {
        // The handlers ignore both listener arguments, which is why the countdown coroutines can
        // call them with nulls.
        EventTriggerListener.Get(helpBtn.gameObject).onClick = Clichelp;
        EventTriggerListener.Get(nextBtn.gameObject).onClick = ClicnextBtn;
        EventTriggerListener.Get(againBtn.gameObject).onClick = Clicagain;
        EventTriggerListener.Get(closeBtn.gameObject).onClick = Clicclose;
        EventTriggerListener.Get(sendBtn.gameObject).onClick = ClickSend;
    }

    // Update is called once per frame
    void Update()
    {
        rotateImage.transform.Rotate(ratateV3);
        // Stays true from InitScore until 0.7 s have passed, so the reveal sequence starts once
        // per enable.
        if (issetScore)
        {
            setScoretween();
        }
    }

    void Clichelp(GameObject go, UnityEngine.EventSystems.PointerEventData eventData)
    {
        if (Singleton<ResultData>.Instance.getHelpButtonCallback != null)
        {
            Singleton<ResultData>.Instance.getHelpButtonCallback();
        }

        // Stopping here cancels any running countdown, so it cannot fire a second action after
        // this click.
        StopAllAnimation();
    }

    private void ClickSend(GameObject go, UnityEngine.EventSystems.PointerEventData eventData)
    {
        if (Singleton<ResultData>.Instance.sendTeacherButtonCallback != null)
        {
            Singleton<ResultData>.Instance.sendTeacherButtonCallback();
        }

        StopAllAnimation();
    }

    void ClicnextBtn(GameObject go, UnityEngine.EventSystems.PointerEventData eventData)
    {
        // Type 1 shares and leaves any countdown running. Every other type forwards to the
        // play-next callback.
        if (typeint == 1)
        {
            share();
        }
        else
        {
            if (Singleton<ResultData>.Instance.playNextButtonCallback != null)
            {
                Singleton<ResultData>.Instance.playNextButtonCallback();
            }

            StopAllAnimation();
        }
    }


    void Clicagain(GameObject go, UnityEngine.EventSystems.PointerEventData eventData)
    {
        if (Singleton<ResultData>.Instance.playAgainButtonCallback != null)
        {
            Singleton<ResultData>.Instance.playAgainButtonCallback();
        }

        StopAllAnimation();
    }

    void Clicclose(GameObject go, UnityEngine.EventSystems.PointerEventData eventData)
    {
        StopAllAnimation();
        if (Singleton<ResultData>.Instance.onClosePanelCallback != null)
        {
            Singleton<ResultData>.Instance.onClosePanelCallback();
        }
    }

    void OnEnable()
    {
        // Both methods read ResultData each time the panel is shown, so values set before enabling
        // are the ones displayed.
        InitScore();
        InitPanle();
    }

    void OnDisable()
    {
        // Disabling cancels any countdown, reveal or unfinished snapshot coroutine.
        StopAllAnimation();
    }

    private void share()
    {
        // The caption has three cases: generic text when staveName is empty, the stave name alone
        // when singer is empty, and otherwise singer and stave name joined by a space.
        string sharetext = "我在AI音乐学院弹奏了曲谱";
        if (!string.IsNullOrEmpty(Singleton<ResultData>.Instance.staveName))
        {
            if (!string.IsNullOrEmpty(Singleton<ResultData>.Instance.singer))
            {
                sharetext = "我在AI音乐学院弹奏了:" + Singleton<ResultData>.Instance.singer + " " +
                            Singleton<ResultData>.Instance.staveName;
            }
            else
            {
                sharetext = "我在AI音乐学院弹奏了曲谱：" + Singleton<ResultData>.Instance.staveName;
            }
        }

        // Buttons are hidden and the caption shown before the capture, so the saved image holds
        // the caption and not the buttons.
        againBtn.gameObject.setVisible(false);
        nextBtn.gameObject.setVisible(false);
        closeBtn.gameObject.setVisible(false);
        ShareText.gameObject.setVisible(true);
        ShareText.text = sharetext;
        StartCoroutine(snapshotScreen());
    }


    private IEnumerator snapshotScreen()
    {
        string savePath = Application.persistentDataPath + "/share.png";
        Rect rect = new Rect(0, 0, Screen.width, Screen.height);
        Texture2D screenShot = new Texture2D((int) rect.width, (int) rect.height, TextureFormat.RGB24, false);
        // Reading the screen has to wait until the frame is rendered, so the frame read here
        // already shows the changes made in share().
        yield return new WaitForEndOfFrame();
        screenShot.ReadPixels(rect, 0, 0);
        screenShot.Apply();
        byte[] bytes = screenShot.EncodeToPNG();
        // Writes share.png into persistentDataPath and overwrites the previous capture.
        File.WriteAllBytes(savePath, bytes);
        againBtn.gameObject.setVisible(true);
        nextBtn.gameObject.setVisible(true);
        closeBtn.gameObject.setVisible(true);
        ShareText.gameObject.setVisible(false);
    }

    private void InitPanle()
    {
        // Zero offsets make the panel's rect match its anchors exactly.
        this.gameObject.GetComponent<RectTransform>().offsetMax = new Vector2(0, 0);
        this.gameObject.GetComponent<RectTransform>().offsetMin = new Vector2(0, 0);
        typeint = Singleton<ResultData>.Instance.resultTypeInt;
        bool isclosebtn = typeint == 0;
        int layout = Mathf.Min(typeint, 1); // 课后练习（2）和无规则的通关练习（3）按独立弹奏的布局
        // Because layout indexes the two-slot tables, resultTypeInt is expected to be zero or
        // more.
        scoreparentTrans.localPosition = scorepositionArr[layout];
        LevelParentTrans.localPosition = levelpositionArr[layout];
        LineTrans.localPosition = linepositonArr[layout];
        LineTrans.gameObject.SetActive(false);
        // Writes the layout label into the button's first child. The branch below then writes
        // playNextText for types that show the button.
        nextBtn.transform.GetChild(0).GetComponent<Text>().text = nextbtnstrArr[layout];
        if (typeint == 1)
        {
            closeBtn.gameObject.SetActive(true);
            nextBtn.gameObject.SetActive(true);
            playNextText.text = "晒一晒";
        }
        else
        {
            closeBtn.gameObject.SetActive(false);
            // Other types hide close. A passed result shows next and moves again to x -168 beside
            // it, while a failed one hides next and centres again at x 0.
            if (Singleton<ResultData>.Instance.passed)
            {
                nextBtn.gameObject.SetActive(true);
                playNextText.text = "往下学";
                againBtn.gameObject.setPositionX(-168f);
            }
            else
            {
                nextBtn.gameObject.SetActive(false);
                againBtn.gameObject.setPositionX(0f);
            }
        }

        var rankInt = Singleton<ResultData>.Instance.rankInt;
        // A rank of zero or less counts as unranked: the placeholder text is shown and the suffix
        // is hidden.
        if (rankInt <= 0)
        {
            rankTxt.text = "未排名";
            mingTxt.gameObject.SetActive(false);
        }
        else
        {
            rankTxt.text = rankInt.ToString();
            // The suffix is placed at the rank text's preferred width so it follows the number; a
            // rank text 36 units wide puts mingTxt at x 36.
            var w = rankTxt.preferredWidth;
            mingTxt.transform.localPosition = new Vector2(w, 0);
            mingTxt.gameObject.SetActive(true);
        }

        tipTxt.text = Singleton<ResultData>.Instance.tipstr;
        InitLevel();
        TipsGo.SetActive(isclosebtn);
    }

    public void playVoiceAudio()
    {
        // Letters are checked from A to F and a later match overwrites an earlier one, so a string
        // holding several letters plays the last one in that order. levelStr must be non-null, and
        // when no letter matches, nothing plays.
        string levelString = Singleton<ResultData>.Instance.levelStr;
        string url = string.Empty;
        if (levelString.Contains("A"))
        {
            url = Singleton<LessonData>.Instance.courseData.teacherUserData.voiceUrl_A; // A等级的奖励播放语音            
        }

        if (levelString.Contains("B"))
        {
            url = Singleton<LessonData>.Instance.courseData.teacherUserData.voiceUrl_B; // B等级的奖励播放语音            
        }

        if (levelString.Contains("C"))
        {
            url = Singleton<LessonData>.Instance.courseData.teacherUserData.voiceUrl_C; // C等级的奖励播放语音            
        }

        if (levelString.Contains("D"))
        {
            url = Singleton<LessonData>.Instance.courseData.teacherUserData.voiceUrl_D; // D等级的奖励播放语音            
        }

        if (levelString.Contains("E"))
        {
            url = Singleton<LessonData>.Instance.courseData.teacherUserData.voiceUrl_E; // E等级的奖励播放语音            
        }

        if (levelString.Contains("F"))
        {
            url = Singleton<LessonData>.Instance.courseData.teacherUserData.voiceUrl_F; // F等级的奖励播放语音            
        }

        if (!string.IsNullOrEmpty(url))
        {
            UnitySingleton<AudioManager>.Instance.PlayMp3(url);
        }
    }

    IEnumerator setLevelTween()
    {
        // Waits one frame before showing the level group.
        yield return 0;
        LevelParentTrans.gameObject.SetActive(true);
        helpBtn.transform.parent.gameObject.SetActive(typeint == 0);
        LineTrans.gameObject.SetActive(true);
        // When leveImage reaches full scale after 0.1 s, the looping effects start and the level
        // group shakes for 0.5 s; only type 0 also loads the teacher avatar.
        leveImage.transform.DOScale(Vector3.one, 0.1f).OnComplete(() =>
        {
            setBtnTween();
            LevelParentTrans.DOShakePosition(0.5f, 10, 10, 90, false, true);
            if (typeint == 0)
            {
                Singleton<ImageLoader>.Instance.LoadImage(
                    Singleton<LessonData>.Instance.courseData.teacherUserData.avatar_url,
                    teacherAvatarImage, false);
            }
        }).SetAutoKill();
    }

    private void setBtnTween()
    {
        // All four tweens loop forever as yoyos: scaleImage pulses to 1.2 times over 0.6 s,
        // rotateImage and scaleImage fade to alpha 0.19 over 0.2 s, and starImage fades to 0.6
        // over 2 s.
        scaleImage.transform.DOScale(Vector3.one * 1.2f, 0.6f).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);
        rotateImage.DOColor(new Color(1, 1f, 1, 0.19f), 0.2f).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);
        scaleImage.DOColor(new Color(1, 1f, 1, 0.19f), 0.2f).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);
        starImage.DOColor(new Color(1, 1f, 1, 0.6f), 2f).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);
    }

    private void setScoretween()
    {
        setscoretimeFloat += Time.deltaTime;
        if (setscoretimeFloat < 0.7f)
        {
            for (int i = 0; i < scoreitemgoList.Count; i++)
            {
                int randomInt = UnityEngine.Random.Range(0, 10);
            }
        }
        else
        {
            // issetScore is cleared in the same frame the coroutine starts, so Update cannot start
            // SetScoreFinish a second time.
            StartCoroutine(SetScoreFinish());
            issetScore = false;
            setscoretimeFloat = 0;
        }
    }

    IEnumerator SetScoreFinish()
    {
        // InitScore has already made the list at least as long as scoreStrArr, so every digit has
        // a slot.
        for (int i = 0; i < scoreStrArr.Length; i++)
        {
            scoreitemgoList[i].gameObject.SetActive(true);
            SetIcon(scoreitemgoList[i], scoreStrArr[i].ToString(), i);
        }

        yield return new WaitForSeconds(0.5f);
        guangdiTrans.DOScaleX(1, tweentime).SetAutoKill().OnComplete(() => { });
        rankparentTrans.DOScaleX(1, tweentime).SetAutoKill();
        StartCoroutine(setLevelTween());
    }

    private void InitLevel()
    {
        // Below 5, jiaGo shows for even levels and is hidden for odd ones; from 5 up it is always
        // hidden. For example, level 2 shows it, 3 hides it and 6 hides it.
        levelInt = Singleton<ResultData>.Instance.leve;
        if (levelInt < 5)
        {
            int s = levelInt % 2;
            jiaGo.SetActive(s == 0);
        }
        else
        {
            jiaGo.SetActive(false);
        }
    }

    private void InitScore()
    {
        score = Singleton<ResultData>.Instance.scoreInt;
        scoreStrArr = score.ToString().ToCharArray();
        // midInt is the digit index that SetIcon places at x 0.
        midInt = scoreStrArr.Length / 2;
        // With more digits than slots, the existing slots are filled first. Clones of
        // scoreItemImage are then made under the same parent for the rest, reset to unit scale and
        // no rotation.
        if (scoreStrArr.Length > scoreitemgoList.Count)
        {
            for (int i = 0; i < scoreitemgoList.Count; i++)
            {
                scoreitemgoList[i].gameObject.SetActive(true);
                SetIcon(scoreitemgoList[i], scoreStrArr[i].ToString(), i);
            }

            for (int j = scoreitemgoList.Count; j < scoreStrArr.Length; j++)
            {
                GameObject go = GameObject.Instantiate(scoreItemImage.gameObject, scoreItemImage.transform.parent);
                if (go != null)
                {
                    go.transform.localScale = Vector2.one;
                    go.transform.localRotation = Quaternion.identity;
                    var im = go.GetComponent<Image>();
                    scoreitemgoList.Add(im);
                    SetIcon(scoreitemgoList[j], scoreStrArr[j].ToString(), j);
                }
            }
        }
        else
        {
            for (int i = 0; i < scoreStrArr.Length; i++)
            {
                SetIcon(scoreitemgoList[i], scoreStrArr[i].ToString(), i);
            }

            // Leftover slots are hidden, so digits left from a longer earlier score disappear.
            for (int j = scoreStrArr.Length; j < scoreitemgoList.Count; j++)
            {
                scoreitemgoList[j].gameObject.SetActive(false);
            }
        }

        issetScore = true;
    }

    private void SetIcon(Image image, string str, int i)
    {
        // The sprite name is the digit character with @2x appended, looked up by PanelManager.
        string st = str + "@2x";
        Singleton<PanelManager>.Instance.overrideSprite(image, st);
        // Slots sit 60 units apart, offset by midInt: score 735 gives midInt 1 and x positions
        // -60, 0 and 60. Score 42 also gives midInt 1, which puts its digits at -60 and 0.
        var off = (i - midInt) * 60;
        image.transform.localPosition = new Vector2(off, 0);
    }

    public void ShowPlayAgainCountdown()
    {
        // After 3 s this starts a 10 s countdown. The call is made by method name, so the string
        // must match that name.
        Invoke("startPlayAgainButtonCoroutine", 3f);
    }

    public void ShowPlayNextCountdown()
    {
        Invoke("startPlayNextButtonCoroutine", 3f);
    }

    private void startPlayAgainButtonCoroutine()
    {
        StartCoroutine("playAgainButtonCoroutine", 10);
    }

    private void startPlayNextButtonCoroutine()
    {
        StartCoroutine("playNextButtonCoroutine", 10);
    }


    private IEnumerator playAgainButtonCoroutine(int countTime)
    {
        // Shows 10, 9 and so on down to 1, one per second, then acts as if the button was clicked.
        // countTime must be positive, because the loop ends only when it reaches exactly zero.
        while (countTime != 0)
        {
            playAgainText.text = "再弹一次 (" + countTime + ")";
            countTime--;
            yield return new WaitForSeconds(1);
        }

        // Clicagain calls StopAllAnimation, which ends this coroutine too.
        Clicagain(null, null);
    }

    private IEnumerator playNextButtonCoroutine(int countTime)
    {
        while (countTime != 0)
        {
            playNextText.text = "往下学 (" + countTime + ")";
            countTime--;
            yield return new WaitForSeconds(1);
        }

        ClicnextBtn(null, null);
    }

    /// <summary>
    /// 停止所有的动画
    /// </summary>
    private void StopAllAnimation()
    {
        // Stops coroutines and cancels pending Invoke calls on this component. DOTween tweens are
        // not affected.
        StopAllCoroutines();
        CancelInvoke();
    }
}
