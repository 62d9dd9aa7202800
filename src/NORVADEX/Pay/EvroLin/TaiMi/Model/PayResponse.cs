namespace NORVADEX.Pay.EvroLin.TaiMi.Model
{
    /// <summary>
    /// 被扫支付/订单查询返回：errCode为0时tradeInfo有效
    /// </summary>
    public class PayResponse
    {
        public int errCode { get; set; }
        public string errMsg { get; set; }
        public TradeInfo tradeInfo { get; set; }
    }

    /// <summary>
    /// 交易信息
    /// </summary>
    public class TradeInfo
    {
        /// <summary>
        /// 支付状态：SUCCESS、NOTPAY、USERPAYING等
        /// </summary>
        public string payStatus { get; set; }
        /// <summary>
        /// 平台订单号
        /// </summary>
        public string orderNum { get; set; }
        /// <summary>
        /// 订单金额
        /// </summary>
        public string orderAmount { get; set; }
        /// <summary>
        /// 支付方式
        /// </summary>
        public string payType { get; set; }
        /// <summary>
        /// 支付错误信息
        /// </summary>
        public string payError { get; set; }
    }

    /// <summary>
    /// 退款返回：errCode为0时refundInfo有效
    /// </summary>
    public class RefundResponse
    {
        public int errCode { get; set; }
        public string errMsg { get; set; }
        public RefundInfo refundInfo { get; set; }
    }

    /// <summary>
    /// 退款信息
    /// </summary>
    public class RefundInfo
    {
        /// <summary>
        /// 退款状态：1为退款成功
        /// </summary>
        public string refundStatus { get; set; }
        public string orderNum { get; set; }
        public string fromType { get; set; }
        public string payError { get; set; }
    }
}
