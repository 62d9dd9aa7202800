/*
 * Loads gateway settings from an encrypted file, builds form-style request strings, signs them
 * with MD5 and a key, posts them over HTTP, and builds WU_ROOT XML results. MakeSign and CheckSign
 * join entries the same way: they skip empty values, lowercase the keys, join with "&", append the
 * key directly with no separator, and hash the result. BuildRequest joins the same entries but
 * keeps the key case and adds no signature, so a caller signs and sends the same dictionary. A
 * signature depends on the dictionary's enumeration order, and CheckSign fixes that order by
 * sorting.
 */
using Common;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Xml.Linq;

namespace NORVADEX.Pay.EvroLin.YouBabePay
{
    public class Tools
    {
        /// <summary>
        /// Returns null when decryption throws, or when any of Url, Merno, Key or Callbackurl is
        /// missing or blank. The file is decrypted with this machine's MAC address, so it only
        /// loads on the machine it was made for.
        /// </summary>
        public static Entities.Config GetInitConfig(string filename)
        {
            Entities.Config config = new Entities.Config();
            XElement root = null;
            try
            {
                root = Utils.FileEncrypt.DecryptFile(filename, GetSystemInfo.GetMacAddress());
            }
            catch (Exception)
            {
                return null;
            }
            if (root.Element("Url") == null || string.IsNullOrEmpty(root.Element("Url").Value.Trim()) ||
                root.Element("Merno") == null || string.IsNullOrEmpty(root.Element("Merno").Value.Trim()) ||
                root.Element("Key") == null || string.IsNullOrEmpty(root.Element("Key").Value.Trim()) ||
                root.Element("Callbackurl") == null || string.IsNullOrEmpty(root.Element("Callbackurl").Value.Trim()))
            {
                return null;
            }
            config.Url = root.Element("Url").Value.Trim();
            config.Merno = root.Element("Merno").Value.Trim();
            config.Key = root.Element("Key").Value.Trim();
            // A missing or whitespace-only isacronym becomes "0".
            config.isacronym = string.IsNullOrWhiteSpace(root.Element("isacronym")?.Value.Trim()) ? "0" : root.Element("isacronym")?.Value.Trim();
            config.Callbackurl = root.Element("Callbackurl").Value.Trim();
            // Mernos and ChildMernos are optional. They are stored untrimmed, unlike the other
            // fields, and stay null when blank.
            if (root.Element("Mernos") != null && !string.IsNullOrEmpty(root.Element("Mernos").Value.Trim()))
            {
                config.Mernos = root.Element("Mernos").Value;
            }
            if (root.Element("ChildMernos") != null && !string.IsNullOrEmpty(root.Element("ChildMernos").Value.Trim()))
            {
                config.ChildMernos = root.Element("ChildMernos").Value;
            }
            return config;
        }

        /// <summary>
        /// For example, entries {amount:"5", Merno:"M1", note:""} with key "k" give
        /// "amount=5&amp;merno=M1k", which is then hashed. The empty note is skipped, and num keeps
        /// the first kept entry from getting a leading "&amp;".
        /// </summary>
        public static string MakeSign(IDictionary<string, string> dictionary, string key)
        {
            StringBuilder prestr = new StringBuilder();
            int num = 0;
            foreach (KeyValuePair<string, string> keyValuePair in dictionary)
            {
                if (!string.IsNullOrEmpty(keyValuePair.Value))
                {
                    if (num == 0)
                    {
                        prestr.Append(string.Format("{0}={1}", keyValuePair.Key.ToLower(), keyValuePair.Value));
                    }
                    else
                    {
                        prestr.Append(string.Format("&{0}={1}", keyValuePair.Key.ToLower(), keyValuePair.Value));
                    }
                    num++;
                }
            }
            prestr.Append(key);
            return MD5(prestr.ToString());
        }

