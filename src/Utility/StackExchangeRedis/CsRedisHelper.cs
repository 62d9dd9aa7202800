/*
 * Stores and reads Redis strings and lists through one process-wide connection that every instance
 * shares. Each instance only picks a database number. Plain strings go to Redis unchanged and
 * everything else goes as Json.NET text; the typed read methods reverse that.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Newtonsoft.Json;
using StackExchange.Redis;

namespace Utility.StackExchangeRedis
{
    /// <summary>
    /// Redis 帮助(StackExchange.Redis)。连接取 appSettings 的 RedisConnection，默认 127.0.0.1:6379；
    /// 字符串原样存取，其它对象以 JSON 存取
    /// </summary>
    public class CsRedisHelper
    {
        /// <summary>
        /// Lazy's default thread-safe mode runs this factory once, even when the first instances
        /// are created on several threads at the same time.
        /// </summary>
        private static readonly Lazy<ConnectionMultiplexer> _connection = new Lazy<ConnectionMultiplexer>(() =>
        {
            var conn = ConfigurationManager.AppSettings.Get("RedisConnection");
            var options = ConfigurationOptions.Parse(string.IsNullOrWhiteSpace(conn) ? "127.0.0.1:6379" : conn);
            // With this off, Connect returns even if the server is down and keeps reconnecting in
            // the background; commands fail until the server is reachable.
            options.AbortOnConnectFail = false;
            return ConnectionMultiplexer.Connect(options);
        });

        private readonly IDatabase _db;

        /// <summary>
        /// dbnum：Redis 库号
        /// </summary>
        public CsRedisHelper(int dbnum = 0)
        {
            _db = _connection.Value.GetDatabase(dbnum);
        }

        /// <summary>
        /// 取字符串，不存在为 null
        /// </summary>
        public string StringGet(string key)
        {
            return _db.StringGet(key);
        }

        /// <summary>
        /// 取对象(JSON)，不存在为默认值
        /// </summary>
        public T StringGet<T>(string key)
        {
            var value = _db.StringGet(key);
            // Covers both a missing key and an empty value; for example, StringGet<int> on a
            // missing key returns 0.
            if (value.IsNullOrEmpty)
            {
                return default(T);
            }
            if (typeof(T) == typeof(string))
            {
                // Strings are returned as stored, without JSON parsing, matching how StringSet<T>
                // writes them.
                return (T)(object)(string)value;
            }
            return JsonConvert.DeserializeObject<T>(value);
        }

        /// <summary>
        /// 存字符串，expiry 为空时不过期
        /// </summary>
        public bool StringSet(string key, string value, TimeSpan? expiry = null)
        {
            return _db.StringSet(key, value, expiry);
        }

        /// <summary>
        /// 存对象(JSON)，expiry 为空时不过期
        /// </summary>
        public bool StringSet<T>(string key, T value, TimeSpan? expiry = null)
        {
            // Sending strings to the plain overload keeps them unquoted: abc is stored as abc, not
            // as a JSON literal with quotes.
            if (value is string s)
            {
                return StringSet(key, s, expiry);
            }
            return _db.StringSet(key, JsonConvert.SerializeObject(value), expiry);
        }

        /// <summary>
        /// 原子地把数值加到键上(INCRBYFLOAT)，不存在按 0，返回加后的值
        /// </summary>
        public decimal StringIncrement(string key, decimal value)
        {
            // The amount travels as a double and the double reply is cast back to decimal; adding
            // 2.5 to a missing key stores and returns 2.5.
            return (decimal)_db.StringIncrement(key, (double)value);
        }

        /// <summary>
        /// 删除键
        /// </summary>
        public bool KeyDelete(string key)
        {
            return _db.KeyDelete(key);
        }

        /// <summary>
        /// 设置过期时间
        /// </summary>
        public bool KeyExpire(string key, TimeSpan? expiry)
        {
            // A null expiry removes any existing timeout. The result is false when the key does
            // not exist.
            return _db.KeyExpire(key, expiry);
        }

        /// <summary>
        /// 列表尾部加入对象(JSON)，返回列表长度
        /// </summary>
        public long ListRightPush<T>(string key, T value)
        {
            // Strings are pushed raw and other values as JSON, the same rule as StringSet<T>.
            return _db.ListRightPush(key, value is string s ? s : JsonConvert.SerializeObject(value));
        }

        /// <summary>
        /// 列表长度
        /// </summary>
        public long ListLength(string key)
        {
            return _db.ListLength(key);
        }

        /// <summary>
        /// 列表全部元素(JSON 转对象)
        /// </summary>
        public List<T> ListRange<T>(string key)
        {
            // A missing key yields an empty list. Empty entries are skipped and every other entry
            // is parsed as JSON.
            return _db.ListRange(key).Where(v => !v.IsNullOrEmpty).Select(v => JsonConvert.DeserializeObject<T>(v)).ToList();
        }

        /// <summary>
        /// 列表中第一个满足条件的元素，没有为默认值
        /// </summary>
        public T ListByOne<T>(string key, Func<T, bool> predicate)
        {
            // The whole list is loaded and filtered in memory; with no match the result is
            // default(T).
            return ListRange<T>(key).FirstOrDefault(predicate);
        }
    }
}
