/*
 * Converts guitar or ukulele fingerings into note frequencies and packs reference frequency data
 * into unmanaged memory. Fingerings arrive as flat int arrays of (1-based string, fret) pairs.
 * convertSoundToFre maps one pair by finding the open string's value in baseFreArr and stepping
 * forward one entry per fret. convertSoundArrToFreArr and validFreArr both build on that lookup,
 * and validFreArr filters its candidates through _freInArr. unConvertAudioSFFT fills an
 * AudioSFFT_Internal.ReferData block plus one buffer per non-null array, and sendReferData
 * releases all of them afterwards.
 */
using System.Collections.Generic;
using System;
using System.Runtime.InteropServices;
using PtrConvert;
using UnityEngine;
using LorraVel;
using Utilities;

namespace AlveLor
{
    public class AudioSFFT
    {
        static IntPtr audioSFFTPtr = IntPtr.Zero;

        public AudioSFFT()
        {
        }

        public static void create()
        {
        }

        #region  根据用户节胡 计算频率
        /// <summary>
        /// 根据弦序转为频率值
        /// </summary>
        static float[] baseFreArr = new float[] {              82.4f, 87.3f, 92.5f, 98, 103.8f, 110, 116.5f, 123.5f, 130.8f, 138.6f,
                                    146.8f, 155.6f, 164.8f, 174.6f, 185.0f, 196, 207.7f, 220, 233.1f, 246.9f, 261.6f, 277.2f,
                                    293.7f, 311.1f, 329.6f, 349.2f, 370, 392, 415.3f, 440, 466.2f, 493.9f,
                                    523.3f, 554.4f, 587.3f, 622.3f, 659.3f, 698.5f, 740, 784, 830.6f, 880, 932.3f,
                                    987.8f, 1046.5f, 1108.7f, 1174.7f, 1244.6f };

        /// <summary>
        /// Open-string values indexed by string number minus one; each value appears in baseFreArr,
        /// so findIndexOfArr can locate the starting entry for fret 0.
        /// </summary>
        static float[] guitarBaseFreIndex = new float[] { 329.6f, 246.9f, 196f, 146.8f, 110.0f, 82.4f };

        static float[] ukuleleBaseFreIndex = new float[] { 440f, 329.6f, 261.6f, 392f };
        #endregion

        /// <summary>
        /// Maps each (string, fret) pair to a frequency, sorts ascending, then drops
        /// near-duplicates and octave repeats. Example for six strings with {6,0,5,2}: string 6
        /// gives 82.4 at table index 0, and string 5 starts at 110 (index 5) and moves two entries
        /// to 123.5, so the result is {82.4, 123.5}.
        /// </summary>
        public static float[] convertSoundArrToFreArr(int stringNum, int[] soundArr, int capo = 0)
        {
            float[] freArr;
            int halfLen = soundArr.Length / 2;
            freArr = new float[halfLen];
            for (int i = 0; i < halfLen; i++)
            {
                int strIndex = soundArr[i * 2] - 1;//弦
                int fretIndex = soundArr[i * 2 + 1];//品 
                //capo在这忽略掉
                float fre = convertSoundToFre(stringNum, strIndex, fretIndex, 0);
                freArr[i] = fre;
            }
            //对频率进行排序
            List<float> tmpFreList = new List<float>(freArr);//临时的频率数组
            tmpFreList.Sort();
            List<float> removeList = new List<float>();
            // Because the list is sorted, each value is compared only with smaller ones and is
            // discarded if it lies within 1 of one of them, or is 2 or 4 times one of them to
            // within 0.01, as with 220 after 110.
            for (int i = 1; i < halfLen; i++)
            {
                var a = tmpFreList[i];
                for (int k = 0; k < i; k++)
                {
                    var b = tmpFreList[k];
                    if (Math.Abs(a - b) < 1)
                    {
                        removeList.Add(a);
                    }
                    if (Math.Abs(a / b - 2) < 0.01 || Math.Abs(a / b - 4) < 0.01)
                    {
                        removeList.Add(a);
                    }
                }
            }
            // A value can be queued more than once when it matches several lower values, and each
            // Remove call deletes only the first equal entry.
            for (int i = 0; i < removeList.Count; i++)
            {
                tmpFreList.Remove(removeList[i]);
            }

            freArr = tmpFreList.ToArray();

            return freArr;
        }


