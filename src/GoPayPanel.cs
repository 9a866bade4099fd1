/*
 * Displays a purchase offer and starts payment, with optional coupon-code pricing. Start parses
 * the offer JSON kept in GoPayPanelData, fills the texts, spawns one item per feature, lays out
 * the price row and plays a bounce-in, and it calls getInfo to fetch the goods' sku list in the
 * background. A coupon code entered through the input panel is posted for checking; a valid code
 * stores skuName and calls updatePriceDown, which looks up that sku's price in skuList and
 * animates the shown price down. The fields code, isCodeValid and skuName then decide which
 * payment call PayWithChannel makes.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using SimpleJSON;
using DG.Tweening;
using UtilExtend;

public class GoPayPanel : MonoBehaviour
{
    public Text titleText;
    public Text subtitleText;
    public GameObject contentPanelObj;
    public GridLayoutGroup contentLayout;
    public GameObject moreBtnObj;
    public Text priceTitleText;
    public Text priceText; //价格
    public Text oldPriceText;
    public GameObject codeButtonObj;

    public bool forPromotion = false;

    /// <summary>
    /// color_up is the normal price colour, and color_down is used while a discounted price is
    /// shown.
    /// </summary>
    private Color32 color_up = new Color32(255, 148, 85, 255);
    private Color32 color_down = new Color32(26, 255, 42, 255);

    private string moreUrl;
    private string code = string.Empty;
    private string couponTitle;
    private string couponTips;

    private string goods_id = string.Empty;

    private JSONArray skuList;
    private string skuName;
    private string price;
    private int priceInt;
    private int price_down;
    private bool isCodeValid;

    // Use this for initialization
    void Start()
    {
        // A missing or unparsable offer leaves the panel unfilled and unanimated.
        if (string.IsNullOrEmpty(Singleton<GoPayPanelData>.Instance.buyInfoJSON))
        {
            return;
        }
        JSONNode buyInfoJSON = JSON.Parse(Singleton<GoPayPanelData>.Instance.buyInfoJSON);


        if (buyInfoJSON == null)
        {
            return;
        }
        forPromotion = Singleton<GoPayPanelData>.Instance.forHomePromotion;

        goods_id = Singleton<GoPayPanelData>.Instance.goods_id;
        string _title = buyInfoJSON["title"];
        string _subtitle = buyInfoJSON["subtitle"];

        string _priceTitle = buyInfoJSON["priceTitle"];
        // The display string keeps the raw JSON value, while priceInt holds its integer form for
        // the discount arithmetic.
        price = "￥" + buyInfoJSON["price"];

        priceInt = buyInfoJSON["price"].AsInt;

        string _oldPrice = buyInfoJSON["old_price"];

        couponTitle = buyInfoJSON["coupon_title"];
        string couponButton = buyInfoJSON["coupon_button"];

        // The code button is shown only when the offer supplies a label for it; coupon_tips is
        // read only in that case.
        if (!string.IsNullOrEmpty(couponButton))
        {
            codeButtonObj.SetActive(true);
            codeButtonObj.getChildByName("Text").GetComponent<Text>().text = couponButton;

            couponTips = buyInfoJSON["coupon_tips"];
        }
        else
        {
            codeButtonObj.SetActive(false);
        }


        // The sku list arrives asynchronously, so skuList stays null until a successful response
        // comes back.
        getInfo();

        moreUrl = buyInfoJSON["moreUrl"];

        this.titleText.text = _title;
        this.subtitleText.text = _subtitle;
        this.priceTitleText.text = _priceTitle;
        this.priceText.text = price;
        this.oldPriceText.text = _oldPrice;

        JSONArray features = buyInfoJSON["features"].AsArray;
        int _length = features.Count;

        Object prefab = Resources.Load("Prefabs/Commons/BuyInfoItem", typeof(GameObject));
        for (int i = 0; i < _length; i++)
        {
            GameObject tmp = UnityEngine.Object.Instantiate(prefab as GameObject, this.contentPanelObj.transform) as GameObject;
            tmp.transform.localPosition = Vector2.zero;
            tmp.transform.localScale = Vector3.one;
            tmp.transform.localRotation = Quaternion.identity;

            (tmp.getChildByName("Text").GetComponent<Text>()).text = features[i];
        }

        // Each price text is first sized to its preferred width so that the positions below can
        // chain from it: the price sits right after its title, and the old price sits 10 units
        // after the price.
        priceTitleText.gameObject.setContentSizeX(priceTitleText.preferredWidth);
        priceText.gameObject.setContentSizeX(priceText.preferredWidth);
        oldPriceText.gameObject.setContentSizeX(oldPriceText.preferredWidth);

        priceText.gameObject.setPositionX(priceTitleText.gameObject.getPosition().x + priceTitleText.gameObject.getContentSize().x);
        oldPriceText.gameObject.setPositionX(priceText.gameObject.getPosition().x + priceText.gameObject.getContentSize().x + 10);

        // The panel starts at a tenth of full size and tweens to full size over half a second with
        // a bounce.
        this.gameObject.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
        this.gameObject.transform.DOScale(new Vector3(1, 1, 1), 0.5f).SetEase(Ease.OutBounce);
    }

    void OnEnable()
    {

    }

    public void OnGoAlipayClick()
    {
        PayWithChannel("alipay");
    }

    public void OnGoWXPaylick()
    {
        PayWithChannel("wx");
    }

    private void PayWithChannel(string channel)
    {
        AudioHelper.Instance.PlaySoundEffect(AudioHelper.SoundEffect.Open);
        // goods_id is re-read from the singleton so that each payment uses its current value.
        goods_id = Singleton<GoPayPanelData>.Instance.goods_id;

        // The coupon path needs a stored code, a positive check and an sku name. It sends goods as
        // a nested array, for example goods_id "g1" and sku "s2" give [["g1", "s2", 1]]. The
        // promotion path uses a goods string prepared in GoPayPanelData, and any other case
        // charges goods_id alone.
        if (!string.IsNullOrEmpty(code) && isCodeValid && !string.IsNullOrEmpty(skuName)) {
            string goods = string.Format("[[\"{0}\", \"{1}\", 1]]", goods_id, skuName);
            PayHelper.Instance.PayChargeWithGoods(goods_id, goods, channel, titleText.text, this.gameObject, code);
        } else if (forPromotion) {
            string goods = Singleton<GoPayPanelData>.Instance.goods;
            PayHelper.Instance.PayChargeWithGoods(goods_id, goods, channel, titleText.text, this.gameObject, string.Empty);
        } else {
            PayHelper.Instance.PayCharge(goods_id, channel, titleText.text, this.gameObject, string.Empty);
        }
    }



    public void OnCloseButtonClick()
    {
        AudioHelper.Instance.PlaySoundEffect(AudioHelper.SoundEffect.Close);


        PanelManager.Instance.Close(UIName.GoPayPanel);
    }

    public void OnMoreButtonClick()
    {
        AudioHelper.Instance.PlaySoundEffect(AudioHelper.SoundEffect.Open);

        NativeBridgeHelper.OpenURL(moreUrl);
    }

    public void OnCodeButtonClick()
    {
        AudioHelper.Instance.PlaySoundEffect(AudioHelper.SoundEffect.Open);
        // A null or empty tip is passed on as an empty string.
        Singleton<Tipsmanager>.Instance.ShowInputCodePanle(null, OnInputCallback, couponTitle, string.IsNullOrEmpty(couponTips)? string.Empty : couponTips);

        Umeng.Analytics.Event("pay_507");
    }

    private void OnInputCallback(string codeStr)
    {
        Umeng.Analytics.Event("pay_508");

        Dictionary<string, string> postParams = new Dictionary<string, string>();
        postParams["course_id"] = Singleton<GoPayPanelData>.Instance.course_id;
        postParams["code"] = codeStr;

        // The code is stored before the check finishes, and isCodeValid, rather than this field,
        // decides whether the code is used.
        code = codeStr;

        APIRequest.Create("https://api.app.example:2525/v3/").Send(BestHTTP.HTTPMethods.Post, "check_valid", postParams, delegate (APIRequest apiRequest, bool isSuccess, string responseText) {

            // Every reply first resets the price display and sets isCodeValid to false, so a
            // failed later attempt also removes an earlier discount.
            updatePriceDown(false);

            if (isSuccess)
            {
                JSONNode responseJson = JSON.Parse(responseText);
                JSONNode responseResult = responseJson["data"];

                // Both the top-level error and the error_code inside data must be 0 before the
                // code is accepted.
                if (responseJson["error"].AsInt == 0)
                {
                    if (responseResult["error_code"].AsInt == 0)
                    {
                        skuName = responseResult["sku_name"];
                        updatePriceDown(true, skuName);

                    }
                    else
                    {
                        Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, null, responseJson["message"]);
                    }
                }
                else
                {
                    Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, null, responseJson["message"]);
                }
            }
            else
            {
                Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, null, "兑换码验证失败");
            }
        });
    }

    private void getInfo()
    {
        APIRequest.Create("https://api.app.example/shop/").Send(BestHTTP.HTTPMethods.Get, "info?_id=" + Singleton<GoPayPanelData>.Instance.goods_id, null, delegate (APIRequest apiRequest, bool isSuccess, string responseText) {
            if (isSuccess)
            {
                JSONNode responseJson = JSON.Parse(responseText);
                JSONNode responseResult = responseJson["data"];

                if (responseJson["error"].AsInt == 0)
                {
                    // skuList is replaced only on a successful response whose error is 0; any
                    // other result leaves it as it was.
                    this.skuList = responseResult["sku_list"].AsArray;
                }
                else
                {
                    Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, null, responseJson["message"]);
                }
            }
            else
            {
                Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, null, "获取购买信息失败");
            }
        });
    }

    private void updatePriceDown(bool showPriceDown, string skuName = "")
    {
        // isCodeValid follows the flag, and it stays true even when skuList has not arrived and
        // only a tip is shown.
        isCodeValid = showPriceDown;
        if (showPriceDown)
        {
            if (skuList == null)
            {
                Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, null, "已成功抵扣奖学金");
                return;
            }

            int _price_down = -1;
            // When several items share the name, the last one's price wins, and -1 remains if none
            // matches.
            foreach (JSONObject item in skuList)
            {
                string nameVal = item["name"];
                if (nameVal == skuName)
                {
                    _price_down = item["price"].AsInt;
                }
            }

            // The sku price is divided by 100 with integer division before it is subtracted. For
            // example, priceInt 199 and an sku price of 9900 give 99 and a tip of 已抵扣100元.
            string subStr = (priceInt - _price_down / 100).ToString();
            Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, null, string.Format("已抵扣{0}元", subStr));

            StartCoroutine(discountPriceAnim(priceInt, _price_down / 100));

        }
        else
        {
            priceText.text = price;
            priceText.color = color_up;
        }
    }

    /// <summary>
    /// Both prices are scaled by 100 so that the step per frame stays whole. Because price0 is
    /// greater than price1, the gap is at least 100 and per is at least 1.
    /// </summary>
    IEnumerator discountPriceAnim(int price0, int price1)
    {
        int priceBegin = price0 * 100;
        int priceEnd = price1 * 100;
        int curPrice = price0 * 100;

        int per = 100;

        // Negative or non-decreasing prices skip the animation and set the text at once.
        if (price0 < 0 || price1 < 0 || price0 <= price1) {
            priceText.text = price_down < 0 ? price : "￥" + (price_down / 100);
            yield break;
        }
        per = (priceBegin - priceEnd) / 100;

        yield return new WaitForSeconds(0.7f);
        priceText.color = color_down;

        // The price drops by one step per frame. For example, 199 to 99 uses steps of 100 from
        // 19900, shows ￥99 at 9900, and stops there because the next step would fall below
        // priceEnd.
        while (true) {
            curPrice = curPrice - per;

            priceText.text = "￥" + (curPrice / 100);

            yield return 0;

            if (curPrice - per < priceEnd) {
                break; 
            }
        }


        yield return null;
    }
}
