namespace NORVADEX.Pay.EvroLin.ChinaMobilePay
{
    /// <summary>
    /// 和包支付生成实体类
    /// </summary>
    public class ChinaMobilePayEntity
    {
        /// <summary>
        /// 请求Id
        /// </summary>
        public string requestId { get; set; }

        /// <summary>
        /// 返回结果类型
        /// </summary>
        public string resultType { get; set; }

        /// <summary>
        /// hmac签名
        /// </summary>
        public string hmac { get; set; }

    }

    /// <summary>
    /// 银联渠道，下的商户
    /// </summary>
    public class ChinaMobileChildMer
    {
        /// <summary>
        /// 门店号Id
        /// </summary>
        public string organ { get; set; }

        /// <summary>
        /// 银联渠道下的商户号
        /// </summary>
        public string childmer { get; set; }
    }

    /// <summary>
    /// 银联渠道，下的商户
    /// </summary>
    public class ChinaMobileChildStore
    {
        /// <summary>
        /// 门店号Id
        /// </summary>
        public string organ { get; set; }

        /// <summary>
        /// 银联渠道下的商户号
        /// </summary>
        public string childstore { get; set; }
    }
}
