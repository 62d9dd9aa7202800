namespace NORVADEX.Pay.EvroLin.Lcsw.Model
{
    /// <summary>
    /// 刷脸支付时 auth_code 传入的 JSON
    /// </summary>
    public class PayAuthCode
    {
        /// <summary>
        /// 人脸凭证
        /// </summary>
        public string face_code { get; set; }
        /// <summary>
        /// 外部订单号
        /// </summary>
        public string out_trand_no { get; set; }
        /// <summary>
        /// 支付平台用户标识
        /// </summary>
        public string open_id { get; set; }
    }

    /// <summary>
    /// 终端配置(configkey): oran 为机构号或收银机号, terminal 为终端号, key 为终端令牌
    /// </summary>
    public class ConfigKey
    {
        public string oran { get; set; }
        public string terminal { get; set; }
        public string key { get; set; }
    }

    /// <summary>
    /// 子商户秘钥配置(subidkey)的条目, 配置读取后未再使用
    /// </summary>
    public class SubIDKey
    {
    }

    /// <summary>
    /// 指定方法的接口版本号(payvars)
    /// </summary>
    public class PayVarModel
    {
        /// <summary>
        /// 方法名
        /// </summary>
        public string func { get; set; }
        /// <summary>
        /// 版本号
        /// </summary>
        public string payVar { get; set; }
    }

    /// <summary>
    /// 扫呗接口应答: return_code 01 请求成功; result_code 01 成功, 02 失败, 03 支付中/未知
    /// </summary>
    public class LcswReturnModel
    {
        public string return_code { get; set; }
        public string return_msg { get; set; }
        public string result_code { get; set; }
        public string pay_type { get; set; }
        public string terminal_trace { get; set; }
        public string out_trade_no { get; set; }
        public string out_refund_no { get; set; }
        public string total_fee { get; set; }
        public string trade_state { get; set; }
        public string authinfo { get; set; }
        public string sub_mchid_info { get; set; }
    }
}