        /// <summary>
        /// Only stringNum 6 and 4 pick an open-string table; strIndex is zero-based here, and the
        /// fret and capo offsets are added as whole table steps.
        /// </summary>
        public static float convertSoundToFre(int stringNum, int strIndex, int fretIndex, int capo = 0)
        {

            float baseFre = 0;
            float freVal = 0;
            if (stringNum == 6)
                baseFre = guitarBaseFreIndex[strIndex];//基准频率索引
            if (stringNum == 4)
                baseFre = ukuleleBaseFreIndex[strIndex];
            int i = findIndexOfArr(baseFreArr, baseFre);
            int _index = i + fretIndex + capo;
            freVal = baseFreArr[_index];

            return freVal;
        }
        /// <summary>
        /// Linear search by exact float equality, which works because the open-string arrays use
        /// the same literals as baseFreArr.
        /// </summary>
        private static int findIndexOfArr(float[] arr, float val)
        {
            int i = 0;
            int arrLen = arr.Length;

            for (; i < arrLen; ++i)
            {
                if (arr[i] == val)
                {
                    return i;
                }
            }
            // Reached only when val is absent, so the result equals arr.Length.
            return i;
        }

        /// <summary>
        /// The three ref pointers receive the array buffers allocated by unConvertAudioSFFT, so
        /// that each one can be freed together with the struct block; a buffer is created only for
        /// a non-null array, so zero pointers are skipped.
        /// </summary>
        public static void sendReferData(ReferData data)
        {
            IntPtr rPtr = IntPtr.Zero;
            IntPtr tPtr = IntPtr.Zero;
            IntPtr vPtr = IntPtr.Zero;
            IntPtr referPtr = unConvertAudioSFFT(data, ref rPtr, ref tPtr, ref vPtr);
            if (rPtr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(rPtr);
            }
            if (tPtr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(tPtr);
            }
            if (vPtr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(vPtr);
            }
            Marshal.FreeHGlobal(referPtr);
        }

        /// <summary>
        /// Allocates a block sized to the internal struct and copies the scalar fields into it.
        /// Each non-null managed array is also placed in its own buffer, and that pointer is stored
        /// both in the struct and in the matching ref argument. The caller owns all of these
        /// allocations.
        /// </summary>
        public static IntPtr unConvertAudioSFFT(ReferData referData, ref IntPtr rPtr, ref IntPtr tPtr, ref IntPtr vPtr)
        {
            IntPtr ptrForst = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(AudioSFFT_Internal.ReferData)));
            AudioSFFT_Internal.ReferData audioSFFt;
            audioSFFt = new AudioSFFT_Internal.ReferData();
            if (referData.referFreArr != null)
            {
                IntPtr ptrReferFre = PtrConvert.PtrConvert.unConvertArr<float>(referData.referFreArr, false);
                audioSFFt.referFreArr = ptrReferFre;
                // The length is taken from the length field of referData, not from the array
                // itself.
                audioSFFt.referFreLength = referData.referFreLength;
                rPtr = ptrReferFre;
            }

            if (referData.tieFreArr != null)
            {
                IntPtr ptrTieFre = PtrConvert.PtrConvert.unConvertArr<float>(referData.tieFreArr, false);
                audioSFFt.tieFreArr = ptrTieFre;
                audioSFFt.tieFreLength = referData.tieFreLength;
                tPtr = ptrTieFre;
            }

