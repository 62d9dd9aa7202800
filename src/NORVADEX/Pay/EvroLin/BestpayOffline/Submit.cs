/*
 * Connects the till's pay, query, refund and cancel calls to the offline gateway through an Api
 * instance, and turns each outcome into an XmlDocument via XMLResult. The constructor decrypts an
 * XML config and picks the merchant number, optionally by device or store code from a CodeRelation
 * list. It also fixes the trade date that later queries and refunds send. Pay and Refund hand
 * pending results to polling loops in Inquire and RefundInquire, which repeat the query every
 * three seconds up to a configured count. The public methods catch exceptions and return failure
 * documents; the constructor logs and rethrows.
 */
using System;
using System.Xml;
using System.Configuration;
using System.Xml.Linq;
using PayBLL;
using PayBLL._Base;
using Common;
using NORVADEX.Pay.EvroLin.BestpayOffline.Model;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;

namespace NORVADEX.Pay.EvroLin.BestpayOffline
{
    /// <summary>
    /// 翼支付线下 支付操作类
    /// </summary>
    public class Submit
    {
        /// <summary>
        /// Holds the certificate and HTTP client used by every operation on this instance.
        /// </summary>
        private Api _api;
        /// <summary>
        /// Day the order was paid, sent as its trade date: the Dt (yyyyMMdd) of the pay record JSON
        /// the till hands back, or without one the day this instance is made (the day of a Pay).
        /// </summary>
        private DateTime _tradeDate = DateTime.Today;
        private bool _isProduction;
        private string _outTradeNoForRefund;
        /// <summary>
        /// Passed to Api and sent as the signType field of every request.
        /// </summary>
        string signType = "S002";
        /// <summary>
        /// Chooses the payment label format in GetPayType. The constructor sets "1" when the config
        /// element is missing or empty.
        /// </summary>
        string isacronym = "";

        public Submit(string filename, string rec_organ, string rec_device, string payRcdjson = null)
        {
            try
            {
                // A null decryption result aborts construction through the catch below.
                XElement v_ele = Utils.FileEncrypt.DecryptFile(filename, GetSystemInfo.GetMacAddress());
                if (v_ele == null)
                {
                    throw new Exception("BestpayOffline 配置文件解密失败");
                }

                var merchantNo = v_ele.Element("merchantNo")?.Value?.Trim();
                var institutionCode = v_ele.Element("institutionCode")?.Value?.Trim();
                var certPath = v_ele.Element("certPath")?.Value?.Trim();
                var certPassword = v_ele.Element("certPassword")?.Value?.Trim();
                var signMerchantNo = v_ele.Element("signMerchantNo")?.Value?.Trim();
                var baseUrl = v_ele.Element("url")?.Value?.Trim();
                // A whitespace-only value is not empty before Trim, so it becomes "". GetPayType
                // then takes its prefixed branch, the same as "0".
                isacronym = v_ele.Element("isacronym") == null ? "1" : string.IsNullOrEmpty(v_ele.Element("isacronym").Value) ? "1" : v_ele.Element("isacronym").Value.Trim();

                string codeRelation = v_ele.Element("CodeRelation")?.Value?.Trim();
                if (!string.IsNullOrEmpty(codeRelation))
                {
                    // Device codes win over store codes: when entries exist for both rec_device
                    // and rec_organ, the device's merchant number is used. An empty list or a JSON
                    // null leaves match null and throws.
                    var relations = JsonConvert.DeserializeObject<List<BestpayOfflineCodeRelation>>(codeRelation);
                    var match = relations?.FirstOrDefault(x => x.Code == rec_device)
                              ?? relations?.FirstOrDefault(x => x.Code == rec_organ);
                    if (match == null)
                    {
                        throw new Exception("[翼支付线下] 未找到机器号" + rec_device + "或门店" + rec_organ + "的商户配置，请联系支付配置人员");
                    }
                    // Only merchantNo is replaced; every other setting still comes from the config
                    // file.
                    merchantNo = match.MerchantNo;
                }
                // This check runs after the replacement, so a matched entry with a blank
                // MerchantNo also fails here.
                if (string.IsNullOrWhiteSpace(merchantNo) || string.IsNullOrWhiteSpace(certPath))
                {
                    throw new Exception("BestpayOffline 初始化异常：merchantNo 或 certPath 不能为空");
                }

                // rec_device becomes the terminalCode sent with payments; creating Api loads the
                // certificate and can throw.
                _api = new Api(merchantNo, institutionCode, certPath, certPassword, signMerchantNo, signType, rec_device, baseUrl);
                // A non-empty Dt must be exactly in yyyyMMdd form, for example eight digits; any
                // other value makes ParseExact throw and construction fail.
                var dt = string.IsNullOrEmpty(payRcdjson) ? null : JsonConvert.DeserializeObject<PayRecord.PayRcdjson>(payRcdjson)?.Dt;
                if (!string.IsNullOrEmpty(dt)) _tradeDate = DateTime.ParseExact(dt, "yyyyMMdd", null);
            }
            catch (Exception ex)
            {
                LoggerHelper.PayLog("BestpayOffline", "构造函数初始化异常：" + ex.Message);
                // A bare throw keeps the original exception and stack trace for the caller after
                // logging.
                throw;
            }
        }

