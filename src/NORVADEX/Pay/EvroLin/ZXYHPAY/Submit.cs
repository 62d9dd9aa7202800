/*
 * Runs scanned-code payments, queries and refunds against a gateway through Api and returns
 * XMLResult documents. The constructor reads merchant, terminal, URL and certificate settings from
 * the file that Utils.FileEncrypt.DecryptFile returns. It may replace the merchant and terminal
 * with a per-store entry from CodeRelation, and it throws when merchantNo or baseUrl is blank. Pay
 * calls TradeMicro and, when the gateway reports the outcome as pending, hands over to Inquire in
 * polling mode. Inquire then queries every 3 seconds until it reaches a final state or runs out of
 * LMPollingTimes attempts. Refund calls TradeRefund, then InquireRefund, which queries again while
 * the refund is PROCESSING using an instance counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using NORVADEX.Pay.EvroLin.ZXYHPAY.Model;
using NORVADEX.Pay.EvroLin.Ysepay.Model;

namespace NORVADEX.Pay.EvroLin.ZXYHPAY
{
    public class Submit
    {
        /// <summary>
        /// All eight settings are passed to Api; only _merchantNo and _baseUrl are checked for
        /// blank values.
        /// </summary>
        private string _merchantNo, _baseUrl, _privateKeyPath, _publicCertPath, _citicPublicCert, _citicCertNo, _coSignCertNo, _coEncryptCertNo;
        /// <summary>
        /// Naming style for GetPayType; defaults to "1" when the element is missing or empty.
        /// </summary>
        private string isacronym ;
        /// <summary>
        /// Created only when the config document is non-null; otherwise _merchantNo is also null
        /// and the constructor throws before any call can use it.
        /// </summary>
        private Api _api;
        private string _terminal_id;
        /// <summary>
        /// Remaining PROCESSING re-queries for InquireRefund. It starts at 6 per instance and is
        /// never reset, so retries spent by one refund query are not available to a later one on
        /// the same object.
        /// </summary>
        int refundStatuscount=6;
        public Submit(string filename, string rec_organ)
        {
            try
            {
                #region 读取加密秘钥文件
                // The local MAC address is passed as the second argument. A null result skips
                // every setting, so the blank check below throws.
                var doc = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
                if (doc != null)
                {
                    _merchantNo = doc.Element("merchantNo")?.Value?.Trim();
                    _terminal_id = doc.Element("terminal_id")?.Value?.Trim();
                    _baseUrl = doc.Element("baseUrl")?.Value?.Trim();
                    _privateKeyPath = doc.Element("privateKeyPath")?.Value?.Trim();
                    _publicCertPath = doc.Element("publicCertPath")?.Value?.Trim();
                    _citicPublicCert = doc.Element("citicPublicCert")?.Value?.Trim();
                    _citicCertNo = doc.Element("citicCertNo")?.Value?.Trim();
                    _coSignCertNo = doc.Element("coSignCertNo")?.Value?.Trim();
                    _coEncryptCertNo = doc.Element("coEncryptCertNo")?.Value?.Trim();
                    // A whitespace-only value passes the IsNullOrEmpty test and then trims to
                    // empty, which GetPayType treats like "0".
                    isacronym = doc.Element("isacronym") == null || string.IsNullOrEmpty(doc.Element("isacronym").Value)?"1": doc.Element("isacronym").Value.Trim();
                    var codeRelations = doc.Element("CodeRelation") == null ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<List<ZXYHPAYCodeRelation>>(doc.Element("CodeRelation").Value.Trim());
                    // When CodeRelation lists any entries, rec_organ must match some entry's Code,
                    // and that entry's Terminal_id and MerchantNo replace the file-level values;
                    // no match throws. A missing or empty list keeps the file-level values.
                    if (codeRelations != null && codeRelations.Count >= 1)
                    {
                        var coderel = codeRelations?.FirstOrDefault(x => x.Code == rec_organ);
                        if (coderel != null)
                        {
                            _terminal_id = coderel.Terminal_id;
                            _merchantNo = coderel.MerchantNo;
                        }
                        else
                        {
                            throw new Exception("[样例商户],中信银行初始化异常：当前," + rec_organ + ",没有配置支付信息,请联系支付配置人员");
                        }
                    }
                    _api = new Api(_merchantNo, _baseUrl, _privateKeyPath, _publicCertPath, _citicPublicCert, _citicCertNo, _coSignCertNo, _coEncryptCertNo);
                }
                #endregion
                if (string.IsNullOrWhiteSpace(_merchantNo) || string.IsNullOrWhiteSpace(_baseUrl))
                    throw new Exception("ZXYHPAY初始化异常：请检查配置文件！");
            }
            catch (Exception ex)
            {
                // Rethrows as a plain Exception carrying only the message, so callers keep the
                // text but lose the original type and inner exception.
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// 刷卡支付
        /// </summary>
        /// <param name="order_id">平台订单号</param>
        /// <param name="subject">商品名称</param>
        /// <param name="money">金额/分</param>
        /// <param name="auth_code">客户端授权码</param>
        /// <param name="rec_organ">门店</param>
        /// <param name="rec_device">操作终端号</param>
        /// <param name="rec_man">操作人</param>
        public XmlDocument Pay(string order_id, string subject, int money, int discountableMoney,
            string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info)
        {
            try
            {
                // TotalFee takes money unchanged, in fen as the parameter doc states;
                // DeviceLocation is a fixed value.
                var request = new PaymentRequest()
                {
                    OutTradeNo = order_id,
                    Body = subject,
                    TotalFee = money,
                    MchCreateIp = Common.IPHelper.getIPAddr(null),
                    AuthCode = auth_code,
                    DeviceInfo = rec_device,
                    DeviceLocation = "+30.123456/+104.124567",//位置服务暂不启用
                    terminal_id=_terminal_id
                };

                var response = _api.TradeMicro(request);

                // Success needs both Status and ResultCode to be "0". The money reported is the
                // TotalFee from the gateway reply, not the amount requested.
                if (response.Status == "0" && response.ResultCode=="0")
                {
                    //订单已支付
                    return PayBLL._Base.XMLResult.Success(new PayBLL._Base.XMLResData()
                    {
                        MESSAGE = "",
                        order_id = order_id,//平台的流水号
                        pay_nd = response.TransactionId,
                        money_type = "CNY",
                        money = response.TotalFee.ToString(),
                        pay_info = "中信银行支付",
                        payment = GetPayType(response.TradeType)
                    }, "");
                }
                // A pending payment is resolved by polling, so Pay can block for up to
                // LMPollingTimes times 3 seconds. pay_nd is passed empty, so only order_id
                // identifies the order.
                if(response.NeedQuery == "Y" || response.ErrCode== "USERPAYING")// 等待调用查询接口
                {
                    return Inquire(order_id, "", "", rec_organ,true);
                }
                // Falls back from Message to ErrMsg to a fixed text when both are null.
                return PayBLL._Base.XMLResult.Faild(response.Message??response.ErrMsg??"支付失败", "支付失败");
            }
            catch (Exception ex)
            {
                return PayBLL._Base.XMLResult.Faild(ex.Message, "支付方法内部错误");
            }
        }
        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="order_id">平台订单号</param>
        /// <param name="pay_nd">支付平台订单号</param>
        /// <param name="rec_organ">门店</param>
        /// <param name="islun">是否轮训查</param>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ, bool islun = false)
        {
            try
            {
                var response = new QueryResponse();
                // Pay's polling call leaves TransactionId empty, so such queries rely on
                // OutTradeNo alone.
                var request = new QueryRequest()
                {
                    OutTradeNo = order_id,
                    TransactionId = pay_nd
                };
                if (islun)
                {
                    //轮询调用中信银行查询输入
                    int loopTimes = 3;

                    string LMPollingTimeConfig = System.Configuration.ConfigurationManager.AppSettings["LMPollingTimes"];
                    // The initial 3 is always overwritten, by LMPollingTimes or by 45 when it is
                    // unset. 45 attempts with 3-second sleeps wait up to about 135 seconds plus
                    // call time. A non-numeric setting throws into the outer catch, and 0 or less
                    // skips the loop and reports too many queries straight away.
                    loopTimes = Convert.ToInt32(string.IsNullOrEmpty(LMPollingTimeConfig) ? "45" : LMPollingTimeConfig);
                    while (loopTimes > 0)
                    {
                        response = _api.TradeQuery(request);
                        if (response.Status == "0")
                        {
                            // An empty ResultCode counts as a successful query. TradeState then
                            // decides: SUCCESS returns, REFUND, REVERSE or CLOSE end polling as
                            // final, and any other state, NOTPAY and USERPAYING included, costs
                            // one attempt plus a sleep.
                            if (response.ResultCode == "0" || string.IsNullOrEmpty(response.ResultCode))
                            {
                                if (response.TradeState == "SUCCESS")
                                {
                                    //订单已支付
                                    return PayBLL._Base.XMLResult.Success(new PayBLL._Base.XMLResData()
                                    {
                                        MESSAGE = "",
                                        order_id = order_id,//平台的流水号
                                        pay_nd = response.TransactionId,
                                        money_type = "CNY",
                                        money = response.TotalFee.ToString(),
                                        pay_info = "中信银行支付",
                                        payment = GetPayType(response.TradeType)
                                    }, "");
                                }
                                else if (response.TradeState == "REFUND" || response.TradeState == "REVERSE" || response.TradeState == "CLOSE")
                                {
                                    return PayBLL._Base.XMLResult.Faild("订单已为终态：" + response.TradeState, "查询终止");
                                }
                                else if (response.TradeState == "NOTPAY" || response.TradeState == "USERPAYING")
                                {
                                    loopTimes--;
                                    System.Threading.Thread.Sleep(3 * 1000);
                                    continue;
                                }
                                else
                                {
                                    loopTimes--;
                                    System.Threading.Thread.Sleep(3 * 1000);
                                    continue;
                                }
                            }
                        }
                        // Reached only when the block above did not return or continue, that is
                        // when Status is not "0" or ResultCode is neither "0" nor empty. A
                        // business error with an ErrCode goes through ShouldRetryOnErrCode;
                        // ResultCode "1" without an ErrCode falls to the check below and fails.
                        if(response.Status == "0" && response.ResultCode == "1")
                        {
                            if (!string.IsNullOrEmpty(response.ErrCode))
                            {
                                if (ShouldRetryOnErrCode(response.ErrCode))
                                {
                                    loopTimes--;
                                    System.Threading.Thread.Sleep(3 * 1000);
                                    continue;
                                }
                                else
                                {
                                    return PayBLL._Base.XMLResult.Faild((response.ErrMsg ?? response.Message ?? ("查询失败[" + response.ErrCode + "]")), "查询失败");
                                }
                            }
                            
                        }
                        // Status "Y" costs an attempt and retries; any other status, including "0"
                        // with an unhandled ResultCode, returns a failure at once.
                        if (response.Status == "Y")// 调用接口超时
                        {
                            loopTimes--;
                            System.Threading.Thread.Sleep(3 * 1000);
                        }
                        else
                        {
                            return PayBLL._Base.XMLResult.Faild((response.Message ?? response.ErrMsg ?? "查询失败"), "查询失败");
                        }
                    }
                    // Reached only when every attempt ended in a retry.
                    return PayBLL._Base.XMLResult.Faild("超过查询次数", "查询超时");
                }else
                {
                    response = _api.TradeQuery(request);
                    // A single query checks only Status and TradeState, not ResultCode; NOTPAY or
                    // USERPAYING fall through to the generic failure.
                    if (response.Status == "0" && response.TradeState == "SUCCESS")
                    {
                        //订单已支付
                        return PayBLL._Base.XMLResult.Success(new PayBLL._Base.XMLResData()
                        {
                            MESSAGE = "",
                            order_id = order_id,//平台的流水号
                            pay_nd = response.TransactionId,
                            money_type = "CNY",
                            money = response.TotalFee.ToString(),
                            pay_info = "中信银行支付",
                            payment = GetPayType(response.TradeType)
                        }, "");
                    }
                    else if (response.Status == "0")
                    {
                        if (response.TradeState == "REFUND" || response.TradeState == "REVERSE" || response.TradeState == "CLOSE")
                        {
                            return PayBLL._Base.XMLResult.Faild("订单已为终态：" + response.TradeState, "查询终止");
                        }
                    }
                    return PayBLL._Base.XMLResult.Faild((response.Message ?? response.ErrMsg ?? "查询失败"), "查询失败");
                }
            }
            catch (Exception ex)
            {
                return PayBLL._Base.XMLResult.Faild(ex.Message, "查询方法内部错误");
            }
        }
        /// <summary>
        /// 这些通常是 “系统繁忙 / 查询时间未到 / 速率受限” 的临时错误 → 需要自动重试
        ///而 “订单不存在 / 参数错误 / 签名错误” 等是 “业务错误” → 无需重试，直接返回失败
        /// 判断 ErrCode 是否为需要重试的临时错误
        /// </summary>
        /// <param name="errCode">中信返回的 ErrCode</param>
        /// <returns>true=需要重试；false=不重试</returns>
        private bool ShouldRetryOnErrCode(string errCode)
        {
            // Empty codes never retry; Inquire calls this only with a non-empty ErrCode.
            if (string.IsNullOrEmpty(errCode)) return false;

            // 注意：中信 ErrCode 有大小写（如 Please query later 首字母大写），
            // 且 ACQ.SYSTEM_ERROR 等是银联错误，需兼容
            string upperErrCode = errCode.Trim().ToUpper();

            // Exact matches after trimming and upper-casing: " systemError " becomes SYSTEMERROR
            // and retries. The two-digit codes must match exactly, so "1" does not count as "01".
            switch (upperErrCode)
            {
                // ========== 必须重试的“临时错误”==========
                case "PLEASE QUERY LATER":        // 查询时间未到，需延迟重试
                case "INTERNAL ERROR 02":         // 内部错误-重试
                case "INTERNAL ERROR 03":         // 内部错误-重试
                case "INTERNAL ERROR":
                case "UNKNOW ERROR":              // 未知错误
                case "SYSTEMERROR":               // 中信通用系统错误
                case "ACQ.SYSTEM_ERROR":          // 银联系统错误
                case "01":case "04":case "06":case "35":case "37":            // 银联非自造成处理码错误（统一重试）
                    return true;

                // ========== 兼容大小写相关错误==========
                default:
                    // 兼容下游返回“internal error 02”（首字母大写不一致的情况）
                    if (upperErrCode.Contains("INTERNAL ERROR 02")
                        || upperErrCode.Contains("INTERNAL ERROR 03")
                        || upperErrCode.Contains("PLEASE QUERY LATER")
                        || upperErrCode.Contains("UNKNOW ERROR"))
                    {
                        // Substring matches catch longer texts: "Internal Error 02: busy"
                        // upper-cases to contain INTERNAL ERROR 02 and retries. SYSTEMERROR and a
                        // bare INTERNAL ERROR have no substring rule.
                        return true;
                    }

                    // ========== 无需重试的“业务错误”==========
                    // 其他错误直接返回false
                    return false;
            }
        }

        /// <summary>
        /// 退款
        /// </summary>
        /// <param name="refund_id">平台退款号</param>
        /// <param name="order_id">平台订单号</param>
        /// <param name="pay_nd">支付平台订单号</param>
        /// <param name="money">原订单金额</param>
        /// <param name="refund_fee">申请退款金额</param>
        /// <param name="rec_organ">门店</param>
        /// <param name="reason">退款原因</param>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd,
           int money, int refund_fee,
           string auth_type, string rec_organ, string rec_device, string rec_man,string reason)
        {
            try
            {
                // money is the original order total and refund_fee the amount requested now; both
                // go to the gateway unchanged.
                var request = new RefundRequest()
                {
                    OutTradeNo=order_id,
                    TransactionId=pay_nd,
                    OutRefundNo=refund_id,
                    TotalFee=money,
                    RefundFee=refund_fee,
                    OpUserId=rec_man
                };

                var response = _api.TradeRefund(request);
                // An accepted refund is not treated as finished; InquireRefund decides success and
                // reports refund_fee as the money.
                if (response.Status == "0")
                {
                    //退款已受理
                    if (string.IsNullOrEmpty(response.ResultCode) || response.ResultCode == "0")
                    {
                        return InquireRefund(refund_id, order_id, pay_nd , refund_fee);
                    }                                                                
                }
                return PayBLL._Base.XMLResult.Faild(response.Message??response.ErrMsg??"退款失败", "退款失败");
            }
            catch (Exception ex)
            {
                return PayBLL._Base.XMLResult.Faild(ex.Message, "退款方法内部错误");
            }
        }
        /// <summary>
        /// 退款查询
        /// </summary>
        /// <param name="refund_id">平台退款号</param>
        /// <param name="order_id">平台订单号</param>
        /// <param name="pay_nd">支付平台订单号</param>
        /// <param name="refund_fee">退款金额</param>
        public XmlDocument InquireRefund(string refund_id, string order_id, string pay_nd, int refund_fee)
        {
            try
            {
                var request = new RefundQueryRequest()
                {
                    OutTradeNo=order_id,
                    TransactionId=pay_nd,
                    OutRefundNo=refund_id
                };
                var response = _api.TradeRefundQuery(request);
                // Only the first entry of the Refund list is checked.
                if (response.Status=="0" && response.Refund.FirstOrDefault().refundStatus == "SUCCESS")
                {
                    // money echoes the refund_fee argument and pay_nd the caller's pay_nd, not
                    // values taken from the query reply.
                    return PayBLL._Base.XMLResult.Success(new PayBLL._Base.XMLResData()
                    {
                        MESSAGE = "",
                        order_id = order_id,//平台的流水号
                        pay_nd = pay_nd,
                        money_type = "CNY",
                        money = (refund_fee).ToString(),
                        pay_info = "中信银行退款查询",
                        payment = GetPayType(response.TradeType)
                    }, "");
                }
                else if (response.Status == "0" && response.Refund.FirstOrDefault().refundStatus == "PROCESSING" && refundStatuscount>0)
                {
                    // Each PROCESSING reply spends one unit of the instance counter and waits 3
                    // seconds before querying again by recursion. A fresh instance allows 6 such
                    // queries, about 18 seconds of waiting, after which PROCESSING goes to the
                    // failure branch.
                    refundStatuscount--;
                    System.Threading.Thread.Sleep(3 * 1000);
                    return InquireRefund(refund_id, order_id, pay_nd,refund_fee);
                }
                else
                {
                    return PayBLL._Base.XMLResult.Faild((response.Message ?? response.ErrMsg ?? "退款查询失败"), "退款查询失败");
                }
            }
            catch (Exception ex)
            {
                return PayBLL._Base.XMLResult.Faild(ex.Message, "退款查询方法内部错误");
            }
        }
        /// <summary>
        /// 获取平台支付名称
        /// </summary>
        /// <param name="payType">交易类型</param>
        private string GetPayType(string payType)
        {
            string str_payType = "";
            // Both unionpay trade types share one label, and unknown types get a generic label.
            switch (payType)
            {
                case "pay.weixin.micropay":
                    str_payType = "微信";
                    break;
                case "pay.alipay.micropay":
                    str_payType = "支付宝";
                    break;
                case "pay.unionpay.native":
                case "pay.unionpay.micropay":
                    str_payType = "银联";
                    break;
                default:
                    str_payType = "其他";
                    break;
            }

            // isacronym "0" or empty puts the bank name before the label, "1" returns the bare
            // label and "2" one fixed name. Any other value is itself returned as the payment
            // name, so isacronym "abc" yields "abc" for every trade type.
            if (isacronym == "0" || string.IsNullOrEmpty(isacronym))
            {
                return "中信" + str_payType;
            }
            else if (isacronym == "1")
            {
                return str_payType;
            }
            else if (isacronym == "2")
            {
                return "中信支付";
            }
            return isacronym;
        }
        /// <summary>
        /// 撤销交易：对已提交的交易作取消处理。（暂未开通）
        /// </summary>
        public XmlDocument Cancel(string out_trade_no, string pay_nd)
        {
            try
            {
                // Always returns a failure built from this exception; no gateway call is made.
                throw new Exception("还未开通");
            }
            catch (Exception ex)
            {
                return PayBLL._Base.XMLResult.Faild(ex.Message, "撤销内部错误");
            }
        }
    }
}
