namespace NORVADEX.Pay.EvroLin.BYZNPos.Model
{
    /// <summary>
    /// Response model for a query. Fields starting with "old" describe the original transaction,
    /// while bankDate and bankTime describe the query itself.
    /// </summary>
    public class queryResponseData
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
        /// 查询日期
        /// </summary>
        public string bankDate { get; set; }
        /// <summary>
        /// 查询时间
        /// </summary>
        public string bankTime { get; set; }
        /// <summary>
        /// 原交易流水
        /// </summary>
        public string oldLocalOrderNo { get; set; }
        /// <summary>
        /// 查询金额
        /// </summary>
        public string oldTranAmt { get; set; }
        /// <summary>
        /// 币种
        /// </summary>
        public string oldCcyCode { get; set; }
        /// <summary>
        /// 原交易支付方式
        /// </summary>
        public string oldPayType { get; set; }
        /// <summary>
        /// 原交易应答码
        /// </summary>
        public string oldRespCode { get; set; }
        /// <summary>
        /// 原交易应答信息
        /// </summary>
        public string oldRespMsg { get; set; }
        /// <summary>
        /// 原交易交易时间
        /// </summary>
        public string oldBankTime { get; set; }
        /// <summary>
        /// 原交易交易日期
        /// </summary>
        public string oldBankDate { get; set; }
        /// <summary>
        /// 原商户订单号
        /// </summary>
        public string oldMerOrderNo { get; set; }
        /// <summary>
        /// 支付宝，微信交易平台的订单号
        /// </summary>
        public string oldBankOrderNo { get; set; }
        /// <summary>
        /// 会员卡号，微信和支付宝订单信息
        /// </summary>
        public string oldOthTradeNo { get; set; }
        /// <summary>
        /// 支付请求号
        /// </summary>
        public string oldPayVounum { get; set; }
        /// <summary>
        /// Merchant data with no description here.
        /// </summary>
        public string merData { get; set; }
        /// <summary>
        /// 优惠金额
        /// </summary>
        public string oldDisPrice { get; set; }
        /// <summary>
        /// Cash amount of the original transaction, kept as a string like oldDisPrice.
        /// </summary>
        public string oldCashAmount { get; set; }
        /// <summary>
        /// 签名域
        /// </summary>
        public string sign { get; set; }
    }
}
