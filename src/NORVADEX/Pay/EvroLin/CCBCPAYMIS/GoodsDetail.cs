/*
 * Data shapes for a goods list. GoodsDetail holds a list of GoodsInfo, whose quantity and price
 * are integers; YGoodsInfo has the same fields with decimal quantity and price.
 */
using System.Collections.Generic;
namespace NORVADEX.Pay.EvroLin.CCBCPAYMIS
{
    public class GoodsDetail
    {
        public List<GoodsInfo> goods_detail { get; set; }
    }
    public class GoodsInfo
    {
        public string goods_id { get; set; }
        public string goods_name { get; set; }
        public int quantity { get; set; }
        public int price { get; set; }
    }
    public class YGoodsInfo
    {
        public string goods_id { get; set; }
        public string goods_name { get; set; }
        public decimal quantity { get; set; }
        public decimal price { get; set; }
    }
}
