/*
 * Wraps HttpWebRequest for two calls and returns each response body as UTF-8 text. HttpPost sends
 * a JSON body by POST, with an optional query string built from a dictionary. HttpGet sends a GET
 * with accessKey, timestamp and token headers and an optional path segment. Both take their
 * timeout in seconds from the TimeOut app setting, defaulting to 20. Both also set process-wide
 * ServicePointManager state: a limit of 200 connections and CheckValidationResult as the
 * certificate callback. HttpPost logs any failure and returns an empty string, HttpGet lets
 * exceptions reach its caller, and GetTimeStamp gives Unix seconds as text.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Web;
using System.Text;
using NORVADEX.Pay.EvroLin.NoPay;
using System.Net.Http;
using System.Threading;
namespace NORVADEX.Pay.EvroLin.CQRCB
{
    public class HttpHelper
    {

        /// <summary>
        /// Used as the ServicePointManager certificate callback, so once assigned it decides
        /// certificate acceptance for every HttpWebRequest in the process, not just this class's.
        /// </summary>
        public static bool CheckValidationResult(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            return errors == System.Net.Security.SslPolicyErrors.None; //仅接受有效证书
        }

        public static string HttpPost(string Url, string parms, Dictionary<String, String> parameters)
        {
            try
            {
                GC.Collect();
                ServicePointManager.DefaultConnectionLimit = 200;
                if (Url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
                }

                ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);

                Encoding textEncoding = Encoding.GetEncoding("UTF-8");
                //把要传递的参数放置到queryString这个字符串里面，
                //组成字符串的格式就是param1=value1&param2=valu2...
                //获取Url；
                //格式：page.aspx?param1=value1&param2=value2...
                string fullUrl = Url;

                if (parameters != null && parameters.Count != 0)
                {
                    StringBuilder queryString = new StringBuilder();

                    int i = 0;
                    foreach (string paramName in parameters.Keys)
                    {
                        // Null or empty values are dropped, so their keys never reach the query
                        // string; keys themselves are not URL-encoded.
                        if (parameters[paramName] != null && !parameters[paramName].Equals(""))
                        {
                            // i counts pairs already written, so "&" only precedes the second and
                            // later pairs; {a:"1", b:"", c:"x y"} gives "a=1&c=x+y".
                            if (i > 0)
                            {
                                queryString.AppendFormat("&{0}={1}", paramName, System.Web.HttpUtility.UrlEncode(parameters[paramName], Encoding.GetEncoding("UTF-8")));
                            }
                            else
                            {

                                queryString.AppendFormat("{0}={1}", paramName, System.Web.HttpUtility.UrlEncode(parameters[paramName], Encoding.GetEncoding("UTF-8")));

                            }
                            i++;
                        }
                    }
                    // If every value was dropped, the URL still ends in a bare "?".
                    fullUrl = Url + "?" + queryString.ToString();
                }

                //创建用于向服务端发送请求的System.Net.HttpWebRequest类对象；
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(fullUrl);
                //将要发送的请求方式设置为“POST”，常用方式还有“GET”，此外还有“HEAD”，“PUT”，“DELETE”等
                webRequest.Method = "POST";
                // An absent TimeOut setting makes int.Parse throw on null, as does non-numeric
                // text; the empty catch keeps 20, and TimeOut=30 gives 30000 ms.
                int timeoutseconds = 20;
                try
                {
                    timeoutseconds = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
                }
                catch { }
                webRequest.Timeout = timeoutseconds * 1000;
                //构造一个Post请求的实体主体内容，即在HTTP正文内容部分写入post请求的内容。主体内容构造完毕后，接下来进行HttpWebRequest的属性的构造，
                //在进行属性的构造之前，一定要先对HttpWebRequest的属性ContentType进行声明，表明请求的内容类型，否则声明无效。
                webRequest.ContentType = "application/json; charset=UTF-8;";
                // ContentLength must be the UTF-8 byte count, not the character count, because
                // multi-byte characters make them differ; a null parms throws here and ends in the
                // catch below.
                byte[] postBytes = new UTF8Encoding().GetBytes(parms);
                //声明请求数据的字节长度
                webRequest.ContentLength = postBytes.Length;
                //获得写入数据流
                using (Stream requestStrm = webRequest.GetRequestStream())
                {
                    //将数据写入数据流
                    requestStrm.Write(postBytes, 0, postBytes.Length);
                }
                //包装请求响应结果流
                var stream = ((HttpWebResponse)webRequest.GetResponse()).GetResponseStream();
                // A non-success HTTP status makes GetResponse throw a WebException, so only
                // success bodies are read here.
                var streamReader = new StreamReader(stream, Encoding.GetEncoding("utf-8"));
                string retString = streamReader.ReadToEnd();
                streamReader.Close();
                stream.Close();
                GC.Collect();
                return retString;
            }
            catch (Exception ex)
            {
                // Every failure, including timeouts and error statuses, is logged with the inner
                // message and turned into "", which callers cannot tell apart from an empty body.
                NoPay.Submit.Log("CQRCB", "======http请求异常：" + ex.Message + ex.InnerException?.Message);
                return "";
            }

        }

        /// <summary>
        /// Has no try/catch, so network errors, timeouts and error statuses surface as exceptions,
        /// unlike HttpPost.
        /// </summary>
        public string HttpGet(string Url,string timestamp,string accessKey ,string token, string parms)
        {
            GC.Collect();
            ServicePointManager.DefaultConnectionLimit = 200;
            if (Url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
            }
           
            var webRequest = (HttpWebRequest)WebRequest.Create(Url + (parms == "" ? "" : "/") + parms);
            int timeoutseconds = 20;
            try
            {
                timeoutseconds = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
            }
            catch { }
            webRequest.Timeout = timeoutseconds * 1000;
            webRequest.Method = "GET";
            webRequest.ContentType = "application/json";
          
            webRequest.Headers["accessKey"] = accessKey;
            webRequest.Headers["timestamp"] = timestamp;
            webRequest.Headers["token"] = token;
            
            var stream = ((HttpWebResponse)webRequest.GetResponse()).GetResponseStream();
            var streamReader = new StreamReader(stream, Encoding.GetEncoding("utf-8"));
            string retString = streamReader.ReadToEnd();
            streamReader.Close();
            stream.Close();
             return retString;
        }

        public string GetTimeStamp()
        {
            // Seconds since 1970-01-01 UTC, rounded by Convert.ToInt64 to the nearest whole
            // second, so 1.7 s after the epoch yields "2".
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
        }
    }
}
