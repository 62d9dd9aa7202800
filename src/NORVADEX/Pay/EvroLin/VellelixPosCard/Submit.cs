/*
 * Drives a card-payment terminal. Settings come from an encrypted file, and each operation builds
 * header, card and account messages, encrypts each one with DesHelper, and sends all three in one
 * WuService VellelixPos call whose ref arguments come back holding the encrypted reply. Pay,
 * Inquire, Refund and Cancel return a WU_ROOT XmlDocument: BODY/RETURN_DATA carries return_code
 * SUCCESS on success, and otherwise HEAD carries an error title and message. Pay reads accounts
 * through GetAccInfo and afterwards calls BalanceQuery. It also caches order data that Inquire
 * (key order_id) and Cancel (key order_id + "_accinfo") depend on.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using NORVADEX.Pay.EvroLin.NoPay;
using NORVADEX.Pay.EvroLin.PayRecord;
using NORVADEX.Pay.EvroLin.WeixinPay;
using NORVADEX.Pay.EvroLin.VellelixPosCard.Model;

namespace NORVADEX.Pay.EvroLin.VellelixPosCard
{
    public class Submit
    {
        /// <summary>
        /// This Base64 key is handed to DesHelper for every message sent and every reply decrypted.
        /// Its decoded length decides whether DES or TripleDES is used.
        /// </summary>
        private string BASE64_KEY { get; set; }
        private string CORP_ID { get; set; }
        private string url { get; set; }
        //终端号
        private string PosID { get; set; }      
        //机构号
        private string Organ { get; set; }

        private string PayName { get; set; }

        public string VipPayName { get; set; }
        /// <summary>
        /// Terminal mode. "1" is the value when the config element is missing or empty, and it
        /// makes every operation put the configured Organ and PosID in the header in place of the
        /// caller's organ and device.
        /// </summary>
        public string type { get; set; }
        public string CoupName { get; set; }
        private PayBLL.WuService.WuServiceSoapClient wuServiceSoapClient { get; set; }

        /// <summary>
        /// Credential returned by VellelixValid and placed in the Credential field of every request
        /// header.
        /// </summary>
        private string vellelixValidkey { get; set; }
        /// <summary>
        /// Reads the settings with Utils.FileEncrypt.DecryptFile, passing the value of
        /// Common.GetSystemInfo.GetMacAddress() as its key argument. Any exception is replaced by a
        /// plain "加载配置出错" exception, so the original cause is not passed on. If DecryptFile returns
        /// null, every setting stays null, including type, which then does not equal "1".
        /// </summary>
        public Submit(string filename)
        {
            wuServiceSoapClient = new PayBLL.WuService.WuServiceSoapClient();
            WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-VellelixPosCardError", "初始化终端连接");
            XElement xml;
            try
            {
                xml = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());

                if (xml != null)
                {
                    url = xml.Element("url")?.Value.Trim();
                    BASE64_KEY = xml.Element("BASE64_KEY")?.Value.Trim();
                    CORP_ID = xml.Element("CORP_ID")?.Value.Trim();
                    PosID = xml.Element("PosID")?.Value.Trim();
                    Organ = xml.Element("Organ")?.Value.Trim();
                    PayName = xml.Element("PayName")?.Value.Trim();
                    VipPayName = xml.Element("VipPayName")?.Value.Trim();
                    CoupName = xml.Element("CoupName")?.Value.Trim();
                    vellelixValidkey = xml.Element("vellelixValidkey")?.Value.Trim();
                    // Emptiness is checked before trimming, so a whitespace-only type becomes an
                    // empty string rather than falling back to "1".
                    type = string.IsNullOrEmpty(xml.Element("type")?.Value) ? "1" : xml.Element("type")?.Value.Trim();
                }
            }
            catch
            {
                throw new Exception("加载配置出错");
            }
        }

        /// <summary>
        /// Charges a card for an order, in this order: cache the order, resolve organ and terminal,
        /// split auth_code into card type, card id and password, load the card's accounts, build
        /// the account lines to debit, send command 33, and on success report the result with a
        /// fresh balance. Failures are returned as an error document, whether they are local
        /// exceptions or remote result codes; nothing is thrown to the caller once the method body
        /// runs.
        /// </summary>
        public XmlDocument Pay(string order_id, string subject, decimal money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            // Starts the success shape WU_ROOT/HEAD plus BODY/RETURN_DATA. The error paths below
            // replace doc with a document whose BODY is empty, so return_code appears only on
            // success.
            var doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement RETURN_DATA = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", RETURN_DATA));
            WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-VellelixPosCardError", "添加body");
            string oper = "";
            try
            {
                string devo = "";
                try
                {
                    // devo is the part of order_id between the device-id prefix and the first
                    // occurrence of the current year's digits. For example, device "P01" and an
                    // order "P01A7" + year + "…" give "A7". When the year is absent, IndexOf
                    // returns -1, Substring gets a negative length and throws, and devo falls back
                    // to empty.
                    int j = order_id.IndexOf(DateTime.Now.Year.ToString());
                    devo = order_id.Substring(rec_device.Length, j - rec_device.Length);
                }
                catch (Exception ex)
                {
                    devo = "";
                }
                // The minute, second and millisecond digits are appended (7 characters), so
                // attempts in different milliseconds carry different BillIDs. For example, "A7" at
                // minute 5, second 9 and 42 ms becomes "A70509042".
                devo = devo + System.DateTime.Now.ToString("mmssfff");

                // The cache entry keeps money as it was passed in, before the division by 100
                // below, and lasts one day. Inquire reads it back and fails with "提货卡只支持当日查询" once
                // it is gone.
                Common.DataCache.SetCache(order_id, new CahePay { devo=devo,auth_code=auth_code,money=money,rec_device=rec_device }, TimeSpan.FromDays(1));
                // Semicolons and question marks are stripped before parsing, so ";6222:123?"
                // becomes "6222:123". The cache above still holds the unstripped auth_code.
                var tempAuth_code = auth_code.Replace(";", "").Replace("?", "");
                // The incoming amount is in hundredths, so 1250 becomes 12.50. allmoney keeps this
                // total for the reply, while money can shrink below as accounts are consumed.
                var allmoney = money / 100;
                money = money / 100;
                var term = "";
                if (type=="1")
                {
                    // In mode "1" the configured Organ and PosID replace the caller's organ and
                    // device. Otherwise the device id serves as terminal, and rec_organ is used as
                    // given.
                    rec_organ = Organ;
                    term = PosID;
                }
                else
                {
                    term = rec_device;
                }

                NoPay.Submit.Log("VellelixPosCard", "pay----" + order_id + "," + rec_organ + "," + term);
                // VellelixValid either returns the configured credential or throws. A throw lands
                // in the catch below and is reported as an internal error.
                string credential = VellelixValid(term, rec_organ);
               
                // The log line carries a fixed mask rather than the credential value.
                NoPay.Submit.Log("VellelixPosCard", "pay----credential：******");
                string cardid = tempAuth_code;
                string oldpwd = "";
                string crdType = "0";
                // Accepted forms are "type|card:password", "type|card", "card:password" and
                // "card". For example, "1|6222:123" gives crdType "1", cardid "6222" and oldpwd
                // "123". Without "|" the card type stays "0", and only the first two parts of each
                // split are read.
                if (tempAuth_code.Contains("|"))
                {
                    crdType = tempAuth_code.Split('|')[0];
                    tempAuth_code =tempAuth_code.Split('|')[1];
                    if (tempAuth_code.Contains(":"))
                    {
                        //卡号:密码
                        string[] crdn = tempAuth_code.Split(':');
                        cardid = crdn[0];
                        oldpwd = crdn[1];
                    }
                    else
                    {
                        cardid = tempAuth_code;
                    }
                }
                else if (tempAuth_code.Contains(":"))
                {
                    string[] crdn = tempAuth_code.Split(':');
                    cardid = crdn[0];
                    oldpwd = crdn[1];
                }
                WeixinPay.WeixinPayApiV3.Log.Info2("devo", devo);

                CardInfo cardInfopwd = new CardInfo();
                string integralMessage = string.Empty;
                // GetAccInfo sends a balance query for this card and returns its accounts sorted
                // by cash and then token balance. It returns null on failure and leaves the reason
                // in integralMessage.
                var accobjlst = GetAccInfo(order_id, rec_organ, cardid, oldpwd, out cardInfopwd, crdType, rec_device, ref integralMessage);
                NoPay.Submit.Log("VellelixPosCard", "cardInfopwd集合：" + JsonConvert.SerializeObject(cardInfopwd));

                // A null or empty account list aborts the payment with whatever text GetAccInfo
                // left in integralMessage. The catch then turns that text into an internal-error
                // document.
                if (accobjlst == null || accobjlst.Count <= 0)
                {
                    throw new Exception(integralMessage);
                }
                // Command 33 is the payment request and BillID carries devo. Inquire later puts
                // the same cached devo into its own header.
                HDR hdrObj = new HDR
                {
                    Command = 33,
                    PosType = 0,
                    CorpID = this.CORP_ID,
                    Organ = rec_organ,
                    ShopType = 0,
                    PosID = term,
                    BillID = devo,
                    ReceID = term,
                    CurTime = System.DateTime.Now,
                    Credential = credential,
                    KeyID = "",
                    Op = 0
                };
                NoPay.Submit.Log("VellelixPosCard", "支付请求参数:" + JsonConvert.SerializeObject(hdrObj));

                // The header, card and account parts are each encrypted separately with
                // BASE64_KEY. Encoding.Default turns the XML text into bytes here, and the decrypt
                // calls below use the same encoding to read the reply.
                string tmpHeaderXml = DesHelper.EncryptByBase64(hdrObj.StructToXmlString(hdrObj), BASE64_KEY, Encoding.Default);

                CardInfo crdInfo = new CardInfo();
                // The card part of a payment is an empty CardInfo, so the card is named only
                // through the AccID and CardFace of the account lines.
                string tmpCardInfoXml = DesHelper.EncryptByBase64(crdInfo.StructToXmlString(crdInfo), BASE64_KEY, Encoding.Default);
                string accXml = "";
                // Card type "1" pays from the AccType 4 accounts. It first checks that money does
                // not exceed their summed cash plus token balances; for example, 100 against
                // totals of 60 and 50 passes.
                if (crdType == "1")
                {
                    decimal sumcash = accobjlst.Where(a => a.AccType == 4).Sum(x => x.CashBala);
                    decimal sumToken = accobjlst.Where(a => a.AccType == 4).Sum(x => x.TokenBala);
                    NoPay.Submit.Log("VellelixPosCard", string.Format("支付金额：{0},{1}卡号现金余额：{2},券余额：{3}", money, cardid, sumcash, sumToken));

                    if (money > sumcash + sumToken)
                    {
                        throw new Exception(string.Format("储蓄账户余额不足,现金余额：{0},券余额：{1}", sumcash, sumToken));
                    }
                    List<AccInfo> accInfos = new List<AccInfo>();
                    // Only AccType 4 accounts with positive cash are drawn on. They are taken in
                    // the ascending-balance order GetAccInfo returned, so smaller accounts are
                    // emptied first.
                    var accobjs = accobjlst.Where(p => p.CashBala > 0).Where(p => p.AccType == 4).Select(p => p);
                    decimal leftAmount = money;
                    bool isget = false;
                    foreach (AccInfo ac in accobjs)
                    {
                        if (!isget && ((ac.CashBala > 0 || ac.TokenBala > 0)))
                        {
                            // Each account either covers what is left, which adds one final line
                            // for the whole remainder and stops the loop, or is emptied into a
                            // line for its cash plus token balance, which reduces money by that
                            // amount. Trace: money 100 with accounts of 30 and then 200 gives a
                            // line of 30 and leaves 70, then the second account covers 70 and ends
                            // the loop.
                            if (ac.CashBala + ac.TokenBala - leftAmount >= 0)
                            {
                                //充足
                                var acid = ac.AccID; var accface = ac.CardFace;
                                AccInfo obj = new AccInfo
                                {
                                    AccClass = 2,
                                    AccID = acid,
                                    CardFace = accface,
                                    AccType = ac.AccType,
                                    CashBala = money,
                                    OrganID = "",
                                    ActID = "0",
                                    OrderId = order_id
                                };
                                accInfos.Add(obj);
                                isget = true;
                                break;
                            }
                            else
                            {
                                leftAmount = ac.CashBala + ac.TokenBala;
                                var acid = ac.AccID; var accface = ac.CardFace;
                                AccInfo obj = new AccInfo
                                {
                                    AccClass = 2,
                                    AccID = acid,
                                    CardFace = accface,
                                    AccType = ac.AccType,
                                    CashBala = leftAmount,
                                    OrganID = "",
                                    ActID = "0",
                                    OrderId = order_id
                                };
                                accInfos.Add(obj);
                                leftAmount = money - leftAmount;
                                money = leftAmount;
                                continue;
                            }
                        }
                        else
                        {
                            throw new Exception("会员储值支付失败1");
                        }
                    }
                    // StructsToXmlString writes each account line as a row. The rows are wrapped
                    // in one <account> root, which is the root XmlUtil maps back to a list when
                    // the reply is decrypted.
                    accInfos.ForEach(item =>
                    {
                        accXml += item.StructsToXmlString(item);
                    });
                    accXml = "<account>" + accXml + "</account>";
                   
                }
                else
                {
                    // For other card types, only the first account after sorting is charged, which
                    // is the one with the smallest cash balance. It must hold the full amount, or
                    // the payment fails with the balance shown.
                    var accobj = accobjlst.FirstOrDefault();

                    NoPay.Submit.Log("VellelixPosCard", "accinfo集合：" + JsonConvert.SerializeObject(accobjlst));
                    if (accobj.CashBala < money)
                    {
                        throw new Exception(string.Format("提货卡余额不足,当前卡余额{0}", accobj.CashBala));
                    }
                    // If that account has no CardFace, the face from the queried card info is used
                    // instead.
                    var acid = accobj.AccID; var accface = string.IsNullOrEmpty(accobj.CardFace) ? cardInfopwd.CardFace : accobj.CardFace;
                    // Remark holds the length of the device id, which is the same prefix length
                    // used above to cut devo out of order_id.
                    AccInfo acc = new AccInfo
                    {
                        AccClass = 2,
                        AccID = acid,
                        CardFace = accface,
                        AccType = accobj.AccType,
                        CashBala = money,
                        OrganID = "",
                        ActID = "0",
                        OrderId=order_id,
                        Remark = rec_device.Length.ToString()
                    };
                    NoPay.Submit.Log("VellelixPosCard", "accinfo请求："+JsonConvert.SerializeObject(acc));
                     accXml = acc.StructToXmlString(acc);
                }

                string tmpAccInfoXml = DesHelper.EncryptByBase64(accXml, BASE64_KEY, Encoding.Default);
                var cardinfo_return = string.Empty;
                var errmsg = string.Empty;

                // The header is passed by value, and the card, account, info and error strings by
                // ref. On return, tmpCardInfoXml and tmpAccInfoXml hold the service's encrypted
                // reply, cardinfo_return holds extra info, errmsg holds error text, and 0 means
                // success.
                int i = wuServiceSoapClient.VellelixPos(tmpHeaderXml, ref tmpCardInfoXml, ref tmpAccInfoXml, ref cardinfo_return, ref errmsg);
                NoPay.Submit.Log("VellelixPosCard", "Pay请求："+ cardinfo_return);
                // The encrypted account reply is cached under order_id + "_accinfo" whatever the
                // result code. Cancel later sends this string back unchanged.
                Common.DataCache.SetCache(order_id+"_accinfo", tmpAccInfoXml);
                if (i == 0)
                {
                    // The header and account replies are decrypted and parsed back into objects.
                    // Of the account list, only the first entry's AccType feeds the reply, as the
                    // payment label.
                    string headerXml = DesHelper.DecryptByBase64(tmpHeaderXml, BASE64_KEY, Encoding.Default);
                    XmlUtil xmlUtil = new XmlUtil();
                    HDR objHdr = (HDR)xmlUtil.XmlStringToStruct(headerXml);
                    string accInfoXml = DesHelper.DecryptByBase64(tmpAccInfoXml, BASE64_KEY, Encoding.Default);
                    List<AccInfo> crdInfo_return = (List<AccInfo>)xmlUtil.XmlStringToStruct(accInfoXml);
                    RETURN_DATA.Add(new XElement("return_code", "SUCCESS"));
                    RETURN_DATA.Add(new XElement("MESSAGE", ""));
                    RETURN_DATA.Add(new XElement("order_id", order_id));
                    // pay_nd reports the card id parsed from auth_code, without the type prefix or
                    // the password.
                    RETURN_DATA.Add(new XElement("pay_nd", cardid));
                    RETURN_DATA.Add(new XElement("money_type", "CNY"));
                    RETURN_DATA.Add(new XElement("money", allmoney.ToString()));
                    RETURN_DATA.Add(new XElement("pay_info", "提货卡_支付"));
                    // GetType maps the first returned account's AccType to the configured display
                    // name. An empty list passes null and gets the default name.
                    RETURN_DATA.Add(new XElement("payment",GetType(crdInfo_return.FirstOrDefault()?.AccType)));
                    RETURN_DATA.Add(new XElement("cardface", cardInfopwd.CardFace));
                   
                    string balance = string.Empty;
                    // The balance comes from a separate BalanceQuery, which receives the device id
                    // as its organ argument and the card as "type|card". If that query fails,
                    // balance is sent empty and the payment still reports SUCCESS.
                    var xml_return = BalanceQuery(order_id,rec_device, crdType+"|"+cardid, oldpwd);
                    XmlNode returnCode = xml_return.SelectSingleNode("/WU_ROOT/BODY/RETURN_DATA/return_code");
                    if (returnCode != null && returnCode.InnerText == "SUCCESS")
                    {
                        XmlNode moneynode = xml_return.SelectSingleNode("/WU_ROOT/BODY/RETURN_DATA/money");
                        if (moneynode != null)
                        {
                            balance = moneynode.InnerText;
                        }
                    }
                    RETURN_DATA.Add(new XElement("balance",balance));
                }
                else
                {
                    // A non-zero result replaces the whole document with a remote-error header
                    // that carries errmsg. If the message asks for a new dynamic key,
                    // VellelixValid is called with isupdate set; with a configured key, that call
                    // only returns the key.
                    doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>远程返回：" + errmsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    if (errmsg.Contains("请重新调用wucrmvalid方法获取动态密钥"))
                    {
                        NoPay.Submit.Log("VellelixPosCard", "密钥更新");
                        VellelixValid(term, rec_organ, true);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception lands here, including the ones thrown above for missing accounts
                // or low balance, and becomes an internal-error header. The message text is passed
                // through SecurityElement.Escape before it is spliced into the XML string.
                doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + oper) + "</MESSAGE></HEAD><BODY/></WU_ROOT>"); WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-VellelixPosCardError", doc.ToString());
            }
            // The XDocument is reserialized as text into an XmlDocument, because the method
            // returns the System.Xml type.
            XmlDocument mydoc = new XmlDocument();
            mydoc.LoadXml(doc.ToString());
            WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-VellelixPosCardError", "往xml写数据");

            return mydoc;
        }


        /// <summary>
        /// Re-sends a payment request for an order paid today. It rebuilds the card and account
        /// data from the CahePay entry Pay cached under order_id and sends command 48 with the
        /// cached devo as BillID. The reply has the same shape as Pay's, including a fresh balance.
        /// </summary>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ)
        {
            XDocument doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement RETURN_DATA = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", RETURN_DATA));
            WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-VellelixPosCardError", "添加body");
            string oper = "";
            try
            {
                // A missing or expired cache entry gives null here and the error "提货卡只支持当日查询".
                CahePay cahePay = (CahePay)Common.DataCache.GetCache(order_id);
                if (cahePay == null) {
                    throw new Exception("提货卡只支持当日查询");
                }
                var auth_code = cahePay.auth_code;
                // MONEY is the amount as cached by Pay, which was taken before Pay's division by
                // 100. It is reported as money and also used for the account amounts below.
                var MONEY = cahePay.money;
                var rec_device = cahePay.rec_device;
                var devo = cahePay.devo;
                // The cached auth_code goes through the same stripping and splitting as in Pay, so
                // the card type, id and password match the original payment.
                var tempAuth_code = auth_code.Replace(";", "").Replace("?", "");
                var allmoney = MONEY ;
                var term = "";
                if (type == "1")
                {
                    rec_organ = Organ;
                    term = PosID;
                }
                else
                {
                    term = rec_device;
                }

                NoPay.Submit.Log("VellelixPosCard", "Inquire----" + order_id + "," + rec_organ + "," + term);
                string credential = VellelixValid(term, rec_organ);

                NoPay.Submit.Log("VellelixPosCard", "Inquire----credential：******");

                string cardid = tempAuth_code;
                string oldpwd = "";
                string crdType = "0";
                if (tempAuth_code.Contains("|"))
                {
                    crdType = tempAuth_code.Split('|')[0];
                    tempAuth_code = tempAuth_code.Split('|')[1];
                    if (tempAuth_code.Contains(":"))
                    {
                        //卡号:密码
                        string[] crdn = tempAuth_code.Split(':');
                        cardid = crdn[0];
                        oldpwd = crdn[1];
                    }
                    else
                    {
                        cardid = tempAuth_code;
                    }
                }
                else if (tempAuth_code.Contains(":"))
                {
                    string[] crdn = tempAuth_code.Split(':');
                    cardid = crdn[0];
                    oldpwd = crdn[1];
                }
                WeixinPay.WeixinPayApiV3.Log.Info2("devo", devo);

                CardInfo cardInfopwd = new CardInfo();
                string integralMessage = string.Empty;
                var accobjlst = GetAccInfo(order_id, rec_organ, cardid, oldpwd, out cardInfopwd, crdType, rec_device, ref integralMessage);
                NoPay.Submit.Log("VellelixPosCard", "cardInfopwd集合：" + JsonConvert.SerializeObject(cardInfopwd));

                if (accobjlst == null || accobjlst.Count <= 0)
                {
                    throw new Exception(integralMessage);
                }
                // Unlike Pay, no balance check is made before the account lines are built for this
                // request.
                HDR hdrObj = new HDR
                {
                    Command = 48,//查询
                    PosType = 0,
                    CorpID = this.CORP_ID,
                    Organ = rec_organ,
                    ShopType = 0,
                    PosID = term,
                    BillID = devo,
                    ReceID = term,
                    CurTime = System.DateTime.Now,
                    Credential = credential,
                    KeyID = "",
                    Op = 0
                };
                NoPay.Submit.Log("VellelixPosCard", "查询请求参数:" + JsonConvert.SerializeObject(hdrObj));

                string tmpHeaderXml = DesHelper.EncryptByBase64(hdrObj.StructToXmlString(hdrObj), BASE64_KEY, Encoding.Default);

                CardInfo crdInfo = new CardInfo();
                string tmpCardInfoXml = DesHelper.EncryptByBase64(crdInfo.StructToXmlString(crdInfo), BASE64_KEY, Encoding.Default);

                string accXml = "";
                // This is the same smallest-first split across AccType 4 accounts as in Pay,
                // driven by MONEY instead of money.
                if (crdType == "1")
                {
                    decimal sumcash = accobjlst.Where(a => a.AccType == 4).Sum(x => x.CashBala);
                    decimal sumToken = accobjlst.Where(a => a.AccType == 4).Sum(x => x.TokenBala);
                    NoPay.Submit.Log("VellelixPosCard", string.Format("支付金额：{0},{1}卡号现金余额：{2},券余额：{3}", MONEY, cardid, sumcash, sumToken));

                   
                    List<AccInfo> accInfos = new List<AccInfo>();
                    var accobjs = accobjlst.Where(p => p.CashBala > 0).Where(p => p.AccType == 4).Select(p => p);
                    decimal leftAmount = MONEY;
                    bool isget = false;
                    foreach (AccInfo ac in accobjs)
                    {
                        if (!isget && ((ac.CashBala > 0 || ac.TokenBala > 0)))
                        {
                            if (ac.CashBala + ac.TokenBala - leftAmount >= 0)
                            {
                                //充足
                                var acid = ac.AccID; var accface = ac.CardFace;
                                AccInfo obj = new AccInfo
                                {
                                    AccClass = 2,
                                    AccID = acid,
                                    CardFace = accface,
                                    AccType = ac.AccType,
                                    CashBala = MONEY,
                                    OrganID = "",
                                    ActID = "0",
                                    OrderId = order_id
                                };
                                accInfos.Add(obj);
                                isget = true;
                                break;
                            }
                            else
                            {
                                leftAmount = ac.CashBala + ac.TokenBala;
                                var acid = ac.AccID; var accface = ac.CardFace;
                                AccInfo obj = new AccInfo
                                {
                                    AccClass = 2,
                                    AccID = acid,
                                    CardFace = accface,
                                    AccType = ac.AccType,
                                    CashBala = leftAmount,
                                    OrganID = "",
                                    ActID = "0",
                                    OrderId = order_id
                                };
                                accInfos.Add(obj);
                                leftAmount = MONEY - leftAmount;
                                MONEY = leftAmount;
                                continue;
                            }
                        }
                        else
                        {
                            throw new Exception("会员储值支付失败1");
                        }
                    }
                  
                    string accXml1 = "";
                    accInfos.ForEach(item =>
                    {
                        accXml1 += item.StructsToXmlString(item);
                    });
                    accXml =  "<account>" + accXml1 + "</account>";

                }
                else
                {
                    var accobj = accobjlst.FirstOrDefault();

                    NoPay.Submit.Log("VellelixPosCard", "accinfo集合：" + JsonConvert.SerializeObject(accobjlst));
                   
                    var acid = accobj.AccID; var accface = string.IsNullOrEmpty(accobj.CardFace) ? cardInfopwd.CardFace : accobj.CardFace;
                    AccInfo acc = new AccInfo
                    {
                        AccClass = 2,
                        AccID = acid,
                        CardFace = accface,
                        AccType = accobj.AccType,
                        CashBala = MONEY,
                        OrganID = "",
                        ActID = "0",
                        OrderId = order_id,
                        Remark = rec_device.Length.ToString()
                    };
                    NoPay.Submit.Log("VellelixPosCard", "accinfo请求：" + JsonConvert.SerializeObject(acc));
                    accXml = acc.StructToXmlString(acc);
                }

                string tmpAccInfoXml = DesHelper.EncryptByBase64(accXml, BASE64_KEY, Encoding.Default);

                var cardinfo_return = string.Empty;
                var errmsg = string.Empty;

                // The exchange is the same as in Pay. Its account reply overwrites the one Pay
                // cached for Cancel under the same key.
                int rescode = wuServiceSoapClient.VellelixPos(tmpHeaderXml, ref tmpCardInfoXml, ref tmpAccInfoXml, ref cardinfo_return, ref errmsg);
                NoPay.Submit.Log("VellelixPosCard", "Pay请求：" + cardinfo_return);

                //保存Accxml
                Common.DataCache.SetCache(order_id + "_accinfo", tmpAccInfoXml);
                if (rescode == 0)
                {
                    string headerXml = DesHelper.DecryptByBase64(tmpHeaderXml, BASE64_KEY, Encoding.Default);
                    XmlUtil xmlUtil = new XmlUtil();
                    HDR objHdr = (HDR)xmlUtil.XmlStringToStruct(headerXml);
                    string accInfoXml = DesHelper.DecryptByBase64(tmpAccInfoXml, BASE64_KEY, Encoding.Default);
                    //查询返回Acc
                    List<AccInfo> crdInfo_return = (List<AccInfo>)xmlUtil.XmlStringToStruct(accInfoXml);

                    RETURN_DATA.Add(new XElement("return_code", "SUCCESS"));
                    RETURN_DATA.Add(new XElement("MESSAGE", ""));
                    RETURN_DATA.Add(new XElement("order_id", order_id));
                    RETURN_DATA.Add(new XElement("pay_nd", cardid));
                    RETURN_DATA.Add(new XElement("money_type", "CNY"));
                    RETURN_DATA.Add(new XElement("money", allmoney.ToString()));
                    RETURN_DATA.Add(new XElement("pay_info", "提货卡_支付"));
                    RETURN_DATA.Add(new XElement("payment", GetType(crdInfo_return.FirstOrDefault()?.AccType)));
                    RETURN_DATA.Add(new XElement("cardface", cardInfopwd.CardFace));

                    string balance = string.Empty;
                    var xml_return = BalanceQuery(order_id, rec_device, crdType + "|" + cardid, oldpwd);
                    XmlNode returnCode = xml_return.SelectSingleNode("/WU_ROOT/BODY/RETURN_DATA/return_code");
                    if (returnCode != null && returnCode.InnerText == "SUCCESS")
                    {
                        XmlNode moneynode = xml_return.SelectSingleNode("/WU_ROOT/BODY/RETURN_DATA/money");
                        if (moneynode != null)
                        {
                            balance = moneynode.InnerText;
                        }
                    }
                    RETURN_DATA.Add(new XElement("balance", balance));

                }
                else
                {
                    // A non-zero result gives a remote-error document, and the dynamic-key message
                    // again triggers VellelixValid with isupdate set.
                    doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>远程返回：" + errmsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    if (errmsg.Contains("请重新调用wucrmvalid方法获取动态密钥"))
                    {
                        NoPay.Submit.Log("VellelixPosCard", "密钥更新");
                        VellelixValid(term, rec_organ, true);
                    }
                }
            }
            catch (Exception ex)
            {
                doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + oper) + "</MESSAGE></HEAD><BODY/></WU_ROOT>"); WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-VellelixPosCardError", doc.ToString());
            }
            XmlDocument mydoc = new XmlDocument();
            mydoc.LoadXml(doc.ToString());
            WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-VellelixPosCardError", "往xml写数据");

            return mydoc;
        }
        /// <summary>
        /// Queries a card's balance and returns it as the money element, summed over all returned
        /// accounts. CardId may carry a "type|" prefix: type "1" sends command 96 and anything else
        /// sends 32. When type isn't "1", rec_organ is used as the terminal id, and Pay and Refund
        /// pass their device id in this position.
        /// </summary>
        public XmlDocument BalanceQuery(string order_id,string rec_organ, string CardId, string OldPwd)
        {
            XDocument doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement RETURN_DATA = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", RETURN_DATA));
            string oper = "";
            try
            {
                var term = "";
                if (type == "1")
                {
                    rec_organ = Organ;
                    term = PosID;
                }
                else
                {
                    // The rec_organ argument itself becomes the terminal, and it is also the
                    // prefix whose length cuts devo out of order_id below.
                    term = rec_organ;
                }

                NoPay.Submit.Log("VellelixPosCard", "BalanceQuery----" + order_id + "," + rec_organ + "," + term);
                string credential = VellelixValid(term, rec_organ);

                NoPay.Submit.Log("VellelixPosCard", "BalanceQuery----credential：******");

                string devo = "";

                try
                {
                    int j = order_id.IndexOf(DateTime.Now.Year.ToString());
                    devo = order_id.Substring(rec_organ.Length, j - rec_organ.Length);
                }
                catch (Exception ex)
                {
                    devo = "";
                }

                HDR hdrObj = new HDR();
                var crdType = "0";
                // The prefix is split off only when "|" is present, so a bare card id keeps
                // crdType "0" and command 32.
                if (CardId.Contains("|"))
                {
                    crdType = CardId.Split('|')[0];
                    CardId = CardId.Split('|')[1];
                }
                if (crdType == "1")
                {
                    hdrObj.Command = 96;//查询配额
                }
                else
                {
                    hdrObj.Command = 32;//kucunc查询
                }


                hdrObj.PosType = 0;
                hdrObj.CorpID = this.CORP_ID;
                hdrObj.Organ = rec_organ;
                hdrObj.ShopType = 0;
                hdrObj.PosID = term;
                hdrObj.BillID = devo;
                hdrObj.ReceID = term;
                hdrObj.CurTime = System.DateTime.Now;
                hdrObj.Credential = credential;
                hdrObj.KeyID = "";
                hdrObj.Op = 0;
                string hdrXml = hdrObj.StructToXmlString(hdrObj);
                NoPay.Submit.Log("VellelixPosCard", "查询余额请求参数:" + hdrXml);
                string tmpHeaderXml = DesHelper.EncryptByBase64(hdrXml, BASE64_KEY, Encoding.Default);
                // The card is identified by id and password in the card part. The account part is
                // a fixed template with AccType 1 and no AccID.
                CardInfo cardInfopwd = new CardInfo
                {
                    OldPwd = OldPwd,
                    CardID = CardId
                };
                string tmpCardInfoXml = DesHelper.EncryptByBase64(cardInfopwd.StructToXmlString(cardInfopwd), BASE64_KEY, Encoding.Default);


                AccInfo accInfopid = new AccInfo
                {
                    AccClass = 2,
                    CardFace = "",
                    AccType = 1,
                    OrganID = "",
                    ActID = "0"
                };
                string tmpAccInfoXml = DesHelper.EncryptByBase64(accInfopid.StructToXmlString(accInfopid), BASE64_KEY, Encoding.Default);
                string integralInfo = string.Empty;
                string errmsg = string.Empty;
                // The call has the same ref exchange as in Pay. Here the reply strings are also
                // written to the log in encrypted form.
                int intResultCode = this.wuServiceSoapClient.VellelixPos(tmpHeaderXml, ref tmpCardInfoXml, ref tmpAccInfoXml, ref integralInfo, ref errmsg);
                NoPay.Submit.Log("VellelixPosCard", "查询余额返回--card:" + tmpCardInfoXml + "--acc:" + tmpAccInfoXml + "--integralInfo:" + integralInfo + "--errmsg:" + errmsg + "--res:" + intResultCode);

                if (intResultCode == 0)
                {
                    
                    // An empty account reply counts as an error even when the result code is 0.
                    if (string.IsNullOrEmpty(tmpAccInfoXml))
                    {
                        throw new Exception("acc为空,未获取到余额信息");
                    }
                    string accInfoXml = DesHelper.DecryptByBase64(tmpAccInfoXml, BASE64_KEY, Encoding.Default);
                    XmlUtil xmlUtil = new XmlUtil();
                    List<AccInfo> acc = (List<AccInfo>)xmlUtil.XmlStringToStruct(accInfoXml);
                    WeixinPay.WeixinPayApiV3.Log.Info2("MicroPay-integralInfo-BalanceQuery", "查询余额返回--accxml:" + accInfoXml);

                    RETURN_DATA.Add(new XElement("return_code", "SUCCESS"));
                    RETURN_DATA.Add(new XElement("MESSAGE", ""));
                    RETURN_DATA.Add(new XElement("order_id", order_id));
                    // FirstOrDefault().AccID throws on an empty account list. That exception lands
                    // in the catch, and the query reports "余额查询内部错误".
                    RETURN_DATA.Add(new XElement("pay_nd", acc.FirstOrDefault().AccID));
                    RETURN_DATA.Add(new XElement("money_type", "CNY"));
                    // money is the sum of CashFace over every returned row; rows of 20 and 30 give
                    // 50.
                    RETURN_DATA.Add(new XElement("money", acc.Sum(x => x.CashFace)));
                    RETURN_DATA.Add(new XElement("pay_info", "提货卡_查询"));
                    RETURN_DATA.Add(new XElement("payment", GetType(acc.FirstOrDefault()?.AccType)));

                }
                else
                {
                    // Any non-zero result builds a remote-error document and calls VellelixValid
                    // with isupdate set, whatever errmsg says.
                    doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>远程返回：" + errmsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    NoPay.Submit.Log("VellelixPosCard", "密钥更新");
                    VellelixValid(term, rec_organ, true);
                }
            }
            catch (Exception ex)
            {
                doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>余额查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + oper) + "</MESSAGE></HEAD><BODY/></WU_ROOT>"); WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-VellelixPosCardError", doc.ToString());
            }
            XmlDocument mydoc = new XmlDocument();
            mydoc.LoadXml(doc.ToString());
            return mydoc;

        }
        /// <summary>
        /// 查询卡信息acc
        /// </summary>
        /// <returns></returns>
        public List<AccInfo> GetAccInfo(string order_id, string rec_organ, string CardId, string OldPwd, out CardInfo crdInfo, string crdType, string rec_device, ref string errmsg)
        {
            // crdInfo stays null unless the service answers 0. Both failure paths return null and
            // leave the reason in errmsg.
            crdInfo = null;
            try
            {
                // In mode "1" the configured organ and terminal replace the arguments, so devo
                // below is cut using PosID's length.
                if (type == "1")
                {
                    rec_organ = Organ;
                    rec_device = PosID;
                }
                // The credential lookup is given the configured Organ. VellelixValid returns the
                // same configured key whatever arguments it receives.
                string credential = VellelixValid(rec_device, Organ);

                string devo = "";

                try
                {
                    int j = order_id.IndexOf(DateTime.Now.Year.ToString());
                    devo = order_id.Substring(rec_device.Length, j - rec_device.Length);
                }
                catch (Exception ex)
                {
                    devo = "";
                }

                HDR hdrObj = new HDR();

                // Card type "1" asks with command 96 and other types with command 32. This is the
                // same choice BalanceQuery makes.
                if (crdType == "1")
                {
                    hdrObj.Command = 96;//查询配额
                }
                else
                {
                    hdrObj.Command = 32;//kucunc查询
                }


                hdrObj.PosType = 0;
                hdrObj.CorpID = this.CORP_ID;
                hdrObj.Organ = rec_organ;
                hdrObj.ShopType = 0;
                hdrObj.PosID = rec_device;
                hdrObj.BillID = devo;
                hdrObj.ReceID = rec_device;
                hdrObj.CurTime = System.DateTime.Now;
                hdrObj.Credential = credential;
                hdrObj.KeyID = "";
                hdrObj.Op = 0;
                string tmpHeaderXml = DesHelper.EncryptByBase64(hdrObj.StructToXmlString(hdrObj), BASE64_KEY, Encoding.Default);
                CardInfo cardInfopwd = new CardInfo
                {
                    OldPwd = OldPwd,
                    CardID = CardId
                };
                string tmpCardInfoXml = DesHelper.EncryptByBase64(cardInfopwd.StructToXmlString(cardInfopwd), BASE64_KEY, Encoding.Default);


                AccInfo accInfopid = new AccInfo
                {
                    AccClass = 2,
                    CardFace = "",
                    AccType = 1,
                    OrganID = "",
                    ActID = "0"
                };
                string tmpAccInfoXml = DesHelper.EncryptByBase64(accInfopid.StructToXmlString(accInfopid), BASE64_KEY, Encoding.Default);
                string integralInfo = string.Empty;

                // errmsg goes by ref straight into the service call, so the caller's
                // integralMessage receives the remote error text when the result is non-zero.
                if (this.wuServiceSoapClient.VellelixPos(tmpHeaderXml, ref tmpCardInfoXml, ref tmpAccInfoXml, ref integralInfo, ref errmsg) == 0)
                {
                    string accInfoXml = DesHelper.DecryptByBase64(tmpAccInfoXml, BASE64_KEY, Encoding.Default);
                    XmlUtil xmlUtil = new XmlUtil();
                    List<AccInfo> accobjlst = (List<AccInfo>)xmlUtil.XmlStringToStruct(accInfoXml);

                    // The card part of the reply is decrypted as well and handed back through
                    // crdInfo. Pay takes its CardFace from there.
                    var cardInfoXml = DesHelper.DecryptByBase64(tmpCardInfoXml, BASE64_KEY, Encoding.Default);
                    WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-VellelixPosCardCrdInfo", cardInfoXml);
                    crdInfo = (CardInfo)xmlUtil.XmlStringToStruct(cardInfoXml);
                    // Accounts are ordered ascending by cash balance, then by token balance. Pay
                    // and Inquire rely on this order to decide which account is charged or emptied
                    // first.
                    return accobjlst.OrderBy(x => x.CashBala).ThenBy(x => x.TokenBala).ToList();
                   
                }
                WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-VellelixPosCardError", errmsg);
                return null;
            }
            catch (Exception ex)
            {
                errmsg = ex.Message;
                WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-VellelixPosCardError", ex.Message + ex.InnerException?.Message);
                return null;
            }
        }



        /// <summary>
        /// Refunds refund_fee, given in hundredths, against order_id. It sends a command 33 request
        /// whose single account line has ActID "2", an empty AccID and CashBala refund_fee / 100,
        /// so 550 becomes 5.50. On success it reports the first returned account and a fresh
        /// balance.
        /// </summary>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            XDocument doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement RETURN_DATA = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", RETURN_DATA));
            string oper = "";
            try
            {
                var term = "";
                if (type == "1")
                {
                    rec_organ = Organ;
                    term = PosID;
                }
                else
                {
                    term = rec_device;
                }

                string credential = VellelixValid(term, rec_organ);
                string devo = "";

                try
                {
                    int j = refund_id.IndexOf(DateTime.Now.Year.ToString());
                    // devo is cut from refund_id, not order_id, using the device id length. Unlike
                    // Pay, no time suffix is appended, so a refund_id without the current year's
                    // digits gives an empty BillID.
                    devo = refund_id.Substring(rec_device.Length, j - rec_device.Length);
                }
                catch (Exception ex)
                {
                    devo = "";
                }

                WeixinPay.WeixinPayApiV3.Log.Info2("devo", devo);

                HDR hdrObj = new HDR();
                // The refund reuses payment command 33. Among the fields set, the account line
                // differs from Pay's in ActID "2", an empty AccID and AccType 1.
                hdrObj.Command = 33;
                hdrObj.PosType = 0;
                hdrObj.CorpID = this.CORP_ID;
                hdrObj.Organ = rec_organ;
                hdrObj.ShopType = 0;
                hdrObj.PosID = term;
                hdrObj.BillID = devo;
                hdrObj.ReceID = term;
                hdrObj.CurTime = System.DateTime.Now;
                hdrObj.Credential = credential;
                hdrObj.KeyID = "";
                hdrObj.Op = 0;
                NoPay.Submit.Log("VellelixPosCard", "退款请求参数hdrObj:" + JsonConvert.SerializeObject(hdrObj));

                string tmpHeaderXml = DesHelper.EncryptByBase64(hdrObj.StructToXmlString(hdrObj), BASE64_KEY, Encoding.Default);
                CardInfo cardInfopwd = new CardInfo();
                string tmpCardInfoXml = DesHelper.EncryptByBase64(cardInfopwd.StructToXmlString(cardInfopwd), BASE64_KEY, Encoding.Default);
                // OrderId ties the refund line to the original order, and Remark again holds the
                // device id length.
                AccInfo accInfo = new AccInfo
                {
                    AccClass = 2,
                    AccID = "",
                    CardFace = "",
                    AccType = 1,
                    CashBala = (System.Convert.ToDecimal(refund_fee) / 100),
                    OrganID = "",
                    ActID = "2",
                    OrderId=order_id,
                    Remark = rec_device.Length.ToString()
                };
                string tmpAccInfoXml = DesHelper.EncryptByBase64(accInfo.StructToXmlString(accInfo), BASE64_KEY, Encoding.Default);
                NoPay.Submit.Log("VellelixPosCard", string.Format("退款请求参数accinfo {0},{1}======{2}", order_id, refund_fee, JsonConvert.SerializeObject(accInfo)));

                string integralInfo = string.Empty;
                string errmsg = string.Empty;
                if (wuServiceSoapClient.VellelixPos(tmpHeaderXml, ref tmpCardInfoXml, ref tmpAccInfoXml, ref integralInfo, ref errmsg) == 0)
                {
                    string accInfoXml = DesHelper.DecryptByBase64(tmpAccInfoXml, BASE64_KEY, Encoding.Default);
                    XmlUtil xmlUtil = new XmlUtil();
                    List<AccInfo> accobjlst= (List<AccInfo>)xmlUtil.XmlStringToStruct(accInfoXml);
                    NoPay.Submit.Log("VellelixPosCard", "退款accilst响应:"+ JsonConvert.SerializeObject(accobjlst));


                    RETURN_DATA.Add(new XElement("return_code", "SUCCESS"));
                    RETURN_DATA.Add(new XElement("MESSAGE", ""));
                    RETURN_DATA.Add(new XElement("order_id", order_id));
                    // FirstOrDefault() on an empty account reply throws here, and the refund is
                    // then reported as "退款内部错误".
                    RETURN_DATA.Add(new XElement("pay_nd",accobjlst.FirstOrDefault().AccID));
                    RETURN_DATA.Add(new XElement("cardface", accobjlst.FirstOrDefault().CardFace));
                    RETURN_DATA.Add(new XElement("money_type", "CNY"));
                    // money echoes refund_fee exactly as received, without the division by 100
                    // used for CashBala.
                    RETURN_DATA.Add(new XElement("money", refund_fee));
                    RETURN_DATA.Add(new XElement("pay_info", "提货卡_退款"));
                    RETURN_DATA.Add(new XElement("payment", GetType(accobjlst.FirstOrDefault()?.AccType)));
                    string balance = string.Empty;
                    var cardId = string.Empty;
                    // pay_nd is passed whole as the card argument. When it contains ":", the text
                    // after the first ":" is passed as the password, so "1|6222:123" gives the
                    // card argument "1|6222:123" and the password "123".
                    if(pay_nd.Contains(":"))
                    {
                        cardId = pay_nd.Split(':')[1];
                    }

                    var xml_return = BalanceQuery(order_id, rec_device,  pay_nd, cardId);
                    XmlNode returnCode = xml_return.SelectSingleNode("/WU_ROOT/BODY/RETURN_DATA/return_code");
                    if (returnCode != null && returnCode.InnerText == "SUCCESS")
                    {
                        XmlNode moneynode = xml_return.SelectSingleNode("/WU_ROOT/BODY/RETURN_DATA/money");
                        if (moneynode != null)
                        {
                            balance = moneynode.InnerText;
                        }
                    }
                    RETURN_DATA.Add(new XElement("balance", balance));
                }
                else
                {
                    // Any non-zero result gives a remote-error document and calls VellelixValid
                    // with isupdate set.
                    doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>远程返回：" + errmsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    NoPay.Submit.Log("VellelixPosCard", "密钥更新");
                    VellelixValid(term, rec_organ, true);
                }
            }
            catch (Exception ex)
            {
                doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + oper) + "</MESSAGE></HEAD><BODY/></WU_ROOT>"); WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-VellelixPosCardError", doc.ToString());
            }
            XmlDocument mydoc = new XmlDocument();
            mydoc.LoadXml(doc.ToString());

            return mydoc;
        }

        /// <summary>
        /// Cancels an order with command 0x201 (513 decimal). It resends the encrypted account
        /// reply that Pay or Inquire cached under order_id + "_accinfo". The reply has an empty
        /// pay_nd and echoes money as given.
        /// </summary>
        public XmlDocument Cancel(string auth_type, string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_Id, int money)
        {
            XDocument doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement RETURN_DATA = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", RETURN_DATA));
            string oper = "";
            try
            {
                var term = "";
                if (type == "1")
                {
                    rec_organ = Organ;
                    term = PosID;
                }
                else
                {
                    term = rec_device;
                }
                // The credential is requested with rec_device even in mode "1". VellelixValid
                // returns the configured key regardless of its arguments.
                string credential = VellelixValid(rec_device, rec_organ);
                string devo = "";

                try
                {
                    int j = order_id.IndexOf(DateTime.Now.Year.ToString());
                    // devo uses order_id and the device id length, as in Pay but without the time
                    // suffix.
                    devo = order_id.Substring(rec_device.Length, j - rec_device.Length);
                }
                catch (Exception ex)
                {
                    devo = "";
                }

                HDR hdrObj = new HDR();
                hdrObj.Command = 0x201;
                hdrObj.PosType = 0;
                hdrObj.CorpID = this.CORP_ID;
                hdrObj.Organ = rec_organ;
                hdrObj.ShopType = 0;
                hdrObj.PosID = term;
                hdrObj.BillID = devo;
                hdrObj.ReceID = term;
                hdrObj.CurTime = System.DateTime.Now;
                hdrObj.Credential = credential;
                hdrObj.KeyID = "";
                hdrObj.Op = 0;
                string tmpHeaderXml = DesHelper.EncryptByBase64(hdrObj.StructToXmlString(hdrObj), BASE64_KEY, Encoding.Default);
                CardInfo cardInfo = new CardInfo();
                string tmpCardInfoXml = DesHelper.EncryptByBase64(cardInfo.StructToXmlString(cardInfo), BASE64_KEY, Encoding.Default);



                // The cached string goes out still encrypted, exactly as the earlier reply left
                // it. A missing entry makes ToString throw on null, which the catch reports as
                // "撤销内部错误".
                string tmpAccInfoXml = Common.DataCache.GetCache(order_id+"_accinfo").ToString();
                string integralInfo = string.Empty;
                string errmsg = string.Empty;
                int result = this.wuServiceSoapClient.VellelixPos(tmpHeaderXml, ref tmpCardInfoXml, ref tmpAccInfoXml, ref integralInfo, ref errmsg);
                WeixinPay.WeixinPayApiV3.Log.Info2("MicroPay-integralInfo-Cancel", integralInfo);
                if (result == 0)
                {
                    string headerXml = DesHelper.DecryptByBase64(tmpHeaderXml, BASE64_KEY, Encoding.Default);
                    XmlUtil xmlUtil = new XmlUtil();
                    // Only the first account's AccType from the decrypted reply is used, to choose
                    // the payment label.
                    HDR hdrinstruct = (HDR)xmlUtil.XmlStringToStruct(headerXml);
                    string accInfoXml = DesHelper.DecryptByBase64(tmpAccInfoXml, BASE64_KEY, Encoding.Default);
                    List<AccInfo> accobjlst = (List<AccInfo>)xmlUtil.XmlStringToStruct(accInfoXml);
                    RETURN_DATA.Add(new XElement("return_code", "SUCCESS"));
                    RETURN_DATA.Add(new XElement("MESSAGE", ""));
                    RETURN_DATA.Add(new XElement("order_id", order_id));
                    RETURN_DATA.Add(new XElement("pay_nd", ""));
                    RETURN_DATA.Add(new XElement("money_type", "CNY"));
                    RETURN_DATA.Add(new XElement("money", money.ToString()));
                    RETURN_DATA.Add(new XElement("pay_info", "提货卡_退款"));
                    RETURN_DATA.Add(new XElement("payment", GetType(accobjlst.FirstOrDefault()?.AccType)));
                }
                else
                {
                    doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>远程返回：" + errmsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    NoPay.Submit.Log("VellelixPosCard", "密钥更新");
                    // Any non-zero result gives a remote-error document and calls VellelixValid
                    // with isupdate set.
                    VellelixValid(term, rec_organ, true);
                }
            }
            catch (Exception ex)
            {
                doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>撤销内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + oper) + "</MESSAGE></HEAD><BODY/></WU_ROOT>"); WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-VellelixPosCardError", doc.ToString());
            }
            XmlDocument mydoc = new XmlDocument();
            mydoc.LoadXml(doc.ToString());

            return mydoc;
        }
        /// <summary>
        /// 终端验证
        /// </summary>
        /// <returns>成功返回验证密钥，否则抛出异常</returns>

        public string VellelixValid(string rec_device, string rec_organ,bool isupdate=false)
        {
            // The arguments and isupdate don't change the outcome: a configured key is returned as
            // is, and an empty one throws. When the key is missing, every operation therefore
            // fails before its service call.
            if (!string.IsNullOrEmpty(vellelixValidkey))
            {
                return vellelixValidkey;
            }
            throw new Exception("未找到终端验证信息！请配置终端加密字");
        }

        /// <summary>
        /// Turns a front-end result code into an exception. 0 returns normally, and any code not
        /// listed gets the generic unknown-code message. Several codes share a message: -2 with
        /// -20, and -10, -11, -13 and -14 with each other.
        /// </summary>
        public void CodeVerification(int code)
        {
            switch (code)
            {
                case 0: return;
                case -1: throw new Exception("前置机验证失败,数据格式错误！");
                case -2: throw new Exception("前置机验证失败,执行错误，请联系系统管理员！");
                case -3: throw new Exception("前置机验证失败,非本企业的终端！");
                case -4: throw new Exception("前置机验证失败,终端不存在!");
                case -5: throw new Exception("前置机验证失败,终端验证失败!");
                case -6: throw new Exception("前置机验证失败,操作员不存在或密码不正确！");
                case -10: throw new Exception("前置机配置不正确,请联系系统管理员！");
                case -11: throw new Exception("前置机配置不正确,请联系系统管理员！");
                case -12: throw new Exception("前置机加密锁读取失败，请联系系统管理员！");
                case -13: throw new Exception("前置机配置不正确,请联系系统管理员！");
                case -14: throw new Exception("前置机配置不正确,请联系系统管理员！");
                case -20: throw new Exception("前置机验证失败,执行错误，请联系系统管理员！");
                default: throw new Exception("前置机验证失败,未知消息，错误代码");
            }
        }

        /// <summary>
        /// True only when RETURN_DATA/return_code reads SUCCESS. The error documents built above
        /// have an empty BODY and so give false, and text that isn't XML throws from LoadXml.
        /// </summary>
        private bool IsBsinessSuccess(string xmlresult)
        {
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(xmlresult);
            XmlNode result = xml.SelectSingleNode("/WU_ROOT/BODY/RETURN_DATA/return_code");
            if (result == null)
            {
                return false;
            }
            return result.InnerText == "SUCCESS";
        }

        /// <summary>
        /// Reads RETURN_DATA/pay_nd from a result document and returns an empty string when the
        /// node is absent.
        /// </summary>
        private string Getpay_nd(string xmlresult)
        {
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(xmlresult);
            XmlNode result = xml.SelectSingleNode("/WU_ROOT/BODY/RETURN_DATA/pay_nd");
            if (result == null)
            {
                return "";
            }
            return result.InnerText;
        }

        /// <summary>
        /// Chooses the payment label by AccType. 1 uses PayName and 2 uses CoupName when they are
        /// not blank, with 提货卡 and 代金券 as fallbacks. 4 uses VipPayName when it is set. Null, any
        /// other value, and 4 without VipPayName give 提货卡. The int? parameter makes this a separate
        /// overload from object.GetType().
        /// </summary>
        private string GetType(int? type)
        {
            string _type = "提货卡";
            switch (type)
            {
                case 1:
                    _type = "提货卡";
                    if (!string.IsNullOrWhiteSpace(PayName))
                    {
                        _type = PayName;
                    }
                    break;
                case 2:
                    _type = "代金券";
                    if (!string.IsNullOrWhiteSpace(CoupName))
                    {
                        _type = CoupName;
                    }
                    break;
                case 4:
                    if (!string.IsNullOrWhiteSpace(VipPayName))
                    {
                        _type = VipPayName;
                    }
                    break;
            }

            return _type;
        }
    }
}
