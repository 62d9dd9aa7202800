/*
 * Implements public-key encryption, decryption, signing and verification over the curve defined in
 * Sm2Const, with every hash routed through Sm3Hash. Encrypt derives a keystream with KDF from the
 * shared point k·P and outputs C1||C2||C3; Decrypt splits that layout apart and checks C3 before
 * returning text. Signing hashes ZA (a digest of the ID, curve and public key) joined with the
 * message, then produces (r, s). The string overloads of Sign, Verify, SignWithEncode and
 * VerifyWithEncoded all funnel to the byte-array forms, using "1234567812345678" as the ID when
 * none is given; the encoded forms add DER plus hex.
 */
using System;
using System.Linq;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Math.EC;
using ZalsaRio.sm3;
using ZalsaRio.common.util;

namespace ZalsaRio.sm2
{
    public class Sm2 : Sm2Const
    {
        /// <summary>
        /// Shared DER encoder that packs (r, s) into a sequence before SignWithEncode hex-encodes
        /// it.
        /// </summary>
        private static IDsaEncoding DsaEncoding = StandardDsaEncoding.Instance;

        /// <summary>
        /// Returns C1 (65-byte uncompressed k·G: prefix byte plus two 32-byte coordinates) || C2
        /// (input XOR keystream) || C3 (32-byte hash); e.g. a 10-byte encoded input gives 65 + 10 +
        /// 32 = 107 bytes.
        /// </summary>
        public byte[] Encrypt(string input, ECPoint publicKey)
        {
            var inputBytes = StringUtils.Str2Bytes(input);
            byte[] c1, kdf, c3;
            ECPoint x2y2;
            // Retries with a fresh k until the keystream is not all zero, since an all-zero
            // keystream would copy the plaintext unmasked into C2.
            do
            {
                var k = Random(N);
                c1 = G.Multiply(k).GetEncoded(false);

                var h = EccBcSpec.H;
                // Rejects a public key that the cofactor multiplication sends to infinity; the
                // exception carries no message.
                if (h != null && publicKey.Multiply(h).IsInfinity) throw new Exception();

                // Shared point k·P; Decrypt recovers the same point as d·C1, and normalizing gives
                // the affine coordinates that KDF and C3 depend on.
                x2y2 = publicKey.Multiply(k).Normalize();

                var z = x2y2.GetEncoded(false);
                kdf = KDF(z, inputBytes.Length);
            } while (AllZero(kdf));

            var c2Bytes = new byte[inputBytes.Length];
            for (var index = 0; index < inputBytes.Length; index++)
                c2Bytes[index] = (byte)(inputBytes[index] ^ kdf[index]);

            // C3 binds the plaintext to the shared point as hash(x2 bytes, plaintext, y2 bytes);
            // Decrypt recomputes it the same way, so the ToByteArray form of the coordinates must
            // match on both sides.
            c3 = Sm3Hash(x2y2.XCoord.ToBigInteger().ToByteArray(), inputBytes, x2y2.YCoord.ToBigInteger().ToByteArray());

            var bytes = new byte[c1.Length + c2Bytes.Length + c3.Length];
            Array.Copy(c1, 0, bytes, 0, c1.Length);
            Array.Copy(c2Bytes, 0, bytes, c1.Length, c2Bytes.Length);
            Array.Copy(c3, 0, bytes, c1.Length + c2Bytes.Length, c3.Length);

            return bytes;
        }

        /// <summary>
        /// Expects Encrypt's layout with a 65-byte uncompressed C1 and a 32-byte C3; a wrong key or
        /// altered C2 or C3 makes the recomputed C3 differ, so the method returns null rather than
        /// throwing.
        /// </summary>
        public string Decrypt(byte[] encryptData, BigInteger privateKey)
        {
            byte[] c1Bytes = new byte[65];
            Array.Copy(encryptData, 0, c1Bytes, 0, c1Bytes.Length);
            ECPoint c1 = curve.DecodePoint(c1Bytes).Normalize();

            var h = EccBcSpec.H;
            if (h != null && c1.Multiply(h).IsInfinity) throw new Exception();

            ECPoint x2y2 = c1.Multiply(privateKey).Normalize();

            var z = x2y2.GetEncoded(false);

            // C2 is whatever lies between C1 and C3; e.g. 107 bytes gives 107 - 65 - 32 = 10.
            var c2Len = encryptData.Length - 65 - DigestLength;
            byte[] kdf = KDF(z, c2Len);
            if (AllZero(kdf)) throw new Exception("All zero");

            byte[] plainBytes = new byte[c2Len];
            for (int i = 0; i < plainBytes.Length; i++)
                plainBytes[i] = (byte)(encryptData[c1Bytes.Length + i] ^ kdf[i]);

            byte[] c3Bytes = new byte[DigestLength];
            Array.Copy(encryptData, encryptData.Length - DigestLength, c3Bytes, 0, DigestLength);

            if (!Sm3Hash(x2y2.XCoord.ToBigInteger().ToByteArray(), plainBytes, x2y2.YCoord.ToBigInteger().ToByteArray()).SequenceEqual(c3Bytes))
                return null;

            return StringUtils.Bytes2Str(plainBytes);
        }

