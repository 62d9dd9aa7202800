using Newtonsoft.Json;

namespace PayBLL.RennonexPay.Model
{
    /// <summary>
    ///     接口返回通用类
    /// </summary>
    public class BaseResponse
    {
        /// <summary>
        ///     状态 是否成功
        /// </summary>

        public bool success { get; set; }

        /// <summary>
        ///     状态编码
        /// </summary>
        public int code { get; set; }

        /// <summary>
        ///     描述
        /// </summary>
        public string message { get; set; }

        /// <summary>
        ///     请求ID
        /// </summary>
        public string request_id { get; set; }
    }


    #region 登入

    /// <summary>
    /// 登入
    /// </summary>
    public class LoginRequest
    {
        /// <summary>
        /// 用户名
        /// </summary>
        public string username { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        public string password { get; set; }
    }

    /// <summary>
    /// 登入响应
    /// </summary>
    public class LoginResponse : BaseResponse
    {
        /// <summary>
        /// 返回结果data
        /// </summary>
        public LoginData data { get; set; }
    }

    /// <summary>
    /// 登入响应Data
    /// </summary>
    public class LoginData
    {
        /// <summary>
        /// 认证信息
        /// </summary>
        public string access_token { get; set; }

        /// <summary>
        /// 认证类型
        /// </summary>
        public string token_type { get; set; }

        /// <summary>
        /// 失效时间：2021-07-20 17:11:04
        /// </summary>
        public string expires_in { get; set; }

        /// <summary>
        /// 收银主体
        /// </summary>
        public CashierInfo cashier { get; set; }
    }

    #endregion
}
