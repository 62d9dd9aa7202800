// 替身: 银商支付 SDK (com.sprite.ystpay) 的本项目用到的成员 — stand-in, not the vendor code
// 网关地址取程序目录下 ystpay.config 的 <url> 元素（与通道读取 password 的同一文件）。
using System;
using System.Security;
using System.Text;
using System.Xml.Linq;
using StandIn.Sdk;

namespace com.sprite.ystpay
{
    public class YSTMain
    {
        /// <summary>把请求 XML（data 根元素）POST 给网关，outData 为网关返回的 XML。</summary>
        public void YSTUnitivePay(string inData, out string outData)
        {
            string url = null;
            try
            {
                url = XDocument.Load(AppDomain.CurrentDomain.BaseDirectory + "ystpay.config").Root.Element("url")?.Value.Trim();
            }
            catch (Exception ex)
            {
                outData = Fail("读取 ystpay.config 失败：" + ex.Message);
                return;
            }
            if (string.IsNullOrEmpty(url))
            {
                outData = Fail("ystpay.config 未配置 url");
                return;
            }
            outData = SdkHttp.Send("POST", url, inData, "text/xml;charset=UTF-8", null, Encoding.UTF8);
        }

        private static string Fail(string msg)
        {
            return "<data><result>N</result><status>F</status><msg>" + SecurityElement.Escape(msg) + "</msg></data>";
        }
    }
}
