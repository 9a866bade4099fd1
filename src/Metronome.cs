/*
 * Runs an on-screen metronome. It holds the tempo, time signature, tone and subdivision settings,
 * and builds one accent rule per beat from the numerator. Two coroutines play the rules together:
 * one fires audio clips, the other highlights beat items and can flash a light. Input handlers
 * clamp values, redraw through setUpView and setSyncView, and save to PlayerPrefs through saveCfg;
 * they restart the coroutines when the bar structure changes. As a BIT resource, Create
 * instantiates the prefab hidden, Show loads settings from the resource data and picks a layout,
 * and registered callbacks report close, play and pause to the host.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using BIT;
using DG.Tweening;

/// <summary>
/// 
/// Metronome 节拍器 
/// 
/// 负责画节拍器，并根据用户操作相应相应界面上显示的内容。
/// 
/// </summary>



public enum MetronomeMode
{
    /// <summary>
    /// Default and Alone show the full-size interactive layout. BITEditor and BITPlayer are chosen
    /// by Show and shrink the view under a cover (see showMode).
    /// </summary>
    Default,
    Alone,
    Editor,
    BITEditor,
    BITPlayer
}



/// <summary>
/// tempoRuleArr and syncopationMode decide what each tick plays, and acArr decides which clips
/// sound.
/// </summary>
public class Metronome : MonoBehaviour, IBITResourcePlayObject
{



    public GameObject contentObj;
    public GameObject presetTsContentObj;
    public GameObject toneContentObj;
    public GameObject tsPresetObj;
    public GameObject tsContainerObj;
    public GameObject tpContainerObj;

    public GameObject tempoSubObj;
    public GameObject tempoAddObj;


    public GameObject settingBtnObj;


    public GameObject leftAddObj;
    public GameObject leftSubObj;
    public GameObject rightAddObj;
    public GameObject rightSubObj;

    public GameObject settingObj;

    public GameObject metronomeObj;
    public GameObject backObj;
    public GameObject settingBackObj;
    public GameObject playObj;
    public GameObject playImgObj;
    public GameObject pauseImgObj;
    public GameObject settingPlayObj;
    public GameObject settingplayImgObj;
    public GameObject settingpauseImgObj;
    public GameObject eggObj;
    public GameObject coverObj;
    public GameObject titleObj;
    public GameObject syncListObj;
    public GameObject syncBtnObj;
    public GameObject checkLoginMask;

    public GameObject bmpObj;
    public GameObject qNoteObj;
    public GameObject bmpFlagObj;
    public GameObject qNoteFlagObj;
    public GameObject defaultBlinkingObj;
    public GameObject mutilBlinkingObj;
    public GameObject defaultBlinkingFlagObj;
    public GameObject mutilBlinkingFlagObj;
    public GameObject flashLigthObj;

    public Text tempoModeText;
    public Text toneModeText;
    public Text flashModeText;
    public Text blinkingModeText;

    public InputField syncInput;
    public InputField tempoInput;
    public InputField tsInput;
    public CheckBox cbQnote;

    public Dropdown dropDown;
    public Image backgroudImg;
    public Image syncIcon;
    public GridLayoutGroup layoutGroup;


    /// <summary>
    /// Filled in Awake from syncSpArr0..4. Row k holds the subdivision icons for denominator 2^k,
    /// as selected by setSyncView.
    /// </summary>
    public Sprite[][] syncSpArr;
    public Sprite[] syncSpArr0;
    public Sprite[] syncSpArr1;
    public Sprite[] syncSpArr2;
    public Sprite[] syncSpArr3;
    public Sprite[] syncSpArr4;



    /// <summary>
    /// Has one row per nameArr entry, and each row holds three clips loaded in initAudioRes.
    /// </summary>
    public AudioClip[][] audioListArr;
    /// <summary>
    /// Clips for the current tone. A tick with rule r plays acArr[r - 1], so index 0 is the weak
    /// click, 1 the group accent and 2 the downbeat.
    /// </summary>
    public AudioClip[] acArr;
    public AudioSource audiosource;



    /// <summary>
    /// The position of a name is the tone index saved in prefs and used for audioListArr, and each
    /// name is the prefix of three resource clips. Its length also fixes how many ToneItem children
    /// initSettingUI looks up.
    /// </summary>
    private string[] nameArr = new string[] { "Africa", "Congas1", "Congas2", "drum", "Latino", "Samba", "dd", "ee", "ff", "gg", "hh", "ii", "jj", "kk", "aa", "bb", "cc" };
    /// <summary>
    /// Shown in order on PresetText (0..11). A pick is parsed by onTsInputEnd, so each entry passes
    /// the same range checks as typed input.
    /// </summary>
    private string[] presetTsArr = new string[] { "1/4", "2/4", "3/4", "4/4", "5/4", "7/4", "3/8", "5/8", "6/8", "7/8", "9/8", "12/8" };

    public int tempo = 90;
    public int numerator = 4;
    public int denominator = 4;
    /// <summary>
    /// Index into nameArr and audioListArr, so it must stay within 0..16.
    /// </summary>
    public int tone = 5;
    /// <summary>
    /// Accent per beat, where 3 is the downbeat, 2 a group start and 1 a weak beat; values below 1
    /// play no clip. setUpView rebuilds it from numerator, and onItemClick changes single entries.
    /// </summary>
    public int[] tempoRuleArr = { 3, 1, 1 };
    /// <summary>
    /// 0 selects the default highlight style and 1 the compound one. The value is passed to
    /// TempoItem.showHighLight on every beat.
    /// </summary>
    public int blinking = 0;

    /// <summary>
    /// Beat views for TempoItem (0..15), one per possible numerator; setUpView shows the first
    /// numerator of them.
    /// </summary>
    private List<TempoItem> itemList = new List<TempoItem>();
    /// <summary>
    /// syncItemList and syncIconList are parallel lists of the four subdivision buttons and their
    /// images, filled in SyncItem order by initViews.
    /// </summary>
    private List<GameObject> syncItemList = new List<GameObject>();
    private List<Image> syncIconList = new List<Image>();
    private List<GameObject> flagList = new List<GameObject>();
    /// <summary>
    /// Kept in presetTsArr order, so entry i is the view for presetTsArr[i].
    /// </summary>
    private List<GameObject> presetObjList = new List<GameObject>();


    //速度最大值 360
    private const int MIN_TEMPO = 20;
    /// <summary>
    /// Tempo bounds in beats per minute, enforced by the plus/minus buttons and by typed input.
    /// </summary>
    private const int MAX_TEMPO = 360;
    //最小拍号
    private const int MIN_NUM = 1;
    /// <summary>
    /// Also the number of TempoItem children that initViews looks up.
    /// </summary>
    private const int MAX_NUM = 16;
    //n分音符表示为1/n
    private const int MIN_DEN = 1;
    /// <summary>
    /// The doubling and halving buttons keep the denominator a power of two from 1 to 32. At 32,
    /// setSyncView finds no sprite row and hides the subdivision button.
    /// </summary>
    private const int MAX_DEN = 32;
    /// <summary>
    /// Only switchPlayingStatus flips this, and it starts or stops both coroutines as it does so.
    /// </summary>
    private bool isPlaying = false;
    private bool isAlone = false;
    /// <summary>
    /// Not saved by saveCfg, so every new instance starts with the flash off.
    /// </summary>
    private bool needOpenFlashLight = false;
    /// <summary>
    /// When set, a beat lasts 4/denominator of 60/tempo seconds. For example, at 120 in 6/8 a beat
    /// lasts 0.25 s.
    /// </summary>
    private bool isQuarterNoteMode = false;

    //反舒缓的方式数组
    private int[][] syncopationArr = { new int[] { 2 }, new int[] { 2, 1 }, new int[] { 2, 1, 1 }, new int[] { 2, 1, 1, 1 }, new int[] { 0, 1 }, new int[] { 2, 0 } };
    /// <summary>
    /// Index into syncopationArr. calcRule combines each marker with a beat's accent: 2 keeps the
    /// beat's rule, 1 turns an accent into a weak click, and 0 silences the tick.
    /// </summary>
    private int syncopationMode = 0;

    private MetronomeMode currentMode = MetronomeMode.Default;




    #region 实现二期接口

    /// <summary>
    /// Set by Show and returned by GetBITResource.
    /// </summary>
    private BITResource _curBITResource = null;

    /// <summary>
    /// Instantiates the prefab from Resources and returns it deactivated; Show later reparents and
    /// activates it.
    /// </summary>
    public static Metronome Create()
    {
        GameObject goToolClock = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Metronome/Metronome"));
        Metronome metronome = goToolClock.GetComponent<Metronome>();
        goToolClock.SetActive(false);
        return metronome;
    }

    /// <summary>
    /// showEvent is not used, so this behaves the same as Show.
    /// </summary>
    public void ShowEvent(GameObject parent, BITResource bitResource, BITShowMode mode, BITEvent showEvent)
    {
        this.Show(parent, bitResource, mode);
    }

    /// <summary>
    /// Tempo, tone and signature come from the resource, while blinking and quarter-note mode are
    /// reset to defaults. initViews must run before setUpView, because setUpView reads itemList and
    /// layoutGroup, which initViews fills.
    /// </summary>
    public void Show(GameObject parent, BITResource bitResource, BITShowMode mode)
    {
        _curBITResource = bitResource;
        // The cast expects MetronomeData; any other data type throws InvalidCastException.
        MetronomeData data = (MetronomeData)bitResource.data;
        if(mode == BITShowMode.BITShowMode_Editor)
        {
            currentMode = MetronomeMode.BITEditor;
        }else
        {
            currentMode = MetronomeMode.BITPlayer;
        }

        this.tempo = data.tempo;
        this.tone = data.tone;
        this.numerator = data.numerator;
        this.denominator = data.denominator;
        this.blinking = 0;
        this.isQuarterNoteMode = false;
        // Reselects the clip row because tone may have changed; Awake has already filled
        // audioListArr.
        acArr = audioListArr[tone];
        initViews();
        setUpView(tempo, numerator, denominator);
        initSettingUI();

        showMode(currentMode);

        GameObjectPanelExtend.setParent(gameObject, parent);
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Starts playback only while this component is active and enabled. A call with isPlay false
    /// leaves the current state unchanged.
    /// </summary>
    public void BITPlay(BITEvent bitEvent, int curTime, bool isPlay, float bitSpeed = 1f)
    {
        if (this.isActiveAndEnabled)
        {
            BITEvent_Play eventPlay = (BITEvent_Play)bitEvent.obj;

            float time = curTime - bitEvent.absoluteTime;

            if (isPlay)
            {
                play();
            }
        }
    }

    /// <summary>
    /// Stops whatever the event or pause source. stop does nothing when already stopped.
    /// </summary>
    public void BITPause(BITEvent? bitEvent, bool userPaused)
    {

        stop();

    }

    public void Move(BITEvent bitEvent, int curTime, bool isPlay)
    {

    }

    public void PlaybackData(BITEvent bitEvent, int curTime, bool isPlay)
    {


    }
   public void DoEvent(BITEvent bitEvent, int curTime)
    {

    }

    /// <summary>
    /// Host callbacks set by the register methods. onPlay calls playCallback and pauseCallback
    /// without a null check, so both must be registered before the play button is used.
    /// </summary>
    onResRemoveCallBack removeCallback;
    onPlayCallBack playCallback;
    onPauseCallBack pauseCallback;
    /// <summary>
    /// Notifies the host first, then hides, which also stops playback.
    /// </summary>
    public void onClose()
    {
        if (removeCallback != null)
        {
            removeCallback(this);
        }
        this.Hidden();
    }

    /// <summary>
    /// Reports the new state after toggling: it passes 1f and zeros when now playing, and 0f when
    /// now paused.
    /// </summary>
    private void onPlay()
    {
        switchPlayingStatus();
        if (isPlaying)
        {
            playCallback(this, 1f, 0, 0f, 0);
        }
        else
        {
            pauseCallback(this, 0f);
        }
    }

    public void onRemoveClick(GameObject obj)
    {
        this.onClose();
    }

    public void onPlayClick(GameObject obj)
    {
        this.onPlay();
    }
    // 节拍器不需要设置开始结束时间，当节拍器内需要前进，后退时，设置默认播放起止时间为全段。

    public void registerRemoveCallback(GameObject closeObj, onResRemoveCallBack callback)
    {
        // Anchors the close button at the top-left, parents it under this object and wires its
        // click to onClose.
        if (closeObj != null)
        {
            GameObjectPanelExtend.setAnchorsPoint(closeObj, new Vector2(0, 1));
            GameObjectPanelExtend.setParent(closeObj, gameObject);

            Button btnClose = closeObj.GetComponent<Button>();
            if (btnClose != null)
            {
                btnClose.onClick.AddListener(onClose);
            }
        }

        // Stored even when closeObj is null. registerOpreateCallback writes the same field, so the
        // later call wins.
        removeCallback = callback;
    }

   public void registerOpreateCallback(GameObject operateObj,ItemOperate itemOperate, onResRemoveCallBack callback, onRecognizeClickCallback callback1)
    {
        if (itemOperate != null)
        {
            // Attaches the shared operate bar and routes its remove and play buttons to onClose
            // and onPlay. operateObj is scaled only when itemOperate is given.
            itemOperate.addToItem(this.gameObject, ResourceType.ResourceType_Metronome, new Vector2(1f, 0), new Vector2(1f, 1f), new Vector2(0, 0));
            ClickListener.Get(itemOperate.removeObj).onClick = onRemoveClick;
            ClickListener.Get(itemOperate.playObj).onClick = onPlayClick;

            // 背景大小同比缩小了0.5。
            GameObjectPanelExtend.setScale(operateObj, 2f);
        }
        removeCallback = callback;
    }

    public void registerPlayCallback(onPlayCallBack callback)
    {
        playCallback = callback;
    }

    public void registerPauseCallback(onPauseCallBack callback)
    {
        pauseCallback = callback;
    }

    public void registerScrollCallback(onScrollCallBack callback)
    {

    }

    public void registerEndCallback(onEndCallBack callback)
    {

    }




    public bool isShowing()
    {
        return GameObjectPanelExtend.isVisible(gameObject);
    }


    public GameObject GetGameObject()
    {
        return this.gameObject;
    }

    public BITResource GetBITResource()
    {
        return _curBITResource;
    }


    /// <summary>
    /// Stops first, so isPlaying and the play/pause icons match the halted coroutines before the
    /// object goes inactive.
    /// </summary>
    public void Hidden()
    {
        this.stop();
        this.gameObject.SetActive(false);
    }

    #endregion


    private void showMode(MetronomeMode mode)
    {

        if (mode == currentMode)
        {
           
        }

        // Sets control visibility per mode and the root scale: 1 for the standalone layouts, 0.4
        // for the BIT layouts. Both BIT modes show coverObj, whose click only logs. The editor
        // keeps the play button; the player hides it, so only BITPlay and BITPause drive playback.
        switch (mode)
        {
            case MetronomeMode.Default:
                GameObjectPanelExtend.setVisible(playObj, true);
                GameObjectPanelExtend.setVisible(backObj, true);
                GameObjectPanelExtend.setVisible(settingBtnObj, true);

                GameObjectPanelExtend.setVisible(syncBtnObj, true);

                GameObjectPanelExtend.setVisible(titleObj, false);
                GameObjectPanelExtend.setVisible(coverObj, false);
                GameObjectPanelExtend.setScale(this.gameObject, 1f);
                break;
            case MetronomeMode.Alone:
                GameObjectPanelExtend.setVisible(playObj, true);
                GameObjectPanelExtend.setVisible(titleObj, true);
                GameObjectPanelExtend.setVisible(settingBtnObj, true);

                GameObjectPanelExtend.setVisible(syncBtnObj, true);

                GameObjectPanelExtend.setVisible(coverObj, false);
                GameObjectPanelExtend.setVisible(backObj, false);
                GameObjectPanelExtend.setScale(this.gameObject, 1f);
                break;

            case MetronomeMode.BITEditor:

                GameObjectPanelExtend.setVisible(playObj, true);
                GameObjectPanelExtend.setVisible(coverObj, true);
                GameObjectPanelExtend.setVisible(backObj, false);
                GameObjectPanelExtend.setVisible(titleObj, false);
                GameObjectPanelExtend.setVisible(syncBtnObj, false);

              
             
                GameObjectPanelExtend.setVisible(settingBtnObj, false);



                GameObjectPanelExtend.setScale(this.gameObject, 0.4f);
                break;
            case MetronomeMode.BITPlayer:

                GameObjectPanelExtend.setVisible(coverObj, true);
                GameObjectPanelExtend.setVisible(playObj, false);
                GameObjectPanelExtend.setVisible(backObj, false);
                GameObjectPanelExtend.setVisible(titleObj, false);
                GameObjectPanelExtend.setVisible(syncBtnObj, false);

      

                GameObjectPanelExtend.setVisible(settingBtnObj, false);


                GameObjectPanelExtend.setScale(this.gameObject, 0.4f);
                break;
            default:
                break;
        }
    }

    private void onFlashClick()
    {
        swtichFlashMode();
    }

    private void swtichFlashMode()
    {
        // The label is Chinese for on/off. The flag is read on every tick by playMetronomeUI.
        needOpenFlashLight = !needOpenFlashLight;
        flashModeText.text = needOpenFlashLight ? "开启" : "关闭";
    }





    private void onBmpClick()
    {
        setTempoMode(false);
    }

    private void onQNoteClick()
    {
        setTempoMode(true);
    }


    private void onDefaultBlinkingClick()
    {
        setBlinkingMode(0);
    }

    private void onMultiBlinkingClick()
    {
        setBlinkingMode(1);
    }


    /// <summary>
    /// onValueChanged sets and saves the mode before the two check flags and the label are
    /// refreshed from it.
    /// </summary>
    private void setTempoMode(bool bQnote)
    {
        onValueChanged(bQnote);

        GameObjectPanelExtend.setVisible(bmpFlagObj, !isQuarterNoteMode);
        GameObjectPanelExtend.setVisible(qNoteFlagObj, isQuarterNoteMode);
        tempoModeText.text = isQuarterNoteMode ? "每分钟四分音符数" : "每分钟节拍数";
    }

    /// <summary>
    /// Takes effect at the next highlight, because playMetronomeUI passes blinking on every beat.
    /// </summary>
    private void setBlinkingMode(int mode)
    {
        this.blinking = mode;
        GameObjectPanelExtend.setVisible(defaultBlinkingFlagObj, blinking == 0);
        GameObjectPanelExtend.setVisible(mutilBlinkingFlagObj, blinking == 1);
        if (blinking == 0)
        {
            blinkingModeText.text = "默认方式";
        }
        else
        {
            blinkingModeText.text = "复合方式";
        }

        saveCfg();
    }

    /// <summary>
    /// Brings the settings panel in line with the current fields and binds its buttons. ToneItem
    /// children are labeled Tone1..Tone17 by position, not with nameArr, and only the flag for tone
    /// is shown.
    /// </summary>
    private void initSettingUI()
    {
        string name = string.Empty;
        string txt = string.Empty;
        GameObject item = null;
        GameObject textObj = null;
        GameObject flag = null;
        toneModeText.text = "Tone" + (tone + 1);
        GameObjectPanelExtend.setVisible(bmpFlagObj, !isQuarterNoteMode);
        GameObjectPanelExtend.setVisible(qNoteFlagObj, isQuarterNoteMode);
        GameObjectPanelExtend.setVisible(defaultBlinkingFlagObj, blinking == 0);
        GameObjectPanelExtend.setVisible(mutilBlinkingFlagObj, blinking == 1);

        ClickListener.Get(bmpObj).onClickAction = onBmpClick;
        ClickListener.Get(qNoteObj).onClickAction = onQNoteClick;
        ClickListener.Get(flashLigthObj).onClickAction = onFlashClick;
        ClickListener.Get(settingPlayObj).onClickAction = switchPlayingStatus;
        ClickListener.Get(defaultBlinkingObj).onClickAction = onDefaultBlinkingClick;
        ClickListener.Get(mutilBlinkingObj).onClickAction = onMultiBlinkingClick;
        flashModeText.text = needOpenFlashLight ? "开启" : "关闭";
        blinkingModeText.text = blinking == 0 ? "默认方式" : "复合方式";
        tempoModeText.text = isQuarterNoteMode ? "每分钟四分音符数" : "每分钟节拍数(BPM)";



        for (int i = 0; i < nameArr.Length; i++)
        {
            name = "ToneItem (" + i + ")";
            txt = nameArr[i];
            item = GameObjectPanelExtend.getChildByName(toneContentObj, name);
            ClickListener.Get(item).onClick = this.onToneItemClick;
            flag = GameObjectPanelExtend.getChildByName(item, "ToneFlag");
            textObj = GameObjectPanelExtend.getChildByName(item, "Text");
            GameObjectPanelExtend.setText(textObj, "Tone" + (i + 1));
            GameObjectPanelExtend.setVisible(flag, i == tone);
            // flagList follows ToneItem order, so onToneItemClick can index it with the parsed
            // tone.
            flagList.Add(flag);
        }
    }

    private void onToneItemClick(GameObject obj)
    {
        int index = 0;
        string sound = string.Empty;
        string gName = obj.name;
        // Recovers the index from the child name, for example "ToneItem (6)" gives 6; names that
        // do not parse are ignored.
        string gIndex = gName.Replace("ToneItem (", string.Empty).Replace(")", string.Empty);
        if (int.TryParse(gIndex, out index))
        {
            sound = nameArr[index];
            toneModeText.text = "Tone" + (index + 1);
            for (int i = 0; i < flagList.Count; i++)
            {
                GameObjectPanelExtend.setVisible(flagList[i], i == index);
            }
            onToneChanged(index);
        }

    }

    private void Awake()
    {
        ScreenResolution.SetAppropriateResolution();
        // currentMode still holds Default here, so the saved prefs are loaded; Show later
        // overwrites them from the resource data.
        if(currentMode == MetronomeMode.Alone || currentMode == MetronomeMode.Default)
        {
            initCfg();
        }
		
        // Must follow initCfg, because it selects acArr from the loaded tone.
        initAudioRes();
        syncSpArr = new Sprite[5][];
        syncSpArr[0] = syncSpArr0;
        syncSpArr[1] = syncSpArr1;
        syncSpArr[2] = syncSpArr2;
        syncSpArr[3] = syncSpArr3;
        syncSpArr[4] = syncSpArr4;

        // While logged out, a click on the mask opens LoginPanel under this object's parent; once
        // logged in, a click hides the mask.
        ClickListener.Get(checkLoginMask).onClick = (obj) =>
        {
            if (Singleton<UserHelper>.Instance.isLogin == false)
            {
                Singleton<PanelManager>.Instance.ShowPanel("LoginPanel", transform.parent);
            }
            else
            {
                checkLoginMask.SetActive(false);
            }

        };

        if (Singleton<UserHelper>.Instance.isLogin)
        {
            checkLoginMask.SetActive(false);
        }
    }

    private void setSyncView(int d, int selected = 0)
    {
        int len = 0;
        Sprite sp = null;
        // Picks the sprite row by log2 of the denominator: 4 gives row 2, and 16 gives row 4 and
        // hides the fourth item. 32 gives 5, which has no row, so the subdivision button is
        // hidden.
        int index = (int)Mathf.Log(d, 2);
        GameObjectPanelExtend.setVisible(syncItemList[3], index != 4);
        if (index < 0 || (syncSpArr == null || index >= syncSpArr.Length))
        {
            GameObjectPanelExtend.setVisible(syncBtnObj, false);
            return;
        }
        else
        {
            GameObjectPanelExtend.setVisible(syncBtnObj, true);
        }

        Sprite[] arr = this.syncSpArr[index];
        len = arr.Length;
        // A row may hold at most four sprites, since syncIconList has four entries. selected is
        // drawn at full opacity and its sprite is copied to the main icon.
        for (int i = 0; i < len; i++)
        {
            sp = arr[i];
            GameObjectPanelExtend.setSpriteWithoutChangeSize(syncIconList[i].gameObject, sp);

            if (i == selected)
            {
                GameObjectPanelExtend.setOpacity(syncItemList[i], 1f);
                GameObjectPanelExtend.setSpriteWithoutChangeSize(syncIcon.gameObject, sp);
            }
            else
            {
                GameObjectPanelExtend.setOpacity(syncItemList[i], 0.64f);
            }

        }
    }

    private void onSyncClick()
    {
        // Denominators above 16 never open the list, which matches setSyncView hiding the button
        // at 32.
        if (this.denominator > MAX_NUM)
        {
            return;
        }
        // Toggles the subdivision list and hides the play button while the list is open.
        bool isVisible = GameObjectPanelExtend.isVisible(syncListObj);
        GameObjectPanelExtend.setVisible(syncListObj, !isVisible);
        GameObjectPanelExtend.setVisible(playObj, isVisible);

    }

    private void onSyncItemClick(GameObject obj)
    {
        int index = 0;
        Sprite sp = null;
        string gName = obj.name;
        // "SyncItem2" gives mode 2, and a name that fails to parse gives 0, since TryParse zeroes
        // its out value. Only modes 0 to 3 are reachable here.
        string gIndex = gName.Replace("SyncItem", string.Empty);
        int.TryParse(gIndex, out index);
        syncopationMode = index;

        for (int i = 0; i < 4; i++)
        {

            if (i == index)
            {
                sp = syncIconList[i].sprite;
                GameObjectPanelExtend.setOpacity(syncItemList[i], 1f);
            }
            else
            {
                GameObjectPanelExtend.setOpacity(syncItemList[i], 0.64f);
            }
        }

        GameObjectPanelExtend.setSpriteWithoutChangeSize(syncIcon.gameObject, sp);
        GameObjectPanelExtend.setVisible(syncListObj, false);
        GameObjectPanelExtend.setVisible(playObj, true);

        // Restarting applies the new subdivision from the next tick, instead of after the current
        // bar, because the coroutines rebuild their rule array only once per bar.
        if (isPlaying)
        {
            restartPlay();
        }
    }

    private void Start()
    {
        // Rebuilds the views from whatever settings Awake or Show left in the fields.
        initViews();
        setUpView(tempo, numerator, denominator);
        initSettingUI();

    }

    /// <summary>
    /// Loads clips such as Audios/Metronome/Africa1..Africa3 into each row. A new array per name
    /// keeps the rows separate even though acArr is reused inside the loop; at the end acArr points
    /// at the current tone's row.
    /// </summary>
    private void initAudioRes()
    {
        int i = 0;
        audioListArr = new AudioClip[nameArr.Length][];
        foreach (string name in nameArr)
        {
            acArr = new AudioClip[3];
            for (int j = 1; j < 4; j++)
            {
                string str = "Audios/Metronome/" + name + j;
                acArr[j - 1] = (AudioClip)Resources.Load(str, typeof(AudioClip));
            }
            audioListArr[i] = acArr;
            i++;
        }
        acArr = audioListArr[tone];
        Debug.Log(audioListArr.Length);
    }

    private void initCfg()
    {
        // Reads the keys that saveCfg writes. The defaults match the field initializers: tone 5,
        // 90 BPM, 4/4, default blinking, quarter-note mode off.
        this.tone = PlayerPrefs.GetInt("last_tone", 5);
        this.tempo = PlayerPrefs.GetInt("last_tempo", 90);
        this.numerator = PlayerPrefs.GetInt("last_numerator", 4);
        this.denominator = PlayerPrefs.GetInt("last_denominator", 4);
        this.blinking = PlayerPrefs.GetInt("blinking_mode", 0);
        this.isQuarterNoteMode = PlayerPrefs.GetInt("base_quarternote", 0) == 1;

    }

    private void initViews()
    {
        // Clears and refills the view lists from named children, then binds every control. Child
        // names must match exactly, because the click handlers parse indexes back out of them.
        int len = presetTsArr.Length;
        int syncLen = 4;
        string name = string.Empty;
        string txt = string.Empty;
        GameObject item = null;
        GameObject content = null;
        TempoItem tItem = null;
        Image im = null;
        itemList.Clear();
        presetObjList.Clear();
        syncItemList.Clear();
        syncIconList.Clear();
       
        content = GameObjectPanelExtend.getChildByName(syncListObj, "Content");

        for (int i = 0; i < syncLen; i++)
        {
            name = "SyncItem" + i;
            item = GameObjectPanelExtend.getChildByName(content, name);
            im = GameObjectPanelExtend.getChildByName(item, "Image").GetComponent<Image>();
            syncItemList.Add(item);
            syncIconList.Add(im);
            ClickListener.Get(item).onClick = onSyncItemClick;
        }
        // Called only after the four sync items are listed, because setSyncView indexes
        // syncItemList.
        setSyncView(denominator, 0);

        len = presetTsArr.Length;
        for (int i = 0; i < MAX_NUM; i++)
        {
            name = "TempoItem (" + i + ")";
            item = GameObjectPanelExtend.getChildByName(contentObj, name);
            // Each of the sixteen beat children gets a TempoItem, which is initialized with its
            // own object.
            item.AddComponent<TempoItem>();
            tItem = item.GetComponent<TempoItem>();
            tItem.init(item);
            itemList.Add(tItem);
            ClickListener.Get(item).onClick = onItemClick;
        }

        for (int i = 0; i < len; i++)
        {
            name = "PresetText (" + i + ")";
            txt = presetTsArr[i];
            item = GameObjectPanelExtend.getChildByName(presetTsContentObj, name);
            GameObjectPanelExtend.setText(GameObjectPanelExtend.getChildByName(item, "Text"), txt);
            // The preset that matches the current signature is drawn at 0.96 opacity and the
            // others at 0.64.
            if (txt.Equals(numerator + "/" + denominator))
            {
                GameObjectPanelExtend.setOpacity(item, 0.96f);
            }
            else
            {
                GameObjectPanelExtend.setOpacity(item, 0.64f);
            }
            presetObjList.Add(item);
            ClickListener.Get(item).onClick = onPresetTsItemClick;
        }

        ClickListener.Get(tempoSubObj).onClickAction = subTempo;
        ClickListener.Get(tempoAddObj).onClickAction = addTempo;

        ClickListener.Get(leftSubObj).onClickAction = subNum;
        ClickListener.Get(leftAddObj).onClickAction = addNum;
        ClickListener.Get(rightSubObj).onClickAction = subDen;
        ClickListener.Get(rightAddObj).onClickAction = addDen;

        ClickListener.Get(eggObj).onClickAction = testBtnClick;
        ClickListener.Get(coverObj).onClickAction = onCoverClick;

        ClickListener.Get(settingBtnObj).onClickAction = onSettingClick;
        ClickListener.Get(backObj).onClickAction = onBackClick;
        ClickListener.Get(settingBackObj).onClickAction = onSettingBackClick;

        ClickListener.Get(backgroudImg.gameObject).onClickAction = hidenPresetTs;

        ClickListener.Get(playObj).onClickAction = switchPlayingStatus;
        // Clicking the signature field opens the preset list.
        ClickListener.Get(tsInput.gameObject).onClickAction = showPresetTs;
        ClickListener.Get(syncBtnObj).onClickAction = this.onSyncClick;
        tempoInput.onEndEdit.AddListener(onTempoInputEnd);

        syncInput.onEndEdit.AddListener(onSyncInputEnd);

        cbQnote.setValueChangedCallback(this.onValueChanged);
        dropDown.onValueChanged.AddListener(this.onToneChanged);
        layoutGroup = this.contentObj.GetComponent<GridLayoutGroup>();
    }


    private void setUpView(int tempo, int num, int den)
    {
        int len = 0;
        float ratio = 1;
        float spacingX = 88f;
        float sizeX1 = 180;
        float sizeX2 = 300;
        float tsWidth = 984f;
        float screenWidth = UtilTools.width;
        
        TempoItem item = null;
        // Rebuilds the accents from the numerator, replacing any per-beat edits made through
        // onItemClick.
        tempoRuleArr = getTempoRule(num);
        len = tempoRuleArr.Length;
        // When the value differs, setting Dropdown.value raises onValueChanged, which runs
        // onToneChanged and saves prefs.
        dropDown.value = tone;
        tempoInput.text = tempo + string.Empty;
        tsInput.text = num + "/" + den;
        cbQnote.setSelected(isQuarterNoteMode);
        // More than four beats shrink cells by 4/num and spread 264 px of gaps, so the row stays
        // 720 + 264 = 984 wide. For example, 8 beats give 90-wide cells and gaps of about 37.7.
        if (num > 4)
        {
            ratio = 4f / num;
            sizeX1 *= ratio;
            spacingX = 3 * spacingX / (num - 1);
        }
        else
        {
            // Up to four beats keep 180-wide cells and share the rest of 984 as gaps; for example,
            // 3 beats give (984 - 540) / 2 = 222. A single beat keeps the default 88.
            ratio = 1;
            if (num > 1)
              spacingX = (tsWidth - sizeX1 * num) / (num - 1);
        }

        // getTempoRule returns numerator entries and itemList holds sixteen, so numerators from 1
        // to 16 stay in range.
        for (int i = 0; i < len; i++)
        {
            item = itemList[i];
            item.showInit(ratio, (TempoMode)tempoRuleArr[i]);
        }
        for (int i = len; i < itemList.Count; i++)
        {
            itemList[i].hidden();
        }
        layoutGroup.cellSize = new Vector2(sizeX1, sizeX2);
        layoutGroup.spacing = new Vector2(spacingX, 0);
        // A column count equal to the beat count keeps all beats on one row.
        layoutGroup.constraintCount = num;
    }

    private void saveCfg()
    {
        // Writes each saved setting. Handlers that change tone, tempo, signature, blinking or
        // quarter-note mode call this afterward.
        PlayerPrefs.SetInt("last_tone", tone);
        PlayerPrefs.SetInt("last_tempo", tempo);
        PlayerPrefs.SetInt("last_numerator", numerator);
        PlayerPrefs.SetInt("last_denominator", denominator);
        PlayerPrefs.SetInt("blinking_mode", blinking);

        PlayerPrefs.SetInt("base_quarternote", isQuarterNoteMode ? 1 : 0);
    }

    private int calcRule(int rule, int sync)
    {
        // Rules above 1 keep their value with marker 2, drop to 1 with marker 1 and to 0 with
        // marker 0. Rule 1 goes to 0 only with marker 0, and rules below 1 pass through. For
        // example, calcRule(3, 1) gives 1 and calcRule(1, 2) gives 1.
        int newRule = rule;
        if (rule > 1)
        {
            if (sync > 1)
            {
                newRule = rule;
            }
            else if (sync == 0)
            {
                newRule = 0;
            }
            else
            {
                newRule = 1;
            }
        }
        else if (rule == 1)
        {
            if (sync == 0)
            {
                newRule = 0;
            }
            else
            {
                newRule = rule;
            }
        }
        else
        {
            newRule = rule;
        }
        return newRule;
    }

    private int[] getSyncopationRule(int[] ruleArr, int mode, ref int size)
    {
        int[] resultArr = null;
        int[] finalResultArr = ruleArr;
        int ruleLen = 0;
        int newRule = 0;
        // size is set to 1 before the checks, so the fallback returns the input unchanged as one
        // tick per beat.
        size = 1;
        if (mode < 0 || mode >= syncopationArr.Length || ruleArr == null)
        {
            return ruleArr;
        }
        resultArr = syncopationArr[mode];
        size = resultArr.Length;
        ruleLen = ruleArr.Length;
        // Expands each beat into size ticks, with tick j of beat i at i * size + j. For example,
        // rules {3,1,2,1} with mode 4 {0,1} give {0,1,0,1,0,1,0,1}, which plays offbeats only.
        finalResultArr = new int[ruleLen * size];
        for (int i = 0; i < ruleLen; i++)
        {
            int rule = ruleArr[i];
            for (int j = 0; j < size; j++)
            {
                newRule = calcRule(rule, resultArr[j]);
                finalResultArr[i * size + j] = newRule;
            }
        }

        return finalResultArr;
    }

    IEnumerator playMetronome()
    {
        float period = 1f;
        int index = 0;
        float scale = 1f;
        AudioClip ac = null;


        while (true)
        {
            int size = 1;
            // Rules are rebuilt once per bar, so changes to syncopationMode or tempoRuleArr land
            // at the next bar unless restartPlay runs.
            int[] newRuleArr = this.getSyncopationRule(this.tempoRuleArr, syncopationMode, ref size);
            int len = newRuleArr.Length;
            for (int i = 0; i < len; i++)
            {
                index = newRuleArr[i] - 1;
                // tempo and acArr are read on every tick, so tempo and tone changes apply from the
                // next tick without a restart.
                period = 60.0f / tempo;
                if (index >= 0)
                {
                    ac = acArr[index];
                    // Stopping first cuts off a clip that is still ringing, so the single
                    // AudioSource always starts the new tick from the beginning.
                    audiosource.Stop();
                    audiosource.clip = ac;
                    audiosource.Play();
                }

                if (isQuarterNoteMode)
                {
                    scale = 4f / denominator;
                }
                else
                {
                    scale = 1f;
                }
                // scale的形式需要根据之前程序里判断播放bpm值来设置，否者 速度值和动画效果将会错乱。
                yield return new WaitForSeconds(period * scale / (size * 1f));
            }
        }
    }

    IEnumerator playMetronomeUI()
    {
        float period = 1f;
        int index = 0;
        float scale = 1f;

        TempoItem item = null;

        while (true)
        {
            int size = 1;
            // Uses the same timing as playMetronome, step for step, so the highlight and flash
            // stay in step with the audio. This depends on both coroutines starting together, as
            // startPlay does.
            int[] newRuleArr = this.getSyncopationRule(this.tempoRuleArr, syncopationMode, ref size);

            int len = newRuleArr.Length;
            for (int i = 0; i < len; i++)
            {
                index = newRuleArr[i] - 1;
                period = 60.0f / tempo;
                if (index >= 0)
                {
                }

                if (isQuarterNoteMode)
                {
                    scale = 4f / denominator;
                }
                else
                {
                    scale = 1f;
                }
                if (needOpenFlashLight)
                {
                    // Each tick starts its own flash coroutine, sized to that tick.
                    StartCoroutine(flash(period * scale / (size * 1f)));
                }

                // Highlights change only on the first tick of each beat, and i / size is the beat
                // number. For example, with size 2 and i = 4, beat 2 lights for a full beat; len /
                // size equals the numerator.
                if (i % size == 0)
                {
                    for (int j = 0; j < len / size; j++)
                    {
                        item = itemList[j];
                        item.showHighLight(j == i / size, period * scale, blinking);
                    }
                }

                // scale的形式需要根据之前程序里判断播放bpm值来设置，否者 速度值和动画效果将会错乱。
                yield return new WaitForSeconds(period * scale / (size * 1f));

            }
        }
    }

    IEnumerator flash(float period)
    {
        // Keeps the light on for half the given tick, then turns it off.
        float p = period / 2f;
        UtilTools.startFlash();
        yield return new WaitForSeconds(p);
        UtilTools.stopFlash();
        yield return 0;
    }

    public int[] getTempoRule(int numerator)
    {
        int[] resultArr = null;
        List<int> list = new List<int>();
        // Builds one accent per beat: 3 on beat one, 2 at each later group start, 1 elsewhere. For
        // 1 to 16 it returns exactly numerator entries, and 0 gives an empty array. Multiples of
        // three group in threes (6 gives 3,1,1,2,1,1), and other even numbers split into two
        // halves (8 gives 3,1,1,1,2,1,1,1).
        if (numerator % 3 == 0)
        {
            for (int i = 1; i <= numerator; i++)
            {
                if (i % 3 == 1)
                {
                    if (i == 1)
                    {
                        list.Add(3);
                    }
                    else
                    {
                        list.Add(2);
                    }
                }
                else
                {
                    list.Add(1);
                }
            }
        }
        else if (numerator % 2 == 0)
        {
            int m = numerator / 2;
            if (numerator == 2)
            {
                list.Add(3);
                list.Add(1);
            }
            else
            {
                for (int i = 1; i <= numerator; i++)
                {
                    if (i % m == 1)
                    {
                        if (i == 1)
                        {
                            list.Add(3);
                        }
                        else
                        {
                            list.Add(2);
                        }
                    }
                    else
                    {
                        list.Add(1);
                    }
                }
            }

        }
        else if ((numerator - 2) % 3 == 0)
        {
            // Groups of three over the first numerator - 2 beats, then a closing pair. This covers
            // 5 and 11; 5 gives 3,1,1,2,1.
            for (int i = 1; i <= (numerator - 2); i++)
            {
                if (i % 3 == 1)
                {
                    if (i == 1)
                    {
                        list.Add(3);
                    }
                    else
                    {
                        list.Add(2);
                    }
                }
                else
                {
                    list.Add(1);
                }
            }
            list.Add(2);
            list.Add(1);
        }

        else if ((numerator - 3) % 2 == 0)
        {
            if (numerator == 1)
            {
                list.Add(3);
            }
            else
            {
                // Pairs over the first numerator - 3 beats, then a closing group of three. This
                // covers 7 and 13; 7 gives 3,1,2,1,2,1,1.
                for (int i = 1; i <= (numerator - 3); i++)
                {
                    if (i % 2 == 1)
                    {
                        if (i == 1)
                        {
                            list.Add(3);
                        }
                        else
                        {
                            list.Add(2);
                        }
                    }
                    else
                    {
                        list.Add(1);
                    }
                }
                list.Add(2);
                list.Add(1);
                list.Add(1);
            }
        }
        resultArr = list.ToArray();
        return resultArr;
    }

    public void play()
    {
        // play and stop toggle only when needed, so repeated calls from BITPlay, BITPause or
        // Hidden change nothing.
        if (isPlaying == false)
        {
            switchPlayingStatus();
        }
    }

    public void stop()
    {
        if (isPlaying == true)
        {
            switchPlayingStatus();
        }
    }

    public void switchPlayingStatus()
    {
        // Shows the new state on both the main and the settings play/pause icons before the
        // coroutines start or stop.
        this.isPlaying = !isPlaying;
        GameObjectPanelExtend.setVisible(playImgObj, !isPlaying);
        GameObjectPanelExtend.setVisible(pauseImgObj, isPlaying);

        GameObjectPanelExtend.setVisible(settingplayImgObj, !isPlaying);
        GameObjectPanelExtend.setVisible(settingpauseImgObj, isPlaying);
        if (isPlaying)
        {
            startPlay();
        }
        else
        {
            stopPlay();
        }
    }



    private void onSyncInputEnd(string str)
    {
        int sync = this.syncopationMode;
        if (string.IsNullOrEmpty(str) == false)
        {
            // Text that does not parse leaves sync at 0, because TryParse zeroes its out value, so
            // it selects mode 0. Negative values are ignored, and values past the last mode play
            // plain beats through the fallback in getSyncopationRule.
            int.TryParse(str, out sync);
            if (sync >= 0)
            {
                syncopationMode = sync;
                if (isPlaying)
                {
                    restartPlay();
                }

            }
            Debug.LogError("Sync________________" + sync);
        }
    }

    private void startPlay()
    {
        // Started by name so that stopPlay can end them with StopCoroutine(string), which only
        // affects coroutines started with a string.
        StartCoroutine("playMetronome");
        StartCoroutine("playMetronomeUI");
    }

    private void stopPlay()
    {
        StopCoroutine("playMetronome");
        StopCoroutine("playMetronomeUI");
    }
    private void restartPlay()
    {
        // Both coroutines begin again from beat one of a fresh bar with the current rules.
        this.stopPlay();
        this.startPlay();
    }

    private void onTempoInputEnd(string str)
    {
        int newTempo = tempo;
        // Accepts only integers from 20 to 360. Anything else, such as "400" or "abc", leaves
        // tempo unchanged, and the field is rewritten with the kept value.
        if (string.IsNullOrEmpty(str) == false && int.TryParse(str, out newTempo) && newTempo <= MAX_TEMPO && newTempo >= MIN_TEMPO)
        {
            tempo = newTempo;
        }
        tempoInput.text = string.Empty + tempo;
        saveCfg();
    }

    private void onTsInputEnd(string str)
    {
        int num = numerator;
        int den = denominator;
        string[] splits = null;
        if (string.IsNullOrEmpty(str) == false)
        {
            // Expects "n/d"; "6/8" gives 6 and 8. Both parts must be in range and den must pass
            // UtilTools.checkDen; otherwise nothing changes and setUpView redraws the old
            // signature.
            splits = str.Split('/');
            if (splits != null && splits.Length == 2 && int.TryParse(splits[0], out num) && int.TryParse(splits[1], out den) && 
                num >= MIN_NUM && num <= MAX_NUM && den >= MIN_DEN && den <= MAX_DEN && UtilTools.checkDen(den))
            {
                // A new denominator needs no restart, since the coroutines read it on every tick;
                // only a numerator change alters the bar length.
                denominator = den;
                setSyncView(denominator, 0);
                if (num != numerator)
                {
                    numerator = num;
                    if (isPlaying)
                    {
                        restartPlay();
                    }
                }
            }
        }
        setUpView(tempo, numerator, denominator);
        saveCfg();
    }

    private void subTempo()
    {
        // Steps by one within 20..360. Playback picks the new tempo up on the next tick.
        if (tempo > MIN_TEMPO)
        {
            tempo--;
        }
        tempoInput.text = string.Empty + tempo;
        saveCfg();
    }

    private void addTempo()
    {
        if (tempo < MAX_TEMPO)
        {
            tempo++;
        }
        tempoInput.text = string.Empty + tempo;
        saveCfg();
    }

    private void subNum()
    {

        // Restarts while playing, because the bar length changes and the coroutines rebuild rules
        // only at the start of a bar.
        if (numerator > MIN_NUM)
        {
            numerator--;
        }
        setUpView(tempo, numerator, denominator);
        if (isPlaying)
        {
            restartPlay();
        }
        saveCfg();
    }

    private void addNum()
    {
        // Same as subNum in the other direction, capped at 16.
        if (numerator < MAX_NUM)
        {
            numerator++;
        }
        setUpView(tempo, numerator, denominator);
        if (isPlaying)
        {
            restartPlay();
        }
        saveCfg();
    }

    private void addDen()
    {
        // Doubles up to 32, so 16 becomes 32 and 32 stays. The sync view is redrawn because each
        // denominator has its own sprite row.
        if (denominator < MAX_DEN)
        {
            denominator = denominator * 2;
        }
        setSyncView(denominator, 0);
        setUpView(tempo, numerator, denominator);
        saveCfg();
    }

    private void subDen()
    {
        // Halves with integer division, down to 1. No restart is needed, since the denominator
        // only changes tick length.
        if (denominator > MIN_DEN)
        {
            denominator = denominator / 2;
        }
        setSyncView(denominator, 0);
        setUpView(tempo, numerator, denominator);
        saveCfg();
    }



    private bool checkTempo(int tempo, int denominator, bool isQuarterNoteMode, int syncMode)
    {
        bool ret = true;
        int t = 1;
        float scale = 1;
        int maxTempo = tempo;
        if (isQuarterNoteMode)
        {
            scale = 4f / denominator;
        }
        if (syncMode >= 0 && syncopationArr != null && syncMode < syncopationArr.Length && syncopationArr[syncMode] != null)
        {
            t = syncopationArr[syncMode].Length;
        }
        scale = scale * t;
        maxTempo = (int)(tempo * scale);
        return ret;
    }



    public void backClick()
    {
        // Calls resetRealRatio, the counterpart of the SetAppropriateResolution call in Awake,
        // then returns to the previous scene.
        ScreenResolution.resetRealRatio();
        AISceneManager.Instance.BackScene();
    }

    private void onCoverClick()
    {
        Debug.Log("当前模式不可以更改设置............");
    }

    private void testBtnClick()
    {
        bool isVisible = GameObjectPanelExtend.isVisible(cbQnote.gameObject);
        bool isVisible2 = GameObjectPanelExtend.isVisible(syncInput.gameObject);
        bool isVisible3 = GameObjectPanelExtend.isVisible(syncBtnObj);
        // Toggles the subdivision button and the raw syncInput field; syncInput is the only path
        // to modes 4 and 5.
        GameObjectPanelExtend.setVisible(syncBtnObj, !isVisible3);
        GameObjectPanelExtend.setVisible(syncInput.gameObject, !isVisible2);

    }
    private void onSettingBackClick()
    {
        GameObjectPanelExtend.setVisible(settingObj, false);
    }


    private void onSettingClick()
    {
        GameObjectPanelExtend.setVisible(settingObj, true);
    }

    private void onBackClick()
    {
        GameObjectPanelExtend.setVisible(settingObj, false);
    }

    private void hidenPresetTs()
    {
        // A background click closes both the preset and subdivision overlays and restores the main
        // controls.
        GameObjectPanelExtend.setVisible(playObj, true);
        GameObjectPanelExtend.setVisible(syncListObj, false);
        GameObjectPanelExtend.setVisible(tsContainerObj, true);
        GameObjectPanelExtend.setVisible(tpContainerObj, true);
        GameObjectPanelExtend.setVisible(tsPresetObj, false);
    }

    private void showPresetTs()
    {
        GameObjectPanelExtend.setVisible(playObj, false);
        GameObjectPanelExtend.setVisible(tsContainerObj, false);
        GameObjectPanelExtend.setVisible(tpContainerObj, false);
        GameObjectPanelExtend.setVisible(tsPresetObj, true);
        // Snaps the preset panel to Y 0, then tweens its world Y to 280 over 0.48 s with DOTween.
        GameObjectPanelExtend.setPositionY(tsPresetObj, 0f);
        tsPresetObj.transform.DOMoveY(280, 0.48f);
    }

    private void onPresetTsItemClick(GameObject obj)
    {
        int index = 0;
        string numStr = string.Empty;
        GameObject tmp = null;
        string gName = obj.name;
        string gIndex = gName.Replace("PresetText (", string.Empty).Replace(")", string.Empty);

        GameObjectPanelExtend.setVisible(tsContainerObj, true);
        GameObjectPanelExtend.setVisible(tpContainerObj, true);
        GameObjectPanelExtend.setVisible(tsPresetObj, false);
        GameObjectPanelExtend.setVisible(playObj, true);
        GameObjectPanelExtend.setOpacity(this.gameObject, 0.96f);
        // The preset goes through onTsInputEnd, and the highlight is then recomputed from the
        // resulting signature, so a rejected preset leaves the previous one highlighted.
        if (int.TryParse(gIndex, out index))
        {
            numStr = presetTsArr[index];
            onTsInputEnd(numStr);
            for (int i = 0; i < presetTsArr.Length; i++)
            {
                numStr = presetTsArr[i];
                tmp = presetObjList[i];
                if (numStr.Equals(numerator + "/" + denominator))
                {
                    GameObjectPanelExtend.setOpacity(tmp, 0.96f);
                }
                else
                {
                    GameObjectPanelExtend.setOpacity(tmp, 0.64f);
                }
            }
        }
    }

    private void onItemClick(GameObject obj)
    {
        int index = 0;
        int newRule = -1;
        TempoItem tItem = null;

        string gName = obj.name;
        string gIndex = gName.Replace("TempoItem (", string.Empty).Replace(")", string.Empty);
        if (int.TryParse(gIndex, out index))
        {
            tItem = itemList[index];
            // Cycles the tapped beat's accent through TempoItem.switchMode and stores it. The
            // coroutines use it from the next bar, and it lasts until setUpView rebuilds
            // tempoRuleArr.
            newRule = (int)tItem.switchMode();
            tempoRuleArr[index] = newRule;
        }

    }

    // 选择tone的回调
    private void onToneChanged(int value)
    {
        // value must be in 0..16. Playback uses the new clips from the next tick.
        tone = value;
        acArr = audioListArr[value];
        saveCfg();
    }

    // 勾选 等时四分音符状态的回调
    private void onValueChanged(bool value)
    {
        // Read on every tick, so the new beat length applies from the next tick.
        this.isQuarterNoteMode = value;
        saveCfg();
    }

    void Update()
    {

    }
    void OnDestroy()
    {
        UtilTools.releaseAndroidCamera();

    }

}
