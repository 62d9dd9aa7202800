namespace PayBLL.GXHelpCoupon.Model
{
    /// <summary>
    /// 获取 accessToken 请求模型
    /// </summary>
    public class AccessTokenRequest
    {
        /// <summary>
        /// 平台申请的 appId
        /// </summary>
        public string appId { get; set; }

        /// <summary>
        /// 平台申请的 appSecret
        /// </summary>
        public string appSecret { get; set; }
    }

    /// <summary>
    /// accessToken 返回数据
    /// </summary>
    public class AccessTokenData
    {
        /// <summary>
        /// 加固平台返回的请求凭证
        /// </summary>
        public string accessToken { get; set; }

        /// <summary>
        /// 固定为 Bearer
        /// </summary>
        public string tokenType { get; set; }

        /// <summary>
        /// 过期时间，单位秒，固定 7200
        /// </summary>
        public int expiresIn { get; set; }
    }
}
