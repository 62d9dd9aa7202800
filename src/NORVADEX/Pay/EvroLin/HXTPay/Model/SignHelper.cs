/*
 * Builds a query-style string from sorted parameters, appends a token, and hashes the result with
 * SM3. ParseDictionary gives the signed text; SM3Sign hashes it as a hex string.
 */
using CBC.hxt;
using System;
using System.Collections.Generic;

namespace NORVADEX.Pay.EvroLin.HXTPay.Model
{
    public class SignHelper
    {
        public static string SM3Sign(SortedDictionary<string, Object> @params, string token)
        {
            // The token is appended straight after the last pair, with no separator.
            return Sm3Crypto.ToSM3HexStr(ParseDictionary(@params) + token);
        }

        /// <summary>
        /// 提取字典参数
        /// </summary>
        /// <returns></returns>
        public static string ParseDictionary(SortedDictionary<string, Object> @params)
        {
            string s = string.Empty;
            if (@params.Count == 0)
            {
                return s;
            }

            foreach (var key in @params.Keys)
            {
                // Skips null values and values whose text is empty, so neither the key nor the
                // value is signed.
                if (!string.IsNullOrEmpty(@params[key]?.ToString()))
                {
                    s += string.Format("{0}={1}&", key, @params[key]);
                }
            }
            // For example, {a=1, b=2, c=""} gives "a=1&b=2".
            s = s.TrimEnd('&');
            return s;
        }
    }
}
