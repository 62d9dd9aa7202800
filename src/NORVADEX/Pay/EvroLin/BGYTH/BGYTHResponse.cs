/*
 * Wraps a gateway reply that reports status on two layers, a system-level code and a
 * business-level code. FromJson copies the four header fields, turning missing ones into empty
 * strings, and keeps the whole object so callers can read business fields. Success needs both
 * codes to equal SUCCESS, and ErrorMessage reports the system-level failure before the
 * business-level one.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NORVADEX.Pay.EvroLin.BGYTH
{
    /// <summary>
    /// 银台通用响应 - 统一处理系统级 + 业务级错误
    /// </summary>
    public class BGYTHResponse
    {
        /// <summary>系统级响应码（SUCCESS/失败码）</summary>
        public string RespCode { get; set; }
        /// <summary>系统级响应描述</summary>
        public string RespDesc { get; set; }
        /// <summary>业务级状态码</summary>
        public string ResultCode { get; set; }
        /// <summary>业务级描述</summary>
        public string ResultDesc { get; set; }
        /// <summary>原始JSON（供子方法取业务字段）</summary>
        public JObject RawData { get; set; }

        /// <summary>
        /// Case-sensitive match, so "success" or a missing code, stored as "", counts as failure.
        /// </summary>
        public bool IsRespSuccess => RespCode == "SUCCESS";
        public bool IsResultSuccess => ResultCode == "SUCCESS";
        /// <summary>系统级成功 + 业务级成功才算真正成功</summary>
        public bool IsSuccess => IsRespSuccess && IsResultSuccess;

        /// <summary>统一错误信息：系统级错误优先，其次业务级错误</summary>
        public string ErrorMessage
        {
            get
            {
                if (!IsRespSuccess)
                {
                    // Example: respCode FAIL with an empty respDesc returns the system-level
                    // fallback text, even when resultDesc is set.
                    return string.IsNullOrEmpty(RespDesc) ? "系统级错误" : RespDesc;
                }
                if (!IsResultSuccess)
                {
                    return string.IsNullOrEmpty(ResultDesc) ? "业务级错误" : ResultDesc;
                }
                return "";
            }
        }

        /// <summary>从JSON解析通用响应头</summary>
        public static BGYTHResponse FromJson(JObject json)
        {
            return new BGYTHResponse
            {
                RespCode = json.Value<string>("respCode") ?? "",
                RespDesc = json.Value<string>("respDesc") ?? "",
                ResultCode = json.Value<string>("resultCode") ?? "",
                ResultDesc = json.Value<string>("resultDesc") ?? "",
                RawData = json
            };
        }
    }
}
