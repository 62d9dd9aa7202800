namespace NORVADEX.Pay.EvroLin.XMEasyPay
{
    /// <summary>
    /// 机构对应的商户号（配置 merno 为此结构的JSON数组）
    /// </summary>
    public class Account
    {
        public string organ { get; set; }
        public string merno { get; set; }
    }
}
