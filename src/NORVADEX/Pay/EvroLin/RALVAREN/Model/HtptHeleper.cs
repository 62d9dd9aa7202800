/*
 * Sends HTTP GET and POST requests and returns the response body as a string read as UTF-8. Both
 * methods take a timeout in seconds from the "TimeOut" app setting and fall back to 20 when the
 * setting is missing or not an integer. HttpPost serializes a string dictionary to JSON, writes it
 * GB2312-encoded, and installs CheckValidationResult as the process-wide certificate callback.
 * HttpGet lets exceptions reach the caller, while HttpPost logs them and returns an empty string,
 * so callers of HttpPost must treat "" as failure.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace NORVADEX.Pay.EvroLin.RALVAREN.Model
{
    public class HtptHeleper
    {
            //服务器证书校验
            public static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
            {
                // A server certificate passes only when SslPolicyErrors is None, so any name
                // mismatch or chain error fails the TLS handshake.
                return errors == SslPolicyErrors.None;
            }

            /// <summary>
            /// HTTP Get方法
            /// </summary>
            /// <param name="Url"></param>
            /// <param name="parms"></param>
            /// <returns></returns>
            public static string HttpGet(string Url, string parms)
            {
                Url = Url + (parms == "" ? "" : "?") + parms;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
                int TimeOut = 20;
                try
                {
                    // int.Parse throws on a null or non-numeric setting, and the empty catch keeps
                    // the default of 20.
                    TimeOut = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
                }
                catch { }
                // The setting is in seconds and Timeout takes milliseconds, so a setting of 30
                // gives 30000.
                request.Timeout = TimeOut * 1000;
                request.Method = "GET";
                // GetResponse throws WebException on a timeout or an error status, and nothing
                // here catches it.
                Stream myResponseStream = ((HttpWebResponse)request.GetResponse()).GetResponseStream();
                StreamReader myStreamReader = new StreamReader(myResponseStream, Encoding.GetEncoding("utf-8"));
                string retString = myStreamReader.ReadToEnd();
                myStreamReader.Close();
                myResponseStream.Close();

                return retString;
            }

            /// <summary>
            /// HTTP Post 方法
            /// </summary>
            /// <param name="url"></param>
            /// <param name="parameters"></param>
            /// <returns></returns>
            public static string HttpPost(string url, IDictionary<string, string> parameters)
            {
                try
                {
                    GC.Collect();
                    // ServicePointManager settings are static, so the connection limit and the
                    // callback apply to every later request in the process, not only to this one.
                    ServicePointManager.DefaultConnectionLimit = 200;
                    if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                    {
                        ServicePointManager.ServerCertificateValidationCallback =
                    new RemoteCertificateValidationCallback(CheckValidationResult);
                    }
                    ServicePointManager.ServerCertificateValidationCallback
                    = new RemoteCertificateValidationCallback(CheckValidationResult);
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                    int TimeOut = 20;
                    try
                    {
                        TimeOut = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
                    }
                    catch { }
                    request.Timeout = TimeOut * 1000;
                    request.Method = "POST";
                    request.ContentType = "application/json";
                    // The body is written as GB2312 and the reply is decoded as UTF-8, so the two
                    // directions use different encodings.
                    StreamWriter myStreamWriter = new StreamWriter(request.GetRequestStream(), Encoding.GetEncoding("gb2312"));
                    // The dictionary becomes a flat JSON object, for example {"a":"1"}.
                    myStreamWriter.Write(JsonConvert.SerializeObject(parameters));
                    myStreamWriter.Close();

                    Stream myResponseStream = ((HttpWebResponse)request.GetResponse()).GetResponseStream();
                    StreamReader myStreamReader = new StreamReader(myResponseStream, Encoding.GetEncoding("utf-8"));
                    string retString = myStreamReader.ReadToEnd();
                    myStreamReader.Close();
                    myResponseStream.Close();
                    GC.Collect();
                    return retString;
                }
                catch (Exception ex)
                {
                    Common.LoggerHelper.Log("========HttpPost" + ex.Message + ex.InnerException?.Message + "========");
                    // An empty string stands for any failure, whether a timeout, a rejected
                    // certificate or a non-success status.
                    return "";
                }
            }

        }
}
