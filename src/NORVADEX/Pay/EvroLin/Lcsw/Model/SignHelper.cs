/*
 * Builds the key_sign value from every entry except key_sign, taken in the dictionary's
 * enumeration order, and the access token.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace NORVADEX.Pay.EvroLin.Lcsw.Model
{
    public class SignHelper
    {
        /// <summary>
        /// key_sign: 参数按装载顺序拼成 k=v&amp;k=v, 末尾拼接 &amp;access_token=令牌, MD5 小写 32 位
        /// </summary>
        public static string Md5Encryption(Dictionary<string, string> dic, string key)
        {
            // For example, pay_ver=110 and pay_type=000 with key k sign
            // "pay_ver=110&pay_type=000&access_token=k". Values are not URL-encoded.
            string src = string.Join("&", dic.Where(x => x.Key != "key_sign").Select(x => x.Key + "=" + x.Value)) + "&access_token=" + key;
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(src)).Select(b => b.ToString("x2")));
            }
        }
    }
}
