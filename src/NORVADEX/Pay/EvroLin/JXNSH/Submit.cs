/*
 * Connects the till to a bank payment gateway over signed HTTP posts. The constructor reads the
 * gateway settings from an encrypted file. Pay, Inquire and Refund each build a sorted parameter
 * set, AES-encrypt the business fields with open_key, sign, post, and decrypt the reply's data
 * into DataRoot. Each public call returns an XmlDocument in the same WU_ROOT shape: success fields
 * under BODY/RETURN_DATA, or an error under HEAD, with a try block turning failures into that
 * error form. Query is the shared lookup: Pay falls back to Inquire, which polls through Query,
 * and Refund calls Query once to name the payment method through GetPayType.
 */
using Common;
using Common.Enums;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using NORVADEX.Pay.EvroLin.NoPay;
using NORVADEX.Pay.EvroLin.PayRecord;
using NORVADEX.Pay.EvroLin.JXNSH.Model;
using Utils;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.ServiceProcess;
using System.Management;
using System.Xml.Linq;
using System.Web;
using static NORVADEX.Pay.EvroLin.JXNSH.Model.SignUtil;
using PayBLL;
using NORVADEX.Pay.EvroLin.WeixinPay;
using WeixinPayApiV3 = NORVADEX.Pay.EvroLin.WeixinPay.WeixinPayApiV3;
using Common_AES;
using System.Configuration;

namespace NORVADEX.Pay.EvroLin.JXNSH
{
    public class Submit
    {
        /// <summary>
        /// Selects how GetPayType formats the payment name: "0" or empty puts channelname before
        /// the name, "1" gives the bare name, "2" gives only channelname, and any other text is
        /// returned as the name itself.
        /// </summary>
        private string isacronym { get; set; }
        public string open_id { get; set; }
        public string open_key { get; set; }
        public string shop_pass { get; set; }
        public string url { get; set; }
        public string channelname { get; set; }
        /// <summary>
        /// Maps each payment kind ("Union", "Alipay", "Weixin") to the gateway's pmt_tag code. Pay
        /// reads it forward to choose the tag sent for an auth code, and GetPayType reads it in
        /// reverse to turn a returned tag into a name.
        /// </summary>
        public List<pmt_tag> pmt_tags { get; set; }
    


        /// <summary>
        /// If decryption yields null or any step throws, the error is at most logged and the
        /// properties stay null. Later calls then fail inside their own try blocks and return error
        /// documents.
        /// </summary>
        public Submit(string rec_organ, string filename)
        {
            XElement root = null;
            try
            {
                root = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
                if (root != null)
                {
                    url = root.Element("url")?.Value.Trim();
                    open_id = root.Element("open_id")?.Value.Trim();
                    open_key = root.Element("open_key")?.Value.Trim();
                    shop_pass = root.Element("shop_pass")?.Value.Trim();
                    // A missing or empty isacronym defaults to "1", so GetPayType returns the bare
                    // payment name; a missing or empty channelname likewise falls back to a
                    // built-in name.
                    isacronym = root.Element("isacronym") == null || string.IsNullOrEmpty(root.Element("isacronym").Value) ? "1" : root.Element("isacronym").Value.Trim();//支付方式前是否加简称 0加通道名 1加+备注说明 2加通道名
                    channelname = root.Element("channelname") == null || string.IsNullOrEmpty(root.Element("channelname").Value) ? "农商行" : root.Element("channelname").Value.Trim();
                    // pmt_tag holds a JSON array of {type, tag} objects. A missing or empty
                    // element falls back to the three built-in tags below, while a non-empty value
                    // replaces them entirely. It therefore has to list every type Pay can pick, or
                    // the .tag lookup there throws.
                    string pmt_tag = string.IsNullOrEmpty(root.Element("pmt_tag")?.Value.Trim()) ? "" : root.Element("pmt_tag")?.Value.Trim();
                    if (!string.IsNullOrEmpty(pmt_tag))
                    {
                        pmt_tags = JsonConvert.DeserializeObject<List<pmt_tag>>(pmt_tag);
                    }
                    else {
                        pmt_tags = new List<pmt_tag>()
                        {
                        new pmt_tag()
                        {
                            type="Union",
                            tag="UnionJXNX",
                     },
                    new pmt_tag()
                        {
                            type="Alipay",
                            tag="AlipayJXYL",

                     },
                    new pmt_tag()
                        {
                            type="Weixin",
                            tag="WeixinJXYL",

                     },
                    };
                    }
                }
            }
            catch (Exception exc)
            {
                WeixinPayApiV3.Log.Error2("JXNSH", "构造函数初始异常：" + exc.Message + "!");              
            }
        }

