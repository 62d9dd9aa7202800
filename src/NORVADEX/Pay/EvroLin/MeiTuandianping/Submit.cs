/*
 * Wraps a remote group-buying voucher API for a payment front end, answering every public
 * operation with a WU_ROOT XmlDocument. The constructor must run first: it fills the shared fields
 * (app key, secret, shop uuid, session token) that BaseParms and every request read. Tokens live
 * in Redis database 13 under keys built from app_key. Each operation starts from BaseParms, adds
 * its own fields, signs the set with the secret, logs it through LogParms, and posts it through
 * HttpUtil. A reply code of 200 becomes a SUCCESS RETURN_DATA block, and any exception becomes a
 * HEAD error block. Prepare's certificate_code later comes back as Pay's auth_code, and Pay's
 * pay_nd later comes back to Refund.
 */
using Common;
using Newtonsoft.Json;
using System;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Linq;
using System.Linq;
using PayBLL;
using PayBLL.MeiTuandianping;
using PayBLL.MeiTuandianping.Model;
using PayBLL.MeiTuandianpingModel.Model;
using Newtonsoft.Json.Linq;
using NORVADEX.Pay.EvroLin.MeiTuandianpingModel.Model;
using System.Collections.Generic;

namespace NORVADEX.Pay.EvroLin.MeiTuandianping
{
    public class Submit
    {
        /// <summary>
        /// Defaults to "0" when the config element is missing or empty; GetPayType otherwise
        /// returns it as the payment label.
        /// </summary>
        private string isacronym { get; set; }
        private string app_key { get; set; }
        private string open_shop_uuid { get; set; }
        private string secret { get; set; }
        private string version { get; set; }
        private string app_shop_account { get; set; }
        private string app_shop_accountname { get; set; }
        private string auth_code { get; set; }
        /// <summary>
        /// Access token, sent as the "session" parameter on every signed request; set by the
        /// constructor and replaced in Prepare after a refresh.
        /// </summary>
        private string session { get; set; }
        private string cpnid { get; set; }
        private string area { get; set; }
        private string erpcpnid { get; set; }
        /// <summary>
        /// Refresh token, taken from config or, failing that, from Redis.
        /// </summary>
        private string refsession { get; set; }

