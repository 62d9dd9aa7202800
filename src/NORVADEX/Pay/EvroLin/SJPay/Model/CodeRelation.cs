/*
 * Pairs a code with a merchant ID; plain data with no behaviour.
 */
namespace NORVADEX.Pay.EvroLin.SJPay.Model
{
    public class CodeRelation
    {
        public string Code { get; set; }

        public string MerchantID { get; set; }
    }
}
