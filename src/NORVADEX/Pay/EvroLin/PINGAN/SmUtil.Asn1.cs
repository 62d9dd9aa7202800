using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using System;

namespace NORVADEX.Pay.EvroLin.PINGAN
{
    /// <summary>
    /// SM2(SM3 摘要, 带用户标识)签名与验签的 DER(ASN.1 r,s)形式
    /// </summary>
    public partial class SmUtil
    {
        /// <summary>
        /// SM2 签名, 返回 DER 编码的 r,s 序列
        /// </summary>
        private static byte[] SignSm3WithSm2Asn1Rs(byte[] msg, byte[] userId, ECPrivateKeyParameters privateKey)
        {
            SM2Signer signer = new SM2Signer();
            signer.Init(true, new ParametersWithID(new ParametersWithRandom(privateKey, new SecureRandom()), userId));
            signer.BlockUpdate(msg, 0, msg.Length);
            return signer.GenerateSignature();
        }

        /// <summary>
        /// SM2 验签, sign 为 DER 编码的 r,s 序列
        /// </summary>
        private static bool VerifySm3WithSm2Asn1Rs(byte[] msg, byte[] userId, byte[] sign, ECPublicKeyParameters publicKey)
        {
            SM2Signer signer = new SM2Signer();
            signer.Init(false, new ParametersWithID(publicKey, userId));
            signer.BlockUpdate(msg, 0, msg.Length);
            return signer.VerifySignature(sign);
        }

        /// <summary>
        /// 64 字节 r||s 转为 DER 编码的 r,s 序列
        /// </summary>
        private static byte[] RsPlainByteArrayToAsn1(byte[] sign)
        {
            if (sign.Length != RS_LEN * 2)
            {
                throw new ArgumentException("err rs.");
            }
            BigInteger r = new BigInteger(1, sign, 0, RS_LEN);
            BigInteger s = new BigInteger(1, sign, RS_LEN, RS_LEN);
            return new DerSequence(new DerInteger(r), new DerInteger(s)).GetEncoded("DER");
        }
    }
}
