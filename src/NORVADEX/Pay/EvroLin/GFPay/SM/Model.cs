/*
 * Data shapes for the GF payment gateway: a store or cashier to merchant-number mapping read from
 * configuration, and the typed reply bodies that Submit deserializes from JSON and turns into
 * result XML.
 */
using System.Collections.Generic;

namespace NORVADEX.Pay.EvroLin.GFPay.SM
{
    /// <summary>
    /// 收银机/门店与广发商户号对应关系
    /// </summary>
    public class CodeRelation
    {
        /// <summary>
        /// Compared first with the cashier device code, then with the store code; the first list
        /// entry that matches wins.
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// Replaces the mchId read from configuration for every request the Submit instance sends.
        /// </summary>
        public string mchId { get; set; }
    }

    /// <summary>
    /// 应答报文（解密后）：Header + Body
    /// </summary>
    public class DataResponse<T>
    {
        public Dictionary<string, string> Header { get; set; }
        /// <summary>
        /// Null when the reply has no Body; every caller then reads a null errorCode and takes its
        /// failure branch.
        /// </summary>
        public T Body { get; set; }
    }

    /// <summary>
    /// 应答 Body 公共部分
    /// </summary>
    public class GFPayResponse
    {
        /// <summary>
        /// 000000/SUCCESS 成功
        /// </summary>
        public string errorCode { get; set; }
        /// <summary>
        /// Joined with errorCode into the MESSAGE text of failure results.
        /// </summary>
        public string errorMsg { get; set; }
    }

    /// <summary>
    /// 付款码支付应答
    /// </summary>
    public class PaymentResponse : GFPayResponse
    {
        /// <summary>
        /// N 无需查询
        /// </summary>
        public string needQuery { get; set; }
        public string ordNo { get; set; }
        public string txnState { get; set; }
        public string txnStateDesc { get; set; }
        /// <summary>
        /// Mapped to a display name by Submit.GetPayType.
        /// </summary>
        public string txnType { get; set; }
    }

    /// <summary>
    /// 支付查询应答
    /// </summary>
    public class InquireResponse : GFPayResponse
    {
        public string ordNo { get; set; }
        /// <summary>
        /// Copied unchanged into the money element of a successful query result.
        /// </summary>
        public string totalFee { get; set; }
        /// <summary>
        /// Inquire keeps polling while this is USERPAYING, succeeds on SUCCESS and stops with a
        /// failure on any other value.
        /// </summary>
        public string txnState { get; set; }
        public string txnStateDesc { get; set; }
        public string txnType { get; set; }
    }

    /// <summary>
    /// 退货应答
    /// </summary>
    public class RefundResponse : GFPayResponse
    {
        public string ordNo { get; set; }
        /// <summary>
        /// SUCCESS/PROCESSING
        /// </summary>
        public string refundState { get; set; }
        public string txnType { get; set; }
    }

    /// <summary>
    /// 退款查询应答
    /// </summary>
    public class RefundInquireResponse : GFPayResponse
    {
        public string ordNo { get; set; }
        public string txnType { get; set; }
        /// <summary>
        /// Searched for the entry whose mchRefOrdNo equals the refund being queried; a missing list
        /// or entry counts as a failed query.
        /// </summary>
        public List<RefundInquireItem> data { get; set; }
    }

    /// <summary>
    /// 退款记录
    /// </summary>
    public class RefundInquireItem
    {
        /// <summary>
        /// 商户退款单号
        /// </summary>
        public string mchRefOrdNo { get; set; }
        /// <summary>
        /// RefundInquire keeps polling on PROCESSING and reports success only on SUCCESS.
        /// </summary>
        public string refundState { get; set; }
    }
}
