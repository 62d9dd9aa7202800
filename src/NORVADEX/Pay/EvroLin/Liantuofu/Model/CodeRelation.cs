namespace NORVADEX.Pay.EvroLin.Liantuofu.Model
{
    /// <summary>
    /// Maps the merchant number returned by channel onboarding (Code) to the Liantuofu merchant
    /// number (MerchantCode); nothing here enforces a one-to-one pairing.
    /// </summary>
    public class CodeRelation
    {
        /// <summary>
        /// 渠道商户入网返回的商户号
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 联拓富商户号
        /// </summary>
        public string MerchantCode { get; set; }
    }
}
