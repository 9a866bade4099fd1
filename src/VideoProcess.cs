/*
 * Static P/Invoke bindings to the native VideoProcess library. create returns the preview texture
 * id, and the other calls drive preview, camera choice and capture on the native side.
 * setUpdateCallback turns a delegate into a function pointer and keeps the delegate in a static
 * field.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// 摄像头预览与录像，在原生库 VideoProcess 中完成；预览画面以原生纹理交给 setUpdateCallback 的回调
/// </summary>
public class VideoProcess
{
    const string PluginName = "VideoProcess";

    // 交给原生库的回调要一直被引用，防止被 GC 回收
    private static Delegate updateCallback;

    // 返回预览纹理的原生 id
    [DllImport(PluginName, EntryPoint = "videoProcess_create")]
    public static extern int create(int mode, int fps);
    [DllImport(PluginName, EntryPoint = "videoProcess_start")]
    public static extern void start();
    [DllImport(PluginName, EntryPoint = "videoProcess_stop")]
    public static extern void stop();
    [DllImport(PluginName, EntryPoint = "videoProcess_resume")]
    public static extern void resume();
    [DllImport(PluginName, EntryPoint = "videoProcess_clear")]
    public static extern void clear();
    [DllImport(PluginName, EntryPoint = "videoProcess_changeCamera")]
    public static extern void changeCamera(int isFront);
    // path 为空时由原生库决定录像文件
    [DllImport(PluginName, EntryPoint = "videoProcess_startCaptureWithPath")]
    public static extern void startCaptureWithPath(string path);
    [DllImport(PluginName, EntryPoint = "videoProcess_pauseCapture")]
    public static extern void pauseCapture();
    [DllImport(PluginName, EntryPoint = "videoProcess_resumeCapture")]
    public static extern void resumeCapture();
    [DllImport(PluginName, EntryPoint = "videoProcess_endCapture")]
    public static extern void endCapture();

    [DllImport(PluginName)]
    private static extern void videoProcess_setUpdateCallback(IntPtr callback);

    public static void setUpdateCallback<T>(T callback)
    {
        // A T that is not a delegate becomes null, which passes IntPtr.Zero. A new callback drops
        // the reference to the old one, so the native side must no longer call the old pointer.
        updateCallback = callback as Delegate;
        // The delegate type must not be generic, such as Action<int>, because
        // GetFunctionPointerForDelegate rejects generic delegates.
        videoProcess_setUpdateCallback(updateCallback == null ? IntPtr.Zero : Marshal.GetFunctionPointerForDelegate(updateCallback));
    }
}
