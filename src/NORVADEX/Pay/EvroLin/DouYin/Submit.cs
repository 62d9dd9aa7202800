/*
 * Redeems coupon certificates against the remote fulfilment API, and its public methods answer
 * with a WU_ROOT XmlDocument. Prepare checks a scanned code or link, totals its amounts in fen and
 * returns the certificate list DES-encrypted. Pay decrypts that same list and verifies the chosen
 * codes. It then records the result in the payment record, in an in-process cache keyed by order
 * id, and in the CsRedisHelper(13) store under the order id plus "rfd". Inquire, InquireH and
 * Refund read those records back to query or cancel. Each remote call first reads "access_token"
 * from that store, falls back to Gettoken, and most retry once when the response text reports an
 * expired token. Failures inside a public method become an error header rather than an exception.
 */
using Common;
using Common.Enums;
using Newtonsoft.Json;
using PayModel.CommonPayModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Utility.StackExchangeRedis;
using NORVADEX.Pay.EvroLin.DouYin.Model;
using NORVADEX.Pay.EvroLin.NoPay;
using NORVADEX.Pay.EvroLin.PayRecord;
using System.Threading;
using System.Data;
using Log = NORVADEX.Pay.EvroLin.WeixinPay.WeixinPayApiV3.Log;

namespace NORVADEX.Pay.EvroLin.DouYin
{
    /// <summary>
    /// One instance is bound to one store: the constructor fixes poi_id and the options, and every
    /// later call reuses them.
    /// </summary>
    public class Submit
    {
        /// <summary>
        /// Comes from the config file, and is replaced by the CodeRelation entry matching the store
        /// when such a list is present.
        /// </summary>
        private string poi_id { set; get; }
        private string client_key { set; get; }
        private string client_secret { set; get; }
        /// <summary>
        /// Defaults to "0"; GetPayType returns it as the payment label unless it is "0" or empty.
        /// </summary>
        private string isacronym { set; get; }
        /// <summary>
        /// Comma-separated list of allowed sku ids, matched exactly with no trimming; empty allows
        /// any sku.
        /// </summary>
        public string sku_id { set; get; }
        /// <summary>
        /// When set, Gettoken returns it instead of requesting a token, and every HttpUtil call
        /// sends the x-sandbox-token header.
        /// </summary>
        public string sandbox_access_token { set; get; }
        /// <summary>
        /// Defaults to "0", which makes Refund refuse any call made with iscancel true.
        /// </summary>
        public string dyiscancel { set; get; }
        public Submit(string rec_organ, string filename)
        {
            XElement config = null;
            try
            {
                // The config file is decrypted with a key taken from the machine's MAC address; if
                // the result is null, every field stays null.
                config = Utils.FileEncrypt.DecryptFile(filename, GetSystemInfo.GetMacAddress());
                if (config != null)
                {
                    this.poi_id = config.Element("poi_id")?.Value.Trim();
                    this.client_key = config.Element("client_key")?.Value.Trim();
                    this.client_secret = config.Element("client_secret")?.Value.Trim();
                    this.isacronym = config.Element("isacronym") == null || string.IsNullOrEmpty(config.Element("isacronym").Value) ? "0" : config.Element("isacronym").Value.Trim();
                    this.sku_id = config.Element("sku_id") == null || string.IsNullOrEmpty(config.Element("sku_id").Value) ? "" : config.Element("sku_id").Value.Trim();
                    this.sandbox_access_token = config.Element("sandbox_access_token") == null || string.IsNullOrEmpty(config.Element("sandbox_access_token").Value) ? "" : config.Element("sandbox_access_token").Value.Trim();
                    this.dyiscancel = config.Element("iscancel") == null || string.IsNullOrEmpty(config.Element("iscancel").Value) ? "0" : config.Element("iscancel").Value.Trim();
                    // Expects a JSON array of {Code, poi_id}. For example,
                    // [{"Code":"A01","poi_id":"P9"}] with rec_organ "A01" sets poi_id to "P9". An
                    // empty array keeps the config poi_id, and a non-empty array without a match
                    // throws.
                    string codeRelation = config.Element("CodeRelation")?.Value.Trim();
                    if (!string.IsNullOrEmpty(codeRelation))
                    {
                        var list = Newtonsoft.Json.JsonConvert.DeserializeObject<List<CodeRelation>>(codeRelation);
                        if (list.Count() != 0)
                        {
                            var first = list.FirstOrDefault(x => x.Code == rec_organ);
                            if (first == null)
                            {
                                throw new Exception("前置机未找到当前门店" + rec_organ + "配置信息,请检查支付配置");
                            }
                            this.poi_id = first.poi_id;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The failure is logged and rethrown, so the Submit instance is never built with a
                // partial config.
                NoPay.Submit.Log("DouYin", $"--验券请求--{ex.Message + ex.InnerException?.Message}----");
                throw ex;
            }
        }

        /// <summary>
        /// The amount in money is sent as consumption_amount for type 8 and is echoed unchanged in
        /// the result. auth_code must be the certificate_code that Prepare returned.
        /// </summary>
        public XmlDocument Pay(string order_id, string subject, int money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, string vercertificate_count, ref NORVADEX.Pay.EvroLin.PayRecord.PayRecord pr, string certificateID)
        {
            XDocument xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" /></WU_ROOT>");

            XElement elem = new XElement("RETURN_DATA");
            xDoc.Root.Add(new XElement("BODY", elem));
            try
            {
                try
                {
                    
                    // This first decryption only tests the format: any failure is replaced by a
                    // message asking for a cashier upgrade. The list is then decrypted again for
                    // use.
                    var tz = JsonConvert.DeserializeObject<List<Certificates>>(DESEncrypt.DecryptBase64(auth_code));
                }
                catch (Exception)
                {
                    throw new Exception("抖音支付,收银核销接口调用有误,请升级收银机程序," + auth_code);
                }

                var ce = JsonConvert.DeserializeObject<List<Certificates>>(DESEncrypt.DecryptBase64(auth_code));
                // Stamps the local order id onto each certificate before the list is cached for
                // Inquire.
                ce.ForEach(x => { x.orderid = order_id; });
                var Token = new CsRedisHelper(13).StringGet("access_token");
                if (Token == null || string.IsNullOrEmpty(Token))
                {
                    Token = Gettoken();
                }


                Dictionary<string, object> parms = new Dictionary<string, object>();
                // An explicit list such as "C1, C2" is trimmed and its empty items dropped, and
                // each id must match a certificate_id in the list. With "C1,C2" against a list
                // holding only C1 the counts are 2 and 1, and verification is refused before any
                // remote call.
                if (!string.IsNullOrWhiteSpace(certificateID))
                {
                    var certificateIDList = certificateID.Split(',').Select(s => s.Trim()).Where (s=> !string.IsNullOrEmpty(s))
                        .ToArray();
                    var encrypted_codes = ce.Where(s => certificateIDList.Contains(s.certificate_id))
                        .Select(m => m.encrypted_code).ToList();
               

                    if (certificateIDList.Length != encrypted_codes.Count)
                    {
                        throw new CustomException($"核销失败：传入数量为{certificateIDList.Length},核销数量为{encrypted_codes.Count}");
                    }

                    parms = new Dictionary<string, object>
                    {
                                { "verify_token",        ce.FirstOrDefault().verify_token},
                                { "poi_id",              poi_id},
                                { "encrypted_codes" ,    encrypted_codes}
                    };
                }
                else
                {
                    // Without explicit ids, the first count entries are verified:
                    // vercertificate_count when it is positive, else all of them. With three
                    // certificates and "2", the first two codes are sent. A non-numeric count
                    // throws and becomes an error document.
                    int count = ce.Count;
                    if (!string.IsNullOrWhiteSpace(vercertificate_count) && Convert.ToInt32(vercertificate_count) > 0)
                    {
                        count = Convert.ToInt32(vercertificate_count);
                    }

                    parms = new Dictionary<string, object>
                    {
                                { "verify_token",        ce.Take(count).FirstOrDefault().verify_token},
                                { "poi_id",              poi_id},
                                { "encrypted_codes" ,    ce.Take(count).Select(a => a.encrypted_code).ToList()}
                    };

                }
                // Type 8 needs the actual spend and the local order number. The type is read from
                // the first entry, which Prepare set the same for all entries.
                if (ce.FirstOrDefault().groupon_type == 8)
                {
                    //nb     consumption_amount  int  必须 券实际交易金额，【单位分】
                    //nb     out_order_id  string  必须 本地服务单号
                    parms.Add("consumption_amount", money);
                    parms.Add("out_order_id", order_id);
                }

                var postJson = JsonConvert.SerializeObject(parms);
                NoPay.Submit.Log("DouYin", $"{order_id}--验券请求--{postJson}----");
                var re = new HttpUtil().HttppOST("https://open.douyin.com/goodlife/v1/fulfilment/certificate/verify/", Token, postJson, sandbox_access_token);
                // A token-expiry text triggers one retry with a fresh token; Gettoken deletes the
                // cached token before requesting a new one.
                if (re.Contains("access_token过期"))
                {
                    Token = Gettoken();
                    re = new HttpUtil().HttppOST("https://open.douyin.com/goodlife/v1/fulfilment/certificate/verify/", Token, postJson, sandbox_access_token);
                }
                NoPay.Submit.Log("DouYin", $"{order_id}--验券响应--{re}----");
                //缓存
                DataCache.SetCache(order_id, ce, TimeSpan.FromDays(1));

                var VerifyRoot = JsonConvert.DeserializeObject<VerifyRoot>(re);
                List<VerifyRootCache> vercache = new List<VerifyRootCache>();

                string orderid = "";
                string origincode = "";
                // Any single result with a non-zero code throws its msg, which the outer catch
                // turns into an error document; nothing is then recorded or stored.
                if (VerifyRoot.data.error_code == 0 && VerifyRoot.data.description == "success")
                {
                    VerifyRoot.data.verify_results.ForEach(a =>
                    {
                        if (a.result != 0)
                        {
                            throw new Exception(a.msg);
                        }
                        try
                        {
                            // Groups the results by remote order. Results from orders O1, O1, O2
                            // give orderid "O1,O2" and all their origin codes joined with commas.
                            // The same strings are recomputed for each result.
                            var order = VerifyRoot.data.verify_results.GroupBy(g => g.order_id);
                            List<string> origincodeLst = new List<string>();
                            foreach (var item in order)//抖音商家编码
                            {
                                origincodeLst.AddRange(item.Select(or => or.origin_code).ToList());
                            }
                            orderid = string.Join(",", order.Select(c => c.Key).ToList());//抖音订单
                            origincode = string.Join(",", origincodeLst.Select(c => c).ToList());
                        }
                        catch (Exception ex)
                        {
                            NoPay.Submit.Log("DouYin", $"{order_id}--解析订单响应--{ex.Message}----");
                        }
                        // Every cache entry carries the whole verified code list and the shared
                        // order and origin strings, plus its own verify and certificate ids.
                        vercache.Add(new VerifyRootCache
                        {
                            certificate_id = a.certificate_id,
                            verify_id = a.verify_id,
                            groupon_type = ce.FirstOrDefault().groupon_type,
                            encrypted_codes=string.Join(",", (List<string>)parms["encrypted_codes"]),
                            order_id = orderid,
                            origin_code=origincode
                        });
                    });

                    var Rfd = new CsRedisHelper(13);
                    // Refund reads this same key (trimmed order id plus "rfd") to find what to
                    // cancel within the day.
                    Rfd.StringSet(order_id.Trim() + "rfd", vercache, TimeSpan.FromDays(1));
                    // TransID and MK both hold the cache list as JSON; Inquire and Refund accept
                    // it back through PayRcdjson.Mk.
                    pr.TransID = Newtonsoft.Json.JsonConvert.SerializeObject(vercache);
                    pr.Stt = Enum_PayStatuss.
                        Pay_SUCCESS;
                    pr.MK = pr.TransID;
                    pr.Record();
                    LoggerHelper.writeToEs(pr.CpnID,pr.ERPCpnId,pr.Area,pr.PayID,pr.PayChannel, Newtonsoft.Json.JsonConvert.SerializeObject(pr), "payrecord");
                    elem.Add(new XElement("return_code", "SUCCESS"));
                    elem.Add(new XElement("MESSAGE", ""));
                    elem.Add(new XElement("order_id", order_id));
                    // pay_nd here carries the remote order ids, not the verify ids.
                    elem.Add(new XElement("pay_nd", orderid));
                    elem.Add(new XElement("money_type", "CNY"));
                    elem.Add(new XElement("money", money));
                    elem.Add(new XElement("pay_info", "抖音_核销"));
                    elem.Add(new XElement("payment", GetPayType()));
                    if (ce.FirstOrDefault().groupon_type == 8)
                    {
                        elem.Add(new XElement("principal_amount", VerifyRoot.data.verify_results.FirstOrDefault().verify_amount_info.benefit_amount.principal_amount));
                        elem.Add(new XElement("benefit_amount", VerifyRoot.data.verify_results.FirstOrDefault().verify_amount_info.benefit_amount.benefit_amount));
                    }
                }
                else
                {
                    // The record is written with no change to its status. A rate-limit description
                    // ("请稍后再试") leads to a 2-second wait and a query whose result is returned
                    // instead. That query finds the codes in the cache entry written above, since
                    // vercache is empty at this point.
                    pr.Record();
                    //判断失败原因是不是频次控制，是的话等待后查询核销结果
                    if (VerifyRoot.data.description.Contains("请稍后再试"))
                    {
                        Thread.Sleep(2000);
                        return Inquire(order_id, "", JsonConvert.SerializeObject(vercache));
                    }
                    throw new CustomException("核销失败：" + VerifyRoot.data.description);
                }

            }
            catch (Exception ex)
            {
                // An error answer keeps only the header, with TYPE, CODE, TITLE and the message
                // escaped by SecurityElement.Escape so it stays valid XML. BODY is left empty.
                xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message) + "</MESSAGE></HEAD><BODY /></WU_ROOT>");
            }
            // The XDocument is converted to an XmlDocument by round-tripping through its string
            // form.
            var re_ = new XmlDocument();
            re_.LoadXml(xDoc.ToString());

            return re_;
        }
        /// <summary>
        /// 验证并获取核销券的信息
        /// </summary>
        /// <param name="auth_code"></param>
        /// <returns></returns>
        public XmlDocument Prepare(string auth_code)
        {
            XDocument xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" /></WU_ROOT>");

