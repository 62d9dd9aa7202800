using System;
using System.Linq;
using System.Text.RegularExpressions;
using Common.Enums;
using PayBLL;
using Xunit;
using SJ = NORVADEX.Pay.EvroLin.SJPay;

namespace PayWeb.Tests
{
    /// <summary>SJPay：账户配置文本（&lt;configuration&gt;，经 Utils.FileEncrypt 读取）中的 Key 签出的请求须过替身网关验签</summary>
    public class ChannelSignatureTests
    {
        static string Pay(string cfg)
        {
            var pr = new NORVADEX.Pay.EvroLin.PayRecord.PayRecord();
            // Ticks give each call its own order number, so the two pays in the test never share
            // one.
            return new SJ.Submit("0001", cfg).Pay("SG" + DateTime.Now.Ticks, "t", 1, 1, "134567890123456789", "0001", "0101", "001", "[]", ref pr).InnerXml;
        }

        [Fact]
        public void SjPaySignatureIsAcceptedOnlyWithTheConfiguredKey()
        {
            string cfg = PayLogHelper.GetActCfg("8001", "01", "1").cpnActMchinRcd.First(r => r.PayChannel == Enum_ChannelType.海尔收贝).ActCfg;
            Assert.Equal("SUCCESS", Service.Field(Pay(cfg), "return_code"));
            // Every <Key> opening tag gains a following x, so the key text no longer matches what
            // the gateway holds.
            Assert.Contains("签名错误", Service.Field(Pay(Regex.Replace(cfg, "<Key>", "<Key>x")), "MESSAGE"));
        }
    }
}
