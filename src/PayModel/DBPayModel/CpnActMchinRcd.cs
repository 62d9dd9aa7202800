using Common.Enums;

namespace PayModel.DBPayModel
{
    /// <summary>
    /// 本次交易使用的账户(支付方式为 3 位编码)
    /// </summary>
    public class CpnActMchinRcd
    {
        public string ID { get; set; }
        /// <summary>
        /// 企业编号
        /// </summary>
        public string CpnID { get; set; }
        /// <summary>
        /// 机构编号
        /// </summary>
        public string OrgID { get; set; }
        /// <summary>
        /// 区域代码
        /// </summary>
        public string Port { get; set; }
        /// <summary>
        /// 支付方式(3 位编码)
        /// </summary>
        public string PayTyp { get; set; }
        /// <summary>
        /// 支付通道
        /// </summary>
        public Enum_ChannelType PayChannel { get; set; }
        /// <summary>
        /// 配置信息
        /// </summary>
        public string ActCfg { get; set; }
        /// <summary>
        /// 账户
        /// </summary>
        public string Act { get; set; }
        /// <summary>
        /// 账户别名
        /// </summary>
        public string ActNme { get; set; }
        /// <summary>
        /// 前置机别名
        /// </summary>
        public string AlisNme { get; set; }
        public bool IsUpGoods { get; set; }
        public string ActGoods { get; set; }
        public decimal Price { get; set; }
    }
}
