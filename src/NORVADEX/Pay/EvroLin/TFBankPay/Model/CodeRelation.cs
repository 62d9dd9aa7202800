namespace NORVADEX.Pay.EvroLin.TFBankPay.Model
{
    /// <summary>
    /// Maps a code to the subpartner number and store used for it.
    /// </summary>
    public class CodeRelation
    {
        /// <summary>
        /// 名称
        /// </summary>
        public string code { get; set; }
        /// <summary>
        /// 间连商编
        /// </summary>
        public string subpartner { get; set; }

        /// <summary>
        /// 门店
        /// </summary>
        public string store_id { get; set; }

    }
}
