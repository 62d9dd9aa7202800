using System.Collections.Generic;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Web;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
[assembly: PayWeb.Tests.KeepAppConfig]

namespace PayWeb.Tests
{
    /// <summary>
    /// Mono 的 HttpRuntime 初始化时（JavaScriptSerializer、StackExchange.Redis 等首次用到 System.Web）把 ConfigurationManager 换成 Web
    /// 配置系统，测试进程里之后就读不到 App.config：第一个测试之前先让它初始化，再换回测试进程自己的配置系统。
    /// </summary>
    sealed class KeepAppConfigAttribute : Xunit.Sdk.BeforeAfterTestAttribute
    {
        /// <summary>
        /// Private static field of ConfigurationManager, found by reflection; where it doesn't
        /// exist this is null, and the ?. calls below do nothing.
        /// </summary>
        static readonly System.Reflection.FieldInfo ConfigSystem = typeof(System.Configuration.ConfigurationManager)
            .GetField("configSystem", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
        static object clientSystem;

        public override void Before(System.Reflection.MethodInfo methodUnderTest)
        {
            // Reading a setting first makes ConfigurationManager create its client configuration
            // system, so the value captured below is that one.
            System.Configuration.ConfigurationManager.AppSettings.Get("DEBUG");
            // Once a non-null system has been captured, later tests stop here.
            if (clientSystem != null) return;
            // Mono 的线程池扩得慢：进程内的 StackExchange.Redis 同步调用在忙时等不到线程，5 秒后超时
            System.Threading.ThreadPool.SetMinThreads(64, 64);
            clientSystem = ConfigSystem?.GetValue(null);
            // Running HttpRuntime's static constructor now makes the configuration swap happen at
            // this point, and the saved system is then put back.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(System.Web.HttpRuntime).TypeHandle);
            ConfigSystem?.SetValue(null, clientSystem);
        }
    }

    /// <summary>像收银机一样调用已启动的服务（./start.sh）：POST /EvroLin.asmx/方法，返回 string 结果的内容。</summary>
    static class Service
    {
        static readonly HttpClient Http = new HttpClient { Timeout = System.TimeSpan.FromMinutes(3) };
        public static readonly string Url = (System.Environment.GetEnvironmentVariable("PAYWEB_URL") ?? "http://127.0.0.1:8080") + "/EvroLin.asmx/";

        public static string Call(string method, params (string name, object value)[] args)
        {
            var form = new List<KeyValuePair<string, string>>();
            foreach (var a in args) form.Add(new KeyValuePair<string, string>(a.name, a.value?.ToString() ?? ""));
            var res = Http.PostAsync(Url + method, new FormUrlEncodedContent(form)).Result;
            string body = res.Content.ReadAsStringAsync().Result;
            // The asmx answer wraps the result in a string or boolean element, and \1 requires the
            // closing tag to match the opening one. The content is HTML-encoded and is decoded
            // here; a body without that wrapper, such as an error page, is returned unchanged.
            var m = Regex.Match(body, @"<(string|boolean)[^>]*>(.*)</\1>", RegexOptions.Singleline);
            return m.Success ? HttpUtility.HtmlDecode(m.Groups[2].Value) : body;
        }

        /// <summary>替身服务器（stubs/StandIn）记下的状态 /state/{path}：看作业在外部服务留下的结果</summary>
        public static Newtonsoft.Json.Linq.JToken StandIn(string path) => Newtonsoft.Json.Linq.JToken.Parse(
            Http.GetStringAsync((System.Environment.GetEnvironmentVariable("STANDIN_URL") ?? "http://127.0.0.1:8090") + "/state/" + path).Result);

        /// <summary>结果 XML 中第一个该名元素的值</summary>
        public static string Field(string xml, string name)
        {
            // The optional group allows attributes but not a longer name, so money won't match
            // money_x; .*? stops at the first closing tag, and the value is not entity-decoded.
            var m = Regex.Match(xml, "<" + name + @"(?:\s[^>]*)?>(.*?)</" + name + ">", RegexOptions.Singleline);
            return m.Success ? m.Groups[1].Value : null;
        }
    }
}
