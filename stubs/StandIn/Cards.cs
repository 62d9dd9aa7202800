// Stand-in for the card, member and coupon providers' APIs (not the real services): UNBankMerchant's
// stored-value card API (pay, query, refund, refund query, card balance; MD5 "mac" over the sorted values,
// the URL and the secret), the XY member/coupon API (one URL, field "function" selects the operation, xykey
// checked), Witeoff's coupon API (login token, ticket list, ticket write-off) and Unicom's gateway
// (signed XML; pay, refund, reversal). Cards, members and coupons start from data/state.json.
using System.Security.Cryptography;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIn;

/// <summary>
/// Register must run first: it binds the seed arrays, loads seeded orders into Order (making a
/// trade number from the provider's first two letters when none is given), and routes the four
/// provider handlers plus a state dump. Each handler finds a merchant config through
/// Program.CfgWhere, checks that provider's mac, key, token or signature, and then edits the shared
/// JObjects in place, so balances and coupon states carry over between requests and show up in
/// state/cards. Payments are recorded with Order.Add under the provider name and order id, and
/// refunds with Order.AddRefund, whose null result is answered as exceeding the refundable amount.
/// UNBank and XY put money back on the card or member only when the refund list grew, so a call
/// that adds no refund credits nothing. Witeoff tokens are kept in memory for two hours after
/// login, and Unicom signs its reply with the merchant key whenever that key was found.
/// </summary>
public static class Cards
{
    static JArray cards, xyMembers, xyCoupons, wtCoupons;
    static readonly Dictionary<string, DateTime> Tokens = new Dictionary<string, DateTime>();

    public static void Register()
    {
        cards = (JArray)Program.Seed["cards"];
        xyMembers = (JArray)Program.Seed["xyMembers"];
        xyCoupons = (JArray)Program.Seed["xyCoupons"];
        wtCoupons = (JArray)Program.Seed["witeoffCoupons"];
        foreach (var o in Program.Seed["orders"] ?? new JArray())
        {
            var ord = o.ToObject<Order>();
            ord.TradeNo ??= Program.NewId(ord.Provider.Substring(0, 2).ToUpperInvariant());
            Order.Add(ord);
        }
        Program.RoutePrefix("unbank", UNBank);
        Program.Route("xy/api", XY);
        Program.RoutePrefix("witeoff/api/v1", Witeoff);
        Program.Route("unicom/gateway", Unicom);
        Program.Route("state/cards", r => Resp.Json(new { cards, xyMembers, xyCoupons, witeoffCoupons = wtCoupons }));
    }

    static JObject Card(string no) => cards.OfType<JObject>().FirstOrDefault(c => (string)c["cardNo"] == no);

