namespace NORVADEX.Pay.EvroLin.PINGAN
{
    /// <summary>
    /// 查询请求
    /// </summary>
    public class QueryRequest:BaseRequest
    {
        /// <summary>
        /// 原交易报文要素 Y 原支付报文或报文中的OriDataElemts
        /// </summary>
        public string sOrigDataElemts { get; set; }
        /// <summary>
        /// 查询方式 POS小票打印联上的检索参考号
        /// 1：商户订单号查询（<sOrgOutOrderNo 输入）
        /// 2：系统凭证号查询（<sOrigDataElemts 输入
        /// 3：批次号查询（<sOrigDataElemts
        /// 输入
        /// 4：流水号查询（<sOrigDataElemts 输入
        /// 8：检索参考号查询
        /// 9：原始交易流水
        /// </summary>
        public string sInquiryMod { get; set; }
        /// <summary>
        /// 原商家订单号 查询方式为商户订单号查询（sInquiryMod=1）时必输。
        /// </summary>
        public string sOrgOutOrderNo { get; set; }
    }
}
