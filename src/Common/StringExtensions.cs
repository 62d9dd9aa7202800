using System;
using System.Text;

namespace Common
{
    /// <summary>
    /// 字符串扩展
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// UTF-8 字节的 Base64；null 返回 null
        /// </summary>
        public static string ToBase64(this string text)
        {
            return text == null ? null : Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }
    }
}
