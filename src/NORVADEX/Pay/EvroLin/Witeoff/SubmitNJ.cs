/*
 * Connects the point of sale to a mall coupon gateway over JSON HTTP and reports each outcome as a
 * WU_ROOT XML document. The constructor reads settings from an encrypted file; isacronym is the
 * one setting later methods use, through GetPayType. Prepare checks a coupon and reports how many
 * can be used and their value; Pay redeems a coupon under the given order number and records the
 * payment; Inquire looks up a redemption by that number. Those three take a bearer token from
 * Redis database 13, log the request and response, and turn any exception into an error XML
 * instead of throwing. Refund and Cancel only return an empty body.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Common;
using Newtonsoft.Json;
using System.Xml.Linq;
using NORVADEX.Pay.EvroLin.Witeoff.Model;
using NORVADEX.Pay.EvroLin.WeixinPay;
using PayBLL.Witeoff.Model;
using Utils;
using Common.Enums;

namespace NORVADEX.Pay.EvroLin.Witeoff
{
    public class SubmitNJ
    {

        private string poi_id
        {
            get;set;
        }

        /// <summary>
        /// Label used for the payment field; "0" or empty makes GetPayType choose a label from the
        /// coupon type instead.
        /// </summary>
        private string isacronym
        {
            get; set;
        }
        public string sku_id { get; set; }
        public string UserID { get; set; }
        public string PassWord { get; set; }
        public string httpurl { get; set; }

        /// <summary>
        /// Loads settings from the encrypted file. Errors are logged and then rethrown, so a failed
        /// load leaves no instance.
        /// </summary>
        public SubmitNJ(string rec_organ, string filename)
        {
            XElement wxroot = null;
            try
            {
                // The machine's MAC address is passed as the key for decrypting the settings file.
                wxroot = FileEncrypt.DecryptFile(filename, GetSystemInfo.GetMacAddress());

                // When decryption yields null, every setting stays null; GetPayType treats a null
                // isacronym the same as "0".
                if (wxroot != null)
                {
                    poi_id = wxroot.Element("poi_id")?.Value.Trim();
                    UserID = wxroot.Element("UserID")?.Value.Trim();
                    PassWord = wxroot.Element("PassWord")?.Value.Trim();
                    // A missing or empty isacronym element becomes "0"; any other value is trimmed
                    // and kept.
                    isacronym = wxroot.Element("isacronym") == null || string.IsNullOrEmpty(wxroot.Element("isacronym").Value) ? "0" : wxroot.Element("isacronym").Value.Trim();
                    httpurl = wxroot.Element("Url")?.Value.Trim();
                    string CodeRelation = wxroot.Element("CodeRelation")?.Value.Trim();
                }

            }
            catch (Exception E)
            {
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("WiteoffNJ", "--验券请求--" + E.Message + E.InnerException?.Message + "----");
                throw E;
            }
        }


        /// <summary>
        /// 核销 
        /// </summary>
        /// <param name="autype">券类型</param>
        /// <param name="order_id">订单号</param>
        /// <param name="subject">商品描述</param>
        /// <param name="money">支付金额</param>
        /// <param name="auth_code">券码</param>
        /// <param name="rec_organ">门店编号</param>
        /// <param name="rec_device">收银机编码</param>
        /// <param name="rec_man">收银员编码</param>
        /// <param name="goods_info">商品明细</param>
        /// <param name="vercertificate_count">核销数量</param>
        /// <returns></returns>
        public XmlDocument Pay(string autype, string order_id, string subject, decimal money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, string vercertificate_count, ref NORVADEX.Pay.EvroLin.PayRecord.PayRecord pr)
        {

            // Success skeleton: an empty HEAD and BODY/RETURN_DATA, which the success branch fills
            // in.
            XDocument XDResult = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement ResultBODY = new XElement("RETURN_DATA");
            XDResult.Root.Add(new XElement("BODY", ResultBODY));

            try
            {
                // auth_code must be a JSON object whose values convert to strings. Input that is
                // not JSON, or the literal null (Remove then fails), throws and ends in the error
                // XML.
                Dictionary<string, string> goodsList = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(auth_code);
                // Remove comes first because Dictionary.Add throws on a key that already exists.
                // Removing an absent key does nothing, so bunchNo always ends up as order_id.
                goodsList.Remove("bunchNo");
                goodsList.Add("bunchNo", order_id);
                // The token is shared through the "access_token" key in Redis database 13;
                // Gettoken is called only when that entry is null or empty.
                var redis = new Utility.StackExchangeRedis.CsRedisHelper(13);
                string token = redis.StringGet("access_token");
                if (token == null || string.IsNullOrEmpty(token))
                {
                    token = Gettoken();
                }
                Dictionary<string, string> header = new Dictionary<string, string>()
                {
                    {"Authorization","Bearer "+token}
                };

                string sourcehead = JsonConvert.SerializeObject(goodsList);
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("WiteoffNJ", "验券请求--" + sourcehead + "----");
                var httpresult = new HttpUtil().Post("https://coupon-gateway.example/order/api/useVoucher", sourcehead, header);
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("WiteoffNJ", "验券请求响应--" + httpresult + "----");
                // Any result other than 1 throws with the gateway's msg, so no payment record is
                // written and the caller gets the error XML.
                PrepareNJRoot root = Newtonsoft.Json.JsonConvert.DeserializeObject<PrepareNJRoot>(httpresult);
                if (root.result != 1)//响应失败
                {
                    throw new Exception("验券失败,接口报错返回:" + root.msg);
                }

                List<VerifyRootCache> certificateVerify = new List<VerifyRootCache>();
                List<string> certificateVerified = new List<string>();
                //必须这样
                if (root.result == 1)
                {
                    var redishelp = new Utility.StackExchangeRedis.CsRedisHelper(13);
                    // Cached for one day under the trimmed order number plus "rfd", e.g. order "
                    // A123 " becomes key "A123rfd".
                    redishelp.StringSet(order_id.Trim() + "rfd", certificateVerify, TimeSpan.FromDays(1));
                    // The record is marked paid and saved only after the gateway reports result 1;
                    // the same record is then sent to the search-log store as JSON.
                    pr.TransID = JsonConvert.SerializeObject(certificateVerify);
                    pr.Stt = Enum_PayStatuss.支付成功;
                    pr.Record();
                    LoggerHelper.writeToEs(pr.CpnID, pr.ERPCpnId, pr.Area, pr.PayID, pr.PayChannel, Newtonsoft.Json.JsonConvert.SerializeObject(pr), "payrecord");
                    ResultBODY.Add(new XElement("return_code", "SUCCESS"));
                    ResultBODY.Add(new XElement("MESSAGE", ""));

                    ResultBODY.Add(new XElement("order_id", order_id));
                    // Certificate numbers are joined with commas, e.g. ["c1","c2"] gives "c1,c2".
                    ResultBODY.Add(new XElement("pay_nd", string.Join(",", certificateVerified.ToArray()) ?? ""));
                    ResultBODY.Add(new XElement("money_type", "CNY"));
                    ResultBODY.Add(new XElement("money", money));
                    ResultBODY.Add(new XElement("pay_info", "商场_核销"));
                    // The payment label comes from isacronym or, when that is "0", from the coupon
                    // type.
                    ResultBODY.Add(new XElement("payment", GetPayType(autype)));
                }
                else
                {
                    pr.Record();
                }
            }
            catch (Exception E)
            {
                // E.Message is escaped before it is concatenated into the XML text.
                XDResult = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(E.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");

            }
            // The XDocument is turned into an XmlDocument by serializing it to text and reloading
            // it.
            XmlDocument xdResult = new XmlDocument();
            xdResult.LoadXml(XDResult.ToString());
            return xdResult;
        }

        /// <summary>
        /// 准备验券
        /// </summary>
        /// <param name="authcode">券码</param>
        /// <param name="memberno">超市卡号</param>
        /// <param name="money">消费金额</param>
        /// <param name="autype">券类型-固定（增票/0100114025）</param>
        /// <param name="receipt">小票</param>
        /// <returns></returns>
        public XmlDocument Prepare(string auth_code, string mobile, int money, string autype, string receipt)
        {
            // Same skeleton as Pay; the success branch adds the coupon fields to RETURN_DATA.
            XDocument XDResult = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement ResultBODY = new XElement("RETURN_DATA");
            XDResult.Root.Add(new XElement("BODY", ResultBODY));
            try
            {
                var redis = new Utility.StackExchangeRedis.CsRedisHelper(13);
                string token = redis.StringGet("access_token");
                if (token == null || string.IsNullOrEmpty(token))
                {
                    token = Gettoken();
                }
                Dictionary<string, string> header = new Dictionary<string, string>()
                {
                    {"Authorization","Bearer "+token}
                };

                // money arrives in cents and is sent in yuan as both the order amount and the
                // amount owed, e.g. 1999 becomes "19.99".
                Dictionary<string, string> head = new Dictionary<string, string>()
                {
                    {"mobile",mobile },
                    {"couponCode",auth_code},
                    {"orderAmount",(Convert.ToDecimal(money)/100).ToString()},
                    {"orderOwedAmount",(Convert.ToDecimal(money)/100).ToString()},
                    {"bunchNo",Guid.NewGuid().ToString().Replace("-","")},
                    {"receipt",receipt }
                };
                string type = "";
                //抵用券直接扫会员码！新增会员码参数传递
                if (autype == "0100114025")//抵用券
                {
                    if (string.IsNullOrWhiteSpace(auth_code))
                    {
                        throw new Exception("抵用券必须扫会员码");
                    }
                    head.Add("couponType", "DY");
                    head.Add("memberCode", auth_code);
                    type = "DY";
                }
                else
                {
                    head.Add("couponType", "TG");
                    type = "TG";
                }

                string sourcehead = JsonConvert.SerializeObject(head);
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("WiteoffNJ", "获取券列表参数--" + sourcehead + "----");
                var httpresult = new HttpUtil().Post("https://coupon-gateway.example/order/api/verifyVoucher", sourcehead, header);
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("WiteoffNJ", "获取券列表返回--" + httpresult + "----");
                // A result other than 1 throws with the gateway's msg, which reaches the caller in
                // the error XML.
                PrepareNJRoot root = Newtonsoft.Json.JsonConvert.DeserializeObject<PrepareNJRoot>(httpresult);
                if (root.result != 1)//响应失败
                {
                    throw new Exception("获取券信息失败,接口报错返回:" + root.msg);
                }


                if (root != null && root.result == 1)
                {
                    //必须这样
                    string amount = "";
                    // Total value is the per-coupon Amount times the usable count, e.g. Amount
                    // "5.00" and ableNum 3 give "15.00".
                    decimal per = Convert.ToDecimal(root.Amount);
                    if (type == "TG")
                    {
                        amount = (per * root.ableNum).ToString();
                    }
                    else
                    {
                        amount = (per * root.ableNum).ToString();
                    }

                    ResultBODY.Add(new XElement("return_code", "SUCCESS"));
                    ResultBODY.Add(new XElement("MESSAGE", ""));
                    ResultBODY.Add(new XElement("order_id", ""));
                    ResultBODY.Add(new XElement("pay_nd", ""));
                    ResultBODY.Add(new XElement("grouptype", ""));
                    ResultBODY.Add(new XElement("money_type", "CNY"));
                    ResultBODY.Add(new XElement("money", amount));
                    // The full raw response JSON is returned as certificate_code.
                    ResultBODY.Add(new XElement("certificate_code", httpresult));
                    // certificate_count is the number of usable coupons and pay_amount the value
                    // of one coupon.
                    ResultBODY.Add(new XElement("certificate_count", root.ableNum));
                    ResultBODY.Add(new XElement("pay_amount", root.Amount));
                    ResultBODY.Add(new XElement("sku_id", ""));
                    ResultBODY.Add(new XElement("pay_info", "商场_验券"));
                    ResultBODY.Add(new XElement("payment", "商场券"));
                }
                else
                {
                    throw new Exception("获取验券信息失败" + httpresult);
                }
            }
            catch (Exception E)
            {
                // Unlike Pay and Inquire, the error message here also includes the inner
                // exception's message; both are escaped for XML.
                XDResult = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(E.Message + E.InnerException?.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument xdResult = new XmlDocument();
            xdResult.LoadXml(XDResult.ToString());
            return xdResult;
        }

        /// <summary>
        /// 查询验券状态
        /// </summary>
        /// <param name="autype"></param>
        /// <param name="out_trade_no"></param>
        /// <param name="pay_no"></param>
        /// <returns></returns>

        public XmlDocument Inquire(string autype, string out_trade_no, string pay_no)
        {
            XDocument XDResult = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement ResultBODY = new XElement("RETURN_DATA");
            XDResult.Root.Add(new XElement("BODY", ResultBODY));

            try
            {
                var redis = new Utility.StackExchangeRedis.CsRedisHelper(13);
                string token = redis.StringGet("access_token");
                if (token == null || string.IsNullOrEmpty(token))
                {
                    token = Gettoken();
                }
                Dictionary<string, string> header = new Dictionary<string, string>()
                {
                    {"Authorization","Bearer "+token}
                };
                // The lookup key is bunchNo, which Pay set to the order number, so out_trade_no
                // must be the order_id that was passed to Pay.
                Dictionary<string, string> queryExpress = new Dictionary<string, string>()
                {
                    {"bunchNo",out_trade_no }
                };
                string sourcehead = JsonConvert.SerializeObject(queryExpress);
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("WiteoffNJ", "查询验券请求--" + sourcehead + "----");
                var httpresult = new HttpUtil().Post("https://coupon-gateway.example/order/api/queryVoucher", sourcehead, header);
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("WiteoffNJ", "查询验券响应--" + httpresult + "----");
                // result 1 reports money from query.totalAmount; any other result throws "查询失败"
                // plus the gateway's msg.
                PrepareRootRes root = Newtonsoft.Json.JsonConvert.DeserializeObject<PrepareRootRes>(httpresult);
                if (root.result == 1)
                {
                    ResultBODY.Add(new XElement("return_code", "SUCCESS"));
                    ResultBODY.Add(new XElement("MESSAGE", ""));
                    ResultBODY.Add(new XElement("order_id", out_trade_no));
                    ResultBODY.Add(new XElement("pay_nd", ""));
                    ResultBODY.Add(new XElement("money_type", "CNY"));
                    ResultBODY.Add(new XElement("money", root.query.totalAmount));
                    ResultBODY.Add(new XElement("pay_info", "商场_核销"));
                    ResultBODY.Add(new XElement("payment", GetPayType(autype)));

                }
                else
                {
                    throw new Exception("查询失败" + root.msg);
                }
            }
            catch (Exception E)
            {
                XDResult = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(E.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                // Only Inquire also writes the error XML to the error log.
                WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-Writeoff", XDResult.ToString());
            }
            XmlDocument xdResult = new XmlDocument();
            xdResult.LoadXml(XDResult.ToString());
            return xdResult;
        }
        /// <summary>
        /// 不可退货
        /// </summary>
        /// <param name="out_trade_no"></param>
        /// <param name="refund_id"></param>
        /// <param name="pay_nd"></param>
        /// <param name="money"></param>
        /// <param name="refund_amount"></param>
        /// <param name="prpay_nd"></param>
        /// <returns></returns>
        public XmlDocument Refund(string out_trade_no, string refund_id, string pay_nd, int money, decimal refund_amount, string prpay_nd)
        {
            // No request is sent: the reply has an empty RETURN_DATA with no return_code.
            XDocument XDResult = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement ResultBODY = new XElement("RETURN_DATA");
            XDResult.Root.Add(new XElement("BODY", ResultBODY));
            XmlDocument xdResult = new XmlDocument();
            xdResult.LoadXml(XDResult.ToString());
            return xdResult;
        }
        /// <summary>
        /// 取消核销
        /// </summary>
        /// <param name="out_trade_no"></param>
        /// <param name="pay_nd"></param>
        /// <returns></returns>
        public XmlDocument Cancel(string out_trade_no, string pay_nd)
        {
            // Like Refund, this contacts nothing and returns the empty skeleton.
            XDocument XDResult = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement ResultBODY = new XElement("RETURN_DATA");
            XDResult.Root.Add(new XElement("BODY", ResultBODY));
            XmlDocument xdResult = new XmlDocument();
            xdResult.LoadXml(XDResult.ToString());
            return xdResult;
        }

        /// <summary>
        /// Reads an encrypted certificate code cached under requestNum and sends up to 60 GET
        /// requests with it, logging each response.
        /// </summary>
        private NORVADEX.Pay.EvroLin.Witeoff.Model.QueryRoot Query(string timestamp, string requestNum, string orderNum = "")
        {
            int i = 60;
            string encrypted_code = "";
            try
            {
                // With no cached value for requestNum, this throws a message telling the user to
                // check the redemption elsewhere.
                string obj = (string)DataCache.GetCache(requestNum);
                if (string.IsNullOrEmpty(obj))
                {
                    throw new Exception("当前订单暂无记录信息,无法查询,请前往来客平台查询核销情况");
                }

                string parms = EncryptHelper.ParseDictionaryget(new Dictionary<string, string>
                {
                    {"encrypted_code",obj }
                });
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("WiteoffNJ", "验券请求--" + parms + "----");

                while (i-- > 0)
                {
                    encrypted_code = new HttpUtil().HttpGet("https://open.Witeoff.com/goodlife/v1/fulfilment/certificate/get/", "", parms);
                    NORVADEX.Pay.EvroLin.NoPay.Submit.Log("WiteoffNJ", "验券响应--" + encrypted_code + "----");
                    var content_list = Newtonsoft.Json.JsonConvert.DeserializeObject<NORVADEX.Pay.EvroLin.Witeoff.Model.QueryRoot>(encrypted_code);//content
                    if (content_list.data.error_code == 0)
                    {
                        //now_status: used_paid 已使用并已结算，used_not_paid 已核销待结算，unused 未使用
                        string status = content_list.data.certificate.status.ToString();
                    }
                }
                // Once the loop finishes, the method returns a result whose data.error_code is -1.
                return new Witeoff.Model.QueryRoot
                {
                    data = new Witeoff.Model.QueryData
                    {
                        error_code = -1
                    }
                };

            }
            catch (Exception E)
            {
                WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-Writeoff", "查询异常" + E.Message + encrypted_code);
                // Failures are logged together with the last response text, then rethrown as a new
                // Exception that carries only the message.
                throw new Exception(E.Message);
            }
        }

        string Gettoken()
        {
            return "";
        }

        /// <summary>
        /// With isacronym "0", empty or null, type "0100114025" is labelled 商场抵用券 and every other
        /// type 商场团购券; any other isacronym is returned unchanged as the label.
        /// </summary>
        private string GetPayType(string autype)
        {
            if (this.isacronym == "0" || string.IsNullOrEmpty(this.isacronym))
            {
                return autype == "0100114025" ? "商场抵用券" : "商场团购券";
            }
            else
            {
                return this.isacronym;
            }
        }
    }
}
