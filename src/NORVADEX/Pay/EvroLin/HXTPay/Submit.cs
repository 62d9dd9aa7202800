/*
 * Drives a payment gateway through signed JSON POSTs. The constructor loads merchant, token, key
 * and base URL from an encrypted config file, and each operation builds a sorted map from
 * BaseParams, signs it with SM3 over the token, posts it through HtptHeleper and maps the JSON
 * reply into the XML envelope the caller reads. Pay hands card codes to CardPay, and both confirm
 * a payment by polling Query; a WebException in either falls back to Inquire, which asks once.
 * Refund looks for card details cached by CardPay, then in stored records, to choose between the
 * card and non-card reverse endpoints.
 */
using Common;
using CmbPayBtoC;
using Newtonsoft.Json;
using PayBLL;
using PayModel.CommonPayModel;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Linq;
using Utils;
using QuateRo.Domain.Model.Entities;
using NORVADEX.Pay.EvroLin.HXTPay.Model;
using NORVADEX.Pay.EvroLin.NoPay;
using NORVADEX.Pay.EvroLin.PayRecord;
using NORVADEX.Pay.EvroLin.WeixinPay.WeixinPayApiV3;

namespace NORVADEX.Pay.EvroLin.HXTPay
{
    public class Submit
    {
        /// <summary>
        /// Starts from the config file's top-level value and is replaced by the matching per-store
        /// entry when there is one.
        /// </summary>
        string merchant { get; set; }
        /// <summary>
        /// Appended to the sorted parameter string before SM3 hashing; it is never added to the
        /// parameter map itself.
        /// </summary>
        string token { get; set; }
        /// <summary>
        /// Hex SM4 key used to encrypt card passwords before they are sent, logged or cached.
        /// </summary>
        public string mk { get; set; }

        /// <summary>
        /// Base address; each operation appends an endpoint path such as /pay/qrcode or /pay/query.
        /// </summary>
        public string url { get; set; }

        private string isacronym { get; set; }

        /// <summary>
        /// rec_orgn selects a per-store merchant entry; any failure while loading surfaces as one
        /// exception thrown from this constructor.
        /// </summary>
        public Submit(string rec_orgn, string filename)
        {
            XElement postrequest = null;
            try
            {
                // The file is decrypted with the MAC address returned by GetSystemInfo passed as
                // the second argument.
                postrequest = FileEncrypt.DecryptFile(filename, GetSystemInfo.GetMacAddress());
                // When decryption returns null, no field is set and no exception is raised here.
                if (postrequest != null)
                {
                    merchant = postrequest.Element("merchant")?.Value.Trim();
                    token = postrequest.Element("token")?.Value.Trim();
                    mk = postrequest.Element("mk")?.Value.Trim();
                    url = postrequest.Element("url")?.Value.Trim();
                    // A missing or empty isacronym element becomes "0"; otherwise the trimmed
                    // value is kept, e.g. " 1 " becomes "1".
                    isacronym = postrequest.Element("isacronym") == null || string.IsNullOrEmpty(postrequest.Element("isacronym").Value) ? "0" : postrequest.Element("isacronym").Value.Trim();
                    // merchantlst is required: if the element is missing, reading Value throws and
                    // the catch below rewraps that as the load error.
                    var merchantlst = JsonConvert.DeserializeObject<List<CodeRelation>>(postrequest.Element("merchantlst").Value.Trim());
                    // The first entry whose Code equals rec_orgn wins when several share a code.
                    var mlst = merchantlst == null ? null : merchantlst.FirstOrDefault(x => x.Code == rec_orgn);
                    // A match overrides merchant, token and mk but not url; a non-empty list
                    // without a match throws, while a null or empty list keeps the top-level
                    // values.
                    if (mlst != null)
                    {
                        merchant = mlst.merchant;
                        token = mlst.token;
                        mk = mlst.mk;
                    }
                    else if (merchantlst != null && merchantlst.Count() > 0 && mlst == null)
                    {
                        throw new Exception(rec_orgn + ",当前门店未匹配相关配置,请联系管理员");
                    }

                }
            }
            catch (Exception exception)
            {
                // The outer and inner messages are joined, so the store-mismatch message from
                // above also arrives here prefixed by the load-error text.
                throw new Exception("加载配置出错,请检查" + exception.Message + exception.InnerException?.Message);
            }
        }


