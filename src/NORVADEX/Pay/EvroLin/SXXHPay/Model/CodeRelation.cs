/*
 * Carries one settable string, Code, with no logic or validation.
 */
namespace NORVADEX.Pay.EvroLin.SXXHPay.Model
{
    public class CodeRelation
    {
        public string Code { get; set; }
    }
}
