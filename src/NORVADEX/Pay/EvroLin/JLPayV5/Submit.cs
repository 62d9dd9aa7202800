/*
 * Connects the JLPayV5 channel to the program's XML result format for barcode payment, query,
 * refund and cancel. The constructor loads the channel configuration and builds the Api client,
 * and every operation shares both. Pay and Refund each send one request. When the platform answers
 * status "1", they poll through QueryPayment or QueryRefund, which sleep two seconds and recurse
 * until the status changes or GetQueryNum's attempt count runs out. Status "2" means success,
 * while other statuses and unsuccessful ApiResults become "远程错误" documents via PlatformFailure.
 * Helpers map pay types, build the cancel id and trim text fields to length limits.
 */
using Common;
using Common.Enums;
using PayBLL._Base;
using PayBLL.JLPayV5.Model;
using System;
using System.Globalization;
using System.Net;
using System.Runtime.Remoting;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Xml;
using NORVADEX.Pay.EvroLin.WeixinPay;
using WeixinPayApiV3 = NORVADEX.Pay.EvroLin.WeixinPay.WeixinPayApiV3;

namespace NORVADEX.Pay.EvroLin.JLPayV5
{
	/// <summary>
	/// JLPayV5 扫码支付接入（条码/扫码枪）。
	/// 终端号（term_no）与 appId/mch_id/privateKey 记入补丁配置（可用 JLPayV5\device-add.bat 取号）。
	/// 付款码前缀判别：支付宝(25-30开头)/微信(10-15开头)/银联(62/63/64开头)。
	/// </summary>
	public class Submit
	{
		/// <summary> 渠道配置 </summary>
		private readonly ChannelConfig channelConfig;

		/// <summary> API </summary>
		private readonly Api api;

		/// <summary> 查询轮询间隔（条码被扫后支付结果异步，需反复查询） </summary>
		private const int QueryIntervalMilliseconds = 2000;

		/// <summary>
		/// 初始化
		/// </summary>
		/// <param name="filename">补丁</param>
		/// <param name="rec_organ">收费机构号</param>
		/// <param name="rec_device">设备号</param>
		public Submit(string filename, string rec_organ, string rec_device = null)
		{
			// Any failure while loading config or building the Api is logged and rethrown, so a
			// Submit never exists without both fields set.
			try
			{
				channelConfig = new ChannelConfig(Enum_ChannelType.JLPayV5, filename, rec_organ, rec_device);
				channelConfig.ValidateRequired("url", "appId", "mch_id", "privateKey", "term_no");
				api = new Api(channelConfig.api_url, channelConfig.appId, channelConfig.mch_id, channelConfig.privateKey);
			}
			catch (Exception ex)
			{
				// channelConfig is still null if its own constructor threw, hence the
				// null-conditional reads and the enum name as the fallback log channel.
				string channelName = channelConfig?.channelName ?? Enum_ChannelType.JLPayV5.ToString();
				WeixinPayApiV3.Log.Error2(channelName, string.Format("初始化异常：{0}，url:{1}，appid:{2}，mch_id:{3}，rec_organ:{4}，rec_device:{5}，filename:{6}",
					ex.Message, channelConfig?.api_url, channelConfig?.appId, channelConfig?.mch_id, rec_organ, rec_device, filename));
				throw;
			}
		}

