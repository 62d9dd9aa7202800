/*
 * Provides an uppercase hex MD5 digest of a string and a signing source string built from sorted
 * parameters with a key appended.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace NORVADEX.Pay.EvroLin.MeldeNo.code
{
    public class EncryptHelper
    {
        public static string Md5(string str)
        {
            // Encoding.Default is the platform default encoding, so non-ASCII input hashes
            // differently from a UTF-8 digest.
            byte[] bytes = Encoding.Default.GetBytes(str);
            var result = MD5.Create().ComputeHash(bytes);
            StringBuilder builder = new StringBuilder();
            foreach (byte b in result)
            {
                builder.Append(b.ToString("X2"));
            }
            return builder.ToString().ToUpper();
        }
        public static string GetParamSrc(Dictionary<string, object> paramsMap, string key)
        {
            StringBuilder str = new StringBuilder();
            var sortedKeys = paramsMap.Keys.ToArray();
            Array.Sort(sortedKeys, string.CompareOrdinal);
            foreach (var pkey in sortedKeys)
            {
                if (pkey == "goods_detail")
                {
                    str.Append(pkey + "=" + Newtonsoft.Json.JsonConvert.SerializeObject(paramsMap[pkey]) + "&");
                }
                else
                {
                    str.Append(pkey + "=" + paramsMap[pkey] + "&");
                }

            }
            // Only the last '&' is cut and the key follows with no separator: {b=2, a=1} with key
            // K gives a=1&b=2K. An empty map makes Substring throw.
            return str.ToString().Substring(0, str.ToString().Length - 1) + key;
        }
    }
}
