/*
 * Holds the payment settings, loaded from an encrypted XML file. The constructor decrypts the
 * file, passing the MAC address from Common.GetSystemInfo, and copies each element into a public
 * field. Fields the constructor never sets, such as MCHID, NOTIFY_URL and PROXY_URL, keep their
 * initial values.
 */
using Newtonsoft.Json;
using System;
using System.Xml.Linq;

namespace NORVADEX.Pay.EvroLin.WeixinPay.WeixinPayApiV3
{
    public class WxPayConfig
    {
        public int LOG_LEVENL;
        public string APPID = string.Empty;
        public string SubAPPID = string.Empty;
        public string MCHID = "YOUR_MCHID";
        public string SubMCHID = string.Empty;
        public string KEY = string.Empty;
        public string SSLCERT_PATH = string.Empty;
        public string SSLCERT_PASSWORD = string.Empty;
        public string NOTIFY_URL = string.Empty;
        public string IP = string.Empty;
        public string PROXY_URL = string.Empty;
        public  int REPORT_LEVENL= 1;

        /// <summary>
        /// The percentage threshold that WxHelper.Doublelive uses to keep the primary host. 98 is
        /// also the fallback when the element is missing or empty.
        /// </summary>
        public int Doubleliveswitch = 98;

        public WxPayConfig(string filename)
        {

            XElement weixinconfig = null;

            weixinconfig = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());

            // Element returns null for an absent tag, so any required tag missing from the file
            // makes .Value throw NullReferenceException. Only ip and doubleliveswitch may be left
            // out.
            APPID = weixinconfig.Element("appid").Value.Trim();
            KEY = weixinconfig.Element("ssl_key").Value.Trim();
            SSLCERT_PATH = weixinconfig.Element("sslcert").Value.Trim();
            SSLCERT_PASSWORD = weixinconfig.Element("sslcertpassword").Value.Trim();
            IP = weixinconfig.Element("ip")==null?"": weixinconfig.Element("ip").Value.Trim();
            // int.Parse throws FormatException when the trimmed text is not an integer.
            REPORT_LEVENL = int.Parse(weixinconfig.Element("reportlevenl").Value.Trim());
            LOG_LEVENL = int.Parse(weixinconfig.Element("loglevenl").Value.Trim());
            SubAPPID = weixinconfig.Element("sub_appid").Value.Trim();
            SubMCHID = weixinconfig.Element("sub_mchid").Value.Trim();
            Doubleliveswitch = weixinconfig.Element("doubleliveswitch") == null || string.IsNullOrEmpty(weixinconfig.Element("doubleliveswitch").Value) ? 98 : Convert.ToInt32(weixinconfig.Element("doubleliveswitch").Value.Trim());
        }
    }
}