        /// <summary>
        /// Overloads without an ID use the fixed ID "1234567812345678"; signer and verifier must
        /// use the same ID, because it enters ZA and so the hashed value e.
        /// </summary>
        public string SignWithEncode(string data, Sm2KeyPair keyPair)
            => SignWithEncode(StringUtils.Str2Bytes(data), StringUtils.Str2Bytes("1234567812345678"), keyPair);

        public string SignWithEncode(string data, string ida, Sm2KeyPair keyPair)
            => SignWithEncode(StringUtils.Str2Bytes(data), StringUtils.Str2Bytes(ida), keyPair);

        public string SignWithEncode(string data, byte[] ida, Sm2KeyPair keyPair)
            => SignWithEncode(StringUtils.Str2Bytes(data), ida, keyPair);

        public string SignWithEncode(byte[] data, Sm2KeyPair keyPair)
        {
            var signature = Sign(data, StringUtils.Str2Bytes("1234567812345678"), keyPair);
            return StringUtils.Bytes2Hex(DsaEncoding.Encode(N, signature.GetR(), signature.GetS()));
        }

        /// <summary>
        /// Encodes (r, s) as DER and returns it as hex, the form VerifyWithEncoded expects.
        /// </summary>
        public string SignWithEncode(byte[] data, byte[] ida, Sm2KeyPair keyPair)
        {
            var signature = Sign(data, ida, keyPair);
            return StringUtils.Bytes2Hex(DsaEncoding.Encode(N, signature.GetR(), signature.GetS()));
        }

        public Signature Sign(string data, Sm2KeyPair keyPair)
            => Sign(StringUtils.Str2Bytes(data), StringUtils.Str2Bytes("1234567812345678"), keyPair);

        public Signature Sign(string data, string ida, Sm2KeyPair keyPair)
            => Sign(StringUtils.Str2Bytes(data), StringUtils.Str2Bytes(ida), keyPair);

        public Signature Sign(string data, byte[] ida, Sm2KeyPair keyPair)
            => Sign(StringUtils.Str2Bytes(data), ida, keyPair);

        /// <summary>
        /// Computes e = hash(ZA || data) as a positive integer, r = (e + x1) mod n where x1 is the
        /// x-coordinate of k·G, and s = (1 + d)^-1 · (k - r·d) mod n with d the private key.
        /// </summary>
        public Signature Sign(byte[] data, byte[] ida, Sm2KeyPair keyPair)
        {
            var z = ZA(ida, keyPair.GetPublicKey());
            var join = Join(new[] { z, data });
            var e = new BigInteger(1, Sm3Hash(new[] { join }));

            BigInteger k, r, s;
            // A new k is drawn when r is zero, which would fail Verify's range check, or when r +
            // k equals n.
            do
            {
                k = Random(N);
                BigInteger x1 = G.Multiply(k).Normalize().XCoord.ToBigInteger();
                r = e.Add(x1);
                r = r.Mod(N);
            } while (r.Equals(BigInteger.Zero) || r.Add(k).Equals(N));

            // The inner Mod keeps k - r·d non-negative before it is multiplied by the inverse of 1
            // + d; GenerateKeyPair draws d below n - 1, so that inverse exists, while a supplied d
            // of n - 1 makes ModInverse throw.
            s = keyPair.GetPrivateKey()
                .Add(BigInteger.One)
                .ModInverse(N)
                .Multiply(k.Subtract(r.Multiply(keyPair.GetPrivateKey())).Mod(N))
                .Mod(N);

            return new Signature(r, s);
        }

        public bool VerifyWithEncoded(string data, string encodedSignature, ECPoint aPublicKey)
            => VerifyWithEncoded(StringUtils.Str2Bytes(data), StringUtils.Str2Bytes("1234567812345678"), encodedSignature, aPublicKey);

        public bool VerifyWithEncoded(string data, string ida, string encodedSignature, ECPoint aPublicKey)
            => VerifyWithEncoded(StringUtils.Str2Bytes(data), StringUtils.Str2Bytes(ida), encodedSignature, aPublicKey);

        public bool VerifyWithEncoded(string data, byte[] ida, string encodedSignature, ECPoint aPublicKey)
            => VerifyWithEncoded(StringUtils.Str2Bytes(data), ida, encodedSignature, aPublicKey);

        public bool VerifyWithEncoded(byte[] data, string encodedSignature, ECPoint aPublicKey)
        {
            var decodeSignature = DerHelper.Decode(encodedSignature);
            var signature = new Signature(decodeSignature.GetR(), decodeSignature.GetS());
            return Verify(data, StringUtils.Str2Bytes("1234567812345678"), signature, aPublicKey);
        }

