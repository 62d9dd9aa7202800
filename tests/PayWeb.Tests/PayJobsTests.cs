/*
 * Pays through each of three auth types with PayV2, checking success, the payment name each one
 * maps to and a non-empty pay_nd. A further card payment carries goods whose id holds + and &.
 */
using System;
using Xunit;

namespace PayWeb.Tests
{
    /// <summary>支付：三个演示通道（微信付款码→SJPay，支付宝付款码→YouLian，储值卡→UNBankMerchant）</summary>
    public class PayJobsTests
    {
        static string NewOrder(string p) => p + DateTime.Now.ToString("HHmmssfff");

        /// <summary>
        /// Each case pairs an auth type and its code with the payment name the answer must report.
        /// </summary>
        [Theory]
        [InlineData("0100082001", "134567890123456789", "微信")]
        [InlineData("0100131002", "284567890123456789", "支付宝")]
        [InlineData("0100061018", "6288800100000001", "预付卡")]
        public void PayV2SucceedsThroughEachRunChannel(string authType, string authCode, string payment)
        {
            string xml = Service.Call("PayV2", ("order_id", NewOrder("T")), ("subject", "test"), ("money", 1), ("discountableMoney", 1),
                ("auth_type", authType), ("auth_code", authCode), ("rec_organ", "0001"), ("rec_device", "0101"), ("rec_man", "001"),
                ("goods_info", ""), ("cpnId", "8001"), ("area", "01"));
            Assert.Equal("SUCCESS", Service.Field(xml, "return_code"));
            Assert.Equal(payment, Service.Field(xml, "payment"));
            Assert.False(string.IsNullOrEmpty(Service.Field(xml, "pay_nd")));
        }

        /// <summary>储值卡通道的表单按 URL 编码提交：商品编号含 + 与 &amp; 时签名仍对得上</summary>
        [Fact]
        public void CardPayCarriesGoodsWithFormCharacters()
        {
            // The goods_id SKU+1&A holds both characters that form URL encoding changes, + and &;
            // the test expects SUCCESS, meaning the channel's signature check matched the
            // submitted form.
            string xml = Service.Call("PayV2", ("order_id", NewOrder("TG")), ("subject", "test"), ("money", 1), ("discountableMoney", 1),
                ("auth_type", "0100061018"), ("auth_code", "6288800100000001"), ("rec_organ", "0001"), ("rec_device", "0101"), ("rec_man", "001"),
                ("goods_info", "[{\"goods_id\":\"SKU+1&A\",\"goods_name\":\"t\",\"quantity\":1,\"price\":0.01}]"), ("cpnId", "8001"), ("area", "01"));
            Assert.Equal("SUCCESS", Service.Field(xml, "return_code"));
        }
    }
}
