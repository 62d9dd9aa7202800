/*
 * Wraps a remote gift-card and meal-voucher payment API so that each operation returns an
 * XmlDocument built by XMLResult. The constructor reads an encrypted config file, may swap in a
 * per-store appId, checks that every setting is present and builds the shared Api client that all
 * later calls use. Pay and Refund send one request; when there is no reply, the order is still
 * pending, or the call times out or fails on the network, they fall back to Query. Query re-sends
 * the status request, counting a retry budget down to zero. A successful Pay caches the device
 * number in Redis for one hour under a key built from the order id, and Inquire needs that entry
 * to query later.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Linq;
using Common;
using Common.Enums;
using Newtonsoft.Json;
using PayBLL._Base;
using PayBLL.DORTATECGiftCard.Model;
using Utils;
using Utility.StackExchangeRedis;
using NORVADEX.Pay.EvroLin.WeixinPay;
using WeixinPayApiV3 = NORVADEX.Pay.EvroLin.WeixinPay.WeixinPayApiV3;

namespace NORVADEX.Pay.EvroLin.DORTATECGiftCard
{
    /// <summary>
    /// All settings are filled once by the constructor and never changed afterwards, so one
    /// instance serves every call for the store it was built for.
    /// </summary>
    public class Submit
    {
        /// <summary>
        /// 参数配置文件路径
        /// </summary>
        private string codekey { get; set; }
        /// <summary>
        /// url
        /// </summary>
        private string api_url { get; set; }
        /// <summary>
        /// md5key
        /// </summary>
        private string md5Key { get; set; }
        /// <summary>
        /// 账户名
        /// </summary>
        private string account { get; set; }
        /// <summary>
        /// 账户密码
        /// </summary>
        private string password { get; set; }
        /// <summary>
        /// appKey
        /// </summary>
        private string appKey { get; set; }
        /// <summary>
        /// appId
        /// </summary>
        private string appId { get; set; }
        /// <summary>
        /// 消费者编号
        /// </summary>
        public string shop_id { get; set; }
        /// <summary>
        /// 消费者类型
        /// </summary>
        public string shop_type { get; set; }
        /// <summary>
        /// 多机构配置文本
        /// </summary>
        public string multiOrganConfig { get; set; }
        /// <summary>
        /// 调用接口使用的的API
        /// </summary>
        private Api api { get; set; }
        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="filename">配置文件路径</param>
        /// <param name="rec_organ"></param>
        public Submit(string filename, string rec_organ)
        {
            // doc stays null if decryption returns nothing; the fields then stay null and
            // ckNullPara throws on api_url.
            XElement doc = null;
            try
            {
                // The file is decrypted with the value GetSystemInfo.GetMacAddress returns for
                // this machine, so the same file cannot be read on a machine that yields a
                // different address.
                doc = FileEncrypt.DecryptFile(filename, GetSystemInfo.GetMacAddress());
                if (doc != null)
                {
                    // Each setting is optional in the XML, so a missing element gives null rather
                    // than an exception; Trim strips stray whitespace around values.
                    api_url = doc.Element("url")?.Value.Trim();
                    md5Key = doc.Element("md5Key")?.Value.Trim();
                    account = doc.Element("account")?.Value.Trim();
                    password = doc.Element("password")?.Value.Trim();
                    appKey = doc.Element("appKey")?.Value.Trim();
                    appId = doc.Element("appId")?.Value.Trim();
                    multiOrganConfig = doc.Element("multOrgCfg")?.Value.Trim();

                    // A multOrgCfg JSON array lets one config file serve several stores; only
                    // appId is taken per store, while url, keys and account stay shared.
                    if (!string.IsNullOrWhiteSpace(multiOrganConfig))
                    {
                        //反序列化为对象
                        List<MultiOrgConfig> multiOrgConfigList = JsonConvert.DeserializeObject<List<MultiOrgConfig>>(multiOrganConfig);
                        if (multiOrgConfigList != null)
                        {
                            // The first entry whose organ equals rec_organ wins, so duplicate
                            // entries after it are ignored. A store missing from a non-null list
                            // throws, and construction fails.
                            MultiOrgConfig multiOrg = multiOrgConfigList.FirstOrDefault(c => c.organ == rec_organ);
                            if (multiOrg == null)
                            {
                                throw new Exception("未获取到当前门店配置");
                            }
                            appId = multiOrg.appId;
                        }
                    }

                    // The client is built only after the per-store appId is chosen, although appId
                    // itself is passed to each request rather than to Api.
                    api = new Api(api_url, appKey, md5Key, account, password);
                }
                // Runs even when doc is null, so an unreadable file also ends in a clear "empty
                // value" exception.
                ckNullPara();
            }
            catch (Exception ex)
            {
                // md5Key and password show as *** when set and as blank when empty; all other
                // settings, rec_organ and filename are written to the log as they are.
                WeixinPayApiV3.Log.Error2("DORTATECGiftCard", $"构造函数初始异常：{ex.Message}"
                    + $"-api_url:{api_url},md5Key:{(string.IsNullOrEmpty(md5Key) ? "" : "***")},account:{account},password:{(string.IsNullOrEmpty(password) ? "" : "***")},appKey:{appKey},appId:{appId},multiOrganConfig:{multiOrganConfig},rec_organ:{rec_organ},filename:{filename}!");
                // Rethrow keeps the original stack trace, so the caller gets no half-built
                // instance.
                throw;
            }
        }

        /// <summary>
        /// 检查是否空值
        /// </summary>
        private void ckNullPara()
        {
            // Checks run in a fixed order and stop at the first blank setting, so only one missing
            // value is reported at a time.
            if (string.IsNullOrWhiteSpace(api_url))
            {
                throw new Exception("DORTATECGiftCard初始化异常：api_url为空！");
            }
            if (string.IsNullOrWhiteSpace(md5Key))
            {
                throw new Exception("DORTATECGiftCard初始化异常：md5Key为空！");
            }
            if (string.IsNullOrWhiteSpace(account))
            {
                throw new Exception("DORTATECGiftCard初始化异常：account为空！");
            }
            if (string.IsNullOrWhiteSpace(password))
            {
                throw new Exception("DORTATECGiftCard初始化异常：password为空！");
            }
            if (string.IsNullOrWhiteSpace(appKey))
            {
                throw new Exception("DORTATECGiftCard初始化异常：appKey为空！");
            }
            if (string.IsNullOrWhiteSpace(appId))
            {
                throw new Exception("DORTATECGiftCard初始化异常：appId为空！");
            }
        }

        /// <summary>
        /// 支付
        /// </summary>
        /// <param name="order_id">我方订单号</param>
        /// <param name="subject">支付标题 </param>
        /// <param name="money">支付金额</param>
        /// <param name="discountableMoney">折扣支付金额</param>
        /// <param name="auth_type">支付方式类型码</param>
        /// <param name="auth_code">付款码</param>
        /// <param name="rec_organ">收款门店号</param>
        /// <param name="rec_device">收款设备号</param>
        /// <param name="rec_man">收款人</param>
        /// <param name="goods_info">支付商品描述</param>
        /// <param name="pr">支付记录类</param>
        /// <returns></returns>
        public XmlDocument Pay(string order_id, string subject, int money, int discountableMoney, string auth_type, string auth_code,
            string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            string error = "";
            try
            {
                // When the AuthCodeSplit app setting is "1", the last colon-separated segment is
                // dropped, e.g. "6222:123456:X" becomes "6222:123456". A code with no colon, e.g.
                // "6222", becomes an empty string.
                if (System.Configuration.ConfigurationManager.AppSettings.Get("AuthCodeSplit") == "1")
                {
                    List<string> authCodeList = auth_code.Split(':').ToList();
                    authCodeList.RemoveAt(authCodeList.Count - 1);//移除最后一个
                    auth_code = string.Join(":", authCodeList);
                }

                //如果wayCode为空或null转换wayCode为“P_CARD”
                WayCodeEnums wayType = GetWayCode(auth_type);

                //如果是餐券：返回扩展参数信息，否默认NULL
                CQChannelExtraRequest channelExtra = null;
                // Only meal vouchers (CQ_QR) carry channelExtra with tktSource "3"; card payments
                // send null.
                if (wayType == WayCodeEnums.CQ_QR)
                {
                    channelExtra = new CQChannelExtraRequest()
                    {
                        tktSource = "3"
                    };
                }

                // timeStamp is milliseconds since the Unix epoch in UTC. order_id is used as both
                // mchGlideNo and exchangeNo, and Query later looks the payment up by mchGlideNo.
                var request = new OrderRequest()
                {
                    //必传
                    timeStamp = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds,//时间戳
                    posNo = rec_device,//POS机编码
                    appKey = appKey,//平台提供的appKey
                    wayCode = wayType.ToString(),//付款类型
                    amount = money,//交易金额
                    mchGlideNo = order_id,//唯一标识
                    nonce = RandomHelper.GetRandomNumber(16),//随机字符
                    companyNo = appId,//申请号
                    cashierNo = rec_man,//收银员编码
                    //非必传
                    payCode = auth_code,//付款码
                    exchangeNo = order_id,//交易流水
                    channelExtra = channelExtra,//扩展参数
                };

                // TimeoutException and WebException thrown here go to the catch blocks below,
                // which query the order instead of reporting failure.
                var response = api.CreateOrder(request);

                // Four outcomes: state Success caches the device and returns success; no reply or
                // ToBePayed goes to Query; code 0 with another state fails with that state's
                // description; a non-zero code fails with code and msg.
                if (response == null || response.data?.state != (int)OrderStateEnums.Success)
                {
                    // Query is called with its default budget of 1, so at most two status requests
                    // are made, with no wait between them.
                    if (response == null || response.data?.state == (int)OrderStateEnums.ToBePayed)
                    {
                        //无返回或未完成，查询下再
                        return Query(order_id, null, rec_device, "pay", auth_type);
                    }

                    // Code 0 here means the remote call was accepted but the order ended in a
                    // state other than Success or ToBePayed.
                    if (response.code == 0)
                    {
                        //提示
                        string message = response.data?.state != null ? ((OrderStateEnums)response.data.state.Value).GetDescription() : "未知";
                        return XMLResult.Faild($"支付失败,状态码:{response.code},信息:{response.msg},订单状态:{response.data?.state}({message})", "远程错误");
                    }

                    return XMLResult.Faild($"支付失败,状态码:{response.code},信息:{response.msg}", "远程错误");
                }
                else
                {
                    //成功支付，将设备号存到缓存
                    CsRedisHelper redis = new CsRedisHelper(13);
                    // Only this direct success branch writes the key. A payment confirmed through
                    // Query does not write it, so Inquire cannot find a device for it. The entry
                    // expires after one hour.
                    redis.StringSet(GetDeviceCode(order_id), rec_device, TimeSpan.FromHours(1));

                    XMLResData xd = new XMLResData();
                    xd.MESSAGE = "";
                    xd.order_id = order_id;
                    xd.pay_detail = "";//支付优惠详情
                    xd.pay_nd = response.data.platOrderNo;//平台单号
                    xd.money_type = "CNY";
                    // The amount reported is actualAmount from the reply, not the requested money;
                    // Refund and Query report amount instead.
                    xd.money = response.data.actualAmount.ToString();//应付金额
                    xd.pay_info = GetPayWay(auth_type);//交易方式
                    xd.payment = GetPayWay(auth_type);//交易方式
                    return XMLResult.Success(xd);
                }
            }
            catch (TimeoutException ex)
            {
                // A timeout does not show whether the charge went through, so the order status is
                // queried and that result is returned.
                WeixinPayApiV3.Log.Error2("DORTATECGiftCard", $"{order_id}======支付请求超时：{ex.Message}，启动查询---");
                //处理特殊异常 超时进行查询
                return Query(order_id, null, rec_device, "pay", auth_type);
            }
            catch (WebException ex)
            {
                // Network failures are handled like timeouts: the order is checked rather than
                // reported as failed.
                WeixinPayApiV3.Log.Error2("DORTATECGiftCard", $"{order_id}======支付请求网络异常：{ex.Status}，启动查询---");
                //处理特殊异常 超时进行查询
                return Query(order_id, null, rec_device, "pay", auth_type);
            }
            catch (Exception ex)
            {
                WeixinPayApiV3.Log.Error2("DORTATECGiftCard", order_id + "======支付异常：" + ex.Message);
                // Any other exception becomes a failure carrying its message plus the inner
                // exception's message, if there is one.
                return XMLResult.Faild(ex.Message + ex.InnerException?.Message + error, "支付方法内部错误");
            }
        }

        /// <summary>
        /// 支付查询
        /// </summary>
        /// <param name="order_id"></param>
        /// <param name="pay_nd"></param>
        /// <param name="auth_type"></param>
        /// <param name="rec_organ"></param>
        /// <param name="cpnID">券id</param>
        /// <param name="area">地域id</param>
        /// <returns></returns>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ, string cpnID, string area)
        {
            try
            {
                // The helper is built with 13, the same as in Pay, so both read and write the same
                // Redis store.
                CsRedisHelper redis = new CsRedisHelper(13);
                // The device number is needed because QueryRequest.posNo must match the device
                // that paid; the key comes from GetDeviceCode.
                string rec_device = redis.StringGet(GetDeviceCode(order_id));
                if (string.IsNullOrWhiteSpace(rec_device))
                {
                    return XMLResult.Faild("查询接口调用失败，未获取到设备号" + order_id, "远程错误");
                }

                string pollingTimes = ConfigurationManager.AppSettings["LMPollingTimes"];
                // LMPollingTimes sets the retry budget and defaults to 45, allowing up to 46
                // status requests. A non-numeric value throws FormatException, which the catch
                // below turns into a failure.
                var pollingTimesNum = Convert.ToInt32(string.IsNullOrEmpty(pollingTimes) ? "45" : pollingTimes);

                return Query(order_id, pay_nd, rec_device, "pay", auth_type, pollingTimesNum);
            }
            catch (Exception ex)
            {
                return XMLResult.Faild(ex.Message, "查询方法内部错误");
            }
        }

        /// <summary>
        /// 查询退款接口
        /// </summary>
        /// <param name="refund_id">退款单号</param>
        /// <param name="order_id">订单号</param>
        /// <param name="pay_nd">支付平台订单号</param>
        /// <param name="money">订单金额</param>
        /// <param name="refund_fee">退款金额</param>
        /// <param name="auth_type">支付方式类型编号</param>
        /// <param name="rec_organ">门店编号</param>
        /// <param name="rec_device">收款设备编号</param>
        /// <param name="rec_man">操作员</param>
        /// <param name="reason">退款原因</param>
        /// <returns></returns>
        public XmlDocument InquireRefund(string refund_id, string order_id, string pay_nd, int money, decimal refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            try
            {
                // The lookup uses order_id and pay_nd with orderType "refund"; refund_id, the
                // amounts and reason are not sent.
                return Query(order_id, pay_nd, rec_device, "refund",auth_type);
            }
            catch (Exception ex)
            {
                return XMLResult.Faild(ex.Message, "查询退款方法内部错误");
            }
        }

        /// <summary>
        /// 退款申请
        /// </summary>
        /// <param name="refund_id">退款单号</param>
        /// <param name="order_id">商户订单号（全局唯一）</param>
        /// <param name="pay_nd">支付平台订单号</param>
        /// <param name="money">总金额</param>
        /// <param name="refund_fee">退款金额</param>
        /// <param name="auth_type">支付方式类型编号</param>
        /// <param name="rec_organ">收款门店编号</param>
        /// <param name="rec_device">收款设备号</param>
        /// <param name="rec_man">交易员</param>
        /// <param name="reason">退款原因</param>
        /// <returns></returns>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type,
            string rec_organ, string rec_device, string rec_man, string reason)
        {
            try
            {
                // refund_id is used as both mchGlideNo and exchangeNo; the original payment is
                // linked by oldMchGlideNo, and a blank pay_nd is sent as null. amount carries the
                // refund, not the order total.
                var request = new RefundRequest()
                {
                    //必传
                    timeStamp = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds,//时间戳
                    posNo = rec_device,//POS机编码
                    appKey = appKey,//平台提供的appKey
                    mchGlideNo = refund_id,//唯一标识
                    nonce = RandomHelper.GetRandomNumber(16),//随机字符
                    companyNo = appId,//申请号
                    wayCode = GetWayCode(auth_type).ToString(),//付款类型
                    amount = refund_fee,//交易金额
                    exchangeNo = refund_id,//交易流水
                    cashierNo = rec_man,//收银员编码
                    oldMchGlideNo = order_id,//原订单唯一标识
                    oldPlatOrderNo = string.IsNullOrWhiteSpace(pay_nd) ? null : pay_nd, //原订单平台订单号
                };

                // Timeouts and network exceptions from this call fall through to the catch blocks,
                // which query the refund status.
                var response = api.RefundOrder(request);

                // The same branching as Pay, but success here is RefundSucces, and nothing is
                // cached on success.
                if (response == null || response.data?.state != (int)OrderStateEnums.RefundSucces)
                {
                    // The query uses order_id as the lookup key and "refund" as orderType, with
                    // Query's default budget of 1.
                    if (response == null || response.data?.state == (int)OrderStateEnums.ToBePayed)
                    {
                        //无返回或未完成，查询下再
                        return Query(order_id, pay_nd, rec_device, "refund", auth_type);
                    }

                    if (response.code == 0)
                    {
                        //提示
                        string message = response.data?.state != null ? ((OrderStateEnums)response.data.state.Value).GetDescription() : "未知";
                        return XMLResult.Faild($"退款失败,状态码:{response.code},信息:{response.msg},订单状态:{response.data?.state}({message})", "远程错误");
                    }

                    return XMLResult.Faild($"退款失败,状态码:{response.code},信息:{response.msg}", "远程错误");
                }
                else
                {
                    XMLResData xd = new XMLResData();
                    xd.MESSAGE = "";
                    xd.order_id = order_id;
                    xd.pay_detail = "";//支付优惠详情
                    xd.pay_nd = response.data.platOrderNo;//平台单号
                    xd.money_type = "CNY";
                    // The refunded amount comes from the reply's amount field.
                    xd.money = response.data.amount.ToString();
                    xd.pay_info = GetPayWay(auth_type);//交易方式
                    xd.payment = GetPayWay(auth_type);//交易方式
                    return XMLResult.Success(xd);
                }
            }
            catch (TimeoutException ex)
            {
                // A timed-out refund may still have completed remotely, so its status is queried
                // before anything is reported.
                WeixinPayApiV3.Log.Error2("DORTATECGiftCard", $"{order_id}======退款请求超时：{ex.Message}，启动查询---");
                //处理特殊异常 超时进行查询
                return Query(order_id, pay_nd, rec_device, "refund", auth_type);
            }
            catch (WebException ex)
            {
                WeixinPayApiV3.Log.Error2("DORTATECGiftCard", $"{order_id}======退款请求网络异常：{ex.Status}，启动查询---");
                //处理特殊异常 超时进行查询
                return Query(order_id, pay_nd, rec_device, "refund", auth_type);
            }
            catch (Exception ex)
            {
                // Other exceptions return the message only, without the inner exception's text.
                return XMLResult.Faild(ex.Message, "退款方法内部错误");
            }
        }

        /// <summary>
        /// 撤销订单，实际调用的退款接口
        /// </summary>
        /// <param name="cancel_Id">撤销单号</param>
        /// <param name="auth_type">支付类型</param>
        /// <param name="order_id">商户订单号（全局唯一）</param>
        /// <param name="rec_organ">收款门店编号</param>
        /// <param name="rec_device">收款设备序号</param>
        /// <param name="rec_man">交易员</param>
        /// <param name="pay_nd">平台单号</param>
        /// <param name="money">总金额</param>
        /// <returns></returns>
        public XmlDocument Cancel(string cancel_Id, string auth_type, string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, int money)
        {
            // Cancelling refunds the full amount: money is passed as both the total and the
            // refund, cancel_Id becomes the refund number, and the reason is fixed.
            return Refund(cancel_Id, order_id, pay_nd, money, money, auth_type, rec_organ, rec_device, rec_man, "撤销退款");
        }

        /// <summary>
        /// 余额查询
        /// </summary>
        /// <param name="order_id"></param>
        /// <param name="rec_organ"></param>
        /// <param name="CardId">卡号</param>
        /// <param name="auth_type"></param>
        /// <param name="rec_device"></param>
        /// <returns></returns>
        public XmlDocument BalanceQuery(string order_id, string rec_organ, string CardId, string auth_type,string rec_device)
        {
            string error = "";
            try
            {
                //如果wayCode为空或null转换wayCode为“P_CARD”
                WayCodeEnums wayType = GetWayCode(auth_type);

                // Meal vouchers send tktSource 3 as a plain int here, whereas Pay sends it as the
                // string "3" inside channelExtra.
                int? tktSource = null;
                if (wayType == WayCodeEnums.CQ_QR)
                {
                    tktSource = 3;
                }

                var request = new QueryBalanceRequest()
                {
                    //必传
                    timeStamp = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds,//时间戳
                    posNo = rec_organ,//POS机编码
                    appKey = appKey,//平台提供的appKey
                    nonce = RandomHelper.GetRandomNumber(16),//随机字符
                    companyNo = appId,//申请号
                    wayCode = wayType.ToString(),//付款类型
                    //非必传
                    payCode = CardId,//卡号
                    tktSource = tktSource,//扩展参数
                };

                // The balance lookup sends no order or device number; order_id is only echoed back
                // in the result.
                var response = api.QueryBalance(request);
                // Failures are checked in order: no reply, non-zero code, then missing account
                // data.
                if (response == null)
                {
                    return XMLResult.Faild("云杉错误：查询返回结果为空", "远程错误");
                }

                if (response.code != 0)
                {
                    return XMLResult.Faild("云杉错误：" + response.msg, "远程错误");
                }

                // On success, balance is taken as fen and shown in yuan with two decimals, e.g.
                // 12345 becomes "123.45"; pay_nd carries the card account number.
                if (response.data == null)
                {
                    return XMLResult.Faild("云杉错误：账户信息(data)为空", "远程错误");
                }

                else return XMLResult.Success(new XMLResData()
                {
                    MESSAGE = "",
                    order_id = order_id,
                    pay_detail = "",//支付优惠详情
                    pay_nd = response.data.account,//卡号
                    money_type = "CNY",
                    money = (response.data.balance / 100m).ToString("F2"),//余额(单位分)
                    pay_info = GetPayWay(auth_type),//交易方式
                    payment = GetPayWay(auth_type),//交易方式
                });
            }
            catch (TimeoutException ex)
            {
                // A timeout here is not retried because a balance lookup changes nothing;
                // WebException and others go to the general catch.
                WeixinPayApiV3.Log.Error2("DORTATECGiftCard", $"{order_id}======余额查询请求超时：{ex.Message}");
                return XMLResult.Faild($"余额查询超时，请稍后重试", "远程错误");
            }
            catch (Exception ex)
            {
                return XMLResult.Faild(ex.Message + ex.InnerException?.Message + error, "余额查询内部错误");
            }
        }

        /// <summary>
        /// 获取设备编号key
        ///     使用场景：支付后缓存，后续查询使用
        /// </summary>
        /// <param name="order_id"></param>
        /// <returns></returns>
        private string GetDeviceCode(string order_id)
        {
            // Builds the Redis key that links a payment to its device, e.g. order "A100" gives
            // "posnoA100"; Pay writes it and Inquire reads it.
            return "posno" + order_id;
        }

        /// <summary>
        /// 获取wayCode
        /// </summary>
        /// <param name="auth_type">系统的支付类型</param>
        /// <returns></returns>
        private WayCodeEnums GetWayCode(string auth_type)
        {
            // Only auth types mapped to 餐券 become CQ_QR; every other value, including unknown
            // ones, becomes P_CARD.
            var authType = AuthTypeHelper.GetAuthType(auth_type);
            var wayType = WayCodeEnums.P_CARD;//如果wayCode为空或null转换wayCode为“P_CARD”
            if (authType == Enum_AuthType.餐券)
            {
                wayType = WayCodeEnums.CQ_QR;
            }
            return wayType;
        }

        /// <summary>
        /// 获取支付方式
        /// </summary>
        /// <param name="auth_type"></param>
        /// <returns></returns>
        private string GetPayWay(string auth_type)
        {
            // Returns the display label for the result, using the same 餐券 test as GetWayCode so
            // that label and wayCode always match.
            var authType = AuthTypeHelper.GetAuthType(auth_type);
            if (authType == Enum_AuthType.餐券)
            {
                return "云杉餐券";
            }
            else
            {
                return "云杉购物卡";
            }
        }

        /// <summary>
        /// 查询——退款和支付
        /// </summary>
        /// <param name="order_id">我司的订单号</param>
        /// <param name="pay_nd">支付平台订单号</param>
        /// <param name="rec_device">收银设备号</param>
        /// <param name="ordertype">订单类型（支付订单/退款订单）</param>
        /// <returns></returns>
        private XmlDocument Query(string order_id, string pay_nd, string rec_device, string ordertype, string auth_type, int queryNum = 1)
        {
            try
            {
                // pay_nd may be null, so the remote side can match the order by mchGlideNo alone;
                // posNo must be the paying device.
                var request = new QueryRequest()//查询定义的对象
                {
                    timeStamp = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds,//时间戳
                    posNo = rec_device,//POS机编码
                    appKey = appKey,//平台提供的appKey
                    orderType = ordertype,//订单类型(pay支付，refund退款)
                    mchGlideNo = order_id,//唯一标识
                    platOrderNo = pay_nd, //平台订单号
                    nonce = RandomHelper.GetRandomNumber(16),//随机字符
                    companyNo = appId,//申请号
                    wayCode = GetWayCode(auth_type).ToString(),
                };

                var response = api.QueryOrder(request);

                // A missing reply or a still-pending state uses one retry; the prefix decrement
                // passes the lowered count, e.g. budget 1 queries twice and then stops. Once the
                // budget reaches 0, a pending state falls through to the failure branches below.
                if (queryNum > 0 && (response == null || response.data?.state == (int)OrderStateEnums.ToBePayed))
                {
                    // Recursion depth equals the budget, so Inquire's default of 45 nests up to 45
                    // calls.
                    return Query(order_id, pay_nd, rec_device, ordertype, auth_type, --queryNum);
                }

                // Any ordertype other than "pay" is labelled as a refund in messages.
                string busType = ordertype == "pay" ? "支付" : "退款";

                // Both Success and RefundSucces count as success whatever ordertype was asked for,
                // and each builds the same result from platOrderNo and amount.
                if (response == null)
                {
                    return XMLResult.Faild($"查询接口调用失败，未获取到返回信息", "远程错误");
                }
                else if (response.code == 0 && response.data != null && response.data.state == (int)OrderStateEnums.Success)
                {
                    //支付成功
                    XMLResData xd = new XMLResData();
                    xd.MESSAGE = "";
                    xd.order_id = order_id;
                    xd.pay_detail = "";//支付优惠详情
                    xd.pay_nd = response.data.platOrderNo;//平台单号
                    xd.money_type = "CNY";
                    xd.money = response.data.amount.ToString();//应付金额
                    xd.pay_info = GetPayWay(auth_type);//交易方式
                    xd.payment = GetPayWay(auth_type);//交易方式
                    return XMLResult.Success(xd);
                }
                else if (response.code == 0 && response.data != null && response.data.state == (int)OrderStateEnums.RefundSucces)
                {
                    //退款成功
                    XMLResData xd = new XMLResData();
                    xd.MESSAGE = "";
                    xd.order_id = order_id;
                    xd.pay_detail = "";//支付优惠详情
                    xd.pay_nd = response.data.platOrderNo;//平台单号
                    xd.money_type = "CNY";
                    xd.money = response.data.amount.ToString();
                    xd.pay_info = GetPayWay(auth_type);//交易方式
                    xd.payment = GetPayWay(auth_type);//交易方式
                    return XMLResult.Success(xd);
                }

                // Code 0 without data means the order state is unknown, so only code and msg are
                // reported.
                if (response.code == 0 && response.data == null)
                {
                    return XMLResult.Faild($"{busType}失败,状态码:{response.code},信息:{response.msg}", "远程错误");
                }

                // Both success states have already returned, so any code-0 reply with data ends
                // here. A null state makes .Value throw InvalidOperationException, which the
                // general catch retries while budget is left.
                if (response.code == 0)
                {
                    if ((response.data.state != (int)OrderStateEnums.Success) && response.data.state != (int)OrderStateEnums.RefundSucces)
                    {
                       var mess = ((OrderStateEnums)response.data.state.Value).GetDescription();
                        return XMLResult.Faild($"{busType}失败,订单状态:{response.data.state}({mess})", "远程错误");
                    }
                }
                // A non-zero code reaches this point; the state is described if present, otherwise
                // shown as "未知".
                string message = response.data?.state != null ? ((OrderStateEnums)response.data.state.Value).GetDescription() : "未知";

				return XMLResult.Faild($"{busType}失败,状态码:{response.code},信息:{response.msg},订单状态:{response.data?.state}({message})", "远程错误");
            }
            catch (TimeoutException ex)
            {
                // A timeout uses one unit of the same retry budget; once the budget is spent it
                // becomes a failure result instead of an exception.
                WeixinPayApiV3.Log.Error2("DORTATECGiftCard", $"{order_id}======查询请求超时：{ex.Message}");
                //处理特殊异常 超时进行查询
                if (queryNum > 0)
                {
                    return Query(order_id, pay_nd, rec_device, ordertype, auth_type, --queryNum);
                }
                else
                {
                    return XMLResult.Faild($"查询超时，请稍后重试", "远程错误");
                }
            }
            catch (Exception)
            {
                // Other exceptions are retried while budget remains and then rethrown. When Query
                // was called from a catch block in Pay or Refund, that exception leaves those
                // methods.
                if (queryNum > 0)
                {
                    return Query(order_id, pay_nd, rec_device, ordertype, auth_type, --queryNum);
                }
                else throw;
            }
        }
    }

}
