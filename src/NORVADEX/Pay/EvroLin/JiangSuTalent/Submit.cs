/*
 * Adapts a payment terminal's pay, inquire, refund and balance operations to a remote order-sync
 * API, reporting every outcome as an XmlDocument through XMLResult. The constructor loads the
 * channel configuration and builds the Api client, which every public method then uses. A sync or
 * refund reply that is missing, or a network failure, leaves the outcome unknown. In that case Pay
 * and Refund poll the matching query endpoint, up to a configured number of times three seconds
 * apart. Scanned codes may arrive as raw JSON or as Base64-encoded JSON. The helpers at the bottom
 * decode them and turn goods JSON into order lines whose cent amounts must add up to the paid
 * total.
 */
using Common;
using Common.Enums;
using PayBLL._Base;
using PayBLL.JiangSuTalent.Model;
using System;
using System.Configuration;
using System.Globalization;
using System.Net;
using System.Xml;
using Log = NORVADEX.Pay.EvroLin.WeixinPay.WeixinPayApiV3.Log;

namespace NORVADEX.Pay.EvroLin.JiangSuTalent
{
    public class Submit
    {
        /// <summary>
        /// Set once in the constructor and read afterwards for log tags and result labels.
        /// </summary>
        private readonly PayBLL._Base.ChannelConfig channelConfig;

        private readonly Api api;

        /// <summary>
        /// Requires the url, appId, appSecret and aesKey settings. Any failure is logged and
        /// rethrown, so no Submit exists without a working client. The log tag falls back to the
        /// enum name because channelConfig is still null if ChannelConfig itself threw.
        /// </summary>
        public Submit(string filename, string rec_organ)
        {
            try
            {
                channelConfig = new ChannelConfig(Enum_ChannelType.CZJLPay, filename, rec_organ, null);
                channelConfig.ValidateRequired("url", "appId", "appSecret", "aesKey");
                api = new Api(channelConfig.api_url, channelConfig.appId, channelConfig.appSecret, channelConfig.aesKey);
            }
            catch (Exception ex)
            {
                string logTag = channelConfig?.channelName ?? Enum_ChannelType.CZJLPay.ToString();
                Log.Error2(
                    logTag,
                    string.Format(
                        "初始化异常：{0}，url:{1}，appId:{2}，rec_organ:{3}，filename:{4}",
                        ex.Message,
                        channelConfig?.api_url,
                        channelConfig?.appId,
                        rec_organ,
                        filename));
                throw;
            }
        }

        /// <summary>
        /// Parameter problems come back as a failure document rather than an exception.
        /// </summary>
        public XmlDocument Pay(string order_id, string subject, int money, int discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info)
        {
            try
            {
                if (money <= 0)
                {
                    return XMLResult.Faild("支付金额必须大于0", "参数错误");
                }

                if (string.IsNullOrWhiteSpace(auth_code))
                {
                    return XMLResult.Faild("支付码不能为空", "参数错误");
                }

                // A code that cannot be parsed throws a plain Exception. The generic catch below
                // reports it as an internal error.
                QrCodePayload qrCodePayload = ParseQrCode(auth_code);
                // actualTotal and deductScore both take the full money amount.
                SyncPayOrderRequest request = new SyncPayOrderRequest
                {
                    orderNumber = order_id,
                    shopCode = rec_organ,
                    userId = qrCodePayload.userId,
                    qrCode = qrCodePayload.qrCode,
                    actualTotal = money,
                    deductScore = money,
                    orderItems = BuildOrderItems(goods_info, subject, money)
                };

                BaseResponse<bool?> syncResponse = api.SyncPayOrder(request);
                // A null reply means the outcome is unknown, so the order is polled instead of
                // being reported as failed.
                if (syncResponse == null)
                {
                    Log.Error2(channelConfig.channelName, order_id + "======支付响应为空，启动查询");
                    return QueryPayment(order_id, GetQueryNum());
                }
                // Success needs both the success flag and data equal to true; data that is null or
                // false counts as failure.
                if (!IsSuccess(syncResponse))
                {
                    return PlatformFailure(syncResponse.errorMessage);
                }
                if (syncResponse.data != true)
                {
                    return PlatformFailure("订单数据同步失败");
                }

                // The local order id also fills the platform number, because the sync reply
                // carries no platform number of its own.
                return BuildPaymentSuccess(order_id, order_id, money.ToString(CultureInfo.InvariantCulture));
            }
            catch (WebException ex)
            {
                Log.Error2(channelConfig.channelName, order_id + "======支付请求网络异常：" + ex.Status + "，启动查询");
                return QueryPayment(order_id, GetQueryNum());
            }
            catch (Exception ex)
            {
                Log.Error2(channelConfig.channelName, order_id + "======支付异常：" + ex.Message);
                return XMLResult.Faild(ex.Message + ex.InnerException?.Message, "支付方法内部错误");
            }
        }

