/*
 * Static helpers behind the payment calls. There are hex and Base64 encoders and a file reader.
 * There are two ways to build a sign string: sorted "k=v" pairs joined with "&", or joined with
 * "|" and MD5-hashed with a key. RSA-SHA1 signing returns upper-case hex. Form-body and XML
 * fragment builders turn a dictionary into text in its enumeration order. The HTTP helpers take a
 * timeout from the AppSettings entry TimeOut, in seconds, and fall back to 20 when it is missing
 * or not a number. PostMothsDic also splits an "&"/"=" reply into a dictionary, which
 * UnicomPayMain indexes by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Security.Cryptography;
using System.Configuration;

namespace NORVADEX.Pay.EvroLin.UnicomPay
{
    public class UnicomPayTools
    {
        /// <summary>
        /// strPrivateKey must be RSA key XML, as FromXmlString expects. The content is UTF-8
        /// encoded, hashed with SHA1 and signed. The result is upper-case hex, so a 128-byte
        /// signature from a 1024-bit key becomes 256 characters.
        /// </summary>
        public static string SignatureFormatter(string strPrivateKey, string strContent)
        {

            byte[] signData;

            byte[] data = Encoding.UTF8.GetBytes(strContent);

            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();

            rsa.FromXmlString(strPrivateKey);
            HashAlgorithm sh = new SHA1CryptoServiceProvider();

            signData = rsa.SignData(data, sh);

            return byteToHexStr(signData);
        }

        /// <summary>
        /// Returns "" for both null and empty input; any other value is UTF-8 encoded first.
        /// </summary>
        public static string ToBase64String(string value)
        {
            if (value == null || value == "")
            {
                return "";
            }

            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
        }

        /// <summary>
        /// 文件按流转化位byte[]
        /// </summary>
        /// <returns></returns>
        public static byte[] File2Bytes(string path)
        {
            if (!File.Exists(path))
                return new byte[0];
            // 打开文件 
            FileInfo fi = new FileInfo(path);
            // 获取文件的 byte[] 
            byte[] bytes = new byte[fi.Length];
            FileStream fsRead = fi.OpenRead();
            fsRead.Read(bytes, 0, System.Convert.ToInt32(fsRead.Length));
            fsRead.Close();
            return bytes;
        }

        /// <summary>
        /// 字节转为16进制字符串
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string byteToHexStr(byte[] bytes)
        {
            string returnStr = "";
            if (bytes != null)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    returnStr += bytes[i].ToString("X2");
                }
            }
            return returnStr;
        }
        /// <summary>
        /// Merges head and body entries, drops empty values, and sorts the "k=v" strings with the
        /// default string comparer. Each pair is followed by "|", then "key=" plus the key is
        /// appended. For example {b=2},{a=1} with key K gives "a=1|b=2|key=K", which is MD5-hashed
        /// and returned in lower case.
        /// </summary>
        public static string GetSign(Dictionary<string, string> dictionhead, Dictionary<string, string> dictionbody, string key)
        {
            List<string> list = new List<string>();
            string signStr = "";
            foreach (KeyValuePair<string, string> dic in dictionhead)
            {
                if (!string.IsNullOrEmpty(dic.Value))
                {
                    list.Add(string.Format("{0}={1}", dic.Key, dic.Value));
                }
            }
            foreach (KeyValuePair<string, string> dic in dictionbody)
            {
                if (!string.IsNullOrEmpty(dic.Value))
                {
                    list.Add(string.Format("{0}={1}", dic.Key, dic.Value));
                }
            }
            list.Sort();
            list.ForEach(p =>
            {
                signStr += p + "|";
            });
            signStr += "key=" + key;

            return MD5Encrypt(signStr).ToLower();
        }

        /// <summary>
        /// Same filtering and sorting, joined with "&amp;", with the trailing "&amp;" removed. For
        /// example {service=x, charset=02, pageReturnUrl=""} gives "charset=02&amp;service=x". If
        /// every value is empty, signStr is "" and Substring(0, -1) throws.
        /// </summary>
        public static string GetSign(Dictionary<string, string> dd)
        {
            List<string> list = new List<string>();
            string signStr = "";
            foreach (KeyValuePair<string, string> dic in dd)
            {
                if (!string.IsNullOrEmpty(dic.Value))
                {
                    list.Add(string.Format("{0}={1}", dic.Key, dic.Value));
                }
            }
            list.Sort();
            list.ForEach(p =>
            {
                signStr += p + "&";
            });
            return signStr.Substring(0, signStr.Length - 1);
        }
        
        //MD5
        public static string MD5Encrypt(string strText)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(strText))).Replace("-", "");
        }
        /// <summary>
        /// MarId is not read. An empty dictionary makes LastIndexOf return -1, and Remove then
        /// throws.
        /// </summary>
        public static string BuildRequest(string MarId, Dictionary<string, string> diction)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> p in diction)
            {
                sb.Append(string.Format("{0}={1}&", p.Key, p.Value));
            }
            sb.Remove(sb.ToString().LastIndexOf('&'),1);
            return sb.ToString();
        }
        /// <summary>
        /// Produces "&lt;HEAD&gt;...&lt;/HEAD&gt;&lt;BODY&gt;...&lt;/BODY&gt;" with one element per
        /// entry, and no enclosing root element.
        /// </summary>
        public static string BuildXML(Dictionary<string, string> dictionhead,Dictionary<string,string> dictionbody)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<HEAD>");
            foreach (KeyValuePair<string, string> p in dictionhead)
            {
                sb.Append(string.Format("<{0}>{1}</{2}>",p.Key,p.Value,p.Key));
            }
            sb.Append("</HEAD>");

            sb.Append("<BODY>");
            foreach (KeyValuePair<string, string> p in dictionbody)
            {
                sb.Append(string.Format("<{0}>{1}</{2}>", p.Key, p.Value, p.Key));
            }
            sb.Append("</BODY>");

            return sb.ToString();
        }
        //请求，统一取结果，在不同方法里面解析
        public static string PostMoths(string url,string param)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            int oTimeOut = 20;
            try
            {
                oTimeOut = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
            }
            catch
            {
            }
            request.Timeout = oTimeOut * 1000;
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            byte[] postdatabyte = Encoding.Default.GetBytes(param);
            request.ContentLength = postdatabyte.Length;

            Stream stream;
            stream = request.GetRequestStream();
            stream.Write(postdatabyte, 0, postdatabyte.Length);
            stream.Close();
            stream.Dispose();

            Stream myResponseStream = ((HttpWebResponse)request.GetResponse()).GetResponseStream();
            string retString = "";
            string retStr = "";
            StreamReader streamReader = new StreamReader(myResponseStream, Encoding.Default);
            while ((retString = streamReader.ReadLine()) != null)
            {
                retStr += retString;
            }
            streamReader.Close();
            streamReader.Dispose();
            return retStr;
        }

        /// <summary>
        /// "?" is added only when postDataStr is non-empty. ReadToEnd keeps the line breaks that
        /// PostMoths drops.
        /// </summary>
        public static string HttpGet(string Url, string postDataStr)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url + (postDataStr == "" ? "" : "?") + postDataStr);
            request.Method = "GET";
            request.ContentType = "text/html;charset=Default";
            int oTimeOut = 20;
            try
            {
                oTimeOut = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
            }
            catch
            {
            }
            request.Timeout = oTimeOut * 1000;
            Stream myResponseStream = ((HttpWebResponse)request.GetResponse()).GetResponseStream();
            StreamReader myStreamReader = new StreamReader(myResponseStream, Encoding.Default);
            string retString = myStreamReader.ReadToEnd();
            myStreamReader.Close();
            myResponseStream.Close();

            return retString;
        }

        //请求，统一取结果，在不同方法里面解析
        public static Dictionary<string, string> PostMothsDic(string url, string param)
        {
            Dictionary<string, string> retDic = new Dictionary<string, string>();
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            int oTimeOut = 20;
            try
            {
                oTimeOut = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
            }
            catch
            {
            }
            request.Timeout = oTimeOut * 1000;
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded;charset=utf-8";
            byte[] postdatabyte = Encoding.UTF8.GetBytes(param);
            request.ContentLength = postdatabyte.Length;
                
            Stream stream;
            stream = request.GetRequestStream();
            stream.Write(postdatabyte, 0, postdatabyte.Length);
            stream.Close();
            stream.Dispose();

            Stream myResponseStream = ((HttpWebResponse)request.GetResponse()).GetResponseStream();
            string retString = "";
            string retStr = "";
            StreamReader streamReader = new StreamReader(myResponseStream, Encoding.UTF8);
            while ((retString = streamReader.ReadLine()) != null)
            {
                retStr += retString;
            }
            streamReader.Close();
            streamReader.Dispose();
            var array = retStr.Split('&');
            foreach (string s in array)
            {
                var ret = s.Split(new char[] { '=' }, 2);
                retDic[ret[0]] = ret.Length > 1 ? ret[1] : "";
            }
            return retDic;
        }
    }

}