    // ---------------- UNBankMerchant
    static Resp UNBank(Req r)
    {
        var f = r.Form;
        string cfg = Program.CfgWhere("apiKey", f.GetValueOrDefault("apikey") ?? "");
        string path = r.Path.Substring("/unbank".Length);
        Resp Err(string code, string msg) => Resp.Json(new { code, msg, status = "N" });
        if (cfg == null) return Err("A1", "apikey 不存在");
        if (path.EndsWith("/infoByAll/para"))
        {
            string pk = Program.Cfg(cfg, "privateKey");
            string mac = Program.Md5Hex(f.GetValueOrDefault("issuerId") + f.GetValueOrDefault("cardNo") + f.GetValueOrDefault("cardPwd") + f.GetValueOrDefault("isVerifyPassword") + pk);
            object Codes(string c, string m) => new { code = c, msg = m, success = c == "00" ? "true" : "false" };
            if (f.GetValueOrDefault("mac") != mac || f.GetValueOrDefault("privateKey") != pk)
                return Resp.Json(new { isCardBind = "N", ibaData = new { cards = new object[0], codeMsg = Codes("A0", "mac 校验失败") } });
            var c = Card(f.GetValueOrDefault("cardNo"));
            if (c == null || (string)c["issuerId"] != f.GetValueOrDefault("issuerId"))
                return Resp.Json(new { isCardBind = "N", ibaData = new { cards = new object[0], codeMsg = Codes("14", "卡号不存在") } });
            if (f.GetValueOrDefault("isVerifyPassword") == "Y" && (string)c["password"] != f.GetValueOrDefault("cardPwd"))
                return Resp.Json(new { isCardBind = "N", ibaData = new { cards = new object[0], codeMsg = Codes("55", "密码错误") } });
            return Resp.Json(new
            {
                isCardBind = (string)c["bound"] ?? "N",
                ibaData = new
                {
                    cards = new[] { new { cardNo = (string)c["cardNo"], balance = Program.Yuan((decimal)c["balance"]), cardName = (string)c["cardName"], status = (string)c["status"],
                        statusName = (string)c["status"] == "A" ? "正常" : "停用", expiredDate = (string)c["expiredDate"] } },
                    codeMsg = Codes("00", "成功")
                }
            });
        }
        // Signed calls: mac = md5(ordinal-sorted concatenation of every value, the full URL and the secret key).
        var vals = f.Where(p => p.Key != "mac").Select(p => p.Value).Append(Program.Cfg(cfg, "req_url") + path).Append(Program.Cfg(cfg, "secretKey")).ToArray();
        Array.Sort(vals, string.CompareOrdinal);
        if (f.GetValueOrDefault("mac") != Program.Md5Hex(string.Join("", vals))) return Err("A0", "mac 校验失败");
        string orderId = f.GetValueOrDefault("orderId");
        var o = Order.Find("UNBank", orderId);
        object CardData(Order x) => new[] { new { cardNo = x.Card, cardBalance = Program.Yuan((decimal)Card(x.Card)["balance"]), payMoney = Program.Yuan(x.Amount), txnid = x.TradeNo,
            terminal = f.GetValueOrDefault("terminal"), txndate = x.Time.ToString("yyyyMMdd"), txntime = x.Time.ToString("HHmmss"), code = "00", msg = "成功" } };
        switch (path)
        {
            case "/culsite/culapp/unionPayCommon":
                {
                    if (o != null) return Err("94", "重复订单");
                    string cardNo, pwd = null;
                    if (f.GetValueOrDefault("consumeType") == "B")
                    {
                        var ri = JArray.Parse(f.GetValueOrDefault("redeemInfos") ?? "[]").FirstOrDefault();
                        cardNo = (string)ri?["cardNo"];
                        pwd = (string)ri?["voucherNo"];
                    }
                    else cardNo = f.GetValueOrDefault("tranId");
                    var c = Card(cardNo);
                    if (c == null) return Err("14", "无效卡号" + cardNo);
                    if ((string)c["status"] != "A") return Err("62", "卡已停用");
                    if (pwd != null && (string)c["password"] != pwd) return Err("55", "密码错误");
                    decimal amt = Program.Dec(f.GetValueOrDefault("totalAmount"));
                    if (amt <= 0) return Err("13", "金额错误");
                    if ((decimal)c["balance"] < amt) return Err("51", $"余额不足,当前余额{Program.Yuan((decimal)c["balance"])}");
                    c["balance"] = (decimal)c["balance"] - amt;
                    o = Order.Add(new Order { Provider = "UNBank", Merchant = f.GetValueOrDefault("merId"), OrderId = orderId, TradeNo = Program.NewId("UB"), AuthCode = cardNo, Card = cardNo, Wallet = "CARD", Amount = amt });
                    return Resp.Json(new { code = "00", msg = "交易成功", status = "Y", info = new { code = "00", msg = "交易成功", orderId, txnId = o.TradeNo, orderAmount = Program.Yuan(amt), payAmount = Program.Yuan(amt),
                        txnDate = o.Time.ToString("yyyyMMdd"), txnTime = o.Time.ToString("HHmmss"), cardData = CardData(o) } });
                }
            case "/culsite/culapp/unionPayCommonQuery":
                if (o == null) return Err("25", "原交易不存在");
                return Resp.Json(new { code = "00", msg = o.Refunds.Count > 0 ? $"交易成功,已退款{Program.Yuan(o.Refunded)}" : "交易成功", status = "Y", merId = o.Merchant, orderId, txnId = o.TradeNo,
                    orderAmount = Program.Yuan(o.Amount), payAmount = Program.Yuan(o.Amount), txnDate = o.Time.ToString("yyyyMMdd"), txnTime = o.Time.ToString("HHmmss"),
                    cardData = new[] { new { cardNo = o.Card, payMoney = Program.Yuan(o.Amount), terminal = "", points = "0" } } });
            case "/culsite/culapp/unionPayRefundCommon":
                {
                    if (o == null) return Err("25", "原交易不存在");
                    int before = o.Refunds.Count;
                    var rf = o.AddRefund(f.GetValueOrDefault("refundOrderId"), Program.Dec(f.GetValueOrDefault("totalAmount")));
                    if (rf == null) return Err("13", $"退款金额超过可退金额{Program.Yuan(o.Amount - o.Refunded)}");
                    if (o.Refunds.Count > before) Card(o.Card)["balance"] = (decimal)Card(o.Card)["balance"] + rf.Amount;
                    return Resp.Json(new { code = "00", msg = "退款成功", status = "Y", merId = o.Merchant, orderId, txnId = rf.RefundNo, orderAmount = Program.Yuan(rf.Amount), payAmount = Program.Yuan(rf.Amount) });
                }
            case "/culsite/culapp/unionPayRefundCommonQuery":
                {
                    var rf = o?.Refunds.FirstOrDefault(x => x.RefundId == f.GetValueOrDefault("refundOrderId"));
                    if (rf == null) return Err("25", "退款交易不存在");
                    return Resp.Json(new { code = "00", msg = "退款成功", status = "Y", merId = o.Merchant, orderId, txnId = rf.RefundNo, orderAmount = Program.Yuan(rf.Amount), payAmount = Program.Yuan(rf.Amount) });
                }
            default:
                return Err("A2", "不支持的接口" + path);
        }
    }

