/*
 * Exercises the XY member balance and coupon methods of the running service for one test member
 * and one coupon. Balance tests read the balance first and compare changes, since it carries over
 * between tests. Amounts go in as hundredths and come back as decimals, so money 100 lowers the
 * balance by 1. The coupon test depends on its order: check, verify, check, roll back, check,
 * leaving the coupon usable for the next run.
 */
using System;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PayWeb.Tests
{
    /// <summary>西亚（XY）会员余额支付与优惠券：会员 13800008001（会员码 XY800100000001），券 XYC8001001（满50减10）</summary>
    public class XYJobsTests
    {
        const string Mobile = "13800008001";

        /// <summary>
        /// Concat puts the two fixed fields after the caller's own fields.
        /// </summary>
        static string Call(string method, params (string name, object value)[] args) =>
            Service.Call(method, args.Concat(new (string, object)[] { ("cpnId", "8001"), ("area", "01") }).ToArray());
        static decimal Yuan(string s) => decimal.Parse(s, CultureInfo.InvariantCulture);
        static string NewOrder(string p) => p + DateTime.Now.ToString("HHmmssfff");
        static decimal Balance() => Yuan(Service.Field(Call("XYBalanceQuery", ("mobile", Mobile)), "availableAmount"));
        static string Pay(string order, int money) => Call("XYPay", ("order_id", order), ("money", money), ("auth_code", "XY800100000001"));

        [Fact]
        public void XYPayChargesTheMemberBalance()
        {
            decimal before = Balance();
            string xml = Pay(NewOrder("XP"), 100);
            Assert.Equal("SUCCESS", Service.Field(xml, "return_code"));
            Assert.Equal(Mobile, Service.Field(xml, "mobile"));
            // The pay answer's balance is already the balance after the charge.
            Assert.Equal(before - 1m, Yuan(Service.Field(xml, "balance")));
            Assert.Equal(before - 1m, Balance());
        }

        [Fact]
        public void XYInquireFindsThePayment()
        {
            string order = NewOrder("XI"), paid = Pay(order, 120);
            string xml = Call("XYInquire", ("orderId", order), ("mobile", Mobile), ("logMonth", ""), ("balanceType", ""));
            Assert.Equal(Service.Field(paid, "pay_nd"), Service.Field(xml, "pay_nd"));
            // 120 is reported as 1.20, with two decimals.
            Assert.Equal("1.20", Service.Field(xml, "money"));
        }

        [Fact]
        public void XYRefundReturnsTheAmount()
        {
            string order = NewOrder("XR");
            decimal paid = Yuan(Service.Field(Pay(order, 100), "balance"));
            // The refund id is R plus the order, sourceId names the paid order, and amount 30
            // returns 0.30.
            string xml = Call("XYRefund", ("orderId", "R" + order), ("amount", 30), ("mobile", Mobile), ("sourceId", order));
            Assert.Equal("退款成功", Service.Field(xml, "MESSAGE"));
            Assert.Equal(paid + 0.3m, Balance());
        }

        [Fact]
        public void XYCouponIsCheckedVerifiedAndRolledBack()
        {
            string Check() => Service.Field(Call("XYCouponCheck", ("code", "XYC8001001"), ("channel", 1), ("organ", "0001")), "MESSAGE");
            Assert.Equal("券可用", Check());
            string xml = Call("XYCouponVerify", ("code", "XYC8001001"), ("transaction_id", NewOrder("XC")), ("use_discount", 10), ("operat", "001"), ("organ", "0001"));
            Assert.Equal("核销成功", Service.Field(xml, "MESSAGE"));
            // StartsWith, because the used-coupon message carries further text after its opening
            // words.
            Assert.StartsWith("券已使用", Check());
            // Rolling back makes the coupon usable again for the last check and for later runs.
            Assert.Equal("退回成功", Service.Field(Call("XYCouponRollback", ("code", "XYC8001001"), ("operat", "001")), "MESSAGE"));
            Assert.Equal("券可用", Check());
        }

        [Fact]
        public void XYgoodsCouponCalcSharesTheDiscount()
        {
            string xml = Call("XYgoodsCouponCalc", ("storeId", "0001"), ("mobile", Mobile), ("verifyCode", "XYC8001001"),
                ("goods", "[{\"goods_id\":\"6901\",\"goods_name\":\"水\",\"quantity\":2,\"price\":15},{\"goods_id\":\"6902\",\"goods_name\":\"面包\",\"quantity\":1,\"price\":8}]"));
            var calc = JObject.Parse(Service.Field(xml, "couponCalc"));
            // Two items at 15 and one at 8 total 38, and the coupon's 10 off leaves 28 to pay; $..
            // finds each field at any depth of the result.
            Assert.Equal(38m, (decimal)calc.SelectToken("$..totalAmount"));
            Assert.Equal(28m, (decimal)calc.SelectToken("$..payAmount"));
        }
    }
}
