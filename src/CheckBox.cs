/*
 * A toggle built on a Unity Button that switches a child image between two sprites and,
 * optionally, a child label between two strings. Awake finds the children named Image and Text and
 * hooks the button click, Start applies the inspector values, and each click flips the state,
 * redraws it and reports the new value to the registered callback.
 */
using UnityEngine;
using UnityEngine.UI;
public class CheckBox : MonoBehaviour {

    public delegate void onValueChanged(bool check);
    public bool isSelected = false;
    public Sprite defaultSprite;
    public Sprite selectedSprite;
    private Sprite disableSprite;
    private bool isEnable = true;
    public  string defaultStr;
    public  string selectedStr;
    private string disableStr;
    private GameObject imgObj;
    private GameObject textObj;
    private Image image;
    private Button button;
    private Text text;
    private onValueChanged valueChangedCallback;

    /// <summary>
    /// Only one callback is held; a later call replaces the earlier one.
    /// </summary>
    public void setValueChangedCallback(onValueChanged callback)
    {
        valueChangedCallback = callback;
    }
    void Awake()
    {
        // Both children must exist, since their components are fetched right after without checks.
        imgObj = GameObjectPanelExtend.getChildByName(this.gameObject, "Image");
        textObj = GameObjectPanelExtend.getChildByName(this.gameObject, "Text");
        button = this.gameObject.GetComponent<Button>();

        image = imgObj.GetComponent<Image>();
        text = textObj.GetComponent<Text>();
        button.onClick.AddListener(onButtonClick);
    }
    // Use this for initialization
    void Start () {
        init();
	}

     private void init()
    {
        setEnable(isEnable);
        setSelected(isSelected);
    }

    /// <summary>
    /// Redraws and stores the state without raising the callback, so only clicks notify.
    /// </summary>
    public void setSelected(bool selected)
    {
       
        if (image != null)
        {
            if (selected)
            {
                image.sprite = selectedSprite;
            }
            else
            {
                image.sprite = defaultSprite;
            }
        }
        
        // The label changes only when both strings are set; otherwise it keeps whatever it shows.
        if(text != null && !string.IsNullOrEmpty(defaultStr) && !string.IsNullOrEmpty(selectedStr)) {
            if (selected)
            {
                text.text = selectedStr;
            }
            else {
                text.text = defaultStr;
            }
        }
        this.isSelected = selected;
    }

    /// <summary>
    /// Only the button's interactable flag changes; sprite and text stay as they are.
    /// </summary>
    public void setEnable(bool enable)
    {
        if(disableSprite != null)
        {  
        }
        button.interactable = enable;
        this.isEnable = enable;
    }

    private void onButtonClick()
    {
        // The state flips before the callback runs, so the callback receives the new value.
        isSelected = !isSelected;
        setSelected(isSelected);
        if (valueChangedCallback != null)
        {
            valueChangedCallback(this.isSelected);
        }
    }
    
	// Update is called once per frame
	void Update () {
	
	}
}
