namespace NORVADEX.Pay.EvroLin.BYZNPos.Model
{
    /// <summary>
    /// Response model for a payment. Amounts such as tranAmt are strings in fen, so 1234 means
    /// 12.34 in the currency given by ccyCode.
    /// </summary>
    public class payResponseData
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
        /// Merchant data with no description here; kept as a string like the other fields.
        /// </summary>
        public string merData { get; set; }
        /// <summary>
        /// 应付金额,以分为单位
        /// </summary>
        public string tranAmt { get; set; }
        /// <summary>
        /// 交易流水
        /// </summary>
        public string localOrderNo { get; set; }
        /// <summary>
        /// 商户订单号
        /// </summary>
        public string merOrderNo { get; set; }
        /// <summary>
        /// 币种
        /// </summary>
        public string ccyCode { get; set; }
        /// <summary>
        /// 支付方式
        /// </summary>
        public string payType { get; set; }
        /// <summary>
        /// 交易日期
        /// </summary>
        public string bankDate { get; set; }
        /// <summary>
        /// 支付宝，微信交易平台的订单号
        /// </summary>
        public string bankOrderNo { get; set; }
        /// <summary>
        /// 支付请求号
        /// </summary>
        public string payVounum { get; set; }
        /// <summary>
        /// 会员卡号，微信和支付宝订单信息
        /// </summary>
        public string othTradeNo { get; set; }
        /// <summary>
        /// 支付失效时间
        /// </summary>
        public string payValidTime { get; set; }
        /// <summary>
        /// 优惠金额
        /// </summary>
        public string disPrice { get; set; }
        /// <summary>
        /// Cash amount with no description here; like tranAmt and disPrice it is a string and is
        /// never parsed in this class.
        /// </summary>
        public string cashAmount { get; set; }
    }
}
