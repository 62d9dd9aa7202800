namespace NORVADEX.Pay.EvroLin.Platform
{
    /// <summary>
    /// Device reply that reports WeChat and Alipay status separately as int codes. The meaning of
    /// each code is not defined here.
    /// </summary>
    public class DevRtnRespose
    {
        /// <summary>
        /// 响应码
        /// </summary>
        public string respCd
        {
            get;
            set;
        }

        /// <summary>
        /// 响应消息
        /// </summary>
        public string respDesc
        {
            get;
            set;
        }

        /// <summary>
        /// 微信状态
        /// </summary>
        public int wxStatus
        {
            get;
            set;
        }

        /// <summary>
        /// 微信失败原因描述
        /// </summary>
        public string wxDesc
        {
            get;
            set;
        }

        /// <summary>
        /// 阿里状态
        /// </summary>
        public int aliStatus
        {
            get;
            set;
        }

        /// <summary>
        /// 阿里失败原因描述
        /// </summary>
        public string aliDesc
        {
            get;
            set;
        }
    }
}
