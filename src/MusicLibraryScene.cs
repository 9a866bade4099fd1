using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using DG.Tweening;
using SimpleJSON;
using Assets.Scripts.Utils;

public class MusicLibraryScene : MonoBehaviour
{
    public GameObject leftTabbarObj;
	public GameObject scrollView;
	public GridLayoutGroup layoutGroup;
	public Transform scrolContentTrans;
	public GameObject downTipsObj;

	private int diffLevel;

	private List<MusicItem> musicItemList = new List<MusicItem>();
	private List<MusicItemData> musicItemDataList = new List<MusicItemData>();
	
	void Awake ()
    {
		if(PlatformUtil.isAndroid())
		{
			layoutGroup.spacing = new Vector2 (85.0f, 30.0f);
		}
		EventManager.Instance.InstrumentChangedEvent += onInstrumentChanged;
		getAPIItems ();
    }

	void onInstrumentChanged(object sender, System.EventArgs e)
	{
		getAPIItems ();
	}

	void OnDestroy()
	{
		EventManager.Instance.InstrumentChangedEvent -= onInstrumentChanged;
	}

	void Start()
	{
		downTipsObj.transform.DOLocalMoveY (20.0f, 0.5f).SetRelative().SetLoops(-1, LoopType.Yoyo);
	}
	
	void OnEnable()
	{
		#if UNITY_ANDROID || UNITY_IPHONE
		Umeng.Analytics.PageBegin("曲谱库页"); 
		#endif
	}
	
	void OnDisable()
	{
		#if UNITY_ANDROID || UNITY_IPHONE
		Umeng.Analytics.PageEnd("曲谱库页"); 
		#endif
	}

    public void OnLeftTabClick(int level)
    {
        Tipsmanager.Instance.ShowTips(TipType.none, null, "难度:" + level);
		diffLevel = level;
		getAPIItems ();
    }

	void getAPIItems () 
	{
		Dictionary<string,string> paramDict = new Dictionary<string,string>();
		paramDict ["index"] = "1";
		paramDict ["instrument_type"] = ApplicationData.Instance.instrumentTypeString;
		paramDict ["diff"] = diffLevel.ToString()+"";
		Tipsmanager.Instance.ShowTips(TipType.wait, this.gameObject, "正在加载...");
		//建立连接，并取得相应结果
		APIRequest.Create("https://api.iguitar.example/v2/").Send(BestHTTP.HTTPMethods.Post, "music_library", paramDict, delegate(APIRequest apiRequest, bool isSuccess, string responseText) {
			Tipsmanager.Instance.HideTips();
			if(isSuccess){
				JSONNode jsonNodes = JSON.Parse(responseText);
				if(jsonNodes == null || jsonNodes["data"].IsNull){
					Tipsmanager.Instance.ShowTips(TipType.none, this.gameObject,"数据异常！");
					return;
				}
				//请求成功，查看是否返回错误信息
				if(jsonNodes["result"].AsInt == 0){
					Tipsmanager.Instance.ShowTips(TipType.none, this.gameObject,"错误：" + (string)jsonNodes["desc"]);
					return;
				}
				//没有错误，返回请求结果数据
				JSONNode data = jsonNodes["data"];
				if(data.IsArray){
					musicItemDataList.Clear ();
					int itemCount = data.Count;
					for (int i = 0; i < itemCount; i++)
					{
						string musicId = (string)data[i]["scoreId"];
						string title = (string)data[i]["name"];
						string singer = (string)data[i]["singer"];
						string coverUrl = (string)data[i]["thumb"];

						MusicItemData itemData = new MusicItemData(title, singer, coverUrl, musicId);
						musicItemDataList.Add(itemData);
					}
					ResourceManager.Instance.LoadItems<MusicItem,MusicItemData>(musicItemList, musicItemDataList, scrolContentTrans, true);
					for(int i = 0 ; i < musicItemDataList.Count ; i++)
					{
						musicItemList [i].Refresh (musicItemDataList[i]);
						var item = musicItemList[i];
						
						musicItemList[i].clickButton.onClick.RemoveAllListeners();
						musicItemList[i].clickButton.onClick.AddListener(()=>
						{
							OnMusicItemClick(item);
						});
					}
					UtilExtend.GameObjectPanelExtend.setPositionY (scrolContentTrans.gameObject, 0);
					
				}else{
					Tipsmanager.Instance.ShowTips(TipType.none, this.gameObject,"没有数据");
				}
			}else{
				Tipsmanager.Instance.ShowTips(TipType.none, this.gameObject,"网络错误: " + responseText);
			}
		});
	}
	
	void OnMusicItemClick (MusicItem item) 
	{
		AudioHelper.Instance.PlaySoundEffect(AudioHelper.SoundEffect.Open);
		MusicItemData itemData = item.itemData;
		Debug.Log ("OnMusicItemClick " + itemData.title);
		//先校准
		if (CalibratePanel.wasCalibrated ())
		{
			UnityURLRouter.CurrentRouter ().Open ("unity://loadresource?redirect=GameScene&scoreId=" + itemData.musicId);
		} else {
			//打开校准页面
			NativeBridgeHelper.OpenDelayCal();
			AndroidCallbackHelper.instance.delayTimeCallback = delegate (float percent, float delayTime) {
				UnityURLRouter.CurrentRouter().Open("unity://loadresource?redirect=GameScene&scoreId=" + itemData.musicId);
				AndroidCallbackHelper.instance.delayTimeCallback = null;
			};
		}
	}
    
	public void BackButtonClick()
    {
		AudioHelper.Instance.PlaySoundEffect(AudioHelper.SoundEffect.Close);
        UnitySingleton<AISceneManager>.Instance.BackScene();
    }

	public void OnScrollValueChange(Vector2 p)
	{
		if (downTipsObj.activeSelf && p.y < 1) {
			downTipsObj.SetActive(false);
			DOTween.Kill(downTipsObj.transform);
		}
	}
}
