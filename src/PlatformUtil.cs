using UnityEngine;

public class PlatformUtil
{
	public PlatformUtil()
	{
	}

	public static bool isAndroid() {
		bool ret = false;
		ret = (Application.platform == RuntimePlatform.Android);
		return ret;
	}

	public static bool isAndroidOrEditorSimulate() {
		bool ret = false;
		#if UNITY_EDITOR
		ret = true;
		#else
		ret = isAndroid ();
		#endif
		return ret;
	}

	public static bool isWin() {
		bool ret = false;
		ret = (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer);
		return ret;
	}

	public static bool isIOS() {
		bool ret = false;
		ret = (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXEditor);
		return ret;
	}

	public static bool isEditor() {
		bool ret = false;
		ret = (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor);
		return ret;
	}

	public static bool isIpad() {
		return false;
	}

	public static bool isiPhoneX() {
		if (SystemInfo.deviceModel == "iPhone10,3" || SystemInfo.deviceModel == "iPhone10,6")
		{
			return true;
		}
		return false;
	}

    public static bool isMacOS()
    {
        return Application.platform == RuntimePlatform.OSXPlayer ||
            Application.platform == RuntimePlatform.OSXEditor || 
            Application.platform == RuntimePlatform.OSXDashboardPlayer;
    }
}
