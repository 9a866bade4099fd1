/*
 * Plain struct layout for one reference-data record: scalars plus unmanaged array pointers with
 * their lengths. unConvertAudioSFFT sizes and copies it into unmanaged memory.
 */
using System;
using PtrConvert;

namespace AlveLor
{
    public class AudioSFFT_Internal
    {
        public struct ReferData
        {
            public ulong timestamp;
            public int beatIndex;
            public float duration;
            public IntPtr  referFreArr;
            public int referFreLength;
            public int isBeforeSame;
            public int enableDetectEndPoint;
            public IntPtr tieFreArr;
            public int tieFreLength;
            public IntPtr validFreArr;
            public int validFreLength;
        }

        public AudioSFFT_Internal()
        {
        }
    }
}
