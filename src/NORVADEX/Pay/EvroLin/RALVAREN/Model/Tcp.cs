/*
 * Static helpers for the RALVAREN channel: a one-shot TCP exchange, a SHA-256 digest rendered as
 * uppercase hex, passthroughs to SignUtil with a public key, and an HTTP request carrying
 * parameters in its query string. The signing path joins the sorted map with GetParamSrc, hashes
 * it, then formats the hash with HexString. Post joins the same kind of map on its own. The
 * methods share no state, so they can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net;
using Newtonsoft.Json;
using System.IO;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace NORVADEX.Pay.EvroLin.RALVAREN.Model
{
    public class Tcp
    {
        /// <summary>
        /// Opens a new connection for each call, sends the first sendLen bytes of send, and makes
        /// one Receive into recv, which the caller must size beforehand. It returns the bytes read,
        /// 0 if the server closed first, or -1 if connecting, sending or receiving throws.
        /// </summary>
        public static int tcpSendRecv(string ipAddr, int port, byte[] send, int sendLen, ref byte[] recv)
        {
            int bytes = 0;

            //建立Socket  
            Socket clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // Parsing runs outside the try, so a malformed ipAddr throws to the caller instead of
            // returning -1.
            IPEndPoint ipe = new IPEndPoint(IPAddress.Parse(ipAddr), port);
            try
            {
                clientSocket.Connect(ipe);
                clientSocket.Send(send, sendLen, SocketFlags.None);
                //等待服务器返回消息  
                bytes = clientSocket.Receive(recv);
                string str = Encoding.UTF8.GetString(recv, 0, bytes);
                return bytes;
            }
            catch (Exception ex)
            {
                return -1;
            }
            finally
            {
                // Runs on success and failure alike, so no call leaves its socket open.
                clientSocket.Close();
            }
        }

        /// <summary>
        /// Joins the parameters through GetParamSrc, takes the SHA-256 of their UTF-8 bytes, and
        /// returns the 32-byte hash as 64 uppercase hex characters.
        /// </summary>
        public static string GetsignSHA256WithRSA(SortedDictionary<string, string> parms, string sMerchantKey)
        {
            string paramsrc = GetParamSrc(parms);
            byte[] signSourceData = Encoding.GetEncoding("UTF-8").GetBytes(paramsrc);
            SHA256CryptoServiceProvider sha256 = new SHA256CryptoServiceProvider();
            return HexString(sha256.ComputeHash(signSourceData));
        }
        public static string GetsignSHA256WithRSA(string parms, string sMerchantKey)
        {
            return NORVADEX.Pay.EvroLin.ExternalPay.Model.SignUtil.EncryptByRSABypublickey(sMerchantKey, parms);
        }
        /// <summary>
        /// Writes each byte as two uppercase hex digits, high nibble first, and returns an empty
        /// string for null. Example: 0xAB has high nibble 10, giving 'A'+0 = 'A', then low nibble
        /// 11, giving 'B'.
        /// </summary>
        public static string HexString(byte[] baSrc)
        {
            if (baSrc == null)
            {
                return "";
            }
            int iLen = baSrc.Length;
            StringBuilder strSrc = new StringBuilder(iLen * 2);
            for (int i = 0; i < iLen; i++)
            {
                byte btSrc = (byte)((baSrc[i] & 0xf0) >> 4);
                char cSrc = '0';

                if (btSrc < 10)
                {
                    cSrc = (char)('0' + btSrc);
                }
                else
                {
                    cSrc = (char)('A' + (btSrc - 10));
                }

                strSrc.Append(cSrc);

                btSrc = (byte)(baSrc[i] & 0x0f);

                if (btSrc < 10)
                {
                    cSrc = (char)('0' + btSrc);
                }
                else
                {
                    cSrc = (char)('A' + (btSrc - 10));
                }

                strSrc.Append(cSrc);
            }

            return strSrc.ToString();
        }
        /// <summary>
        /// Joins entries as key=value&amp; in key order, then drops the trailing '&amp;', so {a:1,
        /// b:2} becomes "a=1&amp;b=2". An empty map makes the length -1 and Substring throws. A
        /// null value throws at ToString.
        /// </summary>
        private static string GetParamSrc(SortedDictionary<string, string> paramsMap)
        {
            var keys = paramsMap.OrderBy(objDic => objDic.Key);
            StringBuilder paramsrc = new StringBuilder();
            foreach (var pair in keys)
            {
                var key = pair.Key;
                var value = pair.Value.ToString();
                paramsrc.Append(key + "=" + value + "&");
            }
            return paramsrc.ToString().Substring(0, paramsrc.ToString().Length - 1);
        }

        public static string EncryptByRSABypublickey(string publick, string encryptStr)
        {
            return NORVADEX.Pay.EvroLin.ExternalPay.Model.SignUtil.EncryptByRSABypublickey(publick, encryptStr);
        }
        /// <summary>
        /// Sends a GET despite its name: the sorted entries become the query string, with keys and
        /// values written as they are, and the response body is read as UTF-8 and returned.
        /// </summary>
        public static string Post(string url, SortedDictionary<string, string> dic)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                int i = 0;
                foreach (KeyValuePair<string, string> temp in dic)
                {
                    if (i > 0)
                        sb.Append("&");
                    sb.AppendFormat("{0}={1}", temp.Key, temp.Value);
                    i++;
                }
                var request = (HttpWebRequest)WebRequest.Create(url+"?"+sb.ToString());
                // The value is in seconds. A missing or non-numeric TimeOut setting throws inside
                // the inner try and leaves the default of 20, that is 20000 ms.
                int TimeOut = 20;
                try
                {
                    TimeOut = Int32.Parse(System.Configuration.ConfigurationManager.AppSettings.Get("TimeOut"));
                }
                catch
                { }
                request.Timeout = TimeOut * 1000;
                request.Method = "GET";
                request.ContentType = "application/json";
                using (var stream = request.GetResponse().GetResponseStream())
                {
                    StreamReader reader = new StreamReader(stream, Encoding.GetEncoding("utf-8"));
                    var res = reader.ReadToEnd();
                    reader.Close();
                    stream.Close();
                    return res;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a timeout or a non-success HTTP status that GetResponse
                // raises as WebException, is logged as JSON and rethrown with only its message.
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("RALVAREN", "请求支付异常" + JsonConvert.SerializeObject(ex));
                throw new Exception("请求支付异常：" + ex.Message);
            }
        }

    }
}
