/*
 * A course card. Refresh fills texts and images from HightCourceData and hides the card when the
 * name is the string "null". UpdataState is called as the list scrolls: the current card grows and
 * brightens with the scale value, and other cards fall back to resting size and alpha.
 */
using UnityEngine;
using UnityEngine.UI;
using UtilExtend;
using UnityEngine.EventSystems;

public class HightCourseItem : ItemBase {

	int rotateInt = 0;

	public Image courseiconIma;
	public Image teachericonIma;
	public Button clickthisBtn;

	public Text priceTxt;
	public Text curtotalTxt;

	public Text coursenameTxt;
	public Text teacherTxt ;
	public Text studennumTxt;
	public CanvasGroup diCanvasGroup;
	public CanvasGroup ticonCanvasGroup;
	public HightCourceData courseData;

	bool isunlock = false;

	public void Refresh(HightCourceData data)
	{
		courseData = data;

		if (data.coursenameStr == "null") {
			thisGo.SetActive (false);
			return;
		}
		base.gameObject.SetActive (true);
		isunlock = data.isunlock;
		// When the counts are equal the card shows the completed text in translucent white;
		// otherwise it shows current/total, such as "3/15".
		if (data.curcourselessonnumInt == data.courselessonnumInt) {
			curtotalTxt.text = "已完成";
			curtotalTxt.color = Util.hexToColor ("FFFFFF9D");
		} else {
			curtotalTxt.text = data.curcourselessonnumInt.ToString () + "/" + data.courselessonnumInt.ToString ();
			curtotalTxt.color = Color.white;
		}
		// Unlocked cards show progress and locked cards show the price; a price of 0 shows the
		// free label.
		curtotalTxt.gameObject.SetActive (isunlock);
		priceTxt.text = data.coursePriceFloat==0?"免费": "¥" + data.coursePriceFloat.ToString ();
		priceTxt.gameObject.SetActive (!isunlock);

		coursenameTxt.text = data.coursenameStr;
		studennumTxt.text = data.coursestudynumInt.ToString ();

		Teacher teacher = data.Teacher;

		if(teacher!=null)
		{
			teacherTxt.text=teacher.teachername;
			Singleton<LoadManager>.Instance.LoadImage(teacher.iconUrlStr,teachericonIma);
		}
		Singleton<LoadManager>.Instance.LoadImage(data.iconUrl,courseiconIma);
	}

	public void UpdataState(bool iscur,float scale)
	{
		if (iscur) {
			// scale maps linearly from 0 to 405: size goes from 0.78 to 1, and alphas from 0.5 and
			// 0.66 to 1. A scale of 202.5 gives size 0.89 and a backing alpha of 0.75.
			float sizef = scale / 405 * (1 - 0.78f) + 0.78f;
			diCanvasGroup.alpha = scale / 405 * (1 - 0.5f) + 0.5f;
			ticonCanvasGroup.alpha = scale / 405 * (1 - 0.66f) + 0.66f;
			transform.localScale = new Vector3 (sizef, sizef, 1);
		} else {
			// rotateInt counts non-current calls from 0 to 9, so resting values are reapplied only
			// on every tenth call.
			if(rotateInt==0)
			{
				diCanvasGroup.alpha = 0.5f;
				ticonCanvasGroup.alpha = 0.66f;
				transform.localScale =new Vector2(0.78f,0.78f);
			}
			rotateInt++;
			if (rotateInt == 10) {
				rotateInt = 0;
			}
		}
	}
}
