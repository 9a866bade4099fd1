/*
 * Configures one shared tips panel for the kind of message held in the Tipsmanager singleton.
 * Start reads the tip type and content once, shows only the child groups that type uses, fills
 * texts and sprites, and wires buttons. Click handlers then read or write Tipsmanager again: they
 * toggle purchase extras, recompute the price line, pick a VIP option, or run confirm and cancel
 * callbacks. Update spins the wait icon and closes a plain text tip on its own after about two
 * seconds. buyVipData carries each VIP choice's labels and callback.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

public class TipsPanle : MonoBehaviour {

    public Image tipsImage;
    public Image btnImage;
    public Image waitImage;

    public Image stateiconImage3;
    public Image stateiconImage1;
    public Image teacherIconImage;


    public Image good1confirmImage; // 尝鲜课确认开关
    public Image good2confirmImage;//提分课确认开关

    /// <summary>
    /// Degrees added around the z axis each frame to spin the wait icon, so the speed depends on
    /// frame rate.
    /// </summary>
    Vector3 rotateV3 = new Vector3(0, 0, -10);

    /// <summary>
    /// Seconds a plain text tip has been shown, summed in Update.
    /// </summary>
    float tiptimefloat;

    public Button confirmBtn;
    public Button closeBtn;
    public Button good1Btn;
    public Button good2Btn;
    public Button messageConfirmBtn;
    public Button messageCancleBtn;

    public Text waitTxt;
    public Text tipsTxt;

    public Text titleTxt1;
    public Text titleTxt2;

    public Text buyQaTitleTxt;
    public Text buyQanumTxt;
    public Text buyQapriceTxt;

    public Text QaovernumTxt;//购买答疑
    public Text QaovertimeTxt;//购买答疑

    public Text TipdesTxt1;
    public Text TipdesTxt2;

    public Text confirmnameTxt;//确认按钮名字

    public Text buycoursetotalTxt;

    public Text good1des;//尝鲜课描述

    public Text good2des;//提分课描述

    public Text good1price;

    public Text good2price;

    public Text messageBoxTitleTxt;
    public Text messageBoxMessafeTxt;

    public TipType tiptype;
    public GameObject messageGo;
    public GameObject tipGo1;
    public GameObject tipGo2;
    public GameObject commonGo;
    public GameObject buyvipGo;
    public GameObject helpforteacherGo;
    public GameObject QAGo;
    public GameObject overQAGo;
    public GameObject coverNode;
    public GameObject buycourseGo;
    public GameObject logoAnimation;
    public GameObject messageBoxGo;

    /// <summary>
    /// VIP options copied from Tipsmanager in Start; CliclVipItem indexes into this array by button
    /// name.
    /// </summary>
    private buyVipData[] vipdataArr;


    private void Start ()
    {
        // The tip type is read once here, so Tipsmanager must hold the type and its content before
        // this panel starts; changing them afterwards does not reconfigure it.
        tiptype = Singleton<Tipsmanager>.Instance.tipetype;

        EventTriggerListener.Get(closeBtn.gameObject).onClick = Close;

        EventTriggerListener.Get(confirmBtn.gameObject).onClick = clickConfirm;
        tipsTxt.gameObject.SetActive(tiptype == TipType.none);

        // Each group's visibility is a direct test on the tip type. For example, wait shows the
        // message group, the spinner, the wait text and the dark cover, but not the common frame.
        messageGo.SetActive(tiptype == TipType.none || tiptype == TipType.wait);
        tipGo1.SetActive(tiptype == TipType.update || tiptype == TipType.teacher);
        tipGo2.SetActive(tiptype == TipType.warning || tiptype == TipType.succeed);
        waitImage.gameObject.SetActive(tiptype == TipType.wait);
        waitTxt.gameObject.SetActive(tiptype == TipType.wait);
        commonGo.SetActive(tiptype != TipType.wait && tiptype != TipType.none && tiptype != TipType.logoAnimation);
        coverNode.SetActive(tiptype != TipType.none);
        logoAnimation.SetActive(tiptype == TipType.logoAnimation);

        if (tiptype == TipType.none)
        {
            tipsTxt.text = Singleton<Tipsmanager>.Instance.messageStr;
            // The bubble fits the text width: a preferred width of 100 gives a 120x40 text box on
            // a 150x56 background.
            var w = tipsTxt.preferredWidth;
            tipsTxt.GetComponent<RectTransform>().sizeDelta = new Vector2(w + 20, 40);
            tipsImage.GetComponent<RectTransform>().sizeDelta = new Vector2(w + 50, 56);
        }
        else if (tiptype == TipType.wait)
        {
            waitTxt.text = Singleton<Tipsmanager>.Instance.messageStr;
            // When tipsTxt is empty the background stays at 200x150. Otherwise it grows with the
            // wait text: a preferred height of 40 gives a 260x50 text box on a 300x190 background.
            if (string.IsNullOrEmpty(tipsTxt.text))
            {
                tipsImage.GetComponent<RectTransform>().sizeDelta = new Vector2(200, 150);
            }
            else
            {
                var p = waitTxt.preferredHeight;
                waitTxt.GetComponent<RectTransform>().sizeDelta = new Vector2(260, p + 10);
                tipsImage.GetComponent<RectTransform>().sizeDelta = new Vector2(300, 150 + p);
            }
                
        }
        else if (tiptype == TipType.buycourse)
        {
            buycourseGo.SetActive(true);

            // The starting total shows the course price plus the second extra's price, matching
            // the second extra being preselected below.
            buycoursetotalTxt.text = "￥"+ Singleton<Tipsmanager>.Instance.coursepriceFloat.ToString() + "+"+Singleton<Tipsmanager>.Instance.good2priceFloat.ToString();
            good1des.text = Singleton<Tipsmanager>.Instance.good1desStr;
            good2des.text = Singleton<Tipsmanager>.Instance.good2desStr;
            good1price.text = Singleton<Tipsmanager>.Instance.good1priceFloat.ToString();
            good2price.text = Singleton<Tipsmanager>.Instance.good2priceFloat.ToString();


            confirmnameTxt.text = Singleton<Tipsmanager>.Instance.btnnameStr;

            // The second extra starts selected: its check sprite, its flag and the starting total
            // all assume it.
            PanelManager.Instance.overrideSprite(good2confirmImage, "queren");

            EventTriggerListener.Get(good1Btn.gameObject).onClick = CkicGood1;
            EventTriggerListener.Get(good2Btn.gameObject).onClick = CkicGood2;
            Singleton<Tipsmanager>.Instance.isgood2buy = true;
            // Moves the shared confirm button down to sit below the purchase options.
            commonGo.transform.Find("Btn").transform.localPosition = new Vector3(0, -130);
        }
        else if (tiptype == TipType.messageBox || tiptype == TipType.messageBoxWithData)
        {
            // Message boxes use their own frame, so the common frame is hidden even though the
            // group test above showed it for these types.
            commonGo.SetActive(false);
            messageBoxGo.SetActive(true);
            if (messageBoxGo != null)
            {
                // Pops the box in by tweening its scale from 0.1 to 1 over 0.3 seconds.
                messageBoxGo.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
                messageBoxGo.transform.DOScale(new Vector3(1, 1, 1), 0.3f).SetEase(Ease.InOutSine);
            }
            messageBoxTitleTxt.text = Singleton<Tipsmanager>.Instance.Titlesr;
            messageBoxMessafeTxt.text = Singleton<Tipsmanager>.Instance.messageStr;

            messageConfirmBtn.GetComponentInChildren<Text>().text = Singleton<Tipsmanager>.Instance.confirmstr;
            messageCancleBtn.GetComponentInChildren<Text>().text = Singleton<Tipsmanager>.Instance.cancelStr;

            // Confirm closes the panel first. A plain message box then runs ConfirmCallback, while
            // a data box marks tipsData.bRet true and passes tipsData to dataCallback.
            messageConfirmBtn.onClick.AddListener(delegate 
            {
                AudioHelper.Instance.PlaySoundEffect(AudioHelper.SoundEffect.Open);
                PanelManager.Instance.Close(UIName.TipsPanle);
                if (tiptype == TipType.messageBox)
                {
                    if (Singleton<Tipsmanager>.Instance.ConfirmCallback != null)
                        Singleton<Tipsmanager>.Instance.ConfirmCallback();
                }
                else
                {
                    Singleton<Tipsmanager>.Instance.tipsData.bRet = true;
                    if (Singleton<Tipsmanager>.Instance.dataCallback != null)
                        Singleton<Tipsmanager>.Instance.dataCallback(Singleton<Tipsmanager>.Instance.tipsData);
                }
            });
            // Cancel mirrors confirm, but for a data box bRet is set to false only when
            // dataCallback exists.
            messageCancleBtn.onClick.AddListener(delegate
            {
                AudioHelper.Instance.PlaySoundEffect(AudioHelper.SoundEffect.Close);
                PanelManager.Instance.Close(UIName.TipsPanle);
                if (tiptype == TipType.messageBox)
                {
                    if (Singleton<Tipsmanager>.Instance.CancelCallback != null)
                        Singleton<Tipsmanager>.Instance.CancelCallback();
                }
                else
                {
                    if (Singleton<Tipsmanager>.Instance.dataCallback != null)
                    {
                        Singleton<Tipsmanager>.Instance.tipsData.bRet = false;
                        Singleton<Tipsmanager>.Instance.dataCallback(Singleton<Tipsmanager>.Instance.tipsData);
                    }
                }
            });
        }
        else
        {
            // Every remaining type uses the common frame with a labeled, colored confirm button,
            // then shows its own group.
            confirmnameTxt.text = Singleton<Tipsmanager>.Instance.btnnameStr;
            btnImage.color = Singleton<Tipsmanager>.Instance.btnColor;
            if (tiptype == TipType.QA)
            {
                QAGo.SetActive(true);
                buyQaTitleTxt.text = Singleton<Tipsmanager>.Instance.Titlesr;
                buyQapriceTxt.text = Singleton<Tipsmanager>.Instance.QApriceStr;
                buyQanumTxt.text = Singleton<Tipsmanager>.Instance.QAnumStr;
            }
            else if (tiptype == TipType.QAOverplus)
            {

                overQAGo.SetActive(true);
                QaovernumTxt.text = Singleton<Tipsmanager>.Instance.overQAnumStr;
                QaovertimeTxt.text = Singleton<Tipsmanager>.Instance.QAtimestr;
            }
            else if (tiptype == TipType.buyvip)
            {
                // VIP choices are bought through their own item buttons, so the common confirm
                // button is hidden.
                commonGo.transform.Find("Btn").gameObject.SetActive(false);
                vipdataArr = Singleton<Tipsmanager>.Instance.buyvipdataArr;

                buyvipGo.SetActive(true);

                // Three slots are looked up by the child names di/1 to di/3, and missing slots are
                // skipped. A non-null vipdataArr needs at least three entries. Each slot's price
                // and time children must exist, because the null checks test the Text component,
                // not the child.
                for(int i=0;i<3;i++)
                {
                    var t = buyvipGo.transform.Find("di/" + (i + 1).ToString());
                    if(t!=null)
                    {
                        var txt1 = t.Find("price").GetComponent<Text>();
                        if(txt1!=null)
                        {
                            if(vipdataArr!=null)
                                txt1.text = vipdataArr[i].priceStr;
                        }
                        var txt2 = t.Find("time").GetComponent<Text>();
                        if (txt2 != null)
                        {
                            if (vipdataArr != null)
                                txt2.text = vipdataArr[i].timeStr;
                        }
                            
                        var btn = t.GetComponent<Button>();
                        if(btn!=null)
                        {
                            // The slot's object name, 1 to 3, becomes the option number in
                            // CliclVipItem.
                            EventTriggerListener.Get(btn.gameObject).onClick = CliclVipItem;
                        }

                    }
                }

            }
            else
            {
                // Title and description go into both tip layouts, since either group may be the
                // visible one.
                titleTxt1.text = Singleton<Tipsmanager>.Instance.Titlesr;
                titleTxt2.text = Singleton<Tipsmanager>.Instance.Titlesr;

                TipdesTxt1.text = Singleton<Tipsmanager>.Instance.tipdesStr;
                TipdesTxt2.text = Singleton<Tipsmanager>.Instance.tipdesStr;
                // Warning swaps the state icon sprite; teacher also shows its extra group and uses
                // a different icon.
                if (tiptype == TipType.warning)
                {
                    PanelManager.Instance.overrideSprite(stateiconImage3, "WarningTip");

                }
                else if (tiptype == TipType.teacher)
                {
                    helpforteacherGo.SetActive(true);
                    PanelManager.Instance.overrideSprite(stateiconImage1, "zidi");
                }
            }
        }
        
        
    }

    private void CliclVipItem(GameObject go, PointerEventData eventData)
    {
        // The clicked slot's name is its 1-based number, so slot "2" calls
        // vipdataArr[1].callback(1). A name that is not an integer makes int.Parse throw.
        int a = int.Parse(go.name);
        Debug.Log(a);
        vipdataArr[a-1].callback(a-1);
    }


    private void CkicGood1(GameObject go, PointerEventData eventData)
    {
        // Toggles the first extra's flag in Tipsmanager, shows the matching check sprite, then
        // rebuilds the total.
        Singleton<Tipsmanager>.Instance.isgood1buy = !Singleton<Tipsmanager>.Instance.isgood1buy;
        if (Singleton<Tipsmanager>.Instance.isgood1buy)
            PanelManager.Instance.overrideSprite(good1confirmImage, "queren");
        else
            PanelManager.Instance.overrideSprite(good1confirmImage, "weiqueren");
        Refreshcoursetotal();
    }

    private void CkicGood2(GameObject go, PointerEventData eventData)
    {
        // Same toggle for the second extra.
        Singleton<Tipsmanager>.Instance.isgood2buy = !Singleton<Tipsmanager>.Instance.isgood2buy;
        if (Singleton<Tipsmanager>.Instance.isgood2buy)
            PanelManager.Instance.overrideSprite(good2confirmImage, "queren");
        else
            PanelManager.Instance.overrideSprite(good2confirmImage, "weiqueren");
        Refreshcoursetotal();
    }

    /// <summary>
    /// Builds the price line as the course price plus the sum of the selected extras. With course
    /// 99 and extras 10 and 20, both selected gives ￥99+30, only the first gives ￥99+10, and
    /// neither gives ￥99.
    /// </summary>
    private void Refreshcoursetotal()
    {
        var t= "￥" + Singleton<Tipsmanager>.Instance.coursepriceFloat.ToString();
        if (Singleton<Tipsmanager>.Instance.isgood1buy)
        {
            if (Singleton<Tipsmanager>.Instance.isgood2buy)
            {
                t = t + "+" + (Singleton<Tipsmanager>.Instance.good1priceFloat+ Singleton<Tipsmanager>.Instance.good2priceFloat).ToString();
            }
            else
            {
                t = t + "+" + Singleton<Tipsmanager>.Instance.good1priceFloat.ToString();
            }
        }
        else
        {
            if (Singleton<Tipsmanager>.Instance.isgood2buy)
            {
                t = t + "+" +  Singleton<Tipsmanager>.Instance.good2priceFloat.ToString();
            }
        }
        buycoursetotalTxt.text=t;
    }


    private void Update()
    {
        // The wait icon spins every frame whatever the tip type, even while it is hidden.
        waitImage.transform.Rotate(rotateV3);
        if (tiptype == TipType.none)
        {
            // A plain text tip closes once more than 2 seconds have been summed, and the counter
            // restarts in case the panel keeps running.
            tiptimefloat += Time.deltaTime;
            if (tiptimefloat > 2)
            {
                PanelManager.Instance.Close(UIName.TipsPanle);
                tiptimefloat = 0;
            }
        }
    }

	private void clickConfirm(GameObject go, PointerEventData eventData)
	{
        // Only runs the caller's onClick; closing the panel is left to that callback or to the
        // close button.
        if (Singleton<Tipsmanager>.Instance.onClick != null)
        {
            Singleton<Tipsmanager>.Instance.onClick();
        }
    }

	private void Close(GameObject go, PointerEventData eventData)
	{
        PanelManager.Instance.Close(UIName.TipsPanle);
    }

}


/// <summary>
/// One VIP option: the labels shown in its slot, and the callback run with its zero-based index
/// when the slot is clicked.
/// </summary>
public class buyVipData
{
    public Callbackint callback;
    public string priceStr;
    public string timeStr;

    public buyVipData(Callbackint back,string price,string time)
    {
        callback = back;
        priceStr = price;
        timeStr = time;
    }
}
