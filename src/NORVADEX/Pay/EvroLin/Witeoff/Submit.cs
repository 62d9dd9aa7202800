/*
 * Verifies and writes off coupons against a remote HTTP service configured from an encrypted
 * settings file, which the constructor loads. Prepare fetches the coupon list and returns ss_id
 * encrypted as certificate_code. Pay decrypts an auth_code and writes the ticket off under
 * order_id as bunchNo, and Inquire looks a bunchNo up again. With apitype "1" all three hand the
 * call to SubmitNJ. Otherwise they share one bearer token cached in Redis under access_token and
 * renewed by Gettoken. Each returns a WU_ROOT XmlDocument holding RETURN_DATA on success or an
 * error HEAD.
 */
using Common;
using log4net;
using LitJson;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PayModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using NORVADEX.Pay.EvroLin.PayRecord;
using NORVADEX.Pay.EvroLin.WeixinPay.WeixinPayApiV3;
using System.Xml;
using System.Xml.Linq;
using Utility.StackExchangeRedis;
using Common.Enums;
using NORVADEX.Pay.EvroLin.Witeoff.Model;
using PayBLL.Witeoff.Model;

namespace NORVADEX.Pay.EvroLin.Witeoff
{
    public class Submit
    {
        /// <summary>
        /// Read from the poi_id element of the settings file; null when the element is missing or
        /// decryption yields no root.
        /// </summary>
        private string poi_id { get; set; }
        /// <summary>
        /// Payment label override read by GetPayType. The constructor stores "0" when the element
        /// is missing or empty, which selects the built-in labels.
        /// </summary>
        private string isacronym { get; set; }

        public string sku_id { get; set; }
        public string UserID { get; set; }

        public string PassWord { get; set; }
        /// <summary>
        /// Base address that every endpoint path, including login, is appended to.
        /// </summary>
        public string httpurl { get; set; }

        /// <summary>
        /// Settings file path kept so that SubmitNJ can be built from the same file when apitype is
        /// "1".
        /// </summary>
        public string njfilename { get; set; }

        /// <summary>
        /// Selects the backend. "1" delegates every Pay, Prepare and Inquire call to SubmitNJ; any
        /// other value, including the default "0", uses this class's own HTTP calls.
        /// </summary>
        public string apitype { get; set; }

        /// <summary>
        /// Builds the configuration from the settings file. If decryption yields no root, every
        /// field except njfilename stays null, and GetPayType then falls back to the built-in
        /// labels because isacronym is null.
        /// </summary>
        public Submit(string rec_organ, string filename)
        {
            XElement root = null;
            try
            {
                // The machine's MAC address is passed along with the file path to the decryption
                // helper.
                root = Utils.FileEncrypt.DecryptFile(filename, GetSystemInfo.GetMacAddress());
                njfilename = filename;
                if (root != null)
                {
                    poi_id = root.Element("poi_id")?.Value.Trim();
                    UserID = root.Element("UserID")?.Value.Trim(); 
                    PassWord = root.Element("PassWord")?.Value.Trim();
                    // An empty <isacronym></isacronym>, or no element at all, gives "0".
                    // <isacronym> ABC </isacronym> gives "ABC", which GetPayType then returns as
                    // the payment label.
                    isacronym = root.Element("isacronym") == null || string.IsNullOrEmpty(root.Element("isacronym").Value) ? "0" : root.Element("isacronym").Value.Trim();
                    httpurl = root.Element("Url")?.Value.Trim();
                    apitype = root.Element("apitype") == null || string.IsNullOrEmpty(root.Element("apitype").Value) ? "0" : root.Element("apitype").Value.Trim();
                    var CodeRelation = root.Element("CodeRelation")?.Value.Trim();
                }
            }
            catch (Exception ex)
            {
                // Failures are logged under the Witeoff tag, including any inner exception
                // message, and then rethrown, so a bad settings file stops construction.
                NoPay.Submit.Log("Witeoff", "--验券请求--" + ex.Message + ex.InnerException?.Message + "----");
                throw ex;
            }
        }

