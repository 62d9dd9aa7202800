/*
 * Shapes for coupon scan and verify calls. scanprepareRoot carries code, msg and a list of
 * DataItem, each giving a receipt code, its available count and its deal details. VerifyReq sends
 * a count, receipt code and sku_id. VerifyReqRFD pairs a dealId with a receipt code.
 */
using System.Collections.Generic;

namespace PayBLL.MeiTuandianping.Model
{
    public class DataItem
    {
        public int available_count { get; set; }
        public string receipt_code { get; set; }
        /// <summary>
        /// deal_id and dealgroup_id are ints here, while the same-named fields in the other
        /// namespace's DataItem are strings.
        /// </summary>
        public int deal_id { get; set; }
        public int dealgroup_id { get; set; }
        public string deal_title { get; set; }
        public string deal_price { get; set; }
        public string product_type { get; set; }
        public string product_item_id { get; set; }
        public int biz_type { get; set; }
    }

    public class scanprepareRoot
    {
        public int code { get; set; }
        public string msg { get; set; }
        public List<DataItem> data { get; set; }
    }
    public class VerifyReq
    {
        public int count { get; set; }

        public string receipt_code { get; set; }
        public string sku_id { get; set; }

    }

    public class VerifyReqRFD
    {
        public string dealId { get; set; }

        public string receipt_code { get; set; }
        
    }
}
