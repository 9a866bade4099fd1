/*
 * Each listed file runs once in the shared, lazily created environment, with the extracted copy
 * taking priority over StreamingAssets. A name found in neither place is skipped without error,
 * and onFinish still runs afterwards. The environment is disposed when the component is destroyed.
 */
using System;
using System.IO;
using UnityEngine;
using XLua;

/// <summary>
/// Lua 管理：持有唯一的 LuaEnv；Init 依次执行资源列表里的 lua 包（lua/*.bundle，内容即 lua 代码；先找解压目录，再找 StreamingAssets），完成后回调
/// </summary>
public class LuaManager : UnitySingleton<LuaManager>
{
    private LuaEnv luaEnv;

    public LuaEnv GetLuaEnv()
    {
        if (luaEnv == null)
            luaEnv = new LuaEnv();
        return luaEnv;
    }

    public void Init(string[] luaFiles, Action onFinish)
    {
        LuaEnv env = GetLuaEnv();
        foreach (string name in luaFiles)
        {
            string path = UtilTools.AssetBundleLocalExtractPath + name;
            if (!File.Exists(path))
                path = Application.streamingAssetsPath + "/" + name;
            if (File.Exists(path))
                env.DoString(File.ReadAllText(path), name);
        }
        if (onFinish != null)
            onFinish();
    }

    private void OnDestroy()
    {
        if (luaEnv != null)
            luaEnv.Dispose();
    }
}
