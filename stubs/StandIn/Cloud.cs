// Stand-in for the project's own cloud back end (not the real one): account verification with the demo
// merchant's accounts from data/accounts.json (xml/PayLog/ActVerification), the channel configuration content
// that AwsHelper.GetAWSContent fetches, with its demo keys, from data/configs.json (config/…), the half-year
// order lookup (xml/PayLog/GetCpnHafYearOrderToEs), switch rules (xml/PayLog/GetActSwitchRule), company system
// config (xml/CpnSysConfig/Get), version registration (api/v1/register), payment-record uploads
// (xml/PayLog/WriteToEs), machine reports (xml/PayLog/PayMachineReport), flow uploads
// (xml/PayLog/PayflowToClound, xml/PayLog/PayflowToCloundLst), notices (xml/Offline/SendUpdateNotice), the
// cloud goods check (xml/CheckGoods/Check) and state/cloud. Answers use the APITipResult shape
// {Success, code, Message, data}; data is sent as a JSON string.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIn;

public static class Cloud
{
    /// <summary>Payment records and uploaded flows by "cpn|area|payId" (the cloud's order store).</summary>
    static readonly Dictionary<string, JObject> Records = new Dictionary<string, JObject>();
    static readonly Dictionary<string, JObject> Registered = new Dictionary<string, JObject>();
    static readonly List<JObject> Notices = new List<JObject>(), Logs = new List<JObject>();
    static readonly Dictionary<string, JObject> Machines = new Dictionary<string, JObject>();
    static JArray accounts;

    static Resp Ok(object data, string msg = "成功") =>
        Resp.Json(new { Success = true, code = 0, Message = msg, data = data is string s ? s : JsonConvert.SerializeObject(data) });
    static Resp Fail(string msg, int code = 1) => Resp.Json(new { Success = false, code, Message = msg, data = (string)null });

    static JArray Accounts => accounts ??= JArray.Parse(Program.Subst(File.ReadAllText(Path.Combine(Program.DataDir, "accounts.json"))));

    static JObject Merchant(string cpnId, string port) =>
        Accounts.OfType<JObject>().FirstOrDefault(a => ((string)a["ERPCpnId"] == cpnId || (string)a["CpnId"] == cpnId) && (port == null || (string)a["Port"] == port));

