/*
 * Plain property bags for the 银联天满 JSON API, read and written by Newtonsoft.Json under their exact
 * property names. TokenModel is serialized as the token request. The response classes are
 * deserialized from replies, where errCode "00" marks an accepted call. ResultInfo feeds
 * Tools.BuildResult.
 */
namespace NORVADEX.Pay.EvroLin.ChinaTM.Model
{
    /// <summary>
    /// 获取token请求
    /// </summary>
    public class TokenModel
    {
        public string appId { get; set; }
        public string timestamp { get; set; }
        public string nonce { get; set; }
        /// <summary>
        /// signature is the lowercase SHA-1 of appId, timestamp, nonce and the merchant key joined
        /// in that order.
        /// </summary>
        public string signature { get; set; }
    }

    /// <summary>
    /// 返回结果
    /// </summary>
    public class ResultInfo
    {
        public string payment { get; set; }
        public string return_code { get; set; }
        /// <summary>
        /// BuildResult writes this value into a MESSAGE element, not a return_msg element.
        /// </summary>
        public string return_msg { get; set; }
        public string order_id { get; set; }
    }

    /// <summary>
    /// 支付应答
    /// </summary>
    public class payResponse
    {
        public string errCode { get; set; }
        public string errInfo { get; set; }
        public string orderId { get; set; }
        public string thirdPartyName { get; set; }
        public string thirdPartyBuyerId { get; set; }
        /// <summary>
        /// thirdPartyName is only ever mapped to a display label through GetPayType, never shown
        /// raw.
        /// </summary>
        public string thirdPartyOrderId { get; set; }
    }

    /// <summary>
    /// 支付查询应答
    /// </summary>
    public class queryResponse
    {
        public string errCode { get; set; }
        public string errInfo { get; set; }
        /// <summary>
        /// queryResCode "0" means paid, and "1", "5" and "FF" are polled again as still pending.
        /// </summary>
        public string queryResCode { get; set; }
        public string orderStatus { get; set; }
        public string orderId { get; set; }
        /// <summary>
        /// amount is kept as a string and copied into the result unchanged.
        /// </summary>
        public string amount { get; set; }
        public string thirdPartyName { get; set; }
    }

    /// <summary>
    /// 退款应答
    /// </summary>
    public class refundRelation
    {
        public string errCode { get; set; }
        public string errInfo { get; set; }
        public string orderId { get; set; }
        public string thirdPartyName { get; set; }
    }

    /// <summary>
    /// 退款查询应答
    /// </summary>
    public class queryrefundResponse
    {
        public string errCode { get; set; }
        public string errInfo { get; set; }
        /// <summary>
        /// For refund queries the success code is "00", unlike the "0" used for payment queries.
        /// </summary>
        public string queryResCode { get; set; }
        public string orderId { get; set; }
        public string refundInvoiceAmount { get; set; }
        public string thirdPartyName { get; set; }
    }

    /// <summary>
    /// 撤销应答
    /// </summary>
    public class voidpaymentRelation
    {
        public string errCode { get; set; }
        public string errInfo { get; set; }
        public string orderId { get; set; }
        public string thirdPartyName { get; set; }
    }
}
