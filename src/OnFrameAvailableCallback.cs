/*
 * Hands a managed delegate to the native video library as a function pointer and holds it in a
 * static field meanwhile. Passing null sends a zero pointer, and each call replaces the previous
 * callback for every instance.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// 安卓摄像头每出一帧时原生库 VideoProcess 调用的回调
/// </summary>
public class OnFrameAvailableCallback
{
    // 交给原生库的回调要一直被引用，防止被 GC 回收
    private static CallbackDelegate.VoidCallback frameCallback;

    [DllImport("VideoProcess")]
    private static extern void videoProcess_setFrameAvailableCallback(IntPtr callback);

    public void setOnFrameAvaliableCallback(CallbackDelegate.VoidCallback callback)
    {
        frameCallback = callback;
        videoProcess_setFrameAvailableCallback(callback == null ? IntPtr.Zero : Marshal.GetFunctionPointerForDelegate(callback));
    }
}
