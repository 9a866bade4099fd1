/*
 * Two-state switch control. Awake finds the background image and label. Start registers a click
 * handler, and each click flips the state, calls the registered callback with the new state, then
 * redraws. setTurnOn sets the state and redraws without calling the callback. Nothing is drawn
 * until a click or setTurnOn.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ToggleSwitch : MonoBehaviour
{
    private GameObject backgroudObj;
    private GameObject textObj;

    private Image bgImg;

    private Text text;

    private bool isTrunOn = true;

    public Sprite turnOnSprite;
    public Sprite turnOffSprite;

    /// <summary>
    /// The label is white when on and gray when off.
    /// </summary>
    Color32 turnOnColor = new Color32(255, 255, 255, 255);
    Color32 turnOffColor = new Color32(119, 119, 119, 255);

    DelegateModel.BoolCallback switchCallback;
    public void setCallBack(DelegateModel.BoolCallback callback)
    {
        switchCallback = callback;
    }

    void Awake()
    {
        backgroudObj = gameObject.getChildByName("background");
        textObj = gameObject.getChildByName("Text");

        bgImg = backgroudObj.GetComponent<Image>();

        text = textObj.GetComponent<Text>();
    }
    // Use this for initialization
    void Start ()
    {
        EventTriggerListener.Get(gameObject).onClick = onClick;
    }

    /// <summary>
    /// The callback runs before updateUI, so it sees the new state while the old look is still
    /// shown.
    /// </summary>
    void onClick(GameObject obj, PointerEventData data)
    {
        isTrunOn = !isTrunOn;

        if (switchCallback != null)
        {
            switchCallback(isTrunOn);
        }

        updateUI();
    }

    bool isToggleOn()
    {
        return isTrunOn;
    }

    public void setTurnOn(bool bTurnOn)
    {
        isTrunOn = bTurnOn;
        updateUI();
    }

    /// <summary>
    /// Besides swapping text, color and sprite, the label moves right-aligned when on and
    /// left-aligned when off.
    /// </summary>
    void updateUI()
    {
        if (isTrunOn)
        {
            text.text = "自动";
            text.color = turnOnColor;
            text.alignment = TextAnchor.MiddleRight;
            backgroudObj.setSprite(turnOnSprite);
        }
        else
        {
            text.text = "手动";
            text.color = turnOffColor;
            text.alignment = TextAnchor.MiddleLeft;
            backgroudObj.setSprite(turnOffSprite);
        }
    }


    void Update ()
    {
        
	}
}
