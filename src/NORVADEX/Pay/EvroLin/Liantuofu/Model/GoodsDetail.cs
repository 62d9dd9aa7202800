/*
 * Describes one goods line item in two shapes, GoodsDetail with camelCase names and YGoodsInfo
 * with snake_case names; both keep price as a string and quantity unsigned.
 */
namespace NORVADEX.Pay.EvroLin.Liantuofu.Model
{
    public class GoodsDetail //商品
    {
        public string goodsId { get; set; }

        public string goodsName { get; set; }

        public string price { get; set; }

        public uint quantity { get; set; }

        public GoodsDetail(string _goodsId, string _goodsName, string _price, uint _quantity)
        {
            goodsId = _goodsId;
            goodsName = _goodsName;
            price = _price;
            quantity = _quantity;
        }

        /// <summary>
        /// Leaves strings null and quantity zero, for callers that fill properties afterwards.
        /// </summary>
        public GoodsDetail()
        { 
        }
    }

    /// <summary>
    /// 易通通
    /// </summary>
    public class YGoodsInfo
    { 
        public string goods_id { get; set; }
        public string goods_name { get; set; }
        public uint quantity { get; set; }
        public string price { get; set; }

    }
}