        /// <summary>
        /// The config file is decrypted with this machine's MAC address as the key. If decryption
        /// yields null, every field stays null and no token is fetched.
        /// </summary>
        public Submit(string rec_organ, string filename, string _cpnid, string _erpcpnid, string _area)
        {
            XElement config = null;
            try
            {
                config = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
                if (config != null)
                {
                    cpnid = _cpnid;
                    erpcpnid = _erpcpnid;
                    area = _area;
                    app_key = config.Element("app_key")?.Value.Trim();
                    open_shop_uuid = config.Element("open_shop_uuid")?.Value.Trim();
                    secret = config.Element("secret")?.Value.Trim();
                    // An empty or missing element gives "0", so GetPayType falls back to its
                    // default label.
                    isacronym = string.IsNullOrEmpty(config.Element("isacronym")?.Value) ? "0" : config.Element("isacronym").Value.Trim();
                    version = config.Element("version")?.Value.Trim();
                    auth_code = config.Element("auth_code")?.Value.Trim();
                    refsession = config.Element("refsession")?.Value.Trim();
                    // CodeRelation is a JSON list that maps store codes to shop uuids. A non-empty
                    // list must hold rec_organ or construction throws; an empty list keeps the
                    // uuid from config.
                    string codeRelationJson = config.Element("CodeRelation")?.Value.Trim();
                    if (!string.IsNullOrEmpty(codeRelationJson))
                    {
                        var relations = JsonConvert.DeserializeObject<List<CodeRelation>>(codeRelationJson);
                        if (relations.Count() > 0)
                        {
                            var relation = relations.FirstOrDefault(x => x.Code == rec_organ);
                            if (relation == null)
                            {
                                throw new Exception($"前置机未找到当前门店{rec_organ}配置信息,请检查支付配置");
                            }
                            // For example, with [{Code:"S01", open_shop_uuid:"u1"}] and rec_organ
                            // "S01", requests go out for shop "u1".
                            this.open_shop_uuid = relation.open_shop_uuid;
                        }
                    }
                    app_shop_account = "demoshop2023";
                    app_shop_accountname = "示例商户";
                    // The cached access token is stored under the plain app_key.
                    session = new Utility.StackExchangeRedis.CsRedisHelper(13).StringGet(app_key);
                    // Redis is consulted for the refresh token only when an auth_code is
                    // configured and the config itself has no refsession.
                    if (!string.IsNullOrEmpty(auth_code) && string.IsNullOrEmpty(refsession))
                    {
                        refsession = new Utility.StackExchangeRedis.CsRedisHelper(13).StringGet(app_key + "refreshtoken");
                    }
                    // A cached token always wins. Without one, a known refresh token is used, and
                    // only when neither exists is the auth_code exchanged. Either call can throw
                    // here, which aborts construction.
                    if (string.IsNullOrEmpty(session) && !string.IsNullOrEmpty(refsession))
                    {
                        session = Refresh_token(refsession);
                    }
                    else if (string.IsNullOrEmpty(session) && string.IsNullOrEmpty(refsession))
                    {
                        session = Gettoken();
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Consumes vouchers. auth_code here is not a scanned code but the encrypted
        /// certificate_code that Prepare returned. Errors are never thrown to the caller; they come
        /// back as a HEAD error document.
        /// </summary>
        public XmlDocument Pay(string order_id, string subject, decimal money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, string vercertificate_count, ref NORVADEX.Pay.EvroLin.PayRecord.PayRecord pr)
        {
            XDocument result = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement returnData = new XElement("RETURN_DATA");
            result.Root.Add(new XElement("BODY", returnData));
            try
            {
                try
                {
                    // This first parse only turns any decrypt or JSON failure into a message
                    // asking for a newer cashier program; the real parse follows.
                    JsonConvert.DeserializeObject<PayBLL.MeiTuandianping.Model.VerifyReq>(Common.DESEncrypt.DecryptBase64(auth_code));
                }
                catch (Exception)
                {
                    throw new Exception($"收银核销接口调用有误,请升级收银机程序,{auth_code}");
                }
                var verifyReq = JsonConvert.DeserializeObject<PayBLL.MeiTuandianping.Model.VerifyReq>(Common.DESEncrypt.DecryptBase64(auth_code));
                var count = verifyReq.count;
                // A positive vercertificate_count overrides the prepared count: "2" against a
                // prepared count of 3 consumes 2. A non-numeric value throws and ends in the error
                // document.
                if (!string.IsNullOrWhiteSpace(vercertificate_count) && Convert.ToInt32(vercertificate_count) > 0)
                {
                    count = Convert.ToInt32(vercertificate_count);
                }

                var dic = BaseParms();
                dic.Add("requestid", order_id);
                dic.Add("receipt_code", verifyReq.receipt_code);
                dic.Add("count", count);
                dic.Add("app_shop_account", app_shop_account);
                dic.Add("app_shop_accountname", app_shop_accountname);
                dic.Add("open_shop_uuid", open_shop_uuid);
                // The signature covers the dictionary as it stands, so "sign" must be added last
                // and every signed field must be added before it.
                string sign = MeituanMD5.GenerateSign(dic, secret, "MD5");
                dic.Add("sign", sign);
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("MeiTuandianping", auth_code + " ======核销券请求报文：data:" + LogParms(dic));

                string httpResponse = new HttpUtil().HttpPost(dic, "https://openapi.dianping.com/router/tuangou/receipt/consume");
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("MeiTuandianping", auth_code + " ======核销券响应报文：" + httpResponse);

                var payResult = Newtonsoft.Json.JsonConvert.DeserializeObject<VerifyRoot>(httpResponse);
                if (payResult.code == 200)
                {
                    // Inquire depends on this order-to-receipt-code cache entry, which lasts one
                    // day.
                    Common.DataCache.SetCache(order_id, verifyReq.receipt_code, TimeSpan.FromDays(1));
                    returnData.Add(new XElement("return_code", "SUCCESS"));
                    returnData.Add(new XElement("MESSAGE", ""));
                    returnData.Add(new XElement("order_id", order_id));
                    // pay_nd joins the deal id and receipt code with an underscore, e.g.
                    // "123_ABC", and Refund splits it back into app_deal_id and receipt_code.
                    returnData.Add(new XElement("pay_nd", payResult.data.FirstOrDefault().deal_id+"_"+ verifyReq.receipt_code));
                    returnData.Add(new XElement("money_type", "CNY"));
                    returnData.Add(new XElement("money", money));
                    returnData.Add(new XElement("pay_info", "美团_核销"));
                    returnData.Add(new XElement("payment", GetPayType()));
                }
                else
                {
                    throw new Exception("核销失败：" + payResult.msg);
                }
            }
            catch (Exception ex)
            {
                // The error layout replaces the whole document, so no partial RETURN_DATA survives
                // a failure.
                result = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE></MESSAGE></HEAD><BODY/></WU_ROOT>");
                result.Root.Element("HEAD").Element("MESSAGE").Value = ex.Message ?? "";
                NORVADEX.Pay.EvroLin.WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-DoraBao", result.ToString());
            }
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(result.ToString());
            return doc;
        }

        /// <summary>
        /// Looks up a scanned receipt code, auth_code, and returns amounts plus an encrypted
        /// certificate_code for Pay to consume later.
        /// </summary>
        public XmlDocument Prepare(string auth_code)
        {
            XDocument result = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement returnData = new XElement("RETURN_DATA");
            result.Root.Add(new XElement("BODY", returnData));
            try
            {
                var dic = BaseParms();
                dic.Add("receipt_code", auth_code);
                dic.Add("open_shop_uuid", open_shop_uuid);
                string sign = MeituanMD5.GenerateSign(dic, secret, "MD5");
                dic.Add("sign", sign);
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("MeiTuandianping", auth_code + " ======prepare请求报文：data:" + LogParms(dic));
                string httpResponse = new HttpUtil().HttpPost(dic, "https://openapi.dianping.com/router/tuangou/receipt/prepare");
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("MeiTuandianping", auth_code + " ======prepare响应报文：" + httpResponse);
                var prepareResult = Newtonsoft.Json.JsonConvert.DeserializeObject<PrepareRoot>(httpResponse);
                // A reply code of 636 triggers one token refresh with refsession and a single
                // retry; a second failure is not retried.
                if (prepareResult.code == 636)
                {
                    session = Refresh_token(refsession);
                    // The parameters are rebuilt so the new session and a fresh timestamp go in
                    // and the signature is computed again.
                    dic = BaseParms();
                    dic.Add("receipt_code", auth_code);
                    dic.Add("open_shop_uuid", open_shop_uuid);
                    sign = MeituanMD5.GenerateSign(dic, secret, "MD5");
                    dic.Add("sign", sign);
                    NORVADEX.Pay.EvroLin.NoPay.Submit.Log("MeiTuandianping", auth_code + " ======prepare请求报文：data:" + LogParms(dic));
                    httpResponse = new HttpUtil().HttpPost(dic, "https://openapi.dianping.com/router/tuangou/receipt/prepare");
                    NORVADEX.Pay.EvroLin.NoPay.Submit.Log("MeiTuandianping", auth_code + " ======prepare响应报文：" + httpResponse);
                    prepareResult = Newtonsoft.Json.JsonConvert.DeserializeObject<PrepareRoot>(httpResponse);
                }
                if (prepareResult.code == 200)
                {
                    var verifyReq = new VerifyReq() { count = prepareResult.data.count, receipt_code = prepareResult.data.receipt_code };
                    // The first amount type found in the order "10", "23", "25", "26" is used.
                    // Detail of types 23 and 26 picks 23's amount, and none of them leaves it
                    // null.
                    var borasAmount = prepareResult.data.payment_detail.FirstOrDefault(a => a.amount_type == "10")?.amount;
                    if (borasAmount == null)
                    {
                        borasAmount = prepareResult.data.payment_detail.FirstOrDefault(a => a.amount_type == "23")?.amount;
                    }
                    if (borasAmount == null)
                    {
                        borasAmount = prepareResult.data.payment_detail.FirstOrDefault(a => a.amount_type == "25")?.amount;
                    }
                    if (borasAmount == null)
                    {
                        borasAmount = prepareResult.data.payment_detail.FirstOrDefault(a => a.amount_type == "26")?.amount;
                    }
                    // Types 2, 5, 6 and 21 are summed and added to the chosen amount; a null
                    // chosen amount converts to 0. With 2=5.00, 21=1.00 and 10=20.00, pay_amount
                    // is 26.00.
                    var marketingDetail = prepareResult.data.payment_detail.Where(a => a.amount_type == "2" || a.amount_type == "5" || a.amount_type == "6" || a.amount_type == "21").ToList();
                    decimal detail_price = 0;
                    marketingDetail.ForEach(a =>
                    {
                        detail_price += Convert.ToDecimal(a.amount);
                    });
                    var pay_amount = (detail_price) + Convert.ToDecimal(borasAmount);
                    returnData.Add(new XElement("return_code", "SUCCESS"));
                    returnData.Add(new XElement("MESSAGE", ""));
                    returnData.Add(new XElement("order_id", ""));
                    returnData.Add(new XElement("pay_nd", ""));
                    returnData.Add(new XElement("money_type", "CNY"));
                    // The money field is market price times count, e.g. 39.9 × 2 = 79.8.
                    returnData.Add(new XElement("money", Convert.ToDecimal(prepareResult.data.deal_marketprice) * prepareResult.data.count));
                    // The verify request is serialized and encrypted here; Pay decrypts it from
                    // its auth_code parameter.
                    returnData.Add(new XElement("certificate_code", DESEncrypt.EncryptBase64(Newtonsoft.Json.JsonConvert.SerializeObject(verifyReq))));
                    returnData.Add(new XElement("pay_amount", pay_amount));
                    returnData.Add(new XElement("sku_id", prepareResult.data.deal_id));
                    returnData.Add(new XElement("certificate_count", prepareResult.data.count));
                    returnData.Add(new XElement("pay_info", "美团_验券"));
                    returnData.Add(new XElement("payment", "美团券"));
                }
                else
                {
                    throw new Exception($"当前无可用券信息,错误描述：" + prepareResult.msg);
                }
            }
            catch (Exception ex)
            {
                result = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE></MESSAGE></HEAD><BODY/></WU_ROOT>");
                // Unlike the other operations, the inner exception's message is appended and
                // nothing is logged.
                result.Root.Element("HEAD").Element("MESSAGE").Value = ex.Message + ex.InnerException?.Message;
            }
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(result.ToString());
            return doc;
        }

        /// <summary>
        /// Looks up the consumed voucher for an order through the receipt code that Pay cached.
        /// </summary>
        public XmlDocument Inquire(string out_trade_no, string pay_no)
        {
            XDocument result = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement returnData = new XElement("RETURN_DATA");
            result.Root.Add(new XElement("BODY", returnData));
            try
            {
                // Null when Pay never cached this order or the one-day entry has lapsed.
                var receiptCode = Common.DataCache.GetCache(out_trade_no);
                if (receiptCode == null)
                {
                    throw new Exception($"当前订单已过查询期限,仅支持当日查询");
                }

                var dic = BaseParms();
                dic.Add("receipt_code", receiptCode.ToString());
                dic.Add("open_shop_uuid", open_shop_uuid);
                string sign = MeituanMD5.GenerateSign(dic, secret, "MD5");
                dic.Add("sign", sign);
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("MeiTuandianping", out_trade_no + " ======核销券查询请求报文：data:" + LogParms(dic));

                string httpResponse = new HttpUtil().HttpPost(dic, "https://openapi.dianping.com/router/tuangou/receipt/getconsumed");
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("MeiTuandianping", out_trade_no + " ======核销券查询响应报文：" + httpResponse);

                var remoteResult = Newtonsoft.Json.JsonConvert.DeserializeObject<QueryRoot>(httpResponse);
                if (remoteResult.code == 200)
                {
                    returnData.Add(new XElement("return_code", "SUCCESS"));
                    returnData.Add(new XElement("MESSAGE", ""));
                    returnData.Add(new XElement("order_id", out_trade_no));
                    returnData.Add(new XElement("pay_nd", ""));
                    returnData.Add(new XElement("money_type", "CNY"));
                    // The reported money comes from the remote deal_price, not from local data.
                    returnData.Add(new XElement("money", remoteResult.data.deal_price));
                    returnData.Add(new XElement("pay_info", "美团_核销"));
                    returnData.Add(new XElement("payment", GetPayType()));
                }
                else
                {
                    throw new Exception("查询失败：" + remoteResult.msg);
                }
            }
            catch (Exception ex)
            {
                result = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE></MESSAGE></HEAD><BODY/></WU_ROOT>");
                result.Root.Element("HEAD").Element("MESSAGE").Value = ex.Message ?? "";
                NORVADEX.Pay.EvroLin.WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-DoraBao", result.ToString());
            }
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(result.ToString());
            return doc;
        }

        /// <summary>
        /// Reverses a consumption, using the pay_nd that Pay returned to recover the deal id and
        /// receipt code.
        /// </summary>
        public XmlDocument Refund(string out_trade_no, string refund_id, string pay_nd, int money, decimal refund_amount)
        {
            XDocument result = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement returnData = new XElement("RETURN_DATA");
            result.Root.Add(new XElement("BODY", returnData));
            try
            {
                // Without an underscore the value cannot be split into its two parts, so the
                // request is rejected.
                if (!pay_nd.Contains("_"))
                {
                    throw new Exception("当前美团订单格式错误,无法撤销退款");
                }

                // For "123_ABC", app_deal_id is "123" and receipt_code is "ABC"; any further parts
                // are ignored.
                var split = pay_nd.Split(new char[] { '_' });

                var dic = BaseParms();
                dic.Add("app_deal_id", split[0]);
                dic.Add("receipt_code", split[1]);
                dic.Add("app_shop_account", app_shop_account);
                dic.Add("app_shop_accountname", app_shop_accountname);
                dic.Add("open_shop_uuid", open_shop_uuid);
                string sign = MeituanMD5.GenerateSign(dic, secret, "MD5");
                dic.Add("sign", sign);
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("MeiTuandianping", out_trade_no + " ======撤销销券请求报文：data:" + LogParms(dic));

                string httpResponse = new HttpUtil().HttpPost(dic, "https://openapi.dianping.com/router/tuangou/receipt/reverseconsume");
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("MeiTuandianping", out_trade_no + " ======撤销销券响应报文：" + httpResponse);

                var remoteResult = Newtonsoft.Json.JsonConvert.DeserializeObject<VerifyRoot>(httpResponse);
                if (remoteResult.code == 200)
                {
                    returnData.Add(new XElement("return_code", "SUCCESS"));
                    returnData.Add(new XElement("MESSAGE", ""));
                    returnData.Add(new XElement("order_id", out_trade_no));
                    returnData.Add(new XElement("pay_nd", ""));
                    returnData.Add(new XElement("money_type", "CNY"));
                    // The reported money is the int money argument as given.
                    returnData.Add(new XElement("money", money));
                    returnData.Add(new XElement("pay_info", "美团_核销"));
                    returnData.Add(new XElement("payment", GetPayType()));
                }
                else
                {
                    throw new Exception("核销失败：" + remoteResult.msg);
                }
            }
            catch (Exception ex)
            {
                result = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE></MESSAGE></HEAD><BODY/></WU_ROOT>");
                result.Root.Element("HEAD").Element("MESSAGE").Value = ex.Message ?? "";
                NORVADEX.Pay.EvroLin.WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-DoraBao", result.ToString());
            }
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(result.ToString());
            return doc;
        }

        /// <summary>
        /// Builds the success-shaped skeleton with an empty RETURN_DATA and makes no remote call.
        /// </summary>
        public XmlDocument Cancel(string out_trade_no, string pay_nd)
        {
            XDocument result = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement returnData = new XElement("RETURN_DATA");
            result.Root.Add(new XElement("BODY", returnData));
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(result.ToString());
            return doc;
        }

        private QueryRoot Query(string timestamp, string requestNum, string orderNum = "")
        {
            string data = "";
            try
            {
                return new QueryRoot();
            }
            catch (Exception ex)
            {
                NORVADEX.Pay.EvroLin.WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-DoraBao", "查询异常" + ex.Message + data);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Exchanges the configured auth_code for tokens. On success it caches the access and
        /// refresh tokens for 25 days, resets the refresh counter to 1, and mails the new refresh
        /// token. On failure it mails a warning and throws.
        /// </summary>
        private string Gettoken()
        {
            var payRecord = new NORVADEX.Pay.EvroLin.PayRecord.PayRecordHelp
            {
                CpnID = cpnid,
                Area = area
            };
            SortedDictionary<string, object> parms = new SortedDictionary<string, object>();
            parms.Add("app_key", app_key);
            parms.Add("app_secret", secret);
            parms.Add("auth_code", auth_code);
            parms.Add("grant_type", "authorization_code");
            parms.Add("redirect_url", "https://notify.example/xml/H5PayNotify/PayNotify");
            // LogParms keeps app_secret out of the log.
            NORVADEX.Pay.EvroLin.NoPay.Submit.Log("MeiTuandianping", "======Gettoken请求报文：data:" + LogParms(parms));
            string httpResponse = new HttpUtil().HttpPost(parms, "https://openapi.dianping.com/router/oauth/token");
            NORVADEX.Pay.EvroLin.NoPay.Submit.Log("MeiTuandianping", "======Gettoken响应报文：data:" + httpResponse);

            var remoteResult = Newtonsoft.Json.JsonConvert.DeserializeObject<PayBLL.MeiTuandianping.Model.TokenModel>(httpResponse);
            if (remoteResult.code == 200)
            {
                new Utility.StackExchangeRedis.CsRedisHelper(13).StringSet(app_key, remoteResult.access_token, TimeSpan.FromDays(25));
                // Refresh_token counts up from this value to decide when to warn.
                new Utility.StackExchangeRedis.CsRedisHelper(13).StringSet(app_key + "refreshtoken-count", 1);
                new Utility.StackExchangeRedis.CsRedisHelper(13).StringSet(app_key + "refreshtoken", remoteResult.refresh_token, TimeSpan.FromDays(25));
                PayLogHelper.SendEmail("【重要】美团Token信息", erpcpnid + "," + area + "," + "美团业务授权刷新tokeny已更新,请及时更新配置，" + remoteResult.refresh_token + "，前置机ip:" + IPHelper.getIPAddr(null), payRecord);
                return remoteResult.access_token;
            }
            else
            {
                PayLogHelper.SendEmail("【重要】美团Token过期", erpcpnid + "," + area + "," + "美团Access_token已过期,请及时进行重新授权，" + remoteResult.msg + "，前置机ip:" + IPHelper.getIPAddr(null), payRecord);
                throw new Exception("授权已过期,请重新获取授权," + remoteResult.msg);
            }

        }
        /// <summary>
        /// 刷新token
        /// </summary>
        private string Refresh_token(string refresh_token)
        {
            // Trades a refresh token for a new access token and falls back to Gettoken when the
            // remote call fails.
            var payRecord = new NORVADEX.Pay.EvroLin.PayRecord.PayRecordHelp
            {
                CpnID = cpnid,
                Area = area
            };
            SortedDictionary<string, object> parms = new SortedDictionary<string, object>();
            parms.Add("app_key", app_key);
            parms.Add("app_secret", secret);
            parms.Add("grant_type", "refresh_token");
            parms.Add("refresh_token", refresh_token);
            string httpResponse = new HttpUtil().HttpPost(parms, "https://openapi.dianping.com/router/oauth/token");
            NORVADEX.Pay.EvroLin.NoPay.Submit.Log("MeiTuandianping", "======Refresh_token响应报文：data:" + httpResponse);

            var remoteResult = Newtonsoft.Json.JsonConvert.DeserializeObject<PayBLL.MeiTuandianping.Model.TokenModel>(httpResponse);
            if (remoteResult.code == 200)
            {
                // Here the access token is cached for 30 days, while the refresh token is cached
                // for 25.
                new Utility.StackExchangeRedis.CsRedisHelper(13).StringSet(app_key, remoteResult.access_token, TimeSpan.FromDays(30));
                new Utility.StackExchangeRedis.CsRedisHelper(13).StringSet(app_key + "refreshtoken", remoteResult.refresh_token, TimeSpan.FromDays(25));
                PayLogHelper.SendEmail("【重要】美团Token信息", erpcpnid + "," + area + "," + "美团业务授权刷新tokeny已更新,请及时更新配置,便于下一次刷新token，" + remoteResult.refresh_token + "，前置机ip:" + IPHelper.getIPAddr(null), payRecord);
                // Counts refreshes since the last full authorization. Gettoken sets 1, so the
                // tenth refresh makes it 11 and starts warning mails, one on every refresh after
                // that.
                var count = new Utility.StackExchangeRedis.CsRedisHelper(13).StringGet(app_key + "refreshtoken-count");
                if (count != null)
                {
                    var num = Convert.ToInt32(count) + 1;
                    new Utility.StackExchangeRedis.CsRedisHelper(13).StringSet(app_key + "refreshtoken-count", num);
                    if (num > 10)
                    {
                        PayLogHelper.SendEmail("【重要】美团Token过期", erpcpnid + "," + area + "美团Refresh_token即将过期,请及时进行重新授权,以免影响支付，前置机ip:" + IPHelper.getIPAddr(null), payRecord);
                    }
                }
                else
                {
                    new Utility.StackExchangeRedis.CsRedisHelper(13).StringSet(app_key + "refreshtoken-count", 1);
                }
                return remoteResult.access_token;
            }
            else
            {
                //刷新token过期
                PayLogHelper.SendEmail("【重要】美团Token过期", erpcpnid + "," + area + "美团Refresh_token已过期,请及时进行重新授权," + remoteResult.msg + ",以免影响支付，前置机ip:" + IPHelper.getIPAddr(null), payRecord);
                // The cached access token and the counter are cleared before the fallback, which
                // throws if the auth_code exchange also fails.
                new Utility.StackExchangeRedis.CsRedisHelper(13).KeyDelete(app_key);
                new Utility.StackExchangeRedis.CsRedisHelper(13).KeyDelete(app_key + "refreshtoken-count");
                return Gettoken();
            }
        }

        /// <summary>
        /// Holds the fields shared by every signed request. Because session is read at call time,
        /// parameters rebuilt after a refresh carry the new token. The timestamp is local time in
        /// "yyyy-MM-dd HH:mm:ss".
        /// </summary>
        SortedDictionary<string, object> BaseParms()
        {
            return new SortedDictionary<string, object>
                {
                { "app_key",app_key},{"timestamp",DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}, { "format","json"},
                {"v",version}, { "sign_method","MD5" },{ "session",session } };
        }

        /// <summary>
        /// Drops app_secret and session before logging; sign and all other fields are logged as
        /// they are.
        /// </summary>
        private static string LogParms(SortedDictionary<string, object> parms)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(parms.Where(p => p.Key != "app_secret" && p.Key != "session").ToDictionary(p => p.Key, p => p.Value));
        }

        /// <summary>
        /// "0" or empty gives the default voucher label; any other configured value is returned
        /// unchanged.
        /// </summary>
        private string GetPayType()
        {
            if (isacronym == "0" || string.IsNullOrEmpty(isacronym))
            {
                return "美团券";
            }
            return isacronym;
        }
    }
}
