/*
 * Sends form posts to the TrustPay side and signs or verifies text with RSA keys held in
 * certificate files. HttpUtil.HttpPost writes a UTF-8 body, reads the reply as gb2312 text and
 * returns it after a round trip through TrusRoot, logging and rethrowing any failure. SignUtil
 * signs UTF-8 text with SHA-1 from a .pfx private key into Base64, and checks hex-encoded SHA-256
 * signatures against a .cer public key, with HexToBytes and BytesToHex converting between bytes
 * and hex text. OrderItems and QueryRoot are plain property bags with no behaviour.
 */
using Newtonsoft.Json;
using PayModel;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using NORVADEX.Pay.EvroLin.NoPay;
using NORVADEX.Pay.EvroLin.TrustPay.Model;

namespace NORVADEX.Pay.EvroLin.TrustPay.Model
{
    public class HttpUtil
    {
        /// <summary>
        /// Accepts the server certificate only when the TLS handshake reported no policy errors;
        /// any other result makes the request fail with a WebException.
        /// </summary>
        public bool CheckValidationResult(Object theSender, X509Certificate theCertificate, X509Chain theChainOfTrust, SslPolicyErrors theSslPolicyErrors)
        {
            return theSslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Returns the reply re-serialized from a TrusRoot object, so callers get JSON in that
        /// type's shape rather than the raw body text; a null Url throws at StartsWith and is
        /// logged and rethrown by the catch below.
        /// </summary>
        public string HttpPost(string Url, string parms)
        {
            try
            {
                GC.Collect();
                // ServicePointManager settings are process-wide, so this connection limit and the
                // certificate callback apply to every later HttpWebRequest in the AppDomain, not
                // only to this one.
                ServicePointManager.DefaultConnectionLimit = 200;
                if (Url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
                }
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);

                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(Url);

                // The timeout comes from the TimeOut app setting in seconds; a missing or
                // non-numeric value leaves the 20-second default, and a value of "45" gives 45000
                // ms.
                int timeOut = 20;
                try
                {
                    timeOut = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
                }
                catch { }
                req.Timeout = timeOut * 1000;
              
                req.Method = "POST";
                req.ContentType = "application/x-www-form-urlencoded";

                // parms is sent exactly as given, so the caller must already have built and
                // escaped the key=value pairs; ContentLength is the UTF-8 byte count, which
                // differs from the character count for non-ASCII text.
                byte[] postData = Encoding.GetEncoding("UTF-8").GetBytes(parms);
                req.ContentLength = postData.Length;

                using (Stream stream = req.GetRequestStream())
                {
                    stream.Write(postData, 0, postData.Length);
                }

                Stream myResponseStream = req.GetResponse().GetResponseStream();
                // The reply is decoded as gb2312 even though the request went out as UTF-8;
                // changing this encoding changes how any non-ASCII text in the reply is read.
                StreamReader myStreamReader = new StreamReader(myResponseStream, Encoding.GetEncoding("gb2312"));

                // An empty body makes DeserializeObject return null, and the method then returns
                // the string "null"; malformed JSON throws and goes to the catch.
                TrusRoot root = JsonConvert.DeserializeObject<TrusRoot>(myStreamReader.ReadToEnd());
                myStreamReader.Close();
                myResponseStream.Close();
                GC.Collect();
                return JsonConvert.SerializeObject(root);
            }
            catch (Exception ex)
            {
                // Logs the message and any inner message, then rethrows, so callers still receive
                // the failure.
                NoPay.Submit.Log("HNNXPay","======http请求异常：" + ex.Message + ex.InnerException?.Message);
                throw ex;
            }
        }
    }

    /// <summary>
    /// One order line with sub-merchant and product fields; price and quantity are strings, so
    /// their numeric format is left to whoever fills them.
    /// </summary>
    public class OrderItems
    {
        public string SubMerName { get; set; }

        public string SubMerId { get; set; }

        public string SubMerMCC { get; set; }

        public string SubMerchantRemarks { get; set; }

        public string ProductID { get; set; }

        public string ProductName { get; set; }

        public string UnitPrice { get; set; }

        public string Qty { get; set; }

        public string ProductRemarks { get; set; }
    }

    /// <summary>
    /// Order property bag in which OrderDate is the only DateTime and every other scalar is a
    /// string; split-account entries are raw strings and order lines are OrderItems.
    /// </summary>
    public class QueryRoot
    {
        public string PayTypeID { get; set; }

        public string OrderNo { get; set; }

