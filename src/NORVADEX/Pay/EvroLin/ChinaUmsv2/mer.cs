namespace NORVADEX.Pay.EvroLin.ChinaUmsv2
{
    /// <summary>
    /// This is one element of the merchild JSON array that Tools.Init reads into Config.mers.
    /// </summary>
    public class mer
    {
        /// <summary>
        /// 商户号
        /// </summary>
        public string merchantCode { get; set; }

        /// <summary>
        /// 终端号
        /// </summary>
        public string terminalCode { get; set; }

        /// <summary>
        /// 机构号
        /// </summary>
        public string organ { get; set; }
    }
}
