/*
 * Builds the prime-field elliptic curve with cofactor one, its base point G and a key-pair
 * generator seeded from SecureRandom.
 */
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Math.EC;
using Org.BouncyCastle.Security;

namespace NORVADEX.Pay.EvroLin.Security
{
    /// <summary>
    /// SM2推荐曲线参数：曲线、基点G和密钥对生成器（签名时取随机数k）
    /// </summary>
    public partial class SM2_PSBC
    {
        ECCurve ecc_curve;
        ECPoint ecc_point_g;
        ECKeyPairGenerator ecc_key_pair_generator;

        public SM2_PSBC()
        {
            // The FpCurve instance creates G from gx and gy, and ECDomainParameters binds G to
            // order n for the generator.
            ecc_curve = new FpCurve(p, a, b, n, BigInteger.One);
            ecc_gx_fieldelement = ecc_curve.FromBigInteger(gx);
            ecc_gy_fieldelement = ecc_curve.FromBigInteger(gy);
            ecc_point_g = ecc_curve.CreatePoint(gx, gy);
            ECDomainParameters ecc_bc_spec = new ECDomainParameters(ecc_curve, ecc_point_g, n);
            ecc_key_pair_generator = new ECKeyPairGenerator();
            ecc_key_pair_generator.Init(new ECKeyGenerationParameters(ecc_bc_spec, new SecureRandom()));
        }
    }
}