        public DateTime OrderDate { get; set; }

        public string OrderTime { get; set; }

        public string OrderAmount { get; set; }

        public string Status { get; set; }

        public string OrderDesc { get; set; }

        public string OrderURL { get; set; }

        public string PaymentLinkType { get; set; }

        public string AcctNo { get; set; }

        public string CommodityType { get; set; }

        public string ReceiverAddress { get; set; }

        public string BuyIP { get; set; }

        public string iRspRef { get; set; }

        public string ReceiveAccount { get; set; }

        public string ReceiveAccName { get; set; }

        public string MerchantRemarks { get; set; }

        public string UserID { get; set; }
        public string ThirdOrderNo { get; set; }

        public string ThirdReOrderNo { get; set; }

        public string szAccDate { get; set; }

        public string JRNNO { get; set; }

        public string BankType { get; set; }

        public string BUYER_USER_ID { get; set; }

        public string WXRetNotifyZippedPayload { get; set; }

        public System.Collections.Generic.List<string> SplitAccInfoItems { get; set; }

        public System.Collections.Generic.List<OrderItems> OrderItems { get; set; }
    }

    /// <summary>
    /// Static RSA helpers that work from certificate files on disk; every call loads the
    /// certificate again, and no key is cached between calls.
    /// </summary>
    public class SignUtil
    {
        private static string JKS = "JKS";
        private static string P12 = "P12";

        private static string PKCS12 = "PKCS12";
        private static string JCEKS = "JCEKS";

        private static string JCK = "JCK";

        private static string PFX = "PFX";

        public static string DEFAULT_ENCODING = "UTF-8";

        public static string SHA1WithRSA = "SHA1WithRSA";

        public static string SHA256WithRSA = "SHA256WithRSA";

        /// <summary>
        /// Only forwards to Sign, which hashes with SHA-1 and returns Base64.
        /// </summary>
        public static String GetsignSHA1WithRSA(String signstr, String privateKeyPath, String privateKeyPassword)
        {
            return Sign(signstr, privateKeyPath, privateKeyPassword);
        }

        /// <summary>
        /// Loads the .pfx at priKeyFile with keyPwd, copies its RSA parameters into a new provider
        /// and signs the UTF-8 bytes with SHA-1, returning Base64. A wrong password or missing file
        /// throws from the X509Certificate2 constructor, and a key that is not an
        /// RSACryptoServiceProvider throws InvalidCastException at the cast.
        /// </summary>
        public static string Sign(string contentForSign, string priKeyFile, string keyPwd)
        {
            X509Certificate2 MyCert = new X509Certificate2(priKeyFile, keyPwd,
                                                        X509KeyStorageFlags.Exportable);
            RSACryptoServiceProvider privatekey = (RSACryptoServiceProvider)MyCert.PrivateKey;
            RSACryptoServiceProvider osslkey = new RSACryptoServiceProvider();
            // ExportParameters(true) includes the private exponent and fails unless the key was
            // loaded with X509KeyStorageFlags.Exportable, which is why the certificate is opened
            // with that flag.
            osslkey.ImportParameters(privatekey.ExportParameters(true));
            byte[] signstrbyte = Encoding.UTF8.GetBytes(contentForSign);

            return Convert.ToBase64String(osslkey.SignData(signstrbyte, "SHA1"));
        }

        /// <summary>
        /// Writes an ASN.1 DER length: values below 128 take one byte, larger ones a count byte
        /// with the high bit set followed by the big-endian length, so 300 (0x012C) becomes 0x82
        /// 0x01 0x2C.
        /// </summary>
        private static void EncodeLength(BinaryWriter stream, int length)
        {
            if (length < 0) throw new ArgumentOutOfRangeException("length", "Length must be non-negative");
            if (length < 0x80)
            {
                // Short form
                stream.Write((byte)length);
            }
            else
            {
                // Long form
                var temp = length;
                var bytesRequired = 0;
                // Counts the bytes the length needs: 300 shifts to 1 and then to 0, so two bytes.
                while (temp > 0)
                {
                    temp >>= 8;
                    bytesRequired++;
                }
                stream.Write((byte)(bytesRequired | 0x80));
                for (var i = bytesRequired - 1; i >= 0; i--)
                {
                    stream.Write((byte)(length >> (8 * i) & 0xff));
                }
            }
        }

