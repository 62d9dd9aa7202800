/*
 * Loads the channel configuration from an encrypted XML file. It also provides hashing and HMAC
 * helpers that return hex or Base64 text, posts JSON over HTTP, and writes result fields into the
 * WU_ROOT reply envelope. Init returns null instead of throwing when decryption fails or a
 * required element is blank, so callers must check its result. For https URLs, PostMoths sets the
 * process-wide ServicePointManager certificate callback to CheckValidationResult, which then
 * applies to every later HTTPS request in the process. Hex output differs by helper: byteToHexStr
 * and the hashes built on it write uppercase, while ToHexString writes lowercase.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Text;
using System.Xml.Linq;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Runtime.CompilerServices;





namespace NORVADEX.Pay.EvroLin.ChinaUmsv2
{
    using static NORVADEX.Pay.EvroLin.ChinaUmsv2.Entity;
    public class Tools
    {
        /// <summary>
        /// 证书校验
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="certificate"></param>
        /// <param name="chain"></param>
        /// <param name="errors"></param>
        /// <returns></returns>
        public static bool CheckValidationResult(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors errors)
        {
            // Accepts a server certificate only when the TLS handshake reported no policy errors,
            // such as a name mismatch or an untrusted chain.
            return errors == SslPolicyErrors.None;
        }
        /// <summary>
        /// 解密配置文件
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static Config Init(string filename)
        {
            XElement element = null;
            try
            {
                // The MAC address result is passed as the second argument of the decryption, and
                // any exception here turns into a null Config.
                element = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
            }
            catch (Exception ex)
            {
                return null;
            }
            if (element.Element("AppId") == null || string.IsNullOrEmpty(element.Element("AppId").Value.Trim()) ||
                element.Element("Key") == null || string.IsNullOrEmpty(element.Element("Key").Value.Trim()) ||
                element.Element("payMode") == null || string.IsNullOrEmpty(element.Element("payMode").Value.Trim()) ||
                element.Element("url") == null || string.IsNullOrEmpty(element.Element("url").Value.Trim()))
            {
                // AppId, Key, payMode and url are required. Each must exist and be non-blank after
                // trimming, or Init returns null.
                return null;
            }
            if (element.Element("AppId") == null || string.IsNullOrEmpty(element.Element("AppId").Value.Trim()) ||
                element.Element("Key") == null || string.IsNullOrEmpty(element.Element("Key").Value.Trim()) ||
                element.Element("payMode") == null || string.IsNullOrEmpty(element.Element("payMode").Value.Trim()) ||
                element.Element("url") == null || string.IsNullOrEmpty(element.Element("url").Value.Trim()))
                return null;
            // The stored values are the raw element text, not trimmed as in the check above.
            // Absent optional elements get the defaults written here, so no veriosn element gives
            // "v2" and no IsPy element gives "1".
            Config config = new Config()
            {
                AppId = element.Element("AppId").Value,
                Key = element.Element("Key").Value,
                terminalCode = element.Element("terminalCode") == null ? "" : element.Element("terminalCode").Value,
                payMode = element.Element("payMode").Value,
                url = element.Element("url").Value,
                ChimsGds = element.Element("ChimsGds") == null ? "" : element.Element("ChimsGds").Value,
                Isup = element.Element("Isup") == null ? "" : element.Element("Isup").Value,
                type = element.Element("type") == null ? "0" : element.Element("type").Value,
                codetype = element.Element("codetype") == null ? "0" : element.Element("codetype").Value,
                IsPy = element.Element("IsPy") == null ? "1" : element.Element("IsPy").Value,
                veriosn = element.Element("veriosn") == null ? "v2" : element.Element("veriosn").Value,
                fjzty = element.Element("fjzty") == null ? "false" : element.Element("fjzty").Value,
                detailtyp = element.Element("detailtyp") == null ? "0" : element.Element("detailtyp").Value,

            };
            // merchild is a JSON array of mer. An absent or blank element gives an empty list, but
            // malformed JSON throws out of Init because this call is outside the try.
            if (element.Element("merchild") != null && !string.IsNullOrEmpty(element.Element("merchild").Value.Trim()))
            {
                config.mers = JsonConvert.DeserializeObject<List<mer>>(element.Element("merchild").Value);
            }
            else {
                config.mers = new List<mer>();
            }
            // UnionPayChildMer follows the same rules as merchild: an empty list when absent or
            // blank, and an exception on malformed JSON.
            if (element.Element("UnionPayChildMer") != null && !string.IsNullOrEmpty(element.Element("UnionPayChildMer").Value.Trim()))
            {
                config.UMers = JsonConvert.DeserializeObject<List<UnionPayChildMer>>(element.Element("UnionPayChildMer").Value);
            }
            else
            {
                config.UMers= new List<UnionPayChildMer>();
            }
            // Unlike the two lists above, PayMent is not given an empty list when absent, so it
            // keeps whatever value Config initializes it to.
            if (element.Element("PayMent") != null && !string.IsNullOrWhiteSpace(element.Element("PayMent").Value.Trim()))
            {
                config.PayMent = JsonConvert.DeserializeObject<List<PayMent>>(element.Element("PayMent").Value);
            }
            return config;
        }

        public static string CreateToken(string message, string secret)
        {
            // A null secret is treated as an empty key. message must not be null, since GetBytes
            // throws on null.
            secret = secret ?? "";
            var encoding = new System.Text.UTF8Encoding();
            byte[] keyByte = encoding.GetBytes(secret);
            byte[] messageBytes = encoding.GetBytes(message);
            using (var hmacsha256 = new System.Security.Cryptography.HMACSHA256(keyByte))
            {
                byte[] hashmessage = hmacsha256.ComputeHash(messageBytes);
                // Returns the Base64 form of the 32-byte HMAC-SHA256, which is always 44
                // characters ending in a single "=".
                return Convert.ToBase64String(hashmessage);
            }

        }

        public static string SHA256Encrypt(string strIN)
        {
            SHA256 sha256 = new SHA256Managed();
            byte[] bytResult = sha256.ComputeHash(Encoding.UTF8.GetBytes(strIN));
            sha256.Clear();
            // Hashes the UTF-8 bytes and returns 64 uppercase hex characters through byteToHexStr.
            return byteToHexStr(bytResult);
        }
        /// <summary>
        /// 字节数组转16进制字符串
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string byteToHexStr(byte[] bytes)
        {
            string returnStr = "";
            if (bytes != null)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    // X2 writes two uppercase digits per byte, so {0x0A, 0xFF} gives "0AFF". A
                    // null array returns an empty string.
                    returnStr += bytes[i].ToString("X2");
                }
            }
            return returnStr;
        }

        /// <summary>  
        /// 域验证  
        /// </summary>  
        /// <param name="uri">域路径</param>  
        /// <param name="username">用户名</param>  
        /// <param name="password">密码</param>  
        /// <returns></returns>  
        private static CredentialCache GetCredentialCache(string uri, string username, string password)
        {
            string credent = string.Format("{0}:{1}", username, password);
            // Registers Basic credentials for exactly this URI. uri must be absolute, or new Uri
            // throws.
            CredentialCache credentialCache = new CredentialCache
            {
                {
                    new Uri(uri), "Basic", new NetworkCredential(username, password)
                }
            };
            return credentialCache;
        }
        /// <summary>  
        /// 授权验证  
        /// </summary>  
        /// <param name="username">用户名</param>  
        /// <param name="password">密码</param>  
        /// <returns></returns>  
        private static string GetAuthorization(string username, string password)
        {
            string temp = string.Format("{0}:{1}", username, password);
            // Encodes the ASCII bytes of "username:password", so "u" and "p" give "Basic dTpw".
            // Characters outside ASCII become "?" before encoding.
            return "Basic " + Convert.ToBase64String(new ASCIIEncoding().GetBytes(temp));
        }
        /// <summary>
        /// SHA-1 加密
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string EncryptToSHA1(string str)
        {
            SHA1CryptoServiceProvider cryptoTransformSHA1 = new SHA1CryptoServiceProvider();
            var bytes_in = Encoding.UTF8.GetBytes(str);
            var bytes_out = cryptoTransformSHA1.ComputeHash(bytes_in);
            cryptoTransformSHA1.Clear();
            cryptoTransformSHA1.Dispose();
            // Returns 40 uppercase hex characters of the SHA-1 digest of the UTF-8 bytes.
            return byteToHexStr(bytes_out);
        }
     
        /// <summary>
        /// The first parameter is the message and the second is the key. HmacSHA256(m, k) therefore
        /// equals CreateToken(m, k), except that a null key throws here instead of becoming empty.
        /// </summary>
        public static string HmacSHA256(string secret, string signKey)
        {
            string signRet = string.Empty;
            using (HMACSHA256 mac =
                new HMACSHA256(Encoding.UTF8.GetBytes(signKey)))
            {
                byte[] hash = mac.ComputeHash(Encoding.UTF8.GetBytes(secret));
                signRet = Convert.ToBase64String(hash);
            }
            return signRet;
        }

        public static string ToHexString(byte[] bytes)
        {
            string hexString = string.Empty;
            if (bytes != null)
            {
                StringBuilder strB = new StringBuilder();

                foreach (byte b in bytes)
                {
                    // x2 writes lowercase digits, so {0x0A, 0xFF} gives "0aff", unlike the
                    // uppercase output of byteToHexStr.
                    strB.AppendFormat("{0:x2}", b);
                }
                hexString = strB.ToString();
            }
            return hexString;
        }

        /// <summary>
        /// 访问请求
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="paramStr">参数</param>
        /// <param name="encoding">编码</param>
        /// <param name="username">认证用户名</param>
        /// <param name="password">认证密码</param>
        /// <returns></returns>
        public static string Request_WebClient(string uri, string paramStr, Encoding encoding, string username, string password)
        {
            if (encoding == null)
            {
                // A null encoding falls back to UTF-8 for both the request body and the decoding
                // of the reply.
                encoding = Encoding.UTF8;
            }
            string responseResult = string.Empty;
            WebClient wc = new WebClient();
            wc.Headers.Add("Content-Type", "application/json;charset=UTF-8");
            byte[] data = encoding.GetBytes(paramStr);
            //是否认证  
            if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
            {
                // Credentials are set only when both username and password are non-empty. The
                // Authorization header is added as well, so Basic auth goes out with the first
                // request rather than after a challenge.
                wc.Credentials = GetCredentialCache(uri, username, password);
                wc.Headers.Add("Authorization", GetAuthorization(username, password));
            }

            // UploadData blocks until the whole reply is read, and throws WebException on a failed
            // request or an error status.
            byte[] result = wc.UploadData(uri, "POST", data);
            return encoding.GetString(result);
        }
        /// <summary>
        /// Post数据接口
        /// </summary>
        /// <param name="url">接口地址</param>
        /// <param name="param">Json参数</param>
        /// <param name="token"></param>
        /// <returns></returns>
        public static string PostMoths(string url, string param, string token)
        {
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            request.Method = "POST";
            request.ContentType = "application/json;charset=UTF-8";
            if (!string.IsNullOrEmpty(token))
            {
                // The token is sent as the entire Authorization value with no scheme prefix added;
                // a null or empty token sends no header.
                request.Headers.Add("Authorization", token ?? "");
            }
            if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                // This assignment is process-wide and replaces any callback set elsewhere.
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
            }
            byte[] payload = System.Text.Encoding.UTF8.GetBytes(param);
            // ContentLength is the UTF-8 byte count, not the character count, and it has to be set
            // before GetRequestStream is called.
            request.ContentLength = payload.Length;

            Stream writer = request.GetRequestStream();
            writer.Write(payload, 0, payload.Length);
            writer.Close();
            writer.Dispose();
            // GetResponse throws WebException for error statuses, so only successful replies reach
            // the reader.
            Stream s = request.GetResponse().GetResponseStream();
            string line = "";
            string result = "";
            using (StreamReader reader = new StreamReader(s, System.Text.Encoding.UTF8))
            {
                while ((line = reader.ReadLine()) != null)
                {
                    // Lines are joined with no separator, so line breaks in the reply body are
                    // dropped: a reply made of the two lines "A" and "B" returns "AB".
                    result += line;
                }
            }
            return result;
        }
        /// <summary>
        /// 返回结果
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public static string BuildResult(Entity.ResultInfo result)
        {
            StringBuilder xmlBuild = new StringBuilder();
            xmlBuild.Append("<WU_ROOT>");
            xmlBuild.Append("<HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"></HEAD>");
            xmlBuild.Append("<BODY>");
            xmlBuild.Append("<RETURN_DATA>");
            // Each value is escaped with SecurityElement.Escape, so "a<b" becomes "a&lt;b". A null
            // or empty value gives an empty element, and all eight elements are always written in
            // this order.
            xmlBuild.Append(string.Format("<company>{0}</company>", string.IsNullOrEmpty(result.company) ? string.Empty : System.Security.SecurityElement.Escape(result.company)));
            xmlBuild.Append(string.Format("<payment>{0}</payment>", string.IsNullOrEmpty(result.payment) ? string.Empty : System.Security.SecurityElement.Escape(result.payment)));
            xmlBuild.Append(string.Format("<pay_nd>{0}</pay_nd>", string.IsNullOrEmpty(result.pay_nd) ? string.Empty : System.Security.SecurityElement.Escape(result.pay_nd)));
            xmlBuild.Append(string.Format("<return_code>{0}</return_code>", string.IsNullOrEmpty(result.return_code) ? string.Empty : System.Security.SecurityElement.Escape(result.return_code)));
            xmlBuild.Append(string.Format("<return_msg>{0}</return_msg>", string.IsNullOrEmpty(result.return_msg) ? string.Empty : System.Security.SecurityElement.Escape(result.return_msg)));
            xmlBuild.Append(string.Format("<pay_detail>{0}</pay_detail>", string.IsNullOrEmpty(result.pay_detail) ? string.Empty : System.Security.SecurityElement.Escape(result.pay_detail)));
            xmlBuild.Append(string.Format("<pay_goods_detail>{0}</pay_goods_detail>", string.IsNullOrEmpty(result.pay_goods_detail) ? string.Empty : System.Security.SecurityElement.Escape(result.pay_goods_detail)));
            xmlBuild.Append(string.Format("<order_id>{0}</order_id>", string.IsNullOrEmpty(result.order_id) ? string.Empty : System.Security.SecurityElement.Escape(result.order_id)));


            xmlBuild.Append("</RETURN_DATA>");
            xmlBuild.Append("</BODY>");
            xmlBuild.Append("</WU_ROOT>");
            return xmlBuild.ToString();
        }

    }
}
