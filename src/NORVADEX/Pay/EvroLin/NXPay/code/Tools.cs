/*
 * Builds, encrypts, signs and decrypts gateway messages with SM2, SM3 and SM4 over the sm2p256v1
 * curve. getJsonParam sorts the business fields into a JSON body and builds the common header.
 * GetBody_fmkey encrypts that body with a fresh SM4 key and wraps the key with the peer's SM2
 * public key. GetSignData signs the sorted header plus whatever body text it is given, and
 * GetRespsonBody unwraps a reply's key with the local private key and decrypts its body.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Org.BouncyCastle.Asn1.GM;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Encoders;

namespace NORVADEX.Pay.EvroLin.NXPay.code
{
    /// <summary>
    /// 农信开放网关报文处理: 业务报文用随机 SM4 密钥加密(ECB/PKCS7, Base64), SM4 密钥用对方 SM2 公钥加密为 fmKey(十六进制);
    /// 签名为 SM3withSM2(Base64, DER)。密钥均为十六进制: 公钥 04||X||Y, 私钥 d。
    /// </summary>
    public class Tools
    {
        /// <summary>
        /// Curve parameters are read-only statics shared by every key operation.
        /// </summary>
        private static readonly X9ECParameters x9 = GMNamedCurves.GetByName("sm2p256v1");
        private static readonly ECDomainParameters domain = new ECDomainParameters(x9.Curve, x9.G, x9.N);

        /// <summary>
        /// 组装请求: header 为公共头, body 为业务参数 JSON
        /// </summary>
        public static NXRequestModel getJsonParam(Hashtable reqData, string appId, string appSecret)
        {
            // Ordinal order fixes the key order in the JSON; for example, "B" sorts before "a".
            var body = new SortedDictionary<string, object>(StringComparer.Ordinal);
            foreach (DictionaryEntry item in reqData)
            {
                body[item.Key.ToString()] = item.Value;
            }
            return new NXRequestModel
            {
                header = new Dictionary<string, object>
                {
                    { "appId", appId },
                    { "appSecret", appSecret },
                    { "requestId", DateTime.Now.ToString("yyyyMMddHHmmssfff") + new Random().Next(100000, 999999) },
                    { "timestamp", DateTime.Now.ToString("yyyyMMddHHmmss") }
                },
                body = JsonConvert.SerializeObject(body)
            };
        }

        /// <summary>
        /// 加密业务报文: Item1 为 SM4 密文(Base64), Item2 为用对方公钥加密的 SM4 密钥(fmKey)
        /// </summary>
        public static Tuple<string, string> GetBody_fmkey(string body, string pubk, string prik)
        {
            // A new 16-byte SM4 key for each message, so every call yields a different fmKey and
            // ciphertext.
            byte[] sm4Key = new byte[16];
            new SecureRandom().NextBytes(sm4Key);
            string cipherBody = Convert.ToBase64String(Sm4(true, sm4Key, Encoding.UTF8.GetBytes(body)));
            var engine = new SM2Engine();
            // SM2 encryption needs fresh randomness; PublicKey parses pubk as an encoded curve
            // point.
            engine.Init(true, new ParametersWithRandom(PublicKey(pubk), new SecureRandom()));
            byte[] encKey = engine.ProcessBlock(sm4Key, 0, sm4Key.Length);
            // fmKey is upper-case hex of the SM2 ciphertext in SM2Engine's default C1C2C3 layout.
            return Tuple.Create(cipherBody, Hex.ToHexString(encKey).ToUpper());
        }

        /// <summary>
        /// 解密应答报文: 用本方私钥解出 fmKey 中的 SM4 密钥, 再解密 body
        /// </summary>
        public static string GetRespsonBody(string body, string fmKey, string pubk, string prik)
        {
            var engine = new SM2Engine();
            // prik is parsed as a hexadecimal integer, the private scalar d.
            engine.Init(false, new ECPrivateKeyParameters(new BigInteger(prik, 16), domain));
            byte[] encKey = Hex.Decode(fmKey);
            // A fmKey wrapped for a different key pair fails here with InvalidCipherTextException.
            byte[] sm4Key = engine.ProcessBlock(encKey, 0, encKey.Length);
            return Encoding.UTF8.GetString(Sm4(false, sm4Key, Convert.FromBase64String(body)));
        }

        /// <summary>
        /// 签名: 公共头(signData 除外)按键名升序拼成 k=v&amp;k=v, 再拼 &amp;body=密文, SM3withSM2 签名后 Base64。
        /// signPubk 为本方签名公钥, 与私钥对应(签名时由私钥推得)
        /// </summary>
        public static string GetSignData(Dictionary<string, object> header, string body, string signPubk, string signPrik)
        {
            // Example: a header {timestamp=1, appId=A} with body X gives
            // "appId=A&timestamp=1&body=X". Values are inserted unescaped, and signData is
            // skipped, so a header that already holds it signs the same.
            string src = string.Join("&", header.Where(x => x.Key != "signData")
                .OrderBy(x => x.Key, StringComparer.Ordinal).Select(x => x.Key + "=" + x.Value)) + "&body=" + body;
            var signer = new SM2Signer();
            // SM2Signer hashes with SM3 and its default user ID, and yields a DER-encoded r,s
            // pair.
            signer.Init(true, new ParametersWithRandom(new ECPrivateKeyParameters(new BigInteger(signPrik, 16), domain), new SecureRandom()));
            byte[] data = Encoding.UTF8.GetBytes(src);
            signer.BlockUpdate(data, 0, data.Length);
            return Convert.ToBase64String(signer.GenerateSignature());
        }

        /// <summary>
        /// 订单状态说明
        /// </summary>
        public static string GetOrderState(string orderState)
        {
            // Unlisted codes give 未知状态.
            switch (orderState)
            {
                case "00": return "交易成功";
                case "01": return "交易失败";
                case "02": return "交易已撤销";
                case "03": return "部分退款";
                case "04": return "全额退款";
                case "10": return "待支付";
                case "11": return "支付中";
                case "12": return "处理中";
                case "13": return "待确认";
                default: return "未知状态";
            }
        }

        private static ECPublicKeyParameters PublicKey(string pubk)
        {
            // DecodePoint throws when the hex does not encode a valid point on the curve.
            return new ECPublicKeyParameters(x9.Curve.DecodePoint(Hex.Decode(pubk)), domain);
        }

        private static byte[] Sm4(bool encrypt, byte[] key, byte[] input)
        {
            // SM4Engine without a mode wrapper runs as ECB, and PKCS7 padding turns 20 plaintext
            // bytes into 32.
            var cipher = new PaddedBufferedBlockCipher(new SM4Engine(), new Pkcs7Padding());
            cipher.Init(encrypt, new KeyParameter(key));
            return cipher.DoFinal(input);
        }
    }
}
