/*
 * Looks up this machine's MAC address once and keeps it in a static field, so later calls,
 * including those through GetMac, return the stored text without querying the adapters again.
 */
using System.Linq;
using System.Net.NetworkInformation;

namespace Common
{
    /// <summary>
    /// 本机信息
    /// </summary>
    public static class GetSystemInfo
    {
        /// <summary>
        /// Null until the first lookup; when no adapter qualifies, an empty string is stored, so
        /// the search is not repeated.
        /// </summary>
        private static string _mac;

        /// <summary>
        /// 本机 MAC 地址(第一个在用的非回环网卡，形如 00-15-5D-01-02-03)
        /// </summary>
        public static string GetMacAddress()
        {
            if (_mac != null)
            {
                return _mac;
            }
            // Adapters that are Up sort first, and the stable sort keeps system order within each
            // group, so a down adapter is used only when none is Up.
            var nics = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback
                    && n.GetPhysicalAddress() != null
                    && n.GetPhysicalAddress().GetAddressBytes().Length == 6)
                .OrderByDescending(n => n.OperationalStatus == OperationalStatus.Up)
                .ToList();
            var nic = nics.FirstOrDefault();
            _mac = nic == null ? "" : string.Join("-", nic.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")));
            return _mac;
        }

        /// <summary>
        /// 本机 MAC 地址
        /// </summary>
        public static string GetMac()
        {
            return GetMacAddress();
        }
    }
}
