/*
 * Reads JSON text from StreamingAssets or from saved storage and turns SimpleJSON arrays into
 * plain C# arrays; ToJson serializes with LitJson. Each Convert method treats a null array as
 * empty and otherwise returns an array of the same length.
 */
using System.IO;
using LitJson;
using SimpleJSON;
using UnityEngine;

/// <summary>
/// JSON 工具：读取本地 JSON 文件，SimpleJSON 数组转 C# 数组
/// </summary>
public static class JSONUtil
{
    /// <summary>
    /// 读取 JSON 文件：inStreamingAssets 为 true 时读 StreamingAssets，否则读沙盒目录；文件不存在返回空串
    /// </summary>
    public static string LoadJsonFromFile(string fileName, bool inStreamingAssets = true)
    {
        if (!inStreamingAssets)
            return Util.getSavedString(fileName);
        string path = Application.streamingAssetsPath + "/" + fileName;
        return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
    }

    public static string ToJson<T>(T[] arr)
    {
        return JsonMapper.ToJson(arr);
    }

    public static int[] ConvertIntArr(JSONArray arr)
    {
        int count = arr == null ? 0 : arr.Count;
        int[] result = new int[count];
        for (int i = 0; i < count; i++)
            result[i] = arr[i].AsInt;
        return result;
    }

    public static int[][] ConvertIntArrArr(JSONArray arr)
    {
        int count = arr == null ? 0 : arr.Count;
        int[][] result = new int[count][];
        for (int i = 0; i < count; i++)
            result[i] = ConvertIntArr(arr[i].AsArray);
        return result;
    }

    public static sbyte[] ConvertSByteArr(JSONArray arr)
    {
        int count = arr == null ? 0 : arr.Count;
        sbyte[] result = new sbyte[count];
        for (int i = 0; i < count; i++)
            result[i] = (sbyte)arr[i].AsInt;
        return result;
    }

    public static string[] ConvertStringArr(JSONArray arr)
    {
        int count = arr == null ? 0 : arr.Count;
        string[] result = new string[count];
        for (int i = 0; i < count; i++)
            result[i] = arr[i].Value;
        return result;
    }
}
