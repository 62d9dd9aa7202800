namespace NORVADEX.Pay.EvroLin.HZPay.Model
{
    /// <summary>
    /// 退款返回类
    /// </summary>
    public class refundRelation
    {
        /// <summary>
        /// 返回码，00代表成功
        /// </summary>
        public string code { get; set; }

        /// <summary>
        /// 提示信息
        /// </summary>
        public string msg { get; set; }

        /// <summary>
        /// 原交易id
        /// </summary>
        public string oldTxId { get; set; }

        /// <summary>
        /// 交易时间
        /// </summary>
        public string endTime { get; set; }

        /// <summary>
        /// 交易金额
        /// </summary>
        public string txAmt { get; set; }

        /// <summary>
        /// 原交易流水号
        /// </summary>
        public string oldTxSeqNo { get; set; }

        /// <summary>
        /// 手续费
        /// </summary>
        public string feeAmt { get; set; }
    }

}
