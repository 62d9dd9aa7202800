/*
 * Runs channel selection for the demo merchant and shows how ChannelCircuitBreaker state changes
 * the result. Breaker state persists between calls, so each Choose sees what the breaker calls
 * before it recorded.
 */
using System;
using Common;
using Common.Enums;
using PayBLL;
using Xunit;

namespace PayWeb.Tests
{
    /// <summary>选通道（PayWebSubmit.GetPayChanneAct → GetCpnActMchinRcd）与渠道熔断。
    /// 演示商户 8001/01：微信通道 82、109、101、59、13，支付宝只有 131。</summary>
    public class ChannelChoiceTests
    {
        /// <summary>
        /// Every WX channel of the demo merchant, used to check that a fallback stays within WX.
        /// </summary>
        static readonly string[] WxChannels = { "0100082000", "0100109000", "0100101000", "0100059000", "0100013000" };

        /// <summary>选中通道的支付代码，失败时为 MESSAGE</summary>
        static string Choose(string authType)
        {
            // Only authType varies between calls; the auth code is one that GetPayTyp maps to WX,
            // and each call gets a fresh ticks-based order id.
            string xml = new PayWebSubmit(authType, "CH" + DateTime.Now.Ticks, "t", 1, 1, "134567890123456789", "0001", "0101", "001", "[]", "8001", "01", "0", "").GetPayChanneAct().InnerXml;
            // Falls back to MESSAGE so that a failed choice still shows a readable string in the
            // assert.
            return Service.Field(xml, "payChannel") ?? Service.Field(xml, "MESSAGE");
        }

        [Fact]
        public void RequestedChannelIsUsedUntilItsBreakerTrips()
        {
            Assert.Equal("0100109000", Choose("0100109001"));
            ChannelCircuitBreaker.TripChannel("8001", "01", Enum_ChannelType.WX, "", "test");
            ChannelCircuitBreaker.RecordSuccess("8001", "01", Enum_ChannelType.WX); // 熔断期内的成功不解除熔断
            string other = Choose("0100109001");
            Assert.NotEqual("0100109000", other);
            Assert.Contains(other, WxChannels);
        }

        [Fact]
        public void ThirdSlowCallTripsTheChannel()
        {
            // Two slow calls at exactly SlowThresholdMs do not trip the breaker yet, so a
            // 0100101001 request still gets 0100101000.
            for (int i = 0; i < 2; i++) ChannelCircuitBreaker.RecordSlow("8001", "01", Enum_ChannelType.威富通, ChannelCircuitBreaker.SlowThresholdMs, "");
            Assert.Equal("0100101000", Choose("0100101001"));
            ChannelCircuitBreaker.RecordSlow("8001", "01", Enum_ChannelType.威富通, ChannelCircuitBreaker.SlowThresholdMs, "");
            Assert.NotEqual("0100101000", Choose("0100101001"));
        }

        [Fact]
        public void PayTypeFallsBackToItsChannelEvenWhenTrippedOrIsRefused()
        {
            Assert.Equal("0100131000", Choose("0100082002"));  // 82 上无支付宝 → 唯一的支付宝通道
            ChannelCircuitBreaker.TripChannel("8001", "01", Enum_ChannelType.YouLian, "", "test");
            Assert.Equal("0100131000", Choose("0100131002"));  // 同类通道全熔断时仍用所选通道
            Assert.Contains("配置任何通道", Choose("0100082005")); // 云闪付无通道
        }
    }
}
