namespace PayBLL.GXHelpCoupon.Model
{
    /// <summary>
    /// 平台统一返回模型
    /// </summary>
    public class BaseResponse<T>
    {
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool success { get; set; }

        /// <summary>
        /// 返回码，0 成功；1004、1005 为 accessToken 失效
        /// </summary>
        public int code { get; set; }

        /// <summary>
        /// 返回信息
        /// </summary>
        public string message { get; set; }

        /// <summary>
        /// 业务数据
        /// </summary>
        public T data { get; set; }
    }
}
