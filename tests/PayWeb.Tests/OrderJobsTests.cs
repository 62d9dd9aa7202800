using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using Common;
using Common.Enums;
using Xunit;

namespace PayWeb.Tests
{
    /// <summary>一笔支付之后的作业：查询、退款、撤销、撤销退款、按设备退款、储值卡余额（微信付款码→SJPay，储值卡→UNBankMerchant）</summary>
    public class OrderJobsTests
    {
        /// <summary>
        /// One wallet code and one stored-value card. The card's balance carries over from test to
        /// test, so card tests compare against a balance read first, never against a fixed value.
        /// </summary>
        const string WX = "0100082001", WxCode = "134567890123456789", Card = "0100061018", CardNo = "6288800100000001";

        /// <summary>
        /// Prefix plus time of day to the millisecond. Tests in this assembly don't run in
        /// parallel, so successive orders get distinct numbers within a day.
        /// </summary>
        static string NewOrder(string p) => p + DateTime.Now.ToString("HHmmssfff");
        /// <summary>
        /// Invariant culture, so a '.' decimal point parses whatever the machine's locale.
        /// </summary>
        static decimal Yuan(string s) => decimal.Parse(s, CultureInfo.InvariantCulture);
        /// <summary>
        /// DES of device_store_order with the Deskey; for order OC123 the plain text is
        /// 0101_0001_OC123.
        /// </summary>
        static string Rfkey(string order) => DESEncrypt.EncryptByBase64("0101_0001_" + order, "Dm8001Ky");

        static string Pay(string method, string order, int money, string authType, string authCode) =>
            Service.Call(method, ("order_id", order), ("subject", "t"), ("money", money), ("auth_type", authType), ("auth_code", authCode),
                ("rec_organ", "0001"), ("rec_device", "0101"), ("rec_man", "001"), ("goods_info", ""), ("cpnId", "8001"), ("area", "01"));

        static string Inquire(string order, string payNd) =>
            Service.Call("Inquire", ("order_id", order), ("pay_nd", payNd), ("auth_type", WX), ("rec_organ", "0001"), ("cpnId", "8001"), ("area", "01"));

        /// <summary>
        /// The method name lets one helper serve Cancel, CancelRefund and Cancelpolling; cancel_Id
        /// is derived from the order, so each order gets its own.
        /// </summary>
        static string Cancel(string method, string authType, string order, string payNd, int money) =>
            Service.Call(method, ("auth_type", authType), ("order_id", order), ("rec_organ", "0001"), ("rec_device", "0101"), ("rec_man", "001"),
                ("pay_nd", payNd), ("cancel_Id", "X" + order), ("money", money), ("rfkey", Rfkey(order)), ("cpnId", "8001"), ("area", "01"));

        /// <summary>
        /// Each balance query carries its own order number; the money field is parsed as a decimal.
        /// </summary>
        static decimal Balance() => Yuan(Service.Field(Service.Call("BalanceQuery", ("order_id", NewOrder("B")), ("rec_organ", "0001"), ("CardId", CardNo),
            ("OldPwd", ""), ("cpnId", "8001"), ("area", "01"), ("auth_type", Card)), "money"));

        [Fact]
        public void InquireFindsThePayOnePayment()
        {
            string order = NewOrder("OI"), paid = Pay("Pay", order, 2, WX, WxCode);
            string xml = Inquire(order, "");
            Assert.Equal("SUCCESS", Service.Field(xml, "return_code"));
            // The inquiry must return the same pay_nd the pay answer handed out.
            Assert.Equal(Service.Field(paid, "pay_nd"), Service.Field(xml, "pay_nd"));
            Assert.Equal("0.02", Service.Field(xml, "money"));
        }

        [Fact]
        public void PayV3PaysInTheBackground()
        {
            string order = NewOrder("O3"), xml = null;
            // PayV3 only acknowledges with OK and the payment completes later, so the loop below
            // polls Inquire up to ten times, one second apart, until return_code is SUCCESS.
            Assert.Equal("OK", Pay("PayV3", order, 3, WX, WxCode));
            // xml starts null; the ?? lets the first check run before any inquiry has been made.
            for (int i = 0; i < 10 && Service.Field(xml ?? "", "return_code") != "SUCCESS"; i++) { Thread.Sleep(1000); xml = Inquire(order, ""); }
            Assert.Equal("SUCCESS", Service.Field(xml, "return_code"));
            Assert.Equal("0.03", Service.Field(xml, "money"));
        }

        [Fact]
        public void BalanceQueryShowsTheCardAfterPayment()
        {
            decimal before = Balance();
            string paid = Pay("Pay", NewOrder("OB"), 2, Card, CardNo);
            // The pay answer's balance already reflects the 0.02 charge.
            Assert.Equal(before - 0.02m, Yuan(Service.Field(paid, "balance")));
            Assert.Equal(before - 0.02m, Balance());
        }

        [Fact]
        public void RefundReturnsTheFeeToTheCard()
        {
            string order = NewOrder("OR"), paid = Pay("Pay", order, 3, Card, CardNo);
            // money 3 is the paid total and refund_fee 1 the part returned, so the card should end
            // 0.01 above the balance shown right after paying.
            string xml = Service.Call("Refund", ("refund_id", "R" + order), ("order_id", order), ("pay_nd", Service.Field(paid, "pay_nd")), ("money", 3), ("refund_fee", 1),
                ("auth_type", Card), ("rec_organ", "0001"), ("rec_device", "0101"), ("rec_man", "001"), ("reason", "t"), ("rfkey", Rfkey(order)), ("cpnId", "8001"), ("area", "01"));
            Assert.Equal("SUCCESS", Service.Field(xml, "return_code"));
            Assert.Equal(Yuan(Service.Field(paid, "balance")) + 0.01m, Balance());
        }