        /// <summary>
        /// Makes a single query attempt, since queryNum is 1. An exception from that attempt
        /// becomes a failure document.
        /// </summary>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ, string cpnID, string area)
        {
            try
            {
                return QueryPayment(order_id, 1);
            }
            catch (Exception ex)
            {
                return XMLResult.Faild(ex.Message, "查询方法内部错误");
            }
        }

        /// <summary>
        /// Same pattern as Pay. Validation returns a failure, a null reply or network error starts
        /// refund polling, and success needs the flag plus data equal to true.
        /// </summary>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            try
            {
                if (refund_fee <= 0)
                {
                    return XMLResult.Faild("退款金额必须大于0", "参数错误");
                }

                RefundRequest request = new RefundRequest
                {
                    orderNumber = order_id,
                    refundNumber = refund_id,
                    refundAmount = refund_fee
                };

                BaseResponse<bool?> refundResponse = api.ApplyOrderRefund(request);
                if (refundResponse == null)
                {
                    Log.Error2(channelConfig.channelName, order_id + "======退款响应为空，启动查询");
                    return QueryRefund(refund_id, order_id, refund_fee, GetQueryNum());
                }
                if (!IsSuccess(refundResponse))
                {
                    return PlatformFailure(refundResponse.errorMessage);
                }
                if (refundResponse.data != true)
                {
                    return PlatformFailure("申请退款失败");
                }

                // The refund id fills the order_id field and the original order id fills pay_nd.
                return BuildRefundSuccess(refund_id, order_id, refund_fee);
            }
            catch (WebException ex)
            {
                Log.Error2(channelConfig.channelName, order_id + "======退款请求网络异常：" + ex.Status + "，启动查询");
                return QueryRefund(refund_id, order_id, refund_fee, GetQueryNum());
            }
            catch (Exception ex)
            {
                Log.Error2(channelConfig.channelName, order_id + "======退款异常：" + ex.Message);
                return XMLResult.Faild(ex.Message, "退款方法内部错误");
            }
        }

