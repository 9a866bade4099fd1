/*
 * Wraps the native_audio library for Unity code. The AndroidAudio class turns managed delegates,
 * strings, bools and int arrays into pointers, ints or bytes, then forwards them to the extern
 * functions declared in AndroidAudio_Internal. Callback registration converts each delegate with
 * Marshal.GetFunctionPointerForDelegate, and only the tuner delegate is also kept in a static
 * field. String arguments are copied into unmanaged ANSI memory, which is released as soon as the
 * native call returns. Chord arrays pass through PtrConvert on the way in, and native float
 * results are copied back into managed arrays.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace AndroidAudio
{
    /// <summary>
    /// Static facade over AndroidAudio_Internal in which each method prepares the arguments for one
    /// native call; its only state is the two type constants and the stored tuner delegate.
    /// </summary>
    internal class AndroidAudio
    {
        /// <summary>
        /// Type code that registerPCMCallBack passes to the native registerCallback.
        /// </summary>
        private static int PCM_TYPE = 3;
        private static int CHORD_TYPE = 4;
        // 交给原生库的调音回调要一直被引用，防止被 GC 回收
        private static Delegate tunerCallback;
        /// <summary>
        /// 注册音准识别回调
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="hander"></param>
        /// <param name="mode">识别类型</param>
        public static void registerTunerCallBack<T>(T hander, int mode) {

            IntPtr ptr = IntPtr.Zero;
            // The as cast yields null when hander is not a delegate, and
            // GetFunctionPointerForDelegate then throws ArgumentNullException before anything
            // reaches native code. Each call overwrites this field, so only the most recently
            // registered tuner delegate stays referenced here.
            tunerCallback = hander as Delegate;
            ptr = Marshal.GetFunctionPointerForDelegate(tunerCallback);
            AndroidAudio_Internal.registerTunerCallback(ptr, mode);
        }

        /// <summary>
        /// 注册PCM转换方式
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="hander"></param>
        public static void registerPCMCallBack<T>(T hander, int type) {

            IntPtr ptr = IntPtr.Zero;
            ptr = Marshal.GetFunctionPointerForDelegate(hander as Delegate);
            // Registers the pointer under the fixed PCM_TYPE code, 3.
            AndroidAudio_Internal.registerCallback(ptr, PCM_TYPE);
        }

        /// <summary>
        /// 注册声音识别回调
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="callBack"></param>
        /// <param name="mode"></param>
        public static void registerRecognizeCallback<T>(T callBack, int mode) {
            IntPtr ptr = IntPtr.Zero;
            // The delegate is not stored here, unlike the tuner path, so the caller must keep it
            // reachable for as long as native code may call through the pointer.
            ptr = Marshal.GetFunctionPointerForDelegate(callBack as Delegate);
            AndroidAudio_Internal.registerRecognizeCallback(ptr, mode);
        }

        /// <summary>
        /// 注册和弦识别回调
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="hander"></param>
        /// <param name="mode"></param>
        public static void registerChordCallBack<T>(T hander, int mode) {

            IntPtr ptr = IntPtr.Zero;
            ptr = Marshal.GetFunctionPointerForDelegate(hander as Delegate);
            AndroidAudio_Internal.registerChordCallBack(ptr, mode);
        }

        /// <summary>
        /// 设置和弦的识别频率数组
        /// </summary>
        /// <param name="tuneArr"></param>
        /// <param name="capo"></param>
        /// <param name="key"></param>
        public static void setChordInfor(int[] tuneArr, int capo, int key) {
            IntPtr pArr;
            int length = 0;
            // A null tuneArr throws NullReferenceException here. The length passed on is the
            // element count, not a byte size.
            length = tuneArr.Length;
            // int-byte
            pArr = PtrConvert.PtrConvert.unConvertArr<int>(tuneArr);
            AndroidAudio_Internal.setChordInitInfo(pArr, capo, key, length);
        }

        /// <summary>
        /// 设置和弦的直接识别频
        /// </summary>
        /// <param name="dataArr"></param>
        public static float[] setChordFreArr(int[] dataArr) {
            IntPtr pArr;
            IntPtr retArr;
            float[] ret = null;
            int length = dataArr.Length;
            //int-byte
            pArr = PtrConvert.PtrConvert.unConvertArr<int>(dataArr);
            // Native code receives the element count of the int input and returns a pointer to
            // float results.
            retArr = AndroidAudio_Internal.setChordFreArr(pArr, length);
            // Half the input count is read back as floats, so 8 input ints give a 4-element float
            // array, and an odd count such as 7 gives 3.
            ret = PtrConvert.PtrConvert.convertGenericArr<float,float>(retArr, length / 2);
            //释放内存
            Marshal.FreeHGlobal(pArr);
            return ret;
        }

        /// <summary>
        /// 创建uri播放器
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        public static int createUriAudioPlayer(string filepath) {
            int ret = 0;
            IntPtr pFile = IntPtr.Zero;
            // A null or empty path skips the native call, and the method returns 0.
            if (!string.IsNullOrEmpty(filepath)) {
                pFile = Marshal.StringToHGlobalAnsi(filepath);
                ret = AndroidAudio_Internal.createUriAudioPlayer(pFile);
                // The ANSI copy is freed right after the call, so native code has to copy the path
                // if it needs it later.
                Marshal.FreeHGlobal(pFile);
            }
            return ret;
        }
        /// <summary>
        /// 设置文件的地址
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        public static int setUriPlayerUri(string filepath) {
            int ret = 0;
            IntPtr pFile = IntPtr.Zero;
            if (!string.IsNullOrEmpty(filepath)) {
                pFile = Marshal.StringToHGlobalAnsi(filepath);
                ret = AndroidAudio_Internal.setUriPlayerUri(pFile);
                Marshal.FreeHGlobal(pFile);
            }
            return ret;
        }

        /// <summary>
        /// 设置文件是否播放
        /// </summary>
        /// <param name="bPlay"></param>
        public static void setUriAudioPlaying(bool bPlay) {
            // Native code takes the flag as a byte, with true sent as 1 and false as 0. The IntPtr
            // that the native function returns is discarded.
            byte byt = (byte)(bPlay ? 1 : 0);
            AndroidAudio_Internal.setUriAudioPlaying(byt);
        }


        /// <summary>
        /// 直接跳转时间
        /// </summary>
        /// <param name="ms"></param>
        public static void seekUriPlayerToMs(int ms) {
            AndroidAudio_Internal.seekUriPlayerToMs(ms);
        }

        /// <summary>
        /// 初始化静音片段的处理
        /// </summary>
        public static void initSilence(string mp3Path,string PcmPath,int orgSampling,int delay) {
            IntPtr mp3 = IntPtr.Zero;
            IntPtr pcm = IntPtr.Zero;
            // Only mp3Path is checked. When it is null or empty, neither path is converted and
            // native initSilence is not called.
            if (!string.IsNullOrEmpty(mp3Path)) {
                mp3 = Marshal.StringToHGlobalAnsi(mp3Path);
                pcm = Marshal.StringToHGlobalAnsi(PcmPath);
                AndroidAudio_Internal.initSilence(mp3, pcm, orgSampling, delay);
                Marshal.FreeHGlobal(mp3);
                Marshal.FreeHGlobal(pcm);
            }
        }
    }
    /// <summary>
    /// Extern declarations for the native_audio library. Each one binds by its method name to an
    /// exported native function under default marshalling, which is why the wrapper above hands
    /// over plain pointers, ints and bytes.
    /// </summary>
    class AndroidAudio_Internal
    {
        [DllImport("native_audio")]
        public static extern IntPtr createEngine();

        [DllImport("native_audio")]
        public static extern int createAudioRecorder(int samplingrate);

        [DllImport("native_audio")]
        public static extern int createAudioRecorderMode(int samplingrate, int audioMode);

        /// <summary>
        /// Generic registration keyed by a type code, which the wrapper sets to PCM_TYPE.
        /// </summary>
        [DllImport("native_audio")]
        public static extern void registerCallback(IntPtr pf, int type);

        [DllImport("native_audio")]
        public static extern void registerTunerCallback(IntPtr pf, int mode);

        [DllImport("native_audio")]
        public static extern void registerRecognizeCallback(IntPtr pf, int mode);

        [DllImport("native_audio")]
        public static extern void registerChordCallBack(IntPtr pf, int mode);

        [DllImport("native_audio")]
        public static extern void setAudioMode(int mode);
        [DllImport("native_audio")]
        public static extern void setChordInitInfo(IntPtr tunerArr, int capo, int key, int length);
        /// <summary>
        /// Returns a pointer to float results, which setChordFreArr reads as length/2 elements.
        /// </summary>
        [DllImport("native_audio")]
        public static extern IntPtr setChordFreArr(IntPtr dataArr, int length);
        [DllImport("native_audio")]
        public static extern void freeChord();

        [DllImport("native_audio")]
        public static extern IntPtr startRecording();
        [DllImport("native_audio")]
        public static extern IntPtr stopRecording();

        //---------------UriPlayer------------------
        [DllImport("native_audio")]
        public static extern int createUriAudioPlayer(IntPtr fileName);

        [DllImport("native_audio")]
        public static extern int setUriPlayerUri(IntPtr fileName);

        /// <summary>
        /// Taking a byte avoids the default four-byte BOOL marshalling that a bool parameter would
        /// get.
        /// </summary>
        [DllImport("native_audio")]
        public static extern IntPtr setUriAudioPlaying(byte isPlay);

        [DllImport("native_audio")]
        public static extern void seekUriPlayerToMs(int millisecond);

        //--------------Silence-------------------------
        [DllImport("native_audio")]
        public static extern void setSilence(int mode);
        [DllImport("native_audio")]
        public static extern void initSilence(IntPtr mp3Path,IntPtr PcmPath, int orgSampling,int delay);


        /// <summary>
        /// 从一个点开始播放
        /// </summary>
        /// <param name="seekMs"></param>
    
        [DllImport("native_audio")]
        public static extern void startPlayAtMs(int seekMs);


        //-------------------------------------------

        [DllImport("native_audio")]
        public static extern IntPtr shutdown();
    }






}
