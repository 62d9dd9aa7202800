/*
 * Pairs a BizContent payload with its signature string; it carries data only.
 */
namespace ZalsaRio.common
{
    public class SignedBizContent
    {
        public BizContent BizContent { get; set; }
        public string Signature { get; set; }
    }
}
