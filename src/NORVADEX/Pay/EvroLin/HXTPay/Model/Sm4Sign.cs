/*
 * Holds an SM4 key, a direction, an encoding flag and a text, and encrypts or decrypts that text
 * with SM4 in ECB mode with PKCS7 padding through BouncyCastle. Both public methods read the
 * instance's properties and share Crypt, which differs only in its direction flag.
 */
using System;
using System.Text;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Utilities.Encoders;

namespace NORVADEX.Pay.EvroLin.HXTPay.Model
{
    /// <summary>
    /// SM4 加解密方式
    /// </summary>
    public enum Sm4CryptoEnum
    {
        ENCRYPT = 1,
        DECRYPT = 0
    }

    /// <summary>
    /// SM4 ECB 加解密(PKCS7 填充)。isHexString 为 true 时密钥为十六进制串, 密文以大写十六进制表示; 否则密钥取 UTF-8 字节, 密文为 Base64
    /// </summary>
    public class Sm4Sign
    {
        public string key { get; set; }
        public Sm4CryptoEnum mode { get; set; }
        public bool isHexString { get; set; }
        public string data { get; set; }

        public Sm4Sign(string key, Sm4CryptoEnum mode, bool isHexString, string data)
        {
            this.key = key;
            this.mode = mode;
            this.isHexString = isHexString;
            this.data = data;
        }

        private static byte[] Crypt(Sm4Sign s, bool forEncryption, byte[] input)
        {
            // SM4 takes a 128-bit key, so the key must be 32 hex digits when isHexString is true,
            // or text of 16 UTF-8 bytes otherwise.
            byte[] keyBytes = s.isHexString ? Hex.Decode(s.key) : Encoding.UTF8.GetBytes(s.key);
            var cipher = new PaddedBufferedBlockCipher(new SM4Engine(), new Pkcs7Padding());
            cipher.Init(forEncryption, new KeyParameter(keyBytes));
            return cipher.DoFinal(input);
        }

        /// <summary>
        /// 加密(ECB)
        /// </summary>
        public static string EncryptECB(Sm4Sign s)
        {
            byte[] result = Crypt(s, true, Encoding.UTF8.GetBytes(s.data));
            // PKCS7 pads a 6-byte password to one 16-byte block, which becomes 32 uppercase hex
            // characters, or 24 Base64 characters when isHexString is false.
            return s.isHexString ? Hex.ToHexString(result).ToUpper() : Convert.ToBase64String(result);
        }

        /// <summary>
        /// 解密(ECB)
        /// </summary>
        public static string DecryptECB(Sm4Sign s)
        {
            // The flag that chose the key encoding also chooses how data is decoded, so data must
            // be in the form EncryptECB produced with the same flag.
            byte[] input = s.isHexString ? Hex.Decode(s.data) : Convert.FromBase64String(s.data);
            return Encoding.UTF8.GetString(Crypt(s, false, input));
        }
    }
}
