/*
 * Holds one goods line, with integer price and quantity, as a plain data object.
 */
namespace NORVADEX.Pay.EvroLin.PolymerizationPay
{
    public class PolymerizationPostGoods
    {
        public string goods_id { get; set; }
        public string goods_name { get; set; }
        public int price { get; set; }
        public int quantity { get; set; }
    }
}
