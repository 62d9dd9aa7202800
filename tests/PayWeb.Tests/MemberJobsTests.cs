using System;
using System.Text;
using Xunit;

namespace PayWeb.Tests
{
    /// <summary>会员与券：会员号（UnionWest）、手机号（WeBank）、团购券验券（Witeoff）、建行商户激活（CCBQYF）</summary>
    public class MemberJobsTests
    {
        [Fact]
        public void GetMemberNoAnswersTheMemberOfTheDynamicCode()
        {
            string xml = Service.Call("GetMemberNo", ("type", "UnionWest"), ("dynamicCode", "UW80010001"), ("date", "20261213"), ("cpnId", "8001"), ("area", "01"));
            Assert.Equal("SUCCESS", Service.Field(xml, "return_code"));
            Assert.Equal("M8001000001|1", Service.Field(xml, "MESSAGE"));
        }

        [Fact]
        public void GetPhoneNoAnswersThePhoneOfTheAuthCode()
        {
            string xml = Service.Call("GetPhoneNo", ("phoneNo", "WB8001AUTH0001"), ("date", "20261213"), ("type", "99"), ("cpnId", "8001"), ("area", "01"));
            Assert.Equal("WeBank", Service.Field(xml, "company"));
            Assert.Equal("13900008001", Service.Field(xml, "MESSAGE"));
        }

        [Fact]
        public void GetPrepareAnswersTheCoupon()
        {
            string xml = Service.Call("GetPrepare", ("auth_code", "WT8001000001"), ("auth_type", "0100114018"), ("rec_organ", "0001"), ("cpnId", "8001"), ("area", "01"));
            Assert.Equal("SUCCESS", Service.Field(xml, "return_code"));
            Assert.Equal("30.0", Service.Field(xml, "money"));
            Assert.Equal("SKU8001A", Service.Field(xml, "sku_id"));
            // certificate_code comes back as Base64 of UTF-8 text, so it is decoded before
            // comparing.
            Assert.Equal("SS8001000001", Encoding.UTF8.GetString(Convert.FromBase64String(Service.Field(xml, "certificate_code"))));
        }

        [Fact]
        public void CCBMispayActiveActivatesTheStoreTerminal()
        {
            var start = DateTimeOffset.Now.AddSeconds(-5);
            // This answer is the raw string result, not XML, so it is compared whole.
            Assert.Equal("[105800100001,]", Service.Call("CCBMispayActive", ("cpnId", "8001"), ("area", "01"), ("rec_organ", "0001")));
            Assert.True((DateTimeOffset)Service.StandIn("members")["activated"]["105800100001|80010101"] > start);
        }
    }
}
