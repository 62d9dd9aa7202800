/*
 * Computes request signatures and sends JSON POST requests for a payment gateway API. Sign joins a
 * JObject's non-empty values in ordinal key order, appends the key and returns an uppercase
 * SHA-256 hex digest, with GetSignRaw doing the recursive joining. Post sends the body exactly as
 * given, without signing it. It then parses the reply into a JObject, including error replies that
 * carry content. Sign ignores any existing sign field, so a body that already holds its signature
 * still signs the same way.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace NORVADEX.Pay.EvroLin.BGYTH
{
    /// <summary>
    /// 银台API客户端 - 负责签名和HTTP通信
    /// </summary>
    public class BGYTHClient
    {
        /// <summary>
        /// 根据请求JSON和signKey计算签名
        /// 签名规则：将所有非空请求参数的值按参数名字典升序排序拼接 + signKey，SHA-256生成
        /// </summary>
        public static string Sign(JObject json, string signKey)
        {
            StringBuilder sb = new StringBuilder();

            // 递归构建签名原串
            GetSignRaw(json, sb);
            // The key goes after all values, so for {"b":"2","a":"1"} and key K the hashed text is
            // "12K".
            sb.Append(signKey);

            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(sb.ToString()));
                // BitConverter gives dash-separated pairs such as "AB-CD", so removing the dashes
                // leaves 64 hex characters for the 32-byte hash.
                return BitConverter.ToString(hash).Replace("-", "").ToUpper();
            }
        }

        private static void GetSignRaw(JObject json, StringBuilder sb)
        {
            // Ordinal order compares character codes regardless of culture, so "Z" sorts before
            // "a"; only values are appended, never key names.
            var keys = json.Properties().Select(p => p.Name)
                .OrderBy(k => k, StringComparer.Ordinal);

            foreach (var key in keys)
            {
                // Skipped at every nesting level, because nested objects recurse through this same
                // check.
                if (key == "sign")
                {
                    continue;
                }

                var value = json[key];
                if (value == null)
                {
                    continue;
                }

                if (value.Type == JTokenType.Object)
                {
                    // A nested object's values are inserted in place, in its own sorted key order,
                    // with no separator.
                    GetSignRaw((JObject)value, sb);
                }
                else if (value.Type == JTokenType.Array)
                {
                    var array = (JArray)value;
                    // Only object elements contribute; string, number and other scalar items add
                    // nothing.
                    foreach (var item in array)
                    {
                        if (item.Type == JTokenType.Object)
                        {
                            GetSignRaw((JObject)item, sb);
                        }
                    }
                    continue;
                }
                else
                {
                    string strVal = value.ToString();
                    // Empty strings and JSON nulls, whose text is empty, are dropped, so an empty
                    // field and an absent field give the same signature.
                    if (!string.IsNullOrEmpty(strVal))
                    {
                        sb.Append(strVal);
                    }
                    continue;
                }
            }
        }

        /// <summary>
        /// 发送HTTP POST请求
        /// </summary>
        public static JObject Post(string url, JObject body, string signKey)
        {
            // 如果是HTTPS，设置TLS协议
            if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                // ServicePointManager settings are static and apply to every later connection in
                // the process, not just this request.
                ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            }

            var data = body.ToString(Formatting.None);
            var bytes = Encoding.UTF8.GetBytes(data);

            var webRequest = (HttpWebRequest)WebRequest.Create(url);

            int timeoutSeconds = 20;
            // Falls back to 20 seconds when the TimeOut setting is missing or not an integer; "30"
            // gives 30000 ms for both timeouts.
            try
            {
                timeoutSeconds = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
            }
            catch
            {
            }
            webRequest.Timeout = timeoutSeconds * 1000;
            webRequest.ReadWriteTimeout = webRequest.Timeout;
            webRequest.Proxy = null;
            webRequest.KeepAlive = true;
            webRequest.ContentType = "application/json";
            webRequest.Method = "POST";
            webRequest.Headers.Add("signKey", signKey);

            using (var reqStream = webRequest.GetRequestStream())
            {
                reqStream.Write(bytes, 0, bytes.Length);
                reqStream.Flush();
            }

            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)webRequest.GetResponse();
            }
            catch (WebException ex)
            {
                // 非200响应若带有报文内容，仍读取该报文
                response = (HttpWebResponse)ex.Response;
                // ContentLength is -1 when the server sends no length header, so such error
                // replies are rethrown along with empty ones.
                if (response == null || response.ContentLength <=0)
                {
                    throw;
                }
            }

            using (var respStream = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                var respStr = respStream.ReadToEnd();
                // Throws if the reply text is not a JSON object.
                return JObject.Parse(respStr);
            }
        }

        private static bool CheckValidationResult(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate,
            System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            return errors == System.Net.Security.SslPolicyErrors.None;
        }
    }
}