		/// <summary>
		/// 支付（条码/扫码枪付款）。明确成功则直接返回，支付中发起查询确认，其余返回远程错误。
		/// </summary>
		public XmlDocument Pay(string order_id, string subject, int money, int discountableMoney, string pay_Type, string auth_code,
			string rec_organ, string rec_device, string rec_man, string goods_info)
		{
			// Declared outside the try so the WebException handler can reuse the resolved type
			// when it falls back to querying.
			string pay_type = null;
			try
			{
				if (money <= 0)
				{
					return XMLResult.Faild("支付金额必须大于0", "参数错误");
				}
				if (string.IsNullOrWhiteSpace(auth_code))
				{
					return XMLResult.Faild("付款码不能为空", "参数错误");
				}

				string term_no = GetTermNo();
				if (string.IsNullOrEmpty(term_no))
				{
					return XMLResult.Faild("未配置终端号(term_no)，请检查门店支付配置（可用 JLPayV5\\device-add.bat 取号后配置）", "参数错误");
				}

				// 支付方式：优先用传入的 pay_Type(001微信/002支付宝/005银联)，否则按付款码前缀判别
				pay_type = MapPayType(pay_Type);
				// If pay_Type is not a known alias, the type comes from the auth code prefix. If
				// both fail, pay_type stays null and the later "pay_type ?? pay_Type" passes the
				// raw input to GetPaymentName.
				if (string.IsNullOrEmpty(pay_type))
				{
					pay_type = DetectPayType(auth_code.Trim());
				}

				// Optional text fields are cut by Truncate and sent as null when blank, while body
				// and attach get default text instead. total_fee is the integer amount formatted
				// invariantly, e.g. 1250 becomes "1250".
				MicroPayRequest micro = new MicroPayRequest
				{
					mch_id = channelConfig.mch_id,
					term_no = term_no,
					pay_type = pay_type,
					out_trade_no = order_id,
					body = Truncate(string.IsNullOrWhiteSpace(subject) ? "扫码消费" : subject, 128),
					attach = Truncate(string.IsNullOrWhiteSpace(goods_info) ? "商品" : goods_info, 500),
					total_fee = money.ToString(CultureInfo.InvariantCulture),
					auth_code = auth_code.Trim(),
					mch_create_ip = GetCreateIp(),
					remark = string.IsNullOrWhiteSpace(goods_info) ? null : Truncate(goods_info, 256),
					op_user_id = string.IsNullOrWhiteSpace(rec_man) ? null : Truncate(rec_man, 32),
					op_shop_id = string.IsNullOrWhiteSpace(rec_organ) ? null : Truncate(rec_organ, 32),
					device_info = string.IsNullOrWhiteSpace(rec_device) ? null : Truncate(rec_device, 32),
				};

				// An unsuccessful ApiResult is reported at once, with no follow-up query.
				ApiResult<OrderResponse> result = api.MicroPay(micro);
				if (!result.Success)
				{
					// 确定失败：直接返回错误
					return PlatformFailure(result.Msg);
				}

				OrderResponse data = result.Data;
				// For status "1" the thread blocks while polling. With the default 45 attempts
				// that is up to 44 two-second waits, about 88 seconds plus request time.
				if (data.status == "1")
				{
					// 支付中：条码被扫后需轮询查询最终结果
					return QueryPayment(order_id, pay_type ?? pay_Type, GetQueryNum());
				}
				else if (data.status == "2")
				{
					// pay_nd falls back to order_id when the platform returns no transaction id,
					// and money falls back to the requested amount when total_fee is blank.
					return XMLResult.Success(new XMLResData()
					{
						return_code = "SUCCESS",
						order_id = order_id,
						pay_nd = string.IsNullOrWhiteSpace(data.transaction_id) ? order_id : data.transaction_id,
						money = string.IsNullOrWhiteSpace(data.total_fee) ? money.ToString(CultureInfo.InvariantCulture) : data.total_fee,
						pay_info = channelConfig.channelName,
						payment = GetPaymentName(pay_type ?? pay_Type),
					});
				}
				else
				{
					return PlatformFailure("支付失败，订单状态：" + data.status + "，" + data.ret_msg);
				}
			}
			catch (WebException ex)
			{
				// After a network error the outcome is unknown, so the order is queried before any
				// result is returned rather than reported as failed.
				WeixinPayApiV3.Log.Error2(channelConfig.channelName, order_id + "======支付请求网络异常：" + ex.Status.ToString() + "，启动查询");
				try
				{
					return QueryPayment(order_id, pay_type ?? pay_Type, GetQueryNum());
				}
				catch (Exception qex)
				{
					// If polling itself ends in an exception, the caller is told to check later
					// instead of receiving a definite failure.
					WeixinPayApiV3.Log.Error2(channelConfig.channelName, order_id + "======支付查询异常：" + qex.Message);
					return XMLResult.Faild("支付请求网络异常，支付结果请稍后查询", "远程错误");
				}
			}
			catch (Exception ex)
			{
				WeixinPayApiV3.Log.Error2(channelConfig.channelName, order_id + "======支付异常：" + ex.Message);
				// The message joins the outer exception's text with the inner one's, if there is
				// an inner exception.
				return XMLResult.Faild(ex.Message + ex.InnerException?.Message, "支付方法内部错误");
			}
		}

