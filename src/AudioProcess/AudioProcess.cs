using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.InteropServices;

namespace AudioProcess
{
    /// <summary>
    /// 音频引擎（麦克风节奏识别、调音、和弦识别、伴奏音轨、延迟校准）的托管封装，识别与播放在原生库 AudioProcess 中完成。
    /// create 的 mode 与 audioCallBackWith 的 mode 为同一组类型位：1 节奏识别，2 调音，16 和弦识别。
    /// </summary>
    public class AudioProcess
    {
        const string PluginName = "AudioProcess";

        public static class AudioType
        {
            public const int kAudioTypeMIDIMessage = 1;
        }

        // 交给原生库的回调要一直被引用，防止被 GC 回收
        private static readonly Dictionary<int, Delegate> callbacks = new Dictionary<int, Delegate>();
        private static ChordToneCallBackDelegate chordToneCallback;
        private static ChordCallBackDelegateLocal chordLocalCallback;
        private static RecordVolumeDelegate recordVolumeCallback;
        private static AndroidCallbackHelper.DelayTimeCallback delayTimeCallback;

        // 原生库在自己的线程上采集与识别，结果经 Loom 交回主线程，由 audioProcess_runCallbacks 调用各个回调
        private delegate void PostDelegate();
        private static readonly PostDelegate postCallback = onPost;

        static AudioProcess()
        {
            audioProcess_setPost(Marshal.GetFunctionPointerForDelegate(postCallback));
        }

        [AOT.MonoPInvokeCallback(typeof(PostDelegate))]
        private static void onPost()
        {
            Loom.QueueOnMainThread(audioProcess_runCallbacks);
        }

        [DllImport(PluginName, EntryPoint = "audioProcess_create")]
        public static extern void create(float sampleRate, int mode, int flag);
        [DllImport(PluginName, EntryPoint = "audioProcess_init")]
        public static extern void audioInit();
        [DllImport(PluginName, EntryPoint = "audioProcess_resetAudioSession")]
        public static extern void resetAudioSession();
        [DllImport(PluginName, EntryPoint = "audioProcess_start")]
        public static extern void start();
        [DllImport(PluginName, EntryPoint = "audioProcess_pause")]
        public static extern void pause();
        [DllImport(PluginName, EntryPoint = "audioProcess_free")]
        public static extern void free();
        [DllImport(PluginName, EntryPoint = "audioProcess_debugFree")]
        public static extern void debugFree(int flag);
        [DllImport(PluginName, EntryPoint = "audioProcess_startTune")]
        public static extern void startTune();
        [DllImport(PluginName, EntryPoint = "audioProcess_startChordTune")]
        public static extern void startChordTune();
        [DllImport(PluginName, EntryPoint = "audioProcess_enableCal")]
        public static extern void enableCal(int flag);
        [DllImport(PluginName, EntryPoint = "audioProcess_enableChordCal")]
        public static extern void enableChordCal(int flag);
        [DllImport(PluginName, EntryPoint = "audioProcess_enableTuneCal")]
        public static extern void enableTuneCal(int flag);
        [DllImport(PluginName, EntryPoint = "audioProcess_enableES")]
        public static extern void enableES(int flag);
        [DllImport(PluginName, EntryPoint = "audioProcess_enableRecognize")]
        public static extern void enableRecognize(int flag);
        [DllImport(PluginName, EntryPoint = "audioProcess_enableRecordVolumeCal")]
        public static extern void enableRecordVolumeCal(int flag);
        [DllImport(PluginName, EntryPoint = "audioProcess_setTuneType")]
        public static extern void setTuneType(int type);
        [DllImport(PluginName, EntryPoint = "audioProcess_setPlayType")]
        public static extern void setPlayType(int type);
        [DllImport(PluginName, EntryPoint = "audioProcess_getTimeStamp")]
        public static extern ulong getTimeStamp();
        // 开启 SFFT 时由原生库按偏移时间重新给出识别状态
        [DllImport(PluginName, EntryPoint = "audioProcess_getNewStatus")]
        public static extern int getNewStatus(int status, int offsetTime);
        [DllImport(PluginName, EntryPoint = "audioProcess_addAudioTrackFileName")]
        public static extern void addAudioTrackFileName(string fileName, int totalTime);
        [DllImport(PluginName, EntryPoint = "audioProcess_clearAllTracks")]
        public static extern void clearAllTracks();
        [DllImport(PluginName, EntryPoint = "audioProcess_playAllTracks")]
        public static extern void playAllTracks();
        [DllImport(PluginName, EntryPoint = "audioProcess_stopAllTracks")]
        public static extern void stopAllTracks();
        [DllImport(PluginName, EntryPoint = "audioProcess_setTrackStartTime")]
        public static extern void setTrackStartTime(int trackIndex, float time);
        [DllImport(PluginName, EntryPoint = "audioProcess_silentTrack")]
        public static extern void silentTrack(int trackIndex);
        [DllImport(PluginName, EntryPoint = "audioProcess_resumeSilentTrack")]
        public static extern void resumeSilentTrack(int trackIndex);
        [DllImport(PluginName, EntryPoint = "audioProcess_resetWriteRecordFile")]
        public static extern void resetWriteRecordFile();

