namespace NORVADEX.Pay.EvroLin.JDDPay.Model
{
    /// <summary>
    /// 网关公共应答: code 返回码(10000 成功), msg 返回信息, biz_content 业务数据(JSON 串)
    /// </summary>
    public class payResponse
    {
        public string code { get; set; }
        public string msg { get; set; }
        public string biz_content { get; set; }
    }

    /// <summary>
    /// 订单查询应答, biz_content 为 queryModel
    /// </summary>
    public class queryResponse
    {
        public string code { get; set; }
        public string msg { get; set; }
        public string biz_content { get; set; }
    }

    /// <summary>
    /// 退款应答, biz_content 为 refundModel
    /// </summary>
    public class refundRelation
    {
        public string code { get; set; }
        public string msg { get; set; }
        public string biz_content { get; set; }
    }

    /// <summary>
    /// 退款查询应答, biz_content 为 refundQueryModel
    /// </summary>
    public class refundQueryRelation
    {
        public string code { get; set; }
        public string msg { get; set; }
        public string biz_content { get; set; }
    }
}
