/*
 * Sends a JSON string by HTTP POST and returns the response body as text. The timeout is read from
 * the TimeOut app setting on each call, not cached.
 */
using System;
using System.Text;
using System.Configuration;
namespace NORVADEX.Pay.EvroLin.HXTPay.Model
{
    public class HtptHeleper
    {
        /// <summary>
        /// Returns the response body on success; on any failure the exception propagates to the
        /// caller, so an error is never mistaken for a body.
        /// </summary>
        public static string HttpPost(string Url, string parms)
        {
            try
            {
                // Forces a full garbage collection before every request, so each call pays that
                // cost.
                System.GC.Collect();
                //请求url以获取数据
                System.Net.ServicePointManager.DefaultConnectionLimit = 10;
                byte[] paramData = Encoding.UTF8.GetBytes(parms);
                // ContentLength is set to the UTF-8 byte count of parms, which matches what the
                // default StreamWriter below writes, not the character count.
                System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(Url);
                request.Method = "POST";
                request.ContentType = "application/json";
                request.ContentLength = paramData.Length;

                int timeout = 60;
                try
                {
                    // TimeOut is in seconds; if it is missing or not an integer, the parse throws,
                    // the catch swallows it, and 60 stays.
                    timeout = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
                }
                catch
                {
                }
                // For example, TimeOut "30" gives 30000 ms.
                request.Timeout = timeout * 1000;//默认超时为1分钟
                request.KeepAlive = false;
                request.Proxy = null;

                // Closing the writer ends the body before GetResponse is called.
                System.IO.StreamWriter sw = new System.IO.StreamWriter(request.GetRequestStream());
                sw.Write(parms);
                sw.Close();

                System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)request.GetResponse();
                System.IO.Stream stream = response.GetResponseStream();
                System.IO.StreamReader sr = new System.IO.StreamReader(stream, Encoding.GetEncoding("utf-8"));
                string result = sr.ReadToEnd();

                sr.Close();
                stream.Close();
                if (response != null)
                {
                    response.Close();
                    response = null;
                }
                if (request != null)
                {
                    request.Abort();
                    request = null;
                }
                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