		/// <summary>
		/// 查询支付结果
		/// </summary>
		public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ, string cpnID, string area)
		{
			try
			{
				// The query is by order id, and also by platform transaction id when pay_nd is not
				// blank.
				ApiResult<OrderResponse> result = api.OrderQuery(new OrderQueryRequest
				{
					mch_id = channelConfig.mch_id,
					out_trade_no = order_id,
					transaction_id = string.IsNullOrWhiteSpace(pay_nd) ? null : pay_nd,
				});
				if (!result.Success)
				{
					return PlatformFailure(result.Msg);
				}

				OrderResponse data = result.Data;
				if (data.status == "2")
				{
					return XMLResult.Success(new XMLResData()
					{
						return_code = "SUCCESS",
						order_id = order_id,
						pay_nd = string.IsNullOrWhiteSpace(data.transaction_id) ? order_id : data.transaction_id,
						money = data.total_fee,
						pay_info = channelConfig.channelName,
						payment = GetPaymentName(auth_type),
					});
				}
				else if (data.status == "1")
				{
					// A still-paying order returns a Success document, so callers must tell it
					// apart from a completed payment by return_code USER_PAYING.
					return XMLResult.Success(new XMLResData()
					{
						return_code = "USER_PAYING",
						MESSAGE = "等待付款",
						order_id = order_id,
						pay_nd = string.IsNullOrWhiteSpace(data.transaction_id) ? order_id : data.transaction_id,
						pay_info = channelConfig.channelName,
						payment = GetPaymentName(auth_type),
					});
				}
				else if (data.status == "6")
				{
					return PlatformFailure("订单关单中，请稍后查询");
				}
				else
				{
					return PlatformFailure("支付未完成，订单状态：" + data.status);
				}
			}
			catch (Exception ex)
			{
				return XMLResult.Faild(ex.Message, "查询方法内部错误");
			}
		}

