/*
 * Plain property holders for the BestPay channel. One maps a code to an account and two keys. One
 * is a goods line with a decimal price and quantity. One is a machine record with its number, two
 * keys and an organ value.
 */
namespace NORVADEX.Pay.EvroLin.BestPay
{
    public class BestPayCodeRelation
    {
        public string Code { get; set; }
        public string account { get; set; }
        public string dataKey { get; set; }
        public string payKey { get; set; }
    }
    public class GoodsDetailInfo
    {
        public string goods_id { get; set; }
        public string goods_name { get; set; }
        public decimal price { get; set; }
        public decimal quantity { get; set; }
    }
    public class MachineInfo
    {
        public string mcNo { get; set; }
        public string dKey { get; set; }
        public string pKey { get; set; }
        public string organ { get; set; }
    }
}
