/*
 * Keeps static screen state for the whole process. This covers the design resolution, which is
 * 1280x720 in landscape or 720x1280 in portrait depending on the current orientation. It also
 * records the device's native size and DPI and, on full-screen devices, a 720- or 750-high size
 * that keeps the native aspect ratio. init must run first to capture these native values.
 * setOrientation and SetAppropriateResolution then apply the design size and resize the
 * orthographic cameras. resetDesignRatio and resetRealRatio switch Android full-screen devices
 * between the design size and the aspect-preserving size.
 */
using UnityEngine;
using RALVEBEXParse;
using XLua;
public class ScreenResolution
{
	//设计的分辨率
	public static int width;
	public static int height;

	public static int originalWidth;
	public static int originalHeight;
	public static float originalDpi;


	//全面屏需要主动放大，记录调整的分辨率
	public static int allScreenWidth = 1440;
	public static int allScreenHeight = 720;
	public static bool isAllScreen;

    public ScreenResolution()
	{
	}

	public static void init()
	{
		originalHeight = Screen.height;
		originalWidth = Screen.width;
		// Starting from the native size means devices not treated as full-screen keep their own
		// resolution in these fields.
		allScreenHeight = Screen.height;
		allScreenWidth = Screen.width;
		//dpi应该使用getDPI
		if (PlatformUtil.isAndroid ()) {
			originalDpi = NativeBridgeHelper.Instance.GetDPI ();
		} else {
			originalDpi = Screen.dpi;
		}

		//android 全面屏
		if (PlatformUtil.isAndroid ()) {
			float originalRatio = originalWidth * 1f / originalHeight;
			float sideRatio = 16 / 9f;
			// Exact comparison: a 1920x1080 screen gives the same float as 16/9f. Any other ratio,
			// narrower ones included, is treated as full-screen.
			if (originalRatio != sideRatio) { //通过屏幕宽高比判断是不是全面屏
				//全面屏要调整分辨率 补充成16:9
				Debug.LogError("allScreen_____0___" + allScreenWidth +"____" + allScreenHeight);
				isAllScreen = true;
				allScreenHeight = 720;
				//不调整宽高比 计算出原来的宽
				allScreenWidth = (int)(720 * originalRatio);
				Debug.LogError("allScreen_____1___" + allScreenWidth +"____" + allScreenHeight);
			}
		}
		//iOS 全面屏 计算的宽高比和android不一样
		if (PlatformUtil.isIOS ()) {
			float originalRatio = originalWidth * 1f / originalHeight;
			float sideRatio = 1334 / 750f;
			// On iOS, only screens wider than 1334:750 count. A 2436x1125 screen gives (int)(750 *
			// 2.1653) = 1623 by 750.
			if (originalRatio > sideRatio) { //通过屏幕宽高比判断是不是全面屏
				//全面屏要调整分辨率 补充成16:9
				Debug.LogError("allScreen_____0___" + allScreenWidth +"____" + allScreenHeight);
				isAllScreen = true;
				allScreenHeight = 750;
				//不调整宽高比 计算出原来的宽
				allScreenWidth = (int)(750 * originalRatio);
				Debug.LogError("allScreen_____1___" + allScreenWidth +"____" + allScreenHeight);
			}
		}
	}

	public static void SetAppropriateResolution(bool bNeverSleep)
	{
		if (bNeverSleep)
		{
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
		}
		else
		{
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
		}

		SetAppropriateResolution();
	}

	private static ScreenOrientation _curOrientation;
	public static void setOrientation(ScreenOrientation orientation, bool needSetResolution = true)
	{
		_curOrientation = orientation;
		if (orientation == ScreenOrientation.Portrait)
		{
			Screen.orientation = orientation;
		}
		else
		{
			// Forces the requested orientation only when the screen is not already landscape.
			// Autorotation is then limited to the two landscape sides.
			if (Screen.orientation != ScreenOrientation.LandscapeLeft &&
				Screen.orientation != ScreenOrientation.LandscapeRight &&
				Screen.orientation != ScreenOrientation.LandscapeLeft)
			{
				Screen.orientation = orientation;
			}

			Screen.orientation = ScreenOrientation.AutoRotation;
			Screen.autorotateToLandscapeLeft = true;
			Screen.autorotateToLandscapeRight = true;
			Screen.autorotateToPortrait = false;
			Screen.autorotateToPortraitUpsideDown = false;
		}

		if (needSetResolution)
		{
			SetAppropriateResolution();
		}
	}

