/*
 * Works out which merchant account, channel and pay type an order was paid through, asks that
 * channel's provider client for the order's status, and writes the outcome into the shared
 * InquireContext fields. QueryOrderStatus first settles on a CpnActMchinRcd, taken from polling
 * data, the local front-end log, MySQL, the cloud pay-channel record, the polling JSON or the
 * Auth_type code. It then builds the QueryRecord pr to match. The record's ActCfg becomes
 * filename, either as it is or rebuilt as an XML config from a remote key list. The channel then
 * picks one provider call whose reply text lands in result, and status, message, channel, pay
 * type, transaction number, actid and bancrd are all derived from that reply and the resolved
 * account.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Xml;

using Newtonsoft.Json;

using NORVADEX.Pay.EvroLin.WeixinPay;
using NORVADEX.Pay.EvroLin.PayRecord;
using Common;
using Common.Enums;
using System.Net.Http;
using PayModel.DTOPayModel;
using PayModel;
using LitJson;

namespace PayBLL
{
    public partial class PayWebSubmit : PayModel.Base.PayBase
    {
    private sealed partial class InquireContext
    {
        /// <summary>
        /// Returns nothing; all of its output goes into context fields: pr, cpnMchinAcctRlt,
        /// filename, result, ordertime, actid and bancrd. Rec_device, Rec_organ and Auth_code are
        /// also written on the paths that load a stored order. Its inputs are fields as well,
        /// chiefly Auth_type, OrderId, CpnId, Area, Pay_nd, payRcdjson, Ispolling and isteturn. The
        /// parameter x is touched only once, to set Success.
        /// </summary>
        private void QueryOrderStatus(TipResult x)
        {
            // Success is set up front. Every failure path below throws instead of clearing it, so
            // the caller must treat an exception as the failure signal.
            x.Success = true;          

            
            // Auth_type is read by position further down: chars 2–6 give the channel and chars 7–9
            // give the pay type, so Substring(7, 3) needs at least 10 characters. Shorter codes
            // are rejected here with a readable message instead of failing later with
            // ArgumentOutOfRangeException.
            if (Auth_type.Length < 10) 
            {
                // Codes longer than 10 characters pass this check. This method slices only
                // characters 2 through 9, though several provider calls below receive the whole
                // Auth_type string. The throw happens before any config or record is loaded, so
                // none of the context fields this method writes has changed yet.
                throw new Exception(Auth_type+"当前支付代码错误,请检查收银机传递的支付代码,新前置机支付代码长度为10位");
            }
            // This company/area config is the fallback source for the merchant records, for CpnId
            // when the resolved record has none, and for the settlement account looked up at the
            // end.
            PayModel.ActCfg actCfg = PayLogHelper.GetActCfg(CpnId, Area, IsOnline);
            // Stays null unless the local front-end log holds the order. After the lookup it is
            // read once more, to decide whether pr is rebuilt from the logged record by the type
            // mapper.
            NORVADEX.Pay.EvroLin.PayRecord.PayRecord oldpr = null;
            // A fresh QueryRecord has an empty PayID, and the check after the lookup relies on
            // that. Paths that never set PayID are rebuilt there from cpnMchinAcctRlt: polling, a
            // MySQL hit, the polling JSON, or a record the caller set beforehand. Paths that do
            // set PayID keep what they put into pr.
            pr = new QueryRecord();
            // When polling, the channel and pay type come straight from Auth_type. For example,
            // with a 10-char code, chars 2..6 are parsed as the Enum_ChannelType name and chars
            // 7..9 as the Enum_AuthType name. Enum.Parse throws if either is not a defined name or
            // number.
            if (Ispolling)
            {
                //Auth_cde编码标准: 第一个字节，线下00输入、线上01扫描，第二二三字节地址 第四五六七八支付通道，第九字节支付、第十字节退货

                Enum_ChannelType way = (Enum_ChannelType)Enum.Parse(typeof(Enum_ChannelType), Auth_type.Substring(2, 5));
                // paytype is an Enum_AuthType value. Just below it is turned back into a
                // 3-character string with GetValueToString(3), the same width as the slice it came
                // from.
                Enum_AuthType paytype = (Enum_AuthType)Enum.Parse(typeof(Enum_AuthType), Auth_type.Substring(7, 3));
                // The Act, ActCfg, PayTyp and PayChannel of act are read directly below, so on the
                // polling path the lookup must return a record for this pay type and channel pair.
                DynamoDB.CpnActMchinRcd act = GetCpnActMchinRcdPoing(paytype, way);
                // Setting cpnMchinAcctRlt here makes the lookup block below skip entirely, so
                // polling never reads local, MySQL or cloud records.
                cpnMchinAcctRlt = new PayModel.DBPayModel.CpnActMchinRcd()
                {
                    PayTyp = act.PayTyp.GetValueToString(3),
                    PayChannel = act.PayChannel,
                    ActCfg = act.ActCfg,
                    Act = act.Act
                };
            }
            // The lookup order is the local front-end log, then MySQL, then the cloud pay-channel
            // record, then the polling JSON or the Auth_type code. Each later source is tried only
            // when every earlier one returned nothing. If cpnMchinAcctRlt was already set, no
            // source is consulted.
            if (cpnMchinAcctRlt == null)
            {
                //本地前置机是否有订单支付记录
                oldpr = new PayLogHelper().ReadLocalPaylogs(OrderId);

                // A logged record wins outright. The else branch further down copies its device,
                // organ, auth code, amount and channel into the context, and MySQL and the cloud
                // lookup are not consulted.
                if (oldpr == null)
                {
                    #region 本地库订单查询方式

                    // msg is filled by RedActToMysql through ref but is not read again in this
                    // method.
                    string msg = "";
                    //如果本地查询不出来 ，就去Mysql查询
                    PayModel.DBPayModel.CpnActMchinRcd actCache = new PayLogHelper().RedActToMysql(OrderId, CpnId, Area, ref msg);
                    // A MySQL hit is used as-is (see the else branch), and the cloud record is
                    // never read.
                    if (actCache == null)
                    {
                        // The cloud record is keyed by company, area and order. Its RecDevice,
                        // OrgID, AuthCode, Amt, PayChannel, PayTyp and Act are all read in the
                        // else branch below when Act is present.
                        var orderPayInfo = new AcctHelper().GetPayChannel(CpnId, Area, OrderId);
                        // A cloud record without an Act cannot name a merchant account, so it is
                        // treated the same as no record.
                        if (orderPayInfo == null || string.IsNullOrEmpty(orderPayInfo?.Act))
                        {
                            //payRcdjson 如果对象有值则说明是支付过程中的轮训操作
                            if (!string.IsNullOrEmpty(payRcdjson))
                            {
                                // Only three of its fields are used. AC is matched against
                                // configured Act values, EA becomes PayTyp padded to 3 characters,
                                // and EC becomes PayChannel. Malformed JSON makes
                                // DeserializeObject throw, which ends the query in the same way as
                                // the explicit throws.
                                var payjson = JsonConvert.DeserializeObject<PayRcdjson>(payRcdjson);
                                // The AC in the polling JSON is matched against the ordinary
                                // merchant records first. Only if none matches is it looked up
                                // among the activity channel rules.
                                var cpnmc = actCfg.cpnActMchinRcd.FirstOrDefault(a => a.Act == payjson.AC);
                                // FirstOrDefault returns the first match in list order. If two
                                // merchant records share an Act, the earlier one in
                                // actCfg.cpnActMchinRcd supplies ActCfg.
                                if (cpnmc == null) //说明是活动支付的订单
                                {
                                    // The activity rules are searched with the same Act key as the
                                    // merchant list. An account that appears in both lists is
                                    // therefore always resolved as an ordinary merchant record.
                                    var jsonRule = actCfg.actChannelCfgRul.FirstOrDefault(a => a.Act == payjson.AC);
                                    if (jsonRule != null)
                                    {
                                        // The pay type and channel come from the polling JSON (EA
                                        // padded to 3 chars, EC). Only ActCfg and Act come from
                                        // the activity rule.
                                        cpnMchinAcctRlt = new PayModel.DBPayModel.CpnActMchinRcd()
                                        {
                                            PayTyp = payjson.EA.GetValueToString(3),
                                            PayChannel = payjson.EC,
                                            ActCfg = jsonRule.ActCfg,
                                            Act = jsonRule.Act
                                        };
                                    }
                                    else {
                                        // Neither list has the Act, which is taken to mean the
                                        // activity has ended. The order cannot be routed, so the
                                        // query stops here.
                                        throw new Exception("当前订单属于活动订单支付,且活动已经到期,无法查询,请检查运营事件");
                                    }
                                  
                                   
                                }
                                else
                                {
                                    // The ordinary merchant record is used in the same shape as
                                    // the activity case. Pay type and channel still come from EA
                                    // and EC in the polling JSON, and cpnmc supplies only ActCfg
                                    // and Act.
                                    cpnMchinAcctRlt = new PayModel.DBPayModel.CpnActMchinRcd()
                                    {
                                        PayTyp = payjson.EA.GetValueToString(3),
                                        PayChannel = payjson.EC,
                                        ActCfg = cpnmc.ActCfg,
                                        Act = cpnmc.Act
                                    };
                                }
                            }
                            else
                            {

                                //Auth_cde编码标准: 第一个字节，线下00输入、线上01扫描，第二二三字节地址 第四五六七八支付通道，第九字节支付、第十字节退货
                                Enum_ChannelType cpayway = (Enum_ChannelType)Enum.Parse(typeof(Enum_ChannelType), Auth_type.Substring(2, 5));
                                // With no record anywhere, the channel from Auth_type chars 2–6
                                // decides. These two channels cannot be resolved without a stored
                                // record, so they end the query with a message for the till.
                                if (cpayway == Enum_ChannelType.微信支付)
                                {
                                    // Both throws in this if/else fire before pr gets a PayID or
                                    // any order data. The caller ends up with no query record
                                    // filled in, only the message text of the exception.
                                    throw new Exception(OrderId + "当前订单,退款通道为自动识别，无法进行退款操作！");
                                }
                                else if (cpayway == Enum_ChannelType.自动识别)
                                {
                                    // The message asks the till to retry later, which implies the
                                    // record is expected to appear after a delay.
                                    throw new Exception(OrderId + "查询失败，暂未获取到订单信息，请等待30秒后查询，");
                                }
                                else
                                {

                                    // Setting PayID here makes the rebuild block after the lookup
                                    // skip this path, and oldpr is null, so pr reaches the common
                                    // assignments holding only these fields. On this path
                                    // pr.PayTyp and pr.PayChannel stay unset until they are
                                    // written after the provider call.
                                    pr = new QueryRecord();
                                    pr.Dt = DateTime.Now;
                                    // H is the hour of Dt, from 0 to 23. For example, a query at
                                    // 14:05 stores 14.
                                    pr.H = pr.Dt.Hour;
                                    pr.RecDevice = Rec_device;
                                    pr.PayID = OrderId;
                                    pr.Typ = Enum_PayTyp.Query;
                                    // An empty TransID is only the starting value. The common
                                    // assignments after the lookup replace it with Pay_nd when the
                                    // till sent one.
                                    pr.TransID = "";
                                    pr.OrgID = Rec_organ;
                                    // This first pick matches on the channel alone. It is kept
                                    // only when the pay type parsed below turns out to be the
                                    // default value.
                                    var defActMchin = actCfg.cpnActMchinRcd.FirstOrDefault(a => a.PayChannel == cpayway);
                                    // Chars 7–9 of Auth_type are parsed as an
                                    // Enum_AuthType. The default value means "no pay type given",
                                    // and then the channel alone chooses the merchant record.
                                    Enum_AuthType paytype = (Enum_AuthType)Enum.Parse(typeof(Enum_AuthType), Auth_type.Substring(7, 3));
                                    if (paytype != default(Enum_AuthType))
                                    {
                                        // A non-default pay type narrows the match to channel plus
                                        // type. If that narrower match finds nothing, defActMchin
                                        // becomes null and the activity rules are tried, even when
                                        // a channel-only match existed.
                                        defActMchin = actCfg.cpnActMchinRcd.FirstOrDefault(a => a.PayChannel == cpayway && a.PayTyp == paytype);
                                    }

                                    if (defActMchin == null)
                                    {
                                        // This is the activity-rule fallback. It has no
                                        // channel-only form: with a default pay type,
                                        // defActChangleCfg stays null and the throw below is
                                        // always reached.
                                        var actChannelCfgs = actCfg.actChannelCfgRul;
                                        // A missing rule list ends the query with a message here,
                                        // before FirstOrDefault is called on it.
                                        if (actChannelCfgs == null)
                                        {
                                            throw new Exception(OrderId + "当前订单无可用查询支付通道,无法进行退款操作");
                                        }
                                        DynamoDB.ActChannelCfgRul defActChangleCfg = null;
                                        if (paytype != default(Enum_AuthType))
                                        {
                                            // Only the first rule that matches both the channel
                                            // and the pay type is used.
                                            defActChangleCfg = actChannelCfgs.FirstOrDefault(a => a.PayChannel == cpayway && a.PayTyp == paytype);
                                        }
                                        if (defActChangleCfg == null)
                                        {
                                            // This message differs from the one above. Here the
                                            // rule list exists but holds no rule for this channel
                                            // and pay type, or the pay type was the default value.
                                            throw new Exception(OrderId + "当前订单无可用查询活动支付通道,无法进行退款操作");
                                        }
                                        else
                                        {
                                            // The activity rule is copied into the merchant-record
                                            // shape so the code after this block handles both
                                            // kinds the same way.
                                            defActMchin = new DynamoDB.CpnActMchinRcd() { PayChannel = defActChangleCfg.PayChannel, PayTyp = defActChangleCfg.PayTyp, Act = defActChangleCfg.Act, ActCfg = defActChangleCfg.ActCfg };
                                        }
                                    }
                                    // The channel is taken from Auth_type rather than from the
                                    // matched record. The two are equal here because the match
                                    // required PayChannel == cpayway.
                                    cpnMchinAcctRlt = new PayModel.DBPayModel.CpnActMchinRcd()
                                    {
                                        PayTyp = defActMchin.PayTyp.GetValueToString(3),
                                        PayChannel = cpayway,
                                        ActCfg = defActMchin.ActCfg,
                                        Act = defActMchin.Act
                                    };
                                }
                            }
                        }
                        else
                        {

                            try
                            {
                                // ordertime is the part of AuthCode before the first "T". For
                                // example, "ABCT9" gives "ABC". If there is no "T", IndexOf
                                // returns -1, Substring throws, and the catch leaves ordertime
                                // unchanged. Only the 微众支付 branch reads it.
                                ordertime = orderPayInfo.AuthCode.Substring(0, orderPayInfo.AuthCode.IndexOf("T"));
                            }
                            catch (Exception ex)
                            {

                            }

                            // As on the fallback path, setting PayID keeps pr out of the rebuild
                            // block. The common assignments then reapply organ, time, device,
                            // PayID, type and TransID. From this branch, AuthCode, PayChannel,
                            // PayTyp, Amt and Area are what reach the provider calls.
                            pr = new QueryRecord();
                            pr.Dt = DateTime.Now;
                            pr.H = pr.Dt.Hour;
                            // The instance fields are overwritten with the stored order's device,
                            // organ and auth code, so the provider call below uses the values
                            // recorded at payment time, not the ones the till sent now.
                            Rec_device = orderPayInfo.RecDevice;
                            // These overwrites also change what the common assignments later copy
                            // back into pr. Auth_code itself is not read again in this method;
                            // pr.AuthCode is what two provider cases pass on.
                            Rec_organ = orderPayInfo.OrgID;
                            Auth_code = orderPayInfo.AuthCode;

                            pr.RecDevice = orderPayInfo.RecDevice;
                            pr.OrgID = orderPayInfo.OrgID;
                            pr.AuthCode = orderPayInfo.AuthCode;
                            pr.PayID = OrderId;
                            pr.PayChannel = orderPayInfo.PayChannel;
                            pr.PayTyp = orderPayInfo.PayTyp;
                            pr.Typ = Enum_PayTyp.Query;
                            // Amt is copied only from a stored order. The two provider cases that
                            // pass pr.Amt therefore get a real amount only on stored-order paths.
                            pr.Amt = orderPayInfo.Amt;
                            // A Pay_nd from the till wins. Otherwise the existing TransID is kept.
                            pr.TransID = string.IsNullOrEmpty(Pay_nd) ? pr.TransID : Pay_nd;
                            // Only this branch sets pr.Area directly.
                            pr.Area = Area;
                            // The stored Act is looked up first. If that account is no longer
                            // configured, any record for the same channel and pay type is used
                            // instead.
                            var actcfg = GetCpnActMchinRcd(orderPayInfo.Act);
                            // GetCpnActMchinRcd looks the record up by account alone. A null
                            // result means this front end has no record for the stored Act.
                            if (actcfg == null)
                            {
                                // The fallback matches on the stored channel and pay type only.
                                // The Act copied below can therefore differ from the one the order
                                // was paid with, so the query may run under a different merchant
                                // account.
                                var channelRcd = GetCpnActMchinRcdCh(orderPayInfo.PayChannel, orderPayInfo.PayTyp);
                                // Neither the Act nor the channel/type pair is configured on this
                                // front end, so there is nothing to query with.
                                if (channelRcd == null) throw new Exception(orderPayInfo.PayChannel + ",当前前置机不存在该通道支付,请检查支付配置或分账");
                                // In both branches PayTyp is kept from the stored order, while the
                                // channel, ActCfg and Act come from the configured record.
                                cpnMchinAcctRlt = new PayModel.DBPayModel.CpnActMchinRcd()
                                {
                                    PayTyp = orderPayInfo.PayTyp,
                                    PayChannel = channelRcd.PayChannel,
                                    ActCfg = channelRcd.ActCfg,
                                    Act = channelRcd.Act
                                };
                            }
                            else
                            {
                                cpnMchinAcctRlt = new PayModel.DBPayModel.CpnActMchinRcd()
                                {
                                    PayTyp = orderPayInfo.PayTyp,
                                    PayChannel = actcfg.PayChannel,
                                    ActCfg = actcfg.ActCfg,
                                    Act = actcfg.Act
                                };
                            }

                        }
                    }
                    else
                    {
                        // The MySQL record is taken whole, CpnID included. pr is left without a
                        // PayID and is built from this record right after the lookup.
                        cpnMchinAcctRlt = actCache;
                    }
                    #endregion
                }
                else
                {
                    // This parses ordertime the same way as the cloud branch. A missing "T" is
                    // ignored.
                    try
                    {
                        ordertime = oldpr.AuthCode.Substring(0, oldpr.AuthCode.IndexOf("T"));
                    }
                    catch (Exception ex)
                    {

                    }
                    // Setting PayID here sends the check after the lookup into its oldpr branch.
                    // There pr is rebuilt from the logged record by ClassHelper.TransExpV2, and
                    // the common assignments then reapply organ, time, device, PayID, type and
                    // TransID on top of the mapped record.
                    pr = new QueryRecord();
                    pr.Dt = DateTime.Now;
                    pr.H = pr.Dt.Hour;
                    // These context fields keep the logged values for the rest of the method. The
                    // common assignments copy Rec_organ and Rec_device back into pr, and several
                    // provider constructors take them directly.
                    Rec_device = oldpr.RecDevice;
                    Rec_organ = oldpr.OrgID;
                    Auth_code = oldpr.AuthCode;

                    pr.RecDevice = oldpr.RecDevice;
                    pr.OrgID = oldpr.OrgID;
                    pr.AuthCode = oldpr.AuthCode;
                    pr.PayID = OrderId;
                    pr.PayChannel = oldpr.PayChannel;
                    pr.PayTyp = oldpr.PayTyp;

                    pr.Typ = Enum_PayTyp.Query;
                    pr.Amt = oldpr.Amt;
                    pr.TransID = string.IsNullOrEmpty(Pay_nd) ? pr.TransID : Pay_nd;

                    // The logged channel is stored as a string and is parsed into Enum_ChannelType
                    // here, and a value Enum.Parse cannot parse throws. The logged PID becomes
                    // Act, which later also becomes pr.PID and actid.
                    cpnMchinAcctRlt = new PayModel.DBPayModel.CpnActMchinRcd()
                    {
                        PayTyp = oldpr.PayTyp,
                        PayChannel = (Enum_ChannelType)Enum.Parse(typeof(Enum_ChannelType), oldpr.PayChannel),
                        ActCfg = oldpr.ActCfg,
                        Act = oldpr.PID
                    };

                }
            }

            // pr still has no PayID after the polling, MySQL and fallback paths, so it is built
            // from the resolved record. The null-conditionals leave fields null when nothing was
            // resolved.
            if (string.IsNullOrEmpty(pr.PayID))
            {
                pr = new QueryRecord();
                pr.Dt = DateTime.Now;
                pr.H = pr.Dt.Hour;
                pr.RecDevice = Rec_device;
                pr.PayID = OrderId;
                pr.Typ = Enum_PayTyp.Query;
                // The channel is written as a 5-char string, the same width as Auth_type chars
                // 2–6.
                pr.PayChannel = cpnMchinAcctRlt?.PayChannel.GetValueToString(5);
                pr.PayTyp = cpnMchinAcctRlt?.PayTyp;
                // ERPCpnId is the company sent with this request. CpnID is the one carried on the
                // resolved record, and it may be null here until the fallback to actCfg.CpnId
                // further down.
                pr.ERPCpnId = CpnId;
                pr.CpnID = cpnMchinAcctRlt?.CpnID;
                pr.PID = cpnMchinAcctRlt?.Act;
                pr.OrgID = Rec_organ;
                pr.TransID = string.IsNullOrEmpty(Pay_nd) ? pr.TransID : Pay_nd;
            }
            else if (oldpr != null)
            {
                //根据返回数据刷新上下文件
                pr = ClassHelper.TransExpV2<NORVADEX.Pay.EvroLin.PayRecord.PayRecord, QueryRecord>.Trans(oldpr);
            }
            // The fields below are applied on every path, after the branch-specific setup, so they
            // override whatever each branch put into pr.
            pr.OrgID = Rec_organ;

            pr.Dt = DateTime.Now;
            // Dt and H are stamped again here, so every branch ends with the time of this step
            // rather than the time its own setup ran.
            pr.H = pr.Dt.Hour;

            pr.RecDevice = Rec_device;
            pr.PayID = OrderId;
            pr.Typ = Enum_PayTyp.Query;
            // Setting TransID again here makes a Pay_nd from the till apply on the mapper path
            // too, where pr was just replaced by the logged record.
            pr.TransID = string.IsNullOrEmpty(Pay_nd) ? pr.TransID : Pay_nd;
          
            // The status starts as failed. It changes only once the provider result is checked
            // after the switch, so an exception in between never leaves a paid status behind.
            pr.Stt = Enum_PayStatuss.支付失败;
            // PID is the resolved account, the same value that actid receives at the end.
            pr.PID = cpnMchinAcctRlt?.Act;
            pr.ERPCpnId = CpnId;
            pr.CpnID = cpnMchinAcctRlt?.CpnID;
          
            // An empty CpnID falls back to the company in the loaded config.
            pr.CpnID =string.IsNullOrEmpty(pr.CpnID)?actCfg.CpnId:pr.CpnID;
            // The code is rebuilt as "01" + channel + pay type. With a 5-char channel and a 3-char
            // type this gives 10 chars, the same length the check at the top demands.
            pr.Auth_type = "01" + pr.PayChannel + pr.PayTyp;
            Rec_device = pr.RecDevice;
            // By default the provider receives ActCfg unchanged, as a config name or content.
            filename = cpnMchinAcctRlt?.ActCfg;
            // The whole conversion sits inside one try. A failed fetch, bad JSON or a null entry
            // leaves filename as the raw ActCfg. No partial XML is ever used, because filename is
            // assigned only after the closing tag has been appended.
            try
            {
                // An ActCfg containing "http" is treated as a remote JSON key list. It is fetched
                // and rewritten into an XML <configuration> document, with each entry becoming one
                // element preceded by its comment. Any failure, including a null ActCfg, is
                // swallowed, and filename keeps the raw ActCfg.
                if (cpnMchinAcctRlt.ActCfg.Contains("http"))
                {
                    StringBuilder sw = new StringBuilder();
                    sw.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                    sw.AppendLine("<configuration>");
                    // Each list entry becomes a comment line followed by one element. Keyval is
                    // escaped with SecurityElement.Escape, so a value a&b under the key Key is
                    // written as <Key>a&amp;b</Key>. Keyname is used as the tag name on both
                    // sides, and the comment text passes through AcctHelper.XmlComment first.
                    JsonConvert.DeserializeObject<List<PayconfigDTO>>(AwsHelper.GetAWSContent(cpnMchinAcctRlt.ActCfg)).ToList().ForEach(a =>
                    {
                        sw.AppendLine("<!--"+AcctHelper.XmlComment(a.Comment)+"-->");
                        sw.AppendLine("<" + a.Keyname + ">" + System.Security.SecurityElement.Escape(a.Keyval) + "</" + a.Keyname + ">");
                    });

                    
                    // The closing tag is written after all entries. An empty list still yields a
                    // valid document: the declaration and an empty configuration element.
                    sw.AppendLine("</configuration>");
                    // filename now holds the full XML text rather than a name. The provider
                    // constructors receive it through the same parameter either way.
                    filename = sw.ToString();
                }
            }
            catch (Exception ex) { }


            // When isteturn is set, no provider is called and result keeps whatever value it
            // already held. The status, message and TransID below are then derived from that
            // value.
            if (!isteturn)
            {
                // A channel with no case leaves result unchanged. Branches that take "ref pr"
                // may replace pr, so only the fields reassigned after the switch are
                // certain to survive.
                switch (cpnMchinAcctRlt.PayChannel)
                {
                    #region 天阤防API
                    case Enum_ChannelType.天阤防API:
                        result = new PayBLL.TQPay.Submit(filename, Rec_organ).Inquire(OrderId, ref pr).InnerXml;
                        break;
                    #endregion

                    #region 百胜VPOS
                    case Enum_ChannelType.百胜VPOS:
                        // This client gets the resolved PayTyp string and Pay_nd, so its query
                        // uses the till's pay number as well as the order id.
                        result = new PayBLL.NXPay.Submit(filename, Rec_organ).Inquire(OrderId, Pay_nd, cpnMchinAcctRlt.PayTyp, ref pr).InnerXml;
                        break;
                    #endregion

                    #region 融科贵生
                    case Enum_ChannelType.融科贵生:
                        // OrderId is passed both to the constructor and to Inquire.
                        result = new PayBLL.MeldeNo.Submit(filename, Rec_organ, OrderId).Inquire(OrderId, ref pr).InnerXml;
                        break;
                    #endregion

                    #region 西邮惠民
                    case Enum_ChannelType.西邮惠民:
                        // Rec_device also goes to the constructor here, which the two cases above
                        // do not pass.
                        result = new PayBLL.PRIVONEXPay.Submit(filename, Rec_organ, Rec_device).Inquire(OrderId, Pay_nd, cpnMchinAcctRlt.PayTyp, ref pr).InnerXml;
                        break;
                    #endregion

                    #region 比付宝
                    // Under 自动识别, the pay type picks the API: one set of codes goes to V3Helper
                    // and another to the Alipay V2 submit. Any other code calls nothing and leaves
                    // result unchanged.
                    case Enum_ChannelType.自动识别:
                        if (cpnMchinAcctRlt.PayTyp == "001" || cpnMchinAcctRlt.PayTyp == "021" || cpnMchinAcctRlt.PayTyp == "00201")
                        {
                            // The resolved PayTyp is passed as-is, so it has to be one of the
                            // three codes tested above.
                            result = new V3Helper(filename).Inquire(cpnMchinAcctRlt.PayTyp, OrderId, Pay_nd, Rec_man, ref pr).InnerXml;
                        }
                        else if (cpnMchinAcctRlt.PayTyp == "002" || cpnMchinAcctRlt.PayTyp == "00101")
                        {
                            // pr.PayTyp is read as the input before the same call replaces pr
                            // through ref.
                            XDocument xDoc = new NORVADEX.Business.Pay.API.AlipayComV2.Submit(filename).Inquire(pr.PayTyp, OrderId, Pay_nd, Rec_organ, ref pr);
                            // The V2 client returns an XDocument. Loading its text into an
                            // XmlDocument gives result as InnerXml text, like the other cases.
                            XmlDocument xd = new XmlDocument();
                            xd.LoadXml(xDoc.ToString());
                            result = xd.InnerXml;
                        }
                        break;
                    #endregion

                    #region 个性化有礼平台
                    case Enum_ChannelType.个性化有礼平台:
                        // This client also receives the raw polling JSON, payRcdjson, which may be
                        // empty.
                        result = new NORVADEX.Pay.EvroLin.XYSQB.Submit(filename, Rec_organ, Rec_device).Inquire(OrderId, Pay_nd, payRcdjson, ref pr).InnerXml;
                        break;
                    #endregion

                    #region 盒子支付
                    case Enum_ChannelType.盒子支付:
                        // The order is queried with the pay type held in pr, which on the
                        // local-log path is the logged one.
                        result = new NORVADEX.Pay.EvroLin.HRZF.Submit(Rec_organ, Rec_device, filename).Inquire(OrderId, Pay_nd, pr.PayTyp, Rec_organ, false, 0).InnerXml;
                        break;
                    #endregion

                    #region 海力支付
                    case Enum_ChannelType.海力支付:
                        result = new NORVADEX.Pay.EvroLin.LordaTor.Submit(Rec_organ, Rec_device, filename).Inquire(OrderId, Pay_nd, pr.PayTyp, Rec_organ, false, 0).InnerXml;
                        break;
                    #endregion

                    #region 畅兴支付
                    case Enum_ChannelType.畅兴支付:
                        result = new NORVADEX.Pay.EvroLin.XFPay.Submit(filename).Inquire(pr.PayTyp, OrderId, Pay_nd, Rec_organ, ref pr).InnerXml;
                        break;
                    #endregion
                    #region 嘉易支付
                    case Enum_ChannelType.嘉易支付:
                        // This call passes pr.AuthCode, which is filled only on paths that loaded
                        // a stored order. On the polling, MySQL and fallback paths it is unset.
                        result = new NORVADEX.Pay.EvroLin.JYPay.Submit(Rec_organ, Rec_device, filename).Inquire(OrderId, Pay_nd, pr.PayTyp, Rec_organ, pr.AuthCode, false).InnerXml;
                        break;
                    #endregion
                    #region 新迎宝-日胜生活
                    case Enum_ChannelType.新迎宝日胜生活:
                        // pr.Msg is passed in as an input. At this point it holds whatever the
                        // resolving path or the mapper left in it, because this method first
                        // assigns Msg only after the switch.
                        result = new NORVADEX.Pay.EvroLin.BRIRIMEX.Submit(Rec_organ, Rec_device, filename).Inquire(OrderId, Pay_nd, pr.PayTyp, Rec_organ, Rec_man, pr.Msg, payRcdjson, false).InnerXml;
                        break;
                    #endregion
                    #region 冠付
                    case Enum_ChannelType.冠付:
                        result = new NORVADEX.Pay.EvroLin.GFPay.Submit(Rec_organ, Rec_device, filename).Inquire(OrderId, Pay_nd, pr.PayTyp, Rec_organ, false).InnerXml;
                        break;
                    #endregion
                    #region 富友POS
                    case Enum_ChannelType.眉山富友:
                        result = new NORVADEX.Pay.EvroLin.SXXHPay.Submit(Rec_organ, Rec_device, filename).Inquire(OrderId, Pay_nd, pr.PayTyp, Rec_organ, false, "01").InnerXml;
                        break;
                    #endregion
                    #region 辉煌智能POS
                    case Enum_ChannelType.辉煌智能:
                        result = new NORVADEX.Pay.EvroLin.BYZNPos.Submit(Rec_organ, Rec_device, filename).Inquire(OrderId, Pay_nd, pr.PayTyp, Rec_organ, false).InnerXml;
                        break;
                    #endregion
                    #region 农行移动POS
                    case Enum_ChannelType.农行移动:
                        result = new NORVADEX.Pay.EvroLin.AgricultureBank.Submit(Rec_organ, Rec_device, filename).Inquire(OrderId, Pay_nd, pr.PayTyp, Rec_organ, false).InnerXml;
                        break;
                    #endregion
                    #region 国通星驿
                    case Enum_ChannelType.国通星驿:
                        result = new NORVADEX.Pay.EvroLin.GTXYPay.Submit(Rec_organ, filename).Inquire(OrderId, Pay_nd, pr.PayTyp, Rec_organ, false).InnerXml;
                        break;
                    #endregion
                    #region 母婴卡平台
                    case Enum_ChannelType.母婴卡平台:
                        result = new NORVADEX.Pay.EvroLin.MSPay.Submit(Rec_organ, filename).Inquire(OrderId, Pay_nd, pr.PayTyp, Rec_organ, false).InnerXml;
                        break;
                    #endregion
                    #region 嘉多多
                    case Enum_ChannelType.嘉多多:
                        result = new NORVADEX.Pay.EvroLin.JDDPay.Submit(Rec_organ, filename).Inquire(OrderId, Pay_nd, pr.PayTyp, Rec_organ, false).InnerXml;
                        break;
                    #endregion
                    #region 宝尊支付
                    case Enum_ChannelType.宝尊支付:
                        result = new NORVADEX.Pay.EvroLin.BOCPay.Submit(Rec_organ, filename).Inquire(OrderId, Pay_nd, pr.PayTyp, Rec_organ, false).InnerXml;
                        break;
                    #endregion
                    #region 翼富
                    case Enum_ChannelType.翼富:
                        result = new NORVADEX.Pay.EvroLin.BestPayYF.Submit(Rec_organ, filename).Inquire(OrderId, Pay_nd, pr.PayTyp, Rec_organ, false).InnerXml;
                        break;
                    #endregion
                    #region 云星河支付
                    case Enum_ChannelType.云星河支付:
                        result = new NORVADEX.Pay.EvroLin.CloudPos.Submit(Rec_organ, Rec_device, filename).Inquire(OrderId, Pay_nd, pr.PayTyp, Rec_organ, false).InnerXml;
                        break;
                    #endregion
                    #region 软商支付
                    case Enum_ChannelType.软商支付:
                        result = new NORVADEX.Pay.EvroLin.RSCard.Submit(Rec_organ, filename).Inquire(OrderId, Pay_nd, pr.PayTyp, Rec_organ, false).InnerXml;
                        break;
                    #endregion

                    #region 嘉联支付
                    case Enum_ChannelType.嘉联支付:
                        result = new NORVADEX.Pay.EvroLin.JLPay.Submit(Rec_organ, filename).Inquire(OrderId, Pay_nd, pr.PayTyp, Rec_organ, false).InnerXml;
                        break;
                    #endregion
                    #region 嘉联支付新平台专用
                    case Enum_ChannelType.嘉联1:
                        // The new platform gets the raw pay-type chars 7–9 of Auth_type, not the
                        // resolved PayTyp.
                        result = new NORVADEX.Pay.EvroLin.JLPay.SubmitV2(Rec_organ, Rec_device, Auth_type.Substring(7, 3), filename).Inquire(OrderId, Pay_nd, pr.PayTyp, Rec_organ, false).InnerXml;
                        break;
                    #endregion

                    #region 商户付
                    case Enum_ChannelType.商户付:
                        result = new NORVADEX.Pay.EvroLin.CQPay.Submit(Rec_organ, filename).Inquire(OrderId, Pay_nd, pr.PayTyp, Rec_organ, false).InnerXml;
                        break;
                    #endregion

                    #region 杭州POS（LKL专用）
                    case Enum_ChannelType.杭州POS:
                        result = new NORVADEX.Pay.EvroLin.HZPay.Submit(Rec_organ, filename, Rec_device).Inquire(OrderId, Pay_nd, pr.PayTyp, Rec_organ, false).InnerXml;
                        break;
                    #endregion
                    #region 建行企业付
                    case Enum_ChannelType.建行全渠道:
                        result = new NORVADEX.Pay.EvroLin.CCBQYFSDK.Submit(Rec_organ, Rec_device, filename).Inquire(OrderId, Pay_nd, pr.PayTyp, Rec_organ, false).InnerXml;
                        break;
                    #endregion
                    #region 长沙银行
                    case Enum_ChannelType.长沙银行:
                        result = new NORVADEX.Pay.EvroLin.ZalsaRioPay.Submit(Rec_organ, filename).Inquire(OrderId, Pay_nd, pr.PayTyp, Rec_organ, false).InnerXml;
                        break;
                    #endregion
                    #region PAYCOOPLUS支付
                    case Enum_ChannelType.新金融:
                        result = new NORVADEX.Pay.EvroLin.PAYCOOPLUS.Submit(Rec_organ, filename).Inquire(OrderId, Pay_nd, pr.PayTyp, Rec_organ, false).InnerXml;
                        break;
                    #endregion

                    #region 云闪付
                    case Enum_ChannelType.中国银联:
                        result = new NORVADEX.Pay.EvroLin.YYPay.Submit(Rec_organ, filename).Inquire(OrderId, Pay_nd, pr.PayTyp, Rec_organ, false).InnerXml;
                        break;
                    #endregion

                    #region 重庆农村商业银行
                    case Enum_ChannelType.重庆农村:
                        result = new NORVADEX.Pay.EvroLin.CQRCB.Submit(Rec_organ, filename).Inquire(OrderId, Pay_nd, pr.PayTyp, Rec_organ, false).InnerXml;
                        break;
                    #endregion

                    #region BestPayOther
                    case Enum_ChannelType.通莞:
                        result = new NORVADEX.Pay.EvroLin.ChinaTM.Submit(Rec_organ, filename).Inquire(OrderId, Pay_nd, pr.PayTyp, Rec_organ, "pay", false).InnerXml;
                        break;
                    #endregion

                    #region 银商
                    case Enum_ChannelType.银商:
                        result = new NORVADEX.Pay.EvroLin.UnionPayOCPay.Submit(Rec_organ, Rec_device, filename).Inquire(OrderId, Pay_nd, pr.PayTyp, Rec_organ, "pay", false).InnerXml;
                        break;
                    #endregion
                    #region 建行企业付聚合
                    case Enum_ChannelType.建行企业付聚合:
                        result = new NORVADEX.Pay.EvroLin.CCBQYF.Submit(Rec_device, filename).Inquire(OrderId, Pay_nd, pr.PayTyp, Rec_organ, false).InnerXml;
                        break;
                    #endregion
                    #region 拉卡拉
                    case Enum_ChannelType.拉卡拉:
                        result = new NORVADEX.Pay.EvroLin.NORRIVELPay.Submit(Rec_organ, filename).Inquire(OrderId, Pay_nd, pr.PayTyp, Rec_organ, false).InnerXml;
                        break;
                    #endregion

                    #region 银联聚合
                    case Enum_ChannelType.统统付_罗工:
                        // The fourth argument here is Rec_device, where most neighbouring cases
                        // pass Rec_organ.
                        result = new NORVADEX.Pay.EvroLin.UnifiedAP.Submit(Rec_organ, filename).Inquire(OrderId, Pay_nd, pr.PayTyp, Rec_device, false).InnerXml;
                        break;
                    #endregion

                    #region 聚合码
                    case Enum_ChannelType.聚合:
                        result = new NORVADEX.Pay.EvroLin.PolymerizationPay.Submit(Rec_organ, Rec_device, filename).Inquire(OrderId, Pay_nd, pr.PayTyp, Rec_organ, false).InnerXml;
                        break;
                    #endregion

                    #region 聚合码新
                    case Enum_ChannelType.聚合new:
                        result = new NORVADEX.Pay.EvroLin.PolymerizationMisPay.Submit(Rec_organ, Rec_device, filename).Inquire(OrderId, Pay_nd, pr.PayTyp, Rec_organ, false).InnerXml;
                        break;
                    #endregion

                    #region 荷花通联支付
                    case Enum_ChannelType.荷花通联支付:
                        // pr.Amt is forwarded here and in the next case. It is a real amount only
                        // when a stored order supplied it; otherwise it keeps the QueryRecord
                        // default.
                        result = new NORVADEX.Pay.EvroLin.HHAPAY.Submit(Rec_organ, filename).Inquire(OrderId, Pay_nd, pr.PayTyp, Rec_organ, pr.Amt, false).InnerXml;
                        break;
                    #endregion

                    #region 荷花通联支付
                    case Enum_ChannelType.荷花通联支付_V2:
                        result = new NORVADEX.Pay.EvroLin.HHAPAY.SubmitV2(Rec_organ, Rec_device, filename).Inquire(OrderId, Pay_nd, pr.PayTyp, Rec_organ, pr.Amt, false).InnerXml;
                        break;
                    #endregion

                    #region 成都农商银行
                    case Enum_ChannelType.成都农商银行:
                        result = new NORVADEX.Pay.EvroLin.CDRCB.Submit(Rec_organ, filename).Inquire(OrderId, Pay_nd, pr.PayTyp, Rec_organ, false).InnerXml;
                        break;
                    #endregion

                    #region 图灵2.0
                    case Enum_ChannelType.图灵:
                    case Enum_ChannelType.图灵2:
                    case Enum_ChannelType.抖音支付:
                        // These three channels share one client, and the polling JSON is handed
                        // through to it.
                        result = new NORVADEX.Pay.EvroLin.DouYin.Submit(Rec_organ, filename).Inquire(OrderId, Pay_nd, payRcdjson).InnerXml;
                        break;
                    #endregion
                    #region 唯一码支付
                    case Enum_ChannelType.唯一码支付:
                        // This client receives the whole Auth_type string, not a slice of it, as
                        // several later cases also do.
                        result = new NORVADEX.Pay.EvroLin.Witeoff.Submit(Rec_organ, filename).Inquire(Auth_type, OrderId, Pay_nd).InnerXml;
                        break;
                    #endregion
                    #region 美团点评支付
                    case Enum_ChannelType.美团点评:
                        // pr.CpnID here is the value after the fallback to actCfg.CpnId. It is
                        // passed together with the request's CpnId and Area.
                        result = new NORVADEX.Pay.EvroLin.MeiTuandianping.Submit(Rec_organ, filename, pr.CpnID, CpnId, Area).Inquire(OrderId, Pay_nd).InnerXml;
                        break;
                    #endregion
                    #region 美团点评支付SubmitV2
                    case Enum_ChannelType.美团点评V2:
                        result = new NORVADEX.Pay.EvroLin.MeiTuandianping.SubmitV2(Rec_organ, Rec_device, filename).Inquire(OrderId, Pay_nd).InnerXml;
                        break;
                    #endregion

                    #region 翰辉通付通
                    case Enum_ChannelType.翰辉通付通:
                        result = new NORVADEX.Pay.EvroLin.FshowsPay.Submit(filename).Inquire(pr.PayTyp, OrderId, Pay_nd, Rec_organ, ref pr).InnerXml;
                        break;
                    #endregion

                    #region 翼支付
                    case Enum_ChannelType.翼支付:
                        // Some cases pass cpnMchinAcctRlt.PayTyp and others pass pr.PayTyp. On the
                        // Auth_type fallback path pr.PayTyp is still unset here, so only the cases
                        // that read cpnMchinAcctRlt get the resolved type there.
                        result = new NORVADEX.Pay.EvroLin.BestPay.Submit(Rec_organ, Rec_device, filename).Inquire(cpnMchinAcctRlt.PayTyp, OrderId, Pay_nd, Rec_organ, false).InnerXml;
                        break;
                    #endregion

                    #region 富汇付
                    case Enum_ChannelType.富汇付:
                        result = new NORVADEX.Pay.EvroLin.FwchuangPay.Submit(filename).Inquire(pr.PayTyp, OrderId, Pay_nd, Rec_organ).InnerXml;
                        break;
                    #endregion

                    #region 51买单
                    case Enum_ChannelType.五一买单:
                        result = new NORVADEX.Pay.EvroLin._51byodPay.Submit(filename).Inquire(cpnMchinAcctRlt.PayTyp, OrderId, Pay_nd, Rec_organ).InnerXml;
                        break;
                    #endregion

                    #region 商银信
                    case Enum_ChannelType.商银信:
                        // This client is called through query, and it takes Money, a context field
                        // this method never sets, in place of a pay type.
                        result = new NORVADEX.Pay.EvroLin.WxPay.SybWxPayService(filename, Rec_organ).query(OrderId, Pay_nd, Money, ref pr).InnerXml;
                        break;
                    #endregion

                    #region 摩宝
                    case Enum_ChannelType.摩宝:
                        XDocument myresult = new NORVADEX.Pay.EvroLin.YiPay.Submit(filename).Inquire(cpnMchinAcctRlt.PayTyp, OrderId, Pay_nd, Rec_organ, ref pr);
                        XmlDocument xmldoc = new XmlDocument();
                        xmldoc.LoadXml(myresult.ToString());
                        result = xmldoc.InnerXml;
                        break;
                    #endregion

                    #region 苏州米雅
                    case Enum_ChannelType.苏州米雅:
                        XDocument miyaXml = new NORVADEX.Pay.EvroLin.MiYa.SubmitWeb(filename).Inquire(cpnMchinAcctRlt.PayTyp, OrderId, Pay_nd, Rec_organ, ref pr);
                        XmlDocument miyaResult = new XmlDocument();
                        miyaResult.LoadXml(miyaXml.ToString());
                        result = miyaResult.InnerXml;
                        break;
                    #endregion

                    #region 拉米client
                    case Enum_ChannelType.拉米client:
                        // Rec_device goes to the constructor and only OrderId to Inquire; no
                        // Pay_nd is sent.
                        result = new NORVADEX.Pay.EvroLin.Lamic.Submit(Rec_device, filename).Inquire(OrderId, ref pr).InnerXml;
                        break;
                    #endregion

                    #region 多拉宝
                    case Enum_ChannelType.多拉宝:
                        result = new NORVADEX.Pay.EvroLin.DoraBao.Submit(Rec_organ, filename).Inquire(OrderId, Pay_nd, ref pr).InnerXml;
                        break;
                    #endregion
                    #region 微众支付

                    case Enum_ChannelType.微众支付:
                        // ordertime is set only when a stored AuthCode contained a "T". On other
                        // paths it keeps its previous value.
                        result = new NORVADEX.Pay.EvroLin.Ysepay.Submit(Rec_organ, filename).Inquire(ordertime, OrderId, Pay_nd, payRcdjson).InnerXml;
                        break;
                    #endregion
                    #region 安钱包
                    case Enum_ChannelType.安钱包:
                        result = new NORVADEX.Pay.EvroLin.TaiMi.Submit(Rec_organ, filename).Inquire(OrderId, Pay_nd, false).InnerXml;
                        break;
                    #endregion
                    #region 江西农商
                    case Enum_ChannelType.江西农商:
                        result = new NORVADEX.Pay.EvroLin.JXNSH.Submit(Rec_organ, filename).Inquire(OrderId, Pay_nd, ref pr, false).InnerXml;
                        break;
                    #endregion
                    #region 汉星通
                    case Enum_ChannelType.汉星通:
                        result = new NORVADEX.Pay.EvroLin.HXTPay.Submit(Rec_organ, filename).Inquire(OrderId, Pay_nd, Auth_type, Rec_organ).InnerXml;
                        break;
                    #endregion
                    #region 立刷支付
                    case Enum_ChannelType.立刷支付:
                        result = new NORVADEX.Pay.EvroLin.IxdaNo.Submit(Rec_organ, filename).Inquire(OrderId, Pay_nd).InnerXml;
                        break;
                    #endregion
                    #region 京东支付
                    case Enum_ChannelType.京东支付:
                        result = new NORVADEX.Pay.EvroLin.JDPay.Submit(filename).Inquire(OrderId, ref pr).InnerXml;
                        break;
                    #endregion

                    #region 联拓富
                    case Enum_ChannelType.联拓富_商店宝:
                        result = new NORVADEX.Pay.EvroLin.Liantuofu.Submit(filename, Rec_organ).Inquire(OrderId, Pay_nd, Rec_organ, Rec_device, ref pr).InnerXml;
                        break;
                    #endregion

                    #region 钱米
                    case Enum_ChannelType.钱米支付:
                        result = new NORVADEX.Pay.EvroLin.Cynelin.Submit(filename).Inquire(OrderId, Pay_nd, ref pr).InnerXml;
                        break;
                    #endregion

                    #region 工商银行
                    case Enum_ChannelType.工商银行:
                        result = new NORVADEX.Pay.EvroLin.QrCodePayICBC.Submit(filename, Rec_organ).Inquire(cpnMchinAcctRlt.PayTyp, OrderId, Pay_nd, ref pr).InnerXml;
                        break;
                    #endregion

                    #region swiftpassV2
                    case Enum_ChannelType.威富通V2:
                        result = new NORVADEX.Pay.EvroLin.SwiftpassV2.Submit(filename).Inquire(OrderId, Pay_nd, cpnMchinAcctRlt.PayTyp, Rec_organ, ref pr, false).InnerXml;
                        break;
                    #endregion
                    #region 商联支付
                    case Enum_ChannelType.商联网络支付:
                        result = new NORVADEX.Pay.EvroLin.ShuLetterPay.Submit(filename, Rec_organ).Inquire(OrderId, Pay_nd, cpnMchinAcctRlt.PayTyp, Rec_organ, ref pr).InnerXml;
                        break;
                    #endregion

                    #region 徽众支付
                    case Enum_ChannelType.徽众支付:
                        result = new NORVADEX.Pay.EvroLin.TFBankPay.Submit(filename, Rec_organ).Inquire(OrderId, Pay_nd, cpnMchinAcctRlt.PayTyp, Rec_organ, ref pr).InnerXml;
                        break;
                    #endregion

                    #region 5347支付
                    case Enum_ChannelType.银邮5347:
                        result = new NORVADEX.Pay.EvroLin.VellelixPosCard.Submit(filename).Inquire(OrderId, Pay_nd, cpnMchinAcctRlt.PayTyp, Rec_organ).InnerXml;
                        break;
                    #endregion

                    #region 富友支付
                    case Enum_ChannelType.富友:
                        result = new NORVADEX.Pay.EvroLin.Fuiou.Submit(filename, Rec_organ).Inquire(OrderId, Pay_nd, cpnMchinAcctRlt.PayTyp, Rec_organ).InnerXml;
                        break;
                    #endregion

                    #region 随行付
                    case Enum_ChannelType.随行付:
                        // Only OrderId and Rec_organ identify the order here. The 1 and the empty
                        // string are fixed arguments, and Pay_nd is not sent.
                        result = new NORVADEX.Pay.EvroLin.Lcsw.Submit(filename, Rec_organ).Inquire(OrderId, Rec_organ, 1, "").InnerXml;
                        break;
                    #endregion

                    #region 拱墅邮政
                    case Enum_ChannelType.拱墅邮政:
                        result = new NORVADEX.Pay.EvroLin.PRIRODORPay.Submit(filename, Rec_organ).Inquire(OrderId, Pay_nd, cpnMchinAcctRlt.PayTyp, Rec_organ).InnerXml;
                        break;
                    #endregion

                    #region 湖南农信
                    case Enum_ChannelType.湖南农信:
                        result = new NORVADEX.Pay.EvroLin.HNNXPay.Submit(filename, Rec_organ, Rec_device).Inquire(OrderId, Pay_nd, cpnMchinAcctRlt.PayTyp, Rec_organ).InnerXml;
                        break;
                    #endregion

                    #region 真融宝（世惟支付）
                    case Enum_ChannelType.真融宝:
                        result = new NORVADEX.Pay.EvroLin.TrustPay.Submit(filename, Rec_organ).Inquire(OrderId, Pay_nd, cpnMchinAcctRlt.PayTyp, Rec_organ).InnerXml;
                        break;
                    #endregion
                    #region 云南农信
                    case Enum_ChannelType.云南农信:
                        result = new NORVADEX.Pay.EvroLin.YNNX.Submit(filename, Rec_device).Inquire(OrderId, Pay_nd, cpnMchinAcctRlt.PayTyp, Rec_organ, false).InnerXml;
                        break;
                    #endregion
                    #region 一网通
                    case Enum_ChannelType.招行_招行一网通:
                        // Besides the resolved pay type, this client also gets payRcdjson and a
                        // false flag.
                        result = new NORVADEX.Pay.EvroLin.CmbchinaPay.Submit(filename, Rec_organ).Inquire(OrderId, Pay_nd, cpnMchinAcctRlt.PayTyp, Rec_organ, payRcdjson, false).InnerXml;
                        break;
                    #endregion
                    #region 酷点会支付
                    case Enum_ChannelType.酷点会支付:
                        result = new NORVADEX.Pay.EvroLin.KuDianVip.Submit(filename).Inquire(OrderId, Pay_nd, cpnMchinAcctRlt.PayTyp, Rec_organ, false).InnerXml;
                        break;
                    #endregion
                    #region 一网通
                    case Enum_ChannelType.招商_招行掌银:
                        result = new NORVADEX.Pay.EvroLin.CmbPayBtoC.Submit(filename, Rec_organ).Inquire(OrderId, Pay_nd, cpnMchinAcctRlt.PayTyp, Rec_organ).InnerXml;
                        break;
                    #endregion
                    #region 交通银行
                    case Enum_ChannelType.交通银行:
                        result = new NORVADEX.Pay.EvroLin.BankComm.Submit(filename, Rec_organ).Inquire(OrderId, Pay_nd, cpnMchinAcctRlt.PayTyp, Rec_organ).InnerXml;
                        break;
                    #endregion
                    #region 中原银行
                    case Enum_ChannelType.中原银行:
                        result = new NORVADEX.Pay.EvroLin.ZYBank.Submit(Rec_organ, filename).Inquire(OrderId, Pay_nd).InnerXml;
                        break;
                    #endregion
                    #region SJ支付
                    case Enum_ChannelType.SJ支付:
                        result = new NORVADEX.Pay.EvroLin.SJPay.Submit(Rec_organ, filename).Inquire(OrderId, Pay_nd).InnerXml;
                        break;
                    #endregion
                    #region 宝尊POS
                    case Enum_ChannelType.宝尊POS:
                        result = new NORVADEX.Pay.EvroLin.BMPPay.Submit(filename).Inquire(OrderId, Pay_nd, cpnMchinAcctRlt.PayTyp, Rec_organ, false).InnerXml;
                        break;
                    #endregion
                    #region 宝尊POS加密
                    case Enum_ChannelType.宝尊POS加密:
                        result = new NORVADEX.Pay.EvroLin.BMPPayRSA.Submit(filename, Rec_organ).Inquire(OrderId, Pay_nd, cpnMchinAcctRlt.PayTyp, Rec_organ, false).InnerXml;
                        break;
                    #endregion
                    #region 兰州银行
                    case Enum_ChannelType.兰州银行:
                        result = new NORVADEX.Pay.EvroLin.LZBank.Submit(filename, Rec_organ).Inquire(OrderId, Pay_nd, cpnMchinAcctRlt.PayTyp, Rec_organ).InnerXml;
                        break;
                    #endregion
                    #region 杉德
                    case Enum_ChannelType.杉德:
                        result = new NORVADEX.Pay.EvroLin.YApi.Submit(filename, Rec_organ).Inquire(OrderId, Pay_nd, cpnMchinAcctRlt.PayTyp, Rec_organ, false).InnerXml;
                        break;
                    #endregion
                    #region 北银门户
                    case Enum_ChannelType.北银门户:
                        result = new NORVADEX.Pay.EvroLin.RALVAREN.Submit(filename, Rec_device).Inquire(OrderId, Pay_nd, cpnMchinAcctRlt.PayTyp, Rec_organ).InnerXml;
                        break;
                    #endregion

                    #region 银联商务WIFI支付
                    case Enum_ChannelType.银联商务WIFI支付:
                        result = new NORVADEX.Pay.EvroLin.UNBankMerchant.Submit(filename, Rec_organ).Inquire(OrderId, Pay_nd, false).InnerXml;
                        break;
                    #endregion
                    #region 建行e商通
                    case Enum_ChannelType.建行e商通mis:
                        result = new NORVADEX.Pay.EvroLin.CCBCPAYMIS.Submit(Rec_organ, filename).Inquire(OrderId, Pay_nd, Rec_organ, Rec_device, false).InnerXml;
                        break;
                    #endregion
                    #region 邮联
                    case Enum_ChannelType.邮联:
                        result = new NORVADEX.Pay.EvroLin.YouLian.Submit(filename).Inquire(OrderId, Pay_nd, cpnMchinAcctRlt.PayTyp, Rec_organ).InnerXml;
                        break;
                    #endregion
                    #region 统统平台 
                    case Enum_ChannelType.统统平台:
                        result = new NORVADEX.Pay.EvroLin.Platform.Submit(Rec_organ, filename).Inquire(OrderId, Pay_nd, cpnMchinAcctRlt.PayTyp, Rec_organ).InnerXml;
                        break;
                    #endregion
                    #region 讯宁
                    case Enum_ChannelType.讯宁:
                        result = new NORVADEX.Pay.EvroLin.XYNS.Submit(filename, Rec_device).Inquire(OrderId, Pay_nd, Auth_type, Rec_organ, false).InnerXml;
                        break;
                    #endregion
                    #region 雪瑞卡
                    case Enum_ChannelType.雪瑞卡:
                        // From this group on, many clients receive the whole Auth_type string
                        // together with CpnId and Area, instead of a resolved pay type.
                        result = new NORVADEX.Pay.EvroLin.DORTATECGiftCard.Submit(filename, Rec_organ).Inquire(OrderId, Pay_nd, Auth_type, Rec_organ, CpnId, Area).InnerXml;
                        break;
                    #endregion
                    #region 平安易通
                    case Enum_ChannelType.平安易通:
                        result = new NORVADEX.Pay.EvroLin.PINGAN.Submit(filename, Rec_organ).Inquire(OrderId, Pay_nd, Auth_type, Rec_organ, CpnId, Area, payRcdjson).InnerXml;
                        break;
                    #endregion
                    #region 中信嘉利富
                    case Enum_ChannelType.中信嘉利富:
                        result = new NORVADEX.Pay.EvroLin.ZXYHPAY.Submit(filename, Rec_organ).Inquire(OrderId, Pay_nd, Auth_type, Rec_organ, false).InnerXml;
                        break;
                    #endregion
                    #region 加油卡
                    case Enum_ChannelType.加油卡:
                        result = new NORVADEX.Pay.EvroLin.JPY.Submit(filename, Rec_organ).Inquire(OrderId, Pay_nd).InnerXml;
                        break;
                    #endregion
                    #region 乐钱包
                    case Enum_ChannelType.乐钱包:
                        result = new NORVADEX.Pay.EvroLin.BGYTH.Submit(filename, Rec_organ).Inquire(OrderId, Pay_nd, ref pr).InnerXml;
                        break;
                    #endregion
                    #region 翼支付线下
                    case Enum_ChannelType.翼支付线下:
                        // Ispolling is forwarded to Inquire, and payRcdjson goes to the
                        // constructor instead of the query call.
                        result = new NORVADEX.Pay.EvroLin.BestpayOffline.Submit(filename, Rec_organ, Rec_device, payRcdjson).Inquire(OrderId, Pay_nd, Rec_organ, Ispolling).InnerXml;
                        break;
                    #endregion
                    #region 建行移动支付平台
                    case Enum_ChannelType.建行移动支付平台:
                        result = new NORVADEX.Pay.EvroLin.SOLVEFEN.Submit(filename, Rec_organ).Inquire(OrderId, Pay_nd, Auth_type, Rec_organ, CpnId, Area).InnerXml;
                        break;
                    #endregion
                    #region 星银
                    case Enum_ChannelType.星银支付:
                    case Enum_ChannelType.星银支付二维码:
                        result = new NORVADEX.Pay.EvroLin.RennonexPay.Submit(filename, Rec_organ).Inquire(OrderId, Pay_nd, Auth_type, Rec_organ, CpnId, Area).InnerXml;
                        break;
                    #endregion
                    #region 通联支付
                    case Enum_ChannelType.通联支付:
                        result = new NORVADEX.Pay.EvroLin.TongLianCard.Submit(filename, Rec_organ, Rec_device, payRcdjson).Inquire(OrderId, Pay_nd, Auth_type, Rec_organ, CpnId, Area).InnerXml;
                        break;
                    #endregion
                    #region 国信E惠券
                    case Enum_ChannelType.国信E惠券:
                        result = new NORVADEX.Pay.EvroLin.GXHelpCoupon.Submit(filename, Rec_organ).Inquire(OrderId, Pay_nd, Auth_type, Rec_organ, CpnId, Area).InnerXml;
                        break;
                    #endregion
                    #region 江苏人才
                    case Enum_ChannelType.江苏人才:
                        result = new NORVADEX.Pay.EvroLin.JiangSuTalent.Submit(filename, Rec_organ).Inquire(OrderId, Pay_nd, Auth_type, Rec_organ, CpnId, Area).InnerXml;
                        break;
                    #endregion
                    #region 济宁农商
                    case Enum_ChannelType.济宁农商:
                        result = new NORVADEX.Pay.EvroLin.JHNSH.Submit(filename, Rec_organ).Inquire(OrderId, Pay_nd, Auth_type, Rec_organ, CpnId, Area).InnerXml;
                        break;
                    #endregion
                    #region 嘉联V5.0
                    case Enum_ChannelType.嘉联v5:
                        result = new NORVADEX.Pay.EvroLin.JLPayV5.Submit(filename, Rec_organ, Rec_device).Inquire(OrderId, Pay_nd, Auth_type, Rec_organ, CpnId, Area).InnerXml;
                        break;
                    #endregion
                    #region 招行API
                    case Enum_ChannelType.招行API:
                        // The query entity is built inline. OrderId is the merchant sequence,
                        // Pay_nd the original voucher, and tradeType is fixed to "1".
                        result = new NORVADEX.Pay.EvroLin.CmbcPay.CmbcMain(filename).SerchOrder(new NORVADEX.Pay.EvroLin.CmbcPay.CmbcSerchEntity() { merchantSeq = OrderId, tradeType = "1", orgvoucherNo = Pay_nd }, ref pr).InnerXml;
                        break;
                    #endregion
                    #region 联fu
                    case Enum_ChannelType.联通沃支付:
                        result = new NORVADEX.Pay.EvroLin.UnicomPay.UnicomPayMain(filename).SerchOrdere(Pay_nd, OrderId, ref pr).InnerXml;
                        break;
                    #endregion
                    #region 中国移动
                    case Enum_ChannelType.中国移动:
                        result = new NORVADEX.Pay.EvroLin.ChinaMobilePay.ChinaMobilePayMain(filename).Serch(Pay_nd, OrderId, ref pr).InnerXml;
                        break;
                    #endregion
                    #region DDPOS
                    case Enum_ChannelType.DD畅乐付:
                        result = new NORVADEX.Pay.EvroLin.SwiftPass.SwiftPassPay(filename).SerchPayOrder(OrderId, Pay_nd, false, Rec_organ, true, ref pr).InnerXml;
                        break;
                    #endregion

                    #region DD畅乐付_浙江农信_API
                    case Enum_ChannelType.DD畅乐付_浙江农信_API:
                        result = new NORVADEX.Pay.EvroLin.SwiftPassSpdb.SwiftPassPay(filename).SerchPayOrder(OrderId, Pay_nd, false).InnerXml;
                        break;
                    #endregion

                    #region 百度钱包
                    case Enum_ChannelType.百度钱包:
                        // This call gets no order id and no pay number; only filename reaches the
                        // client.
                        result = new NORVADEX.Pay.EvroLin.WeiZhongPay.BaiduWallet(filename).WeiZhongSerch().InnerXml;
                        break;
                    #endregion

                    #region 有赞服务商
                    case Enum_ChannelType.有赞服务商:
                        // From here on some clients return the reply as a string, so result is
                        // assigned directly without InnerXml.
                        result = new NORVADEX.Pay.EvroLin.YouBabePay.PayMain(filename).SerchOrder(OrderId, cpnMchinAcctRlt.PayTyp, Rec_organ);
                        break;
                    #endregion
                    #region 厦门网企
                    case Enum_ChannelType.厦门网企:
                        result = new NORVADEX.Pay.EvroLin.XMEasyPay.XMEasyPayMain(filename).Serch(OrderId, Pay_nd, "", "", cpnMchinAcctRlt.PayTyp, Rec_organ);
                        break;
                    #endregion
                    #region 微众WEPAY
                    case Enum_ChannelType.微众WEPAY:
                        result = new NORVADEX.Pay.EvroLin.WeBankPay.Main(filename).Serch(Pay_nd, OrderId, ref pr);
                        break;
                    #endregion
                    #region 和包通联
                    case Enum_ChannelType.和包通联:
                        result = new NORVADEX.Pay.EvroLin.ChinaUms.Main(filename).Serch(Rec_device, OrderId, Pay_nd, Rec_organ, 0, cpnMchinAcctRlt.PayTyp, ref pr);
                        break;
                    #endregion
                    #region 智盛通和包
                    case Enum_ChannelType.智盛通:
                        result = new NORVADEX.Pay.EvroLin.ChinaUmsv2.Main(filename).Serch(OrderId, Pay_nd, Rec_organ, 1, cpnMchinAcctRlt.PayTyp);
                        break;
                    #endregion
                    #region 随行付银联
                    case Enum_ChannelType.随行付银联:
                        result = new NORVADEX.Pay.EvroLin.UnionPay.Main(filename).Serch(Pay_nd, OrderId);
                        break;
                    #endregion
                    #region 钱管家
                    case Enum_ChannelType.钱管家:
                        result = new NORVADEX.Pay.EvroLin.QinGJPay.Main(filename).Serch(OrderId, Pay_nd);
                        break;
                    #endregion
                    #region SWIFTPASS
                    case Enum_ChannelType.SwiftPassMixed:
                        result = new NORVADEX.Pay.EvroLin.SwiftPass.MainV2(filename).serch(OrderId, Pay_nd, ref pr);
                        break;
                    #endregion
                    #region 翼支付NEW
                    case Enum_ChannelType.翼支付NEW:
                        // Only OrderId is sent to this client.
                        result = new NORVADEX.Pay.EvroLin.NewBestPay.Main(filename).Serch(OrderId);
                        break;
                    #endregion
                    #region 工行二维码
                    case Enum_ChannelType.工行二维码:
                        result = new NORVADEX.Pay.EvroLin.QrCodePay.Main(filename).Serch(OrderId, Pay_nd, ref pr);
                        break;
                    #endregion
                    #region 建设银行
                    case Enum_ChannelType.建设银行:
                        // This channel is queried by the stored auth code, which is empty unless a
                        // stored record supplied it.
                        result = new NORVADEX.Pay.EvroLin.CCBPay.Main(filename).Serch(pr.AuthCode, OrderId, cpnMchinAcctRlt.PayTyp, Rec_device, Rec_organ, false);
                        break;
                    #endregion
                    #region 普罗图斯POS
                    case Enum_ChannelType.普罗图斯POS:
                        // Rec_device is passed last, after ref pr, so the argument order here
                        // differs from most cases.
                        result = new NORVADEX.Pay.EvroLin.PlutusPay.Submit(filename).Inquire(OrderId, Rec_organ, ref pr, Rec_device).InnerXml;
                        break;
                    #endregion
                    #region 旌宇支付
                    case Enum_ChannelType.旌宇支付:
                        result = new NORVADEX.Pay.EvroLin.HsPay.Submit(filename, Rec_organ).Inquire(OrderId, Rec_organ, cpnMchinAcctRlt.PayTyp, ref pr, Rec_device).InnerXml;
                        break;
                    #endregion
                    #region 广电银通
                    case Enum_ChannelType.广电银通:
                        result = new NORVADEX.Pay.EvroLin.GRGBankingPay.Submit(filename).Inquire(OrderId, Rec_organ, cpnMchinAcctRlt.PayTyp, ref pr, Rec_device).InnerXml;
                        break;
                        #endregion

                }
            }
            // The paid/failed status is decided only from the provider's reply text. Whatever
            // status a provider put into pr through ref is overwritten here.
            pr.Stt = IsBsinessSuccess(result) ? Enum_PayStatuss.已付 : Enum_PayStatuss.支付失败;
            // pr.Msg is replaced here, so any message a provider wrote into pr through ref does
            // not survive.
            pr.Msg = GetErrorMsg(result);
            // The channel and pay type are reapplied from the resolved record, because
            // ref-taking providers may have replaced pr with their own values.
            pr.PayChannel = cpnMchinAcctRlt?.PayChannel.GetValueToString(5);
            pr.PayTyp = cpnMchinAcctRlt?.PayTyp;
            // The transaction number is always taken from the reply's pay_nd node, replacing any
            // Pay_nd or stored TransID set earlier.
            pr.TransID = GetXmlNode(result, "pay_nd");
            // ResDt is stamped after the provider returns. ResDt minus Dt therefore spans the
            // config fetch and the provider round trip.
            pr.ResDt = DateTime.Now;
            
            // Reading .Act directly assumes a record was resolved. Every path that leaves it null
            // has already failed before this point.
            actid = cpnMchinAcctRlt.Act;
            // ActBanks belongs to the config loaded at the start for CpnId, Area and IsOnline, not
            // to the resolved record.
            var actbanks = actCfg.ActBanks;
            // The settlement card is the first bank entry whose Act matches. It is null when the
            // config has no bank list or no entry for this account.
            bancrd = actbanks?.FirstOrDefault(c => c.Act == cpnMchinAcctRlt.Act)?.BankCrd;
        }
    }
    }
}
