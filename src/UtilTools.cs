using System;
using System.Collections.Generic;
using UnityEngine;

using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using XLua;

/// <summary>
/// 器材工具集合
/// </summary>
public class UtilTools
{

    public static int width;
    public static int height;
    const string torchModeStr = "torch";
    const string offModeStr = "off";
    static AndroidJavaObject torchJavaStringObj;
    static AndroidJavaObject offJavaStringObj;
    static bool bIsFlashLightOn;

    static AndroidJavaClass AndroidCamera;
    static AndroidJavaObject androidCamera;
    static AndroidJavaObject cameraParameter;

    static bool DebugMode = false;

    public const string AssetDir = "AssetBundles";

    /// <summary>
    /// 将列表list以字符串的形式显示出来
    /// </summary>
    public static string listToString<T>(List<T> list)
    {
        string str = "[";
        foreach (T item in list)
        {
            // Every item is followed by a comma, so [1,2] prints "[1,2,]" and an empty list "[]".
            // A null item throws.
            str += (item.ToString() + ",");
        }
        str += "]";
        return str;
    }

    /// <summary>
    /// 将数组arr以字符串的形式显示出来
    /// </summary>
    public static string arrToString<T>(T[] arr)
    {
        string str = "[";
        foreach (T item in arr)
        {
            str += (item.ToString() + ",");
        }
        str += "]";
        return str;
    }

    //相对坐标转换为以屏幕正中心为原点的坐标
    /// <summary>
    /// 相对坐标转换为绝对坐标
    /// </summary>
    public static Vector2 convertAbsPos(Vector2 pos)
    {
        Vector2 dupPos = new Vector2(0, 0);
        float xCanvas = ScreenResolution.width;
        float yCanvas = ScreenResolution.height;
        // Scales by the screen size and negates both axes. With width 1920 and height 1080, (0.5,
        // 0.25) becomes (-960, -270).
        float xRect = (pos.x * xCanvas);
        float yRect = (pos.y * yCanvas);
        float xfinal = -xRect;
        float yFinal = -yRect;
        dupPos = new Vector2(xfinal, yFinal);
        return dupPos;
    }

    /// <summary>
    /// 获得Json中字符串
    /// </summary>
    public static string GetJsonFromLocal(string path)
    {
        // The path is relative to a Resources folder and has no extension. If no TextAsset is
        // found there, the cast gives null and .text throws.
        string jsonStr = (Resources.Load(path) as TextAsset).text;

        return jsonStr;
    }

    /// <summary>
    /// 绝对坐标转换为相对坐标
    /// </summary>
    public static Vector2 convertRelPos(Vector2 pos)
    {
        Vector2 dupPos = new Vector2(0, 0);
        float xCanvas = ScreenResolution.width;
        float yCanvas = ScreenResolution.height;
        // Inverse of convertAbsPos: divide and negate, so (-960, -270) returns to (0.5, 0.25). A
        // zero width or height yields infinity or NaN, not an exception.
        float xRect = (pos.x / xCanvas);
        float yRect = (pos.y / yCanvas);
        float xfinal = -xRect;
        float yFinal = -yRect;
        dupPos = new Vector2(xfinal, yFinal);
        return dupPos;
    }

    public static bool isFlashLightOn()
    {
        bool bIsOn = false;
        if (PlatformUtil.isAndroid())
        {
            // The Java class, the opened camera and its parameters are created once and cached.
            // startFlash and stopFlash rely on this call to fill androidCamera and cameraParameter
            // before they use them.
            if (AndroidCamera == null)
            {
                AndroidCamera = new AndroidJavaClass("android.hardware.Camera");
            }

            if (androidCamera == null)
            {
                // The camera must be open before getParameters can be called on it.
                androidCamera = AndroidCamera.CallStatic<AndroidJavaObject>("open");
                androidCamera.Call("startPreview");
            }

            if (cameraParameter == null)
            {
                cameraParameter = androidCamera.Call<AndroidJavaObject>("getParameters");
            }

            string s = cameraParameter.Call<string>("getFlashMode");
            bIsOn = torchModeStr.Equals(s);
        }
        return bIsOn;
    }

