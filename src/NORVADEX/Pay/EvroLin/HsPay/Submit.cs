/*
 * Runs scanned-code payment operations against a remote gateway. The constructor loads per-store
 * settings from an encrypted file. Pay, Inquire, Cancel and Refund each build a parameter
 * dictionary, pass it to doRequest, and turn the verified reply into an XmlDocument. doRequest
 * signs the sorted parameters with the store key, posts them through Tools.PostMoths, and checks
 * the reply signature the same way before returning it. All four operations share URL, inscd,
 * mchntid and Key, so the constructor must have found a matching store entry or each operation
 * returns a failure document. Each result is a WU_ROOT/BODY/RETURN_DATA document with return_code
 * and MESSAGE, plus pay_nd and one element per reply field when the gateway answered.
 */
using static NORVADEX.Pay.EvroLin.HsPay.Entity;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Utils;
using System.Xml.Linq;
using System.Xml;
using NORVADEX.Pay.EvroLin.PayRecord;
using System.Data;
namespace NORVADEX.Pay.EvroLin.HsPay
{
    public class Submit
    {
        /// <summary>
        /// Gateway base address. doRequest posts to it with its url argument appended, and every
        /// call in this class passes that argument as empty.
        /// </summary>
        string URL;
        string inscd;
        /// <summary>
        /// Taken from the top-level inscd element of the settings file. Unlike mchntid and Key, it
        /// is shared by every store entry.
        /// </summary>
        string mchntid;
        string Key;

        /// <summary>
        /// Parsed store entries from the settings file. The field is kept so failure messages can
        /// include it, and it stays null if the JSON never parsed.
        /// </summary>
        List<Relations> Relations;

        /// <summary>
        /// Decrypts the settings file with this machine's MAC address as the key input, then
        /// selects the entry for the given organ. A missing element, bad JSON, a decryption error
        /// or an unknown organ is caught here rather than thrown. The object is still built, and
        /// the problem surfaces later as a failure document from whichever operation is called.
        /// </summary>
        public Submit(string filename,string organ) 
        {
            XElement xelem = null;
            try
            {
                xelem = FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
                // URL, inscd and Relations must all be present and non-blank. If any is missing,
                // the constructor returns early without logging and leaves mchntid and Key null.
                if (
                    xelem.Element("URL") == null
                    || string.IsNullOrEmpty(xelem.Element("URL").Value.Trim())
                    || xelem.Element("inscd") == null
                    || string.IsNullOrEmpty(xelem.Element("inscd").Value.Trim())

                    || xelem.Element("Relations") == null
                    || string.IsNullOrEmpty(xelem.Element("Relations").Value.Trim())
                    )
                {
                    return;
                }
                URL = xelem.Element("URL").Value.Trim();
                inscd = xelem.Element("inscd").Value.Trim();

                // The Relations element holds a JSON array. Each entry supplies the organ, mchntid
                // and Key read below.
                Relations = JsonConvert.DeserializeObject<List<Relations>>(xelem.Element("Relations").Value.Trim());

                // The first entry whose organ equals the argument exactly is used, and any later
                // duplicates are ignored.
                Relations rel = Relations.FirstOrDefault(t => t.organ == organ);
                if (rel == null)
                {
                    // Thrown only to reach the catch below. The object is left with null mchntid
                    // and Key, so every operation later fails its first check.
                    throw new Exception("找不到门店对应的配置，请修改配置");
                }
                mchntid = rel.mchntid;
                Key = rel.Key;
            }
            catch (Exception ex) 
            { 
                // If deserialization itself failed, Relations is still null and nothing is printed
                // after "Relations:".
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("HsPayerror", ex.Message+"----Relations:"+Relations?.ToString()+"----"+ex.ToString());
            }

        }

