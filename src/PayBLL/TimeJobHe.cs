/*
 * Registers this running web instance with a central version controller. register takes the
 * controller address from local custom parameters, or from a config-center API when that is empty;
 * the API can also supply the company name. It then detects the local IP and the port of the
 * current HTTP request, and POSTs a VersionRegisterRequest as JSON. Each step that cannot get what
 * it needs logs and returns, and all exceptions are caught and logged, so callers never see a
 * failure.
 */
using Common;
using Newtonsoft.Json;
using PayModel;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.Configuration;
using System.Net;
using System.Reflection;
using System.Text;
using System.Web;

namespace PayBLL
{
    public static class TimeJobHe
    {
       /// <summary>
       /// erpcpid serves both as the lookup key for the config API and as the suffix of the
       /// registered name.
       /// </summary>
       public static void register(string erpcpid)
        {
            try
            {
                LoggerHelper.Log("register开始执行");

                // Set before any check, so the marker exists even when registration aborts later.
                DataCache.SetCache("register", "register");
                string cpnName = string.Empty;
                string versionServerUrl = string.Empty;

                // A failure reading local parameters leaves both values empty, which sends the
                // address lookup to the API.
                try
                {
                    versionServerUrl = (CustomParameterHelper.VersionServerUrl ?? "").Trim();
                    cpnName = (CustomParameterHelper.CpnName ?? "").Trim();
                }
                catch (Exception ex)
                {
                    LoggerHelper.Log("读取本地配置失败：" + ex.Message);
                }

                CpnSysConfigDto configFromApi = null;
                // The API is consulted only when the local address is missing. When a local
                // address is set, an empty local name stays empty.
                if (string.IsNullOrEmpty(versionServerUrl))
                {
                    LoggerHelper.Log("本地未配置中央控制器地址，改由后端接口获取");
                    configFromApi = GetCpnSysConfigFromApi(erpcpid);
                    versionServerUrl = configFromApi?.CtrlAddr;
                }

                LoggerHelper.Log("versionServerUrl:" + versionServerUrl);

                if (string.IsNullOrEmpty(versionServerUrl))
                {
                    return;
                }

                if (string.IsNullOrEmpty(cpnName) && configFromApi != null)
                {
                    cpnName = configFromApi.CpnName;
                }

                // 自动获取本地IP地址
                var localIp = IPHelper.getIPAddrAuto();
                if (string.IsNullOrEmpty(localIp))
                {
                    LoggerHelper.Log("版本注册过程中发生异常: 自动获取ip地址为空");
                    return;
                }
                // The port comes from the current request, so calling this outside a request
                // context yields 0 and stops registration here.
                var port = GetLocalPort();
                if (port <= 0)
                {
                    LoggerHelper.Log("版本注册过程中发生异常: 自动获取服务端口失败");
                    return;
                }

                var apiPath = "/api/v1/register";

                var url = versionServerUrl.TrimEnd('/') + "/" + apiPath.Trim('/');
                var body = BuildRegisterRequest(erpcpid, localIp, port, cpnName);

                LoggerHelper.Log($"准备向中央控制器注册，URL: {url}, IP: {localIp}, Port: {port}, CpnName: {body.CpnName}");

                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                    request.Method = "POST";

                    request.ContentType = "application/json; charset=utf-8";
                    // Caps both the connect and the stream read/write at five seconds each.
                    request.Timeout = 5000;
                    request.ReadWriteTimeout = 5000;
                    string data = JsonConvert.SerializeObject(body);
                    byte[] bytes = Encoding.UTF8.GetBytes(data);
                    // ContentLength must be set before GetRequestStream is called, and it is the
                    // UTF-8 byte count, not the character count.
                    request.ContentLength = bytes.Length;
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(bytes, 0, bytes.Length);
                    }
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    {
                        Stream responseStream = response.GetResponseStream();
                        StreamReader streamReader = new StreamReader(responseStream, Encoding.GetEncoding("utf-8"));
                        string content = streamReader.ReadToEnd();

                        LoggerHelper.Log("版本注册成功，响应内容：" + content);
                        streamReader.Close();
                        responseStream.Close();
                        GC.Collect();
                    }
                }
                catch (WebException ex)
                {
                    // A WebException carries a response when the controller answered with an error
                    // status, and that response is disposed here. Without a response, the failure
                    // happened at the connection or timeout level.
                    if (ex.Response != null)
                    {
                        using (HttpWebResponse response = (HttpWebResponse)ex.Response)
                        {
                            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                            {
                                string errorResponse = reader.ReadToEnd();
                                LoggerHelper.Log("版本注册失败，响应内容：" + JsonConvert.SerializeObject(ex));
                            }
                        }
                    }
                    else
                    {
                        LoggerHelper.Log("调用中央控制器失败：" + JsonConvert.SerializeObject(ex));
                    }
                }
                catch (Exception ex)
                {
                    LoggerHelper.Log("注册请求异常：" + JsonConvert.SerializeObject(ex));
                }
            }
            catch (Exception e)
            {
                LoggerHelper.Log("版本注册过程中发生异常: " + JsonConvert.SerializeObject(e));
            }
        }

        /// <summary>
        /// Returns the company config, or null on any failure; it never throws.
        /// </summary>
        private static CpnSysConfigDto GetCpnSysConfigFromApi(string erpcpid)
        {
            try
            {
                var apiBase = ConfigurationManager.AppSettings.Get("DEBUG") == "true"
                    ? (ConfigurationManager.AppSettings.Get("EvroLinUpLogAddress") ?? "")
                        .Split(',')
                        .FirstOrDefault()
                    : ConfigurationManager.AppSettings["ConfigCenterAddress"] ?? "http://config-center.example/";

                // Catches an empty DEBUG list or a blank configured address before a URL is built.
                if (string.IsNullOrWhiteSpace(apiBase))
                {
                    LoggerHelper.Log("获取企业系统参数失败：后端API地址未配置");
                    return null;
                }

                var url = apiBase.TrimEnd('/') + "/xml/CpnSysConfig/Get";
                var data = new Dictionary<string, object> { { "cpnId", erpcpid } };
                var response = HttpHelper.Post(url, data, Common.ContentType.Json, null, null, false, 20);
                var apiResult = JsonConvert.DeserializeObject<APITipResult>(response);
                // A null envelope, Success false or a missing data field all count as failure, and
                // the raw response is logged.
                if (apiResult == null || !apiResult.Success || apiResult.data == null)
                {
                    LoggerHelper.Log("获取企业系统参数失败：" + (apiResult?.Message ?? "") + "，响应：" + response);
                    return null;
                }

                // data may arrive as a JSON string or as an already-parsed object. The object is
                // serialized back to text so both forms go through the same deserialization.
                string dataJson = apiResult.data as string ?? JsonConvert.SerializeObject(apiResult.data);
                var config = JsonConvert.DeserializeObject<CpnSysConfigDto>(dataJson);

                if (config != null)
                {
                    // Trimmed so stray whitespace in stored values does not reach the URL join or
                    // the registered name.
                    config.CtrlAddr = config.CtrlAddr?.Trim();
                    config.CpnName = config.CpnName?.Trim();
                }

                LoggerHelper.Log("接口获取企业系统参数：CtrlAddr=" + config?.CtrlAddr + ", CpnName=" + config?.CpnName);
                return config;
            }
            catch (Exception ex)
            {
                LoggerHelper.Log("获取企业系统参数异常：" + ex.Message + ex.InnerException?.Message);
                return null;
            }
        }

        /// <summary>
        /// 0 means the port is unknown; the caller treats any value at or below 0 as failure.
        /// </summary>
        private static int GetLocalPort()
        {
            try
            {
                // HttpContext.Current is null on threads that serve no request, and that case
                // falls through to return 0.
                var context = HttpContext.Current;
                if (context?.Request?.Url != null && context.Request.Url.Port > 0)
                {
                    return context.Request.Url.Port;
                }
            }
            catch (Exception ex)
            {
                LoggerHelper.Log("自动获取服务端口异常：" + ex.Message);
            }
            return 0;
        }

        private static VersionRegisterRequest BuildRegisterRequest(string ErpCpnId, string localIp, int port, string cpnName)
        {
            var assemblyName = new AssemblyName(Assembly.GetExecutingAssembly().FullName);
            var version = assemblyName.Version;
            var healthCheckUrl = "/EvroLin.asmx/health";

            var logDirectories = new List<string> { "logs" };

            return new VersionRegisterRequest
            {
                CpnName = "[" + cpnName + "]-" + ErpCpnId,
                Ip = localIp,
                Port = port,
                Project = string.IsNullOrEmpty(CustomParameterHelper.Project) ? "PayMachine2.0" : CustomParameterHelper.Project,
                LogDirectoriesJson = logDirectories.ToArray(),
                Version = version.ToString(), // 使用自动获取的版本号
                ServiceNmae = "", // 设置为空，让中央控制器自动识别
                UpdateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), // 设置当前时间
                HealthCheckUrl = healthCheckUrl,
                ApplicationDirectory = AppDomain.CurrentDomain.BaseDirectory,
                SYSType = "IIS",
                Status = "running",
                ExcludeFiles = new string[] { "" },
                ConfigFiles = new List<ConfigFileInfo>()
            };
        }


    }
    /// <summary>
    /// Serialized by JsonConvert with default settings, so the property names, including
    /// ServiceNmae and LogDirectoriesJson, are the JSON field names the controller receives.
    /// Renaming a property changes the request format.
    /// </summary>
    public class VersionRegisterRequest
    {
        /// <summary>
        /// 项目名称（如：MyApp）
        /// </summary>
        public string CpnName { get; set; }
        /// <summary>
        /// IP地址
        /// </summary>
        public string Ip { get; set; }

        /// <summary>
        /// 部署端口
        /// </summary>
        public int Port { get; set; }
        public string Project { get; set; }

        /// <summary>
        /// 服务名（对应Windows服务名，仅IIS部署可为空）
        /// </summary>
        public string ServiceNmae { get; set; }

        /// <summary>
        /// 应用根目录（如：D:\WebApps\MyApp）
        /// </summary>
        public string ApplicationDirectory { get; set; }

        /// <summary>
        /// 日志目录列表（多个日志路径）
        /// </summary>
        public string[] LogDirectoriesJson { get; set; }

        /// <summary>
        /// 部署类型（IIS/Service）
        /// </summary>
        public string SYSType { get; set; }

        /// <summary>
        /// 需排除的文件列表（如：["appsettings.json", "*.log"]）
        /// </summary>
        public string[] ExcludeFiles { get; set; }

        /// <summary>
        /// 版本号（如：2025.05.28.001）
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// 注册时间
        /// </summary>
        public string UpdateTime { get; set; }
        /// <summary>
        /// 健康检查地址
        /// </summary>
        public string HealthCheckUrl { get; set; }

        /// <summary>
        /// 服务状态（running/stopped）
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// 配置文件详细信息（路径和内容）
        /// </summary>
        public List<ConfigFileInfo> ConfigFiles { get; set; } = new List<ConfigFileInfo>();
    }

    /// <summary>
    /// 配置文件信息（路径+内容）
    /// </summary>
    public class ConfigFileInfo
    {
        /// <summary>
        /// 绝对路径（必填，用于唯一标识文件）
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// 文件内容（必填，编码应与源文件一致）
        /// </summary>
        public string Content { get; set; }
    }

    /// <summary>
    /// Deserialized from the config API's data field; the code here reads only CtrlAddr and
    /// CpnName.
    /// </summary>
    public class CpnSysConfigDto
    {
        public string CpnID { get; set; }
        public string CpnName { get; set; }
        public string SignKey { get; set; }
        public string CtrlAddr { get; set; }
    }
}
