/*
 * Provides SM3 hashing plus SM2 signing and verification on the sm2p256v1 curve through
 * BouncyCastle, with keys and signatures passed as text. Signing parses a hex private scalar and
 * calls SignSm3WithSm2Asn1Rs with the UTF-8 message and user ID. It then turns the DER-encoded (r,
 * s) sequence into a 64-byte r||s block and returns that as Base64. Verification runs the reverse
 * path: the Base64 r||s is passed through RsPlainByteArrayToAsn1 and checked by
 * VerifySm3WithSm2Asn1Rs against a public point decoded from hex. Every key built here shares the
 * static curve and domain parameters.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.GM;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Utilities.Encoders;
using System;
using System.Text;

namespace NORVADEX.Pay.EvroLin.PINGAN
{
   public partial class SmUtil
    {
        /// <summary>
        /// Loaded once per process; both key builders take the curve from here.
        /// </summary>
        private static readonly X9ECParameters x9ECParameters = GMNamedCurves.GetByName("sm2p256v1");
        /// <summary>
        /// Domain built from the curve, base point G and order N; every private and public key
        /// parameter object reuses this instance.
        /// </summary>
        private static readonly ECDomainParameters ecDomainParameters = new ECDomainParameters(x9ECParameters.Curve, x9ECParameters.G, x9ECParameters.N);
        /// <summary>
        /// 32 bytes is 256 bits. It is the SM3 digest size, the fixed width of r and of s, and a
        /// quarter of the raw public key's hex length (128 hex chars).
        /// </summary>
        private const int RS_LEN = 32;

        /// <summary>
        /// SM3摘要生成
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        public static string GenerateSM3Digest(string src)
        {
            byte[] srcData = Encoding.UTF8.GetBytes(src);
            SM3Digest digest = new SM3Digest();
            // The whole UTF-8 input is hashed in one update, so an empty string still yields a
            // 32-byte digest.
            digest.BlockUpdate(srcData, 0, srcData.Length);
            byte[] hash = new byte[RS_LEN];
            digest.DoFinal(hash, 0);
            // Result is always 64 uppercase hex characters.
            return Hex.ToHexString(hash).ToUpper();
        }

        /// <summary>
        /// SM2签名
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="userId"></param>
        /// <param name="privateKey"></param>
        /// <returns></returns>
        public static string SignSm3WithSm2(string msg, string userId, string privateKey)
        {
            var privateKeyParameters = GetPrivateKeyFromD(privateKey);
            return Convert.ToBase64String(SignSm3WithSm2(System.Text.Encoding.UTF8.GetBytes(msg), Encoding.UTF8.GetBytes(userId), privateKeyParameters));
        }

        /// <summary>
        /// 私钥
        /// </summary>
        /// <param name="privateKey"></param>
        /// <returns></returns>
        private static ECPrivateKeyParameters GetPrivateKeyFromD(String privateKey)
        {
            // The key text is read as a base-16 scalar d, so it must contain only hex digits.
            BigInteger d = new BigInteger(privateKey, 16);
            return new ECPrivateKeyParameters(d, ecDomainParameters);
        }

        /// <summary>
        /// 签名
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="userId"></param>
        /// <param name="privateKey"></param>
        /// <returns></returns>
        private static byte[] SignSm3WithSm2(byte[] msg, byte[] userId, ECPrivateKeyParameters privateKey)
        {
            // The DER signature is reshaped into plain r||s before the public method
            // Base64-encodes it.
            return RsAsn1ToPlainByteArray(SignSm3WithSm2Asn1Rs(msg, userId, privateKey));
        }

        /// <summary>
        /// 解析签名值R及S并拼接
        /// </summary>
        /// <param name="rsDer"></param>
        /// <returns></returns>
        private static byte[] RsAsn1ToPlainByteArray(byte[] rsDer)
        {
            // Element 0 of the DER sequence is r and element 1 is s.
            Asn1Sequence seq = Asn1Sequence.GetInstance(rsDer);
            byte[] r = BigIntToFixedLengthBytes(DerInteger.GetInstance(seq[0]).Value);
            byte[] s = BigIntToFixedLengthBytes(DerInteger.GetInstance(seq[1]).Value);
            byte[] result = new byte[RS_LEN * 2];
            Array.Copy(r, 0, result, 0, r.Length);
            // s always starts at offset 32, even when it was shorter and got padded, so a verifier
            // can split the block at the midpoint.
            Array.Copy(s, 0, result, RS_LEN, s.Length);
            return result;
        }

        /// <summary>
        ///  BigInteger转为固定长度的byte数组
        /// </summary>
        /// <param name="rOrS"></param>
        /// <returns></returns>
        private static byte[] BigIntToFixedLengthBytes(BigInteger rOrS)
        {
            // for sm2p256v1, n is 00fffffffeffffffffffffffffffffffff7203df6b21c6052b53bbf40939d54123,
            // r and s are the result of mod n, so they should be less than n and have length<=32
            byte[] rs = rOrS.ToByteArrayUnsigned();
            if (rs.Length == RS_LEN)
            {
                return rs;
            }
            else if (rs.Length > RS_LEN)
            {
                // A value longer than 32 bytes cannot fit its half of the r||s block, so signing
                // is aborted.
                throw new Exception("err rs: " + Hex.ToHexString(rs));
            }
            else
            {
                byte[] tmp = new byte[RS_LEN];
                // Left-pads with zeros to keep the big-endian value: a 31-byte r gets one leading
                // 0x00 and fills bytes 1 to 31 of the buffer.
                Array.Copy(rs, 0, tmp, RS_LEN - rs.Length, rs.Length);
                return tmp;
            }
        }

        #region 验签
        /// <summary>
        /// SM2验签
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="userId"></param>
        /// <param name="rs"></param>
        /// <param name="publicKey"></param>
        /// <returns></returns>
        public static bool VerifySm3WithSm2(string msg, string userId, string rs, string publicKey)
        {
            var publicKeyParameters = GetPublicKeyFromPoint(publicKey);
            // The signature string must be the Base64 of the 64-byte r||s block that
            // SignSm3WithSm2 produces; the message and user ID must match the signer's UTF-8 text.
            return VerifySm3WithSm2(System.Text.Encoding.UTF8.GetBytes(msg), Encoding.UTF8.GetBytes(userId), Convert.FromBase64String(rs), publicKeyParameters);
        }

        /// <summary>
        /// SM2验签
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="userId"></param>
        /// <param name="rs"></param>
        /// <param name="publicKey"></param>
        /// <returns></returns>
        private static bool VerifySm3WithSm2(byte[] msg, byte[] userId, byte[] rs, ECPublicKeyParameters publicKey)
        {
            return VerifySm3WithSm2Asn1Rs(msg, userId, RsPlainByteArrayToAsn1(rs), publicKey);
        }

        /// <summary>
        /// 公钥
        /// </summary>
        /// <param name="pubKey"></param>
        /// <returns></returns>
        private static ECPublicKeyParameters GetPublicKeyFromPoint(String pubKey)
        {
            // A 128-hex-char key is a bare X||Y pair, so the 04 uncompressed-point prefix is
            // added. A key of any other length is decoded exactly as given, so a key that already
            // has its prefix also works.
            if (pubKey.Length == RS_LEN * 4)
            {
                pubKey = "04" + pubKey;
            }
            return new ECPublicKeyParameters(x9ECParameters.Curve.DecodePoint(Hex.Decode(pubKey)), ecDomainParameters);
        }

        #endregion
    }
}
