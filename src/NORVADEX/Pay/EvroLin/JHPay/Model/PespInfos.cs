namespace NORVADEX.Pay.EvroLin.JHPay.Model
{
    public class PespInfos
    {
        public string ResultStatus { get; set; }
        public string ResultCode { get; set; }
        public string ResultMsg { get; set; }
    }
}
