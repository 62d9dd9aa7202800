/*
 * Writes log lines of different levels through NoPay.Submit.Log. Debug and Info check the
 * LOG_LEVENL of the WxPayConfig they are given. Info2, Error and Error2 always write. Each of them
 * goes through WriteLog, which stamps the time and builds the line under one static lock.
 */
using System;
using System.Web;
using NORVADEX.Pay.EvroLin.NoPay;

namespace NORVADEX.Pay.EvroLin.WeixinPay.WeixinPayApiV3
{
    public class Log
    {

        public static string path = AppDomain.CurrentDomain.BaseDirectory + "\\logs\\";

        
        public static void Debug(string className, string content,WxPayConfig wxPayConfig)
        {
            // Debug writes only at level 3 or more and Info at 2 or more. So level 2 drops only
            // Debug lines, and level 1 drops both.
            if (wxPayConfig.LOG_LEVENL >=3)
            {
                WriteLog("DEBUG", className, content);
            }
        }

        public static void Debug2(string className, string content,string url)
        {
        }

        public static void Info(string className, string content,WxPayConfig wxPayConfig)
        {
            if (wxPayConfig.LOG_LEVENL >= 2)
            {
                WriteLog("INFO", className, content);
            }
        }
        public static void Info2(string className, string content)
        {
            WriteLog("INFO", className, content);
        }

        public static void Error(string className, string content)
        {
            WriteLog("ERROR", className, content);
        }

        public static void Error2(string className, string content)
        {
            WriteLog("ERROR", className, content);
        }

        protected static void WriteLog(string type, string className, string content)
        {
            // The shared static _lock lets only one thread at a time build its line and hand it to
            // Submit.Log.
            lock (_lock)
            {
                String strDate = System.DateTime.Now.ToString("yyyy-MM-dd");
                String curTimeStr = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                String text = curTimeStr + " " + type + " " + className + ": " + content;
                NoPay.Submit.Log(type, text);
            }
        }


        public static object _lock = new object();
    }
}