        /// <summary>通道拒绝的退款、撤销不把订单记成已退款、已撤销：重试被拒的退款单号仍去通道，退款后被拒的撤销不记已撤销（Redis 13 库）</summary>
        [Fact]
        public void RefusedRefundOrCancelKeepsTheOrderState()
        {
            string order = NewOrder("OF"), payNd = Service.Field(Pay("Pay", order, 2, WX, WxCode), "pay_nd");
            string Refund(string id, int fee) => Service.Call("Refund", ("refund_id", id), ("order_id", order), ("pay_nd", payNd), ("money", 5), ("refund_fee", fee),
                ("auth_type", WX), ("rec_organ", "0001"), ("rec_device", "0101"), ("rec_man", "001"), ("reason", "t"), ("rfkey", Rfkey(order)), ("cpnId", "8001"), ("area", "01"));
            // A refund of 3 against a payment of 2 is refused.
            Assert.NotEqual("SUCCESS", Service.Field(Refund("RA" + order, 3), "return_code"));
            // Same refund id again: the call must go back to the channel and be refused again, not
            // be answered as an earlier success.
            Assert.NotEqual("SUCCESS", Service.Field(Refund("RA" + order, 3), "return_code"));
            // A new refund id for 1 succeeds, leaving the order partly refunded.
            Assert.Equal("SUCCESS", Service.Field(Refund("RB" + order, 1), "return_code"));
            // Cancelling after that refund is refused, and the local pay log must not show the
            // order as cancelled.
            Assert.NotEqual("SUCCESS", Service.Field(Cancel("Cancel", WX, order, payNd, 2), "return_code"));
            Assert.NotEqual(Enum_PayStatuss.已撤销, new PayBLL.PayLogHelper().ReadLocalPaylogs(order).Stt);
        }

        /// <summary>未知卡的余额查询：通道异常（Mono 的堆栈含 &lt;…&gt;）也答错误报文</summary>
        [Fact]
        public void BalanceQueryOfAnUnknownCardAnswersAnError()
        {
            string xml = Service.Call("BalanceQuery", ("order_id", NewOrder("BU")), ("rec_organ", "0001"), ("CardId", "6288800199999999"),
                ("OldPwd", ""), ("cpnId", "8001"), ("area", "01"), ("auth_type", Card));
            Assert.Equal("余额查询内部错误", Service.Field(xml, "TITLE"));
        }

        [Fact]
        public void CancelReversesThePayment()
        {
            string order = NewOrder("OC"), paid = Pay("Pay", order, 2, WX, WxCode), payNd = Service.Field(paid, "pay_nd");
            Assert.Equal("SUCCESS", Service.Field(Cancel("Cancel", WX, order, payNd, 2), "return_code"));
            // After the cancel, inquiring with its pay_nd reports the trade as cancelled.
            Assert.Contains("交易已撤销", Service.Field(Inquire(order, payNd), "MESSAGE"));
        }

        /// <summary>撤销在找通道前就失败（轮询撤销的支付代码不对）：撤销记录仍带订单号上传云端</summary>
        [Fact]
        public void CancelThatFailsEarlyIsStillRecorded()
        {
            string order = NewOrder("OE");
            Assert.NotEqual("SUCCESS", Service.Field(Cancel("Cancelpolling", "01ABCDEXYZ", order, "", 2), "return_code"));
            for (int i = 0; i < 20 && !Service.StandIn("cloud")["records"].Any(r => (string)r["PayID"] == order); i++) Thread.Sleep(250);
            Assert.Contains(Service.StandIn("cloud")["records"], r => (string)r["PayID"] == order);
        }

        [Fact]
        public void CancelRefundRestoresTheCard()
        {
            string order = NewOrder("OX"), paid = Pay("Pay", order, 5, Card, CardNo);
            // CancelRefund returns the whole 0.05, bringing the card back to its balance before
            // the payment.
            Assert.Equal("SUCCESS", Service.Field(Cancel("CancelRefund", Card, order, Service.Field(paid, "pay_nd"), 5), "return_code"));
            Assert.Equal(Yuan(Service.Field(paid, "balance")) + 0.05m, Balance());
        }

        [Fact]
        public void RefundByDeviceNoRefundsTheWeChatOrder()
        {
            string order = NewOrder("OD"), payNd = Service.Field(Pay("Pay", order, 10, WX, WxCode), "pay_nd");
            // RefundByDeviceNo takes its own field names and its own auth type code; it refunds 4
            // of a paid 10.
            string xml = Service.Call("RefundByDeviceNo", ("RefundNo", "RS" + order), ("OrderNo", order), ("PayNd", payNd), ("AuthType", "00201"), ("RefundFee", 4),
                ("PayMoney", 10), ("RefundReason", "t"), ("DeviceNo", "0101"), ("Organ", "0001"), ("Operator", "001"), ("rfkey", Rfkey(order)), ("cpnId", "8001"), ("area", "01"));
            Assert.Equal("SUCCESS", Service.Field(xml, "return_code"));
            Assert.Equal("4", Service.Field(xml, "refund_fee"));
            Assert.Equal(0.04m, (decimal)Service.StandIn("orders").First(o => (string)o["OrderId"] == order)["Refunded"]);
        }
    }
}
