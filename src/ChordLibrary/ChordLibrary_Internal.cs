/*
 * Wraps functions of the native chords library declared with DllImport, passing raw pointers and
 * counts straight through and returning the native results unchanged.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;

// 和弓包的交互类。负责调用弓包相应的函数，对数据进行解码和格式转换。
namespace ChordLibrary
{
	partial class ChordLibrary_Internal
	{
		/// <summary>
		/// count is the number of ints at fretArr.
		/// </summary>
		public static int chords_isStroke(IntPtr fretArr, int count)
		{
			return isStroke(fretArr, count);
		}

		/// <summary>
		/// The native function sets nameArr through the ref, and reading and freeing the memory it
		/// points to is left to the caller.
		/// </summary>
		public static void chords_calTransformNameArr(IntPtr chordName, int baseNum, IntPtr ruleArr, int ruleCount,
			ref IntPtr nameArr, int flag)
		{
			calTransformNameArr(chordName, baseNum, ruleArr, ruleCount, ref nameArr, flag);
		}

		/// <summary>
		/// The native call fills rfingerArr for countNum strings and returns its own status code.
		/// </summary>
		public static int chords_calFinger(IntPtr stringArr, IntPtr rfingerArr, int countNum)
		{
			return calFinger(stringArr, rfingerArr, countNum);
		}

		public static int chords_calFinger1(IntPtr stringArr, IntPtr rfingerArr, int countNum)
		{
			return calFinger1(stringArr, rfingerArr, countNum);
		}

		// C++函数声明
		[DllImport("chords", EntryPoint = "isStroke")]
		private static extern Int32 isStroke(IntPtr fretArr, Int32 cntNum);

		[DllImport("chords", EntryPoint = "calTransformName")]
		private static extern void calTransformName(string chordName, Int32 baseNum, IntPtr ruleArr,
			Int32 ruleCount, [Out] StringBuilder nameArr, Int32 flag);

		[DllImport("chords", EntryPoint = "calTransformNameArr")]
		private static extern void calTransformNameArr(IntPtr chordName, Int32 baseNum, IntPtr ruleArr,
			Int32 ruleCount, ref IntPtr nameArr, Int32 flag);

		[DllImport("chords", EntryPoint = "calFinger")]
		private static extern Int32 calFinger(IntPtr stringArr, IntPtr rfingerArr, Int32 cntNum);

		[DllImport("chords", EntryPoint = "calFinger1")]
		private static extern Int32 calFinger1(IntPtr stringArr, IntPtr rfingerArr, Int32 cntNum);
	}
}
