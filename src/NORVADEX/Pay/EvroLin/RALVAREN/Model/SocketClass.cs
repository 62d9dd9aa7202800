using System;
using System.Text;
using System.Net;
using Newtonsoft.Json;
using System.Net.Sockets;
using System.Security.Cryptography;

namespace NORVADEX.Pay.EvroLin.RALVAREN.Model
{
    //Socket通讯客户端连接
    public class SocketClass
    {
        /// <summary>
        /// One socket per instance; it is closed after the first reply is read, so each instance
        /// serves a single request.
        /// </summary>
        private Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        System.Timers.Timer aTimer = new System.Timers.Timer();
        byte[] res = new byte[1024];

        /// <summary>
        /// Connects at construction: ip must parse as an IP address and port as an int
        /// port, or an exception escapes.
        /// </summary>
        public SocketClass(string ip, string port)
        {
            Connect(ip, port);
        }

        private void Connect(string ip, string port)
        {
            //ip地址
            IPAddress ipaddress = System.Net.IPAddress.Parse(ip);
            //连接服务器
            try
            {
                s.Connect(ipaddress, Convert.ToInt32(port));
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("RALVAREN", "服务器连接中");
            }
            catch (Exception ex)
            {
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("RALVAREN", "服务器连接失败" + string.Format("{0},{1}", ex.Message + ex.InnerException?.Message, ipaddress));
                // Connect failures are logged and rethrown with the message and address, so the
                // caller sees the failure rather than a dead object.
                throw new Exception("服务器连接失败" + string.Format("{0},{1}", ex.Message + ex.InnerException?.Message, ipaddress));
            }
            try
            {
                if (s.Connected)
                {
                    NORVADEX.Pay.EvroLin.NoPay.Submit.Log("RALVAREN", "与服务器连接成功");
                }
                else
                {
                    NORVADEX.Pay.EvroLin.NoPay.Submit.Log("RALVAREN", "与服务器连接失败");
                }
            }
            catch
            {
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("RALVAREN", "检测连接状态出错");
            }
        }

        /// <summary>
        /// 向服务器发送数据并接收返回数据
        /// </summary>
        public string SocketSend(string message)
        {
            NORVADEX.Pay.EvroLin.NoPay.Submit.Log("RALVAREN", "请求报文：" + message);
            string rev = "";
            //向服务器发送指定字符串
            if (s.Connected)
            {
                try
                {
                    //发送字符串
                    // The request goes out as UTF-8 but the reply is decoded as GBK.
                    s.Send(System.Text.Encoding.UTF8.GetBytes(message));

                    //接收服务器返回数据
                    rev = socket_rev();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            return rev;
        }

        //接收服务器数据
        private string socket_rev()
        {
            string rev = "";
            // Reads until the reply holds as many characters as its six-digit length prefix says
            // (or the server closes its side), so a longer reply or one split across packets is
            // gathered whole.
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            int bytes, len;
            while ((bytes = s.Receive(res, res.Length, 0)) > 0)
            {
                ms.Write(res, 0, bytes);
                rev = Encoding.GetEncoding("GBK").GetString(ms.ToArray());
                if (rev.Length >= 6 && int.TryParse(rev.Substring(0, 6), out len) && rev.Length - 6 >= len)
                {
                    break;
                }
            }
            // Closed straight after the read, so a second SocketSend on this instance finds it
            // disconnected and returns "".
            s.Close();
            return rev;
        }
    }
}
