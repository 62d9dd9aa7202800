using System.Collections.Generic;

namespace NORVADEX.Pay.EvroLin.Comm.goods
{
    /// <summary>
    /// 单品优惠商品详情(上送渠道), 金额单位为分
    /// </summary>
    public class GoodsDetail
    {
        /// <summary>
        /// 订单原价
        /// </summary>
        public int cost_price { get; set; }

        /// <summary>
        /// 商品详情
        /// </summary>
        public List<GoodsInfo> goods_detail { get; set; }
    }

    /// <summary>
    /// 商品信息(上送渠道), 单价单位为分
    /// </summary>
    public class GoodsInfo
    {
        /// <summary>
        /// 商品的编号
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
        /// 商品单价，单位为分
        /// </summary>
        public int price { get; set; }
    }

    /// <summary>
    /// 收银端传入的商品信息(goods_info JSON), 单价单位为元
    /// </summary>
    public class YGoodsInfo
    {
        /// <summary>
        /// 商品的编号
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
        /// 商品单价，单位为元
        /// </summary>
        public decimal price { get; set; }
    }
}
