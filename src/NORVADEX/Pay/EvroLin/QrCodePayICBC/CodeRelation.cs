namespace NORVADEX.Pay.EvroLin.QrCodePayICBC
{
    /// <summary>
    /// Pairs a transaction code with the merchant ID it belongs to.
    /// </summary>
    public class CodeRelation
    {
        /// <summary>
        /// 交易码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 商户ID
        /// </summary>
        public string Mer_id { get; set; }
    }
}
