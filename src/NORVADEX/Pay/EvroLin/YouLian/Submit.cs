/*
 * Sends barcode payments, order queries, refunds and cancellations to a remote HTTP payment
 * service and turns each reply into a WU_ROOT XmlDocument for the caller. The constructor loads
 * the api key, base url, sign key and two mode flags from an encrypted settings file, and every
 * later call depends on those fields. Each operation fills a SortedDictionary, flattens it with
 * ToUrl, signs that text with MakeSign, posts it to the base url plus a fixed path, and
 * deserializes the JSON reply. Pay falls back to polling through OrderQuery when the payment is
 * still pending. GetService picks the service name, GetPayDate derives the order time sent with
 * refunds and cancellations, and GetType builds the payment label put into successful results.
 */
using Com.Alipay.Model;
using LitJson;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using NORVADEX.Pay.EvroLin.NoPay;
using NORVADEX.Pay.EvroLin.PayRecord;
using NORVADEX.Pay.EvroLin.WeixinPay.WeixinPayApiV3;

namespace NORVADEX.Pay.EvroLin.YouLian
{
    /// <summary>
    /// One instance keeps the settings read at construction and builds a new HttpUtil for every
    /// request, so it holds no connection state between calls.
    /// </summary>
    public class Submit
    {
        private string apikey { get; set; }
        private string url { get; set; }

