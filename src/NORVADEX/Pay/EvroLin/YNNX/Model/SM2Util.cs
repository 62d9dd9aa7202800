/*
 * Signs text with the merchant's SM2 private key and checks reply text against the platform's SM2
 * public key, both on the sm2p256v1 curve.
 */
using System;
using System.Text;
using Org.BouncyCastle.Asn1.GM;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Utilities.Encoders;

namespace NORVADEX.Pay.EvroLin.YNNX.Model
{
    /// <summary>
    /// SM2签名/验签（SM3摘要，默认用户ID）。私钥为十六进制D值；公钥为十六进制未压缩点（可带或不带04前缀）；签名为DER编码的十六进制
    /// </summary>
    public class SM2Util
    {
        /// <summary>
        /// Curve and domain are built once and shared by every signing and verification.
        /// </summary>
        private static readonly X9ECParameters Curve = GMNamedCurves.GetByName("sm2p256v1");
        private static readonly ECDomainParameters Domain = new ECDomainParameters(Curve.Curve, Curve.G, Curve.N, Curve.H);

        /// <summary>
        /// 签名
        /// </summary>
        public static string Sign(string content, string privateKeyHex)
        {
            SM2Signer signer = new SM2Signer();
            // The private key hex is parsed base 16 as the scalar D.
            signer.Init(true, new ECPrivateKeyParameters(new BigInteger(privateKeyHex, 16), Domain));
            byte[] data = Encoding.UTF8.GetBytes(content);
            signer.BlockUpdate(data, 0, data.Length);
            // BouncyCastle emits lowercase hex; Submit upper-cases it before sending.
            return Hex.ToHexString(signer.GenerateSignature());
        }

        /// <summary>
        /// 验签，不通过时抛出异常
        /// </summary>
        public static bool verifySign(string content, string signHex, string publicKeyHex)
        {
            if (string.IsNullOrEmpty(signHex))
            {
                throw new Exception("响应未带签名");
            }
            // 128 hex characters are a bare 64-byte X‖Y, so "04" is prepended to form an
            // uncompressed point; other lengths, such as 130 characters already starting with 04,
            // are decoded as given.
            string pub = publicKeyHex.Length == 128 ? "04" + publicKeyHex : publicKeyHex;
            SM2Signer signer = new SM2Signer();
            signer.Init(false, new ECPublicKeyParameters(Curve.Curve.DecodePoint(Hex.Decode(pub)), Domain));
            byte[] data = Encoding.UTF8.GetBytes(content);
            signer.BlockUpdate(data, 0, data.Length);
            // Failure throws instead of returning false, so a normal return always means true.
            if (!signer.VerifySignature(Hex.Decode(signHex)))
            {
                throw new Exception("响应验签失败");
            }
            return true;
        }
    }
}
