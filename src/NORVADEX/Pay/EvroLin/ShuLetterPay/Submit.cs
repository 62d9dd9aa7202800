/*
 * Sends signed pay, refund and order-query requests to a payment platform and turns each reply
 * into a WU_ROOT XML document for the caller. The constructor decrypts store settings. It picks
 * mchtNo for one store and writes the signing key path and password into SignUtil's static
 * members, which every later request relies on. Pay and Refund build a sorted parameter set from
 * BaseParams, sign it and send it to req_url plus "oper". They base64-decode the reply's
 * encryptData, deserialize it as RequestRoot and then use Query to poll until the result is
 * settled. Inquire runs Query once and maps the order state onto the caller's record; Cancel sends
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Xml;
using System.Xml.Linq;
using Common;
using Common.Enums;
using Newtonsoft.Json;
using PayBLL;
using NORVADEX.Pay.EvroLin.NoPay;
using NORVADEX.Pay.EvroLin.PayRecord;
using NORVADEX.Pay.EvroLin.ShuLetterPay.Model;
using NORVADEX.Pay.EvroLin.WeixinPay.WeixinPayApiV3;
using Utils;
namespace NORVADEX.Pay.EvroLin.ShuLetterPay
{
  /// <summary>
  /// One instance serves one store: the constructor fixes mchtNo from its rec_organ argument, and
  /// every request built through BaseParams carries that value along with clientId and secret.
  /// </summary>
  public   class Submit
    {
        /// <summary>
        /// 平台商商户号
        /// </summary>
        string mchtNo { set; get; }
        /// <summary>
        /// 平台商请求api
        /// </summary>
        string req_url { set; get; }
        /// <summary>
        /// 平台商api调用凭证
        /// </summary>
        string secret { set; get; }
        /// <summary>
        /// 平台商开发者client_Id
        /// </summary>
        string clientId { set; get; }
 
        /// <summary>
        /// Decrypts the store settings with this machine's MAC address as key, so the file only
        /// opens on the machine it was made for.
        /// </summary>
        public Submit(string filename, string rec_organ)
        {
            XElement config = null;
            try
            {
                config = FileEncrypt.DecryptFile(filename, GetSystemInfo.GetMacAddress());
                // When decryption yields null the block is skipped, every setting stays null and
                // the constructor returns without error; requests built afterwards carry null
                // clientId, secret and mchtNo.
                if (config!=null)
                {
                    // The ?. operator turns a missing secret, req_url or clientId element into
                    // null instead of an exception, so these settings are optional as far as
                    // loading goes.
                    secret = config.Element("secret")?.Value.Trim();
                    req_url = config.Element("req_url")?.Value.Trim();
                    clientId = config.Element("clientId")?.Value.Trim();
                    // privateKeyPath is relative to the application base directory.
                    SignUtil.privateKeyPath= AppDomain.CurrentDomain.BaseDirectory + config.Element("privateKeyPath")?.Value.Trim();                  
                    // SignUtil's members are set through the type, so they are static and shared
                    // by every Submit in the process; building a second instance from another
                    // settings file replaces the signing key the first one uses.
                    SignUtil.privateKeyPassword = config.Element("privateKeyPassword")?.Value.Trim();
                    // Picks the first entry whose Code matches the store; a missing CodeRelation
                    // element throws and is rewrapped below.
                    CodeRelation codeRelation = JsonConvert.DeserializeObject<List<CodeRelation>>(config.Element("CodeRelation").Value.Trim()).FirstOrDefault(x => x.Code == rec_organ);
                    if (codeRelation==null)
                    {
                        throw new Exception("未找到对应门店的匹配信息,请检查");
                    }
                    // Only mchtNo comes from the matched entry: with entries for codes "A" and
                    // "B", rec_organ "B" sends the mchtNo of the "B" entry, and if two entries
                    // share a code the earlier one wins.
                    mchtNo = codeRelation.mchtNo;
                }
            }
            catch (Exception ex)
            {
                // Every load failure surfaces as one exception with the inner messages appended.
                throw new Exception("加载配置出错,请检查" + ex.Message + ex.InnerException?.Message);
            }
           
         
        }
       
        /// <summary>
        /// money is in cents; the request sends yuan and the reply amount is scaled back to cents.
        /// </summary>
        public XmlDocument Pay(string order_id, string subject, decimal money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            // The document starts as an empty HEAD plus BODY/RETURN_DATA; success branches fill
            // RETURN_DATA in place, while failure branches and the catch block swap in a fresh
            // document with TYPE, CODE, TITLE and MESSAGE in HEAD.
            XDocument XDocument_ = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement RETURN_DATA = new XElement("RETURN_DATA");
            XDocument_.Root.Add(new XElement("BODY", RETURN_DATA));
               // log keeps the raw HTTP reply so failure documents and the catch block can include
               // it; it stays empty when an error happens before the request is sent.
               string log = string.Empty;
            try
            {
               // SortedDictionary.Add throws on a duplicate key, so none of the fields added below
               // may repeat a BaseParams key such as clientId or reqTime.
               SortedDictionary<string, string> datas = BaseParams();
                datas.Add("service", "ebapOrdPay0007");
                // order_id doubles as the request serial; Query later sends it as origReqSsn to
                // find this same order.
                datas.Add("reqSsn" , order_id);
                datas.Add("token", auth_code);
                datas.Add("validTime", "60");
                // Cents to yuan, e.g. 1250 becomes 12.5.
                datas.Add("orderAmt", (money / (decimal)100.00).ToString());
                datas.Add("orderDesc", subject);
                datas.Add("mchtStaffId", rec_man);
                // A random 8-hex-character terminal ID per request; rec_device is not sent.
                datas.Add("mchtTermId",  Guid.NewGuid().ToString().Replace("-","").Substring(0,8) );
                // lst is passed by ref to the helper, and the goods ids left in it decide which
                // items appear in goodsDetail.
                List<PostGoods> lst = new List<PostGoods>();
                string ActGoods = pr.ActGoods;
                GoodSHelper gHelper = new GoodSHelper();
                // Goods detail is sent only when the helper accepts the goods list, and only for
                // items it returned in lst.
                if (gHelper.Isup(goods_info, ActGoods,ref lst))
                {
                    List<YGoodsInfo> goods = JsonConvert.DeserializeObject<List<YGoodsInfo>>(goods_info);   
              
                    List<goodsDetail> goodinfos = new List<goodsDetail>();
                    goods.ToList().ForEach(x =>
                    {
                        // Goods are matched by goods_id only; an item absent from lst is dropped,
                        // and each matching entry in goods_info is sent, repeats included.
                        if (lst.Exists(a=>a.goods_id==x.goods_id))
                        {
                            // Convert.ToInt32 rounds a fractional quantity to the nearest whole
                            // number with ties to even, so 2.5 sends "2" and 2.6 sends "3"; price
                            // goes out through ToString as stored, with no scaling.
                            goodinfos.Add(new goodsDetail()
                            {
                                goodsNo = x.goods_id,
                                goodsName = x.goods_name,
                                goodsNum = Convert.ToInt32(x.quantity * 10000 / 10000).ToString(),
                                goodsPrice = x.price.ToString(),
                                goodsBody = subject

                            });
                        }
                       
                    });
                    // The goods list becomes one JSON string parameter, so it is signed like any
                    // other field.
                    string goodsDetail = JsonConvert.SerializeObject(goodinfos);
                    datas.Add("goodsDetail", goodsDetail);
                }
                // The signature covers every field added so far, so all fields must be added
                // before this and signature itself after.
                string signature = SignUtil.GetsignSHA256WithRSA(datas);
                datas.Add("signature", signature);
                // data already includes the signature, and the same string is masked for logging
                // and then sent.
                string data = SignUtil.ParseDictionary(datas);

                // secret is part of the request, so it is masked before logging.
                string logData = string.IsNullOrEmpty(secret) ? data : data.Replace(secret, "******");
                NoPay.Submit.Log("ShuLetterPay", order_id + "======支付报文：" + logData);

                // The pay call goes to the "oper" path while Query uses "info"; the reply is JSON
                // whose encryptData field holds base64 text, and a missing field throws
                // KeyNotFoundException, which the catch block turns into an internal-error
                // document.
                log = HtptHeleper.HttpGet(this.req_url + "oper", data);
                Dictionary<string, object> res = JsonConvert.DeserializeObject<Dictionary<string, object>>(log);
                string resData = res["encryptData"].ToString();
                resData = SignUtil.base64Decode(resData);

                NoPay.Submit.Log("ShuLetterPay", order_id + "======支付响应：" + resData);

                // RequestRoot supplies respCode, orderState, respSsn, payAmt and respMsg for the
                // branches below.
                RequestRoot resultInfo = JsonConvert.DeserializeObject<RequestRoot>(resData);
                // Last four digits of respCode that mean the result is not final yet; Query polls
                // on these same codes.
                List<string> cuowus = new List<string>() { "0010", "0011", "0012", "0020", "0021", "0022", "0045", "0002" };
                // A respCode that is null or shorter than four characters throws here and ends in
                // the catch block; for a ten-character code such as "0100000045" the tail is
                // "0045", which counts as pending.
                string respCodeTail= resultInfo.respCode.Substring(resultInfo.respCode.Length - 4);
                // Success needs both the all-zero response code and order state 00.
                if (resultInfo.respCode == "0000000000" && resultInfo.orderState == "00")
                {
                    RETURN_DATA.Add(new XElement("return_code", "SUCCESS"));
                    RETURN_DATA.Add(new XElement("MESSAGE", ""));                   
                    RETURN_DATA.Add(new XElement("order_id", order_id));
                    RETURN_DATA.Add(new XElement("pay_nd", resultInfo.respSsn));
                    RETURN_DATA.Add(new XElement("money_type", "CNY"));
                    // Decimal multiplication keeps the reply's decimal places, so a payAmt of
                    // "12.50" is written as "1250.00" rather than "1250".
                    RETURN_DATA.Add(new XElement("money", (Convert.ToDecimal(resultInfo.payAmt) * 100).ToString()));
                    RETURN_DATA.Add(new XElement("pay_info", "蜀信e_支付"));
                    RETURN_DATA.Add(new XElement("payment", "蜀信支付"));
                }
                else if (cuowus.Contains(respCodeTail) || resultInfo.respCode == "0000000000")
                {
                    // The platform serial from the first reply identifies the order for polling;
                    // with isFor true, Pay can block here for the whole polling window before it
                    // returns.
                    RequestRoot resultInf = Query(order_id, resultInfo.respSsn, true);
                    if (resultInf.respCode == "0000000000" && resultInf.orderState == "00")
                    {
                        RETURN_DATA.Add(new XElement("return_code", "SUCCESS"));
                        RETURN_DATA.Add(new XElement("MESSAGE", ""));
                        RETURN_DATA.Add(new XElement("order_id", order_id));
                        // After polling, the platform serial number is read from origRespSsn
                        // rather than respSsn.
                        RETURN_DATA.Add(new XElement("pay_nd", resultInf.origRespSsn));
                        RETURN_DATA.Add(new XElement("money_type", "CNY"));
                        RETURN_DATA.Add(new XElement("money", (Convert.ToDecimal(resultInf.payAmt) * 100).ToString()));
                        RETURN_DATA.Add(new XElement("pay_info", "蜀信e_支付"));
                        RETURN_DATA.Add(new XElement("payment", "蜀信支付"));
                    }
                    else
                    {
                        // Failure replaces the whole document, so RETURN_DATA added earlier is
                        // dropped.
                        XDocument_ = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付失败</TITLE><MESSAGE>远程返回：" + resultInf.respMsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        // The failure document and the raw reply are logged together as an error.
                        Log.Error2("MicroPay-ShuLetterPay", XDocument_.ToString() + log);
                    }
                }
                else
                {
                    // Any respCode whose last four digits are not in the pending list, and which
                    // is not all zeros, fails at once without a query.
                    XDocument_ = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付失败</TITLE><MESSAGE>远程返回：" + resultInfo.respMsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    Log.Error2("MicroPay-ShuLetterPay", XDocument_.ToString() + log);
                }
      

              


                // Logged only when no exception was raised, after whichever branch ran.
                NoPay.Submit.Log("ShuLetterPay", order_id + "支付响应：" + resData);
            }
            catch (Exception ex)
            {
                // SecurityElement.Escape turns characters such as < and & into entities, so
                // exception text and the raw reply can sit inside MESSAGE and the document still
                // parses.
                XDocument_ = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + log) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                Log.Error2("MicroPay-ShuLetterPay", XDocument_.ToString());
            }
            // The XDocument is serialized and reparsed into an XmlDocument, the type callers
            // receive.
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(XDocument_.ToString());
            return xml;
        }
        /// <summary>
        /// Makes one Query request with pay_nd as the platform serial, writes the state into
        /// pr.Stt, and records most states through PayLogHelper before building the reply document.
        /// </summary>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ, ref QueryRecord pr)
        {
            XDocument XDocument_ = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement RETURN_DATA = new XElement("RETURN_DATA");
            XDocument_.Root.Add(new XElement("BODY", RETURN_DATA));
            string log = string.Empty;  
            try
            {
                RequestRoot resultInfo = Query(order_id, pay_nd, false);
                //三方订单状态：10处理中 00交易成功 11交易失败 09待支付 01交易关闭 02交易关冲正成功 03交易关闭已支付 12交易超时
                switch (resultInfo.orderState)
                {
                    // orderState "10", and any value not listed, matches no case, so pr.Stt keeps
                    // whatever the caller passed in.
                    case "00":
                        pr.Stt = Enum_PayStatuss.SUCCESS;                                            
                        // UpdateOrderstate runs before the reply document is built; if it throws,
                        // pr.Stt is already changed but the caller gets an internal-error
                        // document.
                        new PayLogHelper().UpdateOrderstate(order_id, pr.Stt);
                        break;
                    // States 11 and 12 set pr.Stt like the others but write nothing through
                    // PayLogHelper.
                    case "11":
                    case "12":
                        pr.Stt = Enum_PayStatuss.失败;
                        break;                  
                    case "01":
                    case "03":
                        pr.Stt = Enum_PayStatuss.退款;
                        new PayLogHelper().UpdateOrderstate(order_id, pr.Stt);
                        break;
                    case "02":
                        pr.Stt = Enum_PayStatuss.已撤销;
                        new PayLogHelper().UpdateOrderstate(order_id, pr.Stt);
                        break;
                    case "09":                  
                        pr.Stt = Enum_PayStatuss.已关闭;
                        new PayLogHelper().UpdateOrderstate(order_id, pr.Stt);
                        break;
                    case "13":
                        pr.Stt = Enum_PayStatuss.BLEND;
                        new PayLogHelper().UpdateOrderstate(order_id, pr.Stt);
                        break;
                }
                // Inquiry reports success only when the order is in state 00; any other state,
                // refunded or closed included, yields a failure document.
                if (resultInfo.respCode == "0000000000" && resultInfo.orderState == "00")
                {
                    RETURN_DATA.Add(new XElement("return_code", "SUCCESS"));
                    RETURN_DATA.Add(new XElement("MESSAGE", ""));                  
                    RETURN_DATA.Add(new XElement("order_id", order_id));
                    // After a query, the platform serial is read from origRespSsn.
                    RETURN_DATA.Add(new XElement("pay_nd", resultInfo.origRespSsn));
                    RETURN_DATA.Add(new XElement("money_type", "CNY"));
                    // The same decimal scaling as in Pay applies, so "8.00" becomes "800.00".
                    RETURN_DATA.Add(new XElement("money", (Convert.ToDecimal(resultInfo.payAmt) * 100).ToString()));
                    RETURN_DATA.Add(new XElement("pay_info", "蜀信e_退款"));
                    RETURN_DATA.Add(new XElement("payment", "蜀信支付"));

                }
                else
                {              
                    // The switch above has already updated pr.Stt and the order log, so a failure
                    // document here does not mean the state went unrecorded.
                    XDocument_ = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询失败</TITLE><MESSAGE>远程返回：" + resultInfo.respMsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    Log.Error2("MicroPay-ShuLetterPay", XDocument_.ToString() + log);
                }
            }

            catch (Exception ex)
            {
                XDocument_ = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + log) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                Log.Error2("MicroPay-ShuLetterPay", XDocument_.ToString());
            }
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(XDocument_.ToString());
            return xml;

        }
        /// <summary>
        /// refund_fee is in cents; money is not used in the request.
        /// </summary>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            XDocument XDocument_ = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement RETURN_DATA = new XElement("RETURN_DATA");
            XDocument_.Root.Add(new XElement("BODY", RETURN_DATA));

            string log = string.Empty;
            try
            {
                // Refund uses the same base fields, so mchtNo is the store chosen when this
                // instance was built.
                SortedDictionary<string, string> datas = BaseParams();
                datas.Add("service", "ebapOrdRefund0001");
                // Cents to yuan, e.g. a refund_fee of 350 is sent as 3.5.
                datas.Add("orderAmt", (Convert.ToDecimal(refund_fee) / (decimal)100.00).ToString());
                datas.Add("orderDesc", "商品退款");
                // The refund request uses pay_nd both as its own request serial and as the
                // original response serial.
                datas.Add("reqSsn", pay_nd);
                datas.Add("origRespSsn", pay_nd);
                string signature = SignUtil.GetsignSHA256WithRSA(datas);
                datas.Add("signature", signature);
                string data = SignUtil.ParseDictionary(datas);

                // The refund goes to the same "oper" path as Pay, and its reply is unpacked the
                // same way.
                log = HtptHeleper.HttpGet(req_url + "oper", data);
                Dictionary<string, object> res = JsonConvert.DeserializeObject<Dictionary<string, object>>(log);
                string resData = res["encryptData"].ToString();
                resData = SignUtil.base64Decode(resData);
                NoPay.Submit.Log("ShuLetterPay", order_id + "======退款响应：" + resData);
                // Only origRespSsn, custRefundAmt and respMsg are read from this reply, and only
                // after the query below decides the outcome.
                RequestRoot resultInfo = JsonConvert.DeserializeObject<RequestRoot>(resData);
                // Refund outcome is judged by a polled query reaching state 02, not by the refund
                // reply itself.
                RequestRoot resultInf = Query(order_id, pay_nd, true);
                // Success needs the polled order in state 02; any other state, including 00,
                // yields a failure document even if the refund reply itself reported success.
                if (resultInf.respCode == "0000000000" && resultInf.orderState == "02")
                {
                    RETURN_DATA.Add(new XElement("return_code", "SUCCESS"));
                    RETURN_DATA.Add(new XElement("MESSAGE", ""));
                   
                    RETURN_DATA.Add(new XElement("order_id", order_id));
                    // pay_nd and money come from the refund reply, not the query; custRefundAmt is
                    // scaled by 100 the same way, so "3.50" becomes "350.00".
                    RETURN_DATA.Add(new XElement("pay_nd", resultInfo.origRespSsn));
                    RETURN_DATA.Add(new XElement("money_type", "CNY"));
                    RETURN_DATA.Add(new XElement("money", (Convert.ToDecimal(resultInfo.custRefundAmt) * 100).ToString()));
                    RETURN_DATA.Add(new XElement("pay_info", "蜀信e_退款"));
                    RETURN_DATA.Add(new XElement("payment", "蜀信支付"));

                }
                else
                {                  
                    // The decision came from the query, but the message shown is the refund
                    // reply's respMsg.
                    XDocument_ = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款失败</TITLE><MESSAGE>远程返回：" + resultInfo.respMsg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    Log.Error2("MicroPay-ShuLetterPay", XDocument_.ToString());
                }
            }
            catch (Exception ex)
            {
                XDocument_ = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + log) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                Log.Error2("MicroPay-ShuLetterPay", XDocument_.ToString());
            }
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(XDocument_.ToString());
            return xml;
        }
        /// <summary>
        /// Returns an empty success-shaped document without calling the platform.
        /// </summary>
        public XmlDocument Cancel(string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_Id, int money)
        {
            // Cancel returns just the skeleton: BODY holds an empty RETURN_DATA with no
            // return_code element.
            XDocument XDocument_ = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement RETURN_DATA = new XElement("RETURN_DATA");
            XDocument_.Root.Add(new XElement("BODY", RETURN_DATA));
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(XDocument_.ToString());
            return xml;
        }
        /// <summary>
        /// With isFor, polls up to LMPollingTimes attempts (default 45) at 2-second intervals,
        /// about 90 seconds by default; otherwise makes one request.
        /// </summary>
        RequestRoot Query(string orderno, string origRespSsn, bool isFor = false)
        {
            
                // One attempt by default; only polling mode reads the configured count.
                int times = 1;
            if (isFor)
            {
                string LMPollingTimes = System.Configuration.ConfigurationManager.AppSettings["LMPollingTimes"];
                // An empty or missing setting gives 45. A setting such as "20" gives 20 attempts,
                // up to about 40 seconds, and a non-numeric value throws FormatException before
                // any request. A setting of 0 or less skips the loop and returns the empty
                // RequestRoot created below.
                times = Convert.ToInt32(string.IsNullOrEmpty(LMPollingTimes) ? "45" : LMPollingTimes);
            }

            SortedDictionary<string, string> datas = BaseParams();
            datas.Add("service", "ebapOrdQry0005");
            // Appends one random digit 0-8 (the upper bound of Next is exclusive) so the query
            // serial differs from the order serial.
            datas.Add("reqSsn", orderno+new Random().Next(0,9).ToString());
            // origRespSsn comes from the caller: the first reply's respSsn in Pay, pay_nd in
            // Inquire and Refund.
            datas.Add("origRespSsn", origRespSsn);
            datas.Add("origReqSsn", orderno);
            // The signature and request body are built once and reused unchanged on every poll, so
            // reqTime stays that of the first attempt.
            string signature = SignUtil.GetsignSHA256WithRSA(datas);
            datas.Add("signature", signature);         
            // Starting with an empty object means Query returns a non-null value even when the
            // loop never runs.
            RequestRoot resultInfo = new RequestRoot();
            string resData = "";
            string data = SignUtil.ParseDictionary(datas);
            try
            {               
                // The post-decrement runs the body exactly times times: 3 gives three attempts,
                // with times at 2, 1 and 0 inside.
                while (times-- > 0)
                {
                    string responseText = HtptHeleper.HttpGet(req_url + "info", data);
                    Dictionary<string, object> res = JsonConvert.DeserializeObject<Dictionary<string, object>>(responseText);
                    resData = res["encryptData"].ToString();
                    resData = SignUtil.base64Decode(resData);

                    NoPay.Submit.Log("ShuLetterPay", orderno + "---" + origRespSsn + "======查询响应：" + resData);
                    //应答码格式定义：
                    //前2位标识错误信息类型，00为交易处理成功标识，01为系统类错误、02为业务类错误
                    //第三位标识平台，1为晋享e支付平台；2为蜀信e支付平台；3为新e支付平台；4为翼交易。由于双平台接入方式均为MAS，故业务类错误均按平台1定义
                    //第四位标识是上送错误还是应答错误，0为上送错误，1为应答错误
                    //后六位标识具体错误信息
                    
                    List<string> cuowus = new List<string>() {"0010", "0011", "0012", "0020", "0021", "0022", "0045","0002" };                   
                    
                    resultInfo = JsonConvert.DeserializeObject<RequestRoot>(resData);
                    // A null or too-short respCode throws here, which the catch below logs and
                    // rethrows to the caller.
                    string code= resultInfo.respCode.Substring(resultInfo.respCode.Length - 4);
                    // Keeps polling on a pending code or on order state 10; any other result
                    // ends the loop.
                    if (cuowus.Contains(code) || resultInfo.orderState=="10")
                    {                      
                        // The wait also follows the last attempt, so a result still pending when
                        // attempts run out is returned about two seconds after it arrived.
                        System.Threading.Thread.Sleep(2000);
                    }
                    else
                    {
                       // times reaches -1, which stops the while condition on the next check.
                       times =-1;
                    }
                }
            }
            catch (Exception ex)
            {
                // resData holds the most recent reply text reached, or stays empty if the first
                // request failed.
                NoPay.Submit.Log("查询异常", "异常：" + ex.InnerException?.Message + ex.Message + orderno + "响应：" + resData);
                // Rethrowing with throw ex resets the stack trace to this line.
                throw ex;
            }

            // The returned reply may still be pending; callers decide on respCode and orderState
            // themselves.
            return resultInfo;
        }
        /// <summary>
        /// Common fields for every request; secret is sent and signed along with the rest.
        /// </summary>
        public SortedDictionary<string, string> BaseParams()
        {
            // Keys enumerate in the order of the default string comparer, which fixes the field
            // order seen by the signing and query-string helpers.
            SortedDictionary<string, string> keyValues = new SortedDictionary<string, string>();
            keyValues.Add("clientId", this.clientId);
            keyValues.Add("secret", this.secret);
            keyValues.Add("mchtNo", this.mchtNo);
            // Local time, formatted as yyyyMMddHHmmss.
            keyValues.Add("reqTime", DateTime.Now.ToString("yyyyMMddHHmmss"));
            // The algorithm name travels in the request itself and is signed along with the other
            // base fields.
            keyValues.Add("signAlgorithm", "SHA256WithRSA");
            return keyValues;
        }       
        /// <summary>
        /// 支付平台类型
        /// </summary>
        /// <param name="payType"></param>
        /// <returns></returns>
        private string GetPayType(string payType)
        {
            // A payType matching no case, or null, returns "未知".
            string res = "未知";
            switch (payType)
            {
                case "pay.wechat.micropay":
                    res = "微信";
                    break;
                case "pay.alipay.micropay":
                    res="支付宝";
                    break;
                case "pay.jdpay.micropay":
                    res = "京东";
                    break;
                case "pay.qq.micropay":
                    res = "QQ钱包";
                    break;
                case "pay.unionpay.micropay":
                    res = "银联";
                    break;
                case "pay.bestpay.micropay":
                    res = "翼支付";
                    break;
                case "pay.shiming.micropay":
                    res = "会员卡";
                    break;           
            }
            return res;
        }
    }
}
