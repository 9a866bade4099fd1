using UnityEngine.UI;

/// <summary>
/// 网络或本地图片加载到 Image：交给 LoadManager（按地址缓存 Sprite）
/// </summary>
public class ImageLoader : Singleton<ImageLoader>
{
    /// <summary>
    /// 加载图片；reload 为 true 时不用缓存（同一路径的本地文件已改写）
    /// </summary>
    public void LoadImage(string url, Image image, bool reload = false)
    {
        if (reload)
            Singleton<LoadManager>.Instance.clearMemoryCache();
        Singleton<LoadManager>.Instance.LoadImage(url, image);
    }
}