        [DllImport(PluginName)]
        private static extern void audioProcess_setPost(IntPtr post);
        [DllImport(PluginName)]
        private static extern void audioProcess_runCallbacks();
        [DllImport(PluginName)]
        private static extern void audioProcess_setCallback(IntPtr callback, int mode);
        [DllImport(PluginName)]
        private static extern void audioProcess_setChordToneCallback(IntPtr callback);
        [DllImport(PluginName)]
        private static extern void audioProcess_setRecordVolumeCallback(IntPtr callback);
        [DllImport(PluginName)]
        private static extern void audioProcess_testDeviceAudioDelay(string fileName, IntPtr callback);
        [DllImport(PluginName)]
        private static extern void audioProcess_dispatch(ref AudioEventNative audioEvent);
        [DllImport(PluginName)]
        private static extern void audioProcess_setChordInfor(IntPtr tuneArr, int length, int capo, int key);
        // 返回 length / 2 个频率，内存归原生库
        [DllImport(PluginName)]
        private static extern IntPtr audioProcess_setChordFreArr(IntPtr dataArr, int length);

        // audioDispatch 交给原生库的布局
        [StructLayout(LayoutKind.Sequential)]
        private struct AudioEventNative
        {
            public ulong timeStamp;
            public double duration;
            public int beatIndex;
            public int adKey;
            public IntPtr soundArr;
            public int soundLength;
            public IntPtr tuneArr;
            public int tuneLength;
            public int sfftFlag;
            public int sfft_isFirst;
            public int sfft_isBeforeSame;
            public int sfft_enableDetectEndPoint;
            public IntPtr sfft_referFreArr;
            public int sfft_referFreLength;
            public IntPtr sfft_tieFreArr;
            public int sfft_tieFreLength;
            public IntPtr sfft_validFreArr;
            public int sfft_validFreLength;
        }

        // 和弦识别回调中 ToneData 的原生布局
        [StructLayout(LayoutKind.Sequential)]
        private struct ToneDataNative
        {
            public int chord_status;
            public int chord_validStatus;
            public int chord_length;
            public IntPtr chord_statusArr;
            public IntPtr chord_freArr;
        }

        /// <summary>
        /// 注册识别回调；ChordCallBackDelegateLocal 经和弦 ToneData 回调转成托管数组后调用
        /// </summary>
        public static void audioCallBackWith<T>(T callBack, int mode)
        {
            Delegate handler = callBack as Delegate;
            if (handler is ChordCallBackDelegateLocal)
            {
                chordLocalCallback = (ChordCallBackDelegateLocal)handler;
                setChordCallBack(onChordToneLocal);
                return;
            }
            handler = guarded(handler);
            if (handler == null)
            {
                callbacks.Remove(mode);
            }
            else
            {
                callbacks[mode] = handler;
            }
            audioProcess_setCallback(handler == null ? IntPtr.Zero : Marshal.GetFunctionPointerForDelegate(handler), mode);
        }

        public static void audioCallBackWith<T>(T callBack, CallbackStatus status)
        {
            audioCallBackWith(callBack, (int)status);
        }

        public static void audioCallBackWith(CallBackDelegate callBack, int mode)
        {
            audioCallBackWith<CallBackDelegate>(callBack, mode);
        }

