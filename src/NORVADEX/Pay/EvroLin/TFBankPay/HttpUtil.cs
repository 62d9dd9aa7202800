/*
 * Sends a JSON body by POST to a URL and returns the response text as UTF-8. The timeout comes
 * from the TimeOut app setting, in seconds. Any failure is logged under the order id and then
 * rethrown, so the caller builds its own error reply.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace NORVADEX.Pay.EvroLin.TFBankPay
{
    public class HttpUtil
    {
        /// <summary>
        /// 以JSON报文POST到银行网关，返回响应报文；超时取TimeOut配置（秒，默认20）。
        /// 网络异常记日志后抛出，由调用方按内部错误返回。
        /// </summary>
        /// <param name="url">接口地址</param>
        /// <param name="data">JSON报文</param>
        /// <param name="order_id">订单号（日志用）</param>
        public static string HttpPost(string url, string data, string order_id)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                int timeOut = 20;
                try
                {
                    // If TimeOut is missing or not an integer, int.Parse throws and the empty
                    // catch keeps the 20-second default.
                    timeOut = int.Parse(System.Configuration.ConfigurationManager.AppSettings.Get("TimeOut"));
                }
                catch
                {
                }
                // Converts seconds to milliseconds, so a setting of 30 gives 30000.
                request.Timeout = timeOut * 1000;
                request.ContentType = "application/json;charset=UTF-8";
                byte[] bytes = Encoding.UTF8.GetBytes(data);
                // Counts bytes, not characters, because a Chinese character takes three bytes in
                // UTF-8.
                request.ContentLength = bytes.Length;
                using (Stream s = request.GetRequestStream())
                {
                    s.Write(bytes, 0, bytes.Length);
                }
                // GetResponse throws WebException on an error HTTP status, so those replies reach
                // the catch block instead of being returned.
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    return sr.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                NoPay.Submit.Log("TFBankPay", order_id + "======http请求异常：" + ex.Message + ex.InnerException?.Message);
                // A bare throw keeps the original exception and its stack trace for the caller.
                throw;
            }
        }
    }
}
