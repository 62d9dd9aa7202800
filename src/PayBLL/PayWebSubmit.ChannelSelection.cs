/*
 * Picks the merchant channel record (CpnActMchinRcd) that a web payment submission will use for
 * the current CpnId and Area. GetCpnActMchinRcdPoing merges the configured records with channel
 * rules and applies rules that depend on whether a pay type, a channel, or both were given.
 * RandomSelectByPayType picks at random among records of one pay type and prefers channels that
 * ChannelCircuitBreaker reports as available. TryCloudCheckGoods tries a remote goods check when
 * the EnableCloudCheckGoods setting allows it, and falls back to the local CheckGoods on a miss, a
 * null result or any exception.
 */
using Common;
using Common.Enums;
using DynamoDB;
using Newtonsoft.Json.Linq;
using PayModel;
using PayModel.Base;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Web;
using Utility.StackExchangeRedis;
using NORVADEX.Pay.EvroLin.NoPay;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Web.Script.Serialization;
using System.IO;
namespace PayBLL
{
    public partial class PayWebSubmit : PayBase
    {
        /// <summary>
        /// 随机选择指定类型的渠道
        /// </summary>
        private CpnActMchinRcd RandomSelectByPayType(List<CpnActMchinRcd> list, Enum_AuthType paytype, Enum_ChannelType originalChannel)
        {
            // Only records of the requested pay type are candidates; an empty set throws before
            // the circuit breaker is consulted.
            var byType = list.Where(x => x.PayTyp == paytype).ToList();
            if (byType.Count == 0)
            {
                throw new Exception($"支付方式:{paytype.GetDescription()},未在当前企业:{CpnId},区域:{Area}配置任何通道");
            }
            CpnActMchinRcd finalRcd;
            try
            {
                var actualChannels = byType.Select(x => x.PayChannel).ToList();
                // The breaker gets the channel of every candidate and returns the ones still
                // usable for this CpnId and Area; the random pick below is limited to those.
                var availableChannels = ChannelCircuitBreaker.GetAvailableChannels(CpnId, Area, actualChannels);
                if (availableChannels.Count > 0)
                {
                    var availableList = byType.Where(x => availableChannels.Contains(x.PayChannel)).ToList();
                    // Next(n) returns 0 to n-1, so each available record has an equal chance; with
                    // three available records the index is 0, 1 or 2.
                    finalRcd = availableList[_random.Next(availableList.Count)];
                }
                else
                {
                    // When every candidate channel is tripped, the pick falls back to all records
                    // of the type, so the payment still gets a channel.
                    finalRcd = byType[_random.Next(byType.Count)];
                    LoggerHelper.Log("CircuitBreaker", $"[CircuitBreaker] NO_ALTERNATIVE | CpnId={CpnId} | Area={Area} | 所有同类型渠道均已熔断，随机选择:{finalRcd.PayChannel.GetDescription()}");
                }
            }
            catch (Exception)
            {
                // A breaker failure gets the same unfiltered random pick as the all-tripped case,
                // but writes no breaker log line.
                finalRcd = byType[_random.Next(byType.Count)];
            }
            // The log records the channel the caller asked for next to the one actually chosen, so
            // substitutions can be traced.
            LoggerHelper.PayLog("AutoChannel", "企业:" + CpnId + "," + "区域:" + Area + "," + "指定通道:" + originalChannel.GetDescription() + "不存在,自主选择通道:" + finalRcd.PayChannel.GetDescription() + "," + "支付方式:" + paytype.GetDescription());
            return finalRcd;
        }