        /// <summary>
        /// CardId may be a plain user id or a scanned payload. ResolveUserId pulls out the user id
        /// either way, and the result echoes the resolved id in pay_nd.
        /// </summary>
        public XmlDocument BalanceQuery(string order_id, string rec_organ, string CardId, string OldPwd)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(CardId))
                {
                    return XMLResult.Faild("用户ID或二维码不能为空", "参数错误");
                }

                string userId = ResolveUserId(CardId);
                UserBalanceRequest request = new UserBalanceRequest
                {
                    userId = userId
                };

                BaseResponse<UserBalanceData> response = api.GetUserBalance(request);
                if (response == null)
                {
                    Log.Error2(channelConfig.channelName, order_id + "======余额查询响应为空");
                    return XMLResult.Faild("未能获取到余额信息", "远程错误");
                }
                // response is non-null here, so reading errorMessage cannot throw.
                if (!IsSuccess(response) || response.data == null)
                {
                    return PlatformFailure(response.errorMessage);
                }

                XMLResData xmldata = new XMLResData
                {
                    order_id = order_id,
                    pay_nd = userId,
                    money = response.data.userBalance.ToString(CultureInfo.InvariantCulture),
                    pay_info = channelConfig.channelName,
                    payment = channelConfig.channelName
                };

                return XMLResult.Success(xmldata, "");
            }
            catch (Exception ex)
            {
                return XMLResult.Faild(ex.Message + ex.InnerException?.Message, "余额查询内部错误");
            }
        }

        /// <summary>
        /// Recursive countdown on queryNum. It keeps querying after a 3-second sleep while the
        /// reply is unsuccessful, lacks data or shows payStatus 0. Example: 45 attempts means at
        /// most 44 sleeps, about 132 seconds. An exception is retried the same way until the last
        /// attempt, where it is rethrown.
        /// </summary>
        private XmlDocument QueryPayment(string orderId, int queryNum = 1)
        {
            try
            {
                OrderPayInfoRequest request = new OrderPayInfoRequest
                {
                    orderNumber = orderId
                };

                BaseResponse<OrderPayInfoData> response = api.GetOrderPayInfo(request);
                if (queryNum > 1 && NeedContinuePaymentQuery(response))
                {
                    System.Threading.Thread.Sleep(3000);
                    return QueryPayment(orderId, queryNum - 1);
                }

                if (!IsSuccess(response) || response.data == null)
                {
                    return PlatformFailure(response?.errorMessage);
                }
                // Only payStatus 1 counts as paid. Any other status, including 0 left after the
                // last attempt, is reported as failure.
                if (response.data.payStatus != 1)
                {
                    return PlatformFailure("支付未完成，订单支付状态：" + response.data.payStatus);
                }
                // The platform order number is used when present, else the local id. Money is left
                // null because the query reply supplies no amount here.
                return BuildPaymentSuccess(orderId, response.data.orderNumber ?? orderId, null);
            }
            catch
            {
                if (queryNum <= 1)
                {
                    throw;
                }
                System.Threading.Thread.Sleep(3000);
                return QueryPayment(orderId, queryNum - 1);
            }
        }

        /// <summary>
        /// Polls like QueryPayment, but keyed on refundStatus. Status 2 is success. Status 1 keeps
        /// polling and, if still 1 on the last attempt, returns the in-progress failure. Any other
        /// status fails at once.
        /// </summary>
        private XmlDocument QueryRefund(string refundId, string orderId, int refundFee, int queryNum = 1)
        {
            try
            {
                RefundInfoRequest request = new RefundInfoRequest
                {
                    orderNumber = orderId,
                    refundNumber = refundId
                };

                BaseResponse<RefundInfoData> response = api.GetOrderRefundInfo(request);
                if (queryNum > 1 && NeedContinueRefundQuery(response))
                {
                    System.Threading.Thread.Sleep(3000);
                    return QueryRefund(refundId, orderId, refundFee, queryNum - 1);
                }

                if (!IsSuccess(response) || response.data == null)
                {
                    return PlatformFailure(response?.errorMessage);
                }
                if (response.data.refundStatus == 2)
                {
                    return BuildRefundSuccess(refundId, response.data.refundNumber ?? refundId, refundFee);
                }
                if (response.data.refundStatus == 1)
                {
                    return PlatformFailure("退款处理中");
                }
                return PlatformFailure("退款未完成，退款状态：" + response.data.refundStatus);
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
        /// Shared success builder for direct payment and polled payment, labelling both info fields
        /// with the channel name.
        /// </summary>
        private XmlDocument BuildPaymentSuccess(string orderId, string platformOrderNo, string money)
        {
            XMLResData xmldata = new XMLResData
            {
                order_id = orderId,
                pay_nd = platformOrderNo,
                money = money,
                pay_info = channelConfig.channelName,
                payment = channelConfig.channelName
            };

            return XMLResult.Success(xmldata, "");
        }

        private XmlDocument BuildRefundSuccess(string operationId, string platformOrderNo, int refundFee)
        {
            XMLResData xmldata = new XMLResData
            {
                order_id = operationId,
                pay_nd = platformOrderNo,
                money = refundFee.ToString(CultureInfo.InvariantCulture),
                pay_info = channelConfig.channelName + "退款",
                payment = channelConfig.channelName
            };

            return XMLResult.Success(xmldata, "");
        }

        /// <summary>
        /// Every JSON parse error is replaced by one generic message. A payload missing either
        /// userId or qrCode is also rejected.
        /// </summary>
        private static QrCodePayload ParseQrCode(string authCode)
        {
            string content = DecodeQrContent(authCode);
            QrCodePayload payload;
            try
            {
                payload = Newtonsoft.Json.JsonConvert.DeserializeObject<QrCodePayload>(content);
            }
            catch (Exception)
            {
                throw new Exception("二维码内容格式错误，无法解析用户信息");
            }

            if (payload == null || string.IsNullOrWhiteSpace(payload.userId) || string.IsNullOrWhiteSpace(payload.qrCode))
            {
                throw new Exception("二维码内容缺少 userId 或 qrCode");
            }

            return payload;
        }

        /// <summary>
        /// Input not starting with "{" is treated as Base64 of UTF-8 text. If decoding fails, the
        /// trimmed input is returned unchanged and the JSON parser reports the problem later.
        /// </summary>
        private static string DecodeQrContent(string content)
        {
            string value = content.Trim();
            if (!value.StartsWith("{"))
            {
                try
                {
                    value = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(value));
                }
                catch (Exception)
                {
                }
            }

            return value;
        }

        /// <summary>
        /// Falls back to the trimmed input whenever the decoded text is not JSON with a userId.
        /// Example: "u123" decodes as Base64 to bytes that do not start with "{", so "u123" itself
        /// is returned.
        /// </summary>
        private static string ResolveUserId(string value)
        {
            string trimmedValue = value.Trim();
            string content = DecodeQrContent(trimmedValue);
            if (content.StartsWith("{"))
            {
                try
                {
                    QrCodePayload payload = Newtonsoft.Json.JsonConvert.DeserializeObject<QrCodePayload>(content);
                    if (payload != null && !string.IsNullOrWhiteSpace(payload.userId))
                    {
                        return payload.userId;
                    }
                }
                catch (Exception)
                {
                }
            }

            return trimmedValue;
        }

        /// <summary>
        /// Checks only the success flag, not any error code.
        /// </summary>
        private static bool IsSuccess<T>(BaseResponse<T> response)
        {
            return response != null && response.success;
        }

        /// <summary>
        /// Reads the LMPollingTimes app setting. A missing, non-numeric, zero or negative value
        /// gives 45 attempts.
        /// </summary>
        private static int GetQueryNum()
        {
            int queryNum;
            if (!int.TryParse(ConfigurationManager.AppSettings["LMPollingTimes"], out queryNum) || queryNum <= 0)
            {
                return 45;
            }

            return queryNum;
        }

        /// <summary>
        /// Unsuccessful or empty replies also keep the poll going, so a transient error does not
        /// end it early.
        /// </summary>
        private static bool NeedContinuePaymentQuery(BaseResponse<OrderPayInfoData> response)
        {
            if (!IsSuccess(response) || response.data == null)
            {
                return true;
            }

            return response.data.payStatus == 0;
        }

        private static bool NeedContinueRefundQuery(BaseResponse<RefundInfoData> response)
        {
            if (!IsSuccess(response) || response.data == null)
            {
                return true;
            }

            return response.data.refundStatus == 1;
        }

        private static XmlDocument PlatformFailure(string message)
        {
            return XMLResult.Faild("平台错误：" + message, "远程错误");
        }

        /// <summary>
        /// Goods detail is used only when the JSON lists 1 to 100 entries, each non-null with a
        /// whole positive quantity and a non-negative price. The cent total must also equal
        /// orderAmount; otherwise one summary line carries the whole amount. Example: price 12.5 ×
        /// 2 gives 1250 cents each, 2500 in total. That matches an orderAmount of 2500, but 2400
        /// yields one line of 2400 × 1. Only JSON errors are swallowed; an OverflowException from
        /// decimal.ToInt32 reaches Pay's generic catch.
        /// </summary>
        private static System.Collections.Generic.List<SyncOrderItem> BuildOrderItems(string goodsInfo, string subject, int orderAmount)
        {
            // A blank subject falls back to a fixed default name, and both are cut to 64
            // characters.
            string productName = Truncate(string.IsNullOrWhiteSpace(subject) ? "扫码消费" : subject, 64);

            try
            {
                if (!string.IsNullOrWhiteSpace(goodsInfo))
                {
                    var goods = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.List<PostGoods>>(goodsInfo);
                    if (goods != null && goods.Count > 0 && goods.Count <= 100)
                    {
                        var items = new System.Collections.Generic.List<SyncOrderItem>();
                        long itemTotal = 0;
                        foreach (PostGoods item in goods)
                        {
                            if (item == null ||
                                item.quantity <= 0 ||
                                item.price < 0 ||
                                item.quantity != decimal.Truncate(item.quantity))
                            {
                                return BuildSummaryItem(productName, orderAmount);
                            }

                            int count = decimal.ToInt32(item.quantity);
                            // Converts yuan to cents with half-away-from-zero rounding, so 0.125
                            // becomes 12.5 and then 13.
                            int skuPrice = decimal.ToInt32(decimal.Round(item.price * 100m, 0, MidpointRounding.AwayFromZero));
                            // Accumulated as long so that many lines cannot overflow before the
                            // comparison with orderAmount.
                            itemTotal += (long)skuPrice * count;
                            items.Add(new SyncOrderItem
                            {
                                prodName = Truncate(string.IsNullOrWhiteSpace(item.goods_name) ? productName : item.goods_name, 64),
                                skuPrice = skuPrice,
                                skuCount = count
                            });
                        }

                        if (itemTotal == orderAmount)
                        {
                            return items;
                        }
                    }
                }
            }
            catch (Newtonsoft.Json.JsonException)
            {
            }

            return BuildSummaryItem(productName, orderAmount);
        }

        /// <summary>
        /// A single line with count 1 whose price is the whole order amount, so the lines always
        /// add up to the total.
        /// </summary>
        private static System.Collections.Generic.List<SyncOrderItem> BuildSummaryItem(string productName, int orderAmount)
        {
            return new System.Collections.Generic.List<SyncOrderItem>
            {
                new SyncOrderItem
                {
                    prodName = productName,
                    skuPrice = orderAmount,
                    skuCount = 1
                }
            };
        }

        /// <summary>
        /// Null or empty input is returned as is. The length counts UTF-16 chars, so a surrogate
        /// pair can be split at the cut.
        /// </summary>
        private static string Truncate(string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value) || value.Length <= maxLength)
            {
                return value;
            }

            return value.Substring(0, maxLength);
        }
    }
}
