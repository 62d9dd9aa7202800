/*
 * Produces the digest and parameter strings used for signing. Md5 and Sha1 hash the UTF-8 bytes of
 * their input and hand the digest to Hex. The two ParseDictionary methods join a dictionary's
 * pairs with & in the order the dictionary enumerates them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace Common
{
    /// <summary>
    /// 签名摘要与参数拼接
    /// </summary>
    public static class EncryptHelper
    {
        /// <summary>
        /// MD5(UTF-8)，小写十六进制
        /// </summary>
        public static string Md5(string str)
        {
            using (var md5 = MD5.Create())
            {
                // Null is hashed as the empty string; the 16-byte digest becomes 32 hex
                // characters.
                return Hex(md5.ComputeHash(Encoding.UTF8.GetBytes(str ?? "")));
            }
        }

        /// <summary>
        /// SHA1(UTF-8)，小写十六进制
        /// </summary>
        public static string Sha1(string str)
        {
            using (var sha1 = SHA1.Create())
            {
                // SHA-1 yields 20 bytes, so the result is 40 hex characters.
                return Hex(sha1.ComputeHash(Encoding.UTF8.GetBytes(str ?? "")));
            }
        }

        /// <summary>
        /// 按加入顺序拼接 key=value&amp;key=value(值原样，用于签名原文)
        /// </summary>
        public static string ParseDictionary(Dictionary<string, string> dic)
        {
            // Nothing is sorted or escaped: {a:"1", b:"x y"} gives a=1&b=x y, and a null value
            // leaves just key=.
            return dic == null ? "" : string.Join("&", dic.Select(x => x.Key + "=" + x.Value));
        }

        /// <summary>
        /// 按加入顺序拼接 GET 查询串(值做 URL 编码)
        /// </summary>
        public static string ParseDictionaryget(Dictionary<string, string> dic)
        {
            // Only values are encoded, never keys. HttpUtility.UrlEncode writes a space as +, so
            // b:"x y" becomes b=x+y.
            return dic == null ? "" : string.Join("&", dic.Select(x => x.Key + "=" + HttpUtility.UrlEncode(x.Value ?? "", Encoding.UTF8)));
        }

        private static string Hex(byte[] data)
        {
            var sb = new StringBuilder(data.Length * 2);
            foreach (var b in data)
            {
                // The x2 format writes each byte as two lowercase digits; a byte of 10 becomes 0a.
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
