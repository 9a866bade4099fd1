/*
 * Shows a guide overlay once: its button hides it and saves 1 under TipsFlag in PlayerPrefs, so
 * each later OnEnable hides it at once.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChordLibraryGuide : MonoBehaviour
{
    const string TipsFlag = "chord_libary_guide_0";

    public GameObject guideBtnObj;

    void Awake()
    {
        ClickListener.Get(guideBtnObj).onClickAction = onGuideClick;
    }

	// Use this for initialization
	void Start () 
    {
	
	}

    void OnEnable()
    {
        // An unset key reads as 0, so the guide stays visible.
        if(PlayerPrefs.GetInt(TipsFlag)==1)
        {
            GameObjectPanelExtend.setVisible(gameObject, false);
            return;
        }
    }
    
    void onGuideClick()
    {
        GameObjectPanelExtend.setVisible(gameObject, false);
        PlayerPrefs.SetInt(TipsFlag, 1);
    }
	
    // Update is called once per frame
	void Update () {
	
	}
}
