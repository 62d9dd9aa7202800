/*
 * Sends a UTF-8 text body by POST with optional extra headers and returns the response body as
 * text. The timeout is read from the TimeOut app setting in seconds and falls back to 20. Failures
 * never throw: the method returns an empty string, puts the status or exception text in RespMsg
 * and writes it to the BYZNPos log.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;

namespace NORVADEX.Pay.EvroLin.BYZNPos
{
    /// <summary>
    /// Http请求快捷操作类
    /// </summary>
    public class HttpHelper
    {
        /// <summary>
        /// Http POST请求，报文头带商户号与交易类型
        /// </summary>
        /// <param name="Url">地址</param>
        /// <param name="parms">加密后的报文</param>
        /// <param name="headers">请求头</param>
        /// <param name="RespMsg">请求异常信息，成功时为空</param>
        /// <returns>应答报文，异常时为空</returns>
        public static string HttpPost(string Url, string parms, Dictionary<string, string> headers, out string RespMsg)
        {
            RespMsg = "";
            try
            {
                // This setting is process-wide, so it raises the per-host connection limit for
                // every request in the application.
                ServicePointManager.DefaultConnectionLimit = 200;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
                request.Method = "POST";
                int time = 20;
                // A missing or non-numeric TimeOut makes int.Parse throw, which is swallowed so 20
                // stays; a value of 30 gives a 30000 ms timeout.
                try
                {
                    time = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
                }
                catch { }
                request.Timeout = time * 1000;
                request.ContentType = "text/plain; charset=utf-8";
                if (headers != null)
                {
                    foreach (var item in headers)
                    {
                        request.Headers.Add(item.Key, item.Value);
                    }
                }
                byte[] bodyData = Encoding.UTF8.GetBytes(parms);
                // This is the UTF-8 byte count, not the character count, so non-ASCII text still
                // matches the bytes written below.
                request.ContentLength = bodyData.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(bodyData, 0, bodyData.Length);
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader streamReader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    return streamReader.ReadToEnd();
                }
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse)
            {
                // Reached when the server answered with an error status; RespMsg becomes something
                // like "500 Internal Server Error".
                using (HttpWebResponse response = (HttpWebResponse)ex.Response)
                {
                    RespMsg = $"{(int)response.StatusCode} {response.StatusDescription}";
                }
                NoPay.Submit.Log("BYZNPos", "======http请求异常：" + RespMsg);
                return "";
            }
            catch (Exception ex)
            {
                // Covers timeouts, connection failures and other errors; the inner message is
                // appended with no separator.
                RespMsg = ex.Message + ex.InnerException?.Message;
                NoPay.Submit.Log("BYZNPos", "======http请求异常：" + RespMsg);
                return "";
            }
        }
    }
}
