/*
 * Wraps a member-card payment JSON API and returns every result as an XmlDocument shaped
 * WU_ROOT/HEAD/BODY. The constructor picks the base address and cashier credentials, letting a
 * per-store entry override the default login. Each business method builds a request object and
 * sends it through Post, which gets a cached bearer token from GetToken and logs in again once if
 * the server answers 401. Pay falls back to a polling Inquire when the payment is still pending or
 * the network call fails. Successes fill a RETURN_DATA element under BODY through NewResult and
 * AddSuccess, and failures go through Fail, which puts TITLE and MESSAGE in HEAD and leaves BODY
 * empty.
 */
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json;
using PayBLL.RennonexPay.Model;

namespace NORVADEX.Pay.EvroLin.RennonexPay
{
    /// <summary>
    /// 新乐山会员卡（收银员登录取令牌，Bearer认证的JSON接口）：会员码/卡付款、查询、退款、余额查询
    /// </summary>
    public class Submit
    {
        /// <summary>
        /// Stored without a trailing slash, so appending the path constants, which all start with
        /// '/', gives exactly one slash.
        /// </summary>
        private string url { get; set; }
        private string username { get; set; }
        private string password { get; set; }
        private string notify_url { get; set; }
        /// <summary>
        /// The value "1" selects the default payment label in AddSuccess, and any other value is
        /// written into the payment element as it stands.
        /// </summary>
        private string isacronym { get; set; }

        /// <summary>
        /// 令牌缓存（按接口地址+收银员），过期前重复使用
        /// </summary>
        private static readonly ConcurrentDictionary<string, Tuple<string, DateTime>> tokens = new ConcurrentDictionary<string, Tuple<string, DateTime>>();

        //登录
        private const string login_url = "/api/cashier/login";
        //会员查询
        private const string member_url = "/api/member/query";
        //付款
        private const string pay_url = "/api/pay/micropay";
        //订单查询
        private const string query_url = "/api/pay/query";
        //退款
        private const string refund_url = "/api/pay/refund";

        /// <summary>
        /// 加载配置：url、username、password、notify_url、isacronym；
        /// CodeRelation为门店对应收银员的JSON数组[{"Code":"","username":"","password":""}]
        /// </summary>
        public Submit(string filename, string rec_organ)
        {
            // The config file is decrypted with this machine's MAC address as input, and a null
            // result stops construction with an exception.
            XElement config = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
            if (config == null)
            {
                throw new Exception("加载配置出错,请检查配置文件");
            }
            url = config.Element("url")?.Value.Trim().TrimEnd('/');
            username = config.Element("username")?.Value.Trim();
            password = config.Element("password")?.Value.Trim();
            // A missing element gives an empty string, so the pay request never carries a null
            // notify_url.
            notify_url = config.Element("notify_url")?.Value.Trim() ?? "";
            // A missing or empty isacronym defaults to "1".
            isacronym = string.IsNullOrEmpty(config.Element("isacronym")?.Value) ? "1" : config.Element("isacronym").Value.Trim();
            string code = config.Element("CodeRelation")?.Value.Trim();
            if (!string.IsNullOrEmpty(code))
            {
                // Only the first entry whose Code exactly equals rec_organ is used, and later
                // duplicates are ignored. Malformed JSON throws here and aborts construction.
                var relation = Newtonsoft.Json.Linq.JArray.Parse(code).FirstOrDefault(x => x["Code"]?.ToString() == rec_organ);
                if (relation != null)
                {
                    // A matched entry replaces both values, so an entry without a password leaves
                    // password null rather than keeping the default.
                    username = relation["username"]?.ToString();
                    password = relation["password"]?.ToString();
                }
            }
            // Only url and username are required, and an empty password is still accepted.
            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(username))
            {
                throw new Exception("加载配置出错,url、username不能为空");
            }
        }

