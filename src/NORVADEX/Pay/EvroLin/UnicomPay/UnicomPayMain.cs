/*
 * UnicomPayMain gets its merchant settings from an encrypted file and runs three operations
 * against one remote endpoint: pay, query and refund. The decryption is bound to the value from
 * Common.GetSystemInfo.GetMacAddress(). Each operation follows the same path. It fills a
 * dictionary of request fields, signs the sorted non-empty fields with RSA-SHA1, then adds the hex
 * signature and hex certificate. It posts the fields as a form body and maps the parsed reply to a
 * WU_ROOT/HEAD/BODY/RETURN_DATA XML document holding return_code, MESSAGE and sometimes pay_nd.
 * The constructor must have loaded the settings first, because every call reads MerNo, key,
 * cerpath, showMerName and url from the shared fields.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NORVADEX.Pay.EvroLin.NoPay;

namespace NORVADEX.Pay.EvroLin.UnicomPay
{
    public class UnicomPayMain
    {
        string MerNo;
        /// <summary>
        /// The private key text is converted by RSAKeyConvert.RSAPrivateKeyJava2DotNet before every
        /// signing, so it must be in the form that method accepts.
        /// </summary>
        string key = "YOUR_RSA_PRIVATE_KEY";
        string url = "http://dktest.unicompayment.com/scanPay";
        /// <summary>
        /// Path of the certificate file that is hex-encoded into merchantCert. If the file is
        /// missing, File2Bytes returns no bytes and merchantCert is sent empty.
        /// </summary>
        string cerpath;
        string showMerName;
        /// <summary>
        /// If decryption throws, the constructor returns and all fields keep their initial values,
        /// with MerNo, cerpath and showMerName left null. The settings are all-or-nothing. All five
        /// elements must exist and be non-blank after Trim, otherwise none is assigned.
        /// </summary>
        public UnicomPayMain(string filename)
        {
            XElement xeConfig = null;
            try
            { xeConfig = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress()); }
            catch (Exception) { return; }
            if (xeConfig.Element("key") != null && !string.IsNullOrEmpty(xeConfig.Element("key").Value.Trim())
                && xeConfig.Element("url") != null && !string.IsNullOrEmpty(xeConfig.Element("url").Value.Trim())
                && xeConfig.Element("MerNo") != null && !string.IsNullOrEmpty(xeConfig.Element("MerNo").Value.Trim())
                && xeConfig.Element("cerpath") != null && !string.IsNullOrEmpty(xeConfig.Element("cerpath").Value.Trim())
                && xeConfig.Element("showMerName") != null && !string.IsNullOrEmpty(xeConfig.Element("showMerName").Value.Trim()))
            {
                key = xeConfig.Element("key").Value.Trim();
                url = xeConfig.Element("url").Value.Trim();
                MerNo = xeConfig.Element("MerNo").Value.Trim();
                cerpath = xeConfig.Element("cerpath").Value.Trim();
                showMerName = xeConfig.Element("showMerName").Value.Trim();
            }
            else
            {
                return;
            }
        }
        /// <summary>
        /// Always returns an XmlDocument, even on failure. orderBala is sent as totalAmount exactly
        /// as given, with no unit conversion, so 1250 becomes "1250".
        /// </summary>
        public XmlDocument PayOrder(string goodsName, string orderNum, long orderBala, string payUid, string orderRemark, string address, string payUserName, string storeName)
        {
            XDocument rootXml = null;
            // Response skeleton shared by all three operations; results are appended under
            // BODY/RETURN_DATA.
            rootXml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement responseXEl = new XElement("RETURN_DATA");
            rootXml.Root.Add(new XElement("BODY", responseXEl));
            //body
            Dictionary<string, string> dictiont = new Dictionary<string, string>();
       
            string requestXML = "";

            //条码支付
            dictiont.Add("charset", "02");
            dictiont.Add("version", "1.0");
            dictiont.Add("signType", "RSA");
            dictiont.Add("service", "epayDirectPayment");
            dictiont.Add("pageReturnUrl", "");
            dictiont.Add("offlineNotifyUrl", "http://127.0.0.1");
            dictiont.Add("clientIP", "127.0.0.1");
            dictiont.Add("requestId", orderNum);
            dictiont.Add("purchaserId", payUid);
            dictiont.Add("merchantId", MerNo);
            dictiont.Add("merchantName", showMerName);
            dictiont.Add("tradeMerchantId", MerNo);
            dictiont.Add("orderId", orderNum);
            // Current local time as 14 digits, from year to second.
            dictiont.Add("orderTime", DateTime.Now.ToString("yyyyMMddHHmmss"));
            dictiont.Add("totalAmount", orderBala.ToString());
            dictiont.Add("currency", "CNY");
            dictiont.Add("validUnit", "00");
            dictiont.Add("validNum", "30");
            dictiont.Add("showUrl", "");
            dictiont.Add("productName", goodsName);
            dictiont.Add("productId", "");
            dictiont.Add("productDesc","");
            dictiont.Add("storeId", storeName);
            dictiont.Add("backParam", "");
            try
            {
                // The signature covers only the fields present at this moment. That is why
                // merchantSign and merchantCert are added afterwards and are not signed. Any field
                // added after this line would be sent unsigned.
                var signContent = UnicomPayTools.GetSign(dictiont);
                var merchantCert = UnicomPayTools.byteToHexStr(UnicomPayTools.File2Bytes(cerpath));
                // The returned hex is already upper case, because byteToHexStr uses "X2", so the
                // ToUpper below leaves it unchanged.
                var signing = UnicomPayTools.SignatureFormatter(RSAKeyConvert.RSAPrivateKeyJava2DotNet(key), signContent);

                dictiont.Add("merchantSign", signing.ToUpper());
                dictiont.Add("merchantCert", merchantCert.ToUpper());
                // BuildRequest ignores its first argument. It writes every entry in the order the
                // entries were added, empty ones included.
                requestXML = UnicomPayTools.BuildRequest("", dictiont);
                Submit.Log("UnicomPay沃支付", "request--" + orderNum + "----" + Newtonsoft.Json.JsonConvert.SerializeObject(dictiont) + "+" + requestXML);
                // A timeout, an HTTP error, or a reply without rspCode, status or tradeNo throws
                // here or at the indexers below. The catch block turns it into a FAIL document.
                Dictionary<string, string> result = UnicomPayTools.PostMothsDic(url, requestXML);
               
                Submit.Log("UnicomPay沃支付", "response----" + orderNum+"----"+ Newtonsoft.Json.JsonConvert.SerializeObject(result));
                // rspCode "000000" means the request was accepted. The order state then comes from
                // status: WP becomes USER_PAYING, PD becomes SUCCESS, and any other status becomes
                // FAIL with rspMessage.
                if (result["rspCode"]=="000000")
                {
                    if (result["status"] == "WP")
                    {
                        responseXEl.Add(new XElement("return_code", "USER_PAYING"));
                        responseXEl.Add(new XElement("MESSAGE", "需要查询"));
                        responseXEl.Add(new XElement("pay_nd", result["tradeNo"]));
                        // The XDocument is turned into an XmlDocument by serialising it to text
                        // and parsing it again.
                        XmlDocument xd = new XmlDocument();
                        xd.LoadXml(rootXml.ToString());
                        return xd;
                    }
                    else if (result["status"] == "PD")
                    {
                        responseXEl.Add(new XElement("return_code", "SUCCESS"));
                        responseXEl.Add(new XElement("MESSAGE", "支付成功"));
                        responseXEl.Add(new XElement("pay_nd", result["tradeNo"]));
                        XmlDocument xd = new XmlDocument();
                        xd.LoadXml(rootXml.ToString());
                        return xd;
                    }
                    else
                    {
                       
                        responseXEl.Add(new XElement("return_code", "FAIL"));
                        responseXEl.Add(new XElement("MESSAGE", result["rspMessage"]));
                        XmlDocument xd = new XmlDocument();
                        xd.LoadXml(rootXml.ToString());
                        return xd;
                    }
                }
                else
                {
                    // A non-zero rspCode is reported as FAIL with the server's rspMessage, and no
                    // pay_nd is added.
                    responseXEl.Add(new XElement("return_code", "FAIL"));
                    responseXEl.Add(new XElement("MESSAGE", result["rspMessage"]));

                    XmlDocument xd = new XmlDocument();
                    xd.LoadXml(rootXml.ToString());
                    return xd;
                }
               
              
            }
            catch (Exception ex)
            {
                // Any exception inside the try, such as a signing, file, network or missing-key
                // error, ends up as FAIL with the exception message.
                responseXEl.Add(new XElement("return_code", "FAIL"));
                responseXEl.Add(new XElement("MESSAGE", "系统异常：" + ex.Message));
                XmlDocument xd = new XmlDocument();
                xd.LoadXml(rootXml.ToString());
                return xd;
            }
        }
        //查询订单
        public XmlDocument SerchOrdere(string stringid, string orderid, ref PayRecord.QueryRecord pr)
        {
            XDocument rootXml = null;
            rootXml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement responseXEl = new XElement("RETURN_DATA");
            rootXml.Root.Add(new XElement("BODY", responseXEl));
            //body
            Dictionary<string, string> dictiont = new Dictionary<string, string>();
            string requestXML = "";

            dictiont.Add("charset", "02");
            dictiont.Add("version", "1.0");
            dictiont.Add("signType", "RSA");
            dictiont.Add("service","epayOrderSearch");
            dictiont.Add("requestId", stringid);
            dictiont.Add("merchantId", MerNo);
            dictiont.Add("tradeMerchantId", MerNo);
            dictiont.Add("orderId", orderid);
            // orderTime here is the time of the query, not the original order time.
            dictiont.Add("orderTime",DateTime.Now.ToString("yyyyMMddHHmmss")); 
            try
            {
                var signContent = UnicomPayTools.GetSign(dictiont);
                var merchantCert = UnicomPayTools.byteToHexStr(UnicomPayTools.File2Bytes(cerpath));
                var signing = UnicomPayTools.SignatureFormatter(RSAKeyConvert.RSAPrivateKeyJava2DotNet(key), signContent);

                dictiont.Add("merchantSign", signing.ToUpper());
                dictiont.Add("merchantCert", merchantCert.ToUpper());
                requestXML = UnicomPayTools.BuildRequest("", dictiont);
                Dictionary<string, string> result = UnicomPayTools.PostMothsDic(url, requestXML);
                if (result["rspCode"] == "000000")
                {
                    if (result["status"] == "WP")
                    {
                        responseXEl.Add(new XElement("return_code", "USER_PAYING"));
                        responseXEl.Add(new XElement("MESSAGE", "需要查询"));
                        responseXEl.Add(new XElement("pay_nd", result["tradeNo"]));
                        XmlDocument xd = new XmlDocument();
                        xd.LoadXml(rootXml.ToString());
                        return xd;
                    }
                    else if (result["status"] == "PD")
                    {
                        responseXEl.Add(new XElement("return_code", "SUCCESS"));
                        responseXEl.Add(new XElement("MESSAGE", "支付成功"));
                        responseXEl.Add(new XElement("pay_nd", result["tradeNo"]));
                        XmlDocument xd = new XmlDocument();
                        xd.LoadXml(rootXml.ToString());
                        return xd;
                    }
                    else
                    {

                        responseXEl.Add(new XElement("return_code", "FAIL"));
                        responseXEl.Add(new XElement("MESSAGE", result["rspMessage"]));
                        XmlDocument xd = new XmlDocument();
                        xd.LoadXml(rootXml.ToString());
                        return xd;
                    }
                }
                else
                {
                    responseXEl.Add(new XElement("return_code", "FAIL"));
                    responseXEl.Add(new XElement("MESSAGE", result["rspMessage"]));

                    XmlDocument xd = new XmlDocument();
                    xd.LoadXml(rootXml.ToString());
                    return xd;
                }
            }
            catch (Exception ex)
            {
                responseXEl.Add(new XElement("return_code", "FAIL"));
                responseXEl.Add(new XElement("MESSAGE", "系统异常：" + ex.Message));
                XmlDocument xd = new XmlDocument();
                xd.LoadXml(rootXml.ToString());
                return xd;
            }
        }
        //退款
        public XmlDocument RefundOrder(string refundID, string orderid, string orderdate, string payJournl, int money, string reason)
        {
            XDocument rootXml = null;
            rootXml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement responseXEl = new XElement("RETURN_DATA");
            rootXml.Root.Add(new XElement("BODY", responseXEl));
            //body
            Dictionary<string, string> dictiont = new Dictionary<string, string>();
           
            // Takes the 8 characters that start 14 from the end. For example, "AB12345678901234"
            // (16 chars) gives a start index of 2 and the result "12345678".
            string oldorderiddate = orderid.Substring(orderid.Length - 14, 8);//OrderIdDay
            string requestXML = "";
           
        
            //报文
            dictiont.Add("charset", "02");
            dictiont.Add("version", "1.0");
            dictiont.Add("signType", "RSA");
            dictiont.Add("service", "epayOrderRefund");
            dictiont.Add("requestId", refundID);
            dictiont.Add("merchantId", MerNo);
            dictiont.Add("orderId", orderid);
            dictiont.Add("orderTime", oldorderiddate);
            // The amount is sent as the int's plain decimal text, unscaled.
            dictiont.Add("refundAmount", money.ToString()); 
            // The reason argument is sent in the storeId field.
            dictiont.Add("storeId",reason);
            try
            {
                var signContent = UnicomPayTools.GetSign( dictiont);
                var merchantCert = UnicomPayTools.byteToHexStr(UnicomPayTools.File2Bytes(cerpath));
                var signing = UnicomPayTools.SignatureFormatter(RSAKeyConvert.RSAPrivateKeyJava2DotNet(key), signContent);
                dictiont.Add("merchantSign", signing.ToUpper());
                dictiont.Add("merchantCert", merchantCert.ToUpper());
                requestXML = UnicomPayTools.BuildRequest("", dictiont);
                Dictionary<string, string> result = UnicomPayTools.PostMothsDic(url, requestXML);
               
               
                if (result["rspCode"] == "000000")
                {
                    // Refunds test for status "SUCCESS", not the PD code used by pay and query.
                    // Any other status is reported as FAIL.
                    if (result["status"] == "SUCCESS")
                    {


                        responseXEl.Add(new XElement("return_code", "SUCCESS"));
                        responseXEl.Add(new XElement("MESSAGE", "退款成功"));
                        responseXEl.Add(new XElement("pay_nd", result["tradeNo"]));
                        XmlDocument xd = new XmlDocument();
                        xd.LoadXml(rootXml.ToString());
                        return xd;
                    }
                    else
                    {
                        responseXEl.Add(new XElement("return_code", "FAIL"));
                        responseXEl.Add(new XElement("MESSAGE", result["rspMessage"]));
                        XmlDocument xd = new XmlDocument();
                        xd.LoadXml(rootXml.ToString());
                        return xd;
                    }
                }
                else
                {
                    responseXEl.Add(new XElement("return_code", "FAIL"));
                    responseXEl.Add(new XElement("MESSAGE", result["rspMessage"]));

                    XmlDocument xd = new XmlDocument();
                    xd.LoadXml(rootXml.ToString());
                    return xd;
                }
            }
            catch (Exception ex)
            {
                responseXEl.Add(new XElement("return_code", "FAIL"));
                responseXEl.Add(new XElement("MESSAGE", "系统异常：" + ex.Message));
                XmlDocument xd = new XmlDocument();
                xd.LoadXml(rootXml.ToString());
                return xd;
            }
        }
    }
}
