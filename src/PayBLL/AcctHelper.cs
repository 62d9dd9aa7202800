/*
 * Fetches an account's payment configuration from a remote log API, turns each entry's setting
 * list into an XML configuration document, encrypts the whole result and stores it in Redis
 * database 13 under the key CpnID_Port. CheckAct and CheckActNotMac do this under one shared
 * static lock. CheckActNotMac also tries to keep the same encrypted payload in a local hidden file
 * under the Config folder, and when the remote path fails it reloads Redis from that file before
 * raising an alert. GetCpnHafYearOrderToEs posts an order lookup to the same API and retries once
 * after any exception; GetPayChannel wraps it so that callers get null instead.
 */
using System.Configuration;
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using Common;
using Newtonsoft.Json;
using DynamoDB;
using PayModel;
using PayModel.DTOPayModel;
using Utility.StackExchangeRedis;
using QuateRo.Domain.Model.Entities;
using System.IO;

namespace PayBLL
{
    public class AcctHelper
    {
        /// <summary>
        /// Static, so every AcctHelper instance in the process shares it: CheckAct and
        /// CheckActNotMac calls run one at a time, including their HTTP calls and file I/O. Being
        /// public, other code can lock on it too.
        /// </summary>
        public static object _lock = new object();

        /// <summary>
        /// 生成可放入XML注释的文本
        /// </summary>
        internal static string XmlComment(string text)
        {
            // Null becomes empty. XML comments may not contain "--" or end with "-". A single
            // Replace is not enough: "---" becomes "- --", which still holds "--", so the loop
            // runs again to give "- - -". A trailing "-" gets a space so the closing "-->" cannot
            // turn into "--->".
            var s = text ?? string.Empty;
            while (s.Contains("--")) s = s.Replace("--", "- -");
            return s.EndsWith("-") ? s + " " : s;
        }