    /// <summary>
    /// 将luaTable转化为int[]
    /// </summary>
    public static int[] ConvertLuaTableToIntArr(LuaTable table)
    {
        int[] arr = new int[table.Length];
        for (int i = 0; i < arr.Length; i++)
        {
            // Lua tables are 1-based, so C# index i reads Lua key i + 1. Each entry's text must
            // parse as an integer or Int32.Parse throws.
            arr[i] = Int32.Parse(table[i + 1].ToString());
        }
        return arr;
    }

    public static void startFlash()
    {
        if (PlatformUtil.isAndroid())
        {
            try
            {
                // This check also opens the camera on first use, which the calls below depend on.
                if (isFlashLightOn())
                {
                    Debug.Log("startFlash_______________________________AllReadyOn");
                    return;
                }
                if (torchJavaStringObj == null)
                {
                    // The Java string is created once and reused on later calls.
                    torchJavaStringObj = new AndroidJavaObject("java.lang.String", torchModeStr);
                }
                cameraParameter.Call("setFlashMode", torchJavaStringObj);
                // Changes to the Parameters object only reach the device after setParameters.
                androidCamera.Call("setParameters", cameraParameter);
            }
            catch (AndroidJavaException e)
            {
                Debug.LogError(e.StackTrace);
            }
        }
        else
        {
            Debug.Log("startFlash_______________________________");
        }

    }

    public static void stopFlash()
    {
        if (PlatformUtil.isAndroid())
        {
            try
            {
                if (!isFlashLightOn())
                {
                    Debug.Log("stopFlash_______________________________AllReadyOFF");
                    return;
                }
                if (offJavaStringObj == null)
                {
                    offJavaStringObj = new AndroidJavaObject("java.lang.String", offModeStr);
                }
                cameraParameter.Call("setFlashMode", offJavaStringObj);
                androidCamera.Call("setParameters", cameraParameter);
            }
            catch (AndroidJavaException e)
            {
                Debug.LogError(e.StackTrace);
            }
        }
        else
        {
            Debug.Log("stopFlash_______________________________");
        }
    }

    //释放资源
    public static void releaseAndroidCamera()
    {

        if (PlatformUtil.isAndroid())
        {
            // Clearing the cached fields makes the next isFlashLightOn reopen the camera. This
            // call needs a camera already opened by an earlier flash call.
            androidCamera.Call("release");
            AndroidCamera = null;
            androidCamera = null;
            cameraParameter = null;
        }
        bIsFlashLightOn = false;
    }

