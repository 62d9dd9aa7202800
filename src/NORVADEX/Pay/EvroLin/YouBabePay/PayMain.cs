/*
 * Sends barcode payment, order query and refund requests to a remote payment gateway, and turns
 * its JSON replies into result strings built by Tools.BuildResult. Each public operation first
 * picks a merchant number for the caller's organ from the JSON list in config.Mernos. It then
 * builds a key-sorted parameter dictionary, signs it with config.Key, posts it to a path under
 * config.Url, logs both sides and maps the reply to SUCCESS, USER_PAYING or FAIL. One Config
 * loaded in the constructor is shared by every call, and each call changes it by writing the
 * chosen merchant number back into it. GetType supplies the payment label attached to every
 * result.
 */
using static NORVADEX.Pay.EvroLin.YouBabePay.Entities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NORVADEX.Pay.EvroLin.YouBabePay
{
    /// <summary>
    /// An instance holds one configuration, and all calls on the same instance share it, including
    /// the merchant number last written by any operation.
    /// </summary>
    public class PayMain
    {
        private Entities.Config config { get; set; }
        public PayMain(string filename)
        {
            // Tools.GetInitConfig builds the configuration from filename. Each operation tests
            // config for null and, if it is null, answers with a FAIL result whose message says
            // initialization failed.
            config = Tools.GetInitConfig(filename);
        }
        /// <summary>
        /// 扫码支付
        /// </summary>
        /// <param name="orderno">订单号</param>
        /// <param name="barcode">授权码</param>
        /// <param name="money">支付金额</param>
        /// <param name="authType">授权码类型</param>
        /// <returns></returns>
        public string ScanPay(string orderno, string barcode, int money, string authType, string organ)
        {
            try
            {
                // config.Mernos holds a JSON array of MerInfo entries, and the first one whose
                // organ equals the organ argument supplies the merchant number. Any exception here
                // is swallowed. If nothing matches, config.Merno keeps its prior value, which may
                // have been set by an earlier call for a different organ.
                var list = JsonConvert.DeserializeObject<List<MerInfo>>(config.Mernos);
                var myList = list.Where(p => p.organ == organ);
                var merinfo = myList.FirstOrDefault();
                if (merinfo != null)
                {
                    config.Merno = merinfo.merno;
                }
                else
                {
                    var mylist1 = list.Where(p => p.organ == organ);
                    var merinfo1 = mylist1.FirstOrDefault();
                    if (merinfo1 != null)
                    {
                        config.Merno = merinfo1.merno;
                    }
                }
            }
            catch
            {
            }
            // The label is computed before the null-config check, so the initialization failure
            // result also carries it.
            string payment = GetType(authType);
            if (config == null)
                return Tools.BuildResult(new ResultInfo()
                {
                    company = "优友宝",
                    return_msg = "初始化配置失败",
                    return_code = "FAIL",
                    payment = payment
                });
            // SortedDictionary keeps the parameters ordered by key, so MakeSign and BuildRequest
            // see the same field order whatever order the Add calls use.
            SortedDictionary<string, string> dictionary = new SortedDictionary<string, string>();
            dictionary.Add("merno", config.Merno);
            dictionary.Add("orderNo", orderno);
            // money is in hundredths. Dividing as a double turns 1250 into 12.5 and 100 into 1,
            // and ToString formats the value with the current culture.
            dictionary.Add("amt", (Convert.ToDouble(money) / 100).ToString());
            dictionary.Add("barCode", barcode);
            dictionary.Add("callback", config.Callbackurl);
            // extendParams is sent as an empty string, but it is still a key in the dictionary and
            // therefore part of what MakeSign receives.
            dictionary.Add("extendParams", "");
            // The signature is computed before sign is added, so the sign field is not part of its
            // own input. It is lowercased before being sent.
            string sign = Tools.MakeSign(dictionary, config.Key);
            dictionary.Add("sign", sign.ToLower());
            // The logged request includes the sign value and the barcode.
            NORVADEX.Pay.EvroLin.NoPay.Submit.Log("YouBabePay", "request" + Newtonsoft.Json.JsonConvert.SerializeObject(dictionary));
            string returnStr = Tools.PostMoths(config.Url + "/proxy/third/merPay", Tools.BuildRequest(dictionary));
            NORVADEX.Pay.EvroLin.NoPay.Submit.Log("YouBabePay", "response" + returnStr);
            PayResult pr = Newtonsoft.Json.JsonConvert.DeserializeObject<PayResult>(returnStr);
            // The reply signature is only verified when data is present. A reply without data
            // skips verification and goes straight to the code checks.
            if (pr.data != null)
            {
                if (!Tools.CheckSign(pr, config.Key))
                {
                    return Tools.BuildResult(new ResultInfo()
                    {
                        company = "优友宝",
                        return_msg = "Sign验签不通过",
                        return_code = "FAIL",
                        payment = payment
                    });
                }
            }
            // Code 200 is a completed payment and returns the gateway's tradeNo as pay_nd. Code
            // 201 is reported as USER_PAYING with tradeNo. Every other code is a FAIL carrying the
            // gateway's msg.
            if (pr.code == "200")
            {
                return Tools.BuildResult(new ResultInfo()
                {
                    company = "优友宝",
                    return_msg = "支付成功",
                    return_code = "SUCCESS",
                    pay_nd = pr.data.tradeNo,
                    payment = payment,
                    order_id = orderno
                });
            }
            else if (pr.code == "201")
            {
                return Tools.BuildResult(new ResultInfo()
                {
                    company = "优友宝",
                    return_msg = "等待付款",
                    return_code = "USER_PAYING",
                    pay_nd = pr.data.tradeNo,
                    payment = payment,
                    order_id = orderno
                });
            }
            else
            {
                return Tools.BuildResult(new ResultInfo()
                {
                    company = "优友宝",
                    return_msg = pr.msg,
                    return_code = "FAIL",
                    payment = payment
                });
            }
        }
        /// <summary>
        /// 搜寻订单
        /// </summary>
        /// <param name="orderno"></param>
        /// <returns></returns>
        public string SerchOrder(string orderno, string authType, string organ)
        {
            try
            {
                var list = JsonConvert.DeserializeObject<List<MerInfo>>(config.Mernos);
                var myList = list.Where(p => p.organ == organ);
                var merinfo = myList.FirstOrDefault();
                if (merinfo != null)
                {
                    config.Merno = merinfo.merno;
                }
                else
                {
                    var mylist1 = list.Where(p => p.organ == organ);
                    var merinfo1 = mylist1.FirstOrDefault();
                    if (merinfo1 != null)
                    {
                        config.Merno = merinfo1.merno;
                    }
                }
            }
            catch
            {
            }
            string payment = GetType(authType);
            if (config == null)
                return Tools.BuildResult(new ResultInfo()
                {
                    company = "优友宝",
                    return_msg = "初始化配置失败",
                    return_code = "FAIL",
                    payment = payment
                });
            // A query sends only merno and orderNo, signed the same way as a payment.
            SortedDictionary<string, string> dictionary = new SortedDictionary<string, string>();
            dictionary.Add("merno", config.Merno);
            dictionary.Add("orderNo", orderno);
            string sign = Tools.MakeSign(dictionary, config.Key);
            dictionary.Add("sign", sign.ToLower());
            NORVADEX.Pay.EvroLin.NoPay.Submit.Log("YouBabePay", Newtonsoft.Json.JsonConvert.SerializeObject(dictionary));
            string returnStr = Tools.PostMoths(config.Url + "/proxy/third/query", Tools.BuildRequest(dictionary));
            NORVADEX.Pay.EvroLin.NoPay.Submit.Log("YouBabePay", returnStr);
            PayResult pr = Newtonsoft.Json.JsonConvert.DeserializeObject<PayResult>(returnStr);
            // Here the signature is checked only when the code is 200, and the payment state then
            // comes from data.status rather than from the top-level code.
            if (pr.code == "200")
            {
                if (!Tools.CheckSign(pr, config.Key))
                {
                    return Tools.BuildResult(new ResultInfo()
                    {
                        company = "优友宝",
                        return_msg = "Sign验签不通过",
                        return_code = "FAIL",
                        payment = payment
                    });
                }
                // Status 01 means paid and reports prdOrdNo as pay_nd, while 00 means still
                // pending and reports tradeNo. Any other status is a FAIL with data.msg.
                if (pr.data.status == "01")
                {
                    return Tools.BuildResult(new ResultInfo()
                    {
                        company = "优友宝",
                        return_msg = "支付成功",
                        return_code = "SUCCESS",
                        pay_nd = pr.data.prdOrdNo,
                        payment = payment,
                        order_id = orderno
                    });

                }
                else if (pr.data.status == "00")
                {
                    return Tools.BuildResult(new ResultInfo()
                    {
                        company = "优友宝",
                        return_msg = "等待付款",
                        return_code = "USER_PAYING",
                        pay_nd = pr.data.tradeNo,
                        payment = payment,
                        order_id = orderno
                    });
                }
                else
                {
                    return Tools.BuildResult(new ResultInfo()
                    {
                        company = "优友宝",
                        return_msg = pr.data.msg,
                        return_code = "FAIL",
                        payment = payment
                    });
                }
            }
            else
            {
                // For a non-200 reply, a raw body containing ORDER_NOT_CREATE is reported as
                // USER_PAYING rather than FAIL, with no pay_nd or order_id. The test runs on the
                // unparsed text, so the token matches wherever it appears in the body.
                if (returnStr.Contains("ORDER_NOT_CREATE"))
                    return Tools.BuildResult(new ResultInfo()
                    {
                        company = "优友宝",
                        return_msg = "等待付款",
                        return_code = "USER_PAYING",
                        payment = payment
                    });
                // Any other non-200 reply is a FAIL carrying the top-level msg.
                return Tools.BuildResult(new ResultInfo()
                {
                    company = "优友宝",
                    return_msg = pr.msg,
                    return_code = "FAIL",
                    payment = payment
                });
            }
        }
        /// <summary>
        /// 退款
        /// </summary>
        /// <param name="orderno"></param>
        /// <returns></returns>
        public string RefundOrder(string refund_id, string orderno, int money, string authType, string organ)
        {
            try
            {
                var list = JsonConvert.DeserializeObject<List<MerInfo>>(config.Mernos);
                var myList = list.Where(p => p.organ == organ);
                var merinfo = myList.FirstOrDefault();
                if (merinfo != null)
                {
                    config.Merno = merinfo.merno;
                }
                else
                {
                    var mylist1 = list.Where(p => p.organ == organ);
                    var merinfo1 = mylist1.FirstOrDefault();
                    if (merinfo1 != null)
                    {
                        config.Merno = merinfo1.merno;
                    }
                }
            }
            catch
            {
            }
            string payment = GetType(authType);
            if (config == null)
                return Tools.BuildResult(new ResultInfo()
                {
                    company = "优友宝",
                    return_msg = "初始化配置失败",
                    return_code = "FAIL",
                    payment = payment
                });
            SortedDictionary<string, string> dictionary = new SortedDictionary<string, string>();
            // The refund request carries merno, orderNo and amt. amt uses the same
            // hundredths-to-units conversion as ScanPay, so 500 becomes 5.
            dictionary.Add("merno", config.Merno);
            dictionary.Add("orderNo", orderno);
            dictionary.Add("amt", (Convert.ToDouble(money) / 100).ToString());
            string sign = Tools.MakeSign(dictionary, config.Key);
            dictionary.Add("sign", sign.ToLower());
            NORVADEX.Pay.EvroLin.NoPay.Submit.Log("YouBabePay", Newtonsoft.Json.JsonConvert.SerializeObject(dictionary));

            string returnStr = Tools.PostMoths(config.Url + "/proxy/third/ref", Tools.BuildRequest(dictionary));
            PayResult pr = Newtonsoft.Json.JsonConvert.DeserializeObject<PayResult>(returnStr);
            NORVADEX.Pay.EvroLin.NoPay.Submit.Log("YouBabePay", returnStr);
            // A refund counts as successful only when the code is 200 and the signature checks
            // out. It then returns data.prdOrdNo as pay_nd, while any other code is a FAIL with
            // msg.
            if (pr.code == "200")
            {
                if (!Tools.CheckSign(pr, config.Key))
                {
                    return Tools.BuildResult(new ResultInfo()
                    {
                        company = "优友宝",
                        return_msg = "Sign验签不通过",
                        return_code = "FAIL",
                        payment = payment
                    });
                }
                return Tools.BuildResult(new ResultInfo()
                {
                    company = "优友宝",
                    return_msg = "退款成功",
                    return_code = "SUCCESS",
                    pay_nd = pr.data.prdOrdNo,
                    payment = payment,
                    order_id = orderno
                });

            }
            else
            {
                return Tools.BuildResult(new ResultInfo()
                {
                    company = "优友宝",
                    return_msg = pr.msg,
                    return_code = "FAIL",
                    payment = payment
                });
            }
        }
        /// <summary>
        /// Maps the auth code to a wallet label and combines it with the company name according to
        /// config.isacronym. A value of 0 prefixes the company name, 1 gives the label alone, 2
        /// gives the company name alone, and any other value is returned in place of the label. For
        /// example, 001 with isacronym 0 yields 优友宝微信. An unknown code leaves the label empty, so 0
        /// then yields just 优友宝 and 1 yields an empty string.
        /// </summary>
        public string GetType(string authType)
        {
            string str = "";
            switch (authType)
            {
                case "002": //支付宝反扫
                    str = "支付宝";
                    break;
                case "001": //微信反扫
                    str = "微信";
                    break;
                case "006": //qq反扫
                    str = "QQ";
                    break;
                // Codes 004 and 005 share the same UnionPay label.
                case "004": //银联
                case "005": //银联
                    str = "银联";
                    break;
            }
            // Without a configuration, the company-prefixed form is used.
            if (config == null)
                return "优友宝" + str;
            if (config.isacronym == "0")
                return "优友宝" + str;
            else if (config.isacronym == "1")
                return str;
            else if (config.isacronym == "2")
                return "优友宝";
            else
                return config.isacronym;
        }
    }
}
