/*
 * Plain data classes that hold the replies to four payment operations: paying, querying a payment,
 * refunding and querying refunds. Each reply class inherits the shared envelope and adds a Result
 * of its own type. Three of them carry a single result object, while the refund query carries a
 * list. No class has behaviour, so all checking and conversion of values is left to the code that
 * reads them.
 */
using System.Collections.Generic;

namespace NORVADEX.Pay.EvroLin.BestpayOffline.Model
{
    /// <summary>
    /// Shared envelope fields; Success must be checked before Result is trusted.
    /// </summary>
    public class BestpayOfflineResponse
    {
        public bool Success { get; set; }
        /// <summary>
        /// When Success is false, ErrorCode and ErrorMsg are the fields that explain the failure.
        /// </summary>
        public string ErrorCode { get; set; }
        public string ErrorMsg { get; set; }
        /// <summary>
        /// Sign is only stored here; nothing in these classes verifies it.
        /// </summary>
        public string Sign { get; set; }
    }

    // 1. 线下聚合支付响应
    public class AggregatePayResponse : BestpayOfflineResponse
    {
        public AggregatePayResult Result { get; set; }
    }

    public class AggregatePayResult
    {
        public string TradeNo { get; set; }
        public string TradeprodNo { get; set; }
        public string MerchantNo { get; set; }
        /// <summary>
        /// TradeStatus is a free string rather than an enum, so any status value is kept exactly as
        /// sent.
        /// </summary>
        public string TradeStatus { get; set; }
        public string OutTradeNo { get; set; }
        /// <summary>
        /// Amounts arrive as strings and are passed on without being parsed.
        /// </summary>
        public string TradeAmt { get; set; }
        public string PayAmt { get; set; }
        public string TradeType { get; set; }
    }

    // 2. 支付订单查询响应
    public class TradeQueryResponse : BestpayOfflineResponse
    {
        public TradeQueryResult Result { get; set; }
    }

    public class TradeQueryResult
    {
        public string TradeNo { get; set; }
        public string OutTradeNo { get; set; }
        public string TradeAmt { get; set; }
        public string PayAmt { get; set; }
        public string TradeStatus { get; set; }
        public string MerchantName { get; set; }
        public string RefundFlag { get; set; }
        public string TradeType { get; set; }
    }

    // 3. 线下退款响应
    public class RefundResponse : BestpayOfflineResponse
    {
        public RefundResult Result { get; set; }
    }

    public class RefundResult
    {
        public string TradeNo { get; set; }
        public string RefundAmt { get; set; }
        public string TradeStatus { get; set; }
        public string OutTradeNo { get; set; }
        /// <summary>
        /// RefundDate is not parsed into a date, so its format is whatever the reply used.
        /// </summary>
        public string RefundDate { get; set; }
        public string TradeType { get; set; }
        public string TradeAmt { get; set; }
        public string PayAmt { get; set; }
    }

    // 4. 退款订单查询响应
    public class RefundQueryResponse : BestpayOfflineResponse
    {
        /// <summary>
        /// Refund queries return a list; the entry whose TradeNo is the refund's is examined.
        /// </summary>
        public List<RefundResultQury> Result { get; set; }
    }

    /// <summary>
    /// Has the same eight fields as RefundResult but is a separate type, so a change to one does
    /// not carry over to the other.
    /// </summary>
    public class RefundResultQury
    {
        public string TradeNo { get; set; }
        public string RefundAmt { get; set; }
        public string TradeStatus { get; set; }
        public string OutTradeNo { get; set; }
        public string RefundDate { get; set; }
        public string TradeAmt { get; set; }
        public string PayAmt { get; set; }
        public string TradeType { get; set; }
    }
}
