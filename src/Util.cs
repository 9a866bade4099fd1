/*
 * Static Unity helpers: rendering a camera into a texture, base64 and hex-colour conversion, and
 * building or reading paths under persistentDataPath and streamingAssetsPath. Lesson and demo
 * files live under lessons/<id>/ and demos/<id>/ folders and are named by the last URL segment
 * without its query string. The path builders only compute strings; CreateLessonPath is the only
 * one that creates a folder.
 */
using UnityEngine;
using System.IO;
using System.Text;
using System;
using System.Globalization;

public static class Util
{
	public static Texture2D CaptureCamera(Camera camera, Rect rect)
	{
		RenderTexture rt = new RenderTexture((int)rect.width, (int)rect.height, 0);
		
		// Render into the temporary texture, then make it active so that ReadPixels copies from it
		// rather than from the screen.
		camera.targetTexture = rt;
		camera.Render();
		
		RenderTexture.active = rt;
		
		Texture2D screenShot = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGB24, false);
		screenShot.ReadPixels(rect, 0, 0);
		screenShot.Apply();
		
		// Reset both targets before destroying rt so that neither the camera nor later reads refer
		// to the freed texture.
		camera.targetTexture = null;
		RenderTexture.active = null;
		
		GameObject.Destroy(rt);
		
		return screenShot;
	}
	
	
	public static string base64String(string str) {
		return Convert.ToBase64String(Encoding.UTF8.GetBytes(str));
	}
	
	
	public static Color hexToColor(string hex)
	{
		hex = hex.Replace("0x", string.Empty);
		hex = hex.Replace("#", string.Empty);
		byte a = 255;
		
		// Eight digits carry alpha last (RRGGBBAA); six digits leave alpha at 255. For example,
		// "#FF8000" gives r=255, g=128, b=0, a=255.
		if (hex.Length == 8){
			a = byte.Parse(hex.Substring(6,2), System.Globalization.NumberStyles.HexNumber);
		}
		byte r = byte.Parse(hex.Substring(0,2), System.Globalization.NumberStyles.HexNumber);
		byte g = byte.Parse(hex.Substring(2,2), System.Globalization.NumberStyles.HexNumber);
		byte b = byte.Parse(hex.Substring(4,2), System.Globalization.NumberStyles.HexNumber);

		return new Color32(r, g, b, a);
	}

	public static void saveStringFile(string strContent, string fileName ) {
		string strFilePath = Application.persistentDataPath + "/" + fileName;
		File.WriteAllText(strFilePath, strContent);
	}


	public static string getSavedString(string fileName) {
		string strFilePath = Application.persistentDataPath + "/" + fileName;
		string strContext = string.Empty;
		// A missing file yields an empty string.
		if (File.Exists(strFilePath)) {
			strContext = File.ReadAllText(strFilePath);
		}
		return strContext;
	}

	public static string getLastPath(string url) {
		if (string.IsNullOrEmpty(url)) {
			return string.Empty;
		}
		string[] arrLast = url.Split(new char[]{'/'});
		// For example, "a/b/v.mp4?t=1" gives "v.mp4".
		return arrLast[arrLast.Length-1].Split(new char[]{'?'})[0];
	}

	public static string lessonPath(string lessonId) {
		string strPath = string.Format("{0}/lessons/{1}/", Application.persistentDataPath, lessonId);
		return strPath;
	}
	
	public static string demosPath(string lessonId) {
		string strPath = string.Format("{0}/demos/{1}/", Application.persistentDataPath, lessonId);
		return strPath;
	}
	
	public static string URLtoLessonPath(string url, string lessonId, bool isMp4 = false) {
		string strPath = lessonPath(lessonId);
		string realSaveFilePath = strPath + getLastPath(url) + (isMp4 ? ".mp4" : string.Empty);
		return realSaveFilePath;
	}

	public static string URLtoDemoPath(string url, string demoId, bool isMp4 = false) {
		string strPath = demosPath(demoId);
		string realSaveFilePath = strPath + getLastPath(url) + (isMp4 ? ".mp4" : string.Empty);
		return realSaveFilePath;
	}

	public static void CreateLessonPath(string lessonId) {
		string strPath = string.Format("{0}/lessons/{1}/", Application.persistentDataPath, lessonId);
		if (!Directory.Exists(strPath)) {
			Directory.CreateDirectory(strPath);
		}
	}

	public static string lessonLastFilePath(string lessonId, string url, string extension="") {
		// Unlike lessonFilePath1, this result is relative because it lacks the persistentDataPath
		// prefix.
		string strPath = "/lessons/" + lessonId + "/";
		string realSaveFilePath =  strPath + getLastPath(url) + extension;
		return realSaveFilePath;
	}
	
	
	
	public static string lessonFilePath1(string lessonId, string url, string extension="") {
		string strPath = lessonPath(lessonId);
		string realSaveFilePath =  strPath + getLastPath(url) + extension;
		return realSaveFilePath;
	}
	
	
	public static string findRalvebexPath(string ralvebexName) {
		// A leading slash is added so the name can be appended directly to each base directory.
		if (!ralvebexName.StartsWith("/")) {
			ralvebexName = "/" + ralvebexName;
		}
		
		// The search order is the name as an absolute path, then persistentDataPath, then
		// streamingAssetsPath, then its ralvebex subfolder. If the file exists in none of them,
		// demo.ralvebex is returned.
		if (File.Exists(ralvebexName)) {
			return ralvebexName;
			
		} else if (File.Exists(Application.persistentDataPath + ralvebexName)) {
			return Application.persistentDataPath + ralvebexName;
		} else if (File.Exists(Application.streamingAssetsPath + ralvebexName)) {
			return Application.streamingAssetsPath + ralvebexName;
		} else if (File.Exists(Application.streamingAssetsPath + "/ralvebex" + ralvebexName)) {
			return Application.streamingAssetsPath + "/ralvebex" + ralvebexName;
		}
		//不要和lesson.properties 里的 ghost.path 一样，避免修改frame时影响到之前已有的内容
		return Application.streamingAssetsPath + "/ralvebex/demo.ralvebex";
	}
}
