/*
 * Handles a cancel request for a card payment and picks the configured merchant channel a payment
 * type should use. Cancel hands the whole request to SubmitChannelCancel when Yun is "1" or
 * Auth_type equals one fixed value. Otherwise it runs CancelContext, fills and stores a
 * CancelRecord, and turns the outcome into a result string or an XML error envelope.
 * GetCpnMchinAcctRlt and GetCpnActMchinRcd both read the enterprise/area ActCfg through
 * PayLogHelper.GetActCfg and either return one CpnActMchinRcd or throw. GetCpnActMchinRcd also
 * asks ChannelCircuitBreaker which channels are available and uses the shared _random to spread
 * its choices among them.
 */
using Common;
using Common.Enums;
using DynamoDB;
using PayModel;
using PayModel.Base;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Utility;
using Utility.StackExchangeRedis;
using NORVADEX.Pay.EvroLin.PayRecord;

namespace PayBLL
{
    public partial class PayWebSubmit : PayBase
    {
        /// <summary>
        /// Returns either the channel's cancel result or an XML error envelope. The record is
        /// stored and the order state updated only on the non-online path.
        /// </summary>
        public override string Cancel() 
        {
            // The query string wins over the form when both carry payRcdjson. Any failure while
            // reading the request is swallowed, so payRcdjson keeps whatever value it already had.
            try
            {
                if (!string.IsNullOrEmpty(System.Web.HttpContext.Current.Request.QueryString["payRcdjson"]))
                {
                    payRcdjson = System.Web.HttpContext.Current.Request.QueryString["payRcdjson"];
                }
                else if (!string.IsNullOrEmpty(System.Web.HttpContext.Current.Request.Form["payRcdjson"]))
                {
                    payRcdjson = System.Web.HttpContext.Current.Request.Form["payRcdjson"];
                }

            }
            catch (Exception)
            {

            }
            LoggerHelper.PayLog("CancelRefund_Int",
                   "Auth_type：" + Auth_type + "--OrderId:" + OrderId + "--Rec_organ:" + Rec_organ + "--Rec_device:" +
                   Rec_device + "--Rec_man:" + Rec_man + "--payRcdjson:" + payRcdjson + "---Port:" + Area + "--CpnId:" + CpnId);
            // Captured before the cancel runs and handed to CancelContext as the requesting
            // device.
            var reqRec_device = Rec_device;
            // The first two characters of Auth_type are later converted to an integer and cast to
            // Enum_AuthType for the failure message, so "01…" becomes 1. Substring throws here,
            // outside any try, if Auth_type is shorter than two characters.
            var payType = this.Auth_type.Substring(0, 2);
            PayModel.DBPayModel.CpnActMchinRcd cpnMchinAcctRlt = null;
            // Online path. The channel's reply is returned as it is, with no CancelRecord written
            // and no order update. If the action fails before assigning, retrn_result stays empty.
            if (Yun == "1" || Auth_type == "0100092000")
            {
                var retrn_result = "";
                Stopwatch sw = new Stopwatch();
                sw.Start();
                var tip_result_ = new TipResult().RunWithTry(new Action<TipResult>((tip_result) =>
                {
                  
                    SubmitChannelCancel submitChannelCancel = new SubmitChannelCancel(base.Area, base.CpnId);
                    retrn_result = submitChannelCancel.ToChannelCancel();
                }));
                
                sw.Stop();
                LoggerHelper.PayLog("Cancel_Int_OnLine","--OrderId:" + OrderId + "--Rec_organ:" + Rec_organ + "--Rec_device:" +
                                           Rec_device + "--Rec_man:" + Rec_man + "result---\n result:" + retrn_result+ tip_result_.Message);
                return retrn_result;
            }

            // These locals are shared with the lambda below, which writes pr, result and
            // cpnMchinAcctRlt back through closure capture.
            string result = "";
            var ls_xmlslm = new XmlDocument();
            CancelRecord pr = null;
            bool isretun = false;
            pr = new CancelRecord();
            RefundRecord prRefund = new RefundRecord();

            // CancelContext resolves the pay channel, checks the signature and calls the channel's
            // cancel. This lambda then turns an empty result into a failed TipResult.
            var tipResult = new TipResult().RunWithTry(new Action<TipResult>((tipResaultVm) =>
            {
                // 找回支付通道、校验加密字并调用渠道撤销（CancelContext）
                var cancelContext = new CancelContext(this, reqRec_device, pr, prRefund, ls_xmlslm) { isretun = isretun };
                try
                {
                    cancelContext.Execute(tipResaultVm);
                }
                finally
                {
                    // Runs even when Execute throws, so the partly filled record, the reply and
                    // the chosen channel config still reach the logging and the result formatting
                    // below. A null result is normalised to an empty string so the length test is
                    // safe.
                    pr = cancelContext.pr;
                    result = cancelContext.result ?? string.Empty;
                    cpnMchinAcctRlt = cancelContext.aps.cpnMchinAcctRlt;
                }

                // An empty reply is treated as "no channel configured" for this pay type. The
                // message names the pay type, enterprise and area.
                if (result.Length==0)
                {
                    tipResaultVm.Success = false;
                    tipResaultVm.Message =
                        "支付方式:" + EnumHelper.GetDescription((Enum_AuthType)Convert.ToInt32(payType)) +
                        ",未在当前企业:" + CpnId + ",区域:" + Area + "配置任何通道";

                }

            }));
            // An empty PayID means CancelContext never populated the record. A minimal 刷卡撤销 record
            // is built from the request fields so the attempt is still logged. TransID keeps the
            // new record's default when Pay_nd is empty.
            if (string.IsNullOrEmpty(pr.PayID))
            {
                pr = new CancelRecord();
                pr.Dt = DateTime.Now;
                pr.H = pr.Dt.Hour;
                pr.RecDevice = Rec_device;
                pr.PayID = OrderId;
                pr.Typ = Enum_PayTyp.刷卡撤销;
                pr.TransID = string.IsNullOrEmpty(Pay_nd) ? pr.TransID : Pay_nd;
                pr.Area = Area;
                pr.Price = Money;
            }
            // These fields are overwritten from the request whether or not CancelContext filled
            // the record.
            pr.Area = Area;
            pr.CancelMoney = Money;
            pr.Amt = Money;
            pr.ResDt = DateTime.Now;
            pr.Price = Money;
            // The status from CancelContext is kept on success and forced to 撤销異常 on failure.
            pr.Stt = tipResult.Success ? pr.Stt : Enum_PayStatuss.撤销異常;
            // On success, the channel's own message is kept, or the raw reply is used when that
            // message is empty. On failure, the TipResult message is used.
            pr.Msg = tipResult.Success ? string.IsNullOrEmpty(pr.Msg) ? result : pr.Msg : tipResult?.Message;

            // Persistence starts on background tasks and is not awaited, so the response below
            // does not wait for storage.
            LogRecod(pr, Enum_PayTyp.刷卡撤销);
            string return_result = "";
            // The channel description is passed only when a channel config was resolved. Otherwise
            // null is passed.
            result = getresult(result, cpnMchinAcctRlt == null ? null : EnumHelper.GetDescription(cpnMchinAcctRlt.PayChannel), "", "","");
            
            if (tipResult.Success)
            {
                // Only a record whose status is 已退款 moves the order to 已撤销. Other successful
                // statuses leave the order state untouched.
                if (pr.Stt == Enum_PayStatuss.已退款)
                    new PayLogHelper().UpdateOrderstate(OrderId, Enum_PayStatuss.已撤销);
                return_result = result;
            }
            else
            {
                // Failure envelope with CODE 200 and title 系统错误. The TipResult message is
                // concatenated into MESSAGE.
                return_result = @"<WU_ROOT><BODY><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" +
               tipResult.Message + "</MESSAGE></HEAD></BODY></WU_ROOT>";
            }


            LoggerHelper.PayLog("Cancel_out", "--OrderId:" + OrderId + "--Cancel_Id:" + Cancel_Id + "--Pay_nd:" + Pay_nd + "--Rec_organ:" + Rec_organ + "--Rec_device:" + Rec_device + "--Rec_man:" + Rec_man + "result---\n result:" + return_result+tipResult.Message);
            return return_result;
        }

