/*
 * Finds an IPv4 address for the local machine or for the caller of the current web request.
 * getIPAddr takes the first non-loopback IPv4 address, either from active interfaces or from DNS
 * for a given host, and falls back to the loopback address when nothing matches or anything
 * throws. The other methods add request headers or the request port on top of it.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Web;

namespace Common
{
    /// <summary>
    /// IP 地址
    /// </summary>
    public static class IPHelper
    {
        /// <summary>
        /// 本机 IPv4 地址；hostName 为空时取本机
        /// </summary>
        public static string getIPAddr(string hostName = null)
        {
            try
            {
                // A given host name is resolved through DNS; with none, the interface addresses
                // are listed instead, so the local result does not depend on a DNS entry.
                var addrs = string.IsNullOrEmpty(hostName) ? LocalAddresses() : Dns.GetHostAddresses(hostName);
                // Only IPv4 addresses count, and with several adapters the first one in
                // enumeration order wins.
                var ip = addrs.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a));
                return (ip ?? IPAddress.Loopback).ToString();
            }
            catch
            {
                return IPAddress.Loopback.ToString();
            }
        }

        /// <summary>
        /// 对外的 IP：有请求时取请求方(代理头优先)，否则取本机
        /// </summary>
        public static string getIPAddrPubic()
        {
            try
            {
                // Outside a web request HttpContext.Current is null, and the method falls through
                // to the local address.
                var request = HttpContext.Current?.Request;
                if (request != null)
                {
                    var forwarded = request.Headers["X-Forwarded-For"];
                    if (!string.IsNullOrEmpty(forwarded))
                    {
                        // The first entry of a proxy chain such as "client, proxy1, proxy2" is
                        // returned, trimmed.
                        return forwarded.Split(',')[0].Trim();
                    }
                    if (!string.IsNullOrEmpty(request.UserHostAddress))
                    {
                        return request.UserHostAddress;
                    }
                }
            }
            catch
            {
            }
            return getIPAddr();
        }

        /// <summary>
        /// 自动取 IP：有请求时为请求方 IP，否则为本机 IP
        /// </summary>
        public static string getIPAddrAuto()
        {
            return getIPAddrPubic();
        }

        /// <summary>
        /// 本机 IP
        /// </summary>
        public static string GetPid()
        {
            return getIPAddr();
        }

        /// <summary>
        /// 本机 IP 与端口(IP:端口)
        /// </summary>
        public static string GetPidAddr()
        {
            var port = "";
            try
            {
                // The port comes from the request URL. With no request the null-conditional chain
                // yields null, and only the bare IP is returned instead of ip:port.
                port = HttpContext.Current?.Request?.Url?.Port.ToString();
            }
            catch
            {
            }
            return string.IsNullOrEmpty(port) ? getIPAddr() : getIPAddr() + ":" + port;
        }

        private static IPAddress[] LocalAddresses()
        {
            // Interfaces that are down or loopback are skipped. Every unicast address, IPv4 and
            // IPv6 alike, is returned, and getIPAddr then keeps only IPv4.
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses.Select(u => u.Address))
                .ToArray();
        }
    }
}
