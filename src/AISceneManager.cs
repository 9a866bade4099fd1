/*
 * Stacks scenes additively, each with a string parameter dictionary. Init must run first, because
 * it subscribes the sceneLoaded handler. Open pushes its parameters, mutes the topmost scene's
 * audio listener and event system, and starts an additive async load. The handler then deactivates
 * the previous scene, pushes the new one and makes it active. BackScene unloads the top scene and
 * reactivates the one beneath it.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class AISceneManager : UnitySingleton<AISceneManager> {

	/// <summary>
	/// Pushed by Open; the top dictionary belongs to the newest opened scene.
	/// </summary>
	private Stack<Dictionary<string, string>> _sceneParamsStack;
	/// <summary>
	/// Filled by the sceneLoaded handler, so every scene loaded after Init lands here.
	/// </summary>
	private Stack<Scene> _loadedSceneStack;
	private Dictionary<string, string> _currentParamsDict;

	private Scene _initScene;
	private Scene _lastScene;
	private Scene _cureentScene;

	public AISceneManager() {
		_loadedSceneStack = new Stack<Scene>();
		_sceneParamsStack = new Stack<Dictionary<string, string>>();
		_currentParamsDict = new Dictionary<string, string>();
	}

	/// <summary>
	/// Falls back to _currentParamsDict only while nothing has been pushed.
	/// </summary>
	public Dictionary<string, string> currentParamsDict {
		get {
			if (_sceneParamsStack.Count > 0) {
				return _sceneParamsStack.Peek();
			}
			return _currentParamsDict;
		}
	}

	public void Init () {
		_initScene = SceneManager.GetActiveScene ();
		SceneManager.sceneLoaded += SceneManager_secneLoaded;
	}

	public void Open(string sceneName, string paramsUrl = null) {
		Dictionary<string, string> paramsDict = new Dictionary<string, string>();
		if (!string.IsNullOrEmpty(paramsUrl)) {
			// Parses query-style text, e.g. "id=5&name=abc" gives id→"5" and name→"abc". A
			// repeated key makes Add throw.
			Regex r = new Regex("(^|&)?(\\w+)=([^&]+)(&|$)?", RegexOptions.Compiled);
			MatchCollection mc = r.Matches(paramsUrl);
			foreach (Match m in mc)
			{
				paramsDict.Add(m.Result("$2"), m.Result("$3"));
			}
		}
		Open (sceneName, paramsDict);
	}
		
	public void Open(string sceneName, Dictionary<string, string> paramsDict) {
		
		Debug.Log ("Open Scene : " + sceneName);
		// -1 means the scene is not in the build settings.
		int buildIndexInScene = SceneUtility.GetBuildIndexByScenePath (sceneName);
		if (buildIndexInScene != -1) {
			// Returns silently while the topmost scene is not yet loaded, such as during an
			// earlier pending load.
			if (!getLastScene().isLoaded) {
				return;
			}
			_lastScene = getLastScene ();
			_currentParamsDict = paramsDict;
			// Only input and audio are switched off here; the whole scene is deactivated later by
			// the sceneLoaded handler.
			DisableSceneSystem (_lastScene);
			_sceneParamsStack.Push(_currentParamsDict);
			StartCoroutine(LoadSceneAsyncCoroutine(sceneName,_lastScene));
		}
		else {
			Debug.LogError ("Don't build this scene : " + sceneName);
		}

	}

	public void OpenScene (string sceneName) {

		SceneManager.LoadScene (sceneName);
	}

	//单场景管理相加的方式可以减弱很多方法，已经依赖于使用自己拼凑的堆栈来管理场景了。
	public void BackScene () {
		// Keeps at least one scene, so backing out of the bottom scene does nothing.
		if (_loadedSceneStack.Count > 1) {
			Scene currentScene = _loadedSceneStack.Pop ();
			Scene lastScene = _loadedSceneStack.Peek ();
			if (lastScene.name.Equals ("MainUIScene")) {
				ScreenResolution.resetRealRatio ();
			}

			SceneManager.SetActiveScene (lastScene);
			SceneManager.UnloadScene (currentScene);

			if (lastScene.IsValid ()) {
				EnableScene (lastScene); // 启动场景
			} else {
				Debug.Log (lastScene.name + " is not valid Scene !!!!!!!!");
			}

			// Landing on this scene steps back once more, so it is skipped.
			if (lastScene.name == "LoadResourceScene")
			{
				ScreenResolution.setOrientation (ScreenOrientation.LandscapeLeft, true);
				this.BackScene ();
			}

			Resources.UnloadUnusedAssets ();
			System.GC.Collect ();
		}

	}

	public string GetParams(string key) {
		string value;
		if (currentParamsDict.TryGetValue(key, out value)) {
			return value;
		}
		return null;
	}

	#region private method

	private IEnumerator LoadSceneAsyncCoroutine (string sceneName, Scene lastScene) {

		AsyncOperation asyncOp = SceneManager.LoadSceneAsync (sceneName, LoadSceneMode.Additive);
		asyncOp.allowSceneActivation = false;

		// With activation held off, Unity stops progress at 0.9 once loading finishes.
		while(asyncOp.progress < 0.9f) {
			yield return new WaitForEndOfFrame();
		}
	
		asyncOp.allowSceneActivation = true;
		yield return new WaitForEndOfFrame();
		Debug.Log("LoadSceneAsyncCoroutine " + sceneName + " isDone" );
	}

	private void SceneManager_secneLoaded(Scene scene, LoadSceneMode mode) {
	
		// Uses _lastScene from Open; before any Open it is a default invalid Scene, which
		// DisableScene skips.
		DisableScene (_lastScene);

		_cureentScene = scene;
		_loadedSceneStack.Push(scene);

		SceneManager.SetActiveScene(scene);

		Debug.Log ("SceneManager_secneLoaded [" + scene.name + "] Loaded. "); 
	}

	private void DisableSceneSystem(Scene scene) {
		GameObject[] root = scene.GetRootGameObjects ();
		int length = root.Length;
		foreach (GameObject go in root) {
			AudioListener audioListener = go.GetComponent<AudioListener>();
			if (audioListener != null) {
				audioListener.enabled = false;
			}
			UnityEngine.EventSystems.EventSystem eventSystem = go.GetComponent<UnityEngine.EventSystems.EventSystem>();
			if (eventSystem != null) {
				eventSystem.enabled = false;
			}
		}
	}

	private void DisableScene(Scene scene) {

		if (!scene.IsValid()) {
			return;
		}
		GameObject[] root = scene.GetRootGameObjects ();
		int length = root.Length;
		foreach (GameObject go in root) {
			go.SetActive (false);
		}
		Debug.Log ("=================DisableScene " + scene.name);
	}

	/// <summary>
	/// Undoes both DisableScene and DisableSceneSystem.
	/// </summary>
	private void EnableScene(Scene scene) {
		GameObject[] root = scene.GetRootGameObjects ();
		int length = root.Length;
		foreach (GameObject go in root) {
			
			go.SetActive (true);
			AudioListener audioListener = go.GetComponent<AudioListener>();
			if (audioListener != null) {
				audioListener.enabled = true;
			}
			UnityEngine.EventSystems.EventSystem eventSystem = go.GetComponent<UnityEngine.EventSystems.EventSystem>();
			if (eventSystem != null) {
				eventSystem.enabled = true;
			}
		}
		Debug.Log ("=================EnableScene " + scene.name);
	}
		
	private Scene getLastScene() {
		// The last entry in Unity's scene list is the most recently added scene.
		Scene s = SceneManager.GetSceneAt(SceneManager.sceneCount - 1);
		return s;
	}

	#endregion
}
