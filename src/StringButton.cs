/*
 * Toggles like a key button, but draws with sprites: the checked and unchecked backgrounds come
 * from inspector fields and the label comes from tuner sprites. setStringName splits a note name
 * into a letter and an optional accidental. A single letter shows in the name child; a letter with
 * an accidental shows in name1 together with a flat or sharp sprite. Clicks arrive through an
 * event-trigger listener, and the pointer data it carries is not used.
 */
using UnityEngine;

public class StringButton : MonoBehaviour {
	private GameObject nameObj;
	private GameObject name1Obj;
	private GameObject bgImgObj;
	private GameObject selectedFlagObj;

	public Sprite spUncheck;
	public Sprite spChecked;

	public Sprite sp_b_l;
	public Sprite sp_sharp;

    private bool isEnable = true;

	private GameObject subNameObj;

	public delegate void onStringClick(int index,bool check);

	/// <summary>
	/// Shared by every StringButton; initRes fills it from the singleton the first time it is
	/// needed.
	/// </summary>
	public static CCStaveSpriteSet spriteSet;

	private bool isAuto = false;

	private int StringIndex = 1;

	private bool isChecked=false;

	private bool isSelected = false;

	private string nameStr;

	private onStringClick stringClick;

	void Awake () {

		initRes ();

		bgImgObj = gameObject.getChildByName("bgImg");
		nameObj = gameObject.getChildByName("name");
		name1Obj = gameObject.getChildByName("name1");
		selectedFlagObj = bgImgObj.getChildByName("SelectedFlagImg");

	}
	
	// Use this for initialization
	void Start () {
		EventTriggerListener.Get (gameObject).onClick = OnClick;
	}

	/// <summary>
	/// Loads the flat and sharp sprites from the chord-name set only when the inspector left them
	/// empty.
	/// </summary>
	void initRes(){
		if (spriteSet == null) {
			spriteSet = Singleton<CCStaveSpriteSet>.Instance;
		}
		if (sp_b_l == null) {
			sp_b_l = spriteSet.getChordNameSprite ("b");
		}
		if (sp_sharp == null) {
			sp_sharp = spriteSet.getChordNameSprite ("#");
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
	/// The pointer data is ignored; the click is handled as a plain toggle, and only when enabled.
	/// </summary>
	public void OnClick(GameObject obj,UnityEngine.EventSystems.PointerEventData data){
		if (isEnable) {
			isChecked = !isChecked;
			if(stringClick!=null){
				stringClick (StringIndex, isChecked);
			}

			check (isChecked);
		}
	}

    /// <summary>
    /// Looks the children up again if they are still null, so the label can be set before Awake has
    /// found them.
    /// </summary>
    public void setStringName(string name)
    {
		string nameSub = name;
		nameStr = name;

		if (nameObj == null) {
			nameObj = gameObject.getChildByName ("name");
		}
		if (name1Obj == null) {
			name1Obj = gameObject.getChildByName ("name1");
		}
		if (subNameObj == null) {
			subNameObj = name1Obj.getChildByName("Image");
		}
		
		if (!string.IsNullOrEmpty(name))
        {
			// Only the first two characters are read. For example, "Bb" shows a B sprite in name1
			// with the flat sprite, and "C#" shows C with the sharp sprite. Any second character
			// other than "b" gets the sharp sprite.
			if (name.Length > 1) {
				nameSub = name.Substring (0, 1);
				string name2 = name.Substring (1, 1);

				Sprite spt = GameObjectPanelExtend.clone<Sprite> (spriteSet.getTunerSprite (nameSub), false, string.Empty);
				name1Obj.setSpriteWithoutChangeSize (spt);
				if (name2.Equals ("b")) {
					subNameObj.setSprite (sp_b_l,true);

				} else {
					subNameObj.setSprite (sp_sharp,true);
				}
				name1Obj.setVisible (true);
				nameObj.setVisible (false);



			} else {

				// A single-character name uses the name child and hides name1.
				Sprite spt = GameObjectPanelExtend.clone<Sprite> (spriteSet.getTunerSprite (nameSub), false, string.Empty);
				nameObj.setSpriteWithoutChangeSize (spt);
				nameObj.setVisible (true);
				name1Obj.setVisible (false);

			}



	

        }
        else
        {
			// An empty name only swaps in the transparent sprite and leaves the visibility of name
			// and name1 as it was.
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
    /// A disabled button is drawn at 40% alpha and ignores clicks.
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
	/// Swaps the background sprite and uses black text when checked and white text when unchecked.
	/// As with KeyButton, nothing changes visually while the component is inactive.
	/// </summary>
	public void check(bool check){
        isChecked = check;
        if(isActiveAndEnabled)
        {
            if (check)
            {
				bgImgObj.setSpriteWithoutChangeSize(spChecked);
				nameObj.setColor (Color.black);
				name1Obj.setColorAll (Color.black);
            }
            else
            {
				bgImgObj.setSpriteWithoutChangeSize(spUncheck);
				nameObj.setColor(Color.white);
				name1Obj.setColorAll (Color.white);
            }
        }
	}

	// Update is called once per frame
	void Update () {
	}

}
