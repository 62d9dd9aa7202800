/*
 * Sends an already encrypted body as a UTF-8 JSON POST with the caller's headers and returns the
 * reply as plaintext. A reply with an HTTP error status is read the same way as a normal one. A
 * reply that starts with "{" after trimming, or is empty, is returned as it is; anything else is
 * taken as Base64 ciphertext and decrypted with AES under pdk. Exceptions are caught here: the
 * method returns "", and the out value carries the exception text, which is also logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using NORVADEX.Pay.EvroLin.JYPay.Model;

namespace NORVADEX.Pay.EvroLin.JYPay
{
    public class HttpHelper
    {
        /// <summary>
        /// POST 加密报文; 应答为密文时用 pdk 解密后返回明文 JSON
        /// </summary>
        /// <param name="Url">请求地址</param>
        /// <param name="parms">AES 加密后的报文</param>
        /// <param name="headers">请求头(secret, signature)</param>
        /// <param name="pdk">报文密钥</param>
        /// <param name="EncryptKey">应答原文(解密前), 请求异常时为异常信息</param>
        public static string HttpPost(string Url, string parms, Dictionary<string, string> headers, string pdk, out string EncryptKey)
        {
            EncryptKey = "";
            try
            {
                var req = (HttpWebRequest)WebRequest.Create(Url);
                req.Method = "POST";
                // The default of 20 seconds applies when the TimeOut setting is missing or not an
                // integer, because the parse failure is swallowed; for example, "30" gives 30000
                // ms.
                int timeout = 20;
                try
                {
                    // TimeOut 单位为秒
                    timeout = int.Parse(System.Configuration.ConfigurationManager.AppSettings["TimeOut"]);
                }
                catch { }
                req.Timeout = timeout * 1000;
                req.ContentType = "application/json; charset=UTF-8";
                if (headers != null)
                {
                    foreach (var h in headers)
                    {
                        req.Headers[h.Key] = h.Value;
                    }
                }
                // A null body is sent as zero-length content.
                byte[] data = Encoding.UTF8.GetBytes(parms ?? "");
                req.ContentLength = data.Length;
                using (Stream reqStream = req.GetRequestStream()) { reqStream.Write(data, 0, data.Length); }
                string raw;
                try
                {
                    using (var rsp = (HttpWebResponse)req.GetResponse())
                    using (var sr = new StreamReader(rsp.GetResponseStream(), Encoding.UTF8))
                    {
                        raw = sr.ReadToEnd();
                    }
                }
                catch (WebException wex) when (wex.Response != null)
                {
                    // 网关错误应答也带报文
                    using (var sr = new StreamReader(wex.Response.GetResponseStream(), Encoding.UTF8))
                    {
                        raw = sr.ReadToEnd();
                    }
                }
                // The out value keeps the untrimmed, undecrypted reply.
                EncryptKey = raw;
                string text = raw.Trim();
                // An empty reply returns "", the same value as a failed request.
                if (text.StartsWith("{") || text.Length == 0)
                {
                    return text;
                }
                // The quotes are stripped so that ciphertext sent as a JSON string literal still
                // decodes; invalid Base64 or a wrong key throws into the catch below.
                return AES.Decrypt(text.Trim('"'), pdk);
            }
            catch (Exception ex)
            {
                EncryptKey = ex.Message + ex.InnerException?.Message;
                NoPay.Submit.Log("JYPay", "======http请求异常：" + EncryptKey);
                return "";
            }
        }
    }
}
