/*
 * Carries one string Code, which is null until it is set.
 */
namespace NORVADEX.Pay.EvroLin.GTXYPay.Model
{
    public class CodeRelation
    {
        public string Code { get; set; }
    }
}
