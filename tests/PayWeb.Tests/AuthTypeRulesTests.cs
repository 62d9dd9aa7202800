/*
 * Checks how PayWebSubmit maps a payment code to a pay type, and how a submitted pay code is
 * rewritten before routing; both read single fields of the returned XML through Service.Field.
 */
using System;
using PayBLL;
using Xunit;

namespace PayWeb.Tests
{
    /// <summary>付款码→支付方式（PayWebSubmit.GetPayTyp），以及支付前对支付代码的改写（"code:1"、含 00122 的代码）</summary>
    public class AuthTypeRulesTests
    {
        /// <summary>
        /// Where prefixes overlap, the rule order decides: two 19-digit codes starting 62 give
        /// UPCPOS_BXLP for 624 but BXLP for 621.
        /// </summary>
        [Theory]
        [InlineData("134567890123456789", "WX")]                     // 10–19 开头且不少于 18 位
        [InlineData("284567890123456789", "ALIPAY")]                 // 25–30 开头 16–24 位
        [InlineData("fp123456789012345678901234567890123", "ALIPAY")] // 35 位 fp 开头
        [InlineData("0112345678", "UPCPOS")]                         // 00/01 开头，不论长度
        [InlineData("6241234567890123456", "UPCPOS_BXLP")]           // 624 先于 19 位 62 规则
        [InlineData("6211234567890123456", "BXLP")]
        [InlineData("911234567890123456", "JF")]
        [InlineData("511234567890123456", "CFT")]
        [InlineData("881234567890123456", "ZYT")]
        [InlineData("6827342011234567890", "ZYT")]
        [InlineData("7112345678901234567", "ZYT")]                  // 19 或 32 位 71 开头
        [InlineData("AAAlsavex0001", "WX")]
        public void AuthCodeGivesThePayType(string code, string expected)
        {
            string xml = new PayWebSubmit().GetPayTyp(code).InnerXml;
            Assert.Equal("true", Service.Field(xml, "IsTrue"));
            Assert.Equal(expected, Service.Field(xml, "Auth_type"));
        }

        [Fact]
        public void UnknownCodeIsRefusedAndEmptyCodeGetsNoAnswer()
        {
            string bad = new PayWebSubmit().GetPayTyp("1345678901234567").InnerXml; // 13 开头但不足 18 位
            Assert.Equal("false", Service.Field(bad, "IsTrue"));
            Assert.Contains("付款码错误", Service.Field(bad, "MESSAGE"));
            // Empty and null codes differ: an empty code gives a reply with no return_code at all,
            // while null gives the explicit message.
            Assert.Null(Service.Field(new PayWebSubmit().GetPayTyp("").InnerXml, "return_code"));
            Assert.Equal("当前支付未传递付款码", Service.Field(new PayWebSubmit().GetPayTyp(null).InnerXml, "MESSAGE"));
        }

        /// <summary>"code:1" 让钱包付款码按码自选通道（非钱包码保持所传代码）；含 00122 的代码改为 0100122018（储值卡类）</summary>
        [Theory]
        [InlineData("0100082001", "284567890123456789", "code:1", 131)]
        [InlineData("0100061018", "6288800100000001", "code:1", 61)]
        [InlineData("0100122000", "6288800100000001", "", 61)]
        public void AuthTypeIsRewrittenBeforeRouting(string authType, string code, string goods, int channel)
        {
            // A ticks-based order id keeps each row's payment separate.
            string xml = new PayWebSubmit(authType, "RW" + DateTime.Now.Ticks, "t", 1, 1, code, "0001", "0101", "001", goods, "8001", "01").Pay();
            Assert.Equal("SUCCESS", Service.Field(xml, "return_code"));
            // EC is matched with its closing brace so that 61 cannot also match 610; the first row
            // shows code:1 moving a 0100082001 request onto channel 131 for a code that maps to
            // ALIPAY.
            Assert.Contains("\"EC\":" + channel + "}", Service.Field(xml, "payRcdjson"));
        }
    }
}
