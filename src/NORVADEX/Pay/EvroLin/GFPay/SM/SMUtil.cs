/*
 * Wraps BouncyCastle SM2 and SM4 primitives for the gateway's message protection: SM2 signs
 * requests with the merchant private key and encrypts a random SM4 key under the platform public
 * key, and SM4-CBC encrypts the request JSON itself. SM2 ciphertext is converted between the
 * engine's C1C2C3 layout and the C1C3C2 layout in both directions by one swap helper. Keys are
 * passed in on each call; the only shared state is the static sm2p256v1 domain.
 */
using System;
using System.Text;
using Org.BouncyCastle.Asn1.GM;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;

namespace NORVADEX.Pay.EvroLin.GFPay.SM
{
    /// <summary>
    /// SM2 国密工具（sm2p256v1）：私钥为十六进制 D 值，公钥为 04||X||Y 原始字节；密文为 C1C3C2
    /// </summary>
    public class SM2Util
    {
        private static readonly X9ECParameters x9 = GMNamedCurves.GetByName("sm2p256v1");
        /// <summary>
        /// Built once from the named curve and reused by every key object below.
        /// </summary>
        private static readonly ECDomainParameters domain = new ECDomainParameters(x9.Curve, x9.G, x9.N, x9.H);

        /// <summary>
        /// 从 DER 编码的公钥（SubjectPublicKeyInfo）取出 04||X||Y
        /// </summary>
        public static byte[] GetPublicKeyFormDER(byte[] der)
        {
            ECPublicKeyParameters key = (ECPublicKeyParameters)PublicKeyFactory.CreateKey(der);
            // false asks for the uncompressed encoding, 65 bytes: 0x04 followed by the 32-byte X
            // and Y, the form Encrypt expects.
            return key.Q.GetEncoded(false);
        }

        /// <summary>
        /// SM3withSM2 签名（默认用户ID），返回 Base64 的 DER 签名
        /// </summary>
        public static string Sign(string data, string privateKeyHex)
        {
            SM2Signer signer = new SM2Signer();
            // The hex D value is parsed as a positive big integer; a fresh random source feeds
            // each signature, so signing the same text twice gives different bytes.
            signer.Init(true, new ParametersWithRandom(new ECPrivateKeyParameters(new BigInteger(privateKeyHex, 16), domain), new SecureRandom()));
            byte[] msg = Encoding.UTF8.GetBytes(data);
            signer.BlockUpdate(msg, 0, msg.Length);
            return Convert.ToBase64String(signer.GenerateSignature());
        }

        /// <summary>
        /// 公钥加密，返回 C1C3C2
        /// </summary>
        public static byte[] Encrypt(byte[] publicKey, byte[] data)
        {
            SM2Engine engine = new SM2Engine();
            engine.Init(true, new ParametersWithRandom(new ECPublicKeyParameters(x9.Curve.DecodePoint(publicKey), domain), new SecureRandom()));
            byte[] c1c2c3 = engine.ProcessBlock(data, 0, data.Length);
            // The engine emits C1C2C3; with a 16-byte SM4 key the output is 65+16+32 = 113 bytes,
            // and Swap moves the digest from offset 81 to offset 65, pushing C2 to offset 97.
            return Swap(c1c2c3, data.Length, true);
        }

        /// <summary>
        /// 私钥解密 C1C3C2 密文
        /// </summary>
        public static byte[] Decrypt(byte[] privateKey, byte[] data)
        {
            SM2Engine engine = new SM2Engine();
            // Here the key is raw big-endian bytes read as unsigned, whereas Sign takes hex text.
            engine.Init(false, new ECPrivateKeyParameters(new BigInteger(1, privateKey), domain));
            // C2 length is whatever remains after the 65-byte C1 and 32-byte C3, so input shorter
            // than 97 bytes gives a negative length and Array.Copy throws.
            byte[] c1c2c3 = Swap(data, data.Length - C1Length - C3Length, false);
            return engine.ProcessBlock(c1c2c3, 0, c1c2c3.Length);
        }

        /// <summary>
        /// Size of an uncompressed sm2p256v1 point.
        /// </summary>
        private const int C1Length = 65;
        /// <summary>
        /// Size of the SM3 digest.
        /// </summary>
        private const int C3Length = 32;

        /// <summary>
        /// C1C2C3 与 C1C3C2 互换
        /// </summary>
        private static byte[] Swap(byte[] src, int c2Length, bool toC1C3C2)
        {
            // Output has the same length as the input; C1 is copied unchanged and only the C2 and
            // C3 segments trade places after it.
            byte[] result = new byte[src.Length];
            Array.Copy(src, 0, result, 0, C1Length);
            if (toC1C3C2)
            {
                Array.Copy(src, C1Length + c2Length, result, C1Length, C3Length);
                Array.Copy(src, C1Length, result, C1Length + C3Length, c2Length);
            }
            else
            {
                Array.Copy(src, C1Length + C3Length, result, C1Length, c2Length);
                Array.Copy(src, C1Length, result, C1Length + c2Length, C3Length);
            }
            return result;
        }
    }

    /// <summary>
    /// SM4 国密工具（CBC，PKCS7 填充）
    /// </summary>
    public class SM4Util
    {
        /// <summary>
        /// 随机生成密钥
        /// </summary>
        /// <param name="keySize">位数，128</param>
        public static byte[] GenerateKey(int keySize)
        {
            // Bits to bytes: 128 gives a 16-byte key, one SM4 block.
            byte[] key = new byte[keySize / 8];
            new SecureRandom().NextBytes(key);
            return key;
        }

        public static byte[] EncryptCBC(byte[] data, byte[] key, byte[] iv)
        {
            return Process(true, data, key, iv);
        }

        public static byte[] DecryptCBC(byte[] data, byte[] key, byte[] iv)
        {
            return Process(false, data, key, iv);
        }

        private static byte[] Process(bool forEncryption, byte[] data, byte[] key, byte[] iv)
        {
            PaddedBufferedBlockCipher cipher = new PaddedBufferedBlockCipher(new CbcBlockCipher(new SM4Engine()), new Pkcs7Padding());
            cipher.Init(forEncryption, new ParametersWithIV(new KeyParameter(key), iv));
            // Encryption pads with PKCS7 to the next 16-byte multiple and adds a whole block when
            // the input is already aligned, so 32 bytes in gives 48 out; decryption strips that
            // padding.
            return cipher.DoFinal(data);
        }
    }
}
