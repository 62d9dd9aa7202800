/*
 * Connects a point-of-sale checkout to a JSON payment gateway over HTTP and returns each outcome
 * to callers as an XmlDocument with a WU_ROOT, HEAD and BODY layout. A constructor first reads the
 * merchant id, secret key, base URL, shop and device settings from an encrypted XML file, and
 * every later call depends on those fields. Each operation builds fresh common parameters with
 * GetBaseParms, serialises its business fields into a content string, signs both with GetsignMD5
 * and posts them with PostMoths. Pay falls back to Inquire, which polls through Query, when the
 * gateway does not confirm the payment or the network fails. Refund confirms its own result by
 * polling QueryRefund. Gateway rejections and exceptions become a HEAD with TYPE, CODE, TITLE and
 * MESSAGE instead of being thrown to the caller.
 */
using Common;
using java.security;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using NORVADEX.Pay.EvroLin.CCBCPAYMIS;
using NORVADEX.Pay.EvroLin.KuDianVip.Model;
using NORVADEX.Pay.EvroLin.Lcsw.Model;
using NORVADEX.Pay.EvroLin.NoPay;
using NORVADEX.Pay.EvroLin.PayRecord;

namespace NORVADEX.Pay.EvroLin.KuDianVip
{
    /// <summary>
    /// Only the constructors assign the private fields, and the methods read them without changing
    /// them, so one instance can serve several calls for the same shop and device.
    /// </summary>
    public class Submit
    {
        /// <summary>
        /// 漫联支付传商户id
        /// </summary>
        private string mch_id { get; set; }
        /// <summary>
        /// 商户秘钥
        /// </summary>
        private string secret_key { get; set; }
        /// <summary>
        /// Base address of the gateway. Each method appends a path such as /openapi/pay/micropay
        /// directly to it, so a trailing slash here would produce a double slash in the request
        /// address.
        /// </summary>
        private string url { get; set; }
        /// <summary>
        /// 显示方式,0:酷点渠道，1：收款渠道，其他：自定义
        /// </summary>
        private string isacronym { get; set; }
        /// <summary>
        /// 优惠标记
        /// </summary>
        private string goods_tag { get; set; }
        /// <summary>
        /// 门店id
        /// </summary>
        private string shop_id { get; set; }
        /// <summary>
        /// 收银机/iPOS 编号，条码模式必传 
        /// </summary>
        private string device_id { get; set; }

