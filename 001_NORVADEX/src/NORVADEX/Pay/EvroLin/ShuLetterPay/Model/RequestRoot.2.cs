namespace NORVADEX.Pay.EvroLin.ShuLetterPay.Model
{
    /// <summary>
    /// Every field is a string, so amounts and states arrive as the provider's text and must be
    /// parsed by the caller.
    /// </summary>
    public class RequestRoot
    {
        /// <summary>
        /// 相应码
        /// </summary>
        public string respCode { get; set; }

        /// <summary>
        /// 相应消息
        /// </summary>
        public string respMsg { get; set; }

        /// <summary>
        /// 唯一订单号
        /// 请求流水号
        /// </summary>
        public string reqSeqNo { get; set; }

        /// <summary>
        /// Pairs with origRespSsn, which names the serial of the transaction being reversed or
        /// refunded.
        /// </summary>
        public string respSsn { get; set; }

        /// <summary>
        /// 只有状态为S表示执行成功
        /// </summary>
        public string orderState { get; set; }

        /// <summary>
        /// 交易类型
        /// 撤销， 退款
        /// </summary>
        public string txnType { get; set; }

        /// <summary>
        /// Amounts are kept as text; no unit or scale is fixed by this class.
        /// </summary>
        public string payAmt { get; set; }

        public string origRespSsn { get; set; }

        /// <summary>
        /// 商编
        /// </summary>
        public string userId { get; set; }

        public string origRespTime { get; set; }

        public string txnAmt { get; set; }

        public string refundAmt { get; set; }

        /// <summary>
        /// 客户退款金额
        /// </summary>
        public string custRefundAmt { get; set; }
    }
}
