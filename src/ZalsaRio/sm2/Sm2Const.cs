/*
 * Holds the curve domain shared by Sm2 and Sm2Util through inheritance: field prime P,
 * coefficients a and b, base point G built from gx and gy, and order N, plus a shared random
 * source. Subclasses reach these as protected statics, and Random supplies the scalars for key
 * generation, encryption and signing nonces.
 */
using System;
using System.Linq;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Math.EC;
using Org.BouncyCastle.Security;

namespace ZalsaRio.sm2
{
    public class Sm2Const
    {
        protected static readonly BigInteger N = new BigInteger("FFFFFFFEFFFFFFFFFFFFFFFFFFFFFFFF7203DF6B21C6052B53BBF40939D54123", 16);
        protected static readonly BigInteger P = new BigInteger("FFFFFFFEFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF00000000FFFFFFFFFFFFFFFF", 16);
        protected static readonly BigInteger a = new BigInteger("FFFFFFFEFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF00000000FFFFFFFFFFFFFFFC", 16);
        protected static readonly BigInteger b = new BigInteger("28E9FA9E9D9F5E344D5A9E4BCF6509A7F39789F515AB8F92DDBCBD414D940E93", 16);
        private static readonly BigInteger gx = new BigInteger("32C4AE2C1F1981195F9904466A39C9948FE30BBFF2660BE1715A4589334C74C7", 16);
        private static readonly BigInteger gy = new BigInteger("BC3736A2F4F6779C59BDCEE36B692153D0A9877CC62A474002DF32E52139F0A0", 16);
        protected static readonly FpCurve curve = new FpCurve(P, a, b);
        protected static readonly ECFieldElement A = curve.A;
        protected static readonly ECFieldElement B = curve.B;
        protected static readonly ECPoint G = curve.CreatePoint(gx, gy);
        protected static readonly ECFieldElement GX = G.AffineXCoord;
        protected static ECFieldElement GY = G.AffineYCoord;
        protected static readonly ECDomainParameters EccBcSpec = new ECDomainParameters(curve, G, N);
        protected static readonly SecureRandom SecureRandom = new SecureRandom();
        /// <summary>
        /// For this 256-bit N, W = ceil(256 / 2) - 1 = 127, so _2W is 2^127.
        /// </summary>
        private static readonly int W = (int)Math.Ceiling(N.BitLength / 2d) - 1;
        public static readonly BigInteger _2W = BigInteger.Two.Pow(W);

        protected const int DigestLength = 32;

        /// <summary>
        /// Also true for an empty buffer, because All over no elements is true.
        /// </summary>
        protected static bool AllZero(byte[] buffer) => buffer.All(t => t == 0);

        /// <summary>
        /// Returns a non-negative value below max, redrawing until one fits.
        /// </summary>
        protected static BigInteger Random(BigInteger max)
        {
            BigInteger r = new BigInteger(256, SecureRandom);
            while (r.CompareTo(max) >= 0)
                r = new BigInteger(128, SecureRandom);
            return r;
        }
    }
}
