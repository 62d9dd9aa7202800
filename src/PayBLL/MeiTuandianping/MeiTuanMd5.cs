/*
 * Builds request signatures by two schemes. getSign sorts the keys, joins each key with its value,
 * prefixes signKey and returns the SHA-1 as lowercase hex. GenerateSign surrounds the sorted
 * key/value string with the secret and returns its MD5 as lowercase hex, built by GenMd5 and
 * ByteArrayToHex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Collections;

namespace PayBLL.MeiTuandianping
{
   public class MeituanMD5
    {
        public static string getSign(string signKey,Hashtable param)
        {
            ArrayList akeys = new ArrayList(param.Keys);
            // Keys are strings, so Sort uses the default culture-aware string comparer, not an
            // ordinal one.
            akeys.Sort();

            string result = "";
            foreach (string k  in  akeys)  
            {
                string v = param[k].ToString();

                // The "sign" entry and empty values are left out. For example, {b:"2", a:"1",
                // sign:"x"} with key K hashes "Ka1b2".
                if (k != "sign" && v != null && v != "")
                {
                    result += k+v;
                }
            }  
            result = signKey + result;
            SHA1CryptoServiceProvider sha = new SHA1CryptoServiceProvider();

            // BitConverter gives "AB-CD-..."; removing the dashes and lowercasing yields 40 hex
            // characters.
            return BitConverter.ToString(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(result)), 0).Replace("-", string.Empty).ToLower();
            
        }
       /// <summary>
       /// 针对开放平台进行签名
       /// </summary>
       /// <param name="param"></param>
       /// <param name="secret"></param>
       /// <param name="signmethod"></param>
       /// <returns></returns>
        public static string GenerateSign(SortedDictionary<string, object> param, string secret, string signmethod)
        {
            // Any method other than exactly "MD5", compared case-sensitively, returns an empty
            // string rather than a signature.
            if (!signmethod.Equals("MD5"))
            {
                return "";
            }
            List<string> keysList = new List<string>();
            foreach (var pair in param)
            {
                keysList.Add(pair.Key);
            }
            // 第一步：按参数名字母升序排序
            keysList.Sort();
            //获取所有参数名称，并按字母排序
            
            // 第二步：把所有参数名和参数值首尾相连
            StringBuilder query = new StringBuilder();
            query.Append(secret);
            foreach (string key in keysList)
            {
                // Unlike getSign, every entry is included, even "sign" and empty values. For
                // example, {a:1, b:"x"} with secret S hashes "Sa1bxS".
                query.Append(key).Append(param[key]);
            }
            query.Append(secret);
            // 第三步：使用 MD5 加密，加密后字符串为小写十六进制
            return GenMd5(query.ToString());
        }


        /// <summary>
        /// MD5加密
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public static string GenMd5(String info)
        {
            byte[] data = System.Text.Encoding.UTF8.GetBytes(info);
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            return ByteArrayToHex(md5.ComputeHash(data));
        }

        /// <summary>
        /// byte 数组转16进制string
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string ByteArrayToHex(byte[] bytes)
        {
            string hex = "";
            if (bytes != null)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    // "x2" writes two lowercase hex digits per byte, so 16 MD5 bytes give 32
                    // characters. A null array returns "".
                    hex += bytes[i].ToString("x2");
                }
            }
            return hex;
        }
        
    }
}
