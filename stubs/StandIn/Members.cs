// Stand-in for the member, activation, accounting and bank-statement services (not the real ones):
// UnionWest's member-by-dynamic-code API and its ZIWEI captcha query, WeBank's phone query, CCBQYF's
// merchant activation (ccbMispayActive), the T+ accounting voucher API used by TplusDev, the scrcu open
// gateway that HelloWorld reaches through the scrcu SDK stand-in, PRIRODORPay's statement download and the
// bank's local signing program (a TCP listener on the configured Port).
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1.GM;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Encoders;

namespace StandIn;

public static class Members
{
    static readonly Dictionary<string, DateTime> Activated = new Dictionary<string, DateTime>();
    static readonly List<JObject> Vouchers = new List<JObject>();

    public static void Register()
    {
        Program.Route("unionwest/member", UnionWest);
        Program.Route("ziwei/members/query_by_captcha.json", Ziwei);
        Program.Route("webank/cbats_epre/phone/query", WeBank);
        Program.Route("ccbqyf/ccbMispayActive", Ccb);
        Program.Route("tplus/voucher/create", TPlus);
        Program.RoutePrefix("open-gate/qrcodepay", Scrcu);
        Program.Route("prirodor/gateway", Prirodor);
        Program.Route("state/members", r => Resp.Json(new { activated = Activated, vouchers = Vouchers }));
    }

    static string Upper(string s) => s.ToUpperInvariant();

    /// <summary>
    /// Members are looked up only in the seeded unionWestMembers list. A code matches while that
    /// entry's expire time is later than now, or at any time when the entry has no expire field.
    /// The real member service answers from its own member records.
    /// </summary>
    static JObject UWMember(string code) =>
        Program.Seed["unionWestMembers"].OfType<JObject>().FirstOrDefault(m => (string)m["dynamic"] == code && ((DateTime?)m["expire"] ?? DateTime.MaxValue) > DateTime.Now);

    // ---------------- UnionWest: form Dynamic + Sign = MD5(MD5(code) upper) upper, last 3 characters cut
    static Resp UnionWest(Req r)
    {
        string code = r["Dynamic"] ?? "";
        string sign = Upper(Program.Md5Hex(Upper(Program.Md5Hex(code))));
        if (r["Sign"] != sign.Substring(0, sign.Length - 3)) return Resp.Json(new { Success = false, ErrorCode = 401, Message = "签名错误" });
        var m = UWMember(code);
        if (m == null) return Resp.Json(new { Success = false, ErrorCode = 404, Message = "动态码无效或已过期" });
        return Resp.Json(new { Success = true, ErrorCode = 0, Message = "", Data = new { Data = (string)m["memberNo"], Tp = (string)m["tp"] } });
    }

    // ---------------- ZIWEI: GET timestamp, sign = MD5("{org}&key={key}&timestamp={ts}") upper, captcha
    static Resp Ziwei(Req r)
    {
        string cfg = Program.CfgWhere("ZWurl", Program.BaseUrl + "ziwei/members/query_by_captcha.json");
        string sign = Upper(Program.Md5Hex($"{Program.Cfg(cfg, "Org_code")}&key={Program.Cfg(cfg, "Key")}&timestamp={r.Query["timestamp"]}"));
        if (r.Query["sign"] != sign) return Resp.Json(new { error_code = 401, error_message = "签名错误" });
        // The captcha is checked against the same seeded UnionWest member list, so both endpoints
        // accept the same codes here. The real ZIWEI service keeps its own members.
        var m = UWMember(r.Query["captcha"]);
        if (m == null) return Resp.Json(new { error_code = 404, error_message = "验证码无效或已过期" });
        return Resp.Json(new { member_no = (string)m["memberNo"], name = (string)m["name"] });
    }

