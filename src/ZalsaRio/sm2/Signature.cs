/*
 * Holds the two SM2 signature components r and s as BouncyCastle BigIntegers, readable and
 * replaceable through get/set pairs; ToString joins r then s, each passed to
 * StringUtils.BigIntegerToHex with width 64.
 */
namespace ZalsaRio.sm2
{
    using ZalsaRio.common.util;
    using Org.BouncyCastle.Math;

    public class Signature
    {
        private BigInteger r;
        private BigInteger s;

        public Signature(BigInteger r, BigInteger s)
        {
            this.r = r;
            this.s = s;
        }

        public BigInteger GetR()
        {
            return r;
        }

        public void SetR(BigInteger r)
        {
            this.r = r;
        }

        public BigInteger GetS()
        {
            return s;
        }

        public void SetS(BigInteger s)
        {
            this.s = s;
        }

        public override string ToString() => $"{StringUtils.BigIntegerToHex(r, 64)}{StringUtils.BigIntegerToHex(s, 64)}";
    }
}
