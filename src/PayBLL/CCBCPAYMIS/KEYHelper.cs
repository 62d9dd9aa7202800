/*
 * Stores and reads one text value per name in a file under a "logs" folder in the application base
 * directory. The file is the given name followed by "key.txt". Sendkey deletes any old file and
 * writes the message as UTF-8. Getkey creates an empty file if none exists and returns its first
 * line, decoded as gb2312. Both methods hold the shared static _lock, so reads and writes within
 * one process never overlap.
 */
using System;
using System.IO;
using System.Text;

namespace PayBLL.CCBCPAYMIS
{
    /// <summary>
    /// 相关工具
    /// </summary>
   public class KEYHelper
    {
        /// <summary>
        /// Both methods lock on this object. Because it is public, other code can also lock on it
        /// and block them.
        /// </summary>
        public static object _lock = new object();//多线程死锁问题

        //目录位置
        private const string DirectPath = "logs/";
        //下划线
        private const string BrStr = "---------------------------------------------------------------------------";

        #region 日志

        /// <summary>
        /// 写入key文件
        /// </summary>
        /// <param name="filename">文件名(没有扩展名)</param>
        public static void Sendkey(string filename, string msg)
        {
            // Every step from checking the folder to writing runs inside the lock. A concurrent
            // Getkey therefore never sees the gap between the delete and the rewrite.
            lock (_lock)
            {
                //取得程序当前路径
                DirectoryInfo di = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory + "\\" + DirectPath);


                //判断是否存在文件夹
                if (!di.Exists)
                {
                    //不存在创建文件夹
                    di.Create();
                }
                //判断是否存在case文件夹
                DirectoryInfo casePath = new DirectoryInfo(di.ToString() + "\\");
                // casePath is the same folder as di with a trailing separator, so once di exists
                // this check normally finds it present.
                if (!casePath.Exists)
                {
                    //不存在创建文件夹
                    casePath.Create();
                }

                // For example, a filename of "abc" gives "abckey.txt" inside the logs folder.
                string filePath = casePath.ToString() + "\\" + filename + "key.txt";
                //写文件名
                if (File.Exists(filePath))
                {
                    // Deleting first makes the write replace the whole content.
                    // FileMode.OpenOrCreate does not truncate, so a shorter message would
                    // otherwise leave the tail of the older one.
                    File.Delete(filePath);
                }

                //判断是否存在文件，不存在创建文本
                if (!File.Exists(filePath))
                {
                    // After the delete above this branch always runs, leaving an empty file to
                    // open.
                    using (FileStream fs = File.Create(filePath))
                    {
                        fs.Flush();
                    }
                }
                //写时共享读
                using (FileStream fs = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite))
                {
                    using (StreamWriter writer = new StreamWriter(fs, Encoding.UTF8))
                    {
                        //写文件
                        writer.WriteLine(msg);

                        writer.Flush();
                    }
                }
            }
        }


        /// <summary>
        /// 读取key文件
        /// </summary>
        /// <param name="filename">文件名(没有扩展名)</param>
        public static string Getkey(string filename)
        {
            // Takes the same lock as Sendkey, so it never reads a file that is deleted or only
            // half written.
            lock (_lock)
            {
                //取得程序当前路径
                DirectoryInfo di = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory + "\\" + DirectPath);


                //判断是否存在文件夹
                if (!di.Exists)
                {
                    //不存在创建文件夹
                    di.Create();
                }
                //判断是否存在case文件夹
                DirectoryInfo casePath = new DirectoryInfo(di.ToString() + "\\");
                if (!casePath.Exists)
                {
                    //不存在创建文件夹
                    casePath.Create();
                }

                string filePath = casePath.ToString() + "\\" + filename + "key.txt";


                //判断是否存在文件，不存在创建文本
                if (!File.Exists(filePath))
                {
                    // On the first call for a name this creates an empty file, and the read below
                    // then returns null.
                    using (FileStream fs = File.Create(filePath))
                    {
                        fs.Flush();
                    }
                }
                //读取第一行
                using (FileStream fs = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.Read))
                {
                    using (StreamReader reader = new StreamReader(fs, System.Text.Encoding.GetEncoding("gb2312")))
                    {
                        // Only the first line is returned. An empty file yields null, and text
                        // after the first line break is ignored.
                        return reader.ReadLine();
                    }
                }

            }
        }

        #endregion


    }
}
