/*
 * Splits the resource object contract into layers. The base layer covers show, hide and pause.
 * Playable resources report play and pause back through callbacks. Recognizing resources can
 * switch recognition on and off. Tuner objects join the full object interface with recognition,
 * while chord objects add no members. The delegates pass the reporting object along with the value
 * it recorded.
 */
using BIT;
using UnityEngine;

// 资源对象最基本的显示、隐藏、暂停（分支时间轴只用到这些）
public interface IBITResourceObjectBase
{
    void Show(GameObject parent, BITResource bitResource, BITShowMode mode);
    /// <summary>
    /// BITPlayer uses this form for Show events so the object can take its placement from the
    /// event.
    /// </summary>
    void ShowEvent(GameObject parent, BITResource bitResource, BITShowMode mode, BITEvent showEvent);
    void Hidden();
    /// <summary>
    /// BITPlayer passes the Pause event when one is dispatched, and passes null with userPaused
    /// true when the user presses pause.
    /// </summary>
    void BITPause(BITEvent? bitEvent = null, bool userPaused = false);
}

// 可播放的资源（视频、节拍器、曲谱）
public interface IBITResourcePlayObject : IBITResourceObject
{
    void registerPlayCallback(onPlayCallBack callback);
    void registerPauseCallback(onPauseCallBack callback);
}

// 可开关识别的资源（和弦、调音器、曲谱）
public interface IBITResourceRecognizeObject
{
    void setRecognizeEnable(bool enable);
    void setRecognizeMode(int mode);
}

/// <summary>
/// Adds no members; it combines the full object interface with recognition control under one type.
/// </summary>
public interface IBITResourceTunerObject : IBITResourceObject, IBITResourceRecognizeObject
{
}

public interface IBITResourceChordObject : IBITResourceObject
{
}

public delegate void onPauseCallBack(IBITResourceObject resObject, float xPercent);

public delegate void onEndCallBack(IBITResourceObject resObject);

public delegate void onScrollCallBack(IBITResourceObject resObject, float xPercent, float yPercent);

public delegate void onSetIndexCallBack(IBITResourceObject resObject, int index, int beatIndex);

public delegate void onTunerDataCallBack(IBITResourceObject resObject, float fre);

public delegate void onChordDataCallBack(IBITResourceObject resObject, int[] statusArr);

public delegate void onStaveDataCallBack(IBITResourceObject resObject, int beatIndex, int status, int gameScore);

public delegate void onSampleSettingCallback(int resourceId, BITResource res);
