/*
 * Sets up a portrait stave-practice screen: it picks a RALVEBEX score and optional background
 * audio, parses and lays the score out vertically, and hands it to StaveVerticalLayer for
 * playback. Start resolves paths from StavePracticeData and the scene parameters, then wires the
 * layer's pause and end events back to this scene. The remaining methods are UI handlers for play
 * and pause, speed, reset and sharing a screenshot; _isPlaying tracks whether the layer is playing
 * and is cleared whenever the layer reports a pause or the end.
 */
using System.Collections.Generic;
using RALVEBEXParse;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using LitJson;

public class StaveVerticalScene : MonoBehaviour 
{
    public StaveVerticalLayer _staveLayer;
    public GameObject _topPanel;
    public Button _playButton;
    public Slider _speedSlider;
    public GameObject _speedPanel;
    public GameObject _shareTempPannel;
    public GameObject _sharePanel;
    public Image _shareImage;
    public GameObject resetButtonObj;
    public Sprite[] _buttonImages;


    private MusicScoreRender msRender;
    private bool hasBgAudio;
    private bool _isPlaying;

    void Awake()
    {
        Application.targetFrameRate = 60;
        // Portrait with the first setOrientation flag set on iOS or when not full-screen;
        // otherwise the flag is off and the real ratio is restored. OnDestroy calls
        // resetDesignRatio on the way out.
        if (PlatformUtil.isIOS() || ScreenResolution.isAllScreen == false)
        {
            ScreenResolution.setOrientation(ScreenOrientation.Portrait, true);
        }
        else
        {
            ScreenResolution.setOrientation(ScreenOrientation.Portrait, false);
            ScreenResolution.resetRealRatio();

        }

        if (PlatformUtil.isiPhoneX())
        {
            // On iPhone X the reset button is anchored to the left middle edge and placed at x
            // 120.
            RectTransform rect = resetButtonObj.GetComponent<RectTransform>();
            rect.anchorMax = new Vector2(0, 0.5f);
            rect.anchorMin = new Vector2(0, 0.5f);
            resetButtonObj.setPositionX(120);
        }
    }

    // Use this for initialization
    void Start () 
    {
        //设置默认测试文件
        string ralvebexPath = Application.streamingAssetsPath + "/ralvebex/demo.ralvebex"; 
        string mp3Path1 = string.Empty;
        string mp3Path2 = string.Empty;
        int playType = 0;
        // Overrides apply only when a scene manager exists; otherwise the bundled demo score plays
        // without background audio.
        if(AISceneManager.Instance)
        {
            if (StavePracticeData.Instance.ralvebex_url != null)
            {
                ralvebexPath = StavePracticeData.Instance.ralvebex_url;
            }
            mp3Path1 = StavePracticeData.Instance.mp3_url1;
            mp3Path2 = StavePracticeData.Instance.mp3_url2;
            // The given paths are tried first; if neither file exists, the same file names are
            // looked for under the app's audio folder, and background audio is enabled if either
            // track is found there.
            if(File.Exists(mp3Path1) || File.Exists(mp3Path2))
            {
                hasBgAudio = true;
            }
            else
            {
                mp3Path1 = Application.persistentDataPath + "/audio/" + Util.getLastPath(StavePracticeData.Instance.mp3_url1);
                mp3Path2 = Application.persistentDataPath + "/audio/" + Util.getLastPath(StavePracticeData.Instance.mp3_url2);
                if (File.Exists(mp3Path1) || File.Exists(mp3Path2))
                {
                    hasBgAudio = true;
                }
            }

            Dictionary<string, string> paramsDict = AISceneManager.Instance.currentParamsDict;
			// When both test and ralvebexName are present, the path is read from the ralvebexPath
			// entry.
			if (paramsDict.ContainsKey("test") && paramsDict.ContainsKey("ralvebexName"))
			{
				ralvebexPath = paramsDict["ralvebexPath"];
			}
            // playTrackType 1 selects track 1; any other value, or no entry, keeps track 0.
            // int.Parse throws on a non-numeric value.
            if(paramsDict.ContainsKey("playTrackType") && int.Parse(paramsDict["playTrackType"]) == 1)
            {
                playType = 1;
            }
        }

        parseRalvebex(ralvebexPath, playType);
        // Both tracks are registered even if only one of the files exists.
        if(hasBgAudio)
        {
            _staveLayer.addAudioTrackName(mp3Path1, TrackAudioType.CurrentPlay);
            _staveLayer.addAudioTrackName(mp3Path2, TrackAudioType.Accompaniment);
            _staveLayer.setBackAudioEnable(true);
        }
        else
        {
            _staveLayer.setBackAudioEnable(false);
        }
        _staveLayer.onStavePauseEvent = OnStavePauseEvent;
        _staveLayer.onStavePlayEndEvent = OnStavePlayEndEvent;
	}

    void OnDestroy()
    {
        ScreenResolution.resetDesignRatio();
    }

    void OnStavePlayEndEvent()
    {
        _pause();
        _isPlaying = false;
    }

    void OnStavePauseEvent()
    {
        _pause();
        _isPlaying = false;
    }

