namespace NORVADEX.Pay.EvroLin.SOLVEFEN
{
    /// <summary>
    /// 交易状态（接口返回trade_state的取值）
    /// </summary>
    public enum TradeStateEnums
    {
        /// <summary>
        /// 交易成功
        /// </summary>
        SUCCESS,
        /// <summary>
        /// 交易处理中（用户支付中），需查询
        /// </summary>
        PROCESSING
    }
}
