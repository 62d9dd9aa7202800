/*
 * Wraps the Lamic SDK for barcode payment, query, refund and close, and turns each SDK JSON reply
 * into a WU_ROOT/HEAD/BODY XML document for the caller. The constructor reads an encrypted config
 * file for the refund password, the display and goods-upload flags, and the uid passed to
 * SdkCSharp.Invoke, so every operation depends on that file having decrypted. Pay creates a trade
 * and then polls Query until the status leaves StayPay or the poll count runs out, while Inquire
 * runs Query once. On success the code fills BODY/RETURN_DATA; on failure it replaces the whole
 * document with a HEAD carrying TITLE and MESSAGE. Every branch puts 200 in CODE.
 */
using System.Xml;
using System;
using System.Collections.Generic;
using System.Linq;
using NORVADEX.Pay.EvroLin.Lamic.Model;
using static NORVADEX.Pay.EvroLin.PayRecord.PayRecord;
using NORVADEX.Pay.EvroLin.WeixinPay.WeixinPayApiV3;
using Newtonsoft.Json;
using System.Security.Cryptography.X509Certificates;
using LamicSdk;
using System.Threading;
using NORVADEX.Pay.EvroLin.NoPay;
using Common;
using System.Xml.Linq;
using Utils;
using System.Configuration;

namespace NORVADEX.Pay.EvroLin.Lamic
{
    /// <summary>
    /// Settings read in the constructor are shared by all four operations. Only _isupload is public
    /// and can be changed after construction.
    /// </summary>
    public class Submit
    {
        //退款密码
        string refund_pwd { get; set; }
        //卖家标识
        string _postId { get; set; }
        //络米支付用户唯一标识
        private string uidparm { get; set; }
     
        /// <summary>
        /// Path of the config file. Query builds a fresh LamicHelper from it on every poll to get
        /// the parent uid and the network timeout.
        /// </summary>
        private string Filename { get; set; }
        /// <summary>
        /// '1' makes Pay send goods details even when the pay record does not ask for them. It
        /// becomes '0' when the element is absent and stays null when decryption returns nothing.
        /// </summary>
        public string _isupload { get; set; }
        /// <summary>
        /// Chooses how GetPayment labels the payment method; see the branches at the end of that
        /// method.
        /// </summary>
        private string isacronym { get; set; }

