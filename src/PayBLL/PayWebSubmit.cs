/*
 * Takes a payment or face-payment request from a store terminal, picks a payment channel and
 * returns the channel's XML reply with extra nodes added. It first reads an optional paykey and
 * certificateID from the HTTP request and normalises Auth_type. When Yun is "1", the whole request
 * goes to a remote payment API. Otherwise it is routed by the first two characters of Auth_type to
 * PayLogHelper or TicketManager. A local Pay call is timed, recorded in a PayRecord, fed to
 * ChannelCircuitBreaker, and its XML is rewritten by getresult and AppendPaySwitch.
 * AppendPaySwitch reports Enable only when the payment failed and every matching configured
 * channel is tripped.
 */
using BLL;
using DynamoDB;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PayModel;
using PayModel.Base;
using System;
using System.Configuration;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using Common;
using System.Web;
using Common.Enums;
using NORVADEX.Pay.EvroLin.PayRecord;
using BLL.Base;

namespace PayBLL
{
    public partial class PayWebSubmit : PayBase
    {
        /// <summary>
        /// Set from the islun argument of three constructors, and forced to true by both WeChat
        /// branches of Pay once a channel call has been made.
        /// </summary>
        public bool Ispolling = false;

        /// <summary>
        /// Payment constructor: all order and terminal values go to the base, and Isasyn is kept in
        /// isasyn so both the remote and the local paths can forward it.
        /// </summary>
        public PayWebSubmit(string auth_type, string order_id, string subject, int money, int discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, string cpnId, string area, string Isasyn = "0", string vercertificate_count = "")
            : base(auth_type, order_id, subject, money, discountableMoney, auth_code, rec_organ, rec_device, rec_man, goods_info, cpnId, area, vercertificate_count)
        {
            this.isasyn = Isasyn;
        }
        /// <summary>
        /// Passes the order and Pay_nd to the base and keeps extparms in Extparms, which Pay sends
        /// as the remote attach field and passes to several local channel calls.
        /// </summary>
        public PayWebSubmit(string order_id, string Pay_nd, string auth_type, string rec_organ, string rec_device, string cpnId, string area, string extparms, bool islun = false)
            : base(order_id, Pay_nd, auth_type, rec_organ, rec_device, cpnId, area)
        {
            this.Extparms = extparms;
            this.Ispolling = islun;

        }
        /// <summary>
        /// Forwards the refund id, refund fee, reason and rfkey to the base, and records only the
        /// polling flag locally.
        /// </summary>
        public PayWebSubmit(string Refund_id, string order_id, string Pay_nd, int money, int Refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string Reason, string rfkey, string cpnId, string area, string goods_info, bool islun = false)
            : base(Refund_id, order_id, Pay_nd, money, Refund_fee, auth_type, rec_organ, rec_device, rec_man, Reason, rfkey, cpnId, area, goods_info)
        {
            this.Ispolling = islun;
        }
        /// <summary>
        /// Forwards the cancel id, money and rfkey to the base, and records only the polling flag
        /// locally.
        /// </summary>
        public PayWebSubmit(string auth_type, string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_Id, int money, string rfkey, string cpnId, string area, bool islun = false)
            : base(auth_type, order_id, rec_organ, rec_device, rec_man, pay_nd, cancel_Id, money, rfkey, cpnId, area)
        {
            this.Ispolling = islun;
        }
        public PayWebSubmit()
        {
        }
        /// <summary>
        /// Falls back to the configured company id and area when either argument is empty, and
        /// replaces both together. For example, cpnId "C1" with an empty area ends up as ErpCpnId
        /// plus the configured Area, not "C1".
        /// </summary>
        public PayWebSubmit(string cpnId, string area)
        {
            if (string.IsNullOrEmpty(cpnId) || string.IsNullOrEmpty(area))
            {
                cpnId = CustomParameterHelper.ErpCpnId;
                area = CustomParameterHelper.Area;
            }

            this.CpnId = cpnId;
            this.Area = area;
        }
        public string paykey { get; set; }
        public string payRcdjson { get; set; }
        public string certificateID { get; set; }
        /// <summary>
        /// Read from app settings when the object is created, defaulting to "0" when missing or
        /// empty. It is passed as the first argument to every PayLogHelper channel call and to
        /// GetActCfg.
        /// </summary>
        public string IsOnline = String.IsNullOrEmpty(ConfigurationManager.AppSettings.Get("IsOnline")) ? "0" : ConfigurationManager.AppSettings.Get("IsOnline");
        /// <summary>
        /// Only the value "1" sends requests to the remote API; any other value, including the
        /// default "0", takes the local channel path.
        /// </summary>
        public string Yun = String.IsNullOrEmpty(ConfigurationManager.AppSettings.Get("Yun")) ? "0" : ConfigurationManager.AppSettings.Get("Yun");
        public string Extparms = "";
        /// <summary>
        /// Sent as-is to the remote API and to the channel calls that accept it; the "04", "70" and
        /// "09"-style branches of Pay pass null or omit it.
        /// </summary>
        public string isasyn = "0";
        #region 支付入口
        /// <summary>
        /// Runs in a fixed order: registration and request fields, input log, Auth_type
        /// normalisation, then either the remote call or local routing. The local path ends with
        /// recording, circuit breaker and XML rewriting. Every branch returns XML text from the
        /// channel or API, apart from the failure case at the end.
        /// </summary>
        public override string Pay()
        {
            #region 写入register文件可使DLL动态加载
            // Registration runs only while the "register" cache entry is empty. Any exception,
            // including one from a missing HttpContext, is logged and swallowed so that payment
            // still goes ahead without paykey or certificateID.
            try
            {
                if (DataCache.GetCache("register") == null)
                {
                    Common.LoggerHelper.Log("register开始");
                    TimeJobHe.register(CpnId);
                }
                // The query string wins over the form: when both carry paykey, the form value is
                // ignored. The same rule applies to certificateID below.
                if (!string.IsNullOrEmpty(System.Web.HttpContext.Current.Request.QueryString["paykey"]))
                {
                    paykey = System.Web.HttpContext.Current.Request.QueryString["paykey"];
                }
                else if (!string.IsNullOrEmpty(System.Web.HttpContext.Current.Request.Form["paykey"]))
                {
                    paykey = System.Web.HttpContext.Current.Request.Form["paykey"];
                }
                if (!string.IsNullOrEmpty(System.Web.HttpContext.Current.Request.QueryString["certificateID"]))
                {
                    certificateID = System.Web.HttpContext.Current.Request.QueryString["certificateID"];
                }
                else if (!string.IsNullOrEmpty(System.Web.HttpContext.Current.Request.Form["certificateID"]))
                {
                    certificateID = System.Web.HttpContext.Current.Request.Form["certificateID"];
                }
            }
            catch (Exception ex)
            {
                Common.LoggerHelper.Log("register异常" + ex.Message);
            }
            #endregion
            string sendstr = "Auth_type：" + Auth_type + "--orderid:" + OrderId + "--subject:" + Subject + "--money:" + Money + "--discountableMoney:" + DiscountableMoney + "--authcode:" + Auth_code + "--organ:" + Rec_organ + "--device:" + Rec_device + "--man:" + Rec_man + "--goodsinfo:" + Goods_info + "--vercertificate_count:" + vercertificate_count + "--certificateID:" + certificateID + "---Port:" + Area + "--CpnId:" + CpnId;
            Common.LoggerHelper.PayLog("PayV2_Params_InStr", sendstr);
            string result = "";

            bool passAuth_type = false;
            #region 授权码限制支付方式
            // Empty, "null" and "code:1" goods info all become "[]" before any channel sees it.
            // Only "code:1" first tries to force a fixed auth type from the auth code.
            if (string.IsNullOrEmpty(Goods_info) || Goods_info == "null" || Goods_info == "code:1")
            {
                if (Goods_info == "code:1")
                {
                    // Forces the fixed type for codes of 18 or more characters starting 10–19, or
                    // codes of 16–24 characters starting 25–30. For example, "134567890123456789"
                    // (18 chars, "13") matches the first test; a 20-char code starting "28"
                    // matches the second; a 15-char code starting "28" matches neither.
                    if ((Auth_code.Length >= 18 && "10,11,12,13,14,15,16,17,18,19,".IndexOf(Auth_code.Substring(0, 2) + ",") != -1) || (Auth_code.Length > 15 && Auth_code.Length < 25 && "25,26,27,28,29,30,".IndexOf(Auth_code.Substring(0, 2) + ",") != -1))
                    {
                        passAuth_type = true;
                        Auth_type = "0100001000";
                    }
                }
                Goods_info = "[]";
            }
            // Any auth type containing "00122" collapses to one fixed code. Because it is tested
            // first, a value containing both "00122" and "00126" takes the 00122 form.
            if (Auth_type.Contains("00122"))
            {
                Auth_type = "0100122018";
            }
            else if (Auth_type.Contains("00126"))
            {
                Auth_type = "0100126018";
            }
            #endregion
            #region 动态切换支付方式（待退款支付方式为对应支付方式）
            try
            {
                // The configured default code replaces Auth_type only when it is exactly 10
                // characters and the current pay type is in the switchable whitelist. Any error
                // leaves Auth_type unchanged.
                string _defaultPayCode = Common.CustomParameterHelper.DefaultPayCode;
                if (!string.IsNullOrEmpty(_defaultPayCode) && _defaultPayCode.Length == 10 && IsSwitchablePayType())
                {
                    Auth_type = _defaultPayCode;
                }
            }
            catch
            {
            }
            #endregion
            // The two-character prefix taken after all rewriting drives the channel choice below.
            // An Auth_type shorter than two characters throws here, outside any try block.
            string authype_1 = Auth_type.Substring(0, 2);//支付渠道类型
            CpnActMchinRcd cpnMchinAcctRlt = null;
            // A missing pay URL becomes "", which keeps the request on the local path even when
            // Yun is "1".
            string url = Common.CustomParameterHelper.PayUrl ?? "";
            // The remote path skips the PayRecord, the circuit breaker and getresult. Only
            // PaySwitch is added to whatever the API returns.
            if (Yun == "1" && !string.IsNullOrEmpty(url))//API
            {
                string retrn_result = "";
                var sw = new Stopwatch();
                sw.Start();
                // An exception from the API call becomes a failed TipResult carrying the exception
                // message. A successful call reports "写入成功" whatever the returned XML says, so
                // AppendPaySwitch relies on return_code and MESSAGE to detect business failures.
                var tipreult = new TipResult().RunWithTry(a =>
                {
                    #region 发起支付
                    try
                    {
                        retrn_result = UPayApi.UPayApi.Run(url, new payParams()
                        {
                            attach = Extparms,
                            auth_type = Auth_type,
                            auth_code = Auth_code,
                            goods_info = Goods_info,
                            order_id = OrderId,
                            organ = Rec_organ,
                            description = Subject,
                            discountableMoney = DiscountableMoney.ToString(),
                            device = Rec_device,
                            cashier = Rec_man,
                            isasyn = isasyn,
                            paykey = paykey,
                            payRcdjson = payRcdjson,
                            certificateID = certificateID,
                            total_fee = Money.ToString(),
                            area = Area,
                            CpnId = CpnId
                        }, "payment", "POST");

                    }
                    catch (Exception ex)
                    {
                        a.SetResult(false, ex.Message, null);
                        return;
                    }
                    #endregion
                    a.SetResult(true, "写入成功", null);
                });
                sw.Stop();
                // A null reply is turned into "" so AppendPaySwitch and the log get a string. An
                // empty reply then passes through AppendPaySwitch unchanged.
                if (retrn_result == null)
                {
                    retrn_result = "";
                }
                retrn_result = AppendPaySwitch(retrn_result, tipreult);
                Common.LoggerHelper.PayLog("PayV2_Result_OutStr_OnLine", "orderid:" + OrderId + "--subject:" + Subject + "--money:" + Money + "--discountableMoney:" + DiscountableMoney + "--auth_type:" + Auth_type + "--authcode:" + Auth_code + "--organ:" + Rec_organ + "--device:" + Rec_device + "--man:" + Rec_man + "--goodsinfo:" + Goods_info + "---\n result:" + retrn_result + "\n" + tipreult.Message + "\n支付时间：" + sw.ElapsedMilliseconds);
                return retrn_result;
            }
            // This PayRecord is handed by ref to the channel helpers, which may fill or replace
            // it. The refund-code branch replaces it through an out parameter.
            PayRecord pr = new PayRecord();
            Stopwatch sw_1 = new Stopwatch();
            sw_1.Start();
            pr.Auth_type = Auth_type;
            pr.GodsInfo = Goods_info;
            // This local auth_type is separate from the Auth_type property. It is used in the
            // final log and as an argument to some channels, and is still "" when the "70", "09"
            // and fallback branches pass it.
            var auth_type = "";
            var result_1 = "";
            var actid = "";
            var bancrd = "";
            var tipreult_1 = new TipResult().RunWithTry(a =>
            {
                #region 微信支付
                // Membership is tested against the prefix plus a trailing comma, so only a whole
                // two-digit entry matches. For example, "15" finds "15,", while a prefix not in
                // the list returns -1 and falls through to the next branch.
                if ("00,10,11,12,13,14,15,16,17,18,19,20,21,22,27,28,".IndexOf(authype_1 + ",") != -1)
                {
                    // A "00" prefix with "125" anywhere in Auth_type takes the refund-code flow.
                    // Every other WeChat prefix goes to the else branch.
                    if (authype_1 == "00" && Auth_type.Contains("125"))
                    {
                        #region 退款码
                        try
                        {
                            // Goods_info must be a JSON object with a global_code field here.
                            // Anything else throws and ends in the catch as a failed TipResult
                            // with the exception text.
                            var jobj = JObject.Parse(Goods_info);
                            var orderid = "";
                            var market_id = "";
                            var envglobal = null as EnvGlobal;
                            // An empty msg means the lookup succeeded and filled orderid and
                            // market_id. A non-empty msg is reported as the failure message in the
                            // else branch.
                            var msg = BLL.ReceiveControlBLL.GetCpnActDetail(CpnId, jobj["global_code"].ToString(), out envglobal, out orderid, out market_id);
                            if (string.IsNullOrEmpty(msg))
                            {
                                // An empty orderid after a successful lookup means nothing on this
                                // ticket can be refunded, so the flow stops with a failure.
                                if (string.IsNullOrEmpty(orderid))
                                {
                                    //当前小票金额全不能退
                                    a.SetResult(false, "当前小票金额不支持退", null);
                                    return;
                                }
                                // Convert.ToDateTime with only a time gives today's date at that
                                // time, so the window is 09:00–12:00 today. Outside it, for
                                // example at 14:30, a note is appended to the message but
                                // processing continues.
                                DateTime dtm = DateTime.Now;
                                DateTime DateBegin = Convert.ToDateTime("09:00:00");   //凌晨开始时间
                                DateTime DateEnd = Convert.ToDateTime("12:00:00");   //凌晨结束时间
                                if (!(dtm >= DateBegin && dtm <= DateEnd))
                                {
                                    a.Message += ",凌晨不能退款";
                                }
                                auth_type = "0100123000";
                                #region 写payrcd退款信息
                                // Goods_info is read a second time as a flat string map, so nested
                                // JSON values throw into the catch. The global_code and orderid
                                // entries are overwritten before the map is stored under OrderId
                                // for OPERATION_PAY.
                                Dictionary<string, string> pay = JsonConvert.DeserializeObject<Dictionary<string, string>>(Goods_info);
                                pay[BarCodePayTemp.global_code] = jobj["global_code"].ToString();
                                pay[BarCodePayTemp.orderid] = orderid;
                                BarCodePayTemp.SetBarCodePay(BarCodePayTemp.OPERATION_PAY, OrderId, pay);
                                #endregion
                                // payRcdjson is cleared before the ticket call, so a value read
                                // earlier is not sent with the refund-code payment.
                                payRcdjson = null;
                                // Besides the XML result, this call sets msg, actid, bancrd, the
                                // channel record and a new PayRecord. The timing and status fields
                                // written after the lambda therefore go onto the record it
                                // returns.
                                result_1 = TicketManager.QRcodeSkipWeChatrPay(CpnId, Area, jobj["global_code"].ToString(), orderid, Auth_code, market_id, out msg, out pr, out actid, out bancrd, out cpnMchinAcctRlt);
                                Ispolling = true;
                                #region 保存成功退款记录
                                if (!string.IsNullOrEmpty(result_1))
                                {
                                    using (DynamoHelper dynamohelper = new DynamoHelper())
                                    {
                                        var tran_no = XMLHelper.GetParam(result_1, "transaction_id");
                                        var outtradeno = XMLHelper.GetParam(result_1, "order_id");
                                        var money = XMLHelper.GetParam(result_1, "total_fee");
                                    }
                                }
                                #endregion
                            }
                            else
                            {
                                a.SetResult(false, msg, null);
                                return;
                            }

                        }
                        catch (Exception ex)
                        {
                            a.SetResult(false, ex.Message, null);
                            return;
                        }
                        #endregion
                    }
                    else
                    {
                        // The other WeChat prefixes report a fixed auth type and pass
                        // vercertificate_count and isasyn through to the scan-code WeChat helper.
                        auth_type = "0100101018";
                        result_1 = PayLogHelper.QRcodeSkipWeChatrPay(IsOnline, Auth_code, Money.ToString(), DiscountableMoney.ToString(), Rec_organ, Rec_device, Rec_man, Subject, OrderId, NotifyURL, Goods_info, CpnId, Area, vercertificate_count, ref actid, ref bancrd, ref pr, isasyn, ref cpnMchinAcctRlt);

                        Ispolling = true;
                    }
                }
                #endregion
                #region 支付宝支付
                else if ("25,26,30,32,".IndexOf(authype_1 + ",") != -1)
                {
                    // Alipay uses a fixed subject in place of the caller's Subject and does not
                    // pass DiscountableMoney.
                    auth_type = "0100102000";
                    result_1 = PayLogHelper.QRcodeSkipAliPay(IsOnline, Auth_code, Money.ToString(), Rec_organ, Rec_device, Rec_man, "钱柜支付", OrderId, NotifyURL, Goods_info, CpnId, Area, ref actid, ref bancrd, ref pr, ref cpnMchinAcctRlt);
                }
                #endregion
                #region 龙支付
                else if ("50,51,52,53,".IndexOf(authype_1 + ",") != -1)
                {
                    // This branch keeps the caller's full Auth_type for both logging and the
                    // channel call.
                    auth_type = Auth_type;
                    result_1 = PayLogHelper.PayResult(IsOnline, Auth_code, OrderId, Money.ToString(), Rec_organ, Rec_device, DiscountableMoney.ToString(), Subject, Goods_info, null, auth_type, NotifyURL, null, "", CpnId, Area, isasyn, paykey, payRcdjson, certificateID, null, ref pr, ref cpnMchinAcctRlt);
                }
                #endregion
                #region 免密扣款
                else if (authype_1 == "04")
                {
                    // The deduction call is made only when Goods_info splits into exactly four
                    // comma-separated parts. Otherwise no call is made and result_1 stays empty.
                    string[] goodinfoArr = Goods_info.Split(',');
                    if (goodinfoArr.Length == 4)
                    {
                        auth_type = Auth_type;
                        result_1 = PayLogHelper.PayResult(IsOnline, Auth_code, OrderId, Money.ToString(), Rec_organ, Rec_device, DiscountableMoney.ToString(), Subject, Goods_info, null, auth_type, NotifyURL, Extparms, "", CpnId, Area, null, paykey, payRcdjson, certificateID, null, ref pr, ref cpnMchinAcctRlt);
                    }
                }
                #endregion
                #region Unitone
                else if ("70".IndexOf(authype_1) != -1)
                {
                    // For two-character prefixes, this IndexOf test is true only for exactly "70";
                    // the "09" test below works the same way.
                    result_1 = PayLogHelper.PayResult(IsOnline, Auth_code, OrderId, Money.ToString(), Rec_organ, Rec_device, DiscountableMoney.ToString(), Subject, Goods_info, null, auth_type, NotifyURL, null, "", CpnId, Area, null, paykey, payRcdjson, certificateID, null, ref pr, ref cpnMchinAcctRlt);
                }
                #endregion
                #region 卡支付
                else if ("09".IndexOf(authype_1) != -1)
                {
                    // The card branch sends Description, or Extparms when Description is null, and
                    // passes null for paykey.
                    result_1 = PayLogHelper.PayResult(IsOnline, Auth_code, OrderId, Money.ToString(), Rec_organ, Rec_device, DiscountableMoney.ToString(), Subject, Goods_info, null, auth_type, NotifyURL, Description ?? Extparms, "", CpnId, Area, isasyn, null, payRcdjson, certificateID, null, ref pr, ref cpnMchinAcctRlt);
                }
                #endregion
                #region 其余渠道
                else
                {
                    // Only the fallback branch passes Stall_rate and RichGoodsCode to the channel
                    // call.
                    result_1 = PayLogHelper.PayResult(IsOnline, Auth_code, OrderId, Money.ToString(), Rec_organ, Rec_device, DiscountableMoney.ToString(), Subject, Goods_info, Stall_rate, auth_type, NotifyURL, Extparms, "", CpnId, Area, isasyn, paykey, payRcdjson, certificateID, RichGoodsCode, ref pr, ref cpnMchinAcctRlt);
                }
                #endregion
            });
            sw_1.Stop();
            // The elapsed milliseconds are stored on the record and appended to PayDt, and
            // ResTimes later feeds the slow-request monitor.
            pr.ResTimes = Convert.ToInt32(sw_1.ElapsedMilliseconds);
            pr.PayDt = pr.PayDt + "支付业务完成耗时:" + sw_1.ElapsedMilliseconds + "+PID" + pr.PID;
            pr.ResDt = System.DateTime.Now;
            // A failed TipResult forces the status to Fail. On success, the status set by the
            // channel helper is kept.
            pr.Stt = tipreult_1.Success ? pr.Stt : Enum_PayStatuss.Fail;
            // On success an existing record message is kept, and the raw channel result is used
            // only when the record has none. On failure the TipResult message is used.
            pr.Msg = (tipreult_1.Success ? (string.IsNullOrEmpty(pr.Msg) ? result_1 : pr.Msg) : tipreult_1?.Message);
            // The record is logged before the circuit-breaker step, so breaker errors cannot stop
            // it being written.
            LogRecod(pr);
            #region 渠道熔断 + 慢请求监控
            try
            {
                // The breaker is updated only when a channel helper reported which merchant
                // channel it used. A success status clears it through RecordSuccess, and any other
                // status looks for a matching switch rule.
                if (cpnMchinAcctRlt != null)
                {
                    if (pr.Stt == Enum_PayStatuss.Success)
                    {
                        Common.ChannelCircuitBreaker.RecordSuccess(CpnId, Area, cpnMchinAcctRlt.PayChannel);
                    }
                    else
                    {
                        // Rules are matched against the record message and the raw result joined
                        // together, so a rule name found in either trips the channel.
                        var hitRule = MatchHitRule((pr.Msg ?? "") + (result_1 ?? ""));
                        if (hitRule != null)
                        {
                            Common.ChannelCircuitBreaker.TripChannel(
                                CpnId, Area, cpnMchinAcctRlt.PayChannel,
                                pr.LocalPort,
                                "命中规则[" + hitRule.RuleName + "]");
                        }
                    }
                    // Slow-request timing is reported only for whitelisted pay types, whatever the
                    // payment outcome.
                    if (IsSwitchablePayType())
                    {
                        Common.ChannelCircuitBreaker.RecordSlow(
                            CpnId, Area, cpnMchinAcctRlt.PayChannel,
                            (long)(pr.ResTimes), pr.LocalPort);
                    }
                }
            }
            catch (Exception) { }
            #endregion
            string cpnMchinAcctRltjson = "";
            if (cpnMchinAcctRlt != null)
            {
                // The channel, pay type, today's date as yyyyMMdd, the record's MK and the account
                // are packed into a compact JSON string that getresult inserts at the start of
                // RETURN_DATA.
                cpnMchinAcctRltjson = JsonConvert.SerializeObject(new PayRcdjson
                {
                    EC = cpnMchinAcctRlt.PayChannel,
                    EA = cpnMchinAcctRlt.PayTyp,
                    Dt = DateTime.Now.ToString("yyyyMMdd"),
                    Mk = pr.MK,
                    AC = cpnMchinAcctRlt.Act
                });
            }
            result_1 = getresult(result_1, cpnMchinAcctRlt?.PayChannel.GetDescription(), actid, bancrd, cpnMchinAcctRltjson);
            if (tipreult_1.Success)
            {
                pr.Payinfo = GetXmlNode(result_1, "pay_info");
                pr.Payment = GetXmlNode(result_1, "payment");
                result = result_1;
            }
            else
            {
                // On failure the reply is the TipResult's Data, which every SetResult call in this
                // file sets to null, rather than the channel XML.
                result = tipreult_1.Data;
            }
            var _message = GetXmlNode(result, "MESSAGE") + GetXmlNode(result, "return_msg") + tipreult_1.Message;
            // PaySwitch is added last, after getresult, so it sees the channel-name prefix already
            // placed in MESSAGE.
            result = AppendPaySwitch(result, tipreult_1);
            Common.LoggerHelper.PayLog("PayV2_Result_OutStr", "Auth_type：" + Auth_type + "orderid:" + OrderId + "--subject:" + Subject + "--money:" + Money + "--auth_type:" + auth_type + "--authcode:" + Auth_code + "--organ:" + Rec_organ + "--device:" + Rec_device + "--man:" + Rec_man + "--goodsinfo:" + Goods_info + "---Port:" + Area + "--CpnId:" + CpnId + "---PID:" + pr?.PID + "--IsLkdrw: " + pr.IsLkdrw + "---\n result:" + result + "\n" + tipreult_1.Message + "\n支付时间：" + sw_1.ElapsedMilliseconds + "");
            return result;
        }
        /// <summary>
        /// Rewrites the XML with plain string replacements, so every occurrence of each tag is
        /// changed. For example, with channel "X", "&lt;MESSAGE&gt;ok&lt;/MESSAGE&gt;" becomes
        /// "&lt;MESSAGE&gt;【X】ok&lt;/MESSAGE&gt;&lt;return_msg&gt;&lt;/return_msg&gt;". If result
        /// is null, the first Replace throws and the catch returns it as null.
        /// </summary>
        private string getresult(string result, string channelname, string Act = "", string banck = "", string payRcdjson = "")
        {
            try
            {
                string old = "</MESSAGE>";
                string replacement = "</MESSAGE><return_msg></return_msg>";
                result = result.Replace(old, replacement);
                // Act and bancrd are inserted after </order_id> only when both are non-empty and
                // the text mentions order_id.
                if (!string.IsNullOrEmpty(Act) && !string.IsNullOrEmpty(banck) && result.Contains("order_id"))
                {
                    old = "</order_id>";
                    replacement = "</order_id><Act>" + Act + "</Act><bancrd>" + banck + "</bancrd>";
                    result = result.Replace(old, replacement);
                }
                // A self-closing MESSAGE never matched the first replacement, so an empty
                // return_msg is added after it here. This is skipped when return_msg already
                // exists anywhere.
                if (!result.Contains("return_msg"))
                {
                    result = result.Replace("<MESSAGE />", "<MESSAGE /><return_msg></return_msg>");
                }
                if (!string.IsNullOrEmpty(payRcdjson))
                {
                    old = "<RETURN_DATA>";
                    replacement = "<RETURN_DATA><payRcdjson>" + payRcdjson + "</payRcdjson>";
                    result = result.Replace(old, replacement);
                }
                // A null channel name produces an empty "【】" prefix on every MESSAGE opening tag.
                old = "<MESSAGE>";
                replacement = "<MESSAGE>【" + channelname + "】";
                result = result.Replace(old, replacement);
            }
            catch (Exception ex)
            {

            }
            return result;
        }

