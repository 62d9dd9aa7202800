/*
 * Serves cashier devices as an ASMX SOAP service for paying, querying, refunding and cancelling
 * orders, plus member, coupon, account and settlement helpers. Most web methods share one shape:
 * they set the process-wide ServicePointManager.SecurityProtocol, log the request, build a
 * PayWebSubmit or a channel-specific submitter from the parameters, and return that object's XML
 * string. A few inputs, such as vercertificate_count, goods_info, extparms and Paychannel, come
 * from the raw query string or form instead of the SOAP parameters. Many methods catch exceptions
 * and return a WU_ROOT XML envelope with CODE 200 instead of a SOAP fault. The thin pass-through
 * methods let exceptions escape.
 */
using Common;
using PayBLL;
using PayBLL.NXPay;
using PayModel.Base;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Services;
using System.Xml;
using System.Xml.Linq;
using NORVADEX.Pay.EvroLin;
using NORVADEX.Pay.EvroLin.PRIRODORPay;
using NORVADEX.Pay.EvroLin.LZBank;
using NORVADEX.Pay.EvroLin.NoPay;
using NORVADEX.Pay.EvroLin.RefundSpecial;
using NORVADEX.Pay.EvroLin.TplusDev;
using NORVADEX.Pay.EvroLin.TrustPay;
namespace PayWeb
{
    /// <summary>
    /// EvroLin 的摘要说明
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class EvroLin : System.Web.Services.WebService
    {

        /// <summary>
        /// Read from appSettings when the service object is constructed. A missing or empty setting
        /// becomes "0". Within this class only RefundByDeviceNo reads it, and only the exact value
        /// "1" selects its online branch.
        /// </summary>
        public string IsOnline = string.IsNullOrEmpty(ConfigurationManager.AppSettings.Get("IsOnline")) ? "0" : ConfigurationManager.AppSettings.Get("IsOnline");

        /// <summary>
        /// Hands the auth code and order id to SubmitTest.HandlePay and returns the fixed text
        /// "执行成功" whatever HandlePay did. There is no catch here, so anything HandlePay throws
        /// reaches the caller as a SOAP fault.
        /// </summary>
        [WebMethod(Description = "测试")]
        public string HelloWorld(string authocde,string orderid)
        {
            new SubmitTest().HandlePay(authocde, orderid);
            return "执行成功";
        }
        /// <summary>
        /// Synchronous 1.0 payment. It passes money both as the amount and as the discountable
        /// amount, and passes "0" as the mode argument that PayV3 sets to "1". Without a try/catch,
        /// failures surface as SOAP faults rather than the WU_ROOT envelope the 2.0 methods return.
        /// </summary>
        [WebMethod(Description = "支付1.0")]
        public string Pay(string order_id, string subject, int money, string auth_type, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info,string cpnId,string area)
        {
            // SecurityProtocol is a static, process-wide setting, so assigning it here changes
            // every outbound HTTPS call in the app domain. Each entry point assigns it before its
            // outbound work, so the value is in place whichever method runs first.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12; string vercertificate_count = "";
            // The query string takes precedence over the form: a non-empty query value wins, a
            // form value is used only when the query value is missing or empty, and when both are
            // empty the value stays "".
            if (!string.IsNullOrEmpty(HttpContext.Current.Request.QueryString["vercertificate_count"]))
            {
                vercertificate_count = HttpContext.Current.Request.QueryString["vercertificate_count"];
            }
            else if (!string.IsNullOrEmpty(HttpContext.Current.Request.Form["vercertificate_count"]))
            {
                vercertificate_count = HttpContext.Current.Request.Form["vercertificate_count"];
            }
            // The constructor takes auth_type before order_id, which is not the web method's
            // parameter order. The same money value fills both amount slots, so the whole amount
            // counts as discountable.
            return new PayWebSubmit(auth_type, order_id, subject, money, money, auth_code, rec_organ, rec_device, rec_man, goods_info, cpnId, area, "0", vercertificate_count).Pay();
        }

        /// <summary>
        /// Fire-and-forget 3.0 payment. The method logs the request, starts the payment on a
        /// thread-pool task and returns "OK" at once, so the payment result and any exception stay
        /// inside the task and never reach this response.
        /// </summary>
        [WebMethod(Description = "支付3.0")]
        public string PayV3(string order_id, string subject, int money, string auth_type, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, string cpnId, string area)
        {
            // vercertificate_count is resolved here on the request thread. HttpContext.Current is
            // tied to the request thread, so the lambda below captures only the finished string
            // and never touches the request itself.
            string vercertificate_count = "";
            if (!string.IsNullOrEmpty(HttpContext.Current.Request.QueryString["vercertificate_count"]))
            {
                vercertificate_count = HttpContext.Current.Request.QueryString["vercertificate_count"];
            }
            else if (!string.IsNullOrEmpty(HttpContext.Current.Request.Form["vercertificate_count"]))
            {
                vercertificate_count = HttpContext.Current.Request.Form["vercertificate_count"];
            }
            // Builds one flat text line with every parameter, joined by "--" labels, for the PayV3
            // log entry.
            string input = "Auth_type：" + auth_type + "--orderid:" + order_id + "--subject:" + subject + "--money:" + money + "--authcode:" + auth_code + "--organ:" + rec_organ + "--device:" + rec_device + "--man:" + rec_man + "--goodsinfo:" + goods_info + "---Port:" + area + "--CpnId:" + cpnId;
            NORVADEX.Pay.EvroLin.NoPay.Submit.Log("PayV3", "收银请求---" + input);
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            // The lambda captures the local parameters by value. The returned Task is not awaited
            // or observed, so an exception inside Pay() ends up only in the task. Discountable
            // money is 0 and the mode argument is "1" here, unlike Pay and PayV2.
            System.Threading.Tasks.Task.Run<string>(() => new PayWebSubmit(auth_type, order_id, subject, money, 0, auth_code, rec_organ, rec_device, rec_man, goods_info, cpnId, area, "1", vercertificate_count).Pay());
            return "OK";
        }
        /// <summary>
        /// Same flow as Pay but synchronous with a caller-supplied discountableMoney. Any
        /// exception, including one thrown while reading the request, is turned into a WU_ROOT
        /// envelope instead of a SOAP fault.
        /// </summary>
        [WebMethod(Description = "支付2.0")]
        public string PayV2(string order_id, string subject, int money, int discountableMoney, string auth_type, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info,string cpnId,string area)
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12; string vercertificate_count = "";
                // Same lookup order as in Pay: a non-empty query value wins over the form value,
                // and the default is "".
                if (!string.IsNullOrEmpty(HttpContext.Current.Request.QueryString["vercertificate_count"]))
                {
                    vercertificate_count = HttpContext.Current.Request.QueryString["vercertificate_count"];
                }
                else if (!string.IsNullOrEmpty(HttpContext.Current.Request.Form["vercertificate_count"]))
                {
                    vercertificate_count = HttpContext.Current.Request.Form["vercertificate_count"];
                }
                // Normal requests are logged under the "Systemerrorlog" key as well as failures,
                // so that log key holds both request traces and errors.
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Systemerrorlog", "收银请求---PayV2---order_id:" + order_id + "--cpnId:" + cpnId + ",--area:" + area);
                // Returns Pay()'s string unchanged, so success and business-failure responses are
                // whatever XML PayWebSubmit builds.
                return new PayWebSubmit(auth_type, order_id, subject, money, discountableMoney, auth_code, rec_organ, rec_device, rec_man, goods_info, cpnId, area, "0", vercertificate_count).Pay();
            }
            catch (Exception ex)
            {
                // In this envelope shape BODY wraps HEAD. GetWxPayFaceAuthinfo and FaceInfo
                // instead put HEAD first and an empty BODY after it, so callers reading both must
                // accept both layouts. The inner message is appended with no separator, and ?.
                // makes a missing inner exception add nothing.
                string str = @"<WU_ROOT><BODY><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统异常</TITLE><MESSAGE>" + ex.Message + ex.InnerException?.Message + @"</MESSAGE></HEAD></BODY></WU_ROOT>";
                // Logs the order id with the same message text that went into the envelope.
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Systemerrorlog", order_id + "--系统异常：" + ex.Message + ex.InnerException?.Message);
                return str;
            }
        }
        /// <summary>
        /// Order query. It uses the nine-argument PayWebSubmit constructor with an empty device and
        /// false as the last argument. Inquirepolling passes the real device and true instead.
        /// </summary>
        [WebMethod(Description = "查询2.0")]
        public string Inquire(string order_id, string pay_nd, string auth_type, string rec_organ, string cpnId, string area)
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Systemerrorlog", "收银请求---Inquire---order_id:" + order_id + "--cpnId:" + cpnId + ",--area:" + area);
                // extparms comes only from the query string, never the form. A missing value
                // becomes "" on the next line before it reaches PayWebSubmit.
                string text = HttpContext.Current.Request.QueryString["extparms"];
                return new PayWebSubmit(order_id, pay_nd, auth_type, rec_organ, "", cpnId, area, (string.IsNullOrEmpty(text) ? "" : text), false).Inquire();
            }
            catch (Exception ex)
            {
                string str = @"<WU_ROOT><BODY><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统异常</TITLE><MESSAGE>" + ex.Message + ex.InnerException?.Message + @"</MESSAGE></HEAD></BODY></WU_ROOT>";
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Systemerrorlog", order_id + "--系统异常：" + ex.Message + ex.InnerException?.Message);
                return str;
            }
        }
        /// <summary>
        /// Shares the Description "查询2.0" with Inquire, so the generated service page does not tell
        /// them apart. It differs from Inquire in passing rec_device and true to the constructor.
        /// </summary>
        [WebMethod(Description = "查询2.0")]
        public string Inquirepolling(string order_id, string pay_nd, string auth_type, string rec_organ, string rec_device, string cpnId, string area)
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                // Uses the same "Inquire" label as Inquire, so log entries from the two methods
                // can only be told apart by context.
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Systemerrorlog", "收银请求---Inquire---order_id:" + order_id + "--cpnId:" + cpnId + ",--area:" + area);
                string text = HttpContext.Current.Request.QueryString["extparms"];
                // true as the final argument is the only switch separating this call from Inquire
                // besides the device value.
                return new PayWebSubmit(order_id, pay_nd, auth_type, rec_organ, rec_device, cpnId, area, (string.IsNullOrEmpty(text) ? "" : text), true).Inquire();
            }
            catch (Exception ex)
            {
                // Same error envelope and logging as Inquire's catch.
                string str = @"<WU_ROOT><BODY><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统异常</TITLE><MESSAGE>" + ex.Message + ex.InnerException?.Message + @"</MESSAGE></HEAD></BODY></WU_ROOT>";
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Systemerrorlog", order_id + "--系统异常：" + ex.Message + ex.InnerException?.Message);
                return str;
            }
        }
        /// <summary>
        /// Refund request. goods_info is read from the request rather than taken as a SOAP
        /// parameter, and false is passed as the last constructor argument; Refundpolling passes
        /// true.
        /// </summary>
        [WebMethod(Description = "退款2.0")]
        public string Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason, string rfkey, string cpnId, string area)
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                // "[]" is the default used when neither the query string nor the form carries a
                // non-empty goods_info.
                string text = "[]";
                if (!string.IsNullOrEmpty(HttpContext.Current.Request.QueryString["goods_info"]))
                {
                    text = HttpContext.Current.Request.QueryString["goods_info"];
                }
                else if (!string.IsNullOrEmpty(HttpContext.Current.Request.Form["goods_info"]))
                {
                    text = HttpContext.Current.Request.Form["goods_info"];
                }
                // rfkey goes into the log line along with the order, company and area identifiers.
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Systemerrorlog", "收银请求---Refund---order_id:" + order_id + "--cpnId:" + cpnId + ",--area:" + area + ",---rfkey:" + rfkey);
                // The constructor receives refund_id, order_id, pay_nd, both amounts, the device
                // data, reason, rfkey and the goods text in that order, ending with the false
                // flag.
                return new PayWebSubmit(refund_id, order_id, pay_nd, money, refund_fee, auth_type, rec_organ, rec_device, rec_man, reason, rfkey, cpnId, area, text, false).Refund();
            }
            catch (Exception ex)
            {
                // Same envelope layout as the other 2.0 methods, with BODY around HEAD.
                string str = @"<WU_ROOT><BODY><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统异常</TITLE><MESSAGE>" + ex.Message + ex.InnerException?.Message + @"</MESSAGE></HEAD></BODY></WU_ROOT>";
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Systemerrorlog", order_id + "--系统异常：" + ex.Message + ex.InnerException?.Message);
                return str;
            }
        }
        /// <summary>
        /// Identical to Refund except for the true flag passed to PayWebSubmit. It logs under the
        /// same "Refund" label.
        /// </summary>
        [WebMethod(Description = "退款2.0")]
        public string Refundpolling(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason, string rfkey, string cpnId, string area)
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                // Same goods_info lookup and "[]" default as Refund.
                string text = "[]";
                if (!string.IsNullOrEmpty(HttpContext.Current.Request.QueryString["goods_info"]))
                {
                    text = HttpContext.Current.Request.QueryString["goods_info"];
                }
                else if (!string.IsNullOrEmpty(HttpContext.Current.Request.Form["goods_info"]))
                {
                    text = HttpContext.Current.Request.Form["goods_info"];
                }
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Systemerrorlog", "收银请求---Refund---order_id:" + order_id + "--cpnId:" + cpnId + ",--area:" + area + ",---rfkey:" + rfkey);
                // true is the only argument that differs from Refund's call.
                return new PayWebSubmit(refund_id, order_id, pay_nd, money, refund_fee, auth_type, rec_organ, rec_device, rec_man, reason, rfkey, cpnId, area, text, true).Refund();
            }
            catch (Exception ex)
            {
                string str = @"<WU_ROOT><BODY><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统异常</TITLE><MESSAGE>" + ex.Message + ex.InnerException?.Message + @"</MESSAGE></HEAD></BODY></WU_ROOT>";
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Systemerrorlog", order_id + "--系统异常：" + ex.Message + ex.InnerException?.Message);
                return str;
            }
        }
        /// <summary>
        /// Passes false as its last argument, as Cancel does. What sets it apart from Cancel is
        /// that it runs without the IsCancel appSettings check.
        /// </summary>
        [WebMethod(Description = "撤销2.0")]
        public string Cancelpolling(string auth_type, string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_Id, int money, string rfkey, string cpnId, string area)
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Systemerrorlog", "收银请求---Cancel---order_id:" + order_id + "--cpnId:" + cpnId + ",--area:" + area);
                // The twelve-argument constructor takes auth_type first and cancel_Id after
                // pay_nd, matching this method's parameter order.
                return new PayWebSubmit(auth_type, order_id, rec_organ, rec_device, rec_man, pay_nd, cancel_Id, money, rfkey, cpnId, area, false).Cancel();
            }
            catch (Exception ex)
            {
                string str = @"<WU_ROOT><BODY><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统异常</TITLE><MESSAGE>" + ex.Message + ex.InnerException?.Message + @"</MESSAGE></HEAD></BODY></WU_ROOT>";
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Systemerrorlog", order_id + "--系统异常：" + ex.Message + ex.InnerException?.Message);
                return str;
            }
        }

        /// <summary>
        /// Cancel runs only when appSettings IsCancel is exactly "1". A missing key returns null,
        /// which fails the comparison, so cancellation is off unless configured.
        /// </summary>
        [WebMethod(Description = "撤销2.0")]
        public string Cancel(string auth_type, string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_Id, int money, string rfkey, string cpnId, string area)
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Systemerrorlog", "收银请求---Cancel---order_id:" + order_id + "--cpnId:" + cpnId + ",--area:" + area);
                // An ordinal string comparison, so values such as "true" or " 1" also leave
                // cancellation switched off.
                if (ConfigurationManager.AppSettings.Get("IsCancel") == "1")
                {
                    return new PayWebSubmit(auth_type, order_id, rec_organ, rec_device, rec_man, pay_nd, cancel_Id, money, rfkey, cpnId, area, false).Cancel();
                }
                // The disabled reply still carries CODE 200, the same code as the system-error
                // envelope; only TITLE and MESSAGE ("撤销功能关闭") tell the caller why nothing
                // happened.
                string str = @"<WU_ROOT><BODY><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>撤销功能关闭</TITLE><MESSAGE>撤销功能关闭</MESSAGE></HEAD></BODY></WU_ROOT>";
                // Logged under "Cancel_Out" rather than "Systemerrorlog", although the text uses
                // the same "系统异常" wording as real errors.
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Cancel_Out", order_id + "--系统异常：" + str);
                return str;
            }
            catch (Exception ex)
            {
                // Reached only when an exception occurs, including inside Cancel() when the switch
                // is on.
                string str = @"<WU_ROOT><BODY><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统异常</TITLE><MESSAGE>" + ex.Message + ex.InnerException?.Message + @"</MESSAGE></HEAD></BODY></WU_ROOT>";
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Systemerrorlog", order_id + "--系统异常：" + ex.Message + ex.InnerException?.Message);
                return str;
            }
        }

        /// <summary>
        /// The body matches Cancel line for line: same IsCancel check, same constructor arguments,
        /// same Cancel() call and the same "Cancel" log label. Nothing in this method routes a
        /// refund cancellation differently.
        /// </summary>
        [WebMethod(Description = "撤销退款")]
        public string CancelRefund(string auth_type, string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_Id, int money, string rfkey, string cpnId, string area)
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Systemerrorlog", "收银请求---Cancel---order_id:" + order_id + "--cpnId:" + cpnId + ",--area:" + area);
                // Same exact-"1" check as Cancel, so one setting turns both methods on or off
                // together.
                if (ConfigurationManager.AppSettings.Get("IsCancel") == "1")
                {
                    return new PayWebSubmit(auth_type, order_id, rec_organ, rec_device, rec_man, pay_nd, cancel_Id, money, rfkey, cpnId, area, false).Cancel();
                }
                string str = @"<WU_ROOT><BODY><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>撤销功能关闭</TITLE><MESSAGE>撤销功能关闭</MESSAGE></HEAD></BODY></WU_ROOT>";
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Cancel_Out", order_id + "--系统异常：" + str);
                return str;
            }
            catch (Exception ex)
            {
                string str = @"<WU_ROOT><BODY><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统异常</TITLE><MESSAGE>" + ex.Message + ex.InnerException?.Message + @"</MESSAGE></HEAD></BODY></WU_ROOT>";
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Systemerrorlog", order_id + "--系统异常：" + ex.Message + ex.InnerException?.Message);
                return str;
            }
        }

        /// <summary>
        /// Logs the inputs, then delegates to a parameterless PayWebSubmit. A successful result
        /// returns straight from the try block, so the output log below is written only on failure.
        /// </summary>
        [WebMethod(Description = "获取微信SDK调用凭证")]
        public string GetWxPayFaceAuthinfo(string rec_organ,string rec_oranName, string rec_device, string rawdata, string cpnId, string area)
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            // Starts empty and gets a value only in the catch block.
            string strResult = string.Empty;
            NORVADEX.Pay.EvroLin.NoPay.Submit.Log("GetWxPayFaceAuthinfo_Params_InStr", "rec_organ:" + rec_organ + "--rec_oranName:" + rec_oranName + "--rec_device:" + rec_device + "--rawdata:" + rawdata);
            try
            {
                return new PayWebSubmit().GetWxPayFaceAuthinfo(rec_organ, rec_oranName, rec_device, rawdata, cpnId, area);
            }
            catch (Exception ex)
            {
                 // Puts the exception message, the full exception text from ex.ToString()
                 // (including the stack trace) and the inner message into MESSAGE. The envelope
                 // puts HEAD first with an empty BODY after it.
                 strResult = @"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统异常</TITLE><MESSAGE>" + ex.Message + ex + "InnerException:" + ex.InnerException?.Message + @"</MESSAGE></HEAD><BODY/></WU_ROOT>";
            }
            // Reached only after the catch block has filled strResult.
            NORVADEX.Pay.EvroLin.NoPay.Submit.Log("GetWxPayFaceAuthinfo_Params_OutStr", strResult);
            return strResult;
        }
        /// <summary>
        /// Delegates to PayWebSubmit.FaceInfo with the same parameter set as PayV2. The request is
        /// logged before the call, and on failure the inputs are logged again together with the
        /// error envelope.
        /// </summary>
        [WebMethod(Description = "获取扫呗微信SDK调用凭证1.0")]
        public string FaceInfo(string order_id, string subject, int money, int discountableMoney, string auth_type, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, string cpnId, string area)
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            string strResult = string.Empty;
            // Written before the call under the "FaceInfo" key and includes the auth code among
            // the logged fields.
            NORVADEX.Pay.EvroLin.NoPay.Submit.Log("FaceInfo", "orderid:" + order_id + "--subject:" + subject + "--money:" + money + "--discountableMoney:" + discountableMoney
                 + "--authtype:" + auth_type + "--auth_code:" + auth_code + "--organ:" + rec_organ + "--rec_device:" + rec_device + "--rec_man:" + rec_man + "--goods_info:" + goods_info + "---\n result:" + strResult);

            try
            {
                // A successful result is returned as is, with no output log.
                return new PayWebSubmit().FaceInfo(order_id, subject, money, discountableMoney, auth_type, auth_code, rec_organ, rec_device, rec_man, goods_info, cpnId, area);
            }
            catch (Exception ex)
            {
                // Same HEAD-then-empty-BODY layout as GetWxPayFaceAuthinfo, but without the full
                // exception text.
                strResult = @"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统异常</TITLE><MESSAGE>" + ex.Message + "InnerException:" + ex.InnerException?.Message + @"</MESSAGE></HEAD><BODY/></WU_ROOT>";
                // Logged under a separate "FaceInfo_Result_OutStr" key so failures can be found
                // apart from the request log.
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("FaceInfo_Result_OutStr", "orderid:" + order_id + "--subject:" + subject + "--money:" + money + "--discountableMoney:" + discountableMoney
                    + "--authtype:" + auth_type + "--auth_code:" + auth_code + "--organ:" + rec_organ + "--rec_device:" + rec_device + "--rec_man:" + rec_man + "--goods_info:" + goods_info + "---\n result:" + strResult);
                return strResult;
            }
        }
        /// <summary>
        /// 威富通冲正
        /// </summary>
        [WebMethod(Description = "威富通冲正")]
        public string FwtCongz(string orderID, string cpnId, string area)
        {
            // Thin pass-through with no catch and no SecurityProtocol assignment, so it runs with
            // whatever protocol value the process already holds.
            return new PayWebSubmit().FwtCongz(orderID, cpnId, area);
        }
        /// <summary>
        /// 联通冲正接口
        /// </summary>
        [WebMethod(Description = "联通券冲正")]
        public string UnicomCongz(string orderid, string money, string cpnId, string area)
        {
            // money arrives as a string here, unlike the int amounts of the payment methods, and
            // is passed on unconverted.
            return new PayWebSubmit().UnicomCongz(orderid, money, cpnId, area);
        }
        /// <summary>
        /// 根据手机号获取会员号
        /// </summary>
        [WebMethod(Description = "获取会员")]
        public string GetPhoneNo(string phoneNo, string date, string type, string cpnId, string area)
        {
            // Pass-through. Exceptions from GetPhoneNo reach the caller as SOAP faults.
            return new PayWebSubmit().GetPhoneNo(phoneNo, date, type, cpnId, area);
        }
        /// <summary>
        /// 建行轻易付商户激活
        /// </summary>
        [WebMethod(Description = "建行轻易付商户激活")]
        public string CCBMispayActive(string cpnId, string area, string rec_organ)
        {
            // Argument order is cpnId, area, rec_organ, with the organ last, unlike most other
            // methods.
            return new PayWebSubmit().CCBMispayActive(cpnId, area, rec_organ);
        }
        /// <summary>
        /// Builds the same PayWebSubmit as PayV2 but with an empty vercertificate_count and mode
        /// "0", then returns the InnerXml of the channel configuration XML. No payment call is
        /// made.
        /// </summary>
        [WebMethod(Description = "获取常规支付通道配置")]
        public string GetPayChanneAct(string order_id, string subject, int money, int discountableMoney, string auth_type, string auth_code,
            string rec_organ, string rec_device, string rec_man, string goods_info, string cpnId, string area)
        {
            return new PayWebSubmit(auth_type, order_id, subject, money, discountableMoney, auth_code
                , rec_organ, rec_device, rec_man, goods_info, cpnId, area, "0", "").GetPayChanneAct().InnerXml;
        }
        [WebMethod(Description = "创建凭证")]
        public string CreateCredence(string XmlData, int IsTest)
        {
            // TPlusInterface is used here and nowhere else in this service.
            TPlusInterface tI = new TPlusInterface();
            // Only IsTest == 1 selects "Test". Every other value, such as 0 or 2, selects "No".
            if (IsTest == 1)
            {
                return tI.CreateCredence(XmlData, "Test");
            }
            else
            {
                return tI.CreateCredence(XmlData, "No");
            }
        }
        /// <summary>
        /// Pass-through keyed by a dynamic code and date instead of a phone number.
        /// </summary>
        [WebMethod(Description = "通过动态码获取会员")]
        public string GetMemberNo(string type, string dynamicCode, string date, string cpnId, string area)
        {
            return new PayWebSubmit().GetMemberNo(type, dynamicCode, date, cpnId, area);
        }
        private bool Check()
        {
            return true;
        }
        /// <summary>
        /// Refund by device number. It validates rfkey, then routes by AuthType. Nothing here
        /// catches exceptions, so key failures reach the caller as SOAP faults carrying the thrown
        /// message.
        /// </summary>
        [WebMethod(Description = "通过不同设备号进行退款")]
        public string RefundByDeviceNo(string RefundNo, string OrderNo, string PayNd, string AuthType, int RefundFee, int PayMoney, string RefundReason, string DeviceNo, string Organ, string Operator, string rfkey, string cpnId, string area)
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            // The online branch always checks the key locally. The offline branch forwards auth
            // types starting with "00" over HTTP and checks the key locally for all others.
            if (IsOnline == "1")
            {
                // Built before the empty-key check so the signature error message can show the
                // device, organ, order and supplied key.
                var keyInfo = DeviceNo + "_" + Organ + "_" + OrderNo + "_" + rfkey;
                if (string.IsNullOrEmpty(rfkey))
                {
                    // An empty or null rfkey is rejected before any encryption is attempted.
                    throw new Exception("退款失败,未传递退款key");
                }
                // The expected key is the DES encryption, Base64-encoded, of
                // DeviceNo_Organ_OrderNo under appSettings deskey. For example DeviceNo "D1",
                // Organ "O1" and OrderNo "100" encrypt the text "D1_O1_100".
                var keyvalue = DESEncrypt.EncryptByBase64(DeviceNo + "_" + Organ + "_" + OrderNo, ConfigurationManager.AppSettings.Get("deskey"), null);
                // An exact, case-sensitive string comparison, so any difference in the Base64 text
                // fails the check.
                if (rfkey != keyvalue)
                {
                    throw new Exception("签名错误,请联系收银机处理," + keyInfo);
                }
                // Only the exact auth type "00201" goes to RefundSpecial.Main, which is built with
                // the device number and returns an XML document whose InnerXml is sent back.
                if (AuthType == "00201")
                {
                    return new NORVADEX.Pay.EvroLin.RefundSpecial.Main(DeviceNo).Refund(RefundNo, OrderNo, PayNd, PayMoney, RefundFee, Organ, DeviceNo, Operator, RefundReason).InnerXml;
                }
                // Every other auth type is answered by NoPay.Submit().NoPay, with AuthType as its
                // only input.
                return new NORVADEX.Pay.EvroLin.NoPay.Submit().NoPay(AuthType).InnerXml;

            }
            else
            {
                // Substring(0, 2) throws for an AuthType shorter than two characters and for null,
                // and that exception propagates as a SOAP fault.
                if (AuthType.Substring(0, 2) == "00")
                {
                    // A SortedDictionary keeps the keys in sorted order under the default string
                    // comparer, so HttpGet receives the fields in a fixed order no matter how they
                    // were added.
                    SortedDictionary<string, string> postdata = new SortedDictionary<string, string>();
                    postdata.Add("RefundNo", RefundNo);
                    postdata.Add("OrderNo", OrderNo);
                    postdata.Add("PayNd", PayNd);
                    postdata.Add("AuthType", AuthType);
                    postdata.Add("RefundFee", RefundFee.ToString());
                    postdata.Add("PayMoney", PayMoney.ToString());
                    postdata.Add("DeviceNo", DeviceNo);
                    postdata.Add("Organ", Organ);
                    postdata.Add("Operator", Operator);
                    postdata.Add("rfkey", rfkey);
                    postdata.Add("cpnId", cpnId);
                    postdata.Add("area", area);
                    // Sends the fields to the "RefundByDeviceNo" action through HttpHander and
                    // returns its response text as this method's result. No local key check runs
                    // on this path.
                    return new HttpHander().HttpGet(postdata, "RefundByDeviceNo");
                }
                else
                {
                    // Auth types not starting with "00" are checked locally, with the same key
                    // rules as the online branch.
                    string keyInfo = DeviceNo + "_" + Organ + "_" + OrderNo + "_" + rfkey;
                    if (string.IsNullOrEmpty(rfkey))
                    {
                        throw new Exception("退款失败,未传递退款key");
                    }
                    // Same expected-key computation as the online branch, using the same deskey
                    // setting.
                    var keyvalue = DESEncrypt.EncryptByBase64(DeviceNo + "_" + Organ + "_" + OrderNo, ConfigurationManager.AppSettings.Get("deskey"), null);
                    if (rfkey != keyvalue)
                    {
                        throw new Exception("签名错误,请联系收银机处理," + keyInfo);
                    }
                    if (AuthType == "00201")
                    {
                        return new NORVADEX.Pay.EvroLin.RefundSpecial.Main(DeviceNo).Refund(RefundNo, OrderNo, PayNd, PayMoney, RefundFee, Organ, DeviceNo, Operator, RefundReason).InnerXml;
                    }
                    return new NORVADEX.Pay.EvroLin.NoPay.Submit().NoPay(AuthType).InnerXml;
                }
            }

        }

        /// <summary>
        /// Stored-value card balance query. auth_type has a declared default of "84". cpnId and
        /// area go both to the two-argument constructor and to BalanceQuery itself.
        /// </summary>
        [WebMethod(Description = "储值卡余额查询")]
        public string BalanceQuery(string order_id, string rec_organ, string CardId, string OldPwd, string cpnId, string area, string auth_type = "84")
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            // The card password OldPwd is passed through unchanged to PayWebSubmit.
            return new PayWebSubmit(cpnId, area).BalanceQuery(order_id, rec_organ, CardId, OldPwd, cpnId, area, auth_type);
        }
        /// <summary>
        /// Same shape as BalanceQuery: two-argument constructor, then a call that receives cpnId
        /// and area again.
        /// </summary>
        [WebMethod(Description = "获取抖音券")]
        public string GetPrepare(string auth_code, string auth_type, string rec_organ, string cpnId, string area)
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            return new PayWebSubmit(cpnId, area).GetPrepare(auth_code, auth_type, rec_organ, cpnId, area);
        }
        /// <summary>
        /// Network check. It builds a WU_ROOT reply, makes one GET to appSettings HandShakeUrl (or
        /// a built-in default address) and reports whether the request completed.
        /// </summary>
        [WebMethod(Description = "握手测试")]
        public string HandShake(string authType, string authCode)
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            // Parsing a literal keeps the xsd and xsi namespace declarations on HEAD, matching the
            // other envelopes.
            XDocument xmlDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" /></WU_ROOT>");
            // RETURN_DATA is added to the tree first and filled after the GET, since XElement
            // children can be added after it is attached.
            XElement xElement = new XElement("RETURN_DATA");
            xmlDoc.Root.Add(new XElement("BODY", xElement));
            bool flag = false;
            using (HttpClient httpClient = new HttpClient())
            {
                try
                {
                    // Any completed response counts as success, including 4xx and 5xx statuses,
                    // because the status code is never read. .Result blocks the request thread and
                    // wraps failures in an AggregateException.
                    HttpResponseMessage result = httpClient.GetAsync(ConfigurationManager.AppSettings["HandShakeUrl"] ?? "https://openapi.alipay.com/").Result;
                    flag = true;
                }
                catch (Exception ex)
                {
                    // ex.Message is the AggregateException's wrapper text, so the real network
                    // error usually appears in the inner message.
                    Common.LoggerHelper.Log(ex.Message + ex.InnerException?.Message);
                    flag = false;
                }
            }
            // flag is true only when GetAsync completed without throwing.
            if (flag)
            {
                // Pay_Version is a fixed string in the reply, independent of configuration.
                xElement.Add(new XElement("return_code", "SUCCESS"));
                xElement.Add(new XElement("Pay_Version", "1_3_0"));
                xElement.Add(new XElement("MESSAGE", "握手成功"));
            }
            else
            {
                // Reports TIME_OUT for every failure, whether DNS, TLS, connection or an actual
                // timeout.
                xElement.Add(new XElement("return_code", "TIME_OUT"));
                xElement.Add(new XElement("MESSAGE", "握手失败,网络连接异常"));
            }
            // Reloading into XmlDocument and returning InnerXml gives a compact string, whereas
            // XDocument.ToString would return indented text.
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xmlDoc.ToString());
            return xmlDocument.InnerXml;
        }
        /// <summary>
        /// Updates account data through AcctHelper.CheckActNotMac. Errors come back as plain
        /// message text and success as "更新成功", not as XML.
        /// </summary>
        [WebMethod(Description = "一键更新账号信息")]
        public string UptAct(string cpnId, string area)
        {
            try
            {
                new AcctHelper().CheckActNotMac(cpnId, area);
            }
            catch (Exception ex)
            {
                // Outer and inner messages are concatenated with no separator.
                return ex.Message + ex.InnerException?.Message;
            }
            return "更新成功";
        }
        /// <summary>
        /// Uploads transaction flow data for one company id. No area parameter is used, unlike most
        /// other methods.
        /// </summary>
        [WebMethod(Description = "交易流水上报")]
        public string PayflowToClound(string paydata, string CpnID)
        {
            return new PayWebSubmit().PayflowToClound(paydata, CpnID);
        }
        /// <summary>
        /// Shares the Description of PayflowToClound but calls the list variant on PayWebSubmit.
        /// </summary>
        [WebMethod(Description = "交易流水上报")]
        public string PayflowToCloundLst(string paydata, string CpnID)
        {
            return new PayWebSubmit().PayflowToCloundLst(paydata, CpnID);
        }
        /// <summary>
        /// Always answers true without any outbound request, unlike HandShake, so it shows only
        /// that this service is reachable.
        /// </summary>
        [WebMethod(Description = "握手")]
        public bool PayHandShake()
        {
            return true;
        }
        /// <summary>
        /// Looks up the pay method from the auth code alone and returns the InnerXml of the result.
        /// </summary>
        [WebMethod(Description = "获取支付方式")]
        public string GetPayTyp(string Auth_code)
        {
            return new PayWebSubmit().GetPayTyp(Auth_code).InnerXml;
        }
        /// <summary>
        /// Bill or settlement download. The channel comes from the query string parameter
        /// Paychannel, not from a SOAP argument.
        /// </summary>
        [WebMethod(Description = "获取账单")]
        public string GetPRIRODORPayRec()
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12; string text = HttpContext.Current.Request.QueryString["Paychannel"];
            // Three exact codes each pick one submitter: PRIRODORPay's GetPRIRODORPayRec,
            // TrustPay's GetSettle or LZBank's DownloadFile.
            if (text == "00050")
            {
                return new NORVADEX.Pay.EvroLin.PRIRODORPay.Submit().GetPRIRODORPayRec();
            }
            if (text == "00054")
            {
                return new NORVADEX.Pay.EvroLin.TrustPay.Submit().GetSettle();
            }
            if (text == "00058")
            {
                return new NORVADEX.Pay.EvroLin.LZBank.Submit().DownloadFile();
            }
            // Any other value, including a missing Paychannel, returns an empty string rather than
            // an error.
            return "";
        }
        /// <summary>
        /// Member balance payment. The error envelope below holds only ex.Message, while the log
        /// line also carries the inner message.
        /// </summary>
        [WebMethod(Description = "蓝湾会员余额消费")]
        public string XYPay(string order_id, int money, string auth_code, string cpnId, string area)
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                // The log line includes the auth code and the amount in the format string.
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Systemerrorlog", string.Format("蓝湾收银请求---XYPay---order_id:{0}--money:{1},--auth_code:{2}", order_id, money, auth_code));
                // Uses the two-argument constructor; the order, amount and code go to XYPay
                // directly.
                return new PayWebSubmit(cpnId, area).XYPay(order_id, money, auth_code);
            }
            catch (Exception ex)
            {
                // Same BODY-wraps-HEAD layout as PayV2's envelope, but without the inner exception
                // message.
                string str = @"<WU_ROOT><BODY><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统异常</TITLE><MESSAGE>" + ex.Message + @"</MESSAGE></HEAD></BODY></WU_ROOT>";
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Systemerrorlog", order_id + "--系统异常：" + ex.Message + ex.InnerException?.Message);
                return str;
            }
        }
        /// <summary>
        /// Queries a member balance transaction by order, mobile, log month and balance type.
        /// </summary>
        [WebMethod(Description = "蓝湾会员余额交易结果查询")]
        public string XYInquire(string orderId, string mobile, string logMonth, string balanceType, string cpnId, string area)
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Systemerrorlog", "蓝湾收银请求---XYInquire---order_id:" + orderId + "--mobile:" + mobile + ",--logMonth:" + logMonth + ",--balanceType:" + balanceType);
                string text = HttpContext.Current.Request.QueryString["extparms"];
                // cpnId and area go only to the constructor; XYInquire receives the four lookup
                // fields.
                return new PayWebSubmit(cpnId, area).XYInquire(orderId, mobile, logMonth, balanceType);
            }
            catch (Exception ex)
            {
                string str = @"<WU_ROOT><BODY><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统异常</TITLE><MESSAGE>" + ex.Message + @"</MESSAGE></HEAD></BODY></WU_ROOT>";
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Systemerrorlog", orderId + "--系统异常：" + ex.Message + ex.InnerException?.Message);
                return str;
            }
        }
        /// <summary>
        /// Member balance refund by order id, amount, mobile and source id.
        /// </summary>
        [WebMethod(Description = "蓝湾会员余额退款")]
        public string XYRefund(string orderId, int amount, string mobile, string sourceId, string cpnId, string area)
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Systemerrorlog", string.Format("蓝湾收银请求---XYRefund---order_id:{0}--mobile:{1},--amount:{2},--sourceId:{3}", orderId, mobile, amount, sourceId));
                string text = HttpContext.Current.Request.QueryString["extparms"];
                // amount is passed on as an int, in the same unit the caller sent.
                return new PayWebSubmit(cpnId, area).XYRefund(orderId, amount, mobile, sourceId);
            }
            catch (Exception ex)
            {
                string str = @"<WU_ROOT><BODY><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统异常</TITLE><MESSAGE>" + ex.Message + @"</MESSAGE></HEAD></BODY></WU_ROOT>";
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Systemerrorlog", orderId + "--系统异常：" + ex.Message + ex.InnerException?.Message);
                return str;
            }
        }
        /// <summary>
        /// Balance lookup keyed only by mobile number. The error log is keyed by the mobile number
        /// because there is no order id.
        /// </summary>
        [WebMethod(Description = "蓝湾会员余额查询")]
        public string XYBalanceQuery(string mobile, string cpnId, string area)
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Systemerrorlog", "蓝湾收银请求---XYBalanceQuery---mobile:" + mobile);
                string text = HttpContext.Current.Request.QueryString["extparms"];
                return new PayWebSubmit(cpnId, area).XYBalanceQuery(mobile);
            }
            catch (Exception ex)
            {
                string str = @"<WU_ROOT><BODY><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统异常</TITLE><MESSAGE>" + ex.Message + @"</MESSAGE></HEAD></BODY></WU_ROOT>";
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Systemerrorlog", mobile + "--系统异常：" + ex.Message + ex.InnerException?.Message);
                return str;
            }
        }
        /// <summary>
        /// Coupon check. The log line labels the channel value as "discount".
        /// </summary>
        [WebMethod(Description = "蓝湾优惠券校验")]
        public string XYCouponCheck(string code, int channel, string cpnId, string area, string organ)
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Systemerrorlog", string.Format("蓝湾收银请求---XYCouponCheck---code:{0}--discount:{1}--organ:{2}", code, channel, organ));
                string text = HttpContext.Current.Request.QueryString["extparms"];
                // organ is the last parameter of the web method but is passed as XYCouponCheck's
                // third argument.
                return new PayWebSubmit(cpnId, area).XYCouponCheck(code, channel, organ);
            }
            catch (Exception ex)
            {
                string str = @"<WU_ROOT><BODY><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统异常</TITLE><MESSAGE>" + ex.Message + @"</MESSAGE></HEAD></BODY></WU_ROOT>";
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Systemerrorlog", code + "--系统异常：" + ex.Message + ex.InnerException?.Message);
                return str;
            }
        }
        /// <summary>
        /// Coupon redemption against a transaction id, with use_discount passed as an int.
        /// </summary>
        [WebMethod(Description = "蓝湾优惠券核销")]
        public string XYCouponVerify(string code, string transaction_id, int use_discount, string operat, string cpnId, string area, string organ)
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Systemerrorlog", string.Format("蓝湾收银请求---XYCouponVerify---code:{0}--transaction_id:{1}--use_discount:{2}--organ:{3}--operat:{4}", code, transaction_id, use_discount, organ, operat));
                string text = HttpContext.Current.Request.QueryString["extparms"];
                // The argument order here is code, transaction_id, use_discount, operat, organ,
                // which differs from the web method's order.
                return new PayWebSubmit(cpnId, area).XYCouponVerify(code, transaction_id, use_discount, operat, organ);
            }
            catch (Exception ex)
            {
                string str = @"<WU_ROOT><BODY><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统异常</TITLE><MESSAGE>" + ex.Message + @"</MESSAGE></HEAD></BODY></WU_ROOT>";
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Systemerrorlog", code + "--系统异常：" + ex.Message + ex.InnerException?.Message);
                return str;
            }
        }
        /// <summary>
        /// Coupon rollback by code and operator.
        /// </summary>
        [WebMethod(Description = "蓝湾优惠券退回")]
        public string XYCouponRollback(string code, string operat, string cpnId, string area)
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Systemerrorlog", "蓝湾收银请求---XYCouponRollback---code:" + code + "--operat:" + operat);
                string text = HttpContext.Current.Request.QueryString["extparms"];
                return new PayWebSubmit(cpnId, area).XYCouponRollback(code, operat);
            }
            catch (Exception ex)
            {
                string str = @"<WU_ROOT><BODY><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统异常</TITLE><MESSAGE>" + ex.Message + @"</MESSAGE></HEAD></BODY></WU_ROOT>";
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Systemerrorlog", code + "--系统异常：" + ex.Message + ex.InnerException?.Message);
                return str;
            }
        }
        /// <summary>
        /// Coupon calculation for a goods list. It differs from the other XY methods in masking the
        /// verify code and in not logging failures.
        /// </summary>
        [WebMethod(Description = "订单优惠券计算")]
        public string XYgoodsCouponCalc(string storeId, string mobile, string verifyCode, string goods, string cpnId, string area)
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                // The verify code is written as "******". The entry is labelled
                // "XYCouponRollback", so its traces sit under that label in the log.
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Systemerrorlog", "蓝湾收银请求---XYCouponRollback---storeId:" + storeId + "--mobile:" + mobile + "--verifyCode:" + "******" + "--goods:" + goods+ "--cpnId:" + cpnId + "--area:" + area);
                string text = HttpContext.Current.Request.QueryString["extparms"];
                // Calls XYgoodsCouponCal on PayWebSubmit, a name spelled differently from this web
                // method's.
                return new PayWebSubmit(cpnId, area).XYgoodsCouponCal(storeId, mobile, verifyCode, goods);
            }
            catch (Exception ex)
            {
                // Returns the envelope with only ex.Message and writes no error log entry.
                return @"<WU_ROOT><BODY><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统异常</TITLE><MESSAGE>" + ex.Message + @"</MESSAGE></HEAD></BODY></WU_ROOT>";
            }
        }
    }
}
