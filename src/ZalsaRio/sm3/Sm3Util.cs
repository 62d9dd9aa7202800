/*
 * Computes SM3 digests with BouncyCastle over a UTF-8 string, a byte array or a stream, returning
 * either the 32 raw bytes or their hex form via StringUtils. The string overload encodes the text
 * and defers to the byte-array one, while the stream overload feeds the digest in 8192-byte
 * chunks. A separate helper splits a uint into four big-endian bytes.
 */
namespace ZalsaRio.sm3
{
    using System.IO;
    using System.Text;
    using common.util;
    using Org.BouncyCastle.Crypto.Digests;

    public static class Sm3Util
    {
        public static string Sm3DigestAsString(string content)
        {
            return StringUtils.Bytes2Hex(Sm3DigestAsBytes(content));
        }

        public static byte[] Sm3DigestAsBytes(string content)
        {
            return Sm3DigestAsBytes(Encoding.UTF8.GetBytes(content));
        }
        
        public static string Sm3DigestAsString(byte[] contentBuffer)
        {
            return StringUtils.Bytes2Hex(Sm3DigestAsBytes(contentBuffer));
        }

        public static byte[] Sm3DigestAsBytes(byte[] contentBuffer)
        {
            SM3Digest sm3 = new SM3Digest();
            sm3.BlockUpdate(contentBuffer, 0, contentBuffer.Length);
            byte[] digest = new byte[32];
            sm3.DoFinal(digest, 0);

            return digest;
        }

        // SM3生成摘要（流式）
        public static string Sm3DigestAsString(Stream inputStream)
        {
            return StringUtils.Bytes2Hex(Sm3DigestAsBytes(inputStream));
        }

        public static byte[] Sm3DigestAsBytes(Stream inputStream)
        {
            int progress;

            byte[] buffer = new byte[8192];
            SM3Digest sm3 = new SM3Digest();

            // Reads until Read returns 0, hashing only the bytes actually read each time; the
            // stream is neither rewound nor closed here.
            while ((progress = inputStream.Read(buffer, 0, 8192)) > 0)
            {
                sm3.BlockUpdate(buffer, 0, progress);
            }

            byte[] digest = new byte[32];
            sm3.DoFinal(digest, 0);

            return digest;
        }

        /**
        * int类型数据转换为byte[]
        * 
        * @param i
        * @return 整型转化byte 数组
        */
        public static byte[] ToByteArray(uint i)
        {
            // Most significant byte first: 0x01020304 becomes {0x01, 0x02, 0x03, 0x04}.
            return
                    new byte[]
                            {
                                    (byte) (i >> 24),
                                    (byte) ((i & 0xFFFFFF) >> 16),
                                    (byte) ((i & 0xFFFF) >> 8),
                                    (byte) (i & 0xFF)
                            };
        }
    }
}
