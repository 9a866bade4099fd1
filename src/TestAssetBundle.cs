using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using LitJson;
using SimpleJSON;
using System.IO;
using System.Security.Cryptography;


/// <summary>
/// 测试工具类
/// </summary>
public class TestAssetBundle : MonoBehaviour
{
    public GameObject ukObj;
    public GameObject guObj;

    public Button btn;
    public Button btn1;
    public Button btn2;
    ChordNode chord;
    UkuleleChordNode ukChord;


    PracticeData scoreData;
    void Awake()
    {
        ukObj = GameObjectPanelExtend.getChildByName(this.gameObject, "UkuleleChordNew");
        guObj = GameObjectPanelExtend.getChildByName(this.gameObject, "ChordNew");
        chord = new ChordNode(guObj, Singleton<CCStaveSpriteSet>.Instance);
        ukChord = new UkuleleChordNode(ukObj, Singleton<CCStaveSpriteSet>.Instance);
        btn.onClick.AddListener(onSwitch1);
        btn1.onClick.AddListener(onSwitch);
        btn2.onClick.AddListener(testgetGuideData);
        byte[] bArr1 = intArrToByteArr(iArr);
        sbyte[] sbArr1 = intArrToSByteArr(iArr);
        int[] iArr1 = byteArrToIntArr(bArr);
        int[] iArr2 = sbyteArrToIntArr(sbArr);




    }
    int[] iArr = new int[] { 0, 1, 2, 3 };
    byte[] bArr = new byte[] { 0x01, 0x02, 0x01, 0x01 };
    sbyte[] sbArr = new sbyte[] { -1, 1, 2, 3, 4, 1 };

    public int[,] oneDimen2TwoDimen(int[] iArr, int size)
    {
        if ((iArr == null) || (iArr.Length == 0) || (size <= 0))
        {
            return null;
        }
        int legth = iArr.Length;
        int j = legth / size;
        int[,] doubleInt = new int[j, size];
        for (int i = 0; i < legth; i++)
        {
            doubleInt[i / size, i % size] = iArr[i];
        }
        return doubleInt;
    }


    void testgetGuideData()
    {
        Dictionary<string, string> data = new Dictionary<string, string>();

        data["scoreId"] = "59dcc31b4255bf31af99f919";
        APIRequest.Create(string.Empty).Send(BestHTTP.HTTPMethods.Get, "http://localhost:8080/test/rule.json", data, (apiRequest, isSuccess, responseText) =>
        {
            if (isSuccess)
            {

                scoreData = ScorePracticeData.parseGuideData(responseText);
                if (scoreData != null)
                    Debug.Log("parseGuideData_____________________");
            }
        });
    }
    int i = 0;
    int j = 0;
    void onSwitch()
    {

        i++;
        switch (i % 3)
        {
            case 0:
                chord.showChordMode(ChordNode.ChordMode.FullDisplay);
                ukChord.showChordMode(ChordNode.ChordMode.FullDisplay);
                break;
            case 1:
                chord.showChordMode(ChordNode.ChordMode.NoFinger);
                ukChord.showChordMode(ChordNode.ChordMode.NoFinger);
                break;
            case 2:
                chord.showChordMode(ChordNode.ChordMode.OnlyName);
                ukChord.showChordMode(ChordNode.ChordMode.OnlyName);
                break;
        }
    }
    void onSwitch1()
    {
        j++;
        switch (j % 3)
        {
            case 0:
                chord.initTestDataDm();
                chord.drawChordUI();
                ukChord.makeUkuleleTestData();
                ukChord.drawChordUI();
                break;
            case 1:
                chord.makeTestDataBT();
                chord.drawChordUI();
                ukChord.makeUkuleleTestDataB7();
                ukChord.drawChordUI();
                break;
            case 2:
                chord.initTestDataNoBaseFret();
                chord.drawChordUI();
                ukChord.makeUkuleleTestDataNoBaseFret();
                ukChord.drawChordUI();
                break;
        }
    }
    void Init()
    {
        DontDestroyOnLoad(this.gameObject);
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }
    // Use this for initialization
    void Start()
    {
        chord.showTestData();
        ukChord.showTestData();

    }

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
                result[i] = (byte)intArr[i];
            }
        }
        return result;
    }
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
                result[i] = bArr[i];
            }
        }
        return result;

    }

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
                result[i] = (sbyte)intArr[i];
            }
        }
        return result;
    }

    // Update is called once per frame
    void Update()
    {

    }
}
