using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Common;
using Newtonsoft.Json.Linq;
using Utility.StackExchangeRedis;
using Xunit;

namespace PayWeb.Tests
{
    /// <summary>账户与云端：账户配置更新、交易流水上报、T+ 凭证、交行对账单</summary>
    public class AccountJobsTests
    {
        [Fact]
        public void UptActRewritesTheAccountCache()
        {
            // Redis database 13 is where this test reads the account cache that UptAct is expected
            // to write.
            var redis = new CsRedisHelper(13);
            // Deleting the key first means the read below can only pass if UptAct writes it again
            // in this run.
            redis.KeyDelete("8001_01");
            Assert.Equal("更新成功", Service.Call("UptAct", ("cpnId", "8001"), ("area", "01")));
            // The cached value is DES-encrypted with Const.DESKEY, so it is decrypted before the
            // Deskey field is looked for.
            Assert.Contains("\"Deskey\":\"Dm8001Ky\"", DESEncrypt.DecryptByDES(redis.StringGet("8001_01"), Const.DESKEY));
        }

        [Fact]
        public void PayflowToCloundUploadsTheRecord()
        {
            string id = "PF" + DateTime.Now.Ticks;
            var res = JObject.Parse(Service.Call("PayflowToClound", ("CpnID", "8001"),
                ("paydata", "{\"PayID\":\"" + id + "\",\"Area\":\"01\",\"OrgID\":\"0001\",\"Amt\":100,\"PayTyp\":\"001\",\"Stt\":2}")));
            Assert.True((bool)res["Success"]);
            Assert.Equal(100, (int)Service.StandIn("cloud")["records"].First(r => (string)r["PayID"] == id)["Amt"]);
        }

        [Fact]
        public void PayflowToCloundLstUploadsEachRecord()
        {
            string id = "PL" + DateTime.Now.Ticks;
            var res = JObject.Parse(Service.Call("PayflowToCloundLst", ("CpnID", "8001"),
                ("paydata", "[{\"PayID\":\"" + id + "A\",\"Area\":\"01\",\"Amt\":200},{\"PayID\":\"" + id + "B\",\"Area\":\"01\",\"Amt\":300}]")));
            Assert.Equal("上传成功2条", (string)res["Message"]);
            // Both PayIDs share the id prefix, with suffixes A and B, so StartsWith counts only
            // this run's two records.
            Assert.Equal(2, Service.StandIn("cloud")["records"].Count(r => ((string)r["PayID"]).StartsWith(id)));
        }

        /// <summary>XmlData 是 XML，表单提交会被 ASP.NET 请求验证拒绝：收银机用 SOAP 调用</summary>
        static string CreateCredence(string voucher)
        {
            // The voucher is HTML-encoded so it travels as text inside XmlData, not as child
            // elements of the SOAP body.
            string soap = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><CreateCredence xmlns=\"http://tempuri.org/\"><XmlData>"
                + HttpUtility.HtmlEncode(voucher) + "</XmlData><IsTest>0</IsTest></CreateCredence></soap:Body></soap:Envelope>";
            var req = new HttpRequestMessage(HttpMethod.Post, Service.Url.TrimEnd('/')) { Content = new StringContent(soap, Encoding.UTF8, "text/xml") };
            req.Headers.Add("SOAPAction", "\"http://tempuri.org/CreateCredence\"");
            string body = new HttpClient().SendAsync(req).Result.Content.ReadAsStringAsync().Result;
            // Singleline lets the match span line breaks, and HtmlDecode turns the escaped result
            // back into the XML the service returned.
            return HttpUtility.HtmlDecode(Regex.Match(body, "<CreateCredenceResult>(.*)</CreateCredenceResult>", RegexOptions.Singleline).Groups[1].Value);
        }

        [Fact]
        public void CreateCredenceSavesTheVoucher()
        {
            string xml = CreateCredence("<Voucher><Entry><Account>1002</Account><Debit>123.45</Debit><Credit>0</Credit></Entry><Entry><Account>6001</Account><Debit>0</Debit><Credit>123.45</Credit></Entry></Voucher>");
            Assert.Equal("SUCCESS", Service.Field(xml, "return_code"));
            // Last assumes this call appended the newest voucher, so the saved debit must be the
            // 123.45 sent in the first entry.
            var saved = Service.StandIn("members")["vouchers"].Last();
            Assert.Equal(Service.Field(xml, "credence"), (string)saved["voucherCode"]);
            Assert.Equal(123.45m, (decimal)saved["debit"]);
        }

        [Fact]
        public void GetPRIRODORPayRecConvertsTheStatement()
        {
            string day = DateTime.Now.ToString("yyyy-MM-dd");
            // Here the arguments travel in the query string, and today's date as both start and
            // end limits the statement to one day.
            var res = JObject.Parse(Service.Call("GetPRIRODORPayRec?Paychannel=00050&CpnID=8001&startTime=" + day + "&endTime=" + day));
            Assert.True((bool)res["Success"]);
            // One PayID appears as two records told apart by Typ, so both Contains checks run over
            // the filtered list.
            var recs = res["data"]["Rcdata"].Where(r => (string)r["PayID"] == "PR80010101000001").ToList();
            Assert.Contains(recs, r => (int)r["Typ"] == 0 && (int)r["Amt"] == 2500 && (int)r["ServiceCharge"] == 15);
            Assert.Contains(recs, r => (int)r["Typ"] == 3 && (int)r["Stt"] == 2 && (int)r["Amt"] == 500);
        }
    }
}
