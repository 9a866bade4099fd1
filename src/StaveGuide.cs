/*
 * Runs a first-use guide over the stave screen in two parts, vertical tips and then a three-step
 * button tour, and saves a PlayerPrefs flag as each part finishes. OnEnable opens the first part
 * that is not finished. Every guide target and clone button shares onGuideClick, which moves
 * forward by checking which tips object is visible.
 */
using UnityEngine;

public class StaveGuide : MonoBehaviour
{
    /// <summary>
    /// Each key is set to 1 when its part is finished. A missing key reads as 0, so a new install
    /// shows the guide.
    /// </summary>
    const string verticalTipsFlag = "stave_vertical_guide";
    const string buttonTipsFlag = "stave_button_guide";

    public GameObject guideBtnObj;
    public GameObject verticalTipsObj;
    public GameObject buttonTipsObj;
    public GameObject objectContainerObj;
    public GameObject verticalBtnCloneObj;
    public GameObject modeChangeCloneObj;
    public GameObject cycleButtonCloneObj;
    public GameObject moreButtonCloneObj;
    public GameObject modeChangeTipsObj;
    public GameObject cycleButtonTipsObj;
    public GameObject moreButtonTipsObj;

    void Awake()
    {
        initListener();
    }

    void initListener()
    {
        ClickListener.Get(guideBtnObj).onClickAction = onGuideClick;

        ClickListener.Get(verticalBtnCloneObj).onClickAction = onGuideClick;
        ClickListener.Get(modeChangeCloneObj).onClickAction = onGuideClick;
        ClickListener.Get(cycleButtonCloneObj).onClickAction = onGuideClick;
        ClickListener.Get(moreButtonCloneObj).onClickAction = onGuideClick;
    }

    void OnEnable()
    {
        // When both parts are done the guide is hidden; otherwise the vertical tips come before
        // the button tips.
        if (PlayerPrefs.GetInt(verticalTipsFlag) == 1 && PlayerPrefs.GetInt(buttonTipsFlag) == 1)
        {
            gameObject.setVisible(false);
        }
        else
        {
            gameObject.setVisible(true);
            if (PlayerPrefs.GetInt(verticalTipsFlag) != 1)
            {
                showVerticalTips();
            }
            else if (PlayerPrefs.GetInt(buttonTipsFlag) != 1)
            {
                showButtonTips();
            }
        }
    }

    void showVerticalTips()
    {
        if (PlatformUtil.isiPhoneX())
        {
            // On iPhone X the vertical button clone is moved to x 50.
            verticalBtnCloneObj.setPositionX(50);
        }
        verticalBtnCloneObj.setVisible(true);
        verticalTipsObj.setVisible(true);
        buttonTipsObj.setVisible(false);
        objectContainerObj.setVisible(false);
    }

    void showButtonTips()
    {
        verticalBtnCloneObj.setVisible(false);
        verticalTipsObj.setVisible(false);
        buttonTipsObj.setVisible(true);
        objectContainerObj.setVisible(true);
        modeChangeCloneObj.setVisible(true);
        modeChangeTipsObj.setVisible(true);
    }

    void onGuideClick()
    {
        // The steps run vertical tips, then mode change, cycle and more. The last branch handles
        // the more step and any other state, and ends the guide.
        if (verticalTipsObj.isVisible())
        {
            // This flag is saved as soon as the vertical part closes, so a later enable starts at
            // the button tour.
            PlayerPrefs.SetInt(verticalTipsFlag, 1);
            showButtonTips();
        }
        else if(modeChangeTipsObj.isVisible())
        {
            modeChangeCloneObj.setVisible(false);
            modeChangeTipsObj.setVisible(false);
            cycleButtonTipsObj.setVisible(true);
            cycleButtonCloneObj.setVisible(true);
        }
        else if(cycleButtonTipsObj.isVisible())
        {
            cycleButtonTipsObj.setVisible(false);
            cycleButtonCloneObj.setVisible(false);
            moreButtonCloneObj.setVisible(true);
            moreButtonTipsObj.setVisible(true);
        }
        else
        {
            moreButtonCloneObj.setVisible(false);
            moreButtonTipsObj.setVisible(false);
            // The button flag is saved only after the last step, so leaving partway restarts the
            // tour at mode change.
            PlayerPrefs.SetInt(buttonTipsFlag, 1);
            gameObject.setVisible(false);
        }
    }

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
