// 刚支付的商品
public class PayData
{
    /// <summary>
    /// Both fields start null until assigned; nothing here checks them.
    /// </summary>
    public string goods_id;
    public string title;
}
