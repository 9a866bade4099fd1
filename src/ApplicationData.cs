/*
 * Global singleton that holds server-delivered startup and asset-bundle fields as plain public
 * fields, plus local settings kept in PlayerPrefs. The instrument and audio-delay properties read
 * PlayerPrefs on every get and save on every set, so nothing is cached and values survive
 * restarts. Static helpers derive the instrument check and the tuning from the stored instrument.
 */
using System;
using UnityEngine;

// 应用全局数据：启动接口 v3/start、资源包信息接口 asset_boudle_info 下发的内容，以及乐器类型、音频延迟等本地设置
public class ApplicationData : Singleton<ApplicationData>
{
    const string KEY_INSTRUMENT_TYPE = "instrument_type";
    const string KEY_ANDROID_AUDIO_DELAY = "android_audio_delay";

    // 调音器帮助页，后面接 instrumentTypeString
    public static string tunerHelpUrl = "http://help.example/static/web/tunerhelp.html?instrument_type=";

    // 启动数据刷新后要执行的回调（支付成功后设置）
    public static Action onStartRefreshCall;

    // 资源包
    public string new_asset_bundle_ver;
    public string index_file_url;
    public string assetbundle_url_prefix;
    public bool is_open_update;

    // 版本更新
    public bool has_new_version;
    public bool force_update;
    public string new_version_code;
    public string ios_download_url;
    public string android_download_url;
    public string update_description;

    public bool in_review;

    // 客服
    public string service_wechat_id;
    public string service_wechat_url;

    // 新手入门课程商品
    public string tutorial_id;
    public string tutorial_goods_id;
    public string tutorial_price;
    public bool has_purchased_tutorial;

    // 亲子课程商品
    public string parenting_id;
    public string parenting_goods_id;
    public string parenting_price;
    public bool has_purchased_parenting;

    public string shop_help_url;
    public string shop_url;

    // 首页
    public string background_image;
    public string welcome_title;
    public string welcome_subtitle;
    public string welcome_button;
    public WelcomeButtonType welcome_button_type;
    public string welcome_button_value;
    public string welcome_bottom_text;
    public int welcome_bottom_progress;

    public string card1_title;
    public string card1_desc;
    public string card1_button;
    public CardButtonType card1_type;
    public string card1_value;

    public string card2_title;
    public string card2_desc;
    public string card2_button;
    public CardButtonType card2_type;
    public string card2_value;

    public int unreadNoticeCount;

    // 识别算法开关：是否用 SFFT 参考频率，是否只比对有效品位
    public bool sfftFlag = false;
    public bool sfftValidOnly = false;

    // 当前乐器，保存在本地；没选过时为 none
    public InstrumentType instrumentType
    {
        get
        {
            // Returns none (-1) when the key was never written; a stored integer outside the enum
            // is cast without any check.
            return (InstrumentType)PlayerPrefs.GetInt(KEY_INSTRUMENT_TYPE, (int)InstrumentType.none);
        }
        set
        {
            PlayerPrefs.SetInt(KEY_INSTRUMENT_TYPE, (int)value);
            // Save writes to disk immediately rather than waiting for application exit.
            PlayerPrefs.Save();
        }
    }

    // 接口参数用的乐器名："guitar" / "ukulele"
    public string instrumentTypeString
    {
        get
        {
            // Every value except ukulele, including none and ElectronicOrgan, maps to "guitar".
            return instrumentType == InstrumentType.ukulele ? "ukulele" : "guitar";
        }
    }

    // Android 音频延迟校准结果，-1 表示还没校准，保存在本地
    public float android_audio_delay
    {
        get
        {
            // -1 is the default meaning not yet calibrated.
            return PlayerPrefs.GetFloat(KEY_ANDROID_AUDIO_DELAY, -1);
        }
        set
        {
            PlayerPrefs.SetFloat(KEY_ANDROID_AUDIO_DELAY, value);
            PlayerPrefs.Save();
        }
    }

    public static bool isGuitar()
    {
        // Only guitar counts; none, ukulele and ElectronicOrgan all return false.
        return Instance.instrumentType == InstrumentType.guitar;
    }

    // 当前乐器的标准调弦（MIDI 音高，从一弦到最低弦）
    public static int[] GetGuitarTune()
    {
        if (isGuitar())
        {
            // Six strings from E4 (64) down to E2 (40); a new array is built on each call, so
            // callers may change it.
            return new int[] { 64, 59, 55, 50, 45, 40 };
        }
        // Every non-guitar value, including none and ElectronicOrgan, gets the four-string ukulele
        // tuning A4, E4, C4, G4, where the last string (67) is higher than C4.
        return new int[] { 69, 64, 60, 67 };
    }
}
