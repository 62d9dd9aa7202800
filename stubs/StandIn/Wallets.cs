// Stand-in for the wallet/barcode providers' APIs (not the real services): SJPay's gateway (WeChat barcode,
// SHA-256 signed JSON), YouLian's pay API (Alipay barcode, MD5 signed form), the WeChat merchant API
// (micropay, orderquery, refund as RefundSpecial and V3Helper call it, reverse, face auth info), SwiftPass's
// gateway (RSA_1_256 signed XML, reversal for FwtCongz) and Lcsw (face info, face pay, query, refund).
// Orders live in Order.All; each answer is signed with the merchant key of the demo configuration.
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIn;

/// <summary>
/// Plays several wallet and barcode payment gateways over plain HTTP. Register maps each path to a
/// handler. Each handler reads the request fields, finds the merchant's demo configuration and key,
/// and checks the request's signature. It then acts on the order the request names in the shared
/// Order.All table, so refunds and reversals change the same records that queries read back. Most
/// answers are signed with the same key, except WeChat's early FAIL answers. WeChat operations look
/// up any order paid with a WeChat code, preferring ones made through WeChat itself, so they can
/// see orders made through the other gateways too.
/// </summary>
public static class Wallets
{
    static readonly Dictionary<string, DateTime> FaceAuth = new Dictionary<string, DateTime>();

    public static void Register()
    {
        Program.Route("sjpay/gateway", SJPay);
        Program.Route("youlian/payapi/pay/barcode", r => YouLian(r, "pay"));
        Program.Route("youlian/payapi/pay/query_order", r => YouLian(r, "query"));
        Program.Route("youlian/payapi/pay/refund_order", r => YouLian(r, "refund"));
        Program.Route("youlian/pay/cancel_order", r => YouLian(r, "cancel"));
        Program.Route("pay/micropay", r => WeChat(r, "micropay"));
        Program.Route("pay/orderquery", r => WeChat(r, "orderquery"));
        // Unlike the real WeChat merchant API, which needs the merchant's API client certificate
        // on secapi paths such as refund and reverse, this route is served over plain HTTP and
        // checks only the MD5 sign.
        Program.Route("secapi/pay/refund", r => WeChat(r, "refund"));
        Program.Route("secapi/pay/reverse", r => WeChat(r, "reverse"));
        Program.Route("face/get_wxpayface_authinfo", r => WeChat(r, "faceinfo"));
        Program.Route("swiftpass/gateway", SwiftPass);
        Program.RoutePrefix("lcsw/pay", Lcsw);
        Program.Route("state/orders", r => Resp.Json(Order.All.Values));
    }

    // ---------------- SJPay: JSON, Sign = sha256(sorted k=v & incl. Key), TxnType 2 pay 3 cancel 4 refund 5 query 6 refund query
    static string SJSign(IEnumerable<KeyValuePair<string, string>> d, string key, StringComparer cmp) =>
        Program.Sha256Hex(string.Join("&", d.Where(p => p.Key != "Sign" && !string.IsNullOrEmpty(p.Value))
            .Append(new KeyValuePair<string, string>("Key", key)).OrderBy(p => p.Key, cmp).Select(p => p.Key + "=" + p.Value)));

