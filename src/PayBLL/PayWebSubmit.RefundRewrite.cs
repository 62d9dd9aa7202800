/*
 * Refunds an order through the payment provider that took it, answering the cash register with an
 * XML reply in result. Refund checks the pay code and the amount first. It then resolves the
 * channel setting cpnMchinAcctRlt from the first source that answers: the local pay log, the
 * action record, the business order table, or the cached merchant and activity tables. A
 * RefundRecord pr is built along the way. A refund id already recorded on a successfully logged
 * order is answered from the stored record without calling a provider. Otherwise the channel
 * configuration is put into apb.filename and a switch hands the refund to one provider class,
 * whose reply sets the record's status, message and transaction id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Text;
using Common;
using Common.Enums;
using Common.Log;
using Newtonsoft.Json;
using Common.UtilsTool;
using System.Web;
using System.Xml;
using NORVADEX.Business.Pay.API.NewGreen;
using Newtonsoft.Json.Serialization;
using NORVADEX.Pay.EvroLin.BestPayYF;
using NORVADEX.Pay.EvroLin.BankComm;
using NORVADEX.Pay.EvroLin.JXNSH;
using NORVADEX.Pay.EvroLin.BMPPay;
using NORVADEX.Pay.EvroLin.Cashsell;
using NORVADEX.Pay.EvroLin.CCBQYF;
using NORVADEX.Pay.EvroLin.CCBCPAYMIS;
using NORVADEX.Pay.EvroLin.CQPay;
using NORVADEX.Pay.EvroLin.JDDPay;
using NORVADEX.Pay.EvroLin.GTXYPay;
using NORVADEX.Pay.EvroLin.SXXHPay;
using NORVADEX.Pay.EvroLin.BYZNPos;
using NORVADEX.Pay.EvroLin.AgricultureBank;
using NORVADEX.Pay.EvroLin.RSCard;
using NORVADEX.Pay.EvroLin.NORRIVELPay;
using NORVADEX.Pay.EvroLin.ChinaTM;
using NORVADEX.Pay.EvroLin.CQRCB;
using NORVADEX.Pay.EvroLin.ZalsaRioPay;
using NORVADEX.Pay.EvroLin.GRGBankingPay;
using NORVADEX.Pay.EvroLin.DouYin;
using NORVADEX.Pay.EvroLin.HRZF;
using NORVADEX.Pay.EvroLin.Ysepay;
using NORVADEX.Pay.EvroLin.BMPPayRSA;
using NORVADEX.Pay.EvroLin.BRIRIMEX;
using NORVADEX.Pay.EvroLin.ZYBank;
using NORVADEX.Pay.EvroLin.CDRCB;
using NORVADEX.Pay.EvroLin.JLPay;
using NORVADEX.Pay.EvroLin.KuDianVip;
using NORVADEX.Pay.EvroLin.LZBank;
using NORVADEX.Pay.EvroLin.MeiTuandianping;
using NORVADEX.Pay.EvroLin.MSPay;
using NORVADEX.Pay.EvroLin.PolymerizationPay;
using NORVADEX.Pay.EvroLin.PolymerizationMisPay;
using NORVADEX.Pay.EvroLin.PayRecord;
using NORVADEX.Pay.EvroLin.HHAPAY;
using NORVADEX.Pay.EvroLin.UnifiedAP;
using NORVADEX.Pay.EvroLin.UnionPayOCPay;
using NORVADEX.Pay.EvroLin.UNBankMerchant;
using NORVADEX.Pay.EvroLin.UnicomPay;
using PayModel;
using PayModel.Base;
using NORVADEX.Pay.EvroLin.NewBestPay;
using NORVADEX.Pay.EvroLin.YouBabePay;
using NORVADEX.Pay.EvroLin.ChinaUmsv2;
using NORVADEX.Business.Pay.API;
using NORVADEX.Pay.EvroLin.WeBankPay;
using NORVADEX.Pay.EvroLin.MiYa;
using NORVADEX.Pay.EvroLin.Lcsw;
using System.Dynamic;
using PayBLL.OSPay;
using Common.GlobalType;
using NORVADEX.Business.Pay.API.AlipayComV2;
using NORVADEX.Pay.EvroLin.NorveRia;
using NORVADEX.Pay.EvroLin.DORTATECGiftCard;
using NORVADEX.Pay.EvroLin.JHNSH;
using NORVADEX.Pay.EvroLin.YNNX;
using NORVADEX.Pay.EvroLin.LordaTor;
using NORVADEX.Pay.EvroLin.PINGAN;

namespace PayBLL
{
    public partial class PayWebSubmit : PayBase
    {
        /// <summary>
        /// Overrides the PayBase refund entry and returns nothing. apb carries the request in aoy
        /// and the action queue in tp. It also carries working values that later steps read, namely
        /// filename, ordertime and reqRec_device. The outcome is left in the members result and pr,
        /// and the other members cpnMchinAcctRlt, oldorder, trid, ls_xmlslm, modelcache and
        /// isteturn are shared between the steps, so the order of the steps below matters.
        /// </summary>
        public override void Refund(ContextPayV2 apb)
        {
            // The whole refund runs inside an action queued on apb.tp. Success is set to true
            // before any checks. Every failure below is reported by throwing an exception, not by
            // clearing this flag.
            apb.tp.AddAction((x) =>
            {
                x.Success = true;

                // Auth_type must be at least 10 characters because later code cuts fixed slices
                // from it. Substring(2, 5) is the channel code and Substring(7, 3) is the pay
                // type. A shorter code would make those calls throw, so it is rejected here with a
                // readable message.
                if (apb.aoy.Auth_type.Length < 10)
                    throw new Exception(apb.aoy.Auth_type + "当前支付代码错误,请检查收银机传递的支付代码,新前置机支付代码长度为10位");


                // Refund_fee and Money are in cents. They are divided by 100 only for the message,
                // so 1250 shows as 12.50. A refund equal to the full order amount is allowed; only
                // a larger one is refused.
                if (apb.aoy.Refund_fee > apb.aoy.Money)
                    throw new Exception(string.Format("退款金额{0},大于原订单金额{1},不允许退款!",(((decimal)apb.aoy.Refund_fee)/100),(((decimal)apb.aoy.Money)/100)));

                // cpnMchinAcctRlt is the resolved channel setting (channel, pay type, activity,
                // config). Everything in this block only runs when no earlier step has filled it.
                // The order of lookups matters: local pay log, then action record, then business
                // record, then cached configuration.
                if (cpnMchinAcctRlt == null)
                {
                    //老数据需要提前拿到原始订单
                   oldorder = new PayLogHelper().ReadLocalPaylogs(apb.aoy.OrderId);
                    // A null oldorder means no locally logged payment exists for this order id, so
                    // the order is rebuilt from remote records. A non-null one is restored
                    // directly in the else branch further down, which skips every remote lookup.
                    if (oldorder == null)
                    {
                        // cmSeq must be given a value before the call because C# requires a ref
                        // argument to be definitely assigned.
                        var cmSeq = "";
                        // The action record is read by order id, company and area. cmSeq is an
                        // output of the call and is not used again in this method.
                        var t = new PayLogHelper().RedActToMysql(apb.aoy.OrderId, apb.aoy.CpnId, apb.aoy.Area, ref cmSeq); //从行动记录中获取信息
                        // A non-null t is already a complete channel setting and is used
                        // unchanged. The business records and cached tables below are consulted
                        // only when it is null.
                        if (t == null) //如果行动记录获取不到,则从业务记录中获取
                        {
                            
                            // TPayRecord stays null unless one of the two lookups below finds the
                            // order. When it is found and has an activity, its AuthCode, TransID,
                            // OrgID, PayChannel, PayTyp and Act drive the restore branch.
                            QuateRo.Domain.Model.Entities.CpnHafYearOrder TPayRecord = null;
                            // Only these channel codes are looked up in the business order table.
                            // Contains matches the code anywhere in Auth_type, not only at the
                            // channel position.
                            if (apb.aoy.Auth_type.Contains("00080") || apb.aoy.Auth_type.Contains("00086") || apb.aoy.Auth_type.Contains("00103") || apb.aoy.Auth_type.Contains("00087"))
                            {
                                // The business query is keyed by company id, area and order id,
                                // the same key the action record lookup used, and its result is a
                                // CpnHafYearOrder.
                                TPayRecord=pr.QueryOrderMyswl(apb.aoy.CpnId, apb.aoy.Area, apb.aoy.OrderId);
                            }
                            
                            // If the business query did not run or found nothing, the channel
                            // lookup is tried, so TPayRecord can still be filled here.
                            if (TPayRecord == null)
                            {
                                //再次生成行动记录
                                TPayRecord = new AcctHelper().GetPayChannel(apb.aoy.CpnId, apb.aoy.Area, apb.aoy.OrderId);
                                
                            }
                               
                            // The channel is always taken from characters 2..6 of Auth_type.
                            // Enum.Parse throws on a name it cannot map, which aborts the refund
                            // before any channel is called. A purely numeric string parses even
                            // when it is not a defined member.
                            Enum_ChannelType paychannlcode =
                                (Enum_ChannelType)Enum.Parse(typeof(Enum_ChannelType), apb.aoy.Auth_type.Substring(2, 5));

                            
                            // With no stored record, or a record with no activity, the channel
                            // setting must be rebuilt. It is rebuilt from what the cash register
                            // sent or from the cached merchant and activity tables.
                            if (TPayRecord == null || string.IsNullOrEmpty(TPayRecord?.Act))
                            {
                                //全新前置机处理
                                if (!string.IsNullOrEmpty(apb.aoy.payRcdjson))
                                {

                                    // payRcdjson is the payment record sent by the cash register.
                                    // AC is matched against the activity, EA becomes the pay type
                                    // and EC the channel.
                                    var payjson= JsonConvert.DeserializeObject<PayRcdjson>(apb.aoy.payRcdjson);
                                    // The merchant's own activity record is preferred. The generic
                                    // activity rule is only a fallback. If neither exists, the
                                    // activity is treated as expired and the refund is refused.
                                    var cfg = modelcache.cpnActMchinRcd.FirstOrDefault(a => a.Act == payjson.AC);
                                    // cfg is the first cached merchant record whose Act equals
                                    // payjson.AC, so with duplicate activity ids the earlier
                                    // cached entry wins. In this branch the channel comes from the
                                    // cash register's EC, not from the characters of Auth_type.
                                    if (cfg == null)
                                    {
                                        // The generic rule is searched with the same first-match
                                        // rule on AC.
                                        var cfacfg= modelcache.actChannelCfgRul.FirstOrDefault(a => a.Act == payjson.AC);
                                        // Only Act and ActCfg are taken from the rule. Pay type
                                        // and channel still come from the cash register's EA and
                                        // EC. EA is rendered through GetValueToString with length
                                        // 3, the same length as the pay type slot that is rebuilt
                                        // into Auth_type near the end.
                                        if (cfacfg != null)
                                            cpnMchinAcctRlt = new PayModel.DBPayModel.CpnActMchinRcd()
                                            {
                                                PayTyp = Common.EnumHelper.GetValueToString(payjson.EA, 3),
                                                PayChannel = payjson.EC,
                                                ActCfg = cfacfg.ActCfg,
                                                Act = cfacfg.Act
                                            };
                                        else
                                            throw new Exception("当前订单属于活动订单支付,且活动已经到期,无法退款,请检查运营事件");
                                    }

                                    else
                                        cpnMchinAcctRlt = new PayModel.DBPayModel.CpnActMchinRcd()
                                        {
                                            PayTyp = Common.EnumHelper.GetValueToString(payjson.EA, 3),
                                            PayChannel = payjson.EC,
                                           ActCfg = cfg.ActCfg, Act = cfg.Act
                                        };
                                }
                                else if (paychannlcode == Enum_ChannelType.阿里支付宝支付)
                                {
                                    // ty is the pay type that both cache lookups below must match.
                                    // Each branch of the Pay_nd test assigns 正扫, so the lookups
                                    // use 正扫 whatever Pay_nd starts with.
                                    var ty = Enum_AuthType.正扫;
                                    if (apb.aoy.Pay_nd.StartsWith("42"))
                                    {
                                        ty = Enum_AuthType.正扫;
                                    }
                                    else
                                    {
                                        ty = Enum_AuthType.正扫;

                                    }
                                    // The second lookup narrows the first to the same channel and
                                    // pay type. Its result replaces the first.
                                    var alicfg = modelcache.cpnActMchinRcd.FirstOrDefault(a => a.PayChannel == paychannlcode);
                                    alicfg = modelcache.cpnActMchinRcd.FirstOrDefault(a => a.PayChannel == paychannlcode && a.PayTyp == ty);
                                    // A null alicfg here means no merchant record matched both
                                    // channel and ty, even if the channel-only lookup had found
                                    // one, because that first result was replaced. A merchant
                                    // record that did match is used without consulting the rule
                                    // table.
                                    if (alicfg == null)
                                    {
                                        // A missing rule table and a missing rule inside it are
                                        // handled separately. The table being null sends control
                                        // straight to the else branch and its message.
                                        var cfglist = modelcache.actChannelCfgRul;
                                        // cfg is a rule entry and is converted to a merchant
                                        // record below, so the assignment after it can read
                                        // PayTyp, Act and ActCfg in one shape whichever table
                                        // supplied them.
                                        DynamoDB.ActChannelCfgRul cfg=null;
                                        if (cfglist != null)
                                        {
                                            // The rule must match the same channel and the same
                                            // pay type ty as the merchant lookup, again taking the
                                            // first match.
                                            cfg = cfglist.FirstOrDefault(a => a.PayChannel == paychannlcode && a.PayTyp == ty);
                                            // Copying the rule's four values into a new
                                            // CpnActMchinRcd gives alicfg the same shape as a
                                            // cached merchant record.
                                            if (cfg != null)
                                             alicfg =new DynamoDB.CpnActMchinRcd()
                                            {
                                                PayChannel = cfg.PayChannel,
                                                  PayTyp = cfg.PayTyp,
                                                  Act = cfg.Act,
                                                  ActCfg = cfg.ActCfg
                                            };
                                             // alicfg is still null only if no rule matched. The
                                             // message asks the cashier to retry after 30 seconds,
                                             // the same wording as when the table itself is
                                             // missing.
                                             if (alicfg == null)
                                                 throw new Exception(apb.aoy.OrderId + "退款失败，暂未获取到订单信息，请等待30秒后尝试，");
                                             // The channel written is paychannlcode, taken from
                                             // Auth_type, while the pay type, activity and config
                                             // come from the matched rule.
                                             cpnMchinAcctRlt = new PayModel.DBPayModel.CpnActMchinRcd()
                                             {
                                                 PayTyp = Common.EnumHelper.GetValueToString(alicfg.PayTyp, 3),
                                                 PayChannel = paychannlcode,
                                                 ActCfg = alicfg.ActCfg, Act = alicfg.Act
                                             };

                                        }
                                        else
                                        {
                                            // This is the same retry message as when no rule
                                            // matched, so the two failures look alike to the cash
                                            // register.
                                            throw new Exception(apb.aoy.OrderId + "退款失败，暂未获取到订单信息，请等待30秒后尝试，");
                                        }
                                    }
                                    else
                                    {
                                        // A cached merchant record that matched channel and ty
                                        // becomes the setting directly, with the pay type rendered
                                        // to 3 characters as elsewhere.
                                        cpnMchinAcctRlt = new PayModel.DBPayModel.CpnActMchinRcd()
                                        {
                                            PayTyp = Common.EnumHelper.GetValueToString(alicfg.PayTyp, 3),
                                            PayChannel = paychannlcode,
                                            ActCfg = alicfg.ActCfg, Act = alicfg.Act
                                        };
                                    }
                                }
                                else if (paychannlcode == Enum_ChannelType.未知)
                                {
                                    // Channel code 未知 means the channel was auto-detected at
                                    // payment time. No refund target can be chosen, so the cash
                                    // register is told to refund in cash.
                                    throw new Exception(apb.aoy.OrderId + "当前订单,退款通道为自动识别，无法进行退款操作,请执行现金退款！");


                                }
                                else
                                {
                                    // The record starts with Typ 支付. Typ is set to 退款
                                    // unconditionally before the channel call.
                                    pr = new RefundRecord();
                                    // H keeps only the hour of the local time in Dt, from 0 to 23,
                                    // for example 14 for a refund made at 14:35.
                                    pr.Dt = DateTime.Now;
                                    pr.H = pr.Dt.Hour;
                                    // Device and organ come from the request, because in this
                                    // branch no stored payment record exists to supply them.
                                    pr.RecDevice = apb.aoy.Rec_device;
                                    // Setting PayID here means the later test for an empty PayID
                                    // does not rebuild this record, unless OrderId itself is
                                    // empty.
                                    pr.PayID = apb.aoy.OrderId;
                                    pr.Typ = Enum_PayTyp.支付;
                                    // TransID starts empty. After a provider call the last step
                                    // fills it from the reply's pay_nd node.
                                    pr.TransID = "";
                                    pr.OrgID = apb.aoy.Rec_organ;


                                    // This first lookup matches the channel only. Its result is
                                    // kept when the pay type turns out to be 未知.
                                    var cfg = modelcache.cpnActMchinRcd.FirstOrDefault(a => a.PayChannel == paychannlcode);
                                    // Characters 7..9 of Auth_type give the pay type. When it is
                                    // 未知, matching uses the channel alone. Otherwise channel and
                                    // pay type must both match.
                                    var paytype = (Enum_AuthType)Enum.Parse(typeof(Enum_AuthType), apb.aoy.Auth_type.Substring(7, 3));
                                    // Enum.Parse throws when the three characters are neither a
                                    // member name nor a number, ending the refund before any
                                    // lookup by pay type. A numeric string parses even when it is
                                    // not a defined member.
                                    if (paytype != Enum_AuthType.未知)
                                        cfg = modelcache.cpnActMchinRcd.FirstOrDefault(a =>
                                            a.PayChannel == paychannlcode && a.PayTyp == paytype);
                                    // A null cfg means no merchant record matched, either by
                                    // channel alone for 未知 or by channel and pay type.
                                    if (cfg == null)
                                    {
                                        // This is the fallback to the activity rule table. A
                                        // missing table and a missing rule are reported with
                                        // different messages.
                                        var cfglist = modelcache.actChannelCfgRul;
                                        DynamoDB.ActChannelCfgRul cfg1 = null;
                                        if (cfglist != null)
                                        {
                                            // With pay type 未知 no rule is searched, so cfg stays
                                            // null and the refund fails with the message about no
                                            // activity pay channel.
                                            if (paytype != Enum_AuthType.未知)
                                                cfg1 = cfglist.FirstOrDefault(a =>
                                                    a.PayChannel == paychannlcode && a.PayTyp == paytype);
                             
                                            // The rule entry is copied into a merchant record so
                                            // that the assignment below treats both sources alike.
                                            if (cfg1 != null)
                                                cfg = new DynamoDB.CpnActMchinRcd()
                                                {
                                                    PayChannel = cfg1.PayChannel,
                                                    PayTyp = cfg1.PayTyp,
                                                    Act = cfg1.Act,
                                                    ActCfg = cfg1.ActCfg
                                                };
                                            if (cfg == null)
                                                throw new Exception(apb.aoy.OrderId + "当前订单无可用查询活动支付通道,无法进行退款操作");
                                            // As in the Alipay path, the stored channel is
                                            // paychannlcode. PayTyp, Act and ActCfg come from
                                            // whichever entry matched.
                                            cpnMchinAcctRlt = new PayModel.DBPayModel.CpnActMchinRcd()
                                            {
                                                PayTyp = Common.EnumHelper.GetValueToString(cfg.PayTyp, 3),
                                                PayChannel = paychannlcode,
                                                ActCfg = cfg.ActCfg,
                                                Act = cfg.Act
                                            };

                                        }
                                        else
                                        {
                                            throw new  Exception(apb.aoy.OrderId + "当前订单无可用查询支付通道,无法进行退款操作");
                                        }

                                    }
                                    else
                                    {
                                        // A merchant record that matched is used without
                                        // consulting the rule table, with the pay type rendered to
                                        // 3 characters.
                                        cpnMchinAcctRlt = new PayModel.DBPayModel.CpnActMchinRcd()
                                        {
                                            PayTyp = Common.EnumHelper.GetValueToString(cfg.PayTyp, 3),
                                            PayChannel = paychannlcode,
                                            ActCfg = cfg.ActCfg
                                        ,Act=cfg.Act
                                        };
                                    }

                                }


                            }
                            else //还原行动记录
                            {
                                // For example an AuthCode of "123T45" gives "123", and one
                                // starting with "T" gives an empty string. A null AuthCode also
                                // throws inside the try and is caught, leaving ordertime
                                // unchanged.
                                try
                                {
                                    // ordertime is the part of AuthCode before the first "T". If
                                    // there is no "T", IndexOf returns -1 and Substring throws.
                                    // That exception is swallowed, so ordertime keeps its previous
                                    // value. The 鈊融 channel uses this value.
                                    apb.ordertime = TPayRecord.AuthCode.Substring(0, TPayRecord.AuthCode.IndexOf("T"));
                                }
                                catch (Exception)
                                {
                                }

                                // trid keeps the original transaction id. Some channels, such as
                                // the DouYin case, need it to find the payment being refunded.
                                trid = TPayRecord.TransID;
                                // Organ and auth code are overwritten from the stored record.
                                // Channels then receive the values of the original payment rather
                                // than the ones sent with the refund.
                                apb.aoy.Rec_organ = TPayRecord.OrgID;
                                // Unlike the local-log path, Rec_device is not replaced here, so
                                // the request's device stays in apb.aoy for the provider call.
                                apb.aoy.Auth_code = TPayRecord.AuthCode;

                                // This record is built from the stored payment and already typed
                                // 退款. The request's refund id, amounts, device and cashier are
                                // written over it later in every path.
                                pr = new RefundRecord();
                                pr.Dt = DateTime.Now;
                                pr.H = pr.Dt.Hour;
                                pr.PayChannel = TPayRecord.PayChannel;
                                pr.PayTyp = TPayRecord.PayTyp;
                                pr.RecDevice = TPayRecord.RecDevice;
                                pr.OrgID = TPayRecord.OrgID;
                                pr.AuthCode = TPayRecord.AuthCode;
                                // Amt is the stored original payment amount. The amount being
                                // refunded goes into RfundAmt later, from the request.
                                pr.Amt = TPayRecord.Amt;
                                pr.PayID = apb.aoy.OrderId;
                                pr.Typ = Enum_PayTyp.退款;
                                // cpnMchinAcctRlt has not been assigned yet inside this block, so
                                // this yields null. CpnID is assigned again from the resolved
                                // setting once resolution is finished.
                                pr.CpnID = cpnMchinAcctRlt?.CpnID;
                                pr.ERPCpnId = apb.aoy.CpnId;
                                pr.TransID = TPayRecord.TransID;
                                pr.GodsInfo = apb.aoy.Goods_info;

                                // The activity config is looked up by the stored activity id
                                // first. If that fails, it is looked up by channel and pay type.
                                // Only when both fail is the refund refused as an inactive
                                // activity.
                                var cfg = apb.aoy.GetCpnActMchinRcd(TPayRecord.Act);
                                if (cfg == null)
                                {
                                    // The second lookup uses the stored channel and pay type text,
                                    // so a record whose activity id is no longer known can still
                                    // find a setting for the same channel.
                                    var cfg1 = apb.aoy.GetCpnActMchinRcdCh(TPayRecord.PayChannel,TPayRecord.PayTyp);
                                    if (cfg1 == null)
                                    {
                                        throw new Exception(TPayRecord.PayChannel+",当前订单账户为活动账户，请检查活动是否还生效"); 
                                    }
                                    else
                                    {
                                        //获得最后归属渠道
                                        cpnMchinAcctRlt = new PayModel.DBPayModel.CpnActMchinRcd()
                                       { PayTyp = TPayRecord.PayTyp, PayChannel = cfg1.PayChannel, ActCfg = cfg1.ActCfg, Act = cfg1.Act };
                                    }
                                }
                                else
                                {
                                    // In both outcomes the resolved setting keeps the stored pay
                                    // type. Channel, activity and config come from the matched
                                    // record.
                                    cpnMchinAcctRlt = new PayModel.DBPayModel.CpnActMchinRcd()
                                        { PayTyp = TPayRecord.PayTyp, PayChannel = cfg.PayChannel, ActCfg = cfg.ActCfg,Act=cfg.Act };
                                }
                                
                              
                            }
                        }
                        else
                        {
                            // The action record already holds the full channel setting used for
                            // the payment, so it is reused unchanged.
                            cpnMchinAcctRlt = t; //使用原来的配置退款
                        }


                    }
                    else //直接还原订单
                    {
                        try
                        {
                            // This is the same ordertime extraction as for TPayRecord. A missing
                            // "T" leaves ordertime untouched.
                            apb.ordertime = oldorder.AuthCode.Substring(0, oldorder.AuthCode.IndexOf("T"));
                        }
                        catch (Exception)
                        {
                        }

                        // trid carries the logged transaction id. Provider calls such as the
                        // shared case for the three MIS/POS channels need it to find the original
                        // payment.
                        trid = oldorder.TransID;
                        pr = new RefundRecord();
                        pr.Dt = DateTime.Now;
                        pr.H = pr.Dt.Hour;
                        // The device, organ and auth code of the original payment replace the
                        // request's values for every channel below.
                        apb.aoy.Rec_device = oldorder.RecDevice;
                        // Organ and auth code from the log replace the request's values, as the
                        // device did just above.
                        apb.aoy.Rec_organ = oldorder.OrgID;
                        apb.aoy.Auth_code = oldorder.AuthCode;
                        pr.RecDevice = oldorder.RecDevice;
                        pr.OrgID = oldorder.OrgID;
                        pr.AuthCode = oldorder.AuthCode;
                        pr.PayID = apb.aoy.OrderId; //原始订单号
                        pr.PayChannel = oldorder.PayChannel;
                        pr.PayTyp = oldorder.PayTyp;
                        pr.Typ = Enum_PayTyp.支付;
                        pr.Amt = oldorder.Amt;
                        pr.GodsInfo = apb.aoy.Goods_info;
                        // When the cash register sent Pay_nd, the transaction id is cleared.
                        // Otherwise it keeps whatever the new record already holds.
                        pr.TransID = string.IsNullOrEmpty(apb.aoy.Pay_nd) ? pr.TransID : "";
                        // The logged channel text is parsed by name or number, and a value that
                        // cannot be mapped throws and ends the refund. The activity id comes from
                        // the log's PID field.
                        cpnMchinAcctRlt = new PayModel.DBPayModel.CpnActMchinRcd()
                    {
                        PayTyp = oldorder.PayTyp,
                        PayChannel = (Enum_ChannelType)Enum.Parse(typeof(Enum_ChannelType), oldorder.PayChannel),
                        ActCfg = oldorder.ActCfg,
                        Act = oldorder.PID
                    };
      

                    }
                 }

                 // No branch above produced a record with an order id, so a minimal refund record
                 // is built from the resolved channel setting. The channel is written as a
                 // 5-character code; it is null when no setting was found.
                 if (string.IsNullOrEmpty(pr.PayID))
                 {
                     // The action-record, cash-register JSON and Alipay paths above do not build
                     // pr themselves. They rely on this step when pr has no PayID. Only request
                     // values and the resolved setting are at hand, so fields such as AuthCode,
                     // Amt and GodsInfo stay unset.
                     pr = new RefundRecord();
                     pr.PayChannel = cpnMchinAcctRlt == null ? null : Common.EnumHelper.GetValueToString(cpnMchinAcctRlt.PayChannel, 5);
                     pr.Dt = DateTime.Now;
                     pr.H = pr.Dt.Hour;
                     pr.RecDevice = apb.aoy.Rec_device;
                     pr.PayID = apb.aoy.OrderId;
                     pr.Typ = Enum_PayTyp.退款;
                     pr.PayChannel = cpnMchinAcctRlt == null ? null : Common.EnumHelper.GetValueToString(cpnMchinAcctRlt.PayChannel, 5);
                     // In this record pr.PayTyp and cpnMchinAcctRlt.PayTyp hold the same text, so
                     // switch cases reading either one get the same pay type.
                     pr.PayTyp =cpnMchinAcctRlt?.PayTyp;
                     pr.ERPCpnId = apb.aoy.CpnId;
                     pr.CpnID = cpnMchinAcctRlt?.CpnID;
                     // PID takes the activity id Act of the resolved setting, the same field the
                     // local-log path reads back when it restores a setting.
                     pr.PID = cpnMchinAcctRlt?.Act;
                     pr.OrgID = apb.aoy.Rec_organ;
                     // pr was just created, so without Pay_nd the transaction id keeps whatever
                     // value a new RefundRecord starts with.
                     pr.TransID = string.IsNullOrEmpty(apb.aoy.Pay_nd) ? pr.TransID : "";
                 }

                 //二次退款取原始订单的交易记录，渠道类型，因为二次退款只传了一个原始单号进来
                 else if (oldorder != null)
                 {
                     // pr becomes a RefundRecord converted from the logged PayRecord by
                     // TransExpV2. The request's refund values are written over this copy further
                     // down.
                     pr = Common.ClassHelper.TransExpV2<NORVADEX.Pay.EvroLin.PayRecord.PayRecord, RefundRecord>.Trans(oldorder);
                 }

                 // CpnID is taken from the resolved setting before the repeat check and the id are
                 // built. It is null when there is no setting or the setting carries no company
                 // id.
                 pr.CpnID = cpnMchinAcctRlt?.CpnID;
                 // Area always comes from the request, including when pr is the converted copy of
                 // the log.
                 pr.Area = apb.aoy.Area;
             
                 // The repeat check only applies when the locally logged order has status 交易成功.
                 if (oldorder?.Stt == Enum_PayStatuss.交易成功 )
                 {
                     // The same refund id was already processed. The stored result is rebuilt and
                     // returned without calling the channel again, so a retried request cannot
                     // refund twice.
                     if (oldorder?.RfundID == apb.aoy.Refund_id) //二次退款，返回原始处理结果
                     {
                         // These parses are not used for the reply. They still throw if the stored
                         // channel or pay type is not a known member, so the cached reply is only
                         // given for records that parse.
                         var cht = (Enum_ChannelType)Enum.Parse(typeof(Enum_ChannelType), oldorder.PayChannel);
                         var paytyp = (Enum_AuthType)Enum.Parse(typeof(Enum_AuthType), oldorder.PayTyp);
                         // This is the same reply envelope as channel results: WU_ROOT/HEAD plus
                         // BODY/RETURN_DATA. The cash register reads return_code, order_id, pay_nd
                         // and money from it.
                         var bxml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                         // RETURN_DATA is created first and then attached under BODY. Elements
                         // added to body afterwards still end up inside the document, because
                         // XElement keeps references.
                         var body = new XElement("RETURN_DATA");
                         bxml.Root.Add(new XElement("BODY", body));
                         // return_code is written as SUCCESS because only logs with status 交易成功
                         // reach this point.
                         body.Add(new XElement("return_code", "SUCCESS"));
                         body.Add(new XElement("MESSAGE", ""));
                         // order_id and pay_nd echo the logged PayID and TransID, so the cash
                         // register sees the identifiers from the first refund.
                         body.Add(new XElement("order_id", oldorder.PayID));
                         body.Add(new XElement("pay_nd", oldorder.TransID));
                         body.Add(new XElement("money_type", "CNY"));
                         // money is the stored original amount, taken as stored.
                         body.Add(new XElement("money", oldorder.Amt));
                         // A null Payinfo or Payment gives an empty element rather than a missing
                         // one, so the reply always has the same set of nodes.
                         body.Add(new XElement("pay_info", oldorder.Payinfo ?? ""));
                         body.Add(new XElement("payment", oldorder.Payment ?? ""));
                         // ls_xmlslm re-parses the built text, and its InnerXml becomes result, so
                         // this reply has the same text form as the replies from provider calls.
                         ls_xmlslm.LoadXml(bxml.ToString());
                         result = ls_xmlslm.InnerXml;
                         // The return exits the action early. No status, message or id below is
                         // written for a repeated refund.
                         Common.LoggerHelper.PayLog("Refund_Out_CacheAgain：", result);
                         // Success is still true from the start of the action, and result holds
                         // the rebuilt reply.
                         return;
                     }
                 }

                 // The record id is the company id followed by a 32-character hex GUID ("N"
                 // format, no dashes). When CpnID is null, the id is just the GUID.
                 pr.ID = pr.CpnID + Guid.NewGuid().ToString("N");

                 // From here on, the request's refund values always overwrite whatever the copied
                 // or restored record held.
                 pr.Typ = Enum_PayTyp.退款;
                 // RfundID holds the request's refund id. The repeat check above compares a logged
                 // record's RfundID with this value.
                 pr.RfundID = apb.aoy.Refund_id;
                 // RfundAmt is the requested refund in cents. The entry check guarantees it is at
                 // most Money, for example 1250 against an order of 5000.
                 pr.RfundAmt = apb.aoy.Refund_fee;
                 // The device is written from apb.aoy, which the local-log path may already have
                 // replaced with the logged device.
                 pr.RecDevice = apb.aoy.Rec_device;
                 pr.RecMan = apb.aoy.Rec_man;
                 pr.PayID = apb.aoy.OrderId; //原始订单号
                 // Price is the original order amount Money in cents, kept next to the refunded
                 // amount.
                 pr.Price = apb.aoy.Money;
                 // ERPCpnId is the company id sent by the request. It stays separate from CpnID,
                 // which comes from the channel setting or from the cache.
                 pr.ERPCpnId = apb.aoy.CpnId;
                 pr.CpnID = cpnMchinAcctRlt?.CpnID;
             
                 // If the channel setting has no company id, the company id from the cached model
                 // is used.
                 pr.CpnID = string.IsNullOrEmpty(pr.CpnID) ? modelcache.CpnId : pr.CpnID;
                 // The code is rebuilt as "01", then the 5-character channel, then the 3-character
                 // pay type. This gives the same 10-character layout that was checked on entry.
                 pr.Auth_type = "01" + pr.PayChannel + pr.PayTyp;
                 // filename carries the channel configuration handed to each channel class. Here
                 // it is the raw ActCfg text.
                 apb.filename = cpnMchinAcctRlt?.ActCfg;

                 // Failures while fetching or converting the remote configuration are swallowed,
                 // and apb.filename then keeps the raw ActCfg text set above. A null setting or
                 // null ActCfg also throws inside the try and ends here without error.
                 try
                 {
                     // An ActCfg containing "http" is a remote location. Its JSON list of
                     // key/value items is fetched and turned into an XML configuration document,
                     // which replaces filename.
                     if (cpnMchinAcctRlt.ActCfg.Contains("http"))
                     {
                         // The XML is assembled as text. Only the values are escaped, and the
                         // element names are written exactly as the keys arrive.
                         StringBuilder sw = new StringBuilder();
                         sw.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                         sw.AppendLine("<configuration>");

                         // The text returned by GetAWSContent for ActCfg is parsed as a JSON array
                         // of PayconfigDTO items and written in list order. A null parse result
                         // throws at ToList and is caught below.
                         JsonConvert.DeserializeObject<List<PayModel.DTOPayModel.PayconfigDTO>>(
                                 AwsHelper.GetAWSContent(cpnMchinAcctRlt.ActCfg))
                             .ToList()
                             .ForEach(a =>
                             {
                                 // Each item becomes a comment line followed by an element named
                                 // after its key. For example, Keyname "mchid" with Keyval "123"
                                 // gives <mchid>123</mchid>.
                                 sw.AppendLine($"<!--{AcctHelper.XmlComment(a.Comment)}-->");
                                 // SecurityElement.Escape turns <, >, &, double quote and
                                 // apostrophe in Keyval into XML entities, so "a&b" is written as
                                 // "a&amp;b".
                                 sw.AppendLine($"<{a.Keyname}>{System.Security.SecurityElement.Escape(a.Keyval)}</{a.Keyname}>");
                             });
                         sw.AppendLine("</configuration>");
                         // filename changes from the location to the full XML text only after
                         // every item has been written. A failure midway leaves the raw ActCfg in
                         // place.
                         apb.filename = sw.ToString();
                     }
                 }
                 catch (Exception)
                 {
                     
                 }
                 // When isteturn is set, no channel is called and the record fields after the
                 // switch are not filled.
                 if (!isteturn)
                 {

                     // The channel chosen above decides which provider class receives the refund.
                     // Most classes get Money and Refund_fee in cents as given. Some get yuan:
                     // these divide Refund_fee (and Money for some) by 100 first, so 1250 cents
                     // becomes 12.50. Calls that take ref pr may write provider data into the
                     // record before the fields below are filled.
                     switch (cpnMchinAcctRlt.PayChannel)

                     {
                         // Each case builds a provider object, mostly from apb.filename plus organ
                         // or device, calls its refund method and stores the reply text in result.
                         // An exception from a provider leaves the action before the status,
                         // message and transaction id after the switch are written. TQPay also
                         // takes ref pr, so it can write provider data into the record.
                         case Enum_ChannelType.工行扫似锦宝退款:
                             // The refund amount is passed in yuan, for example 1250 cents becomes
                             // 12.50.
                             result = new TQPay.Submit(apb.filename, apb.aoy.Rec_organ).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 Convert.ToDecimal(apb.aoy.Refund_fee) / 100,ref pr).InnerXml;
                             break;

                         // NXPay also gets the record's pay type and the refund reason. Its amount
                         // is in yuan like the case above, so 1250 cents is sent as 12.50, and it
                         // takes ref pr as well.
                         case Enum_ChannelType.农行扫似锦宝退款:
                             result = new NXPay.Submit(apb.filename, apb.aoy.Rec_organ).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 Convert.ToDecimal(apb.aoy.Refund_fee) / 100,pr.PayTyp,apb.aoy.Reason,ref pr).InnerXml;
                             break;
                         // MeldeNo is constructed with the order id as well as config and organ.
                         // It receives Refund_fee in cents unchanged, together with ref pr.
                         case Enum_ChannelType.亿邦动力银行前置退款:
                             result = new MeldeNo.Submit(apb.filename, apb.aoy.Rec_organ, apb.aoy.OrderId)
                                 .Refund(
                                     apb.aoy.Refund_id,
                                     apb.aoy.OrderId,
                                     apb.aoy.Refund_fee, ref pr).InnerXml;

                             break;
                         
                         // PRIVONEXPay gets the full set: Pay_nd, order amount, refund fee, the
                         // resolved pay type, organ, device, cashier and reason. Organ and device
                         // are passed both to the constructor and to the call.
                         case Enum_ChannelType.折扣饮户退款:
                             result = new PRIVONEXPay.Submit(apb.filename, apb.aoy.Rec_organ,apb.aoy.Rec_device).Refund(
                                 apb.aoy.Refund_id, apb.aoy.OrderId, apb.aoy.Pay_nd, apb.aoy.Money,
                                 apb.aoy.Refund_fee, cpnMchinAcctRlt.PayTyp, apb.aoy.Rec_organ, apb.aoy.Rec_device,
                                 apb.aoy.Rec_man, apb.aoy.Reason,ref pr).InnerXml;
                             break;
                         case Enum_ChannelType.阿里支付宝支付:
                             // The Alipay channel is split by the stored pay type. "002" and
                             // "00101" go to the Alipay API. "001", "021" and "00201" go to the
                             // WeChat V3 helper. Any other pay type calls nothing and leaves
                             // result as it was.
                             if ((cpnMchinAcctRlt.PayTyp == "002" || cpnMchinAcctRlt.PayTyp == "00101"))
                             {
                                 // The first argument is pr.PayTyp, while the branch test above
                                 // used cpnMchinAcctRlt.PayTyp. ref pr lets this API write into
                                 // the record.
                                 XDocument outxml =  new NORVADEX.Business.Pay.API.AlipayComV2.Submit(apb.filename).Refund(
                                      pr.PayTyp,
                                     apb.aoy.Refund_id,
                                     apb.aoy.OrderId,
                                     apb.aoy.Pay_nd,
                                     apb.aoy.Money,
                                     apb.aoy.Refund_fee,
                                     apb.aoy.Rec_organ,
                                     apb.aoy.Rec_device,
                                     apb.aoy.Rec_man,
                                     apb.aoy.Reason,ref pr);

                                 // The XDocument result is loaded into an XmlDocument so that
                                 // result gets the same InnerXml form as the other channels.
                                 var root = new XmlDocument();
                                 root.LoadXml(outxml.ToString());
                                 result = root.InnerXml;

                             }
                             else if (cpnMchinAcctRlt.PayTyp == "001" ||
                                      cpnMchinAcctRlt.PayTyp == "021" || cpnMchinAcctRlt.PayTyp=="00201")
                             {
                                 // The V3 helper receives cpnMchinAcctRlt.PayTyp, so one class
                                 // serves all three accepted pay types, and its InnerXml is used
                                 // directly.
                                 result = new NORVADEX.Pay.EvroLin.WeixinPay.V3Helper(apb.filename).Refund(
                                    cpnMchinAcctRlt.PayTyp,
                                    apb.aoy.Refund_id,
                                    apb.aoy.OrderId,
                                    apb.aoy.Pay_nd,
                                    apb.aoy.Money,
                                    apb.aoy.Refund_fee,
                                    apb.aoy.Rec_organ,
                                    apb.aoy.Rec_device,
                                    apb.aoy.Rec_man,
                                    apb.aoy.Reason,ref pr).InnerXml;
                             }
                             break; 
                         // XFPay is built from the config alone and gets no ref pr. Nothing
                         // provider-specific enters the record apart from the fields written after
                         // the switch.
                         case Enum_ChannelType.讯飞支付退款:
                             result = new NORVADEX.Pay.EvroLin.XFPay.Submit(apb.filename).Refund(
                                 pr.PayTyp,
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;                                   
                         // DiscountableMoney is cast to decimal without dividing by 100, so it
                         // keeps the unit the request uses. The final false is a fixed flag passed
                         // to this provider on every call.
                         case Enum_ChannelType.招行退款MIS:
                         case Enum_ChannelType.招行退款小程序支付MIS:
                         case Enum_ChannelType.智能POS退款:
                             // These three channels share one provider class. It receives the
                             // discountable amount instead of Refund_fee, the original transaction
                             // id trid, and the cash register's payment JSON.
                             result = new NORVADEX.Pay.EvroLin.DouYin.Submit(apb.aoy.Rec_organ, apb.filename).Refund(
                                 apb.aoy.OrderId,
                                 apb.aoy.Refund_id,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 (decimal)apb.aoy.DiscountableMoney,
                                 trid,
                                 apb.aoy.payRcdjson,
                                 false).InnerXml;
                             break;
                           
                         // HRZF is built with organ, device and config. Besides the common refund
                         // arguments it also gets Goods_info, the goods text from the request.
                         case Enum_ChannelType.海软智付退款:
                             result = new NORVADEX.Pay.EvroLin.HRZF.Submit(apb.aoy.Rec_organ, apb.aoy.Rec_device, apb.filename).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 pr.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason,
                                 apb.aoy.Goods_info).InnerXml;
                             break;
                         // LordaTor takes exactly the argument list of the case above, including
                         // Goods_info at the end.
                         case Enum_ChannelType.海漓退款:
                             result = new NORVADEX.Pay.EvroLin.LordaTor.Submit(apb.aoy.Rec_organ, apb.aoy.Rec_device, apb.filename).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 pr.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason,
                                 apb.aoy.Goods_info).InnerXml;
                             break;


                         // JYPay additionally receives pr.AuthCode. That is the stored payment's
                         // auth code when the record was built from a stored payment, and may be
                         // unset after the minimal record.
                         case Enum_ChannelType.建议卡退款:
                             result = new NORVADEX.Pay.EvroLin.JYPay.Submit(apb.aoy.Rec_organ, apb.aoy.Rec_device, apb.filename).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 pr.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason,
                                 pr.AuthCode).InnerXml;
                             break;
                  

                         // BRIRIMEX receives pr.Msg as it stands before the call, because the
                         // message is only rebuilt after the switch. It also gets the cash
                         // register's payRcdjson.
                         case Enum_ChannelType.小雨伞现金支付退款:
                             result = new NORVADEX.Pay.EvroLin.BRIRIMEX.Submit(apb.aoy.Rec_organ, apb.aoy.Rec_device, apb.filename).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 pr.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason,
                                 pr.Msg,apb.aoy.payRcdjson).InnerXml;
                             break;
                         // GFPay follows the most common pattern. Organ, device and config build
                         // the object. Then come refund id, order id, Pay_nd, Money and Refund_fee
                         // in cents, the record's pay type, organ, device, cashier and reason.
                         case Enum_ChannelType.广发退款:
                             result = new NORVADEX.Pay.EvroLin.GFPay.Submit(
                                 apb.aoy.Rec_organ, apb.aoy.Rec_device, apb.filename).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 pr.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                         // SXXHPay is built with organ, device and config and takes the common
                         // argument list unchanged.
                         case Enum_ChannelType.随行嘻嘻退款:
                             result = new NORVADEX.Pay.EvroLin.SXXHPay.Submit(apb.aoy.Rec_organ, apb.aoy.Rec_device, apb.filename).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 pr.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                         // BYZNPos uses the same constructor order of organ, device and config and
                         // the common refund arguments.
                         case Enum_ChannelType.华夏银行退款:
                             result = new NORVADEX.Pay.EvroLin.BYZNPos.Submit(
                                 apb.aoy.Rec_organ, apb.aoy.Rec_device, apb.filename).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 pr.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                         // AgricultureBank takes the same constructor and argument list as the two
                         // cases above, with amounts in cents.
                         case Enum_ChannelType.农行二维码退款:
                             result = new NORVADEX.Pay.EvroLin.AgricultureBank.Submit(
                                 apb.aoy.Rec_organ, apb.aoy.Rec_device, apb.filename).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 pr.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                         // GTXYPay is built with organ and config only, so the device reaches it
                         // just as a refund argument.
                         case Enum_ChannelType.桂通信液退款:
                            result = new NORVADEX.Pay.EvroLin.GTXYPay.Submit(
                                 apb.aoy.Rec_organ, apb.filename).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 pr.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                         // BOCPay has the same organ-and-config constructor as the case above and
                         // the common refund arguments.
                         case Enum_ChannelType.中行退款:
                             result = new NORVADEX.Pay.EvroLin.BOCPay.Submit(
                                 apb.aoy.Rec_organ, apb.filename).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 pr.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                 
                         case Enum_ChannelType.美团点评微信退款:
                             // This channel receives both the resolved company id and the ERP
                             // company id and area, together with the discountable amount instead
                             // of Refund_fee.
                             result = new NORVADEX.Pay.EvroLin.MeiTuandianping.Submit(apb.aoy.Rec_organ, apb.filename, pr.CpnID, apb.aoy.CpnId, apb.aoy.Area)
                                 .Refund(apb.aoy.OrderId, apb.aoy.Refund_id, apb.aoy.Pay_nd, apb.aoy.Money,
                                     (decimal)apb.aoy.DiscountableMoney).InnerXml;
                             break;
                 
                         // SubmitV2 from the same namespace as the case above is built with organ,
                         // device and config instead of the company ids. It takes the same Refund
                         // arguments, including the discountable amount.
                         case Enum_ChannelType.微小宝待定退款:
                             result = new NORVADEX.Pay.EvroLin.MeiTuandianping.SubmitV2(apb.aoy.Rec_organ, apb.aoy.Rec_device, apb.filename)
                                 .Refund(apb.aoy.OrderId, apb.aoy.Refund_id, apb.aoy.Pay_nd,
                                     apb.aoy.Money,
                                     (decimal)apb.aoy.DiscountableMoney).InnerXml;
                             break;
                         // MSPay is built with organ and config and receives the common list with
                         // the record's pay type.
                         case Enum_ChannelType.民商支付退款:
                             result = new NORVADEX.Pay.EvroLin.MSPay.Submit(
                                 apb.aoy.Rec_organ, apb.filename).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 pr.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                         // JDDPay mirrors the case above: organ and config in the constructor,
                         // then the common list.
                         case Enum_ChannelType.京东闪购退款:
                             result = new NORVADEX.Pay.EvroLin.JDDPay.Submit(
                                 apb.aoy.Rec_organ, apb.filename).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 pr.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                         // BestPayYF uses the same organ-and-config constructor and common list,
                         // with amounts in cents.
                         case Enum_ChannelType.钱包天下退款:
                             result = new NORVADEX.Pay.EvroLin.BestPayYF.Submit(
                                 apb.aoy.Rec_organ, apb.filename).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 pr.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                         // RSCard takes the organ-and-config constructor and the common refund
                         // list like the cases around it.
                         case Enum_ChannelType.消费卡退款:
                             result = new NORVADEX.Pay.EvroLin.RSCard.Submit(apb.aoy.Rec_organ, apb.filename).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 pr.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                         // HZPay's constructor takes organ, config and device in that order,
                         // unlike the organ, device, config order used by several other classes.
                         case Enum_ChannelType.杭州银行退款:
                             result = new NORVADEX.Pay.EvroLin.HZPay.Submit(
                                 apb.aoy.Rec_organ, apb.filename, apb.aoy.Rec_device).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 pr.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;


                             break;
                    
                         // JLPay.Submit is built with organ and config. The next case uses a
                         // second class from the same namespace.
                         case Enum_ChannelType.快钱退款:
                             result = new NORVADEX.Pay.EvroLin.JLPay.Submit(apb.aoy.Rec_organ, apb.filename).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 pr.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                         // SubmitV2 is built with the pay type cut from the request's Auth_type,
                         // characters 7..9, while the Refund call gets pr.PayTyp. For Auth_type
                         // "01ccccc002" the constructor receives "002".
                         case Enum_ChannelType.支付宝扫码退款v2:
                             result = new NORVADEX.Pay.EvroLin.JLPay.SubmitV2(
                                 apb.aoy.Rec_organ, apb.aoy.Rec_device, apb.aoy.Auth_type.Substring(7,3), apb.filename).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 pr.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                 
                         // CQPay is built with organ and config and takes the common list in
                         // cents.
                         case Enum_ChannelType.储蓄卡退款:
                             result = new NORVADEX.Pay.EvroLin.CQPay.Submit(
                                 apb.aoy.Rec_organ, apb.filename).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 pr.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                 

                         // CloudPos is built with organ, device and config before the common
                         // refund list.
                         case Enum_ChannelType.云平台退款:
                             result = new NORVADEX.Pay.EvroLin.CloudPos.Submit(
                                 apb.aoy.Rec_organ, apb.aoy.Rec_device, apb.filename).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 pr.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                         // UnifiedAP takes organ and config in its constructor and the common
                         // list.
                         case Enum_ChannelType.银旗付退款:
                             result = new NORVADEX.Pay.EvroLin.UnifiedAP.Submit(
                                 apb.aoy.Rec_organ, apb.filename).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 pr.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                         case Enum_ChannelType.自动唤醒wappay退款:
                             result = new NORVADEX.Pay.EvroLin.ChinaTM.Submit(
                                 apb.aoy.Rec_organ, apb.filename).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 pr.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                         case Enum_ChannelType.重庆农商行退款:
                             result = new NORVADEX.Pay.EvroLin.CQRCB.Submit(
                                 apb.aoy.Rec_organ, apb.filename).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 pr.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                         // ZalsaRioPay, like the two cases above, is built with organ and config
                         // and gets amounts in cents.
                         case Enum_ChannelType.长沙银行退款:
                             result = new NORVADEX.Pay.EvroLin.ZalsaRioPay.Submit(
                                 apb.aoy.Rec_organ, apb.filename).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 pr.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                         // GRGBankingPay is built from the config alone. It takes refund id,
                         // Pay_nd, Refund_fee in cents, organ, device, order id and the resolved
                         // pay type; Money is not among its arguments.
                         case Enum_ChannelType.广东广电通退款:
                             result = new NORVADEX.Pay.EvroLin.GRGBankingPay.Submit(apb.filename).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Refund_fee,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.OrderId,
                                 cpnMchinAcctRlt.PayTyp).InnerXml;
                             break;
                         // CCBQYFSDK is a separate class from the CCBQYF one used a few cases
                         // further down. It is built with organ, device and config.
                         case Enum_ChannelType.建行退款_福汽:
                             result = new NORVADEX.Pay.EvroLin.CCBQYFSDK.Submit(
                                 apb.aoy.Rec_organ, apb.aoy.Rec_device, apb.filename).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 pr.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                         // PAYCOOPLUS uses the organ-and-config constructor and the common list.
                         case Enum_ChannelType.PAYCOOPLUS退款:
                             result = new NORVADEX.Pay.EvroLin.PAYCOOPLUS.Submit(
                                 apb.aoy.Rec_organ, apb.filename).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 pr.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                         // YYPay follows the same organ-and-config pattern as the case above.
                         case Enum_ChannelType.YYPay退款:
                             result = new NORVADEX.Pay.EvroLin.YYPay.Submit(
                                 apb.aoy.Rec_organ, apb.filename).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 pr.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                         // CCBQYF.Submit receives the device in the first slot, where most classes
                         // receive the organ, followed by the config.
                         case Enum_ChannelType.建行企业付退款:
                             result = new NORVADEX.Pay.EvroLin.CCBQYF.Submit(
                                 apb.aoy.Rec_device, apb.filename).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 pr.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                         // UnionPayOCPay is built with organ, device and config and takes the
                         // common refund list.
                         case Enum_ChannelType.银联OC退款:
                             result = new NORVADEX.Pay.EvroLin.UnionPayOCPay.Submit(
                                 apb.aoy.Rec_organ, apb.aoy.Rec_device, apb.filename).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 pr.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                         // NORRIVELPay is built with organ and config, with amounts in cents.
                         case Enum_ChannelType.拉卡拉退款:
                             result = new NORVADEX.Pay.EvroLin.NORRIVELPay.Submit(
                                 apb.aoy.Rec_organ, apb.filename).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 pr.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;


                         // PolymerizationPay and, in the next case, PolymerizationMisPay share the
                         // same constructor order and refund argument list.
                         case Enum_ChannelType.聚合支付退款:
                             result = new NORVADEX.Pay.EvroLin.PolymerizationPay.Submit(
                                 apb.aoy.Rec_organ, apb.aoy.Rec_device, apb.filename).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 pr.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                         case Enum_ChannelType.聚合支付创世红退款:
                             result = new NORVADEX.Pay.EvroLin.PolymerizationMisPay.Submit(
                                 apb.aoy.Rec_organ, apb.aoy.Rec_device, apb.filename).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 pr.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                 

               
                         // HHAPAY.Submit is built with organ and config. The V2 class in the next
                         // case adds the device between them.
                         case Enum_ChannelType.畅捷联行号退款:
                             result = new NORVADEX.Pay.EvroLin.HHAPAY.Submit(apb.aoy.Rec_organ, apb.filename).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee, 
                                 pr.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                         case Enum_ChannelType.畅捷币商联行号退款:
                             result = new NORVADEX.Pay.EvroLin.HHAPAY.SubmitV2(apb.aoy.Rec_organ, apb.aoy.Rec_device, apb.filename).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee, 
                                 pr.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;

                         // The CDRCB call ends with the cashier, so no refund reason is passed to
                         // this provider.
                         case Enum_ChannelType.成都联动退款:
                             result = new NORVADEX.Pay.EvroLin.CDRCB.Submit(
                                 apb.aoy.Rec_organ, apb.filename).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 pr.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man).InnerXml;
                             break;
                 

                         // FshowsPay takes the record's pay type as its first Refund argument. It
                         // is built from the config only, so organ and device reach it just as
                         // arguments.
                         case Enum_ChannelType.小雨伞扫码退款:
                             result = new NORVADEX.Pay.EvroLin.FshowsPay.Submit(
                                 apb.filename).Refund(
                                 pr.PayTyp,
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                         // BestPay receives the resolved cpnMchinAcctRlt.PayTyp first rather than
                         // pr.PayTyp, and is built with organ, device and config.
                         case Enum_ChannelType.翼付通退款:
                             result = new NORVADEX.Pay.EvroLin.BestPay.Submit(apb.aoy.Rec_organ, apb.aoy.Rec_device,
                                 apb.filename).Refund(cpnMchinAcctRlt.PayTyp,
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                         // FwchuangPay has the shape of the FshowsPay case: config-only
                         // constructor and the record's pay type first.
                         case Enum_ChannelType.锋网创退款:
                             result = new NORVADEX.Pay.EvroLin.FwchuangPay.Submit(
                                 apb.filename).Refund(
                                 pr.PayTyp,
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                         // _51byodPay is built from the config and takes the resolved pay type
                         // first, then the common values.
                         case Enum_ChannelType.五一扫码退款:
                             result = new NORVADEX.Pay.EvroLin._51byodPay.Submit(
                                 apb.filename).Refund(
                                 cpnMchinAcctRlt.PayTyp,
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                         // SybWxPayService uses a lowercase refund method whose arguments are
                         // Refund_fee in cents, refund id, Pay_nd and order id, in that order.
                         case Enum_ChannelType.微信JS退款:
                             result = new NORVADEX.Pay.EvroLin.WxPay.SybWxPayService(
                                 apb.filename, apb.aoy.Rec_organ).refund(apb.aoy.Refund_fee, apb.aoy.Refund_id,
                                 apb.aoy.Pay_nd, apb.aoy.OrderId).InnerXml;
                             break;

                         case Enum_ChannelType.易付扫码退款:
                             // This provider returns an XDocument. It is loaded through ls_xmlslm
                             // so that result is InnerXml text like the other channels.
                             ls_xmlslm.LoadXml( new NORVADEX.Pay.EvroLin.YiPay.Submit(
                                 apb.filename).Refund(cpnMchinAcctRlt.PayTyp,
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason,ref pr).ToString());
                             result = ls_xmlslm.InnerXml;
                             break;
                         // MiYa's SubmitWeb also returns an XDocument and takes ref pr, so its
                         // reply passes through ls_xmlslm the same way as in the case above.
                         case Enum_ChannelType.秒雅扫码退款:
                             ls_xmlslm.LoadXml(new NORVADEX.Pay.EvroLin.MiYa.SubmitWeb(
                                 apb.filename).Refund(cpnMchinAcctRlt.PayTyp,
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason,ref pr).ToString());
                             result = ls_xmlslm.InnerXml;
                             break;

                         // Lamic is built with the device, not the organ. It gets the refund
                         // amount in yuan with ref pr, so 1250 cents arrives as 12.50.
                         case Enum_ChannelType.双乾支付退款:
                             result = new NORVADEX.Pay.EvroLin.Lamic.Submit(
                                 apb.aoy.Rec_device, apb.filename).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 Convert.ToDecimal(apb.aoy.Refund_fee) / 100,ref pr).InnerXml;
                             break;
                         // DoraBao takes the order id before the refund id, then Money and
                         // Refund_fee in cents, and ref pr.
                         case Enum_ChannelType.多拉宝退款:
                             result = new NORVADEX.Pay.EvroLin.DoraBao.Submit(
                                 apb.aoy.Rec_organ, apb.filename).Refund(
                                 apb.aoy.OrderId,
                                 apb.aoy.Refund_id,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,ref pr).InnerXml;

                             break;
                      
                         // Ysepay's first argument is apb.ordertime, the AuthCode prefix before
                         // "T" taken in the restore steps. If no restore ran or the prefix could
                         // not be cut, ordertime holds whatever value it had before.
                         case Enum_ChannelType.鈊融退款:
                             result = new NORVADEX.Pay.EvroLin.Ysepay.Submit(
                                 apb.aoy.Rec_organ, apb.filename).Refund(
                                 apb.ordertime,
                                 apb.aoy.OrderId,
                                 apb.aoy.Refund_id,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 apb.aoy.payRcdjson).InnerXml;
                             break;

                         // TaiMi gets only the order id, refund id, Money and Refund_fee from the
                         // request, with no Pay_nd or pay type.
                         case Enum_ChannelType.太米退款:
                             result = new NORVADEX.Pay.EvroLin.TaiMi.Submit(
                                 apb.aoy.Rec_organ, apb.filename).Refund(
                                 apb.aoy.OrderId,
                                 apb.aoy.Refund_id,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee
                                 ).InnerXml;
                             break;

                         // JXNSH has the call shape of the case above but also passes ref pr.
                         case Enum_ChannelType.嘉兴农商行退款:
                             result = new NORVADEX.Pay.EvroLin.JXNSH.Submit(
                                 apb.aoy.Rec_organ, apb.filename).Refund(
                                 apb.aoy.OrderId,
                                 apb.aoy.Refund_id,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,ref pr).InnerXml;
                             break;

                         // HXTPay receives the whole 10-character Auth_type in place of a pay
                         // type, plus the ERP company id, the area and payRcdjson.
                         case Enum_ChannelType.合信通退款:
                             result = new NORVADEX.Pay.EvroLin.HXTPay.Submit(apb.aoy.Rec_organ, apb.filename).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee, 
                                 apb.aoy.Auth_type,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.CpnId,
                                 apb.aoy.Area,
                                 apb.aoy.payRcdjson).InnerXml;
                             break;
                         // IxdaNo gets both amounts in yuan: Money 5000 and Refund_fee 1250 become
                         // 50.00 and 12.50, followed by the goods info.
                         case Enum_ChannelType.鑫沅退款:
                             result = new NORVADEX.Pay.EvroLin.IxdaNo.Submit(
                                 apb.aoy.Rec_organ, apb.filename).Refund(
                                 apb.aoy.OrderId,
                                 apb.aoy.Refund_id,
                                 Convert.ToDecimal(apb.aoy.Money) / 100, 
                                 Convert.ToDecimal(apb.aoy.Refund_fee) / 100,
                                 apb.aoy.Goods_info).InnerXml;
                             break;
                         // JDPay is built from the config alone and gets just order id, refund id
                         // and Refund_fee in cents, with ref pr.
                         case Enum_ChannelType.京东退款_东八小邮差:
                             result = new NORVADEX.Pay.EvroLin.JDPay.Submit(apb.filename)
                                 .Refund(apb.aoy.OrderId, apb.aoy.Refund_id, apb.aoy.Refund_fee,ref pr).InnerXml;
                             break;
                         // Liantuofu is built with config then organ, and receives
                         // cpnMchinAcctRlt.PayTyp in the pay type slot.
                         case Enum_ChannelType.钱方扫码退款:
                             result = new NORVADEX.Pay.EvroLin.Liantuofu.Submit(apb.filename, apb.aoy.Rec_organ).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 cpnMchinAcctRlt.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                         // Cynelin is built from the config alone and gets the same refund list as
                         // the case above.
                         case Enum_ChannelType.钱方锁呗:
                             result = new NORVADEX.Pay.EvroLin.Cynelin.Submit(
                                 apb.filename).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 cpnMchinAcctRlt.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                         // From here several classes are built with config first and organ second.
                         // They take cpnMchinAcctRlt.PayTyp in the pay type slot instead of
                         // pr.PayTyp.
                         case Enum_ChannelType.工银退款收款邦:
                             result = new NORVADEX.Pay.EvroLin.QrCodePayICBC.Submit(apb.filename, apb.aoy.Rec_organ).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 cpnMchinAcctRlt.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                         // SwiftpassV2 is built from the config alone but takes the same refund
                         // list as its neighbours.
                         case Enum_ChannelType.随行付全民付退款:
                             result = new NORVADEX.Pay.EvroLin.SwiftpassV2.Submit(apb.filename).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 cpnMchinAcctRlt.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                         case Enum_ChannelType.信合民生通退款:
                             result = new NORVADEX.Pay.EvroLin.ShuLetterPay.Submit(apb.filename, apb.aoy.Rec_organ).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 cpnMchinAcctRlt.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                         case Enum_ChannelType.农行直连退款:
                             result = new NORVADEX.Pay.EvroLin.TFBankPay.Submit(apb.filename, apb.aoy.Rec_organ).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 cpnMchinAcctRlt.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                         // VellelixPosCard is also built from the config alone, with amounts in
                         // cents and the resolved pay type.
                         case Enum_ChannelType.电子证书退款:
                             result = new NORVADEX.Pay.EvroLin.VellelixPosCard.Submit(apb.filename).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 cpnMchinAcctRlt.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                         case Enum_ChannelType.福卡退款:
                             result = new NORVADEX.Pay.EvroLin.Fuiou.Submit(apb.filename, apb.aoy.Rec_organ).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 cpnMchinAcctRlt.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                         // Lcsw follows the config-and-organ pattern with the resolved pay type.
                         case Enum_ChannelType.利楚扫呗退款:
                             result = new NORVADEX.Pay.EvroLin.Lcsw.Submit(apb.filename, apb.aoy.Rec_organ).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 cpnMchinAcctRlt.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                         // PRIRODORPay gets Money cast to decimal in cents and Refund_fee divided
                         // by 100. With Money 5000 and Refund_fee 1250 it receives 5000 and 12.50.
                         case Enum_ChannelType.PRIRODORPay退款:
                             result = new NORVADEX.Pay.EvroLin.PRIRODORPay.Submit(apb.filename, apb.aoy.Rec_organ).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 (decimal)apb.aoy.Money,
                                 Convert.ToDecimal(apb.aoy.Refund_fee) / 100,
                                 cpnMchinAcctRlt.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                         // HNNXPay converts the amounts exactly as in the case above and adds the
                         // device to its constructor.
                         case Enum_ChannelType.河南农信退款:
                             result = new NORVADEX.Pay.EvroLin.HNNXPay.Submit(apb.filename, apb.aoy.Rec_organ, apb.aoy.Rec_device).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 (decimal)apb.aoy.Money,
                                 Convert.ToDecimal(apb.aoy.Refund_fee) / 100,
                                 cpnMchinAcctRlt.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                   
                         // TrustPay gets both amounts in yuan, so 5000 and 1250 cents become 50.00
                         // and 12.50.
                         case Enum_ChannelType.建设银行退款:
                             result = new NORVADEX.Pay.EvroLin.TrustPay.Submit(apb.filename, apb.aoy.Rec_organ).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 Convert.ToDecimal(apb.aoy.Money) / 100,
                                 Convert.ToDecimal(apb.aoy.Refund_fee) / 100,
                                 cpnMchinAcctRlt.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                         // ExternalPay converts both amounts the same way as the case above before
                         // the resolved pay type.
                         case Enum_ChannelType.招行逸码:
                             result = new NORVADEX.Pay.EvroLin.ExternalPay.Submit(apb.filename, apb.aoy.Rec_organ).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 Convert.ToDecimal(apb.aoy.Money) / 100,
                                 Convert.ToDecimal(apb.aoy.Refund_fee) / 100,
                                 cpnMchinAcctRlt.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                         // YNNX is built with config and device rather than config and organ.
                         case Enum_ChannelType.银行退款_YNNX:
                             result = new NORVADEX.Pay.EvroLin.YNNX.Submit(apb.filename, apb.aoy.Rec_device).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 cpnMchinAcctRlt.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                         // CmbchinaPay takes the common list with the resolved pay type plus
                         // payRcdjson at the end.
                         case Enum_ChannelType.应用外请求退款:
                             result = new NORVADEX.Pay.EvroLin.CmbchinaPay.Submit(apb.filename, apb.aoy.Rec_organ).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 cpnMchinAcctRlt.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason,
                                 apb.aoy.payRcdjson).InnerXml;
                             break;
                         // KuDianVip receives the resolved pay type twice: once in its constructor
                         // with config and device, and again in the Refund call.
                         case Enum_ChannelType.KuDianVip退款:
                             result = new NORVADEX.Pay.EvroLin.KuDianVip.Submit(apb.filename, apb.aoy.Rec_device,cpnMchinAcctRlt.PayTyp).
                                 Refund(apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 cpnMchinAcctRlt.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                         // CmbPayBtoC follows the config-and-organ pattern with amounts in cents.
                         case Enum_ChannelType.网联交易退款:
                             result = new NORVADEX.Pay.EvroLin.CmbPayBtoC.Submit(apb.filename, apb.aoy.Rec_organ).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 cpnMchinAcctRlt.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                         // BankComm uses the same constructor and refund list as the case above.
                         case Enum_ChannelType.交通退款:
                             result = new NORVADEX.Pay.EvroLin.BankComm.Submit(apb.filename, apb.aoy.Rec_organ).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 cpnMchinAcctRlt.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                         // BMPPay is built from the config alone, while the RSA class in the next
                         // case also takes the organ.
                         case Enum_ChannelType.刷卡退款:
                             result = new NORVADEX.Pay.EvroLin.BMPPay.Submit(apb.filename).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 cpnMchinAcctRlt.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                         case Enum_ChannelType.建行直连退款:
                             result = new NORVADEX.Pay.EvroLin.BMPPayRSA.Submit(apb.filename, apb.aoy.Rec_organ).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 cpnMchinAcctRlt.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                         // LZBank follows the config-and-organ pattern and the common refund list.
                         case Enum_ChannelType.浙银退款:
                             result = new NORVADEX.Pay.EvroLin.LZBank.Submit(apb.filename, apb.aoy.Rec_organ).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 cpnMchinAcctRlt.PayTyp,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                         // UNBankMerchant's call starts with the order id and refund id, then the
                         // amounts in cents, the ERP company id, area and payRcdjson. No Pay_nd or
                         // pay type is passed.
                         case Enum_ChannelType.联通退款:
                             result = new NORVADEX.Pay.EvroLin.UNBankMerchant.Submit(apb.filename, apb.aoy.Rec_organ).Refund(
                                 apb.aoy.OrderId,
                                 apb.aoy.Refund_id,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 apb.aoy.CpnId,
                                 apb.aoy.Area,                                         
                                 apb.aoy.payRcdjson
                                 
                             ).InnerXml;
                             break;
                         // YouLian is built from the config and receives refund id, order id, the
                         // resolved pay type, Money and the device.
                         case Enum_ChannelType.银联退款:
                             result=new NORVADEX.Pay.EvroLin.YouLian.Submit(apb.filename).Refund(apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 cpnMchinAcctRlt.PayTyp,
                                 apb.aoy.Money,
                                 apb.aoy.Rec_device).InnerXml;
                             break;
                         // CCBCPAYMIS takes order id, Pay_nd, then refund id. Refund_fee goes
                         // through Convert.ToDecimal without scaling, so 1250 cents stays 1250.
                         case Enum_ChannelType.微众直连退款:
                             result = new NORVADEX.Pay.EvroLin.CCBCPAYMIS.Submit(apb.aoy.Rec_organ, apb.filename).Refund(
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Refund_id,
                                 apb.aoy.Money,
                                 Convert.ToDecimal(apb.aoy.Refund_fee),
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device).InnerXml;
                             break;
                    
                         // Platform receives the whole Auth_type in the pay type slot, as do
                         // several of the cases that follow.
                         case Enum_ChannelType.平台退款:
                             result = new NORVADEX.Pay.EvroLin.Platform.Submit(apb.aoy.Rec_organ, apb.filename).Refund(
                                 apb.aoy.Refund_id,
                                 apb.aoy.OrderId,
                                 apb.aoy.Pay_nd,
                                 apb.aoy.Money,
                                 apb.aoy.Refund_fee,
                                 apb.aoy.Auth_type,
                                 apb.aoy.Rec_organ,
                                 apb.aoy.Rec_device,
                                 apb.aoy.Rec_man,
                                 apb.aoy.Reason).InnerXml;
                             break;
                        // XYNS is built with config and device, and its call ends with the
                        // cashier, without the reason.
                        case Enum_ChannelType.兴业数金全员退款:
                            result = new NORVADEX.Pay.EvroLin.XYNS.Submit(apb.filename, apb.aoy.Rec_device).Refund(
                                apb.aoy.Refund_id,
                                apb.aoy.OrderId,
                                apb.aoy.Pay_nd,
                                apb.aoy.Money,
                                apb.aoy.Refund_fee,
                                apb.aoy.Auth_type,
                                apb.aoy.Rec_organ,
                                apb.aoy.Rec_device,
                                apb.aoy.Rec_man).InnerXml;
                            break;
                        // RALVAREN is built with config and device and takes the full Auth_type
                        // along with the reason.
                        case Enum_ChannelType.东莞长安退款:
                            result = new NORVADEX.Pay.EvroLin.RALVAREN.Submit(apb.filename, apb.aoy.Rec_device).Refund(
                                apb.aoy.Refund_id,
                                apb.aoy.OrderId,
                                apb.aoy.Pay_nd,
                                apb.aoy.Money,
                                apb.aoy.Refund_fee,
                                apb.aoy.Auth_type,
                                apb.aoy.Rec_organ,
                                apb.aoy.Rec_device,
                                apb.aoy.Rec_man,
                                apb.aoy.Reason).InnerXml;
                        break;

                        // NorveRia, and the PINGAN case further down, also receive payRcdjson
                        // after the reason.
                        case Enum_ChannelType.金华银行礼品卡退款:
                            result = new NORVADEX.Pay.EvroLin.NorveRia.Submit(apb.filename, apb.aoy.Rec_device).Refund(
                                apb.aoy.Refund_id,
                                apb.aoy.OrderId,
                                apb.aoy.Pay_nd,
                                apb.aoy.Money,
                                apb.aoy.Refund_fee,
                                apb.aoy.Auth_type,
                                apb.aoy.Rec_organ,
                                apb.aoy.Rec_device,
                                apb.aoy.Rec_man,
                                apb.aoy.Reason,apb.aoy.payRcdjson).InnerXml;
                            break;
                        // DORTATECGiftCard is built with config and organ and takes the full
                        // Auth_type.
                        case Enum_ChannelType.银河数科礼品卡退款:
                            result = new NORVADEX.Pay.EvroLin.DORTATECGiftCard.Submit(apb.filename, apb.aoy.Rec_organ).Refund(
                                apb.aoy.Refund_id,
                                apb.aoy.OrderId,
                                apb.aoy.Pay_nd,
                                apb.aoy.Money,
                                apb.aoy.Refund_fee,
                                apb.aoy.Auth_type,
                                apb.aoy.Rec_organ,
                                apb.aoy.Rec_device,
                                apb.aoy.Rec_man,
                                apb.aoy.Reason).InnerXml;
                            break;
                        case Enum_ChannelType.平安退款:
                            result = new NORVADEX.Pay.EvroLin.PINGAN.Submit(apb.filename, apb.aoy.Rec_organ).Refund(
                                apb.aoy.Refund_id,
                                apb.aoy.OrderId,
                                apb.aoy.Pay_nd,
                                apb.aoy.Money,
                                apb.aoy.Refund_fee,
                                apb.aoy.Auth_type,
                                apb.aoy.Rec_organ,
                                apb.aoy.Rec_device,
                                apb.aoy.Rec_man,
                                apb.aoy.Reason,apb.aoy.payRcdjson).InnerXml;
                            break;
                        // ZXYHPAY follows the config-and-organ pattern with the full Auth_type.
                        case Enum_ChannelType.三亚信虹退款:
                            result = new NORVADEX.Pay.EvroLin.ZXYHPAY.Submit(apb.filename, apb.aoy.Rec_organ).Refund(
                                apb.aoy.Refund_id,
                                apb.aoy.OrderId,
                                apb.aoy.Pay_nd,
                                apb.aoy.Money,
                                apb.aoy.Refund_fee,
                                apb.aoy.Auth_type,
                                apb.aoy.Rec_organ,
                                apb.aoy.Rec_device,
                                apb.aoy.Rec_man,
                                apb.aoy.Reason).InnerXml;
                            break;
                        // JPY's Refund starts with organ, device and Pay_nd before the refund id
                        // and order id, and takes both amounts in cents.
                        case Enum_ChannelType.瑾亿前置机退款:
                            result = new NORVADEX.Pay.EvroLin.JPY.Submit(apb.filename, apb.aoy.Rec_organ).Refund(
                                apb.aoy.Rec_organ,
                                apb.aoy.Rec_device,
                                apb.aoy.Pay_nd,
                                apb.aoy.Refund_id,
                                apb.aoy.OrderId,
                                apb.aoy.Money,
                                apb.aoy.Refund_fee).InnerXml;

                    
                            break;
                        
                 
                        // BGYTH uses the argument order of the case above and also takes ref pr.
                        case Enum_ChannelType.农行云闪付随机码退款:
                            result = new NORVADEX.Pay.EvroLin.BGYTH.Submit(apb.filename, apb.aoy.Rec_organ).Refund(
                                apb.aoy.Rec_organ,
                                apb.aoy.Rec_device,
                                apb.aoy.Pay_nd,
                                apb.aoy.Refund_id,
                                apb.aoy.OrderId,
                                apb.aoy.Money,
                                apb.aoy.Refund_fee,ref pr).InnerXml;
                            break;
                        
                 
                        // BestpayOffline is built with config, organ and device and receives the
                        // full Auth_type.
                        case Enum_ChannelType.bestpay线下扫码退款:
                            result = new NORVADEX.Pay.EvroLin.BestpayOffline.Submit(apb.filename, apb.aoy.Rec_organ, apb.aoy.Rec_device).Refund(
                                apb.aoy.Refund_id,
                                apb.aoy.OrderId,
                                apb.aoy.Pay_nd,
                                apb.aoy.Money,
                                apb.aoy.Refund_fee,
                                apb.aoy.Auth_type,
                                apb.aoy.Rec_organ,
                                apb.aoy.Rec_device,
                                apb.aoy.Rec_man,
                                apb.aoy.Reason).InnerXml;
                            break;

                        // SOLVEFEN follows the config-and-organ pattern with the full Auth_type.
                        case Enum_ChannelType.嘉银MPPayV2退款:
                            result = new NORVADEX.Pay.EvroLin.SOLVEFEN.Submit(apb.filename, apb.aoy.Rec_organ).Refund(
                                apb.aoy.Refund_id,
                                apb.aoy.OrderId,
                                apb.aoy.Pay_nd,
                                apb.aoy.Money,
                                apb.aoy.Refund_fee,
                                apb.aoy.Auth_type,
                                apb.aoy.Rec_organ,
                                apb.aoy.Rec_device,
                                apb.aoy.Rec_man,
                                apb.aoy.Reason).InnerXml;

                            break;
                      
                        // Both 欣乐闪 channel values go to RennonexPay with identical arguments.
                        case Enum_ChannelType.欣乐闪退款:
                        case Enum_ChannelType.欣乐闪0退款:
                            result = new NORVADEX.Pay.EvroLin.RennonexPay.Submit(apb.filename, apb.aoy.Rec_organ).Refund(
                                apb.aoy.Refund_id,
                                apb.aoy.OrderId,
                                apb.aoy.Pay_nd,
                                apb.aoy.Money,
                                apb.aoy.Refund_fee,
                                apb.aoy.Auth_type,
                                apb.aoy.Rec_organ,
                                apb.aoy.Rec_device,
                                apb.aoy.Rec_man,
                                apb.aoy.Reason).InnerXml;

                            break;
                        // TongLianCard gets payRcdjson in its constructor, together with config,
                        // organ and device, rather than in the refund call.
                        case Enum_ChannelType.通联储值卡退款:
                            result =new NORVADEX.Pay.EvroLin.TongLianCard.Submit(apb.filename, apb.aoy.Rec_organ,apb.aoy.Rec_device,apb.aoy.payRcdjson).Refund(
                                apb.aoy.Refund_id,
                                apb.aoy.OrderId,
                                apb.aoy.Pay_nd,
                                apb.aoy.Money,
                                apb.aoy.Refund_fee,
                                apb.aoy.Auth_type,
                                apb.aoy.Rec_organ,
                                apb.aoy.Rec_device,
                                apb.aoy.Rec_man,
                                apb.aoy.Reason).InnerXml;

                            break;
                 
                        // Its pay type slot receives an empty string, and Refund_fee is cast to
                        // decimal in cents.
                        case Enum_ChannelType.兴业数金全响应退款:
                            // The device comes from apb.reqRec_device, not from the request's
                            // Rec_device.
                            result = new NORVADEX.Pay.EvroLin.XYSQB.Submit(apb.filename, apb.aoy.Rec_organ, apb.reqRec_device).Refund(
                                apb.aoy.Refund_id,
                                apb.aoy.OrderId,
                                apb.aoy.Pay_nd,
                                apb.aoy.Money,
                                (decimal)apb.aoy.Refund_fee,
                                "",
                                apb.aoy.Rec_organ,
                                apb.aoy.Rec_device,
                                apb.aoy.Rec_man,
                                apb.aoy.Reason,
                                apb.aoy.payRcdjson).InnerXml;
                            break;
                        // GXHelpCoupon follows the config-and-organ pattern with the full
                        // Auth_type.
                        case Enum_ChannelType.帮助券退款:
                            result = new NORVADEX.Pay.EvroLin.GXHelpCoupon.Submit(apb.filename, apb.aoy.Rec_organ).Refund(
                                 apb.aoy.Refund_id,
                                apb.aoy.OrderId,
                                apb.aoy.Pay_nd,
                                apb.aoy.Money,
                                apb.aoy.Refund_fee,
                                apb.aoy.Auth_type,
                                apb.aoy.Rec_organ,
                                apb.aoy.Rec_device,
                                apb.aoy.Rec_man,
                                apb.aoy.Reason).InnerXml;
                            break;
                        // JiangSuTalent takes the same constructor and arguments as the case
                        // above.
                        case Enum_ChannelType.芯片卡退款:
                            result = new NORVADEX.Pay.EvroLin.JiangSuTalent.Submit(apb.filename, apb.aoy.Rec_organ).Refund(
                                apb.aoy.Refund_id,
                                apb.aoy.OrderId,
                                apb.aoy.Pay_nd,
                                apb.aoy.Money,
                                apb.aoy.Refund_fee,
                                apb.aoy.Auth_type,
                                apb.aoy.Rec_organ,
                                apb.aoy.Rec_device,
                                apb.aoy.Rec_man,
                                apb.aoy.Reason).InnerXml;

                            break;
                        case Enum_ChannelType.嘉禾农商行刷卡退款:
                            {
                                // JHNSH is built with config and organ and receives the full
                                // Auth_type.
                                result = new NORVADEX.Pay.EvroLin.JHNSH.Submit(apb.filename, apb.aoy.Rec_organ).Refund(
                                apb.aoy.Refund_id,
                                apb.aoy.OrderId,
                                apb.aoy.Pay_nd,
                                apb.aoy.Money,
                                apb.aoy.Refund_fee,
                                apb.aoy.Auth_type,
                                apb.aoy.Rec_organ,
                                apb.aoy.Rec_device,
                                apb.aoy.Rec_man,
                                apb.aoy.Reason).InnerXml;
                            }
                            break;
                    
                        // JLPayV5 is built with config, organ and device and receives the full
                        // Auth_type.
                        case Enum_ChannelType.捷联退款:
                            {
                                result = new NORVADEX.Pay.EvroLin.JLPayV5.Submit(apb.filename, apb.aoy.Rec_organ, apb.aoy.Rec_device).Refund(
                                apb.aoy.Refund_id,
                                apb.aoy.OrderId,
                                apb.aoy.Pay_nd,
                                apb.aoy.Money,
                                apb.aoy.Refund_fee,
                                apb.aoy.Auth_type,
                                apb.aoy.Rec_organ,
                                apb.aoy.Rec_device,
                                apb.aoy.Rec_man,
                                apb.aoy.Reason).InnerXml;
                            }
                            break;

                        // CmbcMain.RefundOrder takes a refund entity. merchantSeq is the refund
                        // id, orderAmount is Money written as text in cents (for example "5000"),
                        // orderNote is fixed and reserve carries the reason.
                        case Enum_ChannelType.民生银行退款:
                            result = new NORVADEX.Pay.EvroLin.CmbcPay.CmbcMain(apb.filename).RefundOrder(
                                new NORVADEX.Pay.EvroLin.CmbcPay.CmbcRefundEntity()
                                {
                                    merchantSeq = apb.aoy.Refund_id,
                                    orderAmount = apb.aoy.Money.ToString(),
                                    orderNote = "退款",
                                    reserve = apb.aoy.Reason
                                },
                                apb.aoy.Refund_id,
                                apb.aoy.OrderId,
                                apb.aoy.Pay_nd).InnerXml;
                            break;
                        case Enum_ChannelType.联通沃支付退款:
                            // Pay type "08001" uses the order API. Every other pay type uses the
                            // certificate API, which takes the fee as a string.
                            if (pr.PayTyp.Equals("08001"))
                            {
                                // Equals is called on pr.PayTyp, so a null pay type throws before
                                // any provider call. The order API gets the device before Pay_nd
                                // and Refund_fee in cents.
                                result = new NORVADEX.Pay.EvroLin.UnicomPay.UnicomPayMain(apb.filename).RefundOrder(
                                    apb.aoy.Refund_id,
                                    apb.aoy.OrderId,
                                    apb.aoy.Rec_device,
                                    apb.aoy.Pay_nd,
                                    apb.aoy.Refund_fee,
                                    apb.aoy.Rec_organ).InnerXml;
                            }
                            else
                            {
                                // The certificate API also receives pr.PayTyp as its last
                                // argument, after the reason.
                                result = new NORVADEX.Pay.EvroLin.UnicomPay.UnicomCertificate(apb.filename).Refund(
                                    apb.aoy.Refund_id,
                                    apb.aoy.OrderId,
                                    apb.aoy.Refund_fee.ToString(),
                                    apb.aoy.Reason,
                                    pr.PayTyp).InnerXml;
                            }
                            break;
                        // ChinaMobilePayMain's second argument is an empty string. Refund_fee goes
                        // in cents, followed by Pay_nd.
                        case Enum_ChannelType.中国移动退款:
                            result = new NORVADEX.Pay.EvroLin.ChinaMobilePay.ChinaMobilePayMain(apb.filename).Refund(
                                apb.aoy.Refund_id,
                                "",
                                apb.aoy.OrderId,
                                apb.aoy.Refund_fee,
                                apb.aoy.Pay_nd).InnerXml;
                            break;
                        // CashsellMain gets Refund_fee in cents with organ, device and reason, but
                        // no Money.
                        case Enum_ChannelType.Cashsell退款:
                            result = new NORVADEX.Pay.EvroLin.Cashsell.CashsellMain(apb.filename).Refund(
                                apb.aoy.Refund_id,
                                apb.aoy.OrderId,
                                apb.aoy.Pay_nd,
                                apb.aoy.Refund_fee,
                                apb.aoy.Rec_organ,
                                apb.aoy.Rec_device,
                                apb.aoy.Reason).InnerXml;
                            break;
                        // Both amounts are converted to double without scaling, so 5000 and 1250
                        // cents become 5000.0 and 1250.0. The sixth argument is an empty string.
                        case Enum_ChannelType.威富通退款:
                            result = new NORVADEX.Pay.EvroLin.SwiftPass.SwiftPassPay(apb.filename).ReturnOrder(
                                apb.aoy.OrderId,
                                apb.aoy.Pay_nd,
                                apb.aoy.Refund_id,
                                Convert.ToDouble(apb.aoy.Money),
                                Convert.ToDouble(apb.aoy.Refund_fee),
                                "",
                                apb.aoy.Rec_organ).InnerXml;
                            break;
                        // The SwiftPassSpdb variant takes exactly the same arguments as the case
                        // above.
                        case Enum_ChannelType.威富通浦发退款:
                            result = new NORVADEX.Pay.EvroLin.SwiftPassSpdb.SwiftPassPay(apb.filename).ReturnOrder(
                                apb.aoy.OrderId,
                                apb.aoy.Pay_nd,
                                apb.aoy.Refund_id,
                                Convert.ToDouble(apb.aoy.Money),
                                Convert.ToDouble(apb.aoy.Refund_fee),
                                "",
                                apb.aoy.Rec_organ).InnerXml;
                            break;
                        case Enum_ChannelType.百度钱包退款:
                            // This call gets only the configuration and no refund values.
                            result = new NORVADEX.Pay.EvroLin.WeiZhongPay.BaiduWallet(apb.filename).WeiZhongRefund().InnerXml;
                            break;
                        case Enum_ChannelType.YouBabe退款:
                            // This class returns the result string directly rather than an
                            // XmlDocument.
                            result = new NORVADEX.Pay.EvroLin.YouBabePay.PayMain(apb.filename).RefundOrder(
                                apb.aoy.Refund_id,
                                apb.aoy.OrderId,
                                apb.aoy.Refund_fee,
                                cpnMchinAcctRlt.PayTyp,
                                apb.aoy.Rec_organ);
                            break;
                        // XMEasyPayMain also returns text that is assigned directly. It takes
                        // order id first, then refund id, fee in cents, Pay_nd, device, cashier
                        // and organ.
                        case Enum_ChannelType.厦门易付退款:
                            result = new NORVADEX.Pay.EvroLin.XMEasyPay.XMEasyPayMain(apb.filename).Refund(
                                apb.aoy.OrderId,
                                apb.aoy.Refund_id,
                                apb.aoy.Refund_fee,
                                apb.aoy.Pay_nd,
                                apb.aoy.Rec_device,
                                apb.aoy.Rec_man,
                                apb.aoy.Rec_organ);
                            break;
                        // WeBankPay.Main also returns text directly, with Pay_nd placed before the
                        // order id.
                        case Enum_ChannelType.微众银行退款:
                            result = new NORVADEX.Pay.EvroLin.WeBankPay.Main(apb.filename).Refund(
                                apb.aoy.Refund_id,
                                apb.aoy.Pay_nd,
                                apb.aoy.OrderId,
                                apb.aoy.Refund_fee,
                                apb.aoy.Reason);
                            break;
                        // NewGreen gets only refund id, order id, fee in cents and reason.
                        case Enum_ChannelType.NewGreen退款:
                            result = new NORVADEX.Pay.EvroLin.NewGreen.Main(apb.filename).Refund(
                                apb.aoy.Refund_id,
                                apb.aoy.OrderId,
                                apb.aoy.Refund_fee,
                                apb.aoy.Reason);
                            break;
                        // The seventh argument is a fixed 0. The v2 class in the next case takes
                        // the same list.
                        case Enum_ChannelType.银联商务退款:
                            result = new NORVADEX.Pay.EvroLin.ChinaUms.Main(apb.filename).Refund(
                                apb.aoy.Refund_id,
                                apb.aoy.OrderId,
                                apb.aoy.Pay_nd,
                                apb.aoy.Refund_fee,
                                apb.aoy.Rec_organ,
                                apb.aoy.Rec_device,
                                0,
                                cpnMchinAcctRlt.PayTyp);
                            break;
                        case Enum_ChannelType.银联商务v2退款:
                            result = new NORVADEX.Pay.EvroLin.ChinaUmsv2.Main(apb.filename).Refund(
                                apb.aoy.Refund_id,
                                apb.aoy.OrderId,
                                apb.aoy.Pay_nd,
                                apb.aoy.Refund_fee,
                                apb.aoy.Rec_organ,
                                apb.aoy.Rec_device,
                                0,
                                cpnMchinAcctRlt.PayTyp);
                            break;
                        case Enum_ChannelType.QinGJ退款:
                            result = new NORVADEX.Pay.EvroLin.QinGJPay.Main(apb.filename).Refund(
                                apb.aoy.Refund_id,
                                apb.aoy.OrderId,
                                apb.aoy.Pay_nd,
                                apb.aoy.Refund_fee);
                            break;
                        // UnionPay.Main places Pay_nd before the order id and ends with the
                        // device.
                        case Enum_ChannelType.银联支付退款:
                            result = new NORVADEX.Pay.EvroLin.UnionPay.Main(apb.filename).Refund(
                                apb.aoy.Refund_id,
                                apb.aoy.Pay_nd,
                                apb.aoy.OrderId,
                                apb.aoy.Refund_fee,
                                apb.aoy.Rec_device);
                            break;
                        // MainV2.refund passes both amounts in cents and the cashier as its last
                        // argument.
                        case Enum_ChannelType.威富通v2退款:
                            result = new NORVADEX.Pay.EvroLin.SwiftPass.MainV2(apb.filename).refund(
                                apb.aoy.Refund_id,
                                apb.aoy.OrderId,
                                apb.aoy.Pay_nd,
                                apb.aoy.Money,
                                apb.aoy.Refund_fee,
                                apb.aoy.Rec_man);
                            break;
                        case Enum_ChannelType.新翼支付退款:
                            result = new NORVADEX.Pay.EvroLin.NewBestPay.Main(apb.filename).Refund(
                                apb.aoy.Refund_id,
                                apb.aoy.OrderId,
                                apb.aoy.Money,
                                apb.aoy.Rec_man,
                                apb.aoy.Rec_organ);
                            break;
                        case Enum_ChannelType.二维码支付退款:
                            result = new NORVADEX.Pay.EvroLin.QrCodePay.Main(apb.filename).Refund(
                                apb.aoy.Refund_id,
                                apb.aoy.OrderId,
                                apb.aoy.Pay_nd,
                                apb.aoy.Money,
                                apb.aoy.Rec_device);
                            break;
                        // CCBPay.Main takes the common list with the resolved pay type and returns
                        // text directly.
                        case Enum_ChannelType.建行支付退款:
                            result = new NORVADEX.Pay.EvroLin.CCBPay.Main(apb.filename).Refund(
                                apb.aoy.Refund_id,
                                apb.aoy.OrderId,
                                apb.aoy.Pay_nd,
                                apb.aoy.Money,
                                apb.aoy.Refund_fee,
                                cpnMchinAcctRlt.PayTyp,
                                apb.aoy.Rec_organ,
                                apb.aoy.Rec_device,
                                apb.aoy.Rec_man,
                                apb.aoy.Reason);
                            break;
                        // PlutusPay is built from the config and ends its list with the order id.
                        case Enum_ChannelType.PlutusPay退款:
                            result = new NORVADEX.Pay.EvroLin.PlutusPay.Submit(apb.filename).Refund(
                                apb.aoy.Refund_id,
                                apb.aoy.Pay_nd,
                                apb.aoy.Refund_fee,
                                apb.aoy.Rec_organ,
                                apb.aoy.Rec_device,
                                apb.aoy.OrderId).InnerXml;
                            break;
                        // HsPay is built with organ and config and ends with the resolved pay type
                        // after the order id.
                        case Enum_ChannelType.HsPay退款:
                            result = new NORVADEX.Pay.EvroLin.HsPay.Submit(apb.aoy.Rec_organ, apb.filename).Refund(
                                apb.aoy.Refund_id,
                                apb.aoy.Pay_nd,
                                apb.aoy.Refund_fee,
                                apb.aoy.Rec_organ,
                                apb.aoy.Rec_device,
                                apb.aoy.OrderId,
                                cpnMchinAcctRlt.PayTyp).InnerXml;
                            break;
                        // ZYBank, and SJPay in the next case, both get order id, refund id, Money
                        // and Refund_fee cast to decimal in cents.
                        case Enum_ChannelType.中原银行退款:
                            result = new NORVADEX.Pay.EvroLin.ZYBank.Submit(apb.aoy.Rec_organ, apb.filename).Refund(
                                apb.aoy.OrderId,
                                apb.aoy.Refund_id,
                                apb.aoy.Money,
                                (decimal)apb.aoy.Refund_fee).InnerXml;
                            break;
                        case Enum_ChannelType.SJPay退款:
                            result = new NORVADEX.Pay.EvroLin.SJPay.Submit(apb.aoy.Rec_organ, apb.filename).Refund(
                                apb.aoy.OrderId,
                                apb.aoy.Refund_id,
                                apb.aoy.Money,
                                (decimal)apb.aoy.Refund_fee).InnerXml;
                            break;
                    
                        default:
                            // A channel with no case here cannot be refunded. The exception stops
                            // the action before any status is written.
                            throw new  Exception("当前渠道暂不支持退款接口");


                     }
                     // Success is decided from the channel's reply text. Any reply the check does
                     // not accept is stored as 交易无效.
                     pr.Stt = apb.aoy.IsBsinessSuccess(result) ? Enum_PayStatuss.交易成功 : Enum_PayStatuss.交易无效;
                     // GetErrorMsg reads the message from the same reply text. The status above
                     // and this message are derived independently of each other.
                     pr.Msg = apb.aoy.GetErrorMsg(result);
                     // ResDt is the local time at which the reply was handled, after the provider
                     // returned.
                     pr.ResDt = DateTime.Now;
                     // The cash register's refund reason is appended after the provider message,
                     // for example "…Reason:customer return".
                     pr.Msg += "Reason:" + apb.aoy.Reason;
                     // Channel and pay type are written again from the resolved setting. They
                     // overwrite anything a channel class set through ref pr, so the record always
                     // reflects the channel actually used.
                     pr.PayChannel = cpnMchinAcctRlt == null ? null : Common.EnumHelper.GetValueToString(cpnMchinAcctRlt.PayChannel, 5);
                     // The pay type here is the setting's text, so a pay type a provider wrote
                     // through ref pr does not survive.
                     pr.PayTyp = cpnMchinAcctRlt?.PayTyp;
                     // The provider's pay_nd node becomes the refund's transaction id.
                     pr.TransID = apb.aoy.GetXmlNode(result, "pay_nd");
                }
               
            });
        }

    }
}
