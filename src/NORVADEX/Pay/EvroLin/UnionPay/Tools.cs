/*
 * Provides the signing and transport steps for Main's requests. initSignCert loads a pfx and
 * caches its private key by serial number. Sign and Validate hash the sorted key=value string and
 * sign or verify that hex digest with RSA. Post sends the form and splits the reply into a
 * dictionary, and BuildResult turns a ResultInfo into the XML string callers return. initSignCert
 * must run before Sign for the same certificate, because Sign looks the key up in the shared
 * cache.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace NORVADEX.Pay.EvroLin.UnionPay
{
    /// <summary>
    /// 银联全渠道接口工具：签名证书、签名、验签、报文提交、结果XML
    /// 签名串：除 signature 外参数按名排序 key=value&amp;…；5.1.0 用 SHA256（摘要的十六进制再做 SHA256withRSA），其余用 SHA1
    /// </summary>
    public class Tools
    {
        /// <summary>
        /// Private keys indexed by certificate serial number and shared by all callers. Loading the
        /// same certificate again overwrites its entry.
        /// </summary>
        private static readonly Dictionary<string, AsymmetricKeyParameter> signKeys = new Dictionary<string, AsymmetricKeyParameter>();

        /// <summary>
        /// 读取pfx签名证书（相对路径按站点根目录），证书ID为序列号
        /// </summary>
        public static Entities.Cert initSignCert(string certPath, string certPwd)
        {
            // A relative path is resolved against the application base directory.
            string path = Path.IsPathRooted(certPath) ? certPath : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, certPath);
            using (FileStream fs = File.OpenRead(path))
            {
                Pkcs12Store store = new Pkcs12Store(fs, certPwd.ToCharArray());
                // Uses the first alias that holds a private key; First throws if the store has
                // none.
                string alias = store.Aliases.Cast<string>().First(a => store.IsKeyEntry(a));
                X509Certificate cert = store.GetCertificate(alias).Certificate;
                string certId = cert.SerialNumber.ToString();
                lock (signKeys)
                {
                    signKeys[certId] = store.GetKey(alias).Key;
                }
                return new Entities.Cert { cert = cert, certId = certId };
            }
        }

        /// <summary>
        /// 签名（Base64）
        /// </summary>
        public static string Sign(Dictionary<string, string> data, Entities.Cert certificate)
        {
            // Only version 5.1.0 uses SHA-256, and every other version uses SHA-1. For 5.1.0, the
            // 64-character hex SHA-256 of the link string is UTF-8 encoded and then signed with
            // SHA256withRSA.
            bool sha256 = data.ContainsKey("version") && data["version"] == "5.1.0";
            byte[] digest = Encoding.UTF8.GetBytes(Digest(CreateLinkString(data), sha256));
            ISigner signer = SignerUtilities.GetSigner(sha256 ? "SHA256withRSA" : "SHA1withRSA");
            // Throws KeyNotFoundException if initSignCert has not been called for this certId.
            signer.Init(true, signKeys[certificate.certId]);
            signer.BlockUpdate(digest, 0, digest.Length);
            return Convert.ToBase64String(signer.GenerateSignature());
        }

        /// <summary>
        /// 验签：用应答中的 signPubKeyCert 验证 signature
        /// </summary>
        public static bool Validate(Dictionary<string, string> resData)
        {
            // A reply without a signature or without the signer's certificate fails verification.
            if (!resData.ContainsKey("signature") || !resData.ContainsKey("signPubKeyCert"))
            {
                return false;
            }
            try
            {
                X509Certificate cert = new X509CertificateParser().ReadCertificate(Encoding.UTF8.GetBytes(resData["signPubKeyCert"]));
                // An expired or not-yet-valid certificate throws here, and the catch turns that
                // into false.
                cert.CheckValidity();
                // SHA-1 is chosen only when version is exactly 5.0.0; a missing or any other
                // version means SHA-256.
                bool sha256 = !resData.ContainsKey("version") || resData["version"] != "5.0.0";
                // The signed string includes signPubKeyCert itself, since only signature is
                // excluded.
                byte[] digest = Encoding.UTF8.GetBytes(Digest(CreateLinkString(resData), sha256));
                ISigner signer = SignerUtilities.GetSigner(sha256 ? "SHA256withRSA" : "SHA1withRSA");
                signer.Init(false, cert.GetPublicKey());
                signer.BlockUpdate(digest, 0, digest.Length);
                return signer.VerifySignature(Convert.FromBase64String(resData["signature"]));
            }
            catch (Exception ex)
            {
                NoPay.Submit.Log("UnionPayP", "验签异常：" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 提交表单并解析应答 key=value&amp;…（{}内的&amp;不拆分）
        /// </summary>
        public static Dictionary<string, string> Post(Dictionary<string, string> data, string url, Encoding encoding)
        {
            // Each value is URL-encoded in the given encoding, with null sent as empty. Keys are
            // sent as they are.
            string body = string.Join("&", data.Select(p => p.Key + "=" + HttpUtility.UrlEncode(p.Value ?? "", encoding)));
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            // Timeout in seconds, read from the TimeOut setting. A missing or non-numeric value
            // keeps 20, which gives 20000 ms.
            int timeOut = 20;
            try
            {
                timeOut = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
            }
            catch
            { }
            request.Timeout = timeOut * 1000;
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded;charset=" + encoding.WebName;
            byte[] payload = encoding.GetBytes(body);
            request.ContentLength = payload.Length;
            using (Stream writer = request.GetRequestStream())
            {
                writer.Write(payload, 0, payload.Length);
            }
            string result;
            using (StreamReader reader = new StreamReader(((HttpWebResponse)request.GetResponse()).GetResponseStream(), encoding))
            {
                result = reader.ReadToEnd();
            }
            // Reply values are kept as received; they are not URL-decoded.
            return ParseResponse(result);
        }

        /// <summary>
        /// 结果XML
        /// </summary>
        public static string BuildResult(Entities.ResultInfo result)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<WU_ROOT>");
            sb.Append("<HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"></HEAD>");
            sb.Append("<BODY>");
            sb.Append("<RETURN_DATA>");
            // Each value is XML-escaped and null becomes an empty element, so a message containing
            // < or & stays well-formed.
            sb.Append(string.Format("<company>{0}</company>", System.Security.SecurityElement.Escape(result.company ?? string.Empty)));
            sb.Append(string.Format("<payment>{0}</payment>", System.Security.SecurityElement.Escape(result.payment ?? string.Empty)));
            sb.Append(string.Format("<pay_nd>{0}</pay_nd>", System.Security.SecurityElement.Escape(result.pay_nd ?? string.Empty)));
            sb.Append(string.Format("<return_code>{0}</return_code>", System.Security.SecurityElement.Escape(result.return_code ?? string.Empty)));
            sb.Append(string.Format("<MESSAGE>{0}</MESSAGE>", System.Security.SecurityElement.Escape(result.return_msg ?? string.Empty)));
            sb.Append(string.Format("<order_id>{0}</order_id>", System.Security.SecurityElement.Escape(result.order_id ?? string.Empty)));
            sb.Append("</RETURN_DATA>");
            sb.Append("</BODY>");
            sb.Append("</WU_ROOT>");
            return sb.ToString();
        }

        private static string CreateLinkString(Dictionary<string, string> data)
        {
            // Drops signature, sorts the remaining keys in ordinal order and joins the raw
            // key=value pairs with &. For example, {b=2, a=1, signature=x} gives a=1&b=2.
            return string.Join("&", data.Where(p => p.Key != "signature").OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value));
        }

        private static string Digest(string text, bool sha256)
        {
            using (System.Security.Cryptography.HashAlgorithm h = sha256 ? (System.Security.Cryptography.HashAlgorithm)System.Security.Cryptography.SHA256.Create() : System.Security.Cryptography.SHA1.Create())
            {
                // Lowercase hex at two characters per byte: 40 characters for SHA-1 and 64 for
                // SHA-256.
                return string.Concat(h.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
            }
        }

        private static Dictionary<string, string> ParseResponse(string str)
        {
            var result = new Dictionary<string, string>();
            int depth = 0;
            int start = 0;
            // Runs one step past the end so the last pair is flushed. Splitting happens only on &
            // outside braces, so a=1&b={x=1&y=2}&c=3 gives a=1, b={x=1&y=2} and c=3.
            for (int i = 0; i <= str.Length; i++)
            {
                if (i == str.Length || (str[i] == '&' && depth == 0))
                {
                    string pair = str.Substring(start, i - start);
                    int eq = pair.IndexOf('=');
                    // Pieces with no '=' or with an empty key are skipped, and a repeated key
                    // keeps its last value. An empty reply yields an empty dictionary.
                    if (eq > 0)
                    {
                        result[pair.Substring(0, eq)] = pair.Substring(eq + 1);
                    }
                    start = i + 1;
                }
                else if (str[i] == '{')
                {
                    depth++;
                }
                else if (str[i] == '}')
                {
                    depth--;
                }
            }
            return result;
        }
    }
}
