/*
 * Copies managed int arrays and strings into unmanaged memory, calls the native chord functions
 * through ChordLibrary_Internal and copies results back into managed arrays. calTransformNameArr
 * and both finger methods free their buffers with Marshal.FreeHGlobal after the call.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace ChordLibrary
{
	public class ChordUtils
	{
		public static int isStroke(int[] arr)
		{
			IntPtr ptr1 = PtrConvert.PtrConvert.unConvertArr(arr, false);
			int size = arr.Length;
			int result = ChordLibrary_Internal.chord_isStroke(ptr1, size);
			return result;
		}
		/// <summary>
		/// The native call returns a table of ruleArr.Length + 1 string pointers; each string is
		/// copied into the result and freed, then the table itself is freed, so three rules give
		/// four names.
		/// </summary>
		public static void calTransformNameArr(string chordName, int baseNum,
			int[] ruleArr, out string[] nameArr, int flag)
		{
			IntPtr namePtr = Marshal.StringToHGlobalAuto(chordName);
			IntPtr rulePtr = PtrConvert.PtrConvert.unConvertArr(ruleArr, false);
			int size = ruleArr.Length;
			int rsize = size + 1;
			IntPtr resultPtr = IntPtr.Zero;
			string[] result = new string[rsize];
			ChordLibrary_Internal.chord_calTransformNameArr(namePtr, baseNum, rulePtr,
				size, ref resultPtr, flag);
			for (int i = 0; i < rsize; i++)
			{
				// Steps through the table by pointer size, so entry i starts at i times 4 bytes in
				// a 32-bit process and i times 8 in a 64-bit one.
				IntPtr ptr = PtrConvert.PtrConvert.PtrToStructure<IntPtr>(PtrConvert.PtrConvert.Add(resultPtr,
					i * Marshal.SizeOf(typeof(IntPtr))));
				result[i] = PtrConvert.PtrConvert.convertString(ptr);
				Marshal.FreeHGlobal(ptr);
			}
			nameArr = result;
			Marshal.FreeHGlobal(namePtr);
			Marshal.FreeHGlobal(rulePtr);
			Marshal.FreeHGlobal(resultPtr);
		}

		/// <summary>
		/// The finger buffer is built from fretArr the same way, so it has the same length; the
		/// native call writes into it and its contents are copied out as the result.
		/// </summary>
		public static int[] calFinger(int[] fretArr)
		{
			IntPtr fretPtr = PtrConvert.PtrConvert.unConvertArr(fretArr, false);
			IntPtr fingerPtr = PtrConvert.PtrConvert.unConvertArr(fretArr, false);
			int size = fretArr.Length;
			int result = ChordLibrary_Internal.chord_calFinger(fretPtr, fingerPtr, size);
			int[] resultArr = PtrConvert.PtrConvert.convertGenericArr<int, int>(fingerPtr, size);
			Marshal.FreeHGlobal(fretPtr);
			Marshal.FreeHGlobal(fingerPtr);
			return resultArr;
		}

		/// <summary>
		/// Same buffer handling as calFinger, calling the second native finger function.
		/// </summary>
		public static int[] calFinger1(int[] fretArr)
		{
			IntPtr fretPtr = PtrConvert.PtrConvert.unConvertArr(fretArr, false);
			IntPtr fingerPtr = PtrConvert.PtrConvert.unConvertArr(fretArr, false);
			int size = fretArr.Length;
			int result = ChordLibrary_Internal.chord_calFinger1(fretPtr, fingerPtr, size);
			int[] resultArr = PtrConvert.PtrConvert.convertGenericArr<int, int>(fingerPtr, size);
			Marshal.FreeHGlobal(fretPtr);
			Marshal.FreeHGlobal(fingerPtr);
			return resultArr;
		}
	}
}
