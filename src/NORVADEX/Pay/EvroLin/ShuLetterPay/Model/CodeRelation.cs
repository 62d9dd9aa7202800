/*
 * Pairs a code with an mchtNo merchant number; plain data, no logic.
 */
namespace NORVADEX.Pay.EvroLin.ShuLetterPay.Model
{
    public class CodeRelation
    {
        public string Code { get; set; }
        /// <summary>
        /// 子商户号
        /// </summary>
        public string mchtNo { get; set; }
    }
}
