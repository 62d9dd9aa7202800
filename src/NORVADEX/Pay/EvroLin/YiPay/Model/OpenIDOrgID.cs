/*
 * Pairs an OpenId string with a Code string; plain data without behavior.
 */
namespace NORVADEX.Pay.EvroLin.YiPay.Model
{
    public class OpenIDOrgID
    {
        public string OpenId { get; set; }
        public string Code { get; set; }

    }
}
