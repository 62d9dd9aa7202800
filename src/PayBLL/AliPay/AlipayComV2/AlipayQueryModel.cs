/*
 * Data classes for the JSON reply to a trade query. AlipayTradeRoot wraps the response object
 * together with a sign string. The response carries code, msg, buyer details, ids, trade status
 * and every amount as strings. fund_bill_list splits the payment into entries, each with an amount
 * and a fund channel.
 */
using System.Collections.Generic;

namespace PayBLL.AliPay.AlipayComV2
{
    public class Fund_bill_listItem
    {
        public string amount { get; set; }
        public string fund_channel { get; set; }
    }

    public class Alipay_trade_query_response
    {
        public string code { get; set; }
        public string msg { get; set; }
        public string buyer_logon_id { get; set; }
        public string buyer_pay_amount { get; set; }
        public string buyer_user_id { get; set; }
        public List<Fund_bill_listItem> fund_bill_list { get; set; }
        public string invoice_amount { get; set; }
        public string out_trade_no { get; set; }
        public string point_amount { get; set; }
        public string receipt_amount { get; set; }
        public string send_pay_date { get; set; }
        public string total_amount { get; set; }
        public string trade_no { get; set; }
        public string trade_status { get; set; }
    }

    public class AlipayTradeRoot
    {
        /// <summary>
        /// The wrapper's property names match the reply's keys exactly, underscores included, so a
        /// name-based JSON mapper fills them without attributes.
        /// </summary>
        public Alipay_trade_query_response alipay_trade_query_response { get; set; }
        public string sign { get; set; }
    }


}
