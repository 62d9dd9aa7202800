namespace NORVADEX.Pay.EvroLin.ShuLetterPay.Model
{
    /// <summary>
    /// Every field is a string, so amounts and states arrive as the provider's text and must be
    /// parsed by the caller. respCode、respMsg、respSsn、orderState、payAmt、origRespSsn、custRefundAmt 见 RequestRoot.cs。
    /// </summary>
    public partial class RequestRoot
    {
        /// <summary>
        /// 唯一订单号
        /// 请求流水号
        /// </summary>
        public string reqSeqNo { get; set; }

        /// <summary>
        /// 交易类型
        /// 撤销， 退款
        /// </summary>
        public string txnType { get; set; }

        /// <summary>
        /// 商编
        /// </summary>
        public string userId { get; set; }

        public string origRespTime { get; set; }

        public string txnAmt { get; set; }

        public string refundAmt { get; set; }
    }
}
