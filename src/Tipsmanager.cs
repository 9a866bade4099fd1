/*
 * Each Show method stages only the fields its tip kind needs and leaves the rest as earlier calls
 * left them, so a panel may find an old title, message or callback in fields it does not use.
 * Every tip goes through Open, which closes and reopens TipsPanle. The exception is
 * ShowInputCodePanle, which opens InputPanel without closing anything and without changing
 * tipetype. HideTips closes only TipsPanle.
 */
using UnityEngine;

// 提示框的种类，TipsPanle 按它显示不同的内容
public enum TipType
{
    none,               // 文字提示，2 秒后自动关闭
    wait,               // 等待（转圈），HideTips 关闭
    warning,
    succeed,
    update,
    teacher,
    QA,
    QAOverplus,
    buyvip,
    buycourse,
    logoAnimation,
    messageBox,         // 标题、内容、取消 / 确认两个按钮
    messageBoxWithData, // 同上，结果写在 TipsData.bRet 里交给回调
}

/// <summary>
/// 提示管理：记下要显示的内容和回调，再打开 TipsPanle（输入框打开 InputPanel），面板启动时从这里读取
/// </summary>
public class Tipsmanager : Singleton<Tipsmanager>
{
    public TipType tipetype;
    public string messageStr;
    public string Titlesr;
    public string SubTitle;
    public string tipdesStr;
    public string btnnameStr;
    /// <summary>
    /// Defaults to white. No Show method here sets it, so it keeps whatever a caller assigned
    /// directly.
    /// </summary>
    public Color btnColor = Color.white;
    public string confirmstr;
    public string cancelStr;

    public Callback onClick;
    public Callback ConfirmCallback;
    public Callback CancelCallback;
    public CallbackData dataCallback;
    public CallbackString stringCallback;
    public TipsData tipsData;

    // 购买课程 / 答疑 / 会员提示的内容
    public float coursepriceFloat;
    public float good1priceFloat;
    public float good2priceFloat;
    public string good1desStr;
    public string good2desStr;
    public bool isgood1buy;
    public bool isgood2buy;
    public string QApriceStr;
    public string QAnumStr;
    public string overQAnumStr;
    public string QAtimestr;
    public buyVipData[] buyvipdataArr;

    /// <summary>
    /// Sets only the type and the message. The title, button text and callbacks keep their earlier
    /// values.
    /// </summary>
    public void ShowTips(TipType type, GameObject parent, string message)
    {
        tipetype = type;
        messageStr = message;
        Open(parent);
    }

    // 带标题、说明和一个按钮的提示，点按钮调用 click
    public void ShowTips(TipType type, GameObject parent, Callback click, string title, string des, string btnName, string message = "")
    {
        tipetype = type;
        onClick = click;
        Titlesr = title;
        tipdesStr = des;
        btnnameStr = btnName;
        messageStr = message;
        Open(parent);
    }

    /// <summary>
    /// CancelCallback is always overwritten, with null when onCancel is omitted, so a cancel
    /// callback from an earlier box never carries over.
    /// </summary>
    public void ShowMessageBox(GameObject parent, string title, string message, string cancel, string confirm, Callback onConfirm, Callback onCancel = null)
    {
        tipetype = TipType.messageBox;
        Titlesr = title;
        messageStr = message;
        cancelStr = cancel;
        confirmstr = confirm;
        ConfirmCallback = onConfirm;
        CancelCallback = onCancel;
        Open(parent);
    }

    /// <summary>
    /// Unlike ShowMessageBox, this leaves ConfirmCallback and CancelCallback untouched and answers
    /// only through dataCallback.
    /// </summary>
    public void ShowMessageBoxWithData(GameObject parent, string title, string message, string cancel, string confirm, TipsData data, CallbackData callback)
    {
        tipetype = TipType.messageBoxWithData;
        Titlesr = title;
        messageStr = message;
        cancelStr = cancel;
        confirmstr = confirm;
        tipsData = data;
        dataCallback = callback;
        Open(parent);
    }

    /// <summary>
    /// Only the type changes. messageStr still holds the previous tip's text.
    /// </summary>
    public void ShowLogoAnimation(GameObject parent)
    {
        tipetype = TipType.logoAnimation;
        Open(parent);
    }

    // 激活码 / 优惠码输入框，确定后把输入交给 callback
    public void ShowInputCodePanle(GameObject parent, CallbackString callback, string title, string subTitle)
    {
        // tipetype is not changed here, and no open tip is closed first.
        stringCallback = callback;
        Titlesr = title;
        SubTitle = subTitle;
        PanelManager.Instance.OpenPanle(UIName.InputPanel, parent);
    }

    public void HideTips()
    {
        PanelManager.Instance.Close(UIName.TipsPanle);
    }

    // 同一时间只有一个提示框：先关掉旧的，新面板在 Start 里读取上面的内容
    private void Open(GameObject parent)
    {
        PanelManager.Instance.Close(UIName.TipsPanle);
        PanelManager.Instance.OpenPanle(UIName.TipsPanle, parent);
    }
}