        /// <summary>
        /// Writes a DER INTEGER from big-endian bytes. Leading zero bytes are dropped, an empty or
        /// all-zero array becomes 02 01 00, and with forceUnsigned a 0x00 is prepended when the
        /// first kept byte has its top bit set, so the value is not read as negative; {00, 80, 01}
        /// gives 02 03 00 80 01.
        /// </summary>
        private static void EncodeIntegerBigEndian(BinaryWriter stream, byte[] value, bool forceUnsigned = true)
        {
            stream.Write((byte)0x02); // INTEGER
            int prefixZeros = 0;
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] != 0) break;
                prefixZeros++;
            }
            if (value.Length - prefixZeros == 0)
            {
                EncodeLength(stream, 1);
                stream.Write((byte)0);
            }
            else
            {
                if (forceUnsigned && value[prefixZeros] > 0x7f)
                {
                    // Add a prefix zero to force unsigned if the MSB is 1
                    EncodeLength(stream, value.Length - prefixZeros + 1);
                    stream.Write((byte)0);
                }
                else
                {
                    EncodeLength(stream, value.Length - prefixZeros);
                }
                for (int i = prefixZeros; i < value.Length; i++)
                {
                    stream.Write(value[i]);
                }
            }
        }

        /// <summary>
        /// 验证签名
        /// </summary>
        /// <param name="contentForSign">签名源</param>
        /// <param name="signedData">签名后数据</param>
        /// <param name="pubKeyFile">签名公钥</param>
        /// <returns></returns>
        public static bool VerifySign(string contentForSign, string signedData, string pubKeyFile)
        {
            // The key comes from a .cer file, so it holds only the public half; signedData must be
            // hex, not Base64, because it goes through HexToBytes, and an odd-length string throws
            // ArgumentException before any check is made.
            RSACryptoServiceProvider pubKey = GetPublicKey(pubKeyFile);
          
            using (var sha256Provider = new SHA256CryptoServiceProvider())
            {
                // Hashes the UTF-8 bytes with SHA-256; a signature that does not match gives false
                // rather than an exception.
                return pubKey.VerifyData(Encoding.UTF8.GetBytes(contentForSign), sha256Provider, HexToBytes(signedData));
            }
           
        }

        /// <summary>
        /// 获取私钥
        /// </summary>
        /// <param name="priKeyFile"></param>
        /// <param name="keyPwd"></param>
        /// <returns></returns>
        private static RSACryptoServiceProvider GetPrivateKey(string priKeyFile, string keyPwd)
        {
            // Unlike Sign, this loads the key into the machine key store (MachineKeySet), so the
            // process account needs access to that store.
            X509Certificate2 cert = new X509Certificate2(priKeyFile,
                keyPwd, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable);
            return (RSACryptoServiceProvider)cert.PrivateKey;
        }

        /// <summary>
        /// 获取公钥(.cer证书获取)
        /// </summary>
        /// <param name="pubKeyFile"></param>
        /// <returns></returns>
        private static RSACryptoServiceProvider GetPublicKey(string pubKeyFile)
        {
            // The certificate is opened without a password; the cast expects an RSA key in an
            // RSACryptoServiceProvider and throws InvalidCastException for any other key type.
            X509Certificate2 cert = new X509Certificate2(pubKeyFile);
            return (RSACryptoServiceProvider)cert.PublicKey.Key;
        }

        /// <summary>
        /// Hex 转化成bytes[]
        /// </summary>
        /// <param name="text">字符串16进制数据</param>
        /// <returns></returns>
        public static byte[] HexToBytes(string text)
        {
            // Each byte needs two hex digits, so odd lengths are rejected first; "0aFF" gives
            // {0x0A, 0xFF}, and a non-hex pair such as "zz" throws FormatException from
            // Convert.ToByte.
            if ((text.Length % 2) != 0)
            {
                throw new ArgumentException("text 长度为奇数。");
            }
            List<byte> bytes = new List<byte>();
            for (int i = 0; i < text.Length; i += 2)
            {
                bytes.Add(Convert.ToByte(text.Substring(i, 2), 16));
            }
            return bytes.ToArray();
        }

        ///<summary>
        ///byteArray转换为16进制
        ///</summary>
        public static string BytesToHex(byte[] data)
        {
            StringBuilder sb = new StringBuilder(data.Length * 2);
            for (int i = 0; i < data.Length; i++)
            {
                // Convert.ToString yields lowercase digits without a leading zero, so PadLeft
                // turns 0x0A into "0a"; {0x0A, 0xFF} gives "0aff".
                sb.Append(Convert.ToString(data[i], 16).PadLeft(2, '0'));
            }
            return sb.ToString();
        }
    }
}
