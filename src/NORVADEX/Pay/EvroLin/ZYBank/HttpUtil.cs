/*
 * Posts a SecureMessage as UTF-8 JSON and turns the JSON reply into T. The reply is parsed once as
 * a JObject. Only when it holds a string Content is that string checked against Sign with the
 * given RSA key and then deserialized; otherwise the whole reply becomes T. Network, parse and
 * signature errors are all thrown to the caller.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Utils;

namespace NORVADEX.Pay.EvroLin.ZYBank
{
    /// <summary>
    /// 提交安全消息。应答为JSON：带 Content 的信封时，有 Sign 则用平台公钥（SHA1withRSA，Base64）验证 Content，
    /// 再把 Content 反序列化为 T；否则整个应答即为 T
    /// </summary>
    public class HttpUtil
    {
        public static T Post<T>(string url, SecureMessage message, RSACryptoServiceProvider rsa)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            int timeout = 20;
            try
            {
                // TimeOut is in seconds. A missing or non-numeric value leaves 20, and "30" gives
                // a 30000 ms request timeout.
                timeout = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
            }
            catch
            {
            }
            request.Timeout = timeout * 1000;
            request.Method = "POST";
            request.ContentType = "application/json;charset=UTF-8";
            byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message));
            request.ContentLength = bytes.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
            }
            string body;
            using (StreamReader reader = new StreamReader(((HttpWebResponse)request.GetResponse()).GetResponseStream(), Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            JObject envelope = JObject.Parse(body);
            JToken content = envelope["Content"];
            // A Content that is missing or is not a JSON string, such as an object, means the
            // reply is read directly as T with no signature check.
            if (content == null || content.Type != JTokenType.String)
            {
                return envelope.ToObject<T>();
            }
            string sign = envelope["Sign"]?.ToString();
            if (!string.IsNullOrEmpty(sign) && !rsa.VerifyData(Encoding.UTF8.GetBytes(content.ToString()), CryptoConfig.MapNameToOID("SHA1"), Convert.FromBase64String(sign)))
            {
                throw new Exception("应答验签失败");
            }
            return JsonConvert.DeserializeObject<T>(content.ToString());
        }
    }
}