		/// <summary>
		/// 退款
		/// </summary>
		public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type,
			string rec_organ, string rec_device, string rec_man, string reason)
		{
			try
			{
				if (refund_fee <= 0)
				{
					return XMLResult.Faild("退款金额必须大于0", "参数错误");
				}

				// refund_id becomes the refund's own out_trade_no. The original order is
				// referenced through ori_out_trade_no and, if given, pay_nd.
				ApiResult<RefundResponse> result = api.Refund(new RefundRequest
				{
					mch_id = channelConfig.mch_id,
					out_trade_no = refund_id,
					ori_out_trade_no = order_id,
					ori_transaction_id = string.IsNullOrWhiteSpace(pay_nd) ? null : pay_nd,
					total_fee = refund_fee.ToString(CultureInfo.InvariantCulture),
					remark = string.IsNullOrWhiteSpace(reason) ? null : Truncate(reason, 500),
					mch_create_ip = GetCreateIp(),
				});
				if (!result.Success)
				{
					return PlatformFailure(result.Msg);
				}

				RefundResponse data = result.Data;
				if (data.status == "2")
				{
					// The money reported is the requested refund_fee, not an amount read from the
					// platform.
					return XMLResult.Success(new XMLResData()
					{
						order_id = refund_id,
						pay_nd = string.IsNullOrWhiteSpace(data.transaction_id) ? refund_id : data.transaction_id,
						money = refund_fee.ToString(CultureInfo.InvariantCulture),
						pay_info = channelConfig.channelName + "退款",
						payment = GetPaymentName(auth_type),
					});
				}
				else if (data.status == "1")
				{
					// Status "1" polls by refund_id using the same attempt count as payment
					// polling.
					return QueryRefund(refund_id, refund_fee, auth_type, GetQueryNum());
				}
				else
				{
					return PlatformFailure("退款失败，退款状态：" + data.status + "，" + data.ret_msg);
				}
			}
			catch (WebException ex)
			{
				// Unlike Pay, a network error here returns a remote error without querying.
				WeixinPayApiV3.Log.Error2(channelConfig.channelName, order_id + "======退款请求网络异常：" + ex.Status.ToString());
				return XMLResult.Faild("退款请求网络异常，退款结果请稍后查询", "远程错误");
			}
			catch (Exception ex)
			{
				WeixinPayApiV3.Log.Error2(channelConfig.channelName, order_id + "======退款异常：" + ex.Message);
				return XMLResult.Faild(ex.Message + ex.InnerException?.Message, "退款方法内部错误");
			}
		}

		/// <summary>
		/// 关单（取消订单）。
		/// </summary>
		public XmlDocument Cancel(string order_id, string pay_nd)
		{
			try
			{
				// The cancel request gets its own id, derived from the order id by BuildCancelId.
				ApiResult<CancelResponse> result = api.Cancel(new CancelRequest
				{
					mch_id = channelConfig.mch_id,
					out_trade_no = BuildCancelId(order_id),
					ori_out_trade_no = order_id,
					ori_transaction_id = string.IsNullOrWhiteSpace(pay_nd) ? null : pay_nd,
					mch_create_ip = GetCreateIp(),
				});
				if (!result.Success)
				{
					return PlatformFailure(result.Msg);
				}

				CancelResponse data = result.Data;
				if (data.status == "2")
				{
					// When the platform returns no transaction id, pay_nd falls back to the
					// caller's value, which may be null.
					return XMLResult.Success(new XMLResData()
					{
						order_id = order_id,
						pay_nd = string.IsNullOrWhiteSpace(data.transaction_id) ? pay_nd : data.transaction_id,
						pay_info = channelConfig.channelName + "关闭",
						payment = channelConfig.channelName,
					});
				}
				else
				{
					return PlatformFailure("关单失败，状态：" + data.status + "，" + data.ret_msg);
				}
			}
			catch (WebException ex)
			{
				WeixinPayApiV3.Log.Error2(channelConfig.channelName, order_id + "======关单请求网络异常：" + ex.Status.ToString());
				return XMLResult.Faild("关单请求网络异常，关单结果请稍后查询", "远程错误");
			}
			catch (Exception ex)
			{
				WeixinPayApiV3.Log.Error2(channelConfig.channelName, order_id + "======关单异常：" + ex.Message);
				return XMLResult.Faild(ex.Message + ex.InnerException?.Message, "关单方法内部错误");
			}
		}

		public XmlDocument BalanceQuery(string order_id, string rec_organ, string CardId, string OldPwd)
		{
			// Returns the same failure whatever the arguments.
			return XMLResult.Faild("该渠道不支持余额查询", "参数错误");
		}

		/// <summary>
		/// 按订单号查询支付结果，用于扫码枪支付（条码付款）。查询失败或支付中时按 queryNum 反复查询。
		/// </summary>
		private XmlDocument QueryPayment(string orderId, string auth_type, int queryNum = 1)
		{
			// Each attempt makes one OrderQuery. An exception, an unsuccessful result or status
			// "1" triggers a two-second sleep and a recursive call with queryNum minus one, so
			// queryNum bounds the attempts. For example, queryNum 3 queries roughly at 0, 2 and 4
			// seconds.
			ApiResult<OrderResponse> result;
			try
			{
				result = api.OrderQuery(new OrderQueryRequest
				{
					mch_id = channelConfig.mch_id,
					out_trade_no = orderId,
				});
			}
			catch (Exception)
			{
				// On the last attempt the exception propagates to the caller instead of becoming
				// an XML failure.
				if (queryNum <= 1)
				{
					throw;
				}
				Thread.Sleep(QueryIntervalMilliseconds);
				return QueryPayment(orderId, auth_type, queryNum - 1);
			}

			if (!result.Success)
			{
				if (queryNum > 1)
				{
					Thread.Sleep(QueryIntervalMilliseconds);
					return QueryPayment(orderId, auth_type, queryNum - 1);
				}
				return PlatformFailure(result.Msg);
			}

			OrderResponse data = result.Data;
			// On the last attempt a status of "1" is not retried and falls through to the failure
			// below.
			if (data.status == "1" && queryNum > 1)
			{
				// 条码被扫后支付中，继续轮询
				Thread.Sleep(QueryIntervalMilliseconds);
				return QueryPayment(orderId, auth_type, queryNum - 1);
			}

			// Every status other than "2" becomes a failure, including a final "1".
			if (data.status != "2")
			{
				return PlatformFailure("支付未完成，订单状态：" + data.status);
			}

			return XMLResult.Success(new XMLResData()
			{
				return_code = "SUCCESS",
				order_id = orderId,
				pay_nd = string.IsNullOrWhiteSpace(data.transaction_id) ? orderId : data.transaction_id,
				money = data.total_fee,
				pay_info = channelConfig.channelName,
				payment = GetPaymentName(auth_type),
			});
		}

		/// <summary>
		/// 按退款单号查询退款结果。第三方还在处理中时会反复查询。
		/// </summary>
		private XmlDocument QueryRefund(string refundId, int refundFee, string auth_type, int queryNum = 1)
		{
			// Follows the same retry scheme as QueryPayment but calls RefundQuery by refund id. An
			// exception on the last attempt is rethrown.
			ApiResult<RefundResponse> result;
			try
			{
				result = api.RefundQuery(new RefundQueryRequest
				{
					mch_id = channelConfig.mch_id,
					out_trade_no = refundId,
				});
			}
			catch (Exception)
			{
				if (queryNum <= 1)
				{
					throw;
				}
				Thread.Sleep(QueryIntervalMilliseconds);
				return QueryRefund(refundId, refundFee, auth_type, queryNum - 1);
			}

			if (!result.Success)
			{
				if (queryNum > 1)
				{
					Thread.Sleep(QueryIntervalMilliseconds);
					return QueryRefund(refundId, refundFee, auth_type, queryNum - 1);
				}
				return PlatformFailure(result.Msg);
			}

			RefundResponse data = result.Data;
			if (data.status == "1" && queryNum > 1)
			{
				Thread.Sleep(QueryIntervalMilliseconds);
				return QueryRefund(refundId, refundFee, auth_type, queryNum - 1);
			}

			// Besides the status, the failure text also carries the platform's ret_msg.
			if (data.status != "2")
			{
				return PlatformFailure("退款未成功，退款状态：" + data.status + "，" + data.ret_msg);
			}

			// money echoes refundFee as passed in by Refund.
			return XMLResult.Success(new XMLResData()
			{
				order_id = refundId,
				pay_nd = string.IsNullOrWhiteSpace(data.transaction_id) ? refundId : data.transaction_id,
				money = refundFee.ToString(CultureInfo.InvariantCulture),
				pay_info = channelConfig.channelName + "退款",
				payment = GetPaymentName(auth_type),
			});
		}

		/// <summary> 终端号：取渠道补丁配置的 term_no </summary>
		private string GetTermNo()
		{
			// A blank or whitespace-only term_no counts as missing and yields null, which Pay
			// rejects before calling the platform.
			if (!string.IsNullOrWhiteSpace(channelConfig.term_no))
			{
				return channelConfig.term_no.Trim();
			}
			return null;
		}

		/// <summary>
		/// Every platform-side failure gets the same prefix and the same "远程错误" category.
		/// </summary>
		private static XmlDocument PlatformFailure(string message)
		{
			return XMLResult.Faild("三方错误：" + message, "远程错误");
		}

		/// <summary> 获取客户端IP。优先取补丁 mch_create_ip </summary>
		private string GetCreateIp()
		{
			// A configured IP wins. Otherwise the address comes from IPHelper.getIPAddr(null).
			if (!string.IsNullOrWhiteSpace(channelConfig.mch_create_ip))
			{
				return channelConfig.mch_create_ip.Trim();
			}
			return IPHelper.getIPAddr(null);
		}

		/// <summary>
		/// 支付方式映射。001微信 → wxpay；002支付宝 → alipay；005云闪付 → unionpay
		/// </summary>
		private static string MapPayType(string pay_Type)
		{
			if (string.IsNullOrWhiteSpace(pay_Type))
			{
				return null;
			}
			// Matching uses the trimmed, lower-cased value, so " WX " and "WeChat" both map to
			// wxpay. Numeric codes are accepted with or without the 42 prefix.
			switch (pay_Type.Trim().ToLowerInvariant())
			{
				case "001":
				case "42001":
				case "wxpay":
				case "weixin":
				case "wechat":
				case "wx":
					return "wxpay";
				case "002":
				case "42002":
				case "alipay":
					return "alipay";
				case "005":
				case "42005":
				case "union":
				case "unionpay":
					return "unionpay";
				default:
					return null;
			}
		}

		/// <summary>
		/// 按付款码前缀判别支付方式：
		/// 支付宝 25-30（长度16-24）；微信 10-15（长度18）；银联 62/63/64（长度16-19）。
		/// </summary>
		private static string DetectPayType(string authCode)
		{
			if (string.IsNullOrWhiteSpace(authCode) || authCode.Length < 2)
			{
				return null;
			}
			// The two-character prefix plus a comma is looked up in comma-separated lists, so "13"
			// is found as "13," in the WeChat list.
			string pref = authCode.Substring(0, 2) + ",";
			int len = authCode.Length;
			// For example, an 18-character code starting "13" gives wxpay. The same prefix with 17
			// characters matches no branch and gives null.
			if (len == 18 && "10,11,12,13,14,15,".IndexOf(pref, StringComparison.Ordinal) != -1)
			{
				return "wxpay";
			}
			// Accepts lengths 16 through 24.
			if (len > 15 && len < 25 && "25,26,27,28,29,30,".IndexOf(pref, StringComparison.Ordinal) != -1)
			{
				return "alipay";
			}
			// The three prefix lists share no entry, so at most one branch can match a given code.
			if (len >= 16 && len <= 19 && "62,63,64,".IndexOf(pref, StringComparison.Ordinal) != -1)
			{
				return "unionpay";
			}
			return null;
		}

		/// <summary>
		/// 用接口支付类型解析渠道支付名
		/// </summary>
		private string GetPaymentName(string auth_type)
		{
			// Aliases are normalised, so "wx", "001" and "42001" all read the payment name for
			// "001". Unknown values go to GetPayment unchanged, including Pay's raw pay_Type
			// fallback.
			string pay_type = MapPayType(auth_type);
			if (pay_type == "wxpay")
			{
				return channelConfig.GetPayment("001");
			}
			if (pay_type == "alipay")
			{
				return channelConfig.GetPayment("002");
			}
			if (pay_type == "unionpay")
			{
				return channelConfig.GetPayment("005");
			}
			return channelConfig.GetPayment(auth_type);
		}

		/// <summary>
		/// 关单（取消）请求号。取原订单号前30位，追加标识
		/// </summary>
		private static string BuildCancelId(string order_id)
		{
			// A null order id yields just "CX". A 35-character id becomes its first 30 characters
			// plus "CX" (32 characters), and a 12-character id becomes 14.
			string id = order_id ?? string.Empty;
			return id.Length <= 30 ? id + "CX" : id.Substring(0, 30) + "CX";
		}

		/// <summary>
		/// 取最大查询次数，读配置文件（默认45次，间隔2秒，约1.5分钟）
		/// </summary>
		private static int GetQueryNum()
		{
			// A missing, non-numeric, zero or negative LMPollingTimes setting falls back to 45
			// attempts.
			string value = System.Configuration.ConfigurationManager.AppSettings["LMPollingTimes"];
			if (!int.TryParse(value, out int queryNum) || queryNum <= 0)
			{
				return 45;
			}
			return queryNum;
		}

		/// <summary>
		/// 截断字符串
		/// </summary>
		private static string Truncate(string value, int maxLength)
		{
			// Null or empty input is returned as is. Lengths count UTF-16 characters, e.g.
			// Truncate("abcdef", 4) gives "abcd".
			if (string.IsNullOrEmpty(value) || value.Length <= maxLength)
			{
				return value;
			}
			return value.Substring(0, maxLength);
		}

	}
}
