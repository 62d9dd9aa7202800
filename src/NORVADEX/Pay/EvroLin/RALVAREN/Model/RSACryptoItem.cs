/*
 * Holds an RSA provider together with a list of public-key bytes; it defines no behaviour of its
 * own.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace NORVADEX.Pay.EvroLin.RALVAREN.Model
{
    class RSACryptoItem
    {
        /// <summary>
        /// RSA密钥对
        /// </summary>
        public RSACryptoServiceProvider Provider;
        public List<byte> PubKeyBytes;
    }
}
