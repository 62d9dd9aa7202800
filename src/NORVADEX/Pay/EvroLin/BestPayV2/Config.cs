namespace NORVADEX.Pay.EvroLin.BestPayV2
{
    /// <summary>
    /// 翼支付网关配置
    /// </summary>
    public class Config
    {
        /// <summary>
        /// 应用ID
        /// </summary>
        public string Appid { get; set; }
        /// <summary>
        /// 应用密钥（签名用）
        /// </summary>
        public string appsecret { get; set; }
        /// <summary>
        /// 接口版本
        /// </summary>
        public string Version { get; set; }
        public string openid { get; set; }
        /// <summary>
        /// 网关地址
        /// </summary>
        public string Url { get; set; }
        /// <summary>
        /// 是否只收翼支付码
        /// </summary>
        public bool IsBsetPay { get; set; }
    }
}
