namespace NORVADEX.Pay.EvroLin.PINGAN
{
    /// <summary>
    /// 二维码,声波支付请求报文
    /// </summary>
    public class ConsumeRequest: BaseRequest
    {
        /// <summary>
        /// 交易金额
        /// </summary>
        public string sAmtTrans { get; set; }
        /// <summary>
        /// 交易币种
        /// </summary>
        public string sCurrcyCodeTrans { get; set; }
        /// <summary>
        /// 终端IP
        /// </summary>
        public string sMchtIp { get; set; }
        /// <summary>
        /// 授权码
        /// </summary>
        public string sAuthCode { get; set; }
        /// <summary>
        /// 商家订单号
        /// </summary>
        public string sOutOrderNo { get; set; }
    }
}
