/*
 * Plain data shapes for a payment service: a member lookup by auth_code, a code-scanned payment,
 * an order lookup and a refund. Each request is paired with a response that derives from
 * BaseResponse and carries its result in a data property. Amounts travel as strings, except the
 * member balance.
 */
using System.Collections.Generic;

namespace PayBLL.RennonexPay.Model
{
    //收银员信息
    public  class CashierInfo
    {
        public string id { get; set; }
        public string username { get; set; }
        
    }

    /// <summary>
    /// 会员查询请求
    /// </summary>
    public class MemberQueryRequest
    {
        public string auth_code { get; set; }
    }

    /// <summary>
    /// 会员查询响应
    /// </summary>
    public class MemberQueryResponse:BaseResponse
    {
        public MemberData data { get; set; }
    }
    /// <summary>
    /// 会员数据
    /// </summary>
    public class MemberData
    {
        public int id { get; set; }
        public string name { get; set; }
        public string mobile { get; set; }
        
        public string barcode { get; set; }
        /// <summary>
        /// balance is the only decimal amount in this file; points, like the payment amounts, is
        /// held as text.
        /// </summary>
        public decimal balance { get; set; }

        public string points { get; set; }
    }

    /// <summary>
    /// 支付请求
    /// </summary>
    public class PayRequest
    {
        /// <summary>
        /// amount is text, so any decimal formatting or rounding has to be done by the caller
        /// before it is set.
        /// </summary>
        public string amount { get; set; }
        public string out_trade_no { get; set; }
        public string auth_code { get; set; }
        public string notify_url { get; set; }
    }

    /// <summary>
    /// 支付响应
    /// </summary>
    public class PayResponse:BaseResponse
    {
        public PayData data { get; set; }
    }
    public class PayData
    {
        public string order_no { get; set; }

        public string status { get; set; }
        public string amount { get; set; }
        public string pay_time { get; set; }
    }

    /// <summary>
    /// 订单查询请求
    /// </summary>
    public class QueryOrderRequest
    {
        public string order_no { get; set; }
        public string out_trade_no { get; set; }
    }

    /// <summary>
    /// 订单查询响应
    /// </summary>
    public class QueryOrderResponse : BaseResponse
    {
        /// <summary>
        /// data is a list here, unlike the single object in the pay and refund responses, so a
        /// query can return several orders or none.
        /// </summary>
        public List< OrderData> data { get; set; }
    }

    public class OrderData
    {
        public int id { get; set; }
        public int store_id { get; set; }
        public string merchant_id { get; set; }
        public string order_no { get; set; }
        public string out_trade_no { get; set; }
        public string amount { get; set; }
        /// <summary>
        /// status is numeric here, whereas PayData.status and RefundData.status are strings, so the
        /// same state is compared differently in each.
        /// </summary>
        public int status { get; set; }
        public string pay_time { get; set; }
        public string created_at { get; set; }
        public string updated_at { get; set; }
    }

    /// <summary>
    /// 退款请求
    /// </summary>
    public  class RefundRequest
    {
        public string order_no { get; set; }
        public string refund_amount { get; set; }
        public string reason { get; set; }
    }

    /// <summary>
    /// 退款响应
    /// </summary>
    public class RefundResponse : BaseResponse
    {
        public RefundData data { get; set; }
    }
    public class RefundData
    {
        public string order_no { get; set; }
        public string refund_no { get; set; }
        public string refund_amount { get; set; }

        public string status { get; set; }
        public string created_at { get; set; }
    }


}
