/*
 * Resolves an account setting to parsed XML, reading from a file when the text does not begin with
 * '<'. A blank setting, a missing file and file contents that are not XML each raise a different
 * exception.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Linq;

namespace Utils
{
    /// <summary>
    /// 渠道账户配置读取
    /// </summary>
    public static class FileEncrypt
    {
        /// <summary>
        /// 读取账户配置，返回根节点 &lt;configuration&gt;。
        /// config 为配置 XML 文本(账户配置中的 &lt;configuration&gt;&lt;键&gt;值&lt;/键&gt;…&lt;/configuration&gt;)或存放该 XML 的文件路径；
        /// 内容不是明文 XML 时按无法读取处理
        /// </summary>
        public static XElement DecryptFile(string config, string mac)
        {
            if (string.IsNullOrWhiteSpace(config))
            {
                throw new ArgumentException("未配置账户配置文件");
            }
            var text = config.Trim().TrimStart('\uFEFF');
            if (!text.StartsWith("<"))
            {
                var path = text;
                // A relative path that does not exist from the working directory is retried under
                // the application base directory.
                if (!Path.IsPathRooted(path) && !File.Exists(path))
                {
                    path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
                }
                if (!File.Exists(path))
                {
                    throw new FileNotFoundException("账户配置文件不存在:" + config);
                }
                text = File.ReadAllText(path, Encoding.UTF8).Trim().TrimStart('\uFEFF');
                if (!text.StartsWith("<"))
                {
                    // mac appears only in this message and plays no part in reading the file.
                    throw new InvalidDataException("账户配置文件无法读取(MAC:" + mac + "):" + config);
                }
            }
            return XDocument.Parse(text).Root;
        }
    }
}
