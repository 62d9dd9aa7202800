namespace NORVADEX.Pay.EvroLin.QinGJPay.Entities
{
    /// <summary>
    /// 亲管家配置（由Tools.InitConfig从加密配置文件读取，终端号和密钥由激活文件补上）
    /// </summary>
    public class Config
    {
        /// <summary>
        /// 登录账号
        /// </summary>
        public string account { get; set; }
        /// <summary>
        /// 激活码
        /// </summary>
        public string activation_Code { get; set; }
        /// <summary>
        /// 登录密码
        /// </summary>
        public string pwd { get; set; }
        /// <summary>
        /// 终端系统信息
        /// </summary>
        public string os_info { get; set; }
        /// <summary>
        /// 接口地址
        /// </summary>
        public string url { get; set; }
        /// <summary>
        /// 终端密钥
        /// </summary>
        public string terminal_Key { get; set; }
        /// <summary>
        /// 终端号
        /// </summary>
        public string terminal_Sn { get; set; }
    }

    /// <summary>
    /// 接口返回的外层结构，data为各接口自己的数据
    /// </summary>
    public class RootResult
    {
        public int errCode { get; set; }
        public string errMsg { get; set; }
        public object data { get; set; }
    }

    /// <summary>
    /// 激活结果：终端号和终端密钥
    /// </summary>
    public class ActivationResult
    {
        public string terminal_sn { get; set; }
        public string terminal_key { get; set; }
    }

    /// <summary>
    /// 登录结果
    /// </summary>
    public class LoginResult
    {
        public string token { get; set; }
    }

    /// <summary>
    /// 下单结果
    /// </summary>
    public class PayResult
    {
        public string third_code { get; set; }
        public string order_no { get; set; }
    }

    /// <summary>
    /// 查询结果
    /// </summary>
    public class SerchResult
    {
        public string third_code { get; set; }
        public string order_no { get; set; }
    }

    /// <summary>
    /// 退款结果
    /// </summary>
    public class RefundResult
    {
        public string third_code { get; set; }
    }

    /// <summary>
    /// 组装返回值用的结果实体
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
