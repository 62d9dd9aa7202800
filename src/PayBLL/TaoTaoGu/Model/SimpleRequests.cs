using Newtonsoft.Json;

namespace PayBLL.TaoTaoGu.Model
{
    /// <summary>
    /// 订单创建请求参数
    /// </summary>
    public class PayOrderRequest
    {
        /// <summary>商户订单号</summary>
        public string out_no { get; set; }

        /// <summary>支付通道编码</summary>
        public string pmt_tag { get; set; }

        /// <summary>支付名称</summary>
        public string pmt_name { get; set; }

        /// <summary>商品信息概述</summary>
        public string ord_name { get; set; }

        /// <summary>商品原价，单位：分</summary>
        public int original_amount { get; set; }

        /// <summary>优惠金额，单位：分</summary>
        public int discount_amount { get; set; }

        /// <summary>不打折金额，单位：分</summary>
        public int ignore_amount { get; set; }

        /// <summary>支付金额，单位：分</summary>
        public int trade_amount { get; set; }

        /// <summary>备注</summary>
        public string remark { get; set; }

        /// <summary>商户自定义信息</summary>
        public string tag { get; set; }

        /// <summary>支付成功回调链接</summary>
        public string notify_url { get; set; }

        /// <summary>授权码（微信付款码等）</summary>
        public string auth_code { get; set; }
    }

    /// <summary>
    /// 订单状态查询请求参数
    /// </summary>
    public class PayStatusRequest
    {
        /// <summary>平台订单号（与商户订单号二选一）</summary>
        public string ord_no { get; set; }

        /// <summary>商户订单号（与平台订单号二选一）</summary>
        public string out_no { get; set; }
    }

    /// <summary>
    /// 订单取消请求参数
    /// </summary>
    public class PayCancelRequest
    {
        /// <summary>平台订单号（与商户订单号二选一）</summary>
        public string ord_no { get; set; }

        /// <summary>商户订单号（与平台订单号二选一）</summary>
        public string out_no { get; set; }
    }

    /// <summary>
    /// 订单退款请求参数
    /// </summary>
    public class PayRefundRequest
    {
        /// <summary>商户订单号（与平台订单号二选一）</summary>
        public string out_no { get; set; }

        /// <summary>平台订单号（与商户订单号二选一）</summary>
        public string ord_no { get; set; }

        /// <summary>商户退款订单号</summary>
        public string refund_out_no { get; set; }

        /// <summary>退款描述</summary>
        public string refund_ord_name { get; set; }

        /// <summary>退款金额，单位：分</summary>
        public int refund_amount { get; set; }

        /// <summary>备注</summary>
        public string remark { get; set; }

        /// <summary>店铺密钥（退款必填）</summary>
        public string shop_pass { get; set; }
    }

    /// <summary>
    /// 订单数据
    /// </summary>
    public class OrderData
    {
        /// <summary>平台订单号</summary>
        public string ord_no { get; set; }

        /// <summary>商户号</summary>
        public string ord_mct_id { get; set; }

        /// <summary>店铺号</summary>
        public string ord_shop_id { get; set; }

        /// <summary>支付编码</summary>
        public string pmt_tag { get; set; }

        /// <summary>支付名称</summary>
        public string pmt_name { get; set; }

        /// <summary>微信订单号</summary>
        public string trade_no { get; set; }

        /// <summary>交易总额</summary>
        public string trade_amount { get; set; }

        /// <summary>收款账户</summary>
        public string trade_account { get; set; }

        /// <summary>微信二维码</summary>
        public string trade_qrcode { get; set; }

        /// <summary>支付时间</summary>
        public string trade_pay_time { get; set; }

        /// <summary>订单状态：5=待支付，3=支付成功，-3=退款成功，-4=退款失败</summary>
        public int status { get; set; }

        /// <summary>商户订单号</summary>
        public string out_no { get; set; }

        /// <summary>支付结果</summary>
        public string trade_result { get; set; }

        /// <summary>币种缩写</summary>
        public string ord_currency { get; set; }

        /// <summary>币种符号</summary>
        public string currency_sign { get; set; }

        /// <summary>优惠金额</summary>
        public string trade_discout_amount { get; set; }
    }

    /// <summary>
    /// 取消订单数据
    /// </summary>
    public class CancelData
    {
        /// <summary>平台订单号</summary>
        public string ord_no { get; set; }

        /// <summary>订单状态：-4=订单已取消，-5=订单原路返回</summary>
        public int ord_status { get; set; }
    }

    /// <summary>
    /// 退款数据
    /// </summary>
    public class RefundData
    {
        /// <summary>平台订单号</summary>
        public string ord_no { get; set; }

        /// <summary>店铺ID</summary>
        public string ord_shop_id { get; set; }

        /// <summary>商户号</summary>
        public string ord_mct_id { get; set; }

        /// <summary>交易总额</summary>
        public string trade_amount { get; set; }

        /// <summary>原上单号</summary>
        public string original_ord_no { get; set; }

        /// <summary>订单状态：3=成功，5=待支付，-4=退款失败</summary>
        public int status { get; set; }

        /// <summary>优惠金额</summary>
        public string trade_discout_amount { get; set; }

        /// <summary>操作时间</summary>
        public string trade_time { get; set; }

        /// <summary>币种缩写</summary>
        public string ord_currency { get; set; }

        /// <summary>币种符号</summary>
        public string currency_sign { get; set; }
    }

    /// <summary>
    /// 获取支付方式请求参数
    /// </summary>
    public class PayListRequest
    {
        /// <summary>支付方式：Online=在线支付，Offline=线下支付</summary>
        public string pmt_type { get; set; }
    }

    /// <summary>
    /// 支付方式数据
    /// </summary>
    public class PayListData
    {
        /// <summary>支付名称</summary>
        public string pmt_name { get; set; }

        /// <summary>支付内部名称</summary>
        public string pmt_internal_name { get; set; }

        /// <summary>支付方式</summary>
        public string pmt_type { get; set; }

        /// <summary>支付编码</summary>
        public string pmt_tag { get; set; }

        /// <summary>支付图标（base64压缩）</summary>
        public string pmt_icon { get; set; }

        /// <summary>支付币种</summary>
        public string pmt_currency { get; set; }
    }
}
