// 替身: 莱米支付 SDK (LamicSdk) 的本项目用到的成员 — stand-in, not the vendor code
// 网关地址取 app setting "LamicSdkUrl"。请求为表单 POST：method、uid、timestamp、biz_content、sign，
// sign 为按键排序的 "k=v&..." 的 MD5（大写十六进制）；返回网关的 JSON 原文 {code, msg, sub_msg}。
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StandIn.Sdk;

namespace LamicSdk
{
    public static class SdkCSharp
    {
        /// <summary>
        /// method 如 trade.create / trade.query / trade.refund / trade.close；param 为业务参数 JSON；
        /// uidparm 为 {"Uid":…, "Timeout":…}（Timeout 秒，可空）。
        /// </summary>
        public static string Invoke(string method, string param, string uidparm)
        {
            string url = ConfigurationManager.AppSettings["LamicSdkUrl"];
            if (string.IsNullOrEmpty(url))
            {
                return JsonConvert.SerializeObject(new { code = "500", msg = "", sub_msg = "未配置 LamicSdkUrl" });
            }
            JObject uid = string.IsNullOrEmpty(uidparm) ? new JObject() : JObject.Parse(uidparm);
            int timeoutSeconds;
            int.TryParse((string)uid["Timeout"], out timeoutSeconds);
            var fields = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                { "method", method },
                { "uid", (string)uid["Uid"] ?? string.Empty },
                { "timestamp", DateTime.Now.ToString("yyyyMMddHHmmss") },
                { "biz_content", param ?? string.Empty }
            };
            string content = string.Join("&", fields.Select(kv => kv.Key + "=" + kv.Value));
            fields["sign"] = SdkCrypto.HexLower(SdkCrypto.Digest("MD5", Encoding.UTF8.GetBytes(content))).ToUpperInvariant();
            return SdkHttp.Send("POST", url, SdkHttp.Form(fields, Encoding.UTF8), "application/x-www-form-urlencoded;charset=UTF-8",
                null, Encoding.UTF8, null, timeoutSeconds * 1000);
        }
    }
}
