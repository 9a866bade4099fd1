/*
 * Init hides every platform button and then enables one button per entry of the 1-based LuaTable.
 * Start loads the saved image into shareImage, and OnShareClick passes that image and the chosen
 * platform to the native share.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using XLua;

// 分享内容的种类
public enum ShareType
{
    ShareImg,           // 分享截图（persistentDataPath/share.png）
}

/// <summary>
/// 分享面板：显示打开前写下的截图，点平台按钮把它交给原生分享（NativeBridgeHelper.ShareImage）。
/// 平台按钮依次为 1 微信好友、2 朋友圈、3 QQ、4 QQ空间、5 微博（与 StaveVerticalScene.OnShareClick 的编号相同）；
/// 打开时传入的 LuaTable（Init）列出要显示的平台编号，不传时全部显示
/// </summary>
public class SharePanel : MonoBehaviour
{
    /// <summary>
    /// Static, so one value is shared by every panel. This class only holds the value.
    /// </summary>
    public static ShareType shareType;

    public Image shareImage;
    public List<GameObject> platformButtons;

    static readonly SSDKPlatformType[] platforms = {
        SSDKPlatformType.SSDKPlatformSubTypeWechatSession, SSDKPlatformType.SSDKPlatformSubTypeWechatTimeline,
        SSDKPlatformType.SSDKPlatformSubTypeQQFriend, SSDKPlatformType.SSDKPlatformSubTypeQZone, SSDKPlatformType.SSDKPlatformTypeSinaWeibo,
    };

    string imagePath { get { return Application.persistentDataPath + "/share.png"; } }

    public void Init(LuaTable param)
    {
        for (int i = 0; i < platformButtons.Count; i++)
            platformButtons[i].SetActive(false);
        for (int i = 1; i <= param.Length; i++)
        {
            int type;
            param.Get(i, out type);
            // Entries are platform numbers, so entry 3 enables platformButtons[2].
            platformButtons[type - 1].SetActive(true);
        }
    }

    void Start()
    {
        Singleton<ImageLoader>.Instance.LoadImage(imagePath, shareImage, true);
    }

    public void OnShareClick(int index)
    {
        AudioHelper.PlayOpenSound();
        // index is 0-based into platforms, one below the platform number, so 2 selects QQFriend.
        NativeBridgeHelper.ShareImage(imagePath, platforms[index]);
    }

    public void OnCloseClick()
    {
        PanelManager.Instance.Close(UIName.SharePanel);
    }
}