    /// <summary>
    /// Base64Str
    /// </summary>
    /// <param name="str"></param>
    /// <returns></returns>
    public static string base64String(string str)
    {
        // UTF-8 bytes, then Base64: "abc" becomes "YWJj".
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(str));
    }

    /// <summary>
    /// hex转Color
    /// </summary>
    /// <param name="hex">0xRRGGBBAA</param>
    /// <returns></returns>
    public static Color hexToColor(string hex)
    {
        hex = hex.Replace("0x", string.Empty);
        hex = hex.Replace("#", string.Empty);
        byte a = 255;
        // After stripping "0x" and "#", the string must hold at least 6 hex digits or Substring
        // throws. "#FF8000" gives (255,128,0,255).
        byte r = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
        byte g = byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
        byte b = byte.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
        // Alpha is read only when exactly 8 digits remain; otherwise it stays opaque at 255.
        if (hex.Length == 8)
        {
            a = byte.Parse(hex.Substring(6, 2), System.Globalization.NumberStyles.HexNumber);
        }
        return new Color32(r, g, b, a);
    }

    /// <summary>
    /// 转color用的
    /// </summary>
    /// <param name="r"></param>
    /// <param name="g"></param>
    /// <param name="b"></param>
    /// <param name="a"></param>
    /// <returns></returns>
    public static Color getColor(int r, int g, int b, int a)
    {
        // BitConverter uses machine byte order. On little-endian hardware index 0 is the lowest
        // byte, so 300 becomes 44 and values wrap instead of clamping.
        byte[] t1 = BitConverter.GetBytes(r);
        byte[] t2 = BitConverter.GetBytes(g);
        byte[] t3 = BitConverter.GetBytes(b);
        byte[] t4 = BitConverter.GetBytes(a);
        return new Color32(t1[0], t2[0], t3[0], t4[0]);
    }
    /// <summary>
    /// 转换byte[]为int[]
    /// </summary>
    public static int[] byteArrToIntArr(byte[] bArr)
    {
        int len = 0;
        int[] result = null;
        if (bArr != null)
        {
            len = bArr.Length;
            result = new int[len];
            for (int i = 0; i < len; i++)
            {
                result[i] = bArr[i];
            }
        }
        return result;
    }

    /// <summary>
    /// 转换int[]为byte[]
    /// </summary>
    public static byte[] intArrToByteArr(int[] intArr)
    {
        int len = 0;
        byte[] result = null;
        if (intArr != null)
        {
            len = intArr.Length;
            result = new byte[len];
            for (int i = 0; i < len; i++)
            {
                // The unchecked cast keeps the low 8 bits: 256 becomes 0 and -1 becomes 255.
                result[i] = (byte)intArr[i];
            }
        }
        return result;
    }

    /// <summary>
    /// 转换sbyte[]为int[]
    /// </summary>
    public static int[] sbyteArrToIntArr(sbyte[] bArr)
    {
        int len = 0;
        int[] result = null;
        if (bArr != null)
        {
            len = bArr.Length;
            result = new int[len];
            for (int i = 0; i < len; i++)
            {
                // Sign is kept: an sbyte of -1 stays -1, unlike byteArrToIntArr, which gives 0 to
                // 255.
                result[i] = bArr[i];
            }
        }
        return result;
    }

    /// <summary>
    /// 转换int[]为sbyte[]
    /// </summary>
    public static sbyte[] intArrToSByteArr(int[] intArr)
    {
        int len = 0;
        sbyte[] result = null;
        if (intArr != null)
        {
            len = intArr.Length;
            result = new sbyte[len];
            for (int i = 0; i < len; i++)
            {
                // The low 8 bits are read as signed: 200 becomes -56 and 255 becomes -1.
                result[i] = (sbyte)intArr[i];
            }
        }
        return result;
    }

    /// <summary>
    /// 判断den的值是否不为0，且它是否是2的整数次幂
    /// </summary>
    /// <param name="den"></param>
    /// <returns></returns>
    public static bool checkDen(int den)
    {
        bool check = false;
        if (den > 0)
        {
            // For a positive power of two, den and den - 1 share no set bits: 8 & 7 = 0, but 6 & 5
            // = 4. The den > 0 guard is needed because 0 and int.MinValue would also pass the bit
            // test.
            check = (den & (den - 1)) == 0;
        }
        return check;
    }

    // 获取URL文件名
    public static string getLastPath(string url)
    {
        if (string.IsNullOrEmpty(url))
        {
            return string.Empty;
        }
        string[] st = url.Split('/');
        // Takes the last '/' segment and drops any query: "a/b/c.png?v=2" gives "c.png". A URL
        // ending in '/' gives an empty string.
        return st[st.Length - 1].Split('?')[0];
    }

    // 文件夹不存在时创建
    public static void CreateDirIfNotExists(string dirFullPath)
    {
        if (!Directory.Exists(dirFullPath))
        {
            Directory.CreateDirectory(dirFullPath);
        }
    }

    // 屏幕截图 - unity-style
    public static Texture2D CaptureCamera(Camera camera, Rect rect)
    {
        // 创建一个RenderTexture对象
        RenderTexture rt = new RenderTexture((int)rect.width, (int)rect.height, 0);
        // 临时设置相关相机的targetTexture为rt, 并手动渲染相关相机
        camera.targetTexture = rt;
        // The camera renders into rt and not the screen while targetTexture is set.
        camera.Render();

        // 激活这个rt, 并从中中读取像素。
        RenderTexture.active = rt;
        Texture2D screenShot = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGB24, false);
        // ReadPixels reads from RenderTexture.active, so rt must be made active first. Apply then
        // uploads the pixels to the texture.
        screenShot.ReadPixels(rect, 0, 0);// 注：这个时候，它是从RenderTexture.active中读取像素
        screenShot.Apply();

        // 重置相关参数，以使用camera继续在屏幕上显示
        camera.targetTexture = null;
        RenderTexture.active = null;
        GameObject.Destroy(rt);

        return screenShot;
    }

    // 保存为PNG图像到本地
    public static void SavePNG(Texture2D screenShot, string savePath)
    {
        // 最后，将这点图像转换成png格式
        byte[] bytes = screenShot.EncodeToPNG();
        // 将png保存到本地
        System.IO.File.WriteAllBytes(savePath, bytes);
    }

    public static void saveStringFile(string strContent, string fileName)
    {
        string Path = Application.persistentDataPath + "/" + fileName;
        // Overwrites any existing file. getSavedString returns an empty string when the file is
        // missing.
        File.WriteAllText(Path, strContent);
    }

    public static string getSavedString(string fileName)
    {
        string Path = Application.persistentDataPath + "/" + fileName;
        string content = string.Empty;
        if (File.Exists(Path))
        {

            content = File.ReadAllText(Path);

        }

        return content;
    }

    public static int compareVersion(string ver1, string ver2)
    {
        int result = -1;
        // System.Version throws on text such as "1.2.3-beta" or a single number. "1.2" counts as
        // lower than "1.2.0". The method returns -1 when ver1 is lower.
        System.Version v1 = new System.Version(ver1);
        System.Version v2 = new System.Version(ver2);
        if (v1 > v2)
            result = 1;
        else if (v2 == v1)
            result = 0;

        return result;
    }

    static string game = "AIMusic";
    public static string localVersion()
    {
        string localVer = Application.version;
        // This must match assetBundleFlagFilePath. The first line of done.flg holds the extracted
        // version.
        string filePath = AssetBundleLocalExtractPath + "/done.flg";
        if (File.Exists(filePath))
        {
            string[] lines = File.ReadAllLines(filePath);
            if (lines != null && lines.Length > 0)
            {
                // An empty flag file falls back to Application.version.
                localVer = lines[0];
            }
        }

        return localVer;
    }

    public static string assetBundleFlagFilePath
    {
        get
        {
            return AssetBundleLocalExtractPath + "/done.flg";
        }
    }

    /// <summary>
    /// Unicode转字符串
    /// </summary>
    public static string Unicode2String(string source)
    {
        return Regex.Unescape(source);
    }

    //文件落地地址
    public static string AssetBundleLocalExtractPath
    {
        get
        {
            if (Application.isMobilePlatform)
            {
                return Application.persistentDataPath + "/" + AssetDir + "/";
            }
            else if (Application.platform == RuntimePlatform.WindowsEditor)
            {
                return Application.persistentDataPath + "/" + AssetDir + "/";
            }
            else if (Application.platform == RuntimePlatform.OSXEditor)
            {
                return Application.persistentDataPath + "/" + AssetDir + "/";
            }
            else
            {
                if (DebugMode)
                    return Application.persistentDataPath + "/" + AssetDir + "/";
                else
                    return Application.persistentDataPath + "/" + AssetDir + "/";
            }
        }
    }
    public static string AssetBundlePackagePath
    {
        get
        {
            if (Application.isMobilePlatform)
            {
                return Application.streamingAssetsPath + "/" + AssetDir + "/";
            }
            else if (Application.platform == RuntimePlatform.WindowsEditor)
            {
                return Application.streamingAssetsPath + "/" + AssetDir + "/";
            }
            else if (Application.platform == RuntimePlatform.OSXEditor)
            {
                return Application.streamingAssetsPath + "/" + AssetDir + "/";
            }
            else
            {
                return Application.streamingAssetsPath + "/" + AssetDir + "/";
            }
        }
    }
    public static string DataPath
    {
        get
        {
            if (Application.isMobilePlatform)
            {
                return Application.persistentDataPath + "/" + AssetDir + "/";
            }
            else if (Application.platform == RuntimePlatform.WindowsEditor)
            {
                return Application.persistentDataPath + "/" + AssetDir + "/";
            }
            else if (Application.platform == RuntimePlatform.OSXEditor)
            {
                return Application.persistentDataPath + "/" + AssetDir + "/";
            }
            else
            {
                return Application.persistentDataPath + "/" + AssetDir + "/";
            }
        }
    }

    /// <summary>
    /// 获得目录大小，字节为单位
    /// </summary>
    /// <param name="path">目录路径</param>
    /// <returns></returns>
    public static long getDirectorySize(string path)
    {
        long size = 0;
        int count = 0;

        // Returns 0 both for a missing directory and for one without files. Only files directly
        // inside path are counted, not subdirectories.
        if (!System.IO.Directory.Exists(path))
        {
            return 0;
        }

        DirectoryInfo theFolder = new DirectoryInfo(path);
        FileInfo[] theFileInfo = theFolder.GetFiles();

        if (theFileInfo == null || theFileInfo.Length == 0)
        {
            return 0;
        }

        count = theFileInfo.Length;

        foreach (FileInfo NextFile in theFileInfo)  //遍历文件
        {
            size += NextFile.Length;
        }

        return size;
    }

    /// <summary>
    /// 获得文件大小，字节为单位，文件不存在时返回-1
    /// </summary>
    /// <param name="filePath">文件路径</param>
    /// <returns></returns>
    public static long getFileSize(string filePath)
    {
        long fileSize = 0;

        if (!File.Exists(filePath))
        {
            // -1 tells a missing file apart from an empty one, which gives 0.
            fileSize = -1;
        }
        else
        {
            FileInfo fileInfo = new FileInfo(filePath);
            fileSize = fileInfo.Length;
        }


        return fileSize;
    }

    public static string md5file(string file)
    {
        try
        {
            // Any failure, including a missing file, is rethrown as a plain Exception carrying
            // only the message.
            FileStream fs = new FileStream(file, FileMode.Open);
            System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] retVal = md5.ComputeHash(fs);
            fs.Close();

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < retVal.Length; i++)
            {
                // "x2" gives two lowercase hex digits per byte, so the result is 32 characters.
                sb.Append(retVal[i].ToString("x2"));
            }
            return sb.ToString();
        }
        catch (Exception ex)
        {
            throw new Exception("md5file() fail, error:" + ex.Message);
        }
    }

    /// <summary>
    /// 获取当前时间戳(毫秒)
    /// </summary>
    /// <returns></returns>
    public static ulong currentMillisecond()
    {
        ulong ret = 0;
        // 621355968000000000 is the tick count of 1970-01-01 00:00 UTC, so the difference is time
        // since the Unix epoch in 100 ns ticks. Dividing by 10000 turns it into milliseconds:
        // 10000 ticks is 1 ms.
        ret = (ulong)(DateTime.Now.ToUniversalTime().Ticks - 621355968000000000) / 10000;
        return ret;
    }


    /// <summary>
    /// 获取当前UTC时间的Ticks值，以100纳秒为单位
    /// </summary>
    /// <returns></returns>
    public static long Ticks()
    {
        long ret = DateTime.Now.ToUniversalTime().Ticks;
        return ret;
    }

    /// <summary>
    /// 获取lesson的下载位置路径尾部加上“/”
    /// </summary>
    /// <param name="lessonId"></param>
    /// <returns></returns>
    public static string lessonPath(string lessonId)
    {
        string path = string.Format("{0}/lessons/{1}/", Application.persistentDataPath, lessonId);
        return path;
    }

    /// <summary>
    /// 获取Demo的下载位置路径，尾部“/”
    /// </summary>
    /// <param name="lessonId"></param>
    /// <returns></returns>
    public static string demosPath(string lessonId)
    {
        string path = string.Format("{0}/demos/{1}/", Application.persistentDataPath, lessonId);
        return path;
    }

    /// <summary>
    /// 根据URL和demoID、判断后缀是否是mp4获取其在本地磁盘中的路径
    /// </summary>
    public static string URLtoDemoPath(string url, string demoId, bool isMp4 = false)
    {
        string demoPath = demosPath(demoId);

        // ".mp4" is appended to the URL's file name even if it already has an extension.
        string path = demoPath + getLastPath(url) + (isMp4 ? ".mp4" : string.Empty);

        return path;
    }

    /// <summary>
    /// 获取lesson下指定文件的下载位置 ，extension是下载文件的后缀
    /// </summary>
    /// <param name="lessonId"></param>
    /// <param name="url"></param>
    /// <returns></returns>
    public static string lessonLastFilePath(string lessonId, string url, string extension = "")
    {
        if (string.IsNullOrEmpty(url))
        {
            return string.Empty;
        }

        // Unlike lessonPath, this is relative: it starts with "/lessons/" and omits
        // persistentDataPath.
        string lessonFile = "/lessons/" + lessonId + "/";
        string path = lessonFile + getLastPath(url) + extension;
        return path;
    }

    /// <summary>
    /// 获取Lesson对应的文件路径
    /// </summary>
    /// <param name="lessonId">课程Id</param>
    /// <param name="url">URL</param>
    /// <param name="extension">文件名与路径之后的格式后缀</param>
    /// <returns></returns>
    public static string lessonFilePath1(string lessonId, string url, string extension = "")
    {
        string path = lessonPath(lessonId);
        // No empty-URL check here: an empty url yields the lesson directory followed by the
        // extension.
        string f = path + getLastPath(url) + extension;
        return f;
    }


    /// <summary>
    /// 计算毕业证的日期
    /// </summary>
    /// <param name="beginTime">开始日期</param>
    /// <param name="endTime">结束日期</param>
    public static string calDiplomaTime(long beginTime, long endTime)
    {

        // Timestamps are seconds counted from 1970-01-01, shifted into the device's local time
        // zone before formatting.
        DateTime timeStampBase = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
        DateTime beginLocalDateTime = timeStampBase.AddSeconds(beginTime);
        DateTime endLocalDateTime = timeStampBase.AddSeconds(endTime);
        // The check uses the raw seconds, not the converted dates. A missing (≤ 0) or inverted end
        // time is shown as today.
        if (endTime <= 0 || endTime < beginTime)
        {
            endLocalDateTime = DateTime.Now;
        }
        string timeTotal = string.Format("{0:yyyy年MM月dd日} - {1:yyyy年MM月dd日}", beginLocalDateTime, endLocalDateTime);
        return timeTotal;
    }

    /// <summary>
    /// 计算毕业证的编号
    /// </summary>
    /// <param name="number">毕业证唯一id</param>
    /// <param name="endTime">结束日期</param>
    public static string getDiplomaNumber(string number, long endTime)
    {
        DateTime timeStampBase = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
        DateTime endLocalDateTime = timeStampBase.AddSeconds(endTime);


        // The number is "10", then the end date as yyyyMMdd, then endTime % 601 padded to three
        // digits. For example, endTime 1000 gives 1000 % 601 = 399, so the suffix is "399". For
        // non-negative endTime the suffix stays within 000 to 600.
        string num = string.Format("10{0:yyyyMMdd}", endLocalDateTime) + string.Format("{0:D3}", endTime % 601);
        return num;
    }


    /// <summary>
    /// 弹琴时查找bgt路径，文件的查找路径，1、/xx/xx/演奏文件全路径名;2、下载目录+演奏文件全路径名;3、包里带的演奏文件全路径名
    /// </summary>
    public static string findRalvebexPath(string ralvebexName)
    {
        // The leading '/' lets the name be appended directly to the base paths below. Paths are
        // tried in order and the first existing file wins.
        if (!ralvebexName.StartsWith("/"))
        {
            ralvebexName = "/" + ralvebexName;
        }

        if (File.Exists(ralvebexName))   // /xx/xx/演奏文件全路径名
        {
            return ralvebexName;
        }
        if (File.Exists(Application.persistentDataPath + ralvebexName))  // 下载目录+演奏文件全路径名
        {
            return Application.persistentDataPath + ralvebexName;
        }
        if (File.Exists(Application.streamingAssetsPath + ralvebexName))    // 包里带的演奏文件全路径名
        {
            return Application.streamingAssetsPath + ralvebexName;
        }
        if (File.Exists(Application.streamingAssetsPath + "/ralvebex" + ralvebexName))   // 包里带的演奏文件全路径名
        {
            return Application.streamingAssetsPath + "/ralvebex" + ralvebexName;
        }

        // This fallback is returned without checking that it exists.
        return Application.streamingAssetsPath + "/ralvebex/demo.ralvebex";
    }

    /// <summary>
    /// 根据文件路劲删除文件
    /// </summary>
    /// <param name="filePath">文件路劲</param>
    public static void deleteFile(string filePath)
    {
        File.Delete(filePath);
        Debug.Log("deleteFile " + filePath);
    }
}
