// 替身公共部分: 供 stubs/sdk 下各第三方 SDK 替身共用的 HTTP 与国密/RSA 工具 — stand-in support code, not vendor code
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.GM;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Encoders;

namespace StandIn.Sdk
{
    /// <summary>
    /// HTTP 调用：超时取 TimeOut 配置（毫秒；小于 1000 的按秒计），缺省 30 秒。
    /// </summary>
    internal static class SdkHttp
    {
        private static int TimeoutMs()
        {
            int t;
            if (!int.TryParse(ConfigurationManager.AppSettings["TimeOut"], out t) || t <= 0) return 30000;
            return t < 1000 ? t * 1000 : t;
        }

        /// <summary>
        /// 发送请求并返回响应文本；responseHeaders 不为空时写入响应头；timeoutMs 大于 0 时代替 TimeOut 配置。
        /// 非 2xx 的响应也返回其正文。
        /// </summary>
        public static string Send(string method, string url, string body, string contentType, IDictionary<string, string> headers, Encoding encoding,
            IDictionary<string, string> responseHeaders = null, int timeoutMs = 0)
        {
            encoding = encoding ?? Encoding.UTF8;
            if (string.Equals(method, "GET", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(body))
            {
                url += (url.Contains("?") ? "&" : "?") + body;
                body = null;
            }
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = method.ToUpperInvariant();
            req.Timeout = timeoutMs > 0 ? timeoutMs : TimeoutMs();
            req.ReadWriteTimeout = req.Timeout;
            if (headers != null)
            {
                foreach (var h in headers) req.Headers[h.Key] = h.Value;
            }
            if (body != null)
            {
                req.ContentType = contentType;
                byte[] data = encoding.GetBytes(body);
                req.ContentLength = data.Length;
                using (Stream s = req.GetRequestStream()) s.Write(data, 0, data.Length);
            }
            HttpWebResponse resp;
            try
            {
                resp = (HttpWebResponse)req.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                resp = (HttpWebResponse)ex.Response;
            }
            using (resp)
            {
                if (responseHeaders != null)
                {
                    foreach (string k in resp.Headers.AllKeys) responseHeaders[k] = resp.Headers[k];
                }
                using (var reader = new StreamReader(resp.GetResponseStream(), encoding))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>application/x-www-form-urlencoded 正文。</summary>
        public static string Form(IEnumerable<KeyValuePair<string, string>> fields, Encoding encoding)
        {
            return string.Join("&", fields.Where(f => f.Value != null)
                .Select(f => f.Key + "=" + System.Web.HttpUtility.UrlEncode(f.Value, encoding ?? Encoding.UTF8)));
        }

        /// <summary>配置的网关地址与接口路径拼接。</summary>
        public static string Join(string baseUrl, string path)
        {
            if (string.IsNullOrEmpty(path)) return baseUrl;
            if (path.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || path.StartsWith("https://", StringComparison.OrdinalIgnoreCase)) return path;
            return (baseUrl ?? string.Empty).TrimEnd('/') + "/" + path.TrimStart('/');
        }
    }

    /// <summary>
    /// 摘要、RSA 与 SM2/SM3/SM4 运算（BouncyCastle）。
    /// </summary>
    internal static class SdkCrypto
    {
        private static readonly X9ECParameters Sm2Curve = GMNamedCurves.GetByName("sm2p256v1");
        private static readonly ECDomainParameters Sm2Domain = new ECDomainParameters(Sm2Curve.Curve, Sm2Curve.G, Sm2Curve.N, Sm2Curve.H);

        public static string HexLower(byte[] data)
        {
            return Hex.ToHexString(data);
        }

        public static byte[] Digest(string algorithm, byte[] data)
        {
            IDigest d = DigestUtilities.GetDigest(algorithm);
            d.BlockUpdate(data, 0, data.Length);
            byte[] result = new byte[d.GetDigestSize()];
            d.DoFinal(result, 0);
            return result;
        }

        public static byte[] Sm3(byte[] data)
        {
            var d = new SM3Digest();
            d.BlockUpdate(data, 0, data.Length);
            byte[] result = new byte[d.GetDigestSize()];
            d.DoFinal(result, 0);
            return result;
        }

        private static string StripPem(string key)
        {
            var sb = new StringBuilder();
            foreach (string line in key.Replace("\r", "").Split('\n'))
            {
                if (line.StartsWith("-----")) continue;
                sb.Append(line.Trim());
            }
            return sb.ToString();
        }

        /// <summary>Base64 的 PKCS#8 或 PKCS#1 RSA 私钥（可带 PEM 头尾）。</summary>
        public static AsymmetricKeyParameter RsaPrivateKey(string key)
        {
            byte[] der = Convert.FromBase64String(StripPem(key));
            try
            {
                return PrivateKeyFactory.CreateKey(der);
            }
            catch (Exception)
            {
                RsaPrivateKeyStructure k = RsaPrivateKeyStructure.GetInstance(Asn1Object.FromByteArray(der));
                return new RsaPrivateCrtKeyParameters(k.Modulus, k.PublicExponent, k.PrivateExponent, k.Prime1, k.Prime2, k.Exponent1, k.Exponent2, k.Coefficient);
            }
        }

        /// <summary>Base64 的 X.509 RSA 公钥（可带 PEM 头尾）。</summary>
        public static AsymmetricKeyParameter RsaPublicKey(string key)
        {
            return PublicKeyFactory.CreateKey(Convert.FromBase64String(StripPem(key)));
        }

        /// <summary>signType "RSA2" 为 SHA256withRSA，其余为 SHA1withRSA；结果为 Base64。</summary>
        public static string RsaSign(string content, string privateKey, string signType, Encoding encoding)
        {
            ISigner signer = SignerUtilities.GetSigner(RsaAlgorithm(signType));
            signer.Init(true, RsaPrivateKey(privateKey));
            byte[] data = encoding.GetBytes(content);
            signer.BlockUpdate(data, 0, data.Length);
            return Convert.ToBase64String(signer.GenerateSignature());
        }

        public static bool RsaVerify(string content, string sign, string publicKey, string signType, Encoding encoding)
        {
            ISigner signer = SignerUtilities.GetSigner(RsaAlgorithm(signType));
            signer.Init(false, RsaPublicKey(publicKey));
            byte[] data = encoding.GetBytes(content);
            signer.BlockUpdate(data, 0, data.Length);
            return signer.VerifySignature(Convert.FromBase64String(sign));
        }

        private static string RsaAlgorithm(string signType)
        {
            return string.Equals(signType, "RSA2", StringComparison.OrdinalIgnoreCase) ? "SHA256withRSA" : "SHA1withRSA";
        }

        /// <summary>十六进制 SM2 私钥（32 字节 d）。</summary>
        public static ECPrivateKeyParameters Sm2PrivateKey(string hex)
        {
            return new ECPrivateKeyParameters(new Org.BouncyCastle.Math.BigInteger(hex.Trim(), 16), Sm2Domain);
        }

        /// <summary>十六进制 SM2 公钥：64 字节 X||Y，或带 04 前缀的非压缩点。</summary>
        public static ECPublicKeyParameters Sm2PublicKey(string hex)
        {
            hex = hex.Trim();
            if (hex.Length == 128) hex = "04" + hex;
            return new ECPublicKeyParameters(Sm2Curve.Curve.DecodePoint(Hex.Decode(hex)), Sm2Domain);
        }

        /// <summary>SM3withSM2 签名，DER 编码。</summary>
        public static byte[] Sm2Sign(byte[] data, string privateKeyHex)
        {
            var signer = new SM2Signer();
            signer.Init(true, new ParametersWithRandom(Sm2PrivateKey(privateKeyHex), new SecureRandom()));
            signer.BlockUpdate(data, 0, data.Length);
            return signer.GenerateSignature();
        }

        public static bool Sm2Verify(byte[] data, byte[] signature, string publicKeyHex)
        {
            var signer = new SM2Signer();
            signer.Init(false, Sm2PublicKey(publicKeyHex));
            signer.BlockUpdate(data, 0, data.Length);
            return signer.VerifySignature(signature);
        }

        /// <summary>SM2 公钥加密，密文排列为 BouncyCastle 缺省的 C1C2C3。</summary>
        public static byte[] Sm2Encrypt(byte[] data, string publicKeyHex)
        {
            var engine = new SM2Engine();
            engine.Init(true, new ParametersWithRandom(Sm2PublicKey(publicKeyHex), new SecureRandom()));
            return engine.ProcessBlock(data, 0, data.Length);
        }

        public static byte[] Sm2Decrypt(byte[] data, string privateKeyHex)
        {
            var engine = new SM2Engine();
            engine.Init(false, Sm2PrivateKey(privateKeyHex));
            return engine.ProcessBlock(data, 0, data.Length);
        }

        /// <summary>SM4 加解密，PKCS7 填充；iv 为空时用 ECB，否则 CBC。</summary>
        public static byte[] Sm4(bool encrypt, byte[] key, byte[] iv, byte[] data)
        {
            IBlockCipher engine = new SM4Engine();
            if (iv != null) engine = new CbcBlockCipher(engine);
            var cipher = new PaddedBufferedBlockCipher(engine, new Pkcs7Padding());
            ICipherParameters p = new KeyParameter(key);
            if (iv != null) p = new ParametersWithIV(p, iv);
            cipher.Init(encrypt, p);
            return cipher.DoFinal(data);
        }

        public static byte[] RandomBytes(int length)
        {
            byte[] b = new byte[length];
            new SecureRandom().NextBytes(b);
            return b;
        }
    }
}
