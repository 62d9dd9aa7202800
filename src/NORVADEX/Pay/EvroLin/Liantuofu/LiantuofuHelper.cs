/*
 * Signs a parameter set with a shared key and posts it to a payment endpoint as a UTF-8 form.
 * Doing copies the caller's parameters, adds the signature from Sign, URL-encodes the values and
 * sends one POST. It reports the status, headers, body and error text through ref arguments
 * instead of a return value or exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace NORVADEX.Pay.EvroLin.Liantuofu
{
    /// <summary>
    /// 联拓富接口调用: 参数加签后以表单提交
    /// </summary>
    public class LiantuofuHelper
    {
        /// <summary>
        /// 签名: 非空参数(sign 除外)按键名升序拼成 k=v&amp;k=v, 末尾拼 &amp;key=密钥, MD5 大写
        /// </summary>
        public static string Sign(Dictionary<string, string> param, string key)
        {
            // Ordinal ordering with empty values skipped. For example, {b="2", a="1", c=""} with
            // key K signs "a=1&b=2&key=K".
            string src = string.Join("&", param.Where(x => x.Key != "sign" && !string.IsNullOrEmpty(x.Value))
                .OrderBy(x => x.Key, StringComparer.Ordinal).Select(x => x.Key + "=" + x.Value)) + "&key=" + key;
            using (var md5 = MD5.Create())
            {
                // X2 gives 32 uppercase hex characters.
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(src)).Select(b => b.ToString("X2")));
            }
        }

        /// <summary>
        /// 发送请求
        /// </summary>
        /// <param name="url">接口地址</param>
        /// <param name="param">业务参数(不含 sign)</param>
        /// <param name="key">签名密钥</param>
        /// <param name="httpStatusCode">HTTP 状态码, 未得到应答时为 "0"</param>
        /// <param name="headers">应答头</param>
        /// <param name="msg">请求异常信息, 成功时为空</param>
        /// <param name="responseMsg">应答报文, 请求失败或超时为空</param>
        /// <param name="timeout">超时(毫秒)</param>
        public static void Doing(string url, Dictionary<string, string> param, string key, ref string httpStatusCode,
            ref Dictionary<string, object> headers, ref string msg, ref string responseMsg, int timeout)
        {
            var body = new Dictionary<string, string>(param);
            // The copy leaves the caller's dictionary without sign, so the same dictionary can be
            // sent again after its random value changes.
            body["sign"] = Sign(param, key);
            // Only null values are dropped here, so an empty value is posted as "k=" even though
            // Sign left it out.
            string content = string.Join("&", body.Where(x => x.Value != null)
                .Select(x => x.Key + "=" + System.Web.HttpUtility.UrlEncode(x.Value, Encoding.UTF8)));
            // Reset before the request, so a failure reports "0" and an empty body even if the ref
            // arguments held earlier values.
            httpStatusCode = "0";
            responseMsg = "";
            try
            {
                var req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = "POST";
                req.Timeout = timeout;
                req.ReadWriteTimeout = timeout;
                req.ContentType = "application/x-www-form-urlencoded; charset=UTF-8";
                byte[] data = Encoding.UTF8.GetBytes(content);
                req.ContentLength = data.Length;
                using (Stream reqStream = req.GetRequestStream()) { reqStream.Write(data, 0, data.Length); }
                HttpWebResponse rsp;
                try
                {
                    rsp = (HttpWebResponse)req.GetResponse();
                }
                catch (WebException wex) when (wex.Response != null)
                {
                    // An HTTP error status still carries a response, which is read like a success.
                    // A WebException without a response goes to the outer catch.
                    rsp = (HttpWebResponse)wex.Response;
                }
                using (rsp)
                using (var sr = new StreamReader(rsp.GetResponseStream(), Encoding.UTF8))
                {
                    httpStatusCode = ((int)rsp.StatusCode).ToString();
                    headers = rsp.Headers.AllKeys.ToDictionary(k => k, k => (object)rsp.Headers[k]);
                    responseMsg = sr.ReadToEnd();
                    msg = "";
                }
            }
            catch (Exception ex)
            {
                msg = ex.Message + ex.InnerException?.Message;
                NoPay.Submit.Log("LiantuofuPay", url + "======http请求异常：" + msg);
            }
        }
    }
}
