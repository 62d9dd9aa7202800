/*
 * Sends barcode payment, trade query and refund requests to a payment gateway as JSON and turns
 * each signed reply into a result string built by Helper.BuildResult. Each request is signed in
 * the same way. The non-empty parameters are sorted by key, joined as k=v pairs and signed with
 * the private key named in the shared static config, and the signature then joins them in the
 * body. Each reply goes through the same steps: its signed text is rebuilt from its own fields and
 * checked against its sign with the public key, and only then are success and tradeStatus read. A
 * Main must be constructed before any call, because the constructor is what loads config. Pay
 * hands a pending payment to Serch, which polls by calling itself and spends the instance's sech
 * counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using LitJson;

namespace NORVADEX.Pay.EvroLin.NewBestPay
{
    /// <summary>
    /// The config is static and shared by every instance; it is loaded once by the first
    /// constructor, and if that load returns null it is tried again on the next construction.
    /// </summary>
    public class Main
    {
        public static Entity.Config config { get; set; }
        /// <summary>
        /// Per-instance budget for the extra polls Serch makes while a payment is WAITFORPAY; with
        /// 3, there are up to four queries in all, about one second apart.
        /// </summary>
        public int sech = 3;//支付中重试次数
        /// <summary>
        /// The null check means a later instance built with a different filename still uses
        /// whichever config was loaded first.
        /// </summary>
        public Main(string filename)
        {
            if (config == null)
            {
                config = Helper.Init(filename);
            }
        }
        /// <summary>
        /// The amount is sent as an integer string with currency 156; the unit is whatever the
        /// caller passes, and no conversion happens here.
        /// </summary>
        public string Pay(string orderNo, int moeny, string subject, string authCode, string recMan, string recOrgan, string goodsInfo)
        {
            // Declared outside the try so the catch can append whatever reply has arrived; it is
            // still empty if the failure comes before the post.
            string Result = "";
            try
            {
                #region 构建参数
                // Keys sort with the default string comparer, and that order fixes the order of
                // pairs in the signed text.
                SortedDictionary<string, string> param = new SortedDictionary<string, string>();
                param.Add("merchantNo", config.merchantNo);
                param.Add("outTradeNo", orderNo);
                param.Add("tradeAmt", moeny.ToString());
                param.Add("subject", subject);
                param.Add("authCode", authCode);
                param.Add("ccy","156");
                param.Add("requestDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                param.Add("tradeChannel", "APP");
                param.Add("accessCode", "EXTERNAL_PAYMENT");
                param.Add("operator", recMan);
                // Empty values such as this one and storeName drop out of both the signed text and
                // the body, so they never reach the gateway.
                param.Add("ledgerAccount", string.Empty);
                param.Add("notifyUrl", config.callBackUrl);
                param.Add("storeCode", recOrgan);
                param.Add("storeName", string.Empty);
                ///生成待签名字符串
                string ValueStr = string.Join("&", param.Where(p => !string.IsNullOrEmpty(p.Value)).Select(p => p.Key + "=" + p.Value));
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("newBestPay", "request--" + config.privateKeyPath);
                // With the pairs sorted, the signed text runs
                // accessCode=EXTERNAL_PAYMENT&authCode=…&ccy=156&merchantNo=…&notifyUrl=…&operator=…&outTradeNo=…&requestDate=…&storeCode=…&subject=…&tradeAmt=…&tradeChannel=APP,
                // with any empty field skipped.
                string sign = NORVADEX.Pay.EvroLin.NewBestPay.Helper.Sign(ValueStr, config.privateKeyPath, config.p12Key);
                // Added after signing, so sign is not part of its own input but is sent in the
                // body.
                param.Add("sign", sign);
                // The empty fields left out of the signature are also dropped from the body, so
                // both hold the same fields.
                var newdic = param.Where(p => !string.IsNullOrEmpty(p.Value)).ToDictionary(p => p.Key, p => p.Value);
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("newBestPay", "request--" + JsonConvert.SerializeObject(newdic));
                Result = NORVADEX.Pay.EvroLin.NewBestPay.Helper.PostMoths(config.transUrl + "/uniformReceipt/barCodePay", JsonConvert.SerializeObject(newdic));
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("newBestPay", "response--" + Result);

                // The date is read through LitJson to keep its raw text. Newtonsoft would turn it
                // into a DateTime and reformat it, and then the rebuilt signed text would not
                // match.
                string tradeFinishedDate = JsonMapper.ToObject(Result)["result"]?["tradeFinishedDate"]?.ToString();
                // The sorted dictionary gives the reply fields in key order for the rebuild below;
                // the nested result stays a JObject and success arrives as a bool.
                SortedDictionary<string, Object> resultDic = JsonConvert.DeserializeObject<SortedDictionary<string, Object>>(Result);
                if (!resultDic.ContainsKey("sign"))
                {
                    return NORVADEX.Pay.EvroLin.NewBestPay.Helper.BuildResult(new Entity.ResultInfo()
                    {
                        company = "翼支付",
                        return_code = "FAIL",
                        return_msg = resultDic["errorMsg"].ToString(),
                    });
                }
                // Newtonsoft reads the boolean as True, and the signed text needs lowercase true.
                resultDic["success"] = resultDic["success"].ToString().ToLower();
                // A reply of errorCode null, errorMsg null, a result object and success true, plus
                // sign, rebuilds as errorCode=null&errorMsg=null&result={…}&success=true once the
                // trailing & is trimmed.
                string signedText = string.Empty;
                // Rebuilds the signed text from every field but sign, in sorted key order, with
                // null written as the word null and the result object written as JSON.
                foreach (var kvp in resultDic)
                {
                    if (kvp.Key != "sign")
                    {
                        if (kvp.Value == null)
                        {
                            signedText += kvp.Key + "=null&";
                        }
                        else if (kvp.Key == "result")
                        {
                            var value = kvp.Value as JObject;
                            // If the reply had no date, the raw value is null, and the field is
                            // set to a JSON null.
                            value["tradeFinishedDate"] = tradeFinishedDate;
                            // JObject.ToString writes indented JSON, so the line breaks and spaces
                            // of that layout are part of the text that is verified.
                            signedText += kvp.Key + "=" + value.ToString() + "&";
                        }
                        else
                        {
                            signedText += kvp.Key + "=" + kvp.Value.ToString() + "&";
                        }
                    }
                }
                 // TrimEnd drops only the last separator; the rebuilt text must match the
                 // gateway's signed text byte for byte, or the reply is reported as a signature
                 // error.
                 if (!NORVADEX.Pay.EvroLin.NewBestPay.Helper.Verify(signedText.TrimEnd('&'), resultDic["sign"].ToString(), config.publicKeyPath))
                {
                    return NORVADEX.Pay.EvroLin.NewBestPay.Helper.BuildResult(new Entity.ResultInfo()
                    {
                        company = "翼支付",
                        return_code = "FAIL",
                        return_msg = "验签错误",
                    });
                }

                // Failure is reported only after the signature check passes.
                if (resultDic["success"].ToString() != "true")
                {
                    return NORVADEX.Pay.EvroLin.NewBestPay.Helper.BuildResult(new Entity.ResultInfo()
                    {
                        company = "翼支付",
                        return_code = "FAIL",
                        return_msg = resultDic["errorMsg"].ToString(),
                    });
                }
                // The result object is flattened to string values so tradeStatus and tradeNo can
                // be compared and copied directly.
                var tradeValue = JsonConvert.DeserializeObject<Dictionary<string, string>>(resultDic["result"].ToString());
                if (tradeValue["tradeStatus"] == "SUCCESS")
                {
                    return NORVADEX.Pay.EvroLin.NewBestPay.Helper.BuildResult(new Entity.ResultInfo()
                    {
                        company = "翼支付",
                        return_code = "SUCCESS",
                        return_msg = "支付成功",
                        pay_nd = tradeValue["tradeNo"]
                    });
                }
                else if (tradeValue["tradeStatus"] == "WAITFORPAY")
                {
                    // A pending payment goes to polling, which uses this instance's sech budget.
                    return Serch(orderNo);
                }
                else
                {
                    return NORVADEX.Pay.EvroLin.NewBestPay.Helper.BuildResult(new Entity.ResultInfo()
                    {
                        company = "翼支付",
                        return_code = "FAIL",
                        return_msg = "支付失败",
                        pay_nd = tradeValue["tradeNo"]
                    });
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Errors come back as raw exception text plus the gateway reply, not as the XML
                // result.
                return ex.ToString()+Result;
            }
        }
        /// <summary>
        /// Queries the trade status and calls itself again after one second while it stays
        /// WAITFORPAY and sech is above zero. When the budget runs out it returns USER_PAYING.
        /// </summary>
        public string Serch(string orderNO)
        {
            try
            {
                #region 构建参数
                SortedDictionary<string, string> param = new SortedDictionary<string, string>();
                param.Add("merchantNo", config.merchantNo);
                param.Add("outTradeNo", orderNO);
                // tradeDate is the time of this query, not the time of the original order, and
                // each retry sends a new one.
                param.Add("tradeDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                // Signed in the same way as in Pay: sorted non-empty pairs joined with &, using
                // the same private key and password.
                string sign = Helper.Sign(string.Join("&", param.Where(p => !string.IsNullOrEmpty(p.Value)).Select(p => p.Key + "=" + p.Value)),
                   config.privateKeyPath, config.p12Key);
                param.Add("sign", sign);

                var newdic = param.Where(p => !string.IsNullOrEmpty(p.Value)).ToDictionary(p => p.Key, p => p.Value);

                // Goes to the tradeQuery endpoint under the same transUrl.
                string Result = Helper.PostMoths(config.transUrl + "/uniformReceipt/tradeQuery", JsonConvert.SerializeObject(newdic));

                // Parsed once with LitJson, so both raw date values below come from a single
                // parse.
                JsonData jsonresult = JsonMapper.ToObject(Result);
                // Both date fields are taken as raw text, for the same signature-matching reason
                // as in Pay.
                string tradeFinishedDate = jsonresult["result"]?["tradeFinishedDate"]?.ToString();
                string payFinishedDate = jsonresult["result"]?["payFinishedDate"]?.ToString();
                SortedDictionary<string, Object> resultDic = JsonConvert.DeserializeObject<SortedDictionary<string, Object>>(Result);
                if (!resultDic.ContainsKey("sign"))
                {
                    return Helper.BuildResult(new Entity.ResultInfo()
                    {
                        company = "翼支付",
                        return_code = "FAIL",
                        return_msg = resultDic["errorMsg"].ToString(),
                    });
                }
                resultDic["success"] = resultDic["success"].ToString().ToLower();
                string signedText = string.Empty;
                // The signed text is rebuilt as in Pay; the only difference is that both date
                // fields are put back into result.
                foreach (var kvp in resultDic)
                {
                    if (kvp.Key != "sign")
                    {
                        if (kvp.Value == null)
                        {
                            signedText += kvp.Key + "=null&";
                        }
                        else if (kvp.Key == "result")
                        {

                            var value = kvp.Value as JObject;
                            value["tradeFinishedDate"] = tradeFinishedDate;
                            value["payFinishedDate"] = payFinishedDate;
                            signedText += kvp.Key + "=" + value.ToString() + "&";
                        }
                        else
                        {
                            signedText += kvp.Key + "=" + kvp.Value.ToString() + "&";
                        }
                    }
                }
                if (!Helper.Verify(signedText.TrimEnd('&'), resultDic["sign"].ToString(), config.publicKeyPath))
                {
                    return Helper.BuildResult(new Entity.ResultInfo()
                    {
                        company = "翼支付",
                        return_code = "FAIL",
                        return_msg = "验签错误",
                    });
                }

                if (resultDic["success"].ToString() != "true")
                {
                    return Helper.BuildResult(new Entity.ResultInfo()
                    {
                        company = "翼支付",
                        return_code = "FAIL",
                        return_msg = resultDic["errorMsg"].ToString(),
                    });
                }
                var tradeValue = JsonConvert.DeserializeObject<Dictionary<string, string>>(resultDic["result"].ToString());
                if (tradeValue["tradeStatus"] == "SUCCESS")
                {
                    // Unlike the success reply in Pay, this one also fills payment.
                    return Helper.BuildResult(new Entity.ResultInfo()
                    {
                        payment = "翼支付",
                        company = "翼支付",
                        return_code = "SUCCESS",
                        return_msg = "支付成功",
                        pay_nd = tradeValue["tradeNo"]
                    });
                }
                else if (tradeValue["tradeStatus"] == "WAITFORPAY")
                {
                    // Trace with sech at 3. The first query is pending, so sech drops to 2 and the
                    // method waits 1 s. The same happens at 1 and then 0. If the fourth query is
                    // still pending, the method returns USER_PAYING.
                    if (sech > 0)
                    {
                        // The budget is never reset, so a later call on the same instance gets
                        // fewer polls.
                        sech--;
                        System.Threading.Thread.Sleep(1000);
                        // Each retry signs and posts a new query, so the wait adds up to about one
                        // second per poll plus the time of each request.
                        return Serch(orderNO);
                    }
                    else
                        return Helper.BuildResult(new Entity.ResultInfo()
                        {
                            company = "翼支付",
                            return_code = "USER_PAYING",
                            return_msg = "等待支付",
                            pay_nd = tradeValue["tradeNo"]
                        });
                }
                else
                {
                    return Helper.BuildResult(new Entity.ResultInfo()
                    {
                        company = "翼支付",
                        return_code = "FAIL",
                        return_msg = "支付失败",
                        pay_nd = tradeValue["tradeNo"]
                    });
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Unlike Pay, only the exception text comes back, because the reply variable is
                // scoped inside the try.
                return ex.ToString();
            }
        }
        /// <summary>
        /// refundId is sent as outRequestNo and identifies this refund request apart from the
        /// original order.
        /// </summary>
        public string Refund(string refundId, string orderNO, int money, string recMan, string recOrgan, string payRcdjson = null)
        {
            try
            {
                #region 构建参数
                SortedDictionary<string, string> param = new SortedDictionary<string, string>();
                param.Add("merchantNo", config.merchantNo);
                // outTradeNo names the original order, and outRequestNo names this refund.
                param.Add("outRequestNo", refundId);
                param.Add("outTradeNo", orderNO);
                param.Add("refundAmt", money.ToString());
                param.Add("requestDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                // originalTradeDate is the day the order was paid: the Dt (yyyyMMdd) of the pay
                // record JSON the till hands back, else the current time.
                var dt = string.IsNullOrEmpty(payRcdjson) ? null : JsonConvert.DeserializeObject<PayRecord.PayRcdjson>(payRcdjson)?.Dt;
                // A Dt such as yyyyMMdd becomes yyyy-MM-dd 00:00:00, midnight of that day. A Dt in
                // any other form makes ParseExact throw, and the caller then gets the exception
                // text from the catch.
                param.Add("originalTradeDate", string.IsNullOrEmpty(dt) ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") : DateTime.ParseExact(dt, "yyyyMMdd", null).ToString("yyyy-MM-dd HH:mm:ss"));
                param.Add("tradeChannel", "APP");
                param.Add("accessCode", "EXTERNAL_PAYMENT");
                param.Add("ccy","156");
                param.Add("operator", recMan);
                param.Add("ledgerAccount", string.Empty);
                param.Add("notifyUrl", config.callBackUrl);
                param.Add("storeCode", recOrgan);
                param.Add("storeName", string.Empty);
               
                // The refund is signed over the same fields as Pay, with refundAmt and
                // originalTradeDate in place of tradeAmt, subject and authCode.
                string sign = Helper.Sign(string.Join("&", param.Where(p => !string.IsNullOrEmpty(p.Value)).Select(p => p.Key + "=" + p.Value)),
                     config.privateKeyPath, config.p12Key);
                param.Add("sign", sign);
                var newdic = param.Where(p => !string.IsNullOrEmpty(p.Value)).ToDictionary(p => p.Key, p => p.Value);

                // Goes to the tradeRefund endpoint under the same transUrl.
                string Result = Helper.PostMoths(config.transUrl + "/uniformReceipt/tradeRefund", JsonConvert.SerializeObject(newdic));
                JsonData jsonresult = JsonMapper.ToObject(Result);
                // refundDate is kept as raw text so the rebuilt signed text matches the gateway's
                // form.
                string refundDate = jsonresult["result"]?["refundDate"].ToString();
                SortedDictionary<string, Object> resultDic = JsonConvert.DeserializeObject<SortedDictionary<string, Object>>(Result);
                if (!resultDic.ContainsKey("sign"))
                {
                    return Helper.BuildResult(new Entity.ResultInfo()
                    {
                        company = "翼支付",
                        return_code = "FAIL",
                        return_msg = resultDic["errorMsg"].ToString(),
                    });
                }
                resultDic["success"] = resultDic["success"].ToString().ToLower();
                string signedText = string.Empty;
                // The reply is verified the same way, with refundDate as the only field restored
                // inside result.
                foreach (var kvp in resultDic)
                {
                    if (kvp.Key != "sign")
                    {
                        if (kvp.Value == null)
                        {
                            signedText += kvp.Key + "=null&";
                        }
                        else if (kvp.Key == "result")
                        {
                            var value = kvp.Value as JObject;
                            value["refundDate"] = refundDate;
                            signedText += kvp.Key + "=" + value.ToString() + "&";
                        }
                        else
                        {
                            signedText += kvp.Key + "=" + kvp.Value.ToString() + "&";
                        }
                    }
                }
                if (!Helper.Verify(signedText.TrimEnd('&'), resultDic["sign"].ToString(), config.publicKeyPath))
                {
                    return Helper.BuildResult(new Entity.ResultInfo()
                    {
                        company = "翼支付",
                        return_code = "FAIL",
                        return_msg = "验签错误",
                    });
                }

                if (resultDic["success"].ToString() != "true")
                {
                    return Helper.BuildResult(new Entity.ResultInfo()
                    {
                        company = "翼支付",
                        return_code = "FAIL",
                        return_msg = resultDic["errorMsg"].ToString(),
                    });
                }
                var tradeValue = JsonConvert.DeserializeObject<Dictionary<string, string>>(resultDic["result"].ToString());
                // Any status other than SUCCESS is reported as a failed refund, with no polling.
                if (tradeValue["tradeStatus"] == "SUCCESS")
                {
                    // pay_nd is left empty here, so a successful refund reports no gateway trade
                    // number.
                    return Helper.BuildResult(new Entity.ResultInfo()
                    {
                        company = "翼支付",
                        return_code = "SUCCESS",
                        return_msg = "退款成功",
                        pay_nd = string.Empty
                    });
                }
                else
                {
                    return Helper.BuildResult(new Entity.ResultInfo()
                    {
                        company = "翼支付",
                        return_code = "FAIL",
                        return_msg = "退款失败",
                        pay_nd = string.Empty
                    });
                }
                #endregion
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }



    }
}
