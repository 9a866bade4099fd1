/*
 * Starts payments for courses and handles the result that the native payment layer reports back. A
 * caller invokes PayCharge or PayChargeWithGoods. That call stores the item name, goods id,
 * channel and display object in instance fields and posts an order request. On a valid response it
 * stores the price and passes the response data to the native bridge. The native side later calls
 * OnPayResult, which reads those same fields for analytics and panels, notifies onPayCallback on
 * success, and clears parentObj. The in-app purchase methods set only parentObj before handing
 * off, so the other fields keep whatever the last charge stored.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;
using XLua;

public class PayHelper : MonoBehaviour
{
    private GameObject parentObj;
    private string payItemName;

    private string payGoodsId;
    private string payChannel;
    private double payPrice;
    /// <summary>
    /// Lazily created singleton: the first access builds a GameObject named "PayHelper" that
    /// survives scene loads, and later accesses return that same component.
    /// </summary>
    private static PayHelper _instance;
    public static PayHelper Instance
    {
        get
        {
            if (_instance == null)
            {
                var obj = new GameObject();
                obj.name = "PayHelper";
                _instance = obj.AddComponent<PayHelper>();
                DontDestroyOnLoad(obj);
            }
            return _instance;
        }
    }

    /// <summary>
    /// Assigned from Lua, since the delegate type is marked for Lua calls. OnPayResult invokes it
    /// with true on result codes "0" and "200" only; the cancel and failure paths do not invoke it.
    /// </summary>
    public PayDelegate onPayCallback;

    [CSharpCallLua]
    public delegate void PayDelegate(bool paySuccess);

    /// <summary>
    /// 支付
    /// </summary>
    /// <param name="goods_id">课程代号</param>
    /// <param name="channel">支付渠道</param>
    /// <param name="itemName">支付项渠道</param>
    /// <param name="showOnGameObjcet">显示该支付的界面</param>
    /// <param name="code">拼团号</param>
    public void PayChargeWithGoods(string goods_id ,string goods, string channel, string itemName, GameObject showOnGameObjcet, string code = "", string coupon="")
    {
        this.parentObj = showOnGameObjcet;
        this.payItemName = itemName;
        payGoodsId = goods_id;
        payChannel = channel;
        // The request body holds goods, channel, the receiver UID and an empty promo. The code and
        // coupon keys are added only when non-empty, so blank values are left out of the request.
        Dictionary<string, string> dic = new Dictionary<string, string>();
        dic["goods"] = goods;
        dic["channel"] = channel;
        dic["receiver"] = Singleton<UserHelper>.Instance.UID;
        dic["promo"] = string.Empty;
        if (!string.IsNullOrEmpty(code))
        {
            dic["code"] = code;
        }
        if (!string.IsNullOrEmpty(coupon))
        {
            dic["coupon"] = coupon;
        }
        // Clears any current toast before showing the progress toast. The response handler hides
        // the progress toast again before it shows any result toast.
        Singleton<PanelManager>.Instance.HideToast();
        Singleton<PanelManager>.Instance.ShowToast(2, "正在创建支付",showOnGameObjcet);

        APIRequest.Create("https://api.lesson-shop.example/api/").Send(BestHTTP.HTTPMethods.Post, "payment", dic, (apiRequest, isSuccess, responseText) =>
        {
            Singleton<PanelManager>.Instance.HideToast();
            //判断是否创建支付成功
            if (isSuccess)
            {
                JSONNode totalNode = JSON.Parse(responseText);
                // A body that fails to parse or has no data is reported as a data error before the
                // error field is checked.
                if (totalNode == null || totalNode["data"].IsNull)
                {
                    Singleton<PanelManager>.Instance.ShowToast(1, "ERROR：数据异常！", showOnGameObjcet);
                }
                else  if (totalNode["error"].AsInt != 0)
                {
                    Singleton<PanelManager>.Instance.ShowToast(1, "ERROR：" + totalNode["message"], showOnGameObjcet);
                }
                else
                {
                    // The amount is in hundredths, so 1999 becomes 19.99. It is kept for the
                    // analytics calls in OnPayResult.
                    payPrice = totalNode["data"]["amount"].AsInt / 100.0f;
                    string dataString = totalNode["data"].ToString();
                    Debug.Log("data: " + dataString);
                    NativeBridgeHelper.PayWithCharge(dataString);
                }
            }
            else
            {
                Singleton<PanelManager>.Instance.ShowToast(1, "网络错误:" + responseText, showOnGameObjcet);
            }
        });
    }

    public void PayCharge(string goods_id, string channel, string itemName, GameObject showOnGameObjcet, string code = "", string coupon="")
    {
        // A goods_id of "c1" becomes a one-entry array [["c1", label, 1]], meaning a single course
        // with quantity 1.
        string goodsString = string.Format("[[\"{0}\", \"课程\", 1]]", goods_id);
        PayChargeWithGoods(goods_id, goodsString, channel, itemName, showOnGameObjcet, code,coupon);
    }

    public void PayCharge(string goods_id, string channel, GameObject showOnGameObjcet)
    {
        // Short form with no item name, group code or coupon. The analytics events in OnPayResult
        // then carry an empty item name.
        PayCharge(goods_id, channel, string.Empty, showOnGameObjcet);
    }
    /// <summary>
    /// Ios客户端充值回调
    /// </summary>
    /// <param name="message"></param>
    public void OnPayResult(string message)
    {
        // Result codes from the native side: "0" is success, and "200" is a second success path
        // that shows a fixed course panel. "5" is a cancellation, and anything else is a failure
        // whose code is shown in the toast.
        if (message == "0")
        {
            // Channel "wx" selects one event id and pay source, and any other channel value
            // selects the other pair.
            string umengId = payChannel == "wx" ? "pay-502" : "pay-501";

            Umeng.GA.PaySource source = payChannel == "wx" ? Umeng.GA.PaySource.WechatwealthPayment : Umeng.GA.PaySource.Alipay;
            Umeng.GA.Pay(payPrice, source, payGoodsId, 1, payPrice);
            Umeng.Analytics.Event(umengId, payItemName);
            Singleton<PanelManager>.Instance.PopPanel();
            // Copies parentObj into a local because the field is cleared at the end of this
            // method, before the deferred refresh callback runs.
            GameObject pare = parentObj;
            ApplicationData.onStartRefreshCall = () =>
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("goods_id", Singleton<PayData>.Instance.goods_id);
                dic.Add("title", Singleton<PayData>.Instance.title);
                if (pare != null)
                    Singleton<PanelManager>.Instance.ShowPanel("NewStudentPanel", pare.transform, dic);
                else
                    Singleton<PanelManager>.Instance.ShowPanel("NewStudentPanel", null, dic);
                // The callback removes itself, so the panel opens only on the first refresh after
                // this payment.
                ApplicationData.onStartRefreshCall = null;
            };

            if (onPayCallback != null)
            {
                onPayCallback(true);
            }
        }
        else if (message == "200")
        {
            Singleton<PanelManager>.Instance.HideToast();
            Singleton<PanelManager>.Instance.PopPanel();
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("goods_id", "appleCourse");
            dic.Add("title", "必修+选修");
            Singleton<PanelManager>.Instance.ShowPanel("NewStudentPanel", parentObj.transform, dic);
            if (onPayCallback != null)
            {
                onPayCallback(true);
            }
        }
        else
        {
            Singleton<PanelManager>.Instance.HideToast();
            string umengId = payChannel == "wx" ? "pay-504" : "pay-503";
            // payChannelString gathers the outcome text, but only the item name and UID are sent
            // with the event.
            string payChannelString = payItemName + "-" + (payChannel == "wx" ? "微信" : "支付宝");
            if (message == "5")
            {
                Singleton<PanelManager>.Instance.ShowToast(1, "取消支付", parentObj);
                umengId = payChannel == "wx" ? "pay-506" : "pay-505";
                payChannelString = payChannelString + "-" + "取消支付";
            }
            else
            {
                Singleton<PanelManager>.Instance.ShowToast(1, "支付失败：" + message, parentObj);
                payChannelString = payChannelString + "-" + "支付失败" + "-" + message;
            }
            Umeng.Analytics.Event(umengId, payItemName + "-" + Singleton<UserHelper>.Instance.UID);
        }
        // Reset after every result code, so the next payment does not reuse the previous display
        // object.
        parentObj = null;
    }

    /// <summary>
    /// AppleIAP支付
    /// </summary>
    /// <param name="showOnGameObjcet"></param>
    /// <param name="identifier"></param>
    public void PayWithAppleIAP(GameObject showOnGameObjcet,string identifier)
    {
        // Only the display object is recorded. Channel, goods id and price keep the values from
        // the last charge, and OnPayResult reads them.
        parentObj = showOnGameObjcet;
        NativeBridgeHelper.PayWithCharge(identifier);
    }
    /// <summary>
    /// AppleIAP恢复购买
    /// </summary>
    /// <param name="showOnGameObjcet"></param>
	public void restoreIAPProducts(GameObject showOnGameObjcet) {
		// As with the purchase call, only the display object is recorded before the native restore
		// starts.
		parentObj = showOnGameObjcet;
		NativeBridgeHelper.restoreIAPProducts();
	}

}
