/*
 * Data shapes for order goods lines and order descriptions, with no behavior of their own.
 * GoodsDetail wraps a list of GoodsInfo lines. GoodsInfo and YGoodsInfo both hold a decimal price,
 * but only YGoodsInfo allows a fractional quantity. UnGoodDetail holds an integer price and
 * quantity plus a category and extra-info text.
 */
using System.Collections.Generic;

namespace NORVADEX.Pay.EvroLin.Ysepay
{
    public class GoodsDetail
    {
        public List<GoodsInfo> goods_detail
        {
            get; set;
        }
    }

    public class UnGoodDetail
    {
        public string goods_id { get; set; }
        public string goods_name { get; set; }
        public int quantity { get; set; }
        public int price { get; set; }
        public string goods_category { get; set; }
        public string addnInfo { get; set; }
    }

    public class UnOrderInfo
    {
        public string title { get; set; }
        public string description { get; set; }
    }
    public class GoodsInfo
    {
        public string goods_id { get; set; }
        public string goods_name { get; set; }
        public int quantity { get; set; }
        public decimal price { get; set; }
    }

    public class YGoodsInfo
    {
        public string goods_id { get; set; }
        //商品名称
        public string goods_name { get; set; }
        //商品数量（支持小数，单品金额与数量乘积应等于单品总价，并且所有单品总价之和应等于订单金额）
        public decimal quantity { get; set; }
        //商品单价
        public decimal price { get; set; }
    }
}
