// Stand-in for the Tencent Bugly crash-report agent: keeps the app id, the user id and whether the handler is on; reports nothing.
using UnityEngine;

public static class BuglyAgent
{
    public static string AppId { get; private set; }
    public static string UserId { get; private set; }
    public static bool ExceptionHandlerEnabled { get; private set; }

    public static void InitWithAppId(string appId) { AppId = appId; Debug.Log("Bugly InitWithAppId " + appId); }
    public static void EnableExceptionHandler() { ExceptionHandlerEnabled = true; }
    public static void SetUserId(string userId) { UserId = userId; }
}
