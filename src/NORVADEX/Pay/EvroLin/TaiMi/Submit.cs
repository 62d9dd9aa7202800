/*
 * Sends auth-code payments, queries and refunds to a remote JSON API and turns each reply into a
 * WU_ROOT XML document. The constructor reads credentials and the base address from the XML that
 * FileEncrypt.DecryptFile returns. Pay, Refund and the private Query each build a parameter
 * dictionary, and doPost or doPost2 add shared fields, sign them with SIGNKEY and POST them to
 * apiurl plus a path. Pay hands pending payments to Inquire, which has Query poll until a final
 * status is reached or the attempt budget runs out. Each public method catches its own exceptions
 * and reports them as an error HEAD instead of throwing.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Xml;
using System.Xml.Linq;
using System.Security.Cryptography;
using System.Linq;
using System.Text;
using Common;
using solreBex.utils;
using System.Net;
using NORVADEX.Pay.EvroLin.TaiMi.Model;
using System.Threading;
using System.Configuration;

namespace NORVADEX.Pay.EvroLin.TaiMi
{
    public class Submit
    {

        /// <summary>
        /// Controls the text GetPayType returns: "0" or empty puts the fixed prefix before the
        /// mapped label, "1" gives the label alone, "2" gives the prefix alone, and any other value
        /// is returned as is. It stays null when the settings could not be read.
        /// </summary>
        string isacronym { get; set; }
        private string developerId { get; set; }
        /// <summary>
        /// Appended as "&amp;key=" to the parameter string before hashing in doPost and doPost2; it
        /// is never itself placed in a request body.
        /// </summary>
        private string SIGNKEY { get; set; }
        private string shopId { get; set; }
        private string isUp { get; set; }

        /// <summary>
        /// 被扫接口
        /// </summary>
        private string create_url = "/open/Pay/microPayV2";


        /// <summary>
        /// 查询接口
        /// </summary>
        private string payresult_url = "/open/Pay/orderQueryt";


        /// <summary>
        /// 退款接口
        /// </summary>
        private string refund_url = "/open/Pay/refund";

        /// <summary>
        /// 退款查询接口
        /// </summary>
        private string cancel_url = "";

        /// <summary>
        /// Base address read from settings. doPost and doPost2 form the target by appending the
        /// path text directly, adding no separator.
        /// </summary>
        public string apiurl { get; set; }

        /// <summary>
        /// 渠道对照配置
        /// </summary>
        private List<NORVADEX.Pay.EvroLin.TaiMi.Model.CodeRelation> codeRelations { get; set; }


        /// <summary>
        /// 初始化
        /// </summary>
        public Submit(string rec_organ, string filename)
        {
            XElement xRoot = null;
            try
            {
                // The second argument passed to DecryptFile is the value of
                // GetSystemInfo.GetMacAddress(). A null result leaves every setting null.
                xRoot = Utils.FileEncrypt.DecryptFile(filename, GetSystemInfo.GetMacAddress());
                if (xRoot != null)
                {
                    SIGNKEY = xRoot.Element("SIGNKEY")?.Value.Trim();
                    shopId = xRoot.Element("shopId")?.Value.Trim();
                    developerId = xRoot.Element("developerId")?.Value.Trim();
                    apiurl = xRoot.Element("apiurl")?.Value.Trim();
                    // isacronym becomes "1" when the element is missing or has empty text;
                    // otherwise it is trimmed. Whitespace-only text such as " " therefore becomes
                    // "", and GetPayType then takes its empty-value branch.
                    isacronym = xRoot.Element("isacronym") == null || string.IsNullOrEmpty(xRoot.Element("isacronym").Value) ? "1" : xRoot.Element("isacronym").Value.Trim();

                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the instance is still built. It keeps
                // whatever settings were read before the failure, possibly none, and later
                // requests run with those null values.
                NORVADEX.Pay.EvroLin.WeixinPay.WeixinPayApiV3.Log.Error2("TaiMi", "构造函数初始异常：" + ex.Message + "!");
            }
        }

        /// <summary>
        /// 刷卡支付
        /// </summary>

        public XmlDocument Pay(string order_id, string subject, int money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref NORVADEX.Pay.EvroLin.PayRecord.PayRecord pr)
        {
            // Skeleton of the success reply: a HEAD with only namespace declarations, plus
            // BODY/RETURN_DATA, which the success branch fills. Each failure branch instead
            // replaces xdoc with a new document whose HEAD holds TYPE, CODE, TITLE and MESSAGE and
            // whose BODY is empty.
            XDocument xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement body = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", body));
            string log_begin_time = "";
            try
            {
                
                // goods_info is a JSON array of items with decimal quantity and price. A parse
                // error lands in the catch below and fails the whole payment.
                List<YGoodsInfo> listgds = JsonConvert.DeserializeObject<List<YGoodsInfo>>(goods_info);
                #region 下单

                var dic = new Dictionary<string, object>();


                dic.Add("payAmount", money.ToString());
                dic.Add("terminalType", "1");
                dic.Add("authCode", auth_code);
                dic.Add("shopId", shopId);
                dic.Add("outTradeId", order_id);

                var ActGoods = pr.ActGoods;//本单留存的优惠商品
                // Line items are sent only when the record's IsUpGoods flag is set and the parsed
                // list is non-empty. This local hides the isUp property.
                var isUp = false;
                if (pr.IsUpGoods)
                {
                    isUp = true;
                }
                //增加商品明细
                if (listgds != null && listgds.Count() > 0 && isUp)
                {
                    var goodinfos = new List<GoodsInfo>();
                    if (!(listgds is null))
                    {
                        listgds.ToList().ForEach(x =>
                        {
                            // Membership is a substring search on the ActGoods text, so an item is
                            // kept when its goods_id appears anywhere in it. With ActGoods empty
                            // no item is kept, yet an empty goods_detail list is still attached.
                            if (!string.IsNullOrEmpty(ActGoods))
                            {
                                if (ActGoods.Contains(x.goods_id))
                                {
                                    // Quantity 2.5 stays 2.5 after *10000/10000, and
                                    // Convert.ToInt32 rounds half to even, giving 2 (3.5 gives 4).
                                    // Price 12.345 becomes 1234.5 and then 1234, so the line item
                                    // holds the price in hundredths.
                                    goodinfos.Add(new GoodsInfo()
                                    {
                                        goods_id = x.goods_id,
                                        goods_name = x.goods_name,
                                        quantity = System.Convert.ToInt32(x.quantity * 10000/10000),
                                        price = System.Convert.ToInt32(x.price * 100)
                                    });
                                }
                            }
                        });
                    }
                        
                    var goodsDetail = new GoodsDetail()
                    {
                        goods_detail = goodinfos
                    };
                    var strDetail = JsonConvert.SerializeObject(goodsDetail);
                    // The object itself is added, not strDetail, so doPost2 and getAsciiSort2
                    // decide how it is written into the signature and body.
                    dic.Add("detail", goodsDetail);
                }


              
                // Logged before doPost2 adds developerId, version, timestamp, nonceStr and sign,
                // so this record shows only the business fields.
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("TaiMi", order_id + "======支付请求报文：" + JsonConvert.SerializeObject(dic, Newtonsoft.Json.Formatting.None));
                // doPost2 adds keys to dic itself, so passing the same dic again would make
                // Dictionary.Add throw on the duplicate keys.
                var createresponse = doPost2("/open/Pay/microPayV2", dic);
              
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("TaiMi", order_id + "======支付响应报文：" + createresponse);
                // An HTTP error status or unparsable JSON throws, and the catch turns it into the
                // internal-error document.
                PayResponse res = JsonConvert.DeserializeObject<PayResponse>(createresponse);
                if (res.errCode == 0)
                {
                    // Only payStatus SUCCESS fills the body. money and pay_nd come from the
                    // reply's tradeInfo, not from the request.
                    if (res.tradeInfo.payStatus == "SUCCESS")
                    {
                        body.Add(new XElement("return_code", "SUCCESS"));
                            body.Add(new XElement("MESSAGE", ""));
                            body.Add(new XElement("order_id", order_id));
                            body.Add(new XElement("pay_nd", res.tradeInfo.orderNum));
                            body.Add(new XElement("money_type", "CNY"));
                            body.Add(new XElement("money", res.tradeInfo.orderAmount));
                            body.Add(new XElement("pay_info", "太米_支付"));
                            var type = GetPayType(res.tradeInfo.payType);
                            body.Add(new XElement("payment", type));
                        


                    }
                    else
                    {
                        //重试
                        if (res.tradeInfo.payStatus == "NOTPAY" || res.tradeInfo.payStatus == "USERPAYING")
                        {
                            // Pending payments go straight to polling: Inquire with isFor true
                            // makes Query repeat up to the configured budget. Its document is
                            // returned as is, so pay_info there carries the query marker rather
                            // than the payment one.
                            return Inquire(order_id, "", true); 

                        }
                        else
                        {
                            // payError is inserted without escaping. Text containing < or & makes
                            // Parse throw, and the catch then returns the internal-error document
                            // instead.
                            xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>支付失败,错误信息:" + res.tradeInfo.payError + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        }
                    }
                }
                else
                {
                    xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>下单失败,错误信息:" + res.errMsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }

                #endregion

            }
            catch (Exception e)
            {
                LoggerHelper.PayLog("ww", e.Message + e.InnerException?.Message);
                // SecurityElement.Escape keeps exception text from breaking the XML. e is appended
                // in full, so the message also carries the exception type and stack trace.
                xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付方法内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e + e.InnerException?.Message + log_begin_time) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");

            }
            XmlDocument result = new XmlDocument();
            // Converts to XmlDocument by re-parsing the text; XDocument.ToString omits any XML
            // declaration.
            result.LoadXml(xdoc.ToString());
            return result;
        }

        /// <summary>
        /// 付款交易查询
        /// </summary>
        public XmlDocument Inquire(string out_trade_no, string pay_no, bool isFor = false)
        {
            XDocument xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement body = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", body));

            try
            {
                // pay_no is not passed on, so the lookup uses out_trade_no only. With isFor false,
                // Query makes a single attempt.
                var response = Query(out_trade_no, "", isFor);
                // When errCode is non-zero the caller gets a REMOTEACCESS HEAD carrying errMsg.
                if (response.errCode == 0)
                {
                    if (response?.tradeInfo?.payStatus == "SUCCESS")
                    {
                        body.Add(new XElement("return_code", "SUCCESS"));
                        body.Add(new XElement("MESSAGE", ""));
                        body.Add(new XElement("order_id", out_trade_no));
                        body.Add(new XElement("pay_nd", response.tradeInfo.orderNum));
                        body.Add(new XElement("money_type", "CNY"));
                        body.Add(new XElement("money", response.tradeInfo.orderAmount));
                        body.Add(new XElement("pay_info", "太米_查询"));

                   
                            var type = GetPayType(response.tradeInfo.payType);
                            body.Add(new XElement("payment", type));
                        
                    }
                    else
                    {
                        //重试
                        if (!isFor && (response?.tradeInfo?.payStatus == "NOTPAY" || response?.tradeInfo?.payStatus == "USERPAYING"))
                        {
                            // Still pending after a single query: this calls itself once with
                            // polling on; if polling runs out still pending, the failure below
                            // is returned.
                            return Inquire(out_trade_no, "", true);
                        }
                        else
                        {
                            // Reached for any non-SUCCESS status once polling was on, including a
                            // payment still pending when the attempts ran out, and for other
                            // statuses on a single query.
                            xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>查询失败,错误信息:" + response?.tradeInfo?.payError + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        }
                    }
                }
                else
                {
                    xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>查询失败,错误信息:" + response.errMsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }

            }
            catch (Exception e)
            {
                // Catches Query's wrapped exceptions. It also catches a FormatException from a
                // non-numeric LMPollingTimes setting, which Query raises outside its own try
                // block.
                xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询方法内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                NORVADEX.Pay.EvroLin.WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-TaiMi", xdoc.ToString());
            }
            XmlDocument result = new XmlDocument();
            result.LoadXml(xdoc.ToString());
            return result;
        }

        /// <summary>
        /// 退款
        /// </summary>
        public XmlDocument Refund(string out_trade_no, string refund_id, int money, int refund_amount)
        {
            XDocument xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement body = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", body));
            try
            {
                // Sent through the string-valued doPost. Only refund_amount goes out, as
                // refundFee; money and refund_id are not sent.
                var dic = new Dictionary<string, string>();

                //退款请求实体

                dic.Add("refundFee", refund_amount.ToString());
                dic.Add("terminalType", "1");
                dic.Add("outTradeId", out_trade_no);
                dic.Add("shopId", shopId);
                

                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("TaiMi", out_trade_no + "======退款请求报文：" + JsonConvert.SerializeObject(dic, Newtonsoft.Json.Formatting.None));
                 
                var refundrespose = doPost(refund_url, dic);


                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("TaiMi", out_trade_no + "======退款响应报文：" + refundrespose);
                RefundResponse res = JsonConvert.DeserializeObject<RefundResponse>(refundrespose);

                if (res.errCode == 0)  //业务成功，判断是否支付成功
                {
                    // Only refundStatus "1" counts as success. The reply reports the requested
                    // refund_amount rather than a gateway value, and the payment label comes from
                    // refundInfo.fromType.
                    if (res.refundInfo.refundStatus == "1")
                    {
                        body.Add(new XElement("return_code", "SUCCESS"));
                        body.Add(new XElement("MESSAGE", ""));
                        body.Add(new XElement("order_id", out_trade_no));
                        body.Add(new XElement("pay_nd", res.refundInfo.orderNum));
                        body.Add(new XElement("money_type", "CNY"));
                        body.Add(new XElement("money", refund_amount));
                        body.Add(new XElement("pay_info", "太米_退款"));
                        var type = GetPayType(res.refundInfo.fromType);
                        body.Add(new XElement("payment", type));
                       

                    }
                    else
                    {
                        xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>支付失败,错误信息:" + res.refundInfo.payError + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                }
                else
                {
                    xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>下单失败,错误信息:" + res.errMsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (Exception e)
            {
                xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款方法内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(e.Message + e) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                NORVADEX.Pay.EvroLin.WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-TaiMi", xdoc.ToString());
            }
            XmlDocument result = new XmlDocument();
            result.LoadXml(xdoc.ToString());
            return result;
        }

        /// <summary>
        /// 取消
        /// </summary>
        public XmlDocument Cancel(string out_trade_no, string pay_nd)
        {
            // Makes no remote call and ignores both arguments. The result is always the bare
            // skeleton, with an empty HEAD, an empty RETURN_DATA and no return_code.
            XDocument xdoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement body = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", body));

            XmlDocument result = new XmlDocument();
            result.LoadXml(xdoc.ToString());
            return result;
        }

        private NORVADEX.Pay.EvroLin.TaiMi.Model.PayResponse Query(string requestNum, string orderNum = "", bool isFor=false)
        {
            // Attempt budget: 1 for a single query, or when polling the LMPollingTimes app
            // setting, with 45 used when it is unset or empty. A non-numeric setting throws here,
            // outside the try block.
            var polling_times = 1;
            if (isFor)
            {
                var curr_polling_times = ConfigurationManager.AppSettings["LMPollingTimes"];
                polling_times = Convert.ToInt32(string.IsNullOrEmpty(curr_polling_times) ? "45" : curr_polling_times);
            }
            var resultString = "";
            var response = new PayResponse();
            try
            {
                
                // Each round costs one count at the top and, while the payment is pending, a
                // second one before the 2-second sleep. With 45, rounds run at 45, 43, …, 1,
                // giving 23 requests and 23 sleeps. With 1, there is one request, and a pending
                // reply still sleeps 2 s before the loop ends.
                while (polling_times > 0)
                {
                    polling_times--;
                    

                    var dic = new Dictionary<string, string>();
                    dic.Add("outTradeId", requestNum);
                    dic.Add("terminalType", "1");
                    dic.Add("shopId", shopId);

                    NORVADEX.Pay.EvroLin.NoPay.Submit.Log("TaiMi", requestNum + "======查询请求报文：" + JsonConvert.SerializeObject(dic, Newtonsoft.Json.Formatting.None));
                    resultString = doPost("/open/Pay/orderQuery", dic);

                    NORVADEX.Pay.EvroLin.NoPay.Submit.Log("TaiMi", requestNum + "======查询响应报文：" + resultString);




                    response = JsonConvert.DeserializeObject<PayResponse>(resultString);
                    // A final status or a non-zero errCode sets the count to -1, which ends the
                    // loop at once. If errCode is 0 but tradeInfo is absent, the access throws and
                    // lands in the catch.
                    if (response.errCode == 0)
                    {
                        if (response.tradeInfo.payStatus == "NOTPAY" || response.tradeInfo.payStatus == "USERPAYING")
                        {
                            polling_times--;
                            System.Threading.Thread.Sleep(2000);
                        }
                        else
                        {
                            polling_times = -1;
                        }
                    }
                    else
                    {
                        polling_times = -1;
                    }



                }
                // Returns the last reply, which may still be NOTPAY or USERPAYING when the budget
                // ran out, so callers must check payStatus.
                return response;

            }
            catch (Exception e)
            {
                NORVADEX.Pay.EvroLin.WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-TaiMi", "查询异常" + e.Message + resultString);
                // Rethrows as a plain Exception whose message carries the last raw response text;
                // the original exception is not attached as inner.
                throw new Exception("查询异常" + e.Message + resultString);
            }


        }

        /// <summary>
        /// 类型枚举转换
        /// </summary>
        string GetPayType(string payType)
        {
            string type = "";
            // Unknown or null payType falls to the default label, and isacronym then decides the
            // prefix. Example: ali_pay with isacronym "0" gives the prefix plus the mapped label,
            // "2" gives only the prefix, and "XYZ" gives the text "XYZ".
            switch (payType)
            {
                case "wx_pay":
                    type = "微信";
                    break;
                case "ali_pay":
                    type = "支付宝";
                    break;
                case "union_online":
                    type = "数字货币";
                    break;
                default:
                    type = "其他";
                    break;

            }
            if (isacronym == "0" || string.IsNullOrEmpty(isacronym))
            {

                return "太米" + type;
            }
            else if (isacronym == "1")
            {
                return type;
            }
            else if (isacronym == "2")
            {
                return "太米";
            }

            else
            {
                return isacronym;
            }
        }

        

        /// <summary>
        /// Mutates the caller's dictionary. developerId, version, timestamp and nonceStr are added
        /// before signing, so the sign covers them, and Dictionary.Add throws if any of these keys
        /// is already present.
        /// </summary>
        public string doPost(String url, Dictionary<String, String> body)
        {
            Encoding encoding = Encoding.UTF8;

            WebClient wc = new WebClient();
            wc.Headers.Add("Content-Type", "application/json");

            //增加公共参数
            body.Add("developerId", developerId);
            body.Add("version", "1.0");
            body.Add("timestamp", StringUtils.getTimestamp().ToString());
            body.Add("nonceStr", StringUtils.getRandomString(16));
            NORVADEX.Pay.EvroLin.NoPay.Submit.Log("TaiMi","请求报文：" + JsonConvert.SerializeObject(body, Newtonsoft.Json.Formatting.None) +",请求地址：" + url);
            //生成sign
            var sign = Md5Utils.getMD5Code(StringUtils.getAsciiSort(body) + "&key=" + SIGNKEY).ToUpper();
            // sign is the uppercase MD5 of getAsciiSort(body) + "&key=" + SIGNKEY. It is computed
            // before this key is added, so it is not part of its own signed text.
            body.Add("sign", sign);
          

            var json = JsonUtils.toJsonString(body, false);


            byte[] responseData;
            try
            {
                 
                StringBuilder sb = new StringBuilder(apiurl);
                sb.Append(url);
                // WebClient throws WebException for HTTP error statuses and network failures,
                // which is logged and rethrown. The response bytes are decoded as UTF-8 whatever
                // the reply declares.
                responseData = wc.UploadData(sb.ToString(), "POST", encoding.GetBytes(json));

            }
            catch (WebException ex)
            {
                LoggerHelper.Log(ex.Message + ex.InnerException?.Message);
                throw ex;
            }

            return encoding.GetString(responseData);
        }


        /// <summary>
        ///  公共POST请求方法
        /// </summary>
        public string doPost2(String url, Dictionary<String, object> body)
        {
             // Same flow as doPost, but the values are objects, so nested objects such as the
             // goods detail can be sent. Signing goes through getAsciiSort2, and the raw response
             // is also written with LoggerHelper.Log.
             Encoding encoding = Encoding.UTF8;

            WebClient wc = new WebClient();
            wc.Headers.Add("Content-Type", "application/json");

            //增加公共参数
            body.Add("developerId", developerId);
            body.Add("version", "1.0");
            body.Add("timestamp", StringUtils.getTimestamp().ToString());
            body.Add("nonceStr", StringUtils.getRandomString(16));
            NORVADEX.Pay.EvroLin.NoPay.Submit.Log("TaiMi", "请求报文：" + JsonConvert.SerializeObject(body, Newtonsoft.Json.Formatting.None) + ",请求地址：" + url);




            //生成sign
            var sign = Md5Utils.getMD5Code(StringUtils.getAsciiSort2(body) + "&key=" + SIGNKEY).ToUpper();
            body.Add("sign", sign);
             
            var json = JsonUtils.toJsonString(body, false);


            byte[] responseData;
            try
            {
                

                StringBuilder sb = new StringBuilder(apiurl);
                sb.Append(url);
                responseData = wc.UploadData(sb.ToString(), "POST", encoding.GetBytes(json));

            }
            catch (WebException ex)
            {
                LoggerHelper.Log(ex.Message+ex.InnerException?.Message);
                throw ex;
            }
            var res = encoding.GetString(responseData);
            LoggerHelper.Log(res);
            return res;
        }

    }

    /// <summary>
    /// 商品详情
    /// </summary>
    public  class GoodsDetail
    {

        /// <summary>
        /// The list Pay attaches to the payment request under the detail key.
        /// </summary>
        public List<GoodsInfo> goods_detail { get; set; }


    }
    public class GoodsInfo
    {

        public string goods_id { get; set; }

        public string goods_name { get; set; }

        public int quantity { get; set; }

        /// <summary>
        /// Pay fills this with the YGoodsInfo price times 100, rounded half to even; quantity is
        /// likewise rounded to a whole number.
        /// </summary>
        public int price { get; set; }

    }
    /// <summary>
    /// Shape of each item in the goods_info JSON that Pay parses. Decimal fields let fractional
    /// quantities and prices through before Pay rounds them.
    /// </summary>
    public class YGoodsInfo
    {

        public string goods_id { get; set; }

        public string goods_name { get; set; }

        public decimal quantity { get; set; }

        public decimal price { get; set; }

    }
}
