/*
 * Picks the merchant account that a payment order is routed to, using the company's cached
 * activity configuration, and returns it or null. Channels active today are tried first through a
 * single-item activity, whose rules match the order's goods by id or through a catch-all rule.
 * Only if that finds nothing does a percentage-split activity draw an account from a weighted pool
 * kept in Redis database 13. That draw walks a per-pay-type random index queue and is capped by an
 * accumulated amount limit. An account whose channel the circuit breaker reports unavailable may
 * then be swapped for a healthy account of the same pay type. The configuration also goes back to
 * the caller through the ref parameter, and any exception ends in a logged null result.
 */
using Aop.Api.Domain;
using Common;
using Common.Enums;
using DynamoDB;
using LitJson;
using Newtonsoft.Json;
using PayModel;
using PayModel.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Utility.StackExchangeRedis;
using NORVADEX.Pay.EvroLin.NoPay;

namespace PayBLL
{
    public partial class PayWebSubmit : PayBase
    {
        /// <summary>
        /// 检查商品信息
        /// </summary>
        /// <param name="goods_info"></param>
        /// <returns></returns>
        private CpnActMchinRcd CheckGoods(string goods_info, string order_id, Enum_AuthType paytype, int money, ref ActCfg actCfg, List<Common.Enums.Enum_ChannelType> enum_ChannelTypes = null)
        {
            // Every exception below ends in the outer catch and a null result, including the one
            // thrown when an activity type has several active channels. By then actCfg may already
            // hold the configuration.
            try
            {
                CpnActMchinRcd cpnActMchinRcd = null;
                // Malformed JSON throws and ends in the outer catch. A JSON null gives a null
                // list, which skips single-item matching entirely.
                List<Com.Alipay.Model.GoodsInfo> goodList = JsonConvert.DeserializeObject<List<Com.Alipay.Model.GoodsInfo>>(goods_info);
                ActCfg modelcache = PayLogHelper.GetActCfg(CpnId, Area, IsOnline);

                List<ActChannelCfg> actChannelCfgs = modelcache.actChannelCfg;
                // The ref value is set before any matching, so the caller gets the configuration
                // even when no account is chosen.
                actCfg = modelcache;

                #region  获取当前 活动列表 活动渠道
                // This is today's date at midnight, so a channel whose end date is today still
                // counts all day. A channel with no start date is taken whatever its end date.
                DateTime now = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd"));

                //process Act list
                var availablechannels = actChannelCfgs.Where(x => ((x.ActStdt <= now && x.ActEdt >= now)) || (x.ActStdt == null));

                // Grouping uses only the currently active channels.
                var dataGroup = availablechannels.GroupBy(a => a.ActTyp).ToList(); // 按活动类型分组
                // This stays 1 unless some activity type has more than one active channel. For
                // example, two GoodInfo channels active today set it to 2, and the else branch
                // throws.
                int cishu = 1;

                foreach (var group in dataGroup)
                {
                    if (group.Count() > 1)
                    {
                        cishu = group.Count();
                    }
                }

                if (cishu == 1)
                {
                    #region 单品活动独享验证-----不符合单品优先级验证！
                    // Only the first active GoodInfo channel is used. When there is none, the rule
                    // lookup below compares ActID against null.
                    var availablechannels_good = availablechannels.Where(a => a.ActTyp == Enum_ActPayType.GoodInfo).FirstOrDefault();


                    Submit.Log("Systemerrorlog-CK", $"CheckGoods开始: OrderId={order_id}, PayType={paytype}, Money={money}, 单品活动={availablechannels_good?.ActName ?? "无"}, 商品信息数量={goodList?.Count ?? 0}");

                    List<ActChannelCfgRul> goodRules = modelcache.actChannelCfgRul.Where(x => x.ActID == availablechannels_good?.ID).ToList();
                    List<CpnActMchinRcd> listchannels = new List<CpnActMchinRcd>();
                    //单品活动独占！
                    if (goodRules != null && goodRules.Count > 0 && goodList != null && goodList.Count > 0)
                    {
                        foreach (var item in goodRules)
                        {
                            // Each rule's Rule is a comma-separated list of goods ids. A first
                            // entry of "1" marks a catch-all rule that covers every good in the
                            // order.
                            List<string> guiz = item.Rule.Split(',').ToList();
                            if (guiz.FirstOrDefault() == "1")
                            {
                                // A catch-all record's ActGoods lists every ordered id. For
                                // example, goods A and B give "A,B".
                                var good_id = string.Join(",", goodList.Select(x => x.goods_id).ToList());
                                // For a Wx_Applet order, a catch-all rule of either mini-program
                                // pay type is accepted, and the record takes that rule's own pay
                                // type. Rules of any other type fall through to the exact pay-type
                                // check below.
                                if (paytype == Enum_AuthType.Wx_Applet)
                                {
                                    if (item.PayTyp == Enum_AuthType.Wx_MiniApp)
                                    {
                                        cpnActMchinRcd = new CpnActMchinRcd()
                                        {
                                            PayChannel = item.PayChannel,
                                            PayTyp = Enum_AuthType.Wx_MiniApp,
                                            ActCfg = item.ActCfg,
                                            Act = item.Act,
                                            IsUpGoods = true,
                                            ActGoods = good_id,
                                            Port = modelcache.Port
                                        };
                                        // Break ends the whole rule loop, so rules after the first
                                        // fitting catch-all are never examined. Candidates added
                                        // by earlier rules stay in listchannels.
                                        break;
                                    }
                                    else if (item.PayTyp == Enum_AuthType.WxSmall)
                                    {
                                        cpnActMchinRcd = new CpnActMchinRcd()
                                        {
                                            PayChannel = item.PayChannel,
                                            PayTyp = Enum_AuthType.WxSmall,
                                            ActCfg = item.ActCfg,
                                            Act = item.Act,
                                            IsUpGoods = true,
                                            ActGoods = good_id,
                                            Port = modelcache.Port
                                        };
                                        break;
                                    }

                                }

                                // Continue also skips the goods matching below, so a catch-all
                                // rule never adds a price-ranked candidate.
                                if (item.PayTyp != paytype)
                                {
                                    continue;
                                }

                                cpnActMchinRcd = new CpnActMchinRcd()
                                {
                                    PayChannel = item.PayChannel,
                                    PayTyp = paytype,
                                    ActCfg = item.ActCfg,
                                    Act = item.Act,
                                    IsUpGoods = true,
                                    ActGoods = good_id,
                                    Port = modelcache.Port
                                };
                                break;
                            }

                            // For a list rule, each good whose id equals a token (trimmed, with
                            // newlines removed) adds one candidate priced at price times quantity.
                            // For example, price 20 and quantity 3 give 60. ActGoods holds the
                            // whole rule string.
                            foreach (var goods in goodList)
                            {
                                if (guiz.Exists(i => i.Trim().Replace("\n", "") == goods.goods_id))
                                {
                                    listchannels.Add(new CpnActMchinRcd()
                                    {
                                        PayChannel = item.PayChannel,
                                        PayTyp = item.PayTyp,
                                        ActCfg = item.ActCfg,
                                        Act = item.Act,
                                        IsUpGoods = true,
                                        ActGoods = item.Rule,
                                        Port = modelcache.Port,
                                        Price = goods.price * goods.quantity,
                                    });
                                }
                            }
                        }
                    }

                    var count = listchannels.Count();
                    if (count >= 1)
                    {
                        // The highest line total wins among all candidates. For example,
                        // candidates priced 60 and 45 leave only 60 in play, and ties go to the
                        // first one in rule order.
                        var maxprice = listchannels.Max(x => x.Price);
                        // 微信小程序 优先匹配两种类型
                        if (paytype == Enum_AuthType.Wx_Applet)
                        {
                            // If the highest-priced candidates all have another pay type, an
                            // account already taken by a catch-all rule is kept; otherwise the
                            // result is null, even if a cheaper candidate would fit.
                            cpnActMchinRcd = listchannels.Where(x => x.Price == maxprice)
                                .Where(x => x.PayTyp == Enum_AuthType.Wx_MiniApp || x.PayTyp == Enum_AuthType.WxSmall)
                                .FirstOrDefault() ?? cpnActMchinRcd;
                        }
                        else
                        {
                            // The pay type must match exactly here. When no top-priced candidate
                            // fits, any catch-all record chosen earlier stays.
                            cpnActMchinRcd = listchannels.Where(x => x.Price == maxprice).Where(x => x.PayTyp == paytype).FirstOrDefault() ?? cpnActMchinRcd;
                        }
                        Submit.Log("Systemerrorlog-CK", $"单品活动匹配: OrderId={order_id}, 匹配商品数={listchannels.Count()}, 最高金额={maxprice}, 选中账户={cpnActMchinRcd?.Act ?? "无(支付类型不匹配)"}, PayType={paytype}");
                    }
                    else if (cpnActMchinRcd == null && availablechannels_good != null)
                    {
                        // This is reached only when no candidate was gathered and no catch-all
                        // matched.
                        Submit.Log("Systemerrorlog-CK", $"单品活动未匹配: OrderId={order_id}, 活动={availablechannels_good.ActName}, 规则数={goodRules?.Count ?? 0}, 商品未命中任何规则");
                    }

                    #endregion

                    #region 分账优先级-----此时不允许做其他优先级-----匹配到优先级 返回账户
                    // Only the first active Percentage channel is used, and only when the
                    // single-item step produced nothing.
                    var availablechannels_fz = availablechannels.Where(a => a.ActTyp == Enum_ActPayType.Percentage).FirstOrDefault();
                    if (cpnActMchinRcd == null && availablechannels_fz != null)
                    {
                        Submit.Log("Systemerrorlog-CK", $"进入分账活动: OrderId={order_id}, 活动={availablechannels_fz.ActName}, PayType={paytype}");

                        //获取最优账户
                        var hashchannels = availablechannels_fz.ID.Replace("-", "");
                        // The pool is cached per split activity, keyed by its ID without dashes. A
                        // missing key causes it to be rebuilt below.
                        var list = new CsRedisHelper(13).StringGet<List<CpnActMchinRcd>>($"{hashchannels}_act_manyActList");
                        //判断当前渠道是否存在 
                        var rules = modelcache.actChannelCfgRul.Where(x => x.ActID == availablechannels_fz.ID).ToList();


                        if (list == null)
                        {
                            // ActPool is the pool size. Each split rule's Rule is read as a
                            // percentage, and a non-numeric value makes Convert throw, which ends
                            // in the outer catch.
                            int nowCont = CustomParameterHelper.ActPool; //当前权重池
                            list = new List<CpnActMchinRcd>();

                            decimal rulAddall = 0;
                            // 查看渠道活动中的组成结构
                            if (rules != null && rules.Count > 0)
                            {
                                foreach (var item in rules)
                                {
                                    rulAddall += Convert.ToDecimal(item.Rule);

                                    decimal value = nowCont * (Convert.ToDecimal(item.Rule) / 100);
                                    // The loop runs value rounded up times. For example, ActPool
                                    // 100 and Rule 30 add 30 entries, while Rule 12.5 adds 13.
                                    for (int i = 0; i < value; i++)
                                    {
                                        list.Add(new CpnActMchinRcd()
                                        {
                                            PayChannel = item.PayChannel,
                                            PayTyp = item.PayTyp,
                                            ActCfg = item.ActCfg,
                                            CpnID = availablechannels_fz.CpnID,
                                            OrgID = availablechannels_fz.OrgID,
                                            ActNme = availablechannels_fz.ActName,
                                            Act = item.Act
                                        });
                                    }
                                }
                            }

                            // When the rules total under 100 percent, the leftover share is spread
                            // evenly over merchant accounts.
                            if (rulAddall < 100)
                            {
                                //lamic && 和迅微信 ---代收不受该机制限制，所以优先选择
                                List<CpnActMchinRcd> conts = null;
                                if (enum_ChannelTypes != null && enum_ChannelTypes.Count() >= -1)
                                {
                                    // When channel types are passed in, only merchant accounts on
                                    // those channels share the leftover. An empty result falls
                                    // back to all merchant accounts.
                                    conts = modelcache.cpnActMchinRcd.Where(ac => enum_ChannelTypes.Contains(ac.PayChannel)).ToList();
                                }
                                int contCount = 0;

                                if (conts == null || conts.Count() <= 0)
                                {
                                    conts = modelcache.cpnActMchinRcd.ToList();
                                }
                                contCount = conts.Count();
                                var remainingPercent = 100 - rulAddall;

                                //( Convert.ToDecimal(remainingPercent)/ 100 / contCount) --- 上线比例
                                // 池子容量 X 上线比例 = 需要对应的分账数量 通道配置
                                decimal value = contCount > 0 ? nowCont * (remainingPercent / 100 / (decimal)contCount) : 0;
                                for (int i = 0; i < value; i++)
                                {
                                    list.AddRange(conts);
                                }
                            }
                            var randomList = RandomSortList(list);//打散

                            // The shuffled copy is stored for one day. This call goes on with the
                            // list as built, and later calls read the shuffled one until the key
                            // expires.
                            new CsRedisHelper(13).StringSet($"{hashchannels}_act_manyActList", randomList, TimeSpan.FromDays(1));
                        }
                        if (list != null)
                        {

                            // 如果是小程序 查询
                            List<CpnActMchinRcd> cpnActMchinRcds = new List<CpnActMchinRcd>();
                            // 支付类型相同时，直接匹配
                            if (paytype == Enum_AuthType.Wx_Applet)
                            {
                                // A Wx_Applet order may use accounts of either mini-program pay
                                // type.
                                cpnActMchinRcds = list.Where(x => x.PayTyp == Enum_AuthType.WxSmall || x.PayTyp == Enum_AuthType.Wx_MiniApp).ToList();
                            }
                            else
                            {
                                cpnActMchinRcds = list.Where(x => x.PayTyp == paytype).ToList();
                            }


                            if (cpnActMchinRcds.Count() <= 0)
                            {
                                Submit.Log("Systemerrorlog-CK", $"分账活动终止: OrderId={order_id}, 原因=当前支付类型{paytype}下无可用账户, 池总数={list?.Count ?? 0}");
                                // This returns at once, so it skips the CpnID assignment and the
                                // circuit-breaker fallback at the end.
                                return null;
                            }

                            try
                            {
                                // Only accounts whose channel the circuit breaker reports
                                // available are kept. If none are, or the check throws, the whole
                                // list stays so an account is still picked.
                                var healthyAccounts = cpnActMchinRcds.Where(x => ChannelCircuitBreaker.IsChannelAvailable(CpnId, Area, x.PayChannel)).ToList();
                                if (healthyAccounts.Count > 0)
                                {
                                    cpnActMchinRcds = healthyAccounts;
                                }
                            }
                            catch { }
                            int index = 0;
                            //////- 获取Hash对应列表下标:从hash列表随机一个下标
                            String rdHashtable = String.Format("{0}_{1}_RdHashtable", hashchannels, paytype);
                            //获取下标数组
                            var indexarrs = new CsRedisHelper(13).StringGet<List<int>>(rdHashtable);
                            if (indexarrs == null) indexarrs = new List<int>();
                            //查询下标数组
                            var accountCount = cpnActMchinRcds.Count();
                            {
                                var rds = new Random();
                                // A fresh queue gets distinct random indexes from 1 to
                                // accountCount-1 in random order, with 0 always appended last.
                                // Stopping once accountCount-1 entries exist ensures the loop
                                // ends, because index 0 is never drawn.
                                if (indexarrs.Count == 0)
                                {
                                    var indexit = 0;
                                    //随机生成下标数量--防止循环!
                                    while (indexarrs.Count < accountCount)
                                    {
                                        var nValue = rds.Next(accountCount);
                                        if (!indexarrs.Exists(x => x == nValue) && nValue != 0)
                                        {
                                            indexarrs.Add(nValue);
                                        }
                                        else
                                        {
                                            if (indexarrs.Count >= accountCount - 1)
                                                break;
                                        }
                                        indexit++;
                                    }
                                    indexarrs.Add(0);
                                    new CsRedisHelper(13).StringSet($"{rdHashtable}", indexarrs);
                                }

                                // The head of the queue is taken and the rest saved back. For
                                // example, with 3 accounts a queue of [2,1,0] gives positions 2,
                                // 1, then 0; the next call finds an empty list and rebuilds it.
                                index = indexarrs[0];
                                indexarrs.RemoveAt(0);
                                new CsRedisHelper(13).StringSet($"{rdHashtable}", indexarrs);
                                // A stored position can exceed the current list when it shrinks,
                                // for example after the health filter drops accounts. Such a
                                // position falls back to 0.
                                if (index >= cpnActMchinRcds.Count())
                                {
                                    index = 0;
                                }

                            }

                            var act = cpnActMchinRcds[index];

                            // Only these fields are copied. Port comes from the first merchant
                            // account, or is null when there is none.
                            cpnActMchinRcd = new CpnActMchinRcd()
                            {
                                PayChannel = act.PayChannel,
                                PayTyp = act.PayTyp,
                                ActCfg = act.ActCfg,
                                Act = act.Act,
                                CpnID = act.CpnID,
                                OrgID = act.OrgID,
                                AlisNme = act.ActNme,
                                Port = modelcache.cpnActMchinRcd.FirstOrDefault()?.Port
                            };

                            Submit.Log("Systemerrorlog-CK", $"分账选中账户: OrderId={order_id}, Act={cpnActMchinRcd.Act}, PayChannel={cpnActMchinRcd.PayChannel}, Index={index}, 池大小={cpnActMchinRcds.Count()}");

                            // This is the split rule for the chosen account. It is null when the
                            // account came from the leftover merchant share, and then no amount
                            // limit applies below.
                            var rul = rules.FirstOrDefault(x => x.Act == cpnActMchinRcd.Act);

                            //开始分账选择
                            var hashlimit = $"{cpnActMchinRcd.Act}_limitMnykey";
                            //检查最新缓存,是否清理
                            var hour = DateTime.Now.Hour;

                            // Resets happen only at hours 7, 8 and 11 of local server time. A day
                            // with no call in those hours keeps the previous total.
                            if (hour == 7 || hour == 8 || hour == 11)
                            {
                                //处理每日清缓存
                                if (rul?.LimitCyl == 1)
                                {
                                    // The marker stores the account plus today's date. Once it is
                                    // written, later calls that day skip the delete, so the daily
                                    // total is cleared at most once a day.
                                    string LimitCyl_day_ = "LimitCyl_day_" + rul.Act,
                                        LimitCyl_val = rul.Act + "_" + now.ToString("yyyyMMdd"),
                                        LimitCyl_liug = new CsRedisHelper(13).StringGet(LimitCyl_day_);
                                    if (LimitCyl_val != LimitCyl_liug)
                                    {
                                        new CsRedisHelper(13).KeyDelete(hashlimit);
                                        new CsRedisHelper(13).StringSet(LimitCyl_day_, LimitCyl_val);
                                    }
                                }
                            }

                            if (hour == 7 || hour == 8 || hour == 11)
                            {
                                //处理每月1日清缓存
                                if (now.Day == 1 && rul?.LimitCyl == 2)
                                {
                                    string LimitCyl_day_ = "LimitCyl_moth_" + rul.Act,
                                           LimitCyl_val = rul.Act + "_" + now.ToString("yyyyMMdd"),
                                        LimitCyl_liug = new CsRedisHelper(13).StringGet(LimitCyl_day_);
                                    if (LimitCyl_val != LimitCyl_liug)
                                    {
                                        new CsRedisHelper(13).KeyDelete(hashlimit);
                                        new CsRedisHelper(13).StringSet(LimitCyl_day_, LimitCyl_val);
                                    }
                                }
                            }

                            #region 得到各类账户 账户密码,上线金额    

                            decimal value = new CsRedisHelper(13).StringGet<decimal>(hashlimit);
                            Submit.Log("Systemerrorlog-CK", $"分账信息:   {OrderId}----{Area},{cpnActMchinRcd.Act}---已经缓存上线金额:{value}");




                            if (rul != null && rul.LimitMny > 0)
                            {
                                //当前池子实时总金额

                                int allranulLimMny = rules.Where(a => a.Act == cpnActMchinRcd.Act).Sum(a => a.LimitMny);


                                // The check comes before the add, so one payment can push the
                                // total past the limit. For example, with a limit of 800, a total
                                // of 790 and money 5000, the total becomes 840. The amount is
                                // counted when the account is chosen here.
                                if (value < allranulLimMny)
                                {

                                    // money is in hundredths. Example: 1250 adds 12.50 to the
                                    // stored total.
                                    // The add is made in Redis itself, so payments made at the same
                                    // time each count.
                                    decimal addMny = Convert.ToDecimal(money) / 100;
                                    value = new CsRedisHelper(13).StringIncrement(hashlimit, addMny);
                                    Submit.Log("Systemerrorlog-CK", $"分账信息:   {OrderId}----{Area},{cpnActMchinRcd.Act}---已经缓存上线金额:{value},设置的上线金额{allranulLimMny},开始选择支付");
                                }
                                else
                                {
                                    Submit.Log("Systemerrorlog-CK", $"分账活动上限终止: OrderId={order_id}, Act={cpnActMchinRcd.Act}, 当前累计={value}, 配置上限={allranulLimMny}, 本次金额={Convert.ToDecimal(money) / 100}, 原因=上线金额已达上限");
                                    // Once the limit is reached, the chosen account is dropped and
                                    // no other account is tried, so the result is null.
                                    cpnActMchinRcd = null;
                                }
                            }

                            #endregion
                        }
                    }


                    #endregion
                }
                else
                {
                    throw new Exception($"同一时间段内,存在多个相同的活动,请前往支付平台进行处理");
                }

                if (cpnActMchinRcd != null)
                {
                    // CpnID is overwritten with the configuration's company id. This runs before
                    // the fallback, so a merchant-account replacement keeps its own CpnID.
                    cpnActMchinRcd.CpnID = modelcache.CpnId;
                    Submit.Log("Systemerrorlog-CK", $"CheckGoods最终结果: OrderId={order_id}, 选中账户={cpnActMchinRcd.Act}, PayType={cpnActMchinRcd.PayTyp}, PayChannel={cpnActMchinRcd.PayChannel}");
                }
                else
                {
                    Submit.Log("Systemerrorlog-CK", $"CheckGoods最终结果: OrderId={order_id}, 未选中任何活动账户, PayType={paytype}, Money={money}");
                }

                try
                {
                    // The fallback runs only for switchable pay types, and only when the final
                    // account's channel is reported unavailable.
                    if (IsSwitchablePayType() && cpnActMchinRcd != null && !ChannelCircuitBreaker.IsChannelAvailable(CpnId, Area, cpnActMchinRcd.PayChannel))
                    {
                        // 收集所有同类型账户(商户账户/活动规则账户)
                        var merchantAccounts = modelcache.cpnActMchinRcd.Where(x => x.PayChannel != Enum_ChannelType.NONE && x.PayTyp == paytype).ToList();
                        // Rule accounts come from the rules of every activity in the
                        // configuration, not only active ones. Both lists require the exact pay
                        // type, so a Wx_Applet order matches only accounts stored as Wx_Applet.
                        var ruleAccounts = modelcache.actChannelCfgRul
                            .Where(x => x.PayChannel != Enum_ChannelType.NONE && x.PayTyp == paytype)
                            .Select(a => new CpnActMchinRcd
                            {
                                Act = a.Act,
                                ActCfg = a.ActCfg,
                                PayChannel = a.PayChannel,
                                PayTyp = a.PayTyp,
                                ActNme = a.RulName,
                                CpnID = modelcache.CpnId,
                            }).ToList();

                        // 阶段1: 优先匹配商户配置的可用账户
                        var healthyPriority = merchantAccounts.Where(x => ChannelCircuitBreaker.IsChannelAvailable(CpnId, Area, x.PayChannel)).ToList();
                        // 阶段2: 若无可用商户账户,从活动规则账户中随机选择
                        var healthyRotation = ruleAccounts.Where(x => ChannelCircuitBreaker.IsChannelAvailable(CpnId, Area, x.PayChannel)).ToList();

                        CpnActMchinRcd rotatedChannel = null;
                        // A random healthy merchant account is preferred, then a random healthy
                        // rule account.
                        if (healthyPriority.Count > 0)
                        {
                            rotatedChannel = healthyPriority[_random.Next(healthyPriority.Count)];
                        }
                        else if (healthyRotation.Count > 0)
                        {
                            rotatedChannel = healthyRotation[_random.Next(healthyRotation.Count)];
                        }
                        else
                        {
                            // When neither list has a healthy account, GetAvailableChannels
                            // decides. The first candidate on a returned channel wins, with
                            // merchant accounts ahead of rule accounts.
                            var allCandidates = merchantAccounts.Concat(ruleAccounts).ToList();
                            var candidateChannels = allCandidates.Select(x => x.PayChannel).ToList();
                            var rotationChannels = ChannelCircuitBreaker.GetAvailableChannels(CpnId, Area, candidateChannels);
                            rotatedChannel = allCandidates.FirstOrDefault(x => rotationChannels.Contains(x.PayChannel));
                        }

                        if (rotatedChannel != null)
                        {
                            LoggerHelper.Log("CircuitBreaker", $"[CircuitBreaker] FALLBACK | CpnId={CpnId} | Area={Area} | Channel={cpnActMchinRcd.PayChannel.GetDescription()} → SelectedChannel={rotatedChannel.PayChannel.GetDescription()}");
                            // A rule-based replacement carries no Port, IsUpGoods or ActGoods, and
                            // it has no price data.
                            cpnActMchinRcd = rotatedChannel;
                        }
                    }
                }
                catch (Exception)
                {
                }
                // Any exception inside the fallback is swallowed and leaves the earlier choice in
                // place.
                return cpnActMchinRcd;
                #endregion
            }
            catch (Exception ex)
            {
                // The exception message and details are logged here, and the caller gets null, the
                // same as for no match.
                LoggerHelper.Log("CheckGoods 内部错误" + ex.Message + ex?.ToString() + ex.InnerException?.Message);
                return null;
            }
        }
    }
}
