/*
 * Reply shapes for a voucher verification call. VerifyRoot pairs data, which holds per-certificate
 * results with an overall error_code and description, with extra, which holds a log id, a now
 * value and sub error codes. The two cache classes hold id pairs kept for later verify and refund
 * steps.
 */
using System.Collections.Generic;

namespace PayBLL.Witeoff.Model
{
    public class Verify_resultsItem
    {
        /// <summary>
        /// 票证编码，明文，12位数字
        /// </summary>
        public string certificate_id { get; set; }
        /// <summary>
        /// 错误码，0-核销成功，非0-核销失败，失败原因可以进一步查阅msg字段
        /// </summary>
        public string code { get; set; }
        /// <summary>
        /// 核销失败原因，当code为0时，此字段为空字符串
        /// </summary>
        public string msg { get; set; }
        /// <summary>
        /// 订单ID，明文
        /// </summary>
        public string order_id { get; set; }
        /// <summary>
        /// 原始错误码，如果核销成功，该字段值为字符串"0"
        ///  如果核销失败，为下层接口的错误码
        /// </summary>
        public string origin_code { get; set; }
        /// <summary>
        /// 1-核销成功，0-核销失败
        /// </summary>
        public int result { get; set; }
        /// <summary>
        /// 核销ID，核销唯一标示，明文
        /// </summary>
        public string verify_id { get; set; }
        /// <summary>
        /// 核销人id，明文
        /// </summary>
        public string account_id { get; set; }
    }

    public class VerifyData
    {
        /// <summary>
        /// Each entry has its own code and result, so one reply can report some certificates
        /// verified and others failed. Check each entry, not only error_code.
        /// </summary>
        public List<Verify_resultsItem> verify_results { get; set; }
        public int error_code { get; set; }
        public string description { get; set; }
    }

    public class VerifyExtra
    {
        public string description { get; set; }
        public int error_code { get; set; }
        public string logid { get; set; }
        public int now { get; set; }
        public string sub_description { get; set; }
        public int sub_error_code { get; set; }
    }

    public class VerifyRoot
    {
        public VerifyData data { get; set; }
        /// <summary>
        /// extra carries its own error_code and description alongside those in data.
        /// </summary>
        public VerifyExtra extra { get; set; }
    }
    /// <summary>
    /// 针对核销的缓存
    /// </summary>
    public class VerifyRootCache
    {
        /// <summary>
        /// 订单号(我方)
        /// </summary>
        public string verify_id { get; set; }
        /// <summary>
        /// 核销码
        /// </summary>
        public string certificate_id { get; set; }
    }
    /// <summary>
    /// 退款核销的缓存
    /// </summary>
    public class VerifyRootCache2
    {
        public string v { get; set; }
        public string c { get; set; }
    }

}
