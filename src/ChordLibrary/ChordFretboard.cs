/*
 * Wraps one native chord-fretboard object from the ChordLibrary plugin behind static methods, so
 * every caller shares the handle in chordFretboardPtr. create fills that handle, and each other
 * method passes it straight to ChordLibrary_Internal. setTune and setRule configure the object,
 * exec or execFirst computes, and getChordData copies the computed chords into managed arrays.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;
using PtrConvert;

namespace ChordLibrary
{
    public class ChordFretboard
    {
        /// <summary>
        /// Stays IntPtr.Zero until create runs.
        /// </summary>
        static public IntPtr chordFretboardPtr = IntPtr.Zero;

        public ChordFretboard()
        {
            
		}

        public static void create()
        {
            // The native constructor writes the new object's address into chordFretboardPtr
            // through the ref argument; its int return value is not read.
            ChordLibrary_Internal.chordFretboard_new(ref chordFretboardPtr);
        }

        public static void setTune(int[] tuneArr)
        {
            IntPtr tunePtr = PtrConvert.PtrConvert.unConvertArr<int>(tuneArr);
            // tuneArr.Length is read, so a null array throws here at the latest.
            int length = tuneArr.Length;
            ChordLibrary_Internal.chordFretboard_setTune(chordFretboardPtr, tunePtr, length);
        }

        public static void setRule(int chordBase, int[] ruleArr)
        { 
            int length = ruleArr.Length;
            // length is read first, so a null ruleArr throws before anything is logged.
            Debug.Log("setRule base=" + chordBase + " , ruleArr= " + UtilTools.arrToString<int>(ruleArr));
            IntPtr rulePtr = PtrConvert.PtrConvert.unConvertArr<int>(ruleArr);
            ChordLibrary_Internal.chordFretboard_setRule(chordFretboardPtr, chordBase, rulePtr, length);
        }

        public static void enableTransform(int flag)
        { 
            ChordLibrary_Internal.chordFretboard_enableTransform(chordFretboardPtr, flag);
        }

        public static void exec()
        { 
            ChordLibrary_Internal.chordFretboard_exec(chordFretboardPtr);
        }

        public static void execFirst(int transformIndex, int coefIndex, int lowFret = 0)
        {
            // lowFret defaults to 0; all three indices are forwarded unchanged.
            ChordLibrary_Internal.chordFretboard_execFirst(chordFretboardPtr, transformIndex, coefIndex, lowFret);
        }


        /// <summary>
        /// The native call returns the chord count and writes five pointers. The chord, finger and
        /// name pointers each lead to a table of chordLength row pointers, and every row is read as
        /// exactly stringNum entries; getStringNum reports the native object's own count.
        /// </summary>
        public static int getChordData(int stringNum,
                                        out int[][] chordArrArr,
                                        out int[][] fingerArrArr,
                                        out string[][] chordNameArrarr,
                                        out int[] chordCoefArr,
                                        out int[] chordTransformArr
                                      )
        {
            IntPtr chordArrArrPtr = IntPtr.Zero;
            IntPtr fingerArrArrPtr = IntPtr.Zero;
            IntPtr chordNameArrArrPtr = IntPtr.Zero;
            IntPtr chordCoefArrPtr = IntPtr.Zero;
            IntPtr chordTransformArrPtr = IntPtr.Zero;

            int chordLength = ChordLibrary_Internal.chordFretboard_getChordData(chordFretboardPtr, ref chordArrArrPtr, ref fingerArrArrPtr, ref chordNameArrArrPtr, ref chordCoefArrPtr, ref chordTransformArrPtr);
            chordArrArr = new int[chordLength][];
            fingerArrArr = new int[chordLength][];
            chordNameArrarr = new string[chordLength][];

            for (int i = 0; i < chordLength; i++)
            {
                // Row i's pointer sits i pointer-widths past the table start: with 8-byte
                // pointers, i = 2 reads at offset 16. For stringNum 6 and 3 chords, chordArrArr
                // becomes 3 rows of 6 ints.
                IntPtr ptr = PtrConvert.PtrConvert.PtrToStructure<IntPtr>(PtrConvert.PtrConvert.Add(chordArrArrPtr, i * Marshal.SizeOf(typeof(IntPtr))));
                chordArrArr[i] = PtrConvert.PtrConvert.convertGenericArr<int, int>(ptr, stringNum);
            }
            for (int i = 0; i < chordLength; i++)
            {
                IntPtr ptr = PtrConvert.PtrConvert.PtrToStructure<IntPtr>(PtrConvert.PtrConvert.Add(fingerArrArrPtr, i * Marshal.SizeOf(typeof(IntPtr))));
                fingerArrArr[i] = PtrConvert.PtrConvert.convertGenericArr<int, int>(ptr, stringNum);
            }
            for (int i = 0; i < chordLength; i++)
            {
                IntPtr ptr = PtrConvert.PtrConvert.PtrToStructure<IntPtr>(PtrConvert.PtrConvert.Add(chordNameArrArrPtr, i * Marshal.SizeOf(typeof(IntPtr))));
                chordNameArrarr[i] = new string[stringNum];
                // Each name row is stringNum pointers to native strings, converted one by one.
                IntPtr[] ptrArr = PtrConvert.PtrConvert.convertGenericArr<IntPtr, IntPtr>(ptr, stringNum);
                for (int j = 0; j < stringNum; j++)
                {
                    chordNameArrarr[i][j] = PtrConvert.PtrConvert.convertString(ptrArr[j]);
                }
            }
            // Coefficients and transforms are flat arrays, one int per chord.
            chordCoefArr = PtrConvert.PtrConvert.convertGenericArr<int, int>(chordCoefArrPtr, chordLength);
            chordTransformArr = PtrConvert.PtrConvert.convertGenericArr<int, int>(chordTransformArrPtr, chordLength);
            return chordLength;
        }


        public static int getMusicalLength()
        {
            return ChordLibrary_Internal.chordFretboard_getMusicalLength(chordFretboardPtr);
        }

        public static int getStringNum()
        {
            return ChordLibrary_Internal.chordFretboard_getStringNum(chordFretboardPtr);
        }


        public static void debug()
        {
            // The flag passed to the native debug routine is always 0.
            ChordLibrary_Internal.chordFretboard_debug(chordFretboardPtr, 0);
        }

        public static void free()
        {
            ChordLibrary_Internal.chordFretboard_free(chordFretboardPtr);
        }
    }   
}
