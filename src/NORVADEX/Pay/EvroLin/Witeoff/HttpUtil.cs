/*
 * Sends JSON with HttpWebRequest and returns the response body as a string. HttpPost, HttpGet and
 * HttppOST read the TimeOut setting in seconds and let network and HTTP-status exceptions reach
 * the caller. HttpGet and HttppOST also send an access-token header, and HttpGet puts parms into
 * the URL instead of the body. Post uses a fixed timeout, optional extra headers, and turns
 * failures into return values instead of exceptions. Instances hold no fields, but the certificate
 * callback and connection limit set here are process-wide.
 */
using Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using NORVADEX.Pay.EvroLin.WeixinPay;
using IO = System.IO;

namespace NORVADEX.Pay.EvroLin.Witeoff
{
    /// <summary>
    /// These methods replace the process-wide ServicePointManager certificate callback, which
    /// affects every HTTPS call in the process.
    /// </summary>
    public class HttpUtil
    {
        public bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {

            // Accepts a server certificate only when there are no SSL policy errors.
            return errors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// GetResponse throws a WebException for a non-success status or a timeout, and this method
        /// lets it propagate.
        /// </summary>
        public string HttpPost(string Url, string parms)
        {
            if (Url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                System.Net.ServicePointManager.ServerCertificateValidationCallback =
               new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
            }
            HttpWebRequest Req = (HttpWebRequest)WebRequest.Create(Url);
            // The default of 20 seconds is used when the TimeOut setting is missing or not an
            // integer.
            int timeOut = 20; // TimeOut == 20秒
            try
            {
                timeOut = int.Parse(System.Configuration.ConfigurationManager.AppSettings.Get("TimeOut"));
            }
            catch { }
            // Traced: TimeOut "5" gives 5000 ms, and "abc" gives 20000 ms.
            Req.Timeout = timeOut * 1000;
            Req.Method = "POST";//使用post方法提交  
            Req.ContentType = "application/json";
            // The body is written and the reply is read as UTF-8.
            StreamWriter stOut = new StreamWriter(Req.GetRequestStream(), new UTF8Encoding(false));
            // UTF8Encoding(false) writes no byte order mark, so the body starts with the JSON
            // itself. Closing the writer ends the request stream, which has to happen before
            // GetResponse.
            stOut.Write(parms);//写入参数  
            stOut.Close();
            Stream RespStream = ((HttpWebResponse)Req.GetResponse()).GetResponseStream();
            // The reply is decoded as UTF-8, whatever charset the server declares.
            StreamReader stIn = new StreamReader(RespStream, Encoding.GetEncoding("utf-8"));
            string strRet = stIn.ReadToEnd();
            stIn.Close();
            RespStream.Close();
            return strRet;
        }
        public string HttpGet(string Url, string accesstoken, string parms)
        {
            if (Url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                System.Net.ServicePointManager.ServerCertificateValidationCallback =
               new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
            }
            // The query string is appended with "?" only when parms is non-empty. The request
            // still goes out as POST without a body.
            HttpWebRequest Req = (HttpWebRequest)WebRequest.Create(Url + (parms == "" ? "" : "?") + parms);
            int timeOut = 20; // TimeOut == 20秒
            try
            {
                timeOut = int.Parse(System.Configuration.ConfigurationManager.AppSettings.Get("TimeOut"));
            }
            catch { }
            Req.Timeout = timeOut * 1000;
            Req.Method = "POST";//使用post方法提交  
            Req.ContentType = "application/json";
            // The token is sent as given, in a header named access-token.
            Req.Headers["access-token"]=accesstoken;
            // GetResponse is called without a request stream ever being opened.
            Stream RespStream = ((HttpWebResponse)Req.GetResponse()).GetResponseStream();
            StreamReader stIn = new StreamReader(RespStream, Encoding.GetEncoding("utf-8"));
            string strRet = stIn.ReadToEnd();
            stIn.Close();
            RespStream.Close();
            return strRet;
        }


        /// <summary>
        /// Unlike HttpPost, this method never sets the certificate callback.
        /// </summary>
        public string HttppOST(string Url, string accesstoken, string parms)
        {
            // This method reads TimeOut and falls back to the 20 second default exactly as
            // HttpPost does, and it writes the body the same way.
            HttpWebRequest Req = (HttpWebRequest)WebRequest.Create(Url);
            int timeOut = 20; // TimeOut == 20秒
            try
            {
                timeOut = int.Parse(System.Configuration.ConfigurationManager.AppSettings.Get("TimeOut"));
            }
            catch { }
            Req.Timeout = timeOut * 1000;
            Req.Method = "POST";//使用post方法提交  
            Req.ContentType = "application/json";
            Req.Headers["access-token"]=accesstoken;
            StreamWriter stOut = new StreamWriter(Req.GetRequestStream(), new UTF8Encoding(false));
            stOut.Write(parms);//写入参数  
            stOut.Close();
            Stream RespStream = ((HttpWebResponse)Req.GetResponse()).GetResponseStream();
            StreamReader stIn = new StreamReader(RespStream, Encoding.GetEncoding("utf-8"));
            string strRet = stIn.ReadToEnd();
            stIn.Close();
            RespStream.Close();
            return strRet;
        }



        /// <summary>
        /// Post提交
        /// </summary>
        /// <param name="url"></param>
        /// <param name="jsonstring">提交参数</param>
        /// <returns></returns>
        public string Post(string url, string jsonstring, Dictionary<string, string> header = null)
        {
            System.GC.Collect();
            // context stays empty until a reply body or error text is read. The return value is
            // the reply body on success, the error text on a WebException, and "" on any other
            // exception.
            string context = "";
            try
            {
                if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
                }
                // Raises the process-wide connection limit per host to 5000.
                System.Net.ServicePointManager.DefaultConnectionLimit = 5000;
                HttpWebRequest Httppost = (HttpWebRequest)WebRequest.Create(url);
                Httppost.UseDefaultCredentials = true;
                Httppost.Method = "POST";
                // KeepAlive false closes the connection after each call, so no pooled connection
                // is reused.
                Httppost.KeepAlive = false;
                // The timeout is fixed at 30000 ms, and the TimeOut setting is not read here.
                Httppost.Timeout = 30000;
                Httppost.ContentType = "application/json";
                Httppost.Accept = "application/json";
                //添加请求头
                if (header != null && header.Count > 0)
                {
                    foreach (KeyValuePair<string, string> item in header)
                    {
                        // Headers.Add throws an ArgumentException for restricted names such as
                        // Content-Type or Accept. That exception is caught below, and the method
                        // then returns "".
                        Httppost.Headers.Add(item.Key, item.Value);
                    }
                }
                byte[] body = Encoding.UTF8.GetBytes(jsonstring);
                // ContentLength must equal the byte count, not the character count, because
                // multibyte text is longer in bytes.
                Httppost.ContentLength = body.Length;
                using (Stream stream = Httppost.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                    stream.Close();
                }
                HttpWebResponse Httpres = (HttpWebResponse)Httppost.GetResponse();
                using (StreamReader sr = new StreamReader(Httpres.GetResponseStream(), Encoding.UTF8))
                {
                    context = sr.ReadToEnd();
                }                
                if (Httppost != null)
                {
                    // Abort runs only after the body is fully read. The response is closed
                    // explicitly because it is not wrapped in a using block.
                    Httppost.Abort();
                    Httppost = null;
                }
                if (Httpres != null)
                {
                    Httpres.Close();
                    Httpres = null;
                }
            }
            catch (WebException ex)
            {
                string estr = ex.Message;
                // When the server sent an error status, its response body becomes the return
                // value. A timeout or connection failure has no response, so only ex.Message is
                // returned. Either way, the caller receives a plain string, with no exception to
                // tell it apart from a success.
                using (WebResponse response = ex.Response)
                {
                    if (response != null)
                    {
                        using (Stream data = response.GetResponseStream())
                        using (var reader = new StreamReader(data))
                        {
                            // The error body is read with StreamReader's default UTF-8 decoding.
                            estr = reader.ReadToEnd();
                        }
                    }
                }
                context = estr;
            }
            catch (TaskCanceledException)
            {
                return "";
            }

            catch (Exception)
            {
                // Any other exception ends in an empty string, so an empty return value is the
                // caller's only sign of such a failure.
                return "";
            }
            return context;
        }
    }
}
