namespace NORVADEX.Pay.EvroLin.PRIRODORPay.Model
{
    /// <summary>
    /// 对账记录交易类型, 取值与 OthpayRecord.Typ 相同(0-支付 1-查询 2-撤销 3-退款)
    /// </summary>
    public enum PayTransType
    {
        /// <summary>
        /// 支付
        /// </summary>
        Sale = 0,
        /// <summary>
        /// 退款(冲正)
        /// </summary>
        Reverse = 3
    }
}
