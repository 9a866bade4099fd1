/*
 * Converts between MIDI note numbers, frequencies in Hz and note names, and builds tuner rules
 * whose acceptance windows split the gaps between neighbouring target frequencies. getFreNew and
 * getPitch are inverse equal-temperament formulas anchored at note 69 = 440 Hz.
 * getPitchName(float) first rounds the frequency to a note with getPitch, then uses the same
 * octave and name lookup as the int overload. initSpecialTuner first builds one rule per key, then
 * sorts the frequencies and narrows each rule to the midpoints towards its neighbours.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Assets.Scripts.Tuner;
namespace Assets.Scripts.Utils
{
    class PitchUtil
    {

        public const float MinFre = 27;
        public const float MaxFre = 2000;

        /// <summary>
        /// Accepted frequency range for getPitchName(float); at 16 Hz getPitch gives 12, so the
        /// note index stays non-negative.
        /// </summary>
        public const float minPitchFre = 16;
        public const float maxPitchFre = 15805;
        static private string[] PitchNameArr1 = new string[] { "C","C#", "D", "D#", "E", "F","F#", "G", "G#", "A","A#", "B" };
        static private string[] PitchNameArr2 = new string[] { "C", "Db", "D", "Eb", "E", "F", "Gb", "G","Ab", "A", "Bb", "B" };
        static Dictionary<int, float> midiPitchMap = new Dictionary<int, float>();

        /// <summary>
        /// Returns null when info.keys is null, and reads info.values with the same index as keys.
        /// The ±interval window set in the first loop is always replaced by the second loop.
        /// </summary>
        public static TunerRule[] initSpecialTuner(BIT.TunerInfo info,int interval = 20)
        {

            int len = 0;
            int preIndex = 0;
            if (info.keys == null)
            {
                return null;
            }
            len = info.keys.Length;
            TunerRule[] rules = new TunerRule[len];
            List<float> freList = new List<float>(); 
            for (int i = 0; i < len; i++)
            {
                string key = info.keys[i];
                int pitch = info.values[i];
                float fre = getFreNew(pitch);
                freList.Add(fre);
                TunerRule rule = new TunerRule(i,key, fre, fre - interval, fre + interval,6,key.ToLower());
                rules[i] = rule;
            }
            freList.Sort();
            //重新设定有边界
            float minFre = 30;
            float maxFre = 1000;
            for (int i = 0; i < len; i++)
            {
                TunerRule rule = rules[i];
                float fre = rule.fre;
                // The rule's rank in the sorted list decides which neighbours bound it.
                preIndex = freList.IndexOf(fre);
                // The lowest target has no lower neighbour, so it extends down to MinFre (27 Hz);
                // the highest extends up to MaxFre (2000 Hz).
                if(preIndex == 0)
                {
                    minFre = MinFre;
                }
                else
                {
                    minFre = freList[preIndex - 1];
                    minFre +=2;
                    // The bound is halfway to the neighbour after pulling the neighbour 2 Hz
                    // closer. For 440 Hz above 392 Hz: 394, then 440 - 46/2 = 417 Hz.
                    minFre = fre - (fre - minFre) / 2;
                }

                if(preIndex == len-1)
                {
                    maxFre = MaxFre;
                }
                else
                {
                    maxFre = freList[preIndex + 1];
                    maxFre -=2;
                    // For 440 Hz below 493.88 Hz: 491.88, then 440 + 51.88/2 = 465.94 Hz.
                    maxFre = fre + (maxFre - fre) / 2;
                }
                rule.minFre = minFre;
                rule.maxFre = maxFre;
                rules[i] = rule;
            }
            Debug.Log("setRule_______");

            return rules;

        }

        public static float getFreNew(int picth)
        {
            double p = 0;
            int div = 2;
            // Semitones away from A4, divided into octaves. Note 81 gives 1, so 2^1 * 440 = 880
            // Hz.
            double dIndex = (float)(picth - 69) / 12f;
            p = Math.Pow(div, dIndex) * 440;
            return (float)p;
        }

        public static int getPitch(float fre)
        {
            int pitch = 0;
            double td = fre;
            // Adding 0.5 before the int cast rounds to the nearest note for positive values. For
            // 450 Hz, 12*log2(450/440) ≈ 0.39, so 69.39 + 0.5 truncates to 69.
            pitch = (int)(69 + Math.Log(td / 440, 2) * 12 + 0.5);
            return pitch;

        }


        //flatMode 升调还是降调
        public static string getPitchName(int pitch,bool flatMode = false)
        {
            string pitchName = string.Empty;
            int s;
            int n;
            if (pitch < 0 || pitch > 127)
            {
                return string.Empty;
            }
            // Octave numbering puts note 60 in octave 4. For 60: s = 4 and n = 0, giving "C4"; 61
            // gives "C#4", or "Db4" in flat mode.
            s = (int)pitch/12-1;
            n = pitch % 12;
            if (flatMode)
            {
                pitchName = PitchNameArr2[n] + s;
            }
            else
            {
                //升调
                pitchName = PitchNameArr1[n] + s;
            }
            return pitchName;

        }

        public static string getPitchName(float fre, bool flatMode = false)
        {
            string pitchName = string.Empty;
            int pitch = 0;
            int s;
            int n;
            // Outside 16–15805 Hz no name is produced and an empty string is returned.
            if (fre > maxPitchFre || fre < minPitchFre)
            {
                return string.Empty;
            }
            pitch = getPitch(fre);
            s = (int)pitch / 12-1;
            n = pitch % 12;
            if (flatMode)
            {
                pitchName = PitchNameArr2[n] + s;
            }
            else
            {
                pitchName = PitchNameArr1[n] + s;
            }
            return pitchName;
        }
    }
}
