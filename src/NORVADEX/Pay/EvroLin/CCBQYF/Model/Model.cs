namespace NORVADEX.Pay.EvroLin.CCBQYF.Model
{
    /// <summary>
    /// 门店与建行商户/终端对应关系
    /// </summary>
    public class CodeRelation
    {
        /// <summary>
        /// 门店号
        /// </summary>
        public string Code { get; set; }
        public string MchtNo { get; set; }
        public string TermNo { get; set; }
        public string AuthCode { get; set; }
        /// <summary>
        /// 经度
        /// </summary>
        public string longitude { get; set; }
        /// <summary>
        /// 纬度
        /// </summary>
        public string latitude { get; set; }
        public string address { get; set; }
    }

    /// <summary>
    /// 应答公共部分
    /// </summary>
    public class ccbMispayBaseResponse
    {
        /// <summary>
        /// 00成功 01失败 其他未知
        /// </summary>
        public string retCode { get; set; }
        public string retErrCode { get; set; }
        public string retMsg { get; set; }
        public string traceNo { get; set; }
        public ccbMispayData data { get; set; }
    }

    public class ccbMispayData
    {
        public ccbMispayTransData transData { get; set; }
    }

    public class ccbMispayTransData
    {
        public string transType { get; set; }
        /// <summary>
        /// 00成功 01失败
        /// </summary>
        public string statusCode { get; set; }
        public string amt { get; set; }
    }

    /// <summary>
    /// 支付应答
    /// </summary>
    public class ccbMispayResponse : ccbMispayBaseResponse
    {
    }

    /// <summary>
    /// 支付查询应答
    /// </summary>
    public class ccbMispayQueryResponse : ccbMispayBaseResponse
    {
    }

    /// <summary>
    /// 退款应答
    /// </summary>
    public class ccbMispayRefundResponse : ccbMispayBaseResponse
    {
    }

    /// <summary>
    /// 退款查询应答
    /// </summary>
    public class ccbMispayRefundQueryResponse : ccbMispayBaseResponse
    {
    }

    /// <summary>
    /// 商户激活应答
    /// </summary>
    public class ccbMispayActiveResponse : ccbMispayBaseResponse
    {
        public string mchtNo { get; set; }
    }
}