        /// <summary>
        /// Builds candidate channel configs for the enterprise/area, skips channels already listed
        /// in ErrLog, and returns the first one matching payTyp. It throws when none is left, so
        /// callers can retry with a growing ErrLog.
        /// </summary>
        private CpnActMchinRcd GetCpnMchinAcctRlt(string CpnId, string Area, List<string> ErrLog, Enum_AuthType payTyp)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            var ctroName = System.Configuration.ConfigurationManager.AppSettings.Get("CpnID");
            ActCfg actCfg = PayLogHelper.GetActCfg(CpnId, Area, IsOnline);
            var cpnActMchinRcdlist = new List<CpnActMchinRcd>();
            // Entries from actChannelCfgRul are added before those from cpnActMchinRcd. They
            // therefore win the FirstOrDefault below when both carry the same pay type. Each entry
            // is copied into a new object, so stamping CpnID later does not touch the cached
            // config.
            actCfg.actChannelCfgRul.ForEach((obj) =>
            {
                //排除第几次错误
                if (!ErrLog.Contains( obj.PayChannel.GetValueToString(5)))
                {
                    CpnActMchinRcd model = new CpnActMchinRcd { PayTyp = obj.PayTyp, PayChannel = obj.PayChannel, ActCfg = obj.ActCfg, Act = obj.Act };
                    cpnActMchinRcdlist.Add(model);

                }
            });
            actCfg.cpnActMchinRcd.ForEach((obj) =>
            {
                //排除第几次错误
                if (!ErrLog.Contains( obj.PayChannel.GetValueToString(5)))
                {
                    CpnActMchinRcd model = new CpnActMchinRcd { PayTyp = obj.PayTyp, PayChannel = obj.PayChannel, ActCfg = obj.ActCfg, Act = obj.Act };
                    cpnActMchinRcdlist.Add(model);
                }
            });
            CpnActMchinRcd _cpnActMchinRcd = null;

