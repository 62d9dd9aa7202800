/*
 * Flattens an object into a string-keyed dictionary and rewrites JSON in compact form. The
 * non-generic GetDictionary forwards to GetDictionary<T>. GetDictionary<T> returns an empty
 * dictionary for null and copies entries from any IDictionary as they stand. For other objects it
 * reads readable, non-indexed public instance properties, skipping JsonIgnore and naming keys by
 * JsonProperty. Both paths call IsSimple when includeComplexTypes is false. JSONTrim serializes
 * with null members dropped and no indentation, parsing string input first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace Common
{
    /// <summary>
    /// 对象转字典
    /// </summary>
    public static class DictionaryHelper
    {
        /// <summary>
        /// 对象的公共属性转为字典(名称取 JsonProperty，忽略 JsonIgnore)；includeNull 为假时跳过 null；includeComplexTypes 为假时跳过非简单类型
        /// </summary>
        public static Dictionary<string, object> GetDictionary(object obj, bool includeNull = false, bool includeComplexTypes = true)
        {
            // T is object here, so the casts inside the generic method cannot fail and each value
            // is stored as found.
            return GetDictionary<object>(obj, includeNull, includeComplexTypes);
        }

        /// <summary>
        /// 同上，值转为 T
        /// </summary>
        public static Dictionary<string, T> GetDictionary<T>(object obj, bool includeNull = false, bool includeComplexTypes = true)
        {
            var dict = new Dictionary<string, T>();
            if (obj == null)
            {
                return dict;
            }
            if (obj is IDictionary source)
            {
                foreach (DictionaryEntry e in source)
                {
                    if (e.Value == null && !includeNull) continue;
                    if (e.Value != null && !includeComplexTypes && !IsSimple(e.Value.GetType())) continue;
                    // Keys become their Convert.ToString text, so the keys 1 and "1" collide and
                    // the later entry wins. The cast to T must match the boxed value exactly: with
                    // T as long, a boxed int throws InvalidCastException. An included null throws
                    // when T is a non-nullable value type.
                    dict[Convert.ToString(e.Key)] = (T)e.Value;
                }
                return dict;
            }
            foreach (var prop in obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
            {
                if (prop.GetCustomAttribute<JsonIgnoreAttribute>() != null)
                {
                    continue;
                }
                var value = prop.GetValue(obj);
                if (value == null && !includeNull)
                {
                    continue;
                }
                // Unlike the dictionary branch, this tests the declared property type, not the
                // value's runtime type. An object-typed property holding 5 is therefore dropped
                // when complex types are excluded.
                if (!includeComplexTypes && !IsSimple(prop.PropertyType))
                {
                    continue;
                }
                // A JsonProperty without a PropertyName falls back to the property's own name. If
                // two properties end up with the same key, the one read later overwrites the
                // earlier.
                var name = prop.GetCustomAttribute<JsonPropertyAttribute>()?.PropertyName ?? prop.Name;
                dict[name] = (T)value;
            }
            return dict;
        }

        /// <summary>
        /// 简单类型：基元、枚举、字符串、decimal、日期
        /// </summary>
        public static bool IsSimple(Type type)
        {
            // Unwrapping Nullable makes int? count as simple, just like int. Guid also counts,
            // while DateTimeOffset, TimeSpan and every class other than string do not.
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(Guid);
        }
    }

    /// <summary>
    /// JSON 帮助
    /// </summary>
    public static class Jsonhelper
    {
        /// <summary>
        /// 紧凑 JSON(去空白、去 null 字段)；字符串按 JSON 解析后再压缩
        /// </summary>
        public static string JSONTrim(object obj)
        {
            if (obj == null)
            {
                return "";
            }
            var settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, Formatting = Formatting.None };
            if (obj is string s)
            {
                try
                {
                    // A string is parsed and written back, so `{ "a" : 1 }` comes out as
                    // `{"a":1}`.
                    return JsonConvert.SerializeObject(JsonConvert.DeserializeObject(s), settings);
                }
                catch (JsonException)
                {
                    // Text that does not parse as JSON is returned with only its surrounding
                    // whitespace removed.
                    return s.Trim();
                }
            }
            // For other objects, null-valued members are left out: an object with A = 1 and B =
            // null serializes to {"A":1}.
            return JsonConvert.SerializeObject(obj, settings);
        }
    }
}
