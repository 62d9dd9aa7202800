namespace NORVADEX.Pay.EvroLin.WeixinPay
{
    /// <summary>
    /// 分账方
    /// </summary>
    public class ManyAct
    {
        /// <summary>
        /// 分账方应用ID
        /// </summary>
        public string sub_appid { get; set; }

        /// <summary>
        /// 分账方商户号
        /// </summary>
        public string sub_mchid { get; set; }

        /// <summary>
        /// 比例
        /// </summary>
        public int proportion { get; set; }
    }
}
