using System.Configuration;

namespace Common
{
    /// <summary>
    /// 自定义参数(读取 appSettings)
    /// </summary>
    public static class CustomParameterHelper
    {
        /// <summary>
        /// 云端支付地址
        /// </summary>
        public static string PayUrl => ConfigurationManager.AppSettings.Get("PayUrl");
        /// <summary>
        /// 默认支付代码
        /// </summary>
        public static string DefaultPayCode => ConfigurationManager.AppSettings.Get("DefaultPayCode");
        /// <summary>
        /// ERP 企业编号
        /// </summary>
        public static string ErpCpnId => ConfigurationManager.AppSettings.Get("ErpCpnId");
        /// <summary>
        /// 区域代码
        /// </summary>
        public static string Area => ConfigurationManager.AppSettings.Get("Area");
        /// <summary>
        /// 权重池大小(默认 100)
        /// </summary>
        public static int ActPool
        {
            get
            {
                int pool;
                return int.TryParse(ConfigurationManager.AppSettings.Get("ActPool"), out pool) && pool > 0 ? pool : 100;
            }
        }
        /// <summary>
        /// 版本服务地址
        /// </summary>
        public static string VersionServerUrl => ConfigurationManager.AppSettings.Get("VersionServerUrl");
        /// <summary>
        /// 企业名称
        /// </summary>
        public static string CpnName => ConfigurationManager.AppSettings.Get("CpnName");
        /// <summary>
        /// 项目名称
        /// </summary>
        public static string Project => ConfigurationManager.AppSettings.Get("Project");
    }
}
