/*
 * A music list row: Refresh keeps the data, shows title and author, and loads the cover through
 * LoadManager's cache.
 */
using UnityEngine;
using UnityEngine.UI;

public class MusicItem : ItemBase {

	public Button clickButton;
	public Image coverImage;
	public Text titleText,autorText;
	public MusicItemData itemData;

	public void Refresh(MusicItemData data){
		itemData = data;
		titleText.text = data.title;
		autorText.text = data.autor;
		Singleton<LoadManager>.Instance.LoadImage (data.coverUrl, coverImage);
	}
}