    private void parseRalvebex(string ralvebexPath,int trackIndex)
    {
        RenderInfor config = new RenderInfor();
        config.baseNoteWidth = 35;
        config.spaceHeight = 22;
        config.viewWidth = ScreenResolution.width;
        config.top = 20;
        config.bottom = 50;
        config.detMargin = 15;

        // Usable width is the view width less a 15-unit margin on each side, e.g. 750 becomes 720.
        config.baseWidth = config.viewWidth - config.detMargin * 2;

        msRender = RALVEBEXParse.RALVEBEXParse.parse(ralvebexPath, 1, config, 0, 0);

        LineRender[] lrsNew;
        // The parsed score is laid out again for vertical display of the chosen track, with
        // per-line renders returned through lrsNew; the layer gets config, score and lines before
        // its audio processing starts.
        msRender = RALVEBEXParse.RALVEBEXParse.layoutMusicScoreRenderToVertical(msRender, config, out lrsNew, true, trackIndex);
        Debug.Log(msRender.title);
        _staveLayer.initData(config, msRender, lrsNew, trackIndex);
        _staveLayer.startAudioProcess();
    }

    #region 分割线  界面按钮的点击事件处理

    void _pause()
    {
        _staveLayer.Pause();

        // Sprite 0 is the paused look and sprite 1 the playing look; the top panel shows only
        // while paused.
        _playButton.GetComponent<Image>().sprite = _buttonImages[0];
        _topPanel.setVisible(true);
    }

    private void _play()
    {
        _staveLayer.Play();
        _playButton.GetComponent<Image>().sprite = _buttonImages[1];
        _topPanel.setVisible(false);
    }

    public void OnBackButtonClick()
    {
        BLEHelper.instance.TurnOffAllLight();
        // Turns the lights off and returns to landscape before leaving, then opens
        // LoadResourceScene with a query string that redirects to StavePractice for the current
        // score id.
        ScreenResolution.setOrientation(ScreenOrientation.LandscapeLeft, true);
        AISceneManager.Instance.BackScene();
        AISceneManager.Instance.Open("LoadResourceScene", "redirect=" + "StavePractice" + "&scoreId=" + StavePracticeData.Instance.scoreId);
    }

    public void OnPlayButtonClick()
    {
        if (_isPlaying)
        {
            _pause();
        }
        else
        {
            _play();
        }
        // Toggled after the call, so it reflects the new state.
        _isPlaying = !_isPlaying;
    }

    public void OnSpeedButtonClick()
    {
        _speedPanel.setVisible(!_speedPanel.isVisible());
    }

    public void OnResetButtonClick()
    {
        _staveLayer.Reset();
    }

    public void OnOriginalSpeedClick()
    {
        _speedSlider.value = 1.0f;
        _staveLayer.SetSpeed(1.0f);
    }

    public void OnShareButtonClick()
    {
        // Controls are hidden and the temporary share panel shown only for the capture, so the
        // screenshot includes that panel but not the buttons.
        _playButton.gameObject.setVisible(false);
        _topPanel.setVisible(false);
        _shareTempPannel.setVisible(true);
        //截图
        string filePath = Application.persistentDataPath + "/share.png";
        // Renders the main camera over the full screen and overwrites share.png in persistent data
        // on each share.
        Texture2D temp_tex = UtilTools.CaptureCamera(Camera.main, new Rect(0, 0, Screen.width, Screen.height));
        byte[] bytes = temp_tex.EncodeToPNG();
        File.WriteAllBytes(filePath, bytes);

        Debug.Log(filePath);
        _playButton.gameObject.setVisible(true);
        _topPanel.setVisible(true);
        _shareTempPannel.setVisible(false);
        _sharePanel.setVisible(true);
        Singleton<ImageLoader>.Instance.LoadImage(filePath, _shareImage, true);
        _shareImage.preserveAspect = true;
    }

    public void OnCloseSharePanelClick()
    {
        _sharePanel.setVisible(false);
    }

    public void OnSpeedValueChange(float value)
    {
        _staveLayer.SetSpeed(value);
    }

    public void OnShareClick(int type)
    {
        // Types 1 to 5 share the last captured share.png to one platform each; any other value
        // does nothing. OnShareButtonClick must have written the file first.
        switch (type)
        {
            case 1:
                NativeBridgeHelper.ShareImage(Application.persistentDataPath + "/share.png", SSDKPlatformType.SSDKPlatformSubTypeWechatSession);
                break;
            case 2:
                NativeBridgeHelper.ShareImage(Application.persistentDataPath + "/share.png", SSDKPlatformType.SSDKPlatformSubTypeWechatTimeline);
                break;
            case 3:
                NativeBridgeHelper.ShareImage(Application.persistentDataPath + "/share.png", SSDKPlatformType.SSDKPlatformSubTypeQQFriend);
                break;
            case 4:
                NativeBridgeHelper.ShareImage(Application.persistentDataPath + "/share.png", SSDKPlatformType.SSDKPlatformSubTypeQZone);
                break;
            case 5:
                NativeBridgeHelper.ShareImage(Application.persistentDataPath + "/share.png", SSDKPlatformType.SSDKPlatformTypeSinaWeibo);
                break;
            
            default:
                break;
        }
    }

    #endregion
}
