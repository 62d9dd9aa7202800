/*
 * Runs a payment channel's barcode payments, refunds, cancellations and queries and returns
 * outcomes as XML result documents. The constructor decrypts a config file, picks the store entry
 * that matches rec_organ, and creates the api client; every later call reuses those merchant
 * fields. When Pay and Refund cannot tell the outcome (no response, a processing state or a
 * network error), they wait three seconds and hand over to the polling queries. The polling
 * queries call themselves recursively with a decreasing count. Cancel checks its result against an
 * order query after a network error. After construction, failures are returned as failure XML
 * instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Transactions;
using System.Xml;
using System.Xml.Linq;
using System.Security.Cryptography;
using NORVADEX.Pay.EvroLin.WeixinPay;
using NORVADEX.Pay.EvroLin.PayRecord;
using Common;
using System.Net;
using WeixinPayApiV3 = NORVADEX.Pay.EvroLin.WeixinPay.WeixinPayApiV3;
using Newtonsoft.Json;
using System.Configuration;
using NORVADEX.Pay.EvroLin.SOLVEFEN;
using PayBLL.SOLVEFEN.Model;
using PayBLL.JLPayV5;

namespace NORVADEX.Pay.EvroLin.SOLVEFEN
{
    /// <summary>
    /// 嘉联壹码（金运通）
    /// </summary>
    public class Submit
    {
        private string api_url { get; set; }

        /// <summary>
        /// JSON array of store entries. Each entry has a rec_organ key plus the merchant, employee
        /// and terminal ids for that organization.
        /// </summary>
        private string storeIdInfos { get; set; }

        /// <summary>
        /// Taken from the matching store entry; it is sent in every request and must be non-blank
        /// after construction.
        /// </summary>
        private string mch_id { get; set; }

        private string mch_emp_id { get; set; }

        private string terminal_id { get; set; }

        /// <summary>
        /// Read from the config file and required to be non-blank; it is handed to the api
        /// constructor together with publicKey.
        /// </summary>
        private string privateKey { get; set; }

        private string publicKey { get; set; }
        /// <summary>
        /// Label copied into the payment field of success results, and placed before the trade-type
        /// name in a payment's pay_info.
        /// </summary>
        private string payment = "中国银行";
        /// <summary>
        /// Created only when the config file decrypts; every remote operation in this class goes
        /// through it.
        /// </summary>
        private Api api { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="rec_organ"></param>
        public Submit(string filename, string rec_organ)
        {
            XElement xml = null;
            //初始化构造函数；
            try
            {
                // Decrypted using the local MAC address as an argument, so the result depends on
                // the machine the code runs on.
                xml = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
                if (xml != null)
                {
                    api_url = xml.Element("url")?.Value.Trim();
                    storeIdInfos = xml.Element("storeIdInfos")?.Value.Trim();
                    privateKey = xml.Element("privateKey")?.Value.Trim();
                    publicKey = xml.Element("publicKey")?.Value.Trim();

                    // Store lookup happens only after url and keys are read, so a missing or
                    // invalid storeIdInfos throws here and is logged below.
                    var infos = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(storeIdInfos);
                    if (infos != null && infos.Count > 0)
                    {
                        // The first entry whose rec_organ equals the argument is used, and later
                        // duplicates are ignored. With no match, mch_id stays unset and the check
                        // below rejects it.
                        var storeInfo = infos.FirstOrDefault(c => c.ContainsKey("rec_organ") && c["rec_organ"].ToString() == rec_organ);
                        if (storeInfo != null)
                        {
                            mch_id = storeInfo.ContainsKey("mch_id") ? storeInfo["mch_id"].ToString() : "";
                            mch_emp_id = storeInfo.ContainsKey("mch_emp_id") ? storeInfo["mch_emp_id"].ToString() : "";
                            terminal_id = storeInfo.ContainsKey("terminal_id") ? storeInfo["terminal_id"].ToString() : "";
                        }
                    }
                    // The client is created before the checks below run, so any validation inside
                    // its constructor fires first.
                    api = new Api(api_url, mch_id, privateKey, publicKey);
                }

                // If the file did not decrypt, xml is null, api is never created and mch_id is
                // empty, so construction fails here instead of leaving an unusable instance.
                if (string.IsNullOrWhiteSpace(mch_id))
                {
                    throw new Exception("JYMCPP初始化异常：商户号等信息获取失败！");
                }
                if (string.IsNullOrWhiteSpace(api_url) || string.IsNullOrWhiteSpace(privateKey) || string.IsNullOrWhiteSpace(publicKey))
                {
                    throw new Exception("JYMCPP初始化异常：请检查配置文件！");
                }
            }
            catch (Exception ex)
            {
                // Logged and then rethrown, so callers see the construction failure.
                WeixinPayApiV3.Log.Error2("SOLVEFEN", "构造函数初始异常：" + ex.Message + "!");
                throw;
            }
        }

        /// <summary>
        /// 支付
        /// </summary>
        /// <param name="order_id">我方订单号</param>
        /// <param name="subject">标题</param>
        /// <param name="money">支付金额</param>
        /// <param name="discountableMoney"></param>
        /// <param name="auth_code">支付凭证条码</param>
        /// <param name="rec_organ"></param>
        /// <param name="rec_device"></param>
        /// <param name="rec_man"></param>
        /// <param name="goods_info"></param>
        /// <param name="pr"></param>
        /// <returns></returns>
        public XmlDocument Pay(string order_id, string subject, int money, int discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            try
            {
                // Each request gets a new random nonce_str. The amount is sent as the integer's
                // decimal text.
                var req = new MicropayRequest
                {
                    mch_id = mch_id,
                    mch_emp_id = mch_emp_id,
                    out_trade_no = order_id,
                    total_fee = money.ToString(),
                    body = subject,
                    auth_code = auth_code.Split(':')[0],
                    nonce_str = RandomHelper.GetRandomNumber(32),
                    terminal_id = terminal_id,
                };
                MicropayResponse response = api.Micropay(req);
                // With no response or a PROCESSING state the outcome is unknown. The method waits
                // 3 s and lets Inquire poll for the final state. With the default count this means
                // one 3 s wait plus up to 45 more, about 138 s in all.
                if (response == null || response.trade_state == TradeStateEnums.PROCESSING.ToString())
                {
                    System.Threading.Thread.Sleep(3000);
                    return Inquire(order_id, null, null, rec_organ, null, null);
                }

                // Success requires both the SUCCESS code and the SUCCESS trade state. Any other
                // combination becomes a remote failure.
                if (response.code != "SUCCESS" || response.trade_state != TradeStateEnums.SUCCESS.ToString())
                {
                    return PayBLL._Base.XMLResult.Faild($"支付失败,状态码:{response.code},信息:{response.message},交易状态:{response.trade_state}", "远程错误");
                }

                // money comes from pay_fee through GetMoney, so a pay_fee that is not an integer
                // throws and ends in the general catch as a failure.
                return PayBLL._Base.XMLResult.Success(new PayBLL._Base.XMLResData()
                {
                    MESSAGE = "",
                    order_id = order_id,
                    pay_detail = "",
                    pay_nd = response.transaction_id,
                    money_type = "CNY",
                    money = GetMoney(response.pay_fee),
                    pay_info = payment + GetTradeTypeName(response.trade_type),
                    payment = payment,
                });
            }
            catch (System.Net.WebException wex)
            {
                // A network error can happen after the gateway has taken the payment, so the order
                // is queried instead of reporting failure.
                WeixinPayApiV3.Log.Error2("SOLVEFEN", $"{order_id}======支付请求网络异常：{wex.Status}，启动查询---");
                System.Threading.Thread.Sleep(3000);
                return Inquire(order_id, null, null, rec_organ, null, null);
            }
            catch (Exception ex)
            {
                WeixinPayApiV3.Log.Error2("SOLVEFEN", order_id + "======支付异常：" + ex.Message);
                // Adds the inner exception's message, if there is one, to the failure text.
                return PayBLL._Base.XMLResult.Faild(ex.Message + ex.InnerException?.Message, "支付方法内部错误");
            }

        }
        #region 轮询方式实现
        /// <summary>
        /// 轮询方式的查询
        /// </summary>
        /// <param name="order_id"></param>
        /// <param name="pay_nd"></param>
        /// <param name="auth_type"></param>
        /// <param name="rec_organ"></param>
        /// <param name="cpnID"></param>
        /// <param name="area"></param>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ, string cpnID, string area)
        {
            try
            {
                // LMPollingTimes sets the retry count; 45 is used when it is missing or empty. A
                // non-numeric value throws and comes back as failure XML from the catch below.
                // Only order_id and pay_nd are passed on; the other parameters play no part in the
                // query.
                var configQueryTimes = System.Configuration.ConfigurationManager.AppSettings["LMPollingTimes"];
                var queryNum = Convert.ToInt32(string.IsNullOrEmpty(configQueryTimes) ? "45" : configQueryTimes);
                return QueryOrder(order_id, pay_nd, queryNum);
            }
            catch (Exception ex)
            {
                return PayBLL._Base.XMLResult.Faild(ex.Message, "查询方法内部错误");
            }
        }

        public XmlDocument InquireRefund(string refund_id, string order_id, string pay_nd, int money, decimal refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            try
            {
                // Always allows 45 retries, whatever the config says, and queries by refund_id
                // alone.
                return QueryRefund(refund_id, 45);
            }
            catch (Exception ex)
            {
                return PayBLL._Base.XMLResult.Faild(ex.Message, "查询退款方法内部错误");
            }

        }


        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            try
            {
                // Sends both the merchant order number and the gateway transaction id together
                // with the refund number and amount.
                var req = new RefundRequest()
                {
                    mch_id = mch_id,
                    mch_emp_id = mch_emp_id,
                    out_refund_no = refund_id,
                    out_trade_no = order_id,
                    transaction_id = pay_nd,
                    refund_fee = refund_fee.ToString(),
                    remarks = reason,
                    nonce_str = RandomHelper.GetRandomNumber(32),
                };
                RefundResponse response = api.Refund(req);
                // With no response the outcome is unknown, so the method waits 3 s and polls
                // through InquireRefund.
                if (response == null)
                {
                    System.Threading.Thread.Sleep(3000);
                    return InquireRefund(refund_id, order_id, pay_nd, money, refund_fee, auth_type, rec_organ, rec_device, rec_man, reason);
                }

                // Only the code is checked: a SUCCESS code counts as refunded, and the trade state
                // is not looked at here.
                if (response.code != "SUCCESS")
                {
                    return PayBLL._Base.XMLResult.Faild($"退款失败,状态码:{response.code},信息:{response.message}", "远程错误");
                }

                // order_id in the result is the refund number the gateway echoes back; pay_nd is
                // the gateway's own refund id.
                return PayBLL._Base.XMLResult.Success(new PayBLL._Base.XMLResData()
                {
                    order_id = response.out_refund_no,
                    pay_detail = "",
                    pay_nd = response.refund_id,
                    money_type = "CNY",
                    money = GetMoney(response.refund_fee),
                    pay_info = GetTradeTypeName(response.trade_type) + "退款",
                    payment = payment
                });
            }
            catch (System.Net.WebException wex)
            {
                // The refund may have reached the gateway, so the refund status is polled instead
                // of reporting failure.
                WeixinPayApiV3.Log.Error2("SOLVEFEN", $"{order_id}======退款请求网络异常：{wex.Status}，启动查询---");
                System.Threading.Thread.Sleep(3000);
                return InquireRefund(refund_id, order_id, pay_nd, money, refund_fee, auth_type, rec_organ, rec_device, rec_man, reason);
            }
            catch (Exception ex)
            {
                return PayBLL._Base.XMLResult.Faild(ex.Message, "退款方法内部错误");
            }
        }

        /// <summary>
        /// 撤销
        /// </summary>
        /// <param name="calcelId"></param>
        /// <param name="orderId"></param>
        /// <param name="pay_nd"></param>
        /// <returns></returns>
        public XmlDocument Cancel(string calcelId, string orderId, string pay_nd)
        {
            try
            {
                // calcelId is used as the reversal number and is kept unchanged for the retry
                // below.
                ReverseRequest req = new ReverseRequest
                {
                    mch_id = mch_id,
                    mch_emp_id = mch_emp_id,
                    out_reverse_no = calcelId,
                    out_trade_no = orderId,
                    transaction_id = pay_nd,
                    nonce_str = RandomHelper.GetRandomNumber(32),
                };
                ReverseResponse response = api.Reverse(req);
                // A FAIL code is sent once more after 3 s with the same calcelId and order ids, so
                // the gateway receives the same reversal number each time.
                if (response != null && response.code == "FAIL")
                {
                    System.Threading.Thread.Sleep(3000);
                    // The retry only gets a new nonce. A null first response skips the retry and
                    // is reported as a failure below.
                    req.nonce_str = RandomHelper.GetRandomNumber(32);
                    response = api.Reverse(req);
                }

                // A second FAIL, any other non-SUCCESS code, or no response fails. The null-safe
                // access leaves code and message empty in the text when there was no response.
                if (response == null || response.code != "SUCCESS")
                {
                    return PayBLL._Base.XMLResult.Faild($"撤销失败,状态码:{response?.code},信息:{response?.message}", "远程错误");
                }

                // Both ids in the result are set to the reversal number; money is the reversed
                // amount.
                return PayBLL._Base.XMLResult.Success(new PayBLL._Base.XMLResData()
                {
                    MESSAGE = "",
                    order_id = response.out_reverse_no,
                    pay_detail = "",
                    pay_nd = response.out_reverse_no,
                    money_type = "CNY",
                    money = GetMoney(response.reverse_fee),
                    pay_info = GetTradeTypeName(response.trade_type) + "撤销",
                    payment = payment
                });
            }
            catch (System.Net.WebException wex)
            {
                // Only the network error is logged; the order query below decides which result is
                // returned.
                WeixinPayApiV3.Log.Error2("SOLVEFEN", $"{calcelId}======撤销请求网络异常：{wex.Status}");
                System.Threading.Thread.Sleep(3000);
                // After a network error the reversal's outcome is read from the order: still paid
                // or paying means it did not take, any other state means it stands reversed.
                try
                {
                    var query = api.OrderQuery(new OrderQueryRequest { mch_id = mch_id, mch_emp_id = mch_emp_id, out_trade_no = orderId, nonce_str = RandomHelper.GetRandomNumber(32) });
                    // A missing query response or a non-SUCCESS query code also counts as
                    // unconfirmed, not as reversed.
                    if (query == null || query.code != "SUCCESS" || query.trade_state == TradeStateEnums.SUCCESS.ToString() || query.trade_state == TradeStateEnums.PROCESSING.ToString())
                    {
                        return PayBLL._Base.XMLResult.Faild($"撤销结果未确认,状态码:{query?.code},信息:{query?.message},交易状态:{query?.trade_state}", "远程错误");
                    }
                    // The reversal number fills both ids and the order's pay_fee is reported as
                    // money, because the query does not return a reversal record.
                    return PayBLL._Base.XMLResult.Success(new PayBLL._Base.XMLResData()
                    {
                        MESSAGE = "",
                        order_id = calcelId,
                        pay_detail = "",
                        pay_nd = calcelId,
                        money_type = "CNY",
                        money = GetMoney(query.pay_fee),
                        pay_info = GetTradeTypeName(query.trade_type) + "撤销",
                        payment = payment
                    });
                }
                catch (Exception qex)
                {
                    return PayBLL._Base.XMLResult.Faild(qex.Message, "撤销内部错误");
                }
            }
            catch (Exception ex)
            {
                WeixinPayApiV3.Log.Error2("SOLVEFEN", calcelId + "======撤销异常：" + ex.Message);
                return PayBLL._Base.XMLResult.Faild(ex.Message, "撤销内部错误");
            }
        }

        /// <summary>
        /// 会员卡查询余额
        /// </summary>
        /// <param name="order_id"></param>
        /// <param name="rec_organ"></param>
        /// <returns></returns>
        public XmlDocument BalanceQuery(string order_id, string rec_organ, string CardId, string OldPwd)
        {
            try
            {
                // Always ends in the catch below and returns the failure message.
                throw new Exception("还未开通");
            }
            catch (Exception ex)
            {
                return PayBLL._Base.XMLResult.Faild(ex.Message + ex.InnerException?.Message, "余额查询内部错误");
            }
        }

        /// <summary>
        /// 查询订单
        /// </summary>
        /// <param name="order_id">订单号（我方）</param>
        /// <param name="queryNum"></param>
        /// 循环查询的次数：当不传值得时候时循环1次；
        /// 当大于0时，循环queryNum次；
        /// 为-1时，无限循环，必须有订单状态才能结束循环
        /// <returns></returns>
        private XmlDocument QueryOrder(string order_id, string pay_nd, int queryNum = 1)
        {
            // Each null or PROCESSING response, or any exception, while queryNum > 0 waits 3 s and
            // calls itself again with queryNum − 1. At zero or below no retry happens: a null
            // response fails, a non-final state fails, and an exception is rethrown to Inquire.
            // Example with queryNum = 2: query, wait, query(1), wait, query(0), then a decision,
            // so three queries at most. The default of 1 means up to two queries.
            try
            {
                var req = new OrderQueryRequest
                {
                    mch_id = mch_id,
                    mch_emp_id = mch_emp_id,
                    out_trade_no = order_id,
                    nonce_str = RandomHelper.GetRandomNumber(32),
                };
                var response = api.OrderQuery(req);
                if (queryNum > 0)
                {
                    if (response == null || response.trade_state == TradeStateEnums.PROCESSING.ToString())
                    {
                        System.Threading.Thread.Sleep(3000);
                        return QueryOrder(order_id, pay_nd, queryNum: queryNum - 1);
                    }
                }

                if (response == null)
                {
                    return PayBLL._Base.XMLResult.Faild("查询接口调用失败，未获取到返回信息", "远程错误");
                }
                // Once the count is used up, an order still PROCESSING also ends here as a
                // failure.
                if (response.code != "SUCCESS" || response.trade_state != TradeStateEnums.SUCCESS.ToString())
                {
                    return PayBLL._Base.XMLResult.Faild($"支付失败,状态码:{response.code},信息:{response.message},交易状态:{response.trade_state}", "远程错误");
                }

                return PayBLL._Base.XMLResult.Success(new PayBLL._Base.XMLResData()
                {
                    MESSAGE = "",
                    order_id = order_id,
                    pay_detail = "",
                    pay_nd = response.transaction_id,
                    money_type = "CNY",
                    money = GetMoney(response.pay_fee),
                    pay_info = GetTradeTypeName(response.trade_type),
                    payment = payment,
                });
            }
            catch (Exception ex)
            {
                // Exceptions use the same counter as PROCESSING responses, so failed calls and
                // pending states share one budget of retries.
                if (queryNum > 0)
                {
                    System.Threading.Thread.Sleep(3000);
                    return QueryOrder(order_id, pay_nd, queryNum: queryNum - 1);
                }
                throw;
            }
        }

        /// <summary>
        /// Uses the same recursive countdown as QueryOrder, keyed by refund_id. Exceptions
        /// remaining at zero go up to InquireRefund, which turns them into failure XML.
        /// </summary>
        private XmlDocument QueryRefund(string refund_id, int queryNum = 1)
        {
            try
            {
                var req = new RefundQueryRequest
                {
                    mch_id = mch_id,
                    mch_emp_id = mch_emp_id,
                    out_refund_no = refund_id,
                    nonce_str = RandomHelper.GetRandomNumber(32),
                };
                var response = api.RefundQuery(req);
                if (queryNum > 0)
                {
                    if (response == null || response.trade_state == TradeStateEnums.PROCESSING.ToString())
                    {
                        System.Threading.Thread.Sleep(3000);
                        return QueryRefund(refund_id, queryNum: queryNum - 1);
                    }
                }

                if (response == null)
                {
                    return PayBLL._Base.XMLResult.Faild("查询退款接口调用失败，未获取到返回信息", "远程错误");
                }
                // Unlike Refund, success here needs both the SUCCESS code and the SUCCESS trade
                // state.
                if (response.code != "SUCCESS" || response.trade_state != TradeStateEnums.SUCCESS.ToString())
                {
                    return PayBLL._Base.XMLResult.Faild($"退款失败,状态码:{response.code},信息:{response.message},交易状态:{response.trade_state}", "远程错误");
                }

                // money takes refund_fee as received instead of passing through GetMoney. payment
                // holds the trade-type name instead of the channel label.
                return PayBLL._Base.XMLResult.Success(new PayBLL._Base.XMLResData()
                {
                    MESSAGE = "",
                    order_id = refund_id,
                    pay_detail = "",
                    pay_nd = response.refund_id,
                    money_type = "CNY",
                    money = response.refund_fee,
                    pay_info = GetTradeTypeName(response.trade_type),
                    payment = GetTradeTypeName(response.trade_type),
                });
            }
            catch (Exception ex)
            {
                if (queryNum > 0)
                {
                    System.Threading.Thread.Sleep(3000);
                    return QueryRefund(refund_id, queryNum: queryNum - 1);
                }
                throw;
            }
        }

        #endregion

        /// <summary>
        /// Builds a key from a fixed prefix and the order number.
        /// </summary>
        private string GetDeviceKey(string order_id)
        {
            return "solvefen_device_" + order_id;
        }

        /// <summary>
        /// Amounts from the gateway must parse as a plain integer. " 100 " gives "100", while
        /// "1.00", an empty string or null throw and end in the caller's catch.
        /// </summary>
        private string GetMoney(string _money)
        {
            int temp = 0;
            if (int.TryParse(_money, out temp))
            {
                return temp.ToString();
            }
            throw new Exception("金额格式错误");
        }

        /// <summary>
        /// Maps gateway trade-type codes to display labels. Null and unknown codes get the default
        /// label, so a new code never causes an exception here.
        /// </summary>
        private string GetTradeTypeName(string tradeType)
        {
            switch (tradeType)
            {
                case "wx":
                    return "微信";
                case "ali":
                    return "支付宝";
                case "mb_bdt":
                    return "云闪付";
                case "mb_bdb":
                    return "手机银行";
                case "cbdc":
                    return "数字人民币";
                default:
                    return "其他支付";
            }

        }


    }
}