        private CpnActMchinRcd GetCpnActMchinRcdPoing(Enum_AuthType paytype, Enum_ChannelType paychannel)
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            // The candidate list is the config's own records followed by one synthetic record per
            // channel rule, so FirstOrDefault prefers a real record when both match.
            ActCfg actCfg = PayLogHelper.GetActCfg(CpnId, Area, IsOnline);
            List<CpnActMchinRcd> cpnActMchinRcdlist = new List<CpnActMchinRcd>();
            cpnActMchinRcdlist.AddRange(actCfg.cpnActMchinRcd);
            actCfg.actChannelCfgRul.ForEach(delegate (ActChannelCfgRul obj)
            {
                // Records built from rules carry only PayTyp, PayChannel, ActCfg and Act; other
                // fields keep their defaults.
                CpnActMchinRcd item = new CpnActMchinRcd
                {
                    PayTyp = obj.PayTyp,
                    PayChannel = obj.PayChannel,
                    ActCfg = obj.ActCfg,
                    Act = obj.Act
                };
                cpnActMchinRcdlist.Add(item);
            });
            CpnActMchinRcd cpnActMchinRcd;
            if (cpnActMchinRcdlist != null && cpnActMchinRcdlist.Count >= 0)
            {
                // A specific channel was requested, so matching is keyed on that channel.
                if (paychannel != Enum_ChannelType.None)
                {

                    if (paytype != Enum_AuthType.None)
                    {
                        // Any pay type other than 三方认证支付 needs an exact type and channel match,
                        // otherwise it throws.
                        if (paytype != Enum_AuthType.三方认证支付)
                        {
                            cpnActMchinRcd = cpnActMchinRcdlist.FirstOrDefault((CpnActMchinRcd x) => x.PayTyp == paytype && x.PayChannel == paychannel);
                            if (cpnActMchinRcd == null)
                            {
                                throw new Exception("所选通道:" + paychannel.GetDescription() + ",支付方式:" + paytype.GetDescription() + ",未在当前企业:" + CpnId + ",区域:" + Area + "配置,请联系相关负责人");
                            }
                        }
                        else
                        {
                            // For 三方认证支付 with a channel, the merchant needs a 微支付 record on that
                            // channel or a 银联二维码 record on any channel.
                            if (cpnActMchinRcdlist.FirstOrDefault((CpnActMchinRcd x) => x.PayTyp == Enum_AuthType.微支付 && x.PayChannel == paychannel) == null && cpnActMchinRcdlist.FirstOrDefault((CpnActMchinRcd x) => x.PayTyp == Enum_AuthType.银联二维码) == null)
                            {
                                throw new Exception("所选通道:" + paychannel.GetDescription() + ",支付方式:" + paytype.GetDescription() + ",未在当前企业:" + CpnId + ",区域:" + Area + "配置,请联系相关负责人");
                            }
                            // Having both kinds is treated as a configuration conflict: the cached
                            // key is deleted and the request is rejected.
                            if (cpnActMchinRcdlist.FirstOrDefault((CpnActMchinRcd x) => x.PayTyp == Enum_AuthType.微支付 && x.PayChannel == paychannel) != null && cpnActMchinRcdlist.FirstOrDefault((CpnActMchinRcd x) => x.PayTyp == Enum_AuthType.银联二维码) != null)
                            {
                                // The deleted key is CpnId and Area joined by an underscore, e.g.
                                // CpnId "C1" with Area "A1" gives "C1_A1".
                                CsRedisHelper csRedisHelper = new CsRedisHelper(13);
                                csRedisHelper.KeyDelete(CpnId + "_" + Area);
                                throw new Exception("无法同时支持京东支付或者银联支付,请前往支付平台进行处理");
                            }
                            // 微支付 on the requested channel wins when present.
                            if (cpnActMchinRcdlist.FirstOrDefault((CpnActMchinRcd x) => x.PayTyp == Enum_AuthType.微支付 && x.PayChannel == paychannel) != null)
                            {
                                cpnActMchinRcd = cpnActMchinRcdlist.FirstOrDefault((CpnActMchinRcd x) => x.PayTyp == Enum_AuthType.微支付 && x.PayChannel == paychannel);
                                if (cpnActMchinRcd == null)
                                {
                                    throw new Exception("所选通道:" + paychannel.GetDescription() + ",支付方式:" + paytype.GetDescription() + ",未在当前企业:" + CpnId + ",区域:" + Area + "配置,请联系相关负责人");
                                }
                            }
                            else
                            {
                                // This lookup also requires the requested channel, so a 银联二维码
                                // record that passed the check above on a different channel still
                                // throws here.
                                cpnActMchinRcd = cpnActMchinRcdlist.FirstOrDefault((CpnActMchinRcd x) => x.PayTyp == Enum_AuthType.银联二维码 && x.PayChannel == paychannel);
                                if (cpnActMchinRcd == null)
                                {
                                    throw new Exception("所选通道:" + paychannel.GetDescription() + ",支付方式:" + paytype.GetDescription() + ",未在当前企业:" + CpnId + ",区域:" + Area + "配置,请联系相关负责人");
                                }
                            }
                        }
                    }
                    else
                    {
                        // With no pay type, the first record on the channel is returned as is; if
                        // none exists the method returns null rather than throwing.
                        cpnActMchinRcd = cpnActMchinRcdlist.FirstOrDefault((CpnActMchinRcd x) => x.PayChannel == paychannel);
                    }
                }
                else if (paytype == Enum_AuthType.三方认证支付)
                {
                    // No channel was given, so 三方认证支付 follows the same 微支付/银联二维码 rules with the
                    // channel condition dropped.
                    if (cpnActMchinRcdlist.FirstOrDefault((CpnActMchinRcd x) => x.PayTyp == Enum_AuthType.微支付) == null && cpnActMchinRcdlist.FirstOrDefault((CpnActMchinRcd x) => x.PayTyp == Enum_AuthType.银联二维码) == null)
                    {
                        throw new Exception("所选通道:" + paychannel.GetDescription() + ",支付方式:" + paytype.GetDescription() + ",未在当前企业:" + CpnId + ",区域:" + Area + "配置,请联系相关负责人");
                    }
                    if (cpnActMchinRcdlist.FirstOrDefault((CpnActMchinRcd x) => x.PayTyp == Enum_AuthType.微支付) != null && cpnActMchinRcdlist.FirstOrDefault((CpnActMchinRcd x) => x.PayTyp == Enum_AuthType.银联二维码) != null)
                    {
                        CsRedisHelper csRedisHelper = new CsRedisHelper(13);
                        csRedisHelper.KeyDelete(CpnId + "_" + Area);
                        throw new Exception("无法同时支持京东支付或者银联支付,请前往支付平台进行处理");
                    }
                    if (cpnActMchinRcdlist.FirstOrDefault((CpnActMchinRcd x) => x.PayTyp == Enum_AuthType.微支付) != null)
                    {
                        cpnActMchinRcd = cpnActMchinRcdlist.FirstOrDefault((CpnActMchinRcd x) => x.PayTyp == Enum_AuthType.微支付);
                        if (cpnActMchinRcd == null)
                        {
                            throw new Exception("所选通道:" + paychannel.GetDescription() + ",支付方式:" + paytype.GetDescription() + ",未在当前企业:" + CpnId + ",区域:" + Area + "配置,请联系相关负责人");
                        }
                    }
                    else
                    {
                        cpnActMchinRcd = cpnActMchinRcdlist.FirstOrDefault((CpnActMchinRcd x) => x.PayTyp == Enum_AuthType.银联二维码);
                        if (cpnActMchinRcd == null)
                        {
                            throw new Exception("所选通道:" + paychannel.GetDescription() + ",支付方式:" + paytype.GetDescription() + ",未在当前企业:" + CpnId + ",区域:" + Area + "配置,请联系相关负责人");
                        }
                    }
                }
                else
                {
                    // Otherwise the pay type alone decides, and it must be configured exactly
                    // once.
                    if (cpnActMchinRcdlist.FirstOrDefault((CpnActMchinRcd x) => x.PayTyp == paytype) == null)
                    {
                        throw new Exception("所选通道:" + paychannel.GetDescription() + ",支付方式:" + paytype.GetDescription() + ",未在当前企业:" + CpnId + ",区域:" + Area + "配置,请联系相关负责人");
                    }
                    // Automatic selection cannot choose between channels: e.g. two 微支付 records for
                    // the same CpnId/Area clear the cached key and throw.
                    if (cpnActMchinRcdlist.Where((CpnActMchinRcd x) => x.PayTyp == paytype).Count() >= 2)
                    {
                        CsRedisHelper csRedisHelper = new CsRedisHelper(13);
                        csRedisHelper.KeyDelete(CpnId + "_" + Area);
                        throw new Exception("当前使用的是自主选择通道,无法同时支持多通道,请前往支付平台进行处理");
                    }
                    // With exactly one record of the type left, this returns it.
                    cpnActMchinRcd = cpnActMchinRcdlist.FirstOrDefault((CpnActMchinRcd x) => x.PayTyp == paytype);
                }
            }
            else
            {
                throw new Exception("所选通道:" + paychannel.GetDescription() + ",支付方式:" + paytype.GetDescription() + ",未在当前企业:" + CpnId + ",区域:" + Area + " 配置,请联系相关负责人");
            }
            stopwatch.Stop();
            return cpnActMchinRcd;
        }

