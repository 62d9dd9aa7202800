/*
 * Static helpers around Sm2: key generation, hex import and export of keys, public-key validation,
 * and one-call sign and verify using the default ID. Public keys travel as hex of the uncompressed
 * encoding, a two-character prefix followed by 64 hex digits each for x and y. Each public import
 * route ends in CheckPublicKey, which requires a finite point on the curve whose order divides N.
 */
using System;
using System.Linq;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Math.EC;
using ZalsaRio.common.util;

namespace ZalsaRio.sm2
{
    public class Sm2Util : Sm2Const
    {
        public static bool AllZero(byte[] buffer) => buffer.All(t => t == 0);

        /// <summary>
        /// Draws the private key below n - 1 and returns null instead of throwing when the derived
        /// point fails CheckPublicKey.
        /// </summary>
        public static Sm2KeyPair GenerateKeyPair()
        {
            var privateKey = Random(N.Subtract(BigInteger.One));
            var publicKey = G.Multiply(privateKey).Normalize();
            var sm2KeyPair = new Sm2KeyPair(publicKey, privateKey);
            if (!CheckPublicKey(sm2KeyPair.GetPublicKey())) return null;
            return sm2KeyPair;
        }

        public static string PublicKey2HexString(ECPoint publicKey) => StringUtils.Bytes2Hex(publicKey.GetEncoded(false));

        /// <summary>
        /// ToString(16) drops leading zeros, so the hex may be shorter than 64 digits;
        /// GetPrivateKeyFromHexString reads it back unchanged.
        /// </summary>
        public static string PrivateKey2HexString(BigInteger privateKey) => privateKey.ToString(16);

        public static BigInteger GetPrivateKeyFromHexString(string hexString) => new BigInteger(hexString, 16);

        public static ECPoint GeneratePubKeyByPriKey(string priKeyHexString)
            => GeneratePubKeyByPriKey(new BigInteger(priKeyHexString, 16));

        /// <summary>
        /// Derives d·G and returns it, or null when that point fails CheckPublicKey.
        /// </summary>
        public static ECPoint GeneratePubKeyByPriKey(BigInteger priKey)
        {
            var sm2KeyPair = new Sm2KeyPair(G.Multiply(priKey).Normalize(), priKey);
            if (!CheckPublicKey(sm2KeyPair.GetPublicKey())) return null;
            return sm2KeyPair.GetPublicKey();
        }

        public static bool IsKeyMatch(BigInteger priKey, ECPoint pubkey) => GeneratePubKeyByPriKey(priKey).Equals(pubkey);

        /// <summary>
        /// Throws with the offending hex in the message when the point fails validation.
        /// </summary>
        public static ECPoint GetPubKeyFromHexString(string hexString)
        {
            var canditate = GetCandidatePubKeyFromHexString(hexString);
            if (CheckPublicKey(canditate)) return canditate;
            throw new Exception("Illegal PublicKey: " + hexString);
        }

        /// <summary>
        /// Skips the two-character prefix without checking it, reads x from the next 64 hex digits
        /// and y from the rest; input shorter than 66 characters throws from Substring.
        /// </summary>
        private static ECPoint GetCandidatePubKeyFromHexString(string hexString)
        {
            var x = new BigInteger(hexString.Substring(2, 64), 16);
            var y = new BigInteger(hexString.Substring(66), 16);

            return curve.CreatePoint(x, y);
        }

        public static bool Between(BigInteger param, BigInteger min, BigInteger max)
            => param.CompareTo(min) >= 0 && param.CompareTo(max) < 0;

        /// <summary>
        /// Accepts only a point with both coordinates in [0, P) that satisfies y^2 = x^3 + a·x + b
        /// mod P and that multiplication by N sends to infinity.
        /// </summary>
        private static bool CheckPublicKey(ECPoint publicKey)
        {
            if (publicKey.IsInfinity) return false;

            var x = publicKey.XCoord.ToBigInteger();
            var y = publicKey.YCoord.ToBigInteger();
            if (Between(x, BigInteger.Zero, P) && Between(y, BigInteger.Zero, P))
            {
                BigInteger x3 = x.Pow(3).Add(a.Multiply(x)).Add(b).Mod(P);
                if (y.Pow(2).Mod(P).Equals(x3) && publicKey.Multiply(N).IsInfinity)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Checks the text form first (130 characters, a leading 04, then hex digits in either
        /// case) before the curve check, and returns false instead of throwing as
        /// GetPubKeyFromHexString does.
        /// </summary>
        public static bool CheckPubKeyLegal(string hexString)
        {
            var upper = hexString.ToUpper().ToCharArray();
            if (upper.Length != 130) return false;
            if (upper[0] != '0') return false;
            if (upper[1] != '4') return false;
            for (var i = 2; i < upper.Length; i++)
            {
                var c = upper[i];
                if (c >= '0' && c <= '9')
                { }
                else if (c >= 'A' && c <= 'F') { }
                else
                    return false;
            }

            return CheckPublicKey(GetCandidatePubKeyFromHexString(hexString));
        }

        public static string Sign(string privateKey, string data) => Sign(GetPrivateKeyFromHexString(privateKey), StringUtils.Str2Bytes(data));

        public static string Sign(string privateKey, byte[] data) => Sign(GetPrivateKeyFromHexString(privateKey), data);

        /// <summary>
        /// Recomputes the public key from the private key because ZA hashes it into the signed
        /// value.
        /// </summary>
        public static string Sign(BigInteger privateKey, byte[] data) => Sign(new Sm2KeyPair(GeneratePubKeyByPriKey(privateKey), privateKey), data);

        public static string Sign(Sm2KeyPair sm2KeyPair, byte[] data)
        {
            var sm2 = new Sm2();
            return sm2.SignWithEncode(data, sm2KeyPair);
        }

        public static bool Verify(string publicKey, string data, string sign) => Verify(publicKey, StringUtils.Str2Bytes(data), sign);

        public static bool Verify(string publicKey, byte[] data, string sign) => Verify(GetPubKeyFromHexString(publicKey), data, sign);

        /// <summary>
        /// Verifies a hex DER signature under the default ID that the static Sign uses.
        /// </summary>
        public static bool Verify(ECPoint publicKey, byte[] data, string sign)
        {
            var sm2 = new Sm2();
            return sm2.VerifyWithEncoded(data, sign, publicKey);
        }
    }
}
