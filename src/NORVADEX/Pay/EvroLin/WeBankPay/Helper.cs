/*
 * Loads the bank payment settings from an encrypted XML file, signs and form-encodes request
 * parameters, posts them over HTTP(S) with an optional client certificate, and wraps each outcome
 * in the XML reply sent back to the cashier. InitConfig runs once, and its Config feeds the other
 * methods. For each request the caller fills a SortedDictionary, passes it to MakeSign with the
 * salt, adds the result under "sign", encodes it with BuildRequest, sends it with PostMoths, and
 * finally formats the parsed answer with BuildResult.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Xml.Linq;

namespace NORVADEX.Pay.EvroLin.WeBankPay
{
    /// <summary>
    /// 微众卡：配置读取、签名、请求串、提交与结果XML
    /// </summary>
    public class Helper
    {
        /// <summary>
        /// 读取配置；文件无法解密或必填项为空时返回null
        /// </summary>
        public static Entities.Config InitConfig(string filename)
        {
            XElement xe = null;
            try
            {
                // The value returned by Common.GetSystemInfo.GetMacAddress() is the key argument,
                // so a file can only be decrypted where that call returns the same value it did
                // when the file was written. A thrown error is logged and turned into a null
                // config.
                xe = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
            }
            catch (Exception ex)
            {
                NoPay.Submit.Log("WebBankPay", "配置初始化失败：" + ex.Message);
                return null;
            }
            // Only these four settings are required. P12Path, Password and SysOrgan may be
            // missing, and then they stay null.
            if (xe == null || string.IsNullOrEmpty(Value(xe, "Contract_id")) || string.IsNullOrEmpty(Value(xe, "Merchant_no"))
                || string.IsNullOrEmpty(Value(xe, "Webank_salt")) || string.IsNullOrEmpty(Value(xe, "Url")))
            {
                return null;
            }
            return new Entities.Config
            {
                Contract_id = Value(xe, "Contract_id"),
                Merchant_no = Value(xe, "Merchant_no"),
                Webank_salt = Value(xe, "Webank_salt"),
                Url = Value(xe, "Url").TrimEnd('/'),
                P12Path = Value(xe, "P12Path"),
                Password = Value(xe, "Password"),
                SysOrgan = Value(xe, "SysOrgan")
            };
        }

        private static string Value(XElement xe, string name)
        {
            // A missing element gives null for the whole chain, because "?." skips both Value and
            // Trim. A present element gives its text with whitespace trimmed.
            return xe.Element(name)?.Value.Trim();
        }

        /// <summary>
        /// 签名：按参数名排序的非空参数 key=value 以&amp;连接，末尾加 &amp;key=盐值，取MD5（大写十六进制）
        /// </summary>
        public static string MakeSign(SortedDictionary<string, string> parms, string salt)
        {
            // Keys come out in the dictionary's sorted order, and values are used raw, not
            // URL-encoded. For example, {a="1", b="", c="x"} with salt S gives "a=1&c=x&key=S": b
            // is skipped because it is empty.
            string src = string.Join("&", parms.Where(p => p.Key != "sign" && !string.IsNullOrEmpty(p.Value)).Select(p => p.Key + "=" + p.Value)) + "&key=" + salt;
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(src));
                // Each byte becomes two uppercase hex digits, so the signature is always 32
                // characters long.
                return string.Concat(hash.Select(b => b.ToString("X2")));
            }
        }

        /// <summary>
        /// 表单请求串（值做UrlEncode）
        /// </summary>
        public static string BuildRequest(SortedDictionary<string, string> parms)
        {
            // Unlike MakeSign, this keeps "sign" and empty or null values, which are sent as
            // "name=". Only values are encoded, not keys.
            return string.Join("&", parms.Select(p => p.Key + "=" + HttpUtility.UrlEncode(p.Value ?? string.Empty, Encoding.UTF8)));
        }

        /// <summary>
        /// 提交表单；配置了p12证书时带客户端证书（相对路径按站点根目录）
        /// </summary>
        public static string PostMoths(string url, string param, string p12Path, string password)
        {
            bool isLoadCert = !string.IsNullOrEmpty(p12Path);
            // A rooted path is used unchanged. A relative one is resolved against the AppDomain
            // base directory.
            if (isLoadCert && !Path.IsPathRooted(p12Path))
            {
                p12Path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, p12Path);
            }
            // An empty apiUrl makes url the full address. Transport and certificate failures come
            // back as text with rescode "0", not as exceptions.
            return new HttpTools(p12Path, password, string.Empty, null, null, 0).CreateHttpPost(url, param, isLoadCert);
        }

        /// <summary>
        /// 返回给收银端的结果XML
        /// </summary>
        public static string BuildResult(PayModel.ResultInfo result)
        {
            XElement data = new XElement("RETURN_DATA",
                new XElement("company", result.company ?? string.Empty),
                new XElement("pay_nd", result.pay_nd ?? string.Empty),
                new XElement("return_code", result.return_code ?? string.Empty),
                new XElement("MESSAGE", result.return_msg ?? string.Empty),
                new XElement("order_id", result.order_id ?? string.Empty));
            // HEAD carries only namespace declarations, and BODY is appended after it inside
            // WU_ROOT.
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"></HEAD></WU_ROOT>");
            doc.Root.Add(new XElement("BODY", data));
            // The reply is written on a single line, with no indentation.
            return doc.ToString(SaveOptions.DisableFormatting);
        }
    }
}
