/*
 * Stores objects in a process-wide cache keyed by string, with an optional absolute expiry, plus a
 * separate store of loaded X.509 certificates. Expired entries are removed only when GetCache
 * finds them, so a key that is never read again keeps its entry.
 */
using System;
using System.Collections.Concurrent;
using System.Security.Cryptography.X509Certificates;

namespace Common
{
    /// <summary>
    /// 进程内缓存，可设置过期时间
    /// </summary>
    public static class DataCache
    {
        private class CacheItem
        {
            public object Value;
            /// <summary>
            /// Absolute local time. Null means the entry never expires.
            /// </summary>
            public DateTime? Expire;
        }

        private static readonly ConcurrentDictionary<string, CacheItem> _cache = new ConcurrentDictionary<string, CacheItem>();

        /// <summary>
        /// 取缓存；不存在或已过期返回 null
        /// </summary>
        public static object GetCache(string key)
        {
            if (key == null)
            {
                return null;
            }
            CacheItem item;
            if (!_cache.TryGetValue(key, out item))
            {
                return null;
            }
            // An entry whose expiry equals the current time already counts as expired and is
            // removed here.
            if (item.Expire.HasValue && item.Expire.Value <= DateTime.Now)
            {
                _cache.TryRemove(key, out item);
                return null;
            }
            return item.Value;
        }

        /// <summary>
        /// 设置缓存(不过期)
        /// </summary>
        public static void SetCache(string key, object value)
        {
            Set(key, value, null);
        }

        /// <summary>
        /// 设置缓存，timeout 后过期
        /// </summary>
        public static void SetCache(string key, object value, TimeSpan timeout)
        {
            Set(key, value, DateTime.Now.Add(timeout));
        }

        /// <summary>
        /// 设置缓存，minutes 分钟后过期
        /// </summary>
        public static void SetCache(string key, object value, int minutes)
        {
            // Zero or negative minutes give an entry that is expired on the next read.
            Set(key, value, DateTime.Now.AddMinutes(minutes));
        }

        /// <summary>
        /// 移除缓存
        /// </summary>
        public static void RemoveCache(string key)
        {
            CacheItem item;
            if (key != null)
            {
                _cache.TryRemove(key, out item);
            }
        }

        private static readonly ConcurrentDictionary<string, X509Certificate2> _certs = new ConcurrentDictionary<string, X509Certificate2>();

        /// <summary>
        /// 取证书：按文件、密码、标志和文件修改时间只加载一次（MachineKeySet|PersistKeySet 每加载一次就在机器密钥库留下一个私钥文件）
        /// </summary>
        public static X509Certificate2 GetCertificate(string path, string password, X509KeyStorageFlags flags)
        {
            // The key includes the file's last write time, so a replaced file loads a new
            // certificate on the next call while the old one stays cached. If the constructor
            // throws, nothing is stored.
            return _certs.GetOrAdd(path + "|" + password + "|" + flags + "|" + System.IO.File.GetLastWriteTimeUtc(path).Ticks, k => new X509Certificate2(path, password, flags));
        }

        private static void Set(string key, object value, DateTime? expire)
        {
            if (key == null)
            {
                return;
            }
            if (value == null)
            {
                // Storing null removes the key, so no stored value is ever null and a null from
                // GetCache means absent or expired.
                RemoveCache(key);
                return;
            }
            // The indexer replaces any existing entry together with its expiry.
            _cache[key] = new CacheItem { Value = value, Expire = expire };
        }
    }
}
