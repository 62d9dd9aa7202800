/*
 * Builds fixed XML replies for an unregistered program and for an unsupported payment code, and
 * provides a shared Log that appends timestamped entries to a daily file for each name. Log runs
 * under one static lock, so concurrent callers in the process write whole entries one at a time.
 * Each Log call also passes the same name and message to LoggerHelper.writeToEs, whether or not
 * file logging is on.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Common;
using NORVADEX.Pay;

namespace NORVADEX.Pay.EvroLin.NoPay
{
    public sealed class Submit
    {
        /// <summary>
        /// 输出日志信任目录
        /// </summary>
        private const string DirectPath = "logs/Debug";


        /// <summary>
        /// 切换符 - 方便定位日志
        /// </summary>
        private const string BrStr = "---------------------------------------------------------------------------";

        /// <summary>
        /// 注册支付
        /// </summary>
        /// <returns>软件未注册提示</returns>
        public XmlDocument RegPay()
        {
            // Returns a new document on every call, with TYPE SYSTEM_ERROR and CODE 200 in HEAD
            // and an empty BODY.
            XmlDocument root = new XmlDocument();
            root.LoadXml("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>SYSTEM_ERROR</TYPE><CODE>200</CODE><TITLE>软件未注册</TITLE><MESSAGE>请联系软件开发商注册软件.</MESSAGE></HEAD><BODY /></WU_ROOT>");
            return root;
        }

        /// <summary>
        /// 回退支付方式
        /// </summary>
        public XmlDocument NoPay(string auth_type)
        {
            XmlDocument root = new XmlDocument();
            // auth_type is escaped before it is inserted into the XML.
            root.LoadXml("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付方式错误</TITLE><MESSAGE>不支持本支付方式代码:" + System.Security.SecurityElement.Escape(auth_type) + "</MESSAGE></HEAD><BODY /></WU_ROOT>");
            return root;
        }

        #region 记录日志文件LOG

        /// <summary>
        /// Every Log call shares this lock, so directory creation, file creation and appends never
        /// interleave within the process.
        /// </summary>
        public static object _lock = new object();

        /// <summary>
        /// 记录日志文件LOG
        /// </summary>
        public static void Log(string name, string msg)
        {
            lock (_lock)
            {
                {
                    //检测debug文件是否铺开
                    if (System.Configuration.ConfigurationManager.AppSettings.Get("LogDebug") == null || System.Configuration.ConfigurationManager.AppSettings.Get("LogDebug") == "1")
                    {
                        // Reached only when the LogDebug setting is absent or exactly "1". The
                        // single timestamp taken here both names the file and stamps the entry, so
                        // the two always agree.
                        var currentTime = DateTime.Now;

                        // The log directory sits under the application base directory and is
                        // created on first use.
                        var dInfo = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory + "/" + DirectPath);
                        if (!dInfo.Exists)
                        {
                            dInfo.Create();
                        }

                        var tempInfo = new DirectoryInfo(dInfo.ToString() + "/");
                        if (!tempInfo.Exists)
                        {
                            tempInfo.Create();
                        }

                        // The file name is the log name followed by the day in yyyy-MM-dd form, so
                        // each name gets a new file each day.
                        var filePath = tempInfo.ToString() + "\\" + name + currentTime.ToString("yyyy-MM-dd") + ".log";

                        if (!File.Exists(filePath))
                        {
                            using (FileStream fs = File.Create(filePath))
                            {
                                fs.Flush();
                            }
                        }
                        // Append mode with FileShare.ReadWrite lets other readers keep the file
                        // open. Each entry is written as UTF-8: a bracketed timestamp followed by
                        // the message, then the separator line.
                        using (FileStream fs = new FileStream(filePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                        {
                            using (StreamWriter writer = new StreamWriter(fs, Encoding.UTF8))
                            {

                                writer.WriteLine("[" + currentTime.ToString("yyyy-MM-dd HH:mm:ss") + "]" + msg);
                                writer.WriteLine(BrStr);
                                writer.Flush();
                            }
                        }
                    }

                    // This call sits outside the LogDebug check, so it still runs when file
                    // writing is switched off.
                    LoggerHelper.writeToEs(name, msg, "evrolin_file_msg");
                }

                return;
            }
        }

        #endregion
    }
}
