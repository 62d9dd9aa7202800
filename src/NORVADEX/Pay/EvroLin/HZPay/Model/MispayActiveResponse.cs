/*
 * Plain data object holding respCode, respMsg and signAture strings, with no logic.
 */
namespace NORVADEX.Pay.EvroLin.HZPay.Model
{
    public class MispayActiveResponse
    {
        public string respCode { get; set; }

        public string signAture { get; set; }

        public string respMsg { get; set; }

    }
}