    public static void Register()
    {
        Program.Route("xml/PayLog/ActVerification", r =>
        {
            var m = Merchant(r["CpnID"], r["Port"]);
            if (m == null) return Fail($"企业{r["CpnID"]}区域{r["Port"]}未配置账户");
            var act = (JObject)m.DeepClone();
            act.Remove("CpnName");
            act.Remove("SignKey");
            act["cpnActMchinRcd"] = new JArray(act["cpnActMchinRcd"].Where(x => (bool?)x["IsEnable"] != false && (bool?)x["IsDeleted"] != true));
            return Ok(act);
        });
        // The content behind each account record's config URL: a JSON list of {Keyname, Keyval, Comment}.
        Program.RoutePrefix("config", r =>
        {
            string name = r.Path.Substring(r.Path.LastIndexOf('/') + 1);
            return Program.Configs.TryGetValue(name, out var l) ? Resp.Json(l) : Resp.Text("no config " + name, 404);
        });
        Program.Route("xml/PayLog/GetCpnHafYearOrderToEs", r =>
        {
            var rec = FindRecord(r["cpnId"], r["area"], r["order_id"]);
            return rec == null ? Fail("未查询到订单" + r["order_id"]) : Ok(rec);
        });
        Program.Route("xml/PayLog/GetActSwitchRule", r => Ok(Program.Seed["switchRules"] ?? new JArray()));
        Program.Route("xml/CpnSysConfig/Get", r =>
        {
            var m = Merchant(r["cpnId"], null);
            if (m == null) return Fail("未找到企业" + r["cpnId"]);
            return Ok(new { CpnID = (string)m["ERPCpnId"], CpnName = (string)m["CpnName"], SignKey = (string)m["SignKey"], CtrlAddr = Program.BaseUrl });
        });
        Program.Route("api/v1/register", r =>
        {
            if (r.Json == null || string.IsNullOrEmpty((string)r.Json["Ip"]) || (int?)r.Json["Port"] is null or <= 0)
                return Resp.Json(new { code = 400, message = "Ip/Port 不能为空" });
            string key = $"{r.Json["CpnName"]}|{r.Json["Ip"]}|{r.Json["Port"]}";
            bool isNew = !Registered.ContainsKey(key);
            r.Json["RegisteredAt"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            Registered[key] = r.Json;
            return Resp.Json(new { code = 0, message = isNew ? "注册成功" : "更新成功", data = new { key, count = Registered.Count } });
        });
        // LoggerHelper.writeToEs: payment records (index payrecord, with PayID) are kept as orders; other indexes as log lines.
        Program.Route("xml/PayLog/WriteToEs", r =>
        {
            JObject rec = null;
            if (!string.IsNullOrEmpty(r["PayID"]))
            {
                try { rec = Store(JObject.Parse(r["data"] ?? ""), r["ERPCpnId"] ?? r["CpnID"], r["Area"], r["PayID"]); } catch (JsonException) { }
                if (rec == null) return Fail("data 不是有效的支付记录");
                return Ok(new { count = Records.Count });
            }
            Logs.Add(new JObject { ["index"] = r["index"], ["Name"] = r["Name"], ["data"] = r["data"], ["Mac"] = r["Mac"], ["Dt"] = r["Dt"] });
            if (Logs.Count > 1000) Logs.RemoveAt(0);
            return Ok(new { count = Logs.Count });
        });
        Program.Route("xml/PayLog/PayMachineReport", r =>
        {
            Machines[$"{r["CpnID"]}|{r["IP"]}|{r["Port"]}"] = new JObject { ["CpnID"] = r["CpnID"], ["IP"] = r["IP"], ["Port"] = r["Port"], ["Mac"] = r["Mac"], ["Dt"] = r["Dt"] };
            return Ok(new { count = Machines.Count });
        });
        // PayflowToClound / PayflowToCloundLst: terminal transaction flow (one object or a list) of a company.
        Func<Req, Resp> flow = r =>
        {
            if (string.IsNullOrEmpty(r["paydata"])) return Fail("paydata 为空");
            var tok = JToken.Parse(r["paydata"]);
            var list = tok is JArray a ? a.OfType<JObject>().ToList() : new List<JObject> { (JObject)tok };
            int n = list.Count(x => Store(x, r["CpnID"], null, null) != null);
            return n == list.Count ? Ok(new { count = n }, $"上传成功{n}条") : Fail($"上传{list.Count}条,其中{list.Count - n}条缺少订单号或区域");
        };
        Program.Route("xml/PayLog/PayflowToClound", flow);
        Program.Route("xml/PayLog/PayflowToCloundLst", flow);
        Program.Route("xml/Offline/SendUpdateNotice", r =>
        {
            Notices.Add(new JObject { ["CpnID"] = r["CpnID"], ["Port"] = r["Port"], ["Titles"] = r["Titles"], ["ExtendMsg"] = r["ExtendMsg"], ["Dt"] = DateTime.Now });
            return Ok(new { count = Notices.Count });
        });
        // Cloud goods check: matches the goods against the company's goods rules (actChannelCfgRul, rule "1,goodsid…").
        Program.Route("xml/CheckGoods/Check", r =>
        {
            var m = Merchant(r["cpnId"], r["area"]);
            if (m == null) return Fail("未找到企业" + r["cpnId"]);
            var ids = new HashSet<string>();
            try { foreach (var g in JArray.Parse(r["goodsInfo"] ?? "[]")) ids.Add((string)g["goods_id"]); } catch (JsonException) { }
            var rul = (m["actChannelCfgRul"] ?? new JArray()).OfType<JObject>().FirstOrDefault(x =>
                (string)x["PayTyp"] != null && ((string)x["Rule"] ?? "").Split(',').Skip(1).Any(ids.Contains));
            if (rul == null) return Ok(new { Matched = false, MatchType = "NONE" });
            return Ok(new { Matched = true, Act = (string)rul["Act"], PayChannel = (string)rul["PayChannel"], PayTyp = (string)rul["PayTyp"],
                ActCfg = (string)rul["ActCfg"], IsUpGoods = true, ActGoods = string.Join(",", ids), CpnID = (string)m["CpnId"], Port = (string)m["Port"], MatchType = "GOODS" });
        });
        // Inspection of the cloud's state (not part of the real back end).
        Program.Route("state/cloud", r => Resp.Json(new { records = Records.Values, registered = Registered.Values, machines = Machines.Values, notices = Notices, logs = Logs.Count }));
    }

    static JObject Store(JObject rec, string cpn, string area, string payId)
    {
        area ??= (string)rec["Area"];
        payId ??= (string)(rec["PayID"] ?? rec["OrderId"] ?? rec["order_id"]);
        cpn ??= (string)(rec["ERPCpnId"] ?? rec["CpnID"]);
        if (string.IsNullOrEmpty(payId) || string.IsNullOrEmpty(area)) return null;
        string key = $"{cpn}|{area}|{payId}";
        if (Records.TryGetValue(key, out var old)) old.Merge(rec, new JsonMergeSettings { MergeNullValueHandling = MergeNullValueHandling.Ignore });
        else Records[key] = rec;
        return Records[key];
    }

    /// <summary>A stored record in the shape of CpnHafYearOrder (Act is the account, PID in the payment record).</summary>
    static JObject FindRecord(string cpnId, string area, string orderId)
    {
        var rec = Records.Where(kv => kv.Key.EndsWith("|" + area + "|" + orderId) &&
            (kv.Key.StartsWith(cpnId + "|") || (string)kv.Value["CpnID"] == cpnId || (string)kv.Value["ERPCpnId"] == cpnId)).Select(kv => kv.Value).FirstOrDefault();
        if (rec == null) return null;
        var o = (JObject)rec.DeepClone();
        o["Act"] ??= o["PID"];
        o["Amt"] ??= o["Price"];
        o["ID"] ??= $"{cpnId}{area}{orderId}";
        return o;
    }
}
