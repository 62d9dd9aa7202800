/*
 * Reply to a single receipt query. QueryRoot carries code, msg and one QueryDataItem, not a list,
 * holding shop ids, deal ids, prices and title, mobile fields, order and product ids, the receipt
 * code and its end date.
 */
namespace PayBLL.MeiTuandianpingModel.Model
{
    public class QueryDataItem
    {
        public string app_shop_id { get; set; }
        public int biz_type { get; set; }
        public int deal_id { get; set; }
        public string deal_marketprice { get; set; }
        public string deal_price { get; set; }
        public string deal_title { get; set; }
        public int dealgroup_id { get; set; }
        /// <summary>
        /// Declared as int here but as string in VerifyModel's DataItem, so the two classes cannot
        /// share values without converting.
        /// </summary>
        public int disclose_mobile_no { get; set; }
        public string mobile { get; set; }
        public string open_shop_uuid { get; set; }
        public string order_id { get; set; }
        public string product_item_id { get; set; }
        public string product_snapshot { get; set; }
        public string product_type { get; set; }
        public string receiptEndDate { get; set; }
        public string receipt_code { get; set; }

    }

    public class QueryRoot
    {
        public int code { get; set; }
        public string msg { get; set; }
        public QueryDataItem data { get; set; }
    }


}
