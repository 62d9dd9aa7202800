namespace NORVADEX.Pay.EvroLin.BYZNPos.Model
{
    /// <summary>
    /// Response model for a refund. Its fields match cancelRelation name for name, and only the
    /// meaning of localOrderNo and the dates differs between refund and cancellation.
    /// </summary>
    public class refundRelation
    {
        /// <summary>
        /// 商户代码
        /// </summary>
        public string merId { get; set; }
        /// <summary>
        /// 终端号
        /// </summary>
        public string termId { get; set; }
        /// <summary>
        /// 返回处理码
        /// </summary>
        public string netCode { get; set; }
        /// <summary>
        /// 返回错误信息
        /// </summary>
        public string netMsg { get; set; }
        /// <summary>
        /// 应答码
        /// </summary>
        public string respCode { get; set; }
        /// <summary>
        /// 应答码随机数
        /// </summary>
        public string respMsg { get; set; }
        /// <summary>
        /// 签名域
        /// </summary>
        public string sign { get; set; }
        /// <summary>
        /// Merchant data with no description here.
        /// </summary>
        public string merData { get; set; }
        /// <summary>
        /// 退款金额
        /// </summary>
        public string refundAmt { get; set; }
        /// <summary>
        /// 退款流水
        /// </summary>
        public string localOrderNo { get; set; }
        /// <summary>
        /// 商户订单号
        /// </summary>
        public string merOrderNo { get; set; }
        /// <summary>
        /// 退款日期
        /// </summary>
        public string bankDate { get; set; }
        /// <summary>
        /// 业务原始日期
        /// </summary>
        public string oldBankDate { get; set; }
        /// <summary>
        /// 退款时间
        /// </summary>
        public string bankTime { get; set; }
        /// <summary>
        /// 退货单号
        /// </summary>
        public string refundOrderNo { get; set; }
        /// <summary>
        /// 原支付请求号
        /// </summary>
        public string oldPayVounum { get; set; }
        /// <summary>
        /// 原支付方式
        /// </summary>
        public string oldPayType { get; set; }
        /// <summary>
        /// 原交易流水
        /// </summary>
        public string oldLocalOrderNo { get; set; }
        /// <summary>
        ///  支付宝，微信交易平台的退款订单号
        /// </summary>
        public string oldBankOrderNo { get; set; }
    }
}
