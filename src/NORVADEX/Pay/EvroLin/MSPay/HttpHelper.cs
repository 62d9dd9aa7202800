/*
 * Sends HTTP requests through HttpWebRequest and returns the response body as a UTF-8 string. Two
 * static POST overloads are provided: one sends a JSON body with an optional query string, and the
 * other sends the dictionary as a form-encoded body. Both catch every exception, log it and return
 * "", so an empty string is their only failure signal. The instance HttpGet instead lets
 * exceptions reach the caller. All three change process-wide ServicePointManager settings and read
 * the TimeOut app setting in seconds, which defaults to 20.
 */
using LitJson;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PayModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using NORVADEX.Pay.EvroLin.BOCPay.Model;
using NORVADEX.Pay.EvroLin.MSPay;
using NORVADEX.Pay.EvroLin.NoPay;

namespace NORVADEX.Pay.EvroLin.MSPay
{
    public class HttpHelper
    {
        /// <summary>
        /// This is installed as the process-wide certificate callback, and it returns true only
        /// when the platform reports no SSL policy error for the certificate.
        /// </summary>
        public static bool CheckValidationResult(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            return errors == System.Net.Security.SslPolicyErrors.None;
        }
        public static string HttpPost(string Url, string parms, Dictionary<string, string> parameters)
        {
            try
            {
                GC.Collect();
                // DefaultConnectionLimit is static, so this caps concurrent connections per host
                // for the whole process, and only for service points created after it is set.
                System.Net.ServicePointManager.DefaultConnectionLimit = 200;
                if (Url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
                }
                // The callback is assigned whatever the URL scheme and replaces any callback
                // installed elsewhere in the process.
                System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
                Encoding encoding = Encoding.GetEncoding("UTF-8");

                string requestUrl = Url;
                // Pairs with a null or empty value are skipped, and i counts the pairs already
                // written so "&" goes only between them. Keys are not encoded. For example,
                // {a:"1", b:"", c:"x y"} gives "a=1&c=x+y". If every value is skipped, the URL
                // still ends in "?".
                if ((parameters != null) && parameters.Count != 0)
                {
                    var builder = new StringBuilder();
                    var i = 0;
                    foreach (var key in parameters.Keys)
                    {
                        if (parameters[key] != null && !parameters[key].Equals(""))
                        {
                            if (i > 0)
                            {
                                builder.AppendFormat("&{0}={1}", key, HttpUtility.UrlEncode(parameters[key], Encoding.GetEncoding("UTF-8")));
                            }
                            else
                            {
                                builder.AppendFormat("{0}={1}", key, HttpUtility.UrlEncode(parameters[key], Encoding.GetEncoding("UTF-8")));
                            }
                            i++;
                        }
                    }
                    requestUrl = Url + "?" + builder.ToString();
                }
                System.Net.HttpWebRequest req = (System.Net.HttpWebRequest)System.Net.HttpWebRequest.Create(requestUrl);
                req.Method = "POST";
                // int.Parse throws when TimeOut is missing or not numeric, and the empty catch
                // keeps 20. A setting of "30" becomes 30000 ms below.
                int timeout = 20;
                try
                {
                    timeout = int.Parse(System.Configuration.ConfigurationManager.AppSettings.Get("TimeOut"));
                }
                catch
                {
                }
                req.Timeout = timeout * 1000;
                req.ContentType = "application/json";
                req.Headers.Add("charset", "UTF-8");
                //发送POST数据
                byte[] data = new UTF8Encoding().GetBytes(parms);
                req.ContentLength = data.Length;
                using (Stream reqStream = req.GetRequestStream())
                {
                    reqStream.Write(data, 0, data.Length);
                }
                // HttpWebRequest throws WebException for non-success status codes, so error bodies
                // are never returned and such replies come back as "".
                using (Stream stream = req.GetResponse().GetResponseStream())
                {
                    using (StreamReader reader = new StreamReader(stream, Encoding.GetEncoding("utf-8")))
                    {
                        string result = reader.ReadToEnd();
                        reader.Close();
                        stream.Close();
                        // 释放资源
                        GC.Collect();
                        return result;
                    }
                }

            }
            catch (Exception ex)
            {
                // The inner exception's message is appended only when one exists.
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("CQPay", "======http请求异常：" + ex.Message + ex.InnerException?.Message);
                return "";
            }
        }
        /// <summary>
        /// Same setup as the JSON overload, but the pairs go in the request body as
        /// application/x-www-form-urlencoded. When parameters is null or empty, no body is written
        /// at all.
        /// </summary>
        public static string HttpPost(string Url, Dictionary<string, string> parameters)
        {
            try
            {
                GC.Collect();
                System.Net.ServicePointManager.DefaultConnectionLimit = 200;
                if (Url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
                }
                System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
                Encoding encoding = Encoding.GetEncoding("UTF-8");
                System.Net.HttpWebRequest req = (System.Net.HttpWebRequest)System.Net.HttpWebRequest.Create(Url);
                req.ContentType = "application/x-www-form-urlencoded";
                req.Method = "POST";
                int timeout = 20;
                try
                {
                    timeout = int.Parse(System.Configuration.ConfigurationManager.AppSettings.Get("TimeOut"));
                }
                catch
                {
                }
                req.Timeout = timeout * 1000;
                if ((parameters != null) && parameters.Count != 0)
                {
                    var builder = new StringBuilder();
                    var i = 0;
                    foreach (var key in parameters.Keys)
                    {
                        if (parameters[key] != null && !parameters[key].Equals(""))
                        {
                            if (i > 0)
                            {
                                builder.AppendFormat("&{0}={1}", key, HttpUtility.UrlEncode(parameters[key], Encoding.GetEncoding("UTF-8")));
                            }
                            else
                            {
                                builder.AppendFormat("{0}={1}", key, HttpUtility.UrlEncode(parameters[key], Encoding.GetEncoding("UTF-8")));
                            }
                            i++;
                        }
                    }
                    // The body is built with the same skip and join rules as the query string of
                    // the JSON overload.
                    byte[] data = encoding.GetBytes(builder.ToString());
                    using (Stream reqStream = req.GetRequestStream())
                    {
                        reqStream.Write(data, 0, data.Length);
                    }
                }
                using (Stream stream = req.GetResponse().GetResponseStream())
                {
                    using (StreamReader reader = new StreamReader(stream, Encoding.GetEncoding("utf-8")))
                    {
                        string result = reader.ReadToEnd();
                        reader.Close();
                        stream.Close();
                        // 释放资源
                        GC.Collect();
                        return result;
                    }
                }

            }
            catch (Exception ex)
            {
                // Failures here are logged under a different tag from the JSON overload, which
                // matters when searching logs.
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("CQRCB", "======http请求异常：" + ex.Message + ex.InnerException?.Message);
                return "";
            }
        }
        /// <summary>
        /// Unlike the POST overloads, this has no catch, so bad URIs, timeouts and WebExceptions
        /// propagate to the caller, and it sets the certificate callback only for https URLs.
        /// </summary>
        public string HttpGet(string Url, string timestamp, string accessKey, string token, string parms)
        {
            GC.Collect();
            System.Net.ServicePointManager.DefaultConnectionLimit = 200;
            if (Url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
            }
            // A "/" is inserted only when parms is not "". For example, Url ".../order" with "123"
            // gives ".../order/123". A null parms is not "", so a bare trailing "/" is appended.
            System.Net.HttpWebRequest req = (System.Net.HttpWebRequest)System.Net.HttpWebRequest.Create(Url + (parms == "" ? "" : "/") + parms);
            int timeout = 20;
            try
            {
                timeout = int.Parse(System.Configuration.ConfigurationManager.AppSettings.Get("TimeOut"));
            }
            catch
            {
            }
            req.Timeout = timeout * 1000;
            req.Method = "GET";
            req.ContentType = "application/json";
            // The three header values go out exactly as passed, and nothing is signed or computed
            // here.
            req.Headers["accessKey"] = accessKey;
            req.Headers["timestamp"] = timestamp;
            req.Headers["token"] = token;
            using (Stream stream = req.GetResponse().GetResponseStream())
            {
                using (StreamReader reader = new StreamReader(stream, Encoding.GetEncoding("utf-8")))
                {
                    string result = reader.ReadToEnd();
                    reader.Close();
                    stream.Close();
                    // 释放资源
                    return result;
                }
            }
        }

        /// <summary>
        /// 获取时间戳
        /// </summary>
        /// <returns></returns>
        public string GetTimeStamp()
        {
            // Returns whole seconds since the Unix epoch in UTC. Convert.ToInt64 rounds the double
            // to the nearest integer with ties to even rather than truncating, so 12.5 s gives
            // "12" and 13.5 s gives "14".
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
        }
    }
}
