/*
 * Writes tagged messages to the Unity console; type LoginError gives [LoginError] followed by the
 * message.
 */
using UnityEngine;

public enum LogTrackerType
{
    Default,
    LoginError,
}

/// <summary>
/// 事件日志
/// </summary>
public static class LogTracker
{
    public static void Log(string message, LogTrackerType type)
    {
        Debug.Log("[" + type + "] " + message);
    }
}
