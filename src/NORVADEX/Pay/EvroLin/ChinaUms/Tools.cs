/*
 * Loads an encrypted API configuration and provides helpers for talking to the payment service:
 * HMAC-SHA256, SHA-256 and SHA-1 hashing, two JSON POST paths, and an XML builder for results.
 * Init produces the Entity.Config whose url, AppId and Key callers then feed into these helpers.
 * One POST path uses WebClient with optional Basic authentication and the other uses
 * HttpWebRequest with an access-token header. All methods are static and share no state, so they
 * can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using NORVADEX.Pay.EvroLin.ChinaUmsv2;

namespace NORVADEX.Pay.EvroLin.ChinaUms
{
    public  class Tools
    {

        #region 初始化Api配置文件
        /// <summary>
        /// 初始化Api配置文件
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static Entity.Config Init(string filename)
        {
            XElement xe = null;
            try
            {
               // The machine's MAC address is passed as the decryption key. Any exception from
               // reading or decrypting is swallowed and reported as a null result.
               xe = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
            }
            catch (Exception)
            {
                return null;
            }

            // These four elements are required. A missing element, or one that is empty or
            // whitespace-only after trimming, makes Init return null. Values that pass are stored
            // untrimmed.
            if (xe.Element("AppId") == null || String.IsNullOrEmpty(xe.Element("AppId").Value.Trim()) ||
            xe.Element("Key") == null || String.IsNullOrEmpty(xe.Element("Key").Value.Trim()) ||
            xe.Element("payMode") == null || String.IsNullOrEmpty(xe.Element("payMode").Value.Trim()) ||
            xe.Element("url") == null || String.IsNullOrEmpty(xe.Element("url").Value.Trim()))
            {
                return null;
            }
            
            // Optional elements fall back to defaults. ChimsGds, Isup, longitude, latitude and IP
            // default to an empty string, type, codetype, IsPy and detailtyp default to "0", and
            // version defaults to "v2".
            Entity.Config payconfig = new Entity.Config
            {
                AppId = xe.Element("AppId").Value,
                Key = xe.Element("Key").Value,
                merchantCode = xe.Element("merchantCode").Value,
                terminalCode = xe.Element("terminalCode").Value,
                payMode = xe.Element("payMode").Value,
                url = xe.Element("url").Value,

                ChimsGds = xe.Element("ChimsGds") == null ? "" : xe.Element("ChimsGds").Value,
                Isup = xe.Element("Isup") == null ? "" : xe.Element("Isup").Value,

                type = xe.Element("type") == null ? "0" : xe.Element("type").Value,
                codetype = xe.Element("codetype") == null ? "0" : xe.Element("codetype").Value,
                IsPy = xe.Element("IsPy") == null ? "0" : xe.Element("IsPy").Value,
                version = xe.Element("version") == null ? "v2" : xe.Element("version").Value,
                /*****大连银商新增字段******start*******/
                detailtyp = xe.Element("detailtyp") == null ? "0" : xe.Element("detailtyp").Value,
                longitude = xe.Element("longitude") == null ? "" : xe.Element("longitude").Value,
                latitude = xe.Element("latitude") == null ? "" : xe.Element("latitude").Value,
                IP = xe.Element("IP") == null ? "" : xe.Element("IP").Value,
                /*****大连银商新增字段******end*********/
            };
            // merchild holds a JSON array of sub-merchants. When it is absent or blank, an empty
            // list is stored instead of null, so callers can enumerate mers and UMers without
            // checking.
            if (xe.Element("merchild") != null && !string.IsNullOrEmpty(xe.Element("merchild").Value.Trim()))
            {
                payconfig.mers = Newtonsoft.Json.JsonConvert.DeserializeObject<List<mer>>(xe.Element("merchild").Value);
            }
            else
            {
                payconfig.mers = new List<mer>();
            }

            if (xe.Element("UnionPayChildMer") != null && !string.IsNullOrEmpty(xe.Element("UnionPayChildMer").Value.Trim()))
            {
                payconfig.UMers = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Entity.UnionPayChildMer>>(xe.Element("UnionPayChildMer").Value);
            }
            else
            {
                payconfig.UMers = new List<Entity.UnionPayChildMer>();
            }
             
            // Unlike the two lists above, PayMent is only assigned when present. Otherwise it
            // keeps whatever default the Config type gives it.
            if (xe.Element("PayMent") != null && !String.IsNullOrWhiteSpace(xe.Element("PayMent").Value.Trim()))
            {
                payconfig.PayMent = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Entity.PayMent>>(xe.Element("PayMent").Value);
            }
            return payconfig;
        }
        #endregion

       
         
        #region  生成token
        public static string CreateToken(string message, string secret)
        {
            // A null secret is treated as an empty HMAC key rather than throwing.
            secret = secret ?? "";
            var encoding = new System.Text.UTF8Encoding();
            byte[] keyByte = encoding.GetBytes(secret);
            byte[] messageBytes = encoding.GetBytes(message);
            using (var hmacsha256 = new HMACSHA256(keyByte))
            {
                byte[] hashmessage = hmacsha256.ComputeHash(messageBytes);
                // HMAC-SHA256 yields 32 bytes, so the Base64 token is always 44 characters.
                return Convert.ToBase64String(hashmessage);
            }
        }
        #endregion

        #region  先sha256，后转16进制
        public static string SHA256Encrypt(String strIN)
        {
            SHA256 sha256 = new SHA256Managed();
            Byte[] pwdByte = sha256.ComputeHash(Encoding.UTF8.GetBytes(strIN));
            sha256.Clear();
            // 32 hash bytes become 64 uppercase hex characters.
            return byteToHexStr(pwdByte);
        }

        public static string byteToHexStr(byte[] bytes)
        {
            String returnStr = "";
            if (bytes != null)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    // Each byte becomes two uppercase hex digits, so {0x0A, 0xFF} gives "0AFF". A
                    // null array gives an empty string.
                    returnStr += bytes[i].ToString("X2");
                }
            }
            return returnStr;
        }


        #endregion

        #region WebClient身份认证
        private static CredentialCache GetCredentialCache(string uri, string username, string password)
        {
            string sPolicy = string.Format("{0}:{1}", username, password);
            CredentialCache newCredentials = new CredentialCache();
            // Registers the pair for the Basic scheme on this exact URI only.
            newCredentials.Add(new Uri(uri), "Basic", new NetworkCredential(username, password));
            return newCredentials;
        }
        private static string GetAuthorization(string username, string password)
        {
            string sPolicy = string.Format("{0}:{1}", username, password);
            // Produces the preemptive header value: user "a" with password "b" encodes "a:b" to
            // "YTpi", giving "Basic YTpi".
            return "Basic " + Convert.ToBase64String(new ASCIIEncoding().GetBytes(sPolicy));
        }
        #endregion

        #region 生成jobject token
        //生成jobject token
        public static string EncryptToSHA1(string str)
        {
            var sha1 = new SHA1CryptoServiceProvider();
            var bytes = Encoding.UTF8.GetBytes(str);
            var computedBytes = sha1.ComputeHash(bytes);
            sha1.Clear();
            sha1.Dispose();
            // SHA-1 yields 20 bytes, so the result is 40 uppercase hex characters.
            return byteToHexStr(computedBytes);
        }
        #endregion

        #region 使用WebClient请求
        /// <summary>
        /// 使用WebClient方式请求
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="paramStr"></param>
        /// <param name="encoding"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static string Request_WebClient(string uri, string paramStr, Encoding encoding, string username, string password)
        {
            // The chosen encoding is used both to encode the body and to decode the response. The
            // Content-Type header still declares UTF-8 regardless.
            if (encoding == null) { encoding = Encoding.UTF8; }
            string strResult = string.Empty;
            WebClient wc = new WebClient();
            wc.Headers.Add("Content-Type", "application/json;charset=UTF-8");
            byte[] data = encoding.GetBytes(paramStr);
            // Authentication is added only when both username and password are non-empty.
            // Otherwise the request goes out anonymously.
            if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
            {
                wc.Credentials = GetCredentialCache(uri, username, password);
                // Setting the header explicitly sends credentials on the first request instead of
                // waiting for a 401 challenge handled through the credential cache.
                wc.Headers.Add("Authorization", GetAuthorization(username, password));
            }
            // WebClient throws WebException for non-success HTTP statuses, so error bodies are not
            // returned as strings.
            byte[] response = wc.UploadData(uri, "POST", data);
            return encoding.GetString(response);
        }
        #endregion

        #region 使用HttpWebRequest请求
        public static string PostMoths(string url, string param,string token)
        {
            System.Net.HttpWebRequest req = System.Net.WebRequest.Create(url) as System.Net.HttpWebRequest;
            req.Method = "POST";
            req.ContentType = "application/json;charset=UTF-8";
            if (!string.IsNullOrEmpty(token))
            {
                req.Headers.Add("Authorization", "OPEN-ACCESS-TOKEN AccessToken=" + token);
            }
            // The timeout is read in seconds from the "TimeOut" app setting. If the setting is
            // missing or not an integer, parsing throws, the exception is swallowed, and the
            // default of 10 seconds applies. For example, "30" becomes 30000 ms.
            int i = 10;
            try
            {
                i = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
            }
            catch { }

            req.Timeout = i * 1000;


            var reqBytes = System.Text.Encoding.UTF8.GetBytes(param);
            // ContentLength must be set before the request stream is opened. It counts UTF-8
            // bytes, not characters.
            req.ContentLength = reqBytes.Length;
            var reqStream = req.GetRequestStream();
            reqStream.Write(reqBytes, 0, reqBytes.Length);
            reqStream.Close();
            reqStream.Dispose();

            var rsp = (HttpWebResponse)req.GetResponse();
            var stream = rsp.GetResponseStream();

            string result = "";
            string temp = "";
            using (System.IO.StreamReader sr = new StreamReader(stream, System.Text.Encoding.UTF8))
            {
                // Lines are concatenated without their line breaks, so a multi-line JSON body
                // comes back on a single line.
                while ((temp = sr.ReadLine()) != null)
                {
                    result += temp;
                }
            }
            return result;
        }
        #endregion

        #region 通联二维码返回结果
        /// <summary>
        /// Produces a WU_ROOT/BODY/RETURN_DATA envelope with six fixed child elements, always in
        /// the same order.
        /// </summary>
        public static String BuildResult(ChinaUms.Entity.ResultInfo result)
        {
            StringBuilder sb = new StringBuilder();
            //XML头部
            sb.Append("<WU_ROOT>");

            //加入http结果头
            sb.Append("<HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"></HEAD>");

            //加入报文体
            sb.Append("<BODY>");

            //加入响应参数
            sb.Append("<RETURN_DATA>");
            // Each value is XML-escaped, so company "A&B" becomes <company>A&amp;B</company>. Null
            // or empty values produce an empty element rather than being omitted.
            sb.Append(string.Format("<company>{0}</company>", string.IsNullOrEmpty(result.company) ? string.Empty : System.Security.SecurityElement.Escape(result.company)));
            sb.Append(string.Format("<payment>{0}</payment>", string.IsNullOrEmpty(result.payment) ? string.Empty : System.Security.SecurityElement.Escape(result.payment)));
            sb.Append(string.Format("<pay_nd>{0}</pay_nd>", string.IsNullOrEmpty(result.pay_nd) ? string.Empty : System.Security.SecurityElement.Escape(result.pay_nd)));
            sb.Append(string.Format("<return_code>{0}</return_code>", string.IsNullOrEmpty(result.return_code) ? string.Empty : System.Security.SecurityElement.Escape(result.return_code)));
            // return_msg is written under the element name MESSAGE, not return_msg.
            sb.Append(string.Format("<MESSAGE>{0}</MESSAGE>", string.IsNullOrEmpty(result.return_msg) ? string.Empty : System.Security.SecurityElement.Escape(result.return_msg)));
            sb.Append(string.Format("<order_id>{0}</order_id>", string.IsNullOrEmpty(result.order_id) ? string.Empty : System.Security.SecurityElement.Escape(result.order_id)));
            sb.Append("</RETURN_DATA>");
            sb.Append("</BODY>");

            sb.Append("</WU_ROOT>");
            return sb.ToString();
        }
        #endregion

    }
}
