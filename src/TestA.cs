/*
 * A test panel that wires four named child buttons to Android activity calls and a scene load,
 * shows a back-facing camera (or any camera on Windows) on the "Quad" object, and displays a
 * native texture. testAndoridMC copies the current camera frame into a Texture2D and passes its
 * raw bytes to the current Android activity. updateFromAndroid turns a decimal texture handle into
 * an IntPtr and hands it to the static updateCallBack. updateCallBack shares the static
 * videoTexture and displayNode, so Awake must have set displayNode before the first handle
 * arrives.
 */
using UnityEngine;
using UtilExtend;
using UnityEngine.UI;
using System.Runtime.InteropServices;
using System;
using UnityEngine.SceneManagement;
using Assets.Scripts.Utils;



public class TestA : MonoBehaviour {
	/// <summary>
	/// Assigned in Start only when a matching device is found; testAndoridMC reads its size, so it
	/// needs Start to have picked a camera first.
	/// </summary>
	public WebCamTexture webcamTexture;

	private FilterMode _defaultTextureFilterMode;
	private TextureWrapMode _defaultTextureWrapMode;
	private int _defaultTextureAnisoLevel;


	private Text text;

	string infoStr = string.Empty;
	string urlDeep = "http://media.example/video/695cf30b26a28c2d13d7fa82cf563943";

	/// <summary>
	/// Static so that the static updateCallBack can reach it; assigned in Awake.
	/// </summary>
	public static GameObject displayNode;
	public GameObject quadObj;
	public static GameObject txt;
	/// <summary>
	/// Null until the first updateCallBack; its nullness decides between creating the external
	/// texture and updating it.
	/// </summary>
	private static Texture2D videoTexture=null;



	/// <summary>
	/// Awake calls this only on Android and ignores the returned pointer.
	/// </summary>
	[DllImport("AVProLocal")]
	public static extern IntPtr GetRenderEventFunc();

	void Awake(){


		// Each control is found by child name, so these names must match the hierarchy under this
		// object.
		var showText = UtilExtend.GameObjectPanelExtend.getChildByName (this.gameObject, "Text");
		text = showText.GetComponent<Text> ();

		var btn1 = UtilExtend.GameObjectPanelExtend.getChildByName (this.gameObject, "GoNextActivity").GetComponent<Button> ();
		btn1.onClick.AddListener (testAndroidJavaFunc);

		var btn2 = UtilExtend.GameObjectPanelExtend.getChildByName (this.gameObject, "GoNextScene").GetComponent<Button> ();
		btn2.onClick.AddListener (loadMakerScene);

		var btn3 = UtilExtend.GameObjectPanelExtend.getChildByName (this.gameObject, "GetNativeInfo").GetComponent<Button> ();
		btn3.onClick.AddListener (testAndoridMC);

		var btn4 = UtilExtend.GameObjectPanelExtend.getChildByName (this.gameObject, "FinishActivity").GetComponent<Button> ();
		btn4.onClick.AddListener (finishActivity);

		displayNode = UtilExtend.GameObjectPanelExtend.getChildByName(this.gameObject, "displayNode");
		// GameObject.Find searches all loaded scenes by name; Start assumes a "Quad" with a
		// Renderer exists.
		quadObj = GameObject.Find ("Quad");
		if (PlatformUtil.isAndroid()) {
			GetRenderEventFunc ();
		}

		// 1280x720 full screen, the same size requested from the camera and used for the external
		// texture.
		Screen.SetResolution (1280, 720, true);
	}

	void Start () {

		WebCamDevice[] devices = WebCamTexture.devices;
		if (devices.Length > 0) {
			for (var i = 0; i < devices.Length; i++) {
				Debug.Log ("Camera_____________"+devices[i].name);
				// Takes the first device that is not front facing, or on Windows the first device
				// of any kind, then stops looking.
				if (!devices[i].isFrontFacing || PlatformUtil.isWin()) {
				webcamTexture = new WebCamTexture (devices [i].name, 1280, 720, 25);
					quadObj.GetComponent<Renderer> ().material.mainTexture = webcamTexture;
					webcamTexture.Play ();
					break;
				}
			}
				// Runs whenever any device exists, even if none was chosen; it fixes game time to
				// 1/25 s per frame.
				Time.captureFramerate = 25;
		}
	}
	public void testAndoridMC(){
		// ARGB32 without mipmaps; Apply uploads the copied pixels before the raw bytes are read.
		Texture2D newTexture2D=new Texture2D(webcamTexture.width,webcamTexture.height,TextureFormat.ARGB32,false);
		newTexture2D.SetPixels(webcamTexture.GetPixels());
		newTexture2D.Apply();

		Color32[] color32 = newTexture2D.GetPixels32();
		// ARGB32 uses 4 bytes per pixel, so a 1280x720 frame gives 3,686,400 bytes.
		byte[] colors = newTexture2D.GetRawTextureData();

		// Off Android the frame is still copied but never sent.
		if (PlatformUtil.isAndroid ()) {
			using (var unityPlayer = new AndroidJavaClass ("com.unity3d.player.UnityPlayer")) {
				using (var activityInstance = unityPlayer.GetStatic<AndroidJavaObject> ("currentActivity")) {
					activityInstance.Call ("TestMediaCodec", colors);
				}
			}
		}
	}
	public void updateFromAndroid(string texPtrStr) {


		Debug.LogWarning ("TexPtr______________________"+texPtrStr);
		int texPtrStrInt;
		// Strings that are not numbers or lie outside the Int32 range are ignored; for example
		// "42" becomes IntPtr 42.
		if (Int32.TryParse (texPtrStr,out texPtrStrInt)) {
			IntPtr _texPtr = new IntPtr (texPtrStrInt);//当前是int 到64 需要转化
			Debug.LogWarning ("TexPtr______________________"+_texPtr +"  32  "+_texPtr.ToInt32()+"    64  "+_texPtr.ToInt64());
			updateCallBack(_texPtr,0);

		}
	}

