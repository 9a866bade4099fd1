/*
 * Drives a native VideoProcess plugin that captures camera video and hands back native texture
 * pointers, showing each new pointer on one of eight scene quads. Start finds the quads and
 * buttons by name, then creates and starts the process with the static updateCallBack. That
 * callback wraps each unseen pointer in a 1280×720 BGRA external texture, records it in texDict by
 * pointer value and assigns it to the next quad in order. The button handlers call the matching
 * VideoProcess method and tint their button red; OnClear tints the start, pause, end and resume
 * buttons white again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using AOT;
using UnityEngine.UI;

/// <summary>
/// The native side calls back with a texture pointer and a flag; updateCallBack does not read the
/// flag.
/// </summary>
public delegate void VideoProcessUpdateCallback(IntPtr texPtr, int flag);

public class testVideo : MonoBehaviour {

	public string folder = "ScreenshotMovieOutput";
	public int frameRate = 25;
	public int sizeMultiplier = 1;
	public string folder1;
	private int count = 0;
	string realFolder = string.Empty;
	public GameObject spriteObj;
	/// <summary>
	/// The quads are static so that the static native callback can reach them; Start fills them by
	/// name.
	/// </summary>
	public static GameObject quadObj;
	public static GameObject quadObj2;
	public static GameObject quadObj3;
	public static GameObject quadObj4;
    public static GameObject quadObj5;
    public static GameObject quadObj6;
    public static GameObject quadObj7;
    public static GameObject quadObj8;

    public WebCamTexture webcamTexture;
	IntPtr texPtr = IntPtr.Zero;
	Texture2D frameTexture;
	public GameObject startButton;
	public GameObject pauseButton;
	public GameObject endButton;
	public GameObject resumeButton;
	public GameObject clearButton;
	public GameObject changeButton;
	int isFront = 1;
	public IntPtr cameraPtr;
	private int jj = 1;
	private int frameCount = 1;
	private VideoProcess vp;
    private static Texture2D videoTexture;
    private static Texture2D videoTexture2;
    private static Texture2D videoTexture3;
    private static Texture2D videoTexture4;
    private static Texture2D videoTexture5;
    private static Texture2D videoTexture6;
    private static Texture2D videoTexture7;
    private static Texture2D videoTexture8;


    /// <summary>
    /// Maps each native texture pointer, as a 64-bit value, to the texture wrapping it, so the same
    /// pointer is wrapped only once.
    /// </summary>
    private static Dictionary<Int64,Texture2D> texDict;
    /// <summary>
    /// The number of new pointers seen so far, which picks the quad for the next one.
    /// </summary>
    private static int texNum = 0;
    private static VideoProcessUpdateCallback hs;



    void Awake() {
        Application.targetFrameRate = 60;
        // The dictionary is made in Awake, before Start registers the callback that reads it.
        texDict = new Dictionary<Int64, Texture2D>();
    }

	/// <summary>
	/// The attribute lets AOT platforms such as iOS hand this static method to native code as a
	/// function pointer.
	/// </summary>
	[MonoPInvokeCallback(typeof(VideoProcessUpdateCallback))]
	static void updateCallBack(IntPtr texPtr, int flag)
    {
        Int64 texid = texPtr.ToInt64();
        if (!texDict.ContainsKey(texid))
        {
            // The first new pointer goes to Quad and the fourth to Quad4; a ninth or later matches
            // no branch, so it gets no quad and is not stored in texDict.
            if (texNum == 0)
            {
                UnityEngine.Debug.Log("TextureId Update Create is " + texPtr);
                videoTexture = Texture2D.CreateExternalTexture(1280, 720, TextureFormat.BGRA32, false, false, texPtr);
                quadObj.GetComponent<Renderer>().material.mainTexture = videoTexture;
                texDict[texid] = videoTexture;
            }
            else if (texNum == 1)
            {
                UnityEngine.Debug.Log("TextureId Update Create is " + texPtr);
                videoTexture2 = Texture2D.CreateExternalTexture(1280, 720, TextureFormat.BGRA32, false, false, texPtr);
                quadObj2.GetComponent<Renderer>().material.mainTexture = videoTexture2;
                texDict[texid] = videoTexture2;
            }
            else if (texNum == 2)
            {
                UnityEngine.Debug.Log("TextureId Update Create is " + texPtr);
                videoTexture3 = Texture2D.CreateExternalTexture(1280, 720, TextureFormat.BGRA32, false, false, texPtr);
                quadObj3.GetComponent<Renderer>().material.mainTexture = videoTexture3;
                texDict[texid] = videoTexture3;
            }
            else if (texNum == 3)
            {
                UnityEngine.Debug.Log("TextureId Update Create is " + texPtr);
                videoTexture4 = Texture2D.CreateExternalTexture(1280, 720, TextureFormat.BGRA32, false, false, texPtr);
                quadObj4.GetComponent<Renderer>().material.mainTexture = videoTexture4;
                texDict[texid] = videoTexture4;
            }
            else if (texNum == 4)
            {
                UnityEngine.Debug.Log("TextureId Update Create is " + texPtr);
                videoTexture5 = Texture2D.CreateExternalTexture(1280, 720, TextureFormat.BGRA32, false, false, texPtr);
                quadObj5.GetComponent<Renderer>().material.mainTexture = videoTexture5;
                texDict[texid] = videoTexture5;
            }
            else if (texNum == 5)
            {
                UnityEngine.Debug.Log("TextureId Update Create is " + texPtr);
                videoTexture6 = Texture2D.CreateExternalTexture(1280, 720, TextureFormat.BGRA32, false, false, texPtr);
                quadObj6.GetComponent<Renderer>().material.mainTexture = videoTexture6;
                texDict[texid] = videoTexture6;
            }
            else if (texNum == 6)
            {
                UnityEngine.Debug.Log("TextureId Update Create is " + texPtr);
                videoTexture7 = Texture2D.CreateExternalTexture(1280, 720, TextureFormat.BGRA32, false, false, texPtr);
                quadObj7.GetComponent<Renderer>().material.mainTexture = videoTexture7;
                texDict[texid] = videoTexture7;
            }
            else if (texNum == 7)
            {
                UnityEngine.Debug.Log("TextureId Update Create is " + texPtr);
                videoTexture8 = Texture2D.CreateExternalTexture(1280, 720, TextureFormat.BGRA32, false, false, texPtr);
                quadObj8.GetComponent<Renderer>().material.mainTexture = videoTexture8;
                texDict[texid] = videoTexture8;
            }
            texNum++;
        }

        // Once the first and fourth textures exist, each callback reads the bottom-left pixel of
        // both and logs it with their mip counts.
        if (videoTexture != null && videoTexture4 != null)
        {
            Color[] c1 = videoTexture.GetPixels(0, 0, 1, 1);
            Color[] c2 = videoTexture4.GetPixels(0, 0, 1, 1);
            UnityEngine.Debug.Log(videoTexture.mipmapCount+":"+videoTexture4.mipmapCount);
            UnityEngine.Debug.Log(c1.Length + "==>"+ c1[0].ToString() + ":" + c2.Length + "==>" + c2[0].ToString());
        }
    }

    private void createVideoProcess()
    {
        string videoPath = folder1 + "/test" + System.DateTime.Now.Millisecond + ".mp4";
        int maxStreamCount = 1;
        // Create, then set the callback, then start, so that the callback is registered before the
        // process starts.
        VideoProcess.create(maxStreamCount, 30);
        VideoProcess.setUpdateCallback<VideoProcessUpdateCallback>(updateCallBack);
        VideoProcess.start();
    }

    // Use this for initialization
    void Start () {

		spriteObj = GameObject.Find ("Sprite");
		quadObj = GameObject.Find ("Quad");
        quadObj2 = GameObject.Find("Quad2");
        quadObj3 = GameObject.Find("Quad3");
        quadObj4 = GameObject.Find("Quad4");
        quadObj5 = GameObject.Find("Quad5");
        quadObj6 = GameObject.Find("Quad6");
        quadObj7 = GameObject.Find("Quad7");
        quadObj8 = GameObject.Find("Quad8");
        startButton = GameObject.Find ("startButton");
		pauseButton = GameObject.Find ("pauseButton");
		endButton = GameObject.Find ("endButton");
		resumeButton = GameObject.Find ("resumeButton");
		clearButton = GameObject.Find ("clear");
		changeButton = GameObject.Find ("change");
		frameTexture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false, false);
		Debug.Log (folder1);
		// The loop logs camera names and stops at the first front-facing one without storing it;
		// captureFramerate is fixed only when at least one camera exists.
		var devices = WebCamTexture.devices;
		if (devices.Length > 0)
		{
			for (int i = 0; i < devices.Length; ++i)
			{
				Debug.Log("iOS Camera!!!!" + devices[i].name);
				if (devices[i].isFrontFacing)
				{
					break;
				}
			}

			// A fixed capture frame rate makes game time advance by 1/frameRate per frame whatever
			// the real time, e.g. 40 ms steps at 25.
			Time.captureFramerate = frameRate;
		}
		createVideoProcess();
	}

	void OnPostRender()
	{
	}

	#region for play
	/// <summary>
	/// Copies the current webcam frame into an ARGB32 texture and writes it as PNG under folder1.
	/// </summary>
	void TakePhoto() 
	{
		//将摄像机拍摄到的画面赋给photo

		Texture2D photo = new Texture2D(webcamTexture.width, webcamTexture.height, TextureFormat.ARGB32, false);
		photo.SetPixels (webcamTexture.GetPixels ());
		byte[] data = photo.GetRawTextureData();
		byte[] bytes = photo.EncodeToPNG();
		if (null != bytes)
		{
			// Millisecond runs only from 0 to 999, so a later photo can reuse a name, and
			// OpenOrCreate then writes over that file from its start.
			FileStream fsm = new FileStream(folder1+"/test" + System.DateTime.Now.Millisecond + ".png", FileMode.OpenOrCreate);
			fsm.Write(bytes, 0, bytes.Length);
			fsm.Flush();
			fsm.Close();
			fsm.Dispose();
		}
	}

	void testSprite()
	{
		// Wraps the webcam's native texture without copying pixels, then separately encodes a
		// fresh screen-sized texture as JPG named by frame count.
		Texture2D sp = Texture2D.CreateExternalTexture(webcamTexture.width, webcamTexture.height, TextureFormat.ARGB32, false, false, webcamTexture.GetNativeTexturePtr());
		byte[] bytes = sp.EncodeToPNG();

        Texture2D texture = new Texture2D(Screen.width,Screen.height,TextureFormat.ARGB32,false);
        byte[] aaa = texture.EncodeToJPG();
		if (null != aaa)
		{
			FileStream fsm = new FileStream(Application.persistentDataPath+"/test" + Time.frameCount + ".jpg", FileMode.OpenOrCreate);
			fsm.Write(aaa, 0, aaa.Length);
			fsm.Flush();
			fsm.Close();
			fsm.Dispose();
		}
	}

	public void OnStart() {
        // OnStart sets isRun to 1; Update sets it back to 0 on the next frame.
        isRun = 1;
        string strVideoFilePath = Application.persistentDataPath+"/test1.mp4";
		string strAudioFilepath = Application.streamingAssetsPath+"/testVideo.mp4";

		// Capture starts with a null path handed to the plugin.
		VideoProcess.startCaptureWithPath (null);


		Image btnImage = startButton.GetComponent<Image> ();
		(btnImage as Image).color = new Color (1f, 0f, 0f, 1f);
	}

	public void OnPause() {
        isRun = 0;
        VideoProcess.pauseCapture ();

		Image btnImage = pauseButton.GetComponent<Image> ();
		(btnImage as Image).color = new Color (1f, 0f, 0f, 1f);
	}

	public void OnEnd () {
        isRun = 0;
        VideoProcess.endCapture ();

		Image btnImage = endButton.GetComponent<Image> ();
		(btnImage as Image).color = new Color (1f, 0f, 0f, 1f);
	}

	public void OnClear () {

		Image btnImage = startButton.GetComponent<Image> ();
		(btnImage as Image).color = new Color (1f, 1f, 1f, 1f);
		btnImage = pauseButton.GetComponent<Image> ();
		(btnImage as Image).color = new Color (1f, 1f, 1f, 1f);
		btnImage = endButton.GetComponent<Image> ();
		(btnImage as Image).color = new Color (1f, 1f, 1f, 1f);
		btnImage = resumeButton.GetComponent<Image> ();
		(btnImage as Image).color = new Color (1f, 1f, 1f, 1f);
	}

	/// <summary>
	/// Toggles isFront between 1 and 0, then pauses capture and stops the process before changing
	/// camera, and resumes both in reverse order afterwards.
	/// </summary>
	public void OnChange () {
		if (isFront == 1)
		{
			isFront = 0;
		}
		else
		{
			isFront = 1;
		}

		VideoProcess.pauseCapture ();
		VideoProcess.stop ();

		VideoProcess.changeCamera (isFront);

		VideoProcess.resume ();

		VideoProcess.resumeCapture ();
	}

	public void OnResume () {
		Image btnImage = resumeButton.GetComponent<Image> ();
		(btnImage as Image).color = new Color (1f, 0f, 0f, 1f);

		// Resume only tints its own button and continues capture; the process itself keeps running
		// from OnPause.
		VideoProcess.resumeCapture ();
	}
#endregion

	int isRun = 0;

	// Update is called once per frame
	void Update () {

        // isRun is therefore 1 for at most one Update after each OnStart.
        if (isRun == 1)
        {
            isRun = 0;
        }
    }

}
