/*
 * Drives the kalimba tuner screen. Start turns all BLE lights off, fills the dropdown with a
 * 17-key and a 10-key option, and loads the 17-key rule table into the tuner. It then wires the
 * listeners and, when alone is set, creates and starts native audio processing before calling
 * tuner.startTune. Changing the dropdown swaps the rule table for logged-in users only; anyone
 * else has the dropdown reset and sees a login panel. Leaving through the back button or through
 * destruction stops the tuner and frees audio, and flags make each step happen once. On Android,
 * pausing the app pauses native audio and resuming restarts it.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Tuner;
using System.Collections.Generic;

/**
 * 卡林巴调音器
 */
public class KalimbaTunerScene : MonoBehaviour {


	public Dropdown dropdown;

	public GameObject helperObj;
	public GameObject backObj;

	public KalimbaTuner tuner;

	private int instrument = 0;

	/// <summary>
	/// Set after the first stopTune, so onBackClick followed by OnDestroy stops the tuner only
	/// once.
	/// </summary>
	private bool isStoped = false;
	private bool isSpecialTunerMode = false;
	/// <summary>
	/// Guards freeAudioProcess the same way, so native audio is paused and freed at most once per
	/// scene.
	/// </summary>
	private bool isAudioReleased = false;

	private bool isPaused = false;

	/// <summary>
	/// Seventeen notes from C4 to E6. Each entry has a target value and a min–max band; for example
	/// A4 targets 440 with a band from 420 to 460. The bands of neighbouring entries do not
	/// overlap.
	/// </summary>
	private TunerRule[] defaultRule17 =    {new TunerRule(0, "C4", 261.6f, 256, 268, 1f, "1"),
											new TunerRule(1, "D4", 293.6f, 288, 298, 1f, "2"),
											new TunerRule(2, "E4", 329.6f, 320, 340, 1f, "3"),
											new TunerRule(3, "F4", 349.2f, 341, 360, 1f, "4"),
											new TunerRule(4, "G4", 392f, 361, 410, 1f, "5"),
											new TunerRule(5, "A4", 440f, 420, 460, 1f, "6"),
											new TunerRule(6, "B4", 493.9f, 461, 510, 1f, "7"),
											new TunerRule(7, "C5", 523.2f, 511, 540, 1f, "1_1"),
											new TunerRule(8, "D5", 587.3f, 541, 620, 1f, "2_1"),
											new TunerRule(9, "E5", 659.3f, 621, 670, 1f, "3_1"),
											new TunerRule(10, "F5", 698.5f, 671, 740, 1f, "4_1"),
											new TunerRule(11, "G5", 784f, 741, 830, 1f, "5_1"),
											new TunerRule(12, "A5", 880f, 831, 930, 1f, "6_1"),
											new TunerRule(13, "B5", 987.8f, 931, 1000, 1f, "7_1"),
											new TunerRule(14, "C6", 1046.5f, 1001, 1100, 1f, "1_2"),
											new TunerRule(15, "D6", 1174.6f, 1101, 1240, 1f, "2_2"),
											new TunerRule(16, "E6", 1318.5f, 1241, 1390, 1f, "3_2")
											};

	/// <summary>
	/// Holds the same first ten entries as defaultRule17, C4 through E5, with identical bands and
	/// resource keys.
	/// </summary>
	private TunerRule[] defaultRule10 =    {new TunerRule(0, "C4", 261.6f, 256, 268, 1f, "1"),
											new TunerRule(1, "D4", 293.6f, 288, 298, 1f, "2"),
											new TunerRule(2, "E4", 329.6f, 320, 340, 1f, "3"),
											new TunerRule(3, "F4", 349.2f, 341, 360, 1f, "4"),
											new TunerRule(4, "G4", 392f, 361, 410, 1f, "5"),
											new TunerRule(5, "A4", 440f, 420, 460, 1f, "6"),
											new TunerRule(6, "B4", 493.9f, 461, 510, 1f, "7"),
											new TunerRule(7, "C5", 523.2f, 511, 540, 1f, "1_1"),
											new TunerRule(8, "D5", 587.3f, 541, 620, 1f, "2_1"),
											new TunerRule(9, "E5", 659.3f, 621, 670, 1f, "3_1"),
											};

	/// <summary>
	/// Every native audio call in this class is gated on this flag, including the create, pause,
	/// restart and free calls.
	/// </summary>
	private bool alone = true;

	/// <summary>
	/// Runs only on Android with alone set: pausing suspends native audio processing and resuming
	/// starts it again.
	/// </summary>
	void OnApplicationPause(bool pauseStatus) {
        Debug.Log("APP_________________________OnApplicationPause " + pauseStatus);
		isPaused = pauseStatus;
		if (PlatformUtil.isAndroid() && alone) {
			if (isPaused) {
				AudioProcess.AudioProcess.pause();
			} else {
				AudioProcess.AudioProcess.start();
			}
		}
	}
	void OnEnable() {
		Umeng.Analytics.PageBegin ("卡林巴调音器页");
	}
	void OnDisable() {
		Umeng.Analytics.PageEnd ("卡林巴调音器页");
	}

