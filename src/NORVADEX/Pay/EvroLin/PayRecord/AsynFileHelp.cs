/*
 * Appends text to one file path using byte-range locks, so writers sharing the file can each claim
 * their own region at its end. WriteLine and the public Write both pass through the private Write.
 * That method opens the file with shared read/write access, converts the text with the system
 * default encoding, finds the end of the file, locks that range and writes there. A static
 * dictionary shared by all instances records the start and length of each range this process has
 * locked. When a lock attempt fails, the writer uses it to skip past ranges already claimed.
 * FileName must be non-empty before writing. Create uses its own argument, not FileName.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace NORVADEX.Pay.EvroLin.PayRecord
{
    public class AsynFileHelp
    {
        private string fileName;
        /// <summary>
        /// 文件名称
        /// </summary>
        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }
        /// <summary>
        /// 构造文件异步写入
        /// </summary>
        /// <param name="filename"></param>
        public AsynFileHelp(string filename)
        {
            fileName = filename;
        }
        /// <summary>
        /// 创建文件
        /// </summary>
        /// <param name="fileName"></param>
        public void Create(string fileName)
        {
            if (!File.Exists(fileName))
            {
                using (FileStream fs = File.Create(fileName))
                {
                    fs.Close();
                }
            }
        }
        /// <summary>
        /// 异步写文件
        /// </summary>
        /// <param name="content"></param>
        /// <param name="newLine"></param>
        private void Write(string content, string newLine)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new Exception("文件名不能为空！");
            }
            // Create the file
            using (FileStream fs = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite, 8, FileOptions.Asynchronous))
            {
                // The lock length is the byte count, not the character count, so it exceeds
                // content.Length when the default encoding uses several bytes per character.
                byte[] buffer = System.Text.Encoding.Default.GetBytes(content + newLine);
                bool isLock = true;
                long len = buffer.Length;
                long position = 0;
                // Example: the file is 100 bytes and the content is 10 bytes. The first pass finds
                // 0 < 100 and moves position to 100. The next pass finds 100 >= 100, locks bytes
                // 100 to 109 and stores lockDic[100] = 10. If Lock throws because another writer
                // holds that range, the catch moves position from 100 to 110 and the loop tries
                // again.
                while (isLock)
                {
                    try
                    {
                        if (position >= fs.Length)
                        {
                            fs.Lock(position, len);
                            lock (lockDic) { lockDic[position] = len; }
                            isLock = false;
                        }
                        else
                        {
                            position = fs.Length;
                        }
                    }
                    catch (Exception)
                    {
                        lock (lockDic)
                        {
                            while (lockDic.ContainsKey(position))
                            {
                                position += lockDic[position];
                            }
                        }
                    }
                }
                fs.Seek(position, SeekOrigin.Begin);
                fs.Write(buffer, 0, buffer.Length);
                fs.Close();
            }
        }
        /// <summary>
        /// 写入一行并换行
        /// </summary>
        /// <param name="content"></param>
        public void WriteLine(string content)
        {
            Write(content, Environment.NewLine);
        }
        /// <summary>
        /// 写入一行 不换行
        /// </summary>
        /// <param name="content"></param>
        public void Write(string content)
        {
            Write(content, "");
        }
        private static Dictionary<long, long> lockDic = new Dictionary<long, long>();
    }
}
