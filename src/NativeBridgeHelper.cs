/*
 * Connects game code and Lua scripts with the Android host activity in both directions. Outgoing
 * calls are static wrappers that, on Android, invoke a named Java method on the activity returned
 * by getAndoridInstance; on other platforms most of them do nothing or return a fixed default.
 * Incoming notifications arrive as string arguments on the instance methods of the lazily created
 * Instance. These turn them into EventManager events, panel or scene changes, or calls to
 * delegates that Lua code assigns. The cached activity object and the cached channel name are
 * static state shared by every wrapper for the life of the process.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using SimpleJSON;
using System.Runtime.InteropServices;
using XLua;

[CSharpCallLua]
public class NativeBridgeHelper : MonoBehaviour
{
    /// <summary>
    /// CSharpCallLua lets xLua generate an adapter so that a Lua function can be stored in fields
    /// of this delegate type; each call passes one string received from the native side.
    /// </summary>
    [CSharpCallLua]
    public delegate void NativeCallback(string content);
    /// <summary>
    /// Backing field for the lazily created singleton; it stays null until Instance is first read.
    /// </summary>
    private static NativeBridgeHelper _instance;
    public static NativeBridgeHelper Instance
    {
        get
        {
            // Unity overloads == for destroyed objects, so a component whose GameObject was
            // destroyed also compares equal to null, and a fresh one is built here.
            if (_instance == null)
            {
                GameObject go = new GameObject();
                go.name = "NativeBridgeHelper";
                _instance = go.AddComponent<NativeBridgeHelper>();
                // DontDestroyOnLoad keeps the object and its delegate fields alive across scene
                // loads, so delegates set once from Lua keep receiving native results.
                GameObject.DontDestroyOnLoad(go);
            }

            return _instance;
        }
    }

    /// <summary>
    /// Filled on first use by getAndoridInstance and then reused by every native call; it stays
    /// null on platforms where it is never requested.
    /// </summary>
    private static AndroidJavaObject currentActivityObj;
    /// <summary>
    /// Cache for getChannelName; an empty value means the channel is not known yet, so the next
    /// call asks the activity again.
    /// </summary>
    private static string mChannel = string.Empty;

    /// <summary>
    /// These delegates are set from Lua; when one is null, its handler below only logs and the
    /// result is dropped.
    /// </summary>
    public NativeCallback onQiniuUploadComplateCallback;
    public NativeCallback onImagePickedCallback;
    public NativeCallback onAndroidRecordFinish;

    /// <summary>
    /// Reads the display's horizontal and vertical density from Android DisplayMetrics and averages
    /// them, e.g. xdpi 400 and ydpi 402 give 401. It uses Android classes with no platform check,
    /// so it only works in an Android player.
    /// </summary>
    public float GetDPI()
    {
        var actClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        var act = actClass.GetStatic<AndroidJavaObject>("currentActivity");
        var metrics = new AndroidJavaObject("android.util.DisplayMetrics");
        var windowMgr = act.Call<AndroidJavaObject>("getWindowManager");
        // getMetrics fills the passed DisplayMetrics object in place, which is why the object is
        // created before this call and read after it.
        windowMgr.Call<AndroidJavaObject>("getDefaultDisplay").Call("getMetrics", metrics);

        var xdpi = metrics.Get<float>("xdpi");
        var ydpi = metrics.Get<float>("ydpi");
        var dpi = (xdpi + ydpi) * 0.5f;
        return dpi;
    }

    /// <summary>
    /// messageCount holds the last value from onGetMessageCount; init resets only this field and
    /// leaves noticeCount as it is.
    /// </summary>
    public int messageCount;
    public int noticeCount;
    public void init()
    {
        messageCount = 0;
    }
    /// <summary>
    /// Forwards a download percentage string as an integer event. "57" sends 57, while "150" or
    /// "-3" send nothing. A non-numeric string makes TryParse leave 0, which passes the range check
    /// and is sent as 0.
    /// </summary>
    public void onDownloadApkProgress(string progress)
    {
        if (!string.IsNullOrEmpty(progress))
        {
            int progressNum = -1;
            int.TryParse(progress, out progressNum);
            if(progressNum> -1 && progressNum <= 100)
            {
                Singleton<EventManager>.Instance.Send(AIEventType.OnDownloadAppProgress.ToString(), new object[] { progressNum });
            }
            
        }
    }

    /// <summary>
    /// Passes the upload result string unchanged to the Lua-assigned delegate, or only logs when
    /// none is assigned.
    /// </summary>
    public void onQiniuUploadComplete(string paramsStr)
    {
        Debug.Log("onQiniuUploadComplete " + paramsStr);

        if (null != onQiniuUploadComplateCallback)
        {
            onQiniuUploadComplateCallback(paramsStr);
        }
        else
        {
            Debug.Log("onQiniuUploadComplateCallback is null ");
        }
    }

    /// <summary>
    /// Follows the same pattern for a picked image path: delegate if set, log otherwise.
    /// </summary>
    public void onImagePicked(string path)
    {
        Debug.Log("onImagePicked " + path);

        if(onImagePickedCallback!=null)
        {
            onImagePickedCallback(path);
        }
        else
        {
            Debug.Log("onImagePickedCallback is null ");
        }
    }

    /// <summary>
    /// Hands the received uri straight back to the activity for cropping through sendUrl2Android.
    /// </summary>
    public void onPictureUrl(string uri)
    {
        sendUrl2Android(uri);
    }

    /// <summary>
    /// Clears the stored unread notice count and raises OnGetMessage; the event carries the
    /// original string, not the parsed number.
    /// </summary>
    public void readNotice(string count)
    {
        int countResult = 0;
        if (!string.IsNullOrEmpty(count))
        {
            bool success = int.TryParse(count, out countResult);
        }

        Singleton<ApplicationData>.Instance.unreadNoticeCount = 0;
        Singleton<EventManager>.Instance.Send(AIEventType.OnGetMessage.ToString(), new object[] { count });
    }

    /// <summary>
    /// The title, content and extras are not forwarded, so listeners only learn that a notice
    /// arrived.
    /// </summary>
    public void onNewNotice(string title, string content, string extras)
    {
        Singleton<EventManager>.Instance.Send(AIEventType.OnGetNewNotice.ToString(), new object[] {});
    }

    /// <summary>
    /// int.Parse throws on null or non-numeric text, and in that case neither the field nor the
    /// event is updated.
    /// </summary>
    public void onGetMessageCount(string count)
    {
        messageCount = int.Parse(count);
        Singleton<EventManager>.Instance.Send(AIEventType.OnGetMessage.ToString(), new object[] { messageCount });
    }


    /// <summary>
    /// 消息跳转
    /// </summary>
    /// <param name="str">Message.</param>
    public void onMessageClick(string str)
    {
        // Parses a "type-value" or "type-value-instrument" string and navigates to that target.
        // When the message names another instrument, it asks the user first.
        if(string.IsNullOrEmpty(str))
        {
            return;
        }

        // This is the default when no third field is given: the electronic organ value, which the
        // check below treats as needing no switch.
        int insType =(int)InstrumentType.ElectronicOrgan;

        // Example: "3-1024" gives type "3" and value "1024" and keeps the default instrument, so
        // it jumps at once; "0-55-2" also sets insType to 2. An input with more than three parts
        // leaves the third field unread.
        string[] data = str.Split(new char[] { '-' });
        string type = data[0];
        string val = data[1];
        if(data.Length==3)
        {
            string insTypeStr = data[2];
            insType = int.Parse(insTypeStr);
        }

        //判断是否需要切换
        if((insType!=(int)InstrumentType.ElectronicOrgan)&&(insType!= (int)Singleton<ApplicationData>.Instance.instrumentType))
        {
            // The dialog is parented to the first Canvas found in the scene. Its callback closes
            // the panel first; only the Sure button sends ExecuteChangeInstrument and then
            // performs the jump, so cancelling drops the navigation.
            Singleton<PanelManager>.Instance.ShowDialogPanel((int index) =>
            {
                UnitySingleton<AudioManager>.Instance.PlayOpenSound();
                Singleton<PanelManager>.Instance.PopPanel();
                if (index == (int)DialogType.Sure)
                {
                    Singleton<EventManager>.Instance.Send("ExecuteChangeInstrument", new object[] { insType });
                    msgJumpTo(type, val);
                }

            }, "提示", "是否切换乐器类型？", "确定", "取消", GameObject.FindObjectOfType<Canvas>().gameObject);
            // This log runs as soon as the dialog is shown, before the user answers.
            Debug.LogError("乐器类型不一致，是否切换乐器————————————————————————————————————————————");
        }
        else
        {
            msgJumpTo(type, val);
        }
        
    }

    /// <summary>
    /// Maps the type code to a destination. Codes 0, 1 and 2 switch home-panel views named by
    /// string, with val as the argument. Code 3 opens the loading scene with val as scoreId, 4
    /// opens val as a web page, 6 shows the coupon panel with val, and 8 passes val inside a Lua
    /// table. Codes 5, 7 and unknown codes do nothing.
    /// </summary>
    private void msgJumpTo(string type,string val)
    {
        if(type== "0")//0必修课指定课程
        {
            Singleton<EventManager>.Instance.Send(AIEventType.ChangeViewFromHomePanel.ToString(), new object[] { "RequiredCourse", val});
        }
        else if(type== "1")//1必修课指定图片列表
        { 
            Singleton<EventManager>.Instance.Send(AIEventType.ChangeViewFromHomePanel.ToString(), new object[] { "BabyParadise", val});
        }
        else if (type == "2")//2表示选修课列表
        {
            Singleton<EventManager>.Instance.Send(AIEventType.ChangeViewFromHomePanel.ToString(), new object[] { "ElectiveCourse", val});
        }
        else if (type == "3")//3表示直接打开游戏
        {
            // For val "77" the scene argument becomes "redirect=GameScene&scoreId=77".
            UnitySingleton<AISceneManager>.Instance.Open("LoadResourceScene", "redirect=GameScene&scoreId=" + val);
        }
        else if (type == "4")//4跳转到网页
        {
            // OpenURL appends its own t parameter before opening, so val is not opened exactly as
            // received.
            OpenURL(val); 
        }
        else if (type == "5")
        {
        }
        else if (type == "6")
        {
            Singleton<PanelManager>.Instance.ShowPanel("MyCouponPanel", FindObjectOfType<Canvas>().transform, val, null);
        }
        else if (type == "7")
        {
        }
        // This check sits outside the else-if chain, but every earlier branch needs a different
        // type string, so at most one branch runs for any input.
        if (type == "8")//8表示三大Tab
        {
            // The table belongs to the LuaManager environment and carries val under the key "tab",
            // in place of the plain string the other branches send.
            LuaTable table = new LuaTable(10, UnitySingleton<LuaManager>.Instance.GetLuaEnv());
            table["tab"] = val;
            Singleton<EventManager>.Instance.Send(AIEventType.ChangeViewFromHomePanel.ToString(), new object[] { "ElectiveCourse", table });
        }
 
    }

#region 耳机相关

    /// <summary>
    /// The register and unregister wrappers in this region call the matching Java methods on
    /// Android and are no-ops elsewhere.
    /// </summary>
    public static void registerHeadsetStatusReceiver()
    {
        if (PlatformUtil.isAndroid())
        {
            getAndoridInstance().Call("registerHeadsetStatusReceiver");
        }
    }

    public static void unregisterHeadsetStatusReceiver()
    {
        if (PlatformUtil.isAndroid())
        {
            getAndoridInstance().Call("unregisterHeadsetStatusReceiver");
        }
    }


    public static void registerVolumeChangeReceiver()
    {
        if (PlatformUtil.isAndroid())
        {
            getAndoridInstance().Call("registerVolumeChangeReceiver");
        }
    }

    public static void unregisterVolumeChangeReceiver()
    {
        if (PlatformUtil.isAndroid())
        {
            getAndoridInstance().Call("unregisterVolumeChangeReceiver");
        }
    }


    /// <summary>
    /// Only a native status of exactly 1 counts as connected; any other value, or a non-Android
    /// platform, gives false.
    /// </summary>
    public static bool getHeadsetStatus()
    {
        bool hasHead = false;
        if (PlatformUtil.isAndroid())
        {
            int status = getAndoridInstance().Call<int>("getHeadsetStatus");
            if (status == 1)
            {
                hasHead = true;
            }
        }
        return hasHead;
    }

    /// <summary>
    /// Returns the raw native volume level, or 0 off Android. Read it against getMaxVolume for a
    /// fraction, e.g. 6 of 15 is 40 percent.
    /// </summary>
    public static int getCurrentVolume()
    {
        int per = 0;
        if (PlatformUtil.isAndroid())
        {
            per = getAndoridInstance().Call<int>("getCurrentVolume");
        }
        return per;
    }

    public static int getMaxVolume()
    {
        int max = 0;
        if (PlatformUtil.isAndroid())
        {
            max = getAndoridInstance().Call<int>("getMaxVolume");
        }
        return max;
    }

    #endregion

    /// <summary>
    /// 删除自身
    /// </summary>
    public static void deleteSelf()
    {
        if (PlatformUtil.isAndroid())
        {
            getAndoridInstance().Call("deleteSelf");
        }
    }

    public static void openAppMarket(string url)
    {
        if (PlatformUtil.isAndroid())
        {
            getAndoridInstance().Call("openAppMarket", url);
        }
    }

    public static void openWebBrowse(string url)
    {
        if (PlatformUtil.isAndroid())
        {
            getAndoridInstance().Call("launchWebBrowse", url);
        }
    }

    /// <summary>
    /// Compares the signing fingerprint string reported by the activity with a fixed constant; a
    /// mismatch, including a null result, gives false. Off Android the method returns true.
    /// </summary>
    public static bool checkSign()
    {
        bool result = true;
        string signString = "AD:71:8F:5D:CA:EF:06:98:80:77:B6:30:C9:36:27:6D:AF:01:63:44";
        if (PlatformUtil.isAndroid())
        {
            string getSignString = getAndoridInstance().Call<string>("getSign");
            result = signString.Equals(getSignString);
        }
        return result;
    }

    /// <summary>
    /// Gives false on every platform other than Android.
    /// </summary>
    public static bool isAndroidDebugBuild()
    {
        bool result = false;
        if (PlatformUtil.isAndroid())
        {
            result = getAndoridInstance().Call<bool>("isDebugBuild");
        }
        return result;

    }


    /// <summary>
    /// 给android 通知点击栏发通知
    /// </summary>
    /// <param name="cut"> 通知条数</param>
    /// <param name="time">倒计时时间</param>
    /// <param name="content">消息内容</param>
    public static void setUnreadNoticeCount(int cut, long time, string content)
    {
        if (PlatformUtil.isAndroid())
        {
            getAndoridInstance().Call("setUnreadNoticeCount", cut, time, content);
        }
        else 
        {

        }
    }

    public static void CallTelephone(string telephone)
    {
        if (PlatformUtil.isAndroid())
        {
            getAndoridInstance().Call("callTelephone", telephone);
        }
        else 
        {
        }
    }

    public static void SendTextToTeacher(string tid, string content)
    {
        if (PlatformUtil.isAndroid())
        {
            getAndoridInstance().Call("sendTextToTeacher", tid, content);
        }
        else 
        {
        }
    }

    public static void SendWorkToTeacher(string tid, string wokrId, string workName, string imageUrl, string shareUrl)
    {
        if (PlatformUtil.isAndroid())
        {
            getAndoridInstance().Call("sendWorkToTeacher", tid, wokrId, workName, imageUrl, shareUrl);
        }
        else 
        {

        }
    }


    public static void addJPushTag(string tag)
    {
        if (PlatformUtil.isAndroid())
        {
            getAndoridInstance().Call("addTag", tag);
        }
        else
        {
        }
    }


    public static void deleteJPushTag(string tag)
    {
        if (PlatformUtil.isAndroid())
        {
            getAndoridInstance().Call("deleteTag", tag);
        }
        else
        {
        }
    }

    public static void cleanJPushTag()
    {
        if (PlatformUtil.isAndroid())
        {
            getAndoridInstance().Call("cleanTag");
        }
        else
        {
        }
    }


    public static void setJPushTags(HashSet<string> tags)
    {
        if (PlatformUtil.isAndroid())
        {
            getAndoridInstance().Call("setTags", tags);
        }
        else
        {
        }
    }

    /// <summary>
    /// 跳转设置录音权限
    /// </summary>
    public static void gotoPermissionSetting()
    {
        if (PlatformUtil.isAndroid())
        {
            getAndoridInstance().Call("gotoPermissionSetting");
        }
    }

    /// <summary>
    /// 判断是否有录音权限
    /// </summary>
    /// <returns></returns>
    public static bool getRecordPermisson()
    {
        
        // Off Android the permission is reported as granted, so callers go ahead and record.
        if(PlatformUtil.isAndroid())
        {
            bool action = getAndoridInstance().Call<bool>("getRecordPermisson");
            return action;
        }
        return true;
        
    }
    /// <summary>
    /// 上传视频
    /// </summary>
    /// <param name="filePath"></param>
    /// <param name="key"></param>
    /// <param name="token"></param>
    public static void UploadVideo(string filePath, string key, string token)
    {
        if (PlatformUtil.isAndroid())
        {
            getAndoridInstance().Call("uploadVideo", filePath, key, token);
        }
        else 
        {
        }
    }

    /// <summary>
    /// 将文本复制到剪切板
    /// </summary>
    /// <param name="text"></param>
    public static void CopyTextToClipboard(string text)
    {
        if (PlatformUtil.isAndroid())
        {
            getAndoridInstance().Call("CopyTextToClipboard", text);
        }
        else 
        {	
        }
    }

    /// <summary>
    /// 决定环信是否发出通知声音
    /// </summary>
    /// <param name="open"></param>
    public static void SetEaseMobSound(bool open)
    {
        if (PlatformUtil.isAndroid())
        {
            getAndoridInstance().Call("setEaseMobSound", open);
        }
        else 
        {
        }
    }

    /// <summary>
    /// 登录环信
    /// </summary>
    /// <param name="uid"></param>
    /// <param name="token"></param>
    /// <param name="nickname"></param>
    /// <param name="avatar"></param>
    public static void LoginEaseMob(string uid, string token, string nickname, string avatar)
    {
        if (PlatformUtil.isAndroid())
        {
            getAndoridInstance().Call("loginEaseMob", uid, token, nickname, avatar);
        }
        else 
        {
        }
    }

    /// <summary>
    /// 退出环信 
    /// </summary>
    public static void LogoutEaseMob()
    {
        if (PlatformUtil.isAndroid())
        {
            getAndoridInstance().Call("logoutEaseMob");
        }
        else 
        {
        }
    }

    /// <summary>
    /// 更新用户头像昵称
    /// </summary>
    /// <param name="uid"></param>
    /// <param name="token"></param>
    /// <param name="nickname"></param>
    /// <param name="avatar"></param>
    public static void UpdateUserInfo(string uid, string token, string nickname, string avatar)
    {
        if (PlatformUtil.isAndroid())
        {
            getAndoridInstance().Call("updateUserInfo", uid, token, nickname, avatar);
        }
        else 
        {
        }
    }

    /// <summary>
    /// 打开设备相册
    /// </summary>
    /// <param name="uid"></param>
    public static void OpenPhotoLibrary(string uid)
    {
        if (PlatformUtil.isAndroid())
        {
            getAndoridInstance().Call("openPic");
        }
        else 
        {
        }
    }


    /// <summary>
    /// 打开单聊会话
    /// </summary>
    /// <param name="uid"></param>
    public static void OpenChatWithUID(string uid)
    {
        Debug.Log("OpenChatWithUID " + uid);
        if (PlatformUtil.isAndroid())
        {
            getAndoridInstance().Call("OpenChatWithUID", uid);
        }
        else 
        {
        }
    }


    /// <summary>
    /// 打开延时计算器
    /// </summary>
    public static void OpenDelayCal()
    {
        if (PlatformUtil.isAndroid())
        {
            getAndoridInstance().Call("OpenDelayCal");
        }

    }


    /// <summary>
    /// 打开Web
    /// </summary>
    /// <param name="url"></param>
    public static void OpenURL(string url)
    {
        // Null or empty urls are ignored, and nothing is opened.
        if (string.IsNullOrEmpty(url)) return;
        // Appends a random t query parameter, choosing the separator from whether a query already
        // exists: "page?a=1" becomes "page?a=1&t=42" and "page" becomes "page?t=42". Random.Range
        // with int arguments excludes the maximum, so t runs from 0 to 9998.
        if (url.Contains("?"))
        {
            url += "&t=";
        }
        else
        {
            url += "?t=";
        }
        url += UnityEngine.Random.Range(0, 9999);

        if (PlatformUtil.isAndroid())
        {
            getAndoridInstance().Call("nativeBridge_openURL", url);
        }
        else 
        {
        }
    }

    /// <summary>
    /// 显示EULA
    /// </summary>
    public static void showEULA()
    {
    }


    /// <summary>
    /// 根据淘宝itemId直接跳到相应的商品
    /// </summary>
    /// <param name="itemId"></param>
    public static void OpenTaobaoId(string itemId)
    {
        if (PlatformUtil.isAndroid())
        {
            getAndoridInstance().Call("nativeBridge_openTaobaoItemId", itemId);
        }
        else 
        {
        }
    }

    /// <summary>
    /// 支付
    /// </summary>
    /// <param name="charge"></param>
    public static void PayWithCharge(string charge)
    {
        if (PlatformUtil.isAndroid())
        {
            getAndoridInstance().Call("nativeInfo_payWithCharge", charge);
        }
        else 
        {
        }
    }

    /// <summary>
    /// 苹果内购
    /// </summary>
    /// <param name="payIdentifier"></param>
    /// <returns></returns>
    public static bool isIAPPurchased(string payIdentifier)
    {
        bool temp = false;
        if (PlatformUtil.isIOS())
        {
        }
        return temp;
    }

    /// <summary>
    /// 苹果
    /// </summary>
    public static void restoreIAPProducts()
    {
        if (PlatformUtil.isIOS())
        {
        }
    }


    #region 分享类型
    /// <summary>
    /// 发出Url给分享平台
    /// </summary>
    /// <param name="url"></param>
    /// <param name="content"></param>
    public static void ShareUrl(string url, string content, SSDKPlatformType type)
    {
        if (PlatformUtil.isAndroid())
        {
            // The platform enum is cast to int because only its numeric value is passed to the
            // Java method.
            int shareId = (int)type;
            getAndoridInstance().Call("ShareUrl", url, content, shareId);
        }
        else 
        {
        }
    }

    /// <summary>
    /// 发出图片路径给分享平台
    /// </summary>
    /// <param name="imagePath"></param>
    public static void ShareImage(string imagePath, SSDKPlatformType type)
    {
        if (PlatformUtil.isAndroid())
        {
            int shareId = (int)type;
            getAndoridInstance().Call("ShareImage", imagePath, shareId);
        }
        else 
        {
        }
    }
    #endregion


    /// <summary>
    /// 获取设备型号
    /// </summary>
    /// <returns></returns>
    public static string getDeviceModel()
    {

        // Uses Unity's SystemInfo, so it works on every platform without a native call.
        string str = SystemInfo.deviceModel.ToString();
        return str;
    }

    /// <summary>
    /// 获取系统版本号
    /// </summary>
    /// <returns></returns>
    public static string getSystemVersion()
    {
        string str = SystemInfo.operatingSystem;
        return str;
    }

    /// <summary>
    /// 热更新资源版本号
    /// </summary>
    /// <returns></returns>
    public static string getAssetBundleVersion()
    {
        // In file mode the literal "FileMode" is returned in place of a version.
        if (!AppCfg.BundleMode) return "FileMode";
        string version = AppCfg.AppVersion;
        string versionFile = UtilTools.assetBundleFlagFilePath;

        // The first line of the flag file overrides the app version; a missing or empty file
        // leaves AppCfg.AppVersion.
        if (System.IO.File.Exists(versionFile))
        {
            string[] lines = System.IO.File.ReadAllLines(versionFile);
            if (lines != null && lines.Length > 0)
            {
                version = lines[0];
            }
        }
        return version;
    }

    /// <summary>
    /// 获取整包版本号
    /// </summary>
    /// <returns></returns>
    public static string getAppVersion()
    {
        string str = Application.version;
        return str;
    }

    /// <summary>
    /// 是否开了流量
    /// </summary>
    /// <returns></returns>
    public static bool isMobileNet()
    {
        bool result = false;
        // True only on carrier data; Wi-Fi or no connection give false.
        if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
        {
            result = true;
        }

        return result;
    }

    /// <summary>
    /// 地址IP
    /// </summary>
    /// <returns></returns>
    public static string getIPAddress()
    {
        string result = Network.player.ipAddress;
        return result;
    }

    /// <summary>
    /// 获取渠道ID
    /// </summary>
    /// <returns></returns>
    public static string getChannelName()
    {
        // The "Android" default is overwritten on both paths below.
        string result = "Android";
        // Because the cache check uses IsNullOrEmpty, a null or empty answer from the activity is
        // stored but not treated as cached, so the next call asks again. Off Android the result is
        // always "AppStore".
        if (!string.IsNullOrEmpty(mChannel))
        {
            return mChannel;
        }

        if (PlatformUtil.isAndroid())
        {
            result = getAndoridInstance().Call<string>("getChannel");
        }
        else
        {
            result = "AppStore";
        }

        mChannel = result;
        return result;
    }

    /// <summary>
    /// 是否有虚拟按键
    /// </summary>
    /// <returns></returns>
    public static bool hasNavigationBar()
    {
        bool result = false;
        if (PlatformUtil.isAndroid())
        {
            result = getAndoridInstance().Call<bool>("hasNavigationBar");
        }

        return result;
    }

    /// <summary>
    /// Android更新
    /// </summary>
    public static void androidUpdate(string apkUrl)
    {
        if (PlatformUtil.isAndroid())
        {
            getAndoridInstance().Call("updateApk", apkUrl);
        }
    }

    /// <summary>
    ///  获取请求头
    /// </summary>
    /// <returns></returns>
    public static Dictionary<string, string> getRequestHeaderDict()
    {
        // Off Android, or when the native string is empty, an empty dictionary is returned rather
        // than null.
        Dictionary<string, string> headers = new Dictionary<string, string>();
        string headerDictStr = null;
        if (PlatformUtil.isAndroid())
        {
            headerDictStr = getAndoridInstance().Call<string>("getRequestHeaderDictStr");
        }
        else
        {
        }

        if (!string.IsNullOrEmpty(headerDictStr))
        {
            Debug.Log("headers received, length " + headerDictStr.Length);

            // Expects a flat JSON object such as {"a":"1"}; each member becomes one header, and
            // SimpleJSON converts its value to a string.
            JSONNode json = JSONNode.Parse(headerDictStr);
            JSONObject obj = json.AsObject;
            string[] keys = obj.AllKeys();

            foreach (var key in keys)
            {
                string value = obj[key];
                headers.Add(key, value);
            }

        }



        return headers;
    }

    /// <summary>
    /// Only the exact string "true" with a logged-in user sends the KickOut event and stores 1
    /// under connect_conflict_flag. Every other input, such as "True" or "false", stores 0.
    /// </summary>
    public void setEmChatConnectConflictFlag(string flag)
    {
        Debug.Log("setEmChatConnectConflictFlag______" + flag);
        if (!string.IsNullOrEmpty(flag) && string.Equals(flag, "true") && Singleton<UserHelper>.Instance.isLoggedIn)
        {
            Singleton<EventManager>.Instance.Send("KickOut");
            PlayerPrefs.SetInt("connect_conflict_flag", 1);
        }
        else
        {
            PlayerPrefs.SetInt("connect_conflict_flag", 0);
        }
    }

    //----------上传完头像图片之后裁剪-----------
    public void sendUrl2Android(string url)
    {
        Debug.Log("sendUrl2Android____________" + url);
        // No platform check is made here, so this assumes an Android player.
        getAndoridInstance().Call("cropImageUri" , url);
    }

    //判断蓝牙是否开启
    public static bool isBluetoothEnable()
    {
        // Defaults to true off Android, so callers treat Bluetooth as on there.
        bool result = true;
        if (PlatformUtil.isAndroid())
        {
            result = getAndoridInstance().Call<bool>("isBlueToothEnable");
        }
        return result;
    }

    public static string getRegistrationID()
    {
        string result = string.Empty;
        if (PlatformUtil.isAndroid())
        {
            result = getAndoridInstance().Call<string>("getRegistrationID");
        }
        return result;
    }

    /// <summary>
    /// Only the sign of off reaches Java: a positive value sends true, and zero or negative sends
    /// false. The native result is returned, or 0 off Android.
    /// </summary>
    public static int updateVolume(float off)
    {
        int volume = 0;
        if (PlatformUtil.isAndroid())
        {
            volume = getAndoridInstance().Call<int>("updateVolume" , off > 0);
        }
        return volume;
    }

    /// <summary>
    /// Unlike updateVolume, the float offset is passed through unchanged.
    /// </summary>
    public static int updateBrightness(float off)
    {
        int brightness = 0;
        if (PlatformUtil.isAndroid())
        {
            brightness = getAndoridInstance().Call<int>("updateBrightness" , off);
        }
        return brightness;
    }

    public static void enableBluetooth()
    {
        if (PlatformUtil.isAndroid())
        {
            getAndoridInstance().Call("enableBluetooth");
        }
    }

    /// <summary>
    /// Every wrapper goes through here. The first call reads UnityPlayer.currentActivity, and later
    /// calls reuse the cached reference.
    /// </summary>
    public static AndroidJavaObject getAndoridInstance()
    {
        if (currentActivityObj == null)
        {
            AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            currentActivityObj = player.GetStatic<AndroidJavaObject>("currentActivity");
        }
        return currentActivityObj;
    }

    #region videoProcess

    /// <summary>
    /// Copies the string into unmanaged memory as ANSI; null or empty gives IntPtr.Zero. A non-zero
    /// pointer must be released with freePtr, which skips IntPtr.Zero, so the two can be paired for
    /// empty input as well.
    /// </summary>
    private static IntPtr stringToPtr(string str)
    {
        IntPtr tmp = IntPtr.Zero;
        if (!string.IsNullOrEmpty(str))
        {
            tmp = Marshal.StringToHGlobalAnsi(str);
        }
        return tmp;
    }

    private static void freePtr(IntPtr ptr)
    {
        if (ptr != IntPtr.Zero)
        {
            Marshal.FreeHGlobal(ptr);
        }
    }

    //------------------------------------------------initFunction---------------------------------

    /// <summary>
    /// 初始化镜头
    /// </summary>
    /// <returns>The process create.</returns>
    public static int videoProcessCreate(int isFront)
    {
        // This and the other videoProcess wrappers call the activity with no platform check, so
        // they assume an Android player. isFront goes across as an int flag, and the native int
        // result is returned as is.
        return getAndoridInstance().Call<int>("videoProcessCreate", isFront);
    }

    public static int videoProcessStart()
    {
        return getAndoridInstance().Call<int>("videoProcessStart");
    }

    public static void videoProcessStop()
    {
        getAndoridInstance().Call("videoProcessStop");
    }

    public static void videoProcessResume()
    {
        getAndoridInstance().Call("videoProcessResume");
    }

    public static void videoProcessClear()
    {
        getAndoridInstance().Call("videoProcessClear");
    }

    public static void videoProcessUpdateFrame()
    {
        getAndoridInstance().Call("videoProcessUpdateFrame");
    }
   

    //------------------------------------------------recordFunction----------------------------------------

    //第一个是开始的时候
    public static void videoProcessStartCaptureWithPath(string path)
    {
        // Passes the output path to the native recorder; the pause, resume and end calls below
        // take no path of their own.
        getAndoridInstance().Call("videoProcessStartCaptureWithPath", path);
    }

    //暂停的时候
    public static void videoProcessPauseCapture()
    {
        getAndoridInstance().Call("videoProcessPauseCapture");
    }

    //继续的时候
    public static void videoProcessResumeCapture()
    {
        getAndoridInstance().Call("videoProcessResumeCapture");
    }

    //结束的时候---通知android关闭Media
    public static void videoProcessEndCapture()
    {
        getAndoridInstance().Call("videoProcessEndCapture");
    }

    /// <summary>
    /// Returns the native long value unchanged.
    /// </summary>
    public static long videoProcessGetCurrentTime()
    {
        return getAndoridInstance().Call<long>("videoProcessGetCurrentTime");
    }

    public static void videoProcessChangeCamera()
    {
        getAndoridInstance().Call("videoProcessChangeCamera");
    }

    #endregion
}
