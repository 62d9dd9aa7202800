namespace NORVADEX.Pay.EvroLin.Lamic.Model
{
    /// <summary>
    /// 交易状态
    /// </summary>
    public enum trade_status
    {
        /// <summary>
        /// 待支付
        /// </summary>
        StayPay = 0,
        /// <summary>
        /// 支付成功
        /// </summary>
        PaySuccess = 1
    }

    /// <summary>
    /// 支付方式
    /// </summary>
    public enum pay_type
    {
        alipay,
        wxpay,
        yipay,
        qqmoney,
        unionpaywallet,
        Aggregate,
        cash,
        payway,
        other,
        laimivouchers,
        laimimembership,
        szhb
    }
}
