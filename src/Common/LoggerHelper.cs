/*
 * Writes log entries to dated files under the application's logs folder and forwards pay records
 * and machine reports to a remote log service over HTTP. Each local write goes through Write,
 * which holds one static lock, cleans the name and appends a timestamped line plus a separator to
 * name+date.log. Remote sends use the first address in the EvroLinUpLogAddress setting and run on
 * a background task through HttpHelper.Post. They fall back to files under logs/Es when the
 * setting is empty or the send fails. DeleteLog never returns, so it needs its own thread.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Common
{
    /// <summary>
    /// 日志：按名称按天写入 logs/ 下的文件，并上送日志中心(EvroLinUpLogAddress)
    /// </summary>
    public static class LoggerHelper
    {
        private const string LogDir = "logs";
        private const string PayLogDir = "logs/PayLog";
        private const string EsDir = "logs/Es";
        private const string BrStr = "---------------------------------------------------------------------------";
        /// <summary>
        /// This single lock is shared by all writers, so threads in this process never interleave
        /// entries; FileShare.ReadWrite still lets other processes open the same file.
        /// </summary>
        private static readonly object _lock = new object();

        /// <summary>
        /// 系统日志
        /// </summary>
        public static void Log(string msg)
        {
            Log("System", msg);
        }

        /// <summary>
        /// 系统日志(按名称分文件)
        /// </summary>
        public static void Log(string name, string msg)
        {
            Write(LogDir, name, msg);
        }

        /// <summary>
        /// 调试日志：LogDebug 设置为空或 1 时写入
        /// </summary>
        public static void LogDebug(string name, string msg)
        {
            var debug = ConfigurationManager.AppSettings.Get("LogDebug");
            // A missing setting counts as on; any value other than 1, e.g. 0 or true, turns debug
            // logging off.
            if (debug == null || debug == "1")
            {
                Write(LogDir + "/Debug", name, msg);
            }
        }

        /// <summary>
        /// 支付日志：写本地文件并上送日志中心
        /// </summary>
        public static void PayLog(string name, string msg)
        {
            Write(PayLogDir, name, msg);
            // The local write happens first and synchronously; the remote send is queued and does
            // not delay the caller.
            writeToEs(name, msg, "evrolin_pay_msg");
        }

        /// <summary>
        /// 上送日志中心(文本日志)
        /// </summary>
        public static void writeToEs(string name, string msg, string index)
        {
            // Mac is empty if the MAC lookup throws, and Dt is local time to the millisecond.
            var data = new Dictionary<string, string>
            {
                { "index", index },
                { "Name", name },
                { "data", msg },
                { "Mac", SafeMac() },
                { "Dt", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") }
            };
            SendToEs(index, data);
        }

        /// <summary>
        /// 上送日志中心(订单记录)
        /// </summary>
        public static void writeToEs(string cpnId, string erpCpnId, string area, string payId, string payChannel, string json, string index)
        {
            var data = new Dictionary<string, string>
            {
                { "index", index },
                { "CpnID", cpnId },
                { "ERPCpnId", erpCpnId },
                { "Area", area },
                { "PayID", payId },
                { "PayChannel", payChannel },
                { "data", json },
                { "Mac", SafeMac() },
                { "Dt", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") }
            };
            SendToEs(index, data);
        }

        /// <summary>
        /// 前置机在线上报(企业、IP、区域、MAC)
        /// </summary>
        public static void PayMachineReport(string cpnId, string ip, string area)
        {
            var data = new Dictionary<string, string>
            {
                { "CpnID", cpnId },
                { "IP", ip },
                { "Port", area },
                { "Mac", SafeMac() },
                { "Dt", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") }
            };
            var address = LogAddress();
            if (string.IsNullOrEmpty(address))
            {
                // With no configured address, the report is kept locally as JSON in
                // logs/Es/payMachineReport<date>.log.
                Write(EsDir, "payMachineReport", Newtonsoft.Json.JsonConvert.SerializeObject(data));
                return;
            }
            // Exceptions are caught inside the task, so none go unobserved; failures land in the
            // System log.
            Task.Run(() =>
            {
                try
                {
                    // A dictionary argument picks the non-generic Post overload, so the data is
                    // sent as a form body with the default timeout.
                    HttpHelper.Post(address + "xml/PayLog/PayMachineReport", data);
                }
                catch (Exception ex)
                {
                    Write(LogDir, "System", "前置机上报失败:" + ex.Message);
                }
            });
        }

        /// <summary>
        /// 定时删除 30 天前的日志，每天检查一次
        /// </summary>
        public static void DeleteLog()
        {
            // The first sweep runs at once and then once every 24 hours.
            while (true)
            {
                try
                {
                    const int days = 30;
                    var root = new DirectoryInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, LogDir));
                    if (root.Exists)
                    {
                        var limit = DateTime.Now.AddDays(-days);
                        // Age is judged by last write time, not by the date in the file name, and
                        // AllDirectories also covers the Debug, PayLog and Es subfolders. A file
                        // that cannot be deleted, e.g. one still locked, is tried again on the
                        // next sweep.
                        foreach (var file in root.GetFiles("*.log", SearchOption.AllDirectories).Where(f => f.LastWriteTime < limit))
                        {
                            try { file.Delete(); } catch { }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Write(LogDir, "System", "删除日志失败:" + ex.Message);
                }
                Thread.Sleep(TimeSpan.FromHours(24));
            }
        }

        private static string LogAddress()
        {
            var addrs = ConfigurationManager.AppSettings.Get("EvroLinUpLogAddress");
            if (string.IsNullOrWhiteSpace(addrs))
            {
                return null;
            }
            // Only the first comma-separated entry is used. A trailing slash is ensured so that
            // paths such as xml/PayLog/WriteToEs can be appended directly.
            var address = addrs.Split(',').FirstOrDefault()?.Trim();
            if (string.IsNullOrEmpty(address))
            {
                return null;
            }
            return address.EndsWith("/") ? address : address + "/";
        }

        private static void SendToEs(string index, Dictionary<string, string> data)
        {
            var address = LogAddress();
            if (string.IsNullOrEmpty(address))
            {
                // 未配置日志中心时写本地文件
                Write(EsDir, index, Newtonsoft.Json.JsonConvert.SerializeObject(data));
                return;
            }
            Task.Run(() =>
            {
                try
                {
                    HttpHelper.Post(address + "xml/PayLog/WriteToEs", data);
                }
                catch (Exception ex)
                {
                    // If the send fails, the full record is kept locally together with the error
                    // message, so the data is not lost.
                    Write(EsDir, index, Newtonsoft.Json.JsonConvert.SerializeObject(data) + " 上送失败:" + ex.Message);
                }
            });
        }

        /// <summary>
        /// Returns an empty string when the lookup throws, so a log record is never blocked by a
        /// missing MAC.
        /// </summary>
        private static string SafeMac()
        {
            try { return GetSystemInfo.GetMacAddress(); } catch { return ""; }
        }

        private static void Write(string dir, string name, string msg)
        {
            // All errors are swallowed, so logging never throws into the caller; an entry that
            // fails to write is lost.
            try
            {
                lock (_lock)
                {
                    var now = DateTime.Now;
                    var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dir);
                    Directory.CreateDirectory(path);
                    // Each character not allowed in a file name becomes _, e.g. a/b gives
                    // a_b<yyyy-MM-dd>.log; a null name becomes empty, leaving only the date.
                    foreach (var c in Path.GetInvalidFileNameChars())
                    {
                        name = (name ?? "").Replace(c, '_');
                    }
                    var file = Path.Combine(path, name + now.ToString("yyyy-MM-dd") + ".log");
                    // Append mode with FileShare.ReadWrite lets viewers keep the file open. A
                    // UTF-8 BOM is written only when the file is new, because the stream starts at
                    // position 0.
                    using (var fs = new FileStream(file, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                    using (var writer = new StreamWriter(fs, Encoding.UTF8))
                    {
                        writer.WriteLine("[" + now.ToString("yyyy-MM-dd HH:mm:ss") + "]" + msg);
                        writer.WriteLine(BrStr);
                    }
                }
            }
            catch
            {
            }
        }
    }
}
