/*
 * Sends XML POST and plain GET requests and returns the response body as trimmed UTF-8 text.
 * Before creating the request, both methods set process-wide ServicePointManager options and read
 * their timeout in seconds from the TimeOut app setting. In finally, each closes the response and
 * aborts the request. Post can attach a client certificate loaded from a file under the web
 * application's physical path, so it needs a current HTTP context when isUseCert is true.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Security.Cryptography.X509Certificates;

namespace NORVADEX.Pay.EvroLin.QQPay.Model
{
    public class HttpService
    {
        /// <summary>
        /// This is installed as the server certificate callback for https URLs, and it accepts a
        /// certificate only when the TLS handshake reported no policy errors.
        /// </summary>
        public static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            return errors == System.Net.Security.SslPolicyErrors.None;
        }

        public static string Post(string xml, string url, bool isUseCert, int timeout, string SSLCERT_PATH, string SSLCERT_PASSWORD)
        {

            string result = "";
            HttpWebRequest request = null;
            HttpWebResponse response = null;

            try
            {
                // These ServicePointManager settings are static, so they apply to every later
                // request in the application domain, not just this one.
                System.Net.ServicePointManager.DefaultConnectionLimit = 200;

                //适用于https地址调用
                if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
                }
                request = WebRequest.Create(url) as HttpWebRequest;
                request.Method = "POST";
                int timeoutSeconds = 20;
                try
                {
                    timeoutSeconds = int.Parse(System.Configuration.ConfigurationManager.AppSettings.Get("TimeOut"));
                }
                catch { }
                // TimeOut is in seconds; a missing or unparsable setting falls back to 20 s, and
                // the request timeout is set in milliseconds.
                request.Timeout = timeoutSeconds * 1000;
                request.ContentType = "text/xml";
                byte[] postBytes = Encoding.UTF8.GetBytes(xml);
                // ContentLength must be the UTF-8 byte count rather than the string length,
                // because Chinese characters take several bytes each.
                request.ContentLength = postBytes.Length;

                if (isUseCert)
                {
                    // The certificate path is joined to HttpContext.Current's physical application
                    // path, so this branch needs a current web request. The key flags load the
                    // private key into the machine key set as persisted and exportable.
                    X509Certificate2 cer = Common.DataCache.GetCertificate(System.Web.HttpContext.Current.Request.PhysicalApplicationPath + SSLCERT_PATH, SSLCERT_PASSWORD, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable);

                    request.ClientCertificates.Add(cer);
                }
                // The request stream is closed after writing, so the whole body has been written
                // before GetResponse.
                Stream postStream = request.GetRequestStream();
                postStream.Write(postBytes, 0, postBytes.Length);
                postStream.Close();

                //发送请求并获取相应回应数据
                response = request.GetResponse() as HttpWebResponse;

                //直到request.GetResponse()程序才开始向目标网页发送Post请求
                Stream instream = response.GetResponseStream();
                StreamReader sr = new StreamReader(instream, Encoding.UTF8);
                //返回结果网页（html）代码

                result = sr.ReadToEnd().Trim();
                sr.Close();
            }
            catch (System.Threading.ThreadAbortException e)
            {
                // ResetAbort cancels the thread abort, so the method returns whatever result
                // holds, which is the empty string if the body was not yet read.
                System.Threading.Thread.ResetAbort();
            }
            catch (WebException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Cleanup runs on every path, including the rethrown ones.
                if (response != null)
                    response.Close();
                if (request != null)
                    request.Abort();
            }

            return result;
        }

        /// <summary>
        /// 处理http GET请求，返回数据
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string Get(string url)
        {
            // A full garbage collection is forced before each GET.
            GC.Collect();

            string result = "";
            HttpWebRequest request = null;
            HttpWebResponse response = null;

            try
            {
                System.Net.ServicePointManager.DefaultConnectionLimit = 200;

                //适用于https地址调用
                if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
                }

                request = WebRequest.Create(url) as HttpWebRequest;

                int timeoutSeconds = 20;
                try
                {
                    timeoutSeconds = int.Parse(System.Configuration.ConfigurationManager.AppSettings.Get("TimeOut"));
                }
                catch { }
                request.Timeout = timeoutSeconds * 1000;

                request.Method = "GET";
                // A non-success HTTP status makes GetResponse throw a WebException, which is
                // rethrown to the caller after the finally block cleans up.
                response = request.GetResponse() as HttpWebResponse;
                StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                result = reader.ReadToEnd().Trim();
                reader.Close();

            }
            catch (System.Threading.ThreadAbortException e)
            {
                System.Threading.Thread.ResetAbort();
            }
            catch (WebException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
                if (request != null)
                {
                    request.Abort();
                }
            }

            return result;
        }
    }
}
