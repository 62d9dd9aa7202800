/*
 * A flat set of string parameters for the cloud pay interface. Amounts such as total_fee and
 * discountableMoney are strings here, unlike the int amounts in PayBase. Every property defaults
 * to null, and nothing in the class checks or converts the values.
 */
namespace PayModel.Base
{
    /// <summary>
    /// 云端支付接口（UPayApi）请求参数
    /// </summary>
    public class payParams
    {
        /// <summary>附加参数</summary>
        public string attach { get; set; }
        /// <summary>支付代码</summary>
        public string auth_type { get; set; }
        /// <summary>付款码</summary>
        public string auth_code { get; set; }
        /// <summary>商品信息</summary>
        public string goods_info { get; set; }
        /// <summary>订单号</summary>
        public string order_id { get; set; }
        /// <summary>收款机构</summary>
        public string organ { get; set; }
        /// <summary>标题</summary>
        public string description { get; set; }
        /// <summary>可优惠金额（分）</summary>
        public string discountableMoney { get; set; }
        /// <summary>终端</summary>
        public string device { get; set; }
        /// <summary>收银员</summary>
        public string cashier { get; set; }
        /// <summary>是否异步</summary>
        public string isasyn { get; set; }
        public string paykey { get; set; }
        public string payRcdjson { get; set; }
        public string certificateID { get; set; }
        /// <summary>订单金额（分）</summary>
        public string total_fee { get; set; }
        public string area { get; set; }
        public string CpnId { get; set; }
    }
}