    static Resp SJPay(Req r)
    {
        var f = r.Json?.Properties().ToDictionary(p => p.Name, p => p.Value.ToString()) ?? new Dictionary<string, string>();
        string cfg = Program.CfgWhere("PartnerID", f.GetValueOrDefault("PartnerID"));
        string key = cfg == null ? null : Program.Cfg(cfg, "Key");
        JObject Answer(string code, string desc, Order o = null, decimal? amt = null, string no = null)
        {
            var a = new Dictionary<string, string>
            {
                ["RespCode"] = code, ["RespDesc"] = desc, ["TxnType"] = f.GetValueOrDefault("TxnType"),
                ["TxnAnsTime"] = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"), ["MerchantName"] = cfg == null ? "" : Program.Cfg(cfg, "MerchantName")
            };
            if (o != null)
            {
                a["PlatformTxnNo"] = no ?? o.TradeNo;
                a["TxnAmt"] = Program.Yuan(amt ?? o.Amount);
                a["AccType"] = o.Wallet == "ALIPAY" ? "1" : o.Wallet == "WECHAT" ? "2" : "5";
                a["QRCode"] = o.AuthCode;
            }
            if (key != null) a["Sign"] = SJSign(a, key, StringComparer.Ordinal);
            return JObject.FromObject(a);
        }
        if (key == null) return Resp.Json(Answer("XX", "合作方不存在"));
        string sign = f.GetValueOrDefault("Sign") ?? "";
        bool signed = new[] { StringComparer.Ordinal, StringComparer.OrdinalIgnoreCase }.Any(c =>
        {
            string s1 = SJSign(f, key, c);
            var again = new Dictionary<string, string>(f.Where(p => p.Key != "Sign")) { ["Sign!"] = s1 };
            // RefundQuery signs twice (the second time with the first Sign among the fields).
            string s2 = Program.Sha256Hex(string.Join("&", again.Select(p => new KeyValuePair<string, string>(p.Key == "Sign!" ? "Sign" : p.Key, p.Value))
                .Where(p => !string.IsNullOrEmpty(p.Value)).Append(new KeyValuePair<string, string>("Key", key)).OrderBy(p => p.Key, c).Select(p => p.Key + "=" + p.Value)));
            return sign == s1 || sign == s2;
        });
        if (!signed) return Resp.Json(Answer("XX", "签名错误"));
        string merchant = f.GetValueOrDefault("MerchantID");
        switch (f.GetValueOrDefault("TxnType"))
        {
            case "2":
                {
                    string code = f.GetValueOrDefault("QRCode"), wallet = Program.WalletOf(code);
                    decimal amt = Program.Dec(f.GetValueOrDefault("TxnAmt"));
                    if (wallet == null) return Resp.Json(Answer("XX", "付款码无效"));
                    if (amt <= 0) return Resp.Json(Answer("XX", "交易金额错误"));
                    if (Order.Find("SJPay", f["MerchantTxnNo"]) != null) return Resp.Json(Answer("XX", "商户订单号重复"));
                    var o = Order.Add(new Order { Provider = "SJPay", Merchant = merchant, OrderId = f["MerchantTxnNo"], TradeNo = Program.NewId("SJ"), AuthCode = code, Wallet = wallet, Amount = amt });
                    return Resp.Json(Answer("00", "交易成功", o));
                }
            case "5":
                {
                    var o = Order.Find("SJPay", f.GetValueOrDefault("OrgTxnNo"));
                    if (o == null) return Resp.Json(Answer("XX", "原交易不存在"));
                    if (o.Status == "REVERSED") return Resp.Json(Answer("XX", "交易已撤销", o));
                    return Resp.Json(Answer("00", o.Status == "REFUND" ? $"交易成功,已退款{Program.Yuan(o.Refunded)}" : "交易成功", o));
                }
            case "4":
                {
                    var o = Order.Find("SJPay", f.GetValueOrDefault("OrgTxnNo"));
                    if (o == null) return Resp.Json(Answer("XX", "原交易不存在"));
                    var rf = o.AddRefund(f.GetValueOrDefault("RefundTxnNo"), Program.Dec(f.GetValueOrDefault("RefundAmt")));
                    if (rf == null) return Resp.Json(Answer("XX", $"退款金额超过可退金额{Program.Yuan(o.Amount - o.Refunded)}"));
                    return Resp.Json(Answer("00", "退款成功", o, rf.Amount, rf.RefundNo));
                }
            case "6":
                {
                    var o = Order.Find("SJPay", f.GetValueOrDefault("OrgTxnNo"));
                    if (o == null || o.Refunds.Count == 0) return Resp.Json(Answer("XX", "无退款记录"));
                    return Resp.Json(Answer("00", "退款成功", o, o.Refunded, o.Refunds.Last().RefundNo));
                }
            case "3":
                {
                    var o = Order.Find("SJPay", f.GetValueOrDefault("OrgTxnNo"));
                    if (o == null) return Resp.Json(Answer("XX", "原交易不存在"));
                    if (o.Refunds.Count > 0) return Resp.Json(Answer("XX", "交易已退款,不能撤销"));
                    o.Status = "REVERSED";
                    return Resp.Json(Answer("00", "撤销成功", o));
                }
            default:
                return Resp.Json(Answer("XX", "不支持的交易类型"));
        }
    }

