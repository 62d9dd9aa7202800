/*
 * Loads account configuration text from an HTTP(S) address or from a local file path, choosing by
 * the string's scheme.
 */
using System.IO;
using System.Net;
using System.Text;

namespace Common
{
    /// <summary>
    /// 账户配置内容(配置存储地址)读取
    /// </summary>
    public static class AwsHelper
    {
        /// <summary>
        /// 读取配置内容：HTTP(S) 地址发 GET 取正文；本地文件路径读文件
        /// </summary>
        public static string GetAWSContent(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                // Null, empty or whitespace input is returned unchanged and is not treated as an
                // error.
                return url;
            }
            url = url.Trim();
            if (url.StartsWith("http://", System.StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", System.StringComparison.OrdinalIgnoreCase))
            {
                return HttpHelper.Send("GET", url, null, null, null, null, 0);
            }
            if (File.Exists(url))
            {
                return File.ReadAllText(url, Encoding.UTF8);
            }
            // Input that is neither an http(s) address nor an existing file ends here. A mistyped
            // path therefore raises an error at once instead of yielding empty configuration.
            throw new FileNotFoundException("账户配置地址无效:" + url);
        }
    }
}