        // 安卓上取消节奏识别的回调
        public static void setAndroidCallbackNone()
        {
            audioCallBackWith<CallBackDelegate>(null, 1);
        }

        public static void setChordCallBack(ChordToneCallBackDelegate callBack)
        {
            chordToneCallback = (ChordToneCallBackDelegate)guarded(callBack);
            audioProcess_setChordToneCallback(callBack == null ? IntPtr.Zero : Marshal.GetFunctionPointerForDelegate(chordToneCallback));
        }

        [AOT.MonoPInvokeCallback(typeof(ChordToneCallBackDelegate))]
        private static void onChordToneLocal(IntPtr toneDataArr, int length)
        {
            ToneData[] toneDatas = convertToneDataArr(toneDataArr, length);
            if (chordLocalCallback != null && toneDatas.Length > 0)
            {
                ToneData toneData = toneDatas[0];
                chordLocalCallback(toneData.chord_statusArr, toneData.chord_freArr, toneData.chord_status, length, toneData.chord_validStatus);
            }
        }

        // 原生库调用的回调：托管异常穿不过原生栈帧（进程会中止），可即时编译时在回调边上记下，如 Unity 记下原生回调中的异常，帧循环照常；IL2CPP 下直接使用原回调
        private static Delegate guarded(Delegate handler)
        {
            if (handler == null)
            {
                return null;
            }
#if ENABLE_IL2CPP
            return handler;
#else
            ParameterExpression[] args = Array.ConvertAll(handler.GetType().GetMethod("Invoke").GetParameters(), p => Expression.Parameter(p.ParameterType, p.Name));
            ParameterExpression e = Expression.Parameter(typeof(Exception), "e");
            Expression body = Expression.TryCatch(Expression.Invoke(Expression.Constant(handler), args),
                Expression.Catch(e, Expression.Call(typeof(UnityEngine.Debug).GetMethod("LogException", new[] { typeof(Exception) }), e)));
            return Expression.Lambda(handler.GetType(), body, args).Compile();
#endif
        }

        public static void setRecordVolumeCallback(RecordVolumeDelegate callBack)
        {
            recordVolumeCallback = (RecordVolumeDelegate)guarded(callBack);
            audioProcess_setRecordVolumeCallback(callBack == null ? IntPtr.Zero : Marshal.GetFunctionPointerForDelegate(recordVolumeCallback));
        }

        /// <summary>
        /// 播放文件并测量设备的音频延迟，结果经 AndroidCallbackHelper.delayTimeCallback 回到主线程
        /// </summary>
        public static void testDeviceAudioDelay(string fileName)
        {
            delayTimeCallback = onDelayTime;
            audioProcess_testDeviceAudioDelay(fileName, Marshal.GetFunctionPointerForDelegate(delayTimeCallback));
        }

        [AOT.MonoPInvokeCallback(typeof(AndroidCallbackHelper.DelayTimeCallback))]
        private static void onDelayTime(float percent, float delayTime)
        {
            Loom.QueueOnMainThread(() => AndroidCallbackHelper.instance.onDelayTime(percent, delayTime));
        }

        public static ToneData[] convertToneDataArr(IntPtr toneDataArr, int length)
        {
            ToneData[] toneDatas = new ToneData[Math.Max(0, length)];
            int size = Marshal.SizeOf(typeof(ToneDataNative));
            for (int i = 0; i < toneDatas.Length; i++)
            {
                ToneDataNative native = PtrConvert.PtrConvert.PtrToStructure<ToneDataNative>(PtrConvert.PtrConvert.Add(toneDataArr, i * size));
                ToneData toneData = new ToneData();
                toneData.chord_status = native.chord_status;
                toneData.chord_validStatus = native.chord_validStatus;
                toneData.chord_statusArr = PtrConvert.PtrConvert.convertGenericArr<int, int>(native.chord_statusArr, native.chord_length);
                toneData.chord_freArr = PtrConvert.PtrConvert.convertGenericArr<float, float>(native.chord_freArr, native.chord_length);
                toneDatas[i] = toneData;
            }
            return toneDatas;
        }

