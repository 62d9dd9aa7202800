/*
 * Wraps HttpWebRequest for GET, POST, PUT and DELETE calls and also offers a raw TCP
 * send-and-receive. Each HTTP call goes through three steps. CreateHttpRequest prefixes apiUrl and
 * applies the timeout, the JSON content type, the optional x-appKey header and the optional client
 * certificate. AddHttpRequestParams writes a body only when one is given, and CreateHttpResponse
 * reads the reply. Failures while getting the response come back as a JSON string instead of an
 * exception. Settings live in six properties, filled by the six-argument constructor or set after
 * the parameterless one.
 */
using System;
using System.Configuration;
using System.Linq;
using System.IO;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Net.Security;
using System.Net.Sockets;

namespace NORVADEX.Pay.EvroLin.Cashsell
{
    public class HttpTools
    {
        /// <summary>
        /// 证书存储名字
        /// </summary>
        public string certFilePath { get; set; }

        /// <summary>
        /// 证书密码
        /// </summary>
        public string certFilePwd { get; set; }

        /// <summary>
        /// API域名
        /// </summary>
        public string apiUrl { get; set; }

        /// <summary>
        /// API鉴权Key
        /// </summary>
        public string apiKey { get; set; }

        /// <summary>
        /// Socket服务器IP
        /// </summary>
        public string socketServerIP { get; set; }

        /// <summary>
        /// Socket服务器端口
        /// </summary>
        public int socketServerPort { get; set; }

