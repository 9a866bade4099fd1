/*
 * Fills the practice result screen from the ScorePracticeData singleton each time
 * ScorePractice.ShowResultPanel calls Init. Init first looks up its widgets by path. The current
 * game type then selects either a mascot view with pass or fail art, or a detailed view. In the
 * detailed view, CalculateResult lists the chord names, SetPercentImg animates a ring to the
 * overall percent, and the warp list has Oninit fill one accuracy row per chord. The buttons do
 * not switch panels themselves; they send named events through EventManager, which ScorePractice
 * handles.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Events;

public class PracticeResultPanel : MonoBehaviour {


	Text percentLb;
    Text rightBtnLb;
	

	Button quitBtn;
	Button rightBtn;

	/// <summary>
	/// Mascot and title sprites are chosen by ScorePracticeData.success; successSp and failureSp
	/// serve both the simple title image and the detailed title image.
	/// </summary>
	public Sprite successMascotSp;
	public Sprite failureMascotSp; 	
	 
	public Sprite successSp;
	public Sprite failureSp; 

	Image percentImg;
    Image normalTitleImg;
	Image simpleTitleImg;
    Image mascotImg;

    /// <summary>
    /// Scrolling list with one row per chord; its rows are filled through Oninit.
    /// </summary>
    UIWarpContent warp;

	/// <summary>
	/// Duration in seconds of both the ring fill and the pointer rotation.
	/// </summary>
	[SerializeField]
    float animTime = 3f;
	 
	 
	GameObject simpleObj;
    GameObject normalObj;

	Transform  freedomPointTrans;

    /// <summary>
    /// Chord names in the enumeration order of chordResultList, built by CalculateResult; Oninit
    /// indexes into it by row.
    /// </summary>
    List<string> chordList;

    void Awake()
    {
		
    }

	 //初始化界面
    void InitPanel()
    {
		// These lookups run on every Init. The paths are tied to this prefab's hierarchy, so a
		// renamed or moved child makes Find return null and the GetComponent call throw.
		percentLb=transform.Find("center/normalResult/circleBg/percent").GetComponent<Text>();
        rightBtnLb = transform.Find("buttom/again/Text").GetComponent<Text>();
		 
		simpleObj = transform.Find("center/simpleResultImg").gameObject;
		normalObj = transform.Find("center/normalResult").gameObject;

        quitBtn=transform.Find("buttom/quit").GetComponent<Button>();
		rightBtn=transform.Find("buttom/again").GetComponent<Button>();

		warp=transform.Find("center/normalResult/detailedBg/Scroll View").GetComponent<UIWarpContent>()as UIWarpContent;
		percentImg=transform.Find("center/normalResult/circleBg/circle").GetComponent<Image>();
		normalTitleImg=transform.Find("center/normalResult/titleImg").GetComponent<Image>();
		simpleTitleImg=transform.Find("center/simpleResultImg").GetComponent<Image>();
		mascotImg=transform.Find("center/simpleResultImg/mascotIcon").GetComponent<Image>();
        freedomPointTrans=transform.Find("center/normalResult/circleBg/circle/freedomPoint");
    }
	



	//显示界面
	public void Init()
	{
        InitPanel();
		/// 根据游戏类型来初始化结果界面
        switch (Singleton<ScorePracticeData>.Instance.currentGameType)
        {
            // Simple tests and time trials show only the mascot view with pass or fail art and no
            // percentages.
            case ScorePracticeData.ChordGameType.SimpleTests:
                simpleObj.SetActive(true);
                normalObj.SetActive(false);
                if (Singleton<ScorePracticeData>.Instance.success)
                {
                    mascotImg.sprite = successMascotSp;
                    simpleTitleImg.sprite = successSp;
                }
                else
                {
                    mascotImg.sprite = failureMascotSp;
                    simpleTitleImg.sprite = failureSp;
                }
                break;
            case ScorePracticeData.ChordGameType.TimeTrial:
                simpleObj.SetActive(true);
                normalObj.SetActive(false);
                if (Singleton<ScorePracticeData>.Instance.success)
                {
                    mascotImg.sprite = successMascotSp;
                    simpleTitleImg.sprite = successSp;
                }
                else
                {
                    mascotImg.sprite = failureMascotSp;
                    simpleTitleImg.sprite = failureSp;
                }
                break;
            // Precision mode shows the ring and the per-chord list; CalculateResult must run
            // before warp.Init, which is given chordList.Count.
            case ScorePracticeData.ChordGameType.PrecisionRate:
                simpleObj.SetActive(false);
                normalObj.SetActive(true);
                if (Singleton<ScorePracticeData>.Instance.success)
                {
                    normalTitleImg.sprite = successSp;
                }
                else
                {
                    normalTitleImg.sprite = failureSp;
                }
				 
				CalculateResult();

                Debug.Log(Singleton<ScorePracticeData>.Instance.totalRealChord / chordList.Count * 1f);
                SetPercentImg(Singleton<ScorePracticeData>.Instance.percent);
                // The row callback is assigned before warp.Init receives the row count.
                warp.onInitializeItem = Oninit;
                warp.Init(chordList.Count);
                break;
            // Guess-the-chord-by-name precision mode uses the same detailed layout as precision
            // mode.
            case ScorePracticeData.ChordGameType.AccordingToTheNameGuessChordsPrecisionRate:
                simpleObj.SetActive(false);
                normalObj.SetActive(true);
                if (Singleton<ScorePracticeData>.Instance.success)
                {
                    normalTitleImg.sprite = successSp;
                }
                else
                {
                    normalTitleImg.sprite = failureSp;
                }
				 
				CalculateResult();

                SetPercentImg(Singleton<ScorePracticeData>.Instance.percent);
                warp.onInitializeItem = Oninit;
				print(chordList.Count);
                warp.Init(chordList.Count);
                break;
        }
		//如果猜和弦正确率 关卡成功 则只有一个返回按钮
        if (Singleton<ScorePracticeData>.Instance.currentGameType == ScorePracticeData.ChordGameType.AccordingToTheNameGuessChordsPrecisionRate && Singleton<ScorePracticeData>.Instance.success)
        {
            // A successful guess-by-name round leaves only the quit button.
            rightBtn.gameObject.SetActive(false);
        }
        else
        {
            rightBtn.gameObject.SetActive(true);
            // Init runs each time results are shown, so old listeners are removed first; otherwise
            // one click would send the event several times.
            rightBtn.onClick.RemoveAllListeners();
            if (Singleton<ScorePracticeData>.Instance.success)
            {
                // On success the button reads next level and sends PracticeNextBtnClick; on
                // failure it reads play again and sends PracticeReStartBtnClick. ScorePractice
                // handles both events.
                rightBtnLb.text = "下一关";
                rightBtn.onClick.AddListener(delegate
                {
                    Singleton<EventManager>.Instance.Send("PracticeNextBtnClick");
                });
            }
            else
            {
                rightBtnLb.text = "再弹一次";
                rightBtn.onClick.AddListener(delegate
                {
                    Singleton<EventManager>.Instance.Send("PracticeReStartBtnClick");
                });
            }
        }
        // Quit always sends PracticeBackBtnClick, which ScorePractice answers by showing the
        // practice menu again.
        quitBtn.onClick.RemoveAllListeners();
        quitBtn.onClick.AddListener(delegate
        {
            Singleton<EventManager>.Instance.Send("PracticeBackBtnClick");
        });

    }

    void SetPercentImg(float percent)
    {
        // Fill, pointer and label are reset to zero first, so each showing animates from empty.
        percentImg.fillAmount = 0;
        freedomPointTrans.localRotation = Quaternion.Euler(Vector3.zero);
        percentLb.text = "0%";
        Debug.Log(percent+"ScorePracticeData.Instance.totalRealChord/chordList.Count *1f"+"ScorePracticeData.Instance.totalRealChord/chordList.Count *1f");
        // percent is a 0 to 1 fraction. The label is derived from the current fill on every tween
        // update and truncated, so a fill of 0.756 shows 75%.
        percentImg.DOFillAmount(percent,animTime).SetEase(Ease.OutQuart).OnUpdate(delegate
        {
            int percentint=(int)(percentImg.fillAmount*100);
            percentLb.text = percentint + "%";
        }).SetAutoKill(true);
        // LocalAxisAdd adds percent*360 degrees to the rotation that was just reset, so 0.75 ends
        // at 270 degrees, level with a 75% fill.
        freedomPointTrans.DOLocalRotate(new Vector3(0, 0, percent*360), animTime, RotateMode.LocalAxisAdd).SetEase(Ease.OutQuart);
        
    }

    void CalculateResult()
    {
        // The list is rebuilt on each call from the dictionary keys, so row index i in Oninit maps
        // to the i-th key.
        chordList = new List<string>();
        foreach (KeyValuePair<string, int> pair in Singleton<ScorePracticeData>.Instance.chordResultList)
        {
            chordList.Add(pair.Key);

        }
    }


    //初始化
    void Oninit(GameObject obj, int index)
    {
        Text leftLb=obj.transform.Find("leftLb").GetComponent<Text>();
        Text rightlb=obj.transform.Find("rightLb").GetComponent<Text>();
        leftLb.text = chordList[index]+ " 和弦准确率";

        // Accuracy is the correct count over the total count for the row's chord, cast to float so
        // 3 of 4 gives 0.75 rather than 0. Values above 1 are capped, so 5 of 4 shows 100%. A
        // chord absent from chordTrueResultList shows 0%.
        if (Singleton<ScorePracticeData>.Instance.chordTrueResultList.ContainsKey(chordList[index]))
        {
            float temp = (float)Singleton<ScorePracticeData>.Instance.chordTrueResultList[chordList[index]] / Singleton<ScorePracticeData>.Instance.chordResultList[chordList[index]];
            if (temp > 1)
            {
                temp = 1;
            }
            rightlb.text =(int)(temp*100)+"%";
        }
        else
        {
            rightlb.text = "0%";
        }
        
    }
	
	 void Update () {
		
	}
}
