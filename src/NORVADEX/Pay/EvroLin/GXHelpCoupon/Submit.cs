/*
 * Runs a code-scan payment channel. Callers pass amounts in cents, and the platform takes and
 * returns two-decimal yuan strings. The constructor loads the channel configuration and builds the
 * Api client, which Pay, Inquire, Refund and BalanceQuery all use. Each of these checks its input,
 * calls the Api and turns the reply into an XmlDocument through XMLResult. If a pay or refund call
 * returns nothing or fails with a WebException, the real outcome is unknown, so QueryPayment or
 * QueryRefund polls the order detail. Polling waits 3 seconds between tries, up to the configured
 * number of attempts.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PayBLL._Base;
using Common;
using PayBLL.GXHelpCoupon.Model;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using NORVADEX.Pay.EvroLin.WeixinPay;
using WeixinPayApiV3 = NORVADEX.Pay.EvroLin.WeixinPay.WeixinPayApiV3;

namespace NORVADEX.Pay.EvroLin.GXHelpCoupon
{
    /// <summary>
    /// 帮券 - 开放平台亮码支付
    /// </summary>
    public class Submit
    {
        /// <summary>
        /// Set once in the constructor. Supplies the Api endpoint and credentials, and the
        /// channelName used in every log line and success result.
        /// </summary>
        PayBLL._Base.ChannelConfig channelConfig;
        /// <summary>
        /// Built once in the constructor. Every remote call in this class goes through this client.
        /// </summary>
        private Api api { get; set; }

        /// <summary>
        /// filename and rec_organ pick which channel configuration to load. Any failure is logged
        /// and rethrown, so a caller never receives a Submit without an Api.
        /// </summary>
        public Submit(string filename, string rec_organ)
        {
            try
            {
                this.channelConfig = new PayBLL._Base.ChannelConfig(Common.Enums.Enum_ChannelType.GXHCP, filename, rec_organ, null);
                // Checks url, appId and appSecret before the Api is built. If the check fails,
                // control goes to the catch below and api stays unset.
                this.channelConfig.ValidateRequired("url", "appId", "appSecret");
                api = new Api(this.channelConfig.api_url, this.channelConfig.appId, this.channelConfig.appSecret);
            }
            catch (Exception ex)
            {
                EvroLin.WeixinPay.WeixinPayApiV3.Log.Error2(this.channelConfig.channelName, String.Format("初始化异常：{0}，url:{1}，appId:{2}，storeId:{3}，rec_organ:{4}，filename:{5}", ex.Message, this.channelConfig?.api_url, this.channelConfig?.appId, this.channelConfig?.orgsConfig, rec_organ, filename));
                // Rethrowing makes construction fail instead of leaving an unusable instance.
                throw;
            }
        }

        /// <summary>
        /// 亮码支付
        /// </summary>
        public XmlDocument Pay(string order_id, string subject, int money, int discountableMoney, string auth_code,
    string rec_organ, string rec_device, string rec_man, string goods_info)
        {
            // Validates the input, sends one code-pay request and maps the reply. When the reply
            // is missing or a network error occurs, it falls back to polling.
            try
            {
                // money is in cents. Zero or negative amounts are rejected before any remote call.
                if (money <= 0)
                {
                    return XMLResult.Faild("支付金额必须大于0", "参数错误");
                }

                if (string.IsNullOrWhiteSpace(auth_code))
                {
                    return XMLResult.Faild("支付码不能为空", "参数错误");
                }

                // Dividing by the decimal literal avoids integer division. For example, 1234 cents
                // becomes 12.34 and is sent as "12.34".
                decimal amount = money / 100m;
                // The title falls back to a default and is cut to 64 characters. The item list is
                // rebuilt from goods_info and must add up to the same amount.
                CodePayRequest request = new CodePayRequest
                {
                    externalOrderNo = order_id,
                    storeId = rec_organ,
                    payCodeCiphertext = auth_code.Trim(),
                    orderAmount = FormatAmount(amount),
                    title = Truncate(string.IsNullOrWhiteSpace(subject) ? "亮码消费" : subject, 64),
                    remark = "亮码支付订单",
                    items = BuildOrderItems(goods_info, subject, amount)
                };

                BaseResponse<CodePayData> response = api.CodePay(request);
                // A missing reply does not prove the charge failed. The order is polled up to
                // GetQueryNum times instead of being reported as a failure.
                if (response == null)
                {
                    WeixinPayApiV3.Log.Error2(this.channelConfig.channelName, order_id + "======支付响应为空，启动查询");
                    return QueryPayment(order_id, GetQueryNum());
                }

                if (!IsSuccess(response) || response.data == null)
                {
                    return PlatformFailure(response.message);
                }

                // Only PAID counts as success. Any other status, such as CREATED, is returned as a
                // failure straight away, without polling.
                if (!string.Equals(response.data.orderStatus, "PAID", StringComparison.OrdinalIgnoreCase))
                {
                    return PlatformFailure("支付未完成，订单状态：" + response.data.orderStatus);
                }

                // The success result echoes the requested cents. The query path instead converts
                // the amount the platform reports.
                return BuildPaymentSuccess(order_id, response.data.internalOrderSn, money.ToString(CultureInfo.InvariantCulture));
            }
            catch (WebException ex)
            {
                // A network error gets the same polling as a missing reply. If the final poll
                // attempt also throws, that error is returned as an internal failure.
                WeixinPayApiV3.Log.Error2(this.channelConfig.channelName, order_id + "======支付请求网络异常：" + ex.Status.ToString() + "，启动查询");
                try
                {
                    return QueryPayment(order_id, GetQueryNum());
                }
                catch (Exception qex)
                {
                    WeixinPayApiV3.Log.Error2(this.channelConfig.channelName, order_id + "======支付查询异常：" + qex.Message);
                    return XMLResult.Faild(qex.Message + qex.InnerException?.Message, "支付方法内部错误");
                }
            }
            catch (Exception ex)
            {
                // Other exceptions are reported directly, with no status polling.
                WeixinPayApiV3.Log.Error2(this.channelConfig.channelName, order_id + "======支付异常：" + ex.Message);
                return XMLResult.Faild(ex.Message + ex.InnerException?.Message, "支付方法内部错误");
            }
        }

        /// <summary>
        /// 支付查询
        /// </summary>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ, string cpnID, string area)
        {
            try
            {
                // queryNum defaults to 1 here, so this is a single lookup with no waiting or
                // retry.
                return QueryPayment(order_id);
            }
            catch (Exception ex)
            {
                return XMLResult.Faild(ex.Message, "查询方法内部错误");
            }
        }

        /// <summary>
        /// 退款（只支持全部退款）
        /// </summary>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type,
            string rec_organ, string rec_device, string rec_man, string reason)
        {
            try
            {
                // Both values are in cents. Any partial amount is refused before the platform is
                // called.
                if (refund_fee != money)
                {
                    return XMLResult.Faild("开放平台仅支持全额退款，不支持部分退款", "参数错误");
                }

                // A blank reason gets a default. Other reasons are cut to 256 characters.
                reason = string.IsNullOrWhiteSpace(reason) ? "用户退款" : Truncate(reason, 256);

                // The cancel request identifies the order only by order_id. refund_id is used only
                // as the order_id of the success result.
                CancelOrderRequest request = new CancelOrderRequest
                {
                    externalOrderNo = order_id,
                    cancelReason = reason
                };

                BaseResponse<CancelOrderData> response = api.CancelOrder(request);
                if (response == null)
                {
                    WeixinPayApiV3.Log.Error2(this.channelConfig.channelName, order_id + "======退款响应为空，启动查询");
                    // The status check looks up order_id as the external order number under the
                    // refund query type, since that is what the cancel request sent.
                    return QueryRefund(refund_id, order_id, refund_fee, GetQueryNum());
                }

                // Maps the cancel reply. REFUNDING is not polled and is reported as a failure.
                return BuildCancelResult(response, refund_id, refund_fee);
            }
            catch (WebException ex)
            {
                // A network error on the cancel call leads to polling the order detail with the
                // refund query type.
                WeixinPayApiV3.Log.Error2(this.channelConfig.channelName, order_id + "======退款请求网络异常：" + ex.Status.ToString() + "，启动查询");
                try
                {
                    return QueryRefund(refund_id, order_id, refund_fee, GetQueryNum());
                }
                catch (Exception qex)
                {
                    WeixinPayApiV3.Log.Error2(this.channelConfig.channelName, order_id + "======退款查询异常：" + qex.Message);
                    return XMLResult.Faild(qex.Message, "退款方法内部错误");
                }
            }
            catch (Exception ex)
            {
                WeixinPayApiV3.Log.Error2(this.channelConfig.channelName, order_id + "======退款异常：" + ex.Message);
                return XMLResult.Faild(ex.Message, "退款方法内部错误");
            }
        }

        /// <summary>
        /// 余额查询（按手机号或支付码）
        /// </summary>
        public XmlDocument BalanceQuery(string order_id, string rec_organ, string CardId, string OldPwd)
        {
            try
            {
                // CardId can hold either a mobile number or a pay code.
                if (string.IsNullOrWhiteSpace(CardId))
                {
                    return XMLResult.Faild("手机号或支付码不能为空", "参数错误");
                }

                string input = CardId.Trim();
                // An 11-digit string starting with 1 is taken as a mobile number. Anything else is
                // sent as a pay code.
                bool isMobile = Regex.IsMatch(input, @"^1\d{10}$");

                CardBalanceQueryRequest request = new CardBalanceQueryRequest();
                // Only one of the two fields is filled. The other stays null.
                request.mobile = NullIfWhiteSpace(isMobile ? input : null);
                request.payCodeCiphertext = NullIfWhiteSpace(isMobile ? null : input);

                BaseResponse<CardBalanceData> response = api.QueryCardBalance(request);
                if (response == null)
                {
                    WeixinPayApiV3.Log.Error2(this.channelConfig.channelName, order_id + "======余额查询响应为空，启动查询");
                    return XMLResult.Faild("未能获取到余额信息", "远程错误");
                }

                if (!IsSuccess(response) || response.data == null)
                {
                    return PlatformFailure(response.message);
                }

                // availableAmount is passed through exactly as the platform returns it, with no
                // unit conversion. pay_nd falls back to the trimmed input when no mobile number
                // comes back.
                return XMLResult.Success(new XMLResData()
                {
                    order_id = order_id,
                    pay_nd = response.data.mobile ?? input,
                    money = response.data.availableAmount,
                    pay_info = this.channelConfig.channelName,
                    payment = this.channelConfig.channelName,
                }, "");
            }
            catch (Exception ex)
            {
                return XMLResult.Faild(ex.Message + ex.InnerException?.Message, "余额查询内部错误");
            }
        }

        /// <summary>
        /// queryNum counts the attempts left, including this one. With 3, a CREATED reply sleeps 3
        /// seconds and retries with 2, then with 1. At 1 the reply is interpreted as it stands. The
        /// default from GetQueryNum is 45, which can block the calling thread for about 132
        /// seconds.
        /// </summary>
        private XmlDocument QueryPayment(string orderId, int queryNum = 1)
        {
            try
            {
                var response = api.QueryOrderDetail(new OrderQueryDetailRequest { externalOrderNo = orderId }, OrderQueryType.Normal);

                // Failed or empty replies also trigger another attempt, as long as attempts
                // remain.
                if (queryNum > 1 && NeedContinuePaymentQuery(response))
                {
                    System.Threading.Thread.Sleep(3000);
                    return QueryPayment(orderId, queryNum - 1);
                }

                if (!IsSuccess(response) || response.data == null)
                {
                    return PlatformFailure(response?.message);
                }

                if (!string.Equals(response.data.orderStatus, "PAID", StringComparison.OrdinalIgnoreCase))
                {
                    return PlatformFailure("支付未完成，订单状态：" + response.data.orderStatus);
                }

                // The platform amount is in yuan and is converted back to cents for the result.
                return BuildPaymentSuccess(orderId, response.data.internalOrderSn, YuanToCentString(response.data.orderAmount));
            }
            catch
            {
                // Exceptions, including a bad amount format from YuanToCentString, are retried
                // while attempts remain. The last one is rethrown to the caller.
                if (queryNum <= 1)
                {
                    throw;
                }
                System.Threading.Thread.Sleep(3000);
                return QueryPayment(orderId, queryNum - 1);
            }
        }

        /// <summary>
        /// Mirrors QueryPayment with the refund query type. REFUNDING and PROCESSING keep it
        /// polling until one attempt is left.
        /// </summary>
        private XmlDocument QueryRefund(string refundId, string orderId, int refundFee, int queryNum = 1)
        {
            try
            {
                // Looks up the original order id, which is the one the cancel request sent.
                var response = api.QueryOrderDetail(new OrderQueryDetailRequest { externalOrderNo = orderId }, OrderQueryType.Refund);

                if (queryNum > 1 && NeedContinueRefundQuery(response))
                {
                    System.Threading.Thread.Sleep(3000);
                    return QueryRefund(refundId, orderId, refundFee, queryNum - 1);
                }

                if (!IsSuccess(response) || response.data == null)
                {
                    return PlatformFailure(response?.message);
                }

                // If still REFUNDING on the last attempt, it reports in-progress as a failure
                // rather than success.
                if (string.Equals(response.data.orderStatus, "REFUNDING", StringComparison.OrdinalIgnoreCase))
                {
                    return PlatformFailure("退款处理中");
                }

                if (!string.Equals(response.data.orderStatus, "REFUNDED", StringComparison.OrdinalIgnoreCase))
                {
                    return PlatformFailure("退款未完成，订单状态：" + response.data.orderStatus);
                }

                return BuildRefundSuccess(refundId, response.data.internalOrderSn, refundFee);
            }
            catch
            {
                if (queryNum <= 1)
                {
                    throw;
                }
                System.Threading.Thread.Sleep(3000);
                return QueryRefund(refundId, orderId, refundFee, queryNum - 1);
            }
        }

        /// <summary>
        /// Both CANCELLED and REFUNDED count as success. REFUNDING means accepted but not finished,
        /// so it is returned as a failure.
        /// </summary>
        private XmlDocument BuildCancelResult(BaseResponse<CancelOrderData> response, string operationId, int refundFee)
        {
            if (!IsSuccess(response) || response.data == null)
            {
                return PlatformFailure(response.message);
            }

            if (string.Equals(response.data.orderStatus, "REFUNDING", StringComparison.OrdinalIgnoreCase))
            {
                return PlatformFailure("退款已受理，当前状态：REFUNDING");
            }

            if (!string.Equals(response.data.orderStatus, "CANCELLED", StringComparison.OrdinalIgnoreCase)
                && !string.Equals(response.data.orderStatus, "REFUNDED", StringComparison.OrdinalIgnoreCase))
            {
                return PlatformFailure("退款未完成，退款状态：" + response.data.orderStatus);
            }

            return BuildRefundSuccess(operationId, response.data.internalOrderSn, refundFee);
        }

        /// <summary>
        /// moneyInCents is already a cent string when it arrives here. No conversion happens in
        /// this method.
        /// </summary>
        private XmlDocument BuildPaymentSuccess(string orderId, string internalOrderSn, string moneyInCents)
        {
            return XMLResult.Success(new XMLResData()
            {
                order_id = orderId,
                pay_nd = internalOrderSn,
                money = moneyInCents,
                pay_info = this.channelConfig.channelName,
                payment = this.channelConfig.channelName,
            }, "");
        }

        /// <summary>
        /// order_id carries the refund operation id, not the original order id. pay_info is
        /// suffixed to mark a refund.
        /// </summary>
        private XmlDocument BuildRefundSuccess(string operationId, string internalOrderSn, int refundFee)
        {
            return XMLResult.Success(new XMLResData()
            {
                order_id = operationId,
                pay_nd = internalOrderSn,
                money = refundFee.ToString(CultureInfo.InvariantCulture),
                pay_info = this.channelConfig.channelName + "退款",
                payment = this.channelConfig.channelName,
            }, "");
        }

        /// <summary>
        /// All three conditions must hold. A null response gives false rather than throwing.
        /// </summary>
        private static bool IsSuccess<T>(BaseResponse<T> response)
        {
            return response != null && response.success && response.code == 0;
        }

        /// <summary>
        /// Reads the attempt count from LMPollingTimes. A missing, non-numeric, zero or negative
        /// setting falls back to 45.
        /// </summary>
        private static int GetQueryNum()
        {
            int queryNum;
            return int.TryParse(ConfigurationManager.AppSettings["LMPollingTimes"], out queryNum) && queryNum > 0 ? queryNum : 45;
        }

        /// <summary>
        /// Errors and empty data count as "keep polling" because the outcome is still unknown.
        /// CREATED and PROCESSING are the only pending statuses.
        /// </summary>
        private static bool NeedContinuePaymentQuery(BaseResponse<OrderDetailData> response)
        {
            if (!IsSuccess(response) || response.data == null)
            {
                return true;
            }

            string status = response.data.orderStatus;
            return string.Equals(status, "CREATED", StringComparison.OrdinalIgnoreCase)
                || string.Equals(status, "PROCESSING", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Same rule as payment polling, but REFUNDING and PROCESSING are the pending statuses.
        /// </summary>
        private static bool NeedContinueRefundQuery(BaseResponse<OrderDetailData> response)
        {
            if (!IsSuccess(response) || response.data == null)
            {
                return true;
            }

            string status = response.data.orderStatus;
            return string.Equals(status, "REFUNDING", StringComparison.OrdinalIgnoreCase)
                || string.Equals(status, "PROCESSING", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Prefixes the platform message. A null message leaves just the prefix.
        /// </summary>
        private static XmlDocument PlatformFailure(string message)
        {
            return XMLResult.Faild("平台错误：" + message, "远程错误");
        }

        private static string GetRemoteError<T>(BaseResponse<T> response, string defaultMessage)
        {
            if (response == null)
            {
                return defaultMessage + "：接口未返回数据";
            }
            return string.Format("{0}:{1}", defaultMessage, response.message);
        }

        private static Dictionary<string, object> BuildThirdPartyExt(string recOrgan, string recDevice, string recMan)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();

            if (!string.IsNullOrWhiteSpace(recOrgan))
            {
                result["recOrgan"] = recOrgan;
            }

            if (!string.IsNullOrWhiteSpace(recDevice))
            {
                result["deviceNo"] = recDevice;
            }

            if (!string.IsNullOrWhiteSpace(recMan))
            {
                result["cashierNo"] = recMan;
            }

            return result.Count == 0 ? null : result;
        }

        /// <summary>
        /// Parses goods_info as a JSON list of 1 to 100 goods and converts each into an order line.
        /// Any invalid item, malformed JSON or total mismatch falls back to one summary line for
        /// the whole amount.
        /// </summary>
        private static List<OrderItem> BuildOrderItems(string goodsInfo, string subject, decimal orderAmount)
        {
            string fallbackName = Truncate(string.IsNullOrWhiteSpace(subject) ? "亮码消费" : subject, 64);

            try
            {
                if (!string.IsNullOrWhiteSpace(goodsInfo))
                {
                    List<PostGoods> goods = JsonConvert.DeserializeObject<List<PostGoods>>(goodsInfo);
                    if (goods != null && goods.Count > 0 && goods.Count <= 100)
                    {
                        List<OrderItem> items = new List<OrderItem>();
                        decimal itemTotal = 0m;

                        foreach (PostGoods item in goods)
                        {
                            // Quantity must be a positive whole number, so 2.5 is rejected. Price
                            // may be zero but not negative.
                            if (item == null
                                || item.quantity <= 0
                                || item.price < 0
                                || item.quantity != decimal.Truncate(item.quantity))
                            {
                                return BuildSummaryItem(fallbackName, orderAmount);
                            }

                            int quantity = decimal.ToInt32(item.quantity);
                            // Unit price and line total are each rounded to cents, away from zero.
                            // For example, price 3.333 with quantity 3 gives unit 3.33 and total
                            // 9.99.
                            decimal unitPrice = decimal.Round(item.price, 2, MidpointRounding.AwayFromZero);
                            decimal totalPrice = decimal.Round(unitPrice * quantity, 2, MidpointRounding.AwayFromZero);
                            itemTotal += totalPrice;

                            items.Add(new OrderItem
                            {
                                productName = Truncate(string.IsNullOrWhiteSpace(item.goods_name) ? fallbackName : item.goods_name, 64),
                                quantity = quantity,
                                unitPrice = FormatAmount(unitPrice),
                                totalPrice = FormatAmount(totalPrice)
                            });
                        }

                        // The rounded item sum must equal the order amount exactly. In the
                        // example, a 10.00 order does not match 9.99, so the summary line is used.
                        if (decimal.Round(itemTotal, 2, MidpointRounding.AwayFromZero) == orderAmount)
                        {
                            return items;
                        }
                    }
                }
            }
            catch (JsonException)
            {
            }

            return BuildSummaryItem(fallbackName, orderAmount);
        }

        /// <summary>
        /// One line with quantity 1, where the unit and total price both equal the order amount.
        /// </summary>
        private static List<OrderItem> BuildSummaryItem(string productName, decimal orderAmount)
        {
            string amount = FormatAmount(orderAmount);
            return new List<OrderItem>
            {
                new OrderItem
                {
                    productName = productName,
                    quantity = 1,
                    unitPrice = amount,
                    totalPrice = amount
                }
            };
        }

        private static string GetElementValue(XElement element, string name)
        {
            XElement child = element.Element(name);
            return child == null ? null : child.Value.Trim();
        }

        /// <summary>
        /// Returns the trimmed value, or null for null, empty or whitespace input.
        /// </summary>
        private static string NullIfWhiteSpace(string value)
        {
            return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        }

        /// <summary>
        /// Null and empty values come back unchanged. Length counts UTF-16 characters, so a
        /// surrogate pair can be split at the cut.
        /// </summary>
        private static string Truncate(string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value) || value.Length <= maxLength)
            {
                return value;
            }
            return value.Substring(0, maxLength);
        }

        /// <summary>
        /// Always two decimals with a dot: 12.5 gives "12.50" and 3 gives "3.00".
        /// </summary>
        private static string FormatAmount(decimal value)
        {
            return value.ToString("0.00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 开放平台 orderAmount 单位固定为元，本系统对外金额单位固定为分。
        /// </summary>
        private static string YuanToCentString(string amount)
        {
            decimal yuanAmount;
            // NumberStyles.Number accepts a sign and thousands separators. Text that still fails
            // to parse throws.
            if (!decimal.TryParse(amount, NumberStyles.Number, CultureInfo.InvariantCulture, out yuanAmount))
            {
                throw new Exception("接口返回金额格式错误：" + amount);
            }

            // Rounds half away from zero: "12.345" becomes 1234.5 and then "1235", while "12.34"
            // becomes "1234".
            decimal centAmount = decimal.Round(yuanAmount * 100m, 0, MidpointRounding.AwayFromZero);
            return centAmount.ToString("0", CultureInfo.InvariantCulture);
        }
    }
}