    // ---------------- XY member/coupon API
    static Resp XY(Req r)
    {
        var j = r.Json ?? new JObject();
        Resp Ret(string code, string msg, object data = null) => Resp.Json(new { code, message = msg, data });
        if (Program.CfgWhere("xykey", (string)j["key"] ?? "") == null) return Ret("401", "key 无效");
        var b = j["body"] as JObject ?? new JObject();
        JObject Member(string mobile) => xyMembers.OfType<JObject>().FirstOrDefault(m => (string)m["mobile"] == mobile);
        JObject Coupon(string code) => xyCoupons.OfType<JObject>().FirstOrDefault(c => (string)c["code"] == code);
        switch ((string)j["function"])
        {
            case "member/pay/code":
                {
                    var m = xyMembers.OfType<JObject>().FirstOrDefault(x => (string)x["payCode"] == (string)b["payCode"]);
                    decimal amt = (decimal?)b["amount"] ?? 0;
                    if (m == null) return Ret("404", "会员码无效");
                    if (amt <= 0) return Ret("400", "金额错误");
                    if (Order.Find("XY", (string)b["orderId"]) != null) return Ret("409", "订单号重复");
                    if ((decimal)m["balance"] < amt) return Ret("402", $"余额不足,当前余额{Program.Yuan((decimal)m["balance"])}");
                    m["balance"] = (decimal)m["balance"] - amt;
                    var o = Order.Add(new Order { Provider = "XY", Merchant = (string)m["memberId"], OrderId = (string)b["orderId"], TradeNo = Program.NewId("XY"), AuthCode = (string)m["mobile"], Wallet = "MEMBER", Amount = amt });
                    return Ret("200", "支付成功", new { transactionId = o.TradeNo, mobile = (string)m["mobile"], balance = Program.Yuan((decimal)m["balance"]), changeAmount = Program.Yuan(amt) });
                }
            case "member/pay/check":
                {
                    var o = Order.Find("XY", (string)b["orderId"]);
                    if (o == null) return Ret("404", "订单不存在");
                    return Ret("200", o.Refunds.Count > 0 ? "已退款" : "支付成功", new { transactionId = o.TradeNo, changeAmount = Program.Yuan(o.Amount), refundAmount = Program.Yuan(o.Refunded), mobile = o.AuthCode });
                }
            case "member/pay/refund":
                {
                    var o = Order.Find("XY", (string)b["sourceId"]) ?? Order.Find("XY", (string)b["orderId"]);
                    if (o == null) return Ret("404", "原订单不存在");
                    var m = Member(o.AuthCode);
                    int before = o.Refunds.Count;
                    var rf = o.AddRefund((string)b["orderId"] + "|" + (string)b["sourceId"], (decimal?)b["amount"] ?? 0);
                    if (rf == null) return Ret("400", $"退款金额超过可退金额{Program.Yuan(o.Amount - o.Refunded)}");
                    if (o.Refunds.Count > before) m["balance"] = (decimal)m["balance"] + rf.Amount;
                    return Ret("200", "退款成功", new { transactionId = rf.RefundNo, balance = Program.Yuan((decimal)m["balance"]) });
                }
            case "balance/query":
                {
                    var m = Member((string)b["mobile"]);
                    if (m == null) return Ret("404", "会员不存在");
                    return Ret("200", "成功", new { availableAmount = Program.Yuan((decimal)m["balance"]), memberId = (string)m["memberId"], mobile = (string)m["mobile"] });
                }
            case "coupon/code-check":
                {
                    var c = Coupon((string)b["code"]);
                    if (c == null) return Ret("404", "券码不存在");
                    if ((string)c["status"] != "unused") return Ret("400", "券已使用");
                    return Ret("200", "券可用", new { code = (string)c["code"], name = (string)c["name"], discount = (decimal)c["discount"], status = (string)c["status"], store_list = c["store_list"] });
                }
            case "coupon/code-use":
                {
                    var c = Coupon((string)b["code"]);
                    if (c == null) return Ret("404", "券码不存在");
                    if ((string)c["status"] != "unused") return Ret("400", "券已使用");
                    var stores = (c["store_list"] as JArray)?.Select(x => (string)x).ToList();
                    if (stores != null && stores.Count > 0 && !stores.Contains((string)b["store_id"])) return Ret("403", "券不能在门店" + b["store_id"] + "使用");
                    c["status"] = "used";
                    c["transaction_id"] = b["transaction_id"];
                    c["coupon_code_id"] = Program.NewId("CC");
                    return Ret("200", "核销成功", new { coupon_code_id = (string)c["coupon_code_id"] });
                }
            case "coupon/code-rollback":
                {
                    var c = Coupon((string)b["code"]);
                    if (c == null) return Ret("404", "券码不存在");
                    if ((string)c["status"] != "used") return Ret("400", "券未使用,无需退回");
                    c["status"] = "unused";
                    return Ret("200", "退回成功", new { code = (string)c["code"] });
                }
            case "market/goodsCouponCalc":
                {
                    var goods = JArray.Parse((string)b["goods"] ?? "[]");
                    decimal total = goods.Sum(g => ((decimal?)g["qty"] ?? 0) * ((decimal?)g["price"] ?? 0));
                    var c = Coupon((string)b["verifyCode"]);
                    if (c == null || (string)c["status"] != "unused") return Ret("404", "券码不存在或已使用");
                    decimal disc = Math.Min((decimal)c["discount"], total);
                    return Ret("200", "计算成功", new { storeId = (string)b["storeId"], totalAmount = Program.Yuan(total), discountAmount = Program.Yuan(disc), payAmount = Program.Yuan(total - disc),
                        goods = goods.Select(g => new { code = (string)g["code"], qty = (decimal?)g["qty"], price = (decimal?)g["price"],
                            discount = total == 0 ? 0 : Math.Round(disc * ((decimal?)g["qty"] ?? 0) * ((decimal?)g["price"] ?? 0) / total, 2) }) });
                }
            default:
                return Ret("404", "未知 function " + j["function"]);
        }
    }