        #region 切换支付方式
        /// <summary>
        /// Returns the first enabled, non-deleted rule from the cached "ActSwitchRule" list that
        /// hits the content, in list order. Empty content, a missing or empty cache, or any error
        /// gives null, and the channel is then not tripped.
        /// </summary>
        private ActSwitchRule MatchHitRule(string content)
        {
            try
            {
                if (string.IsNullOrEmpty(content)) return null;
                var rules = DataCache.GetCache("ActSwitchRule") as List<ActSwitchRule>;
                if (rules == null || rules.Count == 0) return null;
                return rules.FirstOrDefault(r => r.IsEnable && !r.IsDeleted && SwitchRuleHit(r, content));
            }
            catch { return null; }
        }

        /// <summary>
        /// The rule name is the search text and is matched case-insensitively. For example,
        /// "timeout" hits "Gateway TIMEOUT". An empty rule name never hits.
        /// </summary>
        private bool SwitchRuleHit(ActSwitchRule r, string content)
        {
            if (!string.IsNullOrEmpty(r.RuleName) &&
                content.IndexOf(r.RuleName, StringComparison.OrdinalIgnoreCase) >= 0)
                return true;
            return false;
        }

        /// <summary>
        /// 在返回 XML 的 HEAD 节点末尾插入 &lt;PaySwitch&gt; 节点。
        /// tipreult 为 null 时按失败处理。
        /// </summary>
        private string AppendPaySwitch(string resultXml, TipResult tipreult)
        {
            try
            {
                // 支付失败且需要切换时注入 Enable，失败指：
                // 1. 系统主动报错 (!tipreult.Success)
                // 2. 返回了错误码 (return_code 为 FAIL)
                // 3. 没有 return_code，但 MESSAGE 有内容
                var messageMatc = System.Text.RegularExpressions.Regex.Match(resultXml, @"<MESSAGE>([\s\S]*?)</MESSAGE>");
                string messageText = messageMatc.Success ? messageMatc.Groups[1].Value : "";
                var returncode = System.Text.RegularExpressions.Regex.Match(resultXml, @"<return_code>([\s\S]*?)</return_code>");
                string returncodetxt = returncode.Success ? returncode.Groups[1].Value : "";
                // IsNeedPaySwitch is evaluated only when one of the failure tests is true. For
                // example, a successful call with return_code "FAIL" and every matching channel
                // tripped gives Enable. A reply with no return_code and an empty MESSAGE counts as
                // success and gives DisEnable.
                string switchVal = ((tipreult == null || !tipreult.Success || returncodetxt.Trim() == "FAIL" || (string.IsNullOrEmpty(returncodetxt) && !string.IsNullOrEmpty(messageText))) && IsNeedPaySwitch()) ? "Enable" : "DisEnable";
                
                // A null input never gets here, because Regex.Match throws on null and the catch
                // returns it unchanged. An empty string is returned without a node.
                if (string.IsNullOrEmpty(resultXml)) return resultXml;

                // HEAD 是自闭合标签 <HEAD .../> 时，将其改为 open+close
                var headSelfClose = System.Text.RegularExpressions.Regex.Match(resultXml, @"<HEAD\b[^>]*/>");
                if (headSelfClose.Success)
                {
                    // Dropping the last two characters "/>" and adding ">" turns, for example,
                    // <HEAD a="1"/> into <HEAD a="1">, followed by the new node and a closing tag.
                    string openTag = headSelfClose.Value.Substring(0, headSelfClose.Value.Length - 2) + ">";
                    resultXml = resultXml.Replace(headSelfClose.Value, openTag + "<PaySwitch>" + switchVal + "</PaySwitch></HEAD>");
                }
                else if (resultXml.Contains("</HEAD>"))
                {
                    // Every </HEAD> in the text gets the node. XML with neither HEAD form is
                    // returned unchanged.
                    resultXml = resultXml.Replace("</HEAD>", "<PaySwitch>" + switchVal + "</PaySwitch></HEAD>");
                }
                return resultXml;
            }
            catch { return resultXml; }
        }

