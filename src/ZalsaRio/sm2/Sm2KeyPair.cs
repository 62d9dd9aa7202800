/*
 * Holds a public curve point and a private scalar exactly as given, read-only after construction;
 * the constructor does not check that the point matches the scalar.
 */
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Math.EC;

namespace ZalsaRio.sm2
{
    public class Sm2KeyPair
    {
        private ECPoint publicKey;
        private BigInteger privateKey;

        public Sm2KeyPair(ECPoint publicKey, BigInteger privateKey)
        {
            this.publicKey = publicKey;
            this.privateKey = privateKey;
        }

        public ECPoint GetPublicKey() => publicKey;
        public BigInteger GetPrivateKey() => privateKey;
    }
}
