/*
 * Sends a string body as a UTF-8 JSON POST and returns the whole response body read as UTF-8 text.
 * Before each request it changes process-wide ServicePointManager settings (the connection limit
 * and the certificate callback), so these apply to every HttpWebRequest in the process, not only
 * to this one.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace NORVADEX.Pay.EvroLin.Platform
{
    /// <summary>
    /// cqrcb webapi工具类。
    /// </summary>
    public class PostOffiPayWebUtil
    {
        /// <summary>
        /// Accepts a server certificate only when the platform reported no SSL policy errors, so a
        /// name mismatch, a broken chain or an untrusted root fails the request with a
        /// WebException.
        /// </summary>
        public static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }

        /// <summary>
        /// 生产环境请求方法
        /// </summary>
        /// <param name="Url"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public static string PostForEntity(string Url, string param)
        {
            string str = "";
            try
            {
                GC.Collect(); //主动垃圾回收，一定程度上避免 too many files open
                // Raises the per-host connection cap for the whole process to 200 concurrent
                // connections, and sets it again on every call.
                ServicePointManager.DefaultConnectionLimit = 200;
                if (Url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    // The callback is installed on ServicePointManager, so it decides TLS
                    // validation for all later HTTPS requests in the process.
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
                }
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(Url);
                request.Method = "POST";
                request.ContentType = "application/json";
                // TimeOut is in seconds. The TimeOut app setting overrides the default of 20 when
                // it is present and numeric; a missing or non-numeric value leaves 20 because the
                // parse exception is swallowed. Multiplying by 1000 gives milliseconds, so "30"
                // becomes 30000 ms.
                int TimeOut = 20;
                try
                {
                    TimeOut = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
                }
                catch { }

                request.Timeout = TimeOut * 1000;
                // ContentLength must be the byte count, not param.Length: a Chinese character
                // takes three UTF-8 bytes, so "支付" is 2 characters but 6 bytes.
                byte[] payload;
                //将URL编码后的字符串转化为字节
                payload = System.Text.Encoding.GetEncoding("UTF-8").GetBytes(param);

                //设置请求的ContentLength
                request.ContentLength = payload.Length;

                //发送请求，获得请求流 
                using (Stream writer = request.GetRequestStream())
                {
                    writer.Write(payload, 0, payload.Length);
                } 

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    using (Stream s = response.GetResponseStream())
                    {
                        // Reads the entire body in one go. The using blocks close the reader, the
                        // stream and the response even when an exception is thrown, so the
                        // connection goes back to the pool.
                        using (var Reader = new StreamReader(s, System.Text.Encoding.GetEncoding("UTF-8"))) //解决Post提交参数是的乱码问题
                        {
                            str = Reader.ReadToEnd();
                        }
                    }
                }
                GC.Collect(); //主动垃圾回收，一定程度上避免 too many files open 
                return str;
            }
            catch (WebException)
            {
                // A network error keeps its type, so the callers' WebException handlers see it.
                throw;
            }
            catch (Exception ex)
            {
                // Other errors reach callers as a plain Exception whose message joins the outer and
                // inner messages. The original exception is not attached as InnerException.
                throw new Exception("网络异常：" + ex.Message + ex.InnerException?.Message);
            }
        }

        private static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

    }
}
