/*
 * Drives the Bluetooth guitar pairing panel. On start it wires the button handlers, subscribes to
 * BLEHelper scan, connect and battery events, starts looping ring animations, and picks a view
 * from the helper's state. Each discovered device becomes a GuitarItemData entry, which
 * RefreshGuitarItem turns into a clickable list item. Clicking an item marks it connecting and
 * asks BLEHelper to connect; the connected event marks it connected and reruns InitView two
 * seconds later to show the connected view. Closing unsubscribes every handler and stops scanning,
 * while rescanning disconnects, empties the list and restarts through InitView.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using DG.Tweening;

public class BluePanel : MonoBehaviour
{
    public static BluePanel _instance;
    public Button findBtn;
    public Button closeBtn;
    public Button buyBtn;
    public Button helpBtn;
    public Button commonCloseBtn;
    public Button contineBtn;
    public Button noTipBtn;
    public Button disconnectBtn;  //断开连接
    public Button reSearchBtn;  //重新扫描
    public GameObject firstGo; //初次引导
    public GameObject findGo;  //等待扫描
    public GameObject connectGo; //可以连接
    public GameObject notfindGo; //扫描不到
    public GameObject commonGo; //通用元素

    public GameObject succeedGo;
    public GameObject ConnectedGo;
    public Transform quan1, quan2, quan3;
    public Transform blueTrans;
    public Image batteryMaskImage;

    /// <summary>
    /// True while the waiting-for-scan view is showing, so that only the first discovered device
    /// switches the panel to the device list.
    /// </summary>
    private bool isFindView;

    /// <summary>
    /// Set by OnGuitarItemClick and read by OnDeviceConnected, so a connection must be started from
    /// a list item before the connected event arrives.
    /// </summary>
    private BlueGuitarItem curConnectItem;

    /// <summary>
    /// Item views and their data run in parallel: index i of guitarItemList shows index i of
    /// guitarDataList.
    /// </summary>
    List<BlueGuitarItem> guitarItemList = new List<BlueGuitarItem>();
    List<GuitarItemData> guitarDataList = new List<GuitarItemData>();


    void Start()
    {
        _instance = this;
        EventTriggerListener.Get(closeBtn.gameObject).onClick = closePanel;
        EventTriggerListener.Get(commonCloseBtn.gameObject).onClick = closePanel;
        EventTriggerListener.Get(buyBtn.gameObject).onClick = BuyGuitar;
        EventTriggerListener.Get(helpBtn.gameObject).onClick = Clickhelp;
        EventTriggerListener.Get(contineBtn.gameObject).onClick = ClickcontineBtn;
        EventTriggerListener.Get(disconnectBtn.gameObject).onClick = onDisconnectClick;
        EventTriggerListener.Get(reSearchBtn.gameObject).onClick = onReScanClick;

        //扫描事件
        BLEHelper.instance.onInitialize += OnBLEInitialize;
        BLEHelper.instance.onDeviceDiscoved += OnDeviceDiscoved;
        BLEHelper.instance.onDeviceConnected += OnDeviceConnected;

        BLEHelper.instance.onBatteryLevelUpdate += OnBatteryLevelUpdate;
        




        //动画设置
        float ScaleTime = 1.5f;


        // Each ring grows to 2.4 times its size and fades out over 1.5 s, looping forever. DOTween
        // applies the delays of 1.0 s, 0.5 s and 0 s only before the first loop, so the three
        // rings stay a third of a cycle apart.
        quan1.DOScale(new Vector3(2.4f, 2.4f), ScaleTime).SetEase(Ease.Linear).SetLoops(-1).SetDelay((ScaleTime / 3) * 2);
        quan2.DOScale(new Vector3(2.4f, 2.4f), ScaleTime).SetEase(Ease.Linear).SetLoops(-1).SetDelay((ScaleTime / 3) * 1); ;
        quan3.DOScale(new Vector3(2.4f, 2.4f), ScaleTime).SetEase(Ease.Linear).SetLoops(-1);

        quan1.GetComponent<Image>().DOColor(new Color(1, 1, 1, 0), ScaleTime).SetEase(Ease.Linear).SetLoops(-1).SetDelay((ScaleTime / 3) * 2);
        quan2.GetComponent<Image>().DOColor(new Color(1, 1, 1, 0), ScaleTime).SetEase(Ease.Linear).SetLoops(-1).SetDelay((ScaleTime / 3) * 1); ;
        quan3.GetComponent<Image>().DOColor(new Color(1, 1, 1, 0), ScaleTime).SetEase(Ease.Linear).SetLoops(-1);

        InitView();
    }

    /// <summary>
    /// Resets every sub-view and then shows one of three states. If the helper is initialized and
    /// connected, it shows the connected view. If it is initialized but not connected, it scans. If
    /// it is not initialized, it initializes the helper, and OnBLEInitialize then starts the scan.
    /// </summary>
    public void InitView()
    {
         commonGo.SetActive(true);
        firstGo.SetActive(false);
        findGo.SetActive(false);
        notfindGo.SetActive(false);
        connectGo.SetActive(false);
        succeedGo.SetActive(false);
        ConnectedGo.SetActive(false);
        //如果是覆盖安装,避免弹出来引导和等待扫描界面;
        if (BLEHelper.instance.isInitialized)
        {

            if (BLEHelper.instance.isConnected)
            {
                //直接进入播放界面;
                isFindView = false;
                ConnectedGo.SetActive(true);
                showBattery();
                BLEHelper.instance.TurnOnAILight();
            }
            else
            {
                isFindView = true;
                findGo.SetActive(true);
                BLEHelper.instance.StartScan();
            }
          
        }
        else
        {
            //第一次;
            isFindView = true;
            findGo.SetActive(true);
            BLEHelper.instance.Initialize();
            
        }
    }

    void showBattery()
    {
        if (BLEHelper.instance.isConnected)
        {
            if (BLEHelper.instance.connectedDevice != null)
            {
                // Turns the battery level into a mask fill. For example, a level of 7 gives
                // scaleNum 0.7 and a mask fill of 0.3.
                float scaleNum = BLEHelper.instance.connectedDevice.BatteryLevel / 10f;
                batteryMaskImage.fillAmount = 1 - scaleNum;
            }
        }
    }

    void OnBatteryLevelUpdate(int level)
    {
        showBattery();
    }

    void OnBLEInitialize()
    {
        BLEHelper.instance.StartScan();
    }

    void OnDeviceDiscoved(BLEDevice device)
    {
        // Every discovery is appended without a duplicate check, so a device reported twice gets
        // two entries. A device matching the current connection starts in state 2, which is the
        // state OnDeviceConnected uses for connected.
        GuitarItemData data = new GuitarItemData(device.Name);
        data.device = device;
        if (BLEHelper.instance.isConnected)
        {
            if (BLEHelper.instance.connectedDevice.Address == device.Address) { 

                data.conectState = 2;
            }
        }
        guitarDataList.Add(data);
        if (isFindView)
        {
            isFindView = false;
            FindedGuitarView();
        }
        RefreshGuitarItem();
    }

    void OnDeviceConnected(BLEDevice device)
    {
        // Uses the item clicked in OnGuitarItemClick; the state moves from 1 (connecting) to 2
        // (connected).
        curConnectItem.GuitarData.conectState = 2;
        curConnectItem.Refresh(curConnectItem.GuitarData);
        BLEHelper.instance.TurnOnAILight();
        //等待2s
        Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, gameObject, "连接成功！");
        //连接成功;
        Invoke("InitView", 2f);
    }

    void RefreshGuitarItem()
    {

        Singleton<ResourceManager>.Instance.LoadItems<BlueGuitarItem, GuitarItemData>(guitarItemList, guitarDataList, blueTrans);
        // Indexes guitarItemList by the data count, so this relies on LoadItems leaving at least
        // one item per data entry.
        for (int i = 0; i < guitarDataList.Count; i++)
        {
            guitarItemList[i].Refresh(guitarDataList[i]);
            // Items can be reused across refreshes, so old listeners are cleared to stop clicks
            // from firing several times.
            guitarItemList[i].clickthisBtn.onClick.RemoveAllListeners();
            // A per-iteration copy is needed because the lambda would otherwise capture the shared
            // loop variable i and see its final value.
            BlueGuitarItem Item = guitarItemList[i];
            guitarItemList[i].clickthisBtn.onClick.AddListener(() =>
            {
                OnGuitarItemClick(Item);
             });
        }
   
    }

    void clearItems()
    {
        guitarDataList.Clear();
        // LoadItems runs with the now-empty data list while guitarItemList still holds the current
        // items; only afterwards is the item list emptied.
        Singleton<ResourceManager>.Instance.LoadItems<BlueGuitarItem, GuitarItemData>(guitarItemList, guitarDataList, blueTrans);
        guitarItemList.Clear();

    }

    void OnGuitarItemClick(BlueGuitarItem item)
    {
        curConnectItem = item;
        item.GuitarData.conectState = 1;
        item.Refresh(item.GuitarData);
        BLEHelper.instance.ConnectToDevice(item.GuitarData.device);
    }


    void closePanel(GameObject go, UnityEngine.EventSystems.PointerEventData eventData)
    {
        AudioHelper.Instance.PlaySoundEffect(AudioHelper.SoundEffect.Close);
        // Cancels any pending InitView from OnDeviceConnected, so it cannot run after the panel
        // closes.
        CancelInvoke();
        BLEHelper.instance.StopScan();
        // Unsubscribing pairs with the subscriptions in Start; without it, BLEHelper would keep
        // calling this panel after it closes.
        BLEHelper.instance.onInitialize -= OnBLEInitialize;
        BLEHelper.instance.onDeviceDiscoved -= OnDeviceDiscoved;
        BLEHelper.instance.onDeviceConnected -= OnDeviceConnected;
        BLEHelper.instance.onBatteryLevelUpdate -= OnBatteryLevelUpdate;
        PanelManager.Instance.Close(UIName.BluePanel);
        if (CourseListPanel._instance != null)
        {
        }
        

    }


    void BuyGuitar(GameObject go, UnityEngine.EventSystems.PointerEventData eventData)
    {
        AudioHelper.Instance.PlaySoundEffect(AudioHelper.SoundEffect.Open);

        // Plays the sound on every click but opens the shop page only for a logged-in user.
        if (Singleton<UserHelper>.Instance.isLoggedIn)
        {
            NativeBridgeHelper.OpenURL(Singleton<ApplicationData>.Instance.shop_url);
        }

        
    }

    void Clickhelp(GameObject go, UnityEngine.EventSystems.PointerEventData eventData)
    {
        AudioHelper.Instance.PlaySoundEffect(AudioHelper.SoundEffect.Open);
        // Appends the current instrument type as a query value on the help page address.
        NativeBridgeHelper.OpenURL("http://help.example/static/web/bthelp.html?instrument_type=" + Singleton<ApplicationData>.Instance.instrumentTypeString);
    }

    void ClickcontineBtn(GameObject go, UnityEngine.EventSystems.PointerEventData eventData)
    {

    }

    void onDisconnectClick(GameObject go, UnityEngine.EventSystems.PointerEventData eventData)
    {
        AudioHelper.Instance.PlaySoundEffect(AudioHelper.SoundEffect.Open);
        BLEHelper.instance.DisconnectAll();
        // closePanel does not use its arguments, so passing nulls is harmless here.
        closePanel(null,null);
        
    }

    void onReScanClick(GameObject go, UnityEngine.EventSystems.PointerEventData eventData)
    {
        AudioHelper.Instance.PlaySoundEffect(AudioHelper.SoundEffect.Open);
        // Disconnects first, so the InitView call below takes its not-connected branch when
        // BLEHelper reports the disconnection, then scans again into an emptied list.
        BLEHelper.instance.DisconnectAll();
        clearItems();
        InitView();
        

    }


    void FindedGuitarView()
    {
        firstGo.SetActive(false);
        findGo.SetActive(false);
        connectGo.SetActive(true);
        notfindGo.SetActive(false);
        commonGo.SetActive(true);  
        

    }

    public void ConnectSucceed()
    {
        succeedGo.SetActive(true);
    }
}