        /// <summary>
        /// Loads the shared settings, then picks the device id for rec_device from the
        /// KuDianVipCode JSON list in the same file. If the decrypted root is null, every field
        /// stays null and no exception is raised.
        /// </summary>
        public Submit(string filename, string rec_device, string authtype)
        {
            XElement root = null;
            try
            {
                // Decryption passes this machine's MAC address as its key argument.
                root = Utils.FileEncrypt.DecryptFile(filename, GetSystemInfo.GetMacAddress());

                if (root != null)
                {
                    shop_id = root.Element("shop_id")?.Value;//多门店多收银机
                    mch_id = root.Element("mch_id")?.Value;
                    secret_key = root.Element("secret_key")?.Value;
                    // A missing or empty isacronym element defaults to "1". Any other value is
                    // trimmed first, so " 0 " is read as "0". GetPayType later uses this value to
                    // choose the payment label.
                    isacronym = (root.Element("isacronym") == null || string.IsNullOrEmpty(root.Element("isacronym").Value)) ? "1" : root.Element("isacronym").Value.Trim();//显示支付方式，0:酷点渠道，1：收款渠道，其他：自定义
                    url = root.Element("url")?.Value;
                    goods_tag = root.Element("goods_tag")?.Value;

                    string kudianvipInfo = root.Element("KuDianVipCode")?.Value;
                    if (string.IsNullOrEmpty(kudianvipInfo))
                    {
                        // This throw is caught by the handler below and wrapped again, so the
                        // caller sees the load-error prefix followed by this message.
                        throw new Exception("酷点支付必须配置多门店多收银机,请检查");
                    }
                    // FirstOrDefault takes the first entry whose Code equals rec_device exactly,
                    // so when codes are duplicated the later entries are ignored. Malformed JSON
                    // throws here and is wrapped by the catch.
                    var kudianVipCode = JsonConvert.DeserializeObject<List<KuDianVipCode>>(kudianvipInfo).FirstOrDefault(a => a.Code == rec_device);
                    if (kudianVipCode == null)
                    {
                        throw new Exception("当前收银机号" + rec_device + ",没有找到相关配置,请检查");
                    }
                    // authtype 998 takes the face device id, and 997 or 996 take the micr device
                    // id. Any other value leaves device_id null, and it is still sent as null in
                    // the payment content.
                    switch (authtype)
                    {
                        case "998":
                            device_id = kudianVipCode.device_face; break;
                        case "997":
                        case "996":
                            device_id = kudianVipCode.device_micr; break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the two configuration checks above, surfaces as one new
                // Exception. Its message joins the prefix, the original message and any inner
                // message, but the original exception is not attached as InnerException.
                throw new Exception("加载配置出错,请检查" + ex.Message + ex.InnerException?.Message);
            }
        }
        /// <summary>
        /// Loads the same shared settings without choosing a device, so device_id stays null. Pay
        /// and WxFaceInfo called on such an instance send a null device_id in their content.
        /// </summary>
        public Submit(string filename)
        {
            XElement root = null;
            try
            {
                root = Utils.FileEncrypt.DecryptFile(filename, GetSystemInfo.GetMacAddress());

                if (root != null)
                {
                    shop_id = root.Element("shop_id")?.Value;//多门店多收银机
                    mch_id = root.Element("mch_id")?.Value;
                    secret_key = root.Element("secret_key")?.Value;
                    isacronym = (root.Element("isacronym") == null || string.IsNullOrEmpty(root.Element("isacronym").Value)) ? "1" : root.Element("isacronym").Value.Trim();//显示支付方式，0:酷点渠道，1：收款渠道，其他：自定义
                    url = root.Element("url")?.Value;
                    goods_tag = root.Element("goods_tag")?.Value;
                }
            }
            catch (Exception ex)
            {

                throw new Exception("加载配置出错,请检查" + ex.Message + ex.InnerException?.Message);
            }
        }
        /// <summary>
        /// 支付(已改)
        /// </summary>
        /// <param name="auth_type"></param>
        /// <param name="order_id"></param>
        /// <param name="subject"></param>
        /// <param name="money"></param>
        /// <param name="discountableMoney"></param>
        /// <param name="auth_code"></param>
        /// <param name="rec_organ"></param>
        /// <param name="rec_device"></param>
        /// <param name="rec_man"></param>
        /// <param name="goods_info"></param>
        /// <param name="pr"></param>
        /// <returns></returns>
        public XmlDocument Pay(string auth_type, string order_id, string subject, int money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            // Starts the success document. Every failure path replaces xdoc as a whole, so
            // item_body only ends up in the result on the success path.
            XDocument xdoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement item_body = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", item_body));
            string wxGds = "";
            try
            {
                string wxauthcode = "";
                // A value containing "{" is read as JSON and only its face_code is sent. Any other
                // value, such as a scanned code, is sent unchanged.
                if (auth_code.Contains("{"))
                {
                    var model = JsonConvert.DeserializeObject<PayAuthCode>(auth_code);
                    wxauthcode = model.face_code;
                }
                else
                {
                    wxauthcode = auth_code;
                }

                var baseParam = GetBaseParms();
                // These are the business fields of the payment. Because SortedDictionary keeps its
                // keys in order, the content string comes out the same each time it is serialised
                // below.
                var transaction = new SortedDictionary<string, object>
                {
                    { "auth_code", wxauthcode },
                    { "fee",money.ToString() },
                    { "out_trade_no", order_id },
                    { "body", subject },
                    { "client_ip", IPHelper.getIPAddr() },
                    { "operator_id", rec_man },
                    { "attach",rec_organ+"_"+rec_device},
                    {"shop_id",shop_id },
                    {"device_id",device_id }
                };
                //s.goods_detail=[{"goods_id":"w001","goods_name":"面膜","quantity":1,"price":5000,"discount_amount":0}]
                #region 单品优惠

                List<PostGoods> actgds = new List<PostGoods>();
                var wxGoods = pr.ActGoods;
                // GoodSHelper.Isup decides from goods_info and the activity goods on pr whether
                // item-level details are sent.
                bool isup = new GoodSHelper().Isup(goods_info, wxGoods, ref actgds);
                wxGds = wxGoods;

                if (isup)
                {
                    var goods = JsonConvert.DeserializeObject<List<YGoodsInfo>>(goods_info);
                    var goodinfos = new List<GoodsInfo>();
                    goods.ToList().ForEach(x =>
                    {
                        // With no activity goods, every item is sent. Otherwise an item is kept
                        // when its goods_id occurs anywhere in the wxGds string. This is a
                        // substring test, so an id "A1" also matches inside "A12".
                        if (string.IsNullOrEmpty(wxGds))
                        {
                            // price is multiplied by 100 before conversion, so 12.5 becomes 1250.
                            // Convert.ToInt32 rounds to the nearest whole number, so a quantity of
                            // 1.6 is sent as 2.
                            goodinfos.Add(new GoodsInfo()
                            {
                                goods_id = x.goods_id,
                                goods_name = x.goods_name,
                                quantity = System.Convert.ToInt32(x.quantity * 10000 / 10000),
                                price = System.Convert.ToInt32(x.price * 100)
                            });
                        }
                        else if (wxGds.Contains(x.goods_id))
                        {
                            goodinfos.Add(new GoodsInfo()
                            {
                                goods_id = x.goods_id,
                                goods_name = x.goods_name,
                                quantity = System.Convert.ToInt32(x.quantity * 10000 / 10000),
                                price = System.Convert.ToInt32(x.price * 100)
                            });
                        }
                    });
                    // goods_detail is stored as an already serialised JSON string, so it appears
                    // as an escaped string inside the content JSON rather than as a nested array.
                    string goodsDetail = JsonConvert.SerializeObject(goodinfos);
                    transaction.Add("goods_detail", goodsDetail);
                    NoPay.Submit.Log("KuDianVip", "单品优惠" + goodsDetail);
                }
                else if (!string.IsNullOrEmpty(goods_tag))
                {
                    // goods_tag is sent only when no item details were added, so the two discount
                    // routes never appear in the same request.
                    NoPay.Submit.Log("KuDianVip", "goods_tag" + goods_tag);
                    transaction.Add("goods_tag", goods_tag);
                }

                #endregion
                //计算签名
                var keys = new SortedDictionary<string, object>();
                // The signature covers the common parameters plus the content string. It does not
                // cover sign itself, which is added to baseParam only after this copy is made.
                foreach (var item in baseParam)
                {
                    keys.Add(item.Key, item.Value);
                }
                // The same content string is serialised again for the body below. If the two
                // serialisations ever differed, the gateway's signature check would not match.
                keys.Add("content", JsonConvert.SerializeObject(transaction));
                // Example: the signed text is
                // content={...}&mch_id=...&nonce_str=...&sign_type=MD5&timestamp=... with
                // &secret_key=... appended, all in key order.
                var sign = GetsignMD5(keys, secret_key);

                baseParam.Add("sign", sign);
                baseParam.Add("content", JsonConvert.SerializeObject(transaction));

                // SortedDictionary makes the body keys come out as content, mch_id, nonce_str,
                // sign, sign_type, timestamp.
                var body = JsonConvert.SerializeObject(baseParam);
                NoPay.Submit.Log("KuDianVip", order_id + "======支付请求参数：" + body);
                //提交支付
                var response_str = PostMoths(url + "/openapi/pay/micropay", body);
                NoPay.Submit.Log("KuDianVip", order_id + "======支付响应报文：" + response_str);
                var payrespons = JsonConvert.DeserializeObject<ResModel>(response_str);

                // code 0 only means the gateway accepted the request. The business outcome is
                // carried in result, a JSON string that has to be parsed a second time.
                if (payrespons.code == 0)//如果成功
                {
                    var result = JsonConvert.DeserializeObject<ResultRoot>(payrespons.result);
                    // Status 100 counts as paid. Any other status, such as a pending one, hands
                    // over to Inquire with polling enabled, and Inquire's document is returned in
                    // place of this one.
                    if (result.status == 100)//如果业务成功
                    {
                        item_body.Add(new XElement("return_code", "SUCCESS"));
                        item_body.Add(new XElement("MESSAGE", ""));
                        item_body.Add(new XElement("order_id", order_id));
                        // Here the payment number comes from transaction_id, while Inquire takes
                        // it from pay_no.
                        item_body.Add(new XElement("pay_nd", result.transaction_id));//支付流水号
                        item_body.Add(new XElement("money_type", "CNY"));
                        item_body.Add(new XElement("money", result.fee));//金额
                        item_body.Add(new XElement("pay_info", "支付"));

                        // GetPayType turns the gateway's channel code into the display label
                        // selected by isacronym.
                        item_body.Add(new XElement("payment", GetPayType(result.payment)));
                    }
                    else
                    {
                        return Inquire(order_id, "", auth_type, rec_organ, true);
                    }                    
                }
                else
                {
                    //支付失败
                    xdoc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>支付失败,失败原因:{System.Security.SecurityElement.Escape(payrespons.msg)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (WebException wex)//如果是客户端异常
            {
                // A WebException covers timeouts and non-success HTTP replies from PostMoths. The
                // payment may still have gone through, so the order is polled through Inquire
                // instead of being reported as failed.
                NoPay.Submit.Log("CmbchinaPay", order_id + "======客户端网络异常：" + wex.Message + wex.InnerException?.Message);
                QueryRecord qr = new QueryRecord();
                return Inquire(order_id, "", auth_type, "", true);
            }
            catch (Exception ex)
            {
                // Any other exception, including a JSON parse error, becomes an internal-error
                // HEAD. SecurityElement.Escape keeps characters such as < and & in the message
                // from breaking the XML.
                xdoc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>{System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            //返回xml
            var result_xml = new XmlDocument();
            // The LINQ document is reloaded into an XmlDocument, the type that callers receive.
            result_xml.LoadXml(xdoc.ToString());
            return result_xml;
        }
        /// <summary>
        /// 刷脸支付
        /// </summary>
        /// <param name="order_id"></param>
        /// <param name="subject"></param>
        /// <param name="money"></param>
        /// <param name="discountableMoney"></param>
        /// <param name="rec_organ"></param>
        /// <param name="rec_device"></param>
        /// <param name="rec_man"></param>
        /// <param name="goods_info"></param>
        /// <returns></returns>
        public XmlDocument WxFaceInfo(string order_id, string subject, int money, int discountableMoney, string rawdata, string rec_organ, string rec_device, string rec_man, string goods_info)
        {
            // Asks the gateway for face-payment credentials built from the device's rawdata. The
            // request carries only shop_id, device_id and rawdata, with no amount. On success, the
            // returned app and merchant ids and authinfo are passed back to the caller.
            XDocument xdoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement item_body = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", item_body));
            string wxGds = "";
            try
            {
                var baseParam = GetBaseParms();

                var content = new SortedDictionary<string, object>
                {
                    {"shop_id",shop_id },
                    {"device_id",device_id },
                    {"rawdata",rawdata}
                };
                //计算签名
                var keys = new SortedDictionary<string, object>();
                foreach (var item in baseParam)
                {
                    keys.Add(item.Key, item.Value);
                }
                keys.Add("content", JsonConvert.SerializeObject(content));
                // Signing follows the same scheme as Pay: the common parameters plus the content
                // string, without sign.
                var sign = GetsignMD5(keys, secret_key);

                baseParam.Add("sign", sign);
                baseParam.Add("content", JsonConvert.SerializeObject(content));

                var body = JsonConvert.SerializeObject(baseParam);
                NoPay.Submit.Log("KuDianVip", order_id + "======刷脸支付请求参数：" + body);
                //提交支付
                var response_str = PostMoths(url + "/openapi/pay/wxPayFaceInfo", body);
                NoPay.Submit.Log("KuDianVip", order_id + "======刷脸支付响应报文：" + response_str);
                var payrespons = JsonConvert.DeserializeObject<ResModel>(response_str);

                if (payrespons.code == 0)//如果成功
                {
                    // ResultRooFace carries the credential fields. pay_nd is written empty because
                    // this call yields no payment number.
                    var result = JsonConvert.DeserializeObject<ResultRooFace>(payrespons.result);
                    item_body.Add(new XElement("return_code", "SUCCESS"));
                    item_body.Add(new XElement("MESSAGE", ""));
                    item_body.Add(new XElement("order_id", order_id));
                    item_body.Add(new XElement("pay_nd", ""));//支付流水号
                    item_body.Add(new XElement("money_type", "CNY"));
                    item_body.Add(new XElement("app_id", result.app_id));
                    item_body.Add(new XElement("mch_id", result.mch_id));
                    item_body.Add(new XElement("sub_app_id", result.sub_app_id));
                    item_body.Add(new XElement("sub_mch_id", result.sub_mch_id));
                    item_body.Add(new XElement("authinfo", result.authinfo));

                    // The anonymous object serialises to
                    // {"appid":...,"mch_id":...,"sub_mch_id":...}, so its first key is spelled
                    // appid, unlike the app_id element above.
                    var subMchid = new
                    {
                        appid = result.app_id,
                        mch_id = result.mch_id,
                        sub_mch_id= result.sub_mch_id
                    };
                    item_body.Add(new XElement("sub_mchid_info", JsonConvert.SerializeObject(subMchid)));
                }
                else
                {
                    //支付失败
                    xdoc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>获取凭证失败,失败原因:{System.Security.SecurityElement.Escape(payrespons.msg)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (WebException wex)//如果是客户端异常
            {
                NoPay.Submit.Log("CmbchinaPay", order_id + "======客户端网络异常：" + wex.Message + wex.InnerException?.Message);
                QueryRecord qr = new QueryRecord();
            }
            catch (Exception ex)
            {
                xdoc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>获取凭证内部错误</TITLE><MESSAGE>{System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + wxGds)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            //返回xml
            var result_xml = new XmlDocument();
            result_xml.LoadXml(xdoc.ToString());
            return result_xml;
        }
        /// <summary>
        /// 查询(已改)
        /// </summary>
        /// <param name="order_id"></param>
        /// <param name="pay_nd"></param>
        /// <param name="auth_type"></param>
        /// <param name="rec_organ"></param>
        /// <param name="isFor"></param>
        /// <returns></returns>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ, bool isFor = false)
        {
            // Builds a query document from Query's result. Status 100 produces the same success
            // fields as Pay, and any other status produces a REMOTEACCESS error that names the
            // status. isFor is passed through to Query and decides between one request and
            // repeated polling.
            XDocument xdoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement item_body = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", item_body));
            try
            {
                // Query wraps every exception raised inside its try, including network errors, in
                // a plain Exception. Those failures therefore arrive in the general handler below,
                // and the message keeps the query prefix.
                var result = Query(order_id, pay_nd, isFor);
                if (result.status == 100)
                {
                    item_body.Add(new XElement("return_code", "SUCCESS"));
                    item_body.Add(new XElement("MESSAGE", ""));
                    item_body.Add(new XElement("order_id", order_id));
                    item_body.Add(new XElement("pay_nd", result.pay_no));//支付流水号
                    item_body.Add(new XElement("money_type", "CNY"));
                    item_body.Add(new XElement("money", result.fee));//金额
                    item_body.Add(new XElement("pay_info", "支付"));
                    item_body.Add(new XElement("payment", GetPayType(result.payment)));
                }
                else
                {
                    xdoc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>查询失败,支付状态为:{result.status.ToString()}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (WebException wex)//如果是客户端异常
            {
                xdoc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>{System.Security.SecurityElement.Escape(wex.Message + wex.InnerException?.Message)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                xdoc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>{System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            //返回xml
            var result_xml = new XmlDocument();
            result_xml.LoadXml(xdoc.ToString());
            return result_xml;
        }
        /// <summary>
        /// 退货(已改)
        /// </summary>
        /// <param name="refund_id"></param>
        /// <param name="order_id"></param>
        /// <param name="pay_nd"></param>
        /// <param name="money"></param>
        /// <param name="refund_money"></param>
        /// <param name="auth_type"></param>
        /// <param name="rec_organ"></param>
        /// <param name="rec_device"></param>
        /// <param name="rec_man"></param>
        /// <param name="reason"></param>
        /// <returns></returns>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, decimal money, decimal refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            XDocument xdoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement item_body = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", item_body));
            try
            {
                // When RefundCache reports this refund id, order id and pay number as already
                // seen, no new refund is posted. The refund's status is looked up instead and
                // returned, so a repeated request gets the result of the earlier refund.
                if (Common.RefundCache.GetRefundRedis(refund_id, order_id, pay_nd)) //校验防止重复退款
                {
                    XmlDocument query_xml = new XmlDocument();
                    #region 查询当前退款单是否已经退款成功  
                    // QueryRefund looks the refund up by out_refund_no, and status 200 is the only
                    // outcome reported as success.
                    var rqres = QueryRefund(refund_id, "");
                    if (rqres.status == 200)
                    {
                        item_body.Add(new XElement("return_code", "SUCCESS"));
                        item_body.Add(new XElement("MESSAGE", ""));
                        item_body.Add(new XElement("order_id", order_id));
                        item_body.Add(new XElement("pay_nd", rqres.pay_no));//支付流水号,重复退款时此处等于job_num
                        item_body.Add(new XElement("money_type", "CNY"));
                        item_body.Add(new XElement("money", rqres.fee));//金额
                        item_body.Add(new XElement("pay_info", "退款"));                
                        item_body.Add(new XElement("payment", GetPayType(rqres.payment)));
                    }
                    else
                    {
                        xdoc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>查询失败,支付状态为:{rqres.status.ToString()}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                    #endregion
                    query_xml.LoadXml(xdoc.ToString());
                    // The early return skips the refund request entirely.
                    return query_xml;
                }
                var baseParam = GetBaseParms();

                // fee and refund_fee use decimal.ToString(), which formats with the current
                // culture, so 10.50m is normally sent as "10.50".
                var content = new SortedDictionary<string, object>
                {
                    {"out_trade_no",order_id },
                    {"out_refund_no",refund_id },
                    {"fee",money.ToString() },
                    {"refund_fee",refund_fee.ToString() }
                };
                //计算签名
                var keys = new SortedDictionary<string, object>();
                foreach (var item in baseParam)
                {
                    keys.Add(item.Key, item.Value);
                }
                keys.Add("content", JsonConvert.SerializeObject(content));
                var sign = GetsignMD5(keys, secret_key);

                baseParam.Add("sign", sign);
                baseParam.Add("content", JsonConvert.SerializeObject(content));

                var body = JsonConvert.SerializeObject(baseParam);
                NoPay.Submit.Log("KuDianVip", order_id + "======退款请求参数：" + body);
                //提交退款
                var response_str = PostMoths(url + "/openapi/pay/refund", body);
                NoPay.Submit.Log("KuDianVip", order_id + "======退款响应报文：" + response_str);
                var payrespons = JsonConvert.DeserializeObject<ResModel>(response_str);

                // After the gateway accepts the refund, QueryRefund polls because the outcome may
                // still be processing. Only a final status of 200 is reported as success.
                if (payrespons.code == 0)//如果成功
                {
                    #region 查询退款结果                    
                    var rqres = QueryRefund(refund_id, "");
                    if (rqres.status == 200)
                    {
                        item_body.Add(new XElement("return_code", "SUCCESS"));
                        item_body.Add(new XElement("MESSAGE", ""));
                        item_body.Add(new XElement("order_id", order_id));
                        item_body.Add(new XElement("pay_nd", rqres.pay_no));//支付流水号
                        item_body.Add(new XElement("money_type", "CNY"));
                        item_body.Add(new XElement("money", rqres.fee));//金额
                        item_body.Add(new XElement("pay_info", "退款"));
                        item_body.Add(new XElement("payment", GetPayType(rqres.payment)));
                    }
                    else
                    {
                        xdoc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>查询失败,支付状态为:{rqres.status.ToString()}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                    #endregion
                }
                else
                {
                    xdoc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>退款失败,错误原因:{System.Security.SecurityElement.Escape(payrespons.msg)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (WebException wex)//如果是客户端异常
            {
                // A WebException raised by the refund post itself arrives here. QueryRefund wraps
                // its own errors in a plain Exception, which the next handler reports.
                xdoc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>{System.Security.SecurityElement.Escape(wex.Message + wex.InnerException?.Message)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                xdoc = XDocument.Parse($"<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款内部错误</TITLE><MESSAGE>{System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            //返回xml
            var result_xml = new XmlDocument();
            result_xml.LoadXml(xdoc.ToString());
            return result_xml;

        }
        /// <summary>
        /// 撤销(删除)
        /// </summary>
        /// <param name="auth_type"></param>
        /// <param name="order_id"></param>
        /// <param name="rec_organ"></param>
        /// <param name="rec_device"></param>
        /// <param name="rec_man"></param>
        /// <param name="pay_nd"></param>
        /// <param name="cancel_Id"></param>
        /// <param name="money"></param>
        /// <returns></returns>
        public XmlDocument Cancel(string auth_type, string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_Id, int money)
        {
            XDocument xdoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement item_body = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", item_body));
            var result_xml = new XmlDocument();
            result_xml.LoadXml(xdoc.ToString());
            return result_xml;
        }

        /// <summary>
        /// 获取公共参数
        /// </summary>
        /// <returns></returns>
        public SortedDictionary<string, object> GetBaseParms()
        {
            // Called once for each request, so every request gets a new timestamp and nonce. The
            // caller must sign and send this same dictionary instance, because a second call would
            // produce different values and the signature would not match. The nonce is a Guid's 32
            // hex digits with the hyphens removed, which keeps it within the 32-character limit.
            SortedDictionary<string, object> baseParam = new SortedDictionary<string, object>
            {
                //商户编号	mch_id	String(16)	是	1000001
                //商户分配的接口Id，由团油系统或服务商平台统一分配
                {"mch_id",mch_id},
                //时间戳	timestamp	Long	是	1492762343
                //10位长度以内正整数，取值范围:-2147483647~2147483647
                {"timestamp",new HttpUtil().GetTimeStamp()},
                //随机串	nonce_str	String(32)	否	5K8264ILTKCH16CQ2502SI8ZNMTM67VS
                //长度要求在32位以内
                {"nonce_str",Guid.NewGuid().ToString().Replace("-","") },
                //签名算法 sign_type 否 MD5
                {"sign_type", "MD5"}
            };
            return baseParam;
        }

        /// <summary>
        /// 查询基础方法
        /// </summary>
        /// <param name="order_id"></param>
        /// <param name="orderNum"></param>
        /// <param name="isFor"></param>
        /// <returns></returns>
        private ResultRoot Query(string order_id, string orderNum = "", bool isFor = false)
        {
            // pollingTimes is 1 unless isFor is set. With isFor, the LMPollingTimes app setting is
            // used, or 45 when the setting is empty. A non-numeric setting throws FormatException
            // from this line, which sits outside the try below and so is not wrapped.
            int pollingTimes = 1;
            if (isFor)
            {
                var lMPollingTimes = ConfigurationManager.AppSettings["LMPollingTimes"];
                pollingTimes = Convert.ToInt32(string.IsNullOrEmpty(lMPollingTimes) ? "45" : lMPollingTimes);
            }
            string respinfo = "";
            try
            {
                var baseParam = GetBaseParms();
                var content = new SortedDictionary<string, object>
                {
                    {"out_trade_no",order_id },
                    {"transaction_id","" }
                };
                //计算签名
                var keys = new SortedDictionary<string, object>();
                foreach (var item in baseParam)
                {
                    keys.Add(item.Key, item.Value);
                }
                // Only out_trade_no identifies the order, because transaction_id is always sent
                // empty.
                keys.Add("content", JsonConvert.SerializeObject(content));
                var sign = GetsignMD5(keys, secret_key);

                baseParam.Add("sign", sign);
                baseParam.Add("content", JsonConvert.SerializeObject(content));

                // pollingTimes counts attempts, not seconds. Each pending answer waits 2 s, so the
                // default of 45 attempts polls for about 90 s plus the request time. When isFor is
                // false, only one request is made.
                while (pollingTimes-- > 0)
                {
                    // Every attempt resends the same signed body, with the same timestamp and
                    // nonce.
                    var body = JsonConvert.SerializeObject(baseParam);
                    NoPay.Submit.Log("KuDianVip", order_id + "======查询请求参数：" + body);
                    var response_str = PostMoths(url + "/openapi/pay/query", body);
                    NoPay.Submit.Log("KuDianVip", order_id + "======查询响应报文：" + response_str);
                    var payrespons = JsonConvert.DeserializeObject<ResModel>(response_str);
                    if (payrespons.code == 0)//如果成功
                    {
                        //业务结果: 100-支付成功,101-未支付,102-支付中,103-已退款,201-支付失败,202-已撤销,203-转入退款,500-订单异常
                        var result = JsonConvert.DeserializeObject<ResultRoot>(payrespons.result);
                        // Statuses 101, 102 and 201 are treated as still open and are retried
                        // after 2 s. Any other status, such as 100 or 103, ends polling and is
                        // returned to the caller.
                        if (result.status == 101 || result.status == 102 || result.status == 201)
                        {
                            System.Threading.Thread.Sleep(2000);
                        }
                        else
                        {
                            pollingTimes = -1;
                            return result;
                        }
                    }
                    else
                    {
                        // A non-zero gateway code stops polling at once, and control falls through
                        // to the empty ResultRoot below.
                        pollingTimes = -1;
                    }
                }
                // Reached when the attempts run out or the gateway rejected the query. The result
                // then holds no data from the gateway.
                return new ResultRoot();

            }
            catch (Exception e)
            {
                // Every failure is re-thrown as a plain Exception with the query prefix, so
                // callers cannot catch it by its network type.
                throw new Exception("查询异常" + e.Message + respinfo);
            }
        }
        /// <summary>
        /// 退款查询
        /// </summary>
        /// <param name="order_id"></param>
        /// <param name="orderNum"></param>
        /// <returns></returns>
        private ResultRoot QueryRefund(string order_id, string orderNum = "")
        {
            var lMPollingTimes = ConfigurationManager.AppSettings["LMPollingTimes"];
            // Unlike Query, this method always polls, up to LMPollingTimes attempts or 45 by
            // default, with 2 s between pending answers.
            int pollingTimes = Convert.ToInt32(string.IsNullOrEmpty(lMPollingTimes) ? "45" : lMPollingTimes);
            string respinfo = "";
            try
            {
                var baseParam = GetBaseParms();

                var content = new SortedDictionary<string, object>();
                // refund_no carries orderNum, which both callers leave empty. out_refund_no
                // carries the refund id, which is passed in through the order_id parameter.
                content.Add("refund_no", orderNum);
                content.Add("out_refund_no", order_id);
                //计算签名
                var keys = new SortedDictionary<string, object>();
                foreach (var item in baseParam)
                {
                    keys.Add(item.Key, item.Value);
                }
                keys.Add("content", JsonConvert.SerializeObject(content));
                var sign = GetsignMD5(keys, secret_key);

                baseParam.Add("sign", sign);
                baseParam.Add("content", JsonConvert.SerializeObject(content));

                while (pollingTimes-- > 0)
                {
                    var body = JsonConvert.SerializeObject(baseParam);
                    NoPay.Submit.Log("KuDianVip", order_id + "======退款查询请求参数：" + body);
                    var response_str = PostMoths(url + "/openapi/pay/queryrefund", body);
                    NoPay.Submit.Log("KuDianVip", order_id + "======退款查询响应报文：" + response_str);
                    var payrespons = JsonConvert.DeserializeObject<ResModel>(response_str);
                    if (payrespons.code == 0)//如果成功
                    {
                        //业务结果: 200-退款成功,101-未支付,102-退款处理中,210-退款失败,500-订单异常
                        var result = JsonConvert.DeserializeObject<ResultRoot>(payrespons.result);
                        // Statuses 101, 102 and 201 are retried after 2 s. Status 200 and every
                        // other status end polling and are returned as they are.
                        if (result.status == 101 || result.status == 102 || result.status == 201)
                        {
                            System.Threading.Thread.Sleep(2000);
                        }
                        else
                        {
                            pollingTimes = -1;
                            return result;
                        }
                    }
                    else
                    {
                        pollingTimes = -1;
                    }
                }
                return new ResultRoot();

            }
            catch (Exception e)
            {
                // Wrapping all errors in a plain Exception means Refund reports them through its
                // general handler, not its WebException handler.
                throw new Exception("退款查询异常" + e.Message + respinfo);

            }
        }


        /// <summary>
        /// 显示支付方式，0:酷点渠道，1：收款渠道，其他：自定义
        /// </summary>
        /// <param name="payType"></param>
        /// <returns></returns>
        private string GetPayType(string payType)
        {
            var payName = "";
            // CASH falls through to the same label as ECNY. Unknown codes, including null, give an
            // empty name.
            switch (payType)
            {
                case "WXPAY": //微信支付
                    payName = "微信"; break;
                case "ALIPAY": //支付宝支付
                    payName = "支付宝"; break;
                case "UNIONPAY": //云闪付
                    payName = "云闪付"; break;
                case "CASH":
                case "ECNY"://数字人名币
                    payName = "数字人民币"; break;
                case "ANTCREDIT":    //花呗
                    payName = "花呗"; break;
                default:
                    payName = "";
                    break;
            }
            // isacronym is empty only when the decrypted config root was null, and that case is
            // treated like "0". Example: with "0" and WXPAY, the fixed prefix is joined to the
            // channel name. With "1" only the channel name is returned, and with "2" only the
            // prefix. Any other setting is returned as it is, whatever the channel.
            if (isacronym == "0" || string.IsNullOrEmpty(isacronym))
            {
                return "酷点" + payName;
            }
            else if (isacronym == "1")
            {
                return payName;
            }
            else if (isacronym == "2")
            {
                return "酷点";
            }
            return isacronym;
        }
        /// <summary>
        /// 获得签名
        /// </summary>
        /// <param name="parms"></param>
        /// <param name="sMerchantKey"></param>
        /// <returns></returns>
        public string GetsignMD5(SortedDictionary<string, object> parms, string sMerchantKey)
        {
            // The sorted key=value pairs are joined with "&", secret_key is appended last, and the
            // MD5 hex is upper-cased. The result is 32 characters from 0-9 and A-F.
            string paramSrc = $"{GetParamSrc(parms)}&secret_key={sMerchantKey}";
            return GetMD5uTF8(paramSrc, "UTF-8").ToUpper();//"utf-8"
        }

        /// <summary>
        /// UTF8编码后进行MD5(签名专用)
        /// </summary>
        /// <param name="data"></param>
        /// <param name="charset"></param>
        public static string GetMD5uTF8(string data, string charset)
        {
            // The digest comes from MessageDigest in the java.security namespace and is fed the
            // UTF-8 bytes, so Chinese characters count as three bytes each.
            byte[] binary = System.Text.Encoding.UTF8.GetBytes(data);

            MessageDigest dm;
            //转化为字节数组
            dm = MessageDigest.getInstance("MD5");
            dm.update(System.Text.Encoding.UTF8.GetBytes(data));
            //调用此方法完成计算，计算后获得字节数组
            binary = dm.digest();
            //将字节数组转化为字符串
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < binary.Length; i++)
            {
                // Each digest byte becomes two lowercase hex digits, so 0x0A becomes "0a". A
                // 16-byte MD5 digest therefore gives 32 characters.
                sb.Append(binary[i].ToString("x2"));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Writes each byte as two uppercase hex digits, so { 0xAB, 0x07 } becomes "AB07". A null
        /// array gives an empty string.
        /// </summary>
        public static string HexString(byte[] baSrc)
        {
            if (baSrc == null)
            {
                return ""; 
            }
            else
            {
                int length = baSrc.Length;
                StringBuilder sb = new StringBuilder(length * 2);

                for (int loop = 0; loop < length; loop++)
                {
                    // This is the high nibble. For 0xAB, masking with 0xF0 gives 0xA0, and
                    // shifting right by 4 gives 10, which is written as 65 + 0, the letter 'A'.
                    byte byte_left = (byte)(((byte)(255 & baSrc[loop]) & ((byte)(240))) >> 4);
                    char hexDigit;
                    if (byte_left < 10)
                    {
                        hexDigit = (char)(48 + byte_left);
                    }
                    else
                    {
                        hexDigit = (char)(65 + (byte_left - 10));
                    }

                    sb.Append(hexDigit);
                    // This is the low nibble. 0xAB masked with 0x0F gives 11, which becomes 'B'.
                    // Values below 10 are offset from 48, the digit '0'.
                    byte byte_right = (byte)(((byte)(255 & baSrc[loop])) & ((byte)(15)));
                    if (byte_right < 10)
                    {
                        hexDigit = (char)(48 + byte_right);
                    }
                    else
                    {
                        hexDigit = (char)(65 + (byte_right - 10));
                    }

                    sb.Append(hexDigit);
                }
                return sb.ToString();
            }
        }
        private string GetParamSrc(SortedDictionary<string, object> paramsMap)
        {
            // Keys are ordered again with the default string comparer, the same one
            // SortedDictionary uses, so the order does not change.
            var vDic = from objDic in paramsMap orderby objDic.Key ascending select objDic;
            StringBuilder str = new StringBuilder();
            foreach (KeyValuePair<string, object> kv in vDic)
            {
                string pkey = kv.Key;
                // Each value's ToString is used. A null value, such as mch_id from a config
                // without that element, throws NullReferenceException here.
                string pvalue = kv.Value.ToString();
                str.Append(pkey + "=" + pvalue + "&");
            }
            // Drops the trailing "&". An empty map would make Substring throw, because the length
            // would be -1.
            return str.ToString().Substring(0, str.ToString().Length - 1);
        }

        /// <summary>
        /// 发起网络请求
        /// </summary>
        /// <param name="url">请求地址</param>
        /// <param name="param">请求参数</param>
        /// <returns></returns>
        public static string PostMoths(string url, string param)
        {
            try
            {
                var req = (HttpWebRequest)WebRequest.Create(url);
                int tout = 20;//接口总超时时间
                try
                {
                    // TimeOut is read in seconds. A missing setting makes int.Parse throw
                    // ArgumentNullException and a non-numeric one throws FormatException. Both are
                    // swallowed, so 20 s is kept. Example: "30" gives a Timeout of 30000 ms.
                    tout = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
                }
                catch
                {
                }
                req.Timeout = tout * 1000;//超时时间
                byte[] bs = Encoding.UTF8.GetBytes(param);
                req.Method = "POST";
                req.ContentType = "application/json";
                // ContentLength is the UTF-8 byte count, not the character count, which matters
                // whenever the body contains multi-byte characters.
                req.ContentLength = bs.Length;
                req.KeepAlive = false;
                // With HTTP/1.0 and KeepAlive turned off, each call opens its own connection.
                req.ProtocolVersion = HttpVersion.Version10;//设置Http请求协议版本为1.0
                using (Stream reqStream = req.GetRequestStream())
                {
                    reqStream.Write(bs, 0, bs.Length);
                }
                // GetResponse throws WebException for timeouts and for HTTP error statuses. Pay
                // catches that exception and polls the order status instead.
                using (WebResponse wr = req.GetResponse())
                {
                    //在这里对接收到的页面内容进行处理
                    Stream strm = wr.GetResponseStream();
                    // StreamReader decodes as UTF-8 by default and switches only if it detects a
                    // byte order mark.
                    StreamReader sr = new StreamReader(strm);
                    return sr.ReadToEnd();
                }
            }
            catch (Exception e)
            {
                throw (e);

            }
        }
    }
}
