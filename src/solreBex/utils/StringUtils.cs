/*
 * Builds random strings, millisecond timestamps and ordinally sorted key=value& strings for
 * request signing.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace solreBex.utils
{
    public class StringUtils
    {
        private static RandomNumberGenerator random;

        public static string getRandomString(int length)
        {
            string keyString = "zxcvbnmlkjhgfdsaqwertyuiopQWERTYUIOPASDFGHJKLZXCVBNM1234567890";
            if (random == null)
            {
                random = RandomNumberGenerator.Create();
            }
            StringBuilder keyStr = new StringBuilder();
            int range = keyString.Length;
            byte[] buffer = new byte[4];

            for (int i = 0; i < length; i++)
            {
                random.GetBytes(buffer);
                // Each character consumes 4 random bytes, reduced modulo the 62-character
                // alphabet; length 0 returns an empty string.
                int num = (int)(BitConverter.ToUInt32(buffer, 0) % (uint)range);
                keyStr.Append(keyString.ElementAt(num));
            }
            return keyStr.ToString();
        }

        public static long getTimestamp()
        {
            // Ticks are 100 ns, so dividing the difference from the fixed tick count by 10000
            // gives milliseconds. The count starts from local time, not UTC.
            return (DateTime.Now.Ticks - 621356256000000000) / 10000;
        }

       /// <summary>
               /// ASCII码排序
               /// </summary>
               /// <param name="paramsMap"></param>
               /// <returns></returns>
        public static string getAsciiSort(Dictionary<string, string> paramsMap)
        {
            // Ordinal order compares char codes, so "B" precedes "a". Values are used as they are,
            // so {b=2, a=1} gives a=1&b=2.
            var result = paramsMap.OrderBy(objDic => objDic.Key, StringComparer.Ordinal);
            var sb = new StringBuilder();
            foreach (KeyValuePair<string, string> param in result)
            {
                string pkey = param.Key;
                string pvalue = param.Value;
                sb.Append(pkey + "=" + pvalue + "&");
            }
            // An empty dictionary leaves nothing to trim, and Substring(0, -1) then throws
            // ArgumentOutOfRangeException.
            return sb.ToString().Substring(0, sb.ToString().Length - 1);
        }

        public static string getAsciiSort2(Dictionary<string, object> paramsMap)
        {
            var result = paramsMap.OrderBy(objDic => objDic.Key, StringComparer.Ordinal);

            var sb = new StringBuilder();
            foreach (KeyValuePair<string, object> param in result)
            {
                // Only the detail key is JSON-serialized. Every other value uses ToString, so a
                // null value throws NullReferenceException.
                if (param.Key.Equals("detail"))
                {
                    string pkey = param.Key;
                    sb.Append(pkey + "=" + JsonConvert.SerializeObject(param.Value) + "&");
                }
                else
                {
                    string pkey = param.Key;
                    string pvalue = param.Value.ToString();
                    sb.Append(pkey + "=" + pvalue + "&");
                }

            }
            return sb.ToString().Substring(0, sb.ToString().Length - 1);
        }
    }
}
