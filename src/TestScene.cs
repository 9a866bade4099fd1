/*
 * Exercises StaveMultipleChoiceManager on a bundled test score: Awake parses it, defines four
 * topics and hands the manager to five stave fragments, and Start shows topic 4 with its four
 * answers as text or staves. A button plays topic 3's MIDI, and Update stops it once the play time
 * passes the computed end.
 */
using RALVEBEXParse;
using UnityEngine;
using UnityEngine.UI;

public class TestScene : MonoBehaviour 
{
	public Text titleText;
	public Text anserText1;
	public Text anserText2;
	public Text anserText3;
	public Text anserText4;

	public CCStaveFragment _staveFragment;
	public CCStaveFragment _staveFragment1;
	public CCStaveFragment _staveFragment2;
	public CCStaveFragment _staveFragment3;
	public CCStaveFragment _staveFragment4;

	StaveMultipleChoiceManager smcManager;

	float playEndTime = 0.0f;

	// Use this for initialization
	void Awake() 
	{
		string ralvebexPath = Application.streamingAssetsPath + "/ralvebex/test2.ralvebex";
	
		smcManager = new StaveMultipleChoiceManager (this.gameObject);
		smcManager.parseRalvebex (ralvebexPath);

		// Each call's second value is the previous call's second plus third (0+8=8, 8+5=13,
		// 13+5=18), so the four topics cover consecutive spans.
		smcManager.setTopicIndex (1,0,8);
		smcManager.setTopicIndex (2,8,5);
		smcManager.setTopicIndex (3,13, 5);
		smcManager.setTopicIndex (4,18, 8);

		_staveFragment.init (smcManager);
		_staveFragment1.init (smcManager);
		_staveFragment2.init (smcManager);
		_staveFragment3.init (smcManager);
		_staveFragment4.init (smcManager);
	}
	void Start()
	{
		int topicIndex = 4;

		TopicInfor topicInfor = smcManager.getTopicInfor (topicIndex);

		titleText.text = "题目类型是："+topicInfor.type+", 文字："+topicInfor.text;

		if (topicInfor.type == TopicType.Stave)
		{
			_staveFragment.showStave (topicInfor);
		}
		if (topicInfor.type == TopicType.Chord)
		{
			ChordNodeInfor chordNodeInfor = smcManager.getChordNodeInfor (topicInfor);

			Debug.Log ("题目和弦名称：" + chordNodeInfor.name);
			titleText.text += (", 题目的和弦是 "+chordNodeInfor.name);
		}

		// Each answer branch reads four answers, so the topic must have at least four.
		if (topicInfor.anserType == TopicType.Chord)
		{
			anserText1.text = "答案是和弦1：" + smcManager.getChordNodeInfor (topicInfor.ansers [0]).name;
			anserText2.text = "答案是和弦2：" + smcManager.getChordNodeInfor (topicInfor.ansers [1]).name;
			anserText3.text = "答案是和弦3：" + smcManager.getChordNodeInfor (topicInfor.ansers [2]).name;
			anserText4.text = "答案是和弦4：" + smcManager.getChordNodeInfor (topicInfor.ansers [3]).name;
		}
		if (topicInfor.anserType == TopicType.Stave)
		{
			_staveFragment1.showStave (topicInfor.ansers[0]);
			_staveFragment2.showStave (topicInfor.ansers[1]);
			_staveFragment3.showStave (topicInfor.ansers[2]);
			_staveFragment4.showStave (topicInfor.ansers[3]);
		}
		if (topicInfor.anserType == TopicType.Simple)
		{
			anserText1.text = "答案是文本1：" + topicInfor.ansers[0].text;
			anserText2.text = "答案是文本2：" + topicInfor.ansers[1].text;
			anserText3.text = "答案是文本3：" + topicInfor.ansers[2].text;
			anserText4.text = "答案是文本4：" + topicInfor.ansers[3].text;
		}
	}

	public void TestButtonClick()
	{
		TopicInfor topicInfor = smcManager.getTopicInfor (3);
		playEndTime = smcManager.playMidi (topicInfor);
		// Turns a play length into an absolute stop time, e.g. length 4 started at time 10 stops
		// at 14.
		playEndTime += smcManager.getCurPlayTime (); // 播放长度加上开始的时间
	}

	void Update()
	{
		if (smcManager != null && smcManager.isPlaying)
		{
			float curTime = smcManager.getCurPlayTime ();
			// Polled each frame; the stop happens on the first frame at or past the end time.
			if (curTime >= playEndTime)
			{
				smcManager.stopMIDI ();
			}
		}
	}

	void OnDestroy()
	{
		smcManager.free ();
	}
}
