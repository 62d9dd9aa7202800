namespace NORVADEX.Pay.EvroLin.Platform.Model
{
    /// <summary>
    /// 接口路径, 拼在配置 api 地址之后
    /// </summary>
    public static class ApiUrl
    {
        /// <summary>
        /// 统一下单(8003)
        /// </summary>
        public static string Unifiedorder = "/unifiedorder";
        /// <summary>
        /// 退款(8005)
        /// </summary>
        public static string refund = "/refund";
        /// <summary>
        /// 订单查询(8006)
        /// </summary>
        public static string orderquery = "/orderquery";
        /// <summary>
        /// 退款查询(8009)
        /// </summary>
        public static string refundquery = "/refundquery";
        /// <summary>
        /// 设备报备(8019)
        /// </summary>
        public static string devupload = "/devupload";
    }
}
