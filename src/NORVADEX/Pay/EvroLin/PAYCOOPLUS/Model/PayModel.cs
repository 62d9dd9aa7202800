namespace NORVADEX.Pay.EvroLin.PAYCOOPLUS.Model
{
    /// <summary>
    /// 交易明细(应答 data 的元素)
    /// </summary>
    public class PayModel
    {
        /// <summary>
        /// 交易状态
        /// </summary>
        public string trans_status { get; set; }
        /// <summary>
        /// 交易号
        /// </summary>
        public string trans_no { get; set; }
        /// <summary>
        /// 支付平台交易号
        /// </summary>
        public string pay_platform_trans_no { get; set; }
        /// <summary>
        /// 交易金额
        /// </summary>
        public string trans_amount { get; set; }
        /// <summary>
        /// 顾客实付金额
        /// </summary>
        public string customer_paid_amount { get; set; }
        /// <summary>
        /// 支付方式
        /// </summary>
        public string payment_method { get; set; }
    }
}
