/*
 * Processes a cashier's refund request for an order that was already paid, and returns the payment
 * channel's reply as an XML string. When Yun is 1 and a pay URL is configured, the request is
 * forwarded over HTTP and that reply is returned unchanged. Otherwise the request's refund key is
 * checked against a DES value built from device, organisation and order, and two Redis entries can
 * answer or refuse a repeated refund. Next the merchant account is found from the local pay log,
 * RedActToMysql, order queries, the payRcdjson payload or the company's configured accounts, and
 * the matching channel client is called. The result is stored as a RefundRecord through LogRecod,
 * the order state is updated on success, and a one-day Redis entry is written so later retries can
 * be answered from cache.
 */
using Common;
using PayModel;
using PayModel.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QuateRo.Domain.Model.Entities;
using System.Xml;
using System.Xml.Linq;
using System.Web;
using System.Diagnostics;
using NORVADEX.Pay.EvroLin.PayRecord;
using Newtonsoft.Json;
using WWPAY = NORVADEX.Pay.EvroLin;
using Newtonsoft.Json.Linq;
using PayModel.DBPayModel;
using PayModel.DTOPayModel;
using Common.Enums;
using Utility.StackExchangeRedis;

namespace PayBLL
{
    public partial class PayWebSubmit : PayBase
    {
        /// <summary>
        /// 订单退款
        /// </summary>
        /// <returns></returns>
        public override string Refund()
        {
            // Reads payRcdjson from the query string first and from the form second. Any exception
            // here, such as a missing current HTTP context, is swallowed and payRcdjson keeps its
            // earlier value. The payload is parsed for account data when no stored order is found,
            // and several channels also receive it as it is.
            try
            {
                if (!string.IsNullOrEmpty(HttpContext.Current.Request.QueryString["payRcdjson"]))
                {
                    payRcdjson = HttpContext.Current.Request.QueryString["payRcdjson"];
                }
                else if (!string.IsNullOrEmpty(HttpContext.Current.Request.Form["payRcdjson"]))
                {
                    payRcdjson = HttpContext.Current.Request.Form["payRcdjson"];
                }
            }
            catch (Exception)
            {
            }
            // Puts every inbound field on one log line so the request can be matched with the
            // Refund_Out lines written at the end. Values are concatenated as they are, so a null
            // field shows as empty text.
            var refundInput = "--Refund_id：" + Refund_id + "--OrderId：" + OrderId + "--Pay_nd:" + Pay_nd +
                "---Auth_type:" + Auth_type +
                 "--Money:" + Money +
                 "--Refund_fee:" + Refund_fee +
                 "--device:" + Rec_device +
                 "--man;" + Rec_man +
                 "--organ:" + Rec_organ +
                 "--reason:" + Reason +
                 "--payRcdjson:" + payRcdjson + "---Port:" + Area + "--CpnId:" + CpnId + "--GoodsInfo:" + Goods_info;
            LoggerHelper.PayLog("Refund_Int：" , refundInput);
            // Rec_device is later overwritten from the original payment record. The device the
            // cashier actually sent is kept here for the refund-key check and for the XYTLSQB
            // channel client.
            var reqRec_device = Rec_device;
            var autype = Auth_type.Substring(0, 2);
            string filename = "", ordertime = "";
            // Auth_type is read as ten characters: a two-character prefix, five channel digits and
            // three type digits, as the Substring(2, 5) and Substring(7, 3) calls below show. Any
            // code containing 00124 or 00126 is replaced by a fixed code for that channel with
            // type 018, whatever type the cashier sent.
            if (Auth_type.Contains("00124"))
            {
                Auth_type = "0100124018";
            }
            else if (Auth_type.Contains("00126"))
            {
                Auth_type = "0100126018";
            }
            // An empty goods list, the literal text null, or code:1 becomes an empty JSON array
            // before it reaches any channel. code:1 also forces Auth_type to 0100001000, which
            // gives channel digits 00001 and type 000 in the lookups below.
            if (string.IsNullOrEmpty(Goods_info) || Goods_info == "null" || Goods_info == "code:1")
            {
                if (Goods_info == "code:1")
                {
                    Auth_type = "0100001000";
                }

                Goods_info = "[]";
            }
            // The remote branch runs only when Yun is 1 and PayUrl is non-empty. A null PayUrl
            // counts as empty, so the local path is taken.
            var payUrl = CustomParameterHelper.PayUrl ?? "";
            if (this.Yun == "1" && !string.IsNullOrEmpty(payUrl))
            {
                // Holds the remote reply text. If HttpGet throws inside the wrapper, this is still
                // the empty string when it is returned to the caller.
                var retrn_result = "";
                Stopwatch sw = new Stopwatch();
                sw.Start();
                var remoteResult = new TipResult().RunWithTry(x =>
                {
                    // Parameters go into a SortedDictionary, so they are enumerated in key order.
                    // Goods info and payRcdjson are not forwarded. This forward happens before the
                    // Rfkey check further down, so this method does not verify the refund key on
                    // this path.
                    var sortedSN = new SortedDictionary<string, string>();

                    sortedSN.Add("refund_id", Refund_id);
                    sortedSN.Add("order_id", OrderId);
                    sortedSN.Add("pay_nd", Pay_nd);
                    sortedSN.Add("money", Money.ToString());
                    sortedSN.Add("refund_fee", Refund_fee.ToString());
                    sortedSN.Add("auth_type", Auth_type);
                    sortedSN.Add("rec_organ", Rec_organ);
                    sortedSN.Add("rec_device", Rec_device);
                    sortedSN.Add("rec_man", Rec_man);
                    sortedSN.Add("reason", Reason);
                    sortedSN.Add("rfkey", Rfkey);
                    sortedSN.Add("cpnId", CpnId);
                    sortedSN.Add("area", Area);

                    // HttpGet receives the sorted parameters and the action name Refund. How the
                    // final URL and query are built is left to HttpHander.
                    retrn_result = new HttpHander().HttpGet(sortedSN, "Refund");
                });
                sw.Stop();
                // Logs the raw remote reply together with remoteResult.Message, so an error raised
                // inside the wrapped HTTP call appears next to an empty result.
                LoggerHelper.PayLog("Refund_Out_OnLine：" , Refund_id + "--OrderId：" + OrderId + "--Pay_nd:" + Pay_nd +
                 "--Money:" + Money +
                 "--Refund_fee:" + Refund_fee +
                 "--device:" + Rec_device +
                 "--man;" + Rec_man +
                 "--organ:" + Rec_organ
                 + "---\n result:" + retrn_result + "\n" + remoteResult.Message);
                // The remote reply goes back untouched. On this path no RefundRecord is written,
                // no Redis entry is set and the order state is not changed by this method.
                return retrn_result;
            }

            string result = "";

            // ls_xmlslm is used below to turn the YIPAY and MIYA replies and the already-refunded
            // shortcut into compact XML text.
            XmlDocument ls_xmlslm = new XmlDocument();
            // pr starts as an empty RefundRecord. Branches that fill it set PayID, and an empty
            // PayID after account resolution is what triggers rebuilding it from the resolved
            // account.
            RefundRecord pr = null;
            pr = new RefundRecord();
            Stopwatch stopwatch = new Stopwatch();
            bool isteturn = false;
            // The stopwatch covers everything up to the end of RunWithTry: key check, Redis
            // lookups, account resolution and the channel call. Its elapsed milliseconds go into
            // the closing log line.
            stopwatch.Start();

            // Loads the company's account configuration for CpnId, Area and IsOnline. It supplies
            // Deskey for the refund key, the account lists cpnActMchinRcd and actChannelCfgRul,
            // and the fallback CpnId used when the resolved account has none.
            ActCfg modelcache = PayLogHelper.GetActCfg(this.CpnId, Area, IsOnline);
            // keyInfo only feeds the mismatch message, so staff can compare device, organisation,
            // order and key.
            var keyInfo = reqRec_device + "_" + Rec_organ + "_" + OrderId + "_" + Rfkey;
            // Both refund-key checks throw outside the RunWithTry wrapper. These exceptions
            // therefore propagate to the caller instead of producing an XML FAIL reply, and no
            // RefundRecord is logged for them.
            if (string.IsNullOrEmpty(Rfkey))
            {
                throw new Exception("退款失败,未传递退款key");
            }
            // The expected key is the Base64 DES encryption of device_organ_order under Deskey;
            // for device D1, organisation S1 and order O1 the plaintext is D1_S1_O1. If that does
            // not match, the code retries with Deskey in lower case, so cashiers configured with a
            // lowercase key are also accepted.
            string key = DESEncrypt.EncryptByBase64(reqRec_device + "_" + Rec_organ + "_" + OrderId, modelcache?.Deskey);
            if (Rfkey != key)
            {
                key = DESEncrypt.EncryptByBase64(reqRec_device + "_" + Rec_organ + "_" + OrderId, modelcache?.Deskey.ToLower());
                if (Rfkey != key)
                {
                    throw new Exception($"加密字不匹配,请检查收银机加密字是否和前置机配置一致," +
                        $"{keyInfo}," +
                        $"[收银机Rfkey：{Rfkey}]");
                }
            }

            // Replay check. A successful refund is stored at the end of this method under its
            // Refund_id, with stt 1, for one day. A repeat request with the same Refund_id, order
            // and pay_nd gets a SUCCESS reply rebuilt from that entry; the channel is not called
            // again and no new record is written.
            Common.RefundCache refundCache = new CsRedisHelper(13).StringGet<Common.RefundCache>(Refund_id);
            if (refundCache != null && refundCache.pay_nd == Pay_nd
                && refundCache.order_id == OrderId && refundCache.stt == 1)
            {
                // The reply copies the channel XML shape: WU_ROOT with an empty HEAD carrying the
                // schema namespaces, and BODY/RETURN_DATA holding the result fields. money and
                // refund_money echo the current request, while the other fields come from the
                // cache.
                var xdr = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
                var returnData = new XElement("RETURN_DATA");
                xdr.Root.Add(new XElement("BODY", returnData));
                returnData.Add(new XElement("return_code", "SUCCESS"));
                returnData.Add(new XElement("MESSAGE", ""));
                returnData.Add(new XElement("order_id", refundCache.order_id));
                returnData.Add(new XElement("pay_nd", refundCache.pay_nd));
                returnData.Add(new XElement("money_type", "CNY"));
                returnData.Add(new XElement("money", Money));
                returnData.Add(new XElement("refund_money", Refund_fee));
                returnData.Add(new XElement("pay_info", refundCache.pay_info));
                returnData.Add(new XElement("payment", refundCache.payment));

                // Loading the XDocument text into an XmlDocument and returning InnerXml yields
                // compact XML. That is the same form in which the channel replies are returned.
                var xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(xdr.ToString());
                LoggerHelper.PayLog("Refund_Out_Cache：" , Refund_id + xdr.ToString());
                return xmlDoc.InnerXml;
            }
            // The second cache check is skipped for four fixed auth codes: channels 00086, 00080,
            // 00087 and 00103 with type 018. The same four channel digits get a dedicated
            // QueryOrderMyswl lookup further down.
            if (Auth_type != "0100086018" && Auth_type != "0100080018" && Auth_type != "0100087018" && Auth_type != "0100103018")
            {
                // This key combines order and refund amount, for example O1-500. This method
                // writes it only when a refund ends without return_code SUCCESS, storing the
                // refund id and pay_nd but no stt. A hit needs the same pay_nd and a different
                // Refund_id, meaning a new refund id for an amount already attempted on this
                // order.
                Common.RefundCache refundCache2 = new CsRedisHelper(13).StringGet<Common.RefundCache>($"{OrderId}-{Refund_fee}");
                if (refundCache2 != null && refundCache2.pay_nd == Pay_nd && (refundCache2.refud_id != Refund_id))
                {
                    // A full refund (Refund_fee equal to Money) whose entry has stt 1 is answered
                    // as SUCCESS from the cache. A partial refund whose entry lacks stt 1 is
                    // refused with FAIL and a message asking to check whether the customer already
                    // received the money. Any other combination goes on to a real refund attempt.
                    if (Refund_fee == Money && refundCache2.stt == 1)
                    {
                        var xdr = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
                        var returnData = new XElement("RETURN_DATA");
                        xdr.Root.Add(new XElement("BODY", returnData));
                        returnData.Add(new XElement("return_code", "SUCCESS"));
                        returnData.Add(new XElement("MESSAGE", ""));
                        returnData.Add(new XElement("order_id", refundCache2.order_id));
                        returnData.Add(new XElement("pay_nd", refundCache2.pay_nd));
                        returnData.Add(new XElement("money_type", "CNY"));
                        returnData.Add(new XElement("money", Money));
                        returnData.Add(new XElement("refund_money", Refund_fee));
                        returnData.Add(new XElement("pay_info", refundCache2.pay_info));
                        returnData.Add(new XElement("payment", refundCache2.payment));

                        var xmlDoc = new XmlDocument();
                        xmlDoc.LoadXml(xdr.ToString());
                        LoggerHelper.PayLog("Refund_Out_Cache：" , Refund_id + xdr.ToString());
                        return xmlDoc.InnerXml;
                    }
                    else if (Refund_fee != Money && refundCache2.stt != 1)
                    {
                        // The FAIL reply leaves order_id, pay_nd, pay_info and payment empty and
                        // only echoes the two amounts.
                        var xdr = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
                        var returnData = new XElement("RETURN_DATA");
                        xdr.Root.Add(new XElement("BODY", returnData));
                        returnData.Add(new XElement("return_code", "FAIL"));
                        returnData.Add(new XElement("MESSAGE", $"相同订单已发生过退款操作,不允许重复执行,请确认顾客手机端是否收到退款!"));
                        returnData.Add(new XElement("order_id", ""));
                        returnData.Add(new XElement("pay_nd", ""));
                        returnData.Add(new XElement("money_type", "CNY"));
                        returnData.Add(new XElement("money", Money));
                        returnData.Add(new XElement("refund_money", Refund_fee));
                        returnData.Add(new XElement("pay_info", ""));
                        returnData.Add(new XElement("payment", ""));

                        var xmlDoc = new XmlDocument();
                        xmlDoc.LoadXml(xdr.ToString());
                        LoggerHelper.PayLog("Refund_Out_Cache：" , Refund_id + xdr.ToString());
                        return xmlDoc.InnerXml;
                    }
                }
            }
            // cpnMchinAcctRlt is the resolved merchant account (channel, type, config and Act)
            // that drives the dispatch. oldorder is the original payment from the local log. trid
            // is that payment's transaction id, which is passed to the DYF family of channels.
            CpnActMchinRcd cpnMchinAcctRlt = null;
            PayRecord oldorder = null;
            string trid = "";

            // Everything from here to the channel call runs inside RunWithTry; a throw ends the
            // lambda, and the outcome is read afterwards from tipResult.Success, Message and Data.
            // Success is set to true first, so a run without exceptions counts as success whatever
            // the channel answered. The channel's own verdict is recorded separately in pr.Stt.
            var tipResult = new TipResult().RunWithTry(x =>
            {

                x.Success = true;
                // A code shorter than ten characters would make the Substring(2, 5) and
                // Substring(7, 3) calls below fail. It is rejected here with a readable message
                // instead.
                if (Auth_type.Length < 10)
                {
                    throw new Exception($"{Auth_type}当前支付代码错误,请检查收银机传递的支付代码,新前置机支付代码长度为10位");
                }
                // Amounts are integers that the message divides by 100: Refund_fee 1500 against
                // Money 1000 is reported as 15 against 10. Equal amounts pass this check and count
                // as a full refund in the cache checks.
                if (Refund_fee > Money)
                {
                    throw new Exception(string.Format("退款金额{0},大于原订单金额{1},不允许退款!", ((decimal)Refund_fee / 100), (decimal)Money / 100));
                }
                // cpnMchinAcctRlt was declared null just before the lambda and nothing assigns it
                // earlier, so this resolution block always runs.
                if (cpnMchinAcctRlt == null)
                {
                    PayLogHelper payloghelp = new PayLogHelper();
                    // Lookup order: the local pay log first, then RedActToMysql, then the order
                    // queries, and finally the payRcdjson payload or the configured accounts for
                    // the channel.
                    oldorder = payloghelp.ReadLocalPaylogs(OrderId);
                    if (oldorder == null)
                    {
                        string msg = "";
                        // An account returned here is used directly and pr is left empty, so pr is
                        // rebuilt from that account after the block.
                        var mysqlRcd = payloghelp.RedActToMysql(OrderId, CpnId, Area, ref msg);
                        if (mysqlRcd == null)
                        {
                            QuateRo.Domain.Model.Entities.CpnHafYearOrder paymodel = null;
                            // QueryOrderMyswl is tried only for these four channel codes. For
                            // every other code, or when it finds nothing, GetPayChannel looks the
                            // order up instead.
                            if (Auth_type.Contains("00080")
                                || Auth_type.Contains("00086")
                                || Auth_type.Contains("00103")
                                || Auth_type.Contains("00087"))
                            {
                                paymodel = pr.QueryOrderMyswl(CpnId, Area, OrderId);
                            }

                            if (paymodel == null)
                            {
                                paymodel = new AcctHelper().GetPayChannel(CpnId, Area, OrderId);
                            }
                            // The channel comes from the five digits after the prefix. Enum.Parse
                            // accepts numeric text, so 0100124018 gives 00124, which is the member
                            // whose value is 124.
                            Enum_ChannelType paychannlcode = (Enum_ChannelType)Enum.Parse(typeof(Enum_ChannelType), Auth_type.Substring(2, 5));
                            // Reached when no order record with an Act was found. The account must
                            // then come from the cashier's payRcdjson or, without it, from the
                            // company's configured accounts for the channel.
                            if (paymodel == null || string.IsNullOrEmpty(paymodel?.Act))
                            {

                                if (!string.IsNullOrEmpty(payRcdjson))
                                {
                                    // The payload's AC is matched by Act against the configured
                                    // accounts, and then against the activity channel rules. EA
                                    // becomes PayTyp through GetValueToString(3) and EC becomes
                                    // the channel. If neither list holds the account, the refund
                                    // is refused as belonging to an expired activity.
                                    var payjson = JsonConvert.DeserializeObject<PayRcdjson>(payRcdjson);
                                    var mchinRcd = modelcache.cpnActMchinRcd.FirstOrDefault(a => a.Act == payjson.AC);
                                    if (mchinRcd == null)
                                    {
                                        var channelRule = modelcache.actChannelCfgRul.FirstOrDefault(a => a.Act == payjson.AC);
                                        if (channelRule != null)
                                        {
                                            cpnMchinAcctRlt = new CpnActMchinRcd()
                                            {
                                                PayTyp = payjson.EA.GetValueToString(3),
                                                PayChannel = payjson.EC,
                                                ActCfg = channelRule.ActCfg,
                                                Act = channelRule.Act
                                            };
                                        }
                                        else
                                        {
                                            throw new Exception("当前订单属于活动订单支付,且活动已经到期,无法退款,请检查运营事件");
                                        }
                                    }
                                    else
                                    {
                                        cpnMchinAcctRlt = new CpnActMchinRcd()
                                        {
                                            PayTyp = payjson.EA.GetValueToString(3),
                                            PayChannel = payjson.EC,
                                            ActCfg = mchinRcd.ActCfg,
                                            Act = mchinRcd.Act
                                        };
                                    }

                                }
                                else
                                {
                                    // For channel WECHAT the account is looked up by channel plus
                                    // the WECHAT_NATIVE type: first among the configured accounts,
                                    // then among the channel rules.
                                    if (paychannlcode == Enum_ChannelType.WECHAT)
                                    {
                                        Enum_AuthType authType = Enum_AuthType.WECHAT_NATIVE;
                                        if (Pay_nd.StartsWith("42"))
                                        {
                                            authType = Enum_AuthType.WECHAT_NATIVE;
                                        }
                                        else
                                        {
                                            authType = Enum_AuthType.WECHAT_NATIVE;
                                        }

                                        var mchinRcd = modelcache.cpnActMchinRcd.FirstOrDefault(a => a.PayChannel == paychannlcode);
                                        mchinRcd = modelcache.cpnActMchinRcd.FirstOrDefault(a => a.PayChannel == paychannlcode && a.PayTyp == authType );
                                        // With no configured account, a matching channel rule is
                                        // copied into a DynamoDB.CpnActMchinRcd. If there is no
                                        // rule list, or no rule matches, the cashier is told the
                                        // order is not available yet and to retry after 30
                                        // seconds.
                                        if (mchinRcd == null)
                                        {
                                            var channelRules = modelcache.actChannelCfgRul;
                                            DynamoDB.ActChannelCfgRul channelRule = null;
                                            if (channelRules != null)
                                            {
                                                channelRule = channelRules.FirstOrDefault(a => a.PayChannel == paychannlcode && a.PayTyp == authType);
                                                // Only the assignment is guarded by the rule test.
                                                // The null check that follows runs whenever a rule
                                                // list exists.
                                                if (channelRule != null)
                                                mchinRcd = new DynamoDB.CpnActMchinRcd()
                                                {
                                                    PayChannel = channelRule.PayChannel,
                                                    PayTyp = channelRule.PayTyp,
                                                    Act = channelRule.Act,
                                                    ActCfg = channelRule.ActCfg,
                                                };
                                                if (mchinRcd == null)
                                                {
                                                    throw new Exception(OrderId + "退款失败，暂未获取到订单信息，请等待30秒后尝试，");
                                                }
                                            }
                                            else
                                            {
                                                throw new Exception(OrderId + "退款失败，暂未获取到订单信息，请等待30秒后尝试，");
                                            }
                                        }
                                        if (mchinRcd != null)
                                        {
                                            // The resolved account keeps the parsed channel and
                                            // converts PayTyp with GetValueToString(3), the same
                                            // width the type has inside Auth_type.
                                            cpnMchinAcctRlt = new CpnActMchinRcd()
                                            {
                                                PayTyp = mchinRcd.PayTyp.GetValueToString(3),
                                                PayChannel = paychannlcode,
                                                ActCfg = mchinRcd.ActCfg,
                                                Act = mchinRcd.Act
                                            };
                                        }
                                    }
                                    else
                                    {
                                        // A channel of AUTO cannot be refunded through any client
                                        // here, so the cashier is told to refund in cash.
                                        if (paychannlcode == Enum_ChannelType.AUTO)
                                        {
                                            throw new Exception(OrderId + "当前订单,退款通道为自动识别，无法进行退款操作,请执行现金退款！");

                                        }
                                        // pr gets PayID here, so it is not rebuilt after the
                                        // block. Its channel and type stay unset until they are
                                        // filled from the resolved account after the channel call.
                                        pr = new RefundRecord();

                                        pr.Dt = DateTime.Now;
                                        pr.H = pr.Dt.Hour;
                                        pr.RecDevice = Rec_device;
                                        pr.PayID = OrderId;
                                        pr.Typ = Enum_PayTyp.REFUND;
                                        pr.TransID = "";
                                        pr.OrgID = Rec_organ;
                                        var defActMchin = modelcache.cpnActMchinRcd.FirstOrDefault(a => a.PayChannel == paychannlcode);
                                        // The type is the last three digits of Auth_type, for
                                        // example 018 from 0100124018. For any type except
                                        // WECHAT_JSAPI, the account must match both channel and
                                        // type. For WECHAT_JSAPI the first account of the channel
                                        // is taken and no channel rule is consulted, so a missing
                                        // account throws.
                                        Enum_AuthType paytype = (Enum_AuthType)Enum.Parse(typeof(Enum_AuthType), Auth_type.Substring(7, 3));
                                        if (paytype != Enum_AuthType.WECHAT_JSAPI)
                                        {
                                            defActMchin = modelcache.cpnActMchinRcd.FirstOrDefault(a => a.PayChannel == paychannlcode && a.PayTyp == paytype);
                                        }
                                        if (defActMchin == null)
                                        {
                                            var channelRules = modelcache.actChannelCfgRul;
                                            DynamoDB.ActChannelCfgRul channelRule = null;
                                            if (channelRules != null)
                                            {
                                                if (paytype != Enum_AuthType.WECHAT_JSAPI)
                                                {
                                                    channelRule = channelRules.FirstOrDefault(a => a.PayChannel == paychannlcode && a.PayTyp == paytype);
                                                }
                                                if (channelRule != null)
                                                {
                                                    defActMchin = new DynamoDB.CpnActMchinRcd()
                                                    {
                                                        PayChannel = channelRule.PayChannel,
                                                        PayTyp = channelRule.PayTyp,
                                                        Act = channelRule.Act,
                                                        ActCfg = channelRule.ActCfg,
                                                    };
                                                }
                                                if (defActMchin == null)
                                                {
                                                    throw new Exception(OrderId + "当前订单无可用查询活动支付通道,无法进行退款操作");
                                                }

                                            }
                                            else
                                            {
                                                throw new Exception(OrderId + "当前订单无可用查询支付通道,无法进行退款操作");
                                            }
                                        }
                                        cpnMchinAcctRlt = new CpnActMchinRcd()
                                        {
                                            PayTyp = defActMchin.PayTyp.GetValueToString(3),
                                            PayChannel = paychannlcode,
                                            ActCfg = defActMchin.ActCfg,
                                            Act = defActMchin.Act
                                        };
                                    }
                                }
                            }
                            else
                            {
                                {
                                    try
                                    {
                                        // ordertime is the AuthCode text before the first T and is
                                        // used only by the YSE channel. With no T, IndexOf returns
                                        // -1, Substring throws, and the empty catch leaves
                                        // ordertime empty.
                                        ordertime = paymodel.AuthCode.Substring(0, paymodel.AuthCode.IndexOf("T"));
                                    }
                                    catch (Exception)
                                    {
                                    }
                                    trid = paymodel.TransID;
                                    // The organisation and auth code from the stored order replace
                                    // the request values. The channel client is therefore built
                                    // for the organisation that took the original payment.
                                    Rec_organ = paymodel.OrgID;
                                    Auth_code = paymodel.AuthCode;
                                    pr = new RefundRecord();
                                    pr.Dt = DateTime.Now;
                                    pr.H = pr.Dt.Hour;
                                    pr.PayChannel = paymodel.PayChannel;
                                    pr.PayTyp = paymodel.PayTyp;
                                    pr.RecDevice = paymodel.RecDevice;
                                    pr.OrgID = paymodel.OrgID;
                                    pr.AuthCode = paymodel.AuthCode;
                                    pr.Amt = paymodel.Amt;
                                    pr.PayID = OrderId;
                                    pr.Typ = Enum_PayTyp.REFUND;
                                    // cpnMchinAcctRlt is still null at this point, so CpnID is
                                    // null here. It is assigned again after the resolution block.
                                    pr.CpnID = cpnMchinAcctRlt?.CpnID;
                                    pr.ERPCpnId = CpnId;
                                    pr.TransID = paymodel.TransID;
                                    pr.GodsInfo = Goods_info;
                                    // The order's Act is looked up among the configured accounts.
                                    // If it is found, that account is used together with the
                                    // order's own PayTyp.
                                    var actcfg = GetCpnActMchinRcd(paymodel.Act);
                                    if (actcfg == null)  //当为活动配置时走以下分支
                                    {
                                        CpnActMchinRcd channelRcd = GetCpnActMchinRcdCh(paymodel.PayChannel, paymodel.PayTyp);
                                        if (channelRcd == null) //当为活动配置且活动失效或不存在时
                                        {
                                            throw new Exception(paymodel.PayChannel + ",当前订单账户为活动账户，请检查活动是否还生效");
                                        }
                                        // For an activity account, the channel record found by the
                                        // order's channel and type supplies the config and Act,
                                        // while PayTyp stays the order's.
                                        cpnMchinAcctRlt = new CpnActMchinRcd()
                                        {
                                            PayTyp = paymodel.PayTyp,
                                            PayChannel = channelRcd.PayChannel,
                                            ActCfg = channelRcd.ActCfg,
                                            Act = channelRcd.Act
                                        };
                                    }
                                    else
                                    {
                                        cpnMchinAcctRlt = new CpnActMchinRcd()
                                        {
                                            PayTyp = paymodel.PayTyp,
                                            PayChannel = actcfg.PayChannel,
                                            ActCfg = actcfg.ActCfg,
                                            Act = actcfg.Act
                                        };
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The RedActToMysql record becomes the account as it is, including its
                            // CpnID, PayTyp and ActCfg.
                            cpnMchinAcctRlt = mysqlRcd;
                        }
                    }
                    else
                    {
                        try
                        {
                            // Same ordertime extraction as above, this time from the locally
                            // logged payment.
                            ordertime = oldorder.AuthCode.Substring(0, oldorder.AuthCode.IndexOf("T"));
                        }
                        catch (Exception)
                        {
                        }
                        trid = oldorder.TransID;

                        pr = new RefundRecord();
                        pr.Dt = DateTime.Now;
                        pr.H = pr.Dt.Hour;
                        // Device, organisation and auth code come from the original payment and
                        // override the request. From here on every channel call uses these values,
                        // and reqRec_device still holds the device that was sent.
                        Rec_device = oldorder.RecDevice;
                        Rec_organ = oldorder.OrgID;
                        Auth_code = oldorder.AuthCode;

                        pr.RecDevice = oldorder.RecDevice;
                        pr.OrgID = oldorder.OrgID;
                        pr.AuthCode = oldorder.AuthCode;
                        pr.PayID = OrderId;
                        pr.PayChannel = oldorder.PayChannel;
                        pr.PayTyp = oldorder.PayTyp;
                        pr.Typ = Enum_PayTyp.REFUND;
                        pr.Amt = oldorder.Amt;
                        pr.GodsInfo = Goods_info;
                        // TransID is cleared whenever the cashier sent a Pay_nd; otherwise the
                        // record keeps its current value.
                        pr.TransID = string.IsNullOrEmpty(Pay_nd) ? pr.TransID : "";
                        cpnMchinAcctRlt = new CpnActMchinRcd()
                        {
                            PayTyp = oldorder.PayTyp,
                            PayChannel = (Enum_ChannelType)Enum.Parse(typeof(Enum_ChannelType), oldorder.PayChannel),
                            ActCfg = oldorder.ActCfg,
                            Act = oldorder.PID
                        };
                    }

                }

                // An empty PayID means no branch above filled pr; that is the case for the
                // RedActToMysql, payRcdjson and WECHAT paths. pr is then rebuilt from the resolved
                // account with the request's device and organisation, and the channel is written
                // with GetValueToString(5).
                if (string.IsNullOrEmpty(pr.PayID))
                {
                    pr = new RefundRecord();
                    pr.PayChannel = cpnMchinAcctRlt?.PayChannel.GetValueToString(5);
                    pr.Dt = DateTime.Now;
                    pr.H = pr.Dt.Hour;
                    pr.RecDevice = Rec_device;
                    pr.PayID = OrderId;
                    pr.Typ = Enum_PayTyp.REFUND;
                    pr.PayChannel = cpnMchinAcctRlt?.PayChannel.GetValueToString(5);
                    pr.PayTyp = cpnMchinAcctRlt?.PayTyp;
                    pr.ERPCpnId = CpnId;
                    pr.CpnID = cpnMchinAcctRlt?.CpnID;
                    pr.PID = cpnMchinAcctRlt?.Act;
                    pr.OrgID = Rec_organ;
                    pr.TransID = string.IsNullOrEmpty(Pay_nd) ? pr.TransID : "";

                }
                else if (oldorder != null)
                {
                    // When the order came from the local pay log, pr is replaced by a RefundRecord
                    // converted from oldorder by ClassHelper.TransExpV2. The fields set in that
                    // branch are superseded by this conversion.
                    pr = ClassHelper.TransExpV2<PayRecord, RefundRecord>.Trans(oldorder);
                }
                // CpnID and Area are applied to every path's record before the already-refunded
                // check and before the record id is generated.
                pr.CpnID = cpnMchinAcctRlt?.CpnID;
                pr.Area = Area;
                // Second replay check. When the local record already shows this order refunded
                // under the same Refund_id, a SUCCESS reply is built from that record and no
                // channel is called. Unlike the Redis replies, this one has no refund_money
                // element.
                if (oldorder?.Stt == Enum_PayStatuss.已退款)
                {
                    if (oldorder?.RfundID == Refund_id)
                    {
                        var channelType = (Enum_ChannelType)System.Enum.Parse(typeof(Enum_ChannelType), oldorder.PayChannel);
                        var authType = (Enum_AuthType)Enum.Parse(typeof(Enum_AuthType), oldorder.PayTyp);
                        var relt = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
                        var returnData = new XElement("RETURN_DATA");
                        relt.Root.Add(new XElement("BODY", returnData));
                        returnData.Add(new XElement("return_code", "SUCCESS"));
                        returnData.Add(new XElement("MESSAGE", ""));
                        returnData.Add(new XElement("order_id", oldorder.PayID));
                        returnData.Add(new XElement("pay_nd", oldorder.TransID));
                        returnData.Add(new XElement("money_type", "CNY"));
                        returnData.Add(new XElement("money", oldorder.Amt));
                        returnData.Add(new XElement("pay_info", oldorder.Payinfo ?? ""));
                        returnData.Add(new XElement("payment", oldorder.Payment ?? ""));
                        ls_xmlslm.LoadXml(relt.ToString());
                        result = ls_xmlslm.InnerXml;
                        LoggerHelper.PayLog("Refund_Out_CacheAgain："  , result);
                        // This return leaves only the lambda. Execution continues after
                        // RunWithTry, where pr is logged and the reply goes through the same
                        // normalisation and caching as any other success.
                        return;
                    }
                }

                // The record id is CpnID followed by a 32-character GUID without dashes. If CpnID
                // is null here, the id is the GUID alone, because the fallback to modelcache.CpnId
                // is applied only afterwards.
                pr.ID = pr.CpnID + Guid.NewGuid().ToString("N");
                pr.Typ = Enum_PayTyp.REFUND;
                pr.RfundID = Refund_id;
                pr.RfundAmt = Refund_fee;
                pr.RecDevice = Rec_device;
                pr.RecMan = Rec_man;
                pr.PayID = OrderId;
                pr.Price = Money;
                pr.ERPCpnId = CpnId;
                pr.CpnID = cpnMchinAcctRlt?.CpnID;
                if (string.IsNullOrEmpty(pr.CpnID))
                {
                    pr.CpnID = modelcache.CpnId;
                }
                // Rebuilds the ten-character code from the record: channel 00124 and type 018 give
                // 0100124018.
                pr.Auth_type = "01" + pr.PayChannel + pr.PayTyp;
                // filename starts as the account's ActCfg and is handed to whichever channel
                // client is chosen below.
                filename = cpnMchinAcctRlt?.ActCfg;

                // When ActCfg contains http, the JSON list of PayconfigDTO entries that AwsHelper
                // returns for it is turned into an XML configuration document, which replaces
                // filename. Each entry becomes a comment plus an element with an escaped value;
                // key appid with value a&b becomes <appid>a&amp;b</appid>. Any failure, such as a
                // null ActCfg, is swallowed and filename keeps the ActCfg text.
                try
                {
                    if (cpnMchinAcctRlt.ActCfg.Contains("http"))
                    {
                        StringBuilder sw = new StringBuilder();
                        sw.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                        sw.AppendLine($"<configuration>");
                        JsonConvert.DeserializeObject<List<PayconfigDTO>>(AwsHelper.GetAWSContent(cpnMchinAcctRlt.ActCfg)).ToList().ForEach(a =>
                        {
                            sw.AppendLine($"<!--{AcctHelper.XmlComment(a.Comment)}-->");
                            sw.AppendLine($"<{a.Keyname}>{System.Security.SecurityElement.Escape(a.Keyval)}</{a.Keyname}>");
                        });
                        sw.AppendLine($"</configuration>");
                        filename = sw.ToString();
                    }
                }
                catch (Exception)
                {
                }
                if (isteturn == false)
                {
                    // Dispatch on the resolved channel. Each client is built from filename,
                    // usually with the organisation and device, and returns its reply; most cases
                    // take InnerXml of an XmlDocument, and some return text directly. Money and
                    // Refund_fee are passed as raw integers unless a case divides them by 100 or
                    // casts them to decimal, so the expected unit is decided case by case.
                    switch (cpnMchinAcctRlt.PayChannel)
                    {
                        case Enum_ChannelType.XFTG:
                            // XFTG gets the refund amount divided by 100 as a decimal (1250
                            // becomes 12.5), receives pr by ref, and is built with filename before
                            // the organisation.
                            result = new TQPay.Submit(filename, Rec_organ).Refund(Refund_id,
                                OrderId, Convert.ToDecimal((Refund_fee)) / 100, ref pr).InnerXml;
                            break;
                        case Enum_ChannelType.NX:
                            // NX also gets the refund amount divided by 100, together with the
                            // record's PayTyp, the reason and pr by ref.
                            result = new NXPay.Submit(filename, Rec_organ).Refund(Refund_id, OrderId,
                                Convert.ToDecimal(Refund_fee) / 100, pr.PayTyp, Reason, ref pr).InnerXml;
                            break;
                        case Enum_ChannelType.JFT:
                            // JFT receives the order id in its constructor as well as in the call,
                            // and the refund amount as the raw integer.
                            result = new MeldeNo.Submit(filename, Rec_organ, OrderId).Refund(Refund_id,
                                  OrderId,
                                  Refund_fee, ref pr).InnerXml;
                            break;
                        case Enum_ChannelType.WSPAY:
                            // WSPAY is built with organisation and device and receives both
                            // amounts raw, the account's PayTyp and pr by ref.
                            result = new PRIVONEXPay.Submit(filename, Rec_organ, Rec_device).Refund(Refund_id,
                                   OrderId, Pay_nd,
                                   Money,
                                   Refund_fee, cpnMchinAcctRlt.PayTyp, Rec_organ, Rec_device, Rec_man, Reason, ref pr).InnerXml;
                            break;
                        case Enum_ChannelType.ALIPAY:
                            // ALIPAY branches on the account type. 002 and 00101 go to
                            // AlipayComV2, whose reply object is turned into text with ToString
                            // and parsed again. 001, 021 and 00201 go to the WeixinPay V3 helper.
                            // Any other type leaves result empty, and the empty text then goes
                            // through the success check below.
                            if (cpnMchinAcctRlt.PayTyp == "002" || cpnMchinAcctRlt.PayTyp == "00101")
                            {
                                var ZFBOBJ = new NORVADEX.Business.Pay.API.AlipayComV2.Submit(filename).Refund(pr.PayTyp,
                                     Refund_id, OrderId,
                                     Pay_nd, Money,
                                     Refund_fee, Rec_organ, Rec_device,
                                     Rec_man, Reason, ref pr);

                                var bxml = new XmlDocument();
                                bxml.LoadXml(ZFBOBJ.ToString());
                                result = bxml.InnerXml;
                            }
                            else
                            if (cpnMchinAcctRlt.PayTyp == "001" || cpnMchinAcctRlt.PayTyp == "021" || cpnMchinAcctRlt.PayTyp == "00201")
                            {
                                result = new WWPAY.WeixinPay.V3Helper(filename).Refund(cpnMchinAcctRlt.PayTyp,
                                  Refund_id, OrderId,
                                  Pay_nd, Money,
                                  Refund_fee, Rec_organ, Rec_device,
                                  Rec_man, Reason, ref pr).InnerXml;
                            }

                            break;
                        case Enum_ChannelType.XFT:
                            // XFT takes the record's PayTyp and the raw amounts, but receives no
                            // ref to pr.
                            result = new WWPAY.XFPay.Submit(filename).Refund(pr.PayTyp,
                                Refund_id, OrderId,
                                Pay_nd, Money,
                                Refund_fee, Rec_organ, Rec_device,
                                Rec_man, Reason).InnerXml;
                            break;
                        // These three channels share one client. It takes the original transaction
                        // id trid, DiscountableMoney and the raw payRcdjson; no Refund_fee is
                        // passed, and the last argument is false.
                        case Enum_ChannelType.DYF:
                        case Enum_ChannelType.ALIPAYZLF:
                        case Enum_ChannelType.WECHATZLF:
                            result = new WWPAY.DouYin.Submit(Rec_organ, filename).Refund(OrderId
                                , Refund_id, Pay_nd, Money, DiscountableMoney, trid, payRcdjson, false).InnerXml;
                            break;
                        case Enum_ChannelType.HRZF:
                            // HRZF, and HAIL below, also receive the goods list, which was
                            // normalised to [] when it was absent.
                            result = new WWPAY.HRZF.Submit(Rec_organ, Rec_device, filename).Refund(Refund_id,
                                OrderId, Pay_nd,
                                Money, Refund_fee,
                                pr.PayTyp, Rec_organ, Rec_device,
                                Rec_man, Reason, Goods_info).InnerXml;
                            break;
                        case Enum_ChannelType.HAIL:
                            result = new WWPAY.LordaTor.Submit(Rec_organ, Rec_device, filename).Refund(Refund_id,
                                OrderId, Pay_nd,
                                Money, Refund_fee,
                                pr.PayTyp, Rec_organ, Rec_device,
                                Rec_man, Reason, Goods_info).InnerXml;
                            break;
                        case Enum_ChannelType.JYZF:
                            // JYZF additionally receives the record's AuthCode, which comes from
                            // the stored order when one was found.
                            result = new WWPAY.JYPay.Submit(Rec_organ, Rec_device, filename).Refund(Refund_id,
                               OrderId, Pay_nd,
                               Money, Refund_fee,
                               pr.PayTyp, Rec_organ, Rec_device,
                               Rec_man, Reason, pr.AuthCode).InnerXml;
                            break;
                        case Enum_ChannelType.BRIRIMEX:
                            // BRIRIMEX additionally receives the record's current Msg and the raw
                            // payRcdjson.
                            result = new WWPAY.BRIRIMEX.Submit(Rec_organ, Rec_device, filename).Refund(Refund_id,
                               OrderId, Pay_nd,
                               Money, Refund_fee,
                               pr.PayTyp, Rec_organ, Rec_device,
                               Rec_man, Reason, pr.Msg, payRcdjson).InnerXml;
                            break;

                        case Enum_ChannelType.GFBANKPPC:
                            result = new WWPAY.GFPay.Submit(Rec_organ, Rec_device, filename).Refund(Refund_id,
                               OrderId, Pay_nd,
                               Money, Refund_fee,
                               pr.PayTyp, Rec_organ, Rec_device,
                               Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.SXXHZF:
                            result = new WWPAY.SXXHPay.Submit(Rec_organ, Rec_device, filename).Refund(Refund_id,
                               OrderId, Pay_nd,
                               Money, Refund_fee,
                               pr.PayTyp, Rec_organ, Rec_device,
                               Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.BYZNPOS:
                            result = new WWPAY.BYZNPos.Submit(Rec_organ, Rec_device, filename).Refund(Refund_id,
                               OrderId, Pay_nd,
                               Money, Refund_fee,
                               pr.PayTyp, Rec_organ, Rec_device,
                               Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.NHZF:
                            result = new WWPAY.AgricultureBank.Submit(Rec_organ, Rec_device, filename).Refund(Refund_id,
                               OrderId, Pay_nd,
                               Money, Refund_fee,
                               pr.PayTyp, Rec_organ, Rec_device,
                               Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.GTXYZF:
                            result = new WWPAY.GTXYPay.Submit(Rec_organ, filename).Refund(Refund_id,
                               OrderId, Pay_nd,
                               Money, Refund_fee,
                               pr.PayTyp, Rec_organ, Rec_device,
                               Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.BOCZF:
                            result = new WWPAY.BOCPay.Submit(Rec_organ, filename).Refund(Refund_id,
                               OrderId, Pay_nd,
                               Money, Refund_fee,
                               pr.PayTyp, Rec_organ, Rec_device,
                               Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.MTDP:
                            // MTDP is built with both company ids, pr.CpnID from the account and
                            // CpnId from the request, plus Area. MTDPV2 instead takes organisation
                            // and device.
                            result = new WWPAY.MeiTuandianping.Submit(Rec_organ, filename,
                                pr.CpnID, CpnId, Area).Refund(OrderId, Refund_id, Pay_nd,
                               Money,
                               Refund_fee).InnerXml;
                            break;
                        case Enum_ChannelType.MTDPV2:
                            result = new WWPAY.MeiTuandianping.SubmitV2(Rec_organ, Rec_device, filename).Refund(OrderId, Refund_id, Pay_nd,
                               Money,
                               Refund_fee).InnerXml;
                            break;

                        case Enum_ChannelType.MSZF:
                            result = new WWPAY.MSPay.Submit(Rec_organ, filename).Refund(Refund_id,
                               OrderId, Pay_nd,
                               Money, Refund_fee,
                               pr.PayTyp, Rec_organ, Rec_device,
                               Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.JDF:
                            result = new WWPAY.JDDPay.Submit(Rec_organ, filename).Refund(Refund_id,
                               OrderId, Pay_nd,
                               Money, Refund_fee,
                               pr.PayTyp, Rec_organ, Rec_device,
                               Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.BESTPAYYF:
                            result = new WWPAY.BestPayYF.Submit(Rec_organ, filename).Refund(Refund_id,
                               OrderId, Pay_nd,
                               Money, Refund_fee,
                               pr.PayTyp, Rec_organ, Rec_device,
                               Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.JIANGSUCARD:
                            result = new WWPAY.RSCard.Submit(Rec_organ, filename).Refund(Refund_id,
                               OrderId, Pay_nd,
                               Money, Refund_fee,
                               pr.PayTyp, Rec_organ, Rec_device,
                               Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.HZPAY:
                            result = new WWPAY.HZPay.Submit(Rec_organ, filename, Rec_device).Refund(Refund_id,
                               OrderId, Pay_nd,
                               Money, Refund_fee,
                               pr.PayTyp, Rec_organ, Rec_device,
                               Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.JLF:
                            result = new WWPAY.JLPay.Submit(Rec_organ, filename).Refund(Refund_id,
                               OrderId, Pay_nd,
                               Money, Refund_fee,
                               pr.PayTyp, Rec_organ, Rec_device,
                               Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.JLF_V2:
                            // JLF_V2 also receives the last three digits of Auth_type as its type
                            // argument.
                            result = new WWPAY.JLPay.SubmitV2(Rec_organ, Rec_device, Auth_type.Substring(7, 3), filename).Refund(Refund_id,
                               OrderId, Pay_nd,
                               Money, Refund_fee,
                               pr.PayTyp, Rec_organ, Rec_device,
                               Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.CQKMK:
                            result = new WWPAY.CQPay.Submit(Rec_organ, filename).Refund(Refund_id,
                               OrderId, Pay_nd,
                               Money, Refund_fee,
                               pr.PayTyp, Rec_organ, Rec_device,
                               Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.CLOUDPOS:
                            result = new WWPAY.CloudPos.Submit(Rec_organ, Rec_device, filename).Refund(Refund_id,
                               OrderId, Pay_nd,
                               Money, Refund_fee,
                               pr.PayTyp, Rec_organ, Rec_device,
                               Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.AP:
                            result = new WWPAY.UnifiedAP.Submit(Rec_organ, filename).Refund(Refund_id,
                               OrderId, Pay_nd,
                               Money, Refund_fee,
                               pr.PayTyp, Rec_organ, Rec_device,
                               Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.GWPAY:
                            result = new WWPAY.ChinaTM.Submit(Rec_organ, filename).Refund(Refund_id,
                               OrderId, Pay_nd,
                               Money, Refund_fee,
                               pr.PayTyp, Rec_organ, Rec_device,
                               Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.CHINAMOBILE:
                            result = new WWPAY.CQRCB.Submit(Rec_organ, filename).Refund(Refund_id,
                               OrderId, Pay_nd,
                               Money, Refund_fee,
                               pr.PayTyp, Rec_organ, Rec_device,
                               Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.DHSMF:
                            result = new NORVADEX.Pay.EvroLin.CCBQYFSDK.Submit(Rec_organ, Rec_device, filename).Refund(Refund_id,
                               OrderId, Pay_nd,
                               Money, Refund_fee,
                               pr.PayTyp, Rec_organ, Rec_device,
                               Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.HALEYZF:
                            result = new NORVADEX.Pay.EvroLin.ZalsaRioPay.Submit(Rec_organ, filename).Refund(Refund_id,
                               OrderId, Pay_nd,
                               Money, Refund_fee,
                               pr.PayTyp, Rec_organ, Rec_device,
                               Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.WXCOOLUP:
                            result = new NORVADEX.Pay.EvroLin.PAYCOOPLUS.Submit(Rec_organ, filename).Refund(Refund_id,
                               OrderId, Pay_nd,
                               Money, Refund_fee,
                               pr.PayTyp, Rec_organ, Rec_device,
                               Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.YYZF:
                            result = new NORVADEX.Pay.EvroLin.YYPay.Submit(Rec_organ, filename).Refund(Refund_id,
                               OrderId, Pay_nd,
                               Money, Refund_fee,
                               pr.PayTyp, Rec_organ, Rec_device,
                               Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.ZLF:
                            result = new NORVADEX.Pay.EvroLin.CCBQYF.Submit(Rec_device, filename).Refund(Refund_id,
                               OrderId, Pay_nd,
                               Money, Refund_fee,
                               pr.PayTyp, Rec_organ, Rec_device,
                               Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.UMSZF:
                            result = new NORVADEX.Pay.EvroLin.UnionPayOCPay.Submit(Rec_organ, Rec_device, filename).Refund(Refund_id,
                              OrderId, Pay_nd,
                              Money, Refund_fee,
                              pr.PayTyp, Rec_organ, Rec_device,
                              Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.LKLZF:
                            result = new NORVADEX.Pay.EvroLin.NORRIVELPay.Submit(Rec_organ, filename).Refund(Refund_id,
                              OrderId, Pay_nd,
                              Money, Refund_fee,
                              pr.PayTyp, Rec_organ, Rec_device,
                              Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.POLYMERF:
                            result = new NORVADEX.Pay.EvroLin.PolymerizationPay.Submit(Rec_organ, Rec_device, filename).Refund(Refund_id,
                              OrderId, Pay_nd,
                              Money, Refund_fee,
                              pr.PayTyp, Rec_organ, Rec_device,
                              Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.POLYMERFMIS:
                            result = new NORVADEX.Pay.EvroLin.PolymerizationMisPay.Submit(Rec_organ, Rec_device, filename).Refund(Refund_id,
                              OrderId, Pay_nd,
                              Money, Refund_fee,
                              pr.PayTyp, Rec_organ, Rec_device,
                              Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.HHAPAY:
                            result = new NORVADEX.Pay.EvroLin.HHAPAY.Submit(Rec_organ, filename).Refund(Refund_id,
                              OrderId, Pay_nd,
                              Money, Refund_fee,
                              pr.PayTyp, Rec_organ, Rec_device,
                              Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.THHF:
                            result = new NORVADEX.Pay.EvroLin.HHAPAY.SubmitV2(Rec_organ, Rec_device, filename).Refund(Refund_id,
                             OrderId, Pay_nd,
                             Money, Refund_fee,
                             pr.PayTyp, Rec_organ, Rec_device,
                             Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.CDRCB:
                            // CDRCB receives the same fields as its neighbours except the reason.
                            result = new WWPAY.CDRCB.Submit(Rec_organ, filename).Refund(Refund_id,
                              OrderId, Pay_nd,
                              Money, Refund_fee,
                              pr.PayTyp, Rec_organ, Rec_device,
                              Rec_man).InnerXml;
                            break;
                        //微众-收钱吧对接收银机
                        #region 




                        case Enum_ChannelType.FshowsMiniAlipay:
                            // From here to the end of the region, most clients take the type
                            // first, followed by refund id, order, Pay_nd, both raw amounts,
                            // organisation, device, operator and reason.
                            result = new WWPAY.FshowsPay.Submit(filename)
                                .Refund(pr.PayTyp, Refund_id, OrderId
                                , Pay_nd, Money, Refund_fee,
                                Rec_organ, Rec_device, Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.XYZF:
                            result = new WWPAY.BestPay.Submit(Rec_organ, Rec_device, filename).Refund(cpnMchinAcctRlt.PayTyp,
                                 Refund_id, OrderId,
                                 Pay_nd, Money,
                                 Refund_fee, Rec_organ, Rec_device,
                                 Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.FwchuangAlipay:
                            result = new WWPAY.FwchuangPay.Submit(filename).Refund(pr.PayTyp,
                                 Refund_id, OrderId,
                                 Pay_nd, Money,
                                 Refund_fee, Rec_organ, Rec_device,
                                 Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.FwfeiyeAlipay:
                            result = new WWPAY._51byodPay.Submit(filename).Refund(cpnMchinAcctRlt.PayTyp,
                                 Refund_id, OrderId,
                                 Pay_nd, Money,
                                 Refund_fee, Rec_organ, Rec_device,
                                 Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.WX:
                            // WX passes the refund amount first and no order total.
                            result = new WWPAY.WxPay.SybWxPayService(filename, Rec_organ).refund(Refund_fee, Refund_id,
                                Pay_nd, OrderId).InnerXml;
                            break;
                        case Enum_ChannelType.YIPAY:
                            // YIPAY, and MIYA below, return an object whose ToString text is
                            // parsed into ls_xmlslm, so the result is compact XML like the other
                            // cases.
                            ls_xmlslm.LoadXml(new WWPAY.YiPay.Submit(filename).Refund(cpnMchinAcctRlt.PayTyp,
                                Refund_id, OrderId,
                                Pay_nd, Money,
                                Refund_fee, Rec_organ, Rec_device,
                                Rec_man, Reason, ref pr).ToString());
                            result = ls_xmlslm.InnerXml;
                            break;
                        case Enum_ChannelType.MIYA:
                            ls_xmlslm.LoadXml(new WWPAY.MiYa.SubmitWeb(filename).Refund(cpnMchinAcctRlt.PayTyp,
                                Refund_id, OrderId,
                                Pay_nd, Money,
                                Refund_fee, Rec_organ, Rec_device,
                                Rec_man, Reason, ref pr).ToString());
                            result = ls_xmlslm.InnerXml;
                            break;
                        case Enum_ChannelType.LAMIC:
                            // LAMIC receives the refund amount divided by 100 and pr by ref, and
                            // is built with the device rather than the organisation.
                            result = new WWPAY.Lamic.Submit(Rec_device, filename).Refund(Refund_id, OrderId, Convert.ToDecimal(Refund_fee) / 100, ref pr).InnerXml;
                            break;
                        case Enum_ChannelType.DORABAO:
                            result = new WWPAY.DoraBao.Submit(Rec_organ, filename).Refund(OrderId,
                      Refund_id, Money, (decimal)Refund_fee, ref pr).InnerXml;
                            break;
                        case Enum_ChannelType.YSE:
                            // YSE needs the original order's ordertime prefix, which is empty when
                            // no stored order was found or its AuthCode has no T. It also receives
                            // payRcdjson.
                            result = new WWPAY.Ysepay.Submit(Rec_organ, filename).Refund(ordertime,
                                OrderId,
                      Refund_id, Money, (decimal)Refund_fee, payRcdjson).InnerXml;
                            break;
                        case Enum_ChannelType.TMZF:
                            result = new WWPAY.TaiMi.Submit(Rec_organ, filename).Refund(OrderId,
                      Refund_id, Money, Refund_fee).InnerXml;
                            break;
                        case Enum_ChannelType.JXZF:
                            result = new WWPAY.JXNSH.Submit(Rec_organ, filename).Refund(OrderId,
                      Refund_id, Money, Refund_fee, ref pr).InnerXml;
                            break;
                        case Enum_ChannelType.HXZF:
                            result = new WWPAY.HXTPay.Submit(Rec_organ, filename)
                                .Refund(Refund_id, OrderId,
                                    Pay_nd, Money, Refund_fee, Auth_type, Rec_organ, CpnId, Area, payRcdjson).InnerXml;
                            break;
                        case Enum_ChannelType.LSKQ:
                            // LSKQ divides both amounts by 100 (Money 2000 becomes 20) and also
                            // receives the goods list.
                            result = new WWPAY.IxdaNo.Submit(Rec_organ, filename)
                                .Refund(OrderId,
                                    Refund_id, (Convert.ToDecimal(Money) / 100), (Convert.ToDecimal(Refund_fee) / 100), Goods_info).InnerXml;
                            break;
                        case Enum_ChannelType.JD:
                            result = new WWPAY.JDPay.Submit(filename).Refund(OrderId
                                , Refund_id, Refund_fee, ref pr).InnerXml;
                            break;
                        case Enum_ChannelType.LTF:
                            result = new WWPAY.Liantuofu.Submit(filename, Rec_organ).Refund(Refund_id, OrderId,
                               Pay_nd, Money, Refund_fee, cpnMchinAcctRlt.PayTyp, Rec_organ, Rec_device,
                               Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.Cynelin:
                            result = new WWPAY.Cynelin.Submit(filename).Refund(Refund_id, OrderId,
                               Pay_nd, Money, Refund_fee, cpnMchinAcctRlt.PayTyp, Rec_organ, Rec_device,
                               Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.ICBC:
                            result = new WWPAY.QrCodePayICBC.Submit(filename, Rec_organ).Refund(Refund_id, OrderId,
                                Pay_nd, Money, Refund_fee, cpnMchinAcctRlt.PayTyp, Rec_organ, Rec_device,
                                Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.ShuLetter:
                            result = new WWPAY.SwiftpassV2.Submit(filename).Refund(Refund_id, OrderId,
                                Pay_nd, Money, Refund_fee, cpnMchinAcctRlt.PayTyp, Rec_organ, Rec_device,
                                Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.ShuLetter2:
                            result = new WWPAY.ShuLetterPay.Submit(filename, Rec_organ).Refund(Refund_id, OrderId,
                                Pay_nd, Money, Refund_fee, cpnMchinAcctRlt.PayTyp, Rec_organ, Rec_device,
                                Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.TFBANK:
                            result = new WWPAY.TFBankPay.Submit(filename, Rec_organ).Refund(Refund_id, OrderId,
                                Pay_nd, Money, Refund_fee, cpnMchinAcctRlt.PayTyp, Rec_organ, Rec_device,
                                Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.WXA:
                            result = new WWPAY.VellelixPosCard.Submit(filename).Refund(Refund_id, OrderId,
                            Pay_nd, Money, Refund_fee, cpnMchinAcctRlt.PayTyp, Rec_organ, Rec_device,
                            Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.FUIOU:
                            result = new WWPAY.Fuiou.Submit(filename, Rec_organ).Refund(Refund_id, OrderId,
                            Pay_nd, Money, Refund_fee, cpnMchinAcctRlt.PayTyp, Rec_organ, Rec_device,
                            Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.LCSW:
                            result = new WWPAY.Lcsw.Submit(filename, Rec_organ).Refund(Refund_id, OrderId,
                                 Pay_nd, Money, Refund_fee, cpnMchinAcctRlt.PayTyp, Rec_organ, Rec_device,
                                 Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.PRIRODOR:
                            // PRIRODOR, and HNNX below, divide only the refund amount by 100 and
                            // pass Money raw. HNNX also receives payRcdjson.
                            result = new WWPAY.PRIRODORPay.Submit(filename, Rec_organ).Refund(Refund_id, OrderId,
                            Pay_nd, Money, Convert.ToDecimal(Refund_fee) / 100,
                            cpnMchinAcctRlt.PayTyp, Rec_organ, Rec_device,
                            Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.HNNX:
                            result = new WWPAY.HNNXPay.Submit(filename, Rec_organ, Rec_device).Refund(Refund_id, OrderId,
                            Pay_nd, Money, Convert.ToDecimal(Refund_fee) / 100,
                            cpnMchinAcctRlt.PayTyp, Rec_organ, Rec_device,
                            Rec_man, Reason, payRcdjson).InnerXml;
                            break;
                        case Enum_ChannelType.ZFB_XTF:
                            // ZFB_XTF, and ZFB_XUETONG below, divide both amounts by 100 before
                            // calling their clients.
                            result = new WWPAY.TrustPay.Submit(filename, Rec_organ).Refund(Refund_id, OrderId,
                               Pay_nd, Convert.ToDecimal(Money) / 100, Convert.ToDecimal(Refund_fee) / 100,
                               cpnMchinAcctRlt.PayTyp, Rec_organ, Rec_device,
                               Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.ZFB_XUETONG:
                            result = new WWPAY.ExternalPay.Submit(filename, Rec_organ).Refund(Refund_id, OrderId,
                              Pay_nd, Convert.ToDecimal(Money) / 100, Convert.ToDecimal(Refund_fee) / 100,
                              cpnMchinAcctRlt.PayTyp, Rec_organ, Rec_device,
                              Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.YNNX:
                            result = new WWPAY.YNNX.Submit(filename, Rec_device).Refund(Refund_id, OrderId,
                              Pay_nd, Money, Refund_fee, cpnMchinAcctRlt.PayTyp, Rec_organ, Rec_device,
                              Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.CCBBUSINESS:
                            // CCBBUSINESS casts both amounts to decimal without dividing them, and
                            // forwards payRcdjson.
                            result = new WWPAY.CmbchinaPay.Submit(filename, Rec_organ).Refund(Refund_id, OrderId,
                              Pay_nd, (decimal)Money, (decimal)Refund_fee, cpnMchinAcctRlt.PayTyp, Rec_organ, Rec_device, Rec_man, Reason, payRcdjson).InnerXml;
                            break;
                        case Enum_ChannelType.VIP:
                            // VIP receives the account type both in its constructor and in the
                            // refund call.
                            result = new WWPAY.KuDianVip.Submit(filename, Rec_device, cpnMchinAcctRlt.PayTyp).Refund(Refund_id, OrderId,
                              Pay_nd, (decimal)Money, (decimal)Refund_fee, cpnMchinAcctRlt.PayTyp, Rec_organ, Rec_device, Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.CMB_CMBCHINA :
                            result = new WWPAY.CmbPayBtoC.Submit(filename, Rec_organ).Refund(Refund_id, OrderId,
                              Pay_nd, Money, Refund_fee, cpnMchinAcctRlt.PayTyp, Rec_organ, Rec_device, Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.SPDB:
                            result = new WWPAY.BankComm.Submit(filename, Rec_organ).Refund(Refund_id,
                               OrderId, Pay_nd, Money, (decimal)Refund_fee, cpnMchinAcctRlt.PayTyp, Rec_organ, Rec_device, Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.BMP:      //联动优势边民
                            result = new WWPAY.BMPPay.Submit(filename).Refund(Refund_id,
                               OrderId, Pay_nd, Money, Refund_fee, cpnMchinAcctRlt.PayTyp, Rec_organ, Rec_device, Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.BMPRSA:    //联动优势边民
                            result = new WWPAY.BMPPayRSA.Submit(filename, Rec_organ).Refund(Refund_id,
                               OrderId, Pay_nd, Money, Refund_fee, cpnMchinAcctRlt.PayTyp, Rec_organ, Rec_device, Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.YZBank:    //泸州银行
                            result = new WWPAY.LZBank.Submit(filename, Rec_organ).Refund(Refund_id,
                               OrderId, Pay_nd, (decimal)Money, (decimal)Refund_fee, cpnMchinAcctRlt.PayTyp, Rec_organ, Rec_device, Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.UNBankMerchant:    //联合银行
                            // UNBankMerchant is called with order before refund id, and also
                            // receives CpnId, Area and payRcdjson.
                            result = new WWPAY.UNBankMerchant.Submit(filename, Rec_organ).Refund(OrderId,
                               Refund_id, Money, (decimal)Refund_fee, CpnId, Area, payRcdjson).InnerXml;
                            break;
                        case Enum_ChannelType.YouLian: //优联
                            result = new WWPAY.YouLian.Submit(filename).Refund(Refund_id,
                               OrderId, cpnMchinAcctRlt.PayTyp, Refund_fee, Rec_device).InnerXml;
                            break;
                        case Enum_ChannelType.CCBCPAYMIS: //建设银行企业开放平台
                            result = new WWPAY.CCBCPAYMIS.Submit(Rec_organ, filename)
                                .Refund(OrderId, Pay_nd, Refund_id, Money, (decimal)Refund_fee, Rec_organ, Rec_device).InnerXml;
                            break;
                        case Enum_ChannelType.WXBSSAlipay:
                            // WXBSSAlipay and the channels that follow pass the full ten-character
                            // Auth_type instead of the account type.
                            result = new WWPAY.Platform.Submit(Rec_organ, filename).Refund(Refund_id,
                                OrderId, Pay_nd, Money, Refund_fee, Auth_type, Rec_organ, Rec_device, Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.XYNS:
                            result = new WWPAY.XYNS.Submit(filename, Rec_device).Refund(Refund_id,
                                OrderId, Pay_nd, Money, Refund_fee, Auth_type, Rec_organ, Rec_device, Rec_man).InnerXml;
                            break;
                        case Enum_ChannelType.BJCSFXM: //补贴 
                            result = new WWPAY.RALVAREN.Submit(filename, Rec_device).Refund(Refund_id,
                                OrderId, Pay_nd, Money, (decimal)Refund_fee, Auth_type, Rec_organ, Rec_device, Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.QYWPAYGift: //积分
                            result = new WWPAY.NorveRia.Submit(filename, Rec_device).Refund(Refund_id,
                                OrderId, Pay_nd, Money, (decimal)Refund_fee, Auth_type, Rec_organ, Rec_device, Rec_man, Reason, payRcdjson).InnerXml;
                            break;
                        case Enum_ChannelType.GIFT://礼品卡
                            result = new WWPAY.DORTATECGiftCard.Submit(filename, Rec_organ).Refund(Refund_id,
                                OrderId, Pay_nd, Money, Refund_fee, Auth_type, Rec_organ, Rec_device, Rec_man, Reason).InnerXml;
                            break;
                        #region 平安银行
                        case Enum_ChannelType.PINGAN: //平安银行
                            result = new WWPAY.PINGAN.Submit(filename, Rec_organ).Refund(Refund_id,
                                OrderId, Pay_nd, Money, Refund_fee, Auth_type, Rec_organ, Rec_device, Rec_man, Reason, payRcdjson).InnerXml;
                            break;
                        #endregion
                        #region 中信
                        case Enum_ChannelType.ZXYHPAY: //中信-福币
                            result = new WWPAY.ZXYHPAY.Submit(filename, Rec_organ).Refund(Refund_id,
                                OrderId, Pay_nd, Money, Refund_fee, Auth_type, Rec_organ, Rec_device, Rec_man, Reason).InnerXml;
                            break;
                        #endregion
                        case Enum_ChannelType.JINGPAY:
                            // JINGPAY and BGYPAY begin with organisation, device and Pay_nd;
                            // BGYPAY casts both amounts to decimal and receives pr by ref.
                            result = new WWPAY.JPY.Submit(filename, Rec_organ).Refund(Rec_organ, Rec_device, Pay_nd, Refund_id,
                                OrderId, Money, Refund_fee).InnerXml;
                            break;
                        case Enum_ChannelType.BGYPAY:
                            result = new WWPAY.BGYTH.Submit(filename, Rec_organ).Refund(Rec_organ, Rec_device, Pay_nd, Refund_id,
                                OrderId, (decimal)Money, (decimal)Refund_fee, ref pr).InnerXml;
                            break;
                        case Enum_ChannelType.BESTPAYSQB: //翼支付固码
                            // BESTPAYSQB, and TLCARD below, receive payRcdjson in their
                            // constructors rather than in the refund call.
                            result = new WWPAY.BestpayOffline.Submit(filename, Rec_organ, Rec_device, payRcdjson).Refund(Refund_id,
                                OrderId, Pay_nd, Money, Refund_fee, Auth_type, Rec_organ, Rec_device, Rec_man, Reason).InnerXml; break;
                        case Enum_ChannelType.JYHLBC://向日葵
                            result = new WWPAY.SOLVEFEN.Submit(filename, Rec_organ).Refund(Refund_id,
                                OrderId, Pay_nd, Money, Refund_fee, Auth_type, Rec_organ, Rec_device, Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.WXBSS:
                        case Enum_ChannelType.WXIBSS:
                            result = new WWPAY.RennonexPay.Submit(filename, Rec_organ).Refund(Refund_id,
                                OrderId, Pay_nd, Money, Refund_fee, Auth_type, Rec_organ, Rec_device, Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.TLCARD:
                            result = new WWPAY.TongLianCard.Submit(filename, Rec_organ, Rec_device, payRcdjson).Refund(Refund_id,
                                OrderId, Pay_nd, Money, Refund_fee, Auth_type, Rec_organ, Rec_device, Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.GXHELPCOUPON:
                            result = new WWPAY.GXHelpCoupon.Submit(filename, Rec_organ).Refund(Refund_id,
                                OrderId, Pay_nd, Money, Refund_fee, Auth_type, Rec_organ, Rec_device, Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.JSTALENT:
                            result = new WWPAY.JiangSuTalent.Submit(filename, Rec_organ).Refund(Refund_id,
                                OrderId, Pay_nd, Money, Refund_fee, Auth_type, Rec_organ, Rec_device, Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.JHNSH:
                            result = new WWPAY.JHNSH.Submit(filename, Rec_organ).Refund(Refund_id,
                                OrderId, Pay_nd, Money, Refund_fee, Auth_type, Rec_organ, Rec_device, Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.JLF_V5:
                            result = new WWPAY.JLPayV5.Submit(filename, Rec_organ, Rec_device).Refund(Refund_id,
                                OrderId, Pay_nd, Money, Refund_fee, Auth_type, Rec_organ, Rec_device, Rec_man, Reason).InnerXml;
                            break;
                        case Enum_ChannelType.XYTLSQB:
                            // XYTLSQB is built with reqRec_device, the device the cashier sent,
                            // while the call itself gets Rec_device, which may have been replaced
                            // from the stored order. The type argument is an empty string.
                            result = new NORVADEX.Pay.EvroLin.XYSQB.Submit(filename, Rec_organ, reqRec_device).Refund(Refund_id,
                                OrderId, Pay_nd, Money, Convert.ToDecimal(Refund_fee), "", Rec_organ, Rec_device, Rec_man, Reason, payRcdjson).InnerXml;
                            break;
                        #endregion
                        //扫码对接
                        #region 
                        case Enum_ChannelType.CMBCHINA:
                            // CMBCHINA builds a refund entity whose merchantSeq is the refund id
                            // and whose orderAmount is Money as text, with the reason in reserve.
                            // Refund_fee is not passed.
                            result = new WWPAY.CmbcPay.CmbcMain(filename).RefundOrder(new WWPAY.CmbcPay.CmbcRefundEntity
                            {
                                merchantSeq = Refund_id,
                                orderAmount = this.Money.ToString(),
                                orderNote = "退款",
                                reserve = Reason
                            },
                            Refund_id, OrderId, Pay_nd).InnerXml;
                            break;

                        case Enum_ChannelType.CHINACUC:
                            // CHINACUC uses the payment client for type 08001 and the certificate
                            // client for any other type. The certificate client receives the
                            // refund amount as text.
                            if (pr.PayTyp.Equals("08001"))
                            {
                                result = new WWPAY.UnicomPay.UnicomPayMain(filename).RefundOrder(Refund_id,
                                    OrderId, Rec_device, Pay_nd, Refund_fee, Rec_organ).InnerXml;
                            }
                            else
                            {
                                result = new WWPAY.UnicomPay.UnicomCertificate(filename).Refund(Refund_id,
                                 OrderId, Refund_fee + "", Reason, pr.PayTyp).InnerXml;
                            }

                            break;
                        case Enum_ChannelType.CMPAY:
                            // CMPAY is called with an empty second argument and the raw refund
                            // amount.
                            result = new WWPAY.ChinaMobilePay.ChinaMobilePayMain(filename)
                                .Refund(Refund_id, "", OrderId, Refund_fee, Pay_nd).InnerXml;
                            break;
                        case Enum_ChannelType.CASHSELL:
                            result = new WWPAY.Cashsell.CashsellMain(filename).Refund(Refund_id,
                                OrderId, Pay_nd, Refund_fee,
                                Rec_organ, Rec_device, Reason)
                                .InnerXml;
                            break;
                        case Enum_ChannelType.SWIFTPASS:
                            // SWIFTPASS and SPDBBANK convert both amounts to double and pass an
                            // empty string before the organisation.
                            result = new WWPAY.SwiftPass.SwiftPassPay(filename).ReturnOrder(OrderId, Pay_nd,
                                                   Refund_id, Convert.ToDouble(Money), Convert.ToDouble(Refund_fee), "", Rec_organ).InnerXml;
                            break;
                        case Enum_ChannelType.SPDBBANK:
                            result = new WWPAY.SwiftPassSpdb.SwiftPassPay(filename).ReturnOrder(OrderId, Pay_nd,
                                                    Refund_id, Convert.ToDouble(Money), Convert.ToDouble(Refund_fee), "", Rec_organ).InnerXml;
                            break;
                        case Enum_ChannelType.WeiZhongpay:
                            // WeiZhongpay's refund call takes no arguments; only filename reaches
                            // the client.
                            result = new WWPAY.WeiZhongPay.BaiduWallet(filename).WeiZhongRefund().InnerXml;
                            break;
                        case Enum_ChannelType.YOUBUBI:
                            // From here the clients return text instead of an XmlDocument, so
                            // result is assigned directly.
                            result = new WWPAY.YouBabePay.PayMain(filename).RefundOrder(Refund_id,
                                                 OrderId, Refund_fee, cpnMchinAcctRlt.PayTyp, Rec_organ);
                            break;
                        case Enum_ChannelType.XMEASYPAY:
                            result = new WWPAY.XMEasyPay.XMEasyPayMain(filename).Refund(OrderId, Refund_id, Refund_fee,
                                Pay_nd, Rec_device, Rec_man, Rec_organ);
                            break;
                        case Enum_ChannelType.WEBANKPAY:
                            result = new WWPAY.WeBankPay.Main(filename).Refund(Refund_id, Pay_nd, OrderId,
                                Refund_fee, Reason);
                            break;
                        case Enum_ChannelType.GREEN:
                            result = new WWPAY.NewGreen.Main(filename).Refund(Refund_id, OrderId,
                                Refund_fee, Reason);
                            break;
                        case Enum_ChannelType.ChinaUms:
                            // ChinaUms and ChinaUmsv2 both pass a literal 0 before the account
                            // type.
                            result = new WWPAY.ChinaUms.Main(filename).Refund(Refund_id, OrderId,
                                Pay_nd, Refund_fee, Rec_organ, Rec_device, 0, cpnMchinAcctRlt.PayTyp);
                            break;
                        case Enum_ChannelType.ChinaUmsv2:
                            result = new WWPAY.ChinaUmsv2.Main(filename).Refund(Refund_id, OrderId,
                                Pay_nd, Refund_fee, Rec_organ, Rec_device, 0, cpnMchinAcctRlt.PayTyp);
                            break;
                        case Enum_ChannelType.QingGJPAY:
                            result = new WWPAY.QinGJPay.Main(filename).Refund(Refund_id, OrderId,
                                Pay_nd, Refund_fee);
                            break;
                        case Enum_ChannelType.CHINAUMS:
                            result = new WWPAY.UnionPay.Main(filename).Refund(Refund_id,
                                Pay_nd, OrderId, Refund_fee, Rec_device);
                            break;
                        case Enum_ChannelType.SwiftPassMixed:
                            result = new WWPAY.SwiftPass.MainV2(filename).refund(Refund_id, OrderId,
                                Pay_nd, Money, Refund_fee, Rec_man);
                            break;
                        case Enum_ChannelType.NEWBESTPAY:
                            // NEWBESTPAY receives Money as its only amount, and QRCODEPAY below
                            // does the same.
                            result = new WWPAY.NewBestPay.Main(filename).Refund(Refund_id, OrderId,
                                Money, Rec_man, Rec_organ, payRcdjson);
                            break;
                        case Enum_ChannelType.QRCODEPAY:
                            result = new WWPAY.QrCodePay.Main(filename).Refund(Refund_id, OrderId,
                                Pay_nd, Money, Rec_device);
                            break;
                        case Enum_ChannelType.CCB:
                            result = new WWPAY.CCBPay.Main(filename).Refund(Refund_id, OrderId,
                                Pay_nd, Money, Refund_fee, cpnMchinAcctRlt.PayTyp, Rec_organ, Rec_device, Rec_man, Reason);
                            break;
                        case Enum_ChannelType.PLUTUSPAY:
                            result = new WWPAY.PlutusPay.Submit(filename).Refund(Refund_id,
                                Pay_nd, Refund_fee, Rec_organ, Rec_device, OrderId).InnerXml;
                            break;
                        case Enum_ChannelType.HSSWIFTPASSPAY:
                            result = new WWPAY.HsPay.Submit(filename, Rec_organ).Refund(Refund_id,
                                Pay_nd, Refund_fee, Rec_organ, Rec_device, OrderId, cpnMchinAcctRlt.PayTyp).InnerXml;
                            break;
                        case Enum_ChannelType.GRGTYPAY:
                            result = new WWPAY.GRGBankingPay.Submit(filename).Refund(Refund_id,
                               Pay_nd, Refund_fee, Rec_organ, Rec_device, OrderId, cpnMchinAcctRlt.PayTyp).InnerXml;
                            break;
                        case Enum_ChannelType.ZYBANK:
                            // ZYBANK and SJSH take order before refund id and cast the refund
                            // amount to decimal.
                            result = new WWPAY.ZYBank.Submit(Rec_organ, filename).Refund(OrderId, Refund_id, Money, (decimal)Refund_fee).InnerXml;
                            break;
                        case Enum_ChannelType.SJSH:
                            result = new WWPAY.SJPay.Submit(Rec_organ, filename).Refund(OrderId, Refund_id, Money, (decimal)Refund_fee).InnerXml;
                            break;
                        #endregion
                        default:
                            // An unlisted channel throws inside the wrapper. The refund then ends
                            // as a failure with this message, and the record is still logged.
                            throw new Exception("当前渠道暂不支持退款接口");

                    }
                    // The channel reply decides the record status; GetErrorMsg's text is kept in
                    // both outcomes. Reason is appended below, so a message M and reason R are
                    // stored as MReason:R.
                    if (IsBsinessSuccess(result))
                    {
                        pr.Stt = Enum_PayStatuss.已退款;
                        pr.Msg = GetErrorMsg(result);
                    }
                    else
                    {
                        pr.Stt = Enum_PayStatuss.失败;
                        pr.Msg = GetErrorMsg(result);
                    }
                    pr.ResDt = DateTime.Now;
                    pr.Msg = pr.Msg + "Reason:" + Reason; //记录退款失败原因
                    // Channel and type are rewritten from the resolved account, overriding
                    // whatever the branch or the conversion left in pr. TransID becomes the
                    // reply's pay_nd node.
                    pr.PayChannel = cpnMchinAcctRlt?.PayChannel.GetValueToString(5);
                    pr.PayTyp = cpnMchinAcctRlt?.PayTyp;
                    pr.TransID = GetXmlNode(result, "pay_nd");
                }
            });
            stopwatch.Stop();

            // ResDt is set again here because a throw inside the wrapper can skip the assignment
            // made after the channel call.
            pr.ResDt = DateTime.Now;

            // On failure the status is forced to 失败 and Msg takes the wrapper's message. On
            // success Msg keeps the channel message, or the raw reply when that message is empty.
            pr.Stt = tipResult.Success ? pr.Stt : Enum_PayStatuss.失败;
            pr.Msg = tipResult.Success ? string.IsNullOrEmpty(pr.Msg) ? result : pr.Msg : tipResult?.Message;
            // ActCfg stores filename. That is the generated XML configuration when one was
            // downloaded, and the account's ActCfg text otherwise.
            pr.ActCfg = filename;
            // LogRecod persists pr before pay_info and payment are read from the reply, so those
            // two fields are set on pr only after it has been logged.
            LogRecod(pr, Enum_PayTyp.REFUND);
            var reresult = "";
            reresult = result;

            // getresult rewrites the raw reply into the form returned to the cashier, using the
            // channel enum's description. It receives null when no account was resolved.
            result = getresult(reresult, cpnMchinAcctRlt?.PayChannel.GetDescription());

            if (tipResult.Success)
            {
                pr.Payinfo = GetXmlNode(result, "pay_info");
                pr.Payment = GetXmlNode(result, "payment");
                PayLogHelper helper = new PayLogHelper();
                // The order is marked refunded only when the channel confirmed the refund; a
                // negative channel answer leaves the order state unchanged.
                if (pr.Stt == Enum_PayStatuss.已退款)
                    helper.UpdateOrderstate(OrderId, Enum_PayStatuss.已退款);
                reresult = result;
            }
            else
            {
                // When the wrapper failed, the reply is tipResult.Data rather than the normalised
                // channel reply.
                reresult = tipResult.Data;
            }

            // The closing log line pairs with Refund_Int and includes the elapsed milliseconds
            // measured by the stopwatch.
            LoggerHelper.PayLog("Refund_Out："  , Refund_id + "--OrderId：" + OrderId + "--Pay_nd:" + Pay_nd +
                 "--Money:" + Money +
                 "--Refund_fee:" + Refund_fee +
                 "--device:" + Rec_device +
                 "--man;" + Rec_man +
                 "--organ:" + Rec_organ
                 + "---\n result:" + reresult + "\n" + tipResult.Message + "退款耗时：" + stopwatch.ElapsedMilliseconds);
            var reponsemsg = $"{GetXmlNode(reresult, "MESSAGE")}{GetXmlNode(reresult, "return_msg")}{tipResult.Message}";
            // Caching checks the normalised result even when the wrapper failed. A SUCCESS reply
            // is stored for one day under Refund_id with stt 1, which the replay check reads;
            // refund R1 of order O1 stores key R1.
            if (GetXmlNode(result, "return_code") == "SUCCESS")
            {
                new CsRedisHelper(13).StringSet(Refund_id, new Common.RefundCache
                {
                    order_id = OrderId,
                    refud_id = Refund_id,
                    pay_nd = GetXmlNode(result, "pay_nd"),
                    pay_info = GetXmlNode(result, "pay_info"),
                    payment = GetXmlNode(result, "payment"),
                    stt = 1
                }, TimeSpan.FromDays(1));
            }
            else
            {
                // Any other outcome is stored for one day under order and amount, for example
                // O1-500, with the refund id and the request's pay_nd. The duplicate check reads
                // this key when a different refund id arrives for the same amount.
                new CsRedisHelper(13).StringSet($"{OrderId}-{Refund_fee}", new Common.RefundCache
                {
                    order_id = OrderId,
                    refud_id = Refund_id,
                    pay_nd = Pay_nd

                }, TimeSpan.FromDays(1));
            }
            // Returns the normalised reply after a run without exceptions, or the wrapper's Data
            // after a failure.
            return reresult;
            }
        }
}
