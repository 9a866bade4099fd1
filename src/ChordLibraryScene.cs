/*
 * Runs a chord library screen where the user picks a root from one list, a chord type from a
 * second list, and optional add and flat/sharp alterations from a third column, then sees every
 * fretboard voicing of the result. Each pick updates the shared selection state:
 * `selectedChordBaseIndex`, `selectedChordRuleIndex`, `isAddOn` and `paramsDict`. `OnRuleChanged`
 * then rebuilds the displayed name and an interval array, and feeds them to `ChordFretboard` and
 * `ChordClassify`. It drops empty voicings, sorts the rest by lowest fret, moves certain voicings
 * to the front, and hands the list to `uiWrapContent`. That view calls back into
 * `onInitializeItem` for each cell it shows. A root must be chosen before a rule, because
 * `OnRuleChanged` indexes both arrays.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using static ChordUtil;
using ChordLibrary;
using DG.Tweening;
using MIDIToolbox;

public class ChordLibraryScene: MonoBehaviour {
	public UIWarpContent uiWrapContent;
	/// <summary>
	/// Child path used to find the name label in `Start` only when `chordNameText` is not assigned
	/// in the inspector.
	/// </summary>
	public string chordNameLabelPath = "Panel/ChordPanel/chordNameText";
	public GameObject scrollContent1;
	public GameObject scrollContent2;
	public GameObject scrollContent3;
	public ChordLibraryHandCtr chordLibraryHandCtr;
	[HideInInspector]
	public Text chordNameText;
	/// <summary>
	/// Overlay that stays active until the user is logged in; clicking it opens the login panel
	/// instead of passing input through.
	/// </summary>
	public GameObject checkLoginMask;
	public GameObject loginPanelParent;
	/// <summary>
	/// Overwritten in `Start` by `SetChordItemSize`, so any inspector value is replaced at runtime.
	/// </summary>
	public Vector2 chordItemSize;

	string[] baseNameArr;
	ChordRuleBuildIn[] rulesArr;

	ToggleGroup group1;
	ToggleGroup group2;

	/// <summary>
	/// -1 means nothing is selected yet; `onBaseRuleClick` uses that state to pick a default chord
	/// type on the first root click.
	/// </summary>
	int selectedChordBaseIndex = -1;
	int selectedChordRuleIndex = -1;

	CCStaveSpriteSet spriteSet;
	List<ChordNodeInfor> chordsData = new List<ChordNodeInfor>();
	/// <summary>
	/// The previously selected cell in each column, kept so its label can be set back to grey when
	/// another cell is picked.
	/// </summary>
	GameObject content1PrivClickObj;
	GameObject content2PrivClickObj;
	GameObject content3PrivClickObj;
	/// <summary>
	/// Reference height for chord cells, derived from the screen aspect ratio in `Start`.
	/// </summary>
	float curhight;

	/// <summary>
	/// Mirrors the "add" toggle; `reCheckRuleParams` clears it whenever the current chord type
	/// cannot take an added tone.
	/// </summary>
	bool isAddOn;
	/// <summary>
	/// Alteration per extension degree: -1 for the flat toggle, +1 for the sharp toggle, 0 for
	/// none. Only the keys 5, 9, 11 and 13 exist, and `turnButtonOn` and `onRuleParamsClick` parse
	/// toggle names into these keys.
	/// </summary>
	Dictionary<int, int> paramsDict = new Dictionary<int, int> () {
		{ 5, 0 },
		{ 9, 0 },
		{ 11, 0 },
		{ 13, 0 }
	};
	bool warpInit;
	ChordNodeItem curSelectedItem;
	/// <summary>
	/// -1 makes `onInitializeItem` auto-select the cell with data index 0 after a new result set is
	/// loaded.
	/// </summary>
	int curSelectedItemIndex;

	void Start () {
		ScreenResolution.resetRealRatio ();

		// Screen height scaled to a reference width of 800. For example, 1920x1080 gives
		// 1080/1920*800 = 450.
		curhight = Screen.height * 1f / Screen.width * 1f * 800;
		SetChordItemSize ();
		// The two argument values are chosen only by whether the app is in guitar mode.
		MidiToolbox.create (ApplicationData.isGuitar () ? 25 : 24);

		spriteSet = CCStaveSpriteSet.Instance;
		baseNameArr = ChordUtil.Instance.getBaseNameArr ();
		rulesArr = ChordUtil.Instance.getRulesArr ();
		// Both helpers must run before `initLeftScrollView` triggers the first chord computation
		// through the simulated click below.
		initChordContent ();
		initChordFretboard ();

		initLeftScrollView ();

		if (chordNameText == null) {
			chordNameText = gameObject.getChildByName (chordNameLabelPath).GetComponent<Text> ();
		}

		// Index 1 skips the hidden "Button" template, which was already a child before the clones
		// were appended. The simulated click selects the first root, which also picks the default
		// chord type and fills the grid on entry.
		Toggle ChordButton = scrollContent1.getChildren () [1].GetComponent<Toggle> ();
		ClickListener.Get (ChordButton.gameObject).onClick.Invoke (ChordButton.gameObject);
		ChordButton.isOn = true;

		ClickListener.Get (checkLoginMask).onClick = (GameObject go) => {
			if (!UserHelper.Instance.isLogin) {
			    //弹出登录界面
				PanelManager.Instance.ShowPanel("LoginPanel", loginPanelParent.transform, null, null);
            } else {
				checkLoginMask.SetActive(false);
            }
		};

		// Hides the mask up front for users who are already logged in; otherwise the mask stays
		// until a click finds them logged in.
		if (UserHelper.Instance.isLogin) {
			checkLoginMask.SetActive(false);
		}
	}

    void SetChordItemSize()
    {
		// Cells keep a 13:14 width-to-height ratio at 30% of `curhight`. At 450 the size is about
		// (125.4, 135).
		chordItemSize = new Vector2(curhight * 0.3f * 13f / 14f, curhight * 0.3f);

		// The grid row is 575 units wide and each cell needs 20 units of gap. Columns only grow
		// past 4 when cells are small. At 1920x1080, 575/145.4 = 3.96, so 4 columns are kept. At
		// 2560x1080, `curhight` is 337.5 and the width about 94, so 575/114 gives 5 columns.
		int maxPerLine = 4;
		if (575f / (chordItemSize.x + 20f) > maxPerLine)
		{
			maxPerLine = (int)(575f / (chordItemSize.x + 20f));
		}

		uiWrapContent.maxPerLine = maxPerLine;
		// Integer division: 575/4 = 143 and 575/5 = 115.
		uiWrapContent.cellWidth = 575 / maxPerLine;
		uiWrapContent.cellHeight = chordItemSize.y;
    }

	void OnDestroy()
    {
		// Switches off the AI light on a connected ukulele so the LEDs do not keep showing the
		// last chosen chord after the scene is gone.
		if(ApplicationData.Instance.instrumentType == InstrumentType.ukulele && BLEHelper.instance.isConnected)
        {
			BLEHelper.instance.TurnOnAILight(false);
		}
	}

	public void OnBackClick() {
		// Undoes the `resetRealRatio` from `Start` before returning to the previous scene.
		ScreenResolution.resetDesignRatio ();
		AISceneManager.Instance.BackScene ();
	}

	private void initChordContent() {
		// `uiWrapContent` calls this back for every cell it makes visible or recycles, passing the
		// data index into `chordsData`.
		uiWrapContent.onInitializeItem = onInitializeItem;
	}

	private void initChordFretboard() {
		ChordFretboard.create ();
		// Configures the voicing generator with `ChordUtil`'s reversed tuning before any rule is
		// computed.
		ChordFretboard.setTune (ChordUtil.reversedTuneArr);
	}

	private void initLeftScrollView() {
		// The viewport height is split evenly among the roots, so every root fits without
		// scrolling. The rule column reuses the same cell height and can be taller than its
		// viewport.
		float rectHeight = scrollContent1.getParent ().getParent ().getContentRectSize().y;
		int count = baseNameArr.Length;
		float cellHeight = rectHeight / count;

		GameObject go = scrollContent1.getChildByName ("Button");
		group1 = go.AddComponent<ToggleGroup>();
		go.SetActive (false);
		for (int i = 0; i < count; i++) {
			GameObject cell = go.clone (false);
			// Cells are named by their array index, so the click handlers recover the index with
			// `int.Parse(go.name)`.
			cell.name = i.ToString ();
			cell.setContentSizeY (cellHeight);
			cell.getChildByName ("Text").GetComponent<Text> ().text = baseNameArr [i];
			cell.SetActive (true);
			// Sharing one `ToggleGroup` keeps only one root selected at a time; the second column
			// does the same with `group2`.
			cell.GetComponent<Toggle> ().group = group1;
			ClickListener.Get (cell).onClick = onBaseRuleClick;
			scrollContent1.addChild (cell);
		}
		scrollContent1.setContentSizeY (cellHeight * count);

		int count2 = rulesArr.Length;
		GameObject go2 = scrollContent2.getChildByName ("Button");
		group2 = go2.AddComponent<ToggleGroup> ();
		go2.SetActive (false);
		for (int i = 0; i < count2; i++) {
			GameObject cell = go2.clone (false);
			cell.name = i.ToString ();
			cell.setContentSizeY (cellHeight);
			cell.getChildByName ("Text").GetComponent<Text> ().text = rulesArr [i].ruleName;
			cell.SetActive (true);
			cell.GetComponent<Toggle> ().group = group2;
			ClickListener.Get (cell).onClick = onRuleClick;
			scrollContent2.addChild (cell);
		}
		scrollContent2.setContentSizeY (cellHeight * count2);

		//最右边的展开项
		ClickListener.Get (scrollContent3.getChildByName ("add")).onClick = onRuleParamsClick;
		// Each alteration toggle gets two handlers: this click handler updates the chord state,
		// and the value-change listener below only recolours the label.
		ClickListener.Get (scrollContent3.getChildByName ("5-")).onClick = onRuleParamsClick;
		ClickListener.Get (scrollContent3.getChildByName ("5+")).onClick = onRuleParamsClick;
		ClickListener.Get (scrollContent3.getChildByName ("9-")).onClick = onRuleParamsClick;
		ClickListener.Get (scrollContent3.getChildByName ("9+")).onClick = onRuleParamsClick;
		ClickListener.Get (scrollContent3.getChildByName ("11-")).onClick = onRuleParamsClick;
		ClickListener.Get (scrollContent3.getChildByName ("11+")).onClick = onRuleParamsClick;
		ClickListener.Get (scrollContent3.getChildByName ("13-")).onClick = onRuleParamsClick;
		ClickListener.Get (scrollContent3.getChildByName ("13+")).onClick = onRuleParamsClick;

		// The child is looked up again by name each time the lambda runs, rather than captured
		// once.
		scrollContent3.getChildByName ("add").GetComponent<Toggle>().onValueChanged.AddListener((b) => {onRuleValueChangeClick(scrollContent3.getChildByName ("add"), b);});
		scrollContent3.getChildByName ("5-").GetComponent<Toggle>().onValueChanged.AddListener((b) => {onRuleValueChangeClick(scrollContent3.getChildByName ("5-"), b);});
		scrollContent3.getChildByName ("5+").GetComponent<Toggle>().onValueChanged.AddListener((b) => {onRuleValueChangeClick(scrollContent3.getChildByName ("5+"), b);});
		scrollContent3.getChildByName ("9-").GetComponent<Toggle>().onValueChanged.AddListener((b) => {onRuleValueChangeClick(scrollContent3.getChildByName ("9-"), b);});
		scrollContent3.getChildByName ("9+").GetComponent<Toggle>().onValueChanged.AddListener((b) => {onRuleValueChangeClick(scrollContent3.getChildByName ("9+"), b);});
		scrollContent3.getChildByName ("11-").GetComponent<Toggle>().onValueChanged.AddListener((b) => {onRuleValueChangeClick(scrollContent3.getChildByName ("11-"), b);});
		scrollContent3.getChildByName ("11+").GetComponent<Toggle>().onValueChanged.AddListener((b) => {onRuleValueChangeClick(scrollContent3.getChildByName ("11+"), b);});
		scrollContent3.getChildByName ("13-").GetComponent<Toggle>().onValueChanged.AddListener((b) => {onRuleValueChangeClick(scrollContent3.getChildByName ("13-"), b);});
		scrollContent3.getChildByName ("13+").GetComponent<Toggle>().onValueChanged.AddListener((b) => {onRuleValueChangeClick(scrollContent3.getChildByName ("13+"), b);});
	}

	void onBaseRuleClick(GameObject go) {
		int i = int.Parse (go.name);
		Debug.Log (baseNameArr [i]);

		//默认设置为大三
		if (selectedChordBaseIndex == -1) {
			List<GameObject> children = scrollContent2.getChildren ();
			foreach (GameObject child in children) {
				child.GetComponent<Toggle> ().interactable = true;
			}
			scrollContent2.getChildByName ("0").GetComponent<Toggle> ().isOn = true;
			scrollContent2.getChildByName ("0").transform.Find("Text").GetComponent<Text> ().color = UtilTools.hexToColor ("ffffff");;
			content2PrivClickObj = scrollContent2.getChildByName ("0");
			selectedChordRuleIndex = 0;
			// Updates the alteration toggles for the default rule before `OnRuleChanged` reads
			// `paramsDict`.
			reCheckRuleParams ();
		}

		if (chordLibraryHandCtr != null) {
			chordLibraryHandCtr.HideHand (true);
		}

		// A repeated click on the same root skips the recolouring but still recomputes the chord.
		if (go != content1PrivClickObj) {
			go.transform.Find ("Text").GetComponent<Text> ().color = UtilTools.hexToColor ("ffffff");;
			if (content1PrivClickObj != null) {
				content1PrivClickObj.transform.Find("Text").GetComponent<Text> ().color = UtilTools.hexToColor ("666666");;
			}
			content1PrivClickObj = go;
		}

		selectedChordBaseIndex = i;

		OnRuleChanged ();
	}

	void onRuleClick(GameObject go) {
		// Clicks on a disabled toggle are ignored entirely, leaving both the selection and the
		// display unchanged.
		if (go.GetComponent<Toggle> ().IsInteractable ()) {
			int i = int.Parse (go.name);

			int len = rulesArr [i].ruleArr.Length;
			string rule = string.Empty;
			for (int j = 0; j < len; j++) {
				rule += rulesArr [i].ruleArr [j].ToString () + ",";
			}

			Debug.Log (rulesArr [i].ruleName + "  = {" + rule + "}");
			selectedChordRuleIndex = i;

			if (chordLibraryHandCtr != null) {
				chordLibraryHandCtr.HideHand (true);
			}

			if (go != content2PrivClickObj) {
				go.transform.Find ("Text").GetComponent<Text> ().color = UtilTools.hexToColor ("ffffff");;
				if (content2PrivClickObj != null) {
					content2PrivClickObj.transform.Find("Text").GetComponent<Text> ().color = UtilTools.hexToColor ("666666");;
				}
				content2PrivClickObj = go;
			}
			// Must run before `OnRuleChanged`: switching chord type can disable alterations, and
			// `turnButtonOn` zeroes their `paramsDict` entries, so they must be cleared before the
			// name and intervals are rebuilt.
			reCheckRuleParams ();
			OnRuleChanged ();
		}
	}

	void reCheckRuleParams() {
		string ruleName = rulesArr[selectedChordRuleIndex].ruleName;
		int[] rule = rulesArr[selectedChordRuleIndex].ruleArr;

		// Chord families are recognised only by the suffix of the rule name. A "7" name containing
		// "dim" is excluded, so it is treated like a plain triad here.
		bool is6Chord = ruleName.EndsWith ("6", StringComparison.Ordinal);
		bool is7Chord = ruleName.EndsWith ("7", StringComparison.Ordinal) && !ruleName.Contains("dim");
		bool is9Chord = ruleName.EndsWith ("9", StringComparison.Ordinal);
		bool is11Chord = ruleName.EndsWith ("11", StringComparison.Ordinal);
		bool is13Chord = ruleName.EndsWith ("13", StringComparison.Ordinal);

		// The "add" toggle only makes sense for 6, 7, 9, 11 and 13 families. For any other type it
		// is forced off, together with `isAddOn`.
		if (is9Chord || is11Chord || is13Chord || is6Chord || is7Chord) {
			scrollContent3.getChildByName ("add").GetComponent<Toggle> ().interactable = true;
		} else {
			scrollContent3.getChildByName ("add").GetComponent<Toggle> ().interactable = false;
			scrollContent3.getChildByName ("add").GetComponent<Toggle> ().isOn = false;
			isAddOn = false;
		}

		// The 5 alterations are enabled only when the rule contains interval 7.
		bool has5Tone = hasOneTone (rule, 7);
		turnButtonOn ("5", has5Tone);

		if ((is6Chord || is7Chord || is9Chord || is11Chord || is13Chord)) {
			
			// Sets which of the 9, 11 and 13 pairs stay usable. With add on, a 7 chord allows 11
			// and 13 but not 9. Without add, a 13 chord allows all three extensions.
			if (isAddOn) {
				if (is6Chord) {
					turnButtonOn ("9", true);
					turnButtonOn ("11", true);
					turnButtonOn ("13", false);
				} else if (is7Chord) {
					turnButtonOn ("9", false);
					turnButtonOn ("11", true);
					turnButtonOn ("13", true);
				} else if (is9Chord) {
					turnButtonOn ("9", true);
					turnButtonOn ("11", false);
					turnButtonOn ("13", false);
				} else if (is11Chord) {
					turnButtonOn ("9", false);
					turnButtonOn ("11", true);
					turnButtonOn ("13", false);
				} else if (is13Chord) {
					turnButtonOn ("9", false);
					turnButtonOn ("11", false);
					turnButtonOn ("13", true);
				}
			} else {

				if (is6Chord) {
					turnButtonOn ("9", false);
					turnButtonOn ("11", false);
					turnButtonOn ("13", false);
				} else if (is7Chord) {
					turnButtonOn ("9", false);
					turnButtonOn ("11", false);
					turnButtonOn ("13", false);
				} else if (is9Chord) {
					turnButtonOn ("9", true);
					turnButtonOn ("11", false);
					turnButtonOn ("13", false);
				} else if (is11Chord) {
					turnButtonOn ("9", true);
					turnButtonOn ("11", true);
					turnButtonOn ("13", false);
				} else if (is13Chord) {
					turnButtonOn ("9", true);
					turnButtonOn ("11", true);
					turnButtonOn ("13", true);
				}
			}


		} else {
			// Types outside these families have no extensions to alter, so all three pairs are
			// disabled and reset.
			turnButtonOn ("9", false);
			turnButtonOn ("11", false);
			turnButtonOn ("13", false);
		}

	}

	/// <summary>
	/// `num` must be "5", "9", "11" or "13", because the same text names the "-"/"+" toggles and is
	/// parsed as a `paramsDict` key. Enabling only restores interactability. Disabling also
	/// unchecks both toggles and resets the alteration to 0.
	/// </summary>
	void turnButtonOn(string num, bool isOn) {
		if (isOn) {
			scrollContent3.getChildByName (num + "-").GetComponent<Toggle> ().interactable = true;
			scrollContent3.getChildByName (num + "+").GetComponent<Toggle> ().interactable = true;
		} else {
			scrollContent3.getChildByName (num + "-").GetComponent<Toggle> ().interactable = false;
			scrollContent3.getChildByName (num + "+").GetComponent<Toggle> ().interactable = false;
			scrollContent3.getChildByName (num + "-").GetComponent<Toggle> ().isOn = false;
			scrollContent3.getChildByName (num + "+").GetComponent<Toggle> ().isOn = false;
			paramsDict [int.Parse (num)] = 0;
		}
	}

	/// <summary>
	/// Linear search for one interval value in the rule array.
	/// </summary>
	bool hasOneTone(int[] ruleIntArr, int tone) {
		for (int i = 0, len = ruleIntArr.Length; i < len; i++){
			if (ruleIntArr[i] == tone) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Visual feedback only: white text when checked, grey when not.
	/// </summary>
	void onRuleValueChangeClick(GameObject go, bool b) {
		if (b) {
			go.transform.Find ("Text").GetComponent<Text> ().color = UtilTools.hexToColor ("ffffff");
		} else {
			go.transform.Find ("Text").GetComponent<Text> ().color = UtilTools.hexToColor ("666666");
		}
	}

	void onRuleParamsClick(GameObject go) {
		string ruleName = rulesArr[selectedChordRuleIndex].ruleName;
		string name = go.name;
		Toggle toggle = go.GetComponent<Toggle> ();
		// Clicks on disabled toggles are ignored before any state changes.
		if (!toggle.IsInteractable ()) {
			return;
		}
		bool isOn = toggle.isOn;

		if (name == "add") {
			isAddOn = isOn;
		} else {
			// The sign is stripped from `name` here, so further down `name` holds just the degree
			// number, such as "9".
			if (name.EndsWith ("-", StringComparison.Ordinal)) {
				name = name.Replace ("-", string.Empty);
				int key = int.Parse (name);
				if (isOn) {
					paramsDict [key] = -1;
				} else {
					paramsDict [key] = 0;
				}
			} else if (name.EndsWith ("+", StringComparison.Ordinal)) {
				name = name.Replace ("+", string.Empty);
				int key = int.Parse (name);
				if (isOn) {
					paramsDict [key] = 1;
				} else {
					paramsDict [key] = 0;
				}
			}
		}

		// With add on, only one of 9, 11 or 13 may be altered at a time. For example, if 11+ is
		// set and 13- is then clicked, 11 is switched off and its value zeroed. The 5 alteration
		// never clears the others.
		if (isAddOn) {
			if (name != "add") {
				int addTone = int.Parse (name);

				if (addTone != 5) {
					List<int> needTurnOffTones = new List<int>();
					foreach (KeyValuePair<int, int> entry in paramsDict) {
						if (entry.Value != 0) {
							if (entry.Key != 5 && entry.Key != addTone) {
								needTurnOffTones.Add (entry.Key);
							}
						}
					}

					for (int k = 0; k < needTurnOffTones.Count; k++) {
						turnButtonOn (needTurnOffTones[k].ToString(), false);
					}
				}

			}
		}

		// Re-enables the toggles that `turnButtonOn(false)` just disabled, following the table for
		// the current chord type.
		reCheckRuleParams ();
		OnRuleChanged ();
	}

	void OnRuleChanged() {
		string ruleName = rulesArr[selectedChordRuleIndex].ruleName;
		bool is6Chord = ruleName.EndsWith ("6", StringComparison.Ordinal);
		bool is7Chord = ruleName.EndsWith ("7", StringComparison.Ordinal) && !ruleName.Contains("dim");
		bool is9Chord = ruleName.EndsWith ("9", StringComparison.Ordinal);
		bool is11Chord = ruleName.EndsWith ("11", StringComparison.Ordinal);
		bool is13Chord = ruleName.EndsWith ("13", StringComparison.Ordinal);

		// An "M" rule is shown as the bare root name.
		if (ruleName == "M") {
			ruleName = string.Empty;
		}

		// For 9, 11 and 13 types, the extension becomes an added tone: a "9" type becomes "add9".
		// For 6 and 7 types, each non-5 alteration is appended instead, as in "7add#11".
		if (isAddOn) {
			if (is9Chord) {
				ruleName = ruleName.Replace ("9", "add9");
			} 
			if (is11Chord) {
				ruleName = ruleName.Replace ("11", "add11");
			} 
			if (is13Chord) {
				ruleName = ruleName.Replace ("13", "add13");
			}

			if (is6Chord || is7Chord) {
				foreach (KeyValuePair<int, int> entry in paramsDict) {
					if (entry.Value != 0 && entry.Key != 5) {
						ruleName += "add" + (entry.Value > 0 ? "#" : "b") + entry.Key.ToString ();
					}
				}
			}
		}

		// Entries are handled in the dictionary's enumeration order. Without add, each alteration
		// is appended in parentheses, such as "7(b5)".
		foreach (KeyValuePair<int, int> entry in paramsDict) {

			if (entry.Value != 0) {
				if (isAddOn) {
					if (entry.Key == 5) {
						if (is6Chord || is7Chord) {
							// For 6 and 7 chords the 5 alteration goes right after the rule name:
							// "7add#11" becomes "7(b5)add#11". For the other families it goes
							// before "add": "madd9" becomes "m(b5)add9".
							string left = rulesArr [selectedChordRuleIndex].ruleName;
							ruleName = ruleName.Replace (left, left + "(" + (entry.Value > 0 ? "#" : "b") + entry.Key + ")");
						} else {
							ruleName = ruleName.Replace ("add", "(" + (entry.Value > 0 ? "#" : "b") + entry.Key + ")add");
						}
					} else {
						if (!is6Chord && !is7Chord) {
							// Puts the sign in front of the degree number, so "add9" with 9+
							// becomes "add#9".
							ruleName = ruleName.Replace (entry.Key.ToString (), (entry.Value > 0 ? "#" : "b") + entry.Key.ToString ());
						}
					}
				} else {
					ruleName += "(" + (entry.Value > 0 ? "#" : "b") + entry.Key + ")";
				}
			}
		}



		// `tone` is the root's list index, passed straight to `ChordFretboard` as the root.
		chordNameText.text = baseNameArr [selectedChordBaseIndex] + string.Empty + ruleName;

		//add或者6,7,9,11,13和弦时，需要删掉音程里多余的5 , 以免重复
		int tone = selectedChordBaseIndex;
		// Works on a copy, so the alterations below never change the shared entry in `rulesArr`.
		int count = rulesArr [selectedChordRuleIndex].ruleArr.Length;
		int[] rule = new int[count];
		rulesArr [selectedChordRuleIndex].ruleArr.CopyTo (rule, 0);
		// For add9, add11 and add13, the family is re-read from the built name. The chord is cut
		// to its first 3 intervals, or 2 if it has no more, and the third slot is replaced by 2, 5
		// or 9. For example, if `ruleArr` were {4,7,10,2}, an add9 would become {4,7,2}.
		if (ruleName.Contains ("add") && !is6Chord && !is7Chord) {
			is9Chord = ruleName.EndsWith ("9", StringComparison.Ordinal);
			is11Chord = ruleName.EndsWith ("11", StringComparison.Ordinal);
			is13Chord = ruleName.EndsWith ("13", StringComparison.Ordinal);

			count = count > 2 ? 3 : 2;
			rule = new int[count];
			for (int i = 0; i < count; i++) {
				rule[i] = rulesArr [selectedChordRuleIndex].ruleArr [i];
			}
			if (is9Chord) {
				rule [2] = 2;
			}
			if (is11Chord) {
				rule [2] = 5;
			}
			if (is13Chord) {
				rule [2] = 9;
			}
		} else if (ruleName.Contains ("add")) {
			if (is6Chord || is7Chord) {
				count += 1;
				rule = new int[count];
				for (int i = 0; i < count - 1; i++) {
					rule[i] = rulesArr [selectedChordRuleIndex].ruleArr [i];
				}
				if (paramsDict [9] != 0) {
					rule [count - 1] = 2;
				}
				if (paramsDict [11] != 0) {
					rule [count - 1] = 5;
				}
				if (paramsDict [13] != 0) {
					rule [count - 1] = 9;
				}
			}
		}

		//tone variables
		if (paramsDict [5] != 0) {
			for (int i = 0; i < count; i++) {
				if (rule [i] == 7) {
					rule [i] = (int)(rule [i] + paramsDict [5]);
				}
			}
		}
		if (paramsDict [9] != 0) {
			for (int i = 0; i < count; i++) {
				if (rule [i] == 2) {
					rule [i] = (int)(rule [i] + paramsDict [9]);
				}
			}
		}
		if (paramsDict [11] != 0) {
			for (int i = 0; i < count; i++) {
				if (rule [i] == 5) {
					rule [i] = (int)(rule [i] + paramsDict [11]);
				}
			}
		}
		if (paramsDict [13] != 0) {
			for (int i = 0; i < count; i++) {
				if (rule [i] == 9) {
					rule [i] = (int)(rule [i] + paramsDict [13]);
				}
			}
		}

		Debug.Log (baseNameArr[selectedChordBaseIndex] + "  " + ruleName);
		// Generates the voicings for the root and interval set, then reads them back as fret
		// arrays, finger arrays and names, along with coefficients and transforms.
		ChordFretboard.setRule (tone, rule);
		ChordFretboard.enableTransform (1);
		ChordFretboard.exec ();
		ChordFretboard.debug ();

		int stringNum = ChordFretboard.getStringNum ();
		int musicalLen = ChordFretboard.getMusicalLength ();
		Debug.Log ("getMusicalLength=" + musicalLen);

		int[][] chordArrArr;
		int[][] fingerArrArr;
		string[][] chordNameArrarr;
		int[] chordCoefArr;
		int[] chordTransformArr;
		int chordResult = ChordFretboard.getChordData (stringNum, out chordArrArr, out fingerArrArr, out chordNameArrarr, out chordCoefArr, out chordTransformArr);
		Debug.Log ("chord result count=" + chordResult);

		//分类和弦
		ChordClassify.create ();
		// Groups the voicings the fretboard just computed. `classifyResult` is the group count;
		// each group holds type and other index lists that point into `chordArrArr`.
		ChordClassify.exec (ChordFretboard.chordFretboardPtr);

		int[][] TypeIdxArrArr;
		int[] TypeIdxCntArr;
		int[][] OtherIdxArrArr;
		int[] OtherIdxCntArr;
		int[][] largeIdxArrArr;
		int[] largeIdxCntArr;
		int[][] otherLargeIdxArrArr;
		int[] otherLargeIdxCntArr;
		int classifyResult = ChordClassify.getClassifyData (out TypeIdxArrArr, out TypeIdxCntArr, out OtherIdxArrArr, out OtherIdxCntArr, out largeIdxArrArr, out largeIdxCntArr, out otherLargeIdxArrArr, out otherLargeIdxCntArr);
		Debug.Log ("getClassifyData=" + classifyResult);

		int typeDataCount = 0;
		int otherDataCount = 0;
		int allDataCount = 0;
		// The first pass only counts non-empty voicings to size the result arrays. The second pass
		// below copies them in group order, with type entries before other entries within each
		// group.
		for (int ti = 0; ti < classifyResult; ti++) {
			for (int li = 0; li < TypeIdxCntArr[ti]; li++) {
				int chordIdx = TypeIdxArrArr [ti] [li];
				if (isAllEmptyChordData (chordArrArr [chordIdx])) {
					continue;
				} else {
					typeDataCount++;
				}
			}

			for (int li = 0; li < OtherIdxCntArr[ti]; li++) {
				int chordIdx = OtherIdxArrArr [ti] [li];
				if (isAllEmptyChordData (chordArrArr [chordIdx])) {
					continue;
				} else {
					otherDataCount++;
				}
			}

		}

		allDataCount = typeDataCount + otherDataCount;
		int[][] resultchordArrArr = new int[allDataCount][];
		int[][] resultfingerArrArr = new int[allDataCount][];

		int index = 0;
		for (int ti = 0; ti < classifyResult; ti++) {
			for (int li = 0; li < TypeIdxCntArr[ti]; li++) {
				int chordIdx = TypeIdxArrArr [ti] [li];
				if (isAllEmptyChordData (chordArrArr [chordIdx])) {
					continue;
				}
				resultchordArrArr [index] = chordArrArr [chordIdx];
				resultfingerArrArr [index] = fingerArrArr [chordIdx];
				index++;
			}

			for (int li = 0; li < OtherIdxCntArr[ti]; li++) {
				int chordIdx = OtherIdxArrArr [ti] [li];
				if (isAllEmptyChordData (chordArrArr [chordIdx])) {
					continue;
				}
				resultchordArrArr [index] = chordArrArr [chordIdx];
				resultfingerArrArr [index] = fingerArrArr [chordIdx];
				index++;
			}

		}





		//选择排序 把同样一个和弦多次演奏法按 把位(从小到大排序）
		SelectSort (resultchordArrArr, resultfingerArrArr);

		//4弦乐器的四大三和弦必须是指定的演奏法在第一种
		if (stringNum == 4 && tone == 4 && rule.Length == 2 && rule [0] == 4 && rule [1] == 7) {
			// The preferred voicings are matched against fret arrays still in fretboard order,
			// before `showChords` reverses them. Each match is moved to index 0, and nothing
			// changes when no match is found.
			checkAndSetTopTop (new int[4]{ 4, 4, 4, 2 }, resultchordArrArr, resultfingerArrArr);
		}
		if (stringNum == 4 && tone == 4 && rule.Length == 2 && rule [0] == 3 && rule [1] == 7) {
			checkAndSetTopTop (new int[4]{ 0, 4, 3, 2 }, resultchordArrArr, resultfingerArrArr);
		}
		if (stringNum == 4 && tone == 5 && rule.Length == 2 && rule [0] == 4 && rule [1] == 7) {
			checkAndSetTopTop (new int[4]{ 2, 0, 1, 0 }, resultchordArrArr, resultfingerArrArr);
		}
		if (stringNum == 4 && tone == 5 && rule.Length == 2 && rule [0] == 3 && rule [1] == 7) {
			checkAndSetTopTop (new int[4]{ 1, 0, 1, 3 }, resultchordArrArr, resultfingerArrArr);
		}

		//6弦吉他的六大三和弦必须几个指定的演奏法在第一种
		if (stringNum == 6 && tone == 5 && rule.Length == 2 && rule [0] == 4 && rule [1] == 7) {
			checkAndSetTopTop (new int[6]{ 1, 3, 3, 2, 1, 1 }, resultchordArrArr, resultfingerArrArr);
		}
		if (stringNum == 6 && tone == 7 && rule.Length == 2 && rule [0] == 4 && rule [1] == 7) {
			checkAndSetTopTop (new int[6]{ 3, 2, 0, 0, 0, 3 }, resultchordArrArr, resultfingerArrArr);
		}
		if (stringNum == 6 && tone == 9 && rule.Length == 2 && rule [0] == 3 && rule [1] == 7) {
			checkAndSetTopTop (new int[6]{ 0, 0, 2, 2, 1, 0 }, resultchordArrArr, resultfingerArrArr);
		}
		if (stringNum == 6 && tone == 4 && rule.Length == 2 && rule [0] == 3 && rule [1] == 7) {
			checkAndSetTopTop (new int[6]{ 0, 2, 2, 0, 0, 0 }, resultchordArrArr, resultfingerArrArr);
		}
		if (stringNum == 6 && tone == 1 && rule.Length == 3 && rule [0] == 3 && rule [1] == 7 && rule [2] == 10) {
			checkAndSetTopTop (new int[6]{ -1, 4, 6, 4, 5, 4 }, resultchordArrArr, resultfingerArrArr);
		}
		if (stringNum == 6 && tone == 1 && rule.Length == 2 && rule [0] == 3 && rule [1] == 7) {
			checkAndSetTopTop (new int[6]{ -1, 4, 6, 6, 5, 4 }, resultchordArrArr, resultfingerArrArr);
		}
		if (stringNum == 6 && tone == 11 && rule.Length == 2 && rule [0] == 3 && rule [1] == 7) {
			checkAndSetTopTop (new int[6]{ -1, 2, 4, 4, 3, 2 }, resultchordArrArr, resultfingerArrArr);
		}
		if (stringNum == 6 && tone == 11 && rule.Length == 2 && rule [0] == 4 && rule [1] == 7) {
			checkAndSetTopTop (new int[6]{ -1, 2, 4, 4, 4, 2 }, resultchordArrArr, resultfingerArrArr);
		}
		if (stringNum == 6 && tone == 9 && rule.Length == 2 && rule [0] == 2 && rule [1] == 7) {
			checkAndSetTopTop (new int[6]{ -1, 0, 2, 2, 0, 0 }, resultchordArrArr, resultfingerArrArr);
		}

		if (stringNum == 6 && tone == 0 && rule.Length == 3 && rule [0] == 4 && rule [1] == 7 && rule [2] == 10) {
			//{-1, 3, 2, 4, 1, 0} 只有这种演奏法原版比较好听，其他因为二弦的不同而衍生了很多错误音，故要把这个演奏法排第一。
			resultchordArrArr[1] = new int[6]{ -1, 3, 2, 3, 1, 0 };
			resultfingerArrArr[1] = new int[6]{ -1, 3, 2, 4, 1, 0 };
			checkAndSetTopTop (new int[6]{ -1, 3, 2, 3, 1, 0 }, resultchordArrArr, resultfingerArrArr);
		}
		if (stringNum == 6 && tone == 0 && rule.Length == 3 && rule [0] == 4 && rule [1] == 7 && rule [2] == 11) {
			checkAndSetTopTop (new int[6]{ -1, 3, 2, 0, 0, 0 }, resultchordArrArr, resultfingerArrArr);
		}
		if (stringNum == 6 && tone == 4 && rule.Length == 3 && rule [0] == 3 && rule [1] == 7 && rule [2] == 10) {
			checkAndSetTopTop (new int[6]{ 0, 2, 2, 0, 3, 0 }, resultchordArrArr, resultfingerArrArr);
		}
		if (stringNum == 6 && tone == 6 && rule.Length == 2 && rule [0] == 3 && rule [1] == 7) {
			checkAndSetTopTop (new int[6]{ 2, 4, 4, 2, 2, 2 }, resultchordArrArr, resultfingerArrArr);
		}
		if (stringNum == 6 && tone == 5 && rule.Length == 3 && rule [0] == 4 && rule [1] == 7 && rule [2] == 11) {
			checkAndSetTopTop (new int[6]{ -1, -1, 3, 2, 1, 0 }, resultchordArrArr, resultfingerArrArr);
		}
		if (stringNum == 6 && tone == 7 && rule.Length == 2 && rule [0] == 3 && rule [1] == 7) {
			checkAndSetTopTop (new int[6]{ 3, 5, 5, 3, 3, 3 }, resultchordArrArr, resultfingerArrArr);
		}
		if (stringNum == 6 && tone == 8 && rule.Length == 2 && rule [0] == 3 && rule [1] == 7) {
			checkAndSetTopTop (new int[6]{ 4, 6, 6, 4, 4, 4 }, resultchordArrArr, resultfingerArrArr);
		}

		// The classify outputs are not passed on; only the filtered, sorted and reordered arrays
		// reach the grid.
		showChords (resultchordArrArr, resultfingerArrArr, chordNameArrarr, chordCoefArr, chordTransformArr);
	}

	/// <summary>
	/// A voicing counts as empty when no string has a fret above 0, so all-open or muted shapes
	/// such as {-1,0,0,0} are dropped.
	/// </summary>
	bool isAllEmptyChordData(int[] data) {
		bool result = true;
		for (int i = 0; i < data.Length; i++) {
			if (data [i] > 0) {
				return false;
			}
		}

		return result;
	}

	/// <summary>
	/// Only the first match is moved; `setTopTo` defaults to 0, meaning the front of the list.
	/// </summary>
	void checkAndSetTopTop(int[] findChordArr, int[][] chordArrArr_copy, int[][] fingerArrArr_copy, int setTopTo = 0) {
		for (int i = 0; i < chordArrArr_copy.Length; i++) {
			if (isSameArr (chordArrArr_copy [i], findChordArr)) {
				setToTop (i, chordArrArr_copy, setTopTo);
				setToTop (i, fingerArrArr_copy, setTopTo);
				break;
			}
		}
	}

	/// <summary>
	/// Shifts the entries between `setTopTo` and `index` down by one and puts the chosen entry in
	/// the gap. With index 3, [a,b,c,d] becomes [d,a,b,c].
	/// </summary>
	private void setToTop(int index, int[][] data, int setTopTo = 0) {
		int[] temp = data[index];
		for (int i = index; i > setTopTo; i--) {
			data [i] = data [i - 1];
		}
		data [setTopTo] = temp;
	}

	private bool isSameArr(int[] arr1, int[] arr2) {
		if (arr1.Length == arr2.Length) {
			for (int i = 0; i < arr1.Length; i++) {
				if (arr1[i] != arr2 [i]) {
					return false;
				}
			}
		} else {
			return false;
		}

		return true;
	}

	/// <summary>
	/// Selection sort by the lowest fretted position, ascending. Because of the swaps, voicings
	/// with equal keys can change their relative order.
	/// </summary>
	public void SelectSort(int[][] data, int[][] data2) {
		for(int i = 0; i < data.Length - 1; i++){
			int index = i;
			int minChord = minFretOfArr(data[i]);
			for(int j = i + 1; j < data.Length; j++){
				if(minFretOfArr(data[j]) < minChord){
					index = j;
					minChord = minFretOfArr(data[j]);
				}
			}
			if(index != i){
				Swap(data, index, i, data2);
			}
		}
	}

	public void Swap(int[][] data, int a, int b, int[][] data2){
		int[] temp = data[a];
		data[a] = data[b];
		data[b] = temp;

		int[] temp2 = data2[a];
		data2[a] = data2[b];
		data2[b] = temp2;
	}

	/// <summary>
	/// True when any string is muted, marked as -1.
	/// </summary>
	bool hasFretX(int[] fretArr) {
		for (int i = 0; i < fretArr.Length; i++) {
			if (fretArr [i] == -1) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Smallest fret above 0, or 0 when nothing is fretted. For example, {-1,3,2,0,1,0} gives 1.
	/// </summary>
	private int minFretOfArr(int[] fretArr) {
		int result = 0;
		for (int i = 0, len = fretArr.Length; i < len; i++) {
			int fret = fretArr [i];
			if (fret > 0) {
				if (result == 0) {
					result = fret;
				} else {
					result = Math.Min (result, fret);
				}
			}
		}

		return result;
	}

	private void showChords(int[][] chordArrArr, int[][] fingerArrArr, string[][] chordNameArrarr, int[] chordCoefArr, int[] chordTransformArr) {
		// The label text, already set by `OnRuleChanged`, becomes each item's name with the item's
		// index as a prefix.
		string chordNewName = chordNameText.text;
		int size = chordArrArr.Length;

		chordsData.Clear ();
		for (int i = 0; i < size; i++) {
			ChordNodeInfor data  = new ChordNodeInfor();
			data.name = i.ToString() + " - " + chordNewName;
			data.baseFret = 1;
			// Strings are reversed for display; finger arrays get the same treatment so the two
			// stay aligned.
			data.fretArr = intArrToByteArr (chordArrArr [i]);
			data.fingerArr = intArrToByteArr (fingerArrArr [i]);

			chordsData.Add (data);
		}

		// If the grid was initialised before, only its item count is updated. Otherwise an empty
		// result clears the grid and hides the hand. A non-empty result reinitialises the grid and
		// resets the selection to -1, so the refresh auto-selects the first voicing.
		if (warpInit) {
			uiWrapContent.setDataCount(chordsData.Count);
		} else {
			if (chordsData.Count == 0) {
				uiWrapContent.ClearWarpItem ();
				if (chordLibraryHandCtr != null) {
					chordLibraryHandCtr.HideHand (true);
				}
			} else {
				uiWrapContent.Init (chordsData.Count);
				curSelectedItemIndex = -1;
				uiWrapContent.refresh ();
			}
		}
	}

	/// <summary>
	/// Returns a reversed copy, not bytes: {1,2,3,4} becomes {4,3,2,1}.
	/// </summary>
	int[] intArrToByteArr(int[] arr) {
		int len = arr.Length;
		int[] result = new int[len];
		for (int i = 0; i < len; i++) {
			result[len - i - 1] = arr[i];
		}
		return result;
	}

	private void onInitializeItem(GameObject go, int dataIndex) {
		ChordNodeInfor infor = chordsData[dataIndex];
		ChordNodeItem script = go.GetComponent<ChordNodeItem>();
		// The closure captures `infor` and `dataIndex` as they are when the cell is bound, and
		// rebinding a recycled cell replaces it. In add mode a click only adds the chord and shows
		// a toast if it is refused. Otherwise it moves the outline, shows the fingering and lights
		// a connected ukulele. The chord sound plays in both cases.
		script.ChordClickCallback = (item, chordInfor, type) => {
			if (SimulateFingerboardData.Instance.canAddChordInfor) {
				if (!SimulateFingerboardData.Instance.AddChordNodeInfor(infor, chordNameText.text))
				{
					PanelManager.Instance.ShowToast(1, "特殊和弦无法使用", gameObject);
				}
			} else {
				if (curSelectedItem != null) {
					curSelectedItem.showOutLine (false);
				}

				curSelectedItemIndex = dataIndex;
				curSelectedItem = item;
				curSelectedItem.showOutLine (true);

				if (chordLibraryHandCtr != null) {
					chordLibraryHandCtr.SetFinger (infor);
				}

				if(ApplicationData.Instance.instrumentType == InstrumentType.ukulele && BLEHelper.instance.isConnected)
	            {
					BLEHelper.instance.TurnOnLight((int)BLEDefine.TurnOnLightType.OOXX, UtilTools.intArrToSByteArr(infor.fretArr), false, 0);
				}
			}

			ChordUtil.PlayChordSound (infor);
		};
		// The extend button appears only in add mode, matching the click behaviour above.
		script.configUI((item) => {
			item.CHORD_DIRECTION = ChordNodeItem.ChordDirection.Vertical;
			item.CHORD_SIZE = chordItemSize;
			item.SHOW_CHORD_NAME = false;
			item.SHOW_FINGER_NUM = true;
			item.SHOW_TONE_NAME = true;
			item.SHOW_CHORD_NAME_ONLY = false;

			item.BORDER_MARGIN_LEFT = 17;
			item.BORDER_MARGIN_RIGHT = 15;
			item.BORDER_MARGIN_TOP = 25;
			item.BORDER_MARGIN_BOTTOM = 10;
			item.FINGER_DOT_WIDTH = 15f;
			item.OOXX_WIDTH = 10f;
			item.CHORD_NAME_ANCHOR = TextAnchor.MiddleCenter;
			item.CHORD_NAME_FONT_SIZE = 10;
			item.TONE_NAME_SIZE = 10;
			item.BORDER_COLOR = Color.white;
			item.BORDER_BG_COLOR = Color.clear;
			item.CHORD_BG_COLOR = UtilTools.hexToColor("0x333333");
			item.TEXT_COLOR = Color.white;
			item.OOXX_COLOR = Color.white;
			item.FINGER_COLOR = UtilTools.hexToColor("0xCC5FEF");
			item.EXTEND_BUTTON_SIZE = new Vector2(30f, 30f);
			if (SimulateFingerboardData.Instance.canAddChordInfor) {
				item.EXTEND_BUTTON_TYPE = ChordNodeItem.ExtendButtonType.Add;
			} else {
				item.EXTEND_BUTTON_TYPE = ChordNodeItem.ExtendButtonType.Hidden;
			}
		});
		script.setChordData(infor);

		// Auto-selects the first voicing after a new result set, so its fingering and lights show
		// without a click.
		if (curSelectedItemIndex == -1 && dataIndex == 0) {
			curSelectedItem = script;
			if (curSelectedItem != null) {
				curSelectedItem.showOutLine (false);
			}

			curSelectedItemIndex = dataIndex;
			curSelectedItem.showOutLine (true);

			if (ApplicationData.Instance.instrumentType == InstrumentType.ukulele && BLEHelper.instance.isConnected){
				BLEHelper.instance.TurnOnLight((int)BLEDefine.TurnOnLightType.OOXX, UtilTools.intArrToSByteArr(infor.fretArr), false, 0);
			}

			if (chordLibraryHandCtr != null)
				{
				chordLibraryHandCtr.SetFinger (infor);
			}
		}

		// Cells are recycled, so the outline is drawn only when this cell is both the selected
		// object and bound to the selected index; otherwise any old outline is cleared.
		if (curSelectedItem == script && curSelectedItemIndex == dataIndex) {
			script.showOutLine (true);
			curSelectedItem = script;
		} else {
			script.showOutLine (false);
		}
	}
}