    // ---------------- WeBank: form (UrlEncoded), sign = MD5(sorted k=v & + "&key=" + salt) upper
    static Resp WeBank(Req r)
    {
        var f = r.Form;
        string cfg = Program.CfgWhere("Merchant_no", f.GetValueOrDefault("merchant_no") ?? "");
        if (cfg == null || Program.Cfg(cfg, "Contract_id") != f.GetValueOrDefault("contract_id")) return Resp.Json(new { is_success = "N", error_code = "MCH_NOT_EXIST", error_desc = "商户或合约不存在" });
        if (f.GetValueOrDefault("sign") != Upper(Program.Md5Hex(Program.SortedPairs(f, "&", "sign") + "&key=" + Program.Cfg(cfg, "Webank_salt"))))
            return Resp.Json(new { is_success = "N", error_code = "SIGN_ERROR", error_desc = "签名错误" });
        // The phone number comes from the seeded webankPhones entry whose auth_code equals the
        // form's auth_code. The real WeBank query answers from account data.
        var p = Program.Seed["webankPhones"].OfType<JObject>().FirstOrDefault(x => (string)x["auth_code"] == f.GetValueOrDefault("auth_code"));
        if (p == null) return Resp.Json(new { is_success = "N", error_code = "AUTH_CODE_INVALID", error_desc = "授权码无效" });
        return Resp.Json(new { is_success = "Y", data = new { phone_no = (string)p["phone_no"], trans_date = f.GetValueOrDefault("trans_date") } });
    }

