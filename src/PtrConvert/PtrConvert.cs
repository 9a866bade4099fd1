/*
 * Static helpers for moving data between managed and native memory. Unmanaged arrays are read and
 * written by raw pointer copies, structures go through Marshal, and strings are read as UTF-8.
 */
using System;
using System.Runtime.InteropServices;

namespace PtrConvert
{
    /// <summary>
    /// 托管数组、结构体、字符串与原生内存之间的转换（原生库接口的参数与返回值都经过这里）
    /// </summary>
    public class PtrConvert
    {
        /// <summary>
        /// 把原生内存中连续的 length 个 T 读成托管数组；ptr 为空时返回 null
        /// </summary>
        public static unsafe U[] convertGenericArr<T, U>(IntPtr ptr, int length) where T : unmanaged
        {
            // A negative length also yields null; a length of 0 gives an empty array.
            if (ptr == IntPtr.Zero || length < 0)
            {
                return null;
            }
            T* src = (T*)ptr;
            U[] result = new U[length];
            for (int i = 0; i < length; i++)
            {
                T value = src[i];
                // When T already is U, the value is used directly. Otherwise Convert.ChangeType
                // converts it, so an int 3 read as float becomes 3f, and types without a
                // conversion throw.
                result[i] = value is U same ? same : (U)System.Convert.ChangeType(value, typeof(U));
            }
            return result;
        }

        /// <summary>
        /// 把托管数组复制到新分配的原生内存（AllocHGlobal），由调用者 FreeHGlobal；arr 为空时返回 IntPtr.Zero。
        /// flag 只为保持调用者的写法，内存分配方式不变
        /// </summary>
        public static unsafe IntPtr unConvertArr<T>(T[] arr, bool flag = true) where T : unmanaged
        {
            if (arr == null)
            {
                return IntPtr.Zero;
            }
            // At least one element is allocated, so an empty array still gets a non-zero pointer
            // that must be freed like any other.
            IntPtr ptr = Marshal.AllocHGlobal(Math.Max(1, arr.Length) * sizeof(T));
            new ReadOnlySpan<T>(arr).CopyTo(new Span<T>((void*)ptr, arr.Length));
            return ptr;
        }

        public static IntPtr Add(IntPtr ptr, int offset)
        {
            return IntPtr.Add(ptr, offset);
        }

        public static T PtrToStructure<T>(IntPtr ptr)
        {
            return Marshal.PtrToStructure<T>(ptr);
        }

        public static void StructureToPtr<T>(T structure, IntPtr ptr, bool fDeleteOld)
        {
            Marshal.StructureToPtr(structure, ptr, fDeleteOld);
        }

        /// <summary>
        /// 原生的以 0 结尾的 UTF-8 字符串
        /// </summary>
        public static string convertString(IntPtr ptr)
        {
            return ptr == IntPtr.Zero ? null : Marshal.PtrToStringUTF8(ptr);
        }
    }
}
