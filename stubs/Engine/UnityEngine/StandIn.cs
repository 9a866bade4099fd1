// The stand-in for the scenes and prefabs (not Unity API): loading scene or prefab X makes a root object X carrying the app's
// MonoBehaviour of that class name; objects, components and inspector-wired fields that the code expects are made on demand.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class StandIn
    {
        // scenes (and prefabs, by path or name) whose root classes have other names than the scene
        public static readonly Dictionary<string, string[]> SceneRoots = new Dictionary<string, string[]>
        {
            ["MainUIScene"] = new[] { "HomeScene", "MainScene" },
            ["TunerLand"] = new[] { "TunerScene" }, ["StaveVertical"] = new[] { "StaveVerticalScene" },
            ["CourseList"] = new[] { "NewStudyPanel" }, ["DownloadListPanle"] = new[] { "DownloadlistPanle" },
            ["GameScene"] = new[] { "GameManager", "UIManager" },
            ["ResultRankPanel"] = new[] { "ResultPanle" },
            ["SpalshPanel"] = new[] { "SpalshPanel", "Scroll" },
            ["BLETest"] = new[] { "BluePanel" }, ["StaveLayer"] = new[] { "CCStaveLayer" },
            ["BranchTimelineLayer"] = new[] { "BITBranchTimelineLayer" }, ["Prefabs/Tuner/TunerLand"] = new[] { "TunerLand" },
        };

        // scenes whose root class stands under a root object `Canvas` of the scene, which its code reaches as its parent; the tables'
        // paths start below that object (it holds no UI component: the class's stave holds meshes)
        public static readonly HashSet<string> UnderCanvas = new HashSet<string> { "StavePractice" };

        // objects of a scene or prefab that carry an app class under a name of their own ("path:Class"; a field of the root of that class holds it;
        // "/Name:Class" a root object of its own beside the scene's root)
        public static readonly Dictionary<string, string[]> SceneObjects = new Dictionary<string, string[]>
        {
            ["ChordLibraryScene"] = new[] { "Guide:ChordLibraryGuide", "SimulateFingerboard:SimulateFingerboardEntranceCtr" }, ["StavePractice"] = new[] { "StaveGuide:StaveGuide", "BITVideoPlayer:BITVideoPlayer" },
            ["AIGamePractice"] = new[] { "ObjectPool:AIObjectPool", "GameObjectPool:AIGameObjectPool", "LyricsPool:LyricsPool" },
            ["CourseList"] = new[] { "/SelectTeacherPanle:SelectTeacherPanle" }, ["MIDITest"] = new[] { "/gameToggle:Toggle", "/UrlInputField:InputField" }, ["TextItem"] = new[] { "NameText:Text" },
            // the LED panel's buttons, one a string and fret ("string-fret") of the ukulele's four strings and first four frets
            ["BLEMessageSetting"] = Enumerable.Range(0, 16).Select(i => "beatContainerObj/" + (i / 4 + 1) + "-" + (i % 4 + 1) + ":Image").ToArray(),
        };

        // inspector lists and arrays ("Class.field") that a scene fills with that many objects, which the code indexes
        public static readonly Dictionary<string, int> ListSizes = new Dictionary<string, int>
        {
            ["TabbarNode.items"] = 5, ["TabbarNode.bgImages"] = 2, ["HomeScene.backgroundImages"] = 3, ["InstrumentSelectionPanel.instObjs"] = 2, ["ChordNodeItem.oxImages"] = 2, ["ChordNodeItem.buttonImages"] = 4,
            ["StaveVerticalScene._buttonImages"] = 2,
            ["SharePanel.platformButtons"] = 5, ["SelectTeacherPanle.starArr"] = 5,
            ["GameManager.chordBgSpriteArr"] = 6, ["GameManager.fingerNumArr"] = 6, ["GameManager.lachuIconArr"] = 4, ["GameManager.hpsArr"] = 3,
            ["GameManager.nodeNumArr"] = 11, ["GameManager.stopBtnArr"] = 4, ["GameManager.startBtnArr"] = 4,
            ["AIGameManager.sprites"] = 3, ["AIGameManager.fretSprite"] = 10, ["AIGameManager.strokeOrArrpeggioBodySprite"] = 2, ["AIGameManager.XOSprite"] = 2,
            ["AIGameManager.fretNumSprite"] = 5,
            ["SimulateFingerboardScene.stringImgArr"] = 6, ["SimulateFingerboardScene.gt_stringArr"] = 4, ["SimulateFingerboardScene.uk_stringArr"] = 4,
            ["SimulateFingerboardScene.gt_PointColor"] = 4, ["SimulateFingerboardScene.uk_PointColor"] = 4, ["SimulateFingerboardScene.gt_SFChordColors"] = 5,
            ["SimulateFingerboardScene.uk_SFChordColors"] = 5, ["SimulateFingerboardScene.checkLightColors"] = 3, ["SimulateFingerboardScene.checkResultColors"] = 3,
            ["SimulateResultPanel.color"] = 3,
        };

        // the inspector's persistent calls ("Class.field" = method): a click on the field's object (a list element passes its index),
        // or the field component's own event, calls the owner's method; "Class.path" names a button at that path under the owner's
        // object that no field holds ("Class.path:Type": that component's own event), and "method(value)" passes the value that the inspector sets;
        // "Event:method" (an EventTriggerType) is an event trigger entry on the field's object; "Class.method" calls the method of that app class's
        // object in the owner's scene
        public static readonly Dictionary<string, string> Calls = new Dictionary<string, string>
        {
            ["TabbarNode.items"] = "OnItemClick", ["TabbarNode.tunerButtonObj"] = "OnTunerClick", ["TabbarNode.btButtonObj"] = "OnBluetoothClick",
            ["TabbarNode.meButtonObj"] = "OnUserCenterClick", ["HomePanel.buttonText"] = "OnStartButtonClick", ["HomePanel.card1ButtonText"] = "OnCard1ButtonClick",
            ["HomePanel.card2ButtonText"] = "OnCard2ButtonClick", ["HomePanel.exitAppButton"] = "OnExitAppButtonClick", ["MainScene.UpdateButton"] = "OnUpdateClick",
            ["MainScene.UpdateCloseObj"] = "OnUpdateCloseClick", ["IntroPanel.skipButton"] = "skipButtonClick", ["IntroPanel.mediaPlayer"] = "OnVideoEvent",
            ["InstrumentSelectionPanel.instObjs"] = "OnInstrumentButtonClick", ["InstrumentSelectionPanel.enterButton"] = "OnEnterButtonClick",
            ["UserCenterPanel.codeButtonObj"] = "OnCodeButtonClick",
            ["LoginPanel.getCodeButton"] = "OnGetCodeButtonClick", ["LoginPanel.loginButton"] = "OnLoginButtonClick",
            ["CourseListPanel.returnBtn"] = "ClickReturn", ["DownloadlistPanle.clearCacheButton"] = "ClearCacheClick",
            ["MusicLibraryScene.backButton"] = "BackButtonClick", ["MusicLibraryScene.leftTabbarObj/allTab"] = "OnLeftTabClick(0)",
            ["MusicLibraryScene.leftTabbarObj/easyTab"] = "OnLeftTabClick(1)", ["MusicLibraryScene.leftTabbarObj/mediumTab"] = "OnLeftTabClick(2)",
            ["MusicLibraryScene.leftTabbarObj/hardTab"] = "OnLeftTabClick(3)", ["PracticeList.backButton"] = "OnBackClick",
            ["CalibratePanel.buttonObj"] = "OnCalibrateButtonClick", ["CalibratePanel.backButton"] = "OnBackButtonClick",
            ["ChooseTeacherPanel.chooseButton"] = "OnChooseClick",
            ["StavePractice.playButton"] = "OnPlayButtonClick", ["StavePractice._verticalModeButton"] = "OnStaveVerticalClick",
            ["StavePractice.controlContentNode/topContentNode/backButton"] = "OnBackButtonClick(False)",
            ["StavePractice.controlContentNode/topContentNode/rePlayButton"] = "OnReplayButtonClick",
            ["StavePractice.controlContentNode/topContentNode/videoRecordButton"] = "OnVideoRecordButtonClick",
            ["StavePractice.controlContentNode/topContentNode/modeChangeButton"] = "OnModeChangeButtonClick",
            ["StavePractice.controlContentNode/topContentNode/cycleButton"] = "OnCycleButtonClick",
            ["StavePractice.controlContentNode/topContentNode/moreButton"] = "OnMoreSettingButtonClick",
            ["StavePractice.controlContentNode/topContentNode/tunerButton"] = "OnTunerButtonClick",
            ["StavePractice.controlContentNode/topContentNode/bluetoothButton"] = "OnBluetoothButtonClick",
            ["StavePractice.controlContentNode/topContentNode/expandButton"] = "OnExpandButtonClick",
            ["StavePractice.controlContentNode/settingContentNode/modeSettingPanel/lianxiButton"] = "OnModeLianxiButtonClick",
            ["StavePractice.controlContentNode/settingContentNode/modeSettingPanel/scoreButton"] = "OnModeScoreButtonClick",
            ["StavePractice.controlContentNode/settingContentNode/modeSettingPanel/listenButton"] = "OnModeListenButtonClick",
            ["StavePractice.controlContentNode/settingContentNode/modeSettingPanel/gameButton"] = "OnModeGameButtonClick",
            ["StavePractice.controlContentNode/settingContentNode/modeSettingPanel/passTipsPanel/okButton"] = "OnPassTipsOKButtonClick",
            ["StavePractice.controlContentNode/settingContentNode/moreSettingPanel/speedSlider:Slider"] = "OnSpeedSliderValueChange",
            ["StavePractice.controlContentNode/settingContentNode/moreSettingPanel/metronomeButton"] = "OnMetronomeButtonClick",
            ["StavePractice.controlContentNode/settingContentNode/moreSettingPanel/bgAudioButton"] = "OnBgAudioButtonClick",
            ["StavePractice.controlContentNode/settingContentNode/cycleSettingPanel/cycleToggle:Toggle"] = "OnCycleEnableValueChanged",
            ["StavePractice.controlContentNode/settingContentNode/cycleSettingPanel/cycleStartNumberInput:NumberInput"] = "OnCycleBeginNumberChanged",
            ["StavePractice.controlContentNode/settingContentNode/cycleSettingPanel/cycleEndNumberInput:NumberInput"] = "OnCycleEndNumberChanged",
            ["ChordAlertPanel.closeButton"] = "OnClickClose",
            ["ChordPractice.resultPanel/againButton"] = "OnPlayAgainClick", ["ChordPractice.resultPanel/nextButton"] = "OnPlayNextClick",
            ["StaveVerticalScene._playButton"] = "OnPlayButtonClick", ["StaveVerticalScene.resetButtonObj"] = "OnResetButtonClick",
            ["StaveVerticalScene._speedSlider"] = "OnSpeedValueChange", ["StaveVerticalScene._topPanel/backButton"] = "OnBackButtonClick",
            ["StaveVerticalScene._topPanel/speedButton"] = "OnSpeedButtonClick", ["StaveVerticalScene._topPanel/shareButton"] = "OnShareButtonClick",
            ["StaveVerticalScene._speedPanel/originalSpeedButton"] = "OnOriginalSpeedClick", ["StaveVerticalScene._sharePanel/closeButton"] = "OnCloseSharePanelClick",
            ["StaveVerticalScene._sharePanel/wechatButton"] = "OnShareClick(1)", ["StaveVerticalScene._sharePanel/timelineButton"] = "OnShareClick(2)",
            ["StaveVerticalScene._sharePanel/qqButton"] = "OnShareClick(3)", ["StaveVerticalScene._sharePanel/qzoneButton"] = "OnShareClick(4)",
            ["StaveVerticalScene._sharePanel/weiboButton"] = "OnShareClick(5)", ["TestScene.testButton"] = "TestButtonClick",
            ["LoginPanel.signUpButton"] = "OnSignUpButtonClick", ["LoginPanel.loginNode/closeButton"] = "OnCloseButtonClick",
            ["UserCenterPanel.editButton"] = "OnEditButtonClick", ["UserCenterPanel.settingButton"] = "OnSettingButtonClick",
            ["UserCenterPanel.buttonMessageObj"] = "OnMessageButtonClick", ["UserCenterPanel.editAvatarImage"] = "OnChooseAvatarButtonClick",
            ["UserCenterPanel.editProfilePanelObj/editProfileAlertObj/submitButton"] = "OnSubmitEditButtonClick",
            ["UserCenterPanel.editProfilePanelObj/editProfileAlertObj/closeButton"] = "OnCloseEditButtonClick",
            ["SettingPanel.soundObj"] = "OnSoundButtonClick", ["SettingPanel.messageObj"] = "OnMessageButtonClick", ["SettingPanel.audioObj"] = "OnAudioDelayClick",
            ["SettingPanel.cacheObj"] = "OnClearCacheButtonClick", ["SettingPanel.exitObj"] = "OnLogoutButtonClick", ["SettingPanel.backButton"] = "OnBackButtonClick",
            ["SettingPanel.aboutButton"] = "OnAboutClick", ["SettingPanel.policyButton"] = "OnPolicyClick", ["SettingPanel.proxyButton"] = "OnProxyButtonClick",
            ["UserInfoPanel.logoutButton"] = "OnLogoutClick", ["UserInfoPanel.aboutButton"] = "OnAboutClick", ["UserInfoPanel.policyButton"] = "OnPolicyClick",
            ["UserInfoPanel.closeButton"] = "OnCloseClick", ["InputPanel.panelObj/okButton"] = "OnOKClick", ["InputPanel.panelObj/closeButton"] = "OnCloseClick",
            ["NewStudentPanel.panelObj/closeButton"] = "OnCloseButtonClick", ["ChooseTeacherPanel.moreButton"] = "OnMoreClick",
            ["ChooseTeacherPanel.morePanel/backButton"] = "OnMoreBackClick", ["GetHelpPanel.chatButtonText"] = "OnChatButtonClick",
            ["GetHelpPanel.alertObj/closeButton"] = "OnCloseButtonClick", ["GoPayPanel.alipayButton"] = "OnGoAlipayClick", ["GoPayPanel.wxpayButton"] = "OnGoWXPaylick",
            ["GoPayPanel.closeButton"] = "OnCloseButtonClick", ["GoPayPanel.moreBtnObj"] = "OnMoreButtonClick", ["GoPayPanel.codeButtonObj"] = "OnCodeButtonClick",
            ["DiplomaPanel.backButton"] = "OnBackButtonClick", ["DiplomaPanel.shareButton"] = "OnShareButtonClick",
            ["SharePanel.platformButtons"] = "OnShareClick", ["SharePanel.closeButton"] = "OnCloseClick",
            ["ProxyPanel.okButton"] = "OnOkClick", ["ProxyPanel.cancelButton"] = "CancelProxyClick", ["ProxyPanel.chatButton"] = "OnChatClick",
            ["ProxyPanel.bleButton"] = "OnBLEClick", ["ProxyPanel.logButton"] = "OnLogEnableClick", ["ProxyPanel.closeButton"] = "OnCloseClick",
            ["ChordLibraryScene.simulateButton"] = "SimulateFingerboardEntranceCtr.Show",
            ["SimulateFingerboardEntranceCtr.selectModePanel/fixationButton"] = "OnSelectModeClick(0)",
            ["SimulateFingerboardEntranceCtr.selectModePanel/freedomButton"] = "OnSelectModeClick(1)",
            ["UIManager.StartbuttonImage"] = "OnClickStopButtonHandler", ["UIManager.stopButtonChildImage"] = "OnClickStopButtonHandler",
            ["UIManager.PlayTypeButton"] = "OnPlayTrackClick", ["UIManager.speedControlSlider"] = "OnSpeedControlSliderValueChanged PointerUp:OnEndSpeedControl",
            ["UIManager.progressControlSlider"] = "Drag:OnSliderDrag PointerClick:OnSliderClick EndDrag:OnSliderEndDrag",
            ["SpalshPanel.contentNode/enterButton"] = "OnEnterClick",
            ["MIDITest.staveButton"] = "OnStaveClick", ["MIDITest.recordButton"] = "OnRecordClick", ["MIDITest.makerButton"] = "OnMakerClick",
            ["MIDITest.playButton"] = "OnPlayClick", ["MIDITest.editDemoButton"] = "OnEditDemoClick",
            ["testVideo.startButton"] = "OnStart", ["testVideo.pauseButton"] = "OnPause", ["testVideo.endButton"] = "OnEnd",
            ["testVideo.resumeButton"] = "OnResume", ["testVideo.clearButton"] = "OnClear", ["testVideo.changeButton"] = "OnChange",
            ["AVProTest.mediaPlayer"] = "OnVideoEvent", ["AVProTest.playButton"] = "play", ["AVProTest.pauseButton"] = "pause",
            ["AVProTest.seekButton"] = "seek", ["AVProTest.slider:Slider"] = "onSliderValueChange",
            ["BITDemoEditor.Slider:Slider"] = "OnSliderValueChanged", ["BITDemoEditor.OkButton"] = "OnOkButtonClick",
        };

        // where fields' objects lie under their owner's object when the code relies on it ("Class.field" = parent path)
        public static readonly Dictionary<string, string> Layout = new (string owner, string parent, string fields)[]
        {
            ("HomeScene", "homeObj", "homePanel"), ("HomeScene", "courseObj", "courseListPanel"), ("HomePanel", "startButton", "buttonText"),
            ("HomePanel", "card1Obj/card1Button", "card1ButtonText"), ("HomePanel", "card2Obj/card2Button", "card2ButtonText"),
            ("MainScene", "UpdatePanelObj", "UpdateCloseObj UpdateButton UpdateDescText"), ("MainScene", "UpdatePanelObj/UpdateButton", "UpdateButtonText"),
            ("CourseListPanel", "teacherNode", "teacherImag teachernameTxt"), ("NewStudyPanel", "teacherNode", "teacherImag teachernameTxt"),
            ("TipsPanle", "messageGo", "tipsImage tipsTxt waitImage waitTxt"),
            ("TipsPanle", "messageBoxGo", "messageBoxTitleTxt messageBoxMessafeTxt messageConfirmBtn messageCancleBtn"),
            ("TipsPanle", "commonGo", "btnImage confirmBtn closeBtn confirmnameTxt"),
            ("TipsPanle", "commonGo/tipGo1", "titleTxt1 TipdesTxt1 stateiconImage1 teacherIconImage"),
            ("TipsPanle", "commonGo/tipGo2", "titleTxt2 TipdesTxt2 stateiconImage3"),
            ("TipsPanle", "commonGo/QAGo", "buyQaTitleTxt buyQanumTxt buyQapriceTxt"), ("TipsPanle", "commonGo/overQAGo", "QaovernumTxt QaovertimeTxt"),
            ("TipsPanle", "commonGo/buycourseGo", "good1Btn good2Btn good1confirmImage good2confirmImage good1des good2des good1price good2price buycoursetotalTxt"),
            ("ChordLibraryScene", "BaseScroll/Viewport", "scrollContent1"), ("ChordLibraryScene", "RuleScroll/Viewport", "scrollContent2"),
            ("ChordLibraryScene", "ParamScroll/Viewport", "scrollContent3"), ("StaveVerticalLayer", "scrollViewObj", "scrollContentObj"),
            ("ResultPanle", "teacherNode", "helpBtn sendBtn teacherAvatarImage"), ("ScorePractice", "PracticeMenuPanel/center", "currentScrollViewMgr"),
            ("LessonSharePanel", "LeftObj", "leftButtonText"), ("LessonSharePanel", "rightObj", "rightButtonText"),
            ("StaveVerticalScene", "_sharePanel", "_shareImage"),
            ("ChooseTeacherPanel", "morePanel", "titleText moreTeacherAvatar moreNicknameText morePeopleNumText moreDescText moreDescScrollContentObj mediaPlayer playUI"),
            ("UserCenterPanel", "editProfilePanelObj", "editProfileAlertObj"), ("UserCenterPanel", "editProfilePanelObj/editProfileAlertObj", "editAvatarImage editNicknameInput"),
            ("SettingPanel", "scrollContentObj", "accoutObj wechatObj1 wechatObj2 messageObj audioObj switchObj cacheObj soundObj exitObj"),
            ("SettingPanel", "scrollContentObj/accoutObj", "valueTextAccount"), ("SettingPanel", "scrollContentObj/wechatObj1", "valueTextWechat1"),
            ("SettingPanel", "scrollContentObj/wechatObj2", "valueTextWechat2"), ("SettingPanel", "scrollContentObj/messageObj", "messageBtnText"),
            ("SettingPanel", "scrollContentObj/soundObj", "notifyBtnText"), ("SettingPanel", "scrollContentObj/switchObj", "instrumentText"),
            ("ChordLibraryScene", "", "uiWrapContent"), ("SimulateFingerboardEntranceCtr", "", "warp"), ("SimulateFingerboardScene", "cutTimePanel", "cutTimeLb"), ("SimulateFingerboardScene", "pbScrollRect/Viewport", "pbContentTrans"),
            ("GameManager", "prefabRootTran", "beatRenderPrefabRootTran measureRenderPrefabRootTran chordRenderPrefabRootTran ballTran"),
            ("LessonResultPanel", "LeftObj", "leftButtonText"), ("LessonResultPanel", "rightObj", "rightButtonText"),
        }.SelectMany(e => e.fields.Split(' ').Select(f => (key: e.owner + "." + f, e.parent))).ToDictionary(p => p.key, p => p.parent);

        // fields' objects that the scene names otherwise ("Class.field" = name; another field's object when its component lies there)
        public static readonly Dictionary<string, string> Names = new Dictionary<string, string>
        {
            ["ScorePractice.practiceMenuObj"] = "PracticeMenuPanel", ["SimulateFingerboardScene.pbContentTrans"] = "Content",
            ["testVideo.clearButton"] = "clear", ["testVideo.changeButton"] = "change",
            ["TipsText.text"] = "textObj", ["TipsText.img"] = "imgObj",
        };

        // fields' objects that carry an app class which no code wires ("Class.field" = class, then "-field" for each of its fields
        // that the scene leaves empty)
        public static readonly Dictionary<string, string> Carries = new Dictionary<string, string>
        {
            ["HomeScene.userCenterObj"] = "UserCenterPanel", ["HomeScene.libraryObj"] = "MusicLibraryScene",
            ["CourseListPanel.ScrollParentTra"] = "Scroll -spalshPanel", ["BITPlayer.transferPanel"] = "TransferPanel -branchLayer -stavePractice",
            ["PracticeGamePanel.chordScrollViewMgr"] = "ChordScrollViewMgr -currentCheckItem",
        };

        // fields' objects ("Class.field") and objects at a path from a scene's root ("Scene/a/b") that wait hidden in the scene until
        // the code shows them
        public static readonly HashSet<string> Hidden = new HashSet<string>
        {
            "SimulateFingerboardEntranceCtr.selectModePanel", "HomeScene.courseObj", "HomeScene.libraryObj", "HomeScene.userCenterObj", "MainScene.LoginPanelObj", "MainScene.UpdatePanelObj",
            "StavePractice._chordAlertPanel", "StavePractice/vipVideoNode", "StavePractice/videoRecordDisplayBg", "StavePractice/videoRecordDispalyNode",
            "StavePractice/controlContentNode/settingContentNode/modeSettingPanel", "StavePractice/controlContentNode/settingContentNode/moreSettingPanel",
            "StavePractice/controlContentNode/settingContentNode/cycleSettingPanel", "StavePractice/controlContentNode/settingContentNode/modeSettingPanel/passTipsPanel",
            "StaveVerticalScene._speedPanel", "StaveVerticalScene._shareTempPannel", "StaveVerticalScene._sharePanel", "StaveGuide.modeChangeCloneObj",
            "StaveGuide.cycleButtonCloneObj", "StaveGuide.moreButtonCloneObj", "StaveGuide.modeChangeTipsObj", "StaveGuide.cycleButtonTipsObj", "StaveGuide.moreButtonTipsObj",
            "ScorePractice.practiceGamePanel", "ScorePractice.practiceResultPanel",
            "UserCenterPanel.settingPanel", "UserCenterPanel.editProfilePanelObj", "ChooseTeacherPanel.morePanel",
            "BITPlayer.transferPanel", "BITPlayer.lessonResultPanel",
            "BITMakerL/ControlLayer/ResScroll", "BITMakerL/ControlLayer/PracticeResScroll", "BITMakerL/ControlLayer/Button", "BITMakerL/ControlLayer/CoverUI",
            "BITMakerL/ControlLayer/StaveVideoTimer", "BITMakerL/ControlLayer/DemoVideoRecordRadioButton", "BITMakerL/ControlLayer/RecognizeSetting",
            "BITMakerL/ControlLayer/TunerPracticeSetting", "BITMakerL/ControlLayer/StavePracticeSetting", "BITMakerL/ControlLayer/ChordPracticeSetting",
            "BITMakerL/ControlLayer/DemoVideoMenu", "BITMakerL/ControlLayer/SaveUI", "BITMakerL/ToastContainer", "BITMakerL/VideoLayer/VideoRecordDisplayNode",
            "BITRecorder/ControlLayer/ResScroll", "BITRecorder/ControlLayer/PracticeResScroll", "BITRecorder/ControlLayer/Button", "BITRecorder/ControlLayer/CoverUI",
            "BITRecorder/ControlLayer/DemoVideoMenu", "BITRecorder/ControlLayer/DemoVideoRecordRadioButton", "BITRecorder/ControlLayer/RecognizeSetting",
            "BITRecorder/ControlLayer/TunerPracticeSetting", "BITRecorder/ControlLayer/StavePracticeSetting", "BITRecorder/ControlLayer/ChordPracticeSetting",
            "BITRecorder/ControlLayer/SaveUI", "BITRecorder/VideoLayer/displayNode",
        };

        // inspector settings of a field's component ("Class.field.member" = value; "Class.path:Type.member" for a component that Calls names;
        // "Scene/path:Type.member" for a component of the object at that path of a scene, e.g. a layer's place on the screen)
        public static readonly Dictionary<string, object> Values = new Dictionary<string, object>
        {
            ["IntroPanel.mediaPlayer.m_VideoPath"] = System.IO.Path.Combine(Application.streamingAssetsPath, "Video", "intro.mp4"),
            ["StavePractice.controlContentNode/settingContentNode/moreSettingPanel/speedSlider:Slider.minValue"] = 0.5f,
            ["StaveVerticalScene._speedSlider.minValue"] = 0.5f, ["StaveVerticalScene._speedSlider.value"] = 1f,
            ["UIManager.speedControlSlider.minValue"] = 5f, ["UIManager.speedControlSlider.maxValue"] = 15f,
            // the editor's and the recorder's control layers cover the screen from its upper left corner (the lists are hit by the screen's y)
            ["BITMakerL/ControlLayer:RectTransform.pivot"] = new Vector2(0f, 1f), ["BITMakerL/ControlLayer:RectTransform.anchoredPosition"] = new Vector2(0f, 720f),
            ["BITMakerL/ControlLayer:RectTransform.sizeDelta"] = new Vector2(1280f, 720f),
            ["BITRecorder/ControlLayer:RectTransform.pivot"] = new Vector2(0f, 1f), ["BITRecorder/ControlLayer:RectTransform.anchoredPosition"] = new Vector2(0f, 720f),
            ["BITRecorder/ControlLayer:RectTransform.sizeDelta"] = new Vector2(1280f, 720f),
            ["BITRecorder/ControlLayer/TimeLineBar:RectTransform.sizeDelta"] = new Vector2(1000f, 40f),
            ["BITMakerL/ControlLayer/VideoControl/VideoSeekSlider/Handle Slide Area:RectTransform.sizeDelta"] = new Vector2(1000f, 40f), // the timeline's length
            ["TextItem/NameText:RectTransform.anchoredPosition"] = new Vector2(20f, -10f), // a resource row's name, from its upper left corner
            ["ScorePractice/practiceGamePanel:RectTransform.localScale"] = new Vector3(0.01f, 0.01f, 0.01f), // 100 px a world unit, as the chord strip's judge line measures
            // the song guide's chord strip spans the landscape screen, the song's chords side by side (the practice panel's strip stays
            // narrow: the app ends its timed levels when the strip has scrolled to its end, before a wide strip's last chords reach the judge line)
            ["ScorePractice/PracticeMenuPanel/center/currentScrollViewMgr:RectTransform.sizeDelta"] = new Vector2(1280f, 100f),
            // the chord group strip holds the group's chords side by side; the fingerboard's result lists its chords in rows, five in view
            // (the panel shows its arrows from six on)
            ["ChordLibraryScene/SimulateFingerboard/warp:RectTransform.sizeDelta"] = new Vector2(1000f, 100f),
            ["SimulateResultPanel.warp.cellHeight"] = 60f, ["SimulateFingerboardScene/resultPanel/warp:RectTransform.sizeDelta"] = new Vector2(400f, 300f),
            ["ScorePractice/practiceResultPanel/center/normalResult/detailedBg/Scroll View:RectTransform.sizeDelta"] = new Vector2(600f, 400f), // the rows of all the song's chords
        };

        // the art that a prefab holds as sprites of its named children, which the code looks up by name ("x{0-9}": x0 ... x9)
        public static readonly Dictionary<string, string> Sprites = new Dictionary<string, string>
        {
            ["StaveSpriteSet"] = "alpha noteBackground unitBar hammerOnOrPullOff1 hammerOnOrPullOff2 palmMute tile bend slide arpeggio downarrow uparrow "
                + "harmonic1 harmonic2 dotted pauseWhole pauseHalf pauseQuarter pauseEighth pauseSixteenth pauseThirtySecond pauseSixtyFourth dead dead1 "
                + "guitar_border h_line point ukulele_border transparent tuner_white_bg tuner_gray_ring_bg tuner_green_ring_bg tuner_match tuner_cursor "
                + "fret_{0-9} tempo_{0-9} measure_{0-9} chord_{0-9} nTuplet_{0-9} little_{0-9} bend_{1-5} strNum_{1-8} chord_a chord_a_l chord_b chord_b_l "
                + "chord_c chord_c_l chord_d chord_d_l chord_e chord_e_l chord_f chord_f_l chord_g chord_g_l chord_i_l chord_j_l chord_m chord_m_l chord_n_l "
                + "chord_s_l chord_u_l chord_# chord_( chord_) chord_+ chord_- chord_o chord_x chord_slash little_A little_B little_b_l little_C little_D "
                + "little_E little_F little_G little_m_l little_= little_# little_capo little_music chord_6x4 chord_6x5 chord_6x6 chord_4x4 chord_4x5 chord_4x6 "
                + "chord_new_6_4 chord_new_6_5 chord_new_6_6 chord_new_4_4 chord_new_4_5 chord_new_4_6 tuner_a tuner_b tuner_c tuner_d tuner_e tuner_f "
                + "tuner_g jianpu_{1-7} jianpu_1_1 jianpu_2_1 jianpu_3_1 jianpu_4_1 jianpu_5_1 jianpu_6_1 jianpu_7_1 jianpu_1_2 jianpu_2_2 jianpu_3_2 "
                + "jianpu_4_2 jianpu_5_2 jianpu_6_2 jianpu_7_2",
            ["BITSpriteSet"] = "bit_play bit_pause bit_stave_play bit_stave_pause bit_stave_record bit_stave_recording",
        };

        // prefabs whose root is a UI image, which the code looks for only after it has scaled them (a world sprite otherwise)
        public static readonly HashSet<string> UIPrefabs = new HashSet<string> { "ChordNew", "UkuleleChordNew" };

        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        /// <summary>
        /// Depth of nested Fill calls, since wiring makes objects whose components are filled in
        /// turn; past 12 levels a component's fields stay as the code left them.
        /// </summary>
        static int fillDepth;
        static string[] leftEmpty = new string[0];

        internal static void ResetCaches() { prefabs.Clear(); }

        // the app's class of that name (a MonoBehaviour), if there is one
        public static Type ScriptType(string className)
        {
            // Misses are cached as null too, so a name without a class is searched only once.
            if (types.TryGetValue(className, out Type found)) return found;
            try { Assembly.Load("Guitar"); } catch (Exception) { }
            found = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .Where(t => t.Name == className && typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition)
                .OrderBy(t => t.Namespace == null ? 0 : 1).FirstOrDefault();
            types[className] = found;
            return found;
        }

        internal static void MakeSceneRoot(string sceneName, Scene scene)
        {
            // E.g. "GameScene" gets GameManager and UIManager on one root named "GameScene"; a
            // scene without an entry uses its own name as the class.
            string[] classes = SceneRoots.TryGetValue(sceneName, out string[] names) ? names : new[] { sceneName };
            GameObject root = new GameObject(sceneName) { standIn = true, sceneHandle = scene };
            // Kept inactive so nothing on or beneath it wakes before every root class is added;
            // SetActive(true) below wakes them together.
            root.SetActiveRaw(false);
            if (UnderCanvas.Contains(sceneName))
                root.transform.SetParentRaw(new GameObject("Canvas") { sceneHandle = scene }.transform); // (holds nothing the code asks of it)
            Hold(root, sceneName);
            foreach (string c in classes)
            {
                Type t = ScriptType(c);
                if (t != null) root.AddComponent(t);
            }
            // Restored in finally, so a scene made while another wakes leaves making as the outer
            // scene.
            Scene? outer = making;
            making = scene;
            try { root.SetActive(true); }
            finally { making = outer; }
        }

        // the scene whose root wakes up now: what its code looks up by name is its own (or a lasting object), not another scene's
        static Scene? making;
        internal static Scene? Making { get { return making; } }

        internal static bool OfAnotherScene(GameObject go)
        {
            // Only while a scene wakes; objects kept with DontDestroyOnLoad count as its own.
            return making is Scene s && go.scene != s && go.scene != SceneManager.DontDestroyScene;
        }

        static void Hold(GameObject root, string name)
        {
            // E.g. "ObjectPool:AIObjectPool" puts AIObjectPool on the root's child ObjectPool;
            // "/SelectTeacherPanle:SelectTeacherPanle" makes a separate root in the same scene.
            foreach (string[] held in (SceneObjects.TryGetValue(name, out string[] objects) ? objects : new string[0]).Select(o => o.Split(':')))
                (held[0].StartsWith("/") ? new GameObject(held[0].Substring(1)) { standIn = true, sceneHandle = root.sceneHandle }.transform
                    : MakePath(root.transform, held[0])).gameObject.AddComponent(ScriptType(held[1]));
        }

        // the object at a path under another, made where missing
        static Transform MakePath(Transform at, string path)
        {
            foreach (string part in path.Split('/'))
                at = at.Cast<Transform>().FirstOrDefault(child => child.name == part) ?? MakeChild(at, part);
            return at;
        }

        internal static GameObject Prefab(string path)
        {
            // A cached entry is reused only while the object tests true; otherwise the prefab is
            // made again.
            if (prefabs.TryGetValue(path, out GameObject prefab) && prefab) return prefab;
            string name = path.Substring(path.LastIndexOf('/') + 1);
            prefab = new GameObject(name) { standIn = true, isAsset = true };
            Hold(prefab, name);
            // The full path is tried before its last part: "Prefabs/Tuner/TunerLand" carries
            // TunerLand, while the scene TunerLand carries TunerScene.
            foreach (string c in SceneRoots.TryGetValue(path, out string[] names) || SceneRoots.TryGetValue(name, out names) ? names : new[] { name })
                if (ScriptType(c) is Type t) prefab.AddComponent(t);
            if (UIPrefabs.Contains(name)) SceneComponent(prefab, typeof(UI.Image));
            if (Sprites.TryGetValue(name, out string art))
                foreach (string part in art.Split(' '))
                {
                    int open = part.IndexOf('{');
                    // "fret_{0-9}" gives open 5 and the range 0 to 9, so children fret_0 to
                    // fret_9; a part without braces runs once under its own name.
                    string[] range = open < 0 ? null : part.Substring(open + 1, part.Length - open - 2).Split('-');
                    for (int i = open < 0 ? 0 : int.Parse(range[0]); i <= (open < 0 ? 0 : int.Parse(range[1])); i++)
                    {
                        string child = open < 0 ? part : part.Substring(0, open) + i;
                        MakeChild(prefab.transform, child).gameObject.AddComponent<SpriteRenderer>().sprite = new Sprite { name = child };
                    }
                }
            prefabs[path] = prefab;
            return prefab;
        }

        internal static Transform MakeChild(Transform parent, string name)
        {
            GameObject go = new GameObject(name) { standIn = true, sceneHandle = parent.gameObject.sceneHandle };
            go.transform.SetParentRaw(parent);
            string path = name;
            // The path runs from the scene's root (below a root Canvas) to this child, e.g.
            // "StavePractice/vipVideoNode", and is matched against Hidden and Values.
            for (Transform t = parent; t != null && !RootCanvas(t); t = t.parent) path = t.gameObject.name + "/" + path;
            if (Hidden.Contains(path)) go.SetActiveRaw(false);
            // E.g. "BITMakerL/ControlLayer:RectTransform" sets the pivot, anchored position and
            // size on the new child's transform; other types go to its component of that class.
            foreach (string typed in Values.Keys.Where(k => k.StartsWith(path + ":")).Select(k => k.Substring(0, k.LastIndexOf('.'))).Distinct().ToArray())
                SetValues(typed, typed.EndsWith(":RectTransform") ? go.transform : go.GetComponent(ScriptType(typed.Substring(path.Length + 1))));
            if (go.activeInHierarchy) go.ActiveChanged(true);
            return go.transform;
        }

        // a scene's root object `Canvas` (UnderCanvas, or a canvas made on demand): the tables' paths start below it
        static bool RootCanvas(Transform t) { return t.parent == null && t.gameObject.name == "Canvas"; }

        internal static GameObject MakeSceneObject(string[] path)
        {
            // A missing root is made, in the waking scene or else the active one, rather than
            // answered null.
            GameObject root = GameObject.AllInScenes().FirstOrDefault(g => (g.transform.parent == null || RootCanvas(g.transform.parent)) && g.name == path[0] && g.activeInHierarchy && !OfAnotherScene(g));
            if (root == null) root = new GameObject(path[0]) { standIn = true, sceneHandle = making ?? SceneManager.GetActiveScene() };
            root.standIn = true;
            return path.Length == 1 ? root : root.transform.Find(string.Join("/", path.Skip(1))).gameObject;
        }

        public static Object Placeholder(Type type, string name)
        {
            // Only asset types get a placeholder: components, GameObject, abstract types and types
            // without a parameterless constructor give null.
            if (type == null || type.IsAbstract || !typeof(Object).IsAssignableFrom(type)) return null;
            if (typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject)) return null;
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) == null) return null; // made by the code (a web-cam texture), not art
            Object o = (Object)Activator.CreateInstance(type, true);
            o.name = name;
            return o;
        }

        static bool Serialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
            return f.IsPublic || f.GetCustomAttribute<SerializeField>() != null;
        }

        // before Awake: serialized fields get what Unity's deserialization gives (empty arrays, lists and strings, serializable objects);
        // in a stand-in scene or prefab, fields of engine object types are wired to objects made for them
        internal static void Fill(Component c, bool wire)
        {
            Type type = c.GetType();
            if (!(c is MonoBehaviour) || type.Assembly == typeof(StandIn).Assembly) return;
            if (fillDepth > 12) return;
            fillDepth++;
            try
            {
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        string key = t.Name + "." + f.Name;
                        // A field the code already set is kept, except a ListSizes list while
                        // wiring; fields named in leftEmpty are skipped.
                        if (!Serialized(f) || f.GetValue(c) != null && !(wire && ListSizes.ContainsKey(key)) || leftEmpty.Contains(f.Name)) continue; // the scene's list replaces the code's
                        // E.g. "GameManager.hpsArr" gives an array of 3 elements, made as if for
                        // fields hpsArr0 to hpsArr2.
                        int count = wire && ListSizes.TryGetValue(key, out int n) ? n : 0;
                        object value = DefaultFor(f.FieldType, f.Name, c, wire, count);
                        if (value == null) continue;
                        f.SetValue(c, value);
                        // E.g. UIManager.speedControlSlider gets minValue 5 and maxValue 15 here.
                        if (wire) SetValues(key, value);
                    }
            }
            finally { fillDepth--; }
            // Runs after all fields are set, so the calls find their objects.
            if (wire) WireCalls(c);
        }

        // made objects and their clones get the scene's persistent calls
        internal static void WireCalls(Component c)
        {
            for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var call in Calls.Where(k => k.Key.StartsWith(t.Name + ".")))
                {
                    string member = call.Key.Substring(t.Name.Length + 1);
                    FieldInfo f = t.GetField(member, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    // A member that is no field is a path under the owner's object, which ButtonAt
                    // makes.
                    object value = f != null ? f.GetValue(c) : ButtonAt(c.transform, member);
                    if (f == null) SetValues(call.Key, value);
                    if (value != null) Call(c, value, call.Value);
                }
        }

        static void SetValues(string key, object target)
        {
            const BindingFlags any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (var v in Values.Where(v => v.Key.StartsWith(key + ".")))
            {
                string member = v.Key.Substring(key.Length + 1);
                if (target.GetType().GetField(member, any) is FieldInfo f) f.SetValue(target, v.Value);
                else target.GetType().GetProperty(member, any).SetValue(target, v.Value);
            }
        }

        static object DefaultFor(Type ft, string fieldName, Component owner, bool wire, int count = 0)
        {
            if (ft == typeof(string)) return "";
            if (ft.IsArray || ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type et = ft.IsArray ? ft.GetElementType() : ft.GetGenericArguments()[0];
                // Without a ListSizes entry while wiring, count is 0 and arrays and lists come
                // back empty.
                IList list = ft.IsArray ? Array.CreateInstance(et, count) : (IList)Activator.CreateInstance(ft);
                for (int i = 0; i < count; i++)
                {
                    object item = DefaultFor(et, fieldName + i, owner, wire);
                    if (ft.IsArray) list[i] = item; else list.Add(item);
                }
                return list;
            }
            if (typeof(Object).IsAssignableFrom(ft))
            {
                if (!wire) return null;
                if (ft == typeof(GameObject)) return ChildFor(owner, fieldName).gameObject;
                if (typeof(Transform).IsAssignableFrom(ft)) return ChildFor(owner, fieldName);
                if (typeof(Component).IsAssignableFrom(ft))
                {
                    if (ft.IsAbstract) return null;
                    // a scene wires its own instance of an app class where it holds one (not one placed apart in Layout, nor one that another field holds,
                    // nor one of another scene)
                    if (typeof(MonoBehaviour).IsAssignableFrom(ft) && ft.Assembly != typeof(StandIn).Assembly && !Layout.ContainsKey(owner.GetType().Name + "." + fieldName))
                    {
                        // Searched first under the owner's root, inactive objects included, then
                        // in any object of the owner's scene or the DontDestroyOnLoad scene.
                        Component existing = owner.transform.root.gameObject.GetComponentInChildren(ft, true)
                            ?? GameObject.AllInScenes().Where(g => g.scene == owner.gameObject.scene || g.scene == SceneManager.DontDestroyScene)
                                .Select(g => g.GetComponentNoCreate(ft)).FirstOrDefault(x => x != null);
                        const BindingFlags any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                        // An instance that another field of the owner already holds is passed
                        // over, and the field gets one on its own child; Layout fields skip the
                        // search.
                        if (existing != null && !owner.GetType().GetFields(any).Any(f => f.GetValue(owner) == (object)existing)) return existing; // one a field
                    }
                    GameObject child = ChildFor(owner, fieldName).gameObject;
                    return child.GetComponentNoCreate(ft) ?? SceneComponent(child, ft); // the scene wired one: the object holds it
                }
                return Placeholder(ft, fieldName);
            }
            if (ft.IsClass && !ft.IsAbstract && ft.GetCustomAttribute<SerializableAttribute>() != null && ft.GetConstructor(Type.EmptyTypes) != null
                && !typeof(Delegate).IsAssignableFrom(ft) && !typeof(IEnumerable).IsAssignableFrom(ft))
                return Activator.CreateInstance(ft);
            return null;
        }

        static object ButtonAt(Transform at, string path)
        {
            string[] typed = path.Split(':');
            at = MakePath(at, typed[0]);
            // E.g. "…/speedSlider:Slider" returns the Slider, whose own event is wired; a plain
            // path gets a Button and returns the object.
            Type type = typed.Length > 1 ? ScriptType(typed[1]) : typeof(UI.Button);
            Component held = at.gameObject.GetComponentNoCreate(type) ?? SceneComponent(at.gameObject, type);
            return typed.Length > 1 ? held : at.gameObject;
        }

        static void Call(Component owner, object value, string methods)
        {
            foreach (string method in methods.Split(' '))
            {
                string[] trigger = method.Split(':');
                // E.g. "OnSpeedControlSliderValueChanged PointerUp:OnEndSpeedControl" wires the
                // slider's event, then adds a PointerUp trigger entry that calls OnEndSpeedControl
                // with no arguments.
                if (trigger.Length == 1) { CallOne(owner, value, method); continue; }
                MethodInfo handler = owner.GetType().GetMethod(trigger[1]);
                var entry = new EventSystems.EventTrigger.Entry { eventID = Enum.Parse<EventSystems.EventTriggerType>(trigger[0]) };
                entry.callback.AddListener(data => EngineLoop.Call(owner, handler, null));
                ((value as Component)?.gameObject ?? (GameObject)value).GetComponent<EventSystems.EventTrigger>().triggers.Add(entry);
            }
        }

        static void CallOne(Component owner, object value, string method)
        {
            int dot = method.IndexOf('.');
            // A dot before any "(" names a class: "SimulateFingerboardEntranceCtr.Show" calls Show
            // on that class's component under the owner's root, inactive ones included.
            if (dot > 0 && (method.IndexOf('(') < 0 || dot < method.IndexOf('('))) // the method of another object of the scene
            {
                owner = owner.transform.root.gameObject.GetComponentInChildren(ScriptType(method.Substring(0, dot)), true);
                method = method.Substring(dot + 1);
            }
            string[] withValue = method.TrimEnd(')').Split('(');
            MethodInfo m = owner.GetType().GetMethod(withValue[0]);
            if (withValue.Length > 1)
            {
                // E.g. "OnShareClick(3)" splits into OnShareClick and "3", which is converted to
                // the parameter's type; "(False)" gives a bool false.
                object set = Convert.ChangeType(withValue[1], m.GetParameters()[0].ParameterType, System.Globalization.CultureInfo.InvariantCulture);
                ((value as Component)?.gameObject ?? (GameObject)value).GetComponent<UI.Button>().onClick.AddListener(() => EngineLoop.Call(owner, m, new[] { set }));
                return;
            }
            // A list wires each element, and a one-parameter method gets the element's index:
            // TabbarNode.items' five elements pass 0 to 4.
            IList items = value as IList ?? new[] { value };
            for (int i = 0; i < items.Count; i++)
            {
                Component target = items[i] as Component;
                // The component's first public UnityEvent property, else field, else the object's
                // Button click.
                object evt = target?.GetType().GetProperties().FirstOrDefault(p => typeof(Events.UnityEventBase).IsAssignableFrom(p.PropertyType))?.GetValue(target)
                    ?? target?.GetType().GetFields().FirstOrDefault(p => typeof(Events.UnityEventBase).IsAssignableFrom(p.FieldType))?.GetValue(target);
                if (evt == null) evt = (target != null ? target.gameObject : (GameObject)items[i]).GetComponent<UI.Button>().onClick;
                int index = i;
                if (evt is Events.UnityEvent click && m.GetParameters().Length == 1)
                {
                    // A one-parameter method on a plain click must take an int, the element's
                    // index.
                    var withIndex = (Action<int>)Delegate.CreateDelegate(typeof(Action<int>), owner, m);
                    click.AddListener(() => withIndex(index));
                }
                else if (evt is Events.UnityEvent<float> changed && m.GetParameters().Length == 0)
                    changed.AddListener(v => EngineLoop.Call(owner, m, null)); // a dynamic event calls a method that takes no value
                else
                {
                    MethodInfo add = evt.GetType().GetMethod("AddListener");
                    // Otherwise the method must match the event's own listener type.
                    add.Invoke(evt, new object[] { Delegate.CreateDelegate(add.GetParameters()[0].ParameterType, owner, m) });
                }
            }
        }

        static Transform ChildFor(Component owner, string fieldName)
        {
            string key = owner.GetType().Name + "." + fieldName;
            // E.g. "TipsText.text" looks for textObj; the owner's subtree is searched before one
            // is made.
            string name = Names.TryGetValue(key, out string named) ? named : fieldName;
            foreach (GameObject go in owner.gameObject.Walk(true))
                if (go != owner.gameObject && go.name == name) return Hide(go.transform, owner, fieldName);
            // E.g. "HomePanel.card1ButtonText" is made under card1Obj/card1Button of the owner.
            Transform made = MakeChild(Layout.TryGetValue(key, out string parent) ? owner.transform.Find(parent) : owner.transform, name);
            if (Carries.TryGetValue(key, out string carried))
            {
                // E.g. "Scroll -spalshPanel" puts Scroll on the child with its spalshPanel field
                // left unfilled; leftEmpty is set only around that AddComponent.
                leftEmpty = carried.Split(' ').Skip(1).Select(f => f.TrimStart('-')).ToArray();
                made.gameObject.AddComponent(ScriptType(carried.Split(' ')[0]));
                leftEmpty = new string[0];
            }
            return Hide(made, owner, fieldName);
        }

        // (a path part made before its own field is wired is hidden when that field is)
        static Transform Hide(Transform t, Component owner, string fieldName)
        {
            // Hidden when Hidden lists the field, or when the class's code shows it and never
            // hides it.
            if (Hidden.Contains(owner.GetType().Name + "." + fieldName) || ShownLater(owner.GetType()).Contains(fieldName)) t.gameObject.SetActive(false);
            return t;
        }

        // What a scene's object could hold, as in Unity: a UI object (one that holds, or lies under one that holds, a UI component)
        // holds no world component (renderer, collider, mesh); an object with a world component holds no UI component; an object
        // holds at most one Graphic.
        internal static bool CouldHold(GameObject go, Type type)
        {
            bool ui = false;
            // An object counts as UI when it or any ancestor holds a UI component.
            for (Transform t = go.transform; t != null && !ui; t = t.parent) ui = t.gameObject.components.Any(c => IsUI(c.GetType()));
            if (IsWorld(type)) return !ui;
            if (!IsUI(type)) return true;
            return !go.components.Any(c => IsWorld(c.GetType()) || c is UI.Graphic && typeof(UI.Graphic).IsAssignableFrom(type));
        }

        static bool IsUI(Type t) { return typeof(EventSystems.UIBehaviour).IsAssignableFrom(t) || t == typeof(Canvas); }
        static bool IsWorld(Type t) { return typeof(Renderer).IsAssignableFrom(t) || typeof(Collider).IsAssignableFrom(t) || t == typeof(MeshFilter) || t == typeof(TextMesh); }

        // a component that the scene's object would hold, its art a blank placeholder
        internal static Component SceneComponent(GameObject go, Type type)
        {
            Component c = go.AddComponent(type);
            if (type.Assembly == typeof(StandIn).Assembly) // the scene's engine parts come before the app's scripts (the order handlers run in)
            {
                go.components.Remove(c);
                // An engine component added after an app script is moved before the first app
                // component.
                int app = go.components.FindIndex(x => x.GetType().Assembly != typeof(StandIn).Assembly);
                go.components.Insert(app < 0 ? go.components.Count : app, c);
            }
            if (c is UI.Image image) image.sprite = new Sprite();
            return c;
        }

        static readonly Dictionary<Type, HashSet<string>> shownLater = new Dictionary<Type, HashSet<string>>();

        // Fields whose object the class's own code shows (x.SetActive(true), setVisible(x, true)) and never hides:
        // in the scene such an object waits hidden until the code shows it.
        static HashSet<string> ShownLater(Type type)
        {
            if (shownLater.TryGetValue(type, out HashSet<string> names)) return names;
            var shown = new HashSet<string>();
            var hidden = new HashSet<string>();
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            var classes = new List<Type>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType) { classes.Add(t); classes.AddRange(t.GetNestedTypes(all)); }
            foreach (MethodBase m in classes.SelectMany(t => t.GetMethods(all).Cast<MethodBase>().Concat(t.GetConstructors(all))))
            {
                byte[] il = m.GetMethodBody()?.GetILAsByteArray();
                for (int i = 0; il != null && i + 11 < il.Length; i++)
                {
                    if (il[i] != 0x7B) continue; // ldfld <field>, [call get_gameObject], ldc.i4.1|0, call SetActive|setVisible
                    // The 4-byte token after ldfld (0x7B) names the field; the next 5 bytes may be
                    // a call of get_gameObject.
                    FieldInfo f = Resolve(() => m.Module.ResolveField(BitConverter.ToInt32(il, i + 1), TypeArgs(m.DeclaringType), null));
                    if (f == null || !f.DeclaringType.IsAssignableFrom(type)) continue;
                    int j = i + 5;
                    if ((il[j] == 0x28 || il[j] == 0x6F) && CalledName(m, il, j) == "get_gameObject") j += 5;
                    // E.g. panel.SetActive(true) compiles to ldfld panel, ldc.i4.1 (0x17),
                    // callvirt SetActive, so panel counts as shown; ldc.i4.0 (0x16) counts it as
                    // hidden.
                    if (j + 5 >= il.Length || (il[j] != 0x16 && il[j] != 0x17) || (il[j + 1] != 0x28 && il[j + 1] != 0x6F)) continue;
                    string called = CalledName(m, il, j + 1);
                    if (called == "SetActive" || called == "setVisible") (il[j] == 0x17 ? shown : hidden).Add(f.Name);
                }
            }
            // A field also set false anywhere in the class is not shown later.
            shown.ExceptWith(hidden);
            shownLater[type] = shown;
            return shown;
        }

        // Names that the app's code gives to objects it makes itself: a string literal that reaches Object.name, new GameObject(name, ...)
        // or a plug-in constructor that makes a GameObject of that name; the literal alone, or the literal and any number when the
        // code appends one ("NoteItem" + i). A scene holds none of them: Find answers null for a path with such a part
        // until the app has made it, and makes any other missing path (the scene would hold it).
        internal static bool AppMade(IEnumerable<string> parts)
        {
            if (appNames == null) appNames = ScanAppNames();
            return parts.Any(p =>
            {
                string stem = p.TrimEnd("0123456789".ToCharArray());
                // E.g. "NoteItem12" has the stem "NoteItem" and matches "#NoteItem"; a part
                // without digits needs its exact literal "=part".
                return appNames.Contains("=" + p) || stem.Length < p.Length && appNames.Contains("#" + stem);
            });
        }

        static HashSet<string> appNames;
        static readonly string[] NameMakers = { "UnityEngine.GameObject", "Vectrosity.VectorLine" }; // constructors whose "name" names a GameObject
        static readonly Dictionary<short, OpCode> opCodes = typeof(OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static)
            .Select(f => (OpCode)f.GetValue(null)).ToDictionary(o => o.Value);

        // a walk over each method's IL with a stack of what is known of each value: "=text" a literal, "#" a number, "#text" a literal and a number
        static HashSet<string> ScanAppNames()
        {
            var names = new HashSet<string>();
            Assembly app = Resolve(() => Assembly.Load("Guitar"));
            if (app == null) return names;
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (MethodBase m in app.GetTypes().SelectMany(t => t.GetMethods(all).Cast<MethodBase>().Concat(t.GetConstructors(all))))
            {
                byte[] il = Resolve(() => m.GetMethodBody())?.GetILAsByteArray();
                var stack = new List<string>();
                for (int i = 0; il != null && i < il.Length;)
                {
                    // Two-byte opcodes start with 0xFE; an unknown byte ends the walk of that
                    // method.
                    if (!opCodes.TryGetValue(il[i] == 0xFE ? (short)(0xFE00 | il[i + 1]) : il[i], out OpCode op)) break;
                    int at = i + op.Size;
                    i = at + OperandSize(op.OperandType, il, at);
                    int token = op.OperandType == OperandType.InlineNone || at + 4 > il.Length ? 0 : BitConverter.ToInt32(il, at);
                    string pushed = null;
                    // Fixed counts come from the behaviour names; calls set theirs from the callee
                    // below.
                    int pops = Count(op.StackBehaviourPop.ToString()), pushes = Count(op.StackBehaviourPush.ToString());
                    if (op == OpCodes.Ldstr) pushed = "=" + Resolve(() => m.Module.ResolveString(token));
                    else if (op == OpCodes.Dup) pushed = stack.LastOrDefault();
                    else if (op == OpCodes.Box && Resolve(() => m.Module.ResolveType(token, TypeArgs(m.DeclaringType), null))?.IsPrimitive == true) pushed = "#";
                    else if (op == OpCodes.Call || op == OpCodes.Callvirt || op == OpCodes.Newobj)
                    {
                        MethodBase callee = Resolve(() => m.Module.ResolveMethod(token, TypeArgs(m.DeclaringType), m.IsGenericMethod ? m.GetGenericArguments() : null));
                        if (callee == null) { stack.Clear(); continue; }
                        ParameterInfo[] ps = callee.GetParameters();
                        pops = ps.Length + (callee.IsStatic || op == OpCodes.Newobj ? 0 : 1);
                        pushes = op == OpCodes.Newobj || callee is MethodInfo mi && mi.ReturnType != typeof(void) ? 1 : 0;
                        // The last pops values, oldest first, with null where the stack knows
                        // fewer.
                        var args = Enumerable.Range(0, pops).Select(k => stack.Count - pops + k >= 0 ? stack[stack.Count - pops + k] : null).ToList();
                        if (callee.DeclaringType == typeof(string) && callee.Name == "Concat") pushed = Joined(args);
                        if (callee.Name == "ToString" && callee.DeclaringType.IsPrimitive) pushed = "#";
                        string name = callee.Name == "set_name" && typeof(Object).IsAssignableFrom(callee.DeclaringType) ? args.Last()
                            : op == OpCodes.Newobj && NameMakers.Contains(callee.DeclaringType.FullName) && ps.Length > 0 && ps[0].Name == "name" ? args[0] : null;
                        // Length above 1 drops unknown values, a bare "#" and an empty literal
                        // "=".
                        if (name != null && name.Length > 1) names.Add(name);
                    }
                    else if (pops < 0) { stack.Clear(); continue; }
                    stack.RemoveRange(Math.Max(0, stack.Count - pops), Math.Min(stack.Count, pops));
                    // Only the first pushed value is tracked, except dup, which pushes two copies.
                    for (int k = 0; k < pushes; k++) stack.Add(k == 0 || op == OpCodes.Dup ? pushed : null);
                    // Values are not followed across jumps, returns or throws.
                    if (op.FlowControl == FlowControl.Branch || op.FlowControl == FlowControl.Return || op.FlowControl == FlowControl.Throw) stack.Clear();
                }
            }
            return names;
        }

        // pieces joined: a literal while every piece is one; literals and then a number name objects "text<number>"
        static string Joined(List<string> pieces)
        {
            // E.g. ("=NoteItem", "#") gives "#NoteItem", ("=a", "=b") gives "=ab", and a number
            // before the end gives null.
            if (pieces.Any(p => p == null) || pieces.Take(pieces.Count - 1).Any(p => p[0] != '=')) return null;
            string text = string.Concat(pieces.Select(p => p.Substring(1)));
            return pieces.Last()[0] == '#' ? "#" + text : pieces.Last()[0] == '=' ? "=" + text : null;
        }

        // values an instruction takes or leaves by its stack behaviour's name ("Popi_popi" takes 2); -1 when it varies
        static int Count(string behaviour)
        {
            if (behaviour.StartsWith("Var")) return -1;
            // E.g. "Pop1_pop1" takes 2, "Push1" leaves 1, and "Pop0" takes none.
            return behaviour.EndsWith("0") ? 0 : behaviour.Split('_').Length;
        }

        static int OperandSize(OperandType type, byte[] il, int at)
        {
            switch (type)
            {
                case OperandType.InlineNone: return 0;
                case OperandType.ShortInlineBrTarget: case OperandType.ShortInlineI: case OperandType.ShortInlineVar: return 1;
                case OperandType.InlineVar: return 2;
                case OperandType.InlineI8: case OperandType.InlineR: return 8;
                case OperandType.InlineSwitch: return 4 + 4 * BitConverter.ToInt32(il, at);
                default: return 4;
            }
        }

        static string CalledName(MethodBase m, byte[] il, int at)
        {
            return Resolve(() => m.Module.ResolveMethod(BitConverter.ToInt32(il, at + 1), TypeArgs(m.DeclaringType), null))?.Name;
        }

        static Type[] TypeArgs(Type t) { return t != null && t.IsGenericType ? t.GetGenericArguments() : null; }

        static T Resolve<T>(Func<T> resolve) where T : class
        {
            try { return resolve(); } catch (Exception) { return null; }
        }
    }
}
