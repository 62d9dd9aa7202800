/*
 * Reuses the base payment, query and refund flow but talks to the gateway with signed form strings
 * instead of XML. The constructor looks up its merchant and terminal by device code. The
 * overridden Call sorts the fields, signs the raw k=v text, sends the URL-encoded form, then
 * parses and verifies the form reply. Cancel follows the same pattern as Refund.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml;

namespace NORVADEX.Pay.EvroLin.HHAPAY
{
    /// <summary>
    /// 安派瀚华 V2: 商户、终端按收银机号对应(CodeRelation 的 Code 为收银机号); 报文为表单
    /// TxCode、MerchantId、TermId、ReqSsn、ReqTime 加业务字段, sign 为按键名升序 k=v&amp;k=v 的 CMS 签名(SignHelper);
    /// 应答为同样格式的表单串(GB2312/GBK 由 HttpHelper.HttpPostV2 识别), 验签后取 RspCode、TradeState 等字段。
    /// 另有撤销。
    /// </summary>
    public class SubmitV2 : Submit
    {
        /// <summary>
        /// Uses the base's empty constructor, so Load runs once, with rec_device as the
        /// CodeRelation key.
        /// </summary>
        public SubmitV2(string rec_organ, string rec_device, string filename)
        {
            LogName = "HHAPAYV2";
            Load(filename, rec_device);
        }

        /// <summary>
        /// 撤销
        /// </summary>
        public XmlDocument Cancel(string auth_type, string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_id, decimal money)
        {
            try
            {
                var rsp = Call("CANCEL", new Dictionary<string, string>
                {
                    { "CancelId", cancel_id },
                    { "OrderId", order_id },
                    { "TradeNo", pay_nd },
                    { "Amount", Convert.ToInt32(money).ToString() },
                    { "Operator", rec_man }
                }, order_id, "撤销");
                if (Get(rsp, "RspCode") != "0000" || Get(rsp, "TradeState") == "FAIL")
                {
                    return Error("远程错误", "撤销失败," + Get(rsp, "RspMsg") + "_" + Get(rsp, "RspCode"));
                }
                // Falls back to the caller's pay_nd for the trade number and to auth_type for the
                // payment label.
                return Success(order_id, Get(rsp, "TradeNo") ?? pay_nd, Convert.ToInt32(money).ToString(), "撤销", GetPayment(Get(rsp, "PayType") ?? auth_type));
            }
            catch (Exception ex)
            {
                return Error("撤销方法内部错误", ex.Message + ex.InnerException?.Message);
            }
        }

        protected override Dictionary<string, string> Call(string txCode, Dictionary<string, string> body, string order_id, string title)
        {
            // The ordinal comparer sorts uppercase before lowercase, so the signed order is fixed,
            // for example Amount, MerchantId, TermId, then sign.
            var param = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                { "TxCode", txCode },
                { "MerchantId", merchantId },
                { "TermId", termId },
                { "ReqSsn", DateTime.Now.ToString("yyyyMMddHHmmssfff") + new Random().Next(1000, 9999) },
                { "ReqTime", DateTime.Now.ToString("yyyyMMddHHmmss") }
            };
            foreach (var kv in body.Where(x => !string.IsNullOrEmpty(x.Value)))
            {
                // A Body field with the same name as a header field replaces it.
                param[kv.Key] = kv.Value;
            }
            string src = SignSource(param);
            // Every field is URL-encoded into the request, but the signed text uses the raw values
            // and leaves out empty ones.
            string request = string.Join("&", param.Select(x => x.Key + "=" + HttpUtility.UrlEncode(x.Value, Encoding.UTF8)))
                + "&sign=" + HttpUtility.UrlEncode(SignHelper.Sign(src, certName, certPwd), Encoding.UTF8);
            NoPay.Submit.Log(LogName, order_id + "======" + title + "请求报文：" + src);
            string res = HttpHelper.HttpPostV2(url, request, null);
            NoPay.Submit.Log(LogName, order_id + "======" + title + "响应报文：" + res);
            var rsp = new SortedDictionary<string, string>(StringComparer.Ordinal);
            // Pieces without an '=' or with an empty key are skipped. A repeated key keeps its
            // last value.
            foreach (string pair in res.Trim().Split('&'))
            {
                int i = pair.IndexOf('=');
                if (i > 0)
                {
                    rsp[pair.Substring(0, i)] = HttpUtility.UrlDecode(pair.Substring(i + 1), Encoding.UTF8);
                }
            }
            string sign;
            // A reply with no sign field fails just like a bad signature.
            if (!rsp.TryGetValue("sign", out sign) || !SignHelper.Verify(sign, SignSource(rsp)))
            {
                throw new Exception("应答验签失败");
            }
            // The returned fields still include sign.
            return rsp.ToDictionary(x => x.Key, x => x.Value);
        }

        /// <summary>
        /// 待签名串: sign 以外的非空字段按键名升序 k=v&amp;k=v(值不编码)
        /// </summary>
        private static string SignSource(SortedDictionary<string, string> param)
        {
            // For example, A=1, B empty and C=x y give A=1&C=x y.
            return string.Join("&", param.Where(x => x.Key != "sign" && !string.IsNullOrEmpty(x.Value)).Select(x => x.Key + "=" + x.Value));
        }
    }
}
