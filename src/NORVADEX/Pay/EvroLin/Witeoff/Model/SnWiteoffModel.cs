/*
 * Response shapes for the coupon-list call. Submit.Prepare reads PrepareRoot: result 1 is success,
 * and its query (a wtroot) supplies groupon_type, original_amount, ss_id, certificate_count and
 * sku_id for the reply. Ticket and CouponDataItem describe a list of coupon templates with amount,
 * threshold, ableNum, expireDate and recommendNum.
 */
using System.Collections.Generic;

namespace NORVADEX.Pay.EvroLin.Witeoff.Model
{
    public class CouponDataItem
    {
        public decimal amount { get; set; }
        public decimal ableNum { get; set; }
        public string templateName { get; set; }
        public string ifConDeduction { get; set; }
        public decimal threshold { get; set; }
        public string expireDate { get; set; }
        public string templateCode { get; set; }
        public string type { get; set; }
        public int recommendNum { get; set; }
    }

    public class Ticket
    {

        public List<CouponDataItem> couponData { get; set; }
    }


    public class wtroot
    {

        public decimal original_amount { get; set; }
        public decimal pay_amount { get; set; }
        public string sku_id { get; set; }
        public int certificate_count { get; set; }
        public string groupon_type { get; set; }
        public string order_id { get; set; }
        public string ss_id { get; set; }
    }

    public class PrepareRoot
    {

        public int result { get; set; }
        public string msg { get; set; }
        public wtroot query { get; set; }
        public string returnTime { get; set; }
    }
}
