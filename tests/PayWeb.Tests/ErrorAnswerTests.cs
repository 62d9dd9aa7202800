/*
 * Sends faulty requests to the running service and checks the error fields of each answer. An
 * empty auth_code must yield no return_code and a rescan message. A bad rfkey on Refund or on
 * Cancel must yield a key-mismatch message. A gateway result built from text holding & and < must
 * still parse, with the text unchanged.
 */
using System;
using Xunit;

namespace PayWeb.Tests
{
    /// <summary>收银机收到的错误报文（EvroLin.asmx）：空付款码、不匹配的退款、撤销加密字</summary>
    public class ErrorAnswerTests
    {
        [Fact]
        public void EmptyAuthCodeGetsScanAgain()
        {
            string xml = Service.Call("PayV2", ("order_id", "E" + DateTime.Now.ToString("HHmmssfff")), ("subject", "t"), ("money", 1), ("discountableMoney", 1),
                ("auth_type", "0100082000"), ("auth_code", ""), ("rec_organ", "0001"), ("rec_device", "0101"), ("rec_man", "001"), ("goods_info", ""), ("cpnId", "8001"), ("area", "01"));
            // Field returns null when the element is absent, so this checks the answer carries no
            // return_code at all.
            Assert.Null(Service.Field(xml, "return_code"));
            Assert.Equal("当前支付付款码错误,请重新扫码支付", Service.Field(xml, "MESSAGE"));
        }

        [Fact]
        public void WrongRfkeyGetsKeyMismatch()
        {
            string xml = Service.Call("Refund", ("refund_id", "E1"), ("order_id", "E1"), ("pay_nd", "SJ1"), ("money", 1), ("refund_fee", 1), ("auth_type", "0100082001"),
                ("rec_organ", "0001"), ("rec_device", "0101"), ("rec_man", "001"), ("reason", "t"), ("rfkey", "bad"), ("cpnId", "8001"), ("area", "01"));
            Assert.Equal("系统异常", Service.Field(xml, "TITLE"));
            Assert.StartsWith("加密字不匹配", Service.Field(xml, "MESSAGE"));
            // Cancel runs the same key check as Refund; an rfkey of "-1" is turned away like the
            // wrong key above.
            xml = Service.Call("Cancel", ("auth_type", "0100082001"), ("order_id", "E1"), ("rec_organ", "0001"), ("rec_device", "0101"), ("rec_man", "001"),
                ("pay_nd", "SJ1"), ("cancel_Id", "XE1"), ("money", 1), ("rfkey", "-1"), ("cpnId", "8001"), ("area", "01"));
            Assert.StartsWith("加密字不匹配", Service.Field(xml, "MESSAGE"));
        }

        /// <summary>银商 v2 的应答文本带 &amp; 与 &lt;：仍是可读的 XML，原文不变</summary>
        [Fact]
        public void GatewayTextWithMarkupStaysReadable()
        {
            var doc = new System.Xml.XmlDocument();
            doc.LoadXml(NORVADEX.Pay.EvroLin.ChinaUmsv2.Tools.BuildResult(new NORVADEX.Pay.EvroLin.ChinaUmsv2.Entity.ResultInfo { return_code = "FAIL", return_msg = "A&B <已关闭>" }));
            // LoadXml would throw if BuildResult left the & and < unescaped; InnerText hands back
            // the unescaped original.
            Assert.Equal("A&B <已关闭>", doc.SelectSingleNode("//return_msg").InnerText);
        }
    }
}
