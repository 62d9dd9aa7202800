/*
 * Data shapes for goods and card values: GoodsDetail wraps a list of GoodsInfo with integer count
 * and price, YGoodsInfo carries decimal quantity and price, and CacheCard holds a card number and
 * amount as strings.
 */
using System.Collections.Generic;

namespace NORVADEX.Pay.EvroLin.UNBankMerchant
{
    public class GoodsDetail
    {
        public List<GoodsInfo> goods_info { get; set;}
    }

    public class GoodsInfo
    {
        public string goods_sku { get; set; }
        public string goods_category { get; set; }
        public int goods_num { get; set; }
        public int goods_price { get; set; }
    }

    public class YGoodsInfo
    {
        public string goods_id { get; set; }
        public string goods_name { get; set; }
        public decimal quantity { get; set; }
        public decimal price { get; set; }
    }

    public class CacheCard
    {
        public string cardNo { get; set; }
        public string payMoney { get; set; }
    }
}