            if (referData.validFreArr != null)
            {
                IntPtr ptrValidFre = PtrConvert.PtrConvert.unConvertArr<float>(referData.validFreArr, false);
                audioSFFt.validFreArr = ptrValidFre;
                audioSFFt.validFreLength = referData.validFreLength;
                vPtr = ptrValidFre;
            }

            audioSFFt.timestamp = referData.timestamp;
            audioSFFt.beatIndex = referData.beatIndex;
            audioSFFt.duration = referData.duration;
            audioSFFt.isBeforeSame = referData.isBeforeSame;
            audioSFFt.enableDetectEndPoint = referData.enableDetectEndPoint;
            PtrConvert.PtrConvert.StructureToPtr(audioSFFt, ptrForst, false);
            return ptrForst;
        }

        /// <summary>
        /// 计算需要媒体库去掉的value值
        /// </summary>
        /// <param name="soundArr"></param>
        /// <param name="stringNum"></param>
        /// <param name="capo"></param>
        /// <param name="sfft_referFreArr"></param>
        /// <param name="sfft_tieFreArr"></param>
        /// <returns></returns>
        public static float[] validFreArr(int[] soundArr, int stringNum, int capo, float[] sfft_referFreArr, float[] sfft_tieFreArr)
        {
            // Collects open-position alternatives for the strings being fretted, leaving out any
            // that match a reference or tie frequency; the result stays empty for fewer than three
            // pairs.
            var canRemoveFreArr = new List<float>();
            int soundArr_len = soundArr.Length;
            int freArr_Len = soundArr_len / 2;
            if (freArr_Len >= 3)
            {
                int index = 0;
                // Fixed to six slots, so at most six fretted pairs are recorded.
                int[] strArr = new int[6];
                int[] fretArr = new int[6];
                for (int i = 0; i < freArr_Len; i++)
                {
                    int strIndex = soundArr[i * 2];
                    int fretIndex = soundArr[i * 2 + 1];
                    // Open strings (fret 0) are left out.
                    if (fretIndex > 0)
                    {
                        strArr[index] = strIndex;
                        fretArr[index] = fretIndex;
                        index++;
                    }
                }

                // Candidates are produced only when at most 3 strings (four-string instrument) or
                // 5 strings (otherwise) are fretted.
                if (index <= (stringNum == 4 ? 3 : 5))
                {
                    for (int i = 0; i < index; i++)
                    {
                        int strIndex = strArr[i];
                        int fretIndex = fretArr[i];
                        // Frets 0 to fretLen-1 are tried, so the candidates are either the open
                        // string alone or frets 0 to 2.
                        int fretLen = Singleton<ApplicationData>.Instance.sfftValidOnly ? 1 : 3;
                        for (int j = 0; j < fretLen; j++)
                        {
                            // Skips the fret actually played. Example: string 5 at fret 2 with
                            // fretLen 3 yields 110 (fret 0) and 116.5 (fret 1).
                            if (j != fretIndex)
                            {
                                float fre = convertSoundToFre(stringNum, strIndex - 1, j, 0);
                                //排除参考频率弦
                                if (!_freInArr(fre, sfft_referFreArr) && !_freInArr(fre, sfft_tieFreArr))
                                {
                                    canRemoveFreArr.Add(fre);
                                }
                            }
                        }
                    }
                }
            }
            canRemoveFreArr.Sort();
            float[] canRemoveFreArr2 = canRemoveFreArr.ToArray();
            return canRemoveFreArr2;
        }

        public static bool _freInArr(float fre, float[] freArr)
        {
            var freArrLen = freArr.Length;
            for (int i = 0; i < freArrLen; i++)
            {
                // A match is within 1 of the value itself, of half of it, or of double it; for
                // example, 110 matches 220 through fre*2.
                if (Math.Abs(fre - freArr[i]) <= 1 || Math.Abs(fre * 2 - freArr[i]) <= 1 || Math.Abs(fre - freArr[i] * 2) <= 1)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