        public string goodstag { get; set; }
        public string signkey { get; set; }
        /// <summary>
        /// Chooses the label style in GetType and is "0" when the setting is absent or empty.
        /// </summary>
        private string isacronym { get; set; }
        /// <summary>
        /// Passed to GetService as its variant key; only "0", "1" and "2" produce a service name,
        /// and any other value gives an empty one.
        /// </summary>
        private string servicetype { get; set; }
        /// <summary>
        /// These paths are appended directly to url with no separator, so a configured url that
        /// ends in a slash produces a doubled slash.
        /// </summary>
        private readonly string payUrl = "/payapi/pay/barcode";
        private readonly string orderQuery = "/payapi/pay/query_order";
        private readonly string refundUrl = "/payapi/pay/refund_order";
        private readonly string cancelUrl = "/pay/cancel_order";
        public Submit(string filename)
        {
            XElement xelement = null;
            try
            {
                // The settings file is decrypted with the machine's MAC address as the key
                // argument. If this throws, the catch below only logs, and every field stays null;
                // a later request then carries a null apikey, which ToUrl rejects with an
                // exception that each public method turns into an error document.
                XElement xelement2 = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
                if (xelement2 != null)
                {
                    // The null-conditional operator keeps a missing element from throwing, and
                    // leaves that field null instead.
                    this.apikey = xelement2.Element("apikey")?.Value.Trim();
                    this.url = xelement2.Element("url")?.Value.Trim();
                    this.goodstag = xelement2.Element("goodstag")?.Value.Trim();
                    this.signkey = xelement2.Element("signkey")?.Value.Trim();
                    // Unlike the other settings, a missing or empty isacronym or servicetype falls
                    // back to "0" rather than null, so GetType and GetService still match a case.
                    this.isacronym = ((xelement2.Element("isacronym") == null || string.IsNullOrEmpty(xelement2.Element("isacronym").Value)) ? "0" : xelement2.Element("isacronym").Value.Trim());
                    this.servicetype = ((xelement2.Element("servicetype") == null || string.IsNullOrEmpty(xelement2.Element("servicetype").Value)) ? "0" : xelement2.Element("servicetype").Value.Trim());
                }
            }
            catch (Exception ex)
            {
                Log.Error2("YouLianError", "构造函数初始异常：" + ex.Message + "!");
            }
        }
        /// <summary>
        /// The money argument is divided by 100 before it is sent, so 1234 goes out as 12.34 and
        /// 150 goes out as 1.5. On success, BODY/RETURN_DATA holds return_code SUCCESS, order_id,
        /// pay_nd and payment. Every failure instead returns a document whose HEAD has TYPE
        /// REMOTEACCESS, CODE 200, a TITLE and the reason in MESSAGE, with an empty BODY.
        /// </summary>
        public XmlDocument Pay(string order_id, string subject, int money, decimal discountableMoney, string auth_type, string auth_code, string rec_organ, string rec_man, string goods_info, ref NORVADEX.Pay.EvroLin.PayRecord.PayRecord pr)
        {
            // This skeleton is returned only on success; each error branch replaces xml as a
            // whole, which drops parent and anything added to it.
            XDocument xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement parent = new XElement("RETURN_DATA");
            xml.Root.Add(new XElement("BODY", parent));
            try
            {
                // Request type 1 selects the barcode payment service for the configured variant.
                string service = GetService(1, this.servicetype);
                // The keys are kept sorted because the signature is taken over this sorted form
                // string. nonce_str is a fresh GUID with its hyphens removed, so no two request
                // texts are alike.
                SortedDictionary<string, object> sortedDictionary = new SortedDictionary<string, object>
                {
                    {
                        "service",
                        service
                    },
                    {
                        "apikey",
                        apikey
                    },
                    {
                        "money",
                        Convert.ToDecimal(money) / 100m
                    },
                    {
                        "dynamic_id",
                        auth_code
                    },
                    {
                        "nonce_str",
                        Guid.NewGuid().ToString().Replace("-", "")
                    },
                    {
                        "mch_orderid",
                        order_id
                    }
                };
                // Goods fields are added only for a non-blank list other than "[]"; otherwise the
                // request and its signature carry no goods keys at all.
                if (!string.IsNullOrWhiteSpace(goods_info) && goods_info != "[]")
                {
                    string price = string.Empty;
                    string goods_id = string.Empty;
                    string goods_name = string.Empty;
                    string quantity = string.Empty;
                    // Each item's fields are joined with commas, kept in list order. For example,
                    // two items priced 3 and 5 with quantities 1 and 2 give price "3,5," and
                    // quantity "1,2,".
                    JsonConvert.DeserializeObject<List<GoodsInfo>>(goods_info).ForEach(delegate (GoodsInfo x)
                    {
                        price = price + x.price.ToString() + ",";
                        goods_id = goods_id + x.goods_id + ",";
                        goods_name = goods_name + x.goods_name + ",";
                        quantity = quantity + x.quantity.ToString() + ",";
                    });
                    // Cuts the one trailing comma left by the loop, turning "3,5," into "3,5".
                    sortedDictionary.Add("goods_id", goods_id.Substring(0, goods_id.Length - 1));
                    sortedDictionary.Add("goods_name", goods_name.Substring(0, goods_name.Length - 1));
                    sortedDictionary.Add("quantity", quantity.Substring(0, quantity.Length - 1));
                    sortedDictionary.Add("price", price.Substring(0, price.Length - 1));

                }
                // goods_tag is sent only when the setting holds non-blank text.
                if (!string.IsNullOrWhiteSpace(goodstag))
                {
                    sortedDictionary.Add("goods_tag", goodstag);
                }
                string text = ToUrl(sortedDictionary);
                // The signature is computed over the raw goods names before they are escaped. The
                // escaping below therefore changes only the transmitted text and not the signed
                // text.
                string sign = MakeSign(text);
                if (sortedDictionary.ContainsKey("goods_name"))
                {
                    // Percent-encodes only goods_name, since it is the field most likely to hold
                    // characters that would break the form body, such as &, = or non-ASCII text.
                    sortedDictionary["goods_name"] = Uri.EscapeDataString(sortedDictionary["goods_name"].ToString());
                }

                text = ToUrl(sortedDictionary);
                // The sign is appended last and outside the sorted set, so it never becomes part
                // of the text it signs.
                text = text + "&sign=" + sign;
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("YouLian", order_id + "======开始支付：" + text);
               
                string response = new HttpUtil().HttpPost(url+ payUrl, text);
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("YouLian", order_id + "======支付响应：" + response);
                PayResponse payResponse = JsonConvert.DeserializeObject<PayResponse>(response);
                // Any status other than "10000" is reported as a remote error carrying the
                // service's message, whatever paystatus says.
                if (payResponse != null && payResponse.status != "10000")
                {
                    xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>远程返回：" + payResponse.message + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
                else if (payResponse.paystatus == 1)
                {
                    parent.Add(new XElement("return_code", "SUCCESS"));
                    parent.Add(new XElement("MESSAGE", ""));
                    parent.Add(new XElement("order_id", order_id));
                    parent.Add(new XElement("pay_nd", payResponse.trade_no));
                    parent.Add(new XElement("payment", GetType(payResponse.service)));
                }
                else if (payResponse.paystatus == 0)
                {
                    // A pending payment (paystatus 0) is polled with isFor true, so OrderQuery may
                    // keep querying for minutes before this call returns.
                    payResponse = OrderQuery(order_id, auth_type, true);
                    if (payResponse.paystatus == 1)
                    {
                        parent.Add(new XElement("return_code", "SUCCESS"));
                        parent.Add(new XElement("MESSAGE", ""));
                        parent.Add(new XElement("order_id", order_id));
                        parent.Add(new XElement("pay_nd", payResponse.trade_no));
                        parent.Add(new XElement("payment", GetType(payResponse.service)));
                    }
                    else
                    {
                        // The payment is reported as failed when polling ends without paystatus 1,
                        // including when the last reply was still pending.
                        xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付错误</TITLE><MESSAGE>" + payResponse.message + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                }
                else
                {
                    xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>请求失败：" + payResponse.message + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (Exception ex)
            {
                // The exception text is escaped so that characters such as < or & in it cannot
                // break the markup that XDocument.Parse reads.
                xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape("系统异常：" + ex.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            // The XDocument is converted to an XmlDocument by serializing it and loading the
            // string again, because callers receive an XmlDocument.
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xml.ToString());
            return xmlDocument;
        }

        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ)
        {
            XDocument xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement parent = new XElement("RETURN_DATA");
            xml.Root.Add(new XElement("BODY", parent));
            string text = "";
            try
            {
                // isFor false limits the query to one request per outer pass, so a pending order
                // is asked about at most three times before it is reported as a query error.
                PayResponse payResponse = OrderQuery(order_id, auth_type, false);
                if (payResponse.paystatus == 1)
                {
                    parent.Add(new XElement("return_code", "SUCCESS"));
                    parent.Add(new XElement("MESSAGE", ""));
                    parent.Add(new XElement("order_id", order_id));
                    parent.Add(new XElement("money_type", "CNY"));
                    parent.Add(new XElement("money", ""));
                    parent.Add(new XElement("pay_nd", payResponse.trade_no));
                    parent.Add(new XElement("payment", GetType(payResponse.service)));
                }
                else
                {
                    xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询错误</TITLE><MESSAGE>" + payResponse.message + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (Exception ex)
            {
                xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + text) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                Log.Error2("MicroPay-VellelixPosCardError", xml.ToString());
            }
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xml.ToString());
            return xmlDocument;
        }

        /// <summary>
        /// This returns the last response seen. paystatus 0 tries again after two seconds.
        /// paystatus 2 with status "3040" ends the inner loop early, and any other result is
        /// returned at once.
        /// </summary>
        public PayResponse OrderQuery(string order_id, string auth_type, bool isFor = false)
        {
            // Each outer pass builds a fresh order_time and runs the inner request loop again, so
            // there are at most three passes in all.
            DateTime dateTime = DateTime.Now;
            PayResponse result = new PayResponse();

            for (int i = 0; i < 3; i++)
            {
                dateTime = dateTime.AddDays(-1.0);
                int num = 1;
                if (isFor)
                {
                    // Only polling callers read LMPollingTimes, which defaults to 45 when it is
                    // unset or empty. A non-numeric value makes Convert.ToInt32 throw here, which
                    // the calling method's catch turns into an error document.
                    string appSetting = ConfigurationManager.AppSettings["LMPollingTimes"];
                    num = Convert.ToInt32(string.IsNullOrEmpty(appSetting) ? "45" : appSetting);
                }

                // Whole seconds from 1970-01-01 to the local clock reading, computed once per
                // outer pass, so every inner retry in that pass sends the same order_time.
                TimeSpan timeSpan = DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0, 0);
                string orderTime = Convert.ToInt64(timeSpan.TotalSeconds).ToString();
                // With polling and the default of 45, there can be up to 3 × 45 = 135 requests.
                // Each pending reply is followed by a 2-second sleep, so the worst case is about
                // 270 seconds plus request time.
                for (int j = 0; j < num; j++)
                {
                    string service = GetService(2, this.servicetype);
                    SortedDictionary<string, object> sortedDictionary = new SortedDictionary<string, object>
                    {
                        {
                            "service",
                            service
                        },
                        {
                            "apikey",
                            apikey
                        },
                        {
                            "mch_orderid",
                            order_id
                        },
                        {
                            "order_time",
                            orderTime
                        },
                        {
                            "nonce_str",
                            Guid.NewGuid().ToString().Replace("-", "")
                        }
                    };
                    // The query is signed the same way as a payment: sorted form text, then
                    // MakeSign, then &sign appended last.
                    string text = ToUrl(sortedDictionary);
                    string sign = MakeSign(text);
                    text = text + "&sign=" + sign;
                    NORVADEX.Pay.EvroLin.NoPay.Submit.Log("YouLian", order_id + "======开始查询：" + text);
                    string response = new HttpUtil().HttpPost(url+ orderQuery, text);
                    NORVADEX.Pay.EvroLin.NoPay.Submit.Log("YouLian", order_id + "======查询响应：" + response);

                    result = JsonConvert.DeserializeObject<PayResponse>(response);
                    if (result.paystatus == 0)
                    {
                        System.Threading.Thread.Sleep(2000);
                        continue;
                    }
                    // After this break the outer loop starts a new pass with a new order_time, so
                    // a "3040" reply is retried up to three times in all.
                    if (result.paystatus == 2 && result.status == "3040")
                    {
                        break;
                    }
                    // Any settled reply, whether paid or failed, ends polling at once.
                    return result;
                }
            }
            // This is reached only when every attempt came back pending or "3040", so the caller
            // sees the last such reply. When the loop ran zero times because LMPollingTimes was
            // "0", it is an empty PayResponse.
            return result;
        }

        /// <summary>
        /// Unlike Pay, the order time here is not the current time; GetPayDate derives it from the
        /// order id. refundmoney is divided by 100 just as in Pay, so 500 is sent as 5.
        /// </summary>
        public XmlDocument Refund(string refund_id, string orderid, string auth_type, int money, string rec_device)
        {
            XDocument xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement parent = new XElement("RETURN_DATA");
            xml.Root.Add(new XElement("BODY", parent));
            try
            {
                string service = GetService(3, this.servicetype);
                // An order id shorter than 14 characters gives an empty order_time. ToUrl then
                // leaves that key out of both the request and its signature.
                string payDate = GetPayDate(orderid, rec_device);
                SortedDictionary<string, object> sortedDictionary = new SortedDictionary<string, object>
                {
                    {
                        "service",
                        service
                    },
                    {
                        "apikey",
                        apikey
                    },
                    {
                        "mch_orderid",
                        orderid
                    },
                    {
                        "order_time",
                        payDate
                    },
                    {
                        "refundmoney",
                        Convert.ToDecimal(money) / 100m
                    },
                    {
                        "nonce_str",
                        Guid.NewGuid().ToString().Replace("-", "")
                    }
                };
                string text = ToUrl(sortedDictionary);
                string sign = MakeSign(text);
                text = text + "&sign=" + sign;
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("YouLian", orderid + "======开始退款：" + text);
               
                string response = new HttpUtil().HttpPost(url+ refundUrl, text);
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("YouLian", orderid + "======退款响应：" + response);
                RefundResponse refundResponse = JsonConvert.DeserializeObject<RefundResponse>(response);
                // Any status other than "10000" is reported with the service's message as a remote
                // error.
                if (refundResponse != null && refundResponse.status != "10000")
                {
                    xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>远程返回：" + refundResponse.message + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
                else
                {
                    switch (refundResponse.status)
                    {
                        case "10000":
                            parent.Add(new XElement("return_code", "SUCCESS"));
                            parent.Add(new XElement("MESSAGE", ""));
                            parent.Add(new XElement("payment", GetType(refundResponse.service)));
                            break;
                        case "4001":
                            xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款错误</TITLE><MESSAGE>正在退款中,请查询退款状态</MESSAGE></HEAD><BODY/></WU_ROOT>");
                            break;
                        default:
                            xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款错误</TITLE><MESSAGE>" + refundResponse.message + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape("系统异常：" + ex.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xml.ToString());
            return xmlDocument;
        }

        /// <summary>
        /// The service is taken from GetService type 4. Unlike the other calls, the body is posted
        /// as JSON that includes the sign, rather than as a form string.
        /// </summary>
        public XmlDocument Cancel(string orderid, string auth_type, string rec_device)
        {
            XDocument xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement parent = new XElement("RETURN_DATA");
            xml.Root.Add(new XElement("BODY", parent));
            try
            {
                string service = GetService(4, servicetype);
                // The order time is derived from the order id in the same way as in Refund.
                string payDate = GetPayDate(orderid, rec_device);
                SortedDictionary<string, object> sortedDictionary = new SortedDictionary<string, object>
                {
                    {
                        "service",
                        service
                    },
                    {
                        "apikey",
                        apikey
                    },
                    {
                        "mch_orderid",
                        orderid
                    },
                    {
                        "order_time",
                        payDate
                    },
                    {
                        "nonce_str",
                        Guid.NewGuid().ToString().Replace("-", "")
                    }
                };
                string text = ToUrl(sortedDictionary);
                string sign = MakeSign(text);
                text = text + "&sign=" + sign;
                // The sign is added to the dictionary only after MakeSign has run, so the JSON
                // body carries it without it being part of the signed text.
                sortedDictionary.Add("sign", sign);
                text = JsonConvert.SerializeObject(sortedDictionary);
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("YouLian", orderid + "======开始撤销：" + text);
               
                string response = new HttpUtil().HttpPost(url+ cancelUrl, text);
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("YouLian", orderid + "======撤销响应：" + response);
                RefundResponse refundResponse = JsonConvert.DeserializeObject<RefundResponse>(response);
                // As in Refund, only status "10000" is reported as success, with the payment label
                // taken from the reply's service.
                if (refundResponse != null && refundResponse.status != "10000")
                {
                    xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>远程返回：" + refundResponse.message + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
                else if (refundResponse.status == "10000")
                {
                    parent.Add(new XElement("return_code", "SUCCESS"));
                    parent.Add(new XElement("MESSAGE", ""));
                    parent.Add(new XElement("payment", GetType(refundResponse.service)));
                }
                else
                {
                    xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>撤销错误</TITLE><MESSAGE>" + refundResponse.message + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (Exception ex)
            {
                xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape("系统异常：" + ex.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xml.ToString());
            return xmlDocument;
        }

        /// <summary>
        /// Builds key=value pairs in the dictionary's sorted key order, joined by &amp;. For
        /// example, {apikey=a, money=1.5, service=s} gives "apikey=a&amp;money=1.5&amp;service=s".
        /// </summary>
        public string ToUrl(SortedDictionary<string, object> sort)
        {
            string text = "";
            foreach (KeyValuePair<string, object> item in sort)
            {
                // A null value stops the whole request: the dictionary is logged and
                // WxPayException is thrown for the caller's catch to report.
                if (item.Value == null)
                {
                    Log.Error(this.GetType().ToString(), "参数有值为null的字段!" + JsonConvert.SerializeObject(sort));
                    throw new WxPayException("参数有值为null的字段!");
                }

                // Empty values are left out of the text entirely, so they are neither sent nor
                // signed.
                if (item.Value.ToString() != "")
                {
                    text = text + item.Key + "=" + item.Value?.ToString() + "&";
                }
            }
            // Removes the trailing & left after the last pair.
            return text.Trim('&');
        }

        public string MakeSign(string str)
        {
            // The sign key is appended as a final &signkey= pair before hashing, so the same key
            // must be configured on both ends for the signature to match.
            str = str + "&signkey=" + signkey;
            var md = MD5.Create();
            byte[] bs = md.ComputeHash(Encoding.UTF8.GetBytes(str));
            StringBuilder sb = new StringBuilder();
            foreach (byte b in bs)
            {
                sb.Append(b.ToString("x2"));
            }
            // MD5 yields 16 bytes, which become 32 hex characters written in lower case and then
            // upper-cased.
            return sb.ToString().ToUpper();
        }
        /// <summary>
        /// Reads the last 14 characters of the order id as yyyyMMddHHmmss and returns that moment
        /// as whole Unix seconds. For a 20-character id, characters 6 to 19 are used.
        /// </summary>
        public string GetPayDate(string orderid, string device)
        {
            // Ids too short to hold a timestamp give an empty string, which ToUrl then drops from
            // the request.
            if (orderid.Length < 14)
            {
                return string.Empty;
            }

            string source = orderid.Substring(orderid.Length - 14, 14);
            // A non-digit in any slice makes int.Parse throw, and Refund or Cancel then reports a
            // system exception.
            int year = int.Parse(source.Substring(0, 4));
            int month = int.Parse(source.Substring(4, 2));
            int day = int.Parse(source.Substring(6, 2));
            int hour = int.Parse(source.Substring(8, 2));
            int minute = int.Parse(source.Substring(10, 2));
            int second = int.Parse(source.Substring(12, 2));
            // The DateTime has no kind set, so ToUniversalTime treats it as local time and shifts
            // it by the machine's offset.
            DateTime dateTime = new DateTime(year, month, day, hour, minute, second);
            // 621355968000000000 is the tick count at 1970-01-01 UTC, and each second is
            // 10,000,000 ticks, so the result is seconds since the Unix epoch.
            return ((dateTime.ToUniversalTime().Ticks - 621355968000000000L) / 10000000L).ToString();
        }
        /// <summary>
        /// Type 1 is pay, 2 is query, 3 is refund and 4 is cancel; authType is the configured
        /// servicetype variant.
        /// </summary>
        public string GetService(int type, string authType)
        {
            // Stays empty for an unknown type or variant, in which case ToUrl omits the service
            // key altogether.
            string empty = string.Empty;
            switch (type)
            {
                case 1:
                    switch (authType)
                    {
                        case "0":
                            empty = "pay.comm.barcode";
                            break;
                        case "1":
                            empty = "pay.best.barcode";
                            break;
                        // Only payment has its own name for variant "2"; query, refund and cancel
                        // use the same names as variant "0".
                        case "2":
                            empty = "pay.bdpay.barcode";
                            break;
                    }
                    break;
                case 2:
                    switch (authType)
                    {
                        case "0":
                            empty = "pay.comm.query_order";
                            break;
                        case "1":
                            empty = "pay.best.query_order";
                            break;
                        case "2":
                            empty = "pay.comm.query_order";
                            break;
                    }
                    break;
                case 3:
                    switch (authType)
                    {
                        case "0":
                            empty = "pay.comm.refund_order";
                            break;
                        case "1":
                            empty = "pay.best.refund_order";
                            break;
                        case "2":
                            empty = "pay.comm.refund_order";
                            break;
                    }
                    break;
                case 4:
                    switch (authType)
                    {
                        case "0":
                            empty = "pay.comm.cancel_order";
                            break;
                        case "1":
                            empty = "pay.best.cancel_order";
                            break;
                        case "2":
                            empty = "pay.comm.cancel_order";
                            break;
                    }
                    break;
            }
            return empty;
        }
        /// <summary>
        /// Builds the payment label from the service name in a reply. The first substring found in
        /// the order wxpay, alipay, unpay, jdpay picks the wallet label, and when none matches the
        /// default text is kept.
        /// </summary>
        public string GetType(string services)
        {
            string text = "金玉";
            // Mode "1" returns the bare wallet label without the default prefix.
            if (this.isacronym == "1")
            {
                if (services.Contains("wxpay"))
                {
                    text = "微信";
                    return text;
                }
                if (services.Contains("alipay"))
                {
                    text = "支付宝";
                    return text;
                }
                if (services.Contains("unpay"))
                {
                    text = "云闪付";
                    return text;
                }
                if (services.Contains("jdpay"))
                {
                    text = "京东";
                    return text;
                }
                return text;
            }
            else
            {
                // Mode "0", the default, returns the prefix followed by the wallet label, or the
                // prefix alone when no substring matches.
                if (this.isacronym == "0")
                {
                    if (services.Contains("wxpay"))
                    {
                        text = text + "微信";
                        return text;
                    }
                    if (services.Contains("alipay"))
                    {
                        text = text + "支付宝";
                        return text;
                    }
                    if (services.Contains("unpay"))
                    {
                        text = text + "云闪付";
                        return text;
                    }
                    if (services.Contains("jdpay"))
                    {
                        text = text + "京东";
                        return text;
                    }
                    return text;
                }
                else
                {
                    // Mode "2" ignores the service name and always returns one fixed label.
                    if (this.isacronym == "2")
                    {
                        text = "金玉支付";
                        return text;
                    }
                    // For any other mode the raw setting value itself is used as the label.
                    return this.isacronym;
                }
            }
        }
    }
}
