/*
 * Connects a point-of-sale payment flow (pay, query, refund, cancel) to a remote aggregated
 * payment API and turns each outcome into an XmlDocument through XMLResult. The constructor loads
 * the channel configuration and builds the Api client, and every public method then calls one Api
 * endpoint and maps the returned status either to success, to a "USER_PAYING" waiting result, or
 * to a remote-failure document. Pay first picks a pmt_tag from a payment-method list fetched by
 * GetPayList; that list is cached per open_id and scan type for ten minutes in a static dictionary
 * shared by all instances. For a barcode payment the brand comes from pay_Type or, failing that,
 * from the code's prefix and length. When a barcode payment is still pending, or the pay request
 * hits a network error, Pay hands over to QueryPayment, which polls every three seconds up to a
 * configured number of attempts.
 */
using PayBLL._Base;
using PayBLL.TaoTaoGu.Model;
using Common.Enums;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace NORVADEX.Pay.EvroLin.JHNSH
{
    /// <summary>
    /// 聚合扫码收单接口
    /// </summary>
    public class Submit
    {
        /// <summary>
        /// Both fields are assigned only in the constructor, and every other method uses them
        /// without a null check. A failed constructor rethrows, so no instance ever exists with
        /// them unset.
        /// </summary>
        private ChannelConfig channelConfig = null;
        private Api api = null;

        /// <summary>
        /// 支付方式列表缓存项，键为 open_id + "|" + scanType。
        /// </summary>
        private sealed class CachedPayList
        {
            public List<PayListData> Value { get; set; }
            /// <summary>
            /// GetPayList compares this with DateTime.Now. An expired entry is left in the
            /// dictionary and is simply overwritten by the next successful fetch for the same key.
            /// </summary>
            public DateTime ExpiresAt { get; set; }
        }

        /// <summary>
        /// Cache lifetime in seconds: 600 s is ten minutes.
        /// </summary>
        private const int PayListCacheSeconds = 600;
        /// <summary>
        /// Static, so it is shared by every Submit instance in the process. The key includes
        /// open_id, so different merchants' lists stay apart. It is read and written only inside
        /// PayListView_Lock.
        /// </summary>
        private static readonly Dictionary<string, CachedPayList> PayListView = new Dictionary<string, CachedPayList>();
        private static readonly object PayListView_Lock = new object();

        public Submit(string filename, string rec_organ)
        {
            try
            {
                channelConfig = new ChannelConfig(Enum_ChannelType.JHNSH, filename, rec_organ);
                // Required keys are checked before the Api client is built from api_url, open_id
                // and open_key, so a missing key fails here rather than on the first request.
                channelConfig.ValidateRequired("url", "open_id", "open_key", "shop_pass");
                api = new Api(channelConfig.api_url, channelConfig.open_id, channelConfig.open_key);
            }
            catch (Exception ex)
            {
                // channelConfig is still null if its own constructor threw, hence the
                // null-conditional access and the fallback to the enum name for the log channel.
                EvroLin.WeixinPay.WeixinPayApiV3.Log.Error2(channelConfig?.channelName ?? Enum_ChannelType.JHNSH.ToString(),
                    string.Format("初始化异常：{0}，url:{1}，open_id:{2}，rec_organ:{3}，filename:{4}", ex.Message, channelConfig?.api_url, channelConfig?.open_id, rec_organ, filename));
                // A bare throw keeps the original stack trace; the caller receives the exception
                // instead of a half-built object.
                throw;
            }
        }

        /// <summary>
        /// 相当于聚合扫码 - 单笔支付（扫码消费）
        /// </summary>
        public XmlDocument Pay(string order_id, string subject, int money, int discountableMoney, string pay_Type, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info)
        {
            try
            {
                // Rejects zero and negative amounts locally, before any remote call or
                // payment-list lookup.
                if (money <= 0)
                {
                    return XMLResult.Faild("支付金额必须大于0", "参数错误");
                }

                // A non-blank auth_code means the customer presented a barcode (scan type 3 list).
                // Otherwise the store shows a QR code (scan type 2 list). Either resolver throws
                // when no pmt_tag is found, which lands in the general catch below.
                var hasAuthCode = !string.IsNullOrWhiteSpace(auth_code);
                // 按新规范，收款码用支付方式列表接口返回的op tag（pmt_tag），不再传简短的 Weixin/Alipay。
                var tradeType = hasAuthCode ? ResolvePmtTag(pay_Type, auth_code.Trim()) : ResolveQrPmtTag(pay_Type);

                // Negative discounts are clamped to 0. Example: money 900 and discountableMoney
                // 100 give original 1000, discount 100, trade 900; with discountableMoney -5 the
                // result is original 900, discount 0, trade 900.
                int discountAmount = discountableMoney > 0 ? discountableMoney : 0;
                var paymentRequest = new PayOrderRequest
                {
                    out_no = order_id,
                    pmt_tag = tradeType,
                    ord_name = Truncate(string.IsNullOrWhiteSpace(subject) ? "扫码消费" : subject, 100),
                    original_amount = money + discountAmount,
                    discount_amount = discountAmount,
                    trade_amount = money,
                    remark = string.IsNullOrWhiteSpace(goods_info) ? null : Truncate(goods_info, 100),
                    auth_code = hasAuthCode ? auth_code.Trim() : null
                };

                var result = api.PayOrder(paymentRequest);
                if (!result.Success)
                {
                    return PlatformFailure(result.Msg);
                }

                var orderData = result.Data;

                // Only statuses 1, 2 and 9 are accepted here; any other status is reported as a
                // remote failure with the status number in the message.
                if (orderData.status != 1 && orderData.status != 2 && orderData.status != 9)
                {
                    return PlatformFailure("支付未完成，订单状态：" + orderData.status);
                }

                // A barcode payment left at status 2 or 9 is polled until it resolves or the
                // attempts run out. A QR payment at the same status returns a waiting result at
                // once, so the customer can scan.
                if (hasAuthCode && (orderData.status == 2 || orderData.status == 9))
                {
                    return QueryPayment(order_id, pay_Type, GetQueryNum());
                }

                // Status 1 is reported as SUCCESS with the platform's trade_amount. Statuses 2 and
                // 9 become USER_PAYING with money left null.
                var isWaitingForPayment = orderData.status != 1;
                var data = new XMLResData
                {
                    return_code = isWaitingForPayment ? "USER_PAYING" : "SUCCESS",
                    money_type = "CNY",
                    MESSAGE = isWaitingForPayment ? "等待付款" : "",
                    order_id = order_id,
                    pay_nd = string.IsNullOrWhiteSpace(orderData.ord_no) ? order_id : orderData.ord_no, // 支付标识码：本次缴费唯一标识
                    money = isWaitingForPayment ? null : orderData.trade_amount,
                    pay_info = channelConfig.channelName,
                    payment = channelConfig.GetPayment(pay_Type)
                };

                // The QR code is attached only in the waiting, no-auth-code case, where the store
                // needs to display it.
                if (isWaitingForPayment && !hasAuthCode && !string.IsNullOrWhiteSpace(orderData.trade_qrcode))
                {
                    data.other_info = new Dictionary<string, object> { { "qrcode", orderData.trade_qrcode } };
                }

                return XMLResult.Success(data);
            }
            catch (System.Net.WebException ex)
            {
                // The request may have reached the platform before the network failed, so the
                // order is queried by order_id instead of being reported as failed.
                EvroLin.WeixinPay.WeixinPayApiV3.Log.Error2(channelConfig.channelName, order_id + "======支付请求网络异常：" + ex.Status + "，启动查询");
                return QueryPayment(order_id, pay_Type, GetQueryNum());
            }
            catch (Exception ex)
            {
                EvroLin.WeixinPay.WeixinPayApiV3.Log.Error2(channelConfig.channelName, order_id + "======支付异常：" + ex.Message);
                // The inner exception's message, when present, is appended directly to the outer
                // one.
                return XMLResult.Faild(ex.Message + ex.InnerException?.Message, "支付方法内部错误");
            }
        }

        /// <summary>
        /// 相当于聚合扫码 - 订单查询
        /// </summary>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ, string cpnID, string area)
        {
            try
            {
                // A blank pay_nd is sent as null, so the query then relies on out_no alone.
                var result = api.QueryPayStatus(new PayStatusRequest
                {
                    out_no = order_id,
                    ord_no = string.IsNullOrWhiteSpace(pay_nd) ? null : pay_nd
                });
                if (!result.Success)
                {
                    return PlatformFailure(result.Msg);
                }

                var orderData = result.Data;
                if (orderData.status != 1 && orderData.status != 2 && orderData.status != 9)
                {
                    return PlatformFailure("支付未完成，订单状态：" + orderData.status);
                }

                // Same status mapping as Pay: 1 means success; 2 and 9 mean still waiting.
                var isWaitingForPayment = orderData.status != 1;
                return XMLResult.Success(new XMLResData
                {
                    return_code = isWaitingForPayment ? "USER_PAYING" : "SUCCESS",
                    money_type = "CNY",
                    MESSAGE = isWaitingForPayment ? "等待付款" : "",
                    order_id = order_id,
                    pay_nd = string.IsNullOrWhiteSpace(orderData.ord_no) ? order_id : orderData.ord_no,
                    money = isWaitingForPayment ? null : orderData.trade_amount,
                    pay_info = channelConfig.channelName,
                    payment = channelConfig.GetPayment(auth_type)
                });
            }
            catch (Exception ex)
            {
                // Any exception, network errors included, ends here as a failure document without
                // a retry.
                return XMLResult.Faild(ex.Message, "查询方法内部错误");
            }
        }

        /// <summary>
        /// 相当于聚合扫码 - 申请退款
        /// </summary>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            try
            {
                // Only refund_fee is checked. A zero or negative value is rejected before any
                // remote call.
                if (refund_fee <= 0)
                {
                    return XMLResult.Faild("退款金额必须大于0", "参数错误");
                }

                // reason supplies both fields: refund_ord_name is cut to 50 chars with a default
                // text when blank; remark is cut to 100 chars or null. The configured shop_pass is
                // sent as its SHA1 hex digest.
                var result = api.PayRefund(new PayRefundRequest
                {
                    out_no = order_id,
                    ord_no = string.IsNullOrWhiteSpace(pay_nd) ? null : pay_nd,
                    refund_out_no = refund_id,
                    refund_ord_name = Truncate(string.IsNullOrWhiteSpace(reason) ? "用户退款" : reason, 50),
                    refund_amount = refund_fee,
                    remark = string.IsNullOrWhiteSpace(reason) ? null : Truncate(reason, 100),
                    shop_pass = Sha1Lower(channelConfig.shop_pass)
                });
                if (!result.Success)
                {
                    return PlatformFailure(result.Msg);
                }

                var refundData = result.Data;
                // Only refund status 1 counts as success. Every other status becomes a remote
                // failure that quotes the status.
                if (refundData.status == 1)
                {
                    // The success document carries the refund_id and the requested refund_fee
                    // (formatted culture-invariant), not the original order's id or amount.
                    return XMLResult.Success(new XMLResData
                    {
                        order_id = refund_id,
                        pay_nd = string.IsNullOrWhiteSpace(refundData.ord_no) ? refund_id : refundData.ord_no,
                        money = refund_fee.ToString(CultureInfo.InvariantCulture),
                        pay_info = channelConfig.channelName + "退款",
                        payment = channelConfig.GetPayment(auth_type)
                    });
                }

                return PlatformFailure("退款失败，退款状态：" + refundData.status);
            }
            catch (System.Net.WebException ex)
            {
                EvroLin.WeixinPay.WeixinPayApiV3.Log.Error2(channelConfig.channelName, order_id + "======退款请求网络异常：" + ex.Status);
                // Unlike Pay, a refund network error is not followed by a query. The caller is
                // told to check the result later.
                return XMLResult.Faild("退款请求网络异常，退款结果请稍后查询", "远程错误");
            }
            catch (Exception ex)
            {
                EvroLin.WeixinPay.WeixinPayApiV3.Log.Error2(channelConfig.channelName, order_id + "======退款异常：" + ex.Message);
                return XMLResult.Faild(ex.Message + ex.InnerException?.Message, "退款方法内部错误");
            }
        }

        /// <summary>
        /// 取消接口（无具体映射可选择调用）
        /// </summary>
        public XmlDocument Cancel(string order_id, string pay_nd)
        {
            try
            {
                // As in Inquire, a blank pay_nd is sent as null.
                var result = api.PayCancel(new PayCancelRequest
                {
                    out_no = order_id,
                    ord_no = string.IsNullOrWhiteSpace(pay_nd) ? null : pay_nd
                });
                if (!result.Success)
                {
                    return PlatformFailure(result.Msg);
                }

                var cancelData = result.Data;
                // Only ord_status 4 is treated as a completed cancellation. On success, pay_nd
                // falls back to the caller's value when the platform returned no ord_no.
                if (cancelData.ord_status == 4)
                {
                    return XMLResult.Success(new XMLResData
                    {
                        order_id = order_id,
                        pay_nd = string.IsNullOrWhiteSpace(cancelData.ord_no) ? pay_nd : cancelData.ord_no,
                        pay_info = channelConfig.channelName + "取消",
                        payment = channelConfig.channelName
                    });
                }

                return PlatformFailure("取消失败，取消状态：" + cancelData.ord_status);
            }
            catch (System.Net.WebException ex)
            {
                EvroLin.WeixinPay.WeixinPayApiV3.Log.Error2(channelConfig.channelName, order_id + "======取消请求网络异常：" + ex.Status);
                return XMLResult.Faild("取消请求网络异常，取消结果请稍后查询", "远程错误");
            }
            catch (Exception ex)
            {
                EvroLin.WeixinPay.WeixinPayApiV3.Log.Error2(channelConfig.channelName, order_id + "======取消异常：" + ex.Message);
                return XMLResult.Faild(ex.Message + ex.InnerException?.Message, "取消方法内部错误");
            }
        }

        /// <summary>
        /// 金额查询接口（无具体映射可选择调用）
        /// </summary>
        public XmlDocument BalanceQuery(string order_id, string rec_organ, string CardId, string OldPwd)
        {
            // Always returns a failure document; no remote call is made.
            return XMLResult.Faild("该渠道不支持余额查询", "参数错误");
        }

        /// <summary>
        /// 按订单查询支付结果，查询失败或付款中时重试
        /// </summary>
        private XmlDocument QueryPayment(string orderId, string auth_type, int queryNum = 1)
        {
            // Recursive polling: each retry calls itself with queryNum - 1, so recursion depth and
            // total wait grow with queryNum. With the default 45 there can be up to 44 blocking
            // 3-second sleeps, about 132 s.
            ApiResult<OrderData> result;
            try
            {
                result = api.QueryPayStatus(new PayStatusRequest { out_no = orderId });
            }
            catch (Exception ex)
            {
                // On the last attempt an exception is returned as a failure. Earlier attempts
                // sleep and retry, so transient network errors are absorbed.
                if (queryNum <= 1)
                {
                    return XMLResult.Faild(ex.Message, "查询方法内部错误");
                }

                System.Threading.Thread.Sleep(3000);
                return QueryPayment(orderId, auth_type, queryNum - 1);
            }

            if (!result.Success)
            {
                // A business failure from the platform is retried the same way until the attempts
                // run out.
                if (queryNum > 1)
                {
                    System.Threading.Thread.Sleep(3000);
                    return QueryPayment(orderId, auth_type, queryNum - 1);
                }
                return PlatformFailure(result.Msg);
            }

            var orderData = result.Data;
            // A pending status triggers another attempt. On the final attempt it falls through and
            // is returned as USER_PAYING, not as a failure.
            if (orderData.status == 2 || orderData.status == 9)
            {
                if (queryNum > 1)
                {
                    System.Threading.Thread.Sleep(3000);
                    return QueryPayment(orderId, auth_type, queryNum - 1);
                }
            }
            // Any status other than 1, 2 or 9 ends polling at once with a failure, even if
            // attempts remain.
            if (orderData.status != 1 && orderData.status != 2 && orderData.status != 9)
            {
                return PlatformFailure("支付未完成，订单状态：" + orderData.status);
            }

            var isWaitingForPayment = orderData.status != 1;
            return XMLResult.Success(new XMLResData
            {
                return_code = isWaitingForPayment ? "USER_PAYING" : "SUCCESS",
                money_type = "CNY",
                MESSAGE = isWaitingForPayment ? "等待付款" : "",
                order_id = orderId,
                pay_nd = string.IsNullOrWhiteSpace(orderData.ord_no) ? orderId : orderData.ord_no,
                money = isWaitingForPayment ? null : orderData.trade_amount,
                pay_info = channelConfig.channelName,
                payment = channelConfig.GetPayment(auth_type)
            });
        }

        /// <summary>
        /// 接口分配平台错误（联机请求成功，但平台返回业务失败）
        /// </summary>
        private static XmlDocument PlatformFailure(string message)
        {
            // Marks the message as coming from the remote platform, as opposed to local parameter
            // or internal errors.
            return XMLResult.Faild("三方错误：" + message, "远程错误");
        }

        /// <summary>
        /// 解析付款码支付使用的 pmt_tag：先按 pay_Type 映射品牌，未指定时按付款码前缀识别，
        /// 再从支付方式列表（scan_type=3 门店条码）匹配对应品牌的 pmt_tag。
        /// </summary>
        private string ResolvePmtTag(string pay_Type, string authCode)
        {
            // An explicit pay_Type code takes precedence; the code's prefix is inspected only when
            // pay_Type is blank or unrecognised.
            string brand = MapAuthType(pay_Type);
            if (string.IsNullOrEmpty(brand))
            {
                brand = DetectPayType(authCode);
            }
            if (string.IsNullOrEmpty(brand))
            {
                throw new Exception("无法识别付款码对应的支付方式");
            }

            // Scan type "3" is the store-barcode list. GetPayList swallows its own errors and
            // returns null, so a fetch failure surfaces here as a thrown exception.
            List<PayListData> payList = GetPayList("3");
            if (payList == null)
            {
                throw new Exception("未能获取到门店条码支付方式（paylist 无可用支付方式）");
            }

            // List order decides: the first entry of the brand with a non-blank pmt_tag wins.
            foreach (PayListData item in payList)
            {
                if (MatchBrand(item, brand) && !string.IsNullOrWhiteSpace(item.pmt_tag))
                {
                    return item.pmt_tag.Trim();
                }
            }

            throw new Exception("未能从 paylist 匹配到[" + brand + "]对应的 pmt_tag");
        }

        /// <summary>
        /// 无付款码（门店扫码场景）时从支付方式列表（scan_type=2 门店扫码）选取 pmt_tag：
        /// 调用方指定了支付方式（pay_Type=001/002/005）时优先选取匹配该品牌的那一条；
        /// 否则取列表中第一条 pmt_tag 非空的记录。
        /// </summary>
        private string ResolveQrPmtTag(string pay_Type)
        {
            // Scan type "2" is the store-scan (QR) list. There is no brand detection here, because
            // there is no auth code to inspect.
            List<PayListData> payList = GetPayList("2");
            if (payList == null)
            {
                throw new Exception("未能获取到门店扫码支付方式（paylist 无可用支付方式）");
            }

            // If no brand is given, or no entry matches it, the code falls through to the first
            // entry with any non-blank pmt_tag.
            string specifiedBrand = MapAuthType(pay_Type);
            if (!string.IsNullOrEmpty(specifiedBrand))
            {
                foreach (PayListData item in payList)
                {
                    if (MatchBrand(item, specifiedBrand) && !string.IsNullOrWhiteSpace(item.pmt_tag))
                    {
                        return item.pmt_tag.Trim();
                    }
                }
            }

            PayListData selected = payList.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x.pmt_tag));
            if (selected != null)
            {
                return selected.pmt_tag.Trim();
            }

            throw new Exception("未能获取到门店扫码支付方式（paylist 无可用支付方式）");
        }

        /// <summary>将传统支付方式编码映射为品牌名</summary>
        private static string MapAuthType(string pay_Type)
        {
            if (string.IsNullOrWhiteSpace(pay_Type))
            {
                return null;
            }

            // The code is trimmed first, so " 001 " still maps to Weixin; unknown codes yield null
            // rather than an error.
            switch (pay_Type.Trim())
            {
                case "001":
                    return "Weixin";
                case "002":
                    return "Alipay";
                case "005":
                    return "UnionPay";
                default:
                    return null;
            }
        }

        /// <summary>判断支付方式列表项是否命中指定品牌（按名称/展示名/pmt_tag 匹配，兼容 Weixin/Alipay/UnionPay 各种写法）</summary>
        private static bool MatchBrand(PayListData item, string brand)
        {
            if (item == null || string.IsNullOrWhiteSpace(brand))
            {
                return false;
            }

            // A null pmt_name or pmt_internal_name concatenates as empty. Chinese names are
            // matched in name as-is, while Latin keywords are matched in the lowercased text of
            // name plus tag. Example: a tag "WXPAY" becomes "wxpay", which contains "wx", so it
            // matches Weixin.
            string name = (item.pmt_name + " " + item.pmt_internal_name);
            string tag = item.pmt_tag ?? "";
            string text = (name + " " + tag).ToLowerInvariant();

            switch (brand)
            {
                case "Weixin":
                    return name.IndexOf("微信", StringComparison.Ordinal) >= 0
                        || text.Contains("weixin") || text.Contains("wechat") || text.Contains("wx");
                case "Alipay":
                    return name.IndexOf("支付宝", StringComparison.Ordinal) >= 0
                        || text.Contains("alipay");
                case "UnionPay":
                    return name.IndexOf("银联", StringComparison.Ordinal) >= 0
                        || name.IndexOf("云闪付", StringComparison.Ordinal) >= 0
                        || text.Contains("unionpay") || text.Contains("union");
                default:
                    return false;
            }
        }

        /// <summary>
        /// 获取支付方式列表（按 open_id 与 scanType 缓存）。scanType: 2=门店扫码 3=门店条码。
        /// 拉取失败或异常时返回 null。
        /// </summary>
        private List<PayListData> GetPayList(string scanType)
        {
            // The key combines open_id and scanType, for example open_id "abc" with scan type "3"
            // gives "abc|3".
            string cacheKey = channelConfig.open_id + "|" + scanType;
            lock (PayListView_Lock)
            {
                CachedPayList cached;
                // An expired entry counts as a miss. The lock is released before the remote call,
                // so a slow fetch does not block cache readers.
                if (PayListView.TryGetValue(cacheKey, out cached) && cached.ExpiresAt > DateTime.Now)
                {
                    return cached.Value;
                }
            }

            // The remote call runs outside the lock. Two threads that miss at the same time each
            // fetch, and the later write replaces the earlier one.
            List<PayListData> fresh;
            try
            {
                var result = api.PayList(new PayListRequest { pmt_type = scanType });
                if (!result.Success)
                {
                    // 联机请求成功但平台返回业务失败
                    EvroLin.WeixinPay.WeixinPayApiV3.Log.Error2(channelConfig.channelName, "获取支付方式列表失败（错误码 " + result.ErrCode + "）：" + result.Msg);
                    // Failures are not cached, so the next payment retries the fetch.
                    return null;
                }

                fresh = result.Data;
            }
            catch (Exception ex)
            {
                EvroLin.WeixinPay.WeixinPayApiV3.Log.Error2(channelConfig.channelName, "获取支付方式列表异常：" + ex.Message);
                return null;
            }

            lock (PayListView_Lock)
            {
                // The whole entry is replaced along with a fresh expiry ten minutes from now.
                PayListView[cacheKey] = new CachedPayList
                {
                    Value = fresh,
                    ExpiresAt = DateTime.Now.AddSeconds(PayListCacheSeconds)
                };
            }
            return fresh;
        }

        /// <summary>
        /// 根据付款码长度与前缀判断支付方式
        /// （微信10～15开头18位；支付宝25～30开头16～24位；银联62～64开头16～19位）
        /// </summary>
        private static string DetectPayType(string authCode)
        {
            if (string.IsNullOrWhiteSpace(authCode) || authCode.Length < 2)
            {
                return null;
            }
            // Appending a comma makes the lookup require a whole two-digit list entry. Example: an
            // 18-digit code starting "13" gives "13,", which is found in the first list, so the
            // result is Weixin.
            string prefix = authCode.Substring(0, 2) + ",";
            int length = authCode.Length;
            if (length == 18 && "10,11,12,13,14,15,".IndexOf(prefix, StringComparison.Ordinal) != -1)
            {
                return "Weixin";
            }
            // Example: an 18-digit code starting "28" fails the Weixin prefix test but passes this
            // one (16 to 24 characters), giving Alipay.
            if (length > 15 && length < 25 && "25,26,27,28,29,30,".IndexOf(prefix, StringComparison.Ordinal) != -1)
            {
                return "Alipay";
            }
            // Example: a 19-digit code starting "62" gives UnionPay. Codes matching none of the
            // rules return null, and ResolvePmtTag then throws.
            if (length >= 16 && length <= 19 && "62,63,64,".IndexOf(prefix, StringComparison.Ordinal) != -1)
            {
                return "UnionPay";
            }
            return null;
        }

        private static int GetQueryNum()
        {
            // Reads LMPollingTimes from appSettings. Missing, non-numeric, zero or negative values
            // all fall back to 45 attempts.
            int queryNum;
            return int.TryParse(ConfigurationManager.AppSettings["LMPollingTimes"], out queryNum) && queryNum > 0 ? queryNum : 45;
        }

        /// <summary>退款请求密码（shop_pass）：原始密码的 SHA1 哈希，小写十六进制</summary>
        private static string Sha1Lower(string str)
        {
            // A null password returns an empty string without hashing.
            if (str == null)
            {
                return string.Empty;
            }
            // SHA1 yields 20 bytes, which become 40 hex characters. These are written uppercase
            // with "X2" and then lowered as a whole.
            byte[] hash = SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(str));
            var builder = new StringBuilder();
            foreach (byte b in hash)
            {
                builder.Append(b.ToString("X2"));
            }
            return builder.ToString().ToLowerInvariant();
        }

        private static string Truncate(string value, int maxLength)
        {
            // Null and empty values are returned unchanged. Longer strings are cut by UTF-16 char
            // count, for example a 120-char subject keeps its first 100 chars.
            if (string.IsNullOrEmpty(value) || value.Length <= maxLength)
            {
                return value;
            }
            return value.Substring(0, maxLength);
        }
    }
}
