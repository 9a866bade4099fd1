using Assets.Scripts.Utils;
using SimpleJSON;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;


public class NativeInfoSDK
{
    /// <summary>
    /// Holds the activity handle once getAndoridInstance has filled it and reuses it afterwards;
    /// NativeURLRouter keeps a separate copy of its own.
    /// </summary>
    private static AndroidJavaObject currentActivityObj = null;

    public NativeInfoSDK()
    {
    }

    /// <summary>
    /// Returns false off Android without touching Java; on Android the result comes straight from
    /// the activity's isLogin method.
    /// </summary>
    public static bool isLogin()
    {
        bool flag = false;
        if (PlatformUtil.isAndroid())
        {
            flag = getAndoridInstance().Call<bool>("isLogin", new object[0]);
        }
        return flag;
    }

    public static string getUID()
    {
        // "0" is the UID reported when not running on Android.
        string str = "0";
        if (PlatformUtil.isAndroid())
        {
            str = getAndoridInstance().Call<string>("getUID", new object[0]);
        }
        return str;
    }

    public static string getToken()
    {
        // Off Android a fixed default string is returned instead of asking the activity.
        string str = "<API_TOKEN>";
        if (PlatformUtil.isAndroid())
        {
            str = getAndoridInstance().Call<string>("getToken", new object[0]);
        }
        return str;
    }

    public static string getNickname()
    {
        string str = string.Empty;
        if (PlatformUtil.isAndroid())
        {
            str = getAndoridInstance().Call<string>("getNickname", new object[0]);
        }
        return str;
    }

    public static string getAvatar()
    {
        string str = string.Empty;
        if (PlatformUtil.isAndroid())
        {
            str = getAndoridInstance().Call<string>("getAvatar", new object[0]);
        }
        return str;
    }

    /// <summary>
    /// Asks the activity for a JSON object string and copies each top-level key and value into a
    /// new dictionary; off Android, or when the string is null or empty, the dictionary comes back
    /// empty.
    /// </summary>
    public static Dictionary<string, string> getRequestHeaderDict()
    {
        Dictionary<string, string> strs = new Dictionary<string, string>();
        string str = null;
        if (PlatformUtil.isAndroid())
        {
            str = getAndoridInstance().Call<string>("getRequestHeaderDictStr", new object[0]);
        }
        if (!string.IsNullOrEmpty(str))
        {
            JSONObject asObject = JSONNode.Parse(str).AsObject;
            string[] strArrays = asObject.AllKeys();
            for (int i = 0; i < strArrays.Length; i++)
            {
                string str1 = strArrays[i];
                // The JSON node is converted to its string value implicitly; Dictionary.Add throws
                // if the same key is added twice.
                strs.Add(str1, asObject[str1]);
            }
        }
        return strs;
    }

    /// <summary>
    /// Passes the JSON text through unchanged as the single argument of the activity's
    /// addDownloadLessonFiles method.
    /// </summary>
    public static void addDownloadLessonFiles(string filesJSON)
    {
        if (PlatformUtil.isAndroid())
        {
            getAndoridInstance().Call("addDownloadLessonFiles", new object[] { filesJSON });
        }
    }

    public static void setNeedSendDownloadStatus(bool flag)
    {
        if (PlatformUtil.isAndroid())
        {
            getAndoridInstance().Call("setNeedSendDownloadStatus", new object[] { flag });
        }
    }

    public static void uploadLessonData(string jsonData)
    {
    }

    /// <summary>
    /// On Android, tells the activity that the default scene has loaded and passes the string it
    /// returns to the current UnityURLRouter to open.
    /// </summary>
    public static void defaultSceneLoaded()
    {
        if (PlatformUtil.isAndroid())
        {
            string str = getAndoridInstance().Call<string>("onDefaultSceneLoaded", new object[0]);
            UnityURLRouter.CurrentRouter().Open(str);
        }
    }

    /// <summary>
    /// Builds a goAsk URL with the uid as a query value and routes it through NativeURLRouter.Open.
    /// </summary>
    public static void GoAsk(string uid)
    {
        NativeURLRouter.Open(string.Concat("native://goAsk?uid=", uid));
    }

    public static void GoAsk(string uid, string data)
    {
        NativeURLRouter.Open(string.Concat("native://goAsk?uid=", uid, "&data=", data));
    }

    public static void GoBuyVIP()
    {
        NativeURLRouter.Open("native://shop?type=vip");
    }

    public static void GoBuyGuitar()
    {
        NativeURLRouter.Open("native://shop?type=guitar");
    }

    /// <summary>
    /// The target URL is UTF-8 encoded and then Base64 encoded so it travels as one query value;
    /// for example "a" becomes "YQ==".
    /// </summary>
    public static void GoBuy(string url)
    {
        string str = Convert.ToBase64String(Encoding.UTF8.GetBytes(url));
        NativeURLRouter.Open(string.Concat("native://shop?url=", str));
    }

    /// <summary>
    /// Looks up UnityPlayer.currentActivity through JNI on the first call; later calls return the
    /// cached object.
    /// </summary>
    public static AndroidJavaObject getAndoridInstance()
    {
        if (currentActivityObj == null)
        {
            AndroidJavaClass androidJavaClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            currentActivityObj = androidJavaClass.GetStatic<AndroidJavaObject>("currentActivity");
        }
        return currentActivityObj;
    }
}



public class NativeURLRouter
{
    private static AndroidJavaObject currentActivityObj = null;

    public NativeURLRouter()
    {
    }

    /// <summary>
    /// On Android this calls finish on the activity, closing it; on iPhone and other platforms
    /// nothing happens.
    /// </summary>
    public static void BackToNative()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
        }
        else if (PlatformUtil.isAndroid())
        {
            getAndoridInstance().Call("finish");
        }
    }

    /// <summary>
    /// Logs every URL, then on Android passes it to the activity's unityCallNatvie method; on
    /// iPhone and other platforms the URL is only logged.
    /// </summary>
    public static void Open(string url)
    {
        Debug.LogFormat("NativeURLRouter.Open({0})", new object[] { url });
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
        }
        else if (PlatformUtil.isAndroid())
        {
            getAndoridInstance().Call("unityCallNatvie", new object[] { url });
        }
    }

    public static AndroidJavaObject getAndoridInstance()
    {
        if (currentActivityObj == null)
        {
            AndroidJavaClass androidJavaClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            currentActivityObj = androidJavaClass.GetStatic<AndroidJavaObject>("currentActivity");
        }
        return currentActivityObj;
    }
}
