/*
 * Builds the signed form body for the bank requests. The caller signs every field except sign,
 * adds that signature under sign, and then GetParamSrc URL-encodes all fields into the posted
 * text. Sha1SignPwd uses the SHA1 helper alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace NORVADEX.Pay.EvroLin.JXNSH.Model
{
    /// <summary>
    /// 签名工具: 参数按键名升序拼成 key=value&amp;key=value(sign 不参与), 先 SHA1 再 MD5, 均为小写十六进制
    /// </summary>
    public class SignUtil
    {
        public static string Sha1Sign(SortedDictionary<string, object> param)
        {
            // Values go in raw, not URL-encoded, and the signed order comes from this ordinal
            // OrderBy, not from the dictionary's default comparer.
            string src = string.Join("&", param.Where(x => x.Key != "sign")
                .OrderBy(x => x.Key, StringComparer.Ordinal).Select(x => x.Key + "=" + x.Value));
            // MD5 hashes the 40-character lowercase SHA1 hex string, not its raw bytes, and gives
            // 32 hex characters.
            return Md5(Sha1(src));
        }

        /// <summary>
        /// 门店密码只以 SHA1 摘要上送
        /// </summary>
        public static string Sha1SignPwd(string pwd)
        {
            // A null password is hashed as the empty string.
            return Sha1(pwd ?? "");
        }

        /// <summary>
        /// 表单报文: key=UrlEncode(value)&amp;...
        /// </summary>
        public static string GetParamSrc(SortedDictionary<string, object> param)
        {
            // A null value becomes empty, and UrlEncode turns spaces into +.
            return string.Join("&", param.Select(x => x.Key + "=" + System.Web.HttpUtility.UrlEncode(Convert.ToString(x.Value), Encoding.UTF8)));
        }

        private static string Sha1(string s)
        {
            using (var sha = SHA1.Create())
            {
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(s)).Select(b => b.ToString("x2")));
            }
        }

        private static string Md5(string s)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(s)).Select(b => b.ToString("x2")));
            }
        }
    }
}
