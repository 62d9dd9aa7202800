/*
 * Talks to a remote payment API on behalf of one store. The constructor reads keys, the base URL
 * and the store's shop and machine numbers from an encrypted key file, and every request uses
 * those fields. Pay, Inquire, Refund and Cancel each build a request, sign it with a token hashed
 * from the secret key, timestamp and path, send it through HttpUtil, and turn the reply into a
 * WU_ROOT XmlDocument. Success fills BODY/RETURN_DATA. Any failure or exception replaces the whole
 * document with a HEAD that carries an error title and message. Pay and Inquire share Query, which
 * reads the pay-result endpoint.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PayBLL;
using Common;
using System.Web;
using System.Xml.Linq;
using System.Xml;
using Common.Enums;
using NORVADEX.Pay.EvroLin.DoraBao.Model;
using Newtonsoft.Json;
using NORVADEX.Pay.EvroLin.WeixinPay;
using NORVADEX.Pay.EvroLin.NoPay;
using NORVADEX.Pay.EvroLin.PayRecord;
using WeixinPayApiV3 = NORVADEX.Pay.EvroLin.WeixinPay.WeixinPayApiV3;

namespace NORVADEX.Pay.EvroLin.DoraBao
{
   public  class Submit
    {
        /// <summary>
        /// AccessKey is passed to every HttpUtil call, while SecretKey only enters the token hash
        /// in Gettoken and Gettokenget.
        /// </summary>
        private string AccessKey { get; set; }

        private string SecretKey { get; set; }

        /// <summary>
        /// Base address that each endpoint path below is appended to.
        /// </summary>
        private string Api_url { get; set; }

        private string CustomerNum { get; set; }

        /// <summary>
        /// MachineNum and ShopNum come from the CodeRelation entry whose Code matches the rec_organ
        /// given to the constructor.
        /// </summary>
        private string MachineNum { get; set; }

        private string ShopNum { get; set; }

        /// <summary>
        /// Selects how GetPayType labels a payment: "0" or empty gives the prefixed label, "1" the
        /// supplier only, "2" the fixed provider label, and any other text is returned as the label
        /// itself. The constructor defaults it to "1".
        /// </summary>
        private string isacronym { get; set; }

        /// <summary>
        /// Each path is appended to Api_url and is also part of the signed token, so editing one
        /// here changes both the URL and the signature.
        /// </summary>
        private string create_url= "/v1/customer/passive/create";

        private string payresult_url = "/v1/customer/order/payresult";

        private string refund_url = "/v1/customer/order/refund/part";

        private string cancel_url = "/v2/customer/order/cancel";

        /// <summary>
        /// When "1", goodsInfo is added to every payment even if Isup returns false. It defaults to
        /// "1" when the key file has no isupload element.
        /// </summary>
        public string _isupload;

        /// <summary>
        /// Loads the per-store configuration; rec_organ selects the store entry and filename names
        /// the encrypted key file.
        /// </summary>
        public Submit(string rec_organ, string filename)
        {
            XElement key_info = null;
            try
            {
                // DecryptFile receives this machine's MAC address along with the file name. If it
                // returns null, nothing below runs, every field keeps its default, and no error is
                // raised.
                key_info =global::Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
                if (key_info != null)
                {
                    // The null-conditional makes a missing element give null here instead of
                    // throwing.
                    AccessKey = key_info.Element("AccessKey")?.Value.Trim();
                    SecretKey = key_info.Element("SecretKey")?.Value.Trim();
                    Api_url = key_info.Element("Api_url")?.Value.Trim();
                    CustomerNum = key_info.Element("CustomerNum")?.Value.Trim();
                    _isupload = key_info.Element("isupload") != null ? key_info.Element("isupload").Value.Trim() : "1";
                    // Unlike the lines above, this dereferences the element directly, so a key
                    // file without CodeRelation throws. Its text is a JSON array such as
                    // [{"Code":"S01","ShopNum":"...","MachineNum":"..."}]. The Model using
                    // directive makes it bind to Model.CodeRelation.
                    var codeRelations = JsonConvert.DeserializeObject<List<CodeRelation>>(key_info.Element("CodeRelation").Value.Trim());
                    // The first matching Code wins, so later duplicates are ignored.
                    var codeRelation = codeRelations.FirstOrDefault(x => x.Code == rec_organ);
                    if (codeRelation == null)
                    {
                        throw new Exception("前置机未找到当前门店" + rec_organ + "配置信息,请检查");
                    }
                    ShopNum = codeRelation.ShopNum;
                    MachineNum = codeRelation.MachineNum;
                    // Absent or empty isacronym falls back to "1", the supplier-only label.
                    isacronym = key_info.Element("isacronym") == null || string.IsNullOrEmpty(key_info.Element("isacronym").Value) ? "1" : key_info.Element("isacronym").Value.Trim();
                }
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Charges the customer's scanned auth_code for money and waits for the outcome. It posts
        /// the create request and, if the API answers "success", polls Query until the order leaves
        /// INIT or 60 rounds pass. pr is read only for ActGoods.
        /// </summary>
        public XmlDocument Pay(string order_id, string subject, decimal money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            // Success paths add children to returnData. Error paths replace xdoc entirely, which
            // drops returnData and BODY's contents.
            XDocument xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement returnData = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", returnData));
            string result = "";
            try
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("customerNum", CustomerNum);
                dic.Add("authCode", auth_code);
                dic.Add("machineNum", MachineNum);
                dic.Add("shopNum", ShopNum);
                dic.Add("requestNum", order_id);
                // decimal.ToString keeps the value's scale and uses the current culture, so 12.50m
                // is sent as "12.50".
                dic.Add("amount", money.ToString());
                dic.Add("source", "API");
                dic.Add("version", "1.0");
                dic.Add("tableNum", "");
                List<Common.PostGoods> postGoods = new List<Common.PostGoods>();
                string actGoods = pr.ActGoods;
                // Isup fills postGoods with the goods to report. Its return value, or isupload being
                // "1", decides whether goodsInfo is added at all.
                var goodsbool = new GoodSHelper().Isup(goods_info, actGoods, ref postGoods);
                if (goodsbool || _isupload == "1")
                {
                    List<GoodsInfo> goodinfos = new List<GoodsInfo>();
                    // Isup may leave postGoods null through the ref; goods_detail is then
                    // serialized as an empty list.
                    if (postGoods != null)
                    {
                        postGoods.ToList().ForEach(x =>
                        {
                            // Names are URL-encoded. Price is multiplied by 100 and converted to
                            // an int, so 12.34 becomes 1234. Quantity also ends up as a whole
                            // number through Convert.ToInt32.
                            goodinfos.Add(new GoodsInfo()
                            {
                                goods_id = x.goods_id,
                                goods_name = HttpUtility.UrlEncode(x.goods_name),
                                quantity = Convert.ToInt32(x.quantity*10000 / 10000),
                                price = Convert.ToInt32(x.price*100),
                            });
                        });
                    }
                    // Produces {"goods_detail":[...]}. Because this string becomes a dictionary
                    // value, the outer serialization embeds it as an escaped JSON string rather
                    // than a nested object.
                    var goodsDetail = JsonConvert.SerializeObject(new GoodsDetail() { goods_detail = goodinfos });
                    NoPay.Submit.Log("DoraBao", "单品优惠：" + goodsDetail);
                    dic.Add("goodsInfo", goodsDetail);
                }
                // par is the exact body string that is both signed and posted, so it must not
                // change between Gettoken and HttpPost.
                string par = JsonConvert.SerializeObject(dic);
                // The same timestamp is used for the create token, the POST and every Query
                // request that follows.
                string timestamp = new HttpUtil().GetTimeStamp();
                string token = Gettoken(par,create_url, timestamp);
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();
                NoPay.Submit.Log("DoraBao", order_id + "======开始支付：" + par);
                result = new HttpUtil().HttpPost(Api_url + create_url, timestamp, AccessKey, token, par);
                NoPay.Submit.Log("DoraBao", order_id + "======支付响应：" + result);
                // Only result is inspected; data.message is not read.
                var createResponse = JsonConvert.DeserializeObject<Model.CreateResponse.Root>(result);
                // The comparison is exact and case-sensitive.
                if (createResponse.result == "success")
                {
                    // isFor true makes Query poll up to 60 times, one second apart, while the
                    // status is INIT.
                    var obj = Query(timestamp, order_id,"",true);
                    // "overtime" means every poll saw INIT. The order may still be paid later, so
                    // the message asks for a manual check instead of reporting failure.
                    if (obj.result == "overtime")
                    {
                        xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>下单成功,查询超时,请确认顾客是否付款成功</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        WeixinPayApiV3.Log.Error2("MicroPay-DoraBao", xdoc.ToString()+result);
                    }
                    else if (obj.data.status == "SUCCESS")
                    {
                        returnData.Add(new XElement("return_code", "SUCCESS"));
                        returnData.Add(new XElement("MESSAGE", ""));
                        returnData.Add(new XElement("order_id", obj.data.requestNum));
                        returnData.Add(new XElement("pay_nd", obj.data.orderNum));
                        returnData.Add(new XElement("money_type", "CNY"));
                        returnData.Add(new XElement("money", obj.data.orderAmount));
                        returnData.Add(new XElement("pay_info", "哆啦宝_支付"));
                        // An empty payRecordList gives a null payWay, which GetPayType maps to its
                        // default supplier label.
                        returnData.Add(new XElement("payment", GetPayType(obj.data.payRecordList.FirstOrDefault()?.payWay)));
                    }
                    else
                    {
                        // Reached for any final status other than SUCCESS, for example CANCEL.
                        xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>支付失败,支付状态为:" + obj.data.status + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        WeixinPayApiV3.Log.Error2("MicroPay-DoraBaoError", xdoc.ToString() + result);
                    }
                }
                else
                {
                    xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>接口调用失败 :" + result + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    WeixinPayApiV3.Log.Error2("MicroPay-DoraBao", xdoc.ToString() + result);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from Query, HTTP calls or deserialization all land here. The message
                // is escaped with SecurityElement.Escape so it can sit inside the parsed XML.
                xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                WeixinPayApiV3.Log.Error2("MicroPay-DoraBao", xdoc.ToString());
            }
            // Converts by reparsing the XDocument's text into an XmlDocument.
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(xdoc.ToString());
            return xmldoc;
        }

        /// <summary>
        /// Looks up an order once, with no polling. It sets pr.Stt from the returned status and
        /// records the final and refund states through PayLogHelper.
        /// </summary>
        public XmlDocument Inquire(string out_trade_no, string pay_no, ref QueryRecord pr)
        {
            XDocument xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement returnData = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", returnData));
            try
            {
                string timestamp = new HttpUtil().GetTimeStamp();
                // An empty out_trade_no makes pay_no the request number. A null out_trade_no is
                // not equal to "" and is passed as is.
                var obj = Query(timestamp, out_trade_no == "" ? pay_no : out_trade_no,pay_no,false);
                if (obj.result == "success" && obj.data != null)
                {
                    // UpdateOrderstate always receives out_trade_no, even when the lookup used
                    // pay_no. INIT only sets pr.Stt without storing anything, and statuses not
                    // listed leave pr.Stt unchanged.
                    switch (obj.data.status)
                    {
                        case "SUCCESS": pr.Stt = Enum_PayStatuss.SUCCESS; new PayLogHelper().UpdateOrderstate(out_trade_no, Enum_PayStatuss.SUCCESS); break;
                        case "INIT": pr.Stt = Enum_PayStatuss.WAIT_BUYER_PAY; break;
                        case "CANCEL": pr.Stt = Enum_PayStatuss.CANCEL; new PayLogHelper().UpdateOrderstate(out_trade_no, Enum_PayStatuss.CANCEL); break;
                        case "REFUND": pr.Stt = Enum_PayStatuss.REFUND; new PayLogHelper().UpdateOrderstate(out_trade_no, Enum_PayStatuss.REFUND); break;
                        case "REFUNDING": pr.Stt = Enum_PayStatuss.REFUNDING; new PayLogHelper().UpdateOrderstate(out_trade_no, Enum_PayStatuss.REFUNDING); break;
                        case "REFUNDFAIL": pr.Stt = Enum_PayStatuss.REFUNDFAIL; new PayLogHelper().UpdateOrderstate(out_trade_no, Enum_PayStatuss.REFUNDFAIL); break;
                    }
                }
                // Includes "overtime": with isFor false, Query makes one request, and an INIT
                // reply sleeps one second and comes back as "overtime".
                if (obj.result != "success")
                {
                    xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>接口调用失败："+obj.result+ "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    WeixinPayApiV3.Log.Error2("MicroPay-DoraBao", xdoc.ToString());
                }
                else if (obj.data != null && obj.data.status == "SUCCESS")
                {
                    returnData.Add(new XElement("return_code", "SUCCESS"));
                    returnData.Add(new XElement("MESSAGE", ""));
                    returnData.Add(new XElement("order_id", obj.data.requestNum));
                    returnData.Add(new XElement("pay_nd", obj.data.orderNum));
                    returnData.Add(new XElement("money_type", "CNY"));
                    returnData.Add(new XElement("money", obj.data.orderAmount));
                    returnData.Add(new XElement("pay_info", "哆啦宝_查询"));
                    returnData.Add(new XElement("payment", GetPayType(obj.data.payRecordList.FirstOrDefault()?.payWay)));
                }
                else
                {
                    // obj.data is non-null here because Query dereferenced data.status before
                    // returning a success object.
                    xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>支付失败,支付状态为:" + obj.data.status + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (Exception ex)
            {
                xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                WeixinPayApiV3.Log.Error2("MicroPay-DoraBao", xdoc.ToString());
            }
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(xdoc.ToString());
            return xmldoc;
        }

        /// <summary>
        /// Requests a partial refund against order out_trade_no. refund_id is sent as the refund's
        /// own request number.
        /// </summary>
        public XmlDocument Refund(string out_trade_no, string refund_id,int money, decimal refund_amount, ref RefundRecord pr)
        {
            XDocument xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement returnData = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", returnData));
            try
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("customerNum", CustomerNum);
                dic.Add("machineNum", MachineNum);
                dic.Add("shopNum", ShopNum);
                dic.Add("requestNum", out_trade_no);
                // refund_amount is divided by 100 before sending, so 1250 is sent as "12.5" and 99
                // as "0.99".
                dic.Add("refundPartAmount", (refund_amount/100).ToString());
                dic.Add("refundRequestNum", refund_id);
                string par = JsonConvert.SerializeObject(dic);
                string timestamp = new HttpUtil().GetTimeStamp();
                string token = Gettoken(par, refund_url, timestamp);
                NoPay.Submit.Log("DoraBao", out_trade_no + "======开始退款：" + par);
                string result = new HttpUtil().HttpPost(Api_url + refund_url, timestamp, AccessKey, token, par);
                NoPay.Submit.Log("DoraBao", out_trade_no + "======退款响应：" + result);
                // Refund and Cancel both parse into RefundResponse, whose data is the top-level
                // Data class.
                var obj = JsonConvert.DeserializeObject<RefundResponse>(result);
                if (obj.result != "success")
                {
                    xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>接口调用失败：" + obj.result + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    WeixinPayApiV3.Log.Error2("MicroPay-DoraBao", xdoc.ToString());
                }
                else
                {
                    // money and refund_money both come from the API's reported refundAmount, not
                    // from the amount requested.
                    returnData.Add(new XElement("return_code", "SUCCESS"));
                    returnData.Add(new XElement("MESSAGE", ""));
                    returnData.Add(new XElement("order_id", obj.data.refundRequestNum));
                    returnData.Add(new XElement("pay_nd", obj.data.orderNum));
                    returnData.Add(new XElement("money_type", "CNY"));
                    returnData.Add(new XElement("money", obj.data.refundAmount));
                    returnData.Add(new XElement("refund_money", obj.data.refundAmount));
                    returnData.Add(new XElement("pay_info", "哆啦宝_退款"));
                    // The payment label is the fixed provider label; unlike Pay and Inquire,
                    // GetPayType is not called.
                    returnData.Add(new XElement("payment", "哆啦宝"));
                }
            }
            catch (Exception ex)
            {
                xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                WeixinPayApiV3.Log.Error2("MicroPay-DoraBao", xdoc.ToString());
            }
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(xdoc.ToString());
            return xmldoc;
        }


        /// <summary>
        /// Cancels order out_trade_no, naming the bank-side payment with pay_nd. It reports the
        /// result in the same RETURN_DATA shape as Refund but with a different pay_info. Unlike
        /// Refund, neither the request nor the reply is logged.
        /// </summary>
        public XmlDocument Cancel(string out_trade_no,string pay_nd)
        {
            XDocument xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement returnData = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", returnData));
            try
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("customerNum", CustomerNum);
                dic.Add("machineNum", MachineNum);
                dic.Add("shopNum", ShopNum);
                dic.Add("requestNum", out_trade_no);
                dic.Add("bankRequestNum", pay_nd);
                string par = JsonConvert.SerializeObject(dic);
                string timestamp = new HttpUtil().GetTimeStamp();
                string token = Gettoken(par, cancel_url, timestamp);
                string result = new HttpUtil().HttpPost(Api_url + cancel_url, timestamp, AccessKey, token, par);
                var obj = JsonConvert.DeserializeObject<RefundResponse>(result);
                if (obj.result != "success")
                {
                    xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>接口调用失败：" + obj.result + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    WeixinPayApiV3.Log.Error2("MicroPay-DoraBao", xdoc.ToString());
                }
                else
                {
                    returnData.Add(new XElement("return_code", "SUCCESS"));
                    returnData.Add(new XElement("MESSAGE", ""));
                    // order_id is taken from the reply's refundRequestNum field.
                    returnData.Add(new XElement("order_id", obj.data.refundRequestNum));
                    returnData.Add(new XElement("pay_nd", obj.data.orderNum));
                    returnData.Add(new XElement("money_type", "CNY"));
                    returnData.Add(new XElement("money", obj.data.refundAmount));
                    returnData.Add(new XElement("refund_money", obj.data.refundAmount));
                    returnData.Add(new XElement("pay_info", "哆啦宝_撤销"));
                    returnData.Add(new XElement("payment", "哆啦宝"));
                }
            }
            catch (Exception ex)
            {
                xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                WeixinPayApiV3.Log.Error2("MicroPay-DoraBao", xdoc.ToString());
            }
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(xdoc.ToString());
            return xmldoc;
        }

        /// <summary>
        /// Fetches the pay result for requestNum with a signed GET. It returns the first reply
        /// whose status is not INIT. If every allowed request saw INIT, it returns a PayResponse
        /// whose result is "overtime" and whose data is null.
        /// </summary>
        private PayResponse Query(string timestamp, string requestNum,string orderNum="",bool isFor=false)
        {
            int pollingTimes = 1;
            if (isFor)
            {
                pollingTimes = 60;
            }
            string result = "";
            try
            {
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();
                
                // The query string and its token are built once and reused on every poll, so all
                // polls carry the caller's timestamp.
                string par = EncryptHelper.ParseDictionaryget(new Dictionary<string, string>()
                {{"customerNum",CustomerNum},{"shopNum",ShopNum},{"requestNum",requestNum}});
                string token = Gettokenget(par, payresult_url, timestamp);
                NoPay.Submit.Log("DoraBao", "Query--"+requestNum+"----");
                // With pollingTimes 60 the test passes for 60 down to 1, giving 60 requests. With
                // 1 it gives a single request.
                while (pollingTimes-- > 0)
                {
                    result = new HttpUtil().HttpGet(Api_url + payresult_url, timestamp, AccessKey, token,par);
                    NoPay.Submit.Log("DoraBao", requestNum+"查询结果" + result);
                    var obj = JsonConvert.DeserializeObject<PayResponse>(result);
                    // A reply without data makes this line throw, and the catch below turns that
                    // into an exception. An INIT reply sleeps one second even on the last round,
                    // before "overtime" is returned.
                    if (obj.data.status == "INIT")
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                    else
                    {
                        stopwatch.Stop();
                        NoPay.Submit.Log("DoraBao", requestNum+"----" + stopwatch.ElapsedMilliseconds.ToString());
                        pollingTimes = -1;
                        return obj;
                    }
                }
                return new PayResponse()
                {
                    result = "overtime"
                };
            }
            catch (Exception ex)
            {
                WeixinPayApiV3.Log.Error2("MicroPay-DoraBao", "查询异常" + ex.Message + result);
                // Rethrows as a new exception that carries only the original message, which Pay
                // and Inquire then report as a system error.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Token for POST calls. secretKey, timestamp, path and the exact JSON body are combined by
        /// EncryptHelper.ParseDictionary and hashed by EncryptHelper.Sha1, so the token is bound to
        /// that body, timestamp and path.
        /// </summary>
        private string Gettoken(string parmstr, string path, string timestamp)
        {
            string par = EncryptHelper.ParseDictionary(new Dictionary<string, string>()
                {{"secretKey",SecretKey},{"timestamp",timestamp},{"path",path},{"body",parmstr}});
            return EncryptHelper.Sha1(par);
        }

        /// <summary>
        /// GET variant with no body. The query string from ParseDictionaryget is appended to path
        /// after a "/", and that combined path is signed instead.
        /// </summary>
        private string Gettokenget(string parmstr, string path, string timestamp)
        {
            string par = EncryptHelper.ParseDictionary(new Dictionary<string, string>()
                {{"secretKey",SecretKey},{"timestamp",timestamp},{"path",path+"/"+parmstr}});
            return EncryptHelper.Sha1(par);
        }

        /// <summary>
        /// Turns the API's payWay code into the payment label shown in RETURN_DATA, shaped by
        /// isacronym. For example, "GZ_HELIPAY_WX_SCAN" with isacronym "0" gives the provider
        /// prefix followed by the first supplier label.
        /// </summary>
        private string GetPayType(string payType)
        {
            string supplier = "";
            switch (payType)
            {
                // Only these three exact codes are recognised. Any other value, including null,
                // takes the default label.
                case "GZ_HELIPAY_WX_SCAN": supplier = "微信"; break;
                case "GZ_HELIPAY_ALIPAY_SCAN": supplier = "支付宝"; break;
                case "GZHELIPAY_UNIONPAY_SCAN": supplier = "银联"; break;
                default: supplier = "其他"; break;
            }
            if (isacronym == "0" || string.IsNullOrEmpty(isacronym))
            {
                return "哆啦宝" + supplier;
            }
            if (isacronym == "1")
            {
                return supplier;
            }
            if (isacronym == "2")
            {
                return "哆啦宝";
            }
            // Any isacronym value other than "0", "1", "2" or empty is used verbatim as the label,
            // whatever the supplier.
            return isacronym;
        }
    }


    /// <summary>
    /// Serialized as the goodsInfo string in Pay; the JSON key is goods_detail.
    /// </summary>
    public class GoodsDetail
    {
        public List<GoodsInfo> goods_detail { get; set; }
    }

    /// <summary>
    /// Item sent with a payment. quantity is a whole number and price is in hundredths, as Pay
    /// builds them.
    /// </summary>
    public class GoodsInfo
    {
        public string goods_id { get; set; }

        public string goods_name { get; set; }

        public int quantity { get; set; }

        public int price { get; set; }
    }

    /// <summary>
    /// Same fields as GoodsInfo, but with decimal quantity and price.
    /// </summary>
    public class YGoodsInfo
    {
        public string goods_id { get; set; }

        public string goods_name { get; set; }

        public decimal quantity { get; set; }

        public decimal price { get; set; }
    }

}