        /// <summary>
        /// 微信、支付宝、云闪付支付
        /// </summary>
        /// <param name="auth_type"></param>
        /// <param name="order_id"></param>
        /// <param name="subject"></param>
        /// <param name="money"></param>
        /// <param name="auth_code"></param>
        /// <param name="rec_organ"></param>
        /// <param name="rec_device"></param>
        /// <param name="rec_man"></param>
        /// <param name="goods_info"></param>
        /// <returns></returns>
        public XmlDocument Pay(string auth_type, string order_id, string subject, int money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            // Starts as a success envelope whose BODY/RETURN_DATA is filled only when the trade is
            // confirmed; error paths replace XDoc with a HEAD-only document whose BODY is empty.
            var XDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            var XDPrintMsg = new XElement("RETURN_DATA");
            XDoc.Root.Add(new XElement("BODY", XDPrintMsg));
            string req = "";
            try
            {
                //卡密支付
                if (auth_code.Contains("|") || auth_code.Contains(":"))
                {
                    // Any '|' or ':' in auth_code marks a card code, e.g. "T|6222001:123456" or
                    // "6222001:123456", and the whole request is handed to CardPay; other codes
                    // are treated as QR codes and posted to /pay/qrcode.
                    return CardPay(auth_type, order_id, subject, money, discountableMoney, auth_code, rec_organ, rec_device, rec_man, goods_info, ref pr);
                }
                // BaseParams supplies nonce and timestamp; because the map is sorted, the signed
                // string lists keys in sorted order, e.g.
                // amount=...&merchant=...&nonce=...&qrcode=...
                var sParaTemp = BaseParams();
                sParaTemp.Add("merchant", merchant);
                sParaTemp.Add("qrcode", auth_code);
                sParaTemp.Add("amount", money);
                sParaTemp.Add("serial", order_id);
                sParaTemp.Add("store", rec_organ);
                sParaTemp.Add("remark", rec_organ);
                // sign must be added last: SM3Sign covers every entry present at that moment, then
                // sign is serialized alongside them; entries whose value is null or empty are left
                // out of the signed string but still appear in the JSON.
                sParaTemp.Add("sign", SignHelper.SM3Sign(sParaTemp, token));
                var sHtml = JsonConvert.SerializeObject(sParaTemp);
                NoPay.Submit.Log("HXTPay", order_id + "======支付请求参数：" + sHtml);
                // A WebException from this POST, such as a timeout, is caught below and turned
                // into a single status query through Inquire, so a payment that did go through can
                // still be reported.
                var postResult = HtptHeleper.HttpPost(url + "/pay/qrcode", sHtml);
                NoPay.Submit.Log("HXTPay", order_id + "======支付请求响应：" + postResult);
                var jResult = JsonConvert.DeserializeObject<ResponseRoot>(postResult);
                // code 0 only means the gateway accepted the order; the trade itself is confirmed
                // by polling Query, which by default tries up to 45 times, two seconds apart.
                if (jResult != null && jResult.code == 0)
                {
                    // The card number and password are empty here, so when Refund restores
                    // CardInfo from a record's Mk it finds no card number and takes the non-card
                    // reverse path.
                    DataCache.SetCache(order_id, new CardInfo { cardNo = "", password = "" });
                    pr.MK = JsonConvert.SerializeObject(new CardInfo { cardNo = "", password = "" });
                    // If this query reports a non-zero code, neither branch below runs and the
                    // caller gets the success envelope with an empty RETURN_DATA.
                    var resultbak = Query(order_id, 0);
                    if (resultbak.code == 0)
                    {
                        if (resultbak.data.tradeStatus == "TRADE_SUCCESS")
                        {
                            XDPrintMsg.Add(new XElement("return_code", "SUCCESS"));
                            XDPrintMsg.Add(new XElement("MESSAGE", ""));
                            XDPrintMsg.Add(new XElement("order_id", order_id));
                            // pay_nd is the gateway's platformSerial, and money is the amount the
                            // query reports rather than the money argument.
                            XDPrintMsg.Add(new XElement("pay_nd", resultbak.data.platformSerial));
                            XDPrintMsg.Add(new XElement("money_type", "CNY"));
                            XDPrintMsg.Add(new XElement("money", resultbak.data.amount));
                            XDPrintMsg.Add(new XElement("pay_info", "和信通_查询"));
                            XDPrintMsg.Add(new XElement("payment", "和信通"));
                        }
                        else
                        {
                            // A trade that is still not TRADE_SUCCESS after all polling attempts
                            // lands here, with the query's msg in MESSAGE.
                            XDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>查询失败," + resultbak.msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        }
                    }
                }
                else
                {
                    XDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>下单失败," + jResult.msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (WebException) { return Inquire(order_id, "", auth_type, rec_organ); }
            catch (Exception ex)
            {
                // Escape keeps the message text from breaking XDocument.Parse; req is still empty
                // in this method, so it adds nothing.
                XDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + req) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                Log.Error2("MicroPay-HXTPay", XDoc.ToString());
            }
            // Normal and error paths both end here; only the card hand-off and the WebException
            // fallback return their own documents.
            XmlDocument rdoc = new XmlDocument();
            rdoc.LoadXml(XDoc.ToString());
            return rdoc;
        }

        /// <summary>
        /// 卡支付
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
        /// <returns></returns>
        public XmlDocument CardPay(string auth_type, string order_id, string subject, int money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            // Same envelope scheme as Pay, but the request goes to /pay/card with an SM4-encrypted
            // card password.
            var XDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            var XDPrintMsg = new XElement("RETURN_DATA");
            XDoc.Root.Add(new XElement("BODY", XDPrintMsg));
            string req = "";
            try
            {
                string cardNo = "", oldPwd = "";
                // Accepted forms are "prefix|card:pwd", "prefix|card" and "card:pwd"; e.g.
                // "T|6222001:123456" gives cardNo "6222001" and oldPwd "123456". Only the segment
                // after the first '|' is used, and only its first two ':' parts.
                if (auth_code.Contains("|"))
                {
                    auth_code = auth_code.Split('|')[1];
                    if (auth_code.Contains(":"))
                    {
                        var qrcode = auth_code.Split(':');
                        cardNo = qrcode[0];
                        oldPwd = qrcode[1];
                    }
                    else
                    {
                        cardNo = auth_code;
                    }
                }
                else if (auth_code.Contains(":"))
                {
                    var qrcode = auth_code.Split(':');
                    cardNo = qrcode[0];
                    oldPwd = qrcode[1];
                }
                // A code without a password, such as "T|6222001", stops here before any request is
                // sent.
                if (string.IsNullOrEmpty(oldPwd))
                {
                    throw new Exception("当前为刷卡支付交易，但收银机为传递刷卡密码,请输入卡密码或更新收银程序");
                }

                var sParaTemp = BaseParams();
                sParaTemp.Add("merchant", merchant);
                sParaTemp.Add("serial", order_id);
                sParaTemp.Add("cardNo", cardNo);
                // The password is encrypted with mk treated as a hex key, which yields uppercase
                // hex; the plaintext is never added to the parameter map.
                string password = Sm4Sign.EncryptECB(new Sm4Sign(mk, Sm4CryptoEnum.ENCRYPT, true, oldPwd));
                // Cached under order_id + "hxt" and copied into pr.MK, so Refund can resend the
                // same encrypted password without asking the customer again.
                DataCache.SetCache(order_id + "hxt", new CardInfo { cardNo = cardNo, password = password });
                pr.MK = JsonConvert.SerializeObject(new CardInfo { cardNo = cardNo, password = password });
                sParaTemp.Add("password", password);
                sParaTemp.Add("amount", money);
                sParaTemp.Add("store", rec_organ);
                sParaTemp.Add("remark", rec_organ);
                sParaTemp.Add("sign", SignHelper.SM3Sign(sParaTemp, token));
                var sHtml = JsonConvert.SerializeObject(sParaTemp);
                // The encrypted password is masked before logging; the JSON actually posted still
                // carries it.
                NoPay.Submit.Log("HXTPay", order_id + "======刷卡支付请求：" + HidePassword(sHtml, password));
                var postResult = HtptHeleper.HttpPost(url + "/pay/card", sHtml);
                NoPay.Submit.Log("HXTPay", order_id + "======刷卡支付请求响应：" + postResult);
                var jResult = JsonConvert.DeserializeObject<ResponseRoot>(postResult);
                if (jResult != null && jResult.code == 0)
                {
                    var resultbak = Query(order_id, 0);
                    if (resultbak.code == 0)
                    {
                        decimal BalanceDec;
                        try
                        {
                            // balance is taken from the payment response, not from the query; a
                            // value that cannot be converted falls back to 0.
                            BalanceDec = Convert.ToDecimal(jResult.data.balance);
                        }
                        catch (Exception)
                        {
                            BalanceDec = 0;
                        }
                        if (resultbak.data.tradeStatus == "TRADE_SUCCESS")
                        {
                            XDPrintMsg.Add(new XElement("return_code", "SUCCESS"));
                            XDPrintMsg.Add(new XElement("MESSAGE", ""));
                            XDPrintMsg.Add(new XElement("order_id", order_id));
                            XDPrintMsg.Add(new XElement("pay_nd", resultbak.data.platformSerial));
                            XDPrintMsg.Add(new XElement("money_type", "CNY"));
                            XDPrintMsg.Add(new XElement("money", resultbak.data.amount));
                            XDPrintMsg.Add(new XElement("pay_info", "和信通_查询"));
                            XDPrintMsg.Add(new XElement("payment", "和信通"));
                            // Divided by 100 for display, e.g. a balance of 12345 becomes 123.45.
                            XDPrintMsg.Add(new XElement("balance", BalanceDec / 100));
                        }
                        else
                        {
                            XDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>查询失败," + resultbak.msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        }
                    }
                }
                else
                {
                    XDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>下单失败," + jResult.msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (WebException) { return Inquire(order_id, "", auth_type, rec_organ); }
            catch (Exception ex)
            {
                XDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + req) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                Log.Error2("MicroPay-HXTPay", XDoc.ToString());
            }
            XmlDocument rdoc = new XmlDocument();
            rdoc.LoadXml(XDoc.ToString());
            return rdoc;
        }

        /// <summary>
        ///  支付验单  
        /// </summary>
        /// <param name="order_id"></param>
        /// <param name="pay_nd"></param>
        /// <param name="auth_type"></param>
        /// <param name="rec_organ"></param>
        /// <returns></returns>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ)
        {
            var XDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            var XDPrintMsg = new XElement("RETURN_DATA");
            XDoc.Root.Add(new XElement("BODY", XDPrintMsg));
            string req = "";
            try
            {
                // QueryIN asks once, and the order counts as paid only when the status is
                // TRADE_SUCCESS.
                var resultbak = QueryIN(order_id, 0);
                if (resultbak.code == 0)
                {
                    if (resultbak.data.tradeStatus == "TRADE_SUCCESS")
                    {
                        XDPrintMsg.Add(new XElement("return_code", "SUCCESS"));
                        XDPrintMsg.Add(new XElement("MESSAGE", ""));
                        XDPrintMsg.Add(new XElement("order_id", order_id));
                        XDPrintMsg.Add(new XElement("pay_nd", resultbak.data.platformSerial));
                        XDPrintMsg.Add(new XElement("money_type", "CNY"));
                        XDPrintMsg.Add(new XElement("money", resultbak.data.amount));
                        XDPrintMsg.Add(new XElement("pay_info", "和信通_查询"));
                        XDPrintMsg.Add(new XElement("payment", "和信通"));
                    }
                    else
                    {
                        XDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>查询失败," + resultbak.msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                }
                else
                {
                    // A non-zero query code and a non-final status both produce the same
                    // remote-error document, differing only in msg.
                    XDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>查询失败," + resultbak.msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (Exception ex)
            {
                // Exceptions from QueryIN, including network failures, end here rather than being
                // retried.
                XDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + req) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                Log.Error2("MicroPay-HXTPay", XDoc.ToString());
            }
            XmlDocument rdoc = new XmlDocument();
            rdoc.LoadXml(XDoc.ToString());
            return rdoc;
        }
        #region 卡余额查询

        /// <summary>
        /// 和信通刷卡余额查询
        /// </summary>
        /// <param name="order_id"></param>
        /// <param name="rec_organ"></param>
        /// <returns></returns>
        public XmlDocument BalanceQuery(string order_id, string rec_organ, string CardId, string OldPwd)
        {
            var XDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            var XDPrintMsg = new XElement("RETURN_DATA");
            XDoc.Root.Add(new XElement("BODY", XDPrintMsg));
            string req = "";
            try
            {
                // Same card and password fields as CardPay, but the password is not checked for
                // empty and nothing is cached.
                var sParaTemp = BaseParams();
                sParaTemp.Add("merchant", merchant);
                sParaTemp.Add("cardNo", CardId);
                string password = Sm4Sign.EncryptECB(new Sm4Sign(mk, Sm4CryptoEnum.ENCRYPT, true, OldPwd));
                sParaTemp.Add("password", password);
                sParaTemp.Add("sign", SignHelper.SM3Sign(sParaTemp, token));
                var sHtml = JsonConvert.SerializeObject(sParaTemp);
                NoPay.Submit.Log("HXTPay", order_id + "======余额查询请求：" + HidePassword(sHtml, password));
                var postResult = HtptHeleper.HttpPost(url + "/pay/cardBalance", sHtml);
                NoPay.Submit.Log("HXTPay", order_id + "======余额查询响应：" + postResult);
                var jResult = JsonConvert.DeserializeObject<ResponseRoot>(postResult);
                if (jResult != null && jResult.code == 0)
                {
                    XDPrintMsg.Add(new XElement("return_code", "SUCCESS"));
                    XDPrintMsg.Add(new XElement("MESSAGE", ""));
                    XDPrintMsg.Add(new XElement("order_id", order_id));
                    // pay_nd is filled with order_id; no platformSerial is read from this reply.
                    XDPrintMsg.Add(new XElement("pay_nd", order_id));
                    XDPrintMsg.Add(new XElement("money_type", "CNY"));
                    // balance is copied exactly as the gateway returns it, without the division by
                    // 100 that CardPay applies.
                    XDPrintMsg.Add(new XElement("balance", jResult.data.balance));
                    XDPrintMsg.Add(new XElement("card", jResult.data.cardNo));
                    XDPrintMsg.Add(new XElement("pay_info", "和信通"));
                    XDPrintMsg.Add(new XElement("payment", "和信通"));
                }
                else
                {
                    // The message is written both as return_msg and MESSAGE inside HEAD.
                    XDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><return_msg>余额查查询失败," + jResult.msg + "</return_msg><MESSAGE>余额查查询失败," + jResult.msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (Exception ex)
            {
                XDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>余额查查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + req) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                Log.Error2("MicroPay-HXTPay", XDoc.ToString());
            }
            XmlDocument rdoc = new XmlDocument();
            rdoc.LoadXml(XDoc.ToString());
            return rdoc;
        }

        /// <summary>
        /// Same request as BalanceQuery but returns only the balance text; "0.00" comes back both
        /// for a rejected request and for any exception, which is logged.
        /// </summary>
        public string GetBalance(string order_id, string CardId, string OldPwd)
        {
            try
            {
                var sParaTemp = BaseParams();
                sParaTemp.Add("merchant", merchant);
                sParaTemp.Add("cardNo", CardId);
                string password = Sm4Sign.EncryptECB(new Sm4Sign(mk, Sm4CryptoEnum.ENCRYPT, true, OldPwd));
                sParaTemp.Add("password", password);
                sParaTemp.Add("sign", SignHelper.SM3Sign(sParaTemp, token));
                var sHtml = JsonConvert.SerializeObject(sParaTemp);
                NoPay.Submit.Log("HXTPay", order_id + "======GetBalance余额查询请求：" + HidePassword(sHtml, password));
                var postResult = HtptHeleper.HttpPost(url + "/pay/cardBalance", sHtml);
                NoPay.Submit.Log("HXTPay", order_id + "======GetBalance余额查询响应：" + postResult);
                var jResult = JsonConvert.DeserializeObject<ResponseRoot>(postResult);
                if (jResult != null && jResult.code == 0)
                {
                    return jResult.data.balance.ToString();
                }
                return "0.00";
            }
            catch (Exception ex)
            {
                Log.Error2("MicroPay-HXTPay", ex.Message + ex.InnerException?.Message);
                return "0.00";
            }
        }
        #endregion

        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string CpnId, string Area, string payRcdjson)
        {

            // refund_id is sent as the new serial and order_id as originalSerial; amount is
            // refund_fee. The endpoint is /pay/cardReverse when a card number is found and
            // /pay/reverse otherwise.
            var XDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            var XDPrintMsg = new XElement("RETURN_DATA");
            XDoc.Root.Add(new XElement("BODY", XDPrintMsg));
            string req = "";
            try
            {
                #region 隔日退款
                // When RefundCache.GetRefundRedis returns true, no reverse request is sent and the
                // result comes only from polling Query with typ 1.
                if (RefundCache.GetRefundRedis(refund_id, order_id, pay_nd))
                {
                    XmlDocument ref_idoc_hall = new XmlDocument();
                    // typ 1 keeps polling until the status is TRADE_REVOKED or TRADE_PART_REFUND,
                    // or the attempts run out.
                    var resultbak_hall = Query(order_id, 1);
                    if (resultbak_hall.code == 0)
                    {
                        if (resultbak_hall.data.tradeStatus == "TRADE_REVOKED" || resultbak_hall.data.tradeStatus == "TRADE_PART_REFUND")
                        {
                            XDPrintMsg.Add(new XElement("return_code", "SUCCESS"));
                            XDPrintMsg.Add(new XElement("MESSAGE", ""));
                            XDPrintMsg.Add(new XElement("order_id", order_id));
                            XDPrintMsg.Add(new XElement("pay_nd", resultbak_hall.data.platformSerial));
                            XDPrintMsg.Add(new XElement("money_type", "CNY"));
                            XDPrintMsg.Add(new XElement("money", resultbak_hall.data.amount));
                            XDPrintMsg.Add(new XElement("pay_info", "和信通_退款"));
                            XDPrintMsg.Add(new XElement("payment", "和信通"));
                        }
                        else
                        {
                            XDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>查询失败," + resultbak_hall.msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        }
                    }
                    ref_idoc_hall.LoadXml(XDoc.ToString());
                    return ref_idoc_hall;
                }
                #endregion
                CardInfo CardInfo = new CardInfo();
                // Lookup order: first the order_id + "hxt" entry CardPay cached, then the AuthCode
                // stored for the order through GetPayChannel, then the Mk inside payRcdjson.
                object TmpOldCard = DataCache.GetCache(order_id + "hxt");
                if (TmpOldCard == null)
                {
                    //从数据库表里获取
                    CpnHafYearOrder CpnHafYearOrder = new AcctHelper().GetPayChannel(CpnId, Area, order_id);
                    if (CpnHafYearOrder == null)
                    {
                        if (!string.IsNullOrEmpty(payRcdjson))
                        {
                            // A malformed payRcdjson or Mk is ignored, leaving CardInfo empty so
                            // the non-card reverse is attempted.
                            try
                            {
                                PayRcdjson prj = JsonConvert.DeserializeObject<PayRecord.PayRcdjson>(payRcdjson);
                                CardInfo = JsonConvert.DeserializeObject<CardInfo>(prj.Mk);
                            }
                            catch(Exception)
                            {
                            }                          
                        }
                        else
                        {
                            // The refund fails here only when there is neither a stored channel
                            // record nor a payRcdjson.
                            throw new CustomException("查不到当前订单信息,");
                        }  
                    }
                    else
                    {
                        string AuthCode = CpnHafYearOrder.AuthCode;
                        // Everything from the first '-' on is dropped, e.g. "T|6222001:123456-7"
                        // becomes "T|6222001:123456", before the same parsing CardPay uses.
                        if (AuthCode.Contains("-"))
                        {
                            AuthCode = AuthCode.Substring(0, AuthCode.IndexOf("-"));
                        }
                        // A stored AuthCode with neither '|' nor ':' is a QR payment and leaves
                        // CardInfo empty.
                        if (AuthCode.Contains("|") || AuthCode.Contains(":"))
                        {
                            string cardNo = "", oldPwd = "";
                            if (AuthCode.Contains("|"))
                            {
                                AuthCode = AuthCode.Split('|')[1];
                                if (AuthCode.Contains(":"))
                                {
                                    var qrcode = AuthCode.Split(':');
                                    cardNo = qrcode[0];
                                    oldPwd = qrcode[1];
                                }
                                else
                                {
                                    cardNo = AuthCode;
                                }
                            }
                            else if (AuthCode.Contains(":"))
                            {
                                var qrcode = AuthCode.Split(':');
                                cardNo = qrcode[0];
                                oldPwd = qrcode[1];
                            }
                            CardInfo.cardNo = cardNo;
                            // The password is re-encrypted with the current mk; an empty oldPwd
                            // still encrypts, giving one block of padding only.
                            string password = Sm4Sign.EncryptECB(new Sm4Sign(mk, Sm4CryptoEnum.ENCRYPT, true, oldPwd));
                            CardInfo.password = password;
                        }
                      
                    }
                }
                else
                {
                    try
                    {
                        // The cached object is round-tripped through JSON so CardInfo is rebuilt
                        // whatever concrete type the cache hands back.
                        CardInfo = JsonConvert.DeserializeObject<CardInfo>(JsonConvert.SerializeObject(TmpOldCard));
                    }
                    catch (Exception)
                    {
                        throw new Exception("当日数据获取异常，请使用现金退款");
                    }
                }
                // A card number selects the card reverse, which needs the encrypted password; an
                // empty one falls through to the QR reverse below.
                if (!string.IsNullOrEmpty(CardInfo.cardNo))
                {
                    var sParaTemp = BaseParams();
                    sParaTemp.Add("merchant", merchant);
                    sParaTemp.Add("serial", refund_id);
                    sParaTemp.Add("store", rec_organ);
                    sParaTemp.Add("amount", refund_fee);
                    sParaTemp.Add("cardNo", CardInfo.cardNo);
                    sParaTemp.Add("password", CardInfo.password);
                    sParaTemp.Add("originalSerial", order_id);
                    sParaTemp.Add("sign", SignHelper.SM3Sign(sParaTemp, token));
                    var sHtml = JsonConvert.SerializeObject(sParaTemp);
                    NoPay.Submit.Log("HXTPay", order_id + "======退款请求：" + HidePassword(sHtml, CardInfo.password));
                    // A network failure here is not retried or queried; it ends in the refund
                    // internal-error document.
                    var postResult = HtptHeleper.HttpPost(url + "/pay/cardReverse", sHtml);
                    NoPay.Submit.Log("HXTPay", order_id + "======退款响应：" + postResult);
                    var jResult = JsonConvert.DeserializeObject<ResponseRoot>(postResult);
                    if (jResult != null && jResult.code == 0)
                    {

                        // Confirmation polls Query with typ 1, accepting a full revoke or a
                        // partial refund as success.
                        var resultbak = Query(order_id, 1);
                        if (resultbak.code == 0)
                        {
                            if (resultbak.data.tradeStatus == "TRADE_REVOKED" || resultbak.data.tradeStatus == "TRADE_PART_REFUND")
                            {
                                XDPrintMsg.Add(new XElement("return_code", "SUCCESS"));
                                XDPrintMsg.Add(new XElement("MESSAGE", ""));
                                XDPrintMsg.Add(new XElement("order_id", order_id));
                                XDPrintMsg.Add(new XElement("pay_nd", resultbak.data.platformSerial));
                                XDPrintMsg.Add(new XElement("money_type", "CNY"));
                                XDPrintMsg.Add(new XElement("money", resultbak.data.amount));
                                XDPrintMsg.Add(new XElement("pay_info", "和信通_退款"));
                                XDPrintMsg.Add(new XElement("payment", "和信通"));
                            }
                            else
                            {
                                XDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>查询失败," + resultbak.msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                            }
                        }

                    }
                    else
                    {
                        XDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>退款失败," + jResult.msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                }
                else
                {
                    var sParaTemp = BaseParams();
                    sParaTemp.Add("merchant", merchant);
                    sParaTemp.Add("store", rec_organ);
                    sParaTemp.Add("serial", refund_id);
                    sParaTemp.Add("originalSerial", order_id);
                    sParaTemp.Add("amount", refund_fee);
                    // The fixed remark is part of the signed parameters, like every other
                    // non-empty entry.
                    sParaTemp.Add("remark", "退款");
                    sParaTemp.Add("sign", SignHelper.SM3Sign(sParaTemp, token));
                    var sHtml = JsonConvert.SerializeObject(sParaTemp);
                    NoPay.Submit.Log("HXTPay", order_id + "======退款请求：" + sHtml);
                    var postResult = HtptHeleper.HttpPost(url + "/pay/reverse", sHtml);
                    NoPay.Submit.Log("HXTPay", order_id + "======退款响应：" + postResult);
                    var jResult = JsonConvert.DeserializeObject<ResponseRoot>(postResult);
                    if (jResult != null && jResult.code == 0)
                    {
                        var resultbak = Query(order_id, 1);
                        if (resultbak.code == 0)
                        {
                            if (resultbak.data.tradeStatus == "TRADE_REVOKED" || resultbak.data.tradeStatus == "TRADE_PART_REFUND")
                            {
                                XDPrintMsg.Add(new XElement("return_code", "SUCCESS"));
                                XDPrintMsg.Add(new XElement("MESSAGE", ""));
                                XDPrintMsg.Add(new XElement("order_id", order_id));
                                XDPrintMsg.Add(new XElement("pay_nd", resultbak.data.platformSerial));
                                XDPrintMsg.Add(new XElement("money_type", "CNY"));
                                XDPrintMsg.Add(new XElement("money", resultbak.data.amount));
                                XDPrintMsg.Add(new XElement("pay_info", "和信通_退款"));
                                XDPrintMsg.Add(new XElement("payment", "和信通"));
                            }
                            else
                            {
                                XDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>查询失败," + resultbak.msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                            }
                        }
                    }
                    else
                    {
                        XDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>退款失败," + jResult.msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                }

            }
            catch (Exception ex)
            {
                // Every failure, including the missing-order CustomException, is reported in this
                // one envelope.
                XDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + req) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                Log.Error2("MicroPay-HXTPay", XDoc.ToString());
            }
            XmlDocument rdoc = new XmlDocument();
            rdoc.LoadXml(XDoc.ToString());
            return rdoc;
        }

        public XmlDocument Cancel(string auth_type, string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_Id, int money)
        {
            var XDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            var XDPrintMsg = new XElement("RETURN_DATA");
            XDoc.Root.Add(new XElement("BODY", XDPrintMsg));

            XmlDocument rdoc = new XmlDocument();
            rdoc.LoadXml(XDoc.ToString());
            return rdoc;
        }

        public ResponseRoot Query(string orderid, int typ = 0)
        {
            // Polls /pay/query with the order id as platformSerial; typ 0 stops on TRADE_SUCCESS,
            // typ 1 on TRADE_REVOKED or TRADE_PART_REFUND. With the default 45 attempts and a
            // 2-second sleep after each non-final one, an order that never settles blocks the
            // caller for about 90 seconds.
            string LMPollingTimes = ConfigurationManager.AppSettings["LMPollingTimes"];
            // A non-numeric LMPollingTimes throws FormatException here, before the try.
            int Polcount = Convert.ToInt32(string.IsNullOrEmpty(LMPollingTimes) ? "45" : LMPollingTimes);//查询次数
            string req = "";
            ResponseRoot jResult = null;
            try
            {
                while (Polcount > 0)
                {
                    var sParaTemp = BaseParams();
                    sParaTemp.Add("merchant", merchant);
                    // Each poll sends a new request serial: 32 hex characters from a Guid followed
                    // by a Random value from 0 to 98.
                    sParaTemp.Add("serial", Guid.NewGuid().ToString().Replace("-","") + new Random().Next(0, 99));
                    sParaTemp.Add("platformSerial", orderid);
                    sParaTemp.Add("sign", SignHelper.SM3Sign(sParaTemp, token));
                    var sHtml = JsonConvert.SerializeObject(sParaTemp);
                    NoPay.Submit.Log("HXTPay", orderid + "======查询请求：" + sHtml);
                    req = HtptHeleper.HttpPost(url + "/pay/query", sHtml);
                    jResult = JsonConvert.DeserializeObject<ResponseRoot>(req);
                    NoPay.Submit.Log("HXTPay", orderid + "======查询响应：" + req);
                    // Setting Polcount to -1 ends the loop; a non-zero code stops at once. The
                    // last jResult is returned whatever its status, so callers must check
                    // tradeStatus themselves.
                    if (jResult.code == 0)
                    {
                        if (typ == 1)
                        {
                            if (jResult.data.tradeStatus == "TRADE_PART_REFUND" || jResult.data.tradeStatus == "TRADE_REVOKED")
                                Polcount = -1;
                            else
                            {
                                Polcount = Polcount - 1;
                                System.Threading.Thread.Sleep(2000);
                            }
                        }
                        else
                        {

                            if (jResult.data.tradeStatus == "TRADE_SUCCESS")
                                Polcount = -1;
                            else
                            {
                                Polcount = Polcount - 1;
                                System.Threading.Thread.Sleep(2000);
                            }
                        }
                    }
                    else
                        Polcount = -1;
                }
                return jResult;
            }
            catch (Exception ex)
            {
                Log.Error2("MicroPay-JXNSH", "查询异常" + ex.Message + req);
                // Any failure, including a WebException from the POST, is rethrown as a plain
                // Exception, so Pay's and CardPay's WebException handlers never see query
                // failures; those end in the general catch.
                throw new Exception("查询异常" + ex.Message + req);
            }
        }

        public ResponseRoot QueryIN(string orderid, int typ = 0)
        {
            // One attempt only, so Inquire returns quickly after a network failure; a non-final
            // status still sleeps 2 seconds before the loop ends.
            int Polcount = 1;//查询次数
            string req = "";
            ResponseRoot jResult = null;
            try
            {
                while (Polcount > 0)
                {

                    var sParaTemp = BaseParams();
                    sParaTemp.Add("merchant", merchant);
                    sParaTemp.Add("serial", Guid.NewGuid().ToString().Replace("-", "") + new Random().Next(0, 99));
                    sParaTemp.Add("platformSerial", orderid);
                    sParaTemp.Add("sign", SignHelper.SM3Sign(sParaTemp, token));
                    var sHtml = JsonConvert.SerializeObject(sParaTemp);
                    NoPay.Submit.Log("HXTPay", orderid + "======查询请求：" + sHtml);
                    req = HtptHeleper.HttpPost(url + "/pay/query", sHtml);
                    jResult = JsonConvert.DeserializeObject<ResponseRoot>(req);
                    NoPay.Submit.Log("HXTPay", orderid + "======查询响应：" + req);
                    if (jResult.code == 0)
                    {
                        if (typ == 1)
                        {
                            if (jResult.data.tradeStatus == "TRADE_PART_REFUND" || jResult.data.tradeStatus == "TRADE_REVOKED")
                                Polcount = -1;
                            else
                            {
                                Polcount = Polcount - 1;
                                System.Threading.Thread.Sleep(2000);
                            }
                        }
                        else
                        {

                            if (jResult.data.tradeStatus == "TRADE_SUCCESS")
                                Polcount = -1;
                            else
                            {
                                Polcount = Polcount - 1;
                                System.Threading.Thread.Sleep(2000);
                            }
                        }
                    }
                    else
                        Polcount = -1;
                }
                return jResult;
            }
            catch (Exception ex)
            {
                Log.Error2("MicroPay-JXNSH", "查询异常" + ex.Message + req);
                throw new Exception("查询异常" + ex.Message + req);
            }
        }

        /// <summary>
        /// Each request starts with a random 32-hex nonce and the current Unix time; callers add
        /// their fields and then sign, relying on the dictionary's key order for the signed string.
        /// </summary>
        public SortedDictionary<string, object> BaseParams()
        {
            SortedDictionary<string, object> res = new SortedDictionary<string, object>();
            res.Add("nonce", Guid.NewGuid().ToString().Replace("-",""));
            res.Add("timestamp", GetTimeStamp());
            return res;
        }


        /// <summary>
        /// Whole seconds since the Unix epoch in UTC, rounded from TotalSeconds and narrowed to
        /// int.
        /// </summary>
        public int GetTimeStamp()
        {
            TimeSpan cha = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0));
            return Convert.ToInt32(Convert.ToInt64(cha.TotalSeconds).ToString());
        }

        /// <summary>
        /// Masks every occurrence of the encrypted password in the logged JSON, e.g.
        /// "password":"9F3A..." becomes "password":"******"; a null or empty json or password
        /// returns json unchanged.
        /// </summary>
        private static string HidePassword(string json, string password)
        {
            return string.IsNullOrEmpty(json) || string.IsNullOrEmpty(password) ? json : json.Replace(password, "******");
        }

    }
}
