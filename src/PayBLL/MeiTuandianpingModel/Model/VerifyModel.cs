/*
 * Reply to a verify call. VerifyRoot carries code, msg and a list of DataItem, one per verified
 * receipt. Each item holds shop, deal, order and product fields, plus a payment_detail list of
 * amounts with an int amount_type.
 */
using System.Collections.Generic;

namespace PayBLL.MeiTuandianpingModel.Model
{
    public class Payment_detailItem
    {
        public string payment_detail_id { get; set; }
        public string amount { get; set; }
        public int amount_type { get; set; }
    }

    /// <summary>
    /// MeiTuandianping.Model also declares a DataItem. Code that imports both namespaces must
    /// qualify the name.
    /// </summary>
    public class DataItem
    {
        public string app_shop_id { get; set; }
        /// <summary>
        /// All ids and counts in this class are strings, unlike the int fields of the same names in
        /// QueryDataItem.
        /// </summary>
        public string biz_type { get; set; }
        public string deal_id { get; set; }
        public string deal_marketprice { get; set; }
        public string deal_price { get; set; }
        public string deal_title { get; set; }
        public string dealgroup_id { get; set; }
        public string disclose_mobile_no { get; set; }
        public string mobile { get; set; }
        public string open_shop_uuid { get; set; }
        public string order_id { get; set; }
        public List<Payment_detailItem> payment_detail { get; set; }
        public string product_item_id { get; set; }
        public string product_snapshot { get; set; }
        public string product_type { get; set; }
        public string receiptEndDate { get; set; }
        public string receipt_code { get; set; }

    }

    public class VerifyRoot
    {
        public int code { get; set; }
        public string msg { get; set; }
        public List<DataItem> data { get; set; }
    }


}
