/*
 * Sends a voucher XML to a finance system and reports the outcome as a WU_ROOT XML string.
 * CreateCredence checks that the voucher has an entry, reads the URL, key and secret from app
 * settings, signs the voucher and form-posts it through Post. It then reads the JSON reply. Every
 * outcome, including exceptions, is built by Result, so callers always receive a string and never
 * an exception.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace NORVADEX.Pay.EvroLin.TplusDev
{
    /// <summary>
    /// T+财务凭证接口：把收银端传来的凭证XML签名后提交到财务系统创建凭证
    /// </summary>
    public class TPlusInterface
    {
        /// <summary>
        /// 创建凭证：校验凭证XML（分录Entry，借贷金额元素名含Debit/Credit），
        /// 以表单 appKey、timestamp、test、voucher、sign 提交到财务系统（地址取配置TPlusUrl），
        /// sign = MD5(appKey + timestamp + voucher + appSecret) 大写，appKey/appSecret取配置TPlusAppKey/TPlusAppSecret。
        /// 财务系统返回 {"code":"0"|错误码,"message":"","data":{"voucherCode":""…}}。
        /// </summary>
        /// <param name="xmlData">凭证XML</param>
        /// <param name="type">"Test"测试凭证，"No"正式凭证</param>
        /// <returns>WU_ROOT报文</returns>
        public string CreateCredence(string xmlData, string type)
        {
            try
            {
                // Malformed XML throws here and is reported by the last catch as an internal
                // error.
                XElement root = XElement.Parse(xmlData);
                // Entry is matched by local name, ignoring case and namespace, at any depth.
                if (!root.Descendants().Any(e => e.Name.LocalName.Equals("Entry", StringComparison.OrdinalIgnoreCase)))
                {
                    return Result(false, "凭证数据错误", "凭证没有分录");
                }
                string url = ConfigurationManager.AppSettings["TPlusUrl"];
                if (string.IsNullOrEmpty(url))
                {
                    return Result(false, "配置错误", "未配置财务系统地址TPlusUrl");
                }
                // A missing key or secret becomes an empty string, so signing still runs.
                string appKey = ConfigurationManager.AppSettings["TPlusAppKey"] ?? "";
                string appSecret = ConfigurationManager.AppSettings["TPlusAppSecret"] ?? "";
                // The compact form is both signed and posted, so the signed text is exactly the
                // text that is sent.
                string voucher = root.ToString(SaveOptions.DisableFormatting);
                string timestamp = DateTime.Now.ToString("yyyyMMddHHmmss");
                string sign;
                using (MD5 md5 = MD5.Create())
                {
                    // BitConverter gives uppercase hex pairs joined by dashes. Removing the dashes
                    // leaves 32 uppercase hex characters.
                    sign = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(appKey + timestamp + voucher + appSecret))).Replace("-", "");
                }
                // timestamp and sign hold only digits and hex letters, so they are sent without
                // URL encoding.
                string form = "appKey=" + HttpUtility.UrlEncode(appKey, Encoding.UTF8)
                    + "&timestamp=" + timestamp
                    + "&test=" + HttpUtility.UrlEncode(type, Encoding.UTF8)
                    + "&voucher=" + HttpUtility.UrlEncode(voucher, Encoding.UTF8)
                    + "&sign=" + sign;
                NoPay.Submit.Log("TPlus", "创建凭证请求：" + voucher);
                string response = Post(url, form);
                NoPay.Submit.Log("TPlus", "创建凭证响应：" + response);

                JObject res = JObject.Parse(response);
                // Any code other than the string "0", including a missing code, is treated as a
                // failure.
                if (res["code"]?.ToString() != "0")
                {
                    return Result(false, "创建凭证失败", res["code"] + ":" + res["message"]);
                }
                // The voucher code becomes the credence. If it is missing, Result writes an empty
                // string.
                return Result(true, "", res["data"]?["voucherCode"]?.ToString());
            }
            catch (WebException wex)
            {
                string body = "";
                // An HTTP error response body, when there is one, is appended to the message.
                if (wex.Response != null)
                {
                    using (StreamReader sr = new StreamReader(wex.Response.GetResponseStream(), Encoding.UTF8))
                        body = sr.ReadToEnd();
                }
                return Result(false, "财务系统网络错误", wex.Message + body);
            }
            catch (Exception ex)
            {
                return Result(false, "创建凭证内部错误", ex.Message + ex.InnerException?.Message);
            }
        }

        /// <summary>
        /// 表单POST，超时取TimeOut配置（秒，默认20）
        /// </summary>
        private static string Post(string url, string form)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            int timeOut = 20;
            try
            {
                // A missing or non-numeric TimeOut keeps 20 seconds. For example, "45" gives a
                // timeout of 45000 ms.
                timeOut = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
            }
            catch
            {
            }
            request.Timeout = timeOut * 1000;
            request.ContentType = "application/x-www-form-urlencoded;charset=UTF-8";
            byte[] bytes = Encoding.UTF8.GetBytes(form);
            request.ContentLength = bytes.Length;
            using (Stream s = request.GetRequestStream())
            {
                s.Write(bytes, 0, bytes.Length);
            }
            using (WebResponse response = request.GetResponse())
            using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return sr.ReadToEnd();
            }
        }

        private static string Result(bool success, string title, string message)
        {
            XDocument doc;
            if (success)
            {
                // On success, HEAD carries only the namespace declarations and the result sits
                // under BODY/RETURN_DATA. On failure, HEAD carries TYPE, CODE 200, TITLE and
                // MESSAGE, and BODY is empty.
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                doc.Root.Add(new XElement("BODY", new XElement("RETURN_DATA",
                    new XElement("return_code", "SUCCESS"),
                    new XElement("MESSAGE", "创建凭证成功"),
                    new XElement("credence", message ?? ""))));
            }
            else
            {
                doc = new XDocument(new XElement("WU_ROOT",
                    new XElement("HEAD",
                        new XAttribute(XNamespace.Xmlns + "xsi", "http://www.w3.org/2001/XMLSchema-instance"),
                        new XAttribute(XNamespace.Xmlns + "xsd", "http://www.w3.org/2001/XMLSchema"),
                        new XElement("TYPE", "REMOTEACCESS"),
                        new XElement("CODE", "200"),
                        new XElement("TITLE", title),
                        new XElement("MESSAGE", message)),
                    new XElement("BODY")));
            }
            // The result is written without indentation or line breaks.
            return doc.ToString(SaveOptions.DisableFormatting);
        }
    }
}
