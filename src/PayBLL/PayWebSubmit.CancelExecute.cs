/*
 * Cancels an earlier payment for an order by working out which payment channel and account
 * configuration the original payment used, then calling that channel's cancel or refund API and
 * recording the outcome on a cancel record. Execute first tries a fixed chain of sources for the
 * account: polling data in Auth_type, then the local payment log, then RedActToMysql, then
 * AcctHelper's channel record, then the JSON payment record carried in the request, and last the
 * channel parsed from Auth_type. Whichever source answers first stores its result in
 * aps.cpnMchinAcctRlt, and some sources also fill pr and write original payment values back into
 * aps.app. After that a DES-based key sent by the cash register must match, or the method throws
 * before any channel is called. The resolved channel picks one case of a large switch whose
 * response text lands in result, and the last lines derive pr's status, message, channel, pay type
 * and config from result and the resolved account.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Common;
using Common.Enums;
using Newtonsoft.Json;
using PayModel.Base;
using PayModel.DBPayModel;

namespace PayBLL
{
    /// <summary>
    /// 提交操作类
    /// </summary>
    public partial class PayWebSubmit : PayBase
    {
        #region 撤销退款

        private sealed partial class CancelContext
        {
            /// <summary>
            /// 撤销退款
            /// </summary>
            /// <param name="tipResult"></param>
            internal void Execute(TipResult tipResult)
            {
                // Success is set up front because every failure path in this method throws an
                // exception instead of clearing the flag; the channel's own outcome is recorded
                // separately in pr.Stt at the end.
                tipResult.Success = true;
                #region 查找通道/分账规则和支付记录
                // act is the store configuration selected by company id, area and online flag;
                // later steps read its cpnActMchinRcd list, its actChannelCfgRul list, its Deskey
                // for the key check and its CpnId as a fallback company id.
                var act = PayLogHelper.GetActCfg(aps.app.CpnId, aps.app.Area, aps.app.IsOnline);
                // localRecord stays null unless the local payment log lookup runs and finds the
                // order, and the mapping step after the lookup region runs only when it is
                // non-null.
                NORVADEX.Pay.EvroLin.PayRecord.PayRecord localRecord = null;
                // In polling mode the channel and auth type are read straight from Auth_type, so
                // aps.cpnMchinAcctRlt is already set when the lookup chain below is checked and
                // the whole chain is skipped.
                if (aps.app.Ispolling)
                {
                    // Takes the five characters starting at index 2 of Auth_type and parses them
                    // as an Enum_ChannelType name or number; an Auth_type shorter than 7
                    // characters makes Substring throw, and text that is not a defined name or a
                    // number makes Enum.Parse throw.
                    var pollChannel = (Enum_ChannelType)Enum.Parse(typeof(Enum_ChannelType), aps.app.Auth_type.Substring(2, 5));
                    // Takes the three characters at indexes 7 to 9, so Auth_type must be at least
                    // 10 characters long here; for a value laid out as "xxCCCCCAAA", "CCCCC"
                    // becomes the channel and "AAA" the auth type.
                    var pollAuthType = (Enum_AuthType)Enum.Parse(typeof(Enum_AuthType), aps.app.Auth_type.Substring(7, 3));
                    // The parsed auth type and channel pick the account entry that the rest of the
                    // cancel uses in polling mode.
                    var pollAct = aps.app.GetCpnActMchinRcdPoing(pollAuthType, pollChannel);
                    // A new CpnActMchinRcd is built rather than storing pollAct, copying only pay
                    // type, channel, config and account; CpnID is not set on it, so when pr is
                    // rebuilt below its CpnID is left to the act.CpnId fallback.
                    aps.cpnMchinAcctRlt = new CpnActMchinRcd() { PayTyp = EnumHelper.GetValueToString(pollAct.PayTyp, 3), PayChannel = pollAct.PayChannel, ActCfg = pollAct.ActCfg, Act = pollAct.Act };
                }

                // Each source below is consulted only if the one before it found nothing, and the
                // first one that answers fixes the account for the rest of the method.
                if (aps.cpnMchinAcctRlt == null)
                {
                    //查询支付记录 本地文件
                    localRecord = new PayLogHelper().ReadLocalPaylogs(aps.app.OrderId);
                    // A local log hit skips every remote lookup and goes to the else branch near
                    // the end of this block, which builds pr and the account from the stored
                    // record.
                    if (localRecord == null)
                    {
                        //先读取本地库再读取mysql
                        string msg = "";
                        // The database lookup is keyed by order id, company id and area; a
                        // non-null result is stored unchanged as the account, and pr is left for
                        // the rebuild step after the lookup region.
                        var p = new PayLogHelper().RedActToMysql(aps.app.OrderId, aps.app.CpnId, aps.app.Area, ref msg);
                        if (p == null)
                        {
                            // Next source is AcctHelper's record for this company, area and order;
                            // its fields become both the request values and a fresh cancel record.
                            var ch = new AcctHelper().GetPayChannel(aps.app.CpnId, aps.app.Area, aps.app.OrderId);
                            // A record is used only when its Act is non-empty; a record with an
                            // empty Act falls through to the JSON or Auth_type paths below.
                            if (ch != null && string.IsNullOrEmpty(ch?.Act) == false)
                            {
                                #region 新的撤销逻辑
                                // Overwriting the request's organ and auth code means the key
                                // check and the channel call both use the values of the original
                                // payment rather than those sent with the cancel request.
                                aps.app.Rec_organ = ch.OrgID;
                                aps.app.Auth_code = ch.AuthCode;
                                // pr is replaced by a new CancelRecord stamped with the current
                                // time, and H keeps only its hour, 0 to 23; a cancel at 14:05
                                // gives H = 14.
                                pr = new NORVADEX.Pay.EvroLin.PayRecord.CancelRecord { Dt = DateTime.Now };
                                pr.H = pr.Dt.Hour;
                                pr.PayChannel = ch.PayChannel;
                                pr.PayTyp = ch.PayTyp;
                                pr.RecDevice = ch.RecDevice;
                                pr.OrgID = ch.OrgID;
                                pr.AuthCode = ch.AuthCode;
                                pr.Amt = ch.Amt;
                                // Setting PayID here is what makes the empty PayID check after the
                                // lookup region leave this record in place.
                                pr.PayID = aps.app.OrderId;
                                pr.Typ = Enum_PayTyp.撤销;
                                // When Pay_nd is empty, TransID keeps whatever the new record
                                // started with; otherwise the request's Pay_nd is used.
                                pr.TransID = string.IsNullOrEmpty(aps.app.Pay_nd) ? pr.TransID : aps.app.Pay_nd;
                                // Checks whether the record's Act is one of the accounts
                                // configured for this store.
                                var actcfg = aps.app.GetCpnActMchinRcd(ch.Act);

                                // When the recorded account is not configured here, the store's
                                // entries are searched by the record's channel and pay type
                                // instead, so the cancel runs on whichever account now serves that
                                // channel.
                                if (actcfg == null)
                                {
                                    //当前活动并不是本店配置的活动
                                    //根据当前支付通道来匹配收款通道
                                    var cpnAct = aps.app.GetCpnActMchinRcdCh(ch.PayChannel, ch.PayTyp);
                                    // No entry for the channel and pay type means the cancel stops
                                    // here with an exception naming the channel.
                                    if (cpnAct == null) throw new Exception($"{ch.PayChannel},当前前置机不存在该通道支付,请检查支付配置或分账");
                                    // Pay type comes from the original record while channel,
                                    // config and account come from the matched store entry.
                                    aps.cpnMchinAcctRlt = new CpnActMchinRcd() { PayTyp = ch.PayTyp, PayChannel = cpnAct.PayChannel, ActCfg = cpnAct.ActCfg, Act = cpnAct.Act };
                                }
                                else
                                {
                                    // Same shape as the fallback above, but taken from the entry
                                    // that matches the recorded Act directly.
                                    aps.cpnMchinAcctRlt = new CpnActMchinRcd() { PayTyp = ch.PayTyp, PayChannel = actcfg.PayChannel, ActCfg = actcfg.ActCfg, Act = actcfg.Act };
                                }
                                #endregion
                            }
                            else if (!string.IsNullOrEmpty(aps.app.payRcdjson))
                            {
                                // The deserialised object supplies three values used below: AC is
                                // matched against account ids, and EA and EC become the pay type
                                // and channel.
                                var payjson = JsonConvert.DeserializeObject<NORVADEX.Pay.EvroLin.PayRecord.PayRcdjson>(aps.app.payRcdjson);
                                // Store accounts are searched first; the first entry whose Act
                                // equals AC wins.
                                var jsonAct = act.cpnActMchinRcd.FirstOrDefault(a => a.Act == payjson.AC);
                                if (jsonAct == null)
                                {
                                    // When no store account matches, the channel rule list is
                                    // searched by the same account id, and a matching rule
                                    // supplies the config and account.
                                    var jsonRule = act.actChannelCfgRul.FirstOrDefault(a => a.Act == payjson.AC);
                                    if (jsonRule != null)
                                    {
                                        aps.cpnMchinAcctRlt = new CpnActMchinRcd() { PayTyp = EnumHelper.GetValueToString(payjson.EA, 3), PayChannel = payjson.EC, ActCfg = jsonRule.ActCfg, Act = jsonRule.Act };
                                    }
                                    else
                                    {
                                        // An account id that appears in neither list stops the
                                        // cancel with an exception, and no channel is called.
                                        throw new Exception("当前订单属于活动订单支付,且活动已经到期,无法撤销,请检查运营事件");
                                    }
                                }
                                else
                                {
                                    // A store account hit uses that account's config, while pay
                                    // type and channel still come from the JSON record.
                                    aps.cpnMchinAcctRlt = new CpnActMchinRcd() { PayTyp = EnumHelper.GetValueToString(payjson.EA, 3), PayChannel = payjson.EC, ActCfg = jsonAct.ActCfg, Act = jsonAct.Act };
                                }
                            }
                            else
                            {
                                #region 原有逻辑
                                // Last source: the channel is parsed from Auth_type the same way
                                // as in polling mode, so Auth_type must be at least 7 characters
                                // long here.
                                Enum_ChannelType paychannlcode = (Enum_ChannelType)Enum.Parse(typeof(Enum_ChannelType), aps.app.Auth_type.Substring(2, 5));

                                // The 自动识别 channel value is rejected with an exception before any
                                // record or account is built.
                                if (paychannlcode == Enum_ChannelType.自动识别)
                                {
                                    throw new Exception($"{aps.app.OrderId}当前订单,退款通道为自动识别，无法进行退款操作！");
                                }

                                // pr is built from the request's own device, organ and order id
                                // because no stored payment record was found; Typ set here is
                                // overwritten with 撤销 after the key check.
                                pr = new NORVADEX.Pay.EvroLin.PayRecord.CancelRecord { Dt = DateTime.Now };
                                pr.H = pr.Dt.Hour;
                                pr.RecDevice = aps.app.Rec_device;
                                pr.PayID = aps.app.OrderId;
                                pr.Typ = Enum_PayTyp.正扫;
                                pr.TransID = string.IsNullOrEmpty(aps.app.Pay_nd) ? pr.TransID : aps.app.Pay_nd;
                                pr.OrgID = aps.app.Rec_organ;
                                //修复变换了收款通道，然后退款的问题
                                var cpnAct = act.cpnActMchinRcd.FirstOrDefault(q => q.PayChannel == paychannlcode);
                                var channelCfgRul = act.actChannelCfgRul;
                                DynamoDB.ActChannelCfgRul ruleInfo = null;
                                // With no store account for the channel, a channel rule for it
                                // must exist; the two exception messages tell apart a rule list
                                // with no match from having no rule list at all.
                                if (cpnAct == null)
                                {
                                    if (channelCfgRul != null)
                                    {
                                        ruleInfo = channelCfgRul == null ? null : channelCfgRul.FirstOrDefault(a => a.PayChannel == paychannlcode);
                                        if (ruleInfo == null)
                                        {
                                            throw new Exception($"{aps.app.OrderId}当前订单无可用撤销活动支付通道,无法进行退款操作");
                                        }
                                    }
                                    else
                                    {
                                        throw new Exception($"{aps.app.OrderId}当前订单无可用撤销支付通道,无法进行退款操作");
                                    }

                                }
                                // For 微信活动扫码 the pay type decides which entry is used, so the
                                // search is narrowed again below by both channel and pay type.
                                if (paychannlcode == Enum_ChannelType.微信活动扫码)
                                {
                                    if (cpnAct != null)
                                    {//微信码打返现需要判断是微信刷卡还是微信扫码
                                        // A Pay_nd starting with "42" selects the WxBarCode entry
                                        // and any other value selects WxScan; the narrowed result
                                        // replaces cpnAct and its pay type is stored through
                                        // EnumHelper with width 3.
                                        if (aps.app.Pay_nd.StartsWith("42"))
                                        {
                                            cpnAct = act.cpnActMchinRcd.FirstOrDefault(a => a.PayChannel == paychannlcode && a.PayTyp == Enum_AuthType.WxBarCode);
                                        }
                                        else
                                        {
                                            cpnAct = act.cpnActMchinRcd.FirstOrDefault(a => a.PayChannel == paychannlcode && a.PayTyp == Enum_AuthType.WxScan);
                                        }
                                        aps.cpnMchinAcctRlt = new CpnActMchinRcd
                                        {
                                            PayTyp = EnumHelper.GetValueToString(cpnAct.PayTyp, 3),
                                            PayChannel = paychannlcode,
                                            ActCfg = cpnAct.ActCfg,
                                            Act = cpnAct.Act,//后置机passport
                                        };
                                    }
                                    else
                                    {
                                        // The same "42" prefix test is applied to the rule list
                                        // when the store has no account for this channel.
                                        if (aps.app.Pay_nd.StartsWith("42"))
                                        {
                                            ruleInfo = channelCfgRul.FirstOrDefault(a => a.PayChannel == paychannlcode && a.PayTyp == Enum_AuthType.WxBarCode);
                                        }
                                        else
                                        {
                                            ruleInfo = channelCfgRul.FirstOrDefault(a => a.PayChannel == paychannlcode && a.PayTyp == Enum_AuthType.WxScan);
                                        }

                                        aps.cpnMchinAcctRlt = new CpnActMchinRcd
                                        {
                                            PayTyp = EnumHelper.GetValueToString(ruleInfo.PayTyp, 3),
                                            PayChannel = paychannlcode,
                                            ActCfg = ruleInfo.ActCfg,
                                            Act = ruleInfo.Act,//后置机passport
                                        };
                                    }

                                }
                                else
                                {
                                    // Every other channel stores the fixed pay type "000", whether
                                    // the account comes from a store entry or a channel rule.
                                    if (cpnAct != null)
                                    {
                                        aps.cpnMchinAcctRlt = new CpnActMchinRcd
                                        {
                                            PayTyp = "000",
                                            PayChannel = paychannlcode,
                                            ActCfg = cpnAct.ActCfg,
                                            Act = cpnAct.Act,//后置机passport
                                        };

                                    }
                                    else
                                    {
                                        // This branch runs only when cpnAct is null, and the
                                        // checks above have then either thrown or found a non-null
                                        // ruleInfo.
                                        aps.cpnMchinAcctRlt = new CpnActMchinRcd
                                        {
                                            PayTyp = "000", //修复Ipad 微信刷卡活动退款
                                            PayChannel = paychannlcode,
                                            ActCfg = ruleInfo.ActCfg,
                                            Act = ruleInfo.Act//后置机passport
                                        };
                                    }

                                }
                                #endregion
                            }
                        }
                        else
                        {
                            // The database result is stored unchanged as the resolved account.
                            aps.cpnMchinAcctRlt = p;
                        }
                    }
                    else
                    {
                        // Local log hit: a fresh record is stamped with the current time and hour,
                        // and then filled from the stored payment.
                        pr = new NORVADEX.Pay.EvroLin.PayRecord.CancelRecord { Dt = DateTime.Now };
                        pr.H = pr.Dt.Hour;

                        // Writing device, organ and auth code back into the request means the key
                        // check, through Rec_organ, and the channel calls use the original
                        // payment's values.
                        aps.app.Rec_device = localRecord.RecDevice;
                        aps.app.Rec_organ = localRecord.OrgID;
                        aps.app.Auth_code = localRecord.AuthCode;

                        pr.RecDevice = localRecord.RecDevice;
                        pr.OrgID = localRecord.OrgID;
                        pr.AuthCode = localRecord.AuthCode;
                        pr.PayID = aps.app.OrderId;
                        pr.PayChannel = localRecord.PayChannel;
                        pr.PayTyp = localRecord.PayTyp;
                        // Typ set here is overwritten with 撤销 after the key check, like every
                        // other path.
                        pr.Typ = Enum_PayTyp.正扫;
                        pr.Amt = localRecord.Amt;
                        pr.TransID = string.IsNullOrEmpty(aps.app.Pay_nd) ? pr.TransID : aps.app.Pay_nd;
                        // The channel is parsed from the record's stored channel string, which
                        // must name or number a defined Enum_ChannelType or Enum.Parse throws; the
                        // account id comes from the record's PID.
                        aps.cpnMchinAcctRlt = new CpnActMchinRcd
                        {
                            PayTyp = localRecord.PayTyp,
                            PayChannel = (Enum_ChannelType)Enum.Parse(typeof(Enum_ChannelType), localRecord.PayChannel),
                            ActCfg = localRecord.ActCfg,
                            Act = localRecord.PID//后置机passport
                        };
                    }
                }
                #endregion

                // The polling, database and JSON paths set no record, so an empty PayID means pr
                // is built here from the request and the resolved account.
                if (string.IsNullOrEmpty(pr.PayID))
                {
                    pr = new NORVADEX.Pay.EvroLin.PayRecord.CancelRecord { Dt = DateTime.Now };
                    pr.H = pr.Dt.Hour;
                    pr.RecDevice = aps.app.Rec_device;
                    pr.PayID = aps.app.OrderId;
                    pr.Typ = Enum_PayTyp.撤销;
                    // Channel is written through EnumHelper with width 5, and stays null when no
                    // account was resolved.
                    pr.PayChannel = aps.cpnMchinAcctRlt == null ? null : EnumHelper.GetValueToString(aps.cpnMchinAcctRlt.PayChannel, 5);
                    pr.ERPCpnId = aps.app.CpnId;
                    // CpnID stays null when the account carries none, and is then filled from
                    // act.CpnId after the key check.
                    pr.CpnID = aps.cpnMchinAcctRlt?.CpnID;
                    pr.PID = aps.cpnMchinAcctRlt?.Act;
                    pr.OrgID = aps.app.Rec_organ;
                    pr.TransID = string.IsNullOrEmpty(aps.app.Pay_nd) ? pr.TransID : aps.app.Pay_nd;
                }
                else if (localRecord != null)
                {
                    // With a local log hit, pr is replaced by a CancelRecord mapped from
                    // localRecord, so the fields set in the local branch above remain only as far
                    // as the mapping produces them.
                    pr = ClassHelper.TransExpV2<NORVADEX.Pay.EvroLin.PayRecord.PayRecord, NORVADEX.Pay.EvroLin.PayRecord.CancelRecord>.Trans(localRecord);
                }

                #region 加密字验证
                // keyInfo is used only in the mismatch message, which shows device, organ, order
                // id and the key the register sent.
                string keyInfo = $"{aps.reqRec_device}_{aps.app.Rec_organ}_{aps.app.OrderId}_{aps.app.Rfkey}";
                // A missing Rfkey fails before any key is computed.
                if (string.IsNullOrEmpty(aps.app.Rfkey)) throw new Exception($"撤销失败,未传递撤销key");
                // The expected key is the store's Deskey used to DES-encrypt "device_organ_order"
                // and then Base64-encode it; device "R1", organ "S9" and order "A100" give the
                // plain text "R1_S9_A100"; the device is the one in the request while the organ
                // may already have been replaced by a stored record.
                string key = DESEncrypt.EncryptByBase64($"{aps.reqRec_device}_{aps.app.Rec_organ}_{aps.app.OrderId}", act?.Deskey);
                #region 临时兼容
                if (aps.app.Rfkey != key)
                {
                    // A second expected key is computed with the Deskey lower-cased, so a register
                    // configured with either case of the key passes.
                    key = DESEncrypt.EncryptByBase64($"{aps.reqRec_device}_{aps.app.Rec_organ}_{aps.app.OrderId}", act?.Deskey.ToLower());
                }
                #endregion
                // A mismatch with both forms throws here, so no channel is called for this cancel.
                if (aps.app.Rfkey != key)
                {
                    throw new Exception($"加密字不匹配,请检查收银机加密字是否和前置机配置一致,{keyInfo},[收银机Rfkey：{aps.app.Rfkey}]");
                }
                #endregion

                // The id is the current CpnID followed by a GUID in "N" form, 32 hex digits;
                // because the CpnID fallback runs on a later line, a record whose CpnID is still
                // empty gets an id made of the GUID alone.
                pr.ID = $"{pr.CpnID}{Guid.NewGuid().ToString("N")}";
                // Whatever path built pr, these fields are then set from the request: type 撤销,
                // cancel and refund amounts both equal Money, and TransID equals Pay_nd even when
                // it is empty.
                pr.Typ = Enum_PayTyp.撤销;
                pr.RvokID = aps.app.Cancel_Id;
                pr.CancelMoney = aps.app.Money;
                pr.RfundAmt = aps.app.Money;
                pr.TransID = aps.app.Pay_nd;
                pr.RecDevice = aps.app.Rec_device;
                pr.RecMan = aps.app.Rec_man;
                pr.PayID = aps.app.OrderId;
                // Falls back to the store configuration's company id when neither the account nor
                // the stored record gave one.
                pr.CpnID = string.IsNullOrEmpty(pr.CpnID) ? act.CpnId : pr.CpnID;
                // When isretun is true the switch is skipped entirely and the status below is
                // derived from whatever result already holds.
                if (isretun == false)
                {
                    string actCfg = "";

                    //重新获取配置
                    actCfg = aps.cpnMchinAcctRlt?.ActCfg;
                    // Auth_type is replaced by the resolved pay type, so cases that pass
                    // aps.app.Auth_type send that value rather than what the register sent.
                    aps.app.Auth_type = aps.cpnMchinAcctRlt?.PayTyp;

                    // A null account gives a null channel, which matches no case and reaches the
                    // default exception.
                    switch (aps.cpnMchinAcctRlt?.PayChannel)
                    {
                        case Enum_ChannelType.TQPay:
                            // Most cases follow this pattern: build the channel client from actCfg
                            // plus organ or device, call its cancel or refund, and keep the
                            // response document's InnerXml text in result.
                            result = new PayBLL.TQPay.Submit(actCfg, aps.app.Rec_organ).Cancel(aps.app.OrderId, aps.app.Money).InnerXml;
                            break;
                        case Enum_ChannelType.微信活动扫码:
                            // Only pay types "002" and "00101" use this client and "001", "021"
                            // and "00201" use the one below; any other pay type runs neither call
                            // and leaves result unchanged.
                            if (aps.cpnMchinAcctRlt.PayTyp == "002" || aps.cpnMchinAcctRlt.PayTyp == "00101")
                            {
                                // This client returns an XDocument, so it is loaded into an
                                // XmlDocument to produce InnerXml text in the same form as the
                                // other cases.
                                XDocument xml = new NORVADEX.Business.Pay.API.AlipayComV2.Submit(actCfg).Cancel(aps.app.OrderId, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, 0);
                                XmlDocument resultxml = new XmlDocument();
                                resultxml.LoadXml(xml.ToString());
                                result = resultxml.InnerXml;
                            }
                            else if (aps.cpnMchinAcctRlt.PayTyp == "001" || aps.cpnMchinAcctRlt.PayTyp == "021" || aps.cpnMchinAcctRlt.PayTyp == "00201")
                            {
                                XmlDocument xml = new NORVADEX.Pay.EvroLin.WeixinPay.V3Helper(actCfg).CancelOrder(aps.app.OrderId, aps.app.Rec_man, aps.app.Rec_device, aps.app.Rec_man, 0);
                                result = xml.InnerXml;
                            }
                            break;
                        case Enum_ChannelType.百富:
                            result = new NORVADEX.Pay.EvroLin.BestPayYF.Submit(aps.app.Rec_device, actCfg).Cancel(aps.app.OrderId, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Pay_nd, aps.app.Cancel_Id, aps.app.Money).InnerXml;
                            break;
                        case Enum_ChannelType.BRIRIMEX:
                            // pr.Msg is passed as it stands at this point, before the final step
                            // overwrites Msg with the error text from result.
                            result = new NORVADEX.Pay.EvroLin.BRIRIMEX.Submit(aps.app.Rec_organ, aps.app.Rec_device, actCfg).Cancel(aps.app.Auth_type, aps.app.OrderId, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Pay_nd, aps.app.Cancel_Id, aps.app.Money, pr.Msg).InnerXml;
                            break;
                        case Enum_ChannelType.GTXYPay:
                            result = new NORVADEX.Pay.EvroLin.GTXYPay.Submit(aps.app.Rec_device, actCfg).Cancel(aps.app.OrderId, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Pay_nd, aps.app.Cancel_Id, aps.app.Money).InnerXml;
                            break;
                        case Enum_ChannelType.SXXHPay:
                            result = new NORVADEX.Pay.EvroLin.SXXHPay.Submit(aps.app.Rec_organ, aps.app.Rec_device, actCfg).Cancel(aps.app.OrderId, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Pay_nd, aps.app.Cancel_Id, aps.app.Money).InnerXml;
                            break;
                        case Enum_ChannelType.BYZNPos:
                            result = new NORVADEX.Pay.EvroLin.BYZNPos.Submit(aps.app.Rec_organ, aps.app.Rec_device, actCfg).Cancel(aps.app.OrderId, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Pay_nd, aps.app.Cancel_Id, aps.app.Money).InnerXml;
                            break;
                        case Enum_ChannelType.农业银行扫码支付_Casher:
                            result = new NORVADEX.Pay.EvroLin.AgricultureBank.Submit(aps.app.Rec_organ, aps.app.Rec_device, actCfg).Cancel(aps.app.OrderId, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Pay_nd, aps.app.Cancel_Id, aps.app.Money).InnerXml;
                            break;
                        case Enum_ChannelType.ZalsaRioPay:
                            result = new NORVADEX.Pay.EvroLin.ZalsaRioPay.Submit(aps.app.Rec_device, actCfg).Cancel(aps.app.OrderId, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Pay_nd, aps.app.Cancel_Id, aps.app.Money).InnerXml;
                            break;
                        case Enum_ChannelType.ChinaTM:
                            result = new NORVADEX.Pay.EvroLin.ChinaTM.Submit(aps.app.Rec_device, actCfg).Cancel(aps.app.OrderId, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Pay_nd, aps.app.Cancel_Id, aps.app.Money).InnerXml;
                            break;
                        case Enum_ChannelType.NORRIVELPay:
                            result = new NORVADEX.Pay.EvroLin.NORRIVELPay.Submit(aps.app.Rec_organ, actCfg).Cancel(aps.app.OrderId, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Pay_nd, aps.app.Cancel_Id, aps.app.Money).InnerXml;
                            break;
                        case Enum_ChannelType.HHAPAYV2:
                            // The first argument is Auth_type, which now holds the resolved pay
                            // type.
                            result = new NORVADEX.Pay.EvroLin.HHAPAY.SubmitV2(aps.app.Rec_organ, aps.app.Rec_device, actCfg).Cancel(aps.app.Auth_type, aps.app.OrderId, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Pay_nd, aps.app.Cancel_Id, aps.app.Money).InnerXml;
                            break;
                        case Enum_ChannelType.CQPay:
                            result = new NORVADEX.Pay.EvroLin.CQPay.Submit(aps.app.Rec_organ, actCfg).Cancel(aps.app.OrderId, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Pay_nd, aps.app.Cancel_Id, aps.app.Money).InnerXml;
                            break;
                        case Enum_ChannelType.CloudPos:
                            result = new NORVADEX.Pay.EvroLin.CloudPos.Submit(aps.app.Rec_organ, aps.app.Rec_device, actCfg).Cancel(aps.app.OrderId, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Pay_nd, aps.app.Cancel_Id, aps.app.Money).InnerXml;
                            break;
                        case Enum_ChannelType.PolymerizationPay:
                            result = new NORVADEX.Pay.EvroLin.PolymerizationPay.Submit(aps.app.Rec_organ, aps.app.Rec_device, actCfg).Cancel(aps.app.OrderId, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Pay_nd, aps.app.Cancel_Id, aps.app.Money).InnerXml;
                            break;
                        case Enum_ChannelType.PolymerizationMisPay:
                            result = new NORVADEX.Pay.EvroLin.PolymerizationMisPay.Submit(aps.app.Rec_organ, aps.app.Rec_device, actCfg).Cancel(aps.app.OrderId, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Pay_nd, aps.app.Cancel_Id, aps.app.Money).InnerXml;
                            break;
                        case Enum_ChannelType.SybWxPay:
                            // The call is keyed by amount, order id, cancel id and Pay_nd, in that
                            // order.
                            result = new NORVADEX.Pay.EvroLin.WxPay.SybWxPayService(actCfg, aps.app.Rec_organ).cancel(aps.app.Money, aps.app.OrderId, aps.app.Cancel_Id, aps.app.Pay_nd).InnerXml;
                            break;
                        case Enum_ChannelType.MiYa:
                            // Same XDocument to XmlDocument conversion as the 微信活动扫码 case above.
                            XDocument miyaXml = new NORVADEX.Pay.EvroLin.MiYa.SubmitWeb(actCfg).Cancel(aps.app.OrderId, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, 0);
                            XmlDocument miyaResult = new XmlDocument();
                            miyaResult.LoadXml(miyaXml.ToString());
                            result = miyaResult.InnerXml;
                            break;
                        case Enum_ChannelType.理想国际:
                            // This channel is closed with Close by order id alone; no amount or
                            // transaction id is sent.
                            result = new NORVADEX.Pay.EvroLin.Lamic.Submit(aps.app.Rec_device, actCfg).Close(aps.app.OrderId).InnerXml;
                            break;
                        case Enum_ChannelType.哆啦宝:
                            result = new NORVADEX.Pay.EvroLin.DoraBao.Submit(aps.app.Rec_organ, actCfg).Cancel(aps.app.OrderId, aps.app.Pay_nd).InnerXml;
                            break;
                        case Enum_ChannelType.京东支付:
                            result = new NORVADEX.Pay.EvroLin.JDPay.Submit(actCfg).Close(aps.app.OrderId).InnerXml;
                            break;
                        case Enum_ChannelType.Liantuofu:
                            result = new NORVADEX.Pay.EvroLin.Liantuofu.Submit(actCfg, aps.app.Rec_organ).Cancel(aps.app.OrderId, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Pay_nd, aps.app.Cancel_Id, aps.app.Money).InnerXml;
                            break;
                        case Enum_ChannelType.Cynelin:
                            result = new NORVADEX.Pay.EvroLin.Cynelin.Submit(actCfg).Cancel(aps.app.OrderId, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Pay_nd, aps.app.Cancel_Id, aps.app.Money).InnerXml;
                            break;
                        case Enum_ChannelType.QrCodePayICBC:
                            // A cancel on this channel is sent as a Refund call, with Money passed
                            // in both amount positions together with the resolved pay type and the
                            // request's reason.
                            result = new NORVADEX.Pay.EvroLin.QrCodePayICBC.Submit(actCfg, aps.app.Rec_organ).Refund(aps.app.Cancel_Id, aps.app.OrderId, aps.app.Pay_nd, aps.app.Money, aps.app.Money, aps.cpnMchinAcctRlt.PayTyp, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Reason).InnerXml;
                            break;
                        case Enum_ChannelType.威富通V2:
                            result = new NORVADEX.Pay.EvroLin.SwiftpassV2.Submit(actCfg).Cancel(aps.app.OrderId, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Pay_nd, aps.app.Cancel_Id, aps.app.Money).InnerXml;
                            break;
                        case Enum_ChannelType.ShuLetterPay:
                            result = new NORVADEX.Pay.EvroLin.ShuLetterPay.Submit(actCfg, aps.app.Rec_organ).Cancel(aps.app.OrderId, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Pay_nd, aps.app.Cancel_Id, aps.app.Money).InnerXml;
                            break;
                        case Enum_ChannelType.TFBankPay:
                            result = new NORVADEX.Pay.EvroLin.TFBankPay.Submit(actCfg, aps.app.Rec_organ).Cancel(aps.app.OrderId, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Pay_nd, aps.app.Cancel_Id, aps.app.Money).InnerXml;
                            break;
                        case Enum_ChannelType.CrmPosCard:
                            result = new NORVADEX.Pay.EvroLin.VellelixPosCard.Submit(actCfg).Cancel(aps.cpnMchinAcctRlt.PayTyp, aps.app.OrderId, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Pay_nd, aps.app.Cancel_Id, aps.app.Money).InnerXml;
                            break;
                        case Enum_ChannelType.富友综合:
                            result = new NORVADEX.Pay.EvroLin.Fuiou.Submit(actCfg, aps.app.Rec_organ).Cancel(aps.cpnMchinAcctRlt.PayTyp, aps.app.OrderId, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Pay_nd, aps.app.Cancel_Id, aps.app.Money).InnerXml;
                            break;
                        case Enum_ChannelType.劳卡:
                            result = new NORVADEX.Pay.EvroLin.Lcsw.Submit(actCfg, aps.app.Rec_organ).Cancel(aps.cpnMchinAcctRlt.PayTyp, aps.app.OrderId, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Pay_nd, aps.app.Cancel_Id, aps.app.Money).InnerXml;
                            break;
                        case Enum_ChannelType.YNNX:
                            result = new NORVADEX.Pay.EvroLin.YNNX.Submit(actCfg, aps.app.Rec_device).Cancel(aps.cpnMchinAcctRlt.PayTyp, aps.app.OrderId, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Pay_nd, aps.app.Cancel_Id, aps.app.Money).InnerXml;
                            break;
                        case Enum_ChannelType.YouLian:
                            // Only order id, resolved pay type and device are sent.
                            result = new NORVADEX.Pay.EvroLin.YouLian.Submit(actCfg).Cancel(aps.app.OrderId, aps.cpnMchinAcctRlt.PayTyp, aps.app.Rec_device).InnerXml;
                            break;
                        case Enum_ChannelType.XY升钱包支付:
                            // Money is passed once as is and once cast to decimal, and the JSON
                            // payment record from the request is passed along.
                            result = new NORVADEX.Pay.EvroLin.XYSQB.Submit(actCfg, aps.app.Rec_organ, aps.app.Rec_device).Refund(aps.app.Cancel_Id, aps.app.OrderId, aps.app.Pay_nd, aps.app.Money, (decimal)aps.app.Money, "", aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, "", aps.app.payRcdjson).InnerXml;
                            break;
                        case Enum_ChannelType.ChinaUms:
                            // This client returns a string directly, keyed by Pay_nd rather than
                            // by order id.
                            result = new NORVADEX.Pay.EvroLin.ChinaUms.Main(actCfg).Cancel(aps.app.Pay_nd, aps.app.Rec_organ, aps.app.Rec_device, 0, aps.cpnMchinAcctRlt.PayTyp);
                            break;
                        case Enum_ChannelType.云闪付:
                            result = new NORVADEX.Pay.EvroLin.UnionPay.Main(actCfg).Cancel(aps.app.Cancel_Id, aps.app.Pay_nd, aps.app.OrderId, aps.app.Money, aps.app.Rec_device);
                            break;
                        case Enum_ChannelType.威富通支付直连:
                            result = new NORVADEX.Pay.EvroLin.SwiftPass.MainV2(actCfg).cancel(aps.app.OrderId);
                            break;
                        case Enum_ChannelType.QrCodePay:
                            result = new NORVADEX.Pay.EvroLin.QrCodePay.Main(actCfg).Cancel(aps.app.OrderId, aps.app.Pay_nd, aps.app.Rec_device);
                            break;
                        case Enum_ChannelType.建设银行:
                            // The auth code comes from pr, which carries one only when a stored
                            // record or the channel record supplied it.
                            result = new NORVADEX.Pay.EvroLin.CCBPay.Main(actCfg).Cancel(pr.AuthCode, aps.app.OrderId, aps.cpnMchinAcctRlt.PayTyp, aps.app.Rec_device, aps.app.Rec_organ);
                            break;
                        case Enum_ChannelType.PlutusPay:
                            result = new NORVADEX.Pay.EvroLin.PlutusPay.Submit(actCfg).Cancel(aps.app.OrderId, aps.app.Rec_organ, aps.app.Rec_device).InnerXml;
                            break;
                        case Enum_ChannelType.HsPay:
                            result = new NORVADEX.Pay.EvroLin.HsPay.Submit(actCfg, aps.app.Rec_organ).Cancel(aps.app.OrderId, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Cancel_Id, aps.cpnMchinAcctRlt.PayTyp).InnerXml;
                            break;
                        case Enum_ChannelType.GRG:
                            result = new NORVADEX.Pay.EvroLin.GRGBankingPay.Submit(actCfg).Cancel(aps.app.OrderId, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Cancel_Id, aps.cpnMchinAcctRlt.PayTyp, aps.app.Money).InnerXml;
                            break;
                        case Enum_ChannelType.SJPay:
                            result = new NORVADEX.Pay.EvroLin.SJPay.Submit(aps.app.Rec_organ, actCfg).Cancel(aps.app.OrderId, aps.app.Pay_nd, aps.app.Money).InnerXml;
                            break;
                        case Enum_ChannelType.NXPay:
                            // Money is divided by 100 before sending, so 1250 becomes 12.50m;
                            // prRefund is passed by ref, so the channel call can replace it.
                            result = new PayBLL.NXPay.Submit(actCfg, aps.app.Rec_organ).Refund(aps.app.Cancel_Id, aps.app.OrderId, Convert.ToDecimal(aps.app.Money) / 100m, aps.cpnMchinAcctRlt.PayTyp, aps.app.Reason, ref prRefund).InnerXml;
                            break;
                        case Enum_ChannelType.MeldeNo:
                            result = new PayBLL.MeldeNo.Submit(actCfg, aps.app.Rec_organ, aps.app.OrderId).Refund(aps.app.Cancel_Id, aps.app.OrderId, aps.app.Money, ref prRefund).InnerXml;
                            break;
                        case Enum_ChannelType.PRIVONEXPay:
                            result = new PayBLL.PRIVONEXPay.Submit(actCfg, aps.app.Rec_organ, aps.app.Rec_device).Refund(aps.app.Cancel_Id, aps.app.OrderId, aps.app.Pay_nd, aps.app.Money, aps.app.Money, aps.cpnMchinAcctRlt.PayTyp, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Reason, ref prRefund).InnerXml;
                            break;
                        case Enum_ChannelType.XFPay:
                            // This case sends pr.PayTyp, the pay type on the cancel record, rather
                            // than the resolved account's PayTyp; the record rebuilt from the
                            // request does not set PayTyp.
                            result = new NORVADEX.Pay.EvroLin.XFPay.Submit(actCfg).Refund(pr.PayTyp, aps.app.Cancel_Id, aps.app.OrderId, aps.app.Pay_nd, aps.app.Money, aps.app.Money, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Reason).InnerXml;
                            break;
                        case Enum_ChannelType.抖音:
                        case Enum_ChannelType.抖音团购:
                        case Enum_ChannelType.抖音来客:
                            // The three 抖音 channel values share one client; it takes Refund_id
                            // instead of Cancel_Id, the discountable amount cast to decimal,
                            // pr.TransID and the JSON payment record, with true as the last
                            // argument.
                            result = new NORVADEX.Pay.EvroLin.DouYin.Submit(aps.app.Rec_organ, actCfg).Refund(aps.app.OrderId, aps.app.Refund_id, aps.app.Pay_nd, aps.app.Money, (decimal)aps.app.DiscountableMoney, pr.TransID, aps.app.payRcdjson, true).InnerXml;
                            break;
                        case Enum_ChannelType.美团点评:
                            // Both the record's CpnID and the request's company id and area go to
                            // the client constructor.
                            result = new NORVADEX.Pay.EvroLin.MeiTuandianping.Submit(aps.app.Rec_organ, actCfg, pr.CpnID, aps.app.CpnId, aps.app.Area).Refund(aps.app.OrderId, aps.app.Cancel_Id, aps.app.Pay_nd, aps.app.Money, (decimal)aps.app.DiscountableMoney).InnerXml;
                            break;
                        case Enum_ChannelType.美团点评V2:
                            result = new NORVADEX.Pay.EvroLin.MeiTuandianping.SubmitV2(aps.app.Rec_organ, aps.app.Rec_device, actCfg).Refund(aps.app.OrderId, aps.app.Cancel_Id, aps.app.Pay_nd, aps.app.Money, (decimal)aps.app.DiscountableMoney).InnerXml;
                            break;
                        case Enum_ChannelType.JYPay:
                            // pr.PayTyp and pr.AuthCode are sent, so what this channel receives
                            // depends on which lookup path built pr.
                            result = new NORVADEX.Pay.EvroLin.JYPay.Submit(aps.app.Rec_organ, aps.app.Rec_device, actCfg).Refund(aps.app.Cancel_Id, aps.app.OrderId, aps.app.Pay_nd, aps.app.Money, aps.app.Money, pr.PayTyp, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Reason, pr.AuthCode).InnerXml;
                            break;
                        case Enum_ChannelType.GFPay:
                            result = new NORVADEX.Pay.EvroLin.GFPay.Submit(aps.app.Rec_organ, aps.app.Rec_device, actCfg).Refund(aps.app.Cancel_Id, aps.app.OrderId, aps.app.Pay_nd, aps.app.Money, aps.app.Money, pr.PayTyp, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Reason).InnerXml;
                            break;
                        case Enum_ChannelType.JDDPay:
                            result = new NORVADEX.Pay.EvroLin.JDDPay.Submit(aps.app.Rec_organ, actCfg).Refund(aps.app.Cancel_Id, aps.app.OrderId, aps.app.Pay_nd, aps.app.Money, aps.app.Money, pr.PayTyp, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Reason).InnerXml;
                            break;
                        case Enum_ChannelType.BOCZF:
                            result = new NORVADEX.Pay.EvroLin.BOCPay.Submit(aps.app.Rec_organ, actCfg).Refund(aps.app.Cancel_Id, aps.app.OrderId, aps.app.Pay_nd, aps.app.Money, aps.app.Money, pr.PayTyp, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Reason).InnerXml;
                            break;
                        case Enum_ChannelType.RSCard:
                            result = new NORVADEX.Pay.EvroLin.RSCard.Submit(aps.app.Rec_organ, actCfg).Refund(aps.app.Cancel_Id, aps.app.OrderId, aps.app.Pay_nd, aps.app.Money, aps.app.Money, pr.PayTyp, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Reason).InnerXml;
                            break;
                        case Enum_ChannelType.PAYCOOPLUS:
                            result = new NORVADEX.Pay.EvroLin.PAYCOOPLUS.Submit(aps.app.Rec_organ, actCfg).Refund(aps.app.Cancel_Id, aps.app.OrderId, aps.app.Pay_nd, aps.app.Money, aps.app.Money, pr.PayTyp, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Reason).InnerXml;
                            break;
                        case Enum_ChannelType.HHAPAY:
                            result = new NORVADEX.Pay.EvroLin.HHAPAY.Submit(aps.app.Rec_organ, actCfg).Refund(aps.app.Cancel_Id, aps.app.OrderId, aps.app.Pay_nd, (decimal)aps.app.Money, (decimal)aps.app.Money, pr.PayTyp, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Reason).InnerXml;
                            break;
                        case Enum_ChannelType.CDRCB:
                            result = new NORVADEX.Pay.EvroLin.CDRCB.Submit(aps.app.Rec_organ, actCfg).Refund(aps.app.Cancel_Id, aps.app.OrderId, aps.app.Pay_nd, aps.app.Money, aps.app.Money, pr.PayTyp, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man).InnerXml;
                            break;
                        case Enum_ChannelType.FshowsPay:
                            result = new NORVADEX.Pay.EvroLin.FshowsPay.Submit(actCfg).Refund(pr.PayTyp, aps.app.Cancel_Id, aps.app.OrderId, aps.app.Pay_nd, aps.app.Money, aps.app.Money, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Reason).InnerXml;
                            break;
                        case Enum_ChannelType.BestPay:
                            result = new NORVADEX.Pay.EvroLin.BestPay.Submit(aps.app.Rec_organ, aps.app.Rec_device, actCfg).Refund(aps.cpnMchinAcctRlt.PayTyp, aps.app.Cancel_Id, aps.app.OrderId, aps.app.Pay_nd, aps.app.Money, aps.app.Money, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Reason).InnerXml;
                            break;
                        case Enum_ChannelType.FwchuangPay:
                            result = new NORVADEX.Pay.EvroLin.FwchuangPay.Submit(actCfg).Refund(pr.PayTyp, aps.app.Cancel_Id, aps.app.OrderId, aps.app.Pay_nd, aps.app.Money, aps.app.Money, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Reason).InnerXml;
                            break;
                        case Enum_ChannelType.Byod51:
                            result = new NORVADEX.Pay.EvroLin._51byodPay.Submit(actCfg).Refund(aps.cpnMchinAcctRlt.PayTyp, aps.app.Cancel_Id, aps.app.OrderId, aps.app.Pay_nd, aps.app.Money, aps.app.Money, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Reason).InnerXml;
                            break;
                        case Enum_ChannelType.YiPay:
                            // The response's ToString text is loaded into ls_xmlslm, an
                            // XmlDocument held elsewhere in this class, and its InnerXml becomes
                            // result.
                            ls_xmlslm.LoadXml(new NORVADEX.Pay.EvroLin.YiPay.Submit(actCfg).Refund(aps.cpnMchinAcctRlt.PayTyp, aps.app.Cancel_Id, aps.app.OrderId, aps.app.Pay_nd, aps.app.Money, aps.app.Money, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Reason, ref prRefund).ToString());
                            result = ls_xmlslm.InnerXml;
                            break;
                        case Enum_ChannelType.钛觅微信支付:
                            result = new NORVADEX.Pay.EvroLin.TaiMi.Submit(aps.app.Rec_organ, actCfg).Refund(aps.app.OrderId, aps.app.Cancel_Id, aps.app.Money, aps.app.Money).InnerXml;
                            break;
                        case Enum_ChannelType.JXNSH:
                            result = new NORVADEX.Pay.EvroLin.JXNSH.Submit(aps.app.Rec_organ, actCfg).Refund(aps.app.OrderId, aps.app.Cancel_Id, aps.app.Money, aps.app.Money, ref prRefund).InnerXml;
                            break;
                        case Enum_ChannelType.HXTPay:
                            result = new NORVADEX.Pay.EvroLin.HXTPay.Submit(aps.app.Rec_organ, actCfg).Refund(aps.app.Cancel_Id, aps.app.OrderId, aps.app.Pay_nd, aps.app.Money, aps.app.Money, aps.app.Auth_type, aps.app.Rec_organ, aps.app.CpnId, aps.app.Area, aps.app.payRcdjson).InnerXml;
                            break;
                        case Enum_ChannelType.IxdaNo:
                            // Both amounts are divided by 100 before sending, so 500 becomes
                            // 5.00m, and the request's goods info is passed along.
                            result = new NORVADEX.Pay.EvroLin.IxdaNo.Submit(aps.app.Rec_organ, actCfg).Refund(aps.app.OrderId, aps.app.Cancel_Id, Convert.ToDecimal(aps.app.Money) / 100m, Convert.ToDecimal(aps.app.Money) / 100m, aps.app.Goods_info).InnerXml;
                            break;
                        case Enum_ChannelType.PRIRODORPay:
                            // The first amount is Money cast to decimal unchanged and the second
                            // is divided by 100, so Money 500 sends 500 and 5.00.
                            result = new NORVADEX.Pay.EvroLin.PRIRODORPay.Submit(actCfg, aps.app.Rec_organ).Refund(aps.app.Cancel_Id, aps.app.OrderId, aps.app.Pay_nd, (decimal)aps.app.Money, Convert.ToDecimal(aps.app.Money) / 100m, aps.cpnMchinAcctRlt.PayTyp, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Reason).InnerXml;
                            break;
                        case Enum_ChannelType.HNNXPay:
                            // Same amount handling as the case above, and the JSON payment record
                            // from the request is passed as well.
                            result = new NORVADEX.Pay.EvroLin.HNNXPay.Submit(actCfg, aps.app.Rec_organ, aps.app.Rec_device).Refund(aps.app.Cancel_Id, aps.app.OrderId, aps.app.Pay_nd, (decimal)aps.app.Money, Convert.ToDecimal(aps.app.Money) / 100m, aps.cpnMchinAcctRlt.PayTyp, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Reason, aps.app.payRcdjson).InnerXml;
                            break;
                        case Enum_ChannelType.TrustPay:
                            // Both amounts are divided by 100, so 1999 becomes 19.99m in each
                            // position.
                            result = new NORVADEX.Pay.EvroLin.TrustPay.Submit(actCfg, aps.app.Rec_organ).Refund(aps.app.Cancel_Id, aps.app.OrderId, aps.app.Pay_nd, Convert.ToDecimal(aps.app.Money) / 100m, Convert.ToDecimal(aps.app.Money) / 100m, aps.cpnMchinAcctRlt.PayTyp, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Reason).InnerXml;
                            break;
                        case Enum_ChannelType.ExternalPay:
                            result = new NORVADEX.Pay.EvroLin.ExternalPay.Submit(actCfg, aps.app.Rec_organ).Refund(aps.app.Cancel_Id, aps.app.OrderId, aps.app.Pay_nd, Convert.ToDecimal(aps.app.Money) / 100m, Convert.ToDecimal(aps.app.Money) / 100m, aps.cpnMchinAcctRlt.PayTyp, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Reason).InnerXml;
                            break;
                        case Enum_ChannelType.CmbchinaPay:
                            result = new NORVADEX.Pay.EvroLin.CmbchinaPay.Submit(actCfg, aps.app.Rec_organ).Refund(aps.app.Cancel_Id, aps.app.OrderId, aps.app.Pay_nd, (decimal)aps.app.Money, (decimal)aps.app.Money, aps.cpnMchinAcctRlt.PayTyp, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Reason, aps.app.payRcdjson).InnerXml;
                            break;
                        case Enum_ChannelType.KuDianVip:
                            result = new NORVADEX.Pay.EvroLin.KuDianVip.Submit(actCfg, aps.app.Rec_device, aps.cpnMchinAcctRlt.PayTyp).Refund(aps.app.Cancel_Id, aps.app.OrderId, aps.app.Pay_nd, (decimal)aps.app.Money, (decimal)aps.app.Money, aps.cpnMchinAcctRlt.PayTyp, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Reason).InnerXml;
                            break;
                        case Enum_ChannelType.CmbPayBtoC:
                            result = new NORVADEX.Pay.EvroLin.CmbPayBtoC.Submit(actCfg, aps.app.Rec_organ).Refund(aps.app.Cancel_Id, aps.app.OrderId, aps.app.Pay_nd, aps.app.Money, aps.app.Money, aps.cpnMchinAcctRlt.PayTyp, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Reason).InnerXml;
                            break;
                        case Enum_ChannelType.BankComm:
                            result = new NORVADEX.Pay.EvroLin.BankComm.Submit(actCfg, aps.app.Rec_organ).Refund(aps.app.Cancel_Id, aps.app.OrderId, aps.app.Pay_nd, aps.app.Money, (decimal)aps.app.Money, aps.cpnMchinAcctRlt.PayTyp, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Reason).InnerXml;
                            break;
                        case Enum_ChannelType.BMPPay:
                            result = new NORVADEX.Pay.EvroLin.BMPPay.Submit(actCfg).Refund(aps.app.Cancel_Id, aps.app.OrderId, aps.app.Pay_nd, aps.app.Money, aps.app.Money, aps.cpnMchinAcctRlt.PayTyp, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Reason).InnerXml;
                            break;
                        case Enum_ChannelType.BMPPayRSA:
                            result = new NORVADEX.Pay.EvroLin.BMPPayRSA.Submit(actCfg, aps.app.Rec_organ).Refund(aps.app.Cancel_Id, aps.app.OrderId, aps.app.Pay_nd, aps.app.Money, aps.app.Money, aps.cpnMchinAcctRlt.PayTyp, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Reason).InnerXml;
                            break;
                        case Enum_ChannelType.LZBank:
                            result = new NORVADEX.Pay.EvroLin.LZBank.Submit(actCfg, aps.app.Rec_organ).Refund(aps.app.Cancel_Id, aps.app.OrderId, aps.app.Pay_nd, (decimal)aps.app.Money, (decimal)aps.app.Money, aps.cpnMchinAcctRlt.PayTyp, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Reason).InnerXml;
                            break;
                        case Enum_ChannelType.UNBankMerchant:
                            // The company id, area and JSON payment record from the request go to
                            // the refund call.
                            result = new NORVADEX.Pay.EvroLin.UNBankMerchant.Submit(actCfg, aps.app.Rec_organ).Refund(aps.app.OrderId, aps.app.Cancel_Id, aps.app.Money, (decimal)aps.app.Money, aps.app.CpnId, aps.app.Area, aps.app.payRcdjson).InnerXml;
                            break;
                        case Enum_ChannelType.CCBCPAYMIS:
                            result = new NORVADEX.Pay.EvroLin.CCBCPAYMIS.Submit(aps.app.Rec_organ, actCfg).Refund(aps.app.OrderId, aps.app.Pay_nd, aps.app.Cancel_Id, aps.app.Money, (decimal)aps.app.Money, aps.app.Rec_organ, aps.app.Rec_device).InnerXml;
                            break;
                        case Enum_ChannelType.Platform:
                            result = new NORVADEX.Pay.EvroLin.Platform.Submit(aps.app.Rec_organ, actCfg).Refund(aps.app.Cancel_Id, aps.app.OrderId, aps.app.Pay_nd, aps.app.Money, aps.app.Money, aps.app.Auth_type, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Reason).InnerXml;
                            break;
                        case Enum_ChannelType.XYNS:
                            result = new NORVADEX.Pay.EvroLin.XYNS.Submit(actCfg, aps.app.Rec_device).Refund(aps.app.Cancel_Id, aps.app.OrderId, aps.app.Pay_nd, aps.app.Money, aps.app.Money, aps.app.Auth_type, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man).InnerXml;
                            break;
                        case Enum_ChannelType.RALVAREN:
                            result = new NORVADEX.Pay.EvroLin.RALVAREN.Submit(actCfg, aps.app.Rec_device).Refund(aps.app.Cancel_Id, aps.app.OrderId, aps.app.Pay_nd, aps.app.Money, (decimal)aps.app.Money, aps.app.Auth_type, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Reason).InnerXml;
                            break;
                        case Enum_ChannelType.SOLVEFEN:
                            result = new NORVADEX.Pay.EvroLin.SOLVEFEN.Submit(actCfg, aps.app.Rec_organ).Cancel(aps.app.Cancel_Id, aps.app.OrderId, aps.app.Pay_nd).InnerXml;
                            break;
                        case Enum_ChannelType.BestpayOffline:
                            result = new NORVADEX.Pay.EvroLin.BestpayOffline.Submit(actCfg, aps.app.Rec_organ, aps.app.Rec_device).Cancel(aps.app.OrderId, aps.app.Pay_nd).InnerXml;
                            break;
                        case Enum_ChannelType.TongLianCard:
                            result = new NORVADEX.Pay.EvroLin.TongLianCard.Submit(actCfg, aps.app.Rec_organ, aps.app.Rec_device, aps.app.payRcdjson).Cancel(aps.app.Cancel_Id, aps.app.OrderId, aps.app.Pay_nd).InnerXml;
                            break;
                        case Enum_ChannelType.DORTATECGiftCard:
                            result = new NORVADEX.Pay.EvroLin.DORTATECGiftCard.Submit(actCfg, aps.app.Rec_organ).Cancel(aps.app.Cancel_Id, aps.app.Auth_type, aps.app.OrderId, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Rec_man, aps.app.Pay_nd, aps.app.Money).InnerXml;
                            break;
                        case Enum_ChannelType.JHNSH:
                            result = new NORVADEX.Pay.EvroLin.JHNSH.Submit(actCfg, aps.app.Rec_organ).Cancel(aps.app.OrderId, aps.app.Pay_nd).InnerXml;
                            break;
                        case Enum_ChannelType.JLPayV5:
                            result = new NORVADEX.Pay.EvroLin.JLPayV5.Submit(actCfg, aps.app.Rec_organ, aps.app.Rec_device).Cancel(aps.app.OrderId, aps.app.Pay_nd).InnerXml;
                            break;
                        case Enum_ChannelType.CmbcPay:
                            // The refund entity takes Refund_id as its sequence number, Money as
                            // text, the fixed note "退款" and the request's reason.
                            result = new NORVADEX.Pay.EvroLin.CmbcPay.CmbcMain(actCfg).RefundOrder(new NORVADEX.Pay.EvroLin.CmbcPay.CmbcRefundEntity() { merchantSeq = aps.app.Refund_id, orderAmount = aps.app.Money.ToString(), orderNote = "退款", reserve = aps.app.Reason }, aps.app.Cancel_Id, aps.app.OrderId, aps.app.Pay_nd).InnerXml;
                            break;
                        case Enum_ChannelType.UnicomPay:
                            // The record's pay type "08001" selects the main client; any other
                            // value uses the certificate client, which also receives that pay
                            // type.
                            if (pr.PayTyp.Equals("08001"))
                            {
                                result = new NORVADEX.Pay.EvroLin.UnicomPay.UnicomPayMain(actCfg).RefundOrder(aps.app.Cancel_Id, aps.app.OrderId, aps.app.Rec_device, aps.app.Pay_nd, aps.app.Money, aps.app.Rec_organ).InnerXml;
                            }
                            else
                            {
                                result = new NORVADEX.Pay.EvroLin.UnicomPay.UnicomCertificate(actCfg).Refund(aps.app.Cancel_Id, aps.app.OrderId, aps.app.Money.ToString(), aps.app.Reason, pr.PayTyp).InnerXml;
                            }
                            break;
                        case Enum_ChannelType.ChinaMobilePay:
                            // An empty string is passed in the second position.
                            result = new NORVADEX.Pay.EvroLin.ChinaMobilePay.ChinaMobilePayMain(actCfg).Refund(aps.app.Cancel_Id, "", aps.app.OrderId, aps.app.Money, aps.app.Pay_nd).InnerXml;
                            break;
                        case Enum_ChannelType.Cashsell:
                            result = new NORVADEX.Pay.EvroLin.Cashsell.CashsellMain(actCfg).Refund(aps.app.Cancel_Id, aps.app.OrderId, aps.app.Pay_nd, aps.app.Money, aps.app.Rec_organ, aps.app.Rec_device, aps.app.Reason).InnerXml;
                            break;
                        case Enum_ChannelType.SwiftPassPay:
                            // Money is converted to double for both amounts, with the same
                            // conversion below for the second client class.
                            result = new NORVADEX.Pay.EvroLin.SwiftPass.SwiftPassPay(actCfg).ReturnOrder(aps.app.OrderId, aps.app.Pay_nd, aps.app.Cancel_Id, Convert.ToDouble(aps.app.Money), Convert.ToDouble(aps.app.Money), "", aps.app.Rec_organ).InnerXml;
                            break;
                        case Enum_ChannelType.SwiftPassSpdb:
                            result = new NORVADEX.Pay.EvroLin.SwiftPassSpdb.SwiftPassPay(actCfg).ReturnOrder(aps.app.OrderId, aps.app.Pay_nd, aps.app.Cancel_Id, Convert.ToDouble(aps.app.Money), Convert.ToDouble(aps.app.Money), "", aps.app.Rec_organ).InnerXml;
                            break;
                        case Enum_ChannelType.WeiZhongPay:
                            // This call receives no order or amount data beyond what the client
                            // was built from in actCfg.
                            result = new NORVADEX.Pay.EvroLin.WeiZhongPay.BaiduWallet(actCfg).WeiZhongRefund().InnerXml;
                            break;
                        case Enum_ChannelType.YouBabePay:
                            // From here most cases return a string directly rather than an XML
                            // document, so result is assigned without InnerXml.
                            result = new NORVADEX.Pay.EvroLin.YouBabePay.PayMain(actCfg).RefundOrder(aps.app.Cancel_Id, aps.app.OrderId, aps.app.Money, aps.cpnMchinAcctRlt.PayTyp, aps.app.Rec_organ);
                            break;
                        case Enum_ChannelType.福建厦门充值:
                            result = new NORVADEX.Pay.EvroLin.XMEasyPay.XMEasyPayMain(actCfg).Refund(aps.app.OrderId, aps.app.Cancel_Id, aps.app.Money, aps.app.Pay_nd, aps.app.Rec_device, aps.app.Rec_man, aps.app.Rec_organ);
                            break;
                        case Enum_ChannelType.微众银行微信:
                            result = new NORVADEX.Pay.EvroLin.WeBankPay.Main(actCfg).Refund(aps.app.Cancel_Id, aps.app.Pay_nd, aps.app.OrderId, aps.app.Money, aps.app.Reason);
                            break;
                        case Enum_ChannelType.NewGreen:
                            result = new NORVADEX.Pay.EvroLin.NewGreen.Main(actCfg).Refund(aps.app.Cancel_Id, aps.app.OrderId, aps.app.Money, aps.app.Reason);
                            break;
                        case Enum_ChannelType.ChinaUmsv2:
                            result = new NORVADEX.Pay.EvroLin.ChinaUmsv2.Main(actCfg).Refund(aps.app.Cancel_Id, aps.app.OrderId, aps.app.Pay_nd, aps.app.Money, aps.app.Rec_organ, aps.app.Rec_device, 0, aps.cpnMchinAcctRlt.PayTyp);
                            break;
                        case Enum_ChannelType.QinGJPay:
                            result = new NORVADEX.Pay.EvroLin.QinGJPay.Main(actCfg).Refund(aps.app.Cancel_Id, aps.app.OrderId, aps.app.Pay_nd, aps.app.Money);
                            break;
                        case Enum_ChannelType.NewBestPay:
                            result = new NORVADEX.Pay.EvroLin.NewBestPay.Main(actCfg).Refund(aps.app.Cancel_Id, aps.app.OrderId, aps.app.Money, aps.app.Rec_man, aps.app.Rec_organ, aps.app.payRcdjson);
                            break;
                        case Enum_ChannelType.ZYBank:
                            result = new NORVADEX.Pay.EvroLin.ZYBank.Submit(aps.app.Rec_organ, actCfg).Refund(aps.app.OrderId, aps.app.Cancel_Id, aps.app.Money, (decimal)aps.app.Money).InnerXml;
                            break;
                        default:
                            // Any channel without a case, including a null channel from an
                            // unresolved account, throws here and the final fields of pr are left
                            // unset.
                            throw new Exception("当前渠道暂不支持撤销接口");
                    }
                }
                // The status comes from the channel's response text: 已退款 when IsBsinessSuccess
                // accepts result, otherwise 交易失败, and the message is taken from the same text.
                pr.Stt = aps.app.IsBsinessSuccess(result) ? Enum_PayStatuss.已退款 : Enum_PayStatuss.交易失败;
                pr.Msg = aps.app.GetErrorMsg(result);
                pr.ResDt = DateTime.Now;
                // Channel, pay type and config are set from the resolved account last, so the
                // record reflects the account the cancel was sent through even when pr came from a
                // stored payment record.
                pr.PayChannel = aps.cpnMchinAcctRlt == null ? null : EnumHelper.GetValueToString(aps.cpnMchinAcctRlt.PayChannel, 5);
                pr.PayTyp = aps.cpnMchinAcctRlt?.PayTyp;
                pr.ActCfg = aps.cpnMchinAcctRlt?.ActCfg;
            }
        }
        #endregion
    }
}
