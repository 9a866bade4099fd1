/*
 * Holds the stave sprites used by the renderers, all taken from one prefab loaded from Resources.
 * The constructor runs Init, which clones the prefab, collects the clone's transforms and hides
 * it. Init then fills single sprite fields and string-keyed dictionaries by looking child objects
 * up by name. Callers read the public fields directly or use the get methods, which return null
 * when a map is absent or a key has no sprite. setOnParent lets the hidden holder be moved under
 * another object.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class CCStaveSpriteSet : Singleton<CCStaveSpriteSet> {

	/// <summary>
	/// Hidden clone of the prefab. The sprites are read from the SpriteRenderers of its child
	/// objects.
	/// </summary>
	GameObject setObj = null;
	public Sprite hammerOnOrPullOff1Sprite = null;
	public Sprite hammerOnOrPullOff2Sprite = null;
	public Sprite palmMuteSprite = null;
	public Sprite tileSprite = null;
	public Sprite bendSprite = null;
	public Sprite slideSprite = null;
	public Sprite arpeggioSprite = null;
	public Sprite downarrowSprite = null;
	public Sprite uparrowSprite = null;
	public Sprite harmonic1Sprite = null;
	public Sprite harmonic2Sprite = null;
	/// <summary>
	/// Maps from a short string key to a sprite. They are created only inside Init, which is why
	/// the get methods guard against null.
	/// </summary>
	public Dictionary<string, Sprite> noteNumSpriteMap = null;
	public Dictionary<string, Sprite> measureNumSpriteMap = null;
	public Dictionary<string, Sprite> tupletNumSpriteMap = null;
	public Dictionary<string, Sprite> tempoNumSpriteMap = null;
	public Dictionary<string, Sprite> chordLetterSpriteMap = null;
	public Dictionary<string, Sprite> chordTableSpriteMap = null;
	public Dictionary<string, Sprite> bendSpriteMap = null;
	public Dictionary<string, Sprite> tunerSpriteMap = null;
	public Dictionary<string, Sprite> littleLetterSpriteMap = null;
	public Dictionary<string, Sprite> strNumSpriteMap = null;

	public Sprite noteBackgroundSprite = null;
	public Sprite alphaSprite = null;
	public Sprite unitBarSprite = null;
	public Sprite cursorSprite = null;
	public Sprite dottedSprite = null;
	public Sprite doubleDottedSprite = null;
	public Sprite pauseWholeSprite = null;
	public Sprite pauseHalfSprite = null;
	public Sprite pauseQuarterSprite = null;
	public Sprite pauseEighthSprite = null;
	public Sprite pauseSixteenthSprite = null;

	public Sprite pauseThirtySecondSprite = null;
	public Sprite pauseSixtyFourthSprite = null;

	public Sprite deadSprite = null;
	public Sprite dead1Sprite = null;

	public Sprite fingerFretPoint = null;
	public Sprite h_line = null;

	public Sprite guitarBorder = null;
	public Sprite ukuleleBorder = null;
	public Sprite transparent = null;

	public Sprite tunerWhiteBG = null;
	public Sprite tunerGrayBG = null;
	public Sprite tunerGreenBG = null;
	public Dictionary<string, Sprite> solfegeSpriteMap = null;
	public Sprite tunerMatch = null;
	public Sprite tunerCursor = null;
	/// <summary>
	/// All transforms collected from the clone, including its root. FindSprite searches this array.
	/// </summary>
	private Transform [] transformArr = null;

	public CCStaveSpriteSet()
	{
		Init ();
	}

	/// <summary>
	/// Linear search by object name, where the first match in the array wins. Returns null when no
	/// object has the name. A matching object must carry a SpriteRenderer, because its sprite is
	/// read without a check.
	/// </summary>
	Sprite FindSprite(string name)
	{
		Sprite sprite = null;
		foreach (var t in this.transformArr)
		{
			if (t.name == name)
			{
				sprite = t.GetComponent<SpriteRenderer>().sprite;
				break;
			}
		}
		return sprite;
	}

	public void setOnParent(GameObject gameObject)
	{
		// Does nothing when there is no holder object.
		if (setObj != null) {	
			setObj.setParent (gameObject);
		}
	}

	void Init()
	{
		// The prefab path must exist under a Resources folder for Resources.Load to find it.
		GameObject prefab = Resources.Load<GameObject> ("Prefabs/Commons/StaveSpriteSet");
		setObj = prefab.clone (false);
		// Transforms are collected while the clone is still active. The parameterless
		// GetComponentsInChildren skips inactive objects, so hiding the clone first would leave
		// nothing to search.
		this.transformArr = setObj.GetComponentsInChildren<Transform>();
		setObj.SetActive(false);
		if (setObj != null) {
			alphaSprite = FindSprite ("alpha");
			noteBackgroundSprite = FindSprite ("noteBackground");
			unitBarSprite = FindSprite ("unitBar");
			hammerOnOrPullOff1Sprite = FindSprite ("hammerOnOrPullOff1");
			hammerOnOrPullOff2Sprite = FindSprite ("hammerOnOrPullOff2");
			palmMuteSprite = FindSprite ("palmMute");
			tileSprite = FindSprite ("tile");
			bendSprite = FindSprite ("bend");
			slideSprite = FindSprite ("slide");
			arpeggioSprite = FindSprite ("arpeggio");
			downarrowSprite = FindSprite ("downarrow");
			uparrowSprite = FindSprite ("uparrow");
			harmonic1Sprite = FindSprite ("harmonic1");
			harmonic2Sprite = FindSprite ("harmonic2");
			dottedSprite = FindSprite ("dotted");
			doubleDottedSprite = FindSprite ("alpha");
			pauseWholeSprite = FindSprite ("pauseWhole");
			pauseHalfSprite = FindSprite ("pauseHalf");
			pauseQuarterSprite = FindSprite ("pauseQuarter");
			pauseEighthSprite = FindSprite ("pauseEighth");
			pauseSixteenthSprite = FindSprite ("pauseSixteenth");

			pauseThirtySecondSprite = FindSprite ("pauseThirtySecond");
			pauseSixtyFourthSprite = FindSprite ("pauseSixtyFourth");
		
			deadSprite = FindSprite ("dead");
			dead1Sprite = FindSprite ("dead1");
		
			guitarBorder = FindSprite ("guitar_border");
			h_line = FindSprite ("h_line");
			fingerFretPoint = FindSprite ("point");
		
			ukuleleBorder = FindSprite ("ukulele_border");
			transparent = FindSprite ("transparent");
		
			tunerWhiteBG = FindSprite ("tuner_white_bg");
			tunerGrayBG = FindSprite ("tuner_gray_ring_bg");
			tunerGreenBG = FindSprite ("tuner_green_ring_bg");
			tunerMatch = FindSprite ("tuner_match");
			tunerCursor = FindSprite ("tuner_cursor");
			noteNumSpriteMap = new Dictionary<string, Sprite> ();
			tempoNumSpriteMap = new Dictionary<string, Sprite> ();
			measureNumSpriteMap = new Dictionary<string, Sprite> ();
			tupletNumSpriteMap = new Dictionary<string, Sprite> ();
			chordLetterSpriteMap = new Dictionary<string, Sprite> ();
			chordTableSpriteMap = new Dictionary<string, Sprite> ();
			bendSpriteMap = new Dictionary<string, Sprite> ();
			tunerSpriteMap = new Dictionary<string, Sprite> ();
			solfegeSpriteMap = new Dictionary<string, Sprite> ();
			littleLetterSpriteMap = new Dictionary<string, Sprite> ();
			strNumSpriteMap = new Dictionary<string, Sprite>();
			// Digit sprites 0 to 9 are keyed by the digit as text, so fret_7 is stored under "7".
			// A missing name is skipped without logging, unlike in the add helpers below.
			for (int i= 0;i<10 ;i++) {
				string noteNumName = "fret_" + i;
			
				string tempoNumName = "tempo_" + i;
			
				string measureNumName = "measure_" + i;
			
				// The chord_ digits share the chord_ name prefix with the chord letters and chord
				// tables added later.
				string chordLetterName = "chord_" + i;
			
				string tupletId = "nTuplet_" + i;
			
				string littleName = "little_" + i;

				Sprite noteNumSprite = FindSprite (noteNumName);
		
				Sprite tempoNumSprite = FindSprite(tempoNumName);

				Sprite measureNumSprite = FindSprite(measureNumName);

				Sprite chordNameSprite = FindSprite(chordLetterName);

				Sprite tupletNumSprite = FindSprite(tupletId);

				Sprite littleSprite = FindSprite(littleName);
			
				if(noteNumSprite!=null)
				{
					noteNumSpriteMap[i+""] = noteNumSprite;
				}
				if(tempoNumSprite!=null)
				{
					tempoNumSpriteMap[i+""] = tempoNumSprite;
				}
				if(measureNumSprite!=null)
				{
					measureNumSpriteMap[i+""] = measureNumSprite;
				}
				if(chordNameSprite!=null)
				{
					chordLetterSpriteMap[i+""] = chordNameSprite;
				}
				if(tupletNumSprite!=null)
				{
					tupletNumSpriteMap[i+""] = tupletNumSprite;
				}


				if(littleSprite!=null)
				{
					littleLetterSpriteMap[i+""] = littleSprite;
				}


			}
			// Bend sprites use keys 1 to 5. The local bendSprite here hides the field of the same
			// name, so the field keeps the sprite found for bend.
			for(int i =1;i<6;i++)
			{
				string bendId = "bend_" + i;
				Sprite bendSprite = FindSprite(bendId);
				if(bendSprite!=null)
				{
					bendSpriteMap[i+""] = bendSprite;
				}
			}
			// String-number sprites use keys 1 to 8.
			for(int i =1;i<9;i++)
			{
				string strname = "strNum_"+i;
				Sprite strSprite = FindSprite(strname);
				if(strSprite!=null)
				{
					strNumSpriteMap[i+""] = strSprite;
				}
			}

			//init others
			addChordLetter ("A", "a");
			// Lower-case keys map to the _l object and upper-case keys to the plain one, so key a
			// looks up chord_a_l and key A looks up chord_a. These letters sit in the same map as
			// the loop's digits.
			addChordLetter ("a", "a_l");
			addChordLetter ("B", "b");
			addChordLetter ("b", "b_l");
			addChordLetter ("C", "c");
			addChordLetter ("c", "c_l");
			addChordLetter ("D", "d");
			addChordLetter ("d", "d_l");
			addChordLetter ("E", "e");
			addChordLetter ("e", "e_l");
			addChordLetter ("F", "f");
			addChordLetter ("f", "f_l");
			addChordLetter ("G", "g");
			addChordLetter ("g", "g_l");
			addChordLetter ("i", "i_l");
			addChordLetter ("j", "j_l");
			addChordLetter ("M", "m");
			addChordLetter ("m", "m_l");
			addChordLetter ("n", "n_l");
			addChordLetter ("s", "s_l");
			addChordLetter ("u", "u_l");

		
			addChordLetter ("#", "#");
			addChordLetter ("(", "(");
			addChordLetter (")", ")");
			addChordLetter ("+", "+");
			addChordLetter ("-", "-");
			addChordLetter ("o", "o");
			addChordLetter ("x", "x");
			// The slash key looks up an object named chord_slash.
			addChordLetter ("/", "slash");

			// Little letters share their map with the little_0 to little_9 digits. Upper-case keys
			// keep their case in the object name, and only b and m use the _l form.
			addLittleLetter ("A", "A");
			addLittleLetter ("B", "B");
			addLittleLetter ("b", "b_l");
			addLittleLetter ("C", "C");
			addLittleLetter ("D", "D");
			addLittleLetter ("E", "E");
			addLittleLetter ("F", "F");
			addLittleLetter ("G", "G");
			addLittleLetter ("m", "m_l");
			addLittleLetter ("=", "=");
			addLittleLetter ("#", "#");
			addLittleLetter ("capo", "capo");
			addLittleLetter ("music", "music");

			// Chord table keys are the name itself, so 6x4 looks up chord_6x4.
			addChordTable ("6x4");
			addChordTable ("6x5");
			addChordTable ("6x6");
			addChordTable ("4x4");
			addChordTable ("4x5");
			addChordTable ("4x6");

			addChordTable ("new_6_4");
			addChordTable ("new_6_5");
			addChordTable ("new_6_6");
			addChordTable ("new_4_4");
			addChordTable ("new_4_5");
			addChordTable ("new_4_6");

			//init tuner map
			addTunerMap ("a", "a");
			// Tuner keys a to g look up tuner_a to tuner_g.
			addTunerMap ("b", "b");
			addTunerMap ("c", "c");
			addTunerMap ("d", "d");
			addTunerMap ("e", "e");
			addTunerMap ("f", "f");
			addTunerMap ("g", "g");

			//init solfege map
			addSolfegeMap ("1", "1");
			// Solfege keys equal their name suffix: key 1_2 looks up jianpu_1_2.
			addSolfegeMap ("2", "2");
			addSolfegeMap ("3", "3");
			addSolfegeMap ("4", "4");
			addSolfegeMap ("5", "5");
			addSolfegeMap ("6", "6");
			addSolfegeMap ("7", "7");

			addSolfegeMap ("1_1", "1_1");
			addSolfegeMap ("2_1", "2_1");
			addSolfegeMap ("3_1", "3_1");
			addSolfegeMap ("4_1", "4_1");
			addSolfegeMap ("5_1", "5_1");
			addSolfegeMap ("6_1", "6_1");
			addSolfegeMap ("7_1", "7_1");

			addSolfegeMap ("1_2", "1_2");
			addSolfegeMap ("2_2", "2_2");
			addSolfegeMap ("3_2", "3_2");
			addSolfegeMap ("4_2", "4_2");
			addSolfegeMap ("5_2", "5_2");
			addSolfegeMap ("6_2", "6_2");
			addSolfegeMap ("7_2", "7_2");
			Debug.Log ("CCStaveSpriteSet init!!!");
		}
	}

	/// <summary>
	/// The number is converted to text, so only 0 to 9 can match. A call with 12 looks for "12",
	/// finds no entry and returns null.
	/// </summary>
	public  Sprite getFretSprite(int num)
	{
		Sprite sprite = null;
		if (noteNumSpriteMap != null) {
			noteNumSpriteMap.TryGetValue (num + "", out sprite);
		}
		return sprite;
	}

	/// <summary>
	/// Keys use the dictionary's default comparer, which is case-sensitive, so a and A return
	/// different sprites.
	/// </summary>
	public Sprite getChordNameSprite(string c)
	{
		Sprite sprite = null;
		if (chordLetterSpriteMap != null) {
			chordLetterSpriteMap.TryGetValue (c, out sprite);
		}
		return sprite;	
	}

	/// <summary>
	/// The key is the table name itself, for example 6x5.
	/// </summary>
	public Sprite getChordTableSprite(string c)
	{
		Sprite sprite = null;
		if (chordTableSpriteMap != null) {
			chordTableSpriteMap.TryGetValue (c, out sprite);
		}
		return sprite;
	}

	public Sprite getSolfegeSprite(string key)
	{
		Sprite sprite = null;
		if (solfegeSpriteMap != null) {
			solfegeSpriteMap.TryGetValue (key, out sprite);
		}
		return sprite;
	}

	void addSolfegeMap(string key, string filename)
	{
		// A missing object is logged and leaves the key absent, so getSolfegeSprite returns null
		// for that key.
		Sprite s = FindSprite ("jianpu_" + filename);
		if (s != null) {
			solfegeSpriteMap [key] = s;
		} else {
			Debug.Log ("cant find tuner letter " + filename);
		}
	}

	void addTunerMap(string key, string filename)
	{
		// A missing object is logged and leaves the key absent, so getTunerSprite returns null for
		// that key.
		Sprite s = FindSprite ("tuner_" + filename);
		if (s != null) {
			tunerSpriteMap [key] = s;
		} else {
			Debug.Log ("cant find tuner letter " + filename);
		}
	}

	public Sprite getTunerSprite(string key)
	{
		// Returns null when the letter was not registered in Init.
		Sprite sprite = null;
		if (tunerSpriteMap != null) {
			tunerSpriteMap.TryGetValue (key, out sprite);
		}
		return sprite;
	}

	void addChordLetter(string key, string filename)
	{
		// Adding the same key again replaces the earlier sprite rather than throwing, because the
		// indexer is used instead of Add.
		Sprite s = FindSprite ("chord_" + filename);
		if (s != null) {
			chordLetterSpriteMap [key] = s;
		} else {
			Debug.Log ("cant find letter " + filename);
		}
	}

	void addLittleLetter(string key, string filename)
	{
		// A missing object is logged and the key stays absent from littleLetterSpriteMap.
		Sprite s = FindSprite ("little_" + filename);
		if (s != null) {
			littleLetterSpriteMap [key] = s;
		} else {
			Debug.Log ("cant find letter " + filename);
		}
	}

	void addChordTable(string filename)
	{
		// Uses the table name both as the map key and as the suffix after chord_.
		Sprite s = FindSprite ("chord_" + filename);
		if (s != null) {
			chordTableSpriteMap [filename] = s;
		} else {
			Debug.Log ("cant find letter " + filename);
		}
	}
}
