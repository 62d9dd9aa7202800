/*
 * Sends HTTP requests and returns each response body read as UTF-8 text. Two static POST overloads
 * send either a form-encoded dictionary or a raw JSON string. The instance GET method appends an
 * optional path segment and sends three caller-supplied headers; GetTimeStamp produces a
 * seconds-since-epoch string a caller can pass as one of them. All three request methods set the
 * process-wide ServicePointManager connection limit, so it persists for later requests. Timeouts
 * come from the "TimeOut" app setting in seconds. On failure the form POST logs and returns an
 * empty string, the JSON POST logs and rethrows, and GET lets the exception reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;

using NORVADEX.Pay.EvroLin.NoPay;

namespace NORVADEX.Pay.EvroLin.AgricultureBank
{
    /// <summary>
    /// Http请求快捷操作类
    /// </summary>
    public class HttpHelper
    {
        /// <summary>
        /// callback for https request validationresult
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="certificate"></param>
        /// <param name="chain"></param>
        /// <param name="errors"></param>
        /// <returns></returns>
        public static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            // Accepts the server certificate only when the TLS check reported no policy errors, so
            // an untrusted chain or a name mismatch makes the request fail.
            return errors == SslPolicyErrors.None;
        }


        /// <summary>
        /// Http POST请求
        /// </summary>
        /// <param name="Url"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static string HttpPost(string Url, Dictionary<string, string> parameters)
        {
            try
            {
                GC.Collect();
                ServicePointManager.DefaultConnectionLimit = 200;
                if (Url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;
                }
                // The callback is static on ServicePointManager, so this assignment runs for plain
                // http URLs too and stays in effect for every later request in the process.
                ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;//验证服务器证书回调
                Encoding responseEncoding = Encoding.GetEncoding("UTF-8"); //注意编码

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
                request.ContentType = "application/x-www-form-urlencoded;charset=UTF-8";
                request.Method = "POST";
                // Stays at 20 seconds when the setting is missing or not an integer, because
                // int.Parse throws and the empty catch ignores it; a setting of "45" gives a 45000
                // ms timeout.
                int time = 20;
                try
                {
                    time = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
                }
                catch { }
                request.Timeout = time * 1000;

                // With a null or empty dictionary no body is written and the POST is sent without
                // content.
                if (parameters != null && parameters.Count > 0)
                {
                    StringBuilder parm = new StringBuilder();
                    int paracount = 0;
                    foreach (var item in parameters.Keys)
                    {
                        // Pairs whose value is null or empty are dropped along with their key.
                        // paracount counts only the pairs already written, so "&" precedes the
                        // second and later pairs; {a:"1", b:"", c:"x y"} becomes "a=1&c=x+y".
                        // Values are URL-encoded but keys are appended as they are.
                        if (parameters[item] != null && !parameters[item].Equals(""))
                        {
                            if (paracount > 0)
                            {
                                parm.AppendFormat("&{0}={1}", item, HttpUtility.UrlEncode(parameters[item], Encoding.GetEncoding("UTF-8")));
                            }
                            else
                            {
                                parm.AppendFormat("{0}={1}", item, HttpUtility.UrlEncode(parameters[item], Encoding.GetEncoding("UTF-8")));
                            }
                            paracount += 1;
                        }
                    }
                    byte[] bs = responseEncoding.GetBytes(parm.ToString());
                    using (Stream reqStream = request.GetRequestStream())
                    {
                        reqStream.Write(bs, 0, bs.Length);
                    }
                }
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream stream = response.GetResponseStream();

                StreamReader streamReader = new StreamReader(stream, Encoding.GetEncoding("utf-8"));
                string strResult = streamReader.ReadToEnd();
                streamReader.Close();
                stream.Close();
                GC.Collect();
                return strResult;
            }
            catch (Exception ex)
            {
                // Callers get an empty string for any failure, including a non-success status, so
                // failure looks the same as an empty response body.
                NoPay.Submit.Log("CQRCB", "======http请求异常：" + ex.Message + ex.InnerException?.Message);
                return "";
            }
        }


        /// <summary>
        /// Http POST请求
        /// </summary>
        /// <param name="Url"></param>
        /// <param name="parms"></param>
        /// <returns></returns>
        public static string HttpPost(string Url, string parms)
        {
            try
            {
                GC.Collect();

                ServicePointManager.DefaultConnectionLimit = 200;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);

                request.Method = "POST";
                int time = 20;
                try
                {
                    time = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
                }
                catch { }
                request.Timeout = time * 1000;

                request.ContentType = "application/json; charset=utf-8";

                // ContentLength must be the UTF-8 byte count, not the character count, and must be
                // set before GetRequestStream; a character such as "é" counts as two bytes.
                byte[] bodyData = new UTF8Encoding().GetBytes(parms);

                request.ContentLength = bodyData.Length;

                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(bodyData, 0, bodyData.Length);
                }

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream responseStream = response.GetResponseStream();

                StreamReader streamReader = new StreamReader(responseStream, Encoding.GetEncoding("utf-8"));
                string strResult = streamReader.ReadToEnd();
                streamReader.Close();
                responseStream.Close();
                GC.Collect();
                return strResult;
            }
            catch (Exception ex)
            {
                NoPay.Submit.Log("AgricultureBank", "======http请求异常：" + ex.Message + ex.InnerException?.Message);
                // Unlike the dictionary overload, the error reaches the caller after logging.
                throw ex;
            }
        }

        /// <summary>
        /// Http GET请求
        /// </summary>
        /// <param name="Url"></param>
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
            request.Timeout = time * 1000;

            request.Method = "GET";
            request.ContentType = "application/json";
            // These header names and values are sent exactly as given. This method has no catch,
            // so a timeout or an error status surfaces to the caller as an exception.
            request.Headers["accessKey"] = accessKey;
            request.Headers["timestamp"] = timestamp;
            request.Headers["token"] = token;

            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            Stream stream = response.GetResponseStream();

            StreamReader streamReader = new StreamReader(stream, Encoding.GetEncoding("utf-8"));
            string strResult = streamReader.ReadToEnd();
            streamReader.Close();
            stream.Close();

            return strResult;
        }

        public string GetTimeStamp()
        {
            // Convert.ToInt64 rounds the elapsed seconds to the nearest whole number rather than
            // truncating, so 90.7 seconds after the epoch gives "91".
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
        }
    }
}
