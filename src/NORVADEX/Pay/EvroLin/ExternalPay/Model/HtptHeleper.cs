/*
 * Sends HTTP requests with HttpWebRequest and returns the whole response body read as UTF-8 text.
 * HttpGet appends a query string and HttpPost sends a dictionary as one JSON object; both read
 * their timeout in seconds from the TimeOut app setting. HttpPost also changes process-wide
 * ServicePointManager settings, so they apply to every later HttpWebRequest in the process, not
 * only to its own request.
 */
using System;
using System.Collections.Generic;
using System.Text;
namespace NORVADEX.Pay.EvroLin.ExternalPay.Model
{
    public class HtptHeleper
    {
        public static bool CheckValidationResult(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate,
     System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            // Accepts a server certificate only when the SSL policy check reports no errors;
            // HttpPost installs it as the validation callback.
            return errors == System.Net.Security.SslPolicyErrors.None;
        }
        public static string HttpGet(string Url, string parms)
        {

            Url = Url + (parms == "" ? "" : "?") + parms;

            var Request = (System.Net.HttpWebRequest)System.Net.HttpWebRequest.Create(Url);

            Request.Method = "GET";
            int TimeOut = 20;
            try
            {
                // A missing or non-numeric setting makes int.Parse throw, and the empty catch
                // keeps the default of 20 seconds.
                TimeOut = int.Parse(System.Configuration.ConfigurationManager.AppSettings.Get("TimeOut"));
            }
            catch
            {

            }
            // HttpWebRequest.Timeout is in milliseconds, so a setting of 30 gives 30000.
            Request.Timeout = TimeOut * 1000;

            var Response = (System.Net.HttpWebResponse)Request.GetResponse();

            var responseStream = Response.GetResponseStream();

            var Reader = new System.IO.StreamReader(responseStream, System.Text.Encoding.GetEncoding("utf-8"));
            var Content = Reader.ReadToEnd();
            Reader.Close(); responseStream.Close();


            return Content;

        }

        public static string HttpPost(string url, IDictionary<string, string> parameters)
        {
            GC.Collect();
            ////连接池中的最大连接数
            System.Net.ServicePointManager.DefaultConnectionLimit = 200;
            if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
            }
            System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);

            var request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
            int TimeOut = 20;
            try
            {
                TimeOut = int.Parse(System.Configuration.ConfigurationManager.AppSettings.Get("TimeOut"));
            }
            catch
            {

            }
            request.Timeout = TimeOut * 1000;
            request.Method = "POST";
            request.ContentType = "application/json";

            var writer = new System.IO.StreamWriter(request.GetRequestStream(), System.Text.Encoding.GetEncoding("utf-8"));
            writer.Write(Newtonsoft.Json.JsonConvert.SerializeObject(parameters));
            writer.Close();

            // GetResponse throws WebException on a failed connection or a non-success status,
            // which is why Submit catches that type apart from other exceptions.
            var response = (System.Net.HttpWebResponse)request.GetResponse();
            var responseStream = response.GetResponseStream();
            var sr = new System.IO.StreamReader(responseStream, Encoding.GetEncoding("utf-8"));
            var content = sr.ReadToEnd();

            sr.Close();
            responseStream.Close();
            GC.Collect();
            return content;
        }


    }
}
