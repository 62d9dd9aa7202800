/*
 * Wraps one string that serializes to JSON as "bizContent" and converts to a one-entry dictionary
 * under that same key.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ZalsaRio.common
{
    public class BizContent
    {
        [JsonProperty(PropertyName = "bizContent")]
        public string bizContent { get; set; }

        public IDictionary<string, string> ToDictionary()
            => new Dictionary<string, string> { { "bizContent", bizContent } };
    }
}
