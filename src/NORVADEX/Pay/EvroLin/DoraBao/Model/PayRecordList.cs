namespace NORVADEX.Pay.EvroLin.DoraBao.Model
{
    /// <summary>
    /// 订单支付记录
    /// </summary>
    public class PayRecordList
    {
        /// <summary>
        /// 支付方式，如 GZ_HELIPAY_WX_SCAN
        /// </summary>
        public string payWay { get; set; }
    }
}