        /// <summary>
        /// The paychannel string is passed only to the remote check; the local CheckGoods fallback
        /// does not receive it.
        /// </summary>
        private CpnActMchinRcd TryCloudCheckGoods(
        string paychannel, string goods_info, string order_id,
        Enum_AuthType paytype, int money, ref ActCfg actCfg,
        List<Enum_ChannelType> enum_ChannelTypes = null)
        {
            try
            {
                // The remote path runs only when the setting is exactly "1"; a missing, empty or
                // other value goes straight to CheckGoods.
                string configFlag = System.Configuration.ConfigurationManager.AppSettings["EnableCloudCheckGoods"];
                if (string.IsNullOrEmpty(configFlag) || configFlag != "1")
                    return CheckGoods(goods_info, order_id, paytype, money, ref actCfg, enum_ChannelTypes);

                // The local config is loaded first, and a merchant with no actChannelCfg entries
                // never reaches the remote service.
                ActCfg localActCfg = PayLogHelper.GetActCfg(CpnId, Area, IsOnline);
                if (localActCfg.actChannelCfg == null || localActCfg.actChannelCfg.Count == 0)
                    return CheckGoods(goods_info, order_id, paytype, money, ref actCfg, enum_ChannelTypes);

                // The channel filter is sent as enum names, and null stays null so the service
                // sees no filter.
                CheckGoodsResult ck = CheckGoodsApiHelper.Check(paychannel, CpnId, Area,
                    order_id, goods_info,
                    EnumHelper.GetValueToString(paytype, 3),
                    money,
                    enum_ChannelTypes != null ? enum_ChannelTypes.ConvertAll(e => e.ToString()) : null);

                // On a hit the record is built from the response strings with Enum.Parse; an
                // unknown name throws, which the catch turns into a local CheckGoods call. The ref
                // actCfg is left untouched on this path.
                if (ck != null && ck.Matched)
                {
                    NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Systemerrorlog-CK", $"CloudCheckGoods hit: {order_id} Act:{ck.Act} Ch:{ck.PayChannel}");
                    return new CpnActMchinRcd
                    {
                        PayChannel = (Enum_ChannelType)Enum.Parse(typeof(Enum_ChannelType), ck.PayChannel),
                        PayTyp = (Enum_AuthType)Enum.Parse(typeof(Enum_AuthType), ck.PayTyp),
                        ActCfg = ck.ActCfg,
                        Act = ck.Act,
                        IsUpGoods = ck.IsUpGoods,
                        ActGoods = ck.ActGoods,
                        CpnID = ck.CpnID,
                        Port = ck.Port
                    };
                }
                else if (ck != null && !ck.Matched)
                {
                    // A miss is logged with the service's MatchType and then resolved locally, so
                    // a remote miss never rejects an order on its own.
                    NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Systemerrorlog-CK", $"CloudCheckGoods miss: {order_id} type:{ck.MatchType}");
                    return CheckGoods(goods_info, order_id, paytype, money, ref actCfg, enum_ChannelTypes);
                }
            }
            catch (Exception)
            {
                // Any failure, whether reading settings, loading config, the remote call or
                // parsing, ends in the local check, so the remote service cannot stop a
                // submission.
                return CheckGoods(goods_info, order_id, paytype, money, ref actCfg, enum_ChannelTypes);
            }
            // Reached only when Check returns null. The local check is used then.
            return CheckGoods(goods_info, order_id, paytype, money, ref actCfg, enum_ChannelTypes);
        }

    }
}
