/*
 * Loads images into UI Image components, with an in-memory Sprite cache keyed by URL. On a cache
 * hit the sprite is assigned at once. On a miss, a BestHTTP request carries the Image in its Tag;
 * ImageDownloaded then builds a Sprite, assigns it, fades it in and caches it. clearMemoryCache
 * destroys and removes only entries whose key does not start with "http".
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.IO;
using BestHTTP;
using DG.Tweening.Plugins;
using DG.Tweening;
using UtilExtend;

public class LoadManager : Singleton<LoadManager> {

	Dictionary<string,Sprite> imageMemoryCacheDic=new Dictionary<string, Sprite>(); 

	public void LoadImage(string url,Image image)
	{
		if (string.IsNullOrEmpty (url) || image == null) {
			return;
		}
		if (imageMemoryCacheDic.ContainsKey(url)) {
			image.sprite = imageMemoryCacheDic [url];
		}
		else{
			// A URL not starting with "http" must name an existing file; otherwise nothing is
			// loaded.
			if (!url.StartsWith ("http")&&!File.Exists(url)) {
				return;
			}
			HTTPRequest request = new HTTPRequest (new System.Uri (url), ImageDownloaded);
			request.DisableCache = false;
			request.Tag = image;
			request.Send ();
		}
	}

	void ImageDownloaded(HTTPRequest req, HTTPResponse resp)
	{
		if (req.State == HTTPRequestStates.Finished) {
			if (resp.IsSuccess) {
				string url = req.Uri.OriginalString;
				Image image = req.Tag as Image;
				Texture2D tex2d = resp.DataAsTexture2D;
				// The pivot Vector2.zero puts the sprite's origin at its bottom-left corner.
				Sprite sprite = Sprite.Create (tex2d, new Rect (0, 0, tex2d.width, tex2d.height), Vector2.zero);
				image.sprite = sprite;
				// DOComplete ends any running tween on the image first, and From() then fades from
				// 0 up to the current alpha.
				image.DOComplete ();
				image.DOFade (0,0.5f).From().SetAutoKill (true);
				// Two requests for the same URL can both finish, so the key is checked to keep Add
				// from throwing on a duplicate.
				if (imageMemoryCacheDic.ContainsKey(url)) {
					imageMemoryCacheDic[url] = sprite;
				}else{
					imageMemoryCacheDic.Add (url, sprite);
				}
			}
		}
	}

	public void clearMemoryCache()
	{
		// Keys are collected first, because removing from a Dictionary during foreach throws
		// InvalidOperationException.
		List<string> removeKeys = new List<string> ();
		foreach (KeyValuePair<string, Sprite> item in imageMemoryCacheDic) {
			if (!item.Key.StartsWith ("http")) {
				item.Value.destroy ();
				removeKeys.Add (item.Key);
			}
		}
		foreach (string item in removeKeys) {
			imageMemoryCacheDic.Remove (item);
		}
	}
}