        public static void audioDispatch(AudioEvent audioEvent)
        {
            AudioEventNative native = new AudioEventNative();
            native.timeStamp = audioEvent.timeStamp;
            native.duration = audioEvent.duration;
            native.beatIndex = audioEvent.beatIndex;
            native.adKey = audioEvent._adKey;
            native.sfftFlag = audioEvent.sfftFlag;
            native.sfft_isFirst = audioEvent.sfft_isFirst;
            native.sfft_isBeforeSame = audioEvent.sfft_isBeforeSame;
            native.sfft_enableDetectEndPoint = audioEvent.sfft_enableDetectEndPoint;
            native.soundArr = toPtr(audioEvent.soundArr, out native.soundLength);
            native.tuneArr = toPtr(audioEvent._tuneArr, out native.tuneLength);
            native.sfft_referFreArr = toPtr(audioEvent.sfft_referFreArr, out native.sfft_referFreLength);
            native.sfft_tieFreArr = toPtr(audioEvent.sfft_tieFreArr, out native.sfft_tieFreLength);
            native.sfft_validFreArr = toPtr(audioEvent.sfft_validFreArr, out native.sfft_validFreLength);
            try
            {
                audioProcess_dispatch(ref native);
            }
            finally
            {
                Marshal.FreeHGlobal(native.soundArr);
                Marshal.FreeHGlobal(native.tuneArr);
                Marshal.FreeHGlobal(native.sfft_referFreArr);
                Marshal.FreeHGlobal(native.sfft_tieFreArr);
                Marshal.FreeHGlobal(native.sfft_validFreArr);
            }
        }

        private static IntPtr toPtr<T>(T[] arr, out int length) where T : unmanaged
        {
            length = arr == null ? 0 : arr.Length;
            return PtrConvert.PtrConvert.unConvertArr(arr, false);
        }

        /// <summary>
        /// 设置和弦识别的调弦（各弦 MIDI 音高）、变调夹与调
        /// </summary>
        public static void setChordInfor(int[] tuneArr, int capo, int key)
        {
            IntPtr pArr = PtrConvert.PtrConvert.unConvertArr(tuneArr, false);
            try
            {
                audioProcess_setChordInfor(pArr, tuneArr.Length, capo, key);
            }
            finally
            {
                Marshal.FreeHGlobal(pArr);
            }
        }

        /// <summary>
        /// 设置要识别的和弦（弦、品成对），返回每个音的频率
        /// </summary>
        public static float[] setChordFreArr(int[] dataArr)
        {
            IntPtr pArr = PtrConvert.PtrConvert.unConvertArr(dataArr, false);
            try
            {
                IntPtr retArr = audioProcess_setChordFreArr(pArr, dataArr.Length);
                return PtrConvert.PtrConvert.convertGenericArr<float, float>(retArr, dataArr.Length / 2);
            }
            finally
            {
                Marshal.FreeHGlobal(pArr);
            }
        }

        /// <summary>
        /// 和弦的品数组（下标 0 为第一弦，-1 不弹）转为 [弦下标, 品] 成对的数组；stringNum 为 -1 时取整个数组
        /// </summary>
        public static int[] fretArrToDataArr(sbyte[] fretArr, int capo, int stringNum)
        {
            int count = stringNum < 0 ? fretArr.Length : Math.Min(stringNum, fretArr.Length);
            List<int> dataList = new List<int>();
            for (int i = 0; i < count; i++)
            {
                if (fretArr[i] >= 0)
                {
                    dataList.Add(i);
                    dataList.Add(fretArr[i] + capo);
                }
            }
            return dataList.ToArray();
        }

        /// <summary>
        /// 两拍的声音（弦、品成对）是否相同，不计顺序
        /// </summary>
        public static bool isSameBeatSound(int[] soundArr1, int[] soundArr2)
        {
            if (soundArr1 == null || soundArr2 == null)
            {
                return soundArr1 == soundArr2;
            }
            if (soundArr1.Length != soundArr2.Length)
            {
                return false;
            }
            for (int i = 0; i + 1 < soundArr1.Length; i += 2)
            {
                bool found = false;
                for (int j = 0; j + 1 < soundArr2.Length && !found; j += 2)
                {
                    found = soundArr1[i] == soundArr2[j] && soundArr1[i + 1] == soundArr2[j + 1];
                }
                if (!found)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
