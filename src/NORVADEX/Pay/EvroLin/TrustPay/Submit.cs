/*
 * Offers TrustPay payment by scanned code, order query, refund and settlement lookup in the
 * WU_ROOT XML envelope its callers expect. A constructor first decrypts the merchant configuration
 * with this machine's MAC address, fills the merchant fields and passes the decrypted XML to
 * TrusPayHeper.ModifyWebconfig. Pay, Inquire and Refund then hand the work to a fresh TrusPayHeper
 * and return its XmlDocument unchanged. When that call throws, the exception text is put into a
 * HEAD with a CODE and TITLE instead, logged, and reparsed into an XmlDocument, while GetSettle
 * has no such wrapping and lets exceptions through.
 */
using PayBLL;
using PayModel;
using System;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Linq;
using Utils;
using NORVADEX.Pay.EvroLin.PayRecord;
using NORVADEX.Pay.EvroLin.TrustPay.Model;
using NORVADEX.Pay.EvroLin.WeixinPay.WeixinPayApiV3;

namespace NORVADEX.Pay.EvroLin.TrustPay
{
    public class Submit
    {
         private  string isacronym { get; set; }

         /// <summary>
         /// Set by both constructors; GetSettle and the "015" branch of Pay read it.
         /// </summary>
         private string MerchantID { get; set; }

         /// <summary>
         /// privateKeyPath, privateKeyPassword and TerminalNo are set only by the file-based
         /// constructor; after the parameterless one they stay null.
         /// </summary>
         private string privateKeyPath { get; set; }

         private string privateKeyPassword { get; set; }

         private string TerminalNo { get; set; }

        /// <summary>
        /// 构造函数，用来加载配置文件的
        /// </summary>
        /// <param name="filename">文件名</param>
        public Submit(string filename,string orgn)
        {
            try
            {
                // DecryptFile is given this machine's MAC address; when it returns null, no field
                // is set and the constructor finishes without error.
                XElement root = FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());//解密文件
                if (root != null)
                {
                    this.MerchantID = root.Element("MerchantID")?.Value.Trim();
                    TrusPayHeper trusPayHeper = new TrusPayHeper();
                    this.TerminalNo = root.Element("TerminalNo")?.Value.Trim();//终端号
                    // The key file path is derived from MerchantID: "M01" gives the app base
                    // directory followed by cert\trus\mercert\M01.pfx, and a missing MerchantID
                    // element leaves a path ending in "\.pfx".
                    this.privateKeyPath = AppDomain.CurrentDomain.BaseDirectory + "cert\\trus\\mercert\\" + MerchantID + ".pfx";
                    this.privateKeyPassword = root.Element("MerchantCertPassword")?.Value.Trim();
                   
                    trusPayHeper.ModifyWebconfig(root);
                }

            }
            catch (Exception ex)
            {
                // The new message joins the original message, the full exception text with its
                // stack trace and any inner message; the original exception is not kept as
                // InnerException.
                throw new Exception("加载配置出错,请检查" + ex.Message + ex + ex.InnerException?.Message);
            }
        }

        /// <summary>
        /// 构造函数，用来加载配置文件的
        /// </summary>
        public Submit()
        {          
            // Reads ERPCpnId and Area from the current HTTP request, so this constructor needs
            // HttpContext.Current and throws NullReferenceException outside a request.
            string ERP = System.Web.HttpContext.Current.Request.QueryString["ERPCpnId"];
            string Area = System.Web.HttpContext.Current.Request.QueryString["Area"];
            // Falls back to the stored custom parameters only when both values are empty; if just
            // one is supplied, the other is passed on empty.
            if(string.IsNullOrEmpty(ERP) && string.IsNullOrEmpty(Area))
            {
                ERP = Common.CustomParameterHelper.ErpCpnId;
                Area = Common.CustomParameterHelper.Area;
            }

            // A null ActCfg leaves the object unconfigured, MerchantID included, and raises no
            // error.
            ActCfg actCfg = PayLogHelper.GetActCfg(ERP, Area,"1");
            if (actCfg != null)
            {
                XElement root = null;
  
                    try
                    {
                        // Takes the first TrustPAY channel record; if there is none,
                        // FirstOrDefault returns null, the .ActCfg access throws, and the catch
                        // rewraps it as a configuration error.
                        root = FileEncrypt.DecryptFile(actCfg.cpnActMchinRcd.FirstOrDefault(x => x.PayChannel == Common.Enums.Enum_ChannelType.TrustPAY).ActCfg, Common.GetSystemInfo.GetMacAddress());//解密文件
                        if (root != null)
                        {
                            this.MerchantID = root.Element("MerchantID")?.Value.Trim();
                            TrusPayHeper trusPayHeper = new TrusPayHeper();
                            trusPayHeper.ModifyWebconfig(root);
                        }

                    }
                    catch (Exception ex)
                    {
                        throw new Exception("加载配置出错,请检查" + ex.Message + ex + ex.InnerException?.Message);
                    }
            }
           
        }