        /// <summary>
        /// 初始化
        /// </summary>
        public HttpTools()
        {
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="certFilePath">证书存储名字</param>
        /// <param name="certFilePwd">证书密码</param>
        /// <param name="apiUrl">API域名</param>
        /// <param name="apiKey">API鉴权Key</param>
        /// <param name="socketServerIP">Socket服务器IP</param>
        /// <param name="socketServerPort">Socket服务器端口</param>
        public HttpTools(string certFilePath, string certFilePwd, string apiUrl, string apiKey, string socketServerIP, int socketServerPort)
        {
            this.certFilePath = certFilePath;
            this.certFilePwd = certFilePwd;
            this.apiUrl = apiUrl;
            this.apiKey = apiKey;
            this.socketServerIP = socketServerIP;
            this.socketServerPort = socketServerPort;
        }

        #region 创建Https通信：连接、发送、接收

        /// <summary>
        /// 创建Http请求及响应
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="isLoadCert">是否加载证书</param>
        /// <returns></returns>
        public string CreateHttpGet(string url, bool isLoadCert)
        {

            var request = CreateHttpRequest(url, "GET", isLoadCert);

            return CreateHttpResponse(request);

        }

        /// <summary>
        /// 创建HTTP请求及响应
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="sendMsg">请求报文</param>
        /// <param name="isLoadCert">是否加载证书</param>
        /// <returns></returns>
        public string CreateHttpPost(string url, string sendMsg, bool isLoadCert)
        {

            var request = CreateHttpRequest(url, "POST", isLoadCert);

            // A null or empty message skips the body entirely, so the request stream is never
            // opened.
            if (sendMsg != null && !"".Equals(sendMsg))
            {
                this.AddHttpRequestParams(request, sendMsg);
            }
            return CreateHttpResponse(request);
        }

        /// <summary>
        /// 创建HTTP请求及响应
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="sendMsg">请求报文</param>
        /// <param name="isLoadCert">是否加载证书</param>
        /// <returns></returns>
        public string CreateHttpPut(string url, string sendMsg, bool isLoadCert)
        {

            var request = CreateHttpRequest(url, "PUT", isLoadCert);

            // Same rule as POST: a null or empty message writes no body.
            if (sendMsg != null && !"".Equals(sendMsg))
            {
                this.AddHttpRequestParams(request, sendMsg);
            }

            return CreateHttpResponse(request);
        }

        /// <summary>
        /// 创建HTTP请求及响应
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="sendMsg">请求报文</param>
        /// <param name="isLoadCert">是否加载证书</param>
        /// <returns></returns>
        public string CreateHttpDelete(string url, string sendMsg, bool isLoadCert)
        {

            // DELETE may also carry a body, written the same way as for POST and PUT.
            var request = CreateHttpRequest(url, "DELETE", isLoadCert);

            if (sendMsg != null && !"".Equals(sendMsg))
            {
                this.AddHttpRequestParams(request, sendMsg);
            }

            return CreateHttpResponse(request);
        }

        /// <summary>
        /// 添加HTTP请求参数
        /// </summary>
        /// <param name="request">HTTP请求</param>
        /// <param name="sendData">请求报文</param>
        private void AddHttpRequestParams(HttpWebRequest request, string sendData)
        {

            byte[] bytes = Encoding.UTF8.GetBytes(sendData);
            // Content-Length is the UTF-8 byte count, not the string length, so "é" counts as 2;
            // it must be set before GetRequestStream is called.
            request.ContentLength = bytes.Length;
            Stream stream = null;
            using (stream = request.GetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
            }

            stream.Close();
        }

        /// <summary>
        /// 创建HTTP响应
        /// </summary>
        /// <param name="request">HTTP请求</param>
        /// <returns></returns>
        private string CreateHttpResponse(HttpWebRequest request)
        {
            string respJson;
            HttpWebResponse response = null;
            Stream stream = null;
            StreamReader reader = null;
            try
            {
                // GetResponse throws a WebException for error status codes as well as for network
                // failures and timeouts, so all of these end up in the catch below.
                using (response = (HttpWebResponse)request.GetResponse())
                {
                    stream = response.GetResponseStream();
                    reader = new StreamReader(stream, Encoding.UTF8);
                    StringBuilder respString = new StringBuilder();
                    // The whole body is read at once and decoded as UTF-8, whatever charset the
                    // server declares.
                    respString.Append(reader.ReadToEnd());
                    respJson = respString.ToString();
                }
            }
            catch (Exception e)
            {
                // The error reply uses rescode "0" and resmsg, and inserts the exception message
                // into the JSON text.
                respJson = "{\"rescode\":\"0\",\"resmsg\":\"通信失败。原因：" + e.Message + "\"}";
            }
            finally
            {
                if (response != null)
                {
                    reader.Close();
                    stream.Close();
                    response.Close();
                }
            }
            return respJson;
        }

        /// <summary>
        ///创建Http请求
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="method">方法类型</param>
        /// <param name="isLoadCert">是否加载证书</param>
        /// <returns></returns>
        private HttpWebRequest CreateHttpRequest(string url, string method, bool isLoadCert)
        {
            HttpWebRequest request = null;
            try
            {
                // url is appended to apiUrl, so a full address works when apiUrl is empty.
                request = (HttpWebRequest)WebRequest.Create(apiUrl + url);
                // Seconds; 20 unless the TimeOut app setting parses as an integer, because a
                // missing or invalid value makes int.Parse throw into the empty catch. TimeOut=30
                // gives 30000 ms.
                int timeout = 20;
                try
                {
                    timeout = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
                }
                catch
                {

                }
                request.Timeout = timeout * 1000;
                if (isLoadCert == true)
                {
                    // Loading the certificate also installs a server certificate callback through
                    // ServicePointManager. That callback is process-wide and applies to every
                    // later HTTPS request in the application domain, not just this one.
                    X509Certificate2 x509 = CreateX509Certificate2();
                    request.ClientCertificates.Add(x509);
                }
                // KeepAlive lets the connection be reused for later requests to the same host.
                request.KeepAlive = true;
                request.ContentType = "application/json";
                if (!string.IsNullOrEmpty(apiKey)) request.Headers.Add("x-appKey", this.apiKey);
                request.Method = method;
            }
            catch (Exception ex)
            {
                // Any failure while building the request, including a certificate that cannot be
                // loaded, yields null rather than an exception.
                request = null;
            }
            return request;
        }
        #endregion

        #region 创建Socket通信：连接、发送、接收

        /// <summary>
        /// 创建Socket通信
        /// </summary>
        /// <param name="sendMsg">报文信息</param>
        /// <returns></returns>
        public string CreateSocket(string sendMsg)
        {
            string respStr = null;
            // socketServerIP must be a literal IP address because IPAddress.Parse does not resolve
            // host names. It is parsed before the try, so a bad value throws to the caller.
            IPEndPoint ep = new IPEndPoint(IPAddress.Parse(socketServerIP), socketServerPort);
            byte[] bytes = new byte[104857600];
            int length = 0;
            Socket clientSocket = null;
            try
            {
                clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                clientSocket.Connect(ep);
                clientSocket.Send(Encoding.UTF8.GetBytes(sendMsg));
                // Reads until the server closes its side, which makes Receive return 0; each chunk
                // is decoded as UTF-8 and trimmed before being appended.
                while (true)
                {
                    bytes = new byte[104857600];
                    length = clientSocket.Receive(bytes, bytes.Length, SocketFlags.None);
                    if (length == 0)
                    {
                        break;
                    }
                    respStr += Encoding.UTF8.GetString(bytes, 0, length).Trim();
                }
                // Shutdown runs only after a clean end of stream; the finally block then closes
                // the socket.
                clientSocket.Shutdown(SocketShutdown.Both);
            }
            catch (SocketException ex)
            {
                // Only socket errors become a message string; other exceptions propagate after the
                // finally block runs.
                respStr = "无法创建Socket。" + ex.Message;
            }
            finally
            {
                clientSocket.Close();
            }

            return respStr;
        }

        /// <summary>
        /// 创建X509Certificate2
        /// </summary>
        /// <returns></returns>
        private X509Certificate2 CreateX509Certificate2()
        {
            X509Certificate2 x509 = null;
            // The certificate is fetched through Common.DataCache.GetCertificate with the file
            // path and password from the properties.
            try
            {
                // Demo为C#加载证书示例，MachineKeySet与PersistKeySet两个参数缺一不可，否则将会报证书过期、不受信任、无效等错误
                x509 = Common.DataCache.GetCertificate(certFilePath, certFilePwd, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);
               
                // 创建证书回调函数，如果返回false，请求会立刻终止，无法发起HTTP请求
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ServerCertificateValidationCallback);

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return x509;
        }

        /// <summary>
        /// 证书验证回调
        /// </summary>
        /// <param name="obj">请求对象</param>
        /// <param name="cer">证书</param>
        /// <param name="chain">链</param>
        /// <param name="error">错误</param>
        /// <returns></returns>
        public bool ServerCertificateValidationCallback(object obj, X509Certificate cer, X509Chain chain, SslPolicyErrors error)
        {
            // Accepts the server certificate only when the default chain and name checks reported
            // no errors, so standard validation stays in force.
            return error == SslPolicyErrors.None;
        }

        #endregion

    }
}