	public static void SetAppropriateResolution()
	{
		// The design size follows the orientation read at call time, so set the orientation before
		// calling this.
		width = (Screen.orientation == ScreenOrientation.Portrait) ? 720 : 1280;
		height = (Screen.orientation == ScreenOrientation.Portrait) ? 1280 : 720;
		// When the current resolution already matches, neither SetResolution nor the camera resize
		// runs.
		if (Screen.currentResolution.width == width && Screen.currentResolution.height == height)
		{

		}
		else
		{
			Debug.Log("SetAppropriateResolution " + width + "x" + height);
			Screen.SetResolution(width, height, true);	

			SetCameraOrthographicSize();
		}

	}

	//开启android全面屏调整到设计分辨率
	public static void resetDesignRatio() {
		if (PlatformUtil.isAndroid () && isAllScreen) {
			width = 1280;
			height = 720;
			if (Screen.orientation == ScreenOrientation.Portrait) {
				width = 720;
				height = 1280;
			}
			Debug.Log("resetDesignRatio________" + width + "____" + height);
			Screen.SetResolution(width, height, true);	
		}
	}
	//关闭时用全面屏自适应
	[LuaCallCSharp]
	[CSharpCallLua]
	public static void resetRealRatio() {
		// Uses the aspect-preserving size recorded by init. In portrait, width and height are
		// swapped.
		if (PlatformUtil.isAndroid() && isAllScreen) {
			width = allScreenWidth;
			height = allScreenHeight;
			if (Screen.orientation == ScreenOrientation.Portrait) {
				width = allScreenHeight;
				height = allScreenWidth;
			}
			Debug.LogError("resetRealRatio________" + width + "____" + height);
			Screen.SetResolution(width, height, true);	
		}
	}






	//对象摄像机的大小适配分辨率大小
	public static void SetCameraOrthographicSize()
	{
		// Half the design height at 100 pixels per unit: a height of 720 gives 3.6, and 1280 gives
		// 6.4.
		float defaultValue = height / 2f / 100f;
		Camera.main.orthographicSize = defaultValue;
		Camera[] cameras = Camera.allCameras;
		foreach (Camera camera in cameras)
		{
			camera.orthographicSize = defaultValue;
		}
	}

	public static bool isiPhoneX()
	{
		if (SystemInfo.deviceModel == "iPhone10,3" || SystemInfo.deviceModel == "iPhone10,6")
		{
			return true;
		}
		return false;
	}

    /// <summary>
    /// Each get builds a new RenderInfor and replaces _renderInfor. It reads width and height as
    /// last set, so they are 0 before any resolution call. A width of 1280 gives a baseNoteWidth of
    /// about 57.66.
    /// </summary>
    public static RenderInfor DefaultRenderInfor
    {
        get
        {
            _renderInfor = new RenderInfor();
            _renderInfor.baseNoteWidth = width / 22.2f;
            _renderInfor.spaceHeight = 32f;
            _renderInfor.viewWidth = width;
            _renderInfor.viewHeight = height;
            return _renderInfor;
        }
    }
    
    public static RenderInfor HalfScreenRenderInfor
    {
        get
        {
            RenderInfor renderInfor = new RenderInfor();
            renderInfor.baseNoteWidth = width / 22.2f;
            renderInfor.spaceHeight = 20f;
            renderInfor.viewWidth = width;
            // The view height is two fifths of the height with a floor. At 720, 288 is raised to
            // 320 when instrumentType is 0, or to 300 otherwise; in portrait 1280 gives 512.
            float v = height * 2 / 5.0f;
            float min = (int)Singleton<ApplicationData>.Instance.instrumentType == 0 ? 320 : 300;
            renderInfor.viewHeight = v < min ? min : v;
            return renderInfor;
        }
    }

    static private RenderInfor _renderInfor;
}