    // ---------------- CCBQYF activation: JSON {data, companyToken, sign = MD5(sorted data k=v & + "&companyToken=" + token) upper}
    static Resp Ccb(Req r)
    {
        var j = r.Json ?? new JObject();
        string token = (string)j["companyToken"];
        string cfg = Program.CfgWhere("CompanyToken", token ?? "");
        var data = (j["data"] as JObject)?.Properties().ToDictionary(p => p.Name, p => p.Value.Type == JTokenType.Null ? "" : p.Value.ToString()) ?? new Dictionary<string, string>();
        string trace = Program.NewId("CCB");
        if (cfg == null) return Resp.Json(new { retCode = "01", retErrCode = "TOKEN", retMsg = "企业令牌无效", traceNo = trace });
        string src = string.Join("&", data.OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value)) + "&companyToken=" + token;
        if ((string)j["sign"] != Upper(Program.Md5Hex(src))) return Resp.Json(new { retCode = "01", retErrCode = "SIGN", retMsg = "签名错误", traceNo = trace });
        var term = JArray.Parse(Program.Cfg(cfg, "CodeRelation") ?? "[]").FirstOrDefault(x => (string)x["MchtNo"] == data.GetValueOrDefault("mchtNo") && (string)x["TermNo"] == data.GetValueOrDefault("termNo"));
        if (term == null) return Resp.Json(new { retCode = "01", retErrCode = "TERM", retMsg = "商户终端不存在", traceNo = trace });
        if ((string)term["AuthCode"] != data.GetValueOrDefault("authCode")) return Resp.Json(new { retCode = "01", retErrCode = "AUTH", retMsg = "授权码错误", traceNo = trace });
        // Activations live only in the in-memory Activated dictionary and are lost when the
        // process stops. A repeated activation keeps retCode "00", refreshes the stored time and
        // changes only retMsg. A real activation service keeps its records.
        bool again = Activated.ContainsKey(data["mchtNo"] + "|" + data["termNo"]);
        Activated[data["mchtNo"] + "|" + data["termNo"]] = DateTime.Now;
        return Resp.Json(new { retCode = "00", retErrCode = "", retMsg = again ? "已激活" : "激活成功", traceNo = trace, mchtNo = data["mchtNo"] });
    }

    // ---------------- T+ voucher: appKey, timestamp, test ("Test"/"No"), voucher (XML), sign = MD5(appKey+timestamp+voucher+appSecret) upper
    static Resp TPlus(Req r)
    {
        string appKey = r["appKey"], ts = r["timestamp"], voucher = r["voucher"] ?? "";
        string cfg = Program.CfgWhere("appKey", appKey ?? "");
        if (cfg == null) return Resp.Json(new { code = "401", message = "appKey 无效" });
        if (r["sign"] != Upper(Program.Md5Hex(appKey + ts + voucher + Program.Cfg(cfg, "appSecret")))) return Resp.Json(new { code = "402", message = "签名错误" });
        XElement x;
        try { x = XElement.Parse(voucher); } catch (Exception e) { return Resp.Json(new { code = "400", message = "凭证XML格式错误:" + e.Message }); }
        var leaves = x.Descendants().Where(e => !e.HasElements && decimal.TryParse(e.Value, out _)).ToList();
        decimal debit = leaves.Where(e => e.Name.LocalName.Contains("Debit", StringComparison.OrdinalIgnoreCase)).Sum(e => Program.Dec(e.Value));
        decimal credit = leaves.Where(e => e.Name.LocalName.Contains("Credit", StringComparison.OrdinalIgnoreCase)).Sum(e => Program.Dec(e.Value));
        if (debit != credit) return Resp.Json(new { code = "400", message = $"借贷不平衡:借{Program.Yuan(debit)} 贷{Program.Yuan(credit)}" });
        bool test = r["test"] == "Test";
        string period = DateTime.Now.ToString("yyyyMM");
        // Voucher numbers count the saved vouchers of the current yyyyMM period in memory. For
        // example, with three saved this month the next is 记-0004. The count starts over on
        // restart, unlike T+, which stores its vouchers.
        string no = $"记-{Vouchers.Count(v => (string)v["period"] == period) + 1:0000}";
        var rec = new JObject { ["voucherCode"] = test ? "TEST-" + no : no, ["period"] = period, ["entries"] = x.Elements().Count(), ["debit"] = debit, ["credit"] = credit, ["test"] = test };
        // A "Test" request gets a TEST- prefixed number and is never stored, so it does not
        // advance the monthly count.
        if (!test) Vouchers.Add(rec);
        return Resp.Json(new { code = "0", message = test ? "凭证校验通过(测试,未保存)" : "凭证保存成功", data = rec });
    }

    // ---------------- scrcu open gateway (wire format of the SDK stand-in stubs/sdk/Scrcu): request {appId, requestId, timestamp,
    // version, secretSign = SM3(appId+appSecret+timestamp), encryptKey = SM2(platform enc key, SM4 key), body = SM4-ECB(biz JSON),
    // sign = SM3withSM2(biz, app sign key)}; answer {header, encryptKey (app enc key), body, sign (platform sign key)}.
    static readonly X9ECParameters Sm2Curve = GMNamedCurves.GetByName("sm2p256v1");
    static readonly ECDomainParameters Sm2Domain = new ECDomainParameters(Sm2Curve.Curve, Sm2Curve.G, Sm2Curve.N, Sm2Curve.H);
    static JObject sm2Keys;
    static string Sm2Key(string pair, string half) =>
        (string)(sm2Keys ??= JObject.Parse(File.ReadAllText(Path.Combine(Program.DataDir, "keys", "scrcu_sm2.json"))))[pair][half];
    static ECPrivateKeyParameters Sm2Private(string hex) => new ECPrivateKeyParameters(new Org.BouncyCastle.Math.BigInteger(hex, 16), Sm2Domain);
    static ECPublicKeyParameters Sm2Public(string hex) => new ECPublicKeyParameters(Sm2Curve.Curve.DecodePoint(Hex.Decode("04" + hex)), Sm2Domain);

    static byte[] Sm4(bool enc, byte[] key, byte[] data)
    {
        var c = new PaddedBufferedBlockCipher(new SM4Engine(), new Pkcs7Padding());
        c.Init(enc, new KeyParameter(key));
        return c.DoFinal(data);
    }

    static byte[] Sm3(string text)
    {
        var d = new SM3Digest();
        byte[] b = Encoding.UTF8.GetBytes(text), o = new byte[32];
        d.BlockUpdate(b, 0, b.Length);
        d.DoFinal(o, 0);
        return o;
    }

    static Resp Scrcu(Req r)
    {
        var j = r.Json ?? new JObject();
        var app = Program.Seed["scrcu"]?["apps"]?.OfType<JObject>().FirstOrDefault(a => (string)a["appId"] == (string)j["appId"]);
        Resp Send(string code, string msg, object body)
        {
            byte[] biz = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body ?? new { })), key = RandomNumberGenerator.GetBytes(16);
            var enc = new SM2Engine();
            enc.Init(true, new ParametersWithRandom(Sm2Public(Sm2Key("appE", "public")), new SecureRandom()));
            var signer = new SM2Signer();
            signer.Init(true, new ParametersWithRandom(Sm2Private(Sm2Key("openS", "private")), new SecureRandom()));
            signer.BlockUpdate(biz, 0, biz.Length);
            return Resp.Json(new
            {
                header = new { errorCode = code, errorMsg = msg, requestId = (string)j["requestId"], respTime = DateTime.Now.ToString("yyyyMMddHHmmss") },
                encryptKey = Hex.ToHexString(enc.ProcessBlock(key, 0, key.Length)),
                body = Convert.ToBase64String(Sm4(true, key, biz)),
                sign = Hex.ToHexString(signer.GenerateSignature())
            });
        }
        if (app == null) return Send("PB4001", "应用不存在", null);
        if (!string.Equals((string)j["secretSign"], Hex.ToHexString(Sm3($"{j["appId"]}{app["appSecret"]}{j["timestamp"]}")), StringComparison.OrdinalIgnoreCase))
            return Send("PB4002", "secretSign 校验失败", null);
        JObject b;
        try
        {
            var dec = new SM2Engine();
            dec.Init(false, Sm2Private(Sm2Key("openE", "private")));
            byte[] ek = Hex.Decode((string)j["encryptKey"]);
            byte[] biz = Sm4(false, dec.ProcessBlock(ek, 0, ek.Length), Convert.FromBase64String((string)j["body"]));
            var verifier = new SM2Signer();
            verifier.Init(false, Sm2Public(Sm2Key("appS", "public")));
            verifier.BlockUpdate(biz, 0, biz.Length);
            if (!verifier.VerifySignature(Hex.Decode((string)j["sign"]))) return Send("PB4003", "验签失败", null);
            b = JObject.Parse(Encoding.UTF8.GetString(biz));
        }
        catch (Exception e) when (e is not OutOfMemoryException)
        {
            return Send("PB4004", "报文解密失败:" + e.Message, null);
        }
        string mcht = (string)b["mchtNo"];
        if (!Program.Seed["scrcu"]["merchants"].Any(m => (string)m == mcht)) return Send("PB4005", "商户不存在" + mcht, null);
        string api = r.Path.Substring(r.Path.LastIndexOf('/') + 1);
        switch (api.Substring(api.Length - 3))
        {
            case "000":
                {
                    string token = (string)b["token"], wallet = Program.WalletOf(token);
                    if (wallet == null) return Send("PB5101", "付款码无效", new { reqSsn = (string)b["reqSsn"], orderStatus = "02" });
                    if (Order.Find("Scrcu", (string)b["reqSsn"]) != null) return Send("PB5102", "流水号重复", new { reqSsn = (string)b["reqSsn"] });
                    var o = Order.Add(new Order { Provider = "Scrcu", Merchant = mcht, OrderId = (string)b["reqSsn"], TradeNo = Program.NewId("SC"), AuthCode = token, Wallet = wallet, Amount = Program.Dec((string)b["orderAmt"]) });
                    return Send("000000", "交易成功", new { reqSsn = o.OrderId, orderNo = o.TradeNo, orderStatus = "01", orderAmt = Program.Yuan(o.Amount), payType = wallet });
                }
            case "300":
                {
                    var o = Order.Find("Scrcu", (string)b["origReqSsn"]);
                    if (o == null) return Send("PB5201", "原交易不存在", new { origReqSsn = (string)b["origReqSsn"] });
                    return Send("000000", "查询成功", new { origReqSsn = o.OrderId, orderNo = o.TradeNo, orderStatus = o.Status == "SUCCESS" ? "01" : o.Status == "REFUND" ? "04" : "03",
                        orderAmt = Program.Yuan(o.Amount), refundAmt = Program.Yuan(o.Refunded), openId = "o" + Program.Md5Hex(o.AuthCode).Substring(0, 27) });
                }
            case "200":
                {
                    var o = Order.Find("Scrcu", (string)b["origReqSsn"]);
                    if (o == null) return Send("PB5201", "原交易不存在", new { origReqSsn = (string)b["origReqSsn"] });
                    var rf = o.AddRefund((string)b["reqSsn"], Program.Dec((string)b["orderAmt"]));
                    if (rf == null) return Send("PB5301", "退款金额超过可退金额", new { origReqSsn = o.OrderId });
                    return Send("000000", "退款成功", new { reqSsn = rf.RefundId, refundNo = rf.RefundNo, origReqSsn = o.OrderId, refundAmt = Program.Yuan(rf.Amount) });
                }
            case "400":
                {
                    string day = (string)b["settleDate"];
                    var list = Order.All.Values.Where(o => o.Provider == "Scrcu" && o.Merchant == mcht && o.Time.ToString("yyyyMMdd") == day)
                        .Select(o => new { reqSsn = o.OrderId, orderNo = o.TradeNo, orderAmt = Program.Yuan(o.Amount), refundAmt = Program.Yuan(o.Refunded), status = o.Status }).ToList();
                    return Send("000000", "成功", new { settleDate = day, count = list.Count, records = list });
                }
            default:
                return Send("PB4040", "接口不存在", null);
        }
    }

    // ---------------- PRIRODORPay: signed data "base64(xml).base64(SHA256withRSA)"; the merchant key signs requests, the bank key answers
    static string Wrap(string xml, string keyFile)
    {
        using var rsa = Wallets.Rsa(keyFile);
        byte[] b = Encoding.UTF8.GetBytes(xml);
        return Convert.ToBase64String(b) + "." + Convert.ToBase64String(rsa.SignData(b, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
    }

    static string Unwrap(string data, string pubFile)
    {
        var parts = data.Trim().Replace(' ', '+').Split('.'); // a '+' sent unencoded arrives as a space
        if (parts.Length != 2) return null;
        using var rsa = Wallets.Rsa(pubFile);
        byte[] b = Convert.FromBase64String(parts[0]);
        return rsa.VerifyData(b, Convert.FromBase64String(parts[1]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1) ? Encoding.UTF8.GetString(b) : null;
    }

    static Resp Prirodor(Req r)
    {
        string head(string code, string msg, string tran, string mer) =>
            $"<Head><MerPtcId>{mer}</MerPtcId><RspTime>{DateTime.Now:yyyyMMddHHmmss}</RspTime><TranCode>{tran}</TranCode><RspCode>{code}</RspCode><RspMsg>{msg}</RspMsg></Head>";
        Resp Send(string xml) => new Resp { Body = Wrap("<?xml version=\"1.0\" encoding=\"UTF-8\"?><Document>" + xml + "</Document>", "keys/prirodor_bank.key.pem"), ContentType = "text/plain; charset=GB2312" };
        string plain;
        try { plain = Unwrap(r.Form.GetValueOrDefault("RSASignData") ?? "", "keys/prirodor_mch.pub.pem"); } catch (FormatException) { plain = null; }
        if (plain == null) return Send(head("MAPIPY9001", "验签失败", "", ""));
        var doc = XElement.Parse(plain);
        string mer = (string)doc.Element("Head")?.Element("MerPtcId"), tran = (string)doc.Element("Head")?.Element("TranCode");
        if (Program.CfgWhere("MerPtcId", mer ?? "") == null) return Send(head("MAPIPY9002", "商户不存在", tran, mer));
        if (tran != "MAPIPY5197") return Send(head("MAPIPY9003", "不支持的交易码", tran, mer));
        string batch = (string)doc.Element("Body")?.Element("BatchNo");
        // Statement of the day: the seeded settled transactions of this merchant whose day is BatchNo.
        var lines = Program.Seed["prirodorTxns"].OfType<JObject>()
            .Select(t => new { t, day = DateTime.Today.AddDays(-(int)t["daysAgo"]) })
            .Where(x => x.day.ToString("yyyyMMdd") == batch)
            .Select(x => string.Join("\t", batch, mer, (string)x.t["type"], (string)x.t["orderId"], "SUCCESS", x.day.AddHours(10).AddMinutes((int)x.t["minute"]).ToString("yyyyMMddHHmmss"),
                Program.Yuan((decimal)x.t["amount"]), Program.Yuan((decimal)x.t["fee"]), "RMB", "商品消费", "", "B2C-API-DISPLAYCODE", (string)x.t["channel"],
                "BC" + (string)x.t["orderId"], (string)x.t["thirdSerial"], "o***" + ((string)x.t["orderId"]).Substring(((string)x.t["orderId"]).Length - 4), "", "DEBITCARD", (string)x.t["terminal"]))
            .ToList();
        if (lines.Count == 0) return Send(head("MAPIPY5001", "账单未生成", tran, mer));
        return Send(head("MAPIPY0000", "交易成功", tran, mer) + "<Body><File>" + System.Security.SecurityElement.Escape(string.Join("\t\n", lines) + "\t\n") + "</File></Body>");
    }

    /// <summary>The bank's local signing program: "8-digit length" + "AttachedSign" + MerPtcId + xml → signed data;
    /// "AttachedVerify" + bank answer → plain xml. Each answer is "8-digit byte length" + payload, then the connection closes.</summary>
    public static void StartSigningSocket()
    {
        if (!int.TryParse(Program.Cfg("prirodor", "Port"), out int port)) return;
        var l = new TcpListener(IPAddress.Loopback, port);
        l.Start();
        Console.WriteLine($"signing socket on 127.0.0.1:{port}");
        new Thread(() =>
        {
            while (true)
            {
                var c = l.AcceptTcpClient();
                ThreadPool.QueueUserWorkItem(_ => Sign(c));
            }
        }) { IsBackground = true }.Start();
    }

    static void Sign(TcpClient c)
    {
        using (c)
        {
            try
            {
                var s = c.GetStream();
                s.ReadTimeout = 10000;
                byte[] lenb = ReadN(s, 8);
                int len = int.Parse(Encoding.ASCII.GetString(lenb));
                string msg = Encoding.UTF8.GetString(ReadN(s, len));
                string outp;
                if (msg.StartsWith("AttachedSign"))
                {
                    string rest = msg.Substring("AttachedSign".Length);
                    outp = Wrap(rest.Substring(rest.IndexOf('<')), "keys/prirodor_mch.key.pem");
                }
                else if (msg.StartsWith("AttachedVerify"))
                {
                    outp = Unwrap(msg.Substring("AttachedVerify".Length), "keys/prirodor_bank.pub.pem")
                        ?? "<Document><Head><RspCode>MAPIPY9001</RspCode><RspMsg>银行应答验签失败</RspMsg></Head></Document>";
                }
                else outp = "<Document><Head><RspCode>MAPIPY9004</RspCode><RspMsg>未知指令</RspMsg></Head></Document>";
                byte[] ob = Encoding.UTF8.GetBytes(outp);
                byte[] all = Encoding.ASCII.GetBytes(ob.Length.ToString("00000000")).Concat(ob).ToArray();
                s.Write(all, 0, all.Length);
                Console.WriteLine($"{DateTime.Now:HH:mm:ss} socket {msg.Substring(0, Math.Min(14, msg.Length))} -> {ob.Length} bytes");
            }
            catch (Exception e)
            {
                Console.WriteLine("socket error: " + e.Message);
            }
        }
    }

    static byte[] ReadN(Stream s, int n)
    {
        var buf = new byte[n];
        int got = 0, k;
        while (got < n && (k = s.Read(buf, got, n - got)) > 0) got += k;
        return got == n ? buf : buf.Take(got).ToArray();
    }
}
