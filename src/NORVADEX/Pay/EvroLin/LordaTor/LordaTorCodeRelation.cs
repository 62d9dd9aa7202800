using Common;
using Newtonsoft.Json;
using PayBLL._Base;

namespace NORVADEX.Pay.EvroLin.LordaTor
{
    /// <summary>
    /// Per-code store settings: the store channel, the decryption secret and the MD5 signing key
    /// used for that code.
    /// </summary>
    public class LordaTorCodeRelation
    {
        ///<summary>
        ///<![CDATA[编号]]>
        ///</summary>
        public string Code { get; set; }
        ///<summary>
        ///<![CDATA[门店ID]]>
        ///</summary>
        public string shop_channel { get; set; }
        ///<summary>
        ///<![CDATA[解密密钥]]>
        ///</summary>
        public string aes_secret { get; set; }
        ///<summary>
        ///<![CDATA[MD5私钥]]>
        ///</summary>
        public string md5_key { get; set; }
    }
}
