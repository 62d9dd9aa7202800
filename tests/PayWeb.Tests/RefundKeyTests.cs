/*
 * Calls PayWebSubmit.Refund inside this process rather than over HTTP, so rejected keys arrive as
 * exceptions. A refund cache entry written to Redis database 13 under the refund id stands for a
 * refund already done, which lets the key checks run without a channel. The tests cover a key for
 * another order, an empty key or -1 being refused, a key made with a lowercase Deskey being
 * accepted, a cached refund answering only for its own pay_nd, and a second partial refund refused
 * after a failed one.
 */
using System;
using Common;
using PayBLL;
using Utility.StackExchangeRedis;
using Xunit;

namespace PayWeb.Tests
{
    /// <summary>退款（PayWebSubmit.Refund）：加密字 rfkey = DES(设备_门店_订单, 企业 Deskey)，与 Redis 13 库的防重复退款键</summary>
    public class RefundKeyTests
    {
        /// <summary>
        /// Paid money is fixed at 10 and the auth type at one value; only ids, pay_nd, fee and key
        /// vary between calls.
        /// </summary>
        static string Refund(string refundId, string order, string payNd, int fee, string rfkey) =>
            new PayWebSubmit(refundId, order, payNd, 10, fee, "0100082001", "0001", "0101", "001", "test", rfkey, "8001", "01", "[]", false).Refund();

        static string Key(string order) => DESEncrypt.EncryptByBase64("0101_0001_" + order, "Dm8001Ky");

        /// <summary>退款单号已成功退过（Refund 写下的缓存）时直接答复，不再调渠道</summary>
        static string CachedRefund(string order)
        {
            // The entry lives ten minutes, long enough for one test; its pay_nd SJ1 and payment
            // are what the cached answer is checked against.
            new CsRedisHelper(13).StringSet("R" + order, new RefundCache { order_id = order, refud_id = "R" + order, pay_nd = "SJ1", payment = "微信", stt = 1 }, TimeSpan.FromMinutes(10));
            return "R" + order;
        }

        [Theory]
        [InlineData("Dm8001Ky")]
        [InlineData("dm8001ky")] // 小写的 Deskey 也认
        public void AcceptedKeyGetsTheCachedRefund(string deskey)
        {
            string order = "RK" + DateTime.Now.Ticks;
            string xml = Refund(CachedRefund(order), order, "SJ1", 10, DESEncrypt.EncryptByBase64("0101_0001_" + order, deskey));
            Assert.Equal("SUCCESS", Service.Field(xml, "return_code"));
            Assert.Equal("微信", Service.Field(xml, "payment"));
        }

        [Fact]
        public void KeyOfAnotherOrderOrNoKeyIsRefused()
        {
            string order = "RK" + DateTime.Now.Ticks, id = "R" + order;
            string other = DESEncrypt.EncryptByBase64("0101_0001_" + order + "9", "Dm8001Ky");
            Assert.StartsWith("加密字不匹配", Assert.ThrowsAny<Exception>(() => Refund(id, order, "SJ1", 10, other)).Message);
            Assert.Contains("未传递退款key", Assert.ThrowsAny<Exception>(() => Refund(id, order, "SJ1", 10, "")).Message);
            // -1 is refused even with a cached refund waiting under the id, so the key check comes
            // before the cache lookup.
            Assert.StartsWith("加密字不匹配", Assert.ThrowsAny<Exception>(() => Refund(CachedRefund(order), order, "SJ1", 10, "-1")).Message);
        }

        [Fact]
        public void CachedRefundAnswersOnlyItsOwnPayment()
        {
            string order = "RK" + DateTime.Now.Ticks;
            // The cache entry holds pay_nd SJ1, so asking with SJ2 must not get the cached
            // success.
            Assert.NotEqual("SUCCESS", Service.Field(Refund(CachedRefund(order), order, "SJ2", 10, Key(order)), "return_code"));
        }

        [Fact]
        public void SecondPartialRefundAfterAFailedOneIsRefused()
        {
            string order = "RD" + DateTime.Now.Ticks;
            // The first refund fails because the order was never paid, yet it still blocks the
            // second.
            Assert.NotEqual("SUCCESS", Service.Field(Refund("A" + order, order, "SJ1", 5, Key(order)), "return_code")); // 原交易不存在
            string xml = Refund("B" + order, order, "SJ1", 5, Key(order));
            Assert.Equal("FAIL", Service.Field(xml, "return_code"));
            Assert.Contains("相同订单已发生过退款操作", Service.Field(xml, "MESSAGE"));
        }
    }
}
