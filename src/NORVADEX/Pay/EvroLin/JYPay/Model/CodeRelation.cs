/*
 * Pairs a Code string with a mer_ptc_id string; plain properties, no logic.
 */
namespace NORVADEX.Pay.EvroLin.JYPay.Model
{
    public class CodeRelation
    {
        public string Code
        {
            set;
            get;
        }
        public string mer_ptc_id
        {
            set;
            get;
        }
    }
}
