/*
 * Reads merchant settings from an encrypted XML file into a Config, posts form text to the gateway
 * and encrypts request text for sending. Each child element of the decrypted file fills the
 * property of the same name. The nested encryptor is built once per key and then reused for any
 * number of texts.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Xml.Linq;
using NORVADEX.Pay.EvroLin.BestPayV2.Entities;

namespace NORVADEX.Pay.EvroLin.CCBPay
{
    /// <summary>
    /// 建行支付帮助类：配置加载、报文加密、请求与结果构建
    /// </summary>
    public class Tools
    {
        /// <summary>
        /// 加载配置文件（节点名同 Model.Config 属性名）
        /// </summary>
        /// <param name="filename">配置文件名</param>
        public static Model.Config Init(string filename)
        {
            // The file is decrypted with this machine's MAC address as the key.
            XElement xe = null;
            try
            {
                // 配置文件以本机MAC地址解密
                xe = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
            }
            catch (Exception ex)
            {
                // The original exception is not kept as the inner exception. Only its message and
                // its inner message survive, joined into the new text.
                throw new Exception("加载配置出错,请检查" + ex.Message + ex.InnerException?.Message);
            }
            // A decryption that returns null without throwing is reported separately, naming the
            // file.
            if (xe == null)
            {
                throw new Exception("加载配置出错,请检查配置文件" + filename);
            }
            // A missing element gives null and leaves the property null, while an empty element
            // gives an empty string. The three defaults below treat both cases alike, so a missing
            // isupload becomes "1".
            Func<string, string> get = name => xe.Element(name)?.Value.Trim();
            return new Model.Config
            {
                URL = get("URL"),
                MERCHANTID = get("MERCHANTID"),
                POSID = get("POSID"),
                BRANCHID = get("BRANCHID"),
                KEY = get("KEY"),
                SBKEY = get("SBKEY"),
                POSIDs = get("POSIDs"),
                POSIDType = get("POSIDType"),
                MERFLAG = get("MERFLAG"),
                GROUPMCH = get("GROUPMCH"),
                GROUPMCHPOSD = get("GROUPMCHPOSD"),
                GROUPMCHBRANCHID = get("GROUPMCHBRANCHID"),
                GROUPMCHKEY = get("GROUPMCHKEY"),
                GROUPMCHUSER_ID = get("GROUPMCHUSER_ID"),
                GROUPMCHPASSWORD = get("GROUPMCHPASSWORD"),
                GROUPMCHPort = get("GROUPMCHPort"),
                USER_ID = get("USER_ID"),
                PASSWORD = get("PASSWORD"),
                Port = get("Port"),
                SBTYPE = get("SBTYPE"),
                Gds = get("Gds"),
                // 未配置时：不限付款码、渠道全称、不上送商品明细
                codetype = string.IsNullOrEmpty(get("codetype")) ? "0" : get("codetype"),
                isacronym = string.IsNullOrEmpty(get("isacronym")) ? "0" : get("isacronym"),
                isupload = string.IsNullOrEmpty(get("isupload")) ? "1" : get("isupload")
            };
        }

        /// <summary>
        /// 表单方式提交，返回应答报文；TimeOut取自配置（秒），缺省20
        /// </summary>
        public static string PostMoths(string url, string param)
        {
            // Leading and trailing whitespace of the reply is removed before it is returned.
            return Common.HttpHelper.PostText(url, param, "application/x-www-form-urlencoded").Trim();
        }

        /// <summary>
        /// 构建返回结果集
        /// </summary>
        public static string BuildResult(ResultInfo result)
        {
            return Helper.BuildResult(result);
        }

        /// <summary>
        /// 建行报文加密：以公钥后30位的前8位为密钥，DES(ECB,PKCS7)加密UTF-8报文，
        /// Base64后将'+'换成','，再做URL编码，作为 ccbParam 上送
        /// </summary>
        public class MCipherEncryptor
        {
            private readonly byte[] keyBytes;

            public MCipherEncryptor(string key)
            {
                // Only the first 8 characters of the given string form the key, so any cut to the
                // last 30 characters must be done by the caller. A string shorter than 8
                // characters throws, and non-ASCII characters give more than the 8 bytes DES
                // needs.
                keyBytes = Encoding.UTF8.GetBytes(key.Substring(0, 8));
            }

            public string doEncrypt(string strToEncrypt)
            {
                using (System.Security.Cryptography.DES des = System.Security.Cryptography.DES.Create())
                {
                    des.Mode = CipherMode.ECB;
                    des.Padding = PaddingMode.PKCS7;
                    des.Key = keyBytes;
                    byte[] src = Encoding.UTF8.GetBytes(strToEncrypt);
                    byte[] enc = des.CreateEncryptor().TransformFinalBlock(src, 0, src.Length);
                    // '+' is swapped before URL encoding, but '/' and '=' are still
                    // percent-encoded, so "ab/=" becomes "ab%2f%3d".
                    string strEnc = Convert.ToBase64String(enc).Replace("+", ",");
                    return HttpUtility.UrlEncode(strEnc, Encoding.UTF8);
                }
            }
        }
    }
}
