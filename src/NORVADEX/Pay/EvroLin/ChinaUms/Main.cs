/*
 * Wraps a POS-link payment gateway. Pay, Serch, Refund and Cancel each resolve merchant and
 * terminal codes, build a JSON body and send it through Post, then turn the gateway's errCode into
 * a result envelope built by Tools.BuildResult. Token is shared state: Post fetches it through
 * GetToken when it is empty. An HTTP error whose body carries errCode "1000" clears the token, and
 * the operation calls itself once more with count raised by one. GetPayment turns the gateway's
 * third-party name into the payment name shown in results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NORVADEX.Pay.EvroLin.NoPay;
using NORVADEX.Pay.EvroLin.PayRecord;

namespace NORVADEX.Pay.EvroLin.ChinaUms
{
    using static NORVADEX.Pay.EvroLin.ChinaUms.Entity;

    /// <summary>
    /// 银联商务 POS 通（poslink）接口：先以 AppId、时间戳、随机数、AppKey 的 SHA1 换取 accessToken，
    /// 再以 OPEN-ACCESS-TOKEN 调用 {url}/{version}/poslink/transaction/pay、query、refund、voidpayment。
    /// 返回 Tools.BuildResult 组成的 WU_ROOT 报文。
    /// </summary>
    public class Main
    {
        /// <summary>
        /// Set by the constructor, which throws rather than leave it null, so later members use it
        /// without null checks.
        /// </summary>
        public Config config { get; set; }

        /// <summary>
        /// Cached access token. Null or empty makes the next Post fetch a new one. The 1000-error
        /// retry paths clear it so the retried call fetches a fresh token.
        /// </summary>
        public string Token { get; set; }

        public Main(string filename)
        {
            // Tools.Init returns null when the configuration cannot be loaded, and construction
            // fails in that case.
            this.config = Tools.Init(filename);
            if (this.config == null)
            {
                throw new Exception("加载配置出错,请检查银联商务配置(AppId、Key、payMode、url)");
            }
        }

        /// <summary>
        /// 付款码支付（金额单位分）；count 为 token 失效后的重试次数
        /// </summary>
        public string Pay(string orderid, string subject, string authCode, long money, string opuser,
            string organ, string device, int count, string detail, string authType, ref PayRecord.PayRecord pr)
        {
            // When codetype is "1", a code passes only if it has 19 characters or starts with 62
            // or 63. For example, an 18-character code starting "62" passes and one starting "13"
            // throws. The trailing comma keeps the two-character prefix from matching across both
            // entries.
            if (this.config.codetype == "1" && authCode.Length != 19 && "62,63,".IndexOf(authCode.Substring(0, 2) + ",") == -1)
            {
                throw new Exception("当前支付只限用银联云闪付,请出示银联付款码");
            }
            // Configured per-store, per-device or auth-type entries may replace the default
            // merchant and terminal codes.
            GetTerminal(organ, device, authType, out string merchantCode, out string terminalCode);
            // Amounts are in fen (cents), and 156 is the ISO 4217 numeric code for the yuan.
            Dictionary<string, object> dic = new Dictionary<string, object>
            {
                { "merchantCode", merchantCode },
                { "terminalCode", terminalCode },
                { "transactionAmount", money },
                { "transactionCurrencyCode", "156" },
                { "merchantOrderId", orderid },
                { "merchantRemark", subject },
                { "payMode", this.config.payMode },
                { "payCode", authCode },
                { "deviceType", "11" }
            };
            // The location fields are sent only together with a configured IP. An empty IP leaves
            // out all three.
            if (!string.IsNullOrEmpty(this.config.IP))
            {
                dic.Add("ip", this.config.IP);
                dic.Add("longitude", this.config.longitude);
                dic.Add("latitude", this.config.latitude);
            }
            // The goods list is sent only when detail JSON is given and Isup is "1". Each price is
            // converted from yuan to fen, so 12.34 becomes 1234.
            if (!string.IsNullOrEmpty(detail) && this.config.Isup == "1")
            {
                dic.Add("goods", JsonConvert.DeserializeObject<List<GoodsDetailInfo>>(detail).Select(p => new
                {
                    goodsId = p.goods_Id,
                    goodsName = p.goods_Name,
                    quantity = p.quantity,
                    price = Convert.ToInt32(p.price * 100)
                }).ToList());
            }
            try
            {
                string result = Post("pay", dic, orderid, "支付");
                PayResult json = JsonConvert.DeserializeObject<PayResult>(result);
                // "00" is the only success code. A non-null pr receives the gateway order id, the
                // payment name and the Success status. A null json falls through to FAIL.
                if (json?.errCode == "00")
                {
                    string payment = GetPayment(json.thirdPartyName, authType);
                    if (pr != null)
                    {
                        pr.TransID = json.orderId;
                        pr.Payment = payment;
                        pr.Stt = Common.Enums.Enum_PayStatuss.Success;
                    }
                    return Tools.BuildResult(new ResultInfo { company = "银联商务", order_id = orderid, pay_nd = json.orderId, return_code = "SUCCESS", payment = payment });
                }
                // "FF" is reported as USER_PAYING rather than FAIL, so the caller can poll the
                // order with Serch. pr is not touched.
                if (json?.errCode == "FF")
                {
                    return Tools.BuildResult(new ResultInfo { company = "银联商务", order_id = orderid, pay_nd = json.orderId, return_code = "USER_PAYING", payment = GetPayment(json.thirdPartyName, authType) });
                }
                // The message falls back to the raw response body when nothing could be
                // deserialized.
                return Tools.BuildResult(new ResultInfo { company = "银联商务", order_id = orderid, return_msg = json?.errInfo ?? result, return_code = "FAIL", payment = "" });
            }
            catch (WebException exp)
            {
                // Only WebException is handled here. A token failure in GetToken throws a plain
                // Exception and passes straight out.
                CancelEntity err = ReadError(exp, "支付");
                // The retry happens at most once. A first call with count 0 retries with count 1,
                // and a second "1000" then returns EXCEPTION. A caller passing 1 or more turns the
                // retry off.
                if (err?.errCode == "1000" && count < 1)
                {
                    this.Token = string.Empty;
                    return Pay(orderid, subject, authCode, money, opuser, organ, device, count + 1, detail, authType, ref pr);
                }
                if (err != null)
                {
                    return Tools.BuildResult(new ResultInfo { company = "银联商务", order_id = orderid, return_msg = err.errInfo, return_code = "EXCEPTION", payment = "" });
                }
                // With no HTTP response, such as a connection failure, ReadError returns null and
                // the original exception is rethrown.
                throw;
            }
        }

        /// <summary>
        /// 查询
        /// </summary>
        public string Serch(string device, string orderid, string paynd, string organ, int count, string authType, ref QueryRecord pr)
        {
            // The query is keyed only by merchantOrderId. paynd only supplies the transaction
            // number in the result.
            GetTerminal(organ, device, authType, out string merchantCode, out string terminalCode);
            Dictionary<string, object> dic = new Dictionary<string, object>
            {
                { "merchantCode", merchantCode },
                { "terminalCode", terminalCode },
                { "merchantOrderId", orderid }
            };
            try
            {
                string result = Post("query", dic, orderid, "查询");
                SerchEntity json = JsonConvert.DeserializeObject<SerchEntity>(result);
                // Success needs both the call code "00" and queryResCode "0". An errCode of "00"
                // alone only means the query itself worked.
                if (json?.errCode == "00" && json.queryResCode == "0")
                {
                    string payment = GetPayment(json.thirdPartyName, authType);
                    // A caller-supplied paynd is kept. Otherwise orderId is read directly from the
                    // raw response JSON.
                    string nd = string.IsNullOrEmpty(paynd) ? JObject.Parse(result)["orderId"]?.ToString() : paynd;
                    if (pr != null)
                    {
                        pr.TransID = nd;
                        pr.Payment = payment;
                        pr.Stt = Common.Enums.Enum_PayStatuss.Success;
                    }
                    return Tools.BuildResult(new ResultInfo { company = "银联商务", order_id = orderid, pay_nd = nd, return_code = "SUCCESS", payment = payment, return_msg = json.queryResDesc });
                }
                // These queryResCode values are reported as still pending, echoing the caller's
                // paynd back.
                if (json?.errCode == "00" && (json.queryResCode == "1" || json.queryResCode == "5" || json.queryResCode == "FF"))
                {
                    return Tools.BuildResult(new ResultInfo { company = "银联商务", order_id = orderid, pay_nd = paynd, return_code = "USER_PAYING", payment = "", return_msg = json.queryResDesc });
                }
                // The message prefers the query description, then errInfo, then the raw body.
                return Tools.BuildResult(new ResultInfo { company = "银联商务", order_id = orderid, return_msg = json?.queryResDesc ?? json?.errInfo ?? result, return_code = "FAIL", payment = "" });
            }
            catch (WebException exp)
            {
                CancelEntity err = ReadError(exp, "查询");
                if (err?.errCode == "1000" && count < 1)
                {
                    this.Token = string.Empty;
                    // Same single token-refresh retry as in Pay.
                    return Serch(device, orderid, paynd, organ, count + 1, authType, ref pr);
                }
                if (err != null)
                {
                    return Tools.BuildResult(new ResultInfo { company = "银联商务", order_id = orderid, return_msg = err.errInfo, return_code = "EXCEPTION", payment = "" });
                }
                throw;
            }
        }

        /// <summary>
        /// 退款（金额单位分）
        /// </summary>
        public string Refund(string refundId, string orderid, string paynd, long money, string organ, string device, int count, string authType)
        {
            // refundRequestId identifies this refund. money is the refund amount in fen, not the
            // original order amount.
            GetTerminal(organ, device, authType, out string merchantCode, out string terminalCode);
            Dictionary<string, object> dic = new Dictionary<string, object>
            {
                { "merchantCode", merchantCode },
                { "terminalCode", terminalCode },
                { "merchantOrderId", orderid },
                { "refundRequestId", refundId },
                { "transactionAmount", money }
            };
            try
            {
                string result = Post("refund", dic, orderid, "退款");
                RefundEntity json = JsonConvert.DeserializeObject<RefundEntity>(result);
                if (json?.errCode == "00")
                {
                    // The result carries the gateway's retrievalRefNum when present, otherwise the
                    // paynd the caller passed in.
                    return Tools.BuildResult(new ResultInfo { company = "银联商务", order_id = orderid, pay_nd = string.IsNullOrEmpty(json.retrievalRefNum) ? paynd : json.retrievalRefNum, return_code = "SUCCESS", payment = GetPayment(json.thirdPartyName, authType) });
                }
                return Tools.BuildResult(new ResultInfo { company = "银联商务", order_id = orderid, return_msg = json?.errInfo ?? result, return_code = "FAIL", payment = "" });
            }
            catch (WebException exp)
            {
                CancelEntity err = ReadError(exp, "退款");
                if (err?.errCode == "1000" && count < 1)
                {
                    this.Token = string.Empty;
                    // Same single token-refresh retry as in Pay.
                    return Refund(refundId, orderid, paynd, money, organ, device, count + 1, authType);
                }
                if (err != null)
                {
                    return Tools.BuildResult(new ResultInfo { company = "银联商务", order_id = orderid, return_msg = err.errInfo, return_code = "EXCEPTION", payment = "" });
                }
                throw;
            }
        }

        /// <summary>
        /// 撤销（按平台订单号）
        /// </summary>
        public string Cancel(string paynd, string organ, string device, int count, string authType)
        {
            // A void is addressed by the gateway order id in originalOrderId, so the results carry
            // an empty order_id.
            GetTerminal(organ, device, authType, out string merchantCode, out string terminalCode);
            Dictionary<string, object> dic = new Dictionary<string, object>
            {
                { "merchantCode", merchantCode },
                { "terminalCode", terminalCode },
                { "originalOrderId", paynd }
            };
            try
            {
                // paynd is passed as the log key, since there is no merchant order id here.
                string result = Post("voidpayment", dic, paynd, "撤销");
                CancelEntity json = JsonConvert.DeserializeObject<CancelEntity>(result);
                if (json?.errCode == "00")
                {
                    return Tools.BuildResult(new ResultInfo { company = "银联商务", order_id = "", pay_nd = paynd, return_code = "SUCCESS", payment = "" });
                }
                return Tools.BuildResult(new ResultInfo { company = "银联商务", order_id = "", return_msg = json?.errInfo ?? result, return_code = "FAIL", payment = "" });
            }
            catch (WebException exp)
            {
                CancelEntity err = ReadError(exp, "撤销");
                if (err?.errCode == "1000" && count < 1)
                {
                    this.Token = string.Empty;
                    return Cancel(paynd, organ, device, count + 1, authType);
                }
                if (err != null)
                {
                    return Tools.BuildResult(new ResultInfo { company = "银联商务", order_id = "", return_msg = err.errInfo, return_code = "EXCEPTION", payment = "" });
                }
                throw;
            }
        }

        /// <summary>
        /// 获取 accessToken：signature 为 AppId+timestamp+nonce+Key 的 SHA1（小写）
        /// </summary>
        public string GetToken()
        {
            // The nonce is 32 hex characters without dashes. The timestamp is 14 digits of local
            // time. Both also go into the signature, so the two must stay the same values.
            string nonce = Guid.NewGuid().ToString("N");
            string timestamp = DateTime.Now.ToString("yyyyMMddHHmmss");
            TokenModel model = new TokenModel
            {
                appId = config.AppId,
                timestamp = timestamp,
                nonce = nonce,
                signature = Tools.EncryptToSHA1(config.AppId + timestamp + nonce + config.Key).ToLower()
            };
            // The token path is fixed at /v1, whatever config.version says, and is posted with an
            // empty token. Token success is "0000", unlike the "00" of transaction calls.
            JObject joinfo = JObject.Parse(Tools.PostMoths(config.url + "/v1/token/access", JsonConvert.SerializeObject(model), string.Empty));
            if (joinfo["errCode"]?.ToString() == "0000")
            {
                return joinfo["accessToken"].ToString();
            }
            throw new Exception("获取token失败:" + joinfo["errInfo"]);
        }

        /// <summary>
        /// Fetches the token if it is missing, then posts the body. Request and response are logged
        /// under the order id and the operation title.
        /// </summary>
        private string Post(string action, Dictionary<string, object> dic, string orderid, string title)
        {
            if (string.IsNullOrEmpty(this.Token))
            {
                this.Token = GetToken();
            }
            string req = JsonConvert.SerializeObject(dic);
            Submit.Log("ChinaUms", orderid + "======" + title + "请求报文：" + req);
            // The URL is built as url/version/poslink/transaction/action, for example
            // .../poslink/transaction/refund for Refund.
            string result = Tools.PostMoths(this.config.url + "/" + this.config.version + "/poslink/transaction/" + action, req, this.Token);
            Submit.Log("ChinaUms", orderid + "======" + title + "响应报文：" + result);
            return result;
        }

        /// <summary>
        /// Turns the body of an HTTP error response into a CancelEntity, whose errCode drives the
        /// retry decision in the four operations.
        /// </summary>
        private static CancelEntity ReadError(WebException exp, string title)
        {
            HttpWebResponse data = exp.Response as HttpWebResponse;
            if (data == null)
            {
                // A WebException without an HTTP response yields null, which tells callers to
                // rethrow.
                return null;
            }
            using (StreamReader stream = new StreamReader(data.GetResponseStream()))
            {
                string result = stream.ReadToEnd();
                Submit.Log("ChinaUms", title + "异常响应报文：" + result);
                try
                {
                    return JsonConvert.DeserializeObject<CancelEntity>(result);
                }
                catch (JsonException)
                {
                    // A non-JSON error body becomes a synthetic entry whose code is the HTTP
                    // status. For example, a 401 gives "401", which never matches "1000" and so
                    // never triggers a retry.
                    return new CancelEntity { errCode = ((int)data.StatusCode).ToString(), errInfo = result };
                }
            }
        }

        /// <summary>
        /// 商户号与终端号：type "0" 按门店、否则按收银机取 merchild；银联认证方式 24002 按门店取 UnionPayChildMer
        /// </summary>
        private void GetTerminal(string organ, string device, string authType, out string merchantCode, out string terminalCode)
        {
            // The configured codes are the defaults when no override entry matches.
            merchantCode = this.config.merchantCode;
            terminalCode = this.config.terminalCode;
            // Both branches compare against mer.organ: type "0" matches it to the store, and any
            // other type matches it to the device id.
            mer m = this.config.type == "0"
                ? this.config.mers?.FirstOrDefault(p => p.organ == organ)
                : this.config.mers?.FirstOrDefault(p => p.organ == device);
            if (m != null)
            {
                // A blank merchantCode in the entry keeps the default. terminalCode is always
                // taken from the entry, even when it is empty.
                merchantCode = string.IsNullOrEmpty(m.merchantCode) ? merchantCode : m.merchantCode;
                terminalCode = m.terminalCode;
            }
            // Auth type 24002 overrides both codes from UMers, matched by store, whatever the type
            // setting. It therefore wins over the mers entry.
            if (authType == "24002")
            {
                UnionPayChildMer child = this.config.UMers?.FirstOrDefault(p => p.UOrgan == organ);
                if (child != null)
                {
                    merchantCode = child.UMerchantCode;
                    terminalCode = child.UTerminalCode;
                }
            }
        }

        /// <summary>
        /// 支付方式名称：配置 PayMent 按认证方式优先；IsPy "2" 银联支付，"1"/空 原名，其他 银联+原名
        /// </summary>
        private string GetPayment(string thirdPartyName, string authType)
        {
            // Strips the wallet and QR-code words first. For example, "银联二维码" becomes "银联" and
            // then maps to "云闪付", and "XX钱包" becomes "XX".
            string name = (thirdPartyName ?? "").Replace("钱包", "").Replace("二维码", "");
            string payment = name.Contains("银联") ? "云闪付" : name;
            // A configured entry for this auth type replaces the name derived from the gateway.
            PayMent tmp = this.config.PayMent?.FirstOrDefault(x => x.AuthType == authType);
            if (tmp != null)
            {
                payment = tmp.PayName;
            }
            // IsPy "2" discards both the derived and the configured name.
            if ("2".Equals(this.config.IsPy))
            {
                return "银联支付";
            }
            if ("1".Equals(this.config.IsPy) || string.IsNullOrEmpty(this.config.IsPy))
            {
                return payment;
            }
            // Any other IsPy value adds the prefix, so "云闪付" becomes "银联云闪付".
            return "银联" + payment;
        }
    }
}
