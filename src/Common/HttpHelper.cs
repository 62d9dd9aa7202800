/*
 * Sends HTTP requests through HttpWebRequest and returns the response body as text. Every public
 * entry point except PostText ends in Send. Send picks the timeout (explicit seconds, else the
 * TimeOut app setting, else 20), adds an Authorization header and caller headers, writes a UTF-8
 * body for non-GET calls, and reads the response even for non-2xx statuses. The callers shape the
 * body: BuildQuery URL-encodes key/value pairs, ToDictionary flattens objects into such pairs, and
 * SniffType guesses the content type from the first non-blank character. PostText keeps the
 * caller's content type and encoding and lets error statuses throw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Common
{
    /// <summary>
    /// 提交内容类型
    /// </summary>
    public enum ContentType
    {
        /// <summary>
        /// application/json
        /// </summary>
        Json = 0,
        /// <summary>
        /// These aliases share the value 0, so JSON, application_json and Json compare equal and
        /// any check against Json matches all three.
        /// </summary>
        JSON = Json,
        application_json = Json,
        /// <summary>
        /// application/x-www-form-urlencoded
        /// </summary>
        Form_URLENCODED = 1,
        /// <summary>
        /// text/xml
        /// </summary>
        Xml = 2
    }

    /// <summary>
    /// HTTP 请求(超时取 TimeOut 设置，单位秒，默认 20)
    /// </summary>
    public static class HttpHelper
    {
        /// <summary>
        /// 表单提交
        /// </summary>
        public static string HttpPost(string url, Dictionary<string, string> parameters)
        {
            // There is no token, and timeout 0 makes Send use TimeOutSeconds; a null dictionary
            // gives an empty string, which is still written as a zero-length body.
            return Send("POST", url, BuildQuery(parameters), "application/x-www-form-urlencoded", null, null, 0);
        }

        /// <summary>
        /// 提交报文，内容类型按报文判断(XML/JSON/表单)
        /// </summary>
        public static string HttpPost(string url, string body)
        {
            return HttpPost(url, body, (Dictionary<string, string>)null);
        }

        /// <summary>
        /// 提交报文并带上请求头
        /// </summary>
        public static string HttpPost(string url, string body, Dictionary<string, string> headers)
        {
            // The content type is guessed from the body text, but a Content-Type entry in headers
            // overrides it inside Send.
            return Send("POST", url, body, SniffType(body), null, headers, 0);
        }

        /// <summary>
        /// 提交报文，签名放在 sign 请求头
        /// </summary>
        public static string HttpPost(string url, string body, Dictionary<string, string> parameters, string sign)
        {
            var headers = new Dictionary<string, string>();
            // A null or empty sign adds no header, so the request goes out with only the sniffed
            // content type.
            if (!string.IsNullOrEmpty(sign))
            {
                headers["sign"] = sign;
            }
            return Send("POST", url, body, SniffType(body), null, headers, 0);
        }

        /// <summary>
        /// 表单提交
        /// </summary>
        public static string Post(string url, Dictionary<string, string> parameters)
        {
            return HttpPost(url, parameters);
        }

        /// <summary>
        /// 提交对象：Json 时为 JSON 报文，表单时为对象字段；isThrow 为假时出错返回空串；timeout 秒(0 取 TimeOut 设置)
        /// </summary>
        public static string Post<T>(string url, T data, ContentType contentType = ContentType.Json, string token = null, Dictionary<string, string> headers = null, bool isThrow = true, int timeout = 0)
        {
            try
            {
                string body;
                string type;
                // The form branch flattens data through ToDictionary and BuildQuery, e.g. new { a
                // = 1, b = "x y" } becomes a=1&b=x+y.
                if (contentType == ContentType.Form_URLENCODED)
                {
                    body = BuildQuery(ToDictionary(data));
                    type = "application/x-www-form-urlencoded";
                }
                else if (contentType == ContentType.Xml)
                {
                    // An XML body is the string itself, or Convert.ToString of any other value.
                    body = data as string ?? Convert.ToString(data);
                    type = "text/xml";
                }
                else
                {
                    // A string is taken as ready-made JSON and is not quoted again; anything else
                    // goes through Json.NET, so null data is sent as the text null.
                    body = data is string ? (string)(object)data : JsonConvert.SerializeObject(data);
                    type = "application/json";
                }
                return Send("POST", url, body, type, token, headers, timeout);
            }
            catch (Exception)
            {
                // With isThrow false, every failure (serialisation, timeout, connection) yields an
                // empty string; HTTP error statuses never reach here because Send returns their
                // body.
                if (isThrow)
                {
                    throw;
                }
                return "";
            }
        }

        /// <summary>
        /// GET 请求，对象字段拼在地址后
        /// </summary>
        public static string Get<T>(string url, T data, string token = null, Dictionary<string, string> headers = null)
        {
            // Object fields become query pairs appended with ? or &, e.g. /api?x=1 with data { y =
            // 2 } becomes /api?x=1&y=2; no data leaves the url unchanged.
            var query = BuildQuery(ToDictionary(data));
            if (!string.IsNullOrEmpty(query))
            {
                url += (url.Contains("?") ? "&" : "?") + query;
            }
            return Send("GET", url, null, null, token, headers, 0);
        }

        /// <summary>
        /// 商品校验提交(短超时，失败由调用方降级)
        /// </summary>
        public static string CheckPost(string url, Dictionary<string, string> parameters)
        {
            // A fixed 5-second timeout overrides the TimeOut setting; errors still throw, so
            // callers must catch them to fall back.
            return Send("POST", url, BuildQuery(parameters), "application/x-www-form-urlencoded", null, null, 5);
        }

        /// <summary>
        /// 超时秒数：TimeOut 设置，默认 20
        /// </summary>
        public static int TimeOutSeconds
        {
            get
            {
                int time;
                // A missing, non-numeric, zero or negative setting all give the default 20.
                return int.TryParse(ConfigurationManager.AppSettings.Get("TimeOut"), out time) && time > 0 ? time : 20;
            }
        }

        /// <summary>
        /// 发送请求并读取应答文本
        /// </summary>
        public static string Send(string method, string url, string body, string contentType, string token, Dictionary<string, string> headers, int timeoutSeconds)
        {
            // This sets the process-wide protocol list on every call, so it also applies to every
            // other ServicePointManager-based request in the process.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            // Timeout is in milliseconds: timeoutSeconds 5 gives 5000, and 0 or less uses
            // TimeOutSeconds, e.g. 20000. ReadWriteTimeout gets the same value, so a stalled body
            // read is bounded too.
            request.Timeout = (timeoutSeconds > 0 ? timeoutSeconds : TimeOutSeconds) * 1000;
            request.ReadWriteTimeout = request.Timeout;
            if (!string.IsNullOrEmpty(token))
            {
                // A token containing a space is taken as a full value with its scheme (e.g. Basic
                // abc) and sent unchanged; a bare token gets the Bearer prefix.
                request.Headers["Authorization"] = token.Contains(" ") ? token : "Bearer " + token;
            }
            if (headers != null)
            {
                foreach (var h in headers)
                {
                    // Entries with an empty key or a null value are ignored.
                    if (string.IsNullOrEmpty(h.Key) || h.Value == null)
                    {
                        continue;
                    }
                    // Content-Type is not placed in Headers; it replaces the contentType argument
                    // and is applied by the body block below, so it has no effect on GET.
                    if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                    {
                        contentType = h.Value;
                        continue;
                    }
                    // Restricted headers such as Host or Content-Length throw ArgumentException on
                    // this collection and are skipped without notice.
                    try { request.Headers[h.Key] = h.Value; } catch (ArgumentException) { }
                }
            }
            // A null body skips this block, so no Content-Type or length is sent; an empty string
            // still writes a zero-length body.
            if (method != "GET" && body != null)
            {
                // ;charset=UTF-8 is appended unless the type already contains the lowercase text
                // charset, to match the UTF-8 bytes below; a null type falls back to form
                // encoding.
                request.ContentType = (contentType ?? "application/x-www-form-urlencoded") + (contentType != null && contentType.Contains("charset") ? "" : ";charset=UTF-8");
                var bytes = Encoding.UTF8.GetBytes(body);
                request.ContentLength = bytes.Length;
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
            // Only a WebException that carries a response is caught; timeouts, DNS errors and
            // refused connections have none and reach the caller.
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                // 非 2xx 也读出应答内容交给调用方解析
                response = (HttpWebResponse)ex.Response;
            }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                // The response is always decoded as UTF-8, whatever charset the server declares.
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// 通道报文提交：内容类型原样上送，请求与应答按 encoding(默认 UTF-8)编解码；非 2xx 照常抛出 WebException
        /// </summary>
        public static string PostText(string url, string body, string contentType, Dictionary<string, string> headers = null, Encoding encoding = null)
        {
            // The same encoding turns the body into bytes and decodes the response; the content
            // type is sent exactly as given, without a charset suffix.
            encoding = encoding ?? Encoding.UTF8;
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            // Only Timeout is set here; ReadWriteTimeout keeps the framework default, and the TLS
            // protocol list is whatever the process last set.
            request.Timeout = TimeOutSeconds * 1000;
            request.ContentType = contentType;
            if (headers != null)
            {
                foreach (var h in headers)
                {
                    // Headers are assigned directly, so a restricted header name throws here
                    // instead of being skipped as in Send.
                    request.Headers[h.Key] = h.Value;
                }
            }
            // A null body posts zero bytes.
            var bytes = encoding.GetBytes(body ?? "");
            request.ContentLength = bytes.Length;
            using (var stream = request.GetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
            }
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), encoding))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// 拼接 key=value&amp;...(值做 URL 编码)
        /// </summary>
        public static string BuildQuery(IEnumerable<KeyValuePair<string, string>> parameters)
        {
            if (parameters == null)
            {
                return "";
            }
            // Pairs with a null key are dropped and null values become empty. Only values are
            // encoded, not keys, e.g. {a:"1&2", b:null} gives a=1%262&b=.
            return string.Join("&", parameters.Where(p => p.Key != null).Select(p => p.Key + "=" + HttpUtility.UrlEncode(p.Value ?? "", Encoding.UTF8)));
        }

        /// <summary>
        /// Checks string-pair sequences first, then non-generic dictionaries, then any other object
        /// through Json.NET; null gives no pairs.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, string>> ToDictionary(object data)
        {
            if (data == null)
            {
                return Enumerable.Empty<KeyValuePair<string, string>>();
            }
            if (data is IEnumerable<KeyValuePair<string, string>> strs)
            {
                // A Dictionary<string,string> or a list of pairs is returned as is, keeping its
                // order and any duplicate keys.
                return strs;
            }
            if (data is IDictionary dict)
            {
                // Any other IDictionary, e.g. Dictionary<string,int> or Hashtable, gets its keys
                // stringified and its values formatted by ValueText.
                var list = new List<KeyValuePair<string, string>>();
                foreach (DictionaryEntry e in dict)
                {
                    list.Add(new KeyValuePair<string, string>(Convert.ToString(e.Key), ValueText(e.Value)));
                }
                return list;
            }
            // Other objects go through JObject, so Json.NET property names and converters apply.
            // Strings stay raw, nulls become empty, and numbers, booleans, arrays or nested
            // objects become compact JSON text, e.g. true, 12.5 or {"x":1}.
            var obj = JObject.FromObject(data);
            return obj.Properties().Select(p => new KeyValuePair<string, string>(p.Name, p.Value.Type == JTokenType.String ? (string)p.Value : (p.Value.Type == JTokenType.Null ? "" : p.Value.ToString(Formatting.None)))).ToList();
        }

        private static string ValueText(object value)
        {
            if (value == null)
            {
                return "";
            }
            // Strings, primitives and decimals use invariant culture, so 1.5m gives 1.5 and never
            // a comma form; a bool gives True, not true as on the JObject path. Any other value is
            // serialised to JSON.
            if (value is string || value.GetType().IsPrimitive || value is decimal)
            {
                return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            }
            return JsonConvert.SerializeObject(value);
        }

        private static string SniffType(string body)
        {
            // Leading whitespace is ignored: "  <xml>" gives text/xml, "[1]" gives JSON, and a=1
            // or an empty or null body gives form encoding.
            var t = (body ?? "").TrimStart();
            if (t.StartsWith("<"))
            {
                return "text/xml";
            }
            if (t.StartsWith("{") || t.StartsWith("["))
            {
                return "application/json";
            }
            return "application/x-www-form-urlencoded";
        }
    }
}
