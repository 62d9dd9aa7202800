namespace PayBLL.JLPayV5.Model
{
    /// <summary>
    /// 付款码支付请求参数
    /// </summary>
    public class MicroPayRequest
    {
        /// <summary>商户号</summary>
        public string mch_id { get; set; }

        /// <summary>终端编号</summary>
        public string term_no { get; set; }

        /// <summary>支付类型，01-主扫 02-被扫</summary>
        public string pay_type { get; set; }

        /// <summary>订单号</summary>
        public string out_trade_no { get; set; }

        /// <summary>商品描述</summary>
        public string body { get; set; }

        /// <summary>商品详情</summary>
        public string attach { get; set; }

        /// <summary>总金额（单位：分）</summary>
        public string total_fee { get; set; }

        /// <summary>授权码（被扫时必填）</summary>
        public string auth_code { get; set; }

        /// <summary>商户终端IP</summary>
        public string mch_create_ip { get; set; }

        /// <summary>备注</summary>
        public string remark { get; set; }

        /// <summary>操作员ID</summary>
        public string op_user_id { get; set; }

        /// <summary>操作门店ID</summary>
        public string op_shop_id { get; set; }

        /// <summary>设备号</summary>
        public string device_info { get; set; }

        /// <summary>指定支付方式，no_credit-不能使用信用卡</summary>
        public string limit_pay { get; set; }

        /// <summary>子商户APPID</summary>
        public string sub_appid { get; set; }

        /// <summary>商品详情（商品优惠金额）</summary>
        public string goods_data { get; set; }

        /// <summary>场景信息（门店信息）</summary>
        public string scene_info { get; set; }

        /// <summary>终端信息</summary>
        public string terminal_info { get; set; }
    }

    /// <summary>
    /// 订单查询参数
    /// </summary>
    public class OrderQueryRequest
    {
        /// <summary>商户号</summary>
        public string mch_id { get; set; }

        /// <summary>商户订单号</summary>
        public string out_trade_no { get; set; }

        /// <summary>交易流水号</summary>
        public string transaction_id { get; set; }
    }

    /// <summary>
    /// 退款请求参数
    /// </summary>
    public class RefundRequest
    {
        /// <summary>商户号</summary>
        public string mch_id { get; set; }

        /// <summary>退款订单号</summary>
        public string out_trade_no { get; set; }

        /// <summary>原商户订单号</summary>
        public string ori_out_trade_no { get; set; }

        /// <summary>原交易流水号</summary>
        public string ori_transaction_id { get; set; }

        /// <summary>退款金额（单位：分）</summary>
        public string total_fee { get; set; }

        /// <summary>退款描述</summary>
        public string remark { get; set; }

        /// <summary>商户终端IP</summary>
        public string mch_create_ip { get; set; }

        /// <summary>退款结果通知地址</summary>
        public string notify_url { get; set; }
    }

    /// <summary>
    /// 退款查询参数
    /// </summary>
    public class RefundQueryRequest
    {
        /// <summary>商户号</summary>
        public string mch_id { get; set; }

        /// <summary>退款订单号</summary>
        public string out_trade_no { get; set; }

        /// <summary>交易流水号</summary>
        public string transaction_id { get; set; }
    }

    /// <summary>
    /// 撤销请求参数
    /// </summary>
    public class CancelRequest
    {
        /// <summary>商户号</summary>
        public string mch_id { get; set; }

        /// <summary>撤销订单号</summary>
        public string out_trade_no { get; set; }

        /// <summary>原商户订单号</summary>
        public string ori_out_trade_no { get; set; }

        /// <summary>原交易流水号</summary>
        public string ori_transaction_id { get; set; }

        /// <summary>备注</summary>
        public string remark { get; set; }

        /// <summary>商户终端IP</summary>
        public string mch_create_ip { get; set; }
    }
}
