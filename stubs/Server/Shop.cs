// The server stand-in's shop: the goods of records/goods.json with their SKUs and discount codes; it checks a discount code
// and makes the payment's charge, which stays unpaid (the payment itself is the phone's: see the Android host stand-in).
using System;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

public partial class GuitarServer
{
    static JsonObject Goods(string id)
    {
        return Record("goods.json").AsArray().FirstOrDefault(g => g["_id"].ToString() == id) as JsonObject;
    }

    // shop/info?_id=: the goods' SKUs
    static JsonNode GoodsInfo(JsonObject fields, JsonNode missing)
    {
        JsonObject goods = Goods(fields["_id"]?.ToString());
        if (goods == null) return missing;
        return new JsonObject { ["error"] = 0, ["message"] = "", ["data"] = new JsonObject { ["sku_list"] = goods["sku_list"].DeepClone() } };
    }

    // v3/check_valid: a discount code of the course's goods names the SKU that it sells at
    static JsonNode CheckDiscount(JsonObject fields, JsonNode refusal)
    {
        JsonNode goods = Record("goods.json").AsArray().FirstOrDefault(g => g["course_id"].ToString() == fields["course_id"]?.ToString());
        JsonNode sku = goods?["discount_codes"][fields["code"]?.ToString() ?? ""];
        if (sku == null) return refusal;
        return new JsonObject { ["error"] = 0, ["message"] = "", ["data"] = new JsonObject { ["error_code"] = 0, ["sku_name"] = sku.DeepClone() } };
    }

    // api/payment: the charge for the goods ([[goods_id, sku name, count], ...]) through the channel, unpaid
    JsonNode Charge(JsonObject fields, JsonNode refusal)
    {
        JsonArray items;
        try { items = JsonNode.Parse(fields["goods"]?.ToString() ?? "") as JsonArray; }
        catch (JsonException) { return refusal; }
        int amount = 0;
        string subject = "";
        foreach (JsonNode item in items ?? new JsonArray())
        {
            JsonObject goods = Goods(item[0]?.ToString());
            JsonNode sku = goods?["sku_list"].AsArray().FirstOrDefault(s => s["name"].ToString() == item[1]?.ToString());
            if (sku == null) return refusal;
            amount += (int)sku["price"] * (int)item[2];
            subject = goods["title"].ToString();
        }
        if (amount == 0) return refusal;
        return new JsonObject
        {
            ["error"] = 0, ["message"] = "",
            ["data"] = new JsonObject
            {
                ["id"] = "ch_" + random.Next().ToString("x8"), ["object"] = "charge", ["paid"] = false, ["amount"] = amount,
                ["channel"] = fields["channel"]?.ToString(), ["subject"] = subject, ["client"] = fields["receiver"]?.ToString(),
            },
        };
    }
}
