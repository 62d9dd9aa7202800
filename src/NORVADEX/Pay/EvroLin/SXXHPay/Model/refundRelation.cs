namespace NORVADEX.Pay.EvroLin.SXXHPay.Model
{
    /// <summary>
    /// 退款响应明文体
    /// </summary>
    public class refundRelation
    {
        /// <summary>
        /// 版本号
        /// </summary>
        public string versionNo { get; set; }
        /// <summary>
        /// 响应码
        /// </summary>
        public string retCode { get; set; }
        /// <summary>
        /// 响应描述
        /// </summary>
        public string retMsg { get; set; }
        /// <summary>
        /// 订单号
        /// </summary>
        public string merchOrderId { get; set; }
    }
    /// <summary>
    /// 撤销响应明文体
    /// </summary>
    public class cancelRelation
    {
        /// <summary>
        /// 版本号
        /// </summary>
        public string versionNo { get; set; }
        /// <summary>
        /// 响应码
        /// </summary>
        public string retCode { get; set; }
        /// <summary>
        /// 响应描述
        /// </summary>
        public string retMsg { get; set; }
    }
}
