/*
 * Splits one parameter map into header fields and a JSON body, then signs the ordinally sorted
 * header pairs plus that JSON through SignUtil, whose static key settings must be set first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using NORVADEX.Pay.EvroLin.HNNXPay.Model;

namespace NORVADEX.Pay.EvroLin.HNNXPay.code
{
    public class Tools
    {
        /// <summary>
        /// 公共头字段, 其余参数进入 body
        /// </summary>
        private static readonly string[] HeaderKeys = { "appCode", "version", "sequenceId", "timestamp", "charset", "algorithm", "deviceId", "channelId", "transCode", "branchId" };

        /// <summary>
        /// 拆分公共头与业务参数并签名: 签名原文为公共头按键名升序的 k=v&amp;k=v 再拼 &amp;body=业务 JSON, 签名放在头字段 sign
        /// </summary>
        public static NXRequestModel getJsonParam(SortedDictionary<string, string> sPara)
        {
            var header = new Dictionary<string, string>();
            var body = new SortedDictionary<string, string>(StringComparer.Ordinal);
            foreach (var kv in sPara)
            {
                // A header key with a null value is kept, and it is signed as "key=" with nothing
                // after it.
                if (HeaderKeys.Contains(kv.Key))
                {
                    header[kv.Key] = kv.Value;
                }
                else if (kv.Value != null)
                {
                    body[kv.Key] = kv.Value;
                }
            }
            string bodyJson = JsonConvert.SerializeObject(body);
            // With header {version=1, appCode=A} and body {"amt":"5"}, this gives
            // appCode=A&version=1&body={"amt":"5"}.
            string src = string.Join("&", header.OrderBy(x => x.Key, StringComparer.Ordinal).Select(x => x.Key + "=" + x.Value)) + "&body=" + bodyJson;
            // sign is added only after the text is built, so it is never part of what it signs.
            header["sign"] = SignUtil.Sign(src);
            return new NXRequestModel { header = header, body = bodyJson };
        }
    }
}
