/*
 * Helpers for the payment gateway. Init decrypts a per-machine XML config file into an
 * Entity.Config, PostMoths sends a JSON POST and returns the reply body as text, and the two hash
 * methods turn a string into uppercase hex digests for signing. Submit reads the config fields
 * url, version, AppId, Key and others to build endpoint addresses and sign its requests.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace NORVADEX.Pay.EvroLin.UnionPayOCPay.Model
{
    /// <summary>
    /// 银联一码付工具：配置读取、接口提交、摘要
    /// </summary>
    public class Tools
    {
        /// <summary>
        /// 读取配置；未配置终端号时用设备号
        /// </summary>
        public static Entity.Config Init(string recorgan, string device, string filename)
        {
            XElement xe = null;
            try
            {
                // The machine's MAC address is passed to the decryption. Any failure is logged
                // under the recorgan prefix and Init returns null, so Submit then holds a null
                // config.
                xe = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
            }
            catch (Exception ex)
            {
                NoPay.Submit.Log("UnionPayOCPay", recorgan + "配置读取失败：" + ex.Message);
                return null;
            }
            if (xe == null)
            {
                return null;
            }
            return new Entity.Config
            {
                isacronym = xe.Element("isacronym")?.Value.Trim(),
                mchntNoIn = xe.Element("mchntNoIn")?.Value.Trim(),
                url = xe.Element("url")?.Value.Trim().TrimEnd('/'),
                termNoIn = string.IsNullOrWhiteSpace(xe.Element("termNoIn")?.Value) ? device : xe.Element("termNoIn").Value.Trim(),
                AppId = xe.Element("AppId")?.Value.Trim(),
                Key = xe.Element("Key")?.Value.Trim(),
                version = xe.Element("version")?.Value.Trim(),
                Secretkey = xe.Element("Secretkey")?.Value.Trim(),
                userinfourl = xe.Element("userinfourl")?.Value.Trim(),
                publicKey = xe.Element("publicKey")?.Value.Trim(),
                ConfigType = xe.Element("ConfigType")?.Value.Trim()
            };
        }

        /// <summary>
        /// 提交JSON；有令牌时放在 Authorization 头。HTTP错误以WebException抛出
        /// </summary>
        public static string PostMoths(string url, string param, string token)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            // Defaults to 20 seconds. A missing or non-numeric TimeOut app setting is swallowed
            // and the default is kept. The setting is in seconds, so 30 gives a request timeout of
            // 30000 ms.
            int timeOut = 20;
            try
            {
                timeOut = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
            }
            catch
            { }
            request.Timeout = timeOut * 1000;
            request.Method = "POST";
            request.ContentType = "application/json;charset=UTF-8";
            if (!string.IsNullOrEmpty(token))
            {
                // The token goes in the gateway's own Authorization scheme. GetToken passes an
                // empty token, so its own request is sent without this header.
                request.Headers.Add("Authorization", "OPEN-ACCESS-TOKEN AccessToken=" + token);
            }
            byte[] payload = Encoding.UTF8.GetBytes(param);
            // ContentLength is the UTF-8 byte count rather than the character count, so Chinese
            // text in the body is counted correctly.
            request.ContentLength = payload.Length;
            using (Stream writer = request.GetRequestStream())
            {
                writer.Write(payload, 0, payload.Length);
            }
            // GetResponse throws WebException for non-success HTTP statuses. Inquire catches it
            // and reads the error body from it.
            using (StreamReader reader = new StreamReader(((HttpWebResponse)request.GetResponse()).GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// SHA1（十六进制）
        /// </summary>
        public static string EncryptToSHA1(string str)
        {
            using (System.Security.Cryptography.SHA1 sha1 = System.Security.Cryptography.SHA1.Create())
            {
                // Each byte becomes two uppercase hex digits, giving 40 characters. GetToken
                // lowercases the result before use.
                return string.Concat(sha1.ComputeHash(Encoding.UTF8.GetBytes(str)).Select(b => b.ToString("X2")));
            }
        }

        /// <summary>
        /// MD5（十六进制）
        /// </summary>
        public static string GetMD5(string str, string charset)
        {
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                // charset must be a name that Encoding.GetEncoding accepts. The result is 32
                // uppercase hex characters, which callers may upper-case again.
                return string.Concat(md5.ComputeHash(Encoding.GetEncoding(charset).GetBytes(str)).Select(b => b.ToString("X2")));
            }
        }
    }
}