        /// <summary>
        /// Decodes the hex DER signature through DerHelper, then checks it on the byte-array Verify
        /// path.
        /// </summary>
        public bool VerifyWithEncoded(byte[] data, byte[] ida, string encodedSignature, ECPoint aPublicKey)
        {
            var decodeSignature = DerHelper.Decode(encodedSignature);
            var signature = new Signature(decodeSignature.GetR(), decodeSignature.GetS());
            return Verify(data, ida, signature, aPublicKey);
        }

        public bool Verify(string data, Signature signature, ECPoint aPublicKey)
            => Verify(StringUtils.Str2Bytes(data), StringUtils.Str2Bytes("1234567812345678"), signature, aPublicKey);

        public bool Verify(string data, string ida, Signature signature, ECPoint aPublicKey)
            => Verify(StringUtils.Str2Bytes(data), StringUtils.Str2Bytes(ida), signature, aPublicKey);

        public bool Verify(string data, byte[] ida, Signature signature, ECPoint aPublicKey)
            => Verify(StringUtils.Str2Bytes(data), ida, signature, aPublicKey);

        /// <summary>
        /// Accepts only r and s in [1, n - 1] with t = (r + s) mod n non-zero; s·G + t·P equals k·G
        /// for a matching key, so (e + x1) mod n reproduces r exactly when data, ID and key agree
        /// with the signer's.
        /// </summary>
        public bool Verify(byte[] data, byte[] ida, Signature signature, ECPoint aPublicKey)
        {
            if (!Between(signature.GetR(), BigInteger.One, N)) return false;
            if (!Between(signature.GetS(), BigInteger.One, N)) return false;

            var join = Join(new[] { ZA(ida, aPublicKey), data });

            BigInteger e = new BigInteger(1, Sm3Hash(new[] { join }));
            var t = signature.GetR().Add(signature.GetS()).Mod(N);

            if (t.Equals(BigInteger.Zero)) return false;

            var calc = G.Multiply(signature.GetS()).Normalize();

            var test = aPublicKey.Multiply(t).Normalize();

            BigInteger x1y1X = calc.Add(test).Normalize().XCoord.ToBigInteger();

            var bigInteger = e.Add(x1y1X).Mod(N);

            return bigInteger.Equals(signature.GetR());
        }

        /// <summary>
        /// Hashes ENTL || ID || a || b || Gx || Gy || xA || yA, where ENTL is the ID length in bits
        /// as two big-endian bytes; a 16-byte ID gives 128 bits, encoded 0x00 0x80. Only the low 16
        /// bits are kept, so IDs must stay under 8192 bytes.
        /// </summary>
        public byte[] ZA(byte[] ida, ECPoint aPublicKey)
        {
            var entlABits = ida.Length * 8;

            byte[] entlA = { (byte)((entlABits >> 8) & 0xFF), (byte)(entlABits & 0xFF) };

            return Sm3Hash(new[] { entlA, ida, A.GetEncoded(), B.GetEncoded(), GX.GetEncoded(), GY.GetEncoded(), aPublicKey.XCoord.GetEncoded(), aPublicKey.YCoord.GetEncoded()});
        }

        /// <summary>
        /// Concatenates hash(Z || ct) for ct = 1, 2, … until klen bytes are covered, then
        /// truncates; e.g. klen = 40 needs ceil(40 / 32) = 2 hashes, 64 bytes cut to 40. A klen of
        /// zero or less yields an empty array.
        /// </summary>
        public byte[] KDF(byte[] Z, int klen)
        {
            uint ct = 1;
            var times = (int)Math.Ceiling(klen * 1.0 / DigestLength);
            var ms = new System.IO.MemoryStream();

            for (var i = 0; i < times; i++, ct++)
            {
                var hash = Sm3Hash(Z, Sm3Util.ToByteArray(ct));
                ms.Write(hash, 0, hash.Length);
            }

            var result = ms.ToArray();
            Array.Resize(ref result, Math.Max(klen, 0));
            return result;
        }

        /// <summary>
        /// Hashes the concatenation of its arguments in order, so Sm3Hash(a, b) equals
        /// Sm3Hash(Join(a, b)).
        /// </summary>
        public static byte[] Sm3Hash(params byte[][] byteses) => Sm3Util.Sm3DigestAsBytes(Join(byteses));

        /// <summary>
        /// Half-open range test: min is inclusive and max exclusive.
        /// </summary>
        public static bool Between(BigInteger param, BigInteger min, BigInteger max)
            => param.CompareTo(min) >= 0 && param.CompareTo(max) < 0;

        /// <summary>
        /// Concatenates the arrays in argument order into one new array; a null element throws
        /// while the lengths are summed.
        /// </summary>
        public static byte[] Join(params byte[][] byteses)
        {
            var bytes = new byte[byteses.Sum(t => t.Length)];

            var index = 0;
            foreach (var bytes1 in byteses)
            {
                Array.Copy(bytes1, 0, bytes, index, bytes1.Length);
                index += bytes1.Length;
            }

            return bytes;
        }
    }
}
