// Stand-in server for the PayWeb demo (not a real service). It plays, on 127.0.0.1, the outside servers
// the demo runs need: the project's cloud back end (Cloud.cs) and the payment providers' APIs (Wallets.cs,
// Cards.cs, Members.cs); README.md lists every route. It keeps orders, refunds, balances and coupons in memory,
// checks and makes signatures with the demo keys and answers from that state. The keys were generated for the
// demo: shared keys in data/configs.json (the configuration PayWeb gets from config/…, so both ends use them),
// RSA PEM files and the scrcu SM2 pairs in data/keys/, the WeChat certificate data/cert/wx_demo.p12.
// This file: start-up, router, request parsing, data loading and small signing helpers.
using System.Collections.Specialized;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIn;

/// <summary>One HTTP request as the handlers see it.</summary>
public class Req
{
    public string Method, Path, Body, ContentType;
    public NameValueCollection Query, Headers;
    public Dictionary<string, string> Form = new Dictionary<string, string>();
    public JObject Json;
    public string this[string key] => Form.TryGetValue(key, out var v) ? v : Json?[key]?.ToString() ?? Query[key];
}

/// <summary>One answer.</summary>
public class Resp
{
    public int Status = 200;
    public string ContentType = "application/json; charset=utf-8";
    public string Body = "";
    public Encoding Encoding = Encoding.UTF8;
    public static Resp Json(object o) => new Resp { Body = o is string s ? s : JsonConvert.SerializeObject(o) };
    public static Resp Xml(string x) => new Resp { Body = x, ContentType = "text/xml; charset=utf-8" };
    public static Resp Text(string t, int status = 200) => new Resp { Body = t, ContentType = "text/plain; charset=utf-8", Status = status };
}

public static class Program
{
    public static string BaseUrl;
    public static string DataDir;
    /// <summary>All state is guarded by this lock; handlers run one at a time.</summary>
    public static readonly object Sync = new object();
    /// <summary>Channel configurations by name: Keyname → Keyval (after placeholder substitution).</summary>
    public static Dictionary<string, List<JObject>> Configs = new Dictionary<string, List<JObject>>();
    /// <summary>Seed state (cards, members, coupons, provider orders) from data/state.json.</summary>
    public static JObject Seed;
    static readonly Dictionary<string, Func<Req, Resp>> Routes = new Dictionary<string, Func<Req, Resp>>(StringComparer.OrdinalIgnoreCase);
    static readonly List<(string prefix, Func<Req, Resp> handler)> PrefixRoutes = new List<(string, Func<Req, Resp>)>();

    public static void Route(string path, Func<Req, Resp> h) => Routes["/" + path.Trim('/')] = h;
    public static void RoutePrefix(string prefix, Func<Req, Resp> h) => PrefixRoutes.Add(("/" + prefix.Trim('/') + "/", h));

    public static int Main(string[] args)
    {
        int port = 8090;
        if (args.Length > 0) port = int.Parse(args[0]);
        else if (int.TryParse(Environment.GetEnvironmentVariable("STANDIN_PORT"), out var p)) port = p;
        BaseUrl = $"http://127.0.0.1:{port}/";
        DataDir = Environment.GetEnvironmentVariable("STANDIN_DATA") ?? FindDataDir();
        LoadData();

        Cloud.Register();
        Wallets.Register();
        Cards.Register();
        Members.Register();
        Route("", r => Resp.Json(new { service = "PayWeb stand-in", time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), routes = Routes.Count + PrefixRoutes.Count }));

