/*
 * Wraps a native chord classifier behind one static handle, so every call works on the same native
 * object. create allocates that object and must run first. exec classifies the fretboard given as
 * a native handle. getClassifyData then copies four result groups (simple, middle, high, complex)
 * out of native memory into managed jagged arrays. Each group arrives as an array of row pointers
 * plus a matching array of row lengths. free releases the native object at the end.
 */
using System;
using System.Runtime.InteropServices;
using PtrConvert;
using UnityEngine;

namespace ChordLibrary
{
    public class ChordClassify
    {
        /// <summary>
        /// Native handle filled by create and passed to every later native call; it is static, so
        /// all instances share it and the empty constructor does nothing.
        /// </summary>
        static IntPtr chordClassifyPtr = IntPtr.Zero;

        public ChordClassify(){}

        public static void create()
        {
            ChordLibrary_Internal.chordClassify_new(ref chordClassifyPtr);
        }

        public static void exec(IntPtr chordFretboardPtr)
        {
            ChordLibrary_Internal.chordClassify_exec(chordClassifyPtr, chordFretboardPtr);
        }

        public static int getClassifyData(out int[][] simpleIndexArrArr, out int[] simpleLenArr, out int[][] middleIndexArrArr, out int[] middleLenArr,
                                                                                                   out int[][] highIndexArrArr, out int[] highLenArr, out int[][] complexIndexArrArr, out int[] complexLenArr)
        {
            IntPtr simpleIndexArrArrPtr = IntPtr.Zero;
            IntPtr simpleLenArrPtr = IntPtr.Zero;
            IntPtr middleIndexArrArrPtr = IntPtr.Zero;
            IntPtr middleLenArrPtr = IntPtr.Zero;
            IntPtr highIndexArrArrPtr = IntPtr.Zero;
            IntPtr highLenArrPtr = IntPtr.Zero;
            IntPtr complexIndexArrArrPtr = IntPtr.Zero;
            IntPtr complexLenArrPtr = IntPtr.Zero;
            // The native call writes eight pointers and returns the row count; all four groups are
            // read with this same count, and each row's length comes from its group's length
            // array.
            int totalLen = ChordLibrary_Internal.chordClassify_getClassifyData(chordClassifyPtr, ref simpleIndexArrArrPtr, ref simpleLenArrPtr, ref middleIndexArrArrPtr, ref middleLenArrPtr,
                                                                                                         ref highIndexArrArrPtr, ref highLenArrPtr, ref complexIndexArrArrPtr, ref complexLenArrPtr);

            simpleIndexArrArr = new int[totalLen][];
            simpleLenArr = PtrConvert.PtrConvert.convertGenericArr<int, int>(simpleLenArrPtr, totalLen);

            for (int i = 0; i < totalLen; i++)
            {
                // Reads the i-th row pointer from the native pointer array: the offset is i times
                // the pointer size, so row 2 on a 64-bit process sits 16 bytes in.
                IntPtr ptr = PtrConvert.PtrConvert.PtrToStructure<IntPtr>(PtrConvert.PtrConvert.Add(simpleIndexArrArrPtr, i * Marshal.SizeOf(typeof(IntPtr))));
                simpleIndexArrArr[i] = PtrConvert.PtrConvert.convertGenericArr<int, int>(ptr, simpleLenArr[i]);
            }

            middleIndexArrArr = new int[totalLen][];
            middleLenArr = PtrConvert.PtrConvert.convertGenericArr<int, int>(middleLenArrPtr, totalLen);
            for (int i = 0; i < totalLen; i++)
            {
                IntPtr ptr = PtrConvert.PtrConvert.PtrToStructure<IntPtr>(PtrConvert.PtrConvert.Add(middleIndexArrArrPtr, i * Marshal.SizeOf(typeof(IntPtr))));
                middleIndexArrArr[i] = PtrConvert.PtrConvert.convertGenericArr<int, int>(ptr, middleLenArr[i]);
            }

            highIndexArrArr = new int[totalLen][];
            highLenArr = PtrConvert.PtrConvert.convertGenericArr<int, int>(highLenArrPtr, totalLen);
            for (int i = 0; i < totalLen; i++)
            {
                IntPtr ptr = PtrConvert.PtrConvert.PtrToStructure<IntPtr>(PtrConvert.PtrConvert.Add(highIndexArrArrPtr, i * Marshal.SizeOf(typeof(IntPtr))));
                highIndexArrArr[i] = PtrConvert.PtrConvert.convertGenericArr<int, int>(ptr, highLenArr[i]);
            }

            complexIndexArrArr = new int[totalLen][];
            complexLenArr = PtrConvert.PtrConvert.convertGenericArr<int, int>(complexLenArrPtr, totalLen);
            for (int i = 0; i < totalLen; i++)
            {
                IntPtr ptr = PtrConvert.PtrConvert.PtrToStructure<IntPtr>(PtrConvert.PtrConvert.Add(complexIndexArrArrPtr, i * Marshal.SizeOf(typeof(IntPtr))));
                complexIndexArrArr[i] = PtrConvert.PtrConvert.convertGenericArr<int, int>(ptr, complexLenArr[i]);
            }
            return totalLen;
        }


        /// <summary>
        /// Asks the native classifier to report its own state; it needs the handle from create.
        /// </summary>
        public static void debug()
        {
            ChordLibrary_Internal.chordClassify_debug(chordClassifyPtr);
        }

        /// <summary>
        /// Releases the native object; after this, create must run again before exec or
        /// getClassifyData.
        /// </summary>
        public static void free()
        {
            ChordLibrary_Internal.chordClassify_free(chordClassifyPtr);
        }

    }
	
}
