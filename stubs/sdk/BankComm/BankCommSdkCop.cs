// 替身: 交通银行开放平台 SDK (BankComm.sdk_cop) 中本项目用到的报文体类 — stand-in, not the vendor code
// 这些类只是 biz_content 里 req_head / req_body 的数据，由调用方用 Newtonsoft 序列化；未赋值的字段不输出。
using Newtonsoft.Json;

namespace BankComm.sdk_cop
{
    /// <summary>两参构造为报文头 req_head，六参构造为支付报文体 req_body。</summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class CodeUtil
    {
        public string term_trans_time { get; set; }
        public string term_seq_no { get; set; }
        public string trans_amount { get; set; }
        public string amount_type { get; set; }
        public string trans_type { get; set; }
        public string mcht_id { get; set; }
        public string auth_code { get; set; }
        public string order_id { get; set; }

        /// <summary>报文头：终端交易时间 yyyyMMddHHmmss、终端流水号。</summary>
        public CodeUtil(string termTransTime, string termSeqNo)
        {
            term_trans_time = termTransTime;
            term_seq_no = termSeqNo;
        }

        /// <summary>支付：金额（分）、币种（156）、交易类型、商户号、付款码、商户订单号。</summary>
        public CodeUtil(string transAmount, string amountType, string transType, string mchtId, string authCode, string orderId)
        {
            trans_amount = transAmount;
            amount_type = amountType;
            trans_type = transType;
            mcht_id = mchtId;
            auth_code = authCode;
            order_id = orderId;
        }
    }

    /// <summary>退款报文体。</summary>
    public class Refund
    {
        public string order_id { get; set; }
        public string trans_amount { get; set; }
        public string amount_type { get; set; }
        public string mcht_id { get; set; }
        public string refund_order_id { get; set; }

        public Refund(string orderId, string transAmount, string amountType, string mchtId, string refundOrderId)
        {
            order_id = orderId;
            trans_amount = transAmount;
            amount_type = amountType;
            mcht_id = mchtId;
            refund_order_id = refundOrderId;
        }
    }

    /// <summary>查询报文体：查询类型、商户订单号、商户号。</summary>
    public class Query
    {
        public string query_type { get; set; }
        public string order_id { get; set; }
        public string mcht_id { get; set; }

        public Query(string queryType, string orderId, string mchtId)
        {
            query_type = queryType;
            order_id = orderId;
            mcht_id = mchtId;
        }
    }
}