    // ---------------- YouLian: form (cancel: JSON), sign = MD5(sorted k=v & + "&signkey=" + key) upper
    static Resp YouLian(Req r, string op)
    {
        var f = r.Json?.Properties().ToDictionary(p => p.Name, p => p.Value.ToString()) ?? r.Form;
        string cfg = Program.CfgWhere("apikey", f.GetValueOrDefault("apikey"));
        string key = cfg == null ? null : Program.Cfg(cfg, "signkey");
        JObject Answer(string status, string msg, Dictionary<string, object> extra = null)
        {
            var a = new JObject { ["status"] = status, ["message"] = msg, ["version"] = "3.5", ["charset"] = "UTF-8", ["sign_type"] = "MD5" };
            if (extra != null) foreach (var kv in extra) a[kv.Key] = JToken.FromObject(kv.Value ?? "");
            if (key != null) a["sign"] = Program.Md5Hex(Program.SortedPairs(a.Properties().ToDictionary(p => p.Name, p => p.Value.ToString()), "&", "sign") + "&signkey=" + key).ToUpperInvariant();
            return a;
        }
        if (key == null) return Resp.Json(Answer("4001", "apikey 不存在"));
        if (!string.Equals(f.GetValueOrDefault("sign"), Program.Md5Hex(Program.SortedPairs(f, "&", "sign") + "&signkey=" + key), StringComparison.OrdinalIgnoreCase))
            return Resp.Json(Answer("4003", "签名错误"));
        string orderId = f.GetValueOrDefault("mch_orderid");
        var o = Order.Find("YouLian", orderId);
        Dictionary<string, object> Of(Order x) => new Dictionary<string, object>
        {
            ["mch_orderid"] = x.OrderId, ["orderid"] = x.TradeNo, ["trade_no"] = x.TradeNo, ["paymoney"] = x.Amount,
            ["service"] = x.Wallet == "WECHAT" ? "pay.wxpay.barcode" : "pay.alipay.barcode", ["paytime"] = x.Time.ToString("yyyy-MM-dd HH:mm:ss"),
            ["order_time"] = ((DateTimeOffset)x.Time).ToUnixTimeSeconds().ToString(), ["buyer_account"] = x.AuthCode.Substring(0, 4) + "****"
        };
        switch (op)
        {
            case "pay":
                {
                    string code = f.GetValueOrDefault("dynamic_id"), wallet = Program.WalletOf(code);
                    decimal amt = Program.Dec(f.GetValueOrDefault("money"));
                    if (wallet == null) return Resp.Json(Answer("4004", "付款码无效,请重新扫码"));
                    if (amt <= 0) return Resp.Json(Answer("4005", "金额错误"));
                    if (o != null) return Resp.Json(Answer("4006", "商户订单号重复"));
                    o = Order.Add(new Order { Provider = "YouLian", Merchant = cfg, OrderId = orderId, TradeNo = Program.NewId("YL"), AuthCode = code, Wallet = wallet, Amount = amt });
                    var d = Of(o);
                    d["paystatus"] = 1;
                    return Resp.Json(Answer("10000", "支付成功", d));
                }
            case "query":
                {
                    if (o == null) return Resp.Json(Answer("3040", "订单不存在", new Dictionary<string, object> { ["paystatus"] = 2 }));
                    var d = Of(o);
                    d["paystatus"] = o.Status == "REVERSED" ? 2 : 1;
                    d["refundmoney"] = Program.Yuan(o.Refunded);
                    return Resp.Json(Answer("10000", o.Status == "REVERSED" ? "订单已撤销" : "支付成功", d));
                }
            case "refund":
                {
                    if (o == null) return Resp.Json(Answer("3040", "订单不存在"));
                    var rf = o.AddRefund(f.GetValueOrDefault("nonce_str"), Program.Dec(f.GetValueOrDefault("refundmoney")));
                    if (rf == null) return Resp.Json(Answer("4002", $"可退金额不足,剩余{Program.Yuan(o.Amount - o.Refunded)}"));
                    var d = Of(o);
                    d["refund_no"] = rf.RefundNo;
                    d["refundmoney"] = Program.Yuan(rf.Amount);
                    d["refundtime"] = rf.Time.ToString("yyyy-MM-dd HH:mm:ss");
                    d["is_refund"] = "1";
                    return Resp.Json(Answer("10000", "退款成功", d));
                }
            default:
                {
                    if (o == null) return Resp.Json(Answer("3040", "订单不存在"));
                    if (o.Refunds.Count > 0) return Resp.Json(Answer("4007", "订单已退款,不能撤销"));
                    o.Status = "REVERSED";
                    return Resp.Json(Answer("10000", "撤销成功", Of(o)));
                }
        }
    }

