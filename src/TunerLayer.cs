/*
 * Wires a tuner panel's buttons to a GuitarTuner child object. Start and stop buttons begin and
 * end tuning, a switch button alternates between guitar and ukulele rules, and a test button sends
 * the typed frequency to the tuner. Start finds these children by name, so they must exist when
 * the component starts.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TunerLayer : MonoBehaviour
{
	public static CCStaveSpriteSet spriteSet;
    GuitarTuner tuner;
	int stringNum = 6;
	string [] stringNames = new string[]{ "E", "B", "G", "D", "A","E" };
	int length;
	AudioClip outClip;
	InputField fre;
	/// <summary>
	/// Press counter for switchInstrument. Its parity picks the instrument, and it is never reset.
	/// </summary>
	int instrument;
    int[] practiceRuleArr = new int[] { 1, 0, 0, 0, 0, 0 };
    int[] practiceRuleArr1 = new int[] { 1, 1, 1, 1, 1, 1 };
    // Use this for initialization
    void Start ()
	{
		spriteSet = Singleton<CCStaveSpriteSet>.Instance;

		initButtons();
		GameObjectPanelExtend.setScale(this.gameObject, 1.8f);
	}

	private void initButtons() {
		var tunerObj = GameObjectPanelExtend.getChildByName (this.gameObject, "Tuner");
		tuner = tunerObj.GetComponent<GuitarTuner> ();
		var startButton = GameObjectPanelExtend.getChildByName (this.gameObject, "BtnStart");
		var stopButton = GameObjectPanelExtend.getChildByName (this.gameObject, "BtnStop");
		startButton.GetComponent<Button>().onClick.AddListener(delegate
			{
                startRecord();
                });
		stopButton.GetComponent<Button>().onClick.AddListener(delegate
			{
                stopRecord();
                }); 

		var textImage = GameObjectPanelExtend.getChildByName (this.gameObject, "ImageText");
		var test = GameObjectPanelExtend.getChildByName (textImage, "name3");

        GameObjectPanelExtend.setVisible (test, false);
        GameObject.Find("test").GetComponent<Button>().onClick.AddListener(delegate
            {
                this.test();
                });
        fre = GameObject.Find("fre").GetComponent<InputField>();
        GameObject.Find("switch").GetComponent<Button>().onClick.AddListener(delegate
            {
                this.switchInstrument();
                });
        // The panel starts with guitar practice rules, matching what the first switchInstrument
        // press sets again.
        tuner.setPracticeRuleArr(practiceRuleArr);
    }

	/// <summary>
	/// Presses alternate between guitar and ukulele. Counts 0 and 2 give guitar with
	/// practiceRuleArr, and 1 and 3 give ukulele with no practice rule. From count 4 on, guitar is
	/// set with a null practice rule.
	/// </summary>
	void switchInstrument(){
		if (instrument % 2 == 0) {
			tuner.setTunerRule (0, GuitarTuner.guitarRules, 6);
            if (instrument < 3)
            {
                tuner.setPracticeRuleArr(practiceRuleArr);
            }
            else
            {
                tuner.setPracticeRuleArr(null);
            }
        }
		else {
			tuner.setTunerRule (1, GuitarTuner.ukuleleRules, 4);
            tuner.setPracticeRuleArr(null);
        }
		instrument++;
	}

	void test(){
		float fre=444f;
		string str=this.fre.text;
		// If the text doesn't parse, TryParse sets fre to 0, so the 444 default never reaches
		// testChange.
		float.TryParse (this.fre.text, out fre);
		tuner.testChange (fre);
	}



    public void startRecord() {
        tuner.startTune();
    }
    
    public void stopRecord() {
        tuner.stopTune();
    }
    
	// Update is called once per frame
	void Update ()
	{	
	}
}