        /// <summary>
        /// Sends a barcode payment for the scanned auth_code and returns a result document. A reply
        /// with status "1" is reported at once; any other accepted status is handed to Inquire,
        /// which polls until the order settles or the poll limit is reached.
        /// </summary>
        public XmlDocument Pay(string order_id, string subject, decimal money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            XDocument xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement body = new XElement("RETURN_DATA");
            xml.Root.Add(new XElement("BODY", body));
            string stt = "";
            try
            {
                // goods_info must be a JSON array of YGoodsInfo. A literal "null" leaves goodinfos
                // empty; otherwise each item becomes a GoodsInfo with a URL-encoded name.
                List<YGoodsInfo> yinfo = JsonConvert.DeserializeObject<List<YGoodsInfo>>(goods_info);
                var goodinfos = new List<GoodsInfo>();
                if (yinfo == null)
                {
                }
                else
                {
                    yinfo.ToList().ForEach(x =>
                    {
                        // Convert.ToInt32 turns the decimal quantity into a whole number, e.g. 1.6
                        // becomes 2. The price becomes cents, e.g. 12.34 becomes 1234.
                        goodinfos.Add(new GoodsInfo
                        {
                            id = x.goods_id,
                            name = System.Web.HttpUtility.UrlEncode(x.goods_name),
                            quantity =Convert.ToInt32( x.quantity * 10000/10000),//乘以10000再除以10000，预防小数
                            price = Convert.ToInt32(x.price * 100)
                        });
                    });
                }
                var detail = new GoodsDetail
                {
                    detail = goodinfos
                };
                string jsonGoodsInfo = JsonConvert.SerializeObject(detail);

                // The SortedDictionary holds the outer parameters in key order regardless of
                // insertion order, so the signing step and GetParamSrc both receive them sorted.
                var param = new SortedDictionary<string, object>();
                param.Add("open_id", open_id);
                param.Add("open_key", open_key);
                param.Add("timestamp", GetTimeStamp());
                // The business fields go in a separate map, which is JSON-serialized,
                // AES-encrypted with open_key and carried as the single data parameter.
                var data = new Dictionary<string, string>();
                //业务参数集合
                data.Add("ord_name", subject);
                data.Add("out_no", order_id);
                data.Add("jump_url", "");
                data.Add("trade_amount", money.ToString());
                //手工输入的优惠金额
                data.Add("discount_amount", "0");
                // No manual discount is sent: original_amount equals trade_amount, and the
                // discount and ignore amounts are zero. For example, money 12.50 sends "12.50" for
                // both amounts.
                data.Add("original_amount", money.ToString());
                data.Add("ignore_amount", "0");
                // The gateway tag is chosen from the auth code's length and first two digits. A
                // 19-digit code starting 62 to 64 uses the Union tag, an 18-digit code starting 10
                // to 15 uses Weixin, and a 16 to 24 digit code starting 25 to 30 uses Alipay. A
                // code matching none of these sends no pmt_tag, and a null or short auth_code
                // throws into the catch block.
                if (auth_code.Length == 19 && "62,63,64,".IndexOf(auth_code.Substring(0, 2) + ",") != -1)
                {
                    data.Add("pmt_tag", pmt_tags.FirstOrDefault(x => x.type == "Union").tag);//支付标识
                }
                if (auth_code.Length == 18 && "10,11,12,13,14,15,".IndexOf(auth_code.Substring(0, 2) + ",") != -1)
                {
                    data.Add("pmt_tag", pmt_tags.FirstOrDefault(x => x.type == "Weixin").tag);//支付标识
                }
                else if (auth_code.Length > 15 && auth_code.Length < 25 && "25,26,27,28,29,30,".IndexOf(auth_code.Substring(0, 2) + ",") != -1)
                {
                    data.Add("pmt_tag", pmt_tags.FirstOrDefault(x => x.type == "Alipay").tag);//支付标识
                }
                // Labels the order with organisation and device, e.g. rec_organ A01 and rec_device
                // D7 give "A01_D7".
                data.Add("tag", rec_organ + "_" + rec_device);//标签
                data.Add("notify_url", "");
                data.Add("auth_code", auth_code);//传递条码刷卡 
                // Encryption has to come before sign is added, because the signature is computed
                // over the parameters that include the encrypted data, open_id, open_key and
                // timestamp.
                string encryptedData = Common_AES.AES.AESEncryptNOtbase(JsonConvert.SerializeObject(data), open_key);
                param.Add("data", encryptedData);
                param.Add("sign", SignUtil.Sha1Sign(param));
                string str = SignUtil.GetParamSrc(param);
                // The log builds a new SortedDictionary from param and masks open_key only in that
                // copy, so the signed parameters that are posted stay unchanged.
                NoPay.Submit.Log("JXNSH", order_id + " ======支付请求报文：data:" + JsonConvert.SerializeObject(data) + ",base:" + JsonConvert.SerializeObject(new SortedDictionary<string, object>(param) { ["open_key"] = "***" }) + "");
                string result = HttpWebUtil.PostForEntity(url + "/payorder", str, null);
                PayResponse payResult = JsonConvert.DeserializeObject<PayResponse>(result);
                NoPay.Submit.Log("JXNSH", order_id + " ======支付响应报文：" + JsonConvert.SerializeObject(payResult) + "");
                // errcode 0 means the gateway accepted the request and data holds the encrypted
                // order. Any other code produces an error document carrying the gateway's msg.
                if (payResult.errcode == 0)
                {  //先解密再返回。
                    string re_note = Common_AES.AES.Decrypt(payResult.data, open_key);
                    NoPay.Submit.Log("JXNSH", order_id + " ======支付响应报文 data：" + re_note + "");
                    DataRoot droot = JsonConvert.DeserializeObject<DataRoot>(re_note);
                    // The success body carries the order id, ord_mct_id as pay_nd, the gateway's
                    // trade_amount string as money, and the display name from GetPayType.
                    if (droot.status == "1")
                    {
                        body.Add(new XElement("return_code", "SUCCESS"));
                        body.Add(new XElement("MESSAGE", ""));
                        body.Add(new XElement("order_id", order_id));
                        body.Add(new XElement("pay_nd", droot.ord_mct_id));
                        body.Add(new XElement("money_type", "CNY"));
                        body.Add(new XElement("money", droot.trade_amount));
                        body.Add(new XElement("pay_info", "农商支付_支付"));
                        body.Add(new XElement("payment", GetPayType(droot.pmt_tag)));
                    }
                    else
                    {
                        //农商行JSAPI，微信返回USERPAYING-需要用户确定支付密码
                        QueryRecord qr = new QueryRecord();
                        // Any status other than "1" is settled by polling: Inquire with isFor true
                        // repeats the query, and its document is returned in place of this one. A
                        // fresh QueryRecord is passed, so the caller's pr is not updated here.
                        return Inquire(order_id, "", ref qr, true);
                    }
                }
                else
                {                   
                    // A failure replaces the whole document, so the partly built BODY is dropped
                    // and HEAD carries TYPE, CODE, TITLE and MESSAGE instead.
                    xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>下单失败," + payResult.msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>"); 
                }
            }
            catch (Exception e)
            {
                // The exception text is escaped with SecurityElement.Escape, so characters such as
                // < or & in it cannot break the XML parse.
                xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付方法内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e.InnerException?.Message + stt) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");               
                WeixinPayApiV3.Log.Error2("MicroPay-JXNSH", xml.ToString());
            }
            // The XDocument is converted by serializing it and reloading the text, because callers
            // receive the older XmlDocument type.
            XmlDocument xd = new XmlDocument();
            xd.LoadXml(xml.ToString());
            return xd;
        }

        /// <summary>
        /// Looks up an order and maps its status onto pr.Stt; with isFor true the lookup polls
        /// through Query. Only status "1" produces a success document. Every other status,
        /// including a still pending "2" or "9", comes back as an error document naming that
        /// status.
        /// </summary>
        public XmlDocument Inquire(string out_trade_no, string pay_no, ref PayRecord.QueryRecord pr, bool isFor = false)
        {
            XDocument xml =XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement body = new XElement("RETURN_DATA");
            xml.Root.Add(new XElement("BODY", body));
            try
            {
                // Query returns the last reply it received, so after polling runs out this may
                // still hold a pending status.
                PayResponse queryResult = Query(out_trade_no, "", isFor);
                if (queryResult.errcode == 0)
                {
                    DataRoot droot = JsonConvert.DeserializeObject<DataRoot>(Common_AES.AES.Decrypt(queryResult.data, open_key));
                    // Status "1" marks pr as paid and writes that state to the order log. "2" and
                    // "9" mark it as built but not yet settled. Any other status leaves pr.Stt as
                    // it was.
                    switch (droot.status)
                    {
                        case "1":
                            {
                                pr.Stt = Enum_PayStatuss.支付成功;
                                new PayBLL.PayLogHelper().UpdateOrderstate(out_trade_no, Enum_PayStatuss.支付成功);
                                break;
                            }
                        case "2":
                        case "9":
                            {
                                pr.Stt = Enum_PayStatuss.构建成功;  //未知
                                break;
                            }
                        default:
                            break;
                    }
                    if (droot.status == "1")
                    {
                        body.Add(new XElement("return_code", "SUCCESS"));
                        body.Add(new XElement("MESSAGE", ""));
                        body.Add(new XElement("order_id", out_trade_no));
                        body.Add(new XElement("pay_nd", droot.ord_mct_id));
                        body.Add(new XElement("money_type", "CNY"));
                        body.Add(new XElement("money", droot.trade_amount));
                        body.Add(new XElement("pay_info", "农商支付_查询"));
                        body.Add(new XElement("payment", GetPayType(droot.pmt_tag)));
                    }
                    else
                    {
                        xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>查询失败," + droot.status + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                }
                else
                {                
                    xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>查询失败," + queryResult.msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (Exception e)
            {
                xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询方法内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");                
                WeixinPayApiV3.Log.Error2("MicroPay-JXNSH", xml.ToString());
            }
            XmlDocument xd = new XmlDocument();
            xd.LoadXml(xml.ToString());
            return xd;
        }

        /// <summary>
        /// Requests a refund of refund_amount against out_trade_no under the refund number
        /// refund_id. On status "1" it records the refund in the order log, then queries the order
        /// once to learn its payment method.
        /// </summary>
        public XmlDocument Refund(string out_trade_no, string refund_id, Int32 money, Int32 refund_amount, ref RefundRecord pr)
        {
            XDocument xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement body = new XElement("RETURN_DATA");
            xml.Root.Add(new XElement("BODY", body));
            try
            {
                var param = new SortedDictionary<string, object>();
                param.Add("open_id", open_id);
                param.Add("open_key", open_key);
                param.Add("timestamp", GetTimeStamp());
                var data = new Dictionary<string, string>();
                //业务参数集合
                data.Add("out_no", out_trade_no);
                data.Add("refund_out_no", refund_id);
                // refund_amount is sent as the integer's plain text, e.g. 1250 becomes "1250", in
                // whatever unit the caller uses.
                data.Add("refund_amount", refund_amount.ToString());
                // The store password is sent only as the Sha1SignPwd hash, and the request log
                // below masks even that hash in a copy of data.
                data.Add("shop_pass", SignUtil.Sha1SignPwd(shop_pass));
                string encryptedData = Common_AES.AES.AESEncryptNOtbase(JsonConvert.SerializeObject(data), open_key);
                param.Add("data", encryptedData);
                param.Add("sign", SignUtil.Sha1Sign(param));
                string str = SignUtil.GetParamSrc(param);
                NoPay.Submit.Log("JXNSH", out_trade_no + " ======退款请求报文：data:" + JsonConvert.SerializeObject(new Dictionary<string, string>(data) { ["shop_pass"] = "***" }) + ",base:" + JsonConvert.SerializeObject(new SortedDictionary<string, object>(param) { ["open_key"] = "***" }) + "");
                string result = HttpWebUtil.PostForEntity(url + "/payrefund", str, null);
                PayResponse refundResult = JsonConvert.DeserializeObject<PayResponse>(result);
                NoPay.Submit.Log("JXNSH", out_trade_no + " ======退款响应报文：" + JsonConvert.SerializeObject(refundResult) + "");
                if (refundResult.errcode == 0)
                {  //先解密再返回。
                    string re_note = Common_AES.AES.Decrypt(refundResult.data, open_key);
                    NoPay.Submit.Log("JXNSH", refund_id + " ======退款响应报文 data：" + re_note + "");
                    DataRoot droot = JsonConvert.DeserializeObject<DataRoot>(re_note);
                    if (droot.status == "1")
                    {
                        // The order state is written before the follow-up query. If that query
                        // fails, the refund stays recorded but the reply becomes the
                        // internal-error document.
                        new PayBLL.PayLogHelper().UpdateOrderstate(out_trade_no, Enum_PayStatuss.退款成功);
                        // The payment name comes from a single non-polling Query of the original
                        // order and uses that order's pmt_tag. pay_nd here is original_ord_no
                        // rather than ord_mct_id.
                        DataRoot detailroot = JsonConvert.DeserializeObject<DataRoot>(Common_AES.AES.Decrypt(Query(out_trade_no, "", false).data, open_key));
                        body.Add(new XElement("return_code", "SUCCESS"));
                        body.Add(new XElement("MESSAGE", ""));
                        body.Add(new XElement("order_id", out_trade_no));
                        body.Add(new XElement("pay_nd", droot.original_ord_no));
                        body.Add(new XElement("money_type", "CNY"));
                        body.Add(new XElement("money", droot.trade_amount));
                        body.Add(new XElement("pay_info", "农商支付_退款"));
                        body.Add(new XElement("payment", GetPayType(detailroot.pmt_tag)));
                    }
                    else
                    {
                        // An accepted reply whose status is not "1" is reported with the
                        // envelope's msg, not with the status value.
                        xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>退款失败," + refundResult.msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                }
                else
                {                  
                    xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>退款失败," + refundResult.msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (Exception e)
            {
                xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款方法内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");                
                WeixinPayApiV3.Log.Error2("MicroPay-JXNSH", xml.ToString());
            }

            XmlDocument xd = new XmlDocument();
            xd.LoadXml(xml.ToString());
            return xd;

        }
        public XmlDocument Cancel(string out_trade_no, string pay_nd)
        {
            XDocument xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement body = new XElement("RETURN_DATA");
            xml.Root.Add(new XElement("BODY", body));
            XmlDocument xd = new XmlDocument();
            xd.LoadXml(xml.ToString());
            return xd;
        }

        /// <summary>
        /// Fetches one order by its out_no. With isFor false it posts once. With isFor true it
        /// retries while the order is pending or the gateway returns errcode 8002, and it returns
        /// the last parsed reply.
        /// </summary>
        private PayResponse Query(string requestNum, string orderNum = "",bool isFor=false)
        {
            int count = 1;
            if (isFor)
            {
                // The LMPollingTimes app setting gives the number of attempts; missing or empty
                // means 45. A non-numeric value makes Convert.ToInt32 throw before the try block,
                // so the exception reaches the caller directly.
                string times = System.Configuration.ConfigurationManager.AppSettings[$"LMPollingTimes"];
                count = Convert.ToInt32(string.IsNullOrEmpty(times) ? "45" : times);
            }
            string resultStr = "";
            PayResponse queryPayResult = null;
            try
            {
                var param = new SortedDictionary<string, object>();
                param.Add("open_id", open_id);
                param.Add("open_key", open_key);
                param.Add("timestamp", GetTimeStamp());
                var data = new Dictionary<string, string>();
                //业务参数集合
                data.Add("out_no", requestNum);
                data.Add("ord_no", "");
                string encryptedData = Common_AES.AES.AESEncryptNOtbase(JsonConvert.SerializeObject(data), open_key);
                param.Add("data", encryptedData);
                param.Add("sign", SignUtil.Sha1Sign(param));
                string str = SignUtil.GetParamSrc(param);
                NoPay.Submit.Log("JXNSH", requestNum + " ======查询请求报文：data:" + JsonConvert.SerializeObject(data) + ",base:" + JsonConvert.SerializeObject(new SortedDictionary<string, object>(param) { ["open_key"] = "***" }) + "");
                // Each round reposts the same signed body with its original timestamp. Status "2"
                // or "9" waits 2 s and errcode 8002 waits 3 s before retrying; any other outcome
                // ends the loop by setting count to -1. With the default of 45, an order that
                // stays pending costs 45 posts and 90 s of sleep.
                while (count > 0)
                {
                    string result = HttpWebUtil.PostForEntity(url + "/order/view", str, null);
                    queryPayResult = JsonConvert.DeserializeObject<PayResponse>(result);
                    NoPay.Submit.Log("JXNSH", requestNum + " ======查询响应报文：" + JsonConvert.SerializeObject(queryPayResult) + "");
                    if (queryPayResult.errcode == 0)
                    {
                        //先解密
                        string re_note = Common_AES.AES.Decrypt(queryPayResult.data, open_key);
                        NoPay.Submit.Log("JXNSH", requestNum + " ======查询响应报文 data：" + re_note + "");
                        DataRoot droot = JsonConvert.DeserializeObject<DataRoot>(re_note);

                        if (droot.status == "2" || droot.status=="9")
                        {
                            count--;
                            Thread.Sleep(2000);
                        }
                        else
                        {

                            count = -1;
                        }
                    }
                    else if (queryPayResult.errcode == 8002)
                    {
                        count--;
                        Thread.Sleep(3000);
                    }
                    else
                    {
                        count = -1;
                    }
                }
               
                // Once the retries run out, the latest reply is returned as it is, so callers see
                // the pending status and decide what to do.
                return queryPayResult;
            }
            catch (Exception ex)
            {
                WeixinPayApiV3.Log.Error2("MicroPay-JXNSH", "查询异常" + ex.Message + resultStr);
                // The error is logged and rethrown with a prefix, so the callers' catch blocks
                // build the error document from it.
                throw new Exception("查询异常" + ex.Message + resultStr);
            }

        }
        /// <summary>
        /// Turns a gateway pmt_tag into a display name by finding its type in pmt_tags, then
        /// formats the name according to isacronym. For example, with the default tags and
        /// isacronym "0", tag "WeixinJXYL" gives channelname followed by the Weixin name. A tag not
        /// in the list gives the "other" name.
        /// </summary>
        private string GetPayType(string payType)
        {
            string payName = "";
            if (pmt_tags.FirstOrDefault(x => x.tag == payType)?.type == "Union")
            {
                payName = "云闪付";
            }
            else if (pmt_tags.FirstOrDefault(x => x.tag == payType)?.type == "Alipay")
            {
                payName = "支付宝";
            }
            else if (pmt_tags.FirstOrDefault(x => x.tag == payType)?.type == "Weixin")
            {
                payName = "微信";
            }
            else
            {
                payName = "其他";
            }
            // A null isacronym, which a failed constructor leaves behind, takes this first branch.
            if (isacronym == "0" || string.IsNullOrEmpty(isacronym))
            {
                return channelname + payName;
            }
            else if (isacronym == "1")
            {
                return payName;
            }
            else if (isacronym == "2")
            {
                return channelname;
            }
            else
            {
                return isacronym;
            }


        }

        /// <summary>
        /// Gives whole seconds since the Unix epoch in UTC; Convert.ToInt64 rounds TotalSeconds to
        /// the nearest integer instead of truncating it.
        /// </summary>
        public string GetTimeStamp()
        {
            TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            return Convert.ToInt64(ts.TotalSeconds).ToString();
        }
    }

    /// <summary>
    /// One entry of the configured pmt_tag JSON: type is the kind that Pay and GetPayType match on,
    /// and tag is the code the gateway sends and receives.
    /// </summary>
    public class pmt_tag
    {
        public string type { get; set; }
        public string tag { get; set; }
    }
    /// <summary>
    /// Nests the goods list under a "detail" key when serialized.
    /// </summary>
    public class GoodsDetail
    {
        public List<GoodsInfo> detail { get; set; }
    }

    /// <summary>
    /// 商品详情实体
    /// </summary>
    public class GoodsInfo
    {
        public string id { get; set; }
        public string name { get; set; }
        public int quantity { get; set; }
        public int price { get; set; }
    }

    /// <summary>
    /// 商品详情实体
    /// </summary>
    public class YGoodsInfo
    {
        public string goods_id { get; set; }
        public string goods_name { get; set; }
        /// <summary>
        /// The decimal quantity and price from goods_info are converted in Pay to a whole quantity
        /// and a price in cents.
        /// </summary>
        public decimal quantity { get; set; }
        public decimal price { get; set; }
    }
}
