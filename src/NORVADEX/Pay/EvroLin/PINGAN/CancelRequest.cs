namespace NORVADEX.Pay.EvroLin.PINGAN
{
     /// <summary>
    /// 商户预授权撤销请求报文
    /// </summary>
    public class CancelRequest:BaseRequest
    {
        /// <summary>
        /// 交易金额 原交易金额,单位为分
        /// </summary>
        public string sAmtTrans { get; set; }
        /// <summary>
        /// 交易币种 原交易币种，不上送则默认为156 人民币
        /// </summary>
        public string sCurrcyCodeTrans { get; set; }
        /// <summary>
        /// 原交易报文要素 原PBOC的C11域数据;正扫银联交易，原交易流水号(C11+C12)
        /// </summary>
        public string sOrigDataElemts { get; set; }
        /// <summary>
        /// 检索参考号 原交易支付平台返回
        /// </summary>
        public string sRetrivlRefNum { get; set; }
        /// <summary>
        /// 授权号 原交易支付平台返回
        /// </summary>
        public string sAuthCode { get; set; }
    }
}
