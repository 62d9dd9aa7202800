/*
 * Supplies the helpers XMEasyPayMain relies on: loading the encrypted XML config, posting signed
 * form requests, rendering results as XML, and RSA-SHA1 signing and verification with hex-encoded
 * signatures. Signing reads a private key file. Unless the file already starts with a DER sequence
 * byte, it decodes the base64 body between PEM markers, then parses the PKCS#1 DER structure by
 * hand into RSAParameters. Verification loads a public key from its XML form and checks it against
 * a hex signature decoded two characters per byte. Every method is static and no state is shared
 * between calls.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using NORVADEX.Pay.EvroLin.NoPay;
using System.Configuration;
using System.Xml.Linq;
using System.Net;
using Utils;

namespace NORVADEX.Pay.EvroLin.XMEasyPay
{
    public class XMEasyPayTools
    {
        /// <summary>
        /// 初始化Config
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static Config InitConfig(string filename)
        {
            Config config = new Config();
            XElement root = null;
            try
            {
                // The local MAC address is passed as the decryption key argument. Any exception
                // during decryption, such as a missing file, makes the whole load return null.
                root = FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
            }
            catch (Exception)
            {
                return null;
            }

            // All six elements must exist and be non-blank after trimming. A single missing or
            // whitespace-only value rejects the file rather than yielding a partial config.
            if (root.Element("privatekey") == null || string.IsNullOrEmpty(root.Element("privatekey").Value.Trim()) ||
                root.Element("publickey") == null || string.IsNullOrEmpty(root.Element("publickey").Value.Trim()) ||
                root.Element("merno") == null || string.IsNullOrEmpty(root.Element("merno").Value.Trim()) ||
                root.Element("url") == null || string.IsNullOrEmpty(root.Element("url").Value.Trim()) ||
                root.Element("Iscallback") == null || string.IsNullOrEmpty(root.Element("Iscallback").Value.Trim()) ||
                root.Element("DSN") == null || string.IsNullOrEmpty(root.Element("DSN").Value.Trim())
                )
            {
                return null;
            }
            config.privatekey = root.Element("privatekey").Value.Trim();
            config.publickey = root.Element("publickey").Value.Trim();
            config.merno = root.Element("merno").Value.Trim();
            config.url = root.Element("url").Value.Trim();
            // Convert.ToBoolean accepts "true" or "false" in any letter case. Any other text
            // throws FormatException, which is not caught here and reaches the XMEasyPayMain
            // constructor.
            config.Iscallback = Convert.ToBoolean(root.Element("Iscallback").Value.Trim());
            config.DSN = root.Element("DSN").Value.Trim();
            return config;
        }

        /// <summary>
        /// 根据返回的支付通道获取中文名称
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public static string GetPayName(string code)
        {
            // Reverse of the acquirerType mapping in Pay. An unknown or null code falls to default
            // and returns an empty string.
            string payname = string.Empty;
            switch (code)
            {
                case "alipay":
                    payname = "支付宝";
                    break;
                case "wechat":
                    payname = "微信";
                    break;
                case "qq":
                    payname = "QQ";
                    break;
                case "baidu":
                    payname = "百度钱包";
                    break;
                case "jd":
                    payname = "京东钱包";
                    break;
                case "jdOnline":
                    payname = "线上京东";
                    break;
                default:
                    return string.Empty;
            }
            return payname;
        }

        /// <summary>
        /// Http请求
        /// </summary>
        /// <param name="url">地址</param>
        /// <param name="param">参数</param>
        /// <param name="merno">商户号</param>
        /// <param name="sign">签名</param>
        /// <param name="outsign">返回签名</param>
        /// <returns></returns>
        public static string HttpPost(string url, string param, string merno, string sign, out string outsign)
        {
            outsign = string.Empty;
            // Sets the process-wide protocol setting to TLS 1.2 on every call. This setting also
            // applies to other requests in the process that go through ServicePointManager.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            System.Net.HttpWebRequest hwRequest = (HttpWebRequest)WebRequest.Create(url);

            int timeout = 20;
            try
            {
                // The TimeOut app setting is in seconds. If it is missing or not numeric,
                // int.Parse throws, the exception is swallowed and 20 s is used. For example, "45"
                // gives a 45000 ms timeout.
                timeout = int.Parse(System.Configuration.ConfigurationManager.AppSettings.Get("TimeOut"));
            }
            catch
            { }
            hwRequest.Timeout = timeout * 1000;
            hwRequest.Method = "POST";
            hwRequest.ContentType = "application/x-www-form-urlencoded";
            // The signature and merchant number travel as custom headers. The body is the param
            // text exactly as given, encoded as UTF-8.
            hwRequest.Headers.Add("x-apsignature", sign);
            hwRequest.Headers.Add("x-bankMchtId", merno);
            byte[] byteData = Encoding.UTF8.GetBytes(param);
            // ContentLength is the UTF-8 byte count, not the character count. Each Chinese
            // character in a subject counts as 3 bytes, so a 4-character subject adds 12.
            hwRequest.ContentLength = byteData.Length;
            Stream stPost = hwRequest.GetRequestStream();
            stPost.Write(byteData, 0, byteData.Length);

            stPost.Close();
            stPost.Dispose();

            //获取响应
            HttpWebResponse hwResponse = (HttpWebResponse)hwRequest.GetResponse();
            if (hwResponse.Headers.AllKeys.Contains("x-apsignature"))
            {
                outsign = hwResponse.Headers.Get("x-apsignature");
            }
            
            Stream resStream = hwResponse.GetResponseStream();
            string line = "";
            string html = "";
            StreamReader sr = new StreamReader(resStream, Encoding.UTF8);
            // Lines are joined without separators, so line breaks in the reply body are dropped.
            // Verify later runs over this joined text.
            while ((line = sr.ReadLine()) != null)
            {
                html += line;
            }
            sr.Close();
            sr.Dispose();
            return html;
        }

        /// <summary>
        /// 构建返回
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public static string BuildResult(XMEasyPayEntity.ResultInfo result)
        {
            // Values are placed by string.Format into a fixed element order: company, payment,
            // pay_nd, return_code, MESSAGE, order_id. A null value becomes an empty element.
            StringBuilder sb = new StringBuilder();
            sb.Append("<WU_ROOT>");
            sb.Append(
                "<HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"></HEAD>");
            sb.Append("<BODY>");
            sb.Append("<RETURN_DATA>");
            sb.Append(string.Format("<company>{0}</company>",
                string.IsNullOrEmpty(result.company) ? string.Empty : result.company));
            sb.Append(string.Format("<payment>{0}</payment>",
                string.IsNullOrEmpty(result.payment) ? string.Empty : result.payment));
            sb.Append(string.Format("<pay_nd>{0}</pay_nd>",
                string.IsNullOrEmpty(result.pay_nd) ? string.Empty : result.pay_nd));
            sb.Append(string.Format("<return_code>{0}</return_code>",
                string.IsNullOrEmpty(result.return_code) ? string.Empty : result.return_code));
            sb.Append(string.Format("<MESSAGE>{0}</MESSAGE>",
                string.IsNullOrEmpty(result.return_msg) ? string.Empty : result.return_msg));
            sb.Append(string.Format("<order_id>{0}</order_id>",
                string.IsNullOrEmpty(result.order_id) ? string.Empty : result.order_id));
            sb.Append("</RETURN_DATA>");
            sb.Append("</BODY>");
            sb.Append("</WU_ROOT>");
            return sb.ToString();
        }

        /// <summary>
        /// SHA1  签名
        /// </summary>
        /// <param name="strPrivateKey">私钥</param>
        /// <param name="strContent">要加密得字符</param>
        /// <returns></returns>
        public static string SignatureFormatter(string strPrivateKey, string strContent)
        {
            // Expects the private key in .NET XML form, unlike Sign, which reads a PEM or DER key
            // file. The SHA1 signature is returned as uppercase hex.
            byte[] p_strDataFormatterData = Encoding.UTF8.GetBytes(strContent);
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            //密钥存储为XML格式
            rsa.FromXmlString(strPrivateKey);
            SHA1 sh = new SHA1CryptoServiceProvider();
            byte[] inArray = rsa.SignData(p_strDataFormatterData, sh);
            return byteToHexStr(inArray);
        }

        /// <summary>
        /// 验签
        /// </summary>
        /// <param name="OriginalString">原字符串</param>
        /// <param name="SignatureString">签名字符串</param>
        /// <param name="publicKey">公钥</param>
        /// <returns></returns>
        public static bool Verify(string OriginalString, string SignatureString, string publicKey)
        {
            // The signature arrives as hex text and is turned into bytes two characters at a time.
            // VerifyData hashes the UTF-8 message bytes with SHA1 itself and checks the PKCS#1
            // signature against that hash.
            byte[] crypto_sign = strToToHexByte(SignatureString);
            byte[] rgbHash = Encoding.UTF8.GetBytes(OriginalString);
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.FromXmlString(publicKey);
            return rsa.VerifyData(rgbHash, "SHA1", crypto_sign);
        }

        /// <summary>
        /// 验证数据
        /// </summary>
        /// <param name="p_strKeyPublic"></param>
        /// <param name="p_strHashbyteDeformatter"></param>
        /// <param name="p_strDeformatterData"></param>
        /// <returns></returns>
        public static bool SignatureDeformatter(string p_strKeyPublic, string p_strHashbyteDeformatter, string p_strDeformatterData)
        {
            try
            {
                // Here the hash arrives base64-encoded and the signature as hex. Any exception,
                // including malformed base64 or hex, returns false instead of propagating.
                byte[] rgbHash = Convert.FromBase64String(p_strHashbyteDeformatter);
                RSACryptoServiceProvider key = new RSACryptoServiceProvider();
                key.FromXmlString(p_strKeyPublic);
                RSAPKCS1SignatureDeformatter formatter = new RSAPKCS1SignatureDeformatter(key);
                formatter.SetHashAlgorithm("SHA1");
                byte[] rgbSignature = strToToHexByte(p_strDeformatterData);
                if (formatter.VerifySignature(rgbHash, rgbSignature))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 字符串转换
        /// </summary>
        /// <param name="hexString"></param>
        /// <returns>返回由字符串格式的二进制数据转换为byte[]</returns>
        private static byte[] strToToHexByte(string hexString)
        {
            // Spaces are removed first, so "0A 1B" and "0A1B" both give {0x0A, 0x1B}.
            hexString = hexString.Replace(" ", "");
            if ((hexString.Length % 2) != 0)
                hexString += " ";
            byte[] returnBytes = new byte[hexString.Length / 2];
            for (int i = 0; i < returnBytes.Length; i++)
                returnBytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            return returnBytes;
        }

        /// <summary>
        /// Signs the UTF-8 bytes of data with RSA over SHA1 and returns two hex characters per
        /// signature byte. For example, a 1024-bit key yields 128 bytes, or 256 characters.
        /// </summary>
        public static string Sign(string data, string privateKeyPath)
        {
            RSACryptoServiceProvider p = LoadCertificateFile(privateKeyPath, "RSA PRIVATE KEY");
            byte[] src = Encoding.UTF8.GetBytes(data);
            SHA1 sh = new SHA1CryptoServiceProvider();
            byte[] encodedBytes = p.SignData(src, sh);
            return byteToHexStr(encodedBytes);
        }

        private static byte[] GetPem(string type, byte[] data)
        {
            String pem = Encoding.UTF8.GetString(data);
            String header = String.Format("-----BEGIN {0}-----", type);
            String footer = String.Format("-----END {0}-----", type);
            // The base64 text between the markers is decoded directly, including its line breaks,
            // because Convert.FromBase64String skips whitespace.
            int start = pem.IndexOf(header) + header.Length;
            int end = pem.IndexOf(footer, start);
            return Convert.FromBase64String(pem.Substring(start, (end - start)));
        }

        private static RSACryptoServiceProvider LoadCertificateFile(string filename, string Type)
        {
            using (FileStream fs = File.OpenRead(filename))
            {
                byte[] data = new byte[fs.Length];
                byte[] res = data;
                fs.Read(data, 0, data.Length);
                // 0x30 is the DER SEQUENCE tag, so a file already in binary DER is used as it is.
                // Any other first byte means the file is treated as PEM text with the given type
                // label.
                if (data[0] != 0x30)
                {
                    res = GetPem(Type, data);
                }
                // A decoding failure ends in null here rather than an exception.
                try
                {
                    return DecodeRSAPrivateKey(res);
                }
                catch (Exception)
                {
                }
                return null;
            }
        }

        private static RSACryptoServiceProvider DecodeRSAPrivateKey(byte[] privkey)
        {

            // Parses a PKCS#1 RSAPrivateKey: a SEQUENCE holding version 0 and then eight INTEGERs.
            // Their order is modulus, public exponent, private exponent, two primes, two CRT
            // exponents and coefficient, and it fixes the order of the reads below.
            byte[] MODULUS, E, D, P, Q, DP, DQ, IQ;

            // --------- Set up stream to decode the asn.1 encoded RSA private key ------
            System.IO.BinaryReader binr = new System.IO.BinaryReader(new MemoryStream(privkey));
            ushort twobytes = 0;
            int elems = 0;
            try
            {
                // Only long-form outer lengths with one or two length bytes are accepted. The
                // length value itself is skipped and not checked, and any other form returns null.
                twobytes = binr.ReadUInt16();
                if (twobytes == 0x8130) //data read as little endian order (actual data order for Sequence is 30 81)

                    binr.ReadByte(); //advance 1 byte

                else if (twobytes == 0x8230)
                    binr.ReadInt16(); //advance 2 bytes

                else
                    return null;

                twobytes = binr.ReadUInt16();
                // Read little-endian, 0x0102 is the bytes 02 01: an INTEGER tag with length 1. The
                // following value byte must be 0.
                if (twobytes != 0x0102) //version number
                    return null;

                byte bt = binr.ReadByte();
                if (bt != 0x00)
                    return null;

                //------ all private key components are Integer sequences ----
                elems = GetIntegerSize(binr);
                MODULUS = binr.ReadBytes(elems);

                elems = GetIntegerSize(binr);
                E = binr.ReadBytes(elems);

                elems = GetIntegerSize(binr);
                D = binr.ReadBytes(elems);

                elems = GetIntegerSize(binr);
                P = binr.ReadBytes(elems);

                elems = GetIntegerSize(binr);
                Q = binr.ReadBytes(elems);

                elems = GetIntegerSize(binr);
                DP = binr.ReadBytes(elems);

                elems = GetIntegerSize(binr);
                DQ = binr.ReadBytes(elems);

                elems = GetIntegerSize(binr);
                IQ = binr.ReadBytes(elems);

                // ------- create RSACryptoServiceProvider instance and initialize with private key -----
                CspParameters CspParameters = new CspParameters();
                // Places the CSP key container in the machine key store instead of the current
                // user's store.
                CspParameters.Flags = CspProviderFlags.UseMachineKeyStore;

                // 1024 is only the starting size. ImportParameters replaces the key material, so
                // keys of other sizes still load.
                RSACryptoServiceProvider RSA = new RSACryptoServiceProvider(1024, CspParameters);
                RSAParameters RSAparams = new RSAParameters();
                RSAparams.Modulus = MODULUS;
                RSAparams.Exponent = E;
                RSAparams.D = D;
                RSAparams.P = P;
                RSAparams.Q = Q;
                RSAparams.DP = DP;
                RSAparams.DQ = DQ;
                RSAparams.InverseQ = IQ;
                RSA.ImportParameters(RSAparams);
                return RSA;
            }
            catch (Exception)
            {
                // Truncated or malformed input makes the reads or the import throw, and every such
                // case returns null.
                return null;
            }
            finally
            {
                binr.Close();
            }
        }

        private static int GetIntegerSize(BinaryReader binr)
        {
            byte bt = 0;
            byte lowbyte = 0x00;
            byte highbyte = 0x00;
            int count = 0;
            // Returns 0 if the next tag is not INTEGER, so the caller then reads zero bytes for
            // that component.
            bt = binr.ReadByte();
            if (bt != 0x02)		//expect integer
                return 0;
            bt = binr.ReadByte();
            // 0x81 means one length byte follows, and 0x82 means two big-endian length bytes
            // follow. For example, 82 01 01 gives 257. Any other byte is itself a short-form
            // length.
            if (bt == 0x81)
                count = binr.ReadByte();	// data size in next byte
            else
                if (bt == 0x82)
                {
                    highbyte = binr.ReadByte();	// data size in next 2 bytes
                    lowbyte = binr.ReadByte();
                    byte[] modint = { lowbyte, highbyte, 0x00, 0x00 };
                    count = BitConverter.ToInt32(modint, 0);
                }
                else
                {
                    count = bt;		// we already have the data size
                }



            // Leading zero bytes are skipped and subtracted from count. For example, a 129-byte
            // modulus that starts with a sign-padding zero becomes 128 bytes: the unsigned
            // big-endian form that RSAParameters takes.
            while (binr.ReadByte() == 0x00)
            {	//remove high order zeros in data
                count -= 1;
            }
            binr.BaseStream.Seek(-1, SeekOrigin.Current);		//last ReadByte wasn't a removed zero, so back up a byte
            return count;
        }

        /// <summary>
        /// 将Byte[]转为16进制字符
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string byteToHexStr(byte[] bytes)
        {
            // Writes each byte as two uppercase hex digits, so {0x0A, 0xFF} gives "0AFF". A null
            // array gives an empty string.
            string returnStr = "";
            if (bytes != null)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    returnStr += bytes[i].ToString("X2");
                }
            }
            return returnStr;
        }
    }
}
