using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace NORVADEX.Pay.EvroLin.JDPay
{
    public static class Security
    {
        public static string UGetMd5Str(string sSource)
        {
            byte[] result = System.Security.Cryptography.MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(sSource));

            StringBuilder strBuilder = new StringBuilder();

            for (int i = 0; i < result.Length; i++)
            {
                strBuilder.Append(result[i].ToString("x2"));
            }
            return strBuilder.ToString();
        }

        /// <summary>
        /// ECB加密方式
        /// （不安全，因为相同的原文加密出来的信息是一样的，容易被破解）
        /// </summary>
        /// <param name="key"></param>
        /// <param name="iv"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static byte[] Des3EncodeECB(byte[] key, byte[] iv, byte[] data)
        {
            try
            {
                // Create a MemoryStream.
                MemoryStream ms = new MemoryStream();
                // Create a new DES object.
                TripleDESCryptoServiceProvider DES = new TripleDESCryptoServiceProvider();
                DES.Mode = CipherMode.ECB;//加密模式
                DES.Padding = PaddingMode.PKCS7;//填充方式
                // Create a CryptoStream using the MemoryStream and the passed key and initialization vector (IV).
                CryptoStream encStream = new CryptoStream(ms, DES.CreateEncryptor(key, iv), CryptoStreamMode.Write);
                // Write the byte array to the crypto stream and flush it.
                encStream.Write(data, 0, data.Length);
                encStream.FlushFinalBlock();
                // Get an array of bytes from the
                // MemoryStream that holds the
                // encrypted data.
                byte[] ret = ms.ToArray();
                // Close the streams.
                encStream.Close();
                ms.Close();

                // Return the encrypted buffer.
                return ret;
            }
            catch (CryptographicException e)
            {
                Console.WriteLine("A Cryptographic error occurred: {0}", e.Message);
                return null;
            }
        }
        /// <summary>
        /// ECB解密方式
        /// </summary>
        /// <param name="key"></param>
        /// <param name="iv"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static byte[] Des3DecodeECB(byte[] key, byte[] iv, byte[] data)
        {
            try
            {
                // Create a new MemoryStream using the passed
                // array of encrypted data.
                MemoryStream ms = new MemoryStream(data);
                TripleDESCryptoServiceProvider DES = new TripleDESCryptoServiceProvider();
                DES.Mode = CipherMode.ECB;
                DES.Padding = PaddingMode.PKCS7;// 16位用Zeros,其它用pkcs7。无此项补0会导致解码出问题

                CryptoStream DESDecrypt = new CryptoStream(ms, DES.CreateDecryptor(key, iv), CryptoStreamMode.Read);
                byte[] result = new byte[data.Length];
                int total = 0, n;
                while ((n = DESDecrypt.Read(result, total, result.Length - total)) > 0) total += n;

                // Return the decrypted data.
                return result;
            }
            catch (CryptographicException e)
            {
                Console.WriteLine("A Cryptographic error occurred: {0}", e.Message);
                return null;
            }
        }
        /// <summary>
        /// CBC加密方式（安全，记得初始化向量同样需要The value为8 or 16 bytes.）
        /// </summary>
        /// <returns></returns>
        public static byte[] Des3EncodeCBC(byte[] key, byte[] iv, byte[] data)
        {
            try
            {
                // Create a MemoryStream.
                MemoryStream ms = new MemoryStream();
                // Create a new DES object.
                TripleDESCryptoServiceProvider DES = new TripleDESCryptoServiceProvider();
                DES.Mode = CipherMode.CBC;//加密模式
                DES.Padding = PaddingMode.PKCS7;//填充方式
                // Create a CryptoStream using the MemoryStream and the passed key and initialization vector (IV).
                CryptoStream encStream = new CryptoStream(ms, DES.CreateEncryptor(key, iv), CryptoStreamMode.Write);
                // Write the byte array to the crypto stream and flush it.
                encStream.Write(data, 0, data.Length);
                encStream.FlushFinalBlock();
                // Get an array of bytes from the
                // MemoryStream that holds the
                // encrypted data.
                byte[] ret = ms.ToArray();
                // Close the streams.
                encStream.Close();
                ms.Close();

                // Return the encrypted buffer.
                return ret;
            }
            catch (CryptographicException e)
            {
                Console.WriteLine("A Cryptographic error occurred: {0}", e.Message);
                return null;
            }
        }
        /// <summary>
        /// CBC解密方式
        /// </summary>
        /// <param name="key"></param>
        /// <param name="iv"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static byte[] Des3DecodeCBC(byte[] key, byte[] iv, byte[] data)
        {
            try
            {
                // Create a new MemoryStream using the passed
                // array of encrypted data.
                MemoryStream ms = new MemoryStream(data);
                TripleDESCryptoServiceProvider DES = new TripleDESCryptoServiceProvider();
                DES.Mode = CipherMode.CBC;
                DES.Padding = PaddingMode.PKCS7;// 16位用Zeros,其它用pkcs7。无此项补0会导致解码出问题

                CryptoStream DESDecrypt = new CryptoStream(ms, DES.CreateDecryptor(key, iv), CryptoStreamMode.Read);
                byte[] result = new byte[data.Length];
                int total = 0, n;
                while ((n = DESDecrypt.Read(result, total, result.Length - total)) > 0) total += n;

                // Return the decrypted data.
                return result;
            }
            catch (CryptographicException e)
            {
                Console.WriteLine("A Cryptographic error occurred: {0}", e.Message);
                return null;
            }
        }


        #region -- 辅助方法  --
        /**
         * 二进制数组转十六进制字符串
         */
        public static String parseByte2HexStr(byte[] buf)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < buf.Length; i++)
            {
                String hex = string.Format("{0:X}", (buf[i] & 0xFF));
                if (hex.Length == 1)
                {
                    hex = '0' + hex;
                }
                sb.Append(hex);
            }
            return sb.ToString();
        }

        /**
         * 十六进制字符串转二进制数组
         */
        public static byte[] parseHexStr2Byte(String hexStr)
        {
            if (hexStr.Length < 1)
            {
                return null;
            }
            byte[] result = new byte[hexStr.Length / 2];
            for (int i = 0; i < hexStr.Length / 2; i++)
            {
                int high = Convert.ToInt32(hexStr.Substring(i * 2, 1), 16);
                int low = Convert.ToInt32(hexStr.Substring(i * 2 + 1, 1), 16);
                result[i] = (byte)(high * 16 + low);
            }
            return result;
        }
        #endregion

        #region -- 实际应用的方法 --

        /// <summary>
        /// 根据报文密钥Key加密字符串
        /// </summary>
        /// <param name="inStr">需要加密的字符串</param>
        /// <param name="deskey">秘钥</param>
        /// <returns></returns>
        public static string UGetDes3EncryptStr(string inStr, string deskey)
        {
            byte[] key = Convert.FromBase64String(deskey);
            byte[] iv = new byte[8] { 1, 2, 3, 4, 5, 6, 7, 8 };
            byte[] data = Encoding.UTF8.GetBytes(inStr);

            //3des加密，返回
            return parseByte2HexStr(Des3EncodeECB(key, iv, data)).ToLower();
        }
        /// <summary>
        /// 根据报文密钥解密字符串
        /// </summary>
        /// <param name="inStr">需要解密的字符串</param>
        /// <param name="deskey">秘钥</param>
        /// <returns></returns>
        public static string UGetDes3DecryptStr(string inStr, string deskey)
        {
            byte[] key = Convert.FromBase64String(deskey);
            byte[] iv = new byte[8] { 1, 2, 3, 4, 5, 6, 7, 8 };
            byte[] data = parseHexStr2Byte(inStr);

            //3des解密，返回
            byte[] res = Des3DecodeECB(key, iv, data);
            return System.Text.Encoding.UTF8.GetString(res).Replace("\0", "");
        }
        #endregion
    }

}
