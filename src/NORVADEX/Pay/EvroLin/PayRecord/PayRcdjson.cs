using Common.Enums;

namespace NORVADEX.Pay.EvroLin.PayRecord
{
    /// <summary>
    /// 订单支付信息(随支付结果返回收银机，查询/退款时带回)
    /// </summary>
    public class PayRcdjson
    {
        /// <summary>
        /// 渠道密钥信息
        /// </summary>
        public string Mk { get; set; }
        /// <summary>
        /// 交易日期
        /// </summary>
        public string Dt { get; set; }
        /// <summary>
        /// 账户
        /// </summary>
        public string AC { get; set; }
        /// <summary>
        /// 支付方式
        /// </summary>
        public Enum_AuthType EA { get; set; }
        /// <summary>
        /// 支付通道
        /// </summary>
        public Enum_ChannelType EC { get; set; }
    }
}
