/*
 * Sends HTTP requests and returns the response body as a string. HttpPost sends a UTF-8 JSON body
 * and turns non-empty dictionary entries into a URL-encoded query string. It logs most failures
 * and returns an empty string, but rethrows WebExceptions that are not protocol errors. HttpGet
 * appends an optional path segment, sends accessKey, timestamp and token headers, and lets every
 * exception reach the caller. Both methods read the TimeOut app setting in seconds, defaulting to
 * 20, and change process-wide ServicePointManager settings that later requests also use.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using NORVADEX.Pay.EvroLin.NoPay;

namespace NORVADEX.Pay.EvroLin.BRIRIMEX
{
    public class HttpHelper
    {

        /// <summary>
        /// Accepts a server certificate only when SslPolicyErrors is None. Once installed as the
        /// global callback, it decides certificate acceptance for every later request in the
        /// process.
        /// </summary>
        public static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            return errors == System.Net.Security.SslPolicyErrors.None;
        }
        /// <summary>
        /// Url is the base address, parms is the raw request body and parameters become the query
        /// string. On success it returns the body; after a logged failure it returns an empty
        /// string.
        /// </summary>
        public static string HttpPost(string Url, string parms, Dictionary<string, string> parameters)
        {
            try
            {
                System.GC.Collect();
                System.Net.ServicePointManager.DefaultConnectionLimit = 200;
                if (Url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback =
                        new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
                }
                // This assignment runs whatever the scheme, so plain http calls also install the
                // callback.
                System.Net.ServicePointManager.ServerCertificateValidationCallback =
                new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
                Encoding requestEncoding = Encoding.GetEncoding("UTF-8");
                string url = Url;
                System.Net.HttpWebRequest request = null;
                // Entries with null or empty values are skipped. Keys are not encoded. For
                // example, {a:"1", b:"", c:"x y"} gives "a=1&c=x+y".
                if (parameters != null && parameters.Count > 0)
                {

                    StringBuilder buffer = new StringBuilder();
                    // i counts pairs already appended, not dictionary positions, so the first kept
                    // pair gets no leading '&' even if earlier entries were skipped.
                    int i = 0;
                    foreach (string key in parameters.Keys)
                    {
                        if (parameters[key] != null && !parameters[key].Equals(""))
                        {
                            if (i > 0)
                            {
                                buffer.AppendFormat("&{0}={1}", key, System.Web.HttpUtility.UrlEncode(parameters[key], Encoding.GetEncoding("UTF-8")));
                            }
                            else
                            {
                                buffer.AppendFormat("{0}={1}", key, System.Web.HttpUtility.UrlEncode(parameters[key], Encoding.GetEncoding("UTF-8")));
                            }
                            i++;
                        }
                    }
                    // If every value was null or empty, the URL ends in a bare "?".
                    url = Url + "?" + buffer.ToString();
                }
                request = System.Net.WebRequest.Create(url) as System.Net.HttpWebRequest;
                request.Method = "POST";
                // The setting is in seconds. A missing or non-numeric value makes int.Parse throw,
                // which leaves 20. A setting of "30" becomes a 30000 ms request timeout.
                int timeout = 20;
                try
                {
                    timeout = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
                }
                catch { }
                request.Timeout = timeout * 1000;
                request.ContentType = "application/json; charset=UTF-8;";
                // ContentLength uses the UTF-8 byte count, so multibyte characters are counted
                // correctly. A null parms makes GetBytes throw, and the general catch below
                // returns "".
                byte[] data = new UTF8Encoding().GetBytes(parms);
                request.ContentLength = data.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }

                var response = ((HttpWebResponse)request.GetResponse());
                Stream myResponseStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(myResponseStream, Encoding.GetEncoding("utf-8"));
                string responseContent = reader.ReadToEnd();
                reader.Close();
                myResponseStream.Close();
                System.GC.Collect();
                return responseContent;
            }
            catch (WebException ex)
            {
                NoPay.Submit.Log("XYYFKHTTP", "======http请求异常：" + ex.Message + ex.InnerException?.Message);
                // The exception message is the fallback text and is replaced by the server's error
                // body whenever a response exists.
                var responseFromServer = ex.Message;
                using (WebResponse response = ex.Response)
                {
                    HttpWebResponse httpResponse = (HttpWebResponse)response;
                    if (response != null)
                    {
                        using (Stream data = response.GetResponseStream())
                        {
                            using (var reader = new StreamReader(data))
                            {
                                responseFromServer = reader.ReadToEnd();
                            }
                        }
                    }
                }
                // Only protocol errors, where the server answered with an error status, end here.
                // Timeouts and connection failures are rethrown, and the catch below does not see
                // them.
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    NoPay.Submit.Log("BRIRIMEX", "======http请求异常：" + responseFromServer);
                }
                else
                {
                    throw;
                }
                // Callers cannot tell an error response from an empty successful body.
                return "";
            }
            catch (Exception e)
            {
                // Covers bad URLs, a null parms and other non-web failures: they are logged and
                // return an empty string.
                NoPay.Submit.Log("BRIRIMEX", "======http请求异常：" + e.Message + e.InnerException?.Message);
                return "";
            }
        }

       
        /// <summary>
        /// There is no catch, so error statuses and timeouts surface as WebException. A non-empty
        /// parms becomes a path segment: Url "x/query" with parms "42" requests "x/query/42". A
        /// null parms yields Url plus "/".
        /// </summary>
        public string HttpGet(string Url,string timestamp,string accessKey,string token,string parms)
        {
            System.GC.Collect();
            System.Net.ServicePointManager.DefaultConnectionLimit = 200;
            if (Url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                System.Net.ServicePointManager.ServerCertificateValidationCallback =
                    new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
            }

            HttpWebRequest request= System.Net.WebRequest.Create(Url+(parms==""?"" :"/") + parms) as System.Net.HttpWebRequest;
            int timeout = 20;
            try
            {
                timeout = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
            }
            catch { }
            request.Timeout = timeout * 1000;
            request.Method = "GET";
            request.ContentType = "application/json";
            // Header values are sent exactly as passed, with no encoding or signing here.
            request.Headers["accessKey"] = accessKey;
            request.Headers["timestamp"] = timestamp;
            request.Headers["token"] =  token; 
            var response = (HttpWebResponse)request.GetResponse();
                Stream myResponseStream = response.GetResponseStream();  
                StreamReader reader = new StreamReader(myResponseStream, Encoding.GetEncoding("utf-8")); 
                string responseContent = reader.ReadToEnd(); 
                reader.Close(); 
                myResponseStream.Close();
                return responseContent;
 
        }
        public string GetTimeStamp()
        {
            // Convert.ToInt64 rounds fractional seconds to the nearest even integer rather than
            // truncating: 2.5 s gives 2 and 3.5 s gives 4.
            var ts = Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds);
            return ts.ToString();
        }
    }
}
