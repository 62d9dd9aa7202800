namespace NORVADEX.Pay.EvroLin.Platform
{
    /// <summary>
    /// Refund query reply. txnAMT is the refunded amount.
    /// </summary>
    public class RefdQuery
    {
        /// <summary>
        /// 响应码
        /// </summary>
        public string respCd
        {
            get;
            set;
        }

        /// <summary>
        /// 响应说明
        /// </summary>
        public string respDesc
        {
            get;
            set;
        }

        /// <summary>
        /// 商户代码
        /// </summary>
        public string mchtNo
        {
            get;
            set;
        }

        /// <summary>
        /// 商户订单号
        /// </summary>
        public string orderNo
        {
            get;
            set;
        }

        /// <summary>
        /// 交易状态
        /// </summary>
        public string txnSta
        {
            get;
            set;
        }

        /// <summary>
        /// 退款金额
        /// </summary>
        public decimal txnAMT
        {
            get;
            set;
        }

        /// <summary>
        /// 退款说明
        /// </summary>
        public string refundRemarks
        {
            get;
            set;
        }
    }
}