        public XmlDocument Pay(string order_id, string subject, int money, int discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info)
        {
            try
            {
                // The amount is widened to long unchanged; auth_code is sent as mediumNo and
                // rec_man as the operator.
                var response = _api.AggregatePay(order_id, (long)money, auth_code, subject, rec_man);

                if (response == null)
                {
                    return XMLResult.Faild("翼支付返回空响应", "支付失败");
                }

                // Both Success and a Result are required. A Success whose status is neither
                // SUCCESS nor WAITFORPAY falls through to the failure below.
                if (response.Success && response.Result != null)
                {
                    if (response.Result.TradeStatus == "SUCCESS")
                    {
                        // pay_nd and money come from the gateway's answer, not from the request
                        // arguments.
                        XMLResData v_data = new XMLResData
                        {
                            order_id = order_id,
                            pay_nd = response.Result.TradeNo,
                            money = response.Result.TradeAmt.ToString(),
                            payment = GetPayType(response.Result.TradeType),
                            pay_info = "翼支付线下"
                        };
                        return XMLResult.Success(v_data, "");
                    }
                    else if (response.Result.TradeStatus == "WAITFORPAY")
                    {
                        // A pending payment is settled by polling Inquire, and its success,
                        // failure or timeout document becomes this Pay's result.
                        return Inquire(order_id, response.Result.TradeNo, rec_organ, true);
                    }
                }

                // The message is ErrorCode, a dash, then ErrorMsg; when both are null it is just
                // "-".
                return XMLResult.Faild(response?.ErrorCode + "-" + response?.ErrorMsg, "支付失败");
            }
            catch (Exception ex)
            {
                return XMLResult.Faild(ex.Message, "支付方法内部错误");
            }
        }

        public XmlDocument Inquire(string order_id, string pay_nd, string rec_organ, bool islun = false)
        {
            try
            {
                if (islun)
                {
                    // The attempt count comes from the LMPollingTimes app setting, or 45 when it
                    // is unset or empty. A non-numeric value throws and ends in the internal-error
                    // result. Zero or less skips the loop and goes straight to the timeout result.
                    int i = Convert.ToInt32(string.IsNullOrEmpty(ConfigurationManager.AppSettings["LMPollingTimes"]) ? "45" : ConfigurationManager.AppSettings["LMPollingTimes"]);
                    while (i > 0)
                    {
                        // Each query is keyed by order_id and _tradeDate. WAITFORPAY is read from
                        // Result even when Success is false.
                        var response = _api.TradeQuery(order_id, _tradeDate);
                        if (response.Success && response.Result?.TradeStatus == "SUCCESS")
                        {
                            return XMLResult.Success(new XMLResData
                            {
                                order_id = order_id,
                                pay_nd = response.Result.TradeNo,
                                money = response.Result.TradeAmt.ToString(),
                                payment = GetPayType(response.Result.TradeType),
                                pay_info = "翼支付线下"
                            }, "");
                        }
                        else if (response.Result?.TradeStatus == "WAITFORPAY")
                        {
                            // Only WAITFORPAY uses up an attempt and waits 3000 ms, so the default
                            // 45 attempts wait up to 135 s plus request time; any other state ends
                            // the loop at once.
                            i--;
                            System.Threading.Thread.Sleep(3000);
                        }
                        else
                        {
                            return XMLResult.Faild(response?.ErrorCode + "-" + response?.ErrorMsg, "查询失败");
                        }
                    }
                    return XMLResult.Faild("超过查询次数", "查询超时");
                }
                else
                {
                    // A single query without polling, so a still-pending order returns the failure
                    // document.
                    var response = _api.TradeQuery(order_id, _tradeDate);
                    if (response.Success && response.Result?.TradeStatus == "SUCCESS")
                    {
                        return XMLResult.Success(new XMLResData
                        {
                            order_id = order_id,
                            pay_nd = response.Result.TradeNo,
                            money = response.Result.TradeAmt.ToString(),
                            payment = GetPayType(response.Result.TradeType),
                            pay_info = "翼支付线下"
                        }, "");
                    }
                    return XMLResult.Faild(response?.ErrorCode + "-" + response?.ErrorMsg, "查询失败");
                }
            }
            catch (Exception ex)
            {
                return XMLResult.Faild(ex.Message, "查询方法内部错误");
            }
        }

