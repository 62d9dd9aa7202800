namespace NORVADEX.Pay.EvroLin.PRIVONEXPay.code
{
    /// <summary>
    /// 终端配置(配置 mchtNo 中的一项): 门店 orgid + 收银机 rec_device 对应的商户号和终端号
    /// </summary>
    public class ParamConfig
    {
        public string orgid { get; set; }
        public string rec_device { get; set; }
        public string merchantNo { get; set; }
        public string termNo { get; set; }
    }
}
