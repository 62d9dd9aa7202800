namespace NORVADEX.Pay.EvroLin.NewBestPay
{
    /// <summary>
    /// 配置与结果实体
    /// </summary>
    public class Entity
    {
        /// <summary>
        /// 渠道配置(加密配置文件中的同名元素)
        /// </summary>
        public class Config
        {
            /// <summary>
            /// 异步通知地址
            /// </summary>
            public string callBackUrl { get; set; }
            /// <summary>
            /// 商户号
            /// </summary>
            public string merchantNo { get; set; }
            /// <summary>
            /// 商户私钥证书密码
            /// </summary>
            public string p12Key { get; set; }
            /// <summary>
            /// 商户私钥证书路径
            /// </summary>
            public string privateKeyPath { get; set; }
            /// <summary>
            /// 平台公钥证书路径
            /// </summary>
            public string publicKeyPath { get; set; }
            /// <summary>
            /// 交易接口地址
            /// </summary>
            public string transUrl { get; set; }
        }

        /// <summary>
        /// 返回给收银端的结果
        /// </summary>
        public class ResultInfo
        {
            public string company { get; set; }
            public string payment { get; set; }
            public string pay_nd { get; set; }
            public string return_code { get; set; }
            public string return_msg { get; set; }
            public string order_id { get; set; }
        }
    }
}
