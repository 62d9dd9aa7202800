/*
 * Wraps Json.NET with shared settings: property names are camel-cased and members whose value is
 * null are left out. The settings object is created lazily by whichever method first finds it
 * null. Parsing failures return null instead of throwing. toJsonString can produce key-sorted
 * output by passing the serialized JSON through a SortedDictionary.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace solreBex.utils
{
    public class JsonUtils
    {

        /// <summary>
        /// Shared by parseObject and toJsonString, each of which creates identical settings when it
        /// finds this null.
        /// </summary>
        private static JsonSerializerSettings settings;

        /// <summary>
        /// 转换成对象并过滤掉null
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="json"></param>
        /// <returns></returns>
        public static T parseObject<T>(string json) where T : class//指定T类型必须是一个类
        {
            if (settings == null)
            {
                settings = new JsonSerializerSettings();
                settings.ContractResolver = new CamelCasePropertyNamesContractResolver();
                settings.NullValueHandling = NullValueHandling.Ignore;
            }
            try
            {
                // Malformed JSON or a type mismatch is caught and turned into null.
                return JsonConvert.DeserializeObject<T>(json, settings);
            }
            catch
            {
                return null;
            }

        }
        /// <summary>
        /// 转换成JSON字符串并过滤掉null
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static string toJsonString(object o, bool isSort = false)
        {
            if (isSort)
            {
                // Only top-level keys are sorted; nested objects keep their own key order. For
                // example, {"b":1,"a":{"d":2,"c":3}} becomes {"a":{"d":2,"c":3},"b":1}. The object
                // must serialize to a JSON object, because an array or a primitive cannot
                // deserialize into the dictionary.
                var sortedDictionary = new SortedDictionary<string, object>(
                    JsonConvert.DeserializeObject<SortedDictionary<string, object>>(toJsonString(o)));
                sortedDictionary.OrderBy(m => m.Key);
                return toJsonString(sortedDictionary);
            }
            else
            {
                if (settings == null)
                {
                    settings = new JsonSerializerSettings();
                    settings.ContractResolver = new CamelCasePropertyNamesContractResolver();
                    settings.NullValueHandling = NullValueHandling.Ignore;
                }

                // Null-valued members are omitted and names are camel-cased, so a property OrderId
                // holding null does not appear at all.
                return JsonConvert.SerializeObject(o, settings);
            }
        }
        /// <summary>
        /// 转换成对象集并过滤掉null
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="json"></param>
        /// <returns></returns>
        public static List<T> parseArray<T>(string json) where T : class
        {
            // Null or empty input returns null without parsing.
            if (string.IsNullOrEmpty(json))
                return null;
            if (settings == null)
            {
                settings = new JsonSerializerSettings();
                settings.ContractResolver = new CamelCasePropertyNamesContractResolver();
                settings.NullValueHandling = NullValueHandling.Ignore;
            }
            try
            {
                // Uses Json.NET's default serializer rather than the shared settings. JSON that is
                // not an array throws in JArray.Parse and returns null.
                return JArray.Parse(json).ToObject<List<T>>();
            }
            catch
            {
                return null;
            }

        }
    }
}
