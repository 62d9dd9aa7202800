using System;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PayWeb.Tests
{
    /// <summary>刷脸（微信 V3 授权、扫呗刷脸支付）、冲正（联通、威富通）、账户选择与付款码识别、握手、HelloWorld（川农信 SDK）</summary>
    public class ChannelJobsTests
    {
        /// <summary>
        /// Prefix plus time of day to the millisecond; for example, prefix F at 14:03:07.123 gives
        /// F140307123.
        /// </summary>
        static string NewOrder(string p) => p + DateTime.Now.ToString("HHmmssfff");

        [Fact]
        public void GetWxPayFaceAuthinfoAnswersASignedAuthinfo()
        {
            string xml = Service.Call("GetWxPayFaceAuthinfo", ("rec_organ", "0001"), ("rec_oranName", "演示门店"), ("rec_device", "0101"), ("rawdata", "RAWDATA8001demo"), ("cpnId", "8001"), ("area", "01"));
            Assert.Equal("SUCCESS", Service.Field(xml, "return_code"));
            Assert.StartsWith("WXFACE", Service.Field(xml, "authinfo"));
            Assert.Equal("wxdemo8001appid01", Service.Field(xml, "appid"));
        }

        [Fact]
        public void FaceInfoPaysThroughLcsw()
        {
            string order = NewOrder("F");
            // auth_code is JSON carrying the face code, this order id as out_trand_no and an open
            // id; money 5 becomes the Amount 0.05 checked below.
            string xml = Service.Call("FaceInfo", ("order_id", order), ("subject", "t"), ("money", 5), ("discountableMoney", 5), ("auth_type", "2000059001"),
                ("auth_code", "{\"face_code\":\"FACE8001\",\"out_trand_no\":\"" + order + "\",\"open_id\":\"oDEMO8001\"}"),
                ("rec_organ", "0001"), ("rec_device", "0101"), ("rec_man", "001"), ("goods_info", ""), ("cpnId", "8001"), ("area", "01"));
            Assert.Equal("SUCCESS", Service.Field(xml, "return_code"));
            var o = Service.StandIn("orders").First(x => (string)x["OrderId"] == order);
            Assert.Equal((string)o["TradeNo"], Service.Field(xml, "pay_nd"));
            Assert.Equal(0.05m, (decimal)o["Amount"]);
        }

        [Fact]
        public void UnicomCongzReversesTheOrder()
        {
            string xml = Service.Call("UnicomCongz", ("orderid", "UC20250101000001"), ("money", "1250"), ("cpnId", "8001"), ("area", "01"));
            Assert.Equal("SUCCESS", Service.Field(xml, "return_code"));
            // The reversal is confirmed on the stored order status, not only on the reply.
            Assert.Equal("REVERSED", (string)Service.StandIn("orders").First(x => (string)x["OrderId"] == "UC20250101000001")["Status"]);
        }

        [Fact]
        public void FwtCongzReversesTheSwiftPassOrder()
        {
            string xml = Service.Call("FwtCongz", ("orderID", "SP20250101000001"), ("cpnId", "8001"), ("area", "01"));
            Assert.Equal("冲正成功", Service.Field(xml, "MESSAGE"));
            Assert.Equal("REVERSED", (string)Service.StandIn("orders").First(x => (string)x["OrderId"] == "SP20250101000001")["Status"]);
        }

        /// <summary>威富通查询未知订单：错误应答（无 need_query）答出错误码</summary>
        [Fact]
        public void SwiftPassQueryOfAnUnknownOrderAnswersTheError()
        {
            // Takes the ActCfg of the first MYT account of merchant 8001 area 01 and hands it
            // straight to SwiftPassPay.
            string cfg = PayBLL.PayLogHelper.GetActCfg("8001", "01", "1").cpnActMchinRcd.First(r => r.PayChannel == Common.Enums.Enum_ChannelType.MYT).ActCfg;
            // Needed only for the ref parameter; it is not inspected afterwards.
            var qr = new NORVADEX.Pay.EvroLin.PayRecord.QueryRecord();
            string xml = new NORVADEX.Pay.EvroLin.SwiftPass.SwiftPassPay(cfg).SerchPayOrder(NewOrder("SQ"), "", false, "0001", false, ref qr).InnerXml;
            Assert.Equal("ORDERNOTEXIST", Service.Field(xml, "return_code"));
        }

        [Fact]
        public void GetPayChanneActChoosesTheChannelAccount()
        {
            string xml = Service.Call("GetPayChanneAct", ("order_id", NewOrder("GA")), ("subject", "t"), ("money", 100), ("discountableMoney", 100), ("auth_type", "0100082001"),
                ("auth_code", "134567890123456789"), ("rec_organ", "0001"), ("rec_device", "0101"), ("rec_man", "001"), ("goods_info", ""), ("cpnId", "8001"), ("area", "01"));
            // auth_type 0100082001 with a code that maps to WX yields account 0100082000.
            Assert.Equal("0100082000", Service.Field(xml, "payChannel"));
            // cpnMchinAcctRlt is Base64 of UTF-8 JSON, and $..Act searches every depth, so the
            // account is found wherever it is nested.
            var act = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(Service.Field(xml, "cpnMchinAcctRlt"))));
            Assert.Equal("SJ800100001", (string)act.SelectToken("$..Act"));
        }

        [Fact]
        public void GetPayTypRecognisesTheCode()
        {
            string xml = Service.Call("GetPayTyp", ("Auth_code", "284567890123456789"));
            Assert.Equal("true", Service.Field(xml, "IsTrue"));
            Assert.Equal("ALIPAY", Service.Field(xml, "Auth_type"));
        }

        [Fact]
        public void HandShakeReachesTheNetwork()
        {
            // Empty authType and authCode are enough for the handshake.
            string xml = Service.Call("HandShake", ("authType", ""), ("authCode", ""));
            Assert.Equal("SUCCESS", Service.Field(xml, "return_code"));
            Assert.Equal("1_3_0", Service.Field(xml, "Pay_Version"));
        }

        [Fact]
        public void HelloWorldPaysQueriesAndRefundsThroughScrcu()
        {
            string order = NewOrder("HW");
            Assert.Equal("执行成功", Service.Call("HelloWorld", ("authocde", "134567890123456789"), ("orderid", order)));
            // Matching on Provider as well keeps out any order with the same id from another
            // provider.
            var o = Service.StandIn("orders").First(x => (string)x["Provider"] == "Scrcu" && (string)x["OrderId"] == order);
            // After the pay, query and refund, Refunded equals Amount and the status is REFUND.
            Assert.Equal((decimal)o["Amount"], (decimal)o["Refunded"]);
            Assert.Equal("REFUND", (string)o["Status"]);
        }
    }
}