        /// <summary>
        /// 付款（会员码/卡号）
        /// </summary>
        /// <param name="money">支付金额（分）</param>
        public XmlDocument Pay(string order_id, string subject, int money, int discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            XElement body;
            XDocument doc = NewResult(out body);
            try
            {
                // The amount arrives in fen and goes out as a yuan string, e.g. 1234 becomes
                // "12.34" and 5 becomes "0.05".
                var req = new PayRequest
                {
                    amount = (Convert.ToDecimal(money) / 100).ToString("0.00"),
                    out_trade_no = order_id,
                    auth_code = auth_code,
                    notify_url = notify_url
                };
                // A non-401 HTTP or network failure surfaces here as a WebException and is handled
                // by the catch below.
                PayResponse res = Post<PayResponse>(pay_url, req, order_id, "支付");
                if (!res.success)
                {
                    // A rejected request fails at once without polling.
                    return Fail("支付失败", res.code + ":" + res.message);
                }
                // Status is compared case-insensitively. Missing data gives a null status, which
                // falls through to the failure branch.
                string status = res.data?.status?.ToUpper();
                if (status == "SUCCESS")
                {
                    if (pr != null)
                    {
                        // TransID is set only on an immediate success, not when the result comes
                        // from polling.
                        pr.TransID = res.data.order_no;
                    }
                    AddSuccess(body, order_id, res.data.order_no, money, "新乐山_支付");
                }
                else if (status == "PAYING" || status == "WAITING")
                {
                    // A pending payment is polled with the platform order number, and the polling
                    // result is returned unchanged.
                    return Inquire(order_id, res.data.order_no, "", rec_organ, "", "", true);
                }
                else
                {
                    return Fail("支付失败", res.message + "；" + res.data?.status);
                }
            }
            catch (WebException wex)
            {
                // After a network error the outcome is unknown, so the order is polled by our
                // order id alone with an empty platform number.
                NoPay.Submit.Log("RennonexPay", order_id + "======支付请求网络异常：" + wex.Message + "，启动查询");
                return Inquire(order_id, "", "", rec_organ, "", "", true);
            }
            catch (Exception ex)
            {
                // Other errors, such as a rejected login or unparsable JSON, are reported without
                // polling.
                return Fail("支付内部错误", ex.Message + ex.InnerException?.Message);
            }
            // Reached only through the immediate SUCCESS branch.
            return ToXml(doc);
        }

        /// <summary>
        /// 订单查询（订单状态：0待支付，1已支付，2已退款，3已关闭）
        /// </summary>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ, string cpnID, string area)
        {
            // The public overload makes a single query with no waiting.
            return Inquire(order_id, pay_nd, auth_type, rec_organ, cpnID, area, false);
        }

