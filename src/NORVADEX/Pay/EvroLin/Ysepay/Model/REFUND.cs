/*
 * Data shapes for payment-gateway JSON replies. Ysepay_online_barcodepay_response is the shared
 * body, with status codes, amounts, identifiers and a list of bank types. The pay, query, refund
 * and refund-query replies each use one wrapper class. Each wrapper pairs that body with a sign
 * string, and its property name is the reply's root key, so deserializing into the matching
 * wrapper fills the body. CreateResponse is a separate nested Root/Data pair that holds a result
 * code and a message.
 */
using System.Collections.Generic;

namespace NORVADEX.Pay.EvroLin.Ysepay.Model
{
    public class CreateResponse
    {
        /// <summary>
        /// Root pairs the result code with the Data message, which says whether the third-party
        /// payment succeeded.
        /// </summary>
        public class Root
        {
            public Data data { get; set; }
            public string result { get; set; }
        }

        public class Data
        {
            //描述第三方支付交易是否成功
            public string message { get; set; }
        }
    }

    public class Ysepay_online_barcodepay_response
    {
        public Ysepay_online_barcodepay_response()
        {
            // The list starts empty, so a reply without pay_detail_list still yields an empty list
            // rather than null.
            pay_detail_list = new List<Pay_detail_listItem>();
        }
        /// <summary>
        /// 返回代码	
        /// 0为成功，其它返回代码见接口错误代码一览表
        /// </summary>
        public string code { get; set; }
        /// <summary>
        /// 交易状态	
        /// TRADE_SUCCESS：支付成功
        /// TRADE_FAILED：交易失败
        /// JUMP_REFUND：交易失败转入退款
        /// TRADE_CLOSED：交易关闭
        /// WAIT_BUYER_PAY：交易创建
        /// </summary>
        public string trade_status { get; set; }
        /// <summary>
        /// 退款状态
        /// 退款状态, R表示退款中, S表示退款成功, F表示退款失败
        /// </summary>
        public string refund_state { get; set; }
        /// <summary>
        /// 商户交易订单号	
        /// </summary>
        public string out_trade_no { get; set; }
        /// <summary>
        /// 银盛平台对应交易号	
        /// </summary>
        public string trade_no { get; set; }
        /// <summary>
        /// 交易订单状态标记
        /// </summary>
        public string trade_status_ext { get; set; }
        /// <summary>
        /// 订单总金额
        /// </summary>
        public string total_amount { get; set; }
        /// <summary>
        /// 支付宝/微信用户标识
        /// </summary>
        public string openid { get; set; }
        /// <summary>
        /// 支付通道的交易流水号
        /// </summary>
        public string paygate_no { get; set; }

        /// <summary>
        /// 返回描述	
        /// </summary>
        public string msg { get; set; }
        /// <summary>
        /// 业务返回码
        /// </summary>
        public string sub_code { get; set; }
        /// <summary>
        /// 业务返回码描述
        /// </summary>
        public string sub_msg { get; set; }
        /// <summary>
        /// 退款流水号
        /// </summary>
        public string refundsn { get; set; }
        public List<Pay_detail_listItem> pay_detail_list { get; set; }
    }

    public class Pay_detail_listItem
    {
        /// <summary>
        /// 支持银行类型	
        /// </summary>
        public string bank_type { get; set; }
    }
    /// <summary>
    /// The property name must match the reply's root key exactly; under any other key the body
    /// stays null after deserialization.
    /// </summary>
    public class PayResponse
    {
        public Ysepay_online_barcodepay_response ysepay_online_barcodepay_response
        {
            get; set;
        }
        public string sign { get; set; }
    }
    public class PayResponsequery
    {
        public Ysepay_online_barcodepay_response ysepay_online_trade_order_query_response
        {
            get; set;
        }
        public string sign { get; set; }
    }
    public class PayResponserfd
    {
        public Ysepay_online_barcodepay_response ysepay_online_trade_refund_response
        {
            get; set;
        }
        public string sign { get; set; }
    }
    public class PayResponserfdquery
    {
        public Ysepay_online_barcodepay_response ysepay_online_trade_refund_query_response
        {
            get; set;
        }
        public string sign { get; set; }
    }
}
