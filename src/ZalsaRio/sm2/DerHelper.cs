/*
 * Converts an SM2 signature between its r and s values and a hex string of its DER form: a 0x30
 * sequence holding two 0x02 integers. Encode sizes each integer as 32 or 33 bytes and writes the
 * header, then AddItem places r and s right-aligned. Decode walks the same layout back and reduces
 * each integer to 32 bytes before building a Signature. Hex text is produced and parsed by
 * StringUtils.
 */
namespace ZalsaRio.sm2
{
    using System;
    using ZalsaRio.common.util;
    using Org.BouncyCastle.Math;
    using Org.BouncyCastle.Security;

    public static class DerHelper
    {
        //根据Signature的R和S构造DER编码
        public static string Encode(Signature signature)
        {
            byte[] r = signature.GetR().ToByteArray();
            byte[] s = signature.GetS().ToByteArray();

            // Six bytes cover the sequence tag and length plus a tag and length for each integer;
            // for example, a 33-byte r and a 32-byte s give 71 bytes, with 69 written as the
            // sequence length.
            int length = 6;
            if (r.Length == 32 && r[0] >= 0x80 || r.Length == 33)
            {
                length += 33;
            }
            else
            {
                length += 32;
            }

            if (s.Length == 32 && s[0] > 0x80 || s.Length == 33)
            {
                length += 33;
            }
            else
            {
                length += 32;
            }

            byte[] buffer = InitBuffer(length);

            int position = 0;
            buffer[position++] = 0x30;
            buffer[position++] = (byte)(length - 2);

            position = AddItem(buffer, r, position);
            AddItem(buffer, s, position);

            return StringUtils.Bytes2Hex(buffer);
        }


        private static int AddItem(byte[] dest, byte[] buffer, int position)
        {
            int pos = position;
            dest[pos++] = 0x02;
            if (buffer.Length == 32 && buffer[0] >= 0x80 || buffer.Length == 33)
            {
                dest[pos++] = 0x21;
                Array.Copy(buffer, 0, dest, pos + 33 - buffer.Length, buffer.Length); //高位补0x00
            }
            else
            {
                dest[pos++] = 0x20;
                Array.Copy(buffer, 0, dest, pos + 32 - buffer.Length, buffer.Length); //高位补0x00
            }

            // Returns the index just past this integer, computed from the length byte written
            // above (33 or 32).
            return pos + dest[pos - 1];
        }

        private static byte[] InitBuffer(int length)
        {
            byte[] buffer = new byte[length];

            for (int i = 0; i < buffer.Length; i++)
            {
                buffer[i] = 0;
            }

            return buffer;
        }

        //从DER编码的签名decode得到Signature对象 DER是ASN.1编码基础上的子集
        public static Signature Decode(string hex)
        {
            byte[] buffer = StringUtils.Hex2Bytes(hex);

            if (buffer[0] != 0x30)
            {
                throw new SignatureException();
            }

            var length = buffer[1];
            if (buffer.Length - 2 != length)
            {
                throw new SignatureException();
            }

            // Index 3 skips 0x30, the sequence length and the first 0x02 tag, landing on r's
            // length byte; adding 2 + vlength below skips the value and the next tag to reach s's
            // length byte.
            int position = 3;
            BigInteger[] bigInteger = new BigInteger[2];

            for (int i = 0; i < 2; i++)
            {
                byte vlength = buffer[position];
                byte[] valueBytes = new byte[32];

                // A 33-byte value keeps only its last 32 bytes, dropping the leading sign byte;
                // shorter values are right-aligned with zero bytes ahead of them.
                if (vlength > 32)
                {
                    Array.Copy(buffer, position + 1 + vlength - 32, valueBytes, 0, 32);
                }
                else
                {
                    Array.Copy(buffer, position + 1, valueBytes, 32 - vlength, vlength);
                }

                bigInteger[i] = new BigInteger(StringUtils.Bytes2Hex(valueBytes), 16);
                position = position + 2 + vlength;
            }

            return new Signature(bigInteger[0], bigInteger[1]);
        }
    }
}
