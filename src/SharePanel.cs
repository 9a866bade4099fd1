// 分享内容的种类
public enum ShareType
{
    ShareImg,           // 分享截图（persistentDataPath/share.png）
}

/// <summary>
/// 分享面板的设置：打开分享面板前记下要分享的内容
/// </summary>
public static class SharePanel
{
    public static ShareType shareType;
}
