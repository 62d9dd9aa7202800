/*
 * Helpers behind the gateway client: loading the encrypted configuration, signing and posting form
 * fields, keeping the activation file, and building the XML result string. Sign and PostMoths
 * filter and join fields by the same rule, so the posted body holds exactly the fields that were
 * signed, in the dictionary's key order.
 */
using Common;
using System;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.IO;
using System.Configuration;
using System.Security.Cryptography;
using System.Security;

namespace NORVADEX.Pay.EvroLin.QinGJPay
{
    public class Tools
    {
        public static Entities.Config InitConfig(string filename)
        {
            XElement element = null;
            try
            {
                // Uses the MAC address from GetSystemInfo as the decryption key; any exception
                // from this step makes the method return null.
                element = Utils.FileEncrypt.DecryptFile(filename, GetSystemInfo.GetMacAddress());
            }
            catch (Exception)
            {
                return null;
            }

            // All five elements must exist and be non-blank after trimming, or the result is null.
            // The values stored are the untrimmed text, and terminal key and serial stay unset.
            if (element.Element("account") == null || string.IsNullOrEmpty(element.Element("account").Value.Trim())
               || element.Element("activation_Code") == null || string.IsNullOrEmpty(element.Element("activation_Code").Value.Trim())
               || element.Element("pwd") == null || string.IsNullOrEmpty(element.Element("pwd").Value.Trim())
               || element.Element("url") == null || string.IsNullOrEmpty(element.Element("url").Value.Trim())
               || element.Element("os_info") == null || string.IsNullOrEmpty(element.Element("os_info").Value.Trim()))
                return null;

            return new Entities.Config()
            {
                account = element.Element("account").Value,
                activation_Code = element.Element("activation_Code").Value,
                pwd = element.Element("pwd").Value,
                os_info = element.Element("os_info").Value,
                url = element.Element("url").Value
            };
        }

        public static string Sign(IDictionary<string, string> dictionary, string key)
        {
            // Keeps non-empty values, joins key=value pairs with & in enumeration order, appends
            // the key with no separator, and lowercases the MD5. For example, a=1, an empty b and
            // c=3 with key K hash the string "a=1&c=3K".
            return MD5(string.Join("&", dictionary.Where(p => !string.IsNullOrEmpty(p.Value)).Select(p => p.Key + "=" + p.Value).ToArray()) + key).ToLower();
        }

        public static string MD5(string source)
        {
            var md5 = new MD5CryptoServiceProvider();
            // BitConverter gives uppercase hex pairs joined by dashes; removing the dashes leaves
            // 32 uppercase characters, which Sign and Login then lowercase.
            return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(source))).Replace("-", "");
        }

        public static string PostMoths(string url, IDictionary<string, string> dictionary)
        {
            HttpWebRequest myRequest = (HttpWebRequest)WebRequest.Create(url);
            int time = 20;
            try
            {
                // TimeOut is given in seconds. A missing or non-numeric setting keeps the default
                // of 20, and "30" gives a 30000 ms timeout.
                time = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
            }
            catch { }
            myRequest.Timeout = time * 1000;
            myRequest.Method = "POST";
            myRequest.ContentType = "application/x-www-form-urlencoded";
            // Same joining rule as Sign, so the body holds exactly the signed fields. Values are
            // URL-encoded.
            var postString = string.Join("&", dictionary.Where(p => !string.IsNullOrEmpty(p.Value)).Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value)).ToArray());
            byte[] postData = Encoding.UTF8.GetBytes(postString);
            myRequest.ContentLength = postData.Length;
            Stream newStream = myRequest.GetRequestStream();
            newStream.Write(postData, 0, postData.Length);
            newStream.Close();
            newStream.Dispose();

            HttpWebResponse myResponse = (HttpWebResponse)myRequest.GetResponse();
            Stream resStream = myResponse.GetResponseStream();
            string tempLine = "";
            string returnString = "";
            using (StreamReader Reader = new StreamReader(resStream, Encoding.UTF8))
            {
                // Response lines are concatenated with their line breaks dropped.
                while ((tempLine = Reader.ReadLine()) != null)
                    returnString += tempLine;
            }
            return returnString;
        }

        public static void WriteData(string fileDirectory, string path, string error)
        {
            //判断文件夹是否存在，如果不存在则创建
            if (!Directory.Exists(fileDirectory))
                Directory.CreateDirectory(fileDirectory);
            // Creates the file when it is missing and appends to it otherwise, writing the text
            // followed by a newline.
            if (!System.IO.File.Exists(path))
            {
                using (StreamWriter sw = new StreamWriter(path))
                {
                    sw.WriteLine(error); //写入信息
                }
            }
            else
            {
                using (StreamWriter sw = System.IO.File.AppendText(path))
                {
                    sw.WriteLine(error); //写入信息
                }
            }

        }

        public static void DeleteFile(string path)
        {
            if (!System.IO.File.Exists(path))
                return;
            else
                System.IO.File.Delete(path);
        }

        public static string ReadFile(string path)
        {
            StringBuilder sbContent = new StringBuilder();
            sbContent.Append("");

            if (System.IO.File.Exists(path))
            {
                // Reads with the system default encoding and joins lines without breaks; a missing
                // file yields an empty string.
                using (StreamReader stream = new StreamReader(path, Encoding.Default))
                {
                    string s = "";
                    while ((s = stream.ReadLine()) != null)
                    {
                        sbContent.Append(s);      //将内容追加到StringBuilder里
                    }
                }
            }
            return sbContent.ToString();
        }


        /// <summary>
        /// 组装返回值
        /// </summary>
        /// <param name="result">返回结果实体</param>
        public static string BuildResult(Entities.ResultInfo result)
        {
            // Values are XML-escaped before they are inserted.
            StringBuilder sb = new StringBuilder();
            // Elements are written in a fixed order under an empty HEAD. Null or empty fields
            // become empty elements, and return_msg is written into MESSAGE.
            sb.Append("<WU_ROOT>");
            sb.Append("<HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"></HEAD>");
            sb.Append("<BODY>");
            sb.Append("<RETURN_DATA>");
            sb.Append(string.Format("<company>{0}</company>", string.IsNullOrEmpty(result.company) ? string.Empty : SecurityElement.Escape(result.company)));
            sb.Append(string.Format("<payment>{0}</payment>", string.IsNullOrEmpty(result.payment) ? string.Empty : SecurityElement.Escape(result.payment)));
            sb.Append(string.Format("<pay_nd>{0}</pay_nd>", string.IsNullOrEmpty(result.pay_nd) ? string.Empty : SecurityElement.Escape(result.pay_nd)));
            sb.Append(string.Format("<return_code>{0}</return_code>", string.IsNullOrEmpty(result.return_code) ? string.Empty : SecurityElement.Escape(result.return_code)));
            sb.Append(string.Format("<MESSAGE>{0}</MESSAGE>", string.IsNullOrEmpty(result.return_msg) ? string.Empty : SecurityElement.Escape(result.return_msg)));
            sb.Append(string.Format("<order_id>{0}</order_id>", string.IsNullOrEmpty(result.order_id) ? string.Empty : SecurityElement.Escape(result.order_id)));
            sb.Append("</RETURN_DATA>");
            sb.Append("</BODY>");
            sb.Append("</WU_ROOT>");
            return sb.ToString();
        }
    }
}
