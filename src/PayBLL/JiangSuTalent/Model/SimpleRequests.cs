using System.Collections.Generic;

namespace PayBLL.JiangSuTalent.Model
{
    /// <summary>
    /// 订单同步请求参数
    /// </summary>
    public class SyncPayOrderRequest
    {
        /// <summary>内部订单流水号</summary>
        public string orderNumber { get; set; }

        /// <summary>内部商户号</summary>
        public string shopCode { get; set; }

        /// <summary>甬行通用户账号</summary>
        public string userId { get; set; }

        /// <summary>甬行通付款二维码内容</summary>
        public string qrCode { get; set; }

        /// <summary>支付总金额，单位：分</summary>
        public int actualTotal { get; set; }

        /// <summary>抵扣红包金额，单位：分</summary>
        public int deductScore { get; set; }

        /// <summary>商品明细</summary>
        public List<SyncOrderItem> orderItems { get; set; }
    }

    /// <summary>
    /// 同步订单商品明细
    /// </summary>
    public class SyncOrderItem
    {
        /// <summary>SPU名称</summary>
        public string prodName { get; set; }

        /// <summary>商品属性</summary>
        public string skuName { get; set; }

        /// <summary>商品单价，单位：分</summary>
        public int skuPrice { get; set; }

        /// <summary>商品个数</summary>
        public int skuCount { get; set; }
    }

    /// <summary>
    /// 支付明细查询请求参数
    /// </summary>
    public class OrderPayInfoRequest
    {
        /// <summary>内部订单流水号</summary>
        public string orderNumber { get; set; }
    }

    /// <summary>
    /// 支付明细查询结果
    /// </summary>
    public class OrderPayInfoData
    {
        /// <summary>内部订单流水号</summary>
        public string orderNumber { get; set; }

        /// <summary>支付状态 -1=未支付或已失效 0=支付已提交但尚未或未知支付成功 2=已支付</summary>
        public int payStatus { get; set; }
    }

    /// <summary>
    /// 退款请求参数
    /// </summary>
    public class RefundRequest
    {
        /// <summary>内部订单流水号</summary>
        public string orderNumber { get; set; }

        /// <summary>内部退款流水号</summary>
        public string refundNumber { get; set; }

        /// <summary>退款金额，单位：分</summary>
        public int refundAmount { get; set; }
    }

    /// <summary>
    /// 退款查询请求参数
    /// </summary>
    public class RefundInfoRequest
    {
        /// <summary>原订单流水号</summary>
        public string orderNumber { get; set; }

        /// <summary>退款流水号</summary>
        public string refundNumber { get; set; }
    }

    /// <summary>
    /// 退款查询结果
    /// </summary>
    public class RefundInfoData
    {
        /// <summary>原订单流水号</summary>
        public string orderNumber { get; set; }

        /// <summary>退款流水号</summary>
        public string refundNumber { get; set; }

        /// <summary>退款状态 -1=找不到退款申请 0=退款未知 1=退款处理中 2=退款已成功 3=退款未成功</summary>
        public int refundStatus { get; set; }
    }

    /// <summary>
    /// 二维码内容载荷
    /// </summary>
    public class QrCodePayload
    {
        /// <summary>甬行通用户账号</summary>
        public string userId { get; set; }

        /// <summary>付款码</summary>
        public string qrCode { get; set; }

        /// <summary>用户手机号</summary>
        public string mobile { get; set; }

        /// <summary>支付平台：微信、支付宝或未知</summary>
        public string platform { get; set; }

        /// <summary>生成时间戳</summary>
        public long timestamp { get; set; }
    }
}
