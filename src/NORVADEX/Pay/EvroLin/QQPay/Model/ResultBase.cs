namespace NORVADEX.Pay.EvroLin.QQPay.Model
{
    /// <summary>
    /// Status fields of a reply: return_code/return_msg, and retcode/retmsg for the error code and
    /// message.
    /// </summary>
    public class ResultBase
    {

        /// <summary>
        /// 返回代码
        /// </summary>
        public string return_code { get; set; }

        /// <summary>
        /// 返回消息
        /// </summary>
        public string return_msg { get; set; }

        /// <summary>
        /// 错误代码
        /// </summary>
        public string retcode { get; set; }

        /// <summary>
        /// 错误消息
        /// </summary>
        public string retmsg { get; set; }

    }
}