            if (cpnActMchinRcdlist != null && cpnActMchinRcdlist.Count >= 0)
            {
                // Only the first match is taken; there is no random spreading here, unlike
                // GetCpnActMchinRcd.
                _cpnActMchinRcd = cpnActMchinRcdlist.FirstOrDefault(c => c.PayTyp == payTyp);
            }
            sw.Stop();
            LoggerHelper.Log("根据支付方式获取对应支付渠道耗时：" + sw.ElapsedMilliseconds);
            
            // Also reached when every matching channel was excluded through ErrLog.
            if (_cpnActMchinRcd == null)
            {
                throw new Exception("当前企业暂时无可用支付通道，所有通道均出现故障!");
            }
            // The returned copy carries the enterprise id taken from the loaded config.
            _cpnActMchinRcd.CpnID = actCfg.CpnId;
            return _cpnActMchinRcd;
        }
        #region 记录日志
        /// <summary>
        /// Fires off persistence without waiting. A null record is skipped by both tasks.
        /// </summary>
        private void LogRecod(PayRecordHelp pr, Enum_PayTyp enum_PayTyp = Enum_PayTyp.空)
        {
           
                // The two tasks run independently, so Record and TaskRecordToMysql may run in
                // either order or at the same time, and any exception stays inside its task.
                Task.Run(()=> {
                    pr?.Record();
                });

            Task.Run(() =>
            {
                if (pr != null)
                {
                        // Only records from these listed channel codes are also written through
                        // TaskRecordToMysql.
                        if (pr.PayChannel == "00080"
                        || pr.PayChannel == "00086"
                        || pr.PayChannel == "00103"
                        || pr.PayChannel == "00087"
                        )
                    {
                        pr.TaskRecordToMysql();

                    }
                }
            });

        }

        #endregion

        /// <summary>
        /// Chooses the channel config for a pay type. An explicitly requested channel is honoured
        /// when configured, and otherwise a channel is picked, randomly when several are
        /// configured. Channels the circuit breaker reports as unavailable are avoided where an
        /// alternative exists. Throws when nothing suitable is configured.
        /// </summary>
        private CpnActMchinRcd GetCpnActMchinRcd(Enum_AuthType paytype, Enum_ChannelType paychannel)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            var ctroName = System.Configuration.ConfigurationManager.AppSettings.Get("CpnID");