        public XmlDocument RefundInquire(string order_id, string tradeNo)
        {
            try
            {
                // The polling count follows the same LMPollingTimes rules as Inquire.
                int i = Convert.ToInt32(string.IsNullOrEmpty(ConfigurationManager.AppSettings["LMPollingTimes"]) ? "45" : ConfigurationManager.AppSettings["LMPollingTimes"]);
                while (i > 0)
                {
                    // _tradeDate is sent as the original trade day. The reply lists refunds for
                    // the order, and the one whose TradeNo equals the tradeNo handed over by
                    // Refund is chosen.
                    var response = _api.RefundQuery(order_id, _tradeDate);
                    // A null Result list throws here and ends as the internal-error result. When
                    // no entry matches, result is null and the failure document below is returned.
                    var result = response.Result.FirstOrDefault(r => r.TradeNo == tradeNo);
                    if (response.Success && result?.TradeStatus == "SUCCESS")
                    {
                        return XMLResult.Success(new XMLResData
                        {
                            order_id = order_id,
                            pay_nd = result.TradeNo,
                            money = result.TradeAmt.ToString(),
                            payment = GetPayType(result.TradeType),
                            pay_info = "翼支付线下"
                        }, "");
                    }
                    else if (result?.TradeStatus == "WAITFORPAY")
                    {
                        i--;
                        System.Threading.Thread.Sleep(3000);
                    }
                    else
                    {
                        return XMLResult.Faild(response?.ErrorCode + "-" + response?.ErrorMsg, "退款查询失败");
                    }
                }
                return XMLResult.Faild("超过查询次数", "退款查询超时");
            }
            catch (Exception ex)
            {
                return XMLResult.Faild(ex.Message, "退款查询方法内部错误");
            }
        }

        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            try
            {
                // refund_id is the refund request number, refund_fee is the amount and _tradeDate
                // is the original trade day. A refund on a later day therefore needs this Submit
                // built with the pay record's Dt.
                var response = _api.Refund(order_id, refund_id, (long)refund_fee, reason, _tradeDate);

                if (response == null)
                {
                    return XMLResult.Faild("翼支付退款返回空响应", "退款失败");
                }

                if (response.Success)
                {
                    if (response.Result != null && response.Result.TradeStatus == "SUCCESS")
                    {
                        // The reported money is the money argument, not refund_fee, and pay_nd is
                        // refund_id. For money 1000 and refund_fee 300, the document shows 1000.
                        XMLResData v_data = new XMLResData
                        {
                            order_id = order_id,
                            pay_nd = refund_id,
                            money = money.ToString(),
                            payment = GetPayType(response.Result.TradeType),
                            pay_info = "翼支付退款"
                        };
                        return XMLResult.Success(v_data, "");
                    }
                    else if (response.Result.TradeStatus == "WAITFORPAY")
                    {
                        // A pending refund is followed up by RefundInquire, which uses the
                        // gateway's TradeNo to find it in the refund list.
                        return RefundInquire(order_id, response.Result.TradeNo);
                    }
                }

                return XMLResult.Faild(response.ErrorCode + "-" + response.ErrorMsg, "退款失败");
            }
            catch (Exception ex)
            {
                return XMLResult.Faild(ex.Message, "退款方法内部错误");
            }
        }

        public XmlDocument Cancel(string order_id, string pay_nd)
        {
            try
            {
                // The request number is CANCEL followed by the local time down to the second, in
                // yyyyMMddHHmmss digits.
                string cancelOrderNo = $"CANCEL{DateTime.Now:yyyyMMddHHmmss}";
                var resStr = _api.Cancel(order_id, cancelOrderNo, "用户取消");
                LoggerHelper.PayLog("BestpayOffline", "撤销结果: " + resStr);
                // A Success document here only means no exception was thrown; the gateway's raw
                // reply is logged and placed in MESSAGE for the caller to judge.
                XMLResData v_data = new XMLResData
                {
                    order_id = order_id,
                    pay_nd = pay_nd,
                    payment = "翼支付线下撤销",
                    MESSAGE = resStr
                };
                return XMLResult.Success(v_data, "");
            }
            catch (Exception ex)
            {
                return XMLResult.Faild(ex.Message, "撤销内部错误");
            }
        }

        #region 工具方法
        /// <summary>
        /// Unknown or null type codes map to 其他. For example, TENPAY gives 天翼微信 when isacronym is
        /// "0" or empty, 微信 with "1" and 翼支付 with "2". Any other isacronym string is returned
        /// itself as the label.
        /// </summary>
        private string GetPayType(string payType)
        {
            string t_name = "";
            switch (payType)
            {
                case "BESTPAY": t_name = "翼支付"; break;
                case "ALIPAY": t_name = "支付宝"; break;
                case "TENPAY": t_name = "微信"; break;
                case "QUICKPASS": t_name = "云闪付"; break;
                case "ECNY": t_name = "货币"; break;
                default: t_name = "其他"; break;
            }

            if (isacronym == "0" || string.IsNullOrEmpty(isacronym))
            {
                return "天翼" + t_name;
            }
            else if (isacronym == "1")
            {
                return t_name;
            }
            else if (isacronym == "2")
            {
                return "翼支付";
            }
            else
            {
                return isacronym;
            }
        }
        #endregion
    }
}
