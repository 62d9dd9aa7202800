/*
 * Holds one goods line: an id, a name, and an integer price and quantity.
 */
namespace NORVADEX.Pay.EvroLin.PolymerizationMisPay
{
    public class PolymerizationPostGoods
    {
        public string goods_id { get; set; }
        public string goods_name { get; set; }
        public int price { get; set; }
        public int quantity { get; set; }
    }
}
