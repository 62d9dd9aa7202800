/*
 * Lists payment channels, each tagged with display text via its Description attribute.
 */
namespace NORVADEX.Pay.EvroLin.Cynelin.Model
{
    /// <summary>
    /// 渠道
    /// </summary>
    public enum BANK
    {
        /// <summary>
        /// NONE is declared first, so it is zero and the default value.
        /// </summary>
        [System.ComponentModel.Description("直连通道")]
        NONE,
        [System.ComponentModel.Description("网商银行")]
        MBANK,
        [System.ComponentModel.Description("汇付天下")]
        PNRPP
    }
}
