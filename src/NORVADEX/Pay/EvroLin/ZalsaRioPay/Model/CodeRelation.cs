/*
 * Holds one store's merchant credentials; Submit deserializes a JSON list of these and uses the
 * entry whose Code matches the store.
 */
namespace NORVADEX.Pay.EvroLin.ZalsaRioPay.Model
{
    /// <summary>
    /// 门店对应的商户配置（配置 CodeRelation 为此结构的JSON数组）
    /// </summary>
    public class CodeRelation
    {
        /// <summary>
        /// 门店编码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// When matched, these six values replace the top-level settings; the base url stays
        /// shared.
        /// </summary>
        public string mchtNo { get; set; }
        public string AppId { get; set; }
        public string signKey { get; set; }
        public string verifyKey { get; set; }
        public string encryptKey { get; set; }
        public string encryptIV { get; set; }
    }
}
