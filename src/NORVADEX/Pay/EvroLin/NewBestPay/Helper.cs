/*
 * Loads merchant settings from an encrypted XML file, signs outgoing text with an RSA key from a
 * certificate file, posts JSON over HTTP, checks signatures against a public certificate, and
 * builds an XML reply. Init returns null rather than throwing when the settings can't be read or
 * are incomplete. Sign and Verify resolve their key paths against the current request's physical
 * application path, so they only work while an HttpContext is available.
 */
using System;
using System.Linq;
using System.Web;
using System.Net;
using System.IO;
using System.Xml.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
namespace NORVADEX.Pay.EvroLin.NewBestPay
{
    public class Helper
    {
        public static Entity.Config Init(string filename)
        {
            Entity.Config c = new Entity.Config();
            XElement xe = null;
            try
            {
                // The file name and the value from GetMacAddress are passed to DecryptFile, so a
                // file produced for one machine is not expected to load on another.
                xe = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
            }
            catch (Exception)
            {
                // Any exception during decryption becomes null, the same result as an incomplete
                // file, so callers can't tell the two apart.
                return null;
            }
            // All six elements must exist and be non-blank after trimming. If any one fails, the
            // whole config is rejected instead of being partly filled.
            if (xe.Element("callBackUrl") == null || string.IsNullOrEmpty(xe.Element("callBackUrl").Value.Trim()) ||
                xe.Element("merchantNo") == null || string.IsNullOrEmpty(xe.Element("merchantNo").Value.Trim()) ||
                xe.Element("p12Key") == null || string.IsNullOrEmpty(xe.Element("p12Key").Value.Trim()) ||
                xe.Element("privateKeyPath") == null || string.IsNullOrEmpty(xe.Element("privateKeyPath").Value.Trim()) ||
                xe.Element("publicKeyPath") == null || string.IsNullOrEmpty(xe.Element("publicKeyPath").Value.Trim()) ||
                xe.Element("transUrl") == null || string.IsNullOrEmpty(xe.Element("transUrl").Value.Trim())
                )
            {
                return null;
            }

            c.callBackUrl = xe.Element("callBackUrl").Value.Trim();
            c.merchantNo = xe.Element("merchantNo").Value.Trim();
            c.p12Key = xe.Element("p12Key").Value.Trim();
            c.privateKeyPath = xe.Element("privateKeyPath").Value.Trim();
            c.publicKeyPath = xe.Element("publicKeyPath").Value.Trim();
            c.transUrl = xe.Element("transUrl").Value.Trim();

            return c;
        }
        public static string Sign(string contentForSign, string priKeyFile, string keyPwd)
        {
            // The configured path is appended as-is to the application root, so it must be a
            // relative path such as "certs\key.p12".
            priKeyFile = HttpContext.Current.Request.PhysicalApplicationPath + priKeyFile;

            // Exportable is required because the private parameters are exported into a new
            // provider two lines below.
            X509Certificate2 cert = new X509Certificate2(priKeyFile, keyPwd, X509KeyStorageFlags.Exportable);
            // The cast throws InvalidCastException if the certificate's private key is not an
            // RSACryptoServiceProvider.
            RSACryptoServiceProvider key = (RSACryptoServiceProvider)cert.PrivateKey;
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.ImportParameters(key.ExportParameters(true));
            byte[] text = System.Text.Encoding.UTF8.GetBytes(contentForSign);
            // The UTF-8 bytes are hashed with SHA-256, and the RSA signature is returned as
            // Base64.
            return Convert.ToBase64String(rsa.SignData(text, "SHA256"));
        }
        public static string PostMoths(string url, string param)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            // The default is 20 seconds. If the TimeOut app setting is missing or not an integer,
            // int.Parse throws, the catch ignores it, and 20 stays.
            int TimeOut = 20;
            try
            {
                TimeOut = int.Parse(System.Configuration.ConfigurationManager.AppSettings.Get("TimeOut"));
            }
            catch { }
            // The setting is in seconds, so for example 30 becomes 30000 ms.
            request.Timeout = TimeOut * 1000;
            request.Method = "POST";
            request.ContentType = "application/json";
            byte[] data = System.Text.Encoding.UTF8.GetBytes(param);
            // This is the UTF-8 byte count, not the character count, which differs for multibyte
            // text.
            request.ContentLength = data.Length;
            Stream stream = request.GetRequestStream();
            stream.Write(data, 0, data.Length);
            stream.Close();
            stream.Dispose();
            Stream r = ((HttpWebResponse)request.GetResponse()).GetResponseStream();
            String sLine = "";
            string result = "";
            using (StreamReader SR = new StreamReader(r, System.Text.Encoding.UTF8))
            {
                while (((sLine = SR.ReadLine()) != null))
                {
                    // ReadLine drops line breaks, so the lines of a multi-line body are joined
                    // with no separator.
                    result = result + sLine;
                }
            }
            return result;
        }
        /// <summary>
        /// 验签
        /// </summary>
        /// <param name="OriginalString">原始字符串</param>
        /// <param name="SignatureString">签名</param>
        public static bool Verify(string OriginalString, string SignatureString,string publicKeyPath)
        {
            // All spaces, tabs and line breaks are removed, including those inside values, so "a
            // b\n" is checked as "ab". The signer must have signed the same compacted text.
            OriginalString = OriginalString.Replace("\n", "").Replace(" ", "").Replace("\t", "").Replace("\r", "");
            // Invalid Base64 throws FormatException instead of returning false.
            byte[] Signature = Convert.FromBase64String(SignatureString);
            #region [取出签名中的原文]            
            System.Text.UTF8Encoding ByteConverter = new System.Text.UTF8Encoding();
            byte[] bftemp = ByteConverter.GetBytes(OriginalString);

            #endregion
            publicKeyPath = HttpContext.Current.Request.PhysicalApplicationPath + publicKeyPath;

            X509Certificate2 cert = new X509Certificate2(publicKeyPath);


            RSACryptoServiceProvider key = new RSACryptoServiceProvider();
            // Only the public key is carried over, by XML, into a new provider.
            key.FromXmlString(cert.PublicKey.Key.ToXmlString(false));
            // The digest here is SHA-1, independent of the SHA-256 that Sign uses.
            return key.VerifyData(bftemp, "SHA1", Signature);
        }
        public static string BuildResult(Entity.ResultInfo result)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("<WU_ROOT>");
            sb.Append("<HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"></HEAD>");
            sb.Append("<BODY>");
            sb.Append("<RETURN_DATA>");
            // A null or empty field produces an empty element, for example <company></company>.
            // Values are inserted verbatim.
            sb.Append(string.Format("<company>{0}</company>", string.IsNullOrEmpty(result.company) ? string.Empty : result.company));
            sb.Append(string.Format("<payment>{0}</payment>", string.IsNullOrEmpty(result.payment) ? string.Empty : result.payment));
            sb.Append(string.Format("<pay_nd>{0}</pay_nd>", string.IsNullOrEmpty(result.pay_nd) ? string.Empty : result.pay_nd));
            sb.Append(string.Format("<return_code>{0}</return_code>", string.IsNullOrEmpty(result.return_code) ? string.Empty : result.return_code));
            // return_msg is written under the element name MESSAGE.
            sb.Append(string.Format("<MESSAGE>{0}</MESSAGE>", string.IsNullOrEmpty(result.return_msg) ? string.Empty : result.return_msg));
            sb.Append(string.Format("<order_id>{0}</order_id>", string.IsNullOrEmpty(result.order_id) ? string.Empty : result.order_id));
            sb.Append("</RETURN_DATA>");
            sb.Append("</BODY>");
            sb.Append("</WU_ROOT>");
            return sb.ToString();
        }


    }
}