	/// <summary>
	/// Sets the resolution before Start builds the UI. alone is set to true when the scene
	/// parameters hold both the instrument_type key and the alone key.
	/// </summary>
	void Awake() {
		ScreenResolution.SetAppropriateResolution (true);


		if (UnitySingleton<AISceneManager>.Instance.currentParamsDict.ContainsKey ("instrument_type") 
		    && UnitySingleton<AISceneManager>.Instance.currentParamsDict.ContainsKey ("alone")) {
			alone = true;
		}
	}

	// Use this for initialization
	void Start () {
        // initUI hands the tuner its rule table and initAudio starts native processing, and both
        // run before startTune.
        BLEHelper.instance.TurnAllLight(false);
		initUI ();

		initLister ();

		if (alone) {
			initAudio ();
		}
		tuner.startTune ();
	}

	void initUI() {
		List<Dropdown.OptionData> opDatas = new List<Dropdown.OptionData> ();
		Dropdown.OptionData opdata = new Dropdown.OptionData ();
		opdata.text = "标准17键";
		opDatas.Add (opdata);
		opdata = new Dropdown.OptionData ();
		opdata.text = "标准10键";
		opDatas.Add (opdata);


		dropdown.ClearOptions ();
		dropdown.AddOptions (opDatas);

		// Loads the 17-key table to match the dropdown's default option, index 0.
		tuner.setTunerRule (2, defaultRule17, 17);
	}

	void initLister() {
		dropdown.onValueChanged.AddListener (onValueChanged);
		ClickListener.Get (backObj).onClickAction = onBackClick;
		ClickListener.Get (helperObj).onClickAction = onTipsClick;
	}

	/// <summary>
	/// Option 0 selects the 17-key table and any other index selects the 10-key table. A user who
	/// is not logged in has the dropdown forced back to 0, and a login panel opens under this
	/// object's parent.
	/// </summary>
	void onValueChanged(int value) {
        if (Singleton<UserHelper>.Instance.isLogin)
        {
            Debug.Log("DropDown_________" + value);
            if (value == 0)
            {
                tuner.setTunerRule(2, defaultRule17, 17);
            }
            else {
                tuner.setTunerRule(2, defaultRule10, 10);
            }
        }
        else {
            dropdown.value = 0;

            Singleton<PanelManager>.Instance.ShowPanel("LoginPanel", transform.parent, null, null);
        }
	}

	/// <summary>
	/// Stops the tuner before freeing native audio, then returns to the previous scene. When
	/// OnDestroy later repeats the stop and free, the flags turn both into no-ops.
	/// </summary>
	void onBackClick() {
        UnitySingleton<AudioManager>.Instance.PlaySoundEffect(AudioManager.SoundEffect.Close);

        BLEHelper.instance.TurnAllLight(false);

        stopAudio();
		freeAudio ();
		UnitySingleton<AISceneManager>.Instance.BackScene ();
	}

	void onTipsClick() {
        UnitySingleton<AudioManager>.Instance.PlaySoundEffect(AudioManager.SoundEffect.Open);

        // Appends the current instrument type string to the base help URL.
        NativeBridgeHelper.OpenURL(ApplicationData.tunerHelpUrl + Singleton<ApplicationData>.Instance.instrumentTypeString);
	}

	void initAudio() {
		initAudioProcess ();
	}

	void OnDestroy() {
		stopAudio ();
		freeAudio ();
	}

	void stopAudio() {
		if (!isStoped) {
			tuner.stopTune ();
			isStoped = true;
		}
	}

	void freeAudio() {
		
		if (!isAudioReleased) {
			freeAudioProcess ();
			isAudioReleased = true;
		}
	}

	#region 处理AudioProcess
	/// <summary>
	/// Resets the audio session, creates the processor with the arguments 32000f, 2 and 0, then
	/// initialises and starts it. Only after that does it enable tuning with type 0 and calibration
	/// flag 1.
	/// </summary>
	void initAudioProcess() {
		if (alone) {
			AudioProcess.AudioProcess.resetAudioSession ();
			AudioProcess.AudioProcess.create (32000f, 2, 0);
			AudioProcess.AudioProcess.audioInit ();
			AudioProcess.AudioProcess.start ();

			AudioProcess.AudioProcess.startTune ();
			AudioProcess.AudioProcess.setTuneType (0);
			AudioProcess.AudioProcess.enableTuneCal (1);
			AudioProcess.AudioProcess.debugFree(1);
		}
	}
	/// <summary>
	/// Pauses before freeing; does nothing unless alone is set.
	/// </summary>
	void freeAudioProcess() {

		if (alone) {
			AudioProcess.AudioProcess.pause ();
			AudioProcess.AudioProcess.free ();
		}
	}
	#endregion

	// Update is called once per frame
	void Update () {
	}
}
