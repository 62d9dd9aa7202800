namespace NORVADEX.Pay.EvroLin.YiPay.Model
{
    /// <summary>
    /// 交易状态
    /// </summary>
    public enum TradeState
    {
        /// <summary>
        /// 未支付
        /// </summary>
        [System.ComponentModel.Description("未支付")]
        Unpaid = 0,
        /// <summary>
        /// 支付成功
        /// </summary>
        [System.ComponentModel.Description("支付成功")]
        PaymentSuccess = 1,
        /// <summary>
        /// 支付失败
        /// </summary>
        [System.ComponentModel.Description("支付失败")]
        FailureToPay = 2,
        /// <summary>
        /// 刷卡支付后退款
        /// </summary>
        [System.ComponentModel.Description("已退款")]
        Refunds = 3,
        /// <summary>
        /// 刷卡支付失败后进入撤销。
        /// </summary>
        [System.ComponentModel.Description("已撤销")]
        Revocation = 4,
        /// <summary>
        /// 部分退款
        /// </summary>
        [System.ComponentModel.Description("部分退款")]
        PartialRefund = 5,
        /// <summary>
        /// 已关闭
        /// </summary>
        [System.ComponentModel.Description("已关闭")]
        Closed = 6,
        /// <summary>
        /// 没有此交易状态信息，交易可能已过期。
        /// </summary>
        [System.ComponentModel.Description("无效")]
        None = -1
    }
}
