/*
 * Thin wrappers over Json.NET's JsonConvert, using default settings, for turning objects into JSON
 * strings and back.
 */
using Newtonsoft.Json;

namespace ZalsaRio.common.util
{
    public static class JsonUtil
    {
        public static string ToJson(object o) => JsonConvert.SerializeObject(o);

        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json);
    }
}
