/*
 * Defines the request and reply shapes for the gateway client. Request classes carry the values
 * that Api copies into its parameter maps, with fees as integers. QueryResponse holds the reply
 * fields as strings, plus a list of refund details filled from indexed reply fields.
 */
using System.Collections.Generic;

namespace NORVADEX.Pay.EvroLin.ZXYHPAY.Model
{
    /// <summary>
    /// 刷卡支付请求（金额单位：分）
    /// </summary>
    public class PaymentRequest
    {
        public string OutTradeNo { get; set; }
        public string Body { get; set; }
        /// <summary>
        /// Sent as total_fee in its integer form. A value of 0 is still sent, because "0" is not an
        /// empty string.
        /// </summary>
        public int TotalFee { get; set; }
        public string MchCreateIp { get; set; }
        public string AuthCode { get; set; }
        public string DeviceInfo { get; set; }
        public string DeviceLocation { get; set; }
        public string terminal_id { get; set; }
    }

    /// <summary>
    /// 订单查询请求
    /// </summary>
    public class QueryRequest
    {
        public string OutTradeNo { get; set; }
        public string TransactionId { get; set; }
    }

    /// <summary>
    /// 退款请求（金额单位：分）
    /// </summary>
    public class RefundRequest
    {
        public string OutTradeNo { get; set; }
        public string TransactionId { get; set; }
        public string OutRefundNo { get; set; }
        public int TotalFee { get; set; }
        /// <summary>
        /// An int is never empty, so refund_fee and total_fee are sent on every refund request.
        /// </summary>
        public int RefundFee { get; set; }
        public string OpUserId { get; set; }
    }

    /// <summary>
    /// 退款查询请求
    /// </summary>
    public class RefundQueryRequest
    {
        public string OutTradeNo { get; set; }
        public string TransactionId { get; set; }
        public string OutRefundNo { get; set; }
    }

    /// <summary>
    /// 网关应答：status 为通信结果（0 成功），result_code 为业务结果（0 成功）
    /// </summary>
    public class QueryResponse
    {
        public string Status { get; set; }
        public string Message { get; set; }
        public string ResultCode { get; set; }
        public string ErrCode { get; set; }
        public string ErrMsg { get; set; }
        /// <summary>
        /// Like every string here, NeedQuery stays null when the reply omits its field.
        /// </summary>
        public string NeedQuery { get; set; }
        public string TradeState { get; set; }
        public string TradeType { get; set; }
        public string TransactionId { get; set; }
        public string TotalFee { get; set; }
        /// <summary>
        /// Initialized so that Api can add refunds without a null check. The list stays empty when
        /// refund_count is missing or zero.
        /// </summary>
        public List<RefundInfo> Refund { get; set; } = new List<RefundInfo>();
    }

    /// <summary>
    /// 退款明细
    /// </summary>
    public class RefundInfo
    {
        public string outRefundNo { get; set; }
        public string refundId { get; set; }
        public string refundFee { get; set; }
        public string refundStatus { get; set; }
    }
}
