namespace NORVADEX.Pay.EvroLin.RALVAREN.Model
{
    /// <summary>
    /// 根元素
    /// </summary>
    public class RequestRoot
    {
        /// <summary>
        /// 返回码
        /// </summary>
        public string respcode { get; set; }
        /// <summary>
        /// 响应描述
        /// </summary>
        public string result { get; set; }
        /// <summary>
        /// 消息类型定义
        /// </summary>
        public string transname { get; set; }
        /// <summary>
        /// 商户号 
        /// </summary>
        public string merchant_code { get; set; }
        /// <summary>
        /// 终端号 
        /// </summary>
        public string terminal_code { get; set; }
        /// <summary>
        /// 交易日期 
        /// </summary>
        public string transdate { get; set; }
        /// <summary>
        /// 交易时间 
        /// </summary>
        public string transtime { get; set; }
        /// <summary>
        /// POS终端流水号
        /// </summary>
        public string abctraceno { get; set; }
        /// <summary>
        /// POS终端批次号
        /// </summary>
        public string abcbatchno { get; set; }
        /// <summary>
        /// POS小票凭证号
        /// </summary>
        public string abcvoucherno { get; set; }
        /// <summary>
        /// 农行支付系统参考号
        /// </summary>
        public string rrn { get; set; }
        /// <summary>
        /// 通讯设备号
        /// </summary>
        public string countno { get; set; }
        /// <summary>
        /// 操作员代码
        /// </summary>
        public string cashierid { get; set; }
        /// <summary>
        /// 认证码 
        /// </summary>
        public string auth_code { get; set; }
        /// <summary>
        /// 通道编号 
        /// 1微信2农支付=3QQ钱包 =4银联钱包=5数字人民币
        /// </summary>
        public string channelno { get; set; }
        /// <summary>
        /// 交易订单金额
        /// </summary>
        public string amount { get; set; }
        /// <summary>
        /// 交易订单号
        /// </summary>
        public string orderid { get; set; }
        /// <summary>
        /// 支付金额
        /// </summary>
        public string payamount { get; set; }
    }
}