        var listener = new HttpListener();
        listener.Prefixes.Add(BaseUrl);
        listener.Start();
        Members.StartSigningSocket();
        Console.WriteLine($"stand-in listening on {BaseUrl} (data {DataDir})");
        while (true)
        {
            var ctx = listener.GetContext();
            ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
        }
    }

    static string FindDataDir()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        for (int i = 0; i < 6 && dir != null; i++, dir = dir.Parent)
        {
            if (File.Exists(Path.Combine(dir.FullName, "data", "accounts.json"))) return Path.Combine(dir.FullName, "data");
        }
        return Path.Combine(Directory.GetCurrentDirectory(), "data");
    }

    /// <summary>Replaces {base} with this server's address and {pem:file} with the base64 body of a PEM key file.</summary>
    public static string Subst(string s)
    {
        s = s.Replace("{base}", BaseUrl);
        int i;
        while ((i = s.IndexOf("{pem:", StringComparison.Ordinal)) >= 0)
        {
            int j = s.IndexOf('}', i);
            string file = s.Substring(i + 5, j - i - 5);
            string body = string.Concat(File.ReadAllLines(Path.Combine(DataDir, file)).Where(l => !l.StartsWith("-----")));
            s = s.Substring(0, i) + body + s.Substring(j + 1);
        }
        return s;
    }

    static void LoadData()
    {
        var cfg = JObject.Parse(Subst(File.ReadAllText(Path.Combine(DataDir, "configs.json"))));
        foreach (var p in cfg.Properties()) Configs[p.Name] = p.Value.Select(x => (JObject)x).ToList();
        Seed = JObject.Parse(File.ReadAllText(Path.Combine(DataDir, "state.json")));
    }

    /// <summary>A value of a channel configuration, e.g. Cfg("sjpay", "Key").</summary>
    public static string Cfg(string name, string key) =>
        Configs.TryGetValue(name, out var l) ? l.FirstOrDefault(x => (string)x["Keyname"] == key)?["Keyval"]?.ToString() : null;

    /// <summary>The names of the configurations whose key has the given value (to find the merchant of a request).</summary>
    public static string CfgWhere(string key, string value) =>
        Configs.FirstOrDefault(c => c.Value.Any(x => (string)x["Keyname"] == key && (string)x["Keyval"] == value)).Key;

    static void Handle(HttpListenerContext ctx)
    {
        Resp resp;
        Req req = null;
        try
        {
            req = Parse(ctx.Request);
            var h = Routes.TryGetValue(req.Path.TrimEnd('/') == "" ? "/" : req.Path.TrimEnd('/'), out var f) ? f
                : PrefixRoutes.FirstOrDefault(x => req.Path.StartsWith(x.prefix, StringComparison.OrdinalIgnoreCase)).handler;
            if (h == null) resp = Resp.Text("not found: " + req.Path, 404);
            else lock (Sync) resp = h(req);
        }
        catch (Exception ex)
        {
            resp = Resp.Text("stand-in error: " + ex.Message, 500);
        }
        Console.WriteLine($"{DateTime.Now:HH:mm:ss} {req?.Method} {req?.Path} -> {resp.Status}");
        try
        {
            byte[] bytes = resp.Encoding.GetBytes(resp.Body ?? "");
            ctx.Response.StatusCode = resp.Status;
            ctx.Response.ContentType = resp.ContentType;
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }
        catch (Exception) { }
    }

    static Req Parse(HttpListenerRequest r)
    {
        string body;
        using (var sr = new StreamReader(r.InputStream, Encoding.UTF8)) body = sr.ReadToEnd();
        var req = new Req
        {
            Method = r.HttpMethod,
            Path = r.Url.AbsolutePath,
            Body = body,
            ContentType = r.ContentType ?? "",
            Query = HttpUtility.ParseQueryString(r.Url.Query),
            Headers = r.Headers
        };
        string t = body.TrimStart();
        if (t.StartsWith("{"))
        {
            try { req.Json = JObject.Parse(t); } catch (JsonException) { }
        }
        else if (t.Length > 0 && !t.StartsWith("<"))
        {
            req.Form = ParseForm(body);
        }
        return req;
    }

    /// <summary>Splits a form body; names and values are URL-decoded ('+' is a space).</summary>
    public static Dictionary<string, string> ParseForm(string body)
    {
        var d = new Dictionary<string, string>();
        foreach (var part in body.Split('&'))
        {
            if (part.Length == 0) continue;
            int i = part.IndexOf('=');
            string k = i < 0 ? part : part.Substring(0, i), v = i < 0 ? "" : part.Substring(i + 1);
            d[WebUtility.UrlDecode(k)] = WebUtility.UrlDecode(v);
        }
        return d;
    }

    /// <summary>The children of an XML body as name → value.</summary>
    public static Dictionary<string, string> XmlFields(string xml) =>
        XElement.Parse(xml).Elements().GroupBy(e => e.Name.LocalName).ToDictionary(g => g.Key, g => g.First().Value);

    public static string Md5Hex(string s, Encoding enc = null) =>
        Convert.ToHexString(MD5.HashData((enc ?? Encoding.UTF8).GetBytes(s))).ToLowerInvariant();

    public static string Sha256Hex(string s) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(s))).ToLowerInvariant();

    /// <summary>"k1=v1&amp;k2=v2…" over the keys in ordinal order, empty values and the excluded keys left out.</summary>
    public static string SortedPairs(IEnumerable<KeyValuePair<string, string>> d, string sep = "&", params string[] exclude) =>
        string.Join(sep, d.Where(p => !exclude.Contains(p.Key) && !string.IsNullOrEmpty(p.Value))
            .OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value));

    public static readonly Random Rnd = new Random();
    public static string NewId(string prefix) => prefix + DateTime.Now.ToString("yyyyMMddHHmmss") + Rnd.Next(100000, 999999);

    public static decimal Dec(string s) => decimal.Parse(string.IsNullOrEmpty(s) ? "0" : s, System.Globalization.CultureInfo.InvariantCulture);
    public static string Yuan(decimal d) => d.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>The wallet an authorisation code belongs to, by its prefix as the cash registers' codes are built.</summary>
    public static string WalletOf(string code)
    {
        if (string.IsNullOrEmpty(code) || !code.All(char.IsDigit)) return null;
        string p = code.Substring(0, Math.Min(2, code.Length));
        if (code.Length == 18 && string.CompareOrdinal(p, "10") >= 0 && string.CompareOrdinal(p, "15") <= 0) return "WECHAT";
        if (code.Length >= 16 && code.Length <= 24 && string.CompareOrdinal(p, "25") >= 0 && string.CompareOrdinal(p, "30") <= 0) return "ALIPAY";
        return null;
    }
}

