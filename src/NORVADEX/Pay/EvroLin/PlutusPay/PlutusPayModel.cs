namespace NORVADEX.Pay.EvroLin.PlutusPay
{
    /// <summary>
    /// 普路通支付参数实体
    /// </summary>
    public class PlutusPayModel
    {
        /// <summary>
        /// 终端设备号
        /// </summary>
        public string device { get; set; }

        /// <summary>
        /// 终端序列号
        /// </summary>
        public string sn { get; set; }
    }
}
