/*
 * Holds a payment reply as strings: code and msg, finer subCode and subMsg, and payType.
 */
namespace NORVADEX.Pay.EvroLin.Liantuofu.Model
{
    public class PayResponse
    {
        public string code { get; set; }

        public string msg { get; set; }

        public string subCode { get; set; }

        public string subMsg { get; set; }

        public string payType { get; set; }
    }
}
