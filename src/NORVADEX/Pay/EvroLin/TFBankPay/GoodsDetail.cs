/*
 * Plain data holders for goods line items. GoodsDetail and ALIGoodsDetail each wrap a goods_detail
 * list: GoodsDetail holds integer-priced GoodsInfo and ALIGoodsDetail holds decimal-priced
 * ALIGoodsInfo. YGoodsInfo keeps both quantity and price as decimals. No behaviour lives here.
 */
using System.Collections.Generic;

namespace NORVADEX.Pay.EvroLin.TFBankPay
{
    public class GoodsDetail
    {

        public List<GoodsInfo> goods_detail { get; set; }

    }
    public class ALIGoodsDetail
    {

        public List<ALIGoodsInfo> goods_detail { get; set; }

    }
    public class GoodsInfo
    {

        public string goods_id { get; set; }

        public string goods_name { get; set; }

        public int quantity { get; set; }

        public int price { get; set; }

    }
    public class ALIGoodsInfo
    {
        public string goods_id { get; set; }

        public string goods_name { get; set; }

        public int quantity { get; set; }

        public decimal price { get; set; }

    }
    public class YGoodsInfo
    {

        public string goods_id { get; set; }

        public string goods_name { get; set; }

        public decimal quantity { get; set; }

        public decimal price { get; set; }

    }
}
