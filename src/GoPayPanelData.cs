// 支付面板要展示和购买的商品
public class GoPayPanelData : Singleton<GoPayPanelData>
{
    /// <summary>
    /// Shared through Singleton.Instance, so values stay until overwritten or until Instance is set
    /// to null.
    /// </summary>
    public string goods_id;
    public string goods;
    public string course_id;
    public string title;
    public string price;
    public string desc;
    // 商品说明 JSON
    public string buyInfoJSON;
    // 是否来自首页推广
    public bool forHomePromotion;
}
