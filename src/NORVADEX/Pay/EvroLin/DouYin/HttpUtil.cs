/*
 * Sends JSON-typed HTTP requests through HttpWebRequest and returns the whole response body read
 * as UTF-8 text. Every method takes its timeout in seconds from the TimeOut app setting, falling
 * back to 20. HttpGet, HttpGetQuery and HttppOST also send an access-token header and an optional
 * sandbox header. HttpPost, HttpGet and HttpGetQuery install CheckValidationResult as the
 * process-wide certificate callback for https URLs. That setting then stays in force for later
 * requests, including those made by HttppOST and Post. Post is static and sends a sorted
 * dictionary serialized to JSON.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;

namespace NORVADEX.Pay.EvroLin.DouYin
{
   public class HttpUtil
    {


        /// <summary>
        /// Certificate callback that accepts a server certificate only when the platform reported
        /// no SSL policy errors; a name mismatch, an untrusted chain or a missing certificate each
        /// reject it.
        /// </summary>
        public bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }

        /// <summary>
        /// POST模拟提交
        /// </summary>
        /// <param name="Url"></param>
        /// <param name="parms"></param>
        /// <returns></returns>
        public string HttpPost(string Url, string parms)
        {
            if (Url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                // ServicePointManager is static, so this assignment replaces the callback for
                // every request in the application domain, not only for this one.
                System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(this.CheckValidationResult);
            }

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);

            int time = 20;//默认20秒超时
            // A missing TimeOut setting makes Get return null, and a non-numeric one fails to
            // parse; either way int.Parse throws, and the empty catch keeps the 20-second default.
            try { time = int.Parse(System.Configuration.ConfigurationManager.AppSettings.Get("TimeOut")); } catch { }
            // Timeout is in milliseconds: a TimeOut setting of 30 gives 30000, and the default
            // gives 20000.
            request.Timeout = time * 1000;

            request.Method = "POST";
            // The content type is JSON on every method, including the GET methods, which send no
            // body.
            request.ContentType = "application/json";
            // The body is written and the response is read as UTF-8.
            StreamWriter requestStream = new StreamWriter(request.GetRequestStream(), new UTF8Encoding(false));
            // Closing the writer flushes the body and ends the request stream, which has to happen
            // before GetResponse sends the request.
            requestStream.Write(parms);
            requestStream.Close();
            // GetResponse throws WebException on a timeout or a non-success status code, so the
            // caller gets an exception rather than the error body.
            Stream responseStream = request.GetResponse().GetResponseStream();
            StreamReader responseReader = new StreamReader(responseStream, Encoding.GetEncoding("utf-8"));
            // ReadToEnd holds the whole response in memory before it is returned.
            string back = responseReader.ReadToEnd();
            responseReader.Close();
            responseStream.Close();
            return back;

        }

        public string HttpGet(string Url,string accesstoken, string parms,string sandbox="")
        {
            if (Url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(this.CheckValidationResult);
            }

            // parms must already be an encoded query string, and the '?' is added only when it is
            // non-empty: Url "/a" with "x=1" gives "/a?x=1", while "/a" with "" stays "/a".
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url + (parms == "" ? "" : "?") + parms);

            int time = 20;//默认20秒超时
            try { time = int.Parse(System.Configuration.ConfigurationManager.AppSettings.Get("TimeOut")); } catch { }
            request.Timeout = time * 1000;

            request.Method = "GET";
            request.ContentType = "application/json";
            request.Headers["access-token"] = accesstoken;
            
            // Any non-empty sandbox argument turns the sandbox header on, and the header always
            // carries "1" rather than the value passed.
            if(!string.IsNullOrEmpty(sandbox))
                request.Headers["x-sandbox-token"] = "1";


            Stream responseStream = request.GetResponse().GetResponseStream();
            StreamReader responseReader = new StreamReader(responseStream, Encoding.GetEncoding("utf-8"));
            string back = responseReader.ReadToEnd();
            responseReader.Close();
            responseStream.Close();
            return back;

        }

        public string HttpGetQuery(string Url, string accesstoken, Dictionary<string, string> parms, string sandbox = "")
        {
            if (Url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(this.CheckValidationResult);
            }

            // Only the values are URL-encoded, so a space becomes '+', while keys go in as given.
            // For example, {a: "x y", b: "1"} yields "a=x+y&b=1" once the trailing '&' is trimmed.
            string query = parms.Keys.Aggregate(String.Empty, (current, key) => current + (key + "=" + HttpUtility.UrlEncode(parms[key]) + "&"));
            query = query.TrimEnd('&');

            // An empty dictionary still appends '?', so the request goes to Url followed by a bare
            // question mark.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url + "?" + query);

            int time = 20;//默认20秒超时
            try { time = int.Parse(System.Configuration.ConfigurationManager.AppSettings.Get("TimeOut")); } catch { }
            request.Timeout = time * 1000;

            request.Method = "GET";
            request.ContentType = "application/json";
            request.Headers["access-token"] = accesstoken;

            if (!string.IsNullOrEmpty(sandbox))
                request.Headers["x-sandbox-token"] = "1";


            Stream responseStream = request.GetResponse().GetResponseStream();
            StreamReader responseReader = new StreamReader(responseStream, Encoding.GetEncoding("utf-8"));
            string back = responseReader.ReadToEnd();
            responseReader.Close();
            responseStream.Close();
            return back;

        }


        /// <summary>
        /// Same body and headers as HttpPost plus access-token and sandbox, but this method does
        /// not set the certificate callback itself; it uses whatever process-wide callback is in
        /// place.
        /// </summary>
        public string HttppOST(string Url,string accesstoken, string parms, string sandbox = "")
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);

            int time = 20;//默认20秒超时
            try { time = int.Parse(System.Configuration.ConfigurationManager.AppSettings.Get("TimeOut")); } catch { }
            request.Timeout = time * 1000;

            request.Method = "POST";
            request.ContentType = "application/json";
            request.Headers["access-token"] = accesstoken;

            if (!string.IsNullOrEmpty(sandbox))
                request.Headers["x-sandbox-token"] = "1";

            // UTF8Encoding(false) writes no byte-order mark, so the JSON body starts directly with
            // its first character.
            StreamWriter requestStream = new StreamWriter(request.GetRequestStream(), new UTF8Encoding(false));
            requestStream.Write(parms);
            requestStream.Close();
            Stream responseStream = request.GetResponse().GetResponseStream();
            StreamReader responseReader = new StreamReader(responseStream, Encoding.GetEncoding("utf-8"));
            string back = responseReader.ReadToEnd();
            responseReader.Close();
            responseStream.Close();
            return back;
        }

        /// <summary>
        /// POST模拟提交
        /// </summary>
        public static string Post(string Url, SortedDictionary<string, string> dic)
        {
            // Static counterpart of HttpPost that sends no access-token header and sets no
            // certificate callback.
            HttpWebRequest request = null;
            request = (HttpWebRequest)WebRequest.Create(Url);
            request.Method = "POST";
            request.ContentType = "application/json";

            int time = 20;//默认20秒超时
            try { time = int.Parse(System.Configuration.ConfigurationManager.AppSettings.Get("TimeOut")); } catch { }
            request.Timeout = time * 1000;

            // SortedDictionary enumerates by key, so the JSON object lists keys in sorted order.
            // For example, entries b="2" and a="1" are sent as {"a":"1","b":"2"}.
            var requestObject = Newtonsoft.Json.JsonConvert.SerializeObject(dic);
            StreamWriter requestStream = new StreamWriter(request.GetRequestStream(), new UTF8Encoding(false));
            requestStream.Write(requestObject);
            requestStream.Close();
            Stream responseStream = request.GetResponse().GetResponseStream();
            StreamReader responseReader = new StreamReader(responseStream, Encoding.GetEncoding("utf-8"));
            string back = responseReader.ReadToEnd();
            responseReader.Close();
            responseStream.Close();
            return back;
        }

    }
}
