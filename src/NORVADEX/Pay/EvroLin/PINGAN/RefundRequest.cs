namespace NORVADEX.Pay.EvroLin.PINGAN
{
    /// <summary>
    /// 退款请求 报文
    /// </summary>
    public class RefundRequest:BaseRequest
    {
        /// <summary>
        /// 交易金额 Y 单位分、允许部分退款
        /// </summary>
        public string sAmtTrans { get; set; }
        /// <summary>
        /// 交易币种 人民币
        /// </summary>
        public string sCurrcyCodeTrans { get; set; }
        /// <summary>
        /// 原交易报文要素 原消费报文中或返回的系统流水，两个取其一
        /// </summary>
        public string sOrigDataElemts { get; set; }
        /// <summary>
        /// 检索参考号
        /// 6：退货交易 支付平台要求退款流水号 POS小票打印联上的检索参考
        /// 7：撤销交易
        /// </summary>
        public string sInquiryMod { get; set; }
        /// <summary>
        /// 支付平台返回
        /// </summary>
        public string sChnOrderNo { get; set; }
        /// <summary>
        /// 商家订单号 商户系统上送的原交易订单号
        /// </summary>
        public string sOutOrderNo { get; set; }
    }
}
