/*
 * Helpers for the gateway client: a SHA-256 hex digest of a string and a blocking HTTP POST that
 * returns the response body as text.
 */
using System.Text;
using System.Security.Cryptography;
using System.Net;
using System.IO;
using System.Configuration;

namespace NORVADEX.Pay.EvroLin.HsPay
{
    public class Tools
    {
        /// <summary>
        /// Hashes the UTF-8 bytes of str and returns 64 uppercase hex characters. The caller
        /// lowercases the result.
        /// </summary>
        public static string SHA256(string str)
        {
            byte[] buffer= Encoding.UTF8.GetBytes(str);
            byte[] hash =  System.Security.Cryptography.SHA256.Create().ComputeHash(buffer); 
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("X2"));
            }
            return sb.ToString();
        }
        /// <summary>
        /// The timeout comes from the TimeOut app setting in seconds and falls back to 20 when that
        /// setting is missing or not an integer. A nonzero timeout argument overrides it and is
        /// taken in milliseconds, so 5000 means five seconds.
        /// </summary>
        public static string PostMoths(string url, string param, int timeout = 0)
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            int _timeout = 20;
            try { _timeout = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut")); } catch { }
            httpWebRequest.Timeout = _timeout * 1000;
            httpWebRequest.Method = @"POST";
            httpWebRequest.ContentType = "application/x-www-form-urlencoded";
            if (timeout != 0)
            {
                httpWebRequest.Timeout = timeout;
            }
            byte[] buf = Encoding.UTF8.GetBytes(param);
            httpWebRequest.ContentLength = buf.Length;
            Stream requestStream = httpWebRequest.GetRequestStream();
            requestStream.Write(buf, 0, buf.Length);
            requestStream.Close();
            requestStream.Dispose();
            Stream responseStream = ((HttpWebResponse)httpWebRequest.GetResponse()).GetResponseStream();
            string html = "";
            string line = "";
            StreamReader reader = new StreamReader(responseStream, Encoding.UTF8);
            // Lines are appended without their line breaks, so a multi-line body comes back as one
            // line.
            while ((line = reader.ReadLine()) != null)
            {
                html += line;
            }
            reader.Close();
            reader.Dispose();
            return html;
        }
    }
}
