namespace NORVADEX.Pay.EvroLin.PINGAN
{
    /// <summary>
    /// 二维码,声波支付响应报文
    /// </summary>
    public class ConsumeResponse:BaseResponse
    {
        /// <summary>
        /// 交易金额 单位为分，必输
        /// </summary>
        public string sAmtTrans { get; set; }
        /// <summary>
        /// 检索参考号 支付平台返回 用在退款，查询
        /// </summary>
        public string sRetrivlRefNum { get; set; }
        /// <summary>
        /// 交易媒介 微信的话返回02	
        /// </summary>
        public string sTransMedia { get; set; }
        /// <summary>
        /// 商家订单号
        /// </summary>
        public string sOutOrderNo { get; set; }
    }
}
