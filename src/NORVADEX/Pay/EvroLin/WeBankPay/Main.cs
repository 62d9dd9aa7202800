/*
 * Wraps the bank's order endpoints for the cashier: pay, query, refund, cancel, a phone lookup and
 * a status-and-amount report. Each one answers with the XML string built by Helper.BuildResult.
 * The constructor loads config once, and every method reads that shared value; when it is null,
 * the method returns EXCEPTION without any network call. Each call puts its fields in a
 * SortedDictionary, signs them with MakeSign and the salt, adds "sign", encodes them with
 * BuildRequest, and posts them with PostMoths to config.Url plus an endpoint path. The JSON answer
 * is read into ResultModel. An is_success of "N" becomes EXCEPTION; otherwise result.data is
 * parsed into an item whose status picks the return code.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using NORVADEX.Pay.EvroLin.NoPay;
using NORVADEX.Pay.EvroLin.PayRecord;

namespace NORVADEX.Pay.EvroLin.WeBankPay
{
    /// <summary>
    /// Bank payment facade. Every method returns the JSON produced by Helper.BuildResult with
    /// company "WeBank", and a null config yields EXCEPTION "配置初始化失败".
    /// </summary>
    public class Main
    {
        /// <summary>
        /// 初始化配置
        /// </summary>
        Entities.Config config { get; set; }
        /// <summary>
        /// 初始化名称
        /// </summary>
        /// <param name="filename"></param>
        public Main(string filename)
        {
            // If InitConfig leaves config null, each method reports the failure instead of
            // throwing.
            config = Helper.InitConfig(filename);
        }

        /// <summary>
        /// 消费
        /// </summary>
        /// <param name="orderno">订单号</param>
        /// <param name="amt">实付总额，单位为分</param>
        /// <param name="authcode">刷卡付授权码</param>
        /// <param name="organ">机构号</param>
        /// <param name="device">设备号</param>
        /// <param name="subject">交易商品名</param>
        /// <param name="other">其他信息</param>
        /// <returns></returns>
        public string Pay(string orderno, long amt, string authcode, string organ, string device, string subject, string other)
        {
            // request and response are declared outside the try block, so the catch can append
            // whatever had been built or received before the failure.
            string request = string.Empty;
            string SubMermer = string.Empty;
            string response = string.Empty;
            if (config == null)
            {
                // No request is built or sent when the configuration could not be loaded.
                return Helper.BuildResult(new PayModel.ResultInfo()
                {
                    company = "WeBank",
                    return_code = "EXCEPTION",
                    return_msg = "配置初始化失败"
                });
            }
            try
            {
                try
                {
                    // Looks up the sub-merchant for this organ in the JSON list held in
                    // config.SysOrgan. A missing or unparsable list, or no matching organ, is
                    // swallowed here and leaves SubMermer empty.
                    SubMermer = Newtonsoft.Json.JsonConvert.DeserializeObject<List<OrganInfo>>(config.SysOrgan).Where(p => p.Organ == organ).FirstOrDefault().subMer;
                }
                catch
                {

                }
                // The sorted dictionary hands the parameters to MakeSign in key order. Adding the
                // same key twice throws.
                System.Collections.Generic.SortedDictionary<string, string> parms = new System.Collections.Generic.SortedDictionary<string, string>();
                // InitConfig guarantees these config values are non-empty, so they always take
                // part in the signature.
                parms.Add("contract_id", config.Contract_id);
                parms.Add("merchant_no", config.Merchant_no);
                // A null or empty orderno, authcode, device, subject or other is left out of the
                // signature by MakeSign. BuildRequest still sends it as an empty field.
                parms.Add("order_no", orderno);
                // amt is in fen and is sent in yuan with two decimals, so 1234 becomes "12.34".
                // The "f2" format uses the current culture's decimal separator.
                parms.Add("total_amt", (Convert.ToDouble(amt) / 100).ToString("f2"));
                parms.Add("auth_code", authcode);
                parms.Add("term_no", device);
                // subject is sent twice, as trade_name and as trade_desc, and both copies are
                // signed.
                parms.Add("trade_name", subject);
                parms.Add("trade_desc", subject);
                parms.Add("extra_info", other);
                // Exactly one of out_submer and sub_mer is sent. The raw organ is the fallback
                // when no sub-merchant was found.
                if (string.IsNullOrEmpty(SubMermer))
                {
                    // The raw organ value is sent as out_submer.
                    parms.Add("out_submer", organ);
                }
                else
                {
                    // The sub-merchant found in SysOrgan is sent under sub_mer.
                    parms.Add("sub_mer", SubMermer);
                }

                // The signature covers only the parameters present at this point. Any parameter
                // added after this line is sent unsigned.
                string sign = Helper.MakeSign(parms, config.Webank_salt);

                // Adding "sign" after signing is required. MakeSign would skip this key anyway,
                // but adding it earlier would not change the signature.
                parms.Add("sign", sign);
                request = Helper.BuildRequest(parms);

                Submit.Log("WebBankPay", "request--" + request);

                // The path is appended to config.Url, whose trailing slash InitConfig already
                // removed.
                response = Helper.PostMoths(config.Url + "/cbats_epre/order/pay", request, config.P12Path, config.Password);

                Submit.Log("WebBankPay", "response--" + response);

                // An answer that is not JSON, including the text PostMoths returns on a transport
                // failure if it cannot be read as ResultModel, throws here and is reported by the
                // outer catch.
                PayModel.WebBankPayModel.ResultModel result = Newtonsoft.Json.JsonConvert.DeserializeObject<PayModel.WebBankPayModel.ResultModel>(response);

                // Only "N" is treated as a business failure; any other value goes on to read
                // result.data.
                if (result.is_success == "N")
                {
                    // The failure message carries the serialized request parameters along with the
                    // bank's error text.
                    return Helper.BuildResult(new PayModel.ResultInfo()
                    {
                        company = "WeBank",
                        return_code = "EXCEPTION",
                        return_msg = result.error_desc + Newtonsoft.Json.JsonConvert.SerializeObject(parms)
                    });
                }

                // data is turned back into JSON text and parsed a second time into the typed
                // PayItem.
                PayModel.WebBankPayModel.PayItem item = Newtonsoft.Json.JsonConvert.DeserializeObject<PayModel.WebBankPayModel.PayItem>(result.data.ToString());

                // Status "0" means paid, "2" or "3" means the customer is still paying and should
                // be queried later, and anything else is reported as FAIL with empty ids.
                if (item.status == "0")
                {
                    // order_id echoes the caller's order number, and pay_nd carries the bank's
                    // tran_id, which the caller can pass to Serch, Refund or Cancel.
                    return Helper.BuildResult(new PayModel.ResultInfo()
                    {
                        company = "WeBank",
                        return_code = "SUCCESS",
                        return_msg = "消费成功",
                        order_id = orderno,
                        pay_nd = item.tran_id
                    });
                }
                else if (item.status == "2" || item.status == "3")
                {
                    // The same order and transaction ids are returned as for a success, so the
                    // caller can poll with Serch.
                    return Helper.BuildResult(new PayModel.ResultInfo()
                    {
                        company = "WeBank",
                        return_code = "USER_PAYING",
                        return_msg = "等待支付",
                        order_id = orderno,
                        pay_nd = item.tran_id
                    });
                }
                else
                {
                    // Any tran_id the bank returned is dropped, and both ids are sent back empty.
                    return Helper.BuildResult(new PayModel.ResultInfo()
                    {
                        company = "WeBank",
                        return_code = "FAIL",
                        return_msg = "支付失败",
                        order_id = string.Empty,
                        pay_nd = string.Empty
                    });
                }
            }
            catch (Exception ex)
            {
                // Unlike the other methods, this catch reports the whole exception, not only its
                // Message. The result has the form " <exception>+<request>+<response>", and either
                // of the last two is empty if the failure came before it was set.
                PayModel.ResultInfo result1 = new PayModel.ResultInfo();
                result1.company = "WeBank";
                result1.return_code = "EXCEPTION";
                // Any exception, including a null result or null data, returns the full exception
                // text plus the raw request and response.
                result1.return_msg = " " + ex.ToString() + "+" + request + "+" + response;
                return Helper.BuildResult(result1);
            }
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="paynd">支付订单号</param>
        /// <param name="orderno">销售单号</param>
        /// <returns></returns>
        public string Serch(string paynd, string orderno, ref NORVADEX.Pay.EvroLin.PayRecord.QueryRecord pr)
        {
            // request is kept only for logging. On failure the catch reports just ex.Message.
            string request = string.Empty;
            if (config == null)
            {
                // With no configuration, nothing is sent and the pr argument is left untouched.
                return Helper.BuildResult(new PayModel.ResultInfo()
                {
                    company = "WeBank",
                    return_code = "EXCEPTION",
                    return_msg = "配置初始化失败"
                });
            }
            try
            {
                // All four parameters are signed even when one of them is empty.
                System.Collections.Generic.SortedDictionary<string, string> parms = new System.Collections.Generic.SortedDictionary<string, string>()
                {
                    {"contract_id",config.Contract_id },
                    {  "merchant_no",config.Merchant_no },
                    {"tran_id",paynd },
                    {"order_no",orderno }
                };
                // An empty paynd or orderno is left out of the signature by MakeSign, but
                // BuildRequest still sends it as an empty field.
                string sign = Helper.MakeSign(parms, config.Webank_salt);
                parms.Add("sign", sign);
                request = Helper.BuildRequest(parms);
                // Unlike Pay, the request and response are logged without a "request--" or
                // "response--" prefix.
                Submit.Log("WebBankPay", request);

                // The query goes to the order/query path on the same configured base URL.
                string response = Helper.PostMoths(config.Url + "/cbats_epre/order/query", request, config.P12Path, config.Password);

                Submit.Log("WebBankPay", response);


                PayModel.WebBankPayModel.ResultModel result = Newtonsoft.Json.JsonConvert.DeserializeObject<PayModel.WebBankPayModel.ResultModel>(response);

                // Any is_success value other than "N" goes on to read result.data.
                if (result.is_success == "N")
                {
                    return Helper.BuildResult(new PayModel.ResultInfo()
                    {
                        company = "WeBank",
                        return_code = "EXCEPTION",
                        return_msg = result.error_desc
                    });
                }

                // data is re-serialized and parsed into SerchItem.
                PayModel.WebBankPayModel.SerchItem item = Newtonsoft.Json.JsonConvert.DeserializeObject<PayModel.WebBankPayModel.SerchItem>(result.data.ToString());

                // Statuses map to return codes exactly as in Pay.
                if (item.status == "0")
                {
                    return Helper.BuildResult(new PayModel.ResultInfo()
                    {
                        company = "WeBank",
                        return_code = "SUCCESS",
                        return_msg = "消费成功",
                        order_id = orderno,
                        pay_nd = item.tran_id
                    });
                }
                else if (item.status == "2" || item.status == "3")
                {
                    return Helper.BuildResult(new PayModel.ResultInfo()
                    {
                        company = "WeBank",
                        return_code = "USER_PAYING",
                        return_msg = "等待支付",
                        order_id = orderno,
                        pay_nd = item.tran_id
                    });
                }
                else
                {
                    // Both ids are blanked on failure, as in Pay.
                    return Helper.BuildResult(new PayModel.ResultInfo()
                    {
                        company = "WeBank",
                        return_code = "FAIL",
                        return_msg = "支付失败",
                        order_id = string.Empty,
                        pay_nd = string.Empty
                    });
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is returned, with no request or response text.
                return Helper.BuildResult(new PayModel.ResultInfo()
                {
                    company = "WeBank",
                    return_code = "EXCEPTION",
                    return_msg = ex.Message
                });
            }
        }

        /// <summary>
        /// 退款
        /// </summary>
        /// <param name="refundno">退款订单号</param>
        /// <param name="paynd">支付订单号</param>
        /// <param name="orderno">销售单号</param>
        /// <param name="amt">金额</param>
        /// <param name="remark">退款原因</param>
        /// <returns></returns>
        public string Refund(string refundno, string paynd, string orderno, long amt, string remark)
        {
            string request = string.Empty;
            if (config == null)
            {
                return Helper.BuildResult(new PayModel.ResultInfo()
                {
                    company = "WeBank",
                    return_code = "EXCEPTION",
                    return_msg = "配置初始化失败"
                });
            }
            try
            {
                // These five fields and the two added below are all signed together in key order,
                // except any that are empty.
                System.Collections.Generic.SortedDictionary<string, string> parms = new System.Collections.Generic.SortedDictionary<string, string>()
                {
                    {"contract_id",config.Contract_id },
                    {"merchant_no",config.Merchant_no },
                    {"ori_tran_id",paynd },
                    {"ori_order_no",orderno },
                    {"refund_no",refundno }
                };
                // amt is in fen, so 500 becomes "5.00". The two added fields are signed because
                // they are added before MakeSign runs.
                parms.Add("total_amt", (Convert.ToDouble(amt) / 100).ToString("f2"));
                // An empty remark is left out of the signature but still sent as "remark=".
                parms.Add("remark", remark);

                string sign = Helper.MakeSign(parms, config.Webank_salt);
                parms.Add("sign", sign);
                request = Helper.BuildRequest(parms);
                Submit.Log("WebBankPay", request);

                // The refund goes to the order/refund path.
                string response = Helper.PostMoths(config.Url + "/cbats_epre/order/refund", request, config.P12Path, config.Password);

                Submit.Log("WebBankPay", response);


                PayModel.WebBankPayModel.ResultModel result = Newtonsoft.Json.JsonConvert.DeserializeObject<PayModel.WebBankPayModel.ResultModel>(response);

                // is_success "N" returns the bank's error_desc with no request details attached.
                if (result.is_success == "N")
                {
                    return Helper.BuildResult(new PayModel.ResultInfo()
                    {
                        company = "WeBank",
                        return_code = "EXCEPTION",
                        return_msg = result.error_desc
                    });
                }

                // data is parsed into RefundItem, whose status and ori_tran_id decide the reply.
                PayModel.WebBankPayModel.RefundItem item = Newtonsoft.Json.JsonConvert.DeserializeObject<PayModel.WebBankPayModel.RefundItem>(result.data.ToString());

                // On success, pay_nd holds the original transaction id (ori_tran_id), not a refund
                // id.
                if (item.status == "0")
                {
                    return Helper.BuildResult(new PayModel.ResultInfo()
                    {
                        company = "WeBank",
                        return_code = "SUCCESS",
                        return_msg = "退款成功",
                        order_id = orderno,
                        pay_nd = item.ori_tran_id
                    });
                }
                else
                {
                    // Any status other than "0" is reported as FAIL, with both ids empty.
                    return Helper.BuildResult(new PayModel.ResultInfo()
                    {
                        company = "WeBank",
                        return_code = "FAIL",
                        return_msg = "退款失败",
                        order_id = string.Empty,
                        pay_nd = string.Empty
                    });
                }
            }
            catch (Exception ex)
            {
                // A missing data value or a non-JSON answer ends here with its exception message.
                return Helper.BuildResult(new PayModel.ResultInfo()
                {
                    company = "WeBank",
                    return_code = "EXCEPTION",
                    return_msg = ex.Message
                });
            }
        }

        /// <summary>
        /// 推送通知
        /// </summary>
        /// <param name="orderno">订单号</param>
        /// <param name="paynd">支付单号</param>
        /// <param name="status">状态</param>
        /// <param name="real_amt">金额</param>
        /// <param name="total_amt">折前金额</param>
        /// <returns></returns>
        public string Notifycation(string orderno, string paynd, string status, double total_amt, double real_amt)
        {
            string request = string.Empty;
            if (config == null)
            {
                return Helper.BuildResult(new PayModel.ResultInfo()
                {
                    company = "WeBank",
                    return_code = "EXCEPTION",
                    return_msg = "配置初始化失败"
                });
            }
            // There is no try block in this method, so a failed parse or a null result throws to
            // the caller instead of becoming an EXCEPTION reply. The amounts are sent as given,
            // with no fen-to-yuan conversion. Convert.ToString uses the current culture and no
            // fixed decimals, so 12.5 becomes "12.5" and 10 becomes "10".
            System.Collections.Generic.SortedDictionary<string, string> parms = new System.Collections.Generic.SortedDictionary<string, string>()
                {
                    {"contract_id",config.Contract_id },
                    {"merchant_no",config.Merchant_no },
                    {"order_no",orderno },
                    {"tran_id",paynd },
                    {"status",status },
                    {"total_amt",Convert.ToString(total_amt) },
                    {"real_amt",Convert.ToString(real_amt)}
                };

            // All seven fields are signed, except any that are empty, such as a null status.
            string sign = Helper.MakeSign(parms, config.Webank_salt);
            parms.Add("sign", sign);
            request = Helper.BuildRequest(parms);

            // Unlike the other methods, this one writes nothing to the log.
            string response = Helper.PostMoths(config.Url + "/cbats_epre/order/pay", request, config.P12Path, config.Password);

            PayModel.WebBankPayModel.ResultModel result = Newtonsoft.Json.JsonConvert.DeserializeObject<PayModel.WebBankPayModel.ResultModel>(response);

            // Any is_success value other than "N" counts as success here, and result.data is not
            // read.
            if (result.is_success == "N")
            {
                return Helper.BuildResult(new PayModel.ResultInfo()
                {
                    company = "WeBank",
                    return_code = "EXCEPTION",
                    return_msg = result.error_desc
                });
            }
            else
            {
                // On success, return_msg holds the bank's error_desc text.
                return Helper.BuildResult(new PayModel.ResultInfo()
                {
                    company = "WeBank",
                    return_code = "SUCCESS",
                    return_msg = result.error_desc,
                    pay_nd = paynd,
                    order_id = orderno
                });
            }
        }

        /// <summary>
        /// 查询用户信息
        /// </summary>
        /// <param name="authcode">刷卡码</param>
        /// <returns></returns>
        public string GetPhone(string authcode, string date)
        {
            // request is kept only for logging, and the catch reports just ex.Message.
            string request = string.Empty;
            if (config == null)
            {
                return Helper.BuildResult(new PayModel.ResultInfo()
                {
                    company = "WeBank",
                    return_code = "EXCEPTION",
                    return_msg = "配置初始化失败"
                });
            }
            try
            {
                // date is passed through as trans_date without any format check.
                System.Collections.Generic.SortedDictionary<string, string> parms = new System.Collections.Generic.SortedDictionary<string, string>()
                {
                    {"contract_id",config.Contract_id },
                    {  "merchant_no",config.Merchant_no },
                    {"auth_code",authcode },
                    {"trans_date",date }
                };
                string sign = Helper.MakeSign(parms, config.Webank_salt);
                parms.Add("sign", sign);
                request = Helper.BuildRequest(parms);
                Submit.Log("WebBankPay", request);

                // The lookup goes to the phone/query path.
                string response = Helper.PostMoths(config.Url + "/cbats_epre/phone/query", request, config.P12Path, config.Password);

                Submit.Log("WebBankPay", response);


                PayModel.WebBankPayModel.ResultModel result = Newtonsoft.Json.JsonConvert.DeserializeObject<PayModel.WebBankPayModel.ResultModel>(response);

                // A rejected lookup returns the bank's error_desc as an EXCEPTION reply.
                if (result.is_success == "N")
                {
                    return Helper.BuildResult(new PayModel.ResultInfo()
                    {
                        company = "WeBank",
                        return_code = "EXCEPTION",
                        return_msg = result.error_desc
                    });
                }

                // data is parsed as an untyped JObject. A missing phone_no makes the next indexer
                // return null, and ToString then throws into the catch below.
                JObject item = JObject.Parse(result.data.ToString());

                // The phone number comes back in return_msg. order_id and pay_nd stay null, and
                // BuildResult writes them as empty elements.
                return Helper.BuildResult(new PayModel.ResultInfo()
                {
                    company = "WeBank",
                    return_code = "SUCCESS",
                    return_msg = item["phone_no"].ToString()
                });
            }
            catch (Exception ex)
            {
                // Parse failures and a missing phone_no both end here with only the exception
                // message.
                return Helper.BuildResult(new PayModel.ResultInfo()
                {
                    company = "WeBank",
                    return_code = "EXCEPTION",
                    return_msg = ex.Message
                });
            }
        }

        /// <summary>
        /// 撤销交易
        /// </summary>
        /// <param name="paynd">支付订单号</param>
        /// <param name="orderno">销售单号</param>
        /// <param name="remark">撤销原因</param>
        /// <returns></returns>
        public string Cancel(string paynd, string orderno, string remark)
        {
            string request = string.Empty;
            if (config == null)
            {
                return Helper.BuildResult(new PayModel.ResultInfo()
                {
                    company = "WeBank",
                    return_code = "EXCEPTION",
                    return_msg = "配置初始化失败"
                });
            }
            try
            {
                // An empty paynd, orderno or remark is left out of the signature but still sent as
                // an empty field.
                System.Collections.Generic.SortedDictionary<string, string> parms = new System.Collections.Generic.SortedDictionary<string, string>()
                {
                    {"contract_id",config.Contract_id },
                    {  "merchant_no",config.Merchant_no },
                    {"tran_id",paynd },
                    {"order_no",orderno },
                    {"remark",remark }
                };
                string sign = Helper.MakeSign(parms, config.Webank_salt);
                parms.Add("sign", sign);
                request = Helper.BuildRequest(parms);
                Submit.Log("WebBankPay", request);

                // The cancellation goes to the order/cancel path.
                string response = Helper.PostMoths(config.Url + "/cbats_epre/order/cancel", request, config.P12Path, config.Password);

                Submit.Log("WebBankPay", response);


                PayModel.WebBankPayModel.ResultModel result = Newtonsoft.Json.JsonConvert.DeserializeObject<PayModel.WebBankPayModel.ResultModel>(response);

                // is_success "N" returns only the bank's error_desc.
                if (result.is_success == "N")
                {
                    return Helper.BuildResult(new PayModel.ResultInfo()
                    {
                        company = "WeBank",
                        return_code = "EXCEPTION",
                        return_msg = result.error_desc
                    });
                }

                // data is parsed into CancelItem, whose status and tran_id decide the reply.
                PayModel.WebBankPayModel.CancelItem item = Newtonsoft.Json.JsonConvert.DeserializeObject<PayModel.WebBankPayModel.CancelItem>(result.data.ToString());

                // Cancellation counts as successful on status "10", unlike the "0" used by Pay,
                // Serch and Refund.
                if (item.status == "10")
                {
                    // On success, order_id echoes the caller's orderno, and pay_nd is the tran_id
                    // from the bank's answer.
                    return Helper.BuildResult(new PayModel.ResultInfo()
                    {
                        company = "WeBank",
                        return_code = "SUCCESS",
                        return_msg = "撤销成功",
                        order_id = orderno,
                        pay_nd = item.tran_id
                    });
                }
                else
                {
                    // Every status other than "10" is reported as FAIL, with both ids empty.
                    return Helper.BuildResult(new PayModel.ResultInfo()
                    {
                        company = "WeBank",
                        return_code = "FAIL",
                        return_msg = "撤销失败",
                        order_id = string.Empty,
                        pay_nd = string.Empty
                    });
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is returned, with no request or response text.
                return Helper.BuildResult(new PayModel.ResultInfo()
                {
                    company = "WeBank",
                    return_code = "EXCEPTION",
                    return_msg = ex.Message
                });
            }
        }


    }
}