            XElement elem = new XElement("RETURN_DATA");
            xDoc.Root.Add(new XElement("BODY", elem));
            try
            {
                var Token = new CsRedisHelper(13).StringGet("access_token");
                if (Token == null || string.IsNullOrEmpty(Token))
                {
                    Token = Gettoken();
                }
                var encrypted_code = "";
                Dictionary<string, string> parmsParent = new Dictionary<string, string>();
                // For a link, the request does not follow redirects. The Location header, or the
                // link itself when that header is missing, is searched for the text between
                // "object_id=" and "&utm_campaign". In "...object_id=XYZ&utm_campaign=a", that is
                // "XYZ"; with no match an empty value is sent.
                if (auth_code.Contains("http"))
                {
                    // Sets the allowed TLS versions for the whole process, not only for this
                    // request.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;//可以不设置 由服务机器可支持情况设置 测试机器仅能设置Tls1.1
                    HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(auth_code);
                    httpWebRequest.AllowAutoRedirect = false;
                    using (HttpWebResponse response = (HttpWebResponse)httpWebRequest.GetResponse())
                    {
                        encrypted_code = response.Headers["Location"] ?? auth_code;
                    }
                    string pattern = @"(?<=(object_id=))[.\s\S]*?(?=(&utm_campaign))";
                    var value = Regex.Match(encrypted_code, pattern).Value;
                    parmsParent.Add("encrypted_data", value);
                }
                else
                {
                    parmsParent.Add("code", auth_code);
                }
                // The dictionary is turned into the query string that HttpGet appends after "?".
                string postJson = Common.EncryptHelper.ParseDictionaryget(parmsParent);

                NoPay.Submit.Log("DouYin", $"验券准备请求--{postJson}----");

                var re = new HttpUtil().HttpGet("https://open.douyin.com/goodlife/v1/fulfilment/certificate/prepare/", Token, postJson, sandbox_access_token);
                if (re.Contains("access_token过期"))
                {
                    Token = Gettoken();
                    re = new HttpUtil().HttpGet("https://open.douyin.com/goodlife/v1/fulfilment/certificate/prepare/", Token, postJson, sandbox_access_token);

                }
                NoPay.Submit.Log("DouYin", $"验券准备响应--{re}----");
                var prepareRootData = JsonConvert.DeserializeObject<PrepareRoot>(re);

                if (prepareRootData.data.error_code == 0 && prepareRootData.data.description == "success")
                {
                    List<Certificates> certificates = new List<Certificates>();
                    List<Certificates> certificatesList = new List<Certificates>();
                    // The first certificate alone decides the sku check, the type and the amount
                    // formula for the whole set.
                    var firstobj = prepareRootData.data.certificates.FirstOrDefault();
                    if (firstobj == null)
                    {
                        throw new Exception("当前没有可用用的券");
                    }

                    // With sku_id "S1,S2" and a first sku of "S3", preparation is refused; only
                    // the first certificate's sku is checked.
                    if (!string.IsNullOrEmpty(this.sku_id) && !this.sku_id.Split(',').ToList().Contains(firstobj.sku.sku_id))
                    {
                        throw new Exception($"{firstobj.sku.sku_id},不允许核销，请联系收银员到指定核销处核销");
                    }


                    // Builds two lists per certificate. The encrypted one carries the verify data
                    // and the price in yuan; the display one carries formatted times and the raw
                    // fen price. A price of 1990 becomes 19.90 in the first and 1990 in the
                    // second.
                    prepareRootData.data.certificates.ForEach(obj =>
                    {
                        certificates.Add(new Certificates
                        {
                            verify_token = prepareRootData.data.verify_token,
                            encrypted_code = obj.encrypted_code,
                            title = "",
                            certificate_id = obj.certificate_id,
                            market_price = Convert.ToDecimal(obj.sku.market_price) / 100

                        });
                        certificatesList.Add(new Certificates
                        {
                            certificate_id = obj.certificate_id,
                            start_time = DataTimeYYMMDD(obj.start_time),
                            expire_time = DataTimeYYMMDD(obj.expire_time),
                            market_price = obj.sku.market_price,
                            encrypted_code = "",
                            title = "",
                            verify_token = ""
                        });
                    });

                    // Types 1 and 2 keep these defaults: one count per certificate and the sum of
                    // the prices in yuan.
                    var certificate_count = certificates.Count;
                    var list_market_amount = certificates.Sum(a => a.market_price);
                    // Type 7 counts units by integer division. For example, 6000 / 2000 gives 3
                    // and money 60.00. With booking info, book_product_number 2 gives 2000 * 2 /
                    // 100 = 40.00. A zero market_price throws and becomes an error document.
                    if (firstobj.sku.groupon_type == 7)
                    {
                        certificate_count = firstobj.amount.list_market_amount / firstobj.sku.market_price;
                        list_market_amount = Convert.ToDecimal(firstobj.amount.list_market_amount) / 100;
                        if (firstobj.book_info != null)
                        {
                            certificate_count = firstobj.book_info.book_product_number;
                            list_market_amount = Convert.ToDecimal(firstobj.sku.market_price * certificate_count) / 100;
                        }
                    }
                    else if (firstobj.sku.groupon_type == 3)
                    {
                        certificate_count = 1;
                        list_market_amount = Convert.ToDecimal(firstobj.time_card.serial_amount_list.FirstOrDefault().amount.list_market_amount) / 100;
                    }
                    else if (firstobj.sku.groupon_type == 8)
                    {
                        certificate_count = 1;
                        list_market_amount = Convert.ToDecimal(firstobj.benefit_Card_Info.left_amount.total_amount) / 100;
                    }
                    else if (!(firstobj.sku.groupon_type == 1 || firstobj.sku.groupon_type == 2))
                    {
                        throw new Exception($"当前券类型暂不支持,{firstobj.sku.groupon_type}");
                    }

                    // These three totals accumulate in fen and are divided by 100 only when
                    // written out.
                    decimal platform_discount_amount = 0;
                    decimal coupon_pay_amount = 0;
                    decimal pay_amount = 0;
                    prepareRootData.data.certificates.ForEach(a =>
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(a.amount.platform_discount_amount))
                            {
                                platform_discount_amount += Convert.ToDecimal(a.amount.platform_discount_amount);
                            }
                        }
                        catch (Exception)
                        {
                            platform_discount_amount = 0;
                        }

                        //是否团购满减券
                        if (a.sku.groupon_type == 7)
                        {
                            platform_discount_amount = 0;
                            coupon_pay_amount = 0;
                            if (a.book_info != null)
                            {
                                coupon_pay_amount += a.book_info.verify_amount;
                                if (coupon_pay_amount <= 0)
                                {
                                    coupon_pay_amount += a.amount.pay_amount;
                                }
                            }
                        }
                        else
                        {
                            coupon_pay_amount += a.amount.coupon_pay_amount;
                        }
                        // pay_amount sums every certificate whatever its type; types 3 and 8 then
                        // add more to it below.
                        pay_amount += a.amount.pay_amount;
                    });
                    // Type 3 replaces the discount and coupon totals with the first serial entry's
                    // figures, and adds the coupon amount on top of the summed pay_amount.
                    if (firstobj.sku.groupon_type == 3)
                    {
                        platform_discount_amount = 0;
                        coupon_pay_amount = 0;
                        Time_cardAmount sm = firstobj.time_card.serial_amount_list.FirstOrDefault().amount;

                        if (sm.platform_discount_amount != 0)
                        {
                            platform_discount_amount += Convert.ToDecimal(sm.platform_discount_amount);
                        }
                        coupon_pay_amount += sm.coupon_pay_amount;
                        pay_amount += coupon_pay_amount;
                    }
                    // Type 8 drops the discount, and uses principal_amount as the coupon amount,
                    // also added to pay_amount.
                    if (firstobj.sku.groupon_type == 8)
                    {
                        platform_discount_amount = 0;
                        coupon_pay_amount =Convert.ToDecimal(firstobj.benefit_Card_Info.left_amount.principal_amount);
                        pay_amount +=coupon_pay_amount;
                    }

