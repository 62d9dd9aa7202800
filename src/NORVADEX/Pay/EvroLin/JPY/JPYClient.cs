/*
 * Builds, signs and sends gateway messages, and converts amounts to and from the gateway's text
 * format. FormatAmount turns an amount in fen into the twelve-digit txamt text, and ParseAmount
 * turns reply amounts back into plain fen. Sign hashes the sorted non-empty parameters with the
 * key appended, and Post sends the dictionary as a JSON body and returns the raw reply text.
 * Because Sign ignores any existing sign entry, callers compute it first and then store it under
 * sign before posting.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace NORVADEX.Pay.EvroLin.JPY
{
    /// <summary>
    /// 鲸品云网关的签名、金额格式和 HTTP 发送
    /// </summary>
    public static class JPYClient
    {
        /// <summary>
        /// 金额(分) → 12 位补零字符串, 如 100 → "000000000100"
        /// </summary>
        public static string FormatAmount(decimal money)
        {
            // Rounds half away from zero before converting, so 99.5 becomes 100 and formats as
            // "000000000100". D12 only pads; an amount with more than twelve digits keeps all of
            // them, and a negative amount gets a leading minus sign.
            return Convert.ToInt64(decimal.Round(money, 0, MidpointRounding.AwayFromZero)).ToString("D12", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 12 位金额字符串 → 分, 为空时为 "0"
        /// </summary>
        public static string ParseAmount(string txamt)
        {
            long fen;
            // "000000000100" parses to 100 and returns "100". Null, empty, non-numeric or
            // out-of-range text returns "0". NumberStyles.Integer also accepts surrounding spaces
            // and a leading sign.
            return long.TryParse(txamt, NumberStyles.Integer, CultureInfo.InvariantCulture, out fen) ? fen.ToString(CultureInfo.InvariantCulture) : "0";
        }

        /// <summary>
        /// 签名: 除 sign 外的非空参数按键名(ordinal)升序拼成 k=v&amp;k=v, 末尾直接拼接密钥, SHA256 小写十六进制
        /// </summary>
        public static string Sign(Dictionary<string, string> dict, string key)
        {
            // Ordinal order compares character codes, so every uppercase letter sorts before any
            // lowercase one. Example: {b="2", a="1", c=""} with key "K" hashes "a=1&b=2K", because
            // the empty c is dropped.
            string src = string.Join("&", dict.Where(x => x.Key != "sign" && !string.IsNullOrEmpty(x.Value))
                .OrderBy(x => x.Key, StringComparer.Ordinal).Select(x => x.Key + "=" + x.Value)) + key;
            using (var sha = SHA256.Create())
            {
                // Each of the 32 hash bytes becomes two lowercase hex digits, giving 64
                // characters.
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(src)).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// 以 JSON 报文 POST 到网关, 返回应答原文
        /// </summary>
        public static string Post(string url, Dictionary<string, string> dict)
        {
            var req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "POST";
            // A missing or non-numeric TimeOut setting makes int.Parse throw, the empty catch
            // swallows it, and the default of 20 seconds stays.
            int timeout = 20;
            try
            {
                // TimeOut 单位为秒
                timeout = int.Parse(System.Configuration.ConfigurationManager.AppSettings["TimeOut"]);
            }
            catch { }
            req.Timeout = timeout * 1000;
            req.ContentType = "application/json; charset=UTF-8";
            // The dictionary serializes as one flat JSON object whose values are all strings.
            byte[] data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(dict));
            req.ContentLength = data.Length;
            using (Stream reqStream = req.GetRequestStream()) { reqStream.Write(data, 0, data.Length); }
            // For an HTTP error status, GetResponse throws WebException, so only replies with a
            // success status reach ReadToEnd.
            using (var rsp = (HttpWebResponse)req.GetResponse())
            using (var sr = new StreamReader(rsp.GetResponseStream(), Encoding.UTF8))
            {
                return sr.ReadToEnd();
            }
        }
    }
}
