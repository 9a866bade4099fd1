/*
 * Displays the outcome of a fingerboard simulation held in SimulateFingerboardData. Show activates
 * the panel, fills a recycled list with one row per result through OnInit, loads the grade sprite
 * from resultLevel, and starts the AddScore coroutine and several tweens. OnEnable wires the
 * button handlers.
 */
using DG.Tweening;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SimulateResultPanel : MonoBehaviour
{

	public UIWarpContent warp;

	public Color[] color;

	public Button againBtn;

	public Button quitBtn;

	public Image levelImg;

	public Image addImag;

	public Text scoreLb;

	public RectTransform textLineTrans;

	public Image bgStarImg;

	public Image bgLight;

	public RectTransform lightLineTrans;

	public GameObject closeBtn;

	public GameObject upObj;

	public GameObject downObj;

	public GameObject bottomObj;

	/// <summary>
	/// Indexed directly by resultLevel, so it covers levels 0 to 8. Levels share letters in pairs:
	/// for example, 2 and 3 both load the sprite Result/B.
	/// </summary>
	private string[] GameResultLevelStr = new string[]
	{
		"A",
		"A",
		"B",
		"B",
		"C",
		"C",
		"D",
		"E",
		"F"
	};

	private void Start()
	{
		// Both are endless one-second yoyos: the stars fade to half alpha and back, and the light
		// scales to 0.4 and back.
		this.bgStarImg.DOFade(0.5f, 1f).SetEase(Ease.InSine).SetLoops(-1, LoopType.Yoyo);
		this.bgLight.rectTransform.DOScale(0.4f, 1f).SetEase(Ease.InSine).SetLoops(-1, LoopType.Yoyo);
	}

	private void OnEnable()
	{
		// Each handler is assigned with =, so enabling the panel again replaces the callbacks
		// rather than stacking them.
		ClickListener.Get(this.againBtn.gameObject).onClick = delegate(GameObject a)
		{
			UnitySingleton<AudioManager>.Instance.PlayOpenSound();
			base.gameObject.SetActive(false);
			if (UnitySingleton<SimulateFingerboardData>.Instance.onAgainClick != null)
			{
				UnitySingleton<SimulateFingerboardData>.Instance.onAgainClick();
			}
		};
		ClickListener.Get(this.quitBtn.gameObject).onClick = delegate(GameObject a)
		{
			UnitySingleton<AudioManager>.Instance.PlayOpenSound();
			UnitySingleton<AISceneManager>.Instance.BackScene();
			if (UnitySingleton<SimulateFingerboardData>.Instance.onQuitClick != null)
			{
				UnitySingleton<SimulateFingerboardData>.Instance.onQuitClick();
			}
		};
		ClickListener.Get(this.closeBtn).onClick = delegate(GameObject a)
		{
			UnitySingleton<AudioManager>.Instance.PlayOpenSound();
			this.Hide();
		};
		ClickListener.Get(this.downObj).onClick = delegate(GameObject a)
		{
			UnitySingleton<AudioManager>.Instance.PlayOpenSound();
			this.bottomObj.gameObject.SetActive(false);
			this.upObj.gameObject.SetActive(true);
			this.downObj.gameObject.SetActive(false);
		};
		ClickListener.Get(this.upObj).onClick = delegate(GameObject a)
		{
			UnitySingleton<AudioManager>.Instance.PlayOpenSound();
			this.bottomObj.gameObject.SetActive(true);
			this.upObj.gameObject.SetActive(false);
			this.downObj.gameObject.SetActive(true);
		};
	}

	public void Hide()
	{
		base.gameObject.SetActive(false);
	}

	public void Show()
	{
		base.gameObject.SetActive(true);
		this.warp.onInitializeItem = new UIWarpContent.OnInitializeItem(this.OnInit);
		this.bottomObj.SetActive(true);
		// Six or more result rows offer the collapse control. Fewer rows hide both toggles and
		// leave bottomObj open.
		if (UnitySingleton<SimulateFingerboardData>.Instance.resultDicList.Count >= 6)
		{
			this.upObj.SetActive(false);
			this.downObj.SetActive(true);
		}
		else
		{
			this.upObj.SetActive(false);
			this.downObj.SetActive(false);
		}
		this.warp.Init(UnitySingleton<SimulateFingerboardData>.Instance.resultDicList.Count);
		this.levelImg.sprite = UnitySingleton<ResourceManager>.Instance.getSprite("Result/" + this.GameResultLevelStr[UnitySingleton<SimulateFingerboardData>.Instance.resultLevel]);
		this.levelImg.transform.localScale = Vector3.one * 0.3f;
		// The grade grows from 0.3 to full scale in half a second, then its parent shakes.
		this.levelImg.transform.DOScale(Vector3.one, 0.5f).OnComplete(delegate
		{
			this.levelImg.transform.parent.DOShakePosition(0.5f, 10f, 10, 90f, false, true).SetAutoKill(true);
		});
		base.StartCoroutine(this.AddScore());
		int resultLevel = UnitySingleton<SimulateFingerboardData>.Instance.resultLevel;
		// Completing any running tween first stops repeated Show calls from overlapping width
		// animations on the line.
		this.textLineTrans.DOComplete(false);
		this.textLineTrans.DOSizeDelta(new Vector2(200f, this.textLineTrans.sizeDelta.y), 1f, false).SetAutoKill(true);
		// Only even levels below 5 show addImag: levels 0, 2 and 4, the first level of each A, B
		// and C pair.
		if (resultLevel < 5)
		{
			this.addImag.gameObject.SetActive(resultLevel % 2 == 0);
		}
		else
		{
			this.addImag.gameObject.SetActive(false);
		}
	}

	private void Update()
	{
		this.lightLineTrans.Rotate(new Vector3(0f, 0f, 10f * Time.deltaTime));
	}

	/// <summary>
	/// Reads resultScores once and rewrites the label every 0.01 s. The loop never exits, so it
	/// runs until the object is disabled, and each Show starts another one.
	/// </summary>
	private IEnumerator AddScore()
	{
		float score = (float)UnitySingleton<SimulateFingerboardData>.Instance.resultScores;
		float curScore = 0f;
		float totalTime = 1f;
		float curTime = totalTime;
		for (;;)
		{
			curTime += Time.deltaTime;
			if (curTime <= totalTime)
			{
				curScore = curTime / totalTime * score;
				this.scoreLb.text = this.AddSpace(Mathf.FloorToInt(curScore));
			}
			this.scoreLb.text = this.AddSpace((int)score);
			yield return new WaitForSeconds(0.01f);
		}
	}

	/// <summary>
	/// Builds the digits from right to left, putting a size-10 rich-text space between them. For
	/// example, 305 becomes 3, space, 0, space, 5, while zero or a negative number gives "0".
	/// </summary>
	private string AddSpace(int f)
	{
		if (f <= 0)
		{
			return "0";
		}
		string text = (f % 10).ToString();
		int num = f / 10;
		while (num > 0)
		{
			text = num % 10 + "<size=10> </size>" + text;
			num /= 10;
		}
		return text;
	}

	private void OnInit(GameObject obj, int index)
	{
		Text nameLb = obj.transform.Find("name").GetComponent<Text>();
		Text percentLb = obj.transform.Find("percent").GetComponent<Text>();
		Image fillImg = obj.transform.Find("img").GetComponent<Image>();
		ResultST resultST = UnitySingleton<SimulateFingerboardData>.Instance.resultDicList[index];
		nameLb.text = resultST.key + "和弦:";
		// The percentage is truncated and the colour falls into three bands. A value of 0.876
		// shows 87%, fills 87.6% and takes color[1], since only values above 0.9 get color[0].
		percentLb.text = ((int)(resultST.value * 100f)).ToString() + "%";
		fillImg.fillAmount = resultST.value;
		int colorIndex;
		if (resultST.value > 0.9f)
		{
			colorIndex = 0;
		}
		else if (resultST.value > 0.6f)
		{
			colorIndex = 1;
		}
		else
		{
			colorIndex = 2;
		}
		fillImg.color = this.color[colorIndex];
	}
}
