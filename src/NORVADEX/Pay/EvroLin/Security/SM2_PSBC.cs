/*
 * Computes SM3 digests and SM2 signatures over fixed curve parameters with BouncyCastle, and
 * exposes them to callers as strings through SignHeper. Signing turns a hex private key d into the
 * public point dG, hashes the constant USER_ID and that point into Z, hashes Z followed by the
 * UTF-8 data with SM3, then loops over random nonces until r and s are acceptable; it returns the
 * pair DER-encoded and then Base64-encoded. Verification rebuilds the public point from hex x and
 * y, recomputes the same hash and checks a Base64 DER signature against it. Both paths use the
 * class's curve, base point and key-pair generator fields.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Math.EC;
using Org.BouncyCastle.Utilities.Encoders;
using System;
using System.Text;


namespace NORVADEX.Pay.EvroLin.Security
{
    /// <summary>
    /// Static wrappers that take keys as hex strings and data as text. Each call creates a fresh
    /// SM2_PSBC and sets sError to an empty string, so failures show up only as exceptions or a
    /// false result.
    /// </summary>
    public static class SignHeper
    {
        /// <summary>
        /// 对数据取SM3摘要
        /// </summary>
        /// <param name="data">待计算摘要的数据</param>
        /// <returns>数据的SM3摘要值</returns>
        public static string ToSM3HexStr(string data)
        {
            var sourceData = System.Text.Encoding.UTF8.GetBytes(data);
            var sm3digest = new SM3Digest();
            sm3digest.BlockUpdate(sourceData, 0, sourceData.Length);
            var hash = new byte[sm3digest.GetDigestSize()];
            sm3digest.DoFinal(hash, 0);
            // An SM3 digest is 32 bytes, so the result is 64 lowercase hex characters.
            return Org.BouncyCastle.Utilities.Encoders.Hex.ToHexString(hash);
        }


        /// <summary>
        /// 进行SM2签名
        /// </summary>
        /// <param name="_priKey"></param>
        /// <param name="_sourceData"></param>
        /// <param name="sError"></param>
        /// <returns></returns>
        public static string SM2Sign(string _priKey, string _sourceData, out string sError)
        {
            sError = "";
            var sm2 = new SM2_PSBC();
            var data = sm2.SM2Sign(SM2_PSBC.hexStringToBytes(_priKey), Encoding.UTF8.GetBytes(_sourceData));

            // The inner SM2Sign returns Base64 text as bytes, so decoding them as UTF-8 gives the
            // Base64 signature string. Because r and s are kept to 32 or 33 bytes each, the DER is
            // 70 to 72 bytes and the string is 96 characters.
            return Encoding.UTF8.GetString(data);
        }

        /// <summary>
        /// 进行SM2验签
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="_sourceData">验签原文</param>
        /// <param name="_signData">验签签名</param>
        /// <param name="sError"></param>
        /// <returns></returns>
        public static bool SM2Verify(string x, string y, string _sourceData, string _signData, out string sError)
        {
            sError = "";
            var sm2 = new SM2_PSBC();
            // Spaces are stripped so that grouped hex such as "AB CD" still parses. Each
            // coordinate must give at least 32 bytes (64 hex digits), because SM2_PSBC.SM2Verify
            // copies exactly 32 bytes from each.
            var xd = SM2_PSBC.hexStringToBytes(x.Replace(" ", ""));
            var yd = SM2_PSBC.hexStringToBytes(y.Replace(" ", ""));
            var sourceData = System.Text.UTF8Encoding.UTF8.GetBytes(_sourceData);
            // The signature text is passed as its UTF-8 bytes because the inner method
            // Base64-decodes them itself.
            var signData = System.Text.UTF8Encoding.UTF8.GetBytes(_signData);

            return sm2.SM2Verify(xd, yd, sourceData, signData);
        }
    }

    public partial class SM2_PSBC
    {
        //BigInteger对象a和b


        //SM2算法呢使用的素数p是
        //FFFFFFFE FFFFFFFF FFFFFFFF FFFFFFFF FFFFFFFF FFFFFFFF FFFFFFFF 00000000 FFFFFFFF FFFFFFFF FFFFFFFF
        private static readonly BigInteger a = new BigInteger("FFFFFFFEFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF00000000FFFFFFFFFFFFFFFC", 16);
        /// <summary>
        /// Curve coefficients a and b, the base point (gx, gy), the order n and the prime p are
        /// parsed from hex with radix 16. sm2GetZ hashes a, b, gx and gy, and the signing and
        /// verifying arithmetic reduces modulo n.
        /// </summary>
        private static readonly BigInteger b = new BigInteger("28E9FA9E9D9F5E344D5A9E4BCF6509A7F39789F515AB8F92DDBCBD414D940E93", 16);
        private static readonly BigInteger gx = new BigInteger("32C4AE2C1F1981195F9904466A39C9948FE30BBFF2660BE1715A4589334C74C7", 16);
        private static readonly BigInteger gy = new BigInteger("BC3736A2F4F6779C59BDCEE36B692153D0A9877CC62A474002DF32E52139F0A0", 16);
        private static readonly BigInteger n = new BigInteger("FFFFFFFEFFFFFFFFFFFFFFFFFFFFFFFF7203DF6B21C6052B53BBF40939D54123", 16);
        private static readonly BigInteger p = new BigInteger("FFFFFFFEFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF00000000FFFFFFFFFFFFFFFF", 16);
        /// <summary>
        /// Signer and verifier both hash this same ID into Z. A peer that uses a different ID gets
        /// a different digest, and verification fails.
        /// </summary>
        private static readonly string USER_ID = "1234567812345678";

        ECFieldElement ecc_gx_fieldelement;
        ECFieldElement ecc_gy_fieldelement;
        /// <summary>
        /// 将HEX格式数据转换为字节数组
        /// </summary>
        /// <param name="hexString"></param>
        /// <returns></returns>
        public static byte[] hexStringToBytes(String hexString)
        {
            if (hexString == null || hexString.Equals(""))
            {
                return null;
            }
            hexString = hexString.ToUpper();
            // Integer halving drops a trailing odd character: "0aF" uppercases to "0AF", length
            // becomes 1, and the result is the single byte 0x0A.
            int length = hexString.Length / 2;
            char[] hexChars = hexString.ToCharArray();
            byte[] d = new byte[length];
            for (int i = 0; i < length; i++)
            {
                int pos = i * 2;
                d[i] = (byte)(charToByte(hexChars[pos]) << 4 | charToByte(hexChars[pos + 1]));
            }
            return d;
        }

        /// <summary>
        /// 将字符转换为字节
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        public static byte charToByte(char c)
        {
            // Looks the character up in the uppercase digit string, which is why hexStringToBytes
            // uppercases first. A character outside 0-9A-F gives IndexOf -1, which the unchecked
            // cast turns into 0xFF.
            return (byte)"0123456789ABCDEF".IndexOf(c);
        }

        /// <summary>
        /// 计算用户标识摘要Z
        /// </summary>
        /// <param name="userId">用户ID</param>
        /// <param name="userKey">公钥</param>
        /// <returns></returns>
        byte[] sm2GetZ(byte[] userId, ECPoint userKey)
        {
            SM3Digest sm3 = new SM3Digest();
            //获取对应的字节长度的系数
            int len = userId.Length * 8;
            //8位转换为规定格式
            sm3.Update((byte)(len >> 8 & 0xFF));
            // The ID's length in bits goes in first, as two big-endian bytes. For the 16-byte
            // USER_ID, len is 128, which gives 0x00 then 0x80.
            sm3.Update((byte)(len & 0xFF));
            //将转换好的数字串添加进去到sm3中
            sm3.BlockUpdate(userId, 0, userId.Length);
            //预备一些bytes数组
            byte[] bytes = a.ToByteArray();
            //取a的值存放的字符串到sm3中
            sm3.BlockUpdate(bytes, bytes.Length - 32, 32);
            //取b的值存放的字符串到sm3中
            bytes = b.ToByteArray();
            // ToByteArray is signed, so a value whose top bit is set, such as a, gets a leading
            // zero byte and is 33 bytes long. Taking the last 32 bytes drops that byte and gives a
            // 32-byte encoding for each constant.
            sm3.BlockUpdate(bytes, bytes.Length - 32, 32);
            //同理取gx值存放到sm3中
            bytes = gx.ToByteArray();
            sm3.BlockUpdate(bytes, bytes.Length - 32, 32);
            //同理取gy值存放到sm3中
            bytes = gy.ToByteArray();
            sm3.BlockUpdate(bytes, bytes.Length - 32, 32);
            //同理取XCoord.ToBigInteger()值存放到sm3中
            bytes = userKey.Normalize().XCoord.GetEncoded();
            // Normalize converts the point to affine coordinates, so XCoord and YCoord are the
            // real x and y rather than projective values. GetEncoded gives them at field size.
            sm3.BlockUpdate(bytes, bytes.Length - 32, 32);
            //同理取YCoord.ToBigInteger()值存放到sm3中
            bytes = userKey.Normalize().YCoord.GetEncoded();
            sm3.BlockUpdate(bytes, bytes.Length - 32, 32);
            //创建一个空的byte数组，用来存放摘要结果
            byte[] md = new byte[sm3.GetDigestSize()];
            sm3.DoFinal(md, 0);
            //将获得的字节数组作为返回值返回
            return md;
        }

        BigInteger[] sm2Sign(byte[] md, BigInteger userD)
        {

            // e is the SM3 hash read as an unsigned big-endian integer; the sign argument 1 keeps
            // a hash with its top bit set positive.
            BigInteger e = new BigInteger(1, md);
            BigInteger k = null;
            ECPoint kp = null;
            BigInteger r = null;
            BigInteger s = null;
            while (true)
            {
                //该对象用于生成密钥对
                AsymmetricCipherKeyPair keypair = ecc_key_pair_generator.GenerateKeyPair();
                // Each pass draws a fresh random key pair: its private scalar is the nonce k, and
                // its public point kG supplies x1.
                ECPrivateKeyParameters ecpriv = (ECPrivateKeyParameters)keypair.Private;
                ECPublicKeyParameters ecpub = (ECPublicKeyParameters)keypair.Public;

                //由私钥获取大整数k
                k = ecpriv.D;
                //由公钥获取点kp
                kp = ecpub.Q;
                //r = e + x1.0
                r = e.Add(kp.XCoord.ToBigInteger());
                //r = (e + x1.0) modn
                r = r.Mod(n);
                // Draws again when r is 0, when r + k equals n, or when r has fewer than 64 hex
                // digits (r < 16^63). ToString(16) prints no leading zeros, so short values are
                // also redrawn.
                if (r.Equals(BigInteger.Zero)) continue;
                if (r.Add(k).Equals(n)) continue;
                if (r.ToString(16).Length != 64) continue;
                //(1 + dA)~-1
                BigInteger da_1 = userD.Add(BigInteger.One).ModInverse(n);
                s = r.Multiply(userD);
                s = k.Subtract(s).Mod(n);
                s = da_1.Multiply(s).Mod(n);
                // s = (1 + d)^-1 · (k − r·d) mod n. Requiring 64 hex digits for both r and s makes
                // each ToByteArray 32 or 33 bytes long, which keeps the DER lengths in encodeDer
                // below 128.
                if (!s.Equals(BigInteger.Zero) && s.ToString(16).Length == 64) break;
            }
            return new BigInteger[] { r, s };
        }

        bool sm2Verify(byte[] md, ECPoint userKey, BigInteger r, BigInteger s)
        {
            BigInteger e = new BigInteger(1, md);
            // Rejects t = 0, then computes sG + tP. For a genuine signature, the x coordinate of
            // that point plus e, mod n, gives back r.
            BigInteger t = r.Add(s).Mod(n);
            if (t.Equals(BigInteger.Zero)) return false;
            ECPoint x = ecc_point_g.Multiply(s);
            x = x.Add(userKey.Multiply(t));
            BigInteger R = e.Add(x.Normalize().XCoord.ToBigInteger()).Mod(n);
            return r.Equals(R);
        }

        private byte[] encodeDer(BigInteger R, BigInteger S)
        {
            byte[] rBytes = R.ToByteArray();
            byte[] sBytes = S.ToByteArray();
            int rlen = rBytes.Length;
            int slen = sBytes.Length;
            // Builds SEQUENCE { INTEGER r, INTEGER s } with one-byte lengths. For a 32-byte r and
            // a 33-byte s the array is 71 bytes and the sequence length byte is 69. The leading
            // zero that ToByteArray adds when the top bit is set keeps each INTEGER positive.
            byte[] csByte = new byte[6 + rlen + slen];
            csByte[0] = 0x30;
            csByte[1] = (byte)(4 + rlen + slen);
            csByte[2] = 0x02;
            csByte[3] = (byte)rlen;
            Array.Copy(rBytes, 0, csByte, 4, rlen);
            csByte[4 + rlen] = 0x02;
            csByte[5 + rlen] = (byte)slen;
            Array.Copy(sBytes, 0, csByte, 6 + rlen, slen);
            return csByte;
        }
        private BigInteger[] decodeDer(byte[] der)
        {
            // Reads only the two length bytes and skips the tag bytes, so it expects the
            // short-form layout that encodeDer produces. The unsigned BigInteger constructor
            // ignores a leading zero byte.
            int rlen = der[3];
            byte[] rbytes = new byte[rlen];
            Array.Copy(der, 4, rbytes, 0, rlen);
            int slen = der[5 + rlen];
            byte[] sBytes = new byte[slen];
            Array.Copy(der, 6 + rlen, sBytes, 0, slen);
            return new BigInteger[] { new BigInteger(1, rbytes), new BigInteger(1, sBytes) };
        }
        public byte[] SM2Sign(byte[] d, byte[] sourceData)
        {

            // d is the private scalar as unsigned big-endian bytes. The public point dG is derived
            // here because Z must include it.
            BigInteger userD = new BigInteger(1, d);
            //得到公钥
            ECPoint userKey = ecc_point_g.Multiply(userD);
            //得到用户标识摘要Z
            byte[] dataZ = sm2GetZ(System.Text.Encoding.UTF8.GetBytes(USER_ID), userKey);
            //sm3算法获得实际需要进行签名的字节数组，这里也就是摘要数据
            SM3Digest sm3 = new SM3Digest();
            // The signed digest is SM3(Z || data), so the same data under another public key or
            // user ID gives a different hash.
            sm3.BlockUpdate(dataZ, 0, dataZ.Length);
            sm3.BlockUpdate(sourceData, 0, sourceData.Length);
            byte[] hash = new byte[32];
            sm3.DoFinal(hash, 0);
            //签名操作
            BigInteger[] rs = sm2Sign(hash, userD);
            //返回编码
            return Base64.Encode(encodeDer(rs[0], rs[1]));
        }
        public bool SM2Verify(byte[] x, byte[] y, byte[] sourceData, byte[] signData)
        {
            // Builds a 65-byte uncompressed point: 0x04, then 32 bytes of x, then 32 bytes of y.
            byte[] c = new byte[65];
            c[0] = 0x04;
            Array.Copy(x, 0, c, 1, 32);
            Array.Copy(y, 0, c, 33, 32);
            ECPoint userKey = ecc_curve.DecodePoint(c);
            byte[] dataZ = sm2GetZ(System.Text.Encoding.UTF8.GetBytes(USER_ID), userKey);
            SM3Digest sm3 = new SM3Digest();
            sm3.BlockUpdate(dataZ, 0, dataZ.Length);
            sm3.BlockUpdate(sourceData, 0, sourceData.Length);
            byte[] hash = new byte[32];
            sm3.DoFinal(hash, 0);
            // signData holds Base64 text; decoding it gives the DER bytes that decodeDer splits
            // into r and s.
            byte[] rsder = Base64.Decode(signData);
            BigInteger[] rs = decodeDer(rsder);
            return sm2Verify(hash, userKey, rs[0], rs[1]);
        }
    }
}
