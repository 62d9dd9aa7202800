/*
 * Support code for the 银联天满 channel. Init loads a per-machine encrypted configuration and applies
 * a store-specific merchant and terminal override. EncryptToSHA1 supplies the hash for the token
 * signature. PostMoths sends JSON bodies with an optional access-token header, and BuildResult
 * writes a ResultInfo as the WU_ROOT reply XML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json;

namespace NORVADEX.Pay.EvroLin.ChinaTM.Model
{
    /// <summary>
    /// 银联天满帮助类
    /// </summary>
    public class Tools
    {
        /// <summary>
        /// 解密配置文件；有 CodeRelation 时按门店取商户号与终端号
        /// </summary>
        public static Entity.Config Init(string recorgan, string filename)
        {
            XElement element = null;
            try
            {
                // The MAC address of this machine is passed as the decryption argument, and a null
                // result is turned into an exception.
                element = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
                if (element == null)
                {
                    throw new Exception("配置文件" + filename + "无法解密");
                }
                // Missing elements leave url, AppId, Key and the codes null. version falls back to
                // "v2" when missing or blank, and isacronym falls back to "0" when missing or
                // empty.
                Entity.Config config = new Entity.Config
                {
                    url = element.Element("url")?.Value.Trim(),
                    version = string.IsNullOrEmpty(element.Element("version")?.Value.Trim()) ? "v2" : element.Element("version").Value.Trim(),
                    AppId = element.Element("AppId")?.Value.Trim(),
                    Key = element.Element("Key")?.Value.Trim(),
                    mchntNoIn = element.Element("mchntNoIn")?.Value.Trim(),
                    termNoIn = element.Element("termNoIn")?.Value.Trim(),
                    isacronym = string.IsNullOrEmpty(element.Element("isacronym")?.Value) ? "0" : element.Element("isacronym").Value.Trim()
                };
                // CodeRelation holds a JSON array of Code, mchntNoIn and termNoIn entries. When it
                // is present, the first entry whose Code equals recorgan replaces the file-level
                // merchant and terminal numbers.
                string share = element.Element("CodeRelation")?.Value.Trim();
                if (!string.IsNullOrEmpty(share))
                {
                    var item = JsonConvert.DeserializeObject<List<Entity.CodeRelation>>(share)?.FirstOrDefault(x => x.Code == recorgan);
                    if (item == null)
                    {
                        // With CodeRelation present, an unlisted store is an error rather than a
                        // fallback to the file-level numbers. A JSON value of null ends up here
                        // too.
                        throw new Exception($"前置机未找到当前门店 {recorgan} 的商户配置信息,请检查支付配置");
                    }
                    config.mchntNoIn = item.mchntNoIn;
                    config.termNoIn = item.termNoIn;
                }
                return config;
            }
            catch (Exception ex)
            {
                // Every failure in the block, including the two thrown above, comes out as one new
                // exception whose text joins the message and any inner message.
                throw new Exception("加载配置出错,请检查" + ex.Message + ex.InnerException?.Message);
            }
        }

        /// <summary>
        /// SHA-1 加密，大写十六进制
        /// </summary>
        public static string EncryptToSHA1(string str)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                // X2 gives 40 uppercase hex characters, and GetToken lowercases them before use.
                return string.Concat(sha1.ComputeHash(Encoding.UTF8.GetBytes(str)).Select(b => b.ToString("X2")));
            }
        }

        /// <summary>
        /// Post Json数据，token 非空时作为 Authorization 头（OPEN-ACCESS-TOKEN 方式）
        /// </summary>
        public static string PostMoths(string url, string param, string token)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            int TimeOut = 20;
            try
            {
                // TimeOut is in seconds. A missing or non-numeric setting makes int.Parse throw,
                // so the default of 20 stays. For example, "30" becomes 30000 ms.
                TimeOut = int.Parse(System.Configuration.ConfigurationManager.AppSettings.Get("TimeOut"));
            }
            catch { }
            request.Timeout = TimeOut * 1000;
            request.Method = "POST";
            request.ContentType = "application/json;charset=UTF-8";
            if (!string.IsNullOrEmpty(token))
            {
                // The header value is the literal prefix followed directly by the token, with no
                // quoting.
                request.Headers.Add("Authorization", "OPEN-ACCESS-TOKEN AccessToken=" + token);
            }
            byte[] payload = Encoding.UTF8.GetBytes(param);
            // ContentLength must be the UTF-8 byte count, not the character count, because Chinese
            // text takes several bytes per character.
            request.ContentLength = payload.Length;
            using (Stream writer = request.GetRequestStream())
            {
                writer.Write(payload, 0, payload.Length);
            }
            // GetResponse throws WebException for an HTTP error status, so only success bodies are
            // read here. GetToken reads error bodies from that exception.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// 返回结果
        /// </summary>
        public static string BuildResult(ResultInfo result)
        {
            // Null or empty fields become empty elements. The order payment, return_code, MESSAGE,
            // order_id is fixed.
            StringBuilder xmlBuild = new StringBuilder();
            xmlBuild.Append("<WU_ROOT>");
            xmlBuild.Append("<HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"></HEAD>");
            xmlBuild.Append("<BODY>");
            xmlBuild.Append("<RETURN_DATA>");
            xmlBuild.Append(string.Format("<payment>{0}</payment>", string.IsNullOrEmpty(result.payment) ? string.Empty : result.payment));
            xmlBuild.Append(string.Format("<return_code>{0}</return_code>", string.IsNullOrEmpty(result.return_code) ? string.Empty : result.return_code));
            xmlBuild.Append(string.Format("<MESSAGE>{0}</MESSAGE>", string.IsNullOrEmpty(result.return_msg) ? string.Empty : result.return_msg));
            xmlBuild.Append(string.Format("<order_id>{0}</order_id>", string.IsNullOrEmpty(result.order_id) ? string.Empty : result.order_id));
            xmlBuild.Append("</RETURN_DATA>");
            xmlBuild.Append("</BODY>");
            xmlBuild.Append("</WU_ROOT>");
            return xmlBuild.ToString();
        }
    }
}
