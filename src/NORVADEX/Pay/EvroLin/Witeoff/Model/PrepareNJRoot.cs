/*
 * Flat response shape with an integer result, a msg and coupon fields such as checkCode, ableNum
 * and templateCode. All amounts are kept as strings, not numbers.
 */
namespace NORVADEX.Pay.EvroLin.Witeoff.Model
{
    public class PrepareNJRoot
    {
        public int result { get; set; }
        public string msg { get; set; }

        public string checkCode { get; set; }
        public string Amount { get; set; }  

        public string orderAmount { get; set; }
        public string orderOwedAmount { get; set; }
        public string bunchNo { get; set; }
        public string couponType { get; set; }

        public int ableNum { get; set; }

        public string templateCode { get; set; }  

    }
}
