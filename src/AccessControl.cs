/*
 * At Start it finds the object named Panel and caches its AIGameManager, and AccessCon then sends
 * the first path to AnalysisData and the second to addAudioTrackName.
 */
using UnityEngine;
using UnityEngine.UI;

public class AccessControl : MonoBehaviour {

        GameObject panelObj ;
        AIGameManager panelManagerIns;

	    void Start () {
            panelObj = GameObject.Find("Panel");
            panelManagerIns = panelObj.GetComponent<AIGameManager>();
	    }
	
	    void Update () {
	
	    }
		/// <summary>
		/// panelManagerIns is only assigned in Start, so calling this before Start runs fails.
		/// </summary>
		public void AccessCon(string ralvebexPath,string bgMusicPth)
		{
			panelManagerIns.AnalysisData(ralvebexPath);
			panelManagerIns.addAudioTrackName(bgMusicPth);
		}
}
