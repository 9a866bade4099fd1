/// <summary>
/// AssetBundle 初始化方式
/// </summary>
public enum InitMode
{
    /// <summary>
    /// This is the first member, so default(InitMode) and unset fields mean UpdateAsset.
    /// </summary>
    UpdateAsset,        // 检查服务器并更新
    OnlyLocalAsset,     // 只用本地包里的资源
}
