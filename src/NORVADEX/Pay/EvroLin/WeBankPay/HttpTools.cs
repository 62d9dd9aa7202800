/*
 * Sends HTTP requests to a payment platform and exchanges messages with a TCP server. Each verb
 * method builds a request for apiUrl plus a relative path, with an optional client certificate,
 * the x-appKey header and a form content type. CreateHttpResponse writes any body and reads the
 * reply as UTF-8. It turns every failure into a JSON reply with rescode "0" and the exception
 * message. CreateSocket sends one message to socketServerIP:socketServerPort and collects text
 * until the server closes the connection.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace NORVADEX.Pay.EvroLin.WeBankPay
{
    public class HttpTools
    {
        /// <summary>
        /// 商户证书路径及密码
        /// </summary>
        public string certFilePath { get; set; }
        /// <summary>
        /// Loaded together with certFilePath into a client certificate only when a call passes
        /// isLoadCert.
        /// </summary>
        public string certFilePwd { get; set; }
        /// <summary>
        /// 平台API URL
        /// </summary>
        public string apiUrl { get; set; }
        /// <summary>
        /// 商户API KEY
        /// </summary>
        public string apiKey { get; set; }
        /// <summary>
        /// 静态二维码Socket推送公网Server地址及端口
        /// </summary>
        public string socketServerIP { get; set; }
        public int socketServerPort { get; set; }


        /// <summary>
        /// Leaves every property unset, so callers assign them before sending.
        /// </summary>
        public HttpTools()
        {
        }
        public HttpTools(string certFilePath, string certFilePwd, string apiUrl, string apiKey, string socketServerIP, int socketServerPort)
        {
            this.certFilePath = certFilePath;
            this.certFilePwd = certFilePwd;
            this.apiUrl = apiUrl;
            this.apiKey = apiKey;
            this.socketServerIP = socketServerIP;
            this.socketServerPort = socketServerPort;
        }

        /// <summary>
        /// GET passes no body, so nothing is written to the request stream.
        /// </summary>
        public string CreateHttpGet(string url, bool isLoadCert)
        {
            HttpWebRequest request = CreateHttpRequest(url, "GET", isLoadCert);
            return CreateHttpResponse(request);
        }

        /// <summary>
        /// An empty or null sendMsg sends no body at all.
        /// </summary>
        public string CreateHttpPost(string url, string sendMsg, bool isLoadCert)
        {
            HttpWebRequest request = CreateHttpRequest(url, "POST", isLoadCert);
            return CreateHttpResponse(request, sendMsg);
        }

        public string CreateHttpPut(string url, string sendMsg, bool isLoadCert)
        {
            HttpWebRequest request = CreateHttpRequest(url, "PUT", isLoadCert);
            return CreateHttpResponse(request, sendMsg);
        }

        public string CreateHttpDelete(string url, string sendMsg, bool isLoadCert)
        {
            HttpWebRequest request = CreateHttpRequest(url, "DELETE", isLoadCert);
            return CreateHttpResponse(request, sendMsg);
        }

        private void AddHttpRequestParams(HttpWebRequest request, string sendData)
        {
            byte[] data = Encoding.UTF8.GetBytes(sendData);
            // The length is the UTF-8 byte count, not the character count; e.g. one Chinese
            // character counts as 3 bytes.
            request.ContentLength = data.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
        }

        /// <summary>
        /// A null request from CreateHttpRequest also ends here: the null reference throws, and the
        /// caller gets a rescode "0" reply.
        /// </summary>
        private string CreateHttpResponse(HttpWebRequest request, string sendData = null)
        {
            string result;
            HttpWebResponse response = null;
            Stream stream = null;
            StreamReader reader = null;
            try
            {
                // 请求正文也在这里写出：写正文时连不上同样答 rescode "0"
                if (!string.IsNullOrEmpty(sendData))
                {
                    AddHttpRequestParams(request, sendData);
                }
                // HttpWebRequest throws WebException for error status codes, so a 4xx or 5xx reply
                // comes back as the rescode "0" message, not the server's body.
                response = (HttpWebResponse)request.GetResponse();
                stream = response.GetResponseStream();
                reader = new StreamReader(stream, Encoding.UTF8);
                StringBuilder builder = new StringBuilder();
                builder.Append(reader.ReadToEnd());
                result = builder.ToString();
            }
            catch (Exception ex)
            {
                result = "{\"rescode\":\"0\",\"resmsg\":\"通信失败。原因：" + ex.Message + "\"}";
            }
            finally
            {
                // Closes reader, stream and response in that order, skipping any that were never
                // opened.
                if (reader != null) reader.Close();
                if (stream != null) stream.Close();
                if (response != null) response.Close();
            }
            return result;
        }

        private HttpWebRequest CreateHttpRequest(string url, string method, bool isLoadCert)
        {
            HttpWebRequest request = null;
            try
            {
                // Plain concatenation, so url must start with the separator or apiUrl must end
                // with one.
                request = (HttpWebRequest)WebRequest.Create(apiUrl + url);
                int timeout = 20;
                try
                {
                    // TimeOut is in seconds, e.g. "30" gives 30000 ms. A missing or non-numeric
                    // value throws here and leaves the default of 20.
                    timeout = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
                }
                catch
                {
                }
                request.Timeout = timeout * 1000;
                if (isLoadCert)
                {
                    // The certificate file is read again on every call that asks for it.
                    X509Certificate2 cert = CreateX509Certificate2();
                    request.ClientCertificates.Add(cert);
                }
                request.KeepAlive = true;
                request.ContentType = "application/x-www-form-urlencoded";
                if (!string.IsNullOrEmpty(apiKey))
                {
                    request.Headers.Add("x-appKey", apiKey);
                }
                request.Method = method;
            }
            catch (Exception)
            {
                // Any setup failure returns null, which CreateHttpResponse turns into a rescode
                // "0" reply.
                request = null;
            }
            return request;
        }

        public string CreateSocket(string sendMsg)
        {
            string result = null;
            // IPAddress.Parse needs a literal address and runs before the try. Only
            // SocketException is turned into a message, so a FormatException here reaches the
            // caller.
            IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse(socketServerIP), socketServerPort);
            // Allocates 104857600 bytes on every call.
            byte[] buffer = new byte[104857600];
            // One decoder is kept across reads, so a multi-byte character split between two
            // Receive calls is decoded once complete.
            Decoder decoder = Encoding.UTF8.GetDecoder();
            int length = 0;
            Socket socket = null;
            try
            {
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                socket.Connect(endPoint);
                socket.Send(Encoding.UTF8.GetBytes(sendMsg));
                while (true)
                {
                    // Receive returns 0 only when the peer closes, so the loop reads until the
                    // server ends the connection.
                    length = socket.Receive(buffer, buffer.Length, SocketFlags.None);
                    if (length <= 0)
                    {
                        break;
                    }
                    char[] chars = new char[decoder.GetCharCount(buffer, 0, length)];
                    decoder.GetChars(buffer, 0, length, chars, 0);
                    // Each chunk is trimmed before appending, so spaces at chunk edges are
                    // dropped.
                    result += new string(chars).Trim();
                }
                socket.Shutdown(SocketShutdown.Both);
            }
            catch (SocketException ex)
            {
                result = "无法创建Socket。" + ex.Message;
            }
            finally
            {
                if (socket != null) socket.Close();
            }
            return result;
        }

        private X509Certificate2 CreateX509Certificate2()
        {
            X509Certificate2 cert = new X509Certificate2(certFilePath, certFilePwd);
            // This callback is set on ServicePointManager, so it applies to every later HTTPS
            // request in the application domain, not only this one.
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ServerCertificateValidationCallback);
            return cert;
        }

        public bool ServerCertificateValidationCallback(object obj, X509Certificate cer, X509Chain chain, SslPolicyErrors error)
        {
            // Accepts a server certificate only when it has no SSL policy errors.
            return error == SslPolicyErrors.None;
        }

    }
}
