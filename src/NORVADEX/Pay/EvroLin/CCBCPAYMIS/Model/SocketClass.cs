/*
 * Opens a TCP connection when constructed and supports one request-reply exchange. SocketSend
 * writes the bytes and reads a single reply decoded as GBK, and that receive step then closes the
 * socket. After that, Connected is false, so a further SocketSend sends nothing and returns an
 * empty string.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Timers;

namespace NORVADEX.Pay.EvroLin.CCBCPAYMIS.Model
{
    public class SocketClass
    {
        private System.Net.Sockets.Socket s = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        private System.Timers.Timer aTimer = new System.Timers.Timer();// 定时器
        byte[] res = new byte[1024];
        public SocketClass(string address, string port)
        {
            Connect(address, port);
        }
        private void Connect(string address, string port)
        {
            // A malformed address makes IPAddress.Parse throw here, outside the try, so the error
            // reaches the caller without being logged.
            IPAddress ip = IPAddress.Parse(address);

            try
            {
                s.Connect(ip, Convert.ToInt32(port));
                EvroLin.NoPay.Submit.Log("CCBCPAYMIS", "服务器连接中");

            }
            catch (Exception ex)
            {
                EvroLin.NoPay.Submit.Log("CCBCPAYMIS", string.Format("服务器连接失败{0},{1}", ex.Message + ex.InnerException?.Message, ip));

                // Connection failures are logged and rethrown as a plain Exception carrying the
                // message, the inner message and the IP.
                throw new Exception(string.Format("服务器连接失败{0},{1}", ex.Message + ex.InnerException?.Message, ip));
            }


            try
            {

                if (s.Connected)
                {
                    EvroLin.NoPay.Submit.Log("CCBCPAYMIS", "与服务器连接成功");
                }
                else
                {
                    EvroLin.NoPay.Submit.Log("CCBCPAYMIS", "与服务器连接失败");
                }
            }
            catch
            {
                EvroLin.NoPay.Submit.Log("CCBCPAYMIS", "检测连接状态出错");
            }

        }

        public string SocketSend(byte[] data)
        {

            string str = "";
            // An unconnected socket yields an empty string rather than an exception.
            if (s.Connected)
            {
                try
                {
                    s.Send(data);
                    str = socket_rev();
                }
                catch (Exception ex)
                {

                    throw ex;
                }
            }
            return str;
        }

        private string socket_rev()
        {
            string str = "";
            //客户端接收数据
            int Received = s.Receive(res, res.Length, SocketFlags.None);
            // Only the bytes returned by this single Receive are decoded, so at most the 1024-byte
            // buffer is read; a reply of 0 bytes gives an empty string.
            if (Received > 0)
            {
                str = Encoding.GetEncoding("GBK").GetString(res, 0, Received);

            }
            s.Close();

            return str;
        }
    }
}