                    // Every entry gets the first certificate's type, so Pay can read the type from
                    // any entry.
                    certificates.ForEach(
                        a=> {
                            a.groupon_type = firstobj.sku.groupon_type;
                        }
                    );

                    elem.Add(new XElement("return_code", "SUCCESS"));
                    elem.Add(new XElement("MESSAGE", ""));
                    elem.Add(new XElement("order_id", ""));
                    elem.Add(new XElement("pay_nd", ""));
                    elem.Add(new XElement("grouptype", firstobj.sku.groupon_type));
                    elem.Add(new XElement("money_type", "CNY"));
                    elem.Add(new XElement("money", list_market_amount));
                    // This encrypted JSON is what the cashier passes back to Pay as auth_code.
                    elem.Add(new XElement("certificate_code", DESEncrypt.EncryptBase64(JsonConvert.SerializeObject(certificates))));
                    elem.Add(new XElement("certificate_count", certificate_count));//团购套餐,N选M，传此字段为2 （1:普通团购，2:团购套餐，3:次卡，5:酒店券，6:电影票券团购, 8:权益券:首期版上线）
                    elem.Add(new XElement("certificatesList", JsonConvert.SerializeObject(certificatesList)));//券规格
                    // Shows discount plus coupon in yuan: 300 + 1700 fen gives 20. user_pay_amount
                    // is the pay_amount total divided the same way.
                    elem.Add(new XElement("pay_amount", (platform_discount_amount + coupon_pay_amount) / 100));
                    elem.Add(new XElement("user_pay_amount", pay_amount / 100));
                    elem.Add(new XElement("sku_id", firstobj.sku.sku_id));
                    elem.Add(new XElement("pay_info", "抖音_验券"));
                    elem.Add(new XElement("payment", "抖音券"));
                }
                else
                {
                    throw new Exception("获取验券信息失败" + prepareRootData.data.description);
                }
            }
            catch (Exception ex)
            {
                // Unlike the other methods, this error message also includes the inner exception's
                // message.
                xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message) + "</MESSAGE></HEAD><BODY /></WU_ROOT>");
            }
            var re_ = new XmlDocument();
            re_.LoadXml(xDoc.ToString());

            return re_;
        }
        /// <summary>
        /// 订单查询
        /// </summary>
        /// <param name="out_trade_no"></param>
        /// <param name="pay_no"></param>
        /// <param name="pay_recdjson"></param>
        /// <returns></returns>
        public XmlDocument Inquire(string out_trade_no, string pay_no, string pay_recdjson)
        {
            XDocument xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" /></WU_ROOT>");

            XElement elem = new XElement("RETURN_DATA");
            xDoc.Root.Add(new XElement("BODY", elem));
            try
            {
                var encrypted_code = "";
                List<Certificates> ce = null;
                int groupon_type = 0;
                // A missing or mistyped cache entry throws inside this block and is ignored,
                // leaving encrypted_code as "".
                try
                {
                    ce = (List<Certificates>)DataCache.GetCache(out_trade_no);//缓存
                    encrypted_code = ce.Select(a => a.encrypted_code).FirstOrDefault();
                }
                catch (Exception)
                {
                }

                // The record fallback runs when the cached list is empty or its first code is
                // null. When there is no cache entry at all, ce is null, the test is false, and
                // the empty code is queried.
                if (encrypted_code == null || ce?.Count <= 0)
                {
                    // Only the first VerifyRootCache entry of the record's Mk JSON is read. Its
                    // encrypted_codes string may hold several codes joined by commas and is sent
                    // as it is.
                    if (!string.IsNullOrEmpty(pay_recdjson))
                    {
                        var PayRcdjson = JsonConvert.DeserializeObject<PayRcdjson>(pay_recdjson);
                        var MK = JsonConvert.DeserializeObject<List<VerifyRootCache>>(PayRcdjson.Mk);
                        encrypted_code = MK.FirstOrDefault().encrypted_codes;
                        groupon_type = MK.FirstOrDefault().groupon_type;
                    }
                    else
                    {
                        throw new Exception("当前订单暂无记录信息,无法查询,请前往来客平台查询核销情况");
                    }
                }


                var Token = new CsRedisHelper(13).StringGet("access_token");
                if (Token == null || string.IsNullOrEmpty(Token))
                {
                    Token = Gettoken();
                }
                Dictionary<string, string> parmsParent = new Dictionary<string, string>{
                            { "encrypted_code",encrypted_code}
                        };
                // groupon_type stays 0 unless the record fallback set it, so only record-based
                // lookups of type 8 go to InquireH.
                if (groupon_type == 8)
                {
                    return InquireH(out_trade_no, pay_no, pay_recdjson);
                }

                var post = JsonConvert.SerializeObject(parmsParent);
                NoPay.Submit.Log("DouYin", $"{out_trade_no}--查询验券请求--{post}----");
                // HttpGetQuery URL-encodes the code value and sends the access-token header.
                var re = new HttpUtil().HttpGetQuery("https://open.douyin.com/goodlife/v1/fulfilment/certificate/get/", Token, parmsParent, sandbox_access_token);
                NoPay.Submit.Log("DouYin", $"{out_trade_no}--查询验券响应--{re}----");
                var prepareRootData = JsonConvert.DeserializeObject<QueryRoot>(re);
                if (prepareRootData.data.error_code == 0 && prepareRootData.data.certificate.status == 2)
                {
                    elem.Add(new XElement("return_code", "SUCCESS"));
                    elem.Add(new XElement("MESSAGE", ""));
                    elem.Add(new XElement("order_id", out_trade_no));
                    // Writes pay_nd as verify_id + "_" + certificate_id, the form Refund splits on
                    // '_'.
                    elem.Add(new XElement("pay_nd", prepareRootData.data.certificate.verify.verify_id + "_" + prepareRootData.data.certificate.verify.certificate_id));
                    elem.Add(new XElement("money_type", "CNY"));
                    // market_price is an int, so dividing by 100 is integer division: 1990 fen
                    // gives 19.
                    elem.Add(new XElement("money", prepareRootData.data.certificate.sku.market_price / 100));
                    elem.Add(new XElement("pay_info", "抖音_核销"));
                    elem.Add(new XElement("payment", GetPayType()));
                }
                else
                {
                    throw new Exception("查询失败" + prepareRootData.data.description);
                }
            }
            catch (Exception ex)
            {
                xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message) + "</MESSAGE></HEAD><BODY /></WU_ROOT>");
                Log.Error2("MicroPay-DoraBao", xDoc.ToString());
            }
            var re_ = new XmlDocument();
            re_.LoadXml(xDoc.ToString());
            return re_;
        }

        /// <summary>
        /// Same lookup as Inquire, but it queries the query endpoint, retries once on token expiry,
        /// and for type 8 queries by the local order id instead of the code.
        /// </summary>
        public XmlDocument InquireH(string out_trade_no, string pay_no, string pay_recdjson)
        {
            XDocument xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" /></WU_ROOT>");

            XElement elem = new XElement("RETURN_DATA");
            xDoc.Root.Add(new XElement("BODY", elem));
            try
            {
                var encrypted_code = "";
                List<Certificates> ce = null;
                int groupon_type = 0;
                try
                {
                    ce = (List<Certificates>)DataCache.GetCache(out_trade_no);//缓存
                    encrypted_code = ce.Select(a => a.encrypted_code).FirstOrDefault();
                }
                catch (Exception)
                {
                }
                // Here a missing cache entry (ce null) also leads to the record fallback, unlike
                // in Inquire.
                if (ce == null || ce?.Count <= 0)
                {
                    if (!string.IsNullOrEmpty(pay_recdjson))
                    {
                        PayRcdjson PayRcdjson = JsonConvert.DeserializeObject<PayRcdjson>(pay_recdjson);
                        var MK = JsonConvert.DeserializeObject<List<VerifyRootCache>>(PayRcdjson.Mk);
                        encrypted_code = MK.FirstOrDefault().encrypted_codes;
                        groupon_type = MK.FirstOrDefault().groupon_type;
                    }
                    else
                    {
                        throw new Exception("当前订单暂无记录信息,无法查询,请前往来客平台查询核销情况");
                    }
                }
                var Token = new CsRedisHelper(13).StringGet("access_token");
                if (Token == null || string.IsNullOrEmpty(Token))
                {
                    Token = Gettoken();
                }
                Dictionary<string, string> parmsParent = new Dictionary<string, string>{
                            { "encrypted_code",encrypted_code}
                        };
                if (groupon_type == 8)
                {
                    // For type 8 the code is dropped and the query uses out_trade_no as order_id.
                    parmsParent = new Dictionary<string, string>{
                            { "order_id", out_trade_no}
                        };
                }
                var post = JsonConvert.SerializeObject(parmsParent);
                NoPay.Submit.Log("DouYin", $"{out_trade_no}--查询验券请求--{post}----");
                var re = new HttpUtil().HttpGetQuery("https://open.douyin.com/goodlife/v1/fulfilment/certificate/query/", Token, parmsParent, sandbox_access_token);
                NoPay.Submit.Log("DouYin", $"{out_trade_no}--查询验券响应--{re}----");
                if (re.Contains("access_token过期"))
                {
                    Token = Gettoken();
                    re = new HttpUtil().HttpGetQuery("https://open.douyin.com/goodlife/v1/fulfilment/certificate/query/", Token, parmsParent, sandbox_access_token);
                }
                var prepareRootData = JsonConvert.DeserializeObject<QueryRoot>(re);
                if (prepareRootData.data.error_code == 0 && prepareRootData.data.certificate.status == 2)
                {
                    elem.Add(new XElement("return_code", "SUCCESS"));
                    elem.Add(new XElement("MESSAGE", ""));
                    elem.Add(new XElement("order_id", out_trade_no));
                    elem.Add(new XElement("pay_nd", prepareRootData.data.certificate.verify.verify_id + "_" + prepareRootData.data.certificate.verify.certificate_id));
                    elem.Add(new XElement("money_type", "CNY"));
                    elem.Add(new XElement("money", prepareRootData.data.certificate.sku.market_price / 100));
                    elem.Add(new XElement("pay_info", "抖音_核销"));
                    elem.Add(new XElement("payment", GetPayType()));
                }
                else
                {
                    throw new Exception("查询失败" + prepareRootData.data.description);
                }
            }
            catch (Exception ex)
            {
                xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message) + "</MESSAGE></HEAD><BODY /></WU_ROOT>");
                Log.Error2("MicroPay-DoraBao", xDoc.ToString());
            }
            var re_ = new XmlDocument();
            re_.LoadXml(xDoc.ToString());
            return re_;
        }
        /// <summary>
        /// 券撤销
        /// </summary>
        /// <param name="out_trade_no"></param>
        /// <param name="refund_id"></param>
        /// <param name="pay_nd"></param>
        /// <param name="money"></param>
        /// <param name="refund_amount"></param>
        /// <param name="prpay_nd"></param>
        /// <param name="payRcdjson"></param>
        /// <param name="iscancel"></param>
        /// <returns></returns>
        public XmlDocument Refund(string out_trade_no, string refund_id, string pay_nd, int money, decimal refund_amount,string prpay_nd,string payRcdjson, bool iscancel = false)
        {
            XDocument xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" /></WU_ROOT>");

            XElement elem = new XElement("RETURN_DATA");
            xDoc.Root.Add(new XElement("BODY", elem));
            try
            {
                List<VerifyRootCache> MK = new List<VerifyRootCache>();

                // iscancel set together with dyiscancel "0" refuses before any token or remote
                // call.
                if (iscancel && dyiscancel == "0")//抖音自己退款,退款时是否调用抖音退回接口
                {
                    throw new Exception("当前抖音接口撤销退款功能关闭,请联系管理员");
                }



                var Token = new CsRedisHelper(13).StringGet("access_token");
                if (Token == null || string.IsNullOrEmpty(Token))
                {
                    Token = Gettoken();
                }

                var Rfd = new CsRedisHelper(13);
                // Read as raw text only to test whether the entry exists; the typed list is read
                // again below.
                var ce = Rfd.StringGet(out_trade_no.Trim() + "rfd");

                MK = new List<VerifyRootCache>();
                if (!string.IsNullOrEmpty(payRcdjson))
                {
                    var PayRcdjson = JsonConvert.DeserializeObject<PayRcdjson>(payRcdjson);
                    MK = JsonConvert.DeserializeObject<List<VerifyRootCache>>(PayRcdjson.Mk);
                }
                else if (ce == null)
                {
                    // "V1_C1,V2_C2" gives two entries. An item without '_' throws on ids[1], which
                    // is reported as "erp数据格式错误".
                    if (pay_nd.Contains(","))
                    {
                        try
                        {
                            pay_nd.Split(',').ToList().ForEach(x =>
                            {
                                var ids = x.Split('_');
                                MK.Add(new VerifyRootCache
                                {
                                    verify_id = ids[0],
                                    certificate_id = ids[1]
                                });
                            });
                        }
                        catch (Exception)
                        {
                            throw new Exception($"erp数据格式错误");
                        }
                    }
                    else
                    {

                        NoPay.Submit.Log("DouYin", "验券撤销请求订单--" + ce + "，云上订单：" + prpay_nd + "----");
                        // A non-empty prpay_nd must be a JSON VerifyRootCache list, and a parse
                        // failure becomes the one-hour message. Otherwise pay_nd alone must be
                        // "verify_id_certificate_id".
                        if (!string.IsNullOrEmpty(prpay_nd))
                        {
                            try
                            {
                                MK = JsonConvert.DeserializeObject<List<VerifyRootCache>>(prpay_nd);
                            }
                            catch (Exception)
                            {
                                throw new Exception($"当前券已超过1小时,不允许退回");
                            }
                        }
                        else
                        {
                            var ids = pay_nd.Split('_');
                            MK.Add(new VerifyRootCache
                            {
                                verify_id = ids[0],
                                certificate_id = ids[1]
                            });
                        }
                    }
                }       
                else
                { 
                    //处理此条记录
                    MK = Rfd.StringGet<List<VerifyRootCache>>(out_trade_no.Trim() + "rfd");              
                }

               
                string re = "";
                bool istrue = false;
                // Sends one cancel request per entry. Besides the expiry text, any response
                // containing "重新" also gets a fresh token and one retry.
                MK.ForEach(x=> {
                    Dictionary<string, object> parmsParent = new Dictionary<string, object>{
                          { "verify_id",        x.verify_id},
                          { "certificate_id",        x.certificate_id}
                };
                    var post = JsonConvert.SerializeObject(parmsParent);
                    NoPay.Submit.Log("DouYin", "验券撤销请求http--" + post + "----");

                    re = new HttpUtil().HttppOST("https://open.douyin.com/goodlife/v1/fulfilment/certificate/cancel/", Token, post, sandbox_access_token);
                    if (re.Contains("access_token过期")|| re.Contains("重新"))
                    {
                        Token = Gettoken();
                        post = JsonConvert.SerializeObject(parmsParent);
                        NoPay.Submit.Log("DouYin", "验券撤销请求-重新获取token--" + post + "----");
                        re = new HttpUtil().HttppOST("https://open.douyin.com/goodlife/v1/fulfilment/certificate/cancel/", Token, post, sandbox_access_token);
                    }
                    NoPay.Submit.Log("DouYin", "验券撤销响应--" + re + "----");
                    // istrue records whether any cancel succeeded, but the result document below
                    // is decided by re, which holds only the last response.
                    var p = JsonConvert.DeserializeObject<PrepareRoot>(re);
                    if (p.data.error_code == 0)
                    {
                        istrue = true;
                    }
                });
             
                // With an empty MK list re stays "", deserialization yields null, and the
                // resulting exception becomes an error document.
                var prepareRootData = JsonConvert.DeserializeObject<PrepareRoot>(re);
                if (prepareRootData.data.error_code == 0)
                {
                    elem.Add(new XElement("return_code", "SUCCESS"));
                    elem.Add(new XElement("MESSAGE", ""));
                    elem.Add(new XElement("order_id", out_trade_no));
                    // pay_nd is echoed exactly as the caller passed it.
                    elem.Add(new XElement("pay_nd", pay_nd));
                    elem.Add(new XElement("money_type", "CNY"));
                    elem.Add(new XElement("money", money));
                    elem.Add(new XElement("pay_info", "抖音_撤销"));
                    elem.Add(new XElement("payment", GetPayType()));



                }
                else
                {
                    throw new Exception("券撤销失败" + prepareRootData.data.description);
                }


            }
            catch (Exception ex)
            {
                xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message) + "</MESSAGE></HEAD><BODY /></WU_ROOT>");
                Log.Error2("MicroPay-DoraBao", xDoc.ToString());
            }
            var re_ = new XmlDocument();
            re_.LoadXml(xDoc.ToString());
            return re_;
        }
        /// <summary>
        /// 关闭
        /// </summary>
        /// <returns></returns>
        public XmlDocument Cancel(string out_trade_no, string pay_nd)
        {
            XDocument xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" /></WU_ROOT>");

            XElement elem = new XElement("RETURN_DATA");
            xDoc.Root.Add(new XElement("BODY", elem));
            var re_ = new XmlDocument();
            re_.LoadXml(xDoc.ToString());
            return re_;
        }
        /// <summary>
        /// 订单查询
        /// </summary>
        /// <param name="timestamp"></param>
        /// <param name="requestNum"></param>
        /// <param name="orderNum"></param>
        /// <returns></returns>
        private QueryRoot Query(string timestamp, string requestNum, string orderNum = "")
        {
            int num = 60;
            string re = "";
            try
            {
                var encrypted_code = (string)DataCache.GetCache(requestNum);//缓存
                if (string.IsNullOrEmpty(encrypted_code))
                {
                    throw new Exception("当前订单暂无记录信息,无法查询,请前往来客平台查询核销情况");
                }
                Dictionary<string, string> parmsParent = new Dictionary<string, string>{
                            { "encrypted_code",encrypted_code}
                        };
                var post = EncryptHelper.ParseDictionaryget(parmsParent);
                NoPay.Submit.Log("DouYin", $"验券请求--{post}----");
                while (num-- > 0)
                {
                    re = new HttpUtil().HttpGet("https://open.douyin.com/goodlife/v1/fulfilment/certificate/get/", "", post, "");

                    NoPay.Submit.Log("DouYin", $"验券响应--{re}----");

                    var prepareRootData = JsonConvert.DeserializeObject<QueryRoot>(re);

                    if (prepareRootData.data.error_code == 0)
                    {
                        //验券状态：1-未验券 2-已验券 3-未验券已过期
                        var da = prepareRootData.data.certificate.status;

                    }
                }

                return new QueryRoot { data = new QueryData { error_code = -1 } };
            }
            catch (Exception ex)
            {
                Log.Error2("MicroPay-DoraBao", "查询异常" + ex.Message + re);
                throw new Exception(ex.Message);
            }
        }


        /// <summary>
        /// 获取授权token
        /// https://developer.open-douyin.com/docs/resource/zh-CN/goodlife/get-started/permissioncredential
        /// </summary>
        /// <returns></returns>
        private string Gettoken()
        {
            if (!string.IsNullOrEmpty(sandbox_access_token))
            {
                return this.sandbox_access_token;
            }

            SortedDictionary<string, string> post = new SortedDictionary<string, string>();
            var Token = new CsRedisHelper(13).KeyDelete("access_token");
            post.Add("client_key", this.client_key);
            post.Add("client_secret", this.client_secret);
            post.Add("grant_type", "client_credential");
            // The request log leaves out client_secret.
            NoPay.Submit.Log("DouYin", $"获取access_token 请求参数--{JsonConvert.SerializeObject(post.Where(p => p.Key != "client_secret").ToDictionary(p => p.Key, p => p.Value))}----");
            var value = HttpUtil.Post("https://open.douyin.com/oauth/client_token/", post);
            // The response log replaces the access_token value with "***"; a null response is
            // logged as empty.
            NoPay.Submit.Log("DouYin", $"获取access_token 响应参数--{Regex.Replace(value ?? "", "\"access_token\"\\s*:\\s*\"[^\"]*\"", "\"access_token\":\"***\"")}----");
            var model = JsonConvert.DeserializeObject<DouyinModel>(value);
            if (model.message == "success" && model.data.error_code == 0)
            {
                // The token is kept for 100 hours; an earlier expiry is caught only by the
                // "access_token过期" text checks in the callers.
                Token = new CsRedisHelper(13).StringSet("access_token", model.data.access_token, TimeSpan.FromHours(100));

                return model.data.access_token;
            }
            throw new Exception("获取授权token失败，" + model.data.description);
        }

        /// <summary>
        /// Returns the configured label, or "抖音券" when isacronym is "0", empty or null.
        /// </summary>
        private string GetPayType()
        {
            if (this.isacronym == "0" || string.IsNullOrEmpty(this.isacronym))
            {
                return "抖音券";
            }
            else
            {
                return this.isacronym;
            }
        }

        /// <summary>
        /// Converts Unix seconds to UTC text: 0 gives "1970-01-01 00:00:00", and 86400 gives
        /// "1970-01-02 00:00:00".
        /// </summary>
        private string DataTimeYYMMDD(int timestamp)
        {
            // 将UTC时间戳转换为UTC时间
            DateTime utcTime = DateTimeOffset.FromUnixTimeSeconds(timestamp).UtcDateTime;

            return utcTime.ToString("yyyy-MM-dd HH:mm:ss");

        }
    }
}
