/*
 * Posts charge and cancel requests to a remote HTTPS service and turns the JSON replies into an
 * XML document. The constructor reads its settings from an encrypted XML file. Pay and Refund each
 * build a sorted parameter dictionary and serialize it to JSON. They sign version + appid + JSON +
 * key with SHA-256, add version, appid and the signature to the address as query parameters, and
 * post the same JSON through HttpTools with a client certificate. Both return
 * WU_ROOT/BODY/RETURN_DATA, holding return_code SUCCESS or FAIL and the service message.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Xml.Serialization;
using Utils;
using Common;
using NORVADEX.Pay.EvroLin.NoPay;

namespace NORVADEX.Pay.EvroLin.Cashsell
{
    /// <summary>
    /// 现售
    /// </summary>
    public class CashsellMain
    {
        /// <summary>
        /// Starts as the service base address; each Pay or Refund call replaces it with the full
        /// request address, including the path and query string.
        /// </summary>
        private string url;

        private string version;

        private string appid;

        private string key;

        private string storeAddress;

        private string storeName;

        private string cerName;

        private string cerPassWord;

        /// <summary>
        /// Optional JSON array of organ and storeName pairs, used to pick the store name for each
        /// request.
        /// </summary>
        private string organInfo;

        /// <summary>
        /// Parameters of the most recent request; because the dictionary is sorted, its key order
        /// fixes the JSON text that is both signed and posted.
        /// </summary>
        private SortedDictionary<string, string> dictionary;

        /// <summary>
        /// 获取所用到的数据按，路径
        /// </summary>
        /// <param name="filename"></param>
        public CashsellMain(string filename)
        {
            XElement conf = null;
            try
            {
                // Decrypts the config file using the value of GetSystemInfo.GetMacAddress as the
                // key; if this throws, the constructor returns and every field stays null.
                conf = FileEncrypt.DecryptFile(filename, GetSystemInfo.GetMacAddress());
            }
            catch (Exception e)
            {
                return;
            }
            // All eight required elements must exist and be non-blank after trimming; if any check
            // fails, none of the fields are assigned.
            if (conf.Element("url") == null || string.IsNullOrEmpty(conf.Element("url").Value.Trim())
                || conf.Element("version") == null || string.IsNullOrEmpty(conf.Element("version").Value.Trim())
                || conf.Element("appid") == null || string.IsNullOrEmpty(conf.Element("appid").Value.Trim())
                || conf.Element("key") == null || string.IsNullOrEmpty(conf.Element("key").Value.Trim())
                || conf.Element("storeAddress") == null || string.IsNullOrEmpty(conf.Element("storeAddress").Value.Trim())
                || conf.Element("storeName") == null || string.IsNullOrEmpty(conf.Element("storeName").Value.Trim())
                || conf.Element("cerName") == null || string.IsNullOrEmpty(conf.Element("cerName").Value.Trim())
                || conf.Element("cerPassWord") == null || string.IsNullOrEmpty(conf.Element("cerPassWord").Value.Trim()))
            {
                return;
            }
            url = conf.Element("url").Value.Trim();
            version = conf.Element("version").Value.Trim();
            appid = conf.Element("appid").Value.Trim();
            key = conf.Element("key").Value.Trim();
            storeAddress = conf.Element("storeAddress").Value.Trim();
            storeName = conf.Element("storeName").Value.Trim();
            cerName = conf.Element("cerName").Value.Trim();
            cerPassWord = conf.Element("cerPassWord").Value.Trim();
            // organInfo is optional and stays null when it is absent or blank.
            if (conf.Element("organInfo") != null &&
                !string.IsNullOrEmpty(conf.Element("organInfo").Value.Trim()))
            {
                organInfo = conf.Element("organInfo").Value.Trim();
            }
            return;
        }
        /// <summary>
        /// 现售
        /// </summary>
        /// <param name="orderNo"></param>
        /// <param name="qrCode"></param>
        /// <param name="totalAmount"></param>
        /// <param name="storeId"></param>
        /// <param name="stationId"></param>
        /// <returns></returns>
        public XmlDocument Pay(string orderNo, string qrCode, long totalAmount, string storeId, string stationId)
        {
            #region 获取门店名称

            try
            {
                 // Looks up the store name for storeId. If organInfo is null, is not valid JSON,
                 // or has no matching organ, the exception is swallowed and storeName keeps its
                 // current value.
                 var nd = JsonConvert.DeserializeObject<List<organInfo>>(organInfo).Where(p => p.organ == storeId).FirstOrDefault();
                var res = nd.storeName;
                if (!string.IsNullOrEmpty(res))  storeName = res;

            }
            catch (Exception ex)
            {
            }

            #endregion

            #region 组织返回参数

            XDocument resultDoc = null;

            // Response skeleton: RETURN_DATA sits under BODY next to an empty HEAD, and the
            // outcome elements are added to it further down.
            resultDoc = XDocument.Parse(
                "<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");

            XElement ResultElement = new XElement("RETURN_DATA");

            resultDoc.Root.Add(new XElement("BODY", ResultElement));

            #endregion
            dictionary = new SortedDictionary<string, string>();
            dictionary.Add("orderNo", orderNo);
            dictionary.Add("qrCode", qrCode);
            // totalAmount is in hundredths and is sent as a decimal string in the current culture:
            // 1234 gives "12.34" and 1200 gives "12". The amount entry repeats the same value.
            dictionary.Add("totalAmount", (Convert.ToDouble(totalAmount) / 100).ToString());
            dictionary.Add("amount", (Convert.ToDouble(totalAmount) / 100).ToString());
            // balance is sent as "0" on every call.
            dictionary.Add("balance", 0.ToString());
            dictionary.Add("storeId", storeId);
            dictionary.Add("storeAddress", storeAddress);
            dictionary.Add("storeName", storeName);
            dictionary.Add("stationId", stationId);
            // transTime carries the date only, with no time of day.
            dictionary.Add("transTime", System.DateTime.Now.ToString("yyyy-MM-dd"));
            

            Submit.Log("CashsellPayLog", JsonConvert.SerializeObject(dictionary));


            // The signed text must match the posted body exactly; both come from serializing the
            // same dictionary, whose sorted keys give a stable order.
            string sha256Value = GetSHA256hash(this.version + this.appid + JsonConvert.SerializeObject(dictionary) + this.key, string.Empty);
            // The path is appended to the stored address and the result is written back to url,
            // with version, appid and sign as query parameters.
            url = string.Format("{0}?version={1}&appid={2}&sign={3}", url + "/card/balance/cashcardConsume", version, appid, sha256Value);
            

            Submit.Log("CashsellPayLog", "request-----" +orderNo+"----"+ JsonConvert.SerializeObject(dictionary));


            // apiUrl is empty, so url is used as given. The certificate file is looked up in the
            // application base directory and loaded because isLoadCert is true.
            string result = new HttpTools(AppDomain.CurrentDomain.BaseDirectory + cerName, cerPassWord, "", "", "", 0).CreateHttpPost(url, JsonConvert.SerializeObject(dictionary), true);

            Submit.Log("CashsellPayLog", "response-----" + orderNo+ "----" + JsonConvert.SerializeObject(result));

            // On a transport failure HttpTools returns JSON with rescode and resmsg. These have no
            // matching properties here, so code and msg stay null and the FAIL branch runs.
            CashsellResponse cashsellResponse = JsonConvert.DeserializeObject<CashsellResponse>(result);

            // Only a code of "0" counts as success; pay_nd echoes the caller's orderNo.
            if (cashsellResponse.code == "0")
            {
                ResultElement.Add(new XElement("return_code", "SUCCESS"));
                ResultElement.Add(new XElement("pay_nd", orderNo));
                ResultElement.Add(new XElement("MESSAGE", cashsellResponse.msg));

                var xmldoc = new XmlDocument();
                // The XDocument is turned into an XmlDocument by reparsing its text.
                xmldoc.LoadXml(resultDoc.ToString());

                return xmldoc;

            }
            else
            {

                // A failure result carries no pay_nd element.
                ResultElement.Add(new XElement("return_code", "FAIL"));

                ResultElement.Add(new XElement("MESSAGE", cashsellResponse.msg));
                var xmldoc = new XmlDocument();

                xmldoc.LoadXml(resultDoc.ToString());

                return xmldoc;

            }

        }

        /// <summary>
        /// 现售
        /// </summary>
        /// <param name="refundNo"></param>
        /// <param name="orderNo"></param>
        /// <param name="totalAmount"></param>
        /// <param name="organ"></param>
        /// <param name="stationId"></param>
        /// <param name="Reason"></param>
        /// <returns></returns>
        public XmlDocument Refund(string refundNo, string order_id, string orderNo, long totalAmount, string organ, string stationId, string Reason)
        {
            #region 获取门店名称

            try
            {
                // Same store name lookup as Pay, keyed by organ.
                var nd = JsonConvert.DeserializeObject<List<organInfo>>(organInfo).Where(p => p.organ == organ).FirstOrDefault();
                var res = nd.storeName;
                if (!string.IsNullOrEmpty(res))  storeName = res;

            }
            catch (Exception ex)
            {
            }

            #endregion

            #region 组织返回参数

            XDocument resultDoc = null;

            resultDoc = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement ResultElement = new XElement("RETURN_DATA");
            resultDoc.Root.Add(new XElement("BODY", ResultElement));

            #endregion

            // Refund sends no qrCode, totalAmount, balance, storeAddress or transTime; the reason
            // goes under refundReason.
            dictionary = new SortedDictionary<string, string>();

            dictionary.Add("refundNo", refundNo);
            dictionary.Add("orderNo", orderNo);
            // Same hundredths-to-decimal conversion as Pay, so 500 gives "5".
            dictionary.Add("amount", (Convert.ToDouble(totalAmount) / 100).ToString());
            dictionary.Add("storeId", organ);
            dictionary.Add("storeName", storeName);
            dictionary.Add("stationId", stationId);
            dictionary.Add("refundReason", Reason);

            Submit.Log("CashsellRefundLog", JsonConvert.SerializeObject(dictionary));


            // Signed the same way as Pay, so the JSON serialized here must stay identical to the
            // body posted two lines below.
            string sha256Value = GetSHA256hash(this.version + this.appid + JsonConvert.SerializeObject(dictionary) + this.key, string.Empty);
            this.url = string.Format("{0}?version={1}&appid={2}&sign={3}", this.url + "/card/balance/cashCancel", this.version, this.appid, sha256Value);
            string result = new HttpTools(AppDomain.CurrentDomain.BaseDirectory + cerName, cerPassWord, "", "", "", 0).CreateHttpPost(url, JsonConvert.SerializeObject(dictionary), true);

            // The raw reply is logged here, whereas Pay logs it re-serialized as a JSON string.
            Submit.Log("CashsellRefundLog", result);


            CashsellResponse cashsellResponse = JsonConvert.DeserializeObject<CashsellResponse>(result);

            // Success again requires code "0"; the reply elements match Pay's apart from pay_nd.
            if (cashsellResponse.code == "0")
            {
                ResultElement.Add(new XElement("return_code", "SUCCESS"));
                ResultElement.Add(new XElement("MESSAGE", cashsellResponse.msg));

                var xmldoc = new XmlDocument();
                xmldoc.LoadXml(resultDoc.ToString());
                return xmldoc;

            }
            else
            {

                ResultElement.Add(new XElement("return_code", "FAIL"));

                ResultElement.Add(new XElement("MESSAGE", cashsellResponse.msg));

                var xmldoc = new XmlDocument();

                xmldoc.LoadXml(resultDoc.ToString());

                return xmldoc;

            }
        }
        

        private string GetSign(SortedDictionary<string, string> sortdic, string key)
        {
            StringBuilder sb = new StringBuilder();
            SortedDictionary<string, string> newdictionary = new SortedDictionary<string, string>();
            foreach (var dic in sortdic)
            {
                newdictionary.Add(dic.Key, dic.Value);
            }
            newdictionary.Add("version", version);
            newdictionary.Add("appid", appid);
            foreach (var newDic in newdictionary)
            {
                sb.Append(string.Format("{0}&", newDic.Value));

            }
            sb.Remove(sb.Length - 1, 1);
            sb.Append(key);

            return GetSHA256hash(sb.ToString(), string.Empty);

        }

        /// <summary>
        /// Hashes the UTF-8 bytes of input and returns the 32-byte digest as 64 lowercase hex
        /// characters, with BitConverter's dashes removed.
        /// </summary>
        private string GetSHA256hash(string input, string _input_charset)
        {
            byte[] rawBytes = Encoding.UTF8.GetBytes(input);
            SHA256Managed sha256 = new SHA256Managed();
            sha256.ComputeHash(rawBytes);
            byte[] digestBytes = sha256.Hash;
            sha256.Clear();
            return BitConverter.ToString(digestBytes).Replace("-", "").ToLower();
        }
    }
    /// <summary>
    /// Deserialized reply of the service; Pay and Refund read only code and msg.
    /// </summary>
    public class CashsellResponse
    {
        public string code { get; set; }

        public string msg { get; set; }

        public string responseTime { get; set; }

        public string openid { get; set; }

        public string balance { get; set; }

        public string cardName { get; set; }

        public string cardId { get; set; }

        public string cardCode { get; set; }
    }

    /// <summary>
    /// One entry of the organInfo JSON array, matching an organ identifier to a store name.
    /// </summary>
    public class organInfo
    {
        public string organ { get; set; }

        public string storeName { get; set; }
    }

}