        private XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ, string cpnID, string area, bool isFor)
        {
            XElement body;
            XDocument doc = NewResult(out body);
            try
            {
                // The default is one attempt. When polling, LMPollingTimes sets the count, with a
                // default of 45, so up to 44 two-second pauses of about 88 seconds in total. A
                // non-numeric setting throws and is reported as an internal error.
                int times = 1;
                if (isFor)
                {
                    string t = ConfigurationManager.AppSettings["LMPollingTimes"];
                    times = Convert.ToInt32(string.IsNullOrEmpty(t) ? "45" : t);
                }
                OrderData order = null;
                QueryOrderResponse res = null;
                // Post-decrement: with times = 1 the body runs exactly once.
                while (times-- > 0)
                {
                    res = Post<QueryOrderResponse>(query_url, new QueryOrderRequest { order_no = pay_nd ?? "", out_trade_no = order_id }, order_id, "查询");
                    // The entry whose out_trade_no equals our order id is preferred, otherwise the
                    // first entry is taken.
                    order = res.data?.FirstOrDefault(x => x.out_trade_no == order_id) ?? res.data?.FirstOrDefault();
                    // Polling continues only while the request succeeds and the order is still in
                    // status 0.
                    if (!res.success || order == null || order.status != 0)
                        break;
                    // No pause after the last attempt.
                    if (times > 0)
                        System.Threading.Thread.Sleep(2000);
                }
                // Statuses 1 and 2 are both reported as success. If the attempts run out while the
                // status is still 0, the failure branch is taken. A polling count of 0 or less
                // skips the loop, leaves res null and ends in the catch.
                if (res.success && order != null && (order.status == 1 || order.status == 2))
                {
                    // The yuan amount is converted back to fen, e.g. "12.34" becomes 1234.
                    AddSuccess(body, order_id, order.order_no, (int)Math.Round(Convert.ToDecimal(order.amount) * 100), "新乐山_查询");
                }
                else
                {
                    return Fail("查询失败", res.code + ":" + res.message + (order == null ? "" : "；订单状态" + order.status));
                }
            }
            catch (Exception ex)
            {
                return Fail("查询内部错误", ex.Message + ex.InnerException?.Message);
            }
            return ToXml(doc);
        }

        /// <summary>
        /// 退款
        /// </summary>
        /// <param name="refund_fee">退款金额（分）</param>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            XElement body;
            XDocument doc = NewResult(out body);
            try
            {
                // The refund request needs the platform order number, so it is looked up by our
                // order id when the caller has none.
                if (string.IsNullOrEmpty(pay_nd))
                {
                    //没有平台单号时先按我方订单号查出
                    QueryOrderResponse q = Post<QueryOrderResponse>(query_url, new QueryOrderRequest { order_no = "", out_trade_no = order_id }, order_id, "退款前查询");
                    // If no entry matches, pay_nd stays null and the refund is sent with a null
                    // order_no.
                    pay_nd = q.data?.FirstOrDefault(x => x.out_trade_no == order_id)?.order_no;
                }
                var req = new RefundRequest
                {
                    order_no = pay_nd,
                    refund_amount = (Convert.ToDecimal(refund_fee) / 100).ToString("0.00"),
                    reason = string.IsNullOrWhiteSpace(reason) ? "退款" : reason
                };
                RefundResponse res = Post<RefundResponse>(refund_url, req, order_id, "退款");
                string status = res.data?.status?.ToUpper();
                // REFUNDING counts as success, and the refund_no is returned in pay_nd.
                if (res.success && (status == "SUCCESS" || status == "REFUNDING"))
                {
                    AddSuccess(body, order_id, res.data.refund_no, refund_fee, "新乐山_退款");
                }
                else
                {
                    return Fail("退款失败", res.code + ":" + res.message + "；" + res.data?.status);
                }
            }
            catch (Exception ex)
            {
                return Fail("退款内部错误", ex.Message + ex.InnerException?.Message);
            }
            return ToXml(doc);
        }

        /// <summary>
        /// 余额查询（卡号/会员码）
        /// </summary>
        public XmlDocument BalanceQuery(string order_id, string rec_organ, string CardId, string OldPwd)
        {
            XElement body;
            XDocument doc = NewResult(out body);
            try
            {
                // CardId is sent as auth_code and also serves as the log key.
                MemberQueryResponse res = Post<MemberQueryResponse>(member_url, new MemberQueryRequest { auth_code = CardId }, CardId, "余额查询");
                if (res.success && res.data != null)
                {
                    body.Add(new XElement("return_code", "SUCCESS"));
                    body.Add(new XElement("return_msg", ""));
                    body.Add(new XElement("card_no", res.data.barcode));
                    body.Add(new XElement("name", res.data.name));
                    // Balance and points are copied as returned, without unit conversion.
                    body.Add(new XElement("balance", res.data.balance));
                    body.Add(new XElement("points", res.data.points));
                    body.Add(new XElement("pay_info", "新乐山_余额查询"));
                }
                else
                {
                    return Fail("余额查询", "余额查询失败:" + res.code + "；" + res.message);
                }
            }
            catch (Exception ex)
            {
                return Fail("余额查询内部错误", ex.Message + ex.InnerException?.Message);
            }
            return ToXml(doc);
        }

        /// <summary>
        /// 取令牌：缓存未过期时直接用，否则登录
        /// </summary>
        private string GetToken(bool refresh)
        {
            // Tokens are keyed by base address and username, so stores that share a cashier also
            // share one cached token.
            string cacheKey = url + "|" + username;
            Tuple<string, DateTime> cached;
            // refresh = true skips the cache and always logs in again.
            if (!refresh && tokens.TryGetValue(cacheKey, out cached) && cached.Item2 > DateTime.Now)
            {
                return cached.Item1;
            }
            // The login request is sent without an Authorization header.
            string res = HttpPost(url + login_url, JsonConvert.SerializeObject(new LoginRequest { username = username, password = password }), null);
            LoginResponse login = JsonConvert.DeserializeObject<LoginResponse>(res);
            if (login == null || !login.success || login.data == null)
            {
                throw new Exception("收银员登录失败：" + login?.code + login?.message);
            }
            DateTime expires;
            // Any expires_in that does not parse as a date-time falls back to one hour from now.
            if (!DateTime.TryParse(login.data.expires_in, out expires))
            {
                expires = DateTime.Now.AddHours(1);
            }
            // token_type defaults to "Bearer", and the stored value is the complete header, e.g.
            // "Bearer abc".
            string token = (string.IsNullOrEmpty(login.data.token_type) ? "Bearer" : login.data.token_type) + " " + login.data.access_token;
            // The stored expiry is one minute early, so a token is replaced before its stated end.
            // Concurrent logins simply overwrite each other.
            tokens[cacheKey] = Tuple.Create(token, expires.AddMinutes(-1));
            return token;
        }

        /// <summary>
        /// 带令牌请求；令牌失效（401）时重新登录再请求一次
        /// </summary>
        private T Post<T>(string path, object req, string order_id, string title) where T : BaseResponse
        {
            string data = JsonConvert.SerializeObject(req);
            NoPay.Submit.Log("RennonexPay", order_id + "======" + title + "请求报文：" + data);
            string res;
            try
            {
                // GetToken runs before the request, so a failed login throws from here.
                res = HttpPost(url + path, data, GetToken(false));
            }
            catch (WebException wex) when ((wex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Unauthorized)
            {
                // Retried once with a fresh login, and a second 401 propagates to the caller.
                res = HttpPost(url + path, data, GetToken(true));
            }
            NoPay.Submit.Log("RennonexPay", order_id + "======" + title + "响应报文：" + res);
            // Only 2xx bodies reach this point, because GetResponse throws on other statuses. An
            // empty body deserializes to null and is turned into an exception.
            T result = JsonConvert.DeserializeObject<T>(res);
            if (result == null)
            {
                throw new Exception(title + "无响应");
            }
            return result;
        }

        /// <summary>
        /// JSON报文POST，超时取TimeOut配置（秒，默认20）
        /// </summary>
        private static string HttpPost(string url, string data, string authorization)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            // A missing or non-numeric TimeOut setting is swallowed and leaves the 20-second
            // default.
            int timeOut = 20;
            try
            {
                timeOut = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
            }
            catch
            {
            }
            // The setting is in seconds, and HttpWebRequest.Timeout takes milliseconds.
            request.Timeout = timeOut * 1000;
            request.ContentType = "application/json;charset=UTF-8";
            request.Accept = "application/json";
            if (!string.IsNullOrEmpty(authorization))
            {
                request.Headers.Add("Authorization", authorization);
            }
            byte[] bytes = Encoding.UTF8.GetBytes(data);
            // The length is counted in UTF-8 bytes, not characters, so Chinese text is sized
            // correctly.
            request.ContentLength = bytes.Length;
            using (Stream s = request.GetRequestStream())
            {
                s.Write(bytes, 0, bytes.Length);
            }
            // GetResponse throws a WebException for non-success statuses, and Post reads that
            // exception to detect 401.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return sr.ReadToEnd();
            }
        }

        /// <summary>
        /// Success fields use fen for money, and a null platform number is written as empty.
        /// </summary>
        private void AddSuccess(XElement body, string order_id, string pay_nd, int money, string pay_info)
        {
            body.Add(new XElement("return_code", "SUCCESS"));
            body.Add(new XElement("return_msg", ""));
            body.Add(new XElement("order_id", order_id));
            body.Add(new XElement("pay_nd", pay_nd ?? ""));
            body.Add(new XElement("money_type", "CNY"));
            body.Add(new XElement("money", money));
            body.Add(new XElement("pay_info", pay_info));
            // With isacronym "1" the fixed label is used, otherwise the configured text.
            body.Add(new XElement("payment", isacronym == "1" ? "新乐山卡" : isacronym));
        }

        private static XDocument NewResult(out XElement body)
        {
            // Success HEAD carries only namespace declarations, with no TITLE or MESSAGE.
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            body = new XElement("RETURN_DATA");
            // The body is handed back through out so callers can add fields after the document
            // exists.
            doc.Root.Add(new XElement("BODY", body));
            return doc;
        }

        private static XmlDocument Fail(string title, string message)
        {
            NoPay.Submit.Log("RennonexPay", title + "：" + message);
            // Failure documents put TYPE, CODE "200", TITLE and MESSAGE in HEAD and leave BODY
            // empty, so they differ from successes by content, not by code.
            XDocument doc = new XDocument(new XElement("WU_ROOT",
                new XElement("HEAD",
                    new XAttribute(XNamespace.Xmlns + "xsi", "http://www.w3.org/2001/XMLSchema-instance"),
                    new XAttribute(XNamespace.Xmlns + "xsd", "http://www.w3.org/2001/XMLSchema"),
                    new XElement("TYPE", "REMOTEACCESS"),
                    new XElement("CODE", "200"),
                    new XElement("TITLE", title),
                    new XElement("MESSAGE", message)),
                new XElement("BODY")));
            return ToXml(doc);
        }

        private static XmlDocument ToXml(XDocument xdoc)
        {
            XmlDocument doc = new XmlDocument();
            // Converted through its string form so callers get a System.Xml document.
            doc.LoadXml(xdoc.ToString());
            return doc;
        }
    }
}
