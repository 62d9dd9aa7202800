/*
 * Helpers for the payment calls: creating the configuration, RSA signing and verification with
 * SHA-256 over UTF-8 text using XML-format keys, building the XML result document, and a blocking
 * HTTP POST that returns the response body as one string. Main uses them in the order sign, post,
 * verify, and builds a result only when verification fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace NORVADEX.Pay.EvroLin.IcbcPay
{
    public class Tools
    {
        /// <summary>
        /// 初始化配置对象
        /// </summary>
        /// <returns></returns>
        public static Entities.Config InitConfig()
        {
            // Returns a new object on every call, and Main keeps the first one in its static
            // property.
            return new Entities.Config();
        }

        /// <summary>
        /// 用商户私钥签名并BASE64处理（签名方法用SHA256WithRSA）
        /// </summary>
        /// <param name="strPrivateKey">商户私钥</param>
        /// <param name="strContent">数字签名对象</param>
        /// <returns></returns>
        public static string SignatureFormatter(string strContent, string strPrivateKey)
        {
            byte[] arrSign = Encoding.UTF8.GetBytes(strContent);
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            // FromXmlString expects the key in .NET XML form (RSAKeyValue), and a key in another
            // format makes it throw a CryptographicException.
            rsa.FromXmlString(strPrivateKey);
            SHA256 shaM = new SHA256CryptoServiceProvider();
            // The UTF-8 bytes are hashed with SHA-256 and signed with PKCS#1 v1.5 padding, and the
            // signature bytes are returned as Base64.
            return Convert.ToBase64String(rsa.SignData(arrSign, shaM));
        }

        /// <summary>
        /// 用公钥验证签名
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static bool CheckSign(string data, string key, string sign)
        {
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.FromXmlString(key);
            SHA256CryptoServiceProvider shaM = new SHA256CryptoServiceProvider();
            // A malformed Base64 sign throws a FormatException, while a well-formed signature that
            // does not match returns false.
            return rsa.VerifyData(Encoding.UTF8.GetBytes(data), shaM, Convert.FromBase64String(sign));
        }

        /// <summary>
        /// 构建返回结果集
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public static string BuildResult(Entities.ResultInfo result)
        {
            StringBuilder Sb = new StringBuilder();
            Sb.Append("<WU_ROOT>");
            Sb.Append("<HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"></HEAD>");
            Sb.Append("<BODY>");
            Sb.Append("<RETURN_DATA>");
            // Null and empty values both become empty elements, so pay_nd "" gives
            // <pay_nd></pay_nd>. Values are written as they are, in a fixed element order, and
            // return_msg goes under the MESSAGE tag.
            Sb.Append(string.Format("<company>{0}</company>", string.IsNullOrEmpty(result.company) ? string.Empty : result.company));
            Sb.Append(string.Format("<payment>{0}</payment>", string.IsNullOrEmpty(result.payment) ? string.Empty : result.payment));
            Sb.Append(string.Format("<pay_nd>{0}</pay_nd>", string.IsNullOrEmpty(result.pay_nd) ? string.Empty : result.pay_nd));
            Sb.Append(string.Format("<return_code>{0}</return_code>", string.IsNullOrEmpty(result.return_code) ? string.Empty : result.return_code));
            Sb.Append(string.Format("<MESSAGE>{0}</MESSAGE>", string.IsNullOrEmpty(result.return_msg) ? string.Empty : result.return_msg));
            Sb.Append(string.Format("<order_id>{0}</order_id>", string.IsNullOrEmpty(result.order_id) ? string.Empty : result.order_id));
            Sb.Append("</RETURN_DATA>");
            Sb.Append("</BODY>");
            Sb.Append("</WU_ROOT>");
            return Sb.ToString();
        }

        /// <summary>
        /// POST请求MOTHS
        /// </summary>
        /// <param name="url">请求Url</param>
        /// <param name="param">请求内容</param>
        /// <returns></returns>
        public static string PostMoths(string url, string param)
        {
            //新建web请求
            HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(url);
            #region 加载配置-取得webrequest的相关设定
            // The default is 20 seconds; the "TimeOut" app setting overrides it in seconds.
            int TimeOut = 20;
            try
            {
                // A missing or non-numeric setting makes int.Parse throw, and the empty catch
                // keeps the 20-second default.
                TimeOut = int.Parse(System.Configuration.ConfigurationManager.AppSettings.Get("TimeOut"));
            }
            catch { }
            // Converts seconds to the milliseconds the property expects, so a setting of 30
            // becomes 30000.
            webrequest.Timeout = TimeOut * 1000;
            webrequest.Method = "POST";
            // The body sent is UTF-8 JSON, matching the charset declared here.
            webrequest.ContentType = "application/json;charset=UTF-8";
            #endregion

            #region 写入参数
            //创建数据请求并且用POST方法来写入
            // ContentLength must be the UTF-8 byte count, not the character count.
            byte[] postData = Encoding.UTF8.GetBytes(param);

            //输入数据的长度
            webrequest.ContentLength = postData.Length;

            //指定url的数据流
            Stream requestStream = webrequest.GetRequestStream();
            //把http  post数据发送到网页中去
            //启动写入HTTP数据
            requestStream.Write(postData, 0, postData.Length);
            // Closing the stream finishes the request body before GetResponse sends the request.
            requestStream.Close();
            requestStream.Dispose();
            #endregion

            #region 取出响应（请求）资料  
            // GetResponse throws a WebException on timeouts and HTTP error statuses, and that
            // exception reaches the caller.
            string result = "";
            //创建响应数据请求  
            WebResponse webresponse = webrequest.GetResponse();
            //从HTTP响应中获取数据流
            Stream responseStream = ((HttpWebResponse)webresponse).GetResponseStream();
            string line = "";
            StreamReader responseStreamReader = new StreamReader(responseStream, Encoding.UTF8);
            // ReadLine drops line breaks, so a multi-line body is joined without newlines, turning
            // "{\n\"a\":1\n}" into "{\"a\":1}".
            while ((line = responseStreamReader.ReadLine()) != null)
            {
                result += line;
            }
            // Closing the reader also closes the response stream beneath it.
            responseStreamReader.Close();
            responseStreamReader.Dispose();
            #endregion

            return result;
        }
    }
}
