/*
 * Defines shared identifiers: panel ids, study states, welcome-button kinds, a general payload
 * struct, and delegate types that carry the payload or simple values.
 */
using System;
using UnityEngine;

/// <summary>
/// Each member has an explicit value from 0 to 22 with no gaps, so renumbering one changes what any
/// stored or cast integer maps to.
/// </summary>
public enum UIName
{
    xinshourumen = 0,                   //新手入门03
    SelectPanle = 1,

    BluePanel = 2,

    HelpPanel = 3,                      //帮助框

    LoadingPanel = 4,                   //加载界面

    TipsPanle = 5,                      //操作成功提示框

    ResultPanel = 6,                    //考试结果提示框

    DownloadListPanle = 7,              //下载列表界面

    DemoPlayPanel = 8,                  //演奏模式指导界面

    GoPayPanel = 9,                     //支付界面

    NewStudentPanel = 10,               //新生祝贺界面

    SharePanel = 11,                    //分享界面

    DiplomaPanel = 12,                  //毕业证书界面

    GetHelpPanel = 13,                  //获取帮助界面

    SpalshPanel = 14,                   //开机logo

    IntroPanel = 15,                    //图片介绍界面

    LoginPanel = 16,                    //登录界面

    UpdatePanel = 17,                    //更新面板

    ProxyPanel = 18,
    
    ChooseTeacherPanel = 19,

    InputPanel = 20,                     //输入面板

    CalibratePanel = 21,                // 校准界面

    InstrumentSelectionPanel = 22,      // 器乐选曲弹窗
}

//显示状态枚举
public enum StudyStatus
{
    /// <summary>
    /// Hidden is -1, which puts it outside the non-negative range of the other states.
    /// </summary>
    Hidden = -1,

    None = 0,
    Studying = 1,
    Completed = 2,//学完
    Locked = 3,//未学（锁住状态）
    Unpaid = 4,//未付款
    Diploma = 5,//证书
}

public enum WelcomeButtonType
{
    Hidden = -1,

    Tutorial = 0,
    Parenting = 1,
    Advance = 2,
    Web = 3,
    Goods = 4,
}

/// <summary>
/// Holds two slots of each kind (int, float, string, object) plus one bool, and callers decide what
/// each slot means. Unset fields keep their defaults: 0, null or false.
/// </summary>
public struct TipsData
{
    public bool bRet;
    public int value0;
    public int value1;
    public float fValue0;
    public float fValue1;
    public string str0;
    public string str1;
    public System.Object obj0;
    public System.Object obj1;
}
/// <summary>
/// TipsData is a struct, so the handler gets a copy, and changes made to it don't reach the caller.
/// </summary>
public delegate void CallbackData(TipsData data);
public delegate void CallbackString(string str);
public delegate void Callbackint(int index);
public delegate void Callback();
