/*
 * A toggleable key button. When enabled, a click flips its checked state, reports the index and
 * the new state to the registered callback, and recolours the button. Awake finds the children
 * bgImg, name and name1, plus SelectedFlagImg under bgImg, and every later method works on these.
 * The sprite set is shared statically by all instances, and the label shows the name as text and
 * the resource key as a solfege sprite.
 */
using UnityEngine;

public class KeyButton : MonoBehaviour {

	/// <summary>
	/// Shared by every KeyButton; the first instance to wake fills it from the singleton.
	/// </summary>
	public static CCStaveSpriteSet spriteSet;

	private GameObject nameObj;
	private GameObject name1Obj;
	private GameObject bgImgObj;
	private GameObject selectedFlagObj;

	private GameObject subNameObj;

	public delegate void onStringClick(int index,bool check);

    private bool isEnable = true;

    /// <summary>
    /// Background colour of a checked key; its text turns white.
    /// </summary>
    private Color32 clorCheck = new Color32(119, 60, 255, 255);
	private Color32 clorName  = new Color32(51, 51, 51, 255);

	private bool isAuto = false;

	/// <summary>
	/// Index reported to the click callback; it is 1 until set through index.
	/// </summary>
	private int StringIndex=1;

	private bool isChecked=false;

	private bool isSelected = false;

	private string nameStr;

	private onStringClick stringClick;

	void Awake(){
		initRes ();

		bgImgObj = gameObject.getChildByName("bgImg");
		nameObj = gameObject.getChildByName("name");
		name1Obj = gameObject.getChildByName("name1");
		selectedFlagObj = bgImgObj.getChildByName("SelectedFlagImg");

	}

	// Use this for initialization
	void Start () {
		// Attached in Start, after Awake has located the child objects.
		ClickListener.Get (gameObject).onClick = OnClick;
	}

	void initRes(){
		if (spriteSet == null) {
			spriteSet = Singleton<CCStaveSpriteSet>.Instance;
		}
	}

	public bool isCheck{
		get{ 
			return isChecked; 
		}
	}

    public int index { 
		get{ 
			return StringIndex; 
		} 
		set{
			StringIndex = value;
		}
	}

	public onStringClick clickImpl{
		set{
			stringClick = value;
		}
	}

	public bool getIsSelected(){
		return isSelected;
	}
		
	/// <summary>
	/// The callback runs before the colours change and receives the new state; for example, the
	/// first click on an unchecked key passes true. A disabled button ignores clicks completely.
	/// </summary>
	public void OnClick(GameObject obj){
		if (isEnable) {
			isChecked = !isChecked;
			if(stringClick!=null){
				stringClick (StringIndex, isChecked);
			}

			check (isChecked);
		}
	}

    /// <summary>
    /// A null or empty name clears the text. An empty resName shows the transparent sprite, so the
    /// previous label sprite is replaced.
    /// </summary>
    public void setStringName(string name, string resName)
    {
        nameStr = name;
		if (!string.IsNullOrEmpty (name)) {
			name1Obj.setText (name, false);
		} else {
			name1Obj.setText (string.Empty, false);
		}


        if (!string.IsNullOrEmpty(resName))
        {
			Sprite spt = spriteSet.getSolfegeSprite (resName);

			nameObj.setSpriteWithoutChangeSize (spt);
        }
        else
        {
			nameObj.setSpriteWithoutChangeSize (spriteSet.transparent);
        }
    }

	/// <summary>
	/// Returns early when there is no SelectedFlagImg child, and isSelected is then left unchanged.
	/// </summary>
	public void setSelect (bool selected){
		if (selectedFlagObj == null) {
			return;
		}

		isSelected=selected;


		if (selectedFlagObj != null) {
			selectedFlagObj.setVisible (selected);
		}
	}
    /// <summary>
    /// A disabled button is drawn at 40% alpha and ignores clicks, but its checked state is kept.
    /// </summary>
    public void setEnable(bool enable)
    {
        isEnable = enable;

        if (isEnable)
        {
			nameObj.setAlphaAll (1);
			name1Obj.setAlphaAll (1);
			bgImgObj.setAlphaAll (1);
        }
        else
        {
			nameObj.setAlphaAll (0.4f);
			name1Obj.setAlphaAll (0.4f);
			bgImgObj.setAlphaAll (0.4f);
        }
    }

	/// <summary>
	/// The flag is always stored, but the colours change only while the component is active and
	/// enabled.
	/// </summary>
	public void check(bool check){
        isChecked = check;
        if(isActiveAndEnabled)
        {
            if (check)
            {
				bgImgObj.setColor(clorCheck);
				nameObj.setColor (Color.white);
				name1Obj.setColorAll (Color.white);
            }
            else
            {
				bgImgObj.setColor(Color.white);
				nameObj.setColor(clorName);
				name1Obj.setColorAll (clorName);
            }
        }
	}

	// Update is called once per frame
	void Update () {
	}

}
