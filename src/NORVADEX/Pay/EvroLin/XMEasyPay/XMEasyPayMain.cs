/*
 * Drives three gateway calls: payment with a customer authorization code, query and refund. Each
 * reply becomes the XML string built by XMEasyPayTools.BuildResult. Every call takes the same
 * path. It checks that the constructor loaded a config and picks the merchant account for the
 * caller's organ from the JSON list in config.merno. It then fills a key-sorted dictionary, wraps
 * its JSON in square brackets, signs that text and POSTs it with the signature and merchant number
 * as headers. Only a responseCode of "00" leads to checking the raw reply against the returned
 * signature header before the gateway's result code is mapped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using NORVADEX.Pay.EvroLin.NoPay;

namespace NORVADEX.Pay.EvroLin.XMEasyPay
{
    public class XMEasyPayMain
    {
        /// <summary>
        /// Null when InitConfig failed. Each public method checks this first and returns a FAIL
        /// result without contacting the gateway.
        /// </summary>
        public Config config { get; set; }

        public XMEasyPayMain(string filename)
        {
            // Loads and validates the config once per instance. Any decryption or validation
            // failure leaves config null rather than throwing, except for a malformed Iscallback
            // value.
            config = XMEasyPayTools.InitConfig(filename);
        }

        /// <summary>
        /// 付款
        /// </summary>
        /// <param name="orderid">订单号</param>
        /// <param name="money">付款金额（分）</param>
        /// <param name="subject">主题</param>
        /// <param name="authcode">支付授权码</param>
        /// <param name="authtype">支付通道</param>
        /// <param name="deviceid">设备号</param>
        /// <param name="detail">详情</param>
        /// <param name="operatorcode">操作员</param>
        /// <param name="organ">机构代码</param>
        /// <returns></returns>
        public string Pay(string orderid, int money, string subject, string authcode, string authtype, string deviceid, string detail, string operatorcode, string organ)
        {
            if (config == null)
            {
                return XMEasyPayTools.BuildResult(new XMEasyPayEntity.ResultInfo { return_msg = "初始化配置失败", return_code = "FAIL" });
            }
            string acquirerType = string.Empty;
            string paytype = string.Empty;

            Account account = null;
            // Maps the numeric channel code to the gateway's acquirerType and a display name. Any
            // other code returns an ERROR result before a request is built. A new channel needs a
            // case here and a matching case in XMEasyPayTools.GetPayName, which Serch and Refund
            // use to name the channel from the reply.
            switch (authtype)
            {
                case "96001":
                    acquirerType = "alipay";
                    paytype = "支付宝";
                    break;
                case "96002":
                    acquirerType = "wechat";
                    paytype = "微信";
                    break;
                case "96003":
                    acquirerType = "qq";
                    paytype = "QQ";
                    break;
                case "96004":
                    acquirerType = "baidu";
                    paytype = "百度钱包";
                    break;
                case "96005":
                    acquirerType = "jd";
                    paytype = "京东钱包";
                    break;
                case "96006":
                    acquirerType = "jdOnline";
                    paytype = "线上京东";
                    break;
                default:
                    return XMEasyPayTools.BuildResult(new XMEasyPayEntity.ResultInfo { return_msg = "未能找到匹配的支付方式", return_code = "ERROR" });
            }
            // config.merno is a JSON array of Account entries and is parsed again on every call.
            // The first entry whose organ equals the argument supplies the merchant number sent as
            // a header. No match gives the same FAIL result as a missing config.
            account = JsonConvert.DeserializeObject<List<Account>>(config.merno).Where(p => p.organ == organ).FirstOrDefault();
            if (account == null)
            {
                return XMEasyPayTools.BuildResult(new XMEasyPayEntity.ResultInfo { return_msg = "初始化配置失败", return_code = "FAIL" });
            }
            // The keys stay sorted, so the JSON built from this dictionary has a fixed key order.
            // Each key is added once, because Add throws on a duplicate key.
            SortedDictionary<string, string> reqdata = new SortedDictionary<string, string>();
            reqdata.Add("action", "wallet/trans/bscSale");
            reqdata.Add("version", "2.0");
            // Local time as 14 digits; for example, 2:05:09 PM ends in "140509".
            reqdata.Add("reqTime", DateTime.Now.ToString("yyyyMMddHHmmss"));
            reqdata.Add("orderId", orderid);
            // The order id is also used as the request id, so both fields carry the same value in
            // a payment request.
            reqdata.Add("reqId", orderid);
            reqdata.Add("deviceId", deviceid);
            reqdata.Add("transTimeOut", "10");
            reqdata.Add("orderSubject", subject);
            reqdata.Add("orderDesc", detail);
            // The amount is sent as the integer it is given, in the unit the caller uses for
            // money. For example, 1250 is sent as "1250" and not as "12.50".
            reqdata.Add("totalAmount", money.ToString());
            reqdata.Add("bankCardLimit", "2");
            reqdata.Add("currency", "CNY");
            reqdata.Add("WalletAuthCode", authcode);
            reqdata.Add("acquirerType", acquirerType);
            reqdata.Add("operatorId", operatorcode);

            string jsonStr = JsonConvert.SerializeObject(reqdata);
            // The request is an array holding one object, so {"action":...} becomes
            // [{"action":...}]. This exact string is both signed and posted after "params=", so
            // any change to it after signing would no longer match the signature.
            string tosign = string.Format("[{0}]", jsonStr);
            // Sign treats config.privatekey as a file path and reads the key file from disk on
            // every call.
            string sign = XMEasyPayTools.Sign(tosign, config.privatekey);
            Submit.Log("XMEasyPay", "response--" + JsonConvert.SerializeObject(reqdata));
            string outSign;
            // outSign receives the reply's x-apsignature header, or an empty string when the reply
            // has no such header.
            string result = XMEasyPayTools.HttpPost(config.url, string.Format("params={0}",tosign), account.merno, sign, out outSign);

            Submit.Log("XMEasyPay", "response--" + result);
            // Only the first element of the reply array is read. Verification below uses the raw
            // result string, not this parsed object.
            XMEasyPayEntity.PayRoot res = JsonConvert.DeserializeObject<List<XMEasyPayEntity.PayRoot>>(result)[0];
            if (res.responseCode == "00")
            {
                //验签
                bool isok = XMEasyPayTools.Verify(result, outSign, UnicomPay.RSAKeyConvert.RSAPublicKeyJava2DotNet(config.publickey));
                if (isok == false)
                {
                    return XMEasyPayTools.BuildResult(new XMEasyPayEntity.ResultInfo { order_id = orderid, pay_nd = "", company = "厦门银行微支付", return_code = "FAIL", payment = paytype, return_msg = "验签未通过" });
                }
                else
                {
                    // transResult "2" gives SUCCESS with the gateway transId as pay_nd. "3" gives
                    // USER_PAYING and also keeps transId, so a later Serch can use it as paynd.
                    // Any other value, including "1", gives FAIL with an empty pay_nd.
                    if (res.transResult == "2")
                    {
                        return XMEasyPayTools.BuildResult(new XMEasyPayEntity.ResultInfo { order_id = orderid, pay_nd = res.transId, company = "厦门银行微支付", return_code = "SUCCESS", payment = paytype, return_msg = res.resultMsg });
                    }
                    else if (res.transResult == "3")
                    {
                        return XMEasyPayTools.BuildResult(new XMEasyPayEntity.ResultInfo { order_id = orderid, pay_nd = res.transId, company = "厦门银行微支付", return_code = "USER_PAYING", payment = paytype, return_msg = res.resultMsg });
                    }
                    else
                    {
                        return XMEasyPayTools.BuildResult(new XMEasyPayEntity.ResultInfo { order_id = orderid, pay_nd = "", company = "厦门银行微支付", return_code = "FAIL", payment = paytype, return_msg = res.resultMsg });
                    }
                }
            }
            else
            {
                // A non-"00" response skips verification and reports errorMsg. return_code stays
                // null here, which BuildResult writes as an empty return_code element.
                return XMEasyPayTools.BuildResult(new XMEasyPayEntity.ResultInfo { order_id = orderid, return_msg = res.errorMsg, payment = paytype, company = "厦门银行微支付" });
            }
            


        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <returns></returns>
        public string Serch(string orderid, string paynd, string deviceId, string operatorId, string authtype, string organ)
        {
            Account account = null;
            if (config == null)
            {
                return XMEasyPayTools.BuildResult(new XMEasyPayEntity.ResultInfo { return_msg = "初始化配置失败", return_code = "FAIL" });
            }
            account = JsonConvert.DeserializeObject<List<Account>>(config.merno).Where(p => p.organ == organ).FirstOrDefault();
            if (account == null)
            {
                return XMEasyPayTools.BuildResult(new XMEasyPayEntity.ResultInfo { return_msg = "初始化配置失败", return_code = "FAIL" });
            }
            string outSign;
            SortedDictionary<string, string> reqdata = new SortedDictionary<string, string>();
            reqdata.Add("action", "query/trans/detail");
            reqdata.Add("version", "2.0");
            reqdata.Add("reqTime", DateTime.Now.ToString("yyyyMMddHHmmss"));
            reqdata.Add("orderId", orderid);
            // refundOrderId and walletOrderId are sent as empty strings. The lookup relies on
            // orderId and on paynd, which is sent as transId.
            reqdata.Add("refundOrderId", string.Empty);
            reqdata.Add("reqId", orderid);
            reqdata.Add("transId", paynd);
            reqdata.Add("walletOrderId", string.Empty);
            reqdata.Add("deviceId", deviceId);
            reqdata.Add("operatorId", operatorId);
            string jsonStr = JsonConvert.SerializeObject(reqdata);
            string tosign = string.Format("[{0}]", jsonStr);
            string sign = XMEasyPayTools.Sign(tosign, config.privatekey);
            Submit.Log("XMEasyPay", JsonConvert.SerializeObject(reqdata));
            string result = XMEasyPayTools.HttpPost(config.url, string.Format("params={0}", tosign), account.merno, sign, out outSign);
            Submit.Log("XMEasyPay", result);
            XMEasyPayEntity.PayRoot res = JsonConvert.DeserializeObject<List<XMEasyPayEntity.PayRoot>>(result)[0];
            if (res.responseCode == "00")
            {
                //验签
                bool isok = XMEasyPayTools.Verify(result, outSign, UnicomPay.RSAKeyConvert.RSAPublicKeyJava2DotNet(config.publickey));
                if (isok == false)
                {
                    // No channel code is passed to a query, so payment is named from the reply's
                    // acquirerType. An unknown or missing value gives an empty payment element.
                    return XMEasyPayTools.BuildResult(new XMEasyPayEntity.ResultInfo { order_id = orderid, pay_nd = "", company = "厦门银行微支付", return_code = "FAIL", payment = XMEasyPayTools.GetPayName(res.acquirerType), return_msg = "验签未通过" });
                }
                else
                {
                    // Unlike Pay and Refund, the query branches on transStatus rather than
                    // transResult. "2" maps to SUCCESS, "3" to USER_PAYING and anything else to
                    // FAIL.
                    if (res.transStatus == "2")
                    {
                        return XMEasyPayTools.BuildResult(new XMEasyPayEntity.ResultInfo { order_id = orderid, pay_nd = res.transId, company = "厦门银行微支付", return_code = "SUCCESS", payment = XMEasyPayTools.GetPayName(res.acquirerType), return_msg = res.resultMsg });

                    }
                    else if (res.transStatus == "3")
                    {
                        return XMEasyPayTools.BuildResult(new XMEasyPayEntity.ResultInfo { order_id = orderid, pay_nd = res.transId, company = "厦门银行微支付", return_code = "USER_PAYING", payment = XMEasyPayTools.GetPayName(res.acquirerType), return_msg = res.resultMsg });
                    }
                    else
                    {
                        return XMEasyPayTools.BuildResult(new XMEasyPayEntity.ResultInfo { order_id = orderid, pay_nd = "", company = "厦门银行微支付", return_code = "FAIL", payment = XMEasyPayTools.GetPayName(res.acquirerType), return_msg = res.resultMsg });
                    }
                }
            }
            else
            {
                // Same as in Pay: the error path leaves return_code empty, and here payment is
                // empty as well.
                return XMEasyPayTools.BuildResult(new XMEasyPayEntity.ResultInfo { order_id = orderid, return_msg = res.errorMsg, company = "厦门银行微支付" });
            }
        }

        /// <summary>
        /// Refunds an earlier payment. orderid and paynd identify the original transaction, sent as
        /// orgReqId and orgTransId. refundid is the new refund's own order id and request id.
        /// </summary>
        public string Refund(string orderid, string refundid, int money, string paynd, string deviceid, string operatorId, string organ)
        {
            Account account = null;
            if (config == null)
            {
                return XMEasyPayTools.BuildResult(new XMEasyPayEntity.ResultInfo { return_msg = "初始化配置失败", return_code = "FAIL" });
            }
            account = JsonConvert.DeserializeObject<List<Account>>(config.merno).Where(p => p.organ == organ).FirstOrDefault();
            if (account == null)
            {
                return XMEasyPayTools.BuildResult(new XMEasyPayEntity.ResultInfo { return_msg = "初始化配置失败", return_code = "FAIL" });
            }
            string outSign;
            SortedDictionary<string, string> reqdata = new SortedDictionary<string, string>();
            reqdata.Add("action", "wallet/trans/refund");
            reqdata.Add("version", "2.0");
            reqdata.Add("reqTime", DateTime.Now.ToString("yyyyMMddHHmmss"));
            reqdata.Add("orderId", orderid);
            reqdata.Add("refundOrderId",refundid);
            reqdata.Add("reqId", refundid);
            reqdata.Add("deviceId", deviceid);
            // totalAmount carries the refund amount in the same integer unit as in Pay.
            reqdata.Add("totalAmount", money.ToString());
            reqdata.Add("orgReqId",orderid);
            reqdata.Add("orgTransId",paynd);
            reqdata.Add("operatorId", operatorId);
            string jsonStr = JsonConvert.SerializeObject(reqdata);
            string tosign = string.Format("[{0}]",jsonStr);
            string sign = XMEasyPayTools.Sign(tosign, config.privatekey);
            Submit.Log("XMEasyPay", JsonConvert.SerializeObject(reqdata));
            string result = XMEasyPayTools.HttpPost(config.url,string.Format("params={0}",tosign),account.merno,sign,out outSign);
            Submit.Log("XMEasyPay",result);
            XMEasyPayEntity.PayRoot res =JsonConvert.DeserializeObject<List<XMEasyPayEntity.PayRoot>>(result)[0];
            // Refund replies follow the same check and mapping as payments, including the
            // signature check over the raw reply text.
            if (res.responseCode == "00")
            {
                //验签
                bool isok = XMEasyPayTools.Verify(result, outSign, UnicomPay.RSAKeyConvert.RSAPublicKeyJava2DotNet(config.publickey));
                if (isok == false)
                {
                    return XMEasyPayTools.BuildResult(new XMEasyPayEntity.ResultInfo { order_id = orderid, pay_nd = "", company = "厦门银行微支付", return_code = "FAIL", payment = XMEasyPayTools.GetPayName(res.acquirerType), return_msg = "验签未通过" });
                }
                else
                {
                    // Refund branches on transResult with the same mapping as Pay: "2" is SUCCESS
                    // with the reply's transId, and "3" is USER_PAYING.
                    if (res.transResult == "2")
                    {
                        return XMEasyPayTools.BuildResult(new XMEasyPayEntity.ResultInfo { order_id = orderid, pay_nd = res.transId, company = "厦门银行微支付", return_code = "SUCCESS", payment = XMEasyPayTools.GetPayName(res.acquirerType), return_msg = res.resultMsg });

                    }
                    else if (res.transResult == "3")
                    {
                        return XMEasyPayTools.BuildResult(new XMEasyPayEntity.ResultInfo { order_id = orderid, pay_nd = res.transId, company = "厦门银行微支付", return_code = "USER_PAYING", payment = XMEasyPayTools.GetPayName(res.acquirerType), return_msg = res.resultMsg });
                    }
                    else
                    {
                        return XMEasyPayTools.BuildResult(new XMEasyPayEntity.ResultInfo { order_id = orderid, pay_nd = "", company = "厦门银行微支付", return_code = "FAIL", payment = XMEasyPayTools.GetPayName(res.acquirerType), return_msg = res.resultMsg });
                    }
                }
            }
            else
            {
                return XMEasyPayTools.BuildResult(new XMEasyPayEntity.ResultInfo { order_id = orderid, return_msg = res.errorMsg, company = "厦门银行微支付" });
            }
        }
    }
}
