namespace NORVADEX.Pay.EvroLin.ZYBank
{
    /// <summary>
    /// 退款
    /// </summary>
    public class Refund
    {
        /// <summary>
        /// 退款流水号（客户自定义）
        /// </summary>
        public string ClientTradeId { get; set; }

        /// <summary>
        /// 原交易流水号（客户自定义）
        /// </summary>
        public string OrgClientTradeId { get; set; }
    }
}
