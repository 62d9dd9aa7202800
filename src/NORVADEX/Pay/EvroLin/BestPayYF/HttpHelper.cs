/*
 * Sends HTTP requests with HttpWebRequest and returns the response body, decoded as UTF-8, as a
 * string. HttpPost and PostMoths post a JSON body, and HttpGet sends a GET request with accessKey,
 * timestamp and token headers. All three take their timeout in seconds from the "TimeOut" app
 * setting and fall back to 20. The ServicePointManager settings changed here apply to the whole
 * process, so they also affect requests made elsewhere. GetTimeStamp gives epoch seconds as text,
 * in the form a timestamp header takes.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace NORVADEX.Pay.EvroLin.BestPayYF
{
    /// <summary>
    /// HTTP提交操作实现类
    /// </summary>
    public class HttpHelper
    {
        /// <summary>
        /// Used as the server certificate validation callback, this accepts a certificate only when
        /// the TLS handshake reported no policy errors.
        /// </summary>
        public static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }


        /// <summary>
        /// 创建POST方式HTTP请求(GET不带参数) 
        /// </summary>
        /// <param name="Url"></param>
        /// <param name="parms"></param>
        /// <returns></returns>
        public static string HttpPost(string Url, string parms, Dictionary<string, string> parameters = null)
        {
            try
            {
                GC.Collect();
                ServicePointManager.DefaultConnectionLimit = 200;

                if (Url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;
                }
                // This assignment is not inside the https check, so the callback is installed on
                // every call.
                ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;

                Encoding encoding = Encoding.GetEncoding("UTF-8");
                string requestUrl = Url;
                // Non-empty parameters are added to the URL as a query string, while parms goes in
                // the body. Null or empty values are skipped, keys are not encoded, and values are
                // URL-encoded as UTF-8. For example, {a:"x y", b:""} gives Url + "?a=x+y". If
                // every value is empty, the URL ends in a bare "?".
                if (parameters != null && parameters.Count != 0)
                {
                    StringBuilder buffers = new StringBuilder();
                    int i = 0;
                    foreach (string key in parameters.Keys)
                    {
                        if (parameters[key] != null && !parameters[key].Equals(""))
                        {
                            // The counter counts only parameters actually written, so the first
                            // one kept gets no leading "&" even if earlier keys were skipped.
                            if (i > 0)
                            {
                                buffers.AppendFormat("&{0}={1}", key, System.Web.HttpUtility.UrlEncode(parameters[key], Encoding.GetEncoding("UTF-8")));
                            }
                            else
                            {
                                buffers.AppendFormat("{0}={1}", key, System.Web.HttpUtility.UrlEncode(parameters[key], Encoding.GetEncoding("UTF-8")));
                            }
                            i++;
                        }
                    }
                    requestUrl = Url + "?" + buffers.ToString();
                }

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestUrl);
                request.Method = "POST";
                int time = 20;
                try
                {
                    // If the setting is missing, int.Parse throws on null; if it is not numeric,
                    // int.Parse throws a format error. Either way the exception is swallowed and
                    // time stays 20. For example, a setting of "45" gives a timeout of 45000 ms.
                    time = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
                }
                catch { }
                request.Timeout = (time * 1000);

                request.ContentType = "application/json; charset=UTF-8;";
                byte[] data = new UTF8Encoding().GetBytes(parms);
                // ContentLength is the UTF-8 byte count, not the character count. "é" is one
                // character but two bytes.
                request.ContentLength = data.Length;
                using (Stream outstream = request.GetRequestStream())
                {
                    outstream.Write(data, 0, data.Length);
                }
                //读取返回消息
                Stream instream = ((HttpWebResponse)request.GetResponse()).GetResponseStream();

                StreamReader sr = new StreamReader(instream, Encoding.UTF8);
                string res = sr.ReadToEnd();
                sr.Close();
                instream.Close();
                GC.Collect();
                return res;
            }
            catch (Exception ex)
            {
                // Any failure in building, sending or reading the request ends here. The caller
                // gets "", so it cannot tell a failure from an empty response body.
                NoPay.Submit.Log("CQRCB", "======http请求异常：" + ex.Message + ex.InnerException?.Message);
                return "";
            }
        }

        /// <summary>
        /// Posts param as the JSON body, like HttpPost but with no query parameters and no
        /// certificate setup. It has no try/catch, so network and HTTP errors reach the caller as
        /// exceptions.
        /// </summary>
        public static string PostMoths(string url, string param)
        {
            //创建请求
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

            int time = 20;
            try
            {
                time = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
            }
            catch { }
            request.Timeout = (time * 1000);

            request.Method = "POST";
            request.ContentType = "application/json";

            //Byte数组:--------
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(param);
            request.ContentLength = bytes.Length;
            //Byte数组:--------
            //GetRequestStream:返回用于写入请求数据的 Stream。
            Stream newStream = request.GetRequestStream();
            //把数据写入缓冲区
            newStream.Write(bytes, 0, bytes.Length);
            //关闭流
            newStream.Close();
            //Http的清理工作
            newStream.Dispose();

            Stream stream = ((HttpWebResponse)request.GetResponse()).GetResponseStream();
            string line = "";
            //读取URL返回的数据
            string str = "";
            //读取数据流
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                // The response is read line by line and the lines are joined with no separator, so
                // line breaks in the body are dropped.
                while ((line = reader.ReadLine()) != null)
                {
                    str = str + line;
                }
            }
            return str;
        }

        /// <summary>
        /// 创建GET方式的HTTP请求
        /// </summary>
        /// <param name="Url"></param>
        /// <param name="timestamp"></param>
        /// <param name="accessKey"></param>
        /// <param name="token"></param>
        /// <param name="parms"></param>
        /// <returns></returns>
        public string HttpGet(string Url, string timestamp, string accessKey, string token, string parms)
        {
            GC.Collect();
            ServicePointManager.DefaultConnectionLimit = 200;
            if (Url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;
            }
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url + (parms == "" ? "" : "/") + parms);

            int time = 20;
            try
            {
                time = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
            }
            catch { }
            request.Timeout = (time * 1000);
            request.Method = "GET";
            request.ContentType = "application/json";
            // The three values are sent as custom request headers, exactly as passed.
            request.Headers["accessKey"] = accessKey;
            request.Headers["timestamp"] = timestamp;
            request.Headers["token"] = token;
            //读取返回消息
            Stream instream = ((HttpWebResponse)request.GetResponse()).GetResponseStream();
            StreamReader sr = new StreamReader(instream, Encoding.GetEncoding("utf-8"));
            string res = sr.ReadToEnd();
            sr.Close();
            //关闭响应流对象
            instream.Close();
            return res;
        }



        /// <summary>
        /// 时间戳
        /// </summary>
        /// <returns></returns>
        public string GetTimeStamp()
        {
            DateTime now = DateTime.UtcNow; //当前时间
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            TimeSpan elapsed = now - epoch;
            // Convert.ToInt64 rounds the fractional seconds to the nearest whole number, with ties
            // going to the even value, rather than truncating. So 1.5 seconds after the epoch
            // gives "2".
            return Convert.ToInt64(elapsed.TotalSeconds).ToString();
        }
        

    }
}
