namespace NORVADEX.Pay.EvroLin.BestPayV2.Entities
{
    /// <summary>
    /// 返回结果
    /// </summary>
    public class ResultInfo
    {
        public string company { get; set; }
        public string payment { get; set; }    //支付方式
        public string return_code { get; set; }
        public string return_msg { get; set; }
        public string pay_nd { get; set; } //支付流水
        public string order_id { get; set; }
    }
}
