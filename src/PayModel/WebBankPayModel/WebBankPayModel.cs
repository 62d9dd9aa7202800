namespace PayModel.WebBankPayModel
{
    /// <summary>
    /// 微众卡接口应答：is_success 为 "N" 时 error_desc 为错误说明，否则 data 为业务数据
    /// </summary>
    public class ResultModel
    {
        public string is_success { get; set; }
        public string error_desc { get; set; }
        public object data { get; set; }
    }
    /// <summary>
    /// 消费应答数据
    /// </summary>
    public class PayItem
    {
        public string status { get; set; }
        public string tran_id { get; set; }
    }
    /// <summary>
    /// 查询应答数据
    /// </summary>
    public class SerchItem
    {
        public string status { get; set; }
        public string tran_id { get; set; }
    }
    /// <summary>
    /// 退款应答数据
    /// </summary>
    public class RefundItem
    {
        public string status { get; set; }
        public string ori_tran_id { get; set; }
    }
    /// <summary>
    /// 撤销应答数据
    /// </summary>
    public class CancelItem
    {
        public string status { get; set; }
        public string tran_id { get; set; }
    }
}
