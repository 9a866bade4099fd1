/*
 * Singleton holding pitch-class tables, with pitch classes 0 to 11 counted from C, and a table of
 * 30 built-in chord rules filled in the constructor. Each rule is a name plus semitone offsets
 * above the root. Static helpers turn a guitar fingering into MIDI notes and play them as an
 * arpeggio, using the configured tuning.
 */
using System.Collections.Generic;
using UnityEngine;
using ChordLibrary;


//音级: 0~11
public class ChordUtil : Singleton<ChordUtil>
{
	private string[] baseName = new string[12] { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };
	/// <summary>
	/// Semitones to the next tone in the stepping used by toneAddWidth; E and B step by 1, every
	/// other entry by 2.
	/// </summary>
	private int[] baseWidth = new int[12] { 2, 2, 2, 2, 1, 2, 2, 2, 2, 2, 2, 1 };
    
    /// <summary>
    /// Lists the same 30 names as initRule but in a different order, so an index here does not
    /// match the same index in chordRuleBuildInArr.
    /// </summary>
    private string[] ruleName = new string[30]
        { "M", "9", "11", "13", "m", "m9", "m11", "m13", "aug", "dim", "sus2", "sus4", "6",
        "m6", "7", "maj7", "7M9", "7M11", "7M13", "m7", "m7M", "m7M9", "m7M11", "m7M13", "dim7", "7sus2", "7sus4", "7Msus2", "7Msus4", "5"};
	private ChordRuleBuildIn[] chordRuleBuildInArr = new ChordRuleBuildIn[30];
	public ChordUtil()
	{
		initRule();
	}

	private void initRule()
	{
        // Offsets are semitones above the root: "M" {4, 7} on C (0) gives E (4) and G (7). The
        // extended chords add 2, 5 and 9, the ninth, eleventh and thirteenth folded into one
        // octave.
        addRule(0, "M", new int[] { 4, 7 });
        addRule(1, "m", new int[] { 3, 7 });
        addRule(2, "aug", new int[] { 4, 8 });
        addRule(3, "dim", new int[] { 3, 6 });
        addRule(4, "sus2", new int[] { 2, 7 });
        addRule(5, "sus4", new int[] { 5, 7 });
        addRule(6, "6", new int[] { 4, 7, 9 });
        addRule(7, "m6", new int[] { 3, 7, 9 });
        addRule(8, "7", new int[] { 4, 7, 10 });
        addRule(9, "maj7", new int[] { 4, 7, 11 });
        addRule(10, "m7", new int[] { 3, 7, 10 });
        addRule(11, "m7M", new int[] { 3, 7, 11 });
        addRule(12, "dim7", new int[] { 3, 6, 9 });
        addRule(13, "7sus2", new int[] { 2, 7, 10 });
        addRule(14, "7sus4", new int[] { 5, 7, 10 });
        addRule(15, "7Msus2", new int[] { 2, 7, 11 });
        addRule(16, "7Msus4", new int[] { 5, 7, 11 });
        addRule(17, "5", new int[] { 7 });
        addRule(18, "9", new int[] { 4, 7, 10, 2 });
        addRule(19, "7M9", new int[] { 4, 7, 11, 2 });
        addRule(20, "m9", new int[] { 3, 7, 10, 2 });
        addRule(21, "m7M9", new int[] { 3, 7, 11, 2 });
        addRule(22, "11", new int[] { 4, 7, 10, 2, 5 });
        addRule(23, "7M11", new int[] { 4, 7, 11, 2, 5 });
        addRule(24, "m11", new int[] { 3, 7, 10, 2, 5 });
        addRule(25, "m7M11", new int[] { 3, 7, 11, 2, 5 });
        addRule(26, "13", new int[] { 4, 7, 10, 2, 5, 9 });
        addRule(27, "7M13", new int[] { 4, 7, 11, 2, 5, 9 });
        addRule(28, "m13", new int[] { 3, 7, 10, 2, 5, 9 });
        addRule(29, "m7M13", new int[] { 3, 7, 11, 2, 5, 9 });
    }

    /// <summary>
    /// The struct is copied into the slot, but its ruleArr still refers to the caller's array.
    /// index must lie in 0..29.
    /// </summary>
    private void addRule(int index, string name, int[] ruleArr)
    {
        ChordRuleBuildIn chordRuleBuildIn;
        chordRuleBuildIn.ruleName = name;
        chordRuleBuildIn.ruleArr = ruleArr;
        chordRuleBuildInArr[index] = chordRuleBuildIn;
    }

    public string getToneName(int index)
	{
		return baseName[index];
	}

	/// <summary>
	/// Takes addWidth-1 steps, each by the width of the current tone, wrapping past 11.
	/// toneAddWidth(0, 3): 0→2→4, returns 4 (E). An addWidth of 1 or less returns the input
	/// unchanged.
	/// </summary>
	private int toneAddWidth(int toneIndex, int addWidth)
	{
		for(int i=0; i<addWidth-1; i++)
		{
			toneIndex += baseWidth[toneIndex];
			if (toneIndex >=  baseWidth.Length)
			{
				toneIndex -= baseWidth.Length;
			}
		}
		return toneIndex;
	}

	public string[] getBaseNameArr()
	{
		return baseName;
	}

    /// <summary>
    /// Returns the internal array itself, so edits by a caller change the singleton's rules.
    /// </summary>
    public ChordRuleBuildIn[] getRulesArr()
	{
		return chordRuleBuildInArr;
	}

    public struct ChordRuleBuildIn
    {
        public string ruleName;
        public int[] ruleArr;
    }





    /// <summary>
    /// Pairs each fret with the tuning entry at the same position, and emits notes from the last
    /// string to the first. A fret of -1 or below mutes that string. Each note is the open-string
    /// pitch plus the fret: 40 fretted at 3 gives 43. All notes get velocity 95. The tuning must
    /// have at least as many entries as fretArr.
    /// </summary>
    public static void PlayChordSound(ChordNodeInfor chordInfor)
    {
        Debug.Log("PlayChordSound fretArr= " + UtilTools.arrToString<int>(chordInfor.fretArr));
        int[] tuneArr = reversedTuneArr;
        List<int> noteList = new List<int>();
        List<int> velocityList = new List<int>();
        int stringNum = chordInfor.fretArr.Length;
        for (int i = 0; i < stringNum; i++)
        {
            int reversedIndex = stringNum - 1 - i;
            int fret = chordInfor.fretArr[reversedIndex];
            if (fret > -1)
            {
                noteList.Add(tuneArr[i] + fret);
                velocityList.Add(95);
            }
        }
        int channel = 0;
        int durationTick = -1;
        int playType = 2;

        MIDIToolbox.MidiToolbox.midiToolbox_playArpeggio(noteList.ToArray(), velocityList.ToArray(), channel, durationTick, playType);
    }


    /// <summary>
    /// Builds a fresh reversed copy on every read, so callers may change it without touching the
    /// stored tuning.
    /// </summary>
    public static int[] reversedTuneArr
    {
        get
        {
            int[] tuneArr = ApplicationData.GetGuitarTune();
            int[] reversedTuneArr = new int[tuneArr.Length];
            tuneArr.CopyTo(reversedTuneArr, 0);
            System.Array.Reverse(reversedTuneArr, 0, reversedTuneArr.Length);
            return reversedTuneArr;
        }
    }

    public static T[] ReverseArr<T>(T[] arr)
    {
        T[] reversedArr = new T[arr.Length];
        arr.CopyTo(reversedArr, 0);
        System.Array.Reverse(reversedArr, 0, reversedArr.Length);
        return reversedArr;
    }
}
