/*
 * Chooses the API host name for requests, and reads the face host from appSettings once, when the
 * type initializes.
 */
using System;
using NORVADEX.Pay.EvroLin.WeixinPay.WeixinPayApiV3;

namespace NORVADEX.Pay.EvroLin.WeixinPay
{
    public class WxHelper
    {
        public static void TimeJob()
        {
        }

        public static string domainname = "api.mch.weixin.qq.com";

        public static string Doublelive(WxPayConfig wxPayConfig)
        {
            if (domainname== "api.mch.weixin.qq.com")
            {
                int switcha = wxPayConfig.Doubleliveswitch;
                // Next(0,99) yields 0 to 98, so a switch of 98 keeps the primary host for 98 of
                // the 99 possible draws. Once the secondary host is picked, the static field no
                // longer matches, and later calls keep that host.
                if (new Random().Next(0,99)<switcha)
                {
                    domainname = "api.mch.weixin.qq.com";
                }
                else
                {
                    domainname = "api2.mch.weixin.qq.com";
                }
            }
            // A non-empty domainname appSetting overrides the returned host, though the draw above
            // has already run and may have changed the static field.
            if(!string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["domainname"]))
            {
                return System.Configuration.ConfigurationManager.AppSettings["domainname"];
            }
            return domainname;
        }

        public static string facename = System.Configuration.ConfigurationManager.AppSettings["WxFaceHost"] ?? "payapp.weixin.qq.com";
    }
}