    // ---------------- WeChat merchant API: XML, sign = MD5(sorted k=v & + "&key=" + key) upper
    static string WxSign(IDictionary<string, string> d, string key) =>
        Program.Md5Hex(Program.SortedPairs(d, "&", "sign") + "&key=" + key).ToUpperInvariant();

    static string WxXml(Dictionary<string, string> d, string key)
    {
        if (key != null) d["sign"] = WxSign(d, key);
        return new XElement("xml", d.Select(p => new XElement(p.Key, new XCData(p.Value ?? "")))).ToString(SaveOptions.DisableFormatting);
    }

    /// <summary>The WeChat merchant of a request: a configuration with ssl_key whose mchid or appid is the request's (RefundSpecial and V3Helper send the fixed MCHID of their code, so theirs is found by appid).</summary>
    static string WxKey(Dictionary<string, string> f)
    {
        string cfg = Program.Configs.Keys.FirstOrDefault(n => Program.Cfg(n, "ssl_key") != null && Program.Cfg(n, "mchid") == f.GetValueOrDefault("mch_id"))
                  ?? Program.Configs.Keys.FirstOrDefault(n => Program.Cfg(n, "ssl_key") != null && Program.Cfg(n, "appid") == f.GetValueOrDefault("appid"));
        return cfg == null ? null : Program.Cfg(cfg, "ssl_key");
    }

    static Order WxOrder(Dictionary<string, string> f)
    {
        string id = f.GetValueOrDefault("out_trade_no"), tid = f.GetValueOrDefault("transaction_id");
        return Order.All.Values.Where(o => o.Wallet == "WECHAT").OrderBy(o => o.Provider == "WX" ? 0 : 1)
            .FirstOrDefault(o => (!string.IsNullOrEmpty(id) && o.OrderId == id) || (!string.IsNullOrEmpty(tid) && o.TradeNo == tid));
    }