        public Submit(string postId, string filename)
        {
            // postId is stored before decryption, so it is set even when the file yields nothing.
            // Every other field then stays null, and refund, close and create calls go out without
            // a password or uid.
            _postId = postId;

            //解密
            XElement b = null;
            // The machine's MAC address is passed to DecryptFile together with the path. A null
            // result skips all the settings below.
            b = FileEncrypt.DecryptFile(filename, GetSystemInfo.GetMacAddress());
            if (b != null)
            {
                // refund_pwd belongs to this instance and comes from its own config file.
                refund_pwd = b.Element("refund_pwd")?.Value.Trim();
                // A missing or empty isacronym element becomes '0', the prefixed label in
                // GetPayment. Otherwise the trimmed text is kept, so any value other than 0, 1 or
                // 2 is later shown verbatim as the payment label.
                isacronym = b.Element("isacronym") == null || string.IsNullOrEmpty(b.Element("isacronym").Value) ? "0" : b.Element("isacronym").Value.Trim();
                _isupload = b.Element("isupload")!=null? b.Element("isupload").Value.Trim():"0";
                // uidparm is the uid argument for trade.create, trade.refund and trade.close.
                // Query builds its own argument from the parent uid instead.
                uidparm = new LamicHelper(postId, filename).uidparm;
                this.Filename = filename;
            }

        }
        /// <summary>
        /// Sends trade.create and, on a 200 reply, polls the trade's status; only PaySuccess
        /// produces RETURN_DATA. pr supplies the goods-upload switch and the ActGoods list and is
        /// not written back. Example: money 12.34 is sent as total_amount '12.34' and reported as
        /// money 1234.
        /// </summary>
        public XmlDocument Pay(string order_id, string subject, decimal money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref NORVADEX.Pay.EvroLin.PayRecord.PayRecord pr)
        {
            // Default success skeleton. Every error branch discards it and parses a fresh
            // document, so RETURN_DATA appears only on success.
            XDocument returndoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement return_data = new XElement("RETURN_DATA");
            returndoc.Root.Add(new XElement("BODY", return_data));
            try
            {

                // Kept sorted by key before LamicHelper.ParseDictionary turns it into the request
                // string. money and discountableMoney use decimal.ToString(), which follows the
                // current culture's decimal separator.
                SortedDictionary<string, string> bizParams = new SortedDictionary<string, string>
                {
                    { "out_trade_no", order_id },
                    { "pay_type", "7" },
                    { "total_amount", money.ToString() },
                    { "discountable_amount", discountableMoney.ToString() },
                    { "auth_code", auth_code },
                    { "out_trade_desc", "" },
                    { "invoice_title", "示例贸易公司" },
                };
                // Goods details are sent when either the pay record or the config flag asks for
                // them; otherwise goods_detail is the empty JSON array.
                if (pr.IsUpGoods || _isupload == "1")
                {
                    var actgood = pr.ActGoods;
                    List<PostGoods> goods_infos = new List<PostGoods>();
                    // goods_info must be a JSON array of PostGoods. A parse error or a null list
                    // throws into the outer catch, which answers with a system-error document.
                    var goods = JsonConvert.DeserializeObject<List<PostGoods>>(goods_info);
                    goods.ForEach(x =>
                    {
                        if (actgood != null && actgood.Contains(x.goods_id))
                        {
                            goods_infos.Add(new PostGoods()
                            {
                                goods_id = x.goods_id,
                                goods_name = x.goods_name,
                                quantity = Convert.ToInt32(x.quantity * 10000 / 10000),
                                price = x.price,
                            });
                        }
                        else
                        {
                            goods_infos.Add(new PostGoods()
                            {
                                goods_id = x.goods_id,
                                goods_name = x.goods_name,
                                quantity = Convert.ToInt32(x.quantity * 10000 / 10000),
                                price = x.price,
                            });
                        }

                    });
                    // The rebuilt list is serialized back to JSON, added to the request and logged
                    // before sending.
                    var goods_detail = JsonConvert.SerializeObject(goods_infos);
                    bizParams.Add("goods_detail", goods_detail);

                    NoPay.Submit.Log("Lamic", "单品优惠"+goods_detail);
                }
                else
                {
                    bizParams.Add("goods_detail", "[]");
                }
                // Built before logging, so the request log shows the dictionary as JSON rather
                // than the exact string sent.
                string _param = LamicHelper.ParseDictionary(bizParams);
                NoPay.Submit.Log("Lamic-request", order_id + "----" + JsonConvert.SerializeObject(bizParams));
                //创建交易
                string resultMsg = SdkCSharp.Invoke("trade.create", _param, uidparm);
                NoPay.Submit.Log("Lamic-response", order_id
                    + "----" + resultMsg);
                // The envelope's msg is itself a JSON string, deserialized a second time below
                // into the model for this operation.
                LamicResultModel result = JsonConvert.DeserializeObject<LamicResultModel>(resultMsg);
                // code is compared as the string '200'; any other value, including a missing one,
                // counts as a remote error.
                if (result.code != "200")
                {
                    errormodel errormodel = new errormodel();
                    // sub_msg may be a JSON object carrying order_msg, or plain text. When it does
                    // not parse, the raw text becomes the message.
                    try
                    {
                         errormodel = JsonConvert.DeserializeObject<errormodel>(result.sub_msg);
                    }
                    catch (Exception)
                    {
                        errormodel.order_msg= result.sub_msg;   
                    }
                    returndoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>莱米远程错误</TITLE><MESSAGE>" + errormodel.order_msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    Log.Error2("MicroPay-Lamic", returndoc.ToString()+ resultMsg);
                }
                else
                {
                    //交易下单成功后调查寻订单的状态,循环查询，2秒查一次
                    createmsg model = JsonConvert.DeserializeObject<createmsg>(result.msg);
                    // The trade_no from the create reply is what Query sends as out_trade_no. With
                    // isFor true it polls up to LMPollingTimes times (default 5), two seconds
                    // apart, so a trade still pending with the default setting adds about ten
                    // seconds.
                    querytemsg querymodel = Query(model.trade_no, true);
                    if (querymodel.trade_status == trade_status.PaySuccess)
                    {
                        return_data.Add(new XElement("return_code", "SUCCESS"));
                        return_data.Add(new XElement("MESSAGE", ""));
                        return_data.Add(new XElement("order_id", order_id));
                        return_data.Add(new XElement("pay_nd", querymodel.trade_no));
                        return_data.Add(new XElement("money_type", "CNY"));
                        // The amount in fen comes from the requested money, not from the query
                        // reply. Convert.ToInt32 rounds the decimal to the nearest integer, with
                        // ties going to even.
                        return_data.Add(new XElement("money", Convert.ToInt32(money * 100)));
                        return_data.Add(new XElement("pay_info", "莱米支付_支付"));
                        return_data.Add(new XElement("payment", GetPayment(querymodel.pay_type)));
                    }
                    else if (querymodel.trade_status != trade_status.PaySuccess)
                    {
                        returndoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                               string.Format("<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付失败</TITLE><MESSAGE>{0},支付状态：{1}</MESSAGE>", querymodel.order_msg, querymodel.trade_status)
                             + "</HEAD><BODY/></WU_ROOT>");
                        Log.Error2("MicroPay-Lamic", returndoc.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // ex.Message is escaped with SecurityElement.Escape so it can sit inside the
                // parsed XML. This catch covers SDK, JSON, polling and goods-parsing failures
                // alike.
                returndoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>Micropay API interface call failure, return_msg :" + System.Security.SecurityElement.Escape(ex.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                Log.Error("MicroPay-Lamic", returndoc.ToString());
            }

            // Serialized and reloaded so callers get a System.Xml XmlDocument rather than the LINQ
            // to XML tree.
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(returndoc.ToString());
            return xmldoc;
        }

        /// <summary>
        /// Queries once, with no polling; pr is neither read nor written. Query sets code to '200'
        /// only when the status has left StayPay. Otherwise code holds whatever result.msg
        /// supplied, and anything but '200' takes the first branch with sub_msg as the message.
        /// </summary>
        public XmlDocument Inquire(string out_trade_no, ref NORVADEX.Pay.EvroLin.PayRecord.QueryRecord pr)
        {
            XDocument returndoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement return_data = new XElement("RETURN_DATA");
            returndoc.Root.Add(new XElement("BODY", return_data));
            try
            {

                querytemsg querymodel = Query(out_trade_no);
                if (querymodel.code != "200")
                {
                    returndoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>" + querymodel.sub_msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    Log.Error2("MicroPay-Lamic", returndoc.ToString());

                }
                else if (querymodel.trade_status == trade_status.PaySuccess)
                {

                    return_data.Add(new XElement("return_code", "SUCCESS"));
                    return_data.Add(new XElement("MESSAGE", ""));
                    return_data.Add(new XElement("order_id", querymodel.out_trade_no));
                    return_data.Add(new XElement("pay_nd", querymodel.trade_no));
                    return_data.Add(new XElement("money_type", "CNY"));

                    // Here the amount comes from the reply's user_pay_amount, parsed by
                    // Convert.ToDecimal with the current culture; for example '9.50' becomes 950.
                    return_data.Add(new XElement("money", Convert.ToInt32(Convert.ToDecimal(querymodel.user_pay_amount) * 100)));
                    return_data.Add(new XElement("pay_info", "莱米支付_查询"));
                    return_data.Add(new XElement("payment", GetPayment(querymodel.pay_type)));

                }
                else
                {
                    returndoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                           string.Format("<TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付失败</TITLE><MESSAGE>{0},支付状态：{1}</MESSAGE>", querymodel.order_msg, querymodel.trade_status)
                         + "</HEAD><BODY/></WU_ROOT>");
                    Log.Error2("MicroPay-Lamic", returndoc.ToString());

                }

            }
            catch (Exception ex)
            {
                returndoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                Log.Error2("MicroPay-Lamic", returndoc.ToString());

            }
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(returndoc.ToString());

            return xmldoc;

        }

        /// <summary>
        /// Sends trade.refund for out_trade_no with the configured refund password; refund_id and
        /// pr are not used. A 200 reply is reported with the requested refund_amount, so 5.00
        /// becomes money 500.
        /// </summary>
        public XmlDocument Refund(string refund_id, string out_trade_no, decimal refund_amount, ref NORVADEX.Pay.EvroLin.PayRecord.RefundRecord pr)
        {
            XDocument returndoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement return_data = new XElement("RETURN_DATA");
            returndoc.Root.Add(new XElement("BODY", return_data));
            try
            {

                SortedDictionary<string, string> bizParams = new SortedDictionary<string, string>();
                //订单号
                bizParams.Add("out_trade_no", out_trade_no);
                //退款金额
                bizParams.Add("refund_amount", refund_amount.ToString());
                bizParams.Add("refund_pwd", refund_pwd);
          
                string _param = LamicHelper.ParseDictionary(bizParams);
                // A copy with the password masked goes to the log. _param was already built from
                // the unmasked dictionary, so masking the copy cannot alter the request.
                SortedDictionary<string, string> logParams = new SortedDictionary<string, string>(bizParams);
                logParams["refund_pwd"] = "******";
                NoPay.Submit.Log("Lamic-request", out_trade_no
                    + "----" + JsonConvert.SerializeObject(logParams));
                //退款
                string resultMsg = SdkCSharp.Invoke("trade.refund", _param, uidparm);
                NoPay.Submit.Log("Lamic-response", out_trade_no
                   + "----" + resultMsg);
                LamicResultModel result = JsonConvert.DeserializeObject<LamicResultModel>(resultMsg);
                // Refund failures report sub_msg directly, without the errormodel parse that Pay
                // attempts.
                if (result.code != "200")
                {
                    returndoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>" + result.sub_msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    Log.Error2("MicroPay-Lamic", returndoc.ToString());
                }
                else
                {
                    refundmsg model = JsonConvert.DeserializeObject<refundmsg>(result.msg);
                    return_data.Add(new XElement("return_code", "SUCCESS"));
                    return_data.Add(new XElement("MESSAGE", ""));
                    return_data.Add(new XElement("order_id", model.out_trade_no));
                    return_data.Add(new XElement("pay_nd", model.trade_no));
                    return_data.Add(new XElement("money_type", "CNY"));
                    return_data.Add(new XElement("money", Convert.ToInt32(Convert.ToDecimal(refund_amount) * 100)));
                    return_data.Add(new XElement("pay_info", "莱米支付_退款"));
                    return_data.Add(new XElement("payment", GetPayment(model.pay_type)));
                }

            }
            catch (Exception ex)
            {
                returndoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                Log.Error2("MicroPay-Lamic", returndoc.ToString());
            }

            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(returndoc.ToString());

            return xmldoc;

        }

        /// <summary>
        /// Sends trade.close with user_credit 'true' and the refund password as auth_pwd, and
        /// writes no request or response log. The success reply is read with the refundmsg shape
        /// for out_trade_no, trade_no, total_amount and pay_type.
        /// </summary>
        public XmlDocument Close(string out_trade_no)
        {
            XDocument returndoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement return_data = new XElement("RETURN_DATA");
            returndoc.Root.Add(new XElement("BODY", return_data));
            try
            {
                SortedDictionary<string, string> bizParams = new SortedDictionary<string, string>();
                bizParams.Add("out_trade_no", out_trade_no);
                bizParams.Add("user_credit", "true");
                bizParams.Add("auth_pwd", refund_pwd);
                string _param = LamicHelper.ParseDictionary(bizParams);
             
                string resultMsg = SdkCSharp.Invoke("trade.close", _param, uidparm);
              
                LamicResultModel result = JsonConvert.DeserializeObject<LamicResultModel>(resultMsg);
                if (result.code != "200")
                {
                    returndoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>" + result.sub_msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    Log.Error2("MicroPay-Lamic", returndoc.ToString());
                }
                else
                {

                    refundmsg model = JsonConvert.DeserializeObject<refundmsg>(result.msg);
                    return_data.Add(new XElement("return_code", "SUCCESS"));
                    return_data.Add(new XElement("MESSAGE", ""));
                    return_data.Add(new XElement("order_id", model.out_trade_no));
                    return_data.Add(new XElement("pay_nd", model.trade_no));
                    return_data.Add(new XElement("money_type", "CNY"));
                    // money is the total_amount from the close reply, converted to fen; for
                    // example '20.00' becomes 2000.
                    return_data.Add(new XElement("money", Convert.ToInt32(Convert.ToDecimal(model.total_amount) * 100)));
                    return_data.Add(new XElement("pay_info", "莱米支付_撤销"));
                    return_data.Add(new XElement("payment", GetPayment(model.pay_type)));

                }
            }
            catch (Exception ex)
            {
                returndoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                Log.Error2("MicroPay-Lamic", returndoc.ToString());
            }

            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(returndoc.ToString());

            return xmldoc;

        }

        /// <summary>
        /// Calls trade.query once, or with isFor up to LMPollingTimes times. It stops at the first
        /// status other than StayPay and marks that reply with code '200'. Returns the last parsed
        /// reply even when it is still StayPay.
        /// </summary>
        private querytemsg Query(string out_trade_no, bool isFor = false)
        {
            int times = 1;
            if (isFor)
            {
                // Read only when polling. A non-numeric setting throws FormatException here,
                // before the try, so it goes straight to the caller's catch.
                string pollingTims = ConfigurationManager.AppSettings["LMPollingTimes"];
                times = Convert.ToInt32(string.IsNullOrEmpty(pollingTims) ? "5" : pollingTims);
            }
            // Starts empty, so a poll count of 0 or less returns an empty model without calling
            // the SDK.
            querytemsg querymodel = new querytemsg();
            try
            {
                SortedDictionary<string, string> bizParams = new SortedDictionary<string, string>();
                bizParams.Add("out_trade_no", out_trade_no);
                string _param = LamicHelper.ParseDictionary(bizParams);
                // Post-decrement check: times 5 runs the body with 5, 4, 3, 2 and 1, which is five
                // queries.
                while (times-- > 0)
                {
                    // Uses the parent uid and network timeout from a LamicHelper built on the
                    // config file, not uidparm.
                    string resultMsg = SdkCSharp.Invoke("trade.query", _param, "{\"Uid\":\"" + new LamicHelper(Filename).parentuid + "\",\"Timeout\":\"" + new LamicHelper(Filename).network_timeout + "\"}");

                    LamicResultModel result = JsonConvert.DeserializeObject<LamicResultModel>(resultMsg);
                    querymodel = JsonConvert.DeserializeObject<querytemsg>(result.msg);
                    // Only StayPay keeps polling. Any other status ends the loop by setting times
                    // to -1, which fails the next times-- > 0 check.
                    if (querymodel.trade_status != trade_status.StayPay)
                    {
                        querymodel.code = "200";
                        Log.Info2("LamicResultModel:", resultMsg);
                        times =-1;
                    }
                    // The two-second pause also runs after the final query, so even Inquire's
                    // single query returns two seconds later.
                    Thread.Sleep(2000);
                }
            }
            catch (Exception ex)
            {
                 
                Log.Error2("MicroPay-Lamic", "查询异常");
                // Rethrown as a plain Exception carrying only the original message. Pay and
                // Inquire turn it into a system-error document.
                throw new Exception(ex.Message);
            }
            return querymodel;
        }

        /// <summary>
        /// Maps pay_type to a Chinese label, and unmapped values fall to the default label.
        /// isacronym then shapes the result: null, empty or '0' adds the fixed brand prefix; '1'
        /// gives the bare label; '2' gives only the brand; any other value is returned in place of
        /// the label. Example: wxpay with '1' returns 微信.
        /// </summary>
        private string GetPayment(pay_type pay_Type)
        {
            string pament = "";
            switch (pay_Type)
            {
                case pay_type.alipay:
                    pament = "支付宝";
                    break;
                case pay_type.wxpay:
                    pament = "微信";
                    break;
                case pay_type.yipay:
                    pament = "翼支付";
                    break;
                case pay_type.qqmoney:
                    pament = "QQ钱包";
                    break;
                case pay_type.unionpaywallet:
                    pament = "银联钱包";
                    break;
                case pay_type.Aggregate:
                    pament = "聚合支付";
                    break;
                case pay_type.cash:
                    pament = "现金支付";
                    break;
                case pay_type.payway:
                    pament = "刷卡支付";
                    break;
                case pay_type.other:
                    pament = "其他支付";
                    break;
                case pay_type.laimivouchers:
                    pament = "代金券";
                    break;
                case pay_type.laimimembership:
                    pament = "会员卡";
                    break;
                case pay_type.szhb:
                    pament = "数币";
                    break;
                default:
                    pament = "其他";
                    break;
            }
            if (isacronym == "0" || string.IsNullOrEmpty(isacronym))
            {
                return "莱米" + pament;
            }
            else if (isacronym == "1")
            {
                return pament;
            }
            else if (isacronym == "2")
            {
                return "莱米";
            }
            else
            {
                return isacronym;
            }
        }
    }
}
