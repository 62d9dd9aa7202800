namespace PayBLL.SJPay.Model
{
    /// <summary>
    /// Response fields returned by the SJPay gateway. Every value is a string, so amounts and times
    /// arrive as text and the caller must parse them.
    /// </summary>
    public class BackData
    { 
        /// <summary>
        /// 响应码
        /// </summary>
        public string RespCode { get; set; }

        /// <summary>
        /// 响应描述
        /// </summary>
        public string RespDesc { get; set; }

        /// <summary>
        /// 响应时间
        /// </summary>
        public string TxnAnsTime { get; set; }
        /// <summary>
        /// 二维码
        /// </summary>
        public string QRCode { get; set; }

        /// <summary>
        /// 商户名
        /// </summary>
        public string MerchantName { get; set; }

        /// <summary>
        /// 签名
        /// </summary>
        public string Sign { get; set; }
        /// <summary>
        /// 交易类型
        /// </summary>
        public string TxnType { get; set; }
        /// <summary>
        /// 平台交易号
        /// </summary>
        public string PlatformTxnNo { get; set; }
        /// <summary>
        /// 交易金额
        /// </summary>
        public string TxnAmt { get; set; }
        /// <summary>
        /// 通道代码
        /// </summary>
        public string ChannelID { get; set; }
        /// <summary>
        /// 账户类型
        /// </summary>
        public string  AccType { get; set; }
    }
}
