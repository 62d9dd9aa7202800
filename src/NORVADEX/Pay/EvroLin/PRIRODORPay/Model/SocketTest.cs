/*
 * Sends one message to the local signing service over TCP and returns its reply as a string, with
 * the 8-character header still in front. Send writes the whole message as UTF-8, then uses
 * ReadExactly to read the header and the body length it gives, or reads until the peer closes when
 * the header is not a number. The PRIRODOR Submit code drops the first 8 characters to get the
 * body.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace NORVADEX.Pay.EvroLin.PRIRODORPay.Model
{
    /// <summary>
    /// 与本机签名服务(Socket 监听程序)通讯: 报文为 8 位长度头 + 指令(AttachedSign/AttachedVerify) + 内容,
    /// 应答同样以 8 位长度头(其后内容的 UTF-8 字节数)开头。
    /// 签名服务所在主机取应用设置 PRIRODORSignHost, 未设置时用调用方给出的主机。
    /// </summary>
    public class SocketTest
    {
        public static string Send(string host, int port, string message)
        {
            string signHost = ConfigurationManager.AppSettings["PRIRODORSignHost"];
            if (!string.IsNullOrWhiteSpace(signHost))
            {
                host = signHost.Trim();
            }
            // Stays at 20 s when TimeOut is missing or not a number, because int.Parse throws and
            // the empty catch keeps the default.
            int timeout = 20;
            try
            {
                // TimeOut 单位为秒
                timeout = int.Parse(ConfigurationManager.AppSettings["TimeOut"]);
            }
            catch { }
            using (var client = new TcpClient())
            {
                // The setting is in seconds, so TimeOut 20 gives 20000 ms for both sending and
                // receiving.
                client.SendTimeout = timeout * 1000;
                client.ReceiveTimeout = timeout * 1000;
                client.Connect(host, port);
                using (NetworkStream stream = client.GetStream())
                {
                    byte[] data = Encoding.UTF8.GetBytes(message);
                    stream.Write(data, 0, data.Length);
                    stream.Flush();

                    byte[] head = ReadExactly(stream, 8);
                    string headText = Encoding.UTF8.GetString(head);
                    int length;
                    byte[] rest;
                    if (int.TryParse(headText, out length))
                    {
                        rest = ReadExactly(stream, length);
                    }
                    else
                    {
                        // 长度头不是数字时读到对方关闭连接为止
                        using (var ms = new MemoryStream())
                        {
                            stream.CopyTo(ms);
                            rest = ms.ToArray();
                        }
                    }
                    // The header text stays in the result, so callers must strip 8 characters
                    // themselves.
                    return headText + Encoding.UTF8.GetString(rest);
                }
            }
        }

        private static byte[] ReadExactly(NetworkStream stream, int count)
        {
            byte[] buffer = new byte[count];
            int offset = 0;
            while (offset < count)
            {
                // Read may return fewer bytes than asked for, so the loop goes on until count
                // bytes have arrived; a zero-byte read means the peer closed the connection.
                int read = stream.Read(buffer, offset, count - offset);
                if (read == 0)
                {
                    throw new IOException("签名服务连接已关闭,应答不完整");
                }
                offset += read;
            }
            return buffer;
        }
    }
}
