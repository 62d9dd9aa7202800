/*
 * Sends a JSON POST through Common.HttpHelper.PostText and returns the response text. When query
 * parameters are given, they are URL-encoded as UTF-8 and appended to the address. For https
 * addresses, a certificate callback that accepts only error-free certificates is installed first.
 * Any exception is logged and returns an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace NORVADEX.Pay.EvroLin.JLPay
{
    public class HttpHelper
    {
        /// <summary>
        /// 证书校验
        /// </summary>
        public static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }

        /// <summary>
        /// hpptPost请求(JSON 报文)
        /// </summary>
        /// <param name="Url">请求地址</param>
        /// <param name="parms">JSON 报文</param>
        /// <param name="parameters">拼到地址上的参数(可空)</param>
        /// <param name="headers">请求头(可空)</param>
        /// <returns>响应内容, 请求异常时为空串</returns>
        public static string HttpPost(string Url, string parms, Dictionary<string, string> parameters = null, Dictionary<string, string> headers = null)
        {
            try
            {
                // ServicePointManager settings are process-wide, so this limit and the callback
                // below apply to every connection in the application domain, not just this
                // request.
                ServicePointManager.DefaultConnectionLimit = 200;
                if (Url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;
                }
                string requestUrl = Url;
                if (parameters != null && parameters.Count != 0)
                {
                    // Parameters with empty values are skipped, so {a:"1", b:""} gives Url?a=1.
                    requestUrl = Url + "?" + string.Join("&", parameters.Where(x => !string.IsNullOrEmpty(x.Value))
                        .Select(x => x.Key + "=" + System.Web.HttpUtility.UrlEncode(x.Value, Encoding.UTF8)));
                }
                return Common.HttpHelper.PostText(requestUrl, parms, "application/json; charset=UTF-8", headers);
            }
            catch (Exception ex)
            {
                NoPay.Submit.Log("JLPay", "======http请求异常：" + ex.Message + ex.InnerException?.Message);
                // Callers receive the same empty string here as they would for an empty response
                // body.
                return "";
            }
        }
    }
}