        /// <summary>
        /// Sends a purchase request (busicd PURC) for the scanned auth_code and maps the gateway's
        /// respcd to return_code. 00 gives SUCCESS, 09 gives USER_PAYING, and any other code gives
        /// FAIL with the gateway's errorDetail as MESSAGE.
        /// </summary>
        public XmlDocument Pay(string order_id, string subject, int money, int discountableMoney, string auth_type, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info)
        {
            XDocument xdoc = null;
            // Every operation builds this same skeleton. HEAD carries only namespace declarations,
            // and all result data goes into RETURN_DATA under BODY.
            xdoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'/></WU_ROOT>");
            XElement retele = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", retele));
            try
            {
                // Reached when the constructor found no usable store entry. The message masks the
                // key as *** and is turned into a FAIL document by the catch below.
                if (string.IsNullOrEmpty(Key)||string.IsNullOrEmpty(mchntid))
                {
                    throw new Exception("找不到门店对应的配置，请修改配置。"+$"mchntid={mchntid}.Key={(string.IsNullOrEmpty(Key) ? "" : "***")}--.Relations={Relations?.ToString()}");
                }
                // Keys must be unique because Dictionary.Add throws on duplicates. doRequest sorts
                // by key before signing, so the order of these Add calls does not affect the
                // signature.
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("version", "2.3.5");
                dic.Add("signType", "SHA256");
                dic.Add("charset", "utf-8");
                dic.Add("orderNum", order_id);
                dic.Add("txndir", "Q");
                dic.Add("busicd", "PURC");
                dic.Add("inscd", inscd);
                dic.Add("mchntid", mchntid);
                dic.Add("terminalid", rec_organ);
                // Optional fields are left out rather than sent empty, which also keeps them out
                // of the signed text.
                if (!string.IsNullOrEmpty(rec_man))
                {
                    dic.Add("operatorid", rec_man);
                }
                // The amount is sent as a 12-digit zero-padded string; for example, 1250 becomes
                // 000000001250.
                dic.Add("txamt", money.ToString().PadLeft(12, '0'));
                if (!string.IsNullOrEmpty(goods_info))
                {
                    // goods_info is a JSON array with quantity, goods_id, price and goods_name per
                    // item. It is reshaped into goodsList entries and sent as one nested JSON
                    // string, which is signed as plain text like any other value.
                    List<goodsInfo> g = JsonConvert.DeserializeObject<List<goodsInfo>>(goods_info);
                    List<goodsList> gs = new List<goodsList>();
                    foreach (var i in g)
                    {
                        goodsList gl = new goodsList();
                        gl.goodsNum = i.quantity.ToString();
                        gl.goodsId = i.goods_id;
                        // Item prices come in as decimal strings and are scaled by 100, e.g.
                        // "12.5" becomes "1250". The scaled value is computed in decimal and printed
                        // with no decimal places.
                        gl.price = (Convert.ToDecimal(i.price)*100).ToString("0");
                        gl.goodsName = i.goods_name;
                        gs.Add(gl);
                    }
                    // The item list exists only when goods_info was supplied, so an empty or null
                    // goods_info sends no goodsList key.
                    dic.Add("goodsList", JsonConvert.SerializeObject(gs));
                }
                dic.Add("scanCodeId", auth_code);
                if (!string.IsNullOrEmpty(subject))
                {
                    dic.Add("subject", subject);
                }
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("HsPay", "request-----" + order_id + "----" + JsonConvert.SerializeObject(dic));

                // doRequest throws on a transport error or a signature mismatch, and both cases
                // land in the catch below.
                var r = doRequest(dic, "");
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("HsPay", "response-----" + order_id + "----" + JsonConvert.SerializeObject(r));
                // A null or empty reply gives a generic FAIL with no pay_nd.
                if (r != null && r.Count > 0)
                {
                    // respcd, orderNum and, on the failure branch, errorDetail are read with the
                    // indexer. A verified reply missing any of them throws KeyNotFoundException
                    // and becomes a FAIL document through the catch.
                    if (r["respcd"].ToString() == "00")
                    {

                        retele.Add(new XElement("return_code", "SUCCESS"));
                        retele.Add(new XElement("MESSAGE", "交易成功"));
                        retele.Add(new XElement("pay_nd", r["orderNum"].ToString()));
                        // A reply without chcd simply skips this line.
                        if (r.ContainsKey("chcd") && r["chcd"] != null)
                        {
                            // payment holds a display name for the channel code. An unrecognised
                            // code still adds the element, but with empty text.
                            retele.Add(new XElement("payment", TypeName(r["chcd"].ToString())));
                        }
                        // Every reply field, respcd and orderNum included, is copied as a child
                        // element named after its key. A key that is not a valid XML name throws
                        // and is reported through the catch.
                        foreach (var item in r)
                        {
                            retele.Add(new XElement(item.Key, item.Value));
                        }
                        // The LINQ to XML tree is turned into the returned XmlDocument by
                        // serializing it to text and parsing it again.
                        XmlDocument xdoc1 = new XmlDocument();
                        xdoc1.LoadXml(xdoc.ToString());
                        return xdoc1;
                    }
                    else if (r["respcd"].ToString() == "09")
                    {
                        // respcd 09 is reported as USER_PAYING rather than FAIL and keeps pay_nd
                        // and all reply fields.
                        retele.Add(new XElement("return_code", "USER_PAYING"));
                        retele.Add(new XElement("MESSAGE", "等待支付"));
                        retele.Add(new XElement("pay_nd", r["orderNum"].ToString()));
                        if (r.ContainsKey("chcd") && r["chcd"] != null)
                        {
                            retele.Add(new XElement("payment", TypeName(r["chcd"].ToString())));
                        }
                        foreach (var item in r)
                        {
                            retele.Add(new XElement(item.Key, item.Value));
                        }
                        XmlDocument xdoc1 = new XmlDocument();
                        xdoc1.LoadXml(xdoc.ToString());
                        return xdoc1;
                    }
                    else
                    {
                        retele.Add(new XElement("return_code", "FAIL"));
                        // The gateway's errorDetail becomes MESSAGE, so the caller sees the
                        // gateway's own failure text.
                        retele.Add(new XElement("MESSAGE", r["errorDetail"].ToString()));
                        retele.Add(new XElement("pay_nd", r["orderNum"].ToString()));
                        if (r.ContainsKey("chcd") && r["chcd"] != null)
                        {
                            retele.Add(new XElement("payment", TypeName(r["chcd"].ToString())));
                        }
                        foreach (var item in r)
                        {
                            retele.Add(new XElement(item.Key, item.Value));
                        }

                        XmlDocument xdoc1 = new XmlDocument();
                        xdoc1.LoadXml(xdoc.ToString());
                        return xdoc1;
                    }

                }
                else
                {
                    // Reached when the gateway reply parsed to an empty dictionary.
                    retele.Add(new XElement("return_code", "FAIL"));
                    retele.Add(new XElement("MESSAGE", "交易失败"));
                    XmlDocument xdoc1 = new XmlDocument();
                    xdoc1.LoadXml(xdoc.ToString());
                    return xdoc1;
                }

            }
            catch (Exception ex)
            {
                // Exceptions from the setup check, goods parsing, signing, transport and reply
                // handling all end here. The message is logged twice, the first time with the
                // stack trace.
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("HsPayerror", ex.Message + "--------" + ex.ToString());

                retele.Add(new XElement("return_code", "FAIL"));
                retele.Add(new XElement("MESSAGE", "错误信息：" + ex.Message));
                XmlDocument xdoc1 = new XmlDocument();
                xdoc1.LoadXml(xdoc.ToString());
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("HsPayerror", ex.Message);
                return xdoc1;
            }
        }
        /// <summary>
        /// Queries the gateway (busicd INQY) about order_id and records the outcome. Success and
        /// failure set pr.Stt and update the stored order state through PayLogHelper, while 09 only
        /// sets pr.Stt to the in-progress value. On an exception the return_code is 10001, not
        /// FAIL, so callers must handle both codes.
        /// </summary>
        public XmlDocument Inquire(string order_id, string rec_organ, string auth_type, ref QueryRecord pr, string rec_device = "")
        {
            XDocument xdoc = null;
            xdoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'/></WU_ROOT>");
            XElement retele = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", retele));
            try
            {
                if (string.IsNullOrEmpty(Key) || string.IsNullOrEmpty(mchntid))
                {
                    throw new Exception("找不到门店对应的配置，请修改配置。" + $"mchntid={mchntid}.Key={(string.IsNullOrEmpty(Key) ? "" : "***")}");
                }
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("version", "2.3.5");
                dic.Add("signType", "SHA256");
                dic.Add("charset", "utf-8");
                // The payment being queried is named by origOrderNum, and no new orderNum is sent
                // for a query.
                dic.Add("origOrderNum", order_id);
                dic.Add("txndir", "Q");
                dic.Add("busicd", "INQY");
                dic.Add("inscd", inscd);
                dic.Add("mchntid", mchntid);
                dic.Add("terminalid", rec_organ);
                var r = doRequest(dic, "");
                if (r != null && r.Count > 0)
                {
                    if (r["respcd"].ToString() == "00")
                    {
                        // pr is passed by ref so the caller sees the status. It is set before the
                        // stored order is updated, so if UpdateOrderstate throws, pr has already
                        // changed while the caller gets a 10001 document.
                        pr.Stt = Common.Enums.Enum_PayStatuss.交易成功;
                        new PayBLL.PayLogHelper().UpdateOrderstate(order_id, Common.Enums.Enum_PayStatuss.交易成功);
                        retele.Add(new XElement("return_code", "SUCCESS"));
                        retele.Add(new XElement("MESSAGE", "交易成功"));
                        retele.Add(new XElement("pay_nd", r["orderNum"].ToString()));
                        if (r.ContainsKey("chcd") && r["chcd"] != null)
                        {
                            retele.Add(new XElement("payment", TypeName(r["chcd"].ToString())));
                        }
                        foreach (var item in r)
                        {
                            retele.Add(new XElement(item.Key, item.Value));
                        }
                        XmlDocument xdoc1 = new XmlDocument();
                        xdoc1.LoadXml(xdoc.ToString());
                        return xdoc1;
                    }
                    else if (r["respcd"].ToString() == "09")
                    {
                        // A pending payment changes only the caller's record. The stored order
                        // state is left as it was.
                        pr.Stt = Common.Enums.Enum_PayStatuss.交易中;
                        retele.Add(new XElement("return_code", "USER_PAYING"));
                        retele.Add(new XElement("MESSAGE", "需要查询"));
                        retele.Add(new XElement("pay_nd", r["orderNum"].ToString()));
                        if (r.ContainsKey("chcd") && r["chcd"] != null)
                        {
                            retele.Add(new XElement("payment", TypeName(r["chcd"].ToString())));
                        }
                        foreach (var item in r)
                        {
                            retele.Add(new XElement(item.Key, item.Value));
                        }
                        XmlDocument xdoc1 = new XmlDocument();
                        xdoc1.LoadXml(xdoc.ToString());
                        return xdoc1;
                    }
                    else
                    {
                        pr.Stt = Common.Enums.Enum_PayStatuss.交易失败;
                        // A failed query result is stored just like a success, so one FAIL answer
                        // from the gateway marks the order failed.
                        new PayBLL.PayLogHelper().UpdateOrderstate(order_id, Common.Enums.Enum_PayStatuss.交易失败);
                        retele.Add(new XElement("return_code", "FAIL"));
                        retele.Add(new XElement("MESSAGE", r["errorDetail"].ToString()));
                        retele.Add(new XElement("pay_nd", r["orderNum"].ToString()));
                        if (r.ContainsKey("chcd") && r["chcd"] != null)
                        {
                            retele.Add(new XElement("payment", TypeName(r["chcd"].ToString())));
                        }
                        foreach (var item in r)
                        {
                            retele.Add(new XElement(item.Key, item.Value));
                        }

                        XmlDocument xdoc1 = new XmlDocument();
                        xdoc1.LoadXml(xdoc.ToString());
                        return xdoc1;
                    }

                }
                else
                {
                    // An empty reply leaves both pr and the stored order state untouched.
                    retele.Add(new XElement("return_code", "FAIL"));
                    retele.Add(new XElement("MESSAGE", "交易失败"));
                    XmlDocument xdoc1 = new XmlDocument();
                    xdoc1.LoadXml(xdoc.ToString());
                    return xdoc1;
                }
            }
            catch (Exception ex)
            {
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("HsPayerror", ex.Message + "--------" + ex.ToString());

                // Uses 10001 as return_code here, whereas Pay and Refund use FAIL in the same
                // situation.
                retele.Add(new XElement("return_code", "10001"));
                retele.Add(new XElement("MESSAGE", "错误信息：" + ex.Message));
                XmlDocument xdoc1 = new XmlDocument();
                xdoc1.LoadXml(xdoc.ToString());
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("HsPayerror", ex.Message);
                return xdoc1;
            }
        }
        /// <summary>
        /// Asks the gateway to cancel order_id (busicd CANC). Reply handling mirrors Pay, including
        /// USER_PAYING for respcd 09, but no order state is stored. Exceptions return 10001 and log
        /// only the message.
        /// </summary>
        public XmlDocument Cancel(string order_id, string rec_organ, string rec_device, string cancel_Id, string auth_type)
        {
            XDocument xdoc = null;
            xdoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'/></WU_ROOT>");
            XElement retele = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", retele));
            try
            {
                if (string.IsNullOrEmpty(Key) || string.IsNullOrEmpty(mchntid))
                {
                    throw new Exception("找不到门店对应的配置，请修改配置。" + $"mchntid={mchntid}.Key={(string.IsNullOrEmpty(Key) ? "" : "***")}");
                }
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("version", "2.3.5");
                dic.Add("signType", "SHA256");
                dic.Add("charset", "utf-8");
                // Two order numbers are sent: orderNum identifies this cancel request and
                // origOrderNum the payment being cancelled. pay_nd in the result is read from the
                // reply's orderNum, so it reflects whatever number the gateway returns.
                dic.Add("orderNum", cancel_Id);
                dic.Add("origOrderNum", order_id);
                dic.Add("txndir", "Q");
                dic.Add("busicd", "CANC");
                dic.Add("inscd", inscd);
                dic.Add("mchntid", mchntid);
                dic.Add("terminalid", rec_organ);
                var r = doRequest(dic, "");
                if (r != null && r.Count > 0)
                {
                    if (r["respcd"].ToString() == "00")
                    {
                        retele.Add(new XElement("return_code", "SUCCESS"));
                        retele.Add(new XElement("MESSAGE", "撤销成功"));
                        retele.Add(new XElement("pay_nd", r["orderNum"].ToString()));
                        if (r.ContainsKey("chcd") && r["chcd"] != null)
                        {
                            retele.Add(new XElement("payment", TypeName(r["chcd"].ToString())));
                        }
                        foreach (var item in r)
                        {
                            retele.Add(new XElement(item.Key, item.Value));
                        }
                        XmlDocument xdoc1 = new XmlDocument();
                        xdoc1.LoadXml(xdoc.ToString());
                        return xdoc1;
                    }
                    else if (r["respcd"].ToString() == "09")
                    {
                        // A pending cancel is reported as USER_PAYING, the same code a pending
                        // payment uses in Pay.
                        retele.Add(new XElement("return_code", "USER_PAYING"));
                        retele.Add(new XElement("MESSAGE", "需要查询"));
                        retele.Add(new XElement("pay_nd", r["orderNum"].ToString()));
                        if (r.ContainsKey("chcd") && r["chcd"] != null)
                        {
                            retele.Add(new XElement("payment", TypeName(r["chcd"].ToString())));
                        }
                        foreach (var item in r)
                        {
                            retele.Add(new XElement(item.Key, item.Value));
                        }
                        XmlDocument xdoc1 = new XmlDocument();
                        xdoc1.LoadXml(xdoc.ToString());
                        return xdoc1;
                    }
                    else
                    {
                        // Any code other than 00 or 09 is a failed cancel and carries the
                        // gateway's errorDetail.
                        retele.Add(new XElement("return_code", "FAIL"));
                        retele.Add(new XElement("MESSAGE", r["errorDetail"].ToString()));
                        retele.Add(new XElement("pay_nd", r["orderNum"].ToString()));
                        if (r.ContainsKey("chcd") && r["chcd"] != null)
                        {
                            retele.Add(new XElement("payment", TypeName(r["chcd"].ToString())));
                        }
                        foreach (var item in r)
                        {
                            retele.Add(new XElement(item.Key, item.Value));
                        }

                        XmlDocument xdoc1 = new XmlDocument();
                        xdoc1.LoadXml(xdoc.ToString());
                        return xdoc1;
                    }

                }
                else
                {
                    // Reached when the gateway reply parsed to an empty dictionary.
                    retele.Add(new XElement("return_code", "FAIL"));
                    retele.Add(new XElement("MESSAGE", "撤销失败"));
                    XmlDocument xdoc1 = new XmlDocument();
                    xdoc1.LoadXml(xdoc.ToString());
                    return xdoc1;
                }
            }
            catch (Exception ex)
            {
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("HsPayerror", ex.Message);

                retele.Add(new XElement("return_code", "10001"));
                retele.Add(new XElement("MESSAGE", "错误信息：" + ex.Message));
                XmlDocument xdoc1 = new XmlDocument();
                xdoc1.LoadXml(xdoc.ToString());
                return xdoc1;
            }
        }
        /// <summary>
        /// Requests a refund (busicd REFD) of refund_fee against order_id, with refund_id as the
        /// refund's own orderNum. Only respcd 00 counts as success, and every other code, 09
        /// included, is FAIL. No payment element is added on either path.
        /// </summary>
        public XmlDocument Refund(string refund_id, string pay_nd, int refund_fee, string rec_organ, string rec_device, string order_id, string auth_type)
        {
            XDocument xdoc = null;
            xdoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'/></WU_ROOT>");
            XElement retele = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", retele));
            try
            {
                if (string.IsNullOrEmpty(Key) || string.IsNullOrEmpty(mchntid))
                {
                    throw new Exception("找不到门店对应的配置，请修改配置。" + $"mchntid={mchntid}.Key={(string.IsNullOrEmpty(Key) ? "" : "***")}");
                }
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("version", "2.3.5");
                dic.Add("signType", "SHA256");
                dic.Add("charset", "utf-8");
                dic.Add("orderNum", refund_id);
                dic.Add("origOrderNum", order_id);
                dic.Add("txndir", "Q");
                dic.Add("busicd", "REFD");
                dic.Add("inscd", inscd);
                dic.Add("mchntid", mchntid);
                dic.Add("terminalid", rec_organ);
                // The refund amount uses the same 12-digit padding as Pay; for example, 500
                // becomes 000000000500.
                dic.Add("txamt", refund_fee.ToString().PadLeft(12, '0'));
                var r = doRequest(dic, "");
                if (r != null && r.Count > 0)
                {
                    if (r["respcd"].ToString() == "00")
                    {
                        retele.Add(new XElement("return_code", "SUCCESS"));
                        retele.Add(new XElement("MESSAGE", "退款成功"));
                        retele.Add(new XElement("pay_nd", r["orderNum"].ToString()));
                        foreach (var item in r)
                        {
                            retele.Add(new XElement(item.Key, item.Value));
                        }
                        XmlDocument xdoc1 = new XmlDocument();
                        xdoc1.LoadXml(xdoc.ToString());
                        return xdoc1;
                    }
                    else
                    {
                        // Unlike the other operations there is no separate pending branch, so a 09
                        // reply lands here with its errorDetail.
                        retele.Add(new XElement("return_code", "FAIL"));
                        retele.Add(new XElement("MESSAGE", r["errorDetail"].ToString()));
                        retele.Add(new XElement("pay_nd", r["orderNum"].ToString()));

                        foreach (var item in r)
                        {
                            retele.Add(new XElement(item.Key, item.Value));
                        }

                        XmlDocument xdoc1 = new XmlDocument();
                        xdoc1.LoadXml(xdoc.ToString());
                        return xdoc1;
                    }

                }
                else
                {
                    // Reached when the gateway reply parsed to an empty dictionary.
                    retele.Add(new XElement("return_code", "FAIL"));
                    retele.Add(new XElement("MESSAGE", "退款失败"));
                    XmlDocument xdoc1 = new XmlDocument();
                    xdoc1.LoadXml(xdoc.ToString());
                    return xdoc1;
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged here, not the stack trace.
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("HsPayerror", ex.Message);

                retele.Add(new XElement("return_code", "FAIL"));
                retele.Add(new XElement("MESSAGE", "错误信息：" + ex.Message));
                XmlDocument xdoc1 = new XmlDocument();
                xdoc1.LoadXml(xdoc.ToString());
                return xdoc1;
            }
        }

        /// <summary>
        /// Maps the reply's chcd channel code to a display name for three known codes. Any other
        /// code, including null, yields an empty string.
        /// </summary>
        public string TypeName(string type)
        {
            string typename = "";
            switch (type)
            {
                case "WXP":
                    typename = "微信";
                    break;
                case "ALP":
                    typename = "支付宝";
                    break;
                case "YLP":
                    typename = "银联钱包";
                    break;
            }
            return typename;
        }

        /// <summary>
        /// Signs, sends and verifies one gateway call. Parameters are sorted by key, joined as
        /// key=value pairs with &amp;, and the store Key is appended with no separator; the
        /// lowercase hex SHA-256 of that text becomes sign. For example, {b=2, a=1} with key K
        /// signs the text a=1&amp;b=2K. The reply is checked the same way after its own sign field
        /// is removed, and it is returned, without sign, only if the two match.
        /// </summary>
        private Dictionary<string, string> doRequest(Dictionary<string, string> param, string url)
        {
            // A new dictionary is built from the sorted pairs, so the caller's dictionary never
            // receives the sign entry added below.
            param = param.OrderBy(x => x.Key).ToDictionary(x => x.Key, y => y.Value);
            string sign = Tools.SHA256(string.Join("&", param.Select(p => p.Key + "=" + p.Value)) + Key).ToLower();
            NORVADEX.Pay.EvroLin.NoPay.Submit.Log("HsPay",JsonConvert.SerializeObject(new { url=URL + url, param = param, sign = sign}));
            // sign is added only after hashing, so it is never part of its own input.
            param.Add("sign", sign);
            // The whole parameter set, sign included, is posted as one JSON object.
            string responseText = Tools.PostMoths(URL + url, JsonConvert.SerializeObject(param));
            NORVADEX.Pay.EvroLin.NoPay.Submit.Log("HsPay", responseText);
            // The reply must be a flat JSON object whose values convert to strings. A reply
            // without a sign field throws KeyNotFoundException on the next step.
            var dic = (Dictionary<string, string>)JsonConvert.DeserializeObject(responseText, typeof(Dictionary<string, string>));
            string replySign = dic["sign"];
            dic.Remove("sign");
            // The reply is re-sorted because its signature covers its fields in key order,
            // whatever order they arrived in.
            dic = dic.OrderBy(x => x.Key).ToDictionary(x => x.Key, y => y.Value);
            var signText = string.Join("&", dic.Select(p => p.Key + "=" + p.Value));
            signText += Key;
            // Only the computed hash is lowercased, so the reply's sign must already be lowercase
            // hex to match. A mismatch throws, and every caller turns that into a failure
            // document.
            if (replySign == Tools.SHA256(signText).ToLower())
            {
                return dic;
            }
            else
            {
                throw new Exception("验签失败");
            }
        }

    }
}