        /// <summary>
        /// 刷卡支付
        /// </summary>
        /// <param name="order_id">订单id</param>
        /// <param name="subject">订单主题</param>
        /// <param name="money">订单金额</param>
        /// <param name="discountableMoney">贴息金额</param>
        /// <param name="auth_code">扫到的动态码</param>
        /// <param name="rec_organ">组织机构</param>
        /// <param name="rec_device">设备编码</param>
        /// <param name="rec_man">收银员</param>
        /// <param name="goods_info">商品详情</param>
        /// <param name="auth_type">扫码类型</param>
        /// <param name="pr">支付记录</param>
        public XmlDocument Pay(string order_id, string subject, decimal money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, string auth_type, ref PayRecord.PayRecord pr)
        {
            // This default reply, a WU_ROOT with an empty HEAD and an empty BODY/RETURN_DATA,
            // reaches the caller only when auth_type matches none of the codes below; a matching
            // branch returns TrusPayHeper's document, and an exception replaces this one.
            var doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement rd = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", rd));

            string apptrace = "";
            try
            {
                // A null or empty goods list is sent as "[]".
                if (string.IsNullOrEmpty(goods_info))
                {
                    goods_info = "[]";
                }
                TrusPayHeper trusPayHeper = new TrusPayHeper();
                // auth_type is compared exactly: "001" goes to WXPay, "002" to ALIPay, "012" to
                // ABCQPay and "015" to SZHB. Only "015" passes the merchant ID, key file path and
                // password instead of TerminalNo.
                if (auth_type == "001")
                {
                    return trusPayHeper.WXPay(TerminalNo, order_id, subject, money, discountableMoney, auth_code, rec_organ, rec_device, rec_man, goods_info, auth_type);
                }
                else if(auth_type == "002")
                {
                    return trusPayHeper.ALIPay(TerminalNo, order_id, subject, money, discountableMoney, auth_code, rec_organ, rec_device, rec_man, goods_info, auth_type);
                }
                else if (auth_type == "012")
                {
                    return trusPayHeper.ABCQPay(TerminalNo, order_id, subject, money, discountableMoney, auth_code, rec_organ, rec_device, rec_man, goods_info, auth_type);
                }
                else if (auth_type == "015")
                {
                    return trusPayHeper.SZHB(order_id, subject, money, discountableMoney, auth_code, rec_organ, rec_device, rec_man, goods_info, auth_type,MerchantID,privateKeyPath,privateKeyPassword);
                }
            }

            catch (WebException ex)
            {
                // The exception text is escaped before it is joined into the XML, so characters
                // such as '<' or '&' stay plain text.
                doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>400</CODE><TITLE>网络错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex + ex.InnerException?.Message + apptrace) + @"</MESSAGE></HEAD><BODY/></WU_ROOT>");
                Log.Error2("MicroPay-TrustPay", doc.ToString());
            }
            catch (Exception ex)
            {
                // Any failure that is not a WebException gives CODE 200 with a
                // payment-internal-error title, against CODE 400 for network errors above; both
                // envelopes are logged before being returned.
                doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex + ex.InnerException?.Message + apptrace) + @"</MESSAGE></HEAD><BODY/></WU_ROOT>");
                Log.Error2("MicroPay-TrustPay", doc.ToString());
            }
            // The XDocument becomes an XmlDocument by reparsing its text, because callers receive
            // XmlDocument.
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(doc.ToString());
            return xml;
        }

        /// <summary>
        /// 微信支付宝通用订单状态查询
        /// </summary>
        /// <param name="order_id">订单id</param>      
        /// <param name="pay_nd">支付凭据</param>
        /// <param name="auth_type">支付方式</param>
        /// <param name="rec_organ">机构编码</param>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ)
        {
            // Same envelope and error handling as Pay: TrusQuey's document is returned as is, and
            // only a failure produces the locally built HEAD, with CODE 400 for WebException and
            // 200 otherwise.
            var doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement rd = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", rd));
            string apptrace = "";

            try
            {
                TrusPayHeper trusPayHeper = new TrusPayHeper();
                return trusPayHeper.TrusQuey(order_id, pay_nd, auth_type);
            }
            catch (WebException ex)
            {
                doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>400</CODE><TITLE>网络错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex + ex.InnerException?.Message + apptrace) + @"</MESSAGE></HEAD><BODY/></WU_ROOT>");
                Log.Error2("MicroPay-TrustPay", doc.ToString());
            }
            catch (Exception ex)
            {
                doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex + ex.InnerException?.Message + apptrace) + @"</MESSAGE></HEAD><BODY/></WU_ROOT>");
                Log.Error2("MicroPay-TrustPay", doc.ToString());
            }
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(doc.ToString());
            return xml;
        }

        /// <summary>
        /// 微信支付宝通用退款
        /// </summary>
        /// <param name="refund_id">退款单号</param>
        /// <param name="order_id">订单id</param>
        /// <param name="pay_nd">支付凭据</param>
        /// <param name="money">原订单金额</param>
        /// <param name="refund_fee">退款金额</param>
        /// <param name="auth_type">支付方式</param>
        /// <param name="rec_organ">机构编号</param>
        /// <param name="rec_device">设备编号</param>
        /// <param name="rec_man">收银员</param>
        /// <param name="reason">退款原因</param>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, decimal money, decimal refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            var doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement rd = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", rd));
            var apptrace = "";

            try
            {
                TrusPayHeper trusPayHeper = new TrusPayHeper();
                return trusPayHeper.Refund(refund_id, order_id, pay_nd, money, refund_fee, auth_type, rec_organ, rec_device, rec_man, reason);
            }

            catch (Exception ex)
            {
                // With only a general catch, network errors also come back as CODE 200 here, not
                // the 400 that Pay and Inquire use.
                doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex + ex.InnerException?.Message + apptrace) + @"</MESSAGE></HEAD><BODY/></WU_ROOT>");
                Log.Error2("MicroPay-TrustPay", doc.ToString());
            }
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(doc.ToString());
            return xml;
        }

        /// <summary>
        /// 微信支付宝通用撤销
        /// </summary>
        /// <param name="auth_type">支付方式</param>
        /// <param name="order_id">订单编号</param>
        /// <param name="rec_organ">机构编号</param>
        /// <param name="rec_device">设备编号</param>
        /// <param name="rec_man">收银员</param>
        /// <param name="pay_nd">支付凭据</param>
        /// <param name="cancel_Id">撤销单号</param>
        public XmlDocument Cancel(string auth_type, string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_Id, int money)
        {
            var doc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement rd = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", rd));

            XmlDocument xml = new XmlDocument();

            xml.LoadXml(doc.ToString());
            return xml;
        }
        /// <summary>
        /// 查询结算日期
        /// </summary>
        /// <returns></returns>
        public string GetSettle()
        {
            // No try block here: failures from TrusPayHeper reach the caller as exceptions, and
            // MerchantID is whatever the constructor loaded, or null if nothing was loaded.
            TrusPayHeper trusPayHeper = new TrusPayHeper();
            return trusPayHeper.GetSettle(MerchantID);
        }
    }
}
