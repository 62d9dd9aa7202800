/*
 * Holds a Code string alongside merId and termino strings.
 */
namespace NORVADEX.Pay.EvroLin.UNBankMerchant.Model
{
    public class CodeRelation
    {
        public string Code { set; get; }
        public string merId { set; get; }
        public string termino { set; get; }
    }
}
