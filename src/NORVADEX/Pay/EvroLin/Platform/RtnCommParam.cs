/*
 * A plain data holder of seven string properties with auto-implemented accessors and no logic, so
 * nothing is validated or converted here. Unlike the decimal txnAMT in PayInfo and ReturnInfo,
 * txnAMT here is text, so callers format and parse the amount themselves.
 */
namespace NORVADEX.Pay.EvroLin.Platform
{
    public class RtnCommParam
    {
        /// <summary>
        /// 交易代码
        /// </summary>
        public string txnCode
        {
            get;
            set;
        }

        public string platformID
        {
            get;
            set;
        }

        /// <summary>
        /// 请求交易流水号
        /// </summary>
        public string reqTraceID
        {
            get;
            set;
        }

        /// <summary>
        /// 请求日期时间（格式YYYY-MM-DD HH:MM:SS ）
        /// </summary>
        public string reqDate
        {
            get;
            set;
        }

        /// <summary>
        /// 交易金额
        /// </summary>
        public string txnAMT
        {
            get;
            set;
        }

        /// <summary>
        /// 商户代码
        /// </summary>
        public string mchtNo
        {
            get;
            set;
        }

        /// <summary>
        /// 返回码
        /// </summary>
        public string respCd
        {
            get;
            set;
        }
    }
}