    static Resp WeChat(Req r, string op)
    {
        Dictionary<string, string> f;
        try { f = Program.XmlFields(r.Body); } catch (Exception) { return Resp.Xml(WxXml(new Dictionary<string, string> { ["return_code"] = "FAIL", ["return_msg"] = "XML格式错误" }, null)); }
        string key = WxKey(f);
        if (key == null) return Resp.Xml(WxXml(new Dictionary<string, string> { ["return_code"] = "FAIL", ["return_msg"] = "商户号或appid不存在" }, null));
        // The sign is always recomputed as MD5 here, whatever sign_type the request names; the
        // real API also accepts HMAC-SHA256 signatures, and a request signed that way fails this
        // check.
        if (f.GetValueOrDefault("sign") != WxSign(f, key)) return Resp.Xml(WxXml(new Dictionary<string, string> { ["return_code"] = "FAIL", ["return_msg"] = "签名错误" }, null));
        var a = new Dictionary<string, string>
        {
            ["return_code"] = "SUCCESS", ["return_msg"] = "OK", ["appid"] = f.GetValueOrDefault("appid"), ["mch_id"] = f.GetValueOrDefault("mch_id"),
            ["sub_mch_id"] = f.GetValueOrDefault("sub_mch_id"), ["nonce_str"] = Guid.NewGuid().ToString("N")
        };
        Resp Err(string code, string des) { a["result_code"] = "FAIL"; a["err_code"] = code; a["err_code_des"] = des; a["recall"] = "N"; return Resp.Xml(WxXml(a, key)); }
        void Fill(Order o)
        {
            a["result_code"] = "SUCCESS";
            a["out_trade_no"] = o.OrderId;
            a["transaction_id"] = o.TradeNo;
            a["total_fee"] = ((int)(o.Amount * 100)).ToString();
            a["fee_type"] = "CNY";
            a["trade_type"] = "MICROPAY";
            a["time_end"] = o.Time.ToString("yyyyMMddHHmmss");
        }
        switch (op)
        {
            case "micropay":
                {
                    string code = f.GetValueOrDefault("auth_code");
                    if (Program.WalletOf(code) != "WECHAT") return Err("AUTH_CODE_INVALID", "付款码无效,请重新扫码");
                    if (!int.TryParse(f.GetValueOrDefault("total_fee"), out int fee) || fee <= 0) return Err("PARAM_ERROR", "total_fee 错误");
                    var old = Order.Find("WX", f.GetValueOrDefault("out_trade_no"));
                    if (old != null) return Err(old.Status == "SUCCESS" ? "ORDERPAID" : "ORDERREVERSED", "订单号重复");
                    var o = Order.Add(new Order { Provider = "WX", Merchant = f.GetValueOrDefault("mch_id"), OrderId = f.GetValueOrDefault("out_trade_no"), TradeNo = "4200" + Program.NewId(""), AuthCode = code, Wallet = "WECHAT", Amount = fee / 100m });
                    Fill(o);
                    return Resp.Xml(WxXml(a, key));
                }
            case "orderquery":
                {
                    var o = WxOrder(f);
                    if (o == null) return Err("ORDERNOTEXIST", "此交易订单号不存在");
                    Fill(o);
                    a["trade_state"] = o.Status == "REVERSED" ? "REVOKED" : o.Status;
                    a["trade_state_desc"] = o.Status == "SUCCESS" ? "支付成功" : o.Status == "REFUND" ? "转入退款" : "已撤销";
                    return Resp.Xml(WxXml(a, key));
                }
            case "refund":
                {
                    var o = WxOrder(f);
                    if (o == null) return Err("ORDERNOTEXIST", "此交易订单号不存在");
                    int.TryParse(f.GetValueOrDefault("total_fee"), out int total);
                    int.TryParse(f.GetValueOrDefault("refund_fee"), out int fee);
                    if (total != (int)(o.Amount * 100)) return Err("INVALID_REQUEST", "订单金额与原交易不符");
                    var rf = o.AddRefund(f.GetValueOrDefault("out_refund_no"), fee / 100m);
                    if (rf == null) return Err("NOTENOUGH", "可退金额不足");
                    Fill(o);
                    a["out_refund_no"] = rf.RefundId;
                    a["refund_id"] = rf.RefundNo;
                    a["refund_fee"] = ((int)(rf.Amount * 100)).ToString();
                    return Resp.Xml(WxXml(a, key));
                }
            case "reverse":
                {
                    var o = WxOrder(f);
                    if (o == null) return Err("ORDERNOTEXIST", "此交易订单号不存在");
                    if (o.Refunds.Count > 0) return Err("REVERSE_EXPIRE", "订单已退款,不能撤销");
                    o.Status = "REVERSED";
                    a["result_code"] = "SUCCESS";
                    a["recall"] = "N";
                    return Resp.Xml(WxXml(a, key));
                }
            default:
                {
                    if (string.IsNullOrEmpty(f.GetValueOrDefault("rawdata")) || string.IsNullOrEmpty(f.GetValueOrDefault("device_id")))
                        return Resp.Xml(WxXml(new Dictionary<string, string> { ["return_code"] = "FAIL", ["return_msg"] = "rawdata/device_id 不能为空" }, key));
                    string auth = "WXFACE" + Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
                    FaceAuth[auth] = DateTime.Now.AddHours(1);
                    a["authinfo"] = auth;
                    a["expires_in"] = "3600";
                    a["store_id"] = f.GetValueOrDefault("store_id");
                    return Resp.Xml(WxXml(a, key));
                }
        }
    }