        /// <summary>
        /// 安全写入配置文件，处理文件权限和隐藏属性
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <param name="content">文件内容</param>
        /// <param name="setHidden">是否设置为隐藏文件</param>
        /// <returns>是否写入成功</returns>
        private static bool SafeWriteConfigFile(string filePath, string content, bool setHidden = true)
        {
            // Every failure is caught, logged and turned into false, so callers only need to check
            // the return value.
            try
            {
                // 确保目录存在
                var directory = Path.GetDirectoryName(filePath);
                // GetDirectoryName gives the folder part of the path; creating it first lets
                // WriteAllText succeed on a first run when Config does not exist yet.
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // 如果文件已存在，先尝试移除只读和隐藏属性
                if (File.Exists(filePath))
                {
                    var attributes = File.GetAttributes(filePath);
                    // On Windows, overwriting an existing read-only or hidden file is refused.
                    // Both flags are cleared first. Setting Normal also drops any other attributes
                    // the file had.
                    if ((attributes & (FileAttributes.ReadOnly | FileAttributes.Hidden)) != 0)
                    {
                        // 移除只读和隐藏属性
                        File.SetAttributes(filePath, FileAttributes.Normal);
                    }
                }

                // 直接写入文件并指定UTF-8编码
                File.WriteAllText(filePath, content, Encoding.UTF8);

                // 如果需要设置为隐藏文件
                if (setHidden)
                {
                    try
                    {
                        // The hidden flag is added after writing, because a hidden file could not
                        // be overwritten. A failure here is swallowed, so the method still reports
                        // success.
                        File.SetAttributes(filePath, File.GetAttributes(filePath) | FileAttributes.Hidden);
                    }
                    catch
                    {
                        // 设置隐藏属性失败不影响文件写入
                        // 忽略隐藏属性设置异常
                    }
                }

                // Reached only after the content is written; the hidden flag may or may not have
                // been applied.
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                LoggerHelper.Log($"写入配置文件权限不足: {filePath}，请以管理员身份运行程序");
                return false;
            }
            catch (DirectoryNotFoundException)
            {
                LoggerHelper.Log($"配置文件目录路径不存在: {Path.GetDirectoryName(filePath)}");
                return false;
            }
            catch (IOException ioEx)
            {
                LoggerHelper.Log($"写入配置文件IO错误: {ioEx.Message}，可能文件被占用");
                return false;
            }
            catch (Exception ex)
            {
                LoggerHelper.Log($"写入配置文件失败: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// 获取本地配置文件完整路径，路径必须位于Config目录内
        /// </summary>
        private static string GetLocalConfigPath(string CpnID, string Port)
        {
            // BaseDirectory is the application's base folder. GetFullPath resolves any ".."
            // segments, so the check below compares real locations.
            var configFolder = Path.GetFullPath(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Config"));
            // CpnID and Port are put into the file name unchecked. For example, CpnID "a\..\..\b"
            // with Port "80" resolves to the base folder's "b_80.json", outside Config.
            var fullPath = Path.GetFullPath(Path.Combine(configFolder, $"ActCfg_{CpnID}_{Port}.json"));
            // The trailing separator makes a sibling folder such as "ConfigX" fail the prefix
            // test, since "Config\" is not a prefix of "ConfigX\...".
            var basePrefix = configFolder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // Case-insensitive, to match Windows path rules. A path that escapes Config yields
            // null, and callers must handle that.
            if (!fullPath.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return fullPath;
        }

        /// <summary>
        /// Refreshes the Redis entry for CpnID_Port from the remote API and sends this machine's
        /// MAC address. On any failure it logs and throws; no local fallback is used.
        /// </summary>
        public void CheckAct(string CpnID, string Port)
        {
            lock (_lock)
            {
                // Without this setting the method throws at once, and nothing in Redis changes.
                var upLogApis = ConfigurationManager.AppSettings.Get("EvroLinUpLogAddress");
                if (!string.IsNullOrEmpty(upLogApis))
                {
                    try
                    {
                        // localIp is fetched here but not used by the rest of this method.
                        var localIp = IPHelper.getIPAddr();

                        var apis = upLogApis.Split(',').ToList();
                        var main_ip = apis.FirstOrDefault();
                        // The first configured address is used only when DEBUG is exactly "true"
                        // (ordinal string compare). Any other value, including a missing setting,
                        // selects the fixed address.
                        if (ConfigurationManager.AppSettings.Get("DEBUG") == "true")
                        {//开发模式
                            main_ip = apis.FirstOrDefault();
                        }
                        else
                        {
                            main_ip = "http://machine-api.example/";
                        }

                        var post_d = new Dictionary<string, string>();
                        post_d.Add("Mac", GetSystemInfo.GetMacAddress());
                        post_d.Add("Port", Port);
                        post_d.Add("CpnID", CpnID);

                        // The form fields Mac, Port and CpnID are posted to ActVerification; the
                        // reply is an APITipResult envelope whose data holds the ActCfg JSON.
                        var res_main = JsonConvert.DeserializeObject<APITipResult>(HttpHelper.Post(main_ip + "xml/PayLog/ActVerification", post_d));
                        // Both Success and code 0 are required; either one failing is turned into
                        // an exception carrying the remote message.
                        if (!res_main.Success || res_main.code != 0)
                        {
                            throw new Exception("远程返回错误：" + res_main.Message);
                        }
                        else
                        {
                            var remoteCfg = JsonConvert.DeserializeObject<ActCfg>(res_main.data.ToString());
                            // An empty cpnActMchinRcd list counts as a wrong company or area code,
                            // so nothing is written to Redis.
                            if (remoteCfg == null || remoteCfg.cpnActMchinRcd.Count <= 0)
                            {
                                throw new Exception("未获取到相关配置,请检查企业代码或支付区域代码是否正确！");
                            }
                            else
                            {
                                // Each record's ActCfg field comes in as the value handed to
                                // AwsHelper.GetAWSContent and is replaced in place by the
                                // generated XML document. The serialized result therefore holds
                                // XML, not the original value.
                                remoteCfg.cpnActMchinRcd.ForEach(x =>
                                {
                                    StringBuilder sw = new StringBuilder();
                                    sw.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                                    sw.AppendLine("<configuration>");
                                    var actCfg = JsonConvert.DeserializeObject<List<PayconfigDTO>>(AwsHelper.GetAWSContent(x.ActCfg));
                                    actCfg.ToList().ForEach(a =>
                                    {
                                        // Example: an entry with Keyname "Rate", Keyval "a<b" and
                                        // Comment "x--y" writes "<!--x- -y-->" and then
                                        // "<Rate>a&lt;b</Rate>". Keyname is used as the element
                                        // name as it stands.
                                        sw.AppendLine($"<!--{XmlComment(a.Comment)}-->");
                                        sw.AppendLine($"<{a.Keyname}>{System.Security.SecurityElement.Escape(a.Keyval)}</{a.Keyname}>");
                                    });
                                    sw.AppendLine("</configuration>");
                                    x.ActCfg = sw.ToString();
                                });


                                // Channel rule records get the same XML conversion as the machine
                                // records above.
                                remoteCfg.actChannelCfgRul.ForEach(x =>
                                {
                                    StringBuilder sw = new StringBuilder();
                                    sw.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                                    sw.AppendLine("<configuration>");
                                    var actCfg = JsonConvert.DeserializeObject<List<PayconfigDTO>>(AwsHelper.GetAWSContent(x.ActCfg));
                                    actCfg.ToList().ForEach(a =>
                                    {
                                        sw.AppendLine($"<!--{XmlComment(a.Comment)}-->");
                                        sw.AppendLine($"<{a.Keyname}>{System.Security.SecurityElement.Escape(a.Keyval)}</{a.Keyname}>");
                                    });
                                    sw.AppendLine("</configuration>");
                                    x.ActCfg = sw.ToString();
                                });


                                // The whole ActCfg, with the XML already substituted, is
                                // serialized and DES-encrypted with the shared key, so readers of
                                // this Redis entry must decrypt with the same key.
                                var cpnJson = DESEncrypt.EncryptByDES(JsonConvert.SerializeObject(remoteCfg), Const.DESKEY);
                                CsRedisHelper redisHelper = new CsRedisHelper(13); // 获取账户配置 redis数据库

                                // The key is CpnID and Port joined by an underscore, e.g.
                                // "C01_8080". The StringSet call here passes null as its third
                                // argument.
                                redisHelper.StringSet(CpnID + "_" + Port, cpnJson, null);
                                LoggerHelper.Log($"账户配置更新成功");
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        LoggerHelper.Log($"账户配置获取失败:{ex.Message},MAC：{GetSystemInfo.GetMacAddress()}");
                        // Callers receive a plain Exception with only the message; the original
                        // exception type and stack trace are not carried along.
                        throw new Exception( ex.Message);
                    }
                }
                else
                {
                    // Thrown outside the try, so this case is not logged by the catch above.
                    throw new Exception("当前前置机未配置支付日志api,无法进行支付,请检查配置");
                }
            }

        }

        /// <summary>
        /// Same refresh as CheckAct but posts an empty Mac. It also mirrors the encrypted payload
        /// into a local file, and on failure reloads Redis from that file instead of throwing when
        /// it can.
        /// </summary>
        public void CheckActNotMac(string CpnID, string Port)
        {
            lock (_lock)
            {
                // Declared outside the try so the path is known even when the remote call fails;
                // the catch block recomputes its own path, though.
                string configFilePath = null;
                var upLogApis = ConfigurationManager.AppSettings.Get("EvroLinUpLogAddress");
                if (!string.IsNullOrEmpty(upLogApis))
                {
                    try
                    {
                        var apis = upLogApis.Split(',').ToList();
                        var main_ip = apis.FirstOrDefault();
                        if (ConfigurationManager.AppSettings.Get("DEBUG") == "true")
                        {//开发模式
                            main_ip = apis.FirstOrDefault();
                        }
                        else
                        {
                            main_ip = "http://pay-api.example/";
                        }

                        var post_d = new Dictionary<string, string>();
                        post_d.Add("Mac", "");
                        post_d.Add("Port", Port);
                        post_d.Add("CpnID", CpnID);

                        // The raw reply is kept so it can be placed in the error message below
                        // when the configuration is empty.
                        var data = HttpHelper.Post(main_ip + "xml/PayLog/ActVerification", post_d);
                        var res_main = JsonConvert.DeserializeObject<APITipResult>(data);
                        if (!res_main.Success || res_main.code != 0)
                        {
                            // These CustomExceptions are caught by this method's own catch, which
                            // then tries the local file fallback.
                            throw new PayModel.CommonPayModel.CustomException("远程返回错误：" + res_main.Message);
                        }
                        else
                        {
                            var remoteCfg = JsonConvert.DeserializeObject<ActCfg>(res_main.data.ToString());
                            if (remoteCfg == null || remoteCfg.cpnActMchinRcd.Count <= 0)
                            {
                                throw new PayModel.CommonPayModel.CustomException($"未获取到相关配置,请检查企业代码或支付区域代码是否正确{data}");
                            }
                            else
                            {
                                remoteCfg.cpnActMchinRcd.ForEach(x =>
                                {
                                    StringBuilder sw = new StringBuilder();
                                    sw.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                                    sw.AppendLine("<configuration>");
                                    var actCfg = JsonConvert.DeserializeObject<List<PayconfigDTO>>(AwsHelper.GetAWSContent(x.ActCfg));
                                    actCfg.ToList().ForEach(a =>
                                    {
                                        sw.AppendLine($"<!--{XmlComment(a.Comment)}-->");
                                        sw.AppendLine($"<{a.Keyname}>{System.Security.SecurityElement.Escape(a.Keyval)}</{a.Keyname}>");
                                    });
                                    sw.AppendLine("</configuration>");
                                    x.ActCfg = sw.ToString();
                                });


                                remoteCfg.actChannelCfgRul.ForEach(x =>
                                {
                                    StringBuilder sw = new StringBuilder();
                                    sw.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                                    sw.AppendLine("<configuration>");
                                    var actCfg = JsonConvert.DeserializeObject<List<PayconfigDTO>>(AwsHelper.GetAWSContent(x.ActCfg));
                                    actCfg.ToList().ForEach(a =>
                                    {
                                        sw.AppendLine($"<!--{XmlComment(a.Comment)}-->");
                                        sw.AppendLine($"<{a.Keyname}>{System.Security.SecurityElement.Escape(a.Keyval)}</{a.Keyname}>");
                                    });
                                    sw.AppendLine("</configuration>");
                                    x.ActCfg = sw.ToString();
                                });


                                  // The same encrypted string goes to Redis and to the file, so
                                  // the fallback below can copy the file back into Redis
                                  // unchanged.
                                  var cpnJson = DESEncrypt.EncryptByDES(JsonConvert.SerializeObject(remoteCfg), Const.DESKEY);
                                CsRedisHelper redisHelper = new CsRedisHelper(13); // 获取账户配置 redis数据库

                                redisHelper.StringSet(CpnID + "_" + Port, cpnJson, null);

                                // Redis is written before the file. If StringSet throws, the file
                                // is not refreshed, and the catch falls back to whatever earlier
                                // copy is on disk.
                                configFilePath = GetLocalConfigPath(CpnID, Port);

                                // 安全写入配置文件，处理权限和隐藏属性问题
                                var writeResult = configFilePath != null && SafeWriteConfigFile(configFilePath, cpnJson);
                                // A null path skips the write through the && short-circuit and is
                                // logged as a failure with an empty path; a file write failure
                                // does not stop the method from returning normally.
                                if (writeResult)
                                {
                                    LoggerHelper.Log($"本地配置文件写入成功: {configFilePath}");
                                }
                                else
                                {
                                    LoggerHelper.Log($"本地配置文件写入失败: {configFilePath}");
                                }
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // Any failure reaches here: HTTP, parsing, empty configuration, encryption
                        // or Redis.
                        LoggerHelper.Log($"账户配置获取失败:{ex.Message},MAC：{GetSystemInfo.GetMacAddress()}");

                        // Fallback: copy the last saved encrypted payload into Redis. Its own
                        // errors are only logged, and control then falls through to the alert and
                        // the throw.
                        try
                        {
                            var localConfigPath = GetLocalConfigPath(CpnID, Port);

                            if (localConfigPath != null && File.Exists(localConfigPath))
                            {
                                // 检查文件属性，记录日志但继续尝试读取
                                var attributes = File.GetAttributes(localConfigPath);
                                // A read-only flag is only logged; reading does not need write
                                // access.
                                if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                                {
                                    LoggerHelper.Log($"本地配置文件为只读文件，尝试读取: {localConfigPath}");
                                }

                                // 尝试读取本地配置文件（隐藏文件仍可读取）
                                var localConfigContent = File.ReadAllText(localConfigPath, System.Text.Encoding.UTF8);

                                // An empty file is treated as having no usable configuration and
                                // leads to the alert below.
                                if (!string.IsNullOrEmpty(localConfigContent))
                                {
                                    // 将本地配置写入Redis
                                    var redisHelper = new CsRedisHelper(13);
                                    // If Redis itself caused the original failure, this call may
                                    // throw again; that is caught below as a generic read failure.
                                    redisHelper.StringSet(CpnID + "_" + Port, localConfigContent, null);
                                    LoggerHelper.Log($"使用本地配置文件恢复账户配置: {localConfigPath}");
                                    // Returning here means the caller sees success even though the
                                    // remote refresh failed; the Redis value is the older local
                                    // copy.
                                    return; // 成功使用本地配置，直接返回
                                }
                                else
                                {
                                    LoggerHelper.Log($"本地配置文件为空: {localConfigPath}");
                                }
                            }
                            else
                            {
                                LoggerHelper.Log($"本地配置文件不存在: {localConfigPath}");
                            }
                        }
                        catch (UnauthorizedAccessException authEx)
                        {
                            LoggerHelper.Log($"读取本地配置文件权限不足: {authEx.Message}");
                        }
                        catch (FileNotFoundException fnfEx)
                        {
                            LoggerHelper.Log($"本地配置文件未找到: {fnfEx.Message}");
                        }
                        catch (IOException ioEx)
                        {
                            LoggerHelper.Log($"读取本地配置文件IO错误: {ioEx.Message}");
                        }
                        catch (Exception fileEx)
                        {
                            LoggerHelper.Log($"读取本地配置文件失败: {fileEx.Message}");
                        }

                        // Sent only when the local fallback did not succeed. The message includes
                        // the company, the port and this machine's IP address.
                        PayLogHelper.SendEmailERROR("【重大消息】紧急支付故障", $"{CpnID},{Port}当前企业前置机内部服务故障,故障信息:前支付异常,无法获取配置信息,请检查网络连接或联系技术支持,请立即处理，前置机ip:" + IPHelper.getIPAddr());
                        // Inner exception text is appended so the caller sees the root cause, e.g.
                        // the message of a wrapped network error.
                        throw new Exception($"当前支付异常,无法获取配置信息,{ex.Message}{ex.InnerException?.Message}");
                    }
                }
                else
                {
                    throw new Exception("当前前置机未配置支付日志api,无法进行支付,请检查配置");
                }
            }

        }

        /// <summary>
        /// Any exception from the lookup becomes null, so null covers both "not found or rejected"
        /// and "failed".
        /// </summary>
        public CpnHafYearOrder GetPayChannel(string cpnId, string area, string order_id)
        {
            try
            {
                return GetCpnHafYearOrderToEs(cpnId, area, order_id);
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Looks up one order through the GetCpnHafYearOrderToEs endpoint. A non-success reply
        /// returns null with no retry, while any exception triggers exactly one more identical
        /// request, so there are at most two posts.
        /// </summary>
        public CpnHafYearOrder GetCpnHafYearOrderToEs(string cpnId, string area, string order_id)
        {
            // The stopwatch is never restarted, so retry timings include the time spent on the
            // first attempt.
            var sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            try
            {
                var upLogApis = ConfigurationManager.AppSettings.Get("EvroLinUpLogAddress");
                // A missing EvroLinUpLogAddress setting makes Split throw a
                // NullReferenceException. That goes to the generic catch, whose retry fails the
                // same way, and the method logs it and returns null.
                var apis = upLogApis.Split(',').ToList();
                var main_ip = apis.FirstOrDefault();
                if (ConfigurationManager.AppSettings.Get("DEBUG") == "true")
                {//开发模式
                    main_ip = apis.FirstOrDefault();
                }
                else
                {
                    main_ip = "http://pay-api.example/";
                }

                var post_d = new Dictionary<string, string>();
                post_d.Add("cpnId", cpnId);
                post_d.Add("area", area);
                post_d.Add("order_id", order_id);

                var data = HttpHelper.Post(main_ip + "xml/PayLog/GetCpnHafYearOrderToEs", post_d);
                var res_main = JsonConvert.DeserializeObject<APITipResult>(data);
                // The raw response is logged for diagnosis, and null is returned at once without
                // retrying.
                if (!res_main.Success || res_main.code != 0)
                {
                    LoggerHelper.Log(order_id + "==ES云上订单返回," + data);
                    return null;
                }

                // Elapsed milliseconds are logged only on success.
                var model = JsonConvert.DeserializeObject<CpnHafYearOrder>(res_main.data.ToString());
                sw.Stop();
                LoggerHelper.Log($"{order_id}==ES云上订单返回时间,{sw.ElapsedMilliseconds}");
                return model;

            }
            catch (System.Net.WebException ex)
            {
                // Network-level failures (WebException) get one retry with the same request; log
                // lines mark it with "重试".
                try
                {
                    var upLogApis = ConfigurationManager.AppSettings.Get("EvroLinUpLogAddress");
                    var apis = upLogApis.Split(',').ToList();
                    var main_ip = apis.FirstOrDefault();
                    if (ConfigurationManager.AppSettings.Get("DEBUG") == "true")
                    {//开发模式
                        main_ip = apis.FirstOrDefault();
                    }
                    else
                    {
                        main_ip = "http://pay-api.example/";
                    }

                    var post_d = new Dictionary<string, string>();
                    post_d.Add("cpnId", cpnId);
                    post_d.Add("area", area);
                    post_d.Add("order_id", order_id);

                    var data = HttpHelper.Post(main_ip + "xml/PayLog/GetCpnHafYearOrderToEs", post_d);
                    var res_main = JsonConvert.DeserializeObject<APITipResult>(data);
                    if (!res_main.Success || res_main.code != 0)
                    {
                        LoggerHelper.Log(order_id + "==ES云上订单重试返回," + data);
                        return null;
                    }

                    var model = JsonConvert.DeserializeObject<CpnHafYearOrder>(res_main.data.ToString());
                    sw.Stop();
                    LoggerHelper.Log($"{order_id}==ES云上订单重试返回时间,{sw.ElapsedMilliseconds}");
                    return model;
                }
                catch (Exception wex)
                {
                    // Logs the first attempt's exception, not the retry's, together with the total
                    // elapsed time for both attempts.
                    LoggerHelper.Log($"{order_id}==ES云上订单重试异常,{ex.Message + ex.InnerException?.Message},{sw.ElapsedMilliseconds}");
                    return null;
                }
            }
            catch (Exception ex)
            {

                // Every other exception also gets one identical retry; its log lines are marked
                // "系统重试" so they can be told apart from the network retry.
                try
                {
                    var upLogApis = ConfigurationManager.AppSettings.Get("EvroLinUpLogAddress");
                    var apis = upLogApis.Split(',').ToList();
                    var main_ip = apis.FirstOrDefault();
                    if (ConfigurationManager.AppSettings.Get("DEBUG") == "true")
                    {//开发模式
                        main_ip = apis.FirstOrDefault();
                    }
                    else
                    {
                        main_ip = "http://pay-api.example/";
                    }

                    var post_d = new Dictionary<string, string>();
                    post_d.Add("cpnId", cpnId);
                    post_d.Add("area", area);
                    post_d.Add("order_id", order_id);

                    var data = HttpHelper.Post(main_ip + "xml/PayLog/GetCpnHafYearOrderToEs", post_d);
                    var res_main = JsonConvert.DeserializeObject<APITipResult>(data);
                    if (!res_main.Success || res_main.code != 0)
                    {
                        LoggerHelper.Log(order_id + "==ES云上订单系统重试返回," + data);
                        return null;
                    }

                    var model = JsonConvert.DeserializeObject<CpnHafYearOrder>(res_main.data.ToString());
                    sw.Stop();
                    LoggerHelper.Log($"{order_id}==ES云上订单系统重试返回时间,{sw.ElapsedMilliseconds}");
                    return model;
                }
                catch (Exception wex)
                {
                    // As in the network branch, the first exception's message and the combined
                    // elapsed time are logged, and null is returned.
                    LoggerHelper.Log($"{order_id}==ES云上订单系统重试异常,{ex.Message + ex.InnerException?.Message},{sw.ElapsedMilliseconds}");
                    return null;
                }

            }


        }
    }
}