            List<CpnActMchinRcd> cpnActMchinRcdlist = PayLogHelper.GetActCfg(CpnId, Area, IsOnline).cpnActMchinRcd;
            CpnActMchinRcd _cpnActMchinRcd;
            if (cpnActMchinRcdlist != null && cpnActMchinRcdlist.Count >= 0)
            {
                if (paychannel != Enum_ChannelType.空)
                {
                    // The pure-QR table code is served by either the 京东买码付 or the 银联买码付
                    // configuration and gets its own branch.
                    if (paytype != Enum_AuthType.线上桌牌码纯二维码)
                    {
                        // An exact match on pay type and channel wins. Without one,
                        // RandomSelectByPayType chooses among the configs for that pay type.
                        _cpnActMchinRcd = cpnActMchinRcdlist.FirstOrDefault(x => x.PayTyp == paytype && x.PayChannel == paychannel);
                        if (_cpnActMchinRcd == null)
                        {
                            _cpnActMchinRcd = RandomSelectByPayType(cpnActMchinRcdlist, paytype, paychannel);
                        }
                        else
                        {
                            
                            try
                            {
                                
                                // An exact match is replaced only for switchable pay types whose
                                // channel is reported unavailable. The replacement is a random
                                // same-type config whose channel is available. If none is
                                // available, or the breaker throws, the exact match stays.
                                if (IsSwitchablePayType() && !ChannelCircuitBreaker.IsChannelAvailable(this.CpnId, this.Area, paychannel))
                                {
                                    var sameTypeChannels = cpnActMchinRcdlist.Where(x => x.PayTyp == paytype).ToList();
                                    var channelTypes = sameTypeChannels.Select(x => x.PayChannel).ToList();
                                    var availableChannels = ChannelCircuitBreaker.GetAvailableChannels(this.CpnId, this.Area, channelTypes);
                                    if (availableChannels.Count > 0)
                                    {
                                        var alternatives = sameTypeChannels.Where(x => availableChannels.Contains(x.PayChannel)).ToList();
                                        if (alternatives.Count > 0)
                                        {
                                            _cpnActMchinRcd = alternatives[_random.Next(alternatives.Count)];
                                            LoggerHelper.Log("CircuitBreaker", "[CircuitBreaker] FALLBACK | CpnId=" + this.CpnId + " | Area=" + this.Area + " | Channel=" + EnumHelper.GetDescription(paychannel) + " → SelectedChannel=" + EnumHelper.GetDescription(_cpnActMchinRcd.PayChannel));
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    else
                    {
                        //京东和银联买码付通道只能存在一个,同时存在的话无法分辨是那种支付方式的条码
                        var jdActCfg = cpnActMchinRcdlist.FirstOrDefault(x => x.PayTyp == Enum_AuthType.京东买码付 && x.PayChannel == paychannel);
                        // Neither a 京东买码付 config on the requested channel nor any 银联买码付 config
                        // exists. So the choice falls back to any 京东买码付 config, preferring
                        // breaker-available ones, and the method returns early.
                        if (jdActCfg == null)
                        {
                            var unionpayActCfg = cpnActMchinRcdlist.FirstOrDefault(x => x.PayTyp == Enum_AuthType.银联买码付);
                            if (unionpayActCfg == null)
                            {
                                var jdpList = cpnActMchinRcdlist.Where(x => x.PayTyp == Enum_AuthType.京东买码付).ToList();

                                var unionpayList = cpnActMchinRcdlist.Where(x => x.PayTyp == Enum_AuthType.银联买码付).ToList();
                                var items = jdpList.Concat(unionpayList).ToList();
                                if (items.Count == 0)
                                {
                                    throw new Exception("支付方式:" + EnumHelper.GetDescription(paytype) + ",未在当前企业:" + CpnId + ",区域:" + Area + "配置任何银联/京东支付通道");
                                }
                                var candidates = items;
                                try
                                {
                                    // A breaker failure leaves candidates as the full list. If
                                    // nothing is available, the full list is used as well. For
                                    // example, with JD channels A and B where only B is available,
                                    // B is always chosen.
                                    var avail = items.Where(x => ChannelCircuitBreaker.IsChannelAvailable(this.CpnId, this.Area, x.PayChannel)).ToList();
                                    if (avail.Count > 0) candidates = avail;
                                }
                                catch { }
                                _cpnActMchinRcd = candidates[_random.Next(candidates.Count)];
                                LoggerHelper.PayLog("AutoChannel", "企业:" + CpnId + ",区域:" + Area + ",指定通道:" + EnumHelper.GetDescription(paychannel) + "不存在,自主选择通道:" + EnumHelper.GetDescription(_cpnActMchinRcd.PayChannel) + ",支付方式:" + EnumHelper.GetDescription(_cpnActMchinRcd.PayTyp));
                                sw.Stop();
                                return _cpnActMchinRcd;
                            }
                        }
                        // Both kinds configured at once cannot be told apart from the barcode. The
                        // cached config key CpnId_Area in Redis database 13 is deleted before
                        // throwing, so the next request reloads the configuration.
                        if (cpnActMchinRcdlist.FirstOrDefault(x => x.PayTyp == Enum_AuthType.京东买码付 && x.PayChannel == paychannel) != null)
                        {
                            if (cpnActMchinRcdlist.FirstOrDefault(x => x.PayTyp == Enum_AuthType.银联买码付) != null)
                            {
                                CsRedisHelper csRedisHelper = new CsRedisHelper(13);
                                csRedisHelper.KeyDelete(CpnId + "_" + Area);
                                throw new Exception("无法同时支持京东支付或者银联支付,请前往支付平台进行处理");
                            }
                        }
                        // A 京东买码付 config on the requested channel is used directly. Otherwise a
                        // 银联买码付 config is chosen, by exact channel if there is one, or else
                        // through RandomSelectByPayType.
                        if (cpnActMchinRcdlist.FirstOrDefault(x => x.PayTyp == Enum_AuthType.京东买码付 && x.PayChannel == paychannel) != null)
                        {
                            _cpnActMchinRcd = cpnActMchinRcdlist.FirstOrDefault(x => x.PayTyp == Enum_AuthType.京东买码付 && x.PayChannel == paychannel);
                            if (_cpnActMchinRcd == null)
                            {
                                _cpnActMchinRcd = RandomSelectByPayType(cpnActMchinRcdlist, Enum_AuthType.京东买码付, paychannel);
                            }

                        }
                        else
                        {
                            _cpnActMchinRcd = cpnActMchinRcdlist.FirstOrDefault(x => x.PayTyp == Enum_AuthType.银联买码付 && x.PayChannel == paychannel);
                            if (_cpnActMchinRcd == null)
                            {
                                _cpnActMchinRcd = RandomSelectByPayType(cpnActMchinRcdlist, Enum_AuthType.银联买码付, paychannel);
                            }

                        }
                    }

                }
                else
                {
                    // No channel was requested for a pure-QR table code, so the choice is between
                    // the 京东买码付 and 银联买码付 configs.
                    if (paytype == Enum_AuthType.线上桌牌码纯二维码)
                    {
                        // Neither kind is configured, so the request cannot be served.
                        if (cpnActMchinRcdlist.FirstOrDefault(x => x.PayTyp == Enum_AuthType.京东买码付) == null)
                        {
                            if (cpnActMchinRcdlist.FirstOrDefault(x => x.PayTyp == Enum_AuthType.银联买码付) == null)
                            {
                                throw new Exception("支付方式:" + EnumHelper.GetDescription(paytype) + ",未在当前企业:" + CpnId + ",区域:" + Area + "配置任何银联/京东支付通道");
                            }
                        }

                        if (cpnActMchinRcdlist.FirstOrDefault(x => x.PayTyp == Enum_AuthType.京东买码付) != null)
                        {
                            if (cpnActMchinRcdlist.FirstOrDefault(x => x.PayTyp == Enum_AuthType.银联买码付) != null)
                            {
                                var jdConfig = cpnActMchinRcdlist.FirstOrDefault(x => x.PayTyp == Enum_AuthType.京东买码付);
                                var unionpayConfig = cpnActMchinRcdlist.FirstOrDefault(x => x.PayTyp == Enum_AuthType.银联买码付);
                                try
                                {
                                    // When exactly one of the two is available, that one is taken.
                                    // When both or neither are available, or the breaker throws,
                                    // each has a 50% chance.
                                    bool jdAvail = ChannelCircuitBreaker.IsChannelAvailable(this.CpnId, this.Area, jdConfig.PayChannel);
                                    bool upAvail = ChannelCircuitBreaker.IsChannelAvailable(this.CpnId, this.Area, unionpayConfig.PayChannel);
                                    if (jdAvail && !upAvail)
                                        _cpnActMchinRcd = jdConfig;
                                    else if (upAvail && !jdAvail)
                                        _cpnActMchinRcd = unionpayConfig;
                                    else
                                        _cpnActMchinRcd = _random.Next(2) == 0 ? jdConfig : unionpayConfig;
                                }
                                catch
                                {
                                    _cpnActMchinRcd = _random.Next(2) == 0 ? jdConfig : unionpayConfig;
                                }
                                LoggerHelper.PayLog("AutoChannel", "企业:" + CpnId + ",区域:" + Area + ",京东/银联同时存在,自主随机选择通道:" + EnumHelper.GetDescription(_cpnActMchinRcd.PayChannel) + ",支付方式:" + EnumHelper.GetDescription(_cpnActMchinRcd.PayTyp));
                                sw.Stop();
                                return _cpnActMchinRcd;
                            }
                        }

                        // Only one kind is configured, so its first config is used.
                        if (cpnActMchinRcdlist.FirstOrDefault(
                               x => x.PayTyp == Enum_AuthType.京东买码付) != null)
                        {
                            _cpnActMchinRcd = cpnActMchinRcdlist.FirstOrDefault(
                                x => x.PayTyp == Enum_AuthType.京东买码付);
                        }
                        else
                        {
                            _cpnActMchinRcd = cpnActMchinRcdlist.FirstOrDefault(
                                x => x.PayTyp == Enum_AuthType.银联买码付);
                        }

                        if (_cpnActMchinRcd == null)
                        {
                            throw new Exception("支付方式:" + EnumHelper.GetDescription(paytype) + ",未在当前企业:" + CpnId + ",区域:" + Area + "配置银联/京东支付通道");
                        }
                    }
                    else
                    {
                        // Any other pay type with no channel requested: all configs for that type
                        // are the candidates.
                        var paytypeActCfgList =cpnActMchinRcdlist.Where(
                            x => x.PayTyp == paytype).ToList();
                        if (paytypeActCfgList.Count == 0)
                        {
                            throw new Exception("支付方式:" + EnumHelper.GetDescription(paytype) + ",未在当前企业:" + CpnId + ",区域:" + Area + "配置任何通道");
                        }
                        else if (paytypeActCfgList.Count >= 2)
                        {
                            // With two or more configs, the choice is random among those whose
                            // channel the breaker reports available. If none are available, it is
                            // random among all of them, and a breaker failure gives the same
                            // result.
                            try
                            {
                                var channelTypes = paytypeActCfgList.Select(x => x.PayChannel).ToList();
                                var availableChannels = ChannelCircuitBreaker.GetAvailableChannels(this.CpnId, this.Area, channelTypes);
                                if (availableChannels.Count > 0)
                                {
                                    var available = paytypeActCfgList.Where(x => availableChannels.Contains(x.PayChannel)).ToList();
                                    if (available.Count > 0)
                                    {
                                        _cpnActMchinRcd = available[_random.Next(available.Count)];
                                    }
                                    else
                                    {
                                        _cpnActMchinRcd = paytypeActCfgList[_random.Next(paytypeActCfgList.Count)];
                                    }
                                    // A fallback is logged when the breaker removed at least one
                                    // distinct channel. For example, channels A, B and C with A
                                    // and C available gives 2 < 3, so the log line is written.
                                    if (availableChannels.Count < channelTypes.Distinct().Count())
                                    {
                                        LoggerHelper.Log("CircuitBreaker", "[CircuitBreaker] FALLBACK | CpnId=" + this.CpnId + " | Area=" + this.Area + " | 已过滤熔断通道,选择:" + EnumHelper.GetDescription(_cpnActMchinRcd.PayChannel));
                                    }
                                }
                                else
                                {
                                    _cpnActMchinRcd = paytypeActCfgList[_random.Next(paytypeActCfgList.Count)];
                                    LoggerHelper.Log("CircuitBreaker", "[CircuitBreaker] NO_ALTERNATIVE | CpnId=" + this.CpnId + " | Area=" + this.Area + " | 所有同类型通道均已熔断,随机选择:" + EnumHelper.GetDescription(_cpnActMchinRcd.PayChannel));
                                }
                            }
                            catch (Exception)
                            {
                                _cpnActMchinRcd = paytypeActCfgList[_random.Next(paytypeActCfgList.Count)];
                            }
                            LoggerHelper.PayLog("AutoChannel", string.Format("企业:{0},区域:{1},支付方式:{2}存在{3}个通道,自主随机选择通道:{4}", CpnId, Area, EnumHelper.GetDescription(paytype), paytypeActCfgList.Count, EnumHelper.GetDescription(_cpnActMchinRcd.PayChannel)));
                        }
                        else
                        {
                            // A single config is returned without consulting the breaker.
                            _cpnActMchinRcd = paytypeActCfgList.First();
                        }

                    }
                }
            }
            else
            {
                // Reached when the loaded cpnActMchinRcd list is null.
                throw new Exception("支付方式:" + EnumHelper.GetDescription(paytype) + ",未在当前企业:" + CpnId + ",区域:" + Area + "配置任何通道");
            }
            sw.Stop();
            return _cpnActMchinRcd;
        }
    }
}