    // ---------------- SwiftPass: XML, RSA_1_256 = SHA256withRSA over sorted k=v & (base64); merchant key verifies, platform key signs
    public static RSA Rsa(string pemFile)
    {
        var rsa = RSA.Create();
        rsa.ImportFromPem(File.ReadAllText(Path.Combine(Program.DataDir, pemFile)));
        return rsa;
    }

    static Resp SwiftPass(Req r)
    {
        Dictionary<string, string> f;
        try { f = Program.XmlFields(r.Body); } catch (Exception) { return Resp.Xml("<xml><status>500</status><message>XML格式错误</message></xml>"); }
        var a = new Dictionary<string, string> { ["version"] = f.GetValueOrDefault("version"), ["charset"] = "UTF-8", ["sign_type"] = "RSA_1_256", ["status"] = "0", ["mch_id"] = f.GetValueOrDefault("mch_id"), ["nonce_str"] = Guid.NewGuid().ToString("N") };
        Resp Send()
        {
            using var plat = Rsa("keys/swiftpass_plat.key.pem");
            a["sign"] = Convert.ToBase64String(plat.SignData(Encoding.UTF8.GetBytes(Program.SortedPairs(a, "&", "sign")), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            return Resp.Xml(new XElement("xml", a.Select(p => new XElement(p.Key, new XCData(p.Value ?? "")))).ToString(SaveOptions.DisableFormatting));
        }
        Resp Err(string code, string msg) { a["result_code"] = "1"; a["err_code"] = code; a["err_msg"] = msg; return Send(); }
        if (Program.CfgWhere("mch_id", f.GetValueOrDefault("mch_id")) == null) { a["status"] = "400"; a["message"] = "商户号不存在"; return Send(); }
        bool ok;
        try
        {
            using var mch = Rsa("keys/swiftpass_mch.pub.pem");
            ok = mch.VerifyData(Encoding.UTF8.GetBytes(Program.SortedPairs(f, "&", "sign")), Convert.FromBase64String(f.GetValueOrDefault("sign") ?? ""), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }
        catch (FormatException) { ok = false; }
        if (!ok) { a["status"] = "400"; a["message"] = "验证签名不通过"; return Send(); }
        var o = Order.Find("SwiftPass", f.GetValueOrDefault("out_trade_no"));
        switch (f.GetValueOrDefault("service"))
        {
            case "unified.trade.micropay":
                {
                    string code = f.GetValueOrDefault("auth_code"), wallet = Program.WalletOf(code);
                    if (wallet == null) return Err("AUTHCODE_ERROR", "付款码无效");
                    if (o != null) return Err("ORDERPAID", "订单号重复");
                    o = Order.Add(new Order { Provider = "SwiftPass", Merchant = f["mch_id"], OrderId = f["out_trade_no"], TradeNo = Program.NewId("SP"), AuthCode = code, Wallet = wallet, Amount = Program.Dec(f.GetValueOrDefault("total_fee")) / 100 });
                    a["result_code"] = "0"; a["pay_result"] = "0"; a["out_trade_no"] = o.OrderId; a["transaction_id"] = o.TradeNo; a["total_fee"] = ((int)(o.Amount * 100)).ToString();
                    return Send();
                }
            case "unified.trade.query":
                if (o == null) return Err("ORDERNOTEXIST", "订单不存在");
                a["result_code"] = "0"; a["trade_state"] = o.Status == "REVERSED" ? "REVOKED" : o.Status; a["out_trade_no"] = o.OrderId; a["transaction_id"] = o.TradeNo; a["total_fee"] = ((int)(o.Amount * 100)).ToString();
                return Send();
            case "unified.micropay.reverse":
                if (o == null) return Err("ORDERNOTEXIST", "订单不存在");
                if (o.Refunds.Count > 0) return Err("REVERSE_EXPIRE", "订单已退款,不能冲正");
                o.Status = "REVERSED";
                a["result_code"] = "0"; a["out_trade_no"] = o.OrderId;
                return Send();
            default:
                return Err("SERVICE_ERROR", "不支持的接口" + f.GetValueOrDefault("service"));
        }
    }

    // ---------------- Lcsw: JSON or form, key_sign = MD5(k=v & in sent order + "&access_token=" + key) lower
    static Resp Lcsw(Req r)
    {
        string op = r.Path.Substring(r.Path.LastIndexOf('/') + 1);
        var fields = r.Json?.Properties().Select(p => new KeyValuePair<string, string>(p.Name, p.Value.ToString())).ToList() ?? r.Form.ToList();
        var f = fields.ToDictionary(p => p.Key, p => p.Value);
        string cfg = Program.CfgWhere("merchantno", f.GetValueOrDefault("merchant_no"));
        string terminal = f.GetValueOrDefault("terminal_id") ?? f.GetValueOrDefault("terminal_no");
        string key = null;
        if (cfg != null)
        {
            var keys = JArray.Parse(Program.Cfg(cfg, "configkey") ?? "[]");
            key = (string)keys.FirstOrDefault(k => (string)k["terminal"] == terminal)?["key"];
        }
        var a = new JObject { ["return_code"] = "01", ["return_msg"] = "成功", ["merchant_no"] = f.GetValueOrDefault("merchant_no"), ["terminal_id"] = terminal };
        Resp Send()
        {
            if (key != null) a["key_sign"] = Program.Md5Hex(string.Join("&", a.Properties().Where(p => p.Name != "key_sign").Select(p => p.Name + "=" + p.Value)) + "&access_token=" + key);
            return Resp.Json(a);
        }
        Resp Err(string msg, string ret = "02") { a["return_code"] = ret; a["return_msg"] = msg; a["result_code"] = "02"; return Send(); }
        if (key == null) return Err("商户号或终端号不存在");
        string inOrder = string.Join("&", fields.Where(p => p.Key != "key_sign").Select(p => p.Key + "=" + p.Value)) + "&access_token=" + key;
        string sorted = Program.SortedPairs(f, "&", "key_sign") + "&access_token=" + key;
        string sign = f.GetValueOrDefault("key_sign") ?? "";
        if (!sign.Equals(Program.Md5Hex(inOrder), StringComparison.OrdinalIgnoreCase) && !sign.Equals(Program.Md5Hex(sorted), StringComparison.OrdinalIgnoreCase))
            return Err("签名错误");
        string wallet = f.GetValueOrDefault("pay_type") == "020" ? "ALIPAY" : "WECHAT";
        a["pay_type"] = f.GetValueOrDefault("pay_type");
        switch (op)
        {
            case "faceinfo":
                if (string.IsNullOrEmpty(f.GetValueOrDefault("rawdata"))) return Err("rawdata 不能为空", "01");
                string auth = "LCFACE" + Convert.ToHexString(RandomNumberGenerator.GetBytes(20));
                FaceAuth[auth] = DateTime.Now.AddHours(1);
                a["result_code"] = "01"; a["authinfo"] = auth; a["terminal_trace"] = f.GetValueOrDefault("trace_no"); a["sub_mchid_info"] = Program.Cfg(cfg, "merchantno");
                return Send();
            case "facepay":
            case "barcodepay":
                {
                    string code = f.GetValueOrDefault("auth_no");
                    if (string.IsNullOrEmpty(code) || (op == "barcodepay" && Program.WalletOf(code) == null)) return Err("授权码无效", "01");
                    string id = f.GetValueOrDefault("terminal_trace");
                    if (Order.Find("Lcsw", id) != null) return Err("订单号重复", "01");
                    var o = Order.Add(new Order { Provider = "Lcsw", Merchant = f["merchant_no"], OrderId = id, TradeNo = Program.NewId("LC"), AuthCode = code, Wallet = op == "barcodepay" ? Program.WalletOf(code) : wallet, Amount = Program.Dec(f.GetValueOrDefault("total_fee")) / 100 });
                    a["result_code"] = "01"; a["terminal_trace"] = o.OrderId; a["out_trade_no"] = o.TradeNo; a["total_fee"] = ((int)(o.Amount * 100)).ToString(); a["end_time"] = o.Time.ToString("yyyyMMddHHmmss");
                    return Send();
                }
            case "query":
                {
                    var o = Order.Find("Lcsw", f.GetValueOrDefault("pay_trace")) ?? Order.All.Values.FirstOrDefault(x => x.Provider == "Lcsw" && x.TradeNo == f.GetValueOrDefault("out_trade_no"));
                    if (o == null) return Err("订单不存在", "01");
                    a["result_code"] = "01"; a["trade_state"] = o.Status == "REVERSED" ? "REVOKED" : o.Status; a["terminal_trace"] = o.OrderId; a["out_trade_no"] = o.TradeNo;
                    a["total_fee"] = ((int)(o.Amount * 100)).ToString(); a["pay_type"] = o.Wallet == "ALIPAY" ? "020" : "010";
                    return Send();
                }
            case "refund":
                {
                    var o = Order.All.Values.FirstOrDefault(x => x.Provider == "Lcsw" && (x.TradeNo == f.GetValueOrDefault("out_trade_no") || x.OrderId == f.GetValueOrDefault("pay_trace")));
                    if (o == null) return Err("订单不存在", "01");
                    var rf = o.AddRefund(f.GetValueOrDefault("terminal_trace"), Program.Dec(f.GetValueOrDefault("refund_fee")) / 100);
                    if (rf == null) return Err("可退金额不足", "01");
                    a["result_code"] = "01"; a["out_refund_no"] = rf.RefundNo; a["out_trade_no"] = o.TradeNo; a["refund_fee"] = ((int)(rf.Amount * 100)).ToString();
                    return Send();
                }
            case "cancel":
                {
                    var o = Order.All.Values.FirstOrDefault(x => x.Provider == "Lcsw" && (x.TradeNo == f.GetValueOrDefault("out_trade_no") || x.OrderId == f.GetValueOrDefault("pay_trace")));
                    if (o == null) return Err("订单不存在", "01");
                    if (o.Refunds.Count > 0) return Err("订单已退款,不能撤销", "01");
                    o.Status = "REVERSED";
                    a["result_code"] = "01"; a["out_trade_no"] = o.TradeNo;
                    return Send();
                }
            default:
                return Err("不支持的接口" + op);
        }
    }
}
