namespace PayBLL.SJPay.Model
{
    /// <summary>
    /// Request fields sent to the SJPay gateway, with RespCode and RespDesc included so the same
    /// type can also hold a reply.
    /// </summary>
    public class SJPayData
    {
        /// <summary>
        /// 交易类型
        /// </summary>
        public string TxnType { get; set; }
        /// <summary>
        /// 合作伙伴标识
        /// </summary>
        public string PartnerID { get; set; }
        /// <summary>
        /// 支付渠道
        /// </summary>
        public string ChannelID { get; set; }
        /// <summary>
        /// 账户类型标识
        /// </summary>
        public string AccTypeFlag { get; set; }
        /// <summary>
        /// 账户类型
        /// </summary>
        public  string AccType { get; set; }

        /// <summary>
        /// 签名
        /// </summary>
        public string Sign { get; set; }
        /// <summary>
        /// 商户交易流水号
        /// </summary>
        public string MerchantTxnNo { get; set; }
        /// <summary>
        /// 商户订单号
        /// </summary>
        public string MerchantOrderNo { get; set; }
        /// <summary>
        /// 商户编号
        /// </summary>
        public string MerchantID { get; set; }

        /// <summary>
        /// 二维码
        /// </summary>
        public string QRCode { get; set; }
        /// <summary>
        /// 交易金额
        /// </summary>
        public string TxnAmt { get; set; }
        /// <summary>
        /// 币种
        /// </summary>
        public string CurrencyCode { get; set; }

        /// <summary>
        /// 交易请求时间 14位
        /// </summary>
        public string TxnReqTime { get; set; }

        /// <summary>
        /// 准许折扣金额
        /// </summary>
        public string PermitDisctAmt { get; set; }

        /// <summary>
        /// 收银员编号
        /// </summary>
        public string CashierID { get; set; }

        /// <summary>
        ///POS终端号 
        /// </summary>
        public string TerminalID { get; set; }

        /// <summary>
        /// 支付交易模式
        /// </summary>
        public string PayInstMode { get; set; }

        /// <summary>
        /// 支付工具和支付机构手续费百分比
        /// </summary>
        public string PayInstFeePct { get; set; }

       

        /// <summary>
        /// 支付机构商户编号
        /// </summary>
        public string PayInstNum { get; set; }
        /// <summary>
        /// 交易长描述
        /// </summary>
        public string TxnLongDesc { get; set; }
        /// <summary>
        /// 交易短描述
        /// </summary>
        public string TxnShortDesc { get; set; }

        /// <summary>
        /// 交易详情
        /// </summary>
        public string [] ItemDetail { get; set; }

        /// <summary>
        /// 响应码
        /// </summary>
        public string RespCode { get; set; }

        /// <summary>
        /// 响应描述
        /// </summary>
        public string RespDesc { get; set; }
    }
}
