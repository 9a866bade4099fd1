/*
 * Sets a 60 fps target once the app finishes launching.
 */
using UnityEngine;

public class AppManager : UnitySingleton<AppManager>
{
	public void ApplicationDidFinishLaunching() {
		Application.targetFrameRate = 60;
	}

	private void OnApplicationPause(bool pauseStatus)
	{

	}
}
