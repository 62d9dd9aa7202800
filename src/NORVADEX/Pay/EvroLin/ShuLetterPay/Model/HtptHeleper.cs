/*
 * Performs an HTTP GET and returns the body decoded as UTF-8.
 */
using System.Text;
using System.Net;
using System.IO;
using System.Configuration;

namespace NORVADEX.Pay.EvroLin.ShuLetterPay.Model
{
    public class HtptHeleper
    {
        //Http get方式提交
        public static string HttpGet(string Url, string parms)
        {
            // A question mark is added only when parms is not empty; parms is appended as is, so
            // it must already be URL-encoded, and a null parms leaves a trailing ? on the URL.
            Url = Url + (parms == "" ? "" : "?") + parms;
            HttpWebRequest request;
            request = (HttpWebRequest)WebRequest.Create(Url);

            int nTimeOutSecs = 20;
            try
            {
                // The TimeOut setting is in seconds; a missing or non-numeric value keeps the 20
                // second default.
                nTimeOutSecs = int.Parse(System.Configuration.ConfigurationManager.AppSettings.Get("TimeOut"));
            }
            catch
            {
            }

            request.Timeout = nTimeOutSecs * 1000; //设置连接超时时间
            request.Method = "GET";

            Stream responseStream = ((HttpWebResponse)request.GetResponse()).GetResponseStream();
            StreamReader sr = new StreamReader(responseStream, Encoding.GetEncoding("utf-8"));
            string responseText = sr.ReadToEnd();

            sr.Close();
            responseStream.Close();
            return responseText;
        }

    }
}