        private static string MD5(string source)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] data = md5.ComputeHash(Encoding.UTF8.GetBytes(source));
            // BitConverter writes uppercase hex pairs separated by dashes. Removing the dashes
            // leaves 32 uppercase hex characters.
            return BitConverter.ToString(data).Replace("-", "");
        }

        public static string PostMoths(string url, string param)
        {
            // SecurityProtocol is a process-wide static, so this restricts every later
            // HttpWebRequest in the process to TLS 1.2.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
            // The timeout is read in seconds from the TimeOut app setting. A missing or
            // non-numeric value keeps 20, so a setting of 30 gives a 30000 ms timeout.
            int timeout = 20;
            try
            {
                timeout = int.Parse(ConfigurationManager.AppSettings.Get("TimeOut"));
            }
            catch { }
            request.Timeout = timeout * 1000;
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            var payload = Encoding.UTF8.GetBytes(param);
            request.ContentLength = payload.Length;
            Stream writer = request.GetRequestStream();
            writer.Write(payload, 0, payload.Length);
            writer.Close();
            writer.Dispose();
            // This call is not wrapped, so a network failure or an error status surfaces to the
            // caller as a WebException.
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            Stream stream = response.GetResponseStream();
            string lineStr = "";
            string returnStr = "";
            using (StreamReader strReader = new StreamReader(stream, Encoding.UTF8))
            {
                // ReadLine strips line breaks, so a multi-line response comes back as one string
                // with no newlines.
                while (((lineStr = strReader.ReadLine()) != null))
                {
                    returnStr += lineStr;
                }
            }
            return returnStr;
        }

        /// <summary>
        /// Each null or empty field becomes an empty element, and return_msg is written into
        /// MESSAGE. The HEAD element is always empty.
        /// </summary>
        public static string BuildResult(ResultInfo result)
        {
            StringBuilder prestr = new StringBuilder();
            prestr.Append("<WU_ROOT>");
            prestr.Append("<HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">");
            prestr.Append("</HEAD>");
            prestr.Append("<BODY>");
            prestr.Append("<RETURN_DATA>");
            prestr.Append(string.Format("<company>{0}</company>", string.IsNullOrEmpty(result.company) ? string.Empty : result.company));
            prestr.Append(string.Format("<payment>{0}</payment>", string.IsNullOrEmpty(result.payment) ? string.Empty : result.payment));
            prestr.Append(string.Format("<pay_nd>{0}</pay_nd>", string.IsNullOrEmpty(result.pay_nd) ? string.Empty : result.pay_nd));
            prestr.Append(string.Format("<return_code>{0}</return_code>", string.IsNullOrEmpty(result.return_code) ? string.Empty : result.return_code));
            prestr.Append(string.Format("<MESSAGE>{0}</MESSAGE>", string.IsNullOrEmpty(result.return_msg) ? string.Empty : result.return_msg));
            prestr.Append(string.Format("<order_id>{0}</order_id>", string.IsNullOrEmpty(result.order_id) ? string.Empty : result.order_id));
            prestr.Append("</RETURN_DATA>");
            prestr.Append("</BODY>");
            prestr.Append("</WU_ROOT>");
            return prestr.ToString();
        }

        /// <summary>
        /// Empty values are skipped the same way as in MakeSign. Keys keep their case, and neither
        /// keys nor values are URL-encoded.
        /// </summary>
        public static string BuildRequest(IDictionary<string, string> dictionary)
        {
            StringBuilder prestr = new StringBuilder();
            int num = 0;
            foreach (KeyValuePair<string, string> keyValuePair in dictionary)
            {
                if (!string.IsNullOrEmpty(keyValuePair.Value))
                {
                    if (num == 0)
                    {
                        prestr.Append(string.Format("{0}={1}", keyValuePair.Key, keyValuePair.Value));
                    }
                    else
                    {
                        prestr.Append(string.Format("&{0}={1}", keyValuePair.Key, keyValuePair.Value));
                    }
                    num++;
                }
            }
            return prestr.ToString();
        }

        public static bool CheckSign(PayResult pr, string key)
        {
            // Round-tripping pr.data through JSON turns its properties into a SortedDictionary.
            // The signed string then follows the default string sort, whatever order the fields
            // were sent in.
            SortedDictionary<string, string> dictionary = JsonConvert.DeserializeObject<SortedDictionary<string, string>>(JsonConvert.SerializeObject(pr.data));

            StringBuilder prestr = new StringBuilder();
            int num = 0;
            foreach (KeyValuePair<string, string> keyValuePair in dictionary)
            {
                if (!string.IsNullOrEmpty(keyValuePair.Value))
                {
                    if (num == 0)
                    {
                        prestr.Append(string.Format("{0}={1}", keyValuePair.Key.ToLower(), keyValuePair.Value));
                    }
                    else
                    {
                        prestr.Append(string.Format("&{0}={1}", keyValuePair.Key.ToLower(), keyValuePair.Value));
                    }
                    num++;
                }
            }
            prestr.Append(key);
            // The computed hash is lowercased and compared case-sensitively, so pr.sign must be
            // lowercase hex to match.
            return MD5(prestr.ToString()).ToLower() == pr.sign;
        }
    }
}
