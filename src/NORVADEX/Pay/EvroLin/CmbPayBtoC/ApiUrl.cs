using System.Collections.Generic;

namespace NORVADEX.Pay.EvroLin.CmbPayBtoC
{
    public static class ApiUrl
    {
        /// <summary>
        /// 统一下单 Url
        /// POST /polypay/v1.0/mchorders/pay
        /// </summary>
        public static string Unifiedorder = "/polypay/v1.0/mchorders/pay";
        /// <summary>
        /// 订单查询 Url
        /// GET /polypay/v1.0/mchorders/orderquery
        /// </summary>
        public static string orderquery = "/polypay/v1.0/mchorders/orderquery";
        /// <summary>
        /// 退款 Url
        /// POST /polypay/v1.0/mchorders/refund
        /// </summary>
        public static string refund = "/polypay/v1.0/mchorders/refund";
        /// <summary>
        /// 退款查询 Url
        /// GET /polypay/v1.0/mchorders/refundquery
        /// </summary>
        public static string refundquery = "/polypay/v1.0/mchorders/refundquery";
        /// <summary>
        /// 订单快照提取 Url
        /// GET /polypay/v1.0/mchorders/statementurl
        /// </summary>
        public static string statementurl = "/polypay/v1.0/mchorders/statementurl";
    }

    /// <summary>
    /// 订单商品详细
    /// </summary>
    public class GoodsDetail
    {
        /// <summary>
        /// 订单原价，单位【分】
        /// </summary>
        public int cost_price { get; set; }

        /// <summary>
        /// 商品详情列表
        /// </summary>
        public List<GoodsInfo> goods_detail { get; set; }
    }

    /// <summary>
    /// Post银联统一下单 业务参数
    ///  用于组装业务XML 转Json
    /// </summary>
    public class UnGoodDetail
    {
        /// <summary>
        /// 商品编码,最大32位
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// 商品名称，最大64位
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 商品数量
        /// </summary>
        public int quantity { get; set; }

        /// <summary>
        /// 商品单价
        /// </summary>
        public int price { get; set; }

        /// <summary>
        /// 类目，由商户自定义
        /// </summary>
        public string category { get; set; }

        /// <summary>
        /// 扩展信息
        /// </summary>
        public string addnInfo { get; set; }
    }

    /// <summary>
    /// Post银联统一下单 业务参数
    ///  用于组装业务XML 转Json
    /// </summary>
    public class UnOrderInfo
    {
        /// <summary>
        /// 订单标题,最大64位
        /// </summary>
        public string title { get; set; }
        /// <summary>
        /// 订单说明，最大256位
        /// </summary>
        public string description { get; set; }
    }


    /// <summary>
    /// 商品详情列表
    /// </summary>
    public class GoodsInfo
    {
        /// <summary>
        /// 商品编码
        /// </summary>
        public string goods_id { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string goods_name { get; set; }

        /// <summary>
        /// 商品数量
        /// </summary>
        public int quantity { get; set; }

        /// <summary>
        /// 商品单价，单位【分】
        /// </summary>
        public int price { get; set; }
    }

    public class YGoodsInfo
    {
        /// <summary>
        /// 商品编码
        /// </summary>
        public string goods_id { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string goods_name { get; set; }

        /// <summary>
        /// 商品数量
        /// </summary>
        public decimal quantity { get; set; }

        /// <summary>
        /// 商品单价，单位【分】
        /// </summary>
        public decimal price { get; set; }
    }
}
