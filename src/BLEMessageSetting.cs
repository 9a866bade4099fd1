/*
 * A settings panel in which each child button of beatContainerObj toggles a "line-space" entry.
 * Every toggle sends the whole current selection to the lights straight away. On confirm, the
 * panel stores the selection as a new BLEData with ins_type 1 on the resource and passes it to the
 * callback. show must run before confirm, because it supplies the resource and its key and resets
 * every button to unselected.
 */
using System;
using System.Collections.Generic;
using BIT;
using UnityEngine;
using UnityEngine.UI;

public class BLEMessageSetting : MonoBehaviour
{
    /// <summary>
    /// Holds the names of the selected buttons in click order; each name must be of the form
    /// "int-int".
    /// </summary>
    private List<string> beatList = new List<string>();
    public GameObject closeObj;
    public GameObject confirmObj;
    public GameObject beatContainerObj;
    public Text StatusText;

    BITResource bitResource;
    int resourcesId;
    List<GameObject> beatObjList;
    onSampleSettingCallback callback;

    public void setSettingCallback(onSampleSettingCallback cbk)
    {
        callback = cbk;
    }

    void Awake()
    {
        // Runs in Awake so beatObjList exists before show iterates over it.
        initButtonsEvent();
    }
    void Start()
    {
        ClickListener.Get(closeObj).onClick = onCloseClick;
        ClickListener.Get(confirmObj).onClickAction = doneSetting;
    }

    void OnEnable()
    {
        // The status is read only when the panel is enabled, so connection changes while it is
        // open are not shown.
        if (BLEHelper.instance.isConnected)
        {
            StatusText.text = "设备已连接";
        }
        else
        {
            StatusText.text = "设备未连接";
        }
    }

    private void initButtonsEvent()
    {
        beatObjList = GameObjectPanelExtend.getChildren(beatContainerObj);
        int size = beatObjList.Count;
        for (int i = 0; i < size; i++)
        {
            GameObject btnObj = beatObjList[i];
            GameObjectPanelExtend.setColor(btnObj, Color.grey);
            ClickListener.Get(btnObj).onClick = OnBeatClick;
        }
    }

    void OnBeatClick(GameObject obj)
    {
        string key = obj.name;
        // A grey button is unselected and a white one is selected; a second click deselects it.
        if (beatList.Contains(key))
        {
            GameObjectPanelExtend.setColor(obj, Color.grey);
            beatList.Remove(key);
        }
        else
        {
            GameObjectPanelExtend.setColor(obj, Color.white);
            beatList.Add(key);
        }

        // Deselecting also resends the selection, so the lights follow the current set.
        sendCaombination();
    }

    int[] getBLEData(List<string> list)
    {
        //playLed
        int size = list.Count;
        // Each entry becomes two ints: ["2-3","0-5"] gives {2,3,0,5}, and an empty selection gives
        // an empty array. A name without '-' throws IndexOutOfRangeException, and non-numeric
        // parts throw FormatException.
        int[] arr = new int[size*2];
        for(int i = 0; i< size; i++)
        {
            string str = beatList[i];
           int line = int.Parse(str.Split('-')[0]);
            int space = int.Parse(str.Split('-')[1]);
            arr[i*2] = line;
            arr[i*2+1] = space;
        }
        return arr;
    }

    public void sendCaombination()
    {
        int[] arr = getBLEData(beatList);
        BLEHelper.instance.TurnOnLight(4, arr,false,false);
    }

    void doneSetting()
    {
        // The panel hides first; without a callback the selection is not stored anywhere.
        hidden();
        int[] arr = getBLEData(beatList);

        if (callback != null)
        {
            BLEData ble;
            ble = new BLEData();
            ble.ins_type = 1;
            ble.ble_arr = arr;
            // This replaces the data on the same resource object that was passed to show; it
            // throws if show never ran.
            bitResource.data = ble;
            callback(resourcesId, bitResource);
        }
    }

    public void show(int resKey, BITResource res)
    {
        GameObject beatObj = null;
        int size = 0;
        GameObjectPanelExtend.setVisible(this.gameObject, true);
        resourcesId = resKey;
        bitResource = res;

        // Each show starts from an empty selection with all buttons grey.
        beatList.Clear();
        //clear buttons status
        size = beatObjList.Count;
        for (int i = 0; i < size; i++)
        {
            beatObj = beatObjList[i];
            GameObjectPanelExtend.setColor(beatObj, Color.grey);
        }
    }

    void hidden()
    {
        GameObjectPanelExtend.setVisible(this.gameObject, false);
    }

    void onCloseClick(GameObject obj)
    {
        hidden();
    }


    public void sendClick()
    {
        // Resends the current selection unchanged.
        sendCaombination();
    }

    public void onClearClick()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
