using System.Collections.Generic;

namespace PayBLL.GXHelpCoupon.Model
{
    /// <summary>
    /// 门店配置（用于动态路由）
    /// </summary>
    public class StoreConfig
    {
        /// <summary>
        /// 门店的操作员密钥（区分门店API接入密钥）
        /// </summary>
        public string rec_organ { get; set; }

        /// <summary>
        /// 加固平台分配的门店ID
        /// </summary>
        public string storeId { get; set; }

        /// <summary>
        /// 平台申请的 appId
        /// </summary>
        public string appId { get; set; }

        /// <summary>
        /// 平台申请的 appSecret
        /// </summary>
        public string appSecret { get; set; }
    }

    /// <summary>
    /// 创建智能支付码交易请求模型
    /// </summary>
    public class CodePayRequest
    {
        /// <summary>
        /// 外部订单号，需保证唯一性
        /// </summary>
        public string externalOrderNo { get; set; }

        /// <summary>
        /// 门店ID
        /// </summary>
        public string storeId { get; set; }

        /// <summary>
        /// 支付码加密后的报文
        /// </summary>
        public string payCodeCiphertext { get; set; }

        /// <summary>
        /// 订单总金额，单位分
        /// </summary>
        public string orderAmount { get; set; }

        /// <summary>
        /// 订单标题
        /// </summary>
        public string title { get; set; }

        /// <summary>
        /// 订单备注
        /// </summary>
        public string remark { get; set; }

        /// <summary>
        /// 扩展字段
        /// </summary>
        public Dictionary<string, object> thirdPartyExt { get; set; }

        /// <summary>
        /// 商品项列表
        /// </summary>
        public List<OrderItem> items { get; set; }
    }

    /// <summary>
    /// 创建智能支付码交易返回数据
    /// </summary>
    public class CodePayData
    {
        /// <summary>
        /// 外部订单号
        /// </summary>
        public string externalOrderNo { get; set; }

        /// <summary>
        /// 门店ID
        /// </summary>
        public string storeId { get; set; }

        /// <summary>
        /// 加固平台内部订单号
        /// </summary>
        public string internalOrderSn { get; set; }

        /// <summary>
        /// 创建支付场景
        /// </summary>
        public string payScene { get; set; }

        /// <summary>
        /// 订单状态
        /// </summary>
        public string orderStatus { get; set; }

        /// <summary>
        /// 订单总金额，单位分
        /// </summary>
        public string orderAmount { get; set; }

        /// <summary>
        /// 抵扣额度，单位分
        /// </summary>
        public string deductPoint { get; set; }
    }

    /// <summary>
    /// 订单取消请求模型
    /// </summary>
    public class CancelOrderRequest
    {
        /// <summary>
        /// 外部订单号
        /// </summary>
        public string externalOrderNo { get; set; }

        /// <summary>
        /// 取消原因
        /// </summary>
        public string cancelReason { get; set; }
    }

    /// <summary>
    /// 订单取消返回数据
    /// </summary>
    public class CancelOrderData
    {
        /// <summary>
        /// 外部订单号
        /// </summary>
        public string externalOrderNo { get; set; }

        /// <summary>
        /// 门店ID
        /// </summary>
        public string storeId { get; set; }

        /// <summary>
        /// 内部订单号
        /// </summary>
        public string internalOrderSn { get; set; }

        /// <summary>
        /// 当前订单状态
        /// </summary>
        public string orderStatus { get; set; }

        /// <summary>
        /// 退款积分，单位分
        /// </summary>
        public string refundPoint { get; set; }

        /// <summary>
        /// 退款时间，毫秒级时间戳
        /// </summary>
        public string refundTime { get; set; }
    }

    /// <summary>
    /// 订单列表分页结果
    /// </summary>
    public class OrderQueryPageData
    {
        /// <summary>
        /// 当前页码
        /// </summary>
        public int pageNo { get; set; }

        /// <summary>
        /// 每页条数
        /// </summary>
        public int pageSize { get; set; }

        /// <summary>
        /// 总条数
        /// </summary>
        public long total { get; set; }

        /// <summary>
        /// 订单记录
        /// </summary>
        public List<OrderSummary> records { get; set; }
    }

    /// <summary>
    /// 订单列表摘要
    /// </summary>
    public class OrderSummary
    {
        /// <summary>
        /// These members have no per-field notes; their meaning follows the same-named fields in
        /// CodePayData and CancelOrderData, and OrderDetailData inherits all of them.
        /// </summary>
        public string externalOrderNo { get; set; }
        public string title { get; set; }
        public string storeId { get; set; }
        public string storeName { get; set; }
        public string payScene { get; set; }
        public string mobile { get; set; }
        public string orderStatus { get; set; }
        /// <summary>
        /// Amounts arrive as strings in fen, like orderAmount in CodePayData; they must be parsed
        /// before any arithmetic, and a null or non-numeric value has to be handled by the caller.
        /// </summary>
        public string orderAmount { get; set; }
        public string deductPoint { get; set; }
        public string refundPoint { get; set; }
        /// <summary>
        /// Only refundTime has a documented format elsewhere, a millisecond timestamp in
        /// CancelOrderData; the formats of createdAt and payTime are not fixed by these models, so
        /// parse them defensively.
        /// </summary>
        public string createdAt { get; set; }
        public string payTime { get; set; }
        /// <summary>
        /// Records in an OrderQueryPageData page are deserialized into this type, so renaming a
        /// property here stops that field from binding, because the names must match the platform's
        /// JSON keys.
        /// </summary>
        public string refundTime { get; set; }
    }

    /// <summary>
    /// 单笔订单详情查询请求模型
    /// </summary>
    public class OrderQueryDetailRequest
    {
        /// <summary>
        /// 外部订单号
        /// </summary>
        public string externalOrderNo { get; set; }
    }

    /// <summary>
    /// 单笔订单详情
    /// </summary>
    public class OrderDetailData : OrderSummary
    {
        /// <summary>
        /// 内部订单号
        /// </summary>
        public string internalOrderSn { get; set; }

        /// <summary>
        /// 扩展字段
        /// </summary>
        public Dictionary<string, object> thirdPartyExt { get; set; }

        /// <summary>
        /// 商品明细
        /// </summary>
        public List<OrderItem> items { get; set; }
    }
}
