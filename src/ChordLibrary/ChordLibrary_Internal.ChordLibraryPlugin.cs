/*
 * Declares the P/Invoke entry points of the native ChordLibrary plugin: standalone chord_ helpers
 * and three object families, chordFretboard_, chordRecognize_ and chordClassify_. In each family,
 * _new writes a handle through a ref IntPtr, later calls take that handle first, and _free
 * releases it. Data getters return an int and write result pointers back through ref parameters,
 * and arrays cross the boundary as IntPtr, mostly with an explicit length.
 */
using System.Runtime.InteropServices;
using System;

namespace ChordLibrary
{
    public partial class ChordLibrary_Internal
    {
		/// <summary>
		/// DllImport resolves this name to the platform's library file, such as ChordLibrary.dll on
		/// Windows or libChordLibrary.so on Linux-based targets.
		/// </summary>
		private const string PluginName = "ChordLibrary";
	
		[DllImport(PluginName)]
		public static extern int chord_isStroke(IntPtr arr, int length);

        /// <summary>
        /// Because nameArr is a ref IntPtr, the native side writes back the address of the computed
        /// name array.
        /// </summary>
        [DllImport(PluginName)]
        public static extern void chord_calTransformNameArr(IntPtr chordName, int num, IntPtr arr, int length, ref IntPtr nameArr, int flag);

        [DllImport(PluginName)]
        public static extern int chord_calFinger(IntPtr fretPtr, IntPtr fingerPtr, int length);

        [DllImport(PluginName)]
        public static extern int chord_calFinger1(IntPtr fretPtr, IntPtr fingerPtr, int length);

        [DllImport(PluginName)]
        public static extern int chordFretboard_new(ref IntPtr ptr);

        [DllImport(PluginName)]
        public static extern void chordFretboard_setTune(IntPtr ptr, IntPtr tuneArr, int length);

        /// <summary>
        /// The third parameter is named tuneArr, yet ChordFretboard.setRule passes its rule array
        /// through it.
        /// </summary>
        [DllImport(PluginName)]
        public static extern void chordFretboard_setRule(IntPtr ptr, int baseChord, IntPtr tuneArr, int length);

        [DllImport(PluginName)]
        public static extern void chordFretboard_enableTransform(IntPtr ptr, int flag);

        [DllImport(PluginName)]
        public static extern void chordFretboard_exec(IntPtr ptr);

        [DllImport(PluginName)]
        public static extern void chordFretboard_execFirst(IntPtr ptr, int transformIndex, int coefIndex, int lowFret);

        [DllImport(PluginName)]
        public static extern int chordFretboard_getChordData(IntPtr ptr, ref IntPtr chordArrArr, ref IntPtr fingerArrArr, ref IntPtr nameArrArr, ref IntPtr coefArrPtr, ref IntPtr transformArrPtr);

        [DllImport(PluginName)]
        public static extern int chordFretboard_getMusicalLength(IntPtr ptr);

        [DllImport(PluginName)]
        public static extern int chordFretboard_getStringNum(IntPtr ptr);

        [DllImport(PluginName)]
        public static extern void chordFretboard_debug(IntPtr ptr, int flag);

        [DllImport(PluginName)]
        public static extern void chordFretboard_free(IntPtr ptr);

        [DllImport(PluginName)]
        public static extern int chordRecognize_new(ref IntPtr ptr);

        [DllImport(PluginName)]
        public static extern void chordRecognize_setTune(IntPtr ptr, IntPtr tuneArr, int length);

        /// <summary>
        /// No length argument accompanies arr or transformFlag.
        /// </summary>
        [DllImport(PluginName)]
        public static extern void chordRecognize_search(IntPtr ptr, IntPtr arr, IntPtr transformFlag);

        [DllImport(PluginName)]
        public static extern int chordRecognize_getSearchData(IntPtr ptr, ref IntPtr searchNameArr, ref IntPtr searchArrArr, ref IntPtr searchRootArr, ref IntPtr searchLenArr);

        [DllImport(PluginName)]
        public static extern void chordRecognize_debugSearch(IntPtr ptr);

        [DllImport(PluginName)]
        public static extern void chordRecognize_free(IntPtr ptr);

        [DllImport(PluginName)]
        public static extern int chordClassify_new(ref IntPtr ptr);

        /// <summary>
        /// The second argument is a fretboard handle, such as ChordFretboard.chordFretboardPtr, so
        /// classification reads from an object made by chordFretboard_new.
        /// </summary>
        [DllImport(PluginName)]
        public static extern void chordClassify_exec(IntPtr ptr, IntPtr chordFretboard);

        /// <summary>
        /// Results come in four levels, simple, middle, high and complex, each as a pointer to an
        /// index-array table plus a pointer to the matching lengths.
        /// </summary>
        [DllImport(PluginName)]
        public static extern int chordClassify_getClassifyData(IntPtr ptr, ref IntPtr simpleIndexArrArr, ref IntPtr simpleLenArr, ref IntPtr middleIndexArrArr, ref IntPtr middleLenArr,
                                                                        ref IntPtr highIndexArrArr, ref IntPtr highLenArr, ref IntPtr complexIndexArrArr, ref IntPtr complexLenArr);


        [DllImport(PluginName)]
        public static extern void chordClassify_debug(IntPtr ptr);

        [DllImport(PluginName)]
        public static extern void chordClassify_free(IntPtr ptr);
    }
}
