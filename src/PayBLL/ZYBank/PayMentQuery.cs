namespace PayBLL.ZYBank
{
    /// <summary>
    /// 查询转账对账
    /// </summary>
    public class PayMentQuery
    {
        /// <summary>
        /// 交易标识
        /// </summary>
        public string TradeId { get; set; }

        /// <summary>
        /// 交易流水号（客户自定义）
        /// </summary>
        public string ClientTradeId { get; set; }
    }
}
