/*
 * Sends a string as the JSON body of an HTTP POST and returns the whole response body as UTF-8
 * text. The timeout in seconds is read from the TimeOut app setting on every call, with a fallback
 * of 20 when the setting is absent or not an integer. Any failure, including an error status that
 * makes GetResponse throw, reaches the caller unchanged.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace NORVADEX.Pay.EvroLin.SJPay.Model
{
   
    public class HtptHeleper
    {
        public static string HttpPost(string Url, string parms)
        {

            try
            {
                System.GC.Collect();
                // This is process-wide and applies to ServicePoint objects created after it, not
                // just to this request.
                ServicePointManager.DefaultConnectionLimit = 10;

                byte[] bytes = Encoding.UTF8.GetBytes(parms);

                HttpWebRequest myRequest = (HttpWebRequest)WebRequest.Create(Url);
                myRequest.Method = "POST";
                myRequest.ContentType = "application/json";
                myRequest.ContentLength = bytes.Length;
                int TimeOut = 20;//单位S
                try
                {
                    // int.Parse throws on a missing or non-numeric setting, and the empty catch
                    // then keeps the 20-second default.
                    TimeOut = int.Parse(System.Configuration.ConfigurationManager.AppSettings.Get("TimeOut"));
                }
                catch
                {
                    
                }
                // Timeout is in milliseconds, so a setting of 30 gives 30000.
                myRequest.Timeout = TimeOut * 1000;
                myRequest.KeepAlive = false;
                myRequest.Proxy = null;
                // A StreamWriter on a stream defaults to UTF-8 without a byte order mark, so the
                // bytes it writes match the ContentLength taken from the UTF-8 byte count.
                StreamWriter writer = new StreamWriter(myRequest.GetRequestStream());

                writer.Write(parms);
                writer.Close();

                HttpWebResponse response = (HttpWebResponse)myRequest.GetResponse();

                Stream s = response.GetResponseStream();

                StreamReader readStream = new StreamReader(s, Encoding.GetEncoding("utf-8"));
                string responseText = readStream.ReadToEnd();
                readStream.Close();
                s.Close();

                if (response != null)
                {
                    response.Close();
                    response = null;
                }

                if (myRequest != null)
                {
                    myRequest.Abort();
                    myRequest = null;
                }
                return responseText;
            }
            catch (Exception)
            {
                // Failures are passed on to the caller so they are never mistaken for a reply.
                throw;
            }

        }
    }
}
