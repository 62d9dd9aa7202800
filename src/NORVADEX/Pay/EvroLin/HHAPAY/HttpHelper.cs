/*
 * Sends HTTP requests to the HHAPAY endpoint and returns the response body as a string. HttpPost
 * and HttpPostV2 send a UTF-8 body. HttpPost reads the reply as UTF-8, while HttpPostV2 picks a
 * charset from the Content-Type header or from the bytes themselves, using the private helpers.
 * HttpGet puts the accessKey, timestamp and token values in headers, and GetTimeStamp gives Unix
 * seconds. Every request method reads its timeout from the "TimeOut" app setting, sets the
 * process-wide ServicePointManager connection limit, turns a timeout into TimeoutException and
 * releases its streams, response and request in finally.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;
using System.Configuration;

namespace NORVADEX.Pay.EvroLin.HHAPAY
{
    public class HttpHelper
    {
        /// <summary>
        /// Certificate validation callback that accepts a server certificate only when
        /// SslPolicyErrors reports no error at all, so name mismatches and chain failures are
        /// rejected.
        /// </summary>
        public bool CheckValidationResult(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            return errors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Posts parms as a text/xml UTF-8 body and reads the whole reply as UTF-8; keyValuePairs
        /// is not read here.
        /// </summary>
        public static string HttpPost(string Url, string parms, Dictionary<string, string> keyValuePairs)
        {
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            Stream reqStream = null;
            Stream resStream = null;
            try
            {
                //设置最大连接数
                ServicePointManager.DefaultConnectionLimit = 200;

                // 创建请求
                request = (HttpWebRequest)WebRequest.Create(Url);
                request.Method = "POST";
                request.ContentType = "text/xml; charset=utf-8";
                // Fallback of 20 seconds, kept when the "TimeOut" setting is missing or not an
                // integer, because int.Parse then throws and the empty catch ignores it.
                int timeout = 20;
                //读取超时时间设置，单位：秒
                try
                {
                    timeout = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
                }
                catch { }
                // The setting is in seconds and both timeouts take milliseconds, so "30" becomes
                // 30000.
                request.Timeout = timeout * 1000;
                request.ReadWriteTimeout = timeout * 1000;
                request.KeepAlive = false;

                // ContentLength must be the byte count, not the character count; for example "é"
                // is one char but two UTF-8 bytes.
                byte[] postData = new UTF8Encoding().GetBytes(parms);

                //需要包含实际内容的请求流
                request.ContentLength = postData.Length;
                reqStream = request.GetRequestStream();
                reqStream.Write(postData, 0, postData.Length);
                reqStream.Close();
                // Setting the field to null after a successful close means finally only closes the
                // request stream if writing it failed.
                reqStream = null;
                // GetResponse throws WebException for error status codes as well as network
                // failures, so those replies reach the catch below rather than being returned.
                response = (HttpWebResponse)request.GetResponse();
                resStream = response.GetResponseStream();
                StreamReader _stmReader = new StreamReader(resStream, Encoding.GetEncoding("utf-8"));
                string result = _stmReader.ReadToEnd();
                _stmReader.Close();
                return result;
            }
            catch (WebException ex)
            {
                // A timeout is logged with the URL and rethrown as TimeoutException that wraps the
                // original; any other failure is logged and rethrown unchanged by throw;.
                if (ex.Status == WebExceptionStatus.Timeout)
                {
                    NORVADEX.Pay.EvroLin.NoPay.Submit.Log("HHAPAY", "======http请求超时：" + Url);
                    throw new TimeoutException($"请求超时: {Url}", ex);
                }
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("HHAPAY", "======http请求异常：" + ex.Message + ex.InnerException?.Message);
                throw;
            }
            catch (Exception ex)
            {
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("HHAPAY", "======http请求异常：" + ex.Message + ex.InnerException?.Message);
                throw;
            }
            finally
            {
                // Cleanup runs on success and failure alike; each object is closed only if it was
                // created, and any cleanup exception is swallowed so it cannot hide the result or
                // the original exception.
                try
                {
                    if (reqStream != null)
                    {
                        reqStream.Close();
                    }
                    if (resStream != null)
                    {
                        resStream.Close();
                    }
                    if (response != null)
                    {
                        response.Close();
                    }
                    if (request != null)
                    {
                        request.Abort();
                    }
                }
                catch { }

            }

        }

        /// <summary>
        /// Posts parms as a form-urlencoded UTF-8 body and decodes the reply with a charset chosen
        /// at runtime; it logs under the "HHAPAYV2" tag.
        /// </summary>
        public static string HttpPostV2(string Url, string parms, Dictionary<string, string> keyValuePairs)
        {
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            Stream reqStream = null;
            try
            {
                //设置最大连接数
                ServicePointManager.DefaultConnectionLimit = 200;

                // 创建请求
                request = (HttpWebRequest)WebRequest.Create(Url);
                request.Method = "POST";

                // 关键：设置为表单格式，不是XML格式
                request.ContentType = "application/x-www-form-urlencoded";
                request.TransferEncoding = "";

                int timeout = 20;
                //读取超时时间设置，单位：秒
                try
                {
                    timeout = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
                }
                catch { }
                request.Timeout = timeout * 1000;
                request.ReadWriteTimeout = timeout * 1000;
                request.KeepAlive = false;

                byte[] postData = new UTF8Encoding().GetBytes(parms);

                request.ContentLength = postData.Length;

                // 写入请求流
                reqStream = request.GetRequestStream();
                reqStream.Write(postData, 0, postData.Length);
                reqStream.Close();
                reqStream = null;
                response = (HttpWebResponse)request.GetResponse();
                // The body is read into a byte array first because the encoding is only chosen
                // afterwards, and the choice may depend on the bytes.
                using (Stream responseStream = response.GetResponseStream())
                {
                    // 读取原始字节
                    byte[] buffer = ReadStreamToBytes(responseStream);

                    // 检测字符编码
                    string detectedCharset = DetectCharsetFromHeaders(response);
                    // A header charset of GB2312 or GBK is used directly, and so is the GB2312
                    // default that comes back when no charset is given; any other value, such as
                    // "utf-8" or an empty value, goes to byte-based detection.
                    Encoding encoding;

                    // 尝试按检测到的编码解码
                    if (detectedCharset.Equals("GB2312", StringComparison.OrdinalIgnoreCase))
                    {
                        encoding = Encoding.GetEncoding("GB2312");
                    }
                    else if (detectedCharset.Equals("GBK", StringComparison.OrdinalIgnoreCase))
                    {
                        encoding = Encoding.GetEncoding("GBK");
                    }
                    else
                    {
                        // 自动检测编码
                        encoding = DetectEncoding(buffer);
                    }

                    return encoding.GetString(buffer);
                }
            }
            catch (WebException ex)
            {
                if (ex.Status == WebExceptionStatus.Timeout)
                {
                    NORVADEX.Pay.EvroLin.NoPay.Submit.Log("HHAPAYV2", "======http请求超时：" + Url);
                    throw new TimeoutException($"请求超时: {Url}", ex);
                }
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("HHAPAYV2", "======http请求异常：" + ex.Message + ex.InnerException?.Message);
                throw;
            }
            catch (Exception ex)
            {
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("HHAPAYV2", "======http请求异常：" + ex.Message + ex.InnerException?.Message);
                throw;
            }
            finally
            {
                try
                {
                    if (reqStream != null)
                    {
                        reqStream.Close();
                    }
                    if (response != null)
                    {
                        response.Close();
                    }
                    if (request != null)
                    {
                        request.Abort();
                    }
                }
                catch { }

            }

        }

        /// <summary>
        /// Returns the value after "charset=" in the first Content-Type segment that starts with
        /// it, matched without regard to case.
        /// </summary>
        private static string DetectCharsetFromHeaders(HttpWebResponse response)
        {
            string contentType = response.ContentType;
            if (!string.IsNullOrEmpty(contentType))
            {
                string[] parts = contentType.Split(';');
                foreach (string part in parts)
                {
                    string trimmedPart = part.Trim();
                    if (trimmedPart.StartsWith("charset=", StringComparison.OrdinalIgnoreCase))
                    {
                        // For "text/html; charset=GBK" the segments are "text/html" and
                        // "charset=GBK", and the result is "GBK"; "charset=" with nothing after it
                        // gives an empty string.
                        return trimmedPart.Split('=')[1].Trim();
                    }
                }
            }

            // With no Content-Type or no charset segment, GB2312 is assumed.
            return "GB2312"; // 默认编码
        }

        /// <summary>
        /// Chooses UTF-8 when decoding the bytes as UTF-8 yields no replacement character;
        /// otherwise it chooses GB2312.
        /// </summary>
        private static Encoding DetectEncoding(byte[] bytes)
        {
            // 首先尝试UTF-8解码
            try
            {
                string utf8Text = Encoding.UTF8.GetString(bytes);
                if (!ContainsInvalidUtf8(utf8Text))
                {
                    return Encoding.UTF8;
                }
            }
            catch { }

            // 然后尝试GB2312
            try
            {
                // If GB2312 cannot be obtained, GetEncoding throws and the system default encoding
                // is returned instead.
                return Encoding.GetEncoding("GB2312");
            }
            catch
            {
                // 最后返回系统默认编码
                return Encoding.Default;
            }
        }

        // 简单的UTF-8有效性验证
        private static bool ContainsInvalidUtf8(string text)
        {
            // Encoding.UTF8 puts U+FFFD in place of each invalid byte sequence instead of
            // throwing. Any U+FFFD counts, including one that was genuinely encoded in the bytes.
            foreach (char c in text)
            {
                if (c == 0xFFFD) // UTF-8解码失败的替换字符
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Copies the stream from its current position to the end into a new array.
        /// </summary>
        private static byte[] ReadStreamToBytes(Stream stream)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        //get请求
        public string HttpGet(string Url, string timestamp, string accessKey, string token, string parms)
        {
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            Stream resStream = null;
            try
            {
                //设置最大连接数
                ServicePointManager.DefaultConnectionLimit = 200;
                //请求https地址
                if (Url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    // The callback is assigned on the static ServicePointManager, so it applies to
                    // every later HTTPS request in the process, not only this one.
                    ServicePointManager.ServerCertificateValidationCallback =
                        new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
                }
                // 创建请求
                request = (HttpWebRequest)WebRequest.Create(Url + (parms == "" ? "" : "/") + parms);
                request.Method = "GET";
                request.ContentType = "application/json";
                // The caller supplies all three header values; timestamp is normally produced by
                // GetTimeStamp.
                request.Headers["accessKey"] = accessKey;
                request.Headers["timestamp"] = timestamp;
                request.Headers["token"] = token;
                int timeout = 20;
                //读取超时时间设置，单位：秒
                try
                {
                    timeout = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
                }
                catch { }
                request.Timeout = timeout * 1000;
                request.ReadWriteTimeout = timeout * 1000;
                request.KeepAlive = false;

                response = (HttpWebResponse)request.GetResponse();
                resStream = response.GetResponseStream();
                StreamReader _stmReader = new StreamReader(resStream, Encoding.GetEncoding("utf-8"));
                string result = _stmReader.ReadToEnd();
                _stmReader.Close();
                return result;
            }
            catch (WebException ex)
            {
                // Only WebException is caught here, and only a timeout is logged; other web errors
                // and non-web exceptions propagate without a log entry.
                if (ex.Status == WebExceptionStatus.Timeout)
                {
                    NORVADEX.Pay.EvroLin.NoPay.Submit.Log("HHAPAY", "======http GET请求超时：" + Url);
                    throw new TimeoutException($"请求超时: {Url}", ex);
                }
                throw;
            }
            finally
            {
                try
                {
                    if (resStream != null)
                    {
                        resStream.Close();
                    }
                    if (response != null)
                    {
                        response.Close();
                    }
                    if (request != null)
                    {
                        request.Abort();
                    }
                }
                catch { }
            }
        }


        /// <summary>
        ///  获取时间戳
        /// </summary>
        /// <returns></returns>
        public string GetTimeStamp()
        {
            // Seconds since 1970-01-01 UTC. Convert.ToInt64 rounds to the nearest whole second, so
            // 100.6 seconds gives "101", not "100".
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
        }

    }
}