/// <summary>A payment at one of the played providers, with its refunds.</summary>
public class Order
{
    public string Provider, Merchant, OrderId, TradeNo, AuthCode, Wallet, Status = "SUCCESS", Card;
    public decimal Amount, Refunded;
    public DateTime Time = DateTime.Now;
    public List<Refund> Refunds = new List<Refund>();
    /// <summary>Orders of all providers by provider + order id.</summary>
    public static readonly Dictionary<string, Order> All = new Dictionary<string, Order>();
    public static Order Find(string provider, string orderId) => orderId != null && All.TryGetValue(provider + "|" + orderId, out var o) ? o : null;
    public static Order Add(Order o) { All[o.Provider + "|" + o.OrderId] = o; return o; }

    /// <summary>Books a refund against the order; null when the amount is more than what is left.</summary>
    public Refund AddRefund(string refundId, decimal amount)
    {
        var old = Refunds.FirstOrDefault(x => x.RefundId == refundId);
        if (old != null) return old;
        if (Status != "SUCCESS" && Status != "REFUND") return null;
        if (amount <= 0 || Refunded + amount > Amount) return null;
        var r = new Refund { RefundId = refundId, Amount = amount, RefundNo = Program.NewId("RF") };
        Refunds.Add(r);
        Refunded += amount;
        Status = "REFUND";
        return r;
    }
}

public class Refund
{
    public string RefundId, RefundNo;
    public decimal Amount;
    public DateTime Time = DateTime.Now;
}