    // ---------------- Witeoff
    static Resp Witeoff(Req r)
    {
        string op = r.Path.Substring("/witeoff/api/v1/".Length);
        var j = r.Json ?? new JObject();
        if (op.Equals("Login/login", StringComparison.OrdinalIgnoreCase))
        {
            string cfg = Program.CfgWhere("UserID", (string)j["userName"] ?? "");
            if (cfg == null || Program.Cfg(cfg, "PassWord") != (string)j["password"]) return Resp.Json(new { result = 0, msg = "用户名或密码错误" });
            string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
            Tokens[token] = DateTime.Now.AddHours(2);
            return Resp.Json(new { result = 1, msg = "登录成功", query = new { userToken = token, expires = 7200 } });
        }
        string auth = r.Headers["Authorization"] ?? "";
        string tk = auth.StartsWith("Bearer ") ? auth.Substring(7) : "";
        if (!Tokens.TryGetValue(tk, out var exp) || exp < DateTime.Now) return Resp.Json(new { result = 401, msg = "权限验证失败" });
        switch (op)
        {
            case "writeoff/ticket-list":
                {
                    var c = wtCoupons.OfType<JObject>().FirstOrDefault(x => (string)x["couponCode"] == (string)j["couponCode"]);
                    if (c == null) return Resp.Json(new { result = 0, msg = "券码不存在" });
                    if ((string)c["status"] != "unused") return Resp.Json(new { result = 0, msg = "券已核销" });
                    if ((string)j["couponType"] != null && (string)c["groupon_type"] != (string)j["couponType"]) return Resp.Json(new { result = 0, msg = "券类型不符" });
                    return Resp.Json(new { result = 1, msg = "成功", returnTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), query = new
                    {
                        original_amount = (decimal)c["original_amount"], pay_amount = (decimal)c["pay_amount"], sku_id = (string)c["sku_id"], certificate_count = (int)c["certificate_count"],
                        groupon_type = (string)c["groupon_type"], order_id = (string)j["bunchNo"], ss_id = (string)c["ss_id"]
                    } });
                }
            case "writeoff/ticket":
                {
                    var c = wtCoupons.OfType<JObject>().FirstOrDefault(x => (string)x["ss_id"] == (string)j["ss_id"]);
                    if (c == null) return Resp.Json(new { result = 0, msg = "券不存在" });
                    if ((string)c["status"] != "unused") return Resp.Json(new { result = 0, msg = "券已核销" });
                    c["status"] = "used";
                    c["bunchNo"] = j["bunchNo"];
                    return Resp.Json(new { result = 1, msg = "核销成功", returnTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), query = new
                    {
                        totalAmount = Program.Yuan((decimal)c["original_amount"]), totalCouponQty = ((int)c["certificate_count"]).ToString(), groupNo = (string)j["bunchNo"], checkCode = (string)c["ss_id"],
                        detailList = new { ss_id = (string)c["ss_id"], sku_id = (string)c["sku_id"] }
                    } });
                }
            default:
                return Resp.Json(new { result = 0, msg = "不支持的接口" + op });
        }
    }

    // ---------------- Unicom: <ROOT><HEAD/><BODY/></ROOT>, Sign = md5(sorted "k=v" joined by "|" + "|key=" + key) lower
    static string UnicomSign(IEnumerable<KeyValuePair<string, string>> d, string key)
    {
        var l = d.Where(p => p.Key != "Sign" && !string.IsNullOrEmpty(p.Value)).Select(p => p.Key + "=" + p.Value).ToList();
        l.Sort(StringComparer.Ordinal);
        return Program.Md5Hex(string.Concat(l.Select(x => x + "|")) + "key=" + key);
    }

    static Resp Unicom(Req r)
    {
        XElement root;
        try { root = XElement.Parse(r.Body); } catch (Exception) { return Resp.Xml("<ROOT><HEAD><RspCode>999999</RspCode><RspMsg>报文格式错误</RspMsg></HEAD></ROOT>"); }
        var head = root.Element("HEAD")?.Elements().ToDictionary(e => e.Name.LocalName, e => e.Value) ?? new Dictionary<string, string>();
        var body = root.Element("BODY")?.Elements().ToDictionary(e => e.Name.LocalName, e => e.Value) ?? new Dictionary<string, string>();
        string cfg = Program.CfgWhere("MerNo", head.GetValueOrDefault("MerNo") ?? "");
        string key = cfg == null ? null : Program.Cfg(cfg, "key");
        var rh = new Dictionary<string, string> { ["MerNo"] = head.GetValueOrDefault("MerNo"), ["TransCode"] = head.GetValueOrDefault("TransCode"), ["RspTime"] = DateTime.Now.ToString("yyyyMMddHHmmss") };
        var rb = new Dictionary<string, string>();
        Resp Send(string code, string msg, string status = null)
        {
            rh["RspCode"] = code;
            rh["RspMsg"] = msg;
            if (status != null) rb["Status"] = status;
            if (key != null) rh["Sign"] = UnicomSign(rh.Concat(rb), key);
            return Resp.Xml(new XElement("ROOT", new XElement("HEAD", rh.Select(p => new XElement(p.Key, p.Value))), new XElement("BODY", rb.Select(p => new XElement(p.Key, p.Value)))).ToString(SaveOptions.DisableFormatting));
        }
        if (key == null) return Send("100001", "商户号不存在");
        if (head.GetValueOrDefault("Sign") != UnicomSign(head.Concat(body), key)) return Send("100002", "签名错误");
        string orderId = body.GetValueOrDefault("OrderId");
        var o = Order.Find("Unicom", orderId);
        rb["OrderId"] = orderId;
        switch (head.GetValueOrDefault("TransCode"))
        {
            case "PAY":
                {
                    if (o != null) return Send("100409", "订单号重复");
                    string code = body.GetValueOrDefault("AuthCode");
                    if (string.IsNullOrEmpty(code)) return Send("100400", "授权码为空");
                    decimal amt = Program.Dec(body.GetValueOrDefault("Amount"));
                    if (amt <= 0) return Send("100400", "金额错误");
                    o = Order.Add(new Order { Provider = "Unicom", Merchant = head["MerNo"], OrderId = orderId, TradeNo = Program.NewId("UC"), AuthCode = code, Wallet = "UNICOM", Amount = amt });
                    rb["TradeNo"] = o.TradeNo;
                    return Send("000000", "成功", "SUCCESS");
                }
            case "REFUND":
                {
                    if (o == null) return Send("100404", "原交易不存在");
                    var rf = o.AddRefund(body.GetValueOrDefault("RefundId"), Program.Dec(body.GetValueOrDefault("RefundAmount")));
                    if (rf == null) return Send("100413", "退款金额超过可退金额");
                    rb["TradeNo"] = rf.RefundNo;
                    return Send("000000", "成功", "SUCCESS");
                }
            case "REVERSAL":
                {
                    if (o == null) return Send("100404", "原交易不存在");
                    rb["TradeNo"] = o.TradeNo;
                    if (o.Status == "REVERSED") return Send("000000", "订单已冲正", "SUCCESS");
                    if (o.Refunds.Count > 0) return Send("100410", "订单已退款,不能冲正", "FAIL");
                    if (body.TryGetValue("Amount", out var a) && !string.IsNullOrEmpty(a) && Program.Dec(a) != o.Amount) return Send("100411", "冲正金额与原交易不符", "FAIL");
                    o.Status = "REVERSED";
                    return Send("000000", "冲正成功", "SUCCESS");
                }
            default:
                return Send("100405", "不支持的交易码");
        }
    }
}
