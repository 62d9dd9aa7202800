namespace NORVADEX.Pay.EvroLin.Ysepay.Model
{
    /// <summary>
    /// Refund reply body; errorCode and errorMsg are only present on failure.
    /// </summary>
    public class Data
    {
        /// <summary>
        /// 商家订单编号，和请求中保持一致
        /// </summary>
        public string orderNum { get; set; }
        /// <summary>
        /// 商家退款订单编号，和请求中保持一致
        /// </summary>
        public string refundRequestNum { get; set; }
        /// <summary>
        /// 银行退款订单编号，银行系统的标识
        /// </summary>
        public string bankRequestNum { get; set; }
        /// <summary>
        /// 退款金额，单位：元，精度：保留小数点后2位
        /// </summary>
        public string refundAmount { get; set; }
        /// <summary>
        /// 错误编码,退款失败时存在
        /// </summary>
        public string errorCode { get; set; }
        /// <summary>
        /// 错误信息，退款失败时存在
        /// </summary>
        public string errorMsg { get; set; }
    }
    /// <summary>
    /// The result field decides success, and data holds the order details.
    /// </summary>
    public class RefundResponse
    {
        public Data data { get; set; }
        /// <summary>
        ///返回代码	
        ///0为成功，其它返回代码见接口错误代码一览表
        /// </summary>
        public string result { get; set; }
    }
}
