/*
 * Sends HTTP requests for payment calls and returns the response bodies as strings. HttpPost and
 * HttpPosts post a UTF-8 JSON body with caller-supplied headers and a timeout taken from the
 * TimeOut app setting. HttpPosts also logs the raw reply and passes it through Decrypt, together
 * with the encryptKey response header and a private key. HttpGet sends GET requests authenticated
 * by headers, with an optional path segment, and GetTimeStamp supplies Unix seconds for such
 * calls. Each request method sets the process-wide ServicePointManager connection limit and
 * certificate callback (HttpGet sets the callback only for https URLs), so these settings also
 * reach other requests in the same process.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using NORVADEX.Pay.EvroLin.NoPay;

namespace NORVADEX.Pay.EvroLin.GFPay
{
    /// <summary>
    /// Has no state of its own: HttpPost, HttpPosts, Decrypt and CheckValidationResult are static,
    /// while HttpGet and GetTimeStamp need an instance.
    /// </summary>
    public class HttpHelper
    {
        /// <summary>
        /// 访问 HTTPS
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="certificate"></param>
        /// <param name="chain"></param>
        /// <param name="errors"></param>
        /// <returns></returns>
        public static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            // Accepts a certificate only when no chain, name-mismatch or availability error was
            // raised, so a bad certificate makes GetResponse fail with a WebException.
            return errors == SslPolicyErrors.None;
        }
        /// <summary>
        /// 发送POST请求
        /// </summary>
        /// <param name="Url">请求的地址</param>
        /// <param name="parms">请求的数据</param>
        /// <returns>POST请求响应的字符串</returns>
        public static string HttpPost(string Url, string parms, Dictionary<string, string> parameters, string sign)
        {
            try
            {
                //初始化
                GC.Collect();
                // This is a process-wide setting that applies to service points created
                // afterwards, not just to this request.
                ServicePointManager.DefaultConnectionLimit = 200; //并发连接数限制为200
                if (Url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;
                }
                ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(Url);
                httpWebRequest.Method = "POST";

                //超时设置
                var timeOut = 20;
                try
                {
                    // The value is read in seconds, so "30" gives 30 * 1000 = 30000 ms. A missing
                    // key (int.Parse(null)), a non-numeric value or an out-of-range value throws,
                    // is swallowed here, and leaves the 20-second default.
                    timeOut = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
                }
                catch
                {
                }

                httpWebRequest.Timeout = timeOut * 1000;

                //消息体类型
                httpWebRequest.ContentType = "application/json; charset=UTF-8;";

                byte[] btBodys = new UTF8Encoding().GetBytes(parms);
                // ContentLength must be the UTF-8 byte count, not parms.Length: a body of one
                // Chinese character is one char but three bytes.
                httpWebRequest.ContentLength = btBodys.Length;
                // Headers must be added before GetRequestStream is called, because they cannot
                // change after that. Restricted names such as Content-Type make Add throw, which
                // ends in the catch below.
                foreach (var item in parameters)
                {
                    httpWebRequest.Headers.Add(item.Key, item.Value);
                }
                using (var streamWriter = httpWebRequest.GetRequestStream())
                {
                    streamWriter.Write(btBodys, 0, btBodys.Length);
                }


                //响应结果
                var httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                var stream = httpWebResponse.GetResponseStream();
                var streamReader = new StreamReader(stream);
                string retString = streamReader.ReadToEnd();

                //关闭释放资源
                streamReader.Close();
                stream.Close();

                GC.Collect();
                return retString;
            }
            catch (Exception ex)
            {
                // Any failure ends here, is logged under CloudPos and returns an empty string.
                // This includes a null Url or null parameters, and an error HTTP status, which
                // GetResponse raises as a WebException.
                NoPay.Submit.Log("CloudPos", "======http请求异常：" + ex.Message + ex.InnerException?.Message);
                return "";
            }
        }

        /// <summary>
        /// Works like HttpPost but returns the decrypted body instead of the raw one. The reply is
        /// logged with order_id before decryption. An HTTP error status returns the server's error
        /// text instead of an empty string.
        /// </summary>
        public static string HttpPosts(string Url, string parms, Dictionary<string, string> parameters, string priKey, string order_id)
        {
            try
            {
                //初始化
                System.GC.Collect();
                System.Net.ServicePointManager.DefaultConnectionLimit = 200;
                if (Url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
                }
                ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(Url);
                httpWebRequest.Method = "POST";

                //超时设置
                var timeOut = 20;
                try
                {
                    timeOut = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
                }
                catch
                {
                }


                httpWebRequest.Timeout = timeOut * 1000;
                //消息体类型
                httpWebRequest.ContentType = "application/json;charset=UTF-8;";

                foreach (var item in parameters)
                {
                    httpWebRequest.Headers.Add(item.Key, item.Value);
                }

                //消息体参数
                byte[] btBodys = new UTF8Encoding().GetBytes(parms);
                httpWebRequest.ContentLength = btBodys.Length;
                using (var streamWriter = httpWebRequest.GetRequestStream())
                {
                    streamWriter.Write(btBodys, 0, btBodys.Length);
                }


                //响应结果
                var httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                var stream = httpWebResponse.GetResponseStream();
                var streamReader = new StreamReader(stream, Encoding.GetEncoding("utf-8"));
                var msg = streamReader.ReadToEnd();

                NoPay.Submit.Log("GFPay", order_id + "======HTTP原始响应报文：" + msg);

                // GetValues returns null when the header is absent. Decrypt then passes that null
                // to Convert.FromBase64String, which throws ArgumentNullException; the general
                // catch handles it and the method returns "".
                var encryptKey = httpWebResponse.Headers?.GetValues("encryptKey")?.FirstOrDefault();
                streamReader.Close();
                stream.Close();
                System.GC.Collect();
                return Decrypt(msg, encryptKey, priKey);
            }
            catch (System.Net.WebException ex)
            {
                string errorText = ex.Message;
                // When a response is attached to the exception, its body replaces ex.Message as
                // the text that is logged and returned.
                using (System.Net.WebResponse response = ex.Response)
                {
                    if (response != null)
                    {
                        using (System.IO.Stream stream = response.GetResponseStream())
                        {
                            using (System.IO.StreamReader reader = new System.IO.StreamReader(stream))
                            {
                                errorText = reader.ReadToEnd();
                            }
                        }
                    }
                }
                if (ex.Status != System.Net.WebExceptionStatus.ProtocolError)
                {
                    // Timeouts, connection failures and TLS failures go back to the caller,
                    // because the sibling catch below does not see an exception thrown from this
                    // handler.
                    throw;
                }
                NoPay.Submit.Log("GFPay", "======http请求异常：" + errorText);
                // Only a ProtocolError (the server answered with an error status) reaches this
                // point, and it returns the error body unencrypted.
                return errorText;
            }
            catch (Exception ex)
            {
                NoPay.Submit.Log("GFPay", "======http请求异常：" + ex.Message + ex.InnerException?.Message);
                return "";
            }

        }
        public static string Decrypt(string data, string respEncryptKey, string priKey)
        {
            // The hex private key and the base64 header value go to SM.SM2Util.Decrypt. The bytes
            // it returns serve as both key and IV for SM.SM4Util.DecryptCBC on the base64 body,
            // and the result is read as UTF-8. Bad base64 or hex input throws to the caller.
            byte[] key = SM.SM2Util.Decrypt(Org.BouncyCastle.Utilities.Encoders.Hex.Decode(priKey), Convert.FromBase64String(respEncryptKey));
            byte[] bytes = SM.SM4Util.DecryptCBC(Convert.FromBase64String(data), key, key);
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// 发送GET请求
        /// </summary>
        /// <param name="Url">请求的地址</param>
        /// <param name="timestamp">时间戳</param>
        /// <param name="accessKey">应用请求访问密钥</param>
        /// <param name="token">签名串</param>
        /// <param name="parms">url参数,查看交易状态-三方订单号 查看经营成绩-门店ID</param>
        /// <returns>GET响应的字符串</returns>
        public string HttpGet(string Url, string timestamp, string accessKey, string token, string parms)
        {
            //初始化
            System.GC.Collect();
            ServicePointManager.DefaultConnectionLimit = 200; //并发连接数限制为200
            if (Url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;
            }
            // Builds the URL from parms: "" leaves Url unchanged, while "123" gives Url + "/123".
            // A null parms fails the == "" test and adds only "/".
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(Url + (parms == "" ? "" : "/") + parms);
            // Uses a fixed 60 seconds and ignores the TimeOut setting. With no try/catch here, a
            // failed request or an error status throws a WebException to the caller.
            httpWebRequest.Timeout = 60 * 1000;
            httpWebRequest.Method = "GET";
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Headers["accessKey"] = accessKey;
            httpWebRequest.Headers["timestamp"] = timestamp;
            httpWebRequest.Headers["token"] = token;

            //响应结果
            var httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
            var stream = httpWebResponse.GetResponseStream();
            var streamReader = new StreamReader(stream, Encoding.GetEncoding("utf-8"));
            string retString = streamReader.ReadToEnd();
            streamReader.Close();
            stream.Close();
            return retString;
        }

        /// <summary>
        /// 获取当前时间戳
        /// </summary>
        /// <returns></returns>
        public string GetTimeStamp()
        {
            TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            // Convert.ToInt64 rounds to the nearest value with ties to even, not by truncation: a
            // TotalSeconds of 100.5 gives "100" and 101.5 gives "102".
            return Convert.ToInt64(ts.TotalSeconds).ToString();
        }
    }
}