        /// <summary>
        /// 券核销
        /// </summary>
        /// <param name="autype"></param>
        /// <param name="order_id"></param>
        /// <param name="subject"></param>
        /// <param name="money"></param>
        /// <param name="discountableMoney"></param>
        /// <param name="auth_code"></param>
        /// <param name="rec_organ"></param>
        /// <param name="rec_device"></param>
        /// <param name="rec_man"></param>
        /// <param name="pr"></param>
        /// <returns></returns>
        public XmlDocument Pay(string autype, string order_id, string subject, decimal money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, string vercertificate_count, ref PayRecord.PayRecord pr)
        {
            // The success reply is built into retMsgXml inside this skeleton; the catch block
            // replaces the whole document with an error form instead.
            XDocument shuchudoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement retMsgXml = new XElement("RETURN_DATA");
            shuchudoc.Root.Add(new XElement("BODY", retMsgXml));
            try
            {
                if (apitype == "1")
                {
                    // With apitype "1" the call and its PayRecord are handed to SubmitNJ, built
                    // from the same settings file, and its result is returned unchanged.
                    return new SubmitNJ(rec_organ, njfilename).Pay(autype, order_id, subject, money, discountableMoney, auth_code, rec_organ, rec_device, rec_man, goods_info, vercertificate_count, ref pr);
                }

                // Reverses the EncryptBase64 that Prepare applies to ss_id for certificate_code,
                // so the plain ss_id is what goes into the request.
                var password = DESEncrypt.DecryptBase64(auth_code);

                // Reuses the token Gettoken last stored. A missing or empty entry triggers a login
                // before the first request.
                var token = new CsRedisHelper(13).StringGet("access_token");
                if (token == null || string.IsNullOrEmpty(token))
                {
                    token = Gettoken();
                }

                Dictionary<string, string> token_hdir = new Dictionary<string, string>();
                token_hdir.Add("Authorization", $"Bearer {token}");

                // order_id becomes bunchNo, the same field name under which Inquire later sends
                // its out_trade_no to ticket-search.
                var queryDic = new Dictionary<string, string>
                {
                    { "ss_id",password },
                    { "bunchNo",order_id }
                };
                // The body is a flat JSON object such as {"ss_id":"...","bunchNo":"A001"}.
                var json_str = JsonConvert.SerializeObject(queryDic);

                NoPay.Submit.Log("Witeoff", "验券请求--" + json_str + "----");

                var response = new HttpUtil().Post($"{httpurl}/api/v1/writeoff/ticket",json_str,token_hdir);

                NoPay.Submit.Log("Witeoff", "验券请求响应--" + response + "----");

                // A response containing the permission-failure text is treated as an expired
                // token: one fresh login, a rebuilt header and a single resend of the same body. A
                // second failure is not retried and falls through to the result check.
                if (response.Contains("权限验证失败"))
                {
                    token = Gettoken();
                    token_hdir = new Dictionary<string, string>();
                    token_hdir.Add("Authorization", $"Bearer {token}");
                    response = new HttpUtil().Post($"{httpurl}/api/v1/writeoff/ticket", json_str, token_hdir);
                    NoPay.Submit.Log("Witeoff", "token重新验券请求响应--" + response + "----");
                }

                // Only the result field of the parsed response decides the outcome below.
                var query_data = JsonConvert.DeserializeObject<PrepareRootRes>(response);

                //验券结果
                List<VerifyRootCache> verifyRootCaches = new List<VerifyRootCache>();
                var pay_nd_list = new List<string>();
                // Only result 1 marks the PayRecord as Paysuccess, caches the verification list in
                // Redis and emits a SUCCESS reply.
                if(query_data.result == 1)
                {
                    // The key is the trimmed order_id plus "rfd", so " A001 " becomes "A001rfd";
                    // the entry expires after one day.
                    new CsRedisHelper(13).StringSet(order_id.Trim() + "rfd", verifyRootCaches, TimeSpan.FromDays(1));
                    pr.TransID = JsonConvert.SerializeObject(verifyRootCaches);
                    pr.Stt = Enum_PayStatuss.Paysuccess;
                    // The record is written before the reply is built, and the serialized record
                    // is then sent with writeToEs under the payrecord type.
                    pr.Record();
                    LoggerHelper.writeToEs(pr.CpnID, pr.ERPCpnId, pr.Area, pr.PayID, pr.PayChannel, JsonConvert.SerializeObject(pr), "payrecord");
                    retMsgXml.Add(new XElement("return_code", "SUCCESS"));
                    retMsgXml.Add(new XElement("MESSAGE", ""));
                    retMsgXml.Add(new XElement("order_id", order_id));
                    // pay_nd is the comma-joined list of pay numbers, so ["1","2"] gives "1,2" and
                    // an empty list gives an empty element.
                    retMsgXml.Add(new XElement("pay_nd", string.Join(",", pay_nd_list.ToArray()) ?? ""));
                    retMsgXml.Add(new XElement("money_type", "CNY"));
                    retMsgXml.Add(new XElement("money", money));
                    retMsgXml.Add(new XElement("pay_info", "恒远_核销"));
                    // The payment label comes from GetPayType, so it follows both the isacronym
                    // setting and the autype.
                    retMsgXml.Add(new XElement("payment", GetPayType(autype)));
                }
                else
                {
                    // Any other result still writes the record with its status as the caller set
                    // it, and the reply keeps an empty RETURN_DATA with no return_code.
                    pr.Record();
                }
            }
            catch (Exception ex)
            {
                // ex.Message is escaped before it is pasted into XML text.
                shuchudoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument xdoc = new XmlDocument();
            // The LINQ document is round-tripped through its string form into an XmlDocument, the
            // type callers receive.
            xdoc.LoadXml(shuchudoc.ToString());
            return xdoc;

        }

        /// <summary>
        /// 验券
        /// </summary>
        /// <param name="auth_code"></param>
        /// <param name="mobile"></param>
        /// <returns></returns>
        public XmlDocument Prepare(string auth_code, string mobile,int money,string autype , string receipt)
        {
            XDocument shuchudoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement retMsgXml = new XElement("RETURN_DATA");
            shuchudoc.Root.Add(new XElement("BODY", retMsgXml));
            try
            {
                if(apitype == "1")
                {
                    // Delegates with an empty rec_organ and the same settings file; the SubmitNJ
                    // result is returned as it is.
                    return new SubmitNJ("",njfilename).Prepare(auth_code,mobile,money,autype , receipt);
                }

                var token = new CsRedisHelper(13).StringGet("access_token");
                if (token == null || string.IsNullOrEmpty(token))
                {
                    token = Gettoken();
                }

                Dictionary<string,string> token_hdir = new Dictionary<string, string>();
                token_hdir.Add("Authorization",$"Bearer {token}");

                // money is divided by 100 before sending: 1234 becomes "12.34" for both
                // orderAmount and orderOwedAmount. bunchNo is a fresh GUID with its hyphens
                // removed (32 hex characters), so each coupon-list request gets its own batch
                // number.
                Dictionary<string, string> param_hdir = new Dictionary<string, string>
                {
                    {"mobile",mobile },
                    { "couponCode",auth_code},
                    { "orderAmount",(Convert.ToDecimal(money) / 100).ToString()},
                    { "orderOwedAmount",(Convert.ToDecimal(money) / 100).ToString()},
                    { "bunchNo",Guid.NewGuid().ToString().Replace("-","")},
                    {"receipt",receipt }
                };


                // Only this autype value sends couponType DY and requires a member code, which is
                // the same auth_code also sent as couponCode; every other autype sends TG.
                if (autype == "0100114025")
                {
                    if (string.IsNullOrWhiteSpace(auth_code))
                    {
                        // The thrown message lands in the catch below and becomes the error reply,
                        // so no request is sent.
                        throw new Exception("抵用券必须扫会员码");
                    }
                    param_hdir.Add("couponType", "DY");
                    param_hdir.Add("memberCode", auth_code);
                }
                else
                {
                    param_hdir.Add("couponType","TG");
                }

                var json_str = JsonConvert.SerializeObject(param_hdir);

                NoPay.Submit.Log("Witeoff", "获取券列表参数--" + json_str + "----");
                string response = new HttpUtil().Post($"{httpurl}/api/v1/writeoff/ticket-list", json_str,token_hdir);
                NoPay.Submit.Log("Witeoff", "获取券列表返回--" + response + "----");

                // Same single re-login and resend as in Pay.
                if (response.Contains("权限验证失败"))
                {
                    token = Gettoken();
                    token_hdir = new Dictionary<string, string>();
                    token_hdir.Add("Authorization", $"Bearer {token}");
                    response = new HttpUtil().Post($"{httpurl}/api/v1/writeoff/ticket-list", json_str,token_hdir);
                    NoPay.Submit.Log("Witeoff", "token重新获取券列表返回--" + response + "----");
                }

                var data =JsonConvert.DeserializeObject<PrepareRoot>(response);
                // On result 1 the reply mirrors the wtroot fields. original_amount fills both
                // money and pay_amount, and ss_id is encrypted with EncryptBase64 into
                // certificate_code, which Pay later decrypts from auth_code.
                if (data != null && data.result == 1)
                {
                    retMsgXml.Add(new XElement("return_code", "SUCCESS"));
                    retMsgXml.Add(new XElement("MESSAGE", ""));
                    retMsgXml.Add(new XElement("order_id", ""));
                    retMsgXml.Add(new XElement("pay_nd", ""));
                    retMsgXml.Add(new XElement("grouptype", data.query.groupon_type));
                    retMsgXml.Add(new XElement("money_type", "CNY"));
                    retMsgXml.Add(new XElement("money", data.query.original_amount));
                    retMsgXml.Add(new XElement("certificate_code", DESEncrypt.EncryptBase64(data.query.ss_id)));
                    retMsgXml.Add(new XElement("certificate_count", data.query.certificate_count));
                    retMsgXml.Add(new XElement("pay_amount", data.query.original_amount));
                    retMsgXml.Add(new XElement("sku_id", data.query.sku_id));
                    retMsgXml.Add(new XElement("pay_info", "恒远_验券"));
                    retMsgXml.Add(new XElement("payment", "恒远券"));
                }
                else
                {
                    // A non-1 result is turned into an exception so that the catch produces the
                    // error document with msg in its text.
                    throw new Exception("获取验券信息失败" + data.msg);
                }
            }
            catch (Exception ex)
            {
                // The inner exception message is appended here, and both are escaped before going
                // into MESSAGE. The error form has TYPE REMOTEACCESS, CODE 200 and an empty BODY.
                shuchudoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument xdoc = new XmlDocument();
            xdoc.LoadXml(shuchudoc.ToString());
            return xdoc;
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="autype"></param>
        /// <param name="out_trade_no"></param>
        /// <param name="pay_no"></param>
        /// <returns></returns>
        public XmlDocument Inquire(string autype, string out_trade_no, string pay_no)
        {
            XDocument shuchudoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement retMsgXml = new XElement("RETURN_DATA");
            shuchudoc.Root.Add(new XElement("BODY", retMsgXml));
            try
            {
                if (apitype == "1")
                {
                    // Delegated with the same settings file when apitype is "1".
                    return new SubmitNJ("", njfilename).Inquire(autype,out_trade_no,pay_no);
                }

                var token = new CsRedisHelper(13).StringGet("access_token");
                if (token == null || string.IsNullOrEmpty(token))
                {
                    token = Gettoken();
                }

                Dictionary<string, string> token_hdir = new Dictionary<string, string>();
                token_hdir.Add("Authorization", $"Bearer {token}");

                // The lookup key is out_trade_no sent as bunchNo; pay_no is only passed on to
                // SubmitNJ.
                Dictionary<string, string> param_hdir = new Dictionary<string, string>
                {
                    {"bunchNo",out_trade_no},
                };


                var json_str = JsonConvert.SerializeObject(param_hdir);

                NoPay.Submit.Log("Witeoff", "查询验券请求--" + json_str + "----");

                var response = new HttpUtil().Post($"{httpurl}/api/v1/writeoff/ticket-search", json_str, token_hdir);

                NoPay.Submit.Log("Witeoff", "查询验券响应--" + response + "----");

                var data = JsonConvert.DeserializeObject<PrepareRootRes>(response);
                // Success reports query.totalAmount as money and echoes out_trade_no as order_id,
                // while pay_nd stays empty.
                if (data.result == 1)
                {
                    retMsgXml.Add(new XElement("return_code", "SUCCESS"));
                    retMsgXml.Add(new XElement("MESSAGE", ""));
                    retMsgXml.Add(new XElement("order_id", out_trade_no));
                    retMsgXml.Add(new XElement("pay_nd", ""));
                    retMsgXml.Add(new XElement("money_type", "CNY"));
                    retMsgXml.Add(new XElement("money", data.query.totalAmount));
                    retMsgXml.Add(new XElement("pay_info", "恒远_核销"));
                    retMsgXml.Add(new XElement("payment", GetPayType(autype)));

                }
                else
                {
                    throw new Exception("查询失败" + data.msg);
                }
            }
            catch (Exception ex)
            {
                // The error document is also written to the error log under MicroPay-Writeoff
                // before being returned.
                shuchudoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                Log.Error2("MicroPay-Writeoff", shuchudoc.ToString());
            }
            XmlDocument xdoc = new XmlDocument();
            xdoc.LoadXml(shuchudoc.ToString());
            return xdoc;
        }



        /// <summary>
        /// 退款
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
            // No remote call is made: the reply is the bare skeleton with an empty RETURN_DATA and
            // no return_code, whatever the arguments.
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement msg = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", msg));
            XmlDocument xdoc = new XmlDocument();
            xdoc.LoadXml(doc.ToString());

            return xdoc;
        }

        /// <summary>
        /// 撤销
        /// </summary>
        /// <param name="out_trade_no"></param>
        /// <param name="pay_nd"></param>
        /// <returns></returns>
        public XmlDocument Cancel(string out_trade_no, string pay_nd)
        {
            // Same bare reply as Refund, with an empty RETURN_DATA regardless of the arguments.
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement msg = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", msg));

            XmlDocument xdoc = new XmlDocument();
            xdoc.LoadXml(doc.ToString());
            return xdoc;
        }

        /// <summary>
        /// Logs in and stores the token in Redis with no expiry. It returns "" on any failure, and
        /// callers then send "Bearer ". Result 101 is retried up to three times.
        /// </summary>
        private string Gettoken(int retry = 3)
        {
            // token stays "" unless a result of 1 is parsed, so every failure path returns the
            // empty string.
            string token = "";
            try
            {
                var query = new Dictionary<string, string>
                {
                    { "userName",UserID},
                    { "password",PassWord}
                };
                var json_str=JsonConvert.SerializeObject(query);
                var result=new HttpUtil().Post($"{httpurl}/api/v1/Login/login", json_str);
                // The userToken value is masked as *** before the login response is logged, and a
                // null response is logged as empty.
                NoPay.Submit.Log("Witeoff", "获取token返回--" + Regex.Replace(result ?? "", "\"userToken\"\\s*:\\s*\"[^\"]*\"", "\"userToken\":\"***\"") + "----");
                if (!string.IsNullOrWhiteSpace(result))
                {
                    JObject o = JObject.Parse(result);
                    // A missing result or query field throws inside the try and ends in the catch,
                    // which also leaves token as "".
                    if((int)o["result"] == 1)
                    {
                        token = o["query"]["userToken"].ToString();
                        var redis = new CsRedisHelper(13);
                        // The stored value is what Pay, Prepare and Inquire read back from
                        // access_token on their next call.
                        redis.StringSet("access_token", token);
                        NoPay.Submit.Log("Witeoff", "缓存更新成功----");
                    }
                    else
                    {
                        // Result 101 recurses with one fewer retry. Starting from 3, the calls run
                        // with 3, 2, 1 and 0, so four logins happen before a fourth 101 is logged.
                        // Any other result is logged at once.
                        if ((int)o["result"] == 101 && retry > 0)
                        {
                            return Gettoken(retry - 1);
                        }
                        else
                        {
                            NoPay.Submit.Log("Witeoff", "获取token异常--" + result + "----");
                        }
                    }

                }

            }
            catch(Exception ex)
            {
                NoPay.Submit.Log("Witeoff", "获取token失败--" + JsonConvert.SerializeObject(ex) + "----");
            }
            return token;
        }

        /// <summary>
        /// Maps autype to a payment label. With isacronym "0", empty or null, autype 0100114025
        /// gets the fixed 抵用券 label and every other autype the fixed 团购券 label. Any other isacronym
        /// value is returned as the label itself.
        /// </summary>
        private string GetPayType(string autype)
        {
            if (isacronym == "0" || string.IsNullOrEmpty(isacronym))
            {
                if (autype == "0100114025")
                {
                    return "汇景抵用券";
                }
                else
                {
                    return "汇景团购券";
                }
            }
            else
            {
                return isacronym;
            }
        }

    }



    /// <summary>
    /// Goods list wrapper. GoodsInfo holds quantity and price as Int32, so those values are whole
    /// numbers.
    /// </summary>
    public class GoodsDetail
    {
        public List<GoodsInfo> goods_detail { get; set; }
    }
    public class GoodsInfo
    {
        public string goods_id { get; set; }
        public string goods_name { get; set; }
        public Int32 quantity { get; set; }
        public Int32 price { get; set; }
    }

    /// <summary>
    /// Same goods fields as GoodsInfo but with decimal quantity and price, so fractional values
    /// fit.
    /// </summary>
    public class YGoodsInfo
    {
        public string goods_id { get; set; }
        public string goods_name { get; set; }
        public decimal quantity { get; set; }
        public decimal price { get; set; }
    }
}
