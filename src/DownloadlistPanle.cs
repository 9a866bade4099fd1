/*
 * Keeps a list of download rows in step with LessonDownloadManager. OnEnable rebuilds the rows,
 * indexes each data entry and row by lessonId, subscribes to onDownloadProgress and pushes the
 * current progress once if a download is running. Each progress callback either updates the row
 * for the active lessonId or appends a new entry and rebuilds the rows. ClickClose unsubscribes
 * before closing. ClearCacheClick empties the lessons folder after the user confirms.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class DownloadlistPanle : MonoBehaviour {

	public Button close;

	public GameObject placeholder;

	public Transform parenTrans;

	/// <summary>
	/// The two dictionaries map lessonId to data and to row, matching the lists by index, so
	/// progress updates find their row without a scan.
	/// </summary>
	Dictionary<string,DownloadItemData> downloadItemDatasDict=new Dictionary<string, DownloadItemData>(); 
	Dictionary<string,DownloadcourseItem> downloadItemsDict=new Dictionary<string, DownloadcourseItem>(); 

	List<DownloadItemData> downloadItemDataList=new List<DownloadItemData>();
	List<DownloadcourseItem> downloadcourseItemList=new List<DownloadcourseItem> ();
	
	// Use this for initialization
	void Start () {
		EventTriggerListener.Get (close.gameObject).onClick=ClickClose;
	}

	void ClickClose(GameObject go,PointerEventData eventData)
	{
		// OnEnable adds this handler every time, so removing it here keeps one subscription per
		// opening.
		LessonDownloadManager.Instance.onDownloadProgress -= OnDownloadProgress;
		PanelManager.Instance.Close (UIName.DownloadListPanle);
	}

	// Update is called once per frame
	void Update () {

	}

	void OnEnable() {
		// The data list is emptied on each enable, so entries from an earlier opening are not
		// carried over.
		downloadItemDataList.Clear ();
		ResourceManager.Instance.LoadItems<DownloadcourseItem,DownloadItemData> (downloadcourseItemList, downloadItemDataList, parenTrans, true);
		placeholder.SetActive (downloadItemDataList.Count == 0);
		for (int i = 0; i < downloadItemDataList.Count; i++) {
			downloadcourseItemList [i].Refresh (downloadItemDataList [i]);
			downloadItemDatasDict [downloadItemDataList [i].lessonId] = downloadItemDataList [i];
			downloadItemsDict [downloadItemDataList [i].lessonId] = downloadcourseItemList [i];
		}

		LessonDownloadManager.Instance.onDownloadProgress += OnDownloadProgress;

		// A download that began before the panel opened gets its row now, not at the next
		// callback.
		initDownloadItem ();
	}

	void initDownloadItem()
	{
		if (LessonDownloadManager.Instance.isDownloading) {
			OnDownloadProgress (false, LessonDownloadManager.Instance.allProgress);
		}
	}

	void OnDownloadProgress(bool complete,float progress)
	{
		// A negative progress while not complete clears the data list and returns; rows and
		// dictionaries are left as they are.
		if (!complete && progress < 0) {
			downloadItemDataList.Clear ();
			return;
		}

		string lessonId = LessonDownloadManager.Instance.lessonId;
		string lessonName = LessonDownloadManager.Instance.lessonName;
		int allsize = LessonDownloadManager.Instance.allSize;


		if (downloadItemDatasDict.ContainsKey (lessonId)) {
			DownloadItemData data = downloadItemDatasDict [lessonId];
			data.Progress = progress;
			downloadItemsDict [lessonId].Refresh (data);
		} else {
			// Integer division by 1024 twice, so 5,500,000 gives "5M" and anything below 1,048,576
			// gives "0M".
			string allsizeStr = (allsize / 1024 / 1024).ToString () + "M";
			// New entries start in state 1, so the row shows its progress bar.
			DownloadItemData data = new DownloadItemData (lessonName, 1, progress, allsizeStr);
			data.lessonId = lessonId;
			downloadItemDataList.Add (data);
			// Rows are reloaded for the whole list, then each one is refreshed and re-indexed,
			// because the row at each index may have changed.
			ResourceManager.Instance.LoadItems<DownloadcourseItem, DownloadItemData> (downloadcourseItemList, downloadItemDataList, parenTrans, true);
			for (int i = 0; i < downloadItemDataList.Count; i++) {
				downloadcourseItemList [i].Refresh (downloadItemDataList [i]);
				string _lessonId = downloadItemDataList [i].lessonId;
				downloadItemDatasDict [_lessonId] = downloadItemDataList [i];
				downloadItemsDict [_lessonId] = downloadcourseItemList [i];
			}
		}

		placeholder.SetActive (false);
	}

	void setProgressInfo (string info)
	{
		Debug.Log ("setProgressInfo=" + info);
		// The expected form is "id-name-size-progress". A name that contains '-' shifts the
		// fields, and fewer than four parts throws.
		string[] infos = info.Split ('-');
		string lessonId = infos [0];
		string lessonName = infos [1];
		string allsize = infos [2];
		string progress = infos [3];

		if (downloadItemDatasDict.ContainsKey (lessonId)) {
			DownloadItemData data = downloadItemDatasDict [lessonId];
			data.Progress = float.Parse(progress);
			downloadItemsDict [lessonId].Refresh (data);
		} else {
			string allsizeStr = (int.Parse(allsize)/1024/1024).ToString () + "M";
			DownloadItemData data = new DownloadItemData (lessonName, 1, float.Parse(progress), allsizeStr);
			data.lessonId = lessonId;

			downloadItemDataList.Add (data);
			ResourceManager.Instance.LoadItems<DownloadcourseItem, DownloadItemData> (downloadcourseItemList, downloadItemDataList, parenTrans, true);
			for (int i = 0; i < downloadItemDataList.Count; i++) {
				downloadcourseItemList [i].Refresh (downloadItemDataList [i]);

				string _lessonId = downloadItemDataList [i].lessonId;
				downloadItemDatasDict [_lessonId] = downloadItemDataList [i];
				downloadItemsDict [_lessonId] = downloadcourseItemList [i];
			}
		}
	}

	public void ClearCacheClick()
	{
		// The deletion runs only in the callback for the second button.
		Tipsmanager.Instance.ShowMessageBox(gameObject,"提示","是否删除所有课程缓存文件？","取消","删除",()=>{
			string LessonRoot = Application.persistentDataPath + "/lessons/";
			if (Directory.Exists (LessonRoot))
			{
				Directory.Delete (LessonRoot,true);
			}
			// The folder is deleted with its contents and then recreated, so it exists and is
			// empty afterwards.
			Directory.CreateDirectory (LessonRoot);


			// Invoke finds the method by name after one second, so renaming showClearOKTips breaks
			// the tip.
			Invoke("showClearOKTips",1);
		}, null);
	}

	void showClearOKTips()
	{
		Tipsmanager.Instance.ShowTips (TipType.none,gameObject,"清空完成");
	}
}
