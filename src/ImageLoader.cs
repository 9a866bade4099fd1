using System;
using System.Collections.Generic;
using System.IO;
using BestHTTP;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 网络或本地图片加载到 Image，按地址缓存 Sprite
/// </summary>
public class ImageLoader : Singleton<ImageLoader>
{
    readonly Dictionary<string, Sprite> spriteCache = new Dictionary<string, Sprite>();

    /// <summary>
    /// 加载图片；reload 为 true 时不用缓存（同一路径的文件已改写）
    /// </summary>
    public void LoadImage(string url, Image image, bool reload = false)
    {
        if (string.IsNullOrEmpty(url) || image == null)
            return;
        Sprite cached;
        if (!reload && spriteCache.TryGetValue(url, out cached))
        {
            image.sprite = cached;
            return;
        }
        bool local = !url.StartsWith("http");
        if (local && !File.Exists(url))
            return;
        new HTTPRequest(new Uri(local ? Path.GetFullPath(url) : url), (req, resp) =>
        {
            if (resp == null || !resp.IsSuccess)
            {
                Debug.Log("LoadImage failed: " + url);
                return;
            }
            Texture2D tex = resp.DataAsTexture2D;
            Sprite sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            spriteCache[url] = sprite;
            if (image != null)
                image.sprite = sprite;
        }).Send();
    }
}
