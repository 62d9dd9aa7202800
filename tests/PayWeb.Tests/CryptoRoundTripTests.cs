/*
 * Refreshes the account cache for 8001/01 through AcctHelper, reads it back through GetActCfg,
 * then checks the decrypted Deskey and the PartnerID parsed from one channel's configuration text.
 */
using System.Linq;
using System.Xml.Linq;
using Common.Enums;
using PayBLL;
using Xunit;

namespace PayWeb.Tests
{
    /// <summary>账户配置：云端取回、各账户配置转成 &lt;configuration&gt; 文本、DES 加密存 Redis（AcctHelper），读取时解密（PayLogHelper.GetActCfg）</summary>
    public class CryptoRoundTripTests
    {
        [Fact]
        public void AccountConfigSurvivesTheDesCache()
        {
            new AcctHelper().CheckActNotMac("8001", "01");
            var cfg = PayLogHelper.GetActCfg("8001", "01", "1");
            Assert.Equal("Dm8001Ky", cfg.Deskey);
            string text = cfg.cpnActMchinRcd.First(r => r.PayChannel == Enum_ChannelType.海尔收贝).ActCfg;
            Assert.Equal("SJP8001", XDocument.Parse(text).Root.Element("PartnerID").Value);
        }
    }
}
