namespace NORVADEX.Pay.EvroLin.Platform
{
    /// <summary>
    /// Refund reply. orgtxnAMT is the original request amount and txnAMT the amount of this
    /// transaction.
    /// </summary>
    public class ReturnInfo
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
        /// 响应消息
        /// </summary>
        public string respDesc
        {
            get;
            set;
        }

        /// <summary>
        /// 退款标志
        /// </summary>
        public string refundFlag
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
        /// 原交易请求金额  
        /// </summary>
        public decimal orgtxnAMT
        {
            get;
            set;
        }

        /// <summary>
        /// 交易金额
        /// </summary>
        public decimal txnAMT
        {
            get;
            set;
        }

        /// <summary>
        /// 清算日期
        /// </summary>
        public decimal settDate
        {
            // Declared decimal here but string in QueryRetInfo and PayInfo, so code mapping
            // settDate must handle both types.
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

        /// <summary>
        /// 原请求时的交易流水号
        /// </summary>
        public string orgOrderNo
        {
            get;
            set;
        }
    }
}
