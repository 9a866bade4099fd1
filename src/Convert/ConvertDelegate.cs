/*
 * Declares a generic delegate that turns a native pointer into a value of type T.
 */
namespace PtrConvert
{
    public delegate T ConvertDelegate<T>(System.IntPtr ptr);
}