	/// <summary>
	/// MonoPInvokeCallback lets AOT builds expose this static method as a native callback of type
	/// VideoProcessUpdateCallback; the flag argument is not read.
	/// </summary>
	[AOT.MonoPInvokeCallback(typeof(VideoProcessUpdateCallback))]
	private static void updateCallBack(IntPtr texPtr,int flag)
	{

		if (videoTexture != null) {
			Debug.Log ("TextureId Update Update is "+texPtr);
			videoTexture.UpdateExternalTexture (texPtr);
		} else {
			Debug.Log ("TextureId Update Create is "+texPtr);
			// The first handle becomes a 1280x720 RGBA32 texture with no mipmaps and linear set to
			// false, shown through a sprite over the full rectangle with a centred pivot. Later
			// handles only retarget the same Texture2D, so the sprite keeps showing new content.
			videoTexture = Texture2D.CreateExternalTexture (1280, 720, TextureFormat.RGBA32, false, false, texPtr);
			//apply等场景变化时会报错，需要先第一轮跑texture初始化一下
			TestA.ApplyTextureProperties (videoTexture);

			Sprite sprite=Sprite.Create (videoTexture, new Rect (0,0,1280,720),new Vector2(0.5f,0.5f));
			displayNode.GetComponent<Image> ().sprite = sprite;
		}
			
	}


	/// <summary>
	/// Bilinear filtering, clamped wrapping and no anisotropy; a null texture is skipped.
	/// </summary>
	static void ApplyTextureProperties(Texture texture)
	{
		if (texture != null)
		{
			texture.filterMode = FilterMode.Bilinear;
			texture.wrapMode =TextureWrapMode.Clamp;
			texture.anisoLevel = 0;
		}
	}

	public void SetTextureProperties(FilterMode filterMode = FilterMode.Bilinear, TextureWrapMode wrapMode = TextureWrapMode.Clamp, int anisoLevel = 0)
	{
		_defaultTextureFilterMode = filterMode;
		_defaultTextureWrapMode = wrapMode;
		_defaultTextureAnisoLevel = anisoLevel;
	}

	/// <summary>
	/// Sends a back press to the current activity on Android and does nothing elsewhere.
	/// </summary>
	public void finishActivity(){
		if (PlatformUtil.isAndroid()) {
		
			using (var unityPlayer = new AndroidJavaClass ("com.unity3d.player.UnityPlayer")) {
				using (var activityInstance = unityPlayer.GetStatic<AndroidJavaObject> ("currentActivity")) {
					activityInstance.Call ("onBackPressed");
				}
			}
		}
	}
	public void HalfDuplexCall(){
		using (var unityPlayer = new AndroidJavaClass ("com.unity3d.player.UnityPlayer")) {
			using (var activityInstance = unityPlayer.GetStatic<AndroidJavaObject> ("currentActivity")) {
				activityInstance.Call ("callUnity");
			}
		}
	}
	/// <summary>
	/// LoadScene with no mode replaces every loaded scene.
	/// </summary>
	public void loadMakerScene() {
		SceneManager.LoadScene ("BITMakerL");
	}
	/// <summary>
	/// Passes urlDeep to the activity's startNextActivity.
	/// </summary>
	public void testAndroidJavaFunc(){
		Debug.Log ("testAndroidJavaFunc_______________");
		using (var unityPlayer = new AndroidJavaClass ("com.unity3d.player.UnityPlayer")) {
			using (var activityInstance = unityPlayer.GetStatic<AndroidJavaObject> ("currentActivity")) {
				activityInstance.Call ("startNextActivity",urlDeep);
			}
		}

	}

	/// <summary>
	/// Keeps the last message and shows it only if Awake found the Text component.
	/// </summary>
	public void testMessage(string str){
		infoStr = str;
		if (text != null) {
			text.text = infoStr;
		}
	}
	void Update () {
	
	}


}