        /// <summary>
        /// 判断发起方是否需要在响应 PaySwitch 节点中注入 Enable：
        /// 1. 商户配置了至少一个同支付方式渠道
        /// 2. 商户的所有同支付方式渠道当前都处于熔断状态
        /// </summary>
        private bool IsNeedPaySwitch()
        {
            try
            {
                // Channels are collected both from the merchant account records and from the
                // channel rule config, and any channel of type 空 is skipped.
                var paytype = GetPayTyp();

                var actCfg = PayLogHelper.GetActCfg(CpnId, Area, IsOnline);
                var cpnActListAll = actCfg?.cpnActMchinRcd;
                if (cpnActListAll == null || cpnActListAll.Count == 0) return false;

                // For a whitelisted pay type, any whitelisted channel counts, not only the same
                // type. For example, a WeChat payment also counts Alipay channels as alternatives.
                // Other types count only channels of exactly the same pay type.
                bool switchable = IsSwitchableAuthType(paytype);
                var channels = new List<Enum_ChannelType>();
                channels.AddRange(cpnActListAll
                    .Where(x => x.PayChannel != Enum_ChannelType.空
                        && (switchable ? IsSwitchableAuthType(x.PayTyp) : x.PayTyp == paytype))
                    .Select(x => x.PayChannel));

                var ruleList = actCfg?.actChannelCfgRul;
                if (ruleList != null)
                {
                    channels.AddRange(ruleList
                        .Where(x => x.PayChannel != Enum_ChannelType.空
                            && (switchable ? IsSwitchableAuthType(x.PayTyp) : x.PayTyp == paytype))
                        .Select(x => x.PayChannel));
                }

                // Duplicates are removed so a channel listed in both sources is checked once. No
                // matching channel means there is nothing to switch to, so the answer is false.
                var channelsToCheck = channels.Distinct().ToList();
                if (channelsToCheck.Count == 0) return false;

                // True only when every collected channel is currently unavailable. One available
                // channel makes it false, and so does any exception.
                return channelsToCheck.All(ch => !Common.ChannelCircuitBreaker.IsChannelAvailable(CpnId, Area, ch));
            }
            catch
            {
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Any error while working out the pay type counts as not switchable, which turns off the
        /// default-code swap, slow monitoring and the wider channel matching.
        /// </summary>
        private bool IsSwitchablePayType()
        {
            try
            {
                var paytype = GetPayTyp();
                return IsSwitchableAuthType(paytype);
            }
            catch { return false; }
        }

        /// <summary>
        /// 白名单：仅对微信、支付宝、银联、云闪付触发动态换码与熔断切换
        /// </summary>
        private static bool IsSwitchableAuthType(Enum_AuthType paytype)
        {
            // Only the first three characters of the enum's value string are compared against the
            // four allowed codes.
            var payTypeCode = Common.EnumHelper.GetValueToString(paytype, 3);
            return payTypeCode == "001" || payTypeCode == "002" || payTypeCode == "003" || payTypeCode == "005";
        }
        #endregion
        #region 刷脸入口
        /// <summary>
        /// The parameters hide the properties of the same names, so the local values drive logging
        /// and channel calls. Only CpnId and Area are written back to the instance.
        /// </summary>
        public override string FaceInfo(string OrderId, string Subject, int Money, int DiscountableMoney, string Auth_type, string Auth_code, string Rec_organ, string Rec_device, string Rec_man, string Goods_info, string cpnId, string area)
        {
            if (string.IsNullOrEmpty(Goods_info) || Goods_info == "null")
            {
                Goods_info = "[]";
            }

            // Same fallback as the two-argument constructor: either value missing replaces both
            // with the configured ones.
            if (string.IsNullOrEmpty(cpnId) || string.IsNullOrEmpty(area))
            {
                cpnId = CustomParameterHelper.ErpCpnId;
                area = CustomParameterHelper.Area;
            }
            this.CpnId = cpnId;
            this.Area = area;
            Common.LoggerHelper.PayLog("FaceInfo_Params_InStr", "Auth_type：" + Auth_type + "--orderid:" + OrderId + "--subject:" + Subject + "--money:" + Money + "--authcode:" + Auth_code + "--organ:" + Rec_organ + "--device:" + Rec_device + "--man:" + Rec_man + "--goodsinfo:" + Goods_info + "---Port:" + Area + "--CpnId:" + CpnId);
            string result = "";
            string authype_1 = Auth_type.Substring(0, 2);//支付渠道类型
            CpnActMchinRcd cpnMchinAcctRlt = null;
            // Unlike Pay, this path goes remote whenever Yun is "1", even without a configured
            // URL. A null reply is not replaced with "", so AppendPaySwitch returns it as null.
            if (Yun == "1")//API
            {
                string retrn_result = "";
                var sw = new Stopwatch();
                sw.Start();
                var tipreult = new TipResult().RunWithTry(a =>
                {
                    #region 发起支付
                    try
                    {
                        retrn_result = UPayApi.UPayApi.Run(CustomParameterHelper.PayUrl, new payParams()
                        {
                            attach = Extparms,
                            auth_type = Auth_type,
                            auth_code = Auth_code,
                            goods_info = Goods_info,
                            order_id = OrderId,
                            organ = Rec_organ,
                            description = Subject,
                            discountableMoney = DiscountableMoney.ToString(),
                            device = Rec_device,
                            cashier = Rec_man,
                            isasyn = isasyn,
                            paykey = paykey,
                            payRcdjson = payRcdjson,
                            certificateID = certificateID,
                            total_fee = Money.ToString(),
                            area = Area,
                            CpnId = CpnId
                        }, "payment", "POST");
                    }
                    catch (Exception ex)
                    {
                        a.SetResult(false, ex.Message, null);
                        return;
                    }
                    #endregion
                    a.SetResult(true, "写入成功", null);
                });
                sw.Stop();
                retrn_result = AppendPaySwitch(retrn_result,tipreult);
                Common.LoggerHelper.PayLog("FaceInfo_Result_OutStr_OnLine", "orderid:" + OrderId + "--subject:" + Subject + "--money:" + Money + "--auth_type:" + Auth_type + "--authcode:" + Auth_code + "--organ:" + Rec_organ + "--device:" + Rec_device + "--man:" + Rec_man + "--goodsinfo:" + Goods_info + "---\n result:" + retrn_result + "\n" + tipreult.Message + "\n支付时间：" + sw.ElapsedMilliseconds);
                return retrn_result;
            }
            //初始化支付流水
            PayRecord pr = new PayRecord();
            Stopwatch sw_1 = new Stopwatch();
            sw_1.Start();
            pr.Auth_type = Auth_type;
            result = "";
            var tipreult_1 = new TipResult().RunWithTry(a =>
            {
                #region 微信刷脸支付
                // Prefixes "20" and "29" both use the WeChat face helper; the boolean argument is
                // true for "20" and false for "29".
                if ("20".IndexOf(authype_1) != -1)//微信刷脸
                {
                    result = PayLogHelper.FaceCodeWeChatPay(IsOnline, Auth_code, OrderId, Money.ToString(), DiscountableMoney.ToString(), Subject, Goods_info, Rec_organ, Rec_device, Rec_man, FaceInfo, true, CpnId, Area, ref pr, ref cpnMchinAcctRlt);
                }
                else if ("29".IndexOf(authype_1) != -1)//静默微信刷脸
                {
                    result = PayLogHelper.FaceCodeWeChatPay(IsOnline, Auth_code, OrderId, Money.ToString(), DiscountableMoney.ToString(), Subject, Goods_info, Rec_organ, Rec_device, Rec_man, FaceInfo, false, CpnId, Area, ref pr, ref cpnMchinAcctRlt);
                }
                #endregion
                #region 支付宝刷脸支付
                else if ("24".IndexOf(authype_1) != -1)//支付宝刷脸
                {
                    result = PayLogHelper.FaceCodeAliPay(IsOnline, Auth_code, OrderId, Money.ToString(), Subject, Goods_info, Rec_organ, Rec_device, Rec_man, FaceInfo, CpnId, Area, ref pr, ref cpnMchinAcctRlt);
                }
                #endregion
                #region 银联刷脸
                else if ("34,35,36".IndexOf(authype_1) != -1)
                {
                    result = PayLogHelper.FaceCodeSZUnPay(IsOnline, Auth_code, OrderId, Money.ToString(), Subject, Goods_info, Rec_organ, Rec_device, Rec_man, FaceInfo, CpnId, Area, ref pr, ref cpnMchinAcctRlt);
                }
                #endregion
                #region 其余渠道
                else
                {
                    result = PayLogHelper.FaceCodePay(IsOnline, Auth_code, OrderId, Money.ToString(), Subject, Goods_info, Rec_organ, Rec_device, Rec_man, FaceInfo, CpnId, Area, ref pr, ref cpnMchinAcctRlt);
                }
                #endregion
            });
            sw_1.Stop();
            pr.ResTimes = Convert.ToInt32(sw_1.ElapsedMilliseconds);
            pr.PayDt = pr.PayDt + "支付业务完成耗时:" + sw_1.ElapsedMilliseconds + "+PID" + pr.PID;
            pr.ResDt = System.DateTime.Now;
            pr.Stt = tipreult_1.Success ? pr.Stt : Enum_PayStatuss.Fail;
            pr.Msg = (tipreult_1.Success ? pr.Msg : tipreult_1?.Message);
            // On failure the reply is a fixed error XML with CODE 200 and the TipResult message.
            // No PaySwitch node is added on this local path.
            if (!tipreult_1.Success)
            {
                result = "<WU_ROOT><BODY><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>" +
                    "REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + tipreult_1.Message + "</MESSAGE></HEAD></BODY></WU_ROOT>";
            }
            // The log uses the parameter values, so it shows the defaulted Goods_info "[]" and the
            // resolved company and area.
            Common.LoggerHelper.PayLog("FaceInfo_Result_OutStr", "Auth_type：" + Auth_type + "orderid:" + OrderId + "--subject:" + Subject + "--money:" + Money + "--auth_type:" + Auth_type + "--authcode:" + Auth_code + "--organ:" + Rec_organ + "--device:" + Rec_device + "--man:" + Rec_man + "--goodsinfo:" + Goods_info + "---Port:" + Area + "--CpnId:" + CpnId + "---PID:" + pr?.PID + "--IsLkdrw: " + pr.IsLkdrw + "---\n result:" + result + "\n" + tipreult_1.Message + "\n支付时间：" + sw_1.ElapsedMilliseconds + "");
            return result;
        }
        #endregion

    }
}
