/*
 * Posts a prepared XML body to a gateway URL and keeps the outcome in three fields that the
 * getters read back: response text, error message and HTTP status. setReqContent must be called
 * before call. Each call resets those fields first, so the getters always describe the latest
 * attempt only.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace NORVADEX.Pay.EvroLin.Comm.goods
{
    /// <summary>
    /// 威富通通讯：把XML报文POST到网关地址
    /// </summary>
    public class PayHttpClient
    {
        private string reqContent;
        private string url;
        private string resContent = "";
        private string errInfo = "";
        private int responseCode;

        /// <summary>
        /// 请求内容：url为网关地址，data为报文
        /// </summary>
        public void setReqContent(Dictionary<string, string> content)
        {
            // Both keys must be present, because the Dictionary indexer throws
            // KeyNotFoundException if "url" or "data" is missing.
            url = content["url"];
            reqContent = content["data"];
        }

        public string getResContent()
        {
            return resContent;
        }

        public string getErrInfo()
        {
            return errInfo;
        }

        public int getResponseCode()
        {
            return responseCode;
        }

        /// <summary>
        /// 发送请求，HTTP 200时返回true；超时取TimeOut配置（秒，默认20）
        /// </summary>
        public bool call()
        {
            resContent = "";
            errInfo = "";
            responseCode = 0;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                // If the TimeOut setting is missing or not numeric, int.Parse throws and the empty
                // catch absorbs it, leaving the 20-second default. For example, TimeOut=30 gives a
                // request timeout of 30000 ms.
                int timeOut = 20;
                try
                {
                    timeOut = int.Parse(System.Configuration.ConfigurationManager.AppSettings.Get("TimeOut"));
                }
                catch
                {
                }
                request.Timeout = timeOut * 1000;
                request.ContentType = "text/xml;charset=utf-8";
                // A null body is sent as zero bytes. ContentLength is set from the UTF-8 byte
                // count, not the character count, so multi-byte text is measured in bytes.
                byte[] data = Encoding.UTF8.GetBytes(reqContent ?? "");
                request.ContentLength = data.Length;
                using (Stream s = request.GetRequestStream())
                {
                    s.Write(data, 0, data.Length);
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    responseCode = (int)response.StatusCode;
                    resContent = sr.ReadToEnd();
                }
                // A status other than 200 that GetResponse returns without throwing still gives
                // false, while resContent holds the body.
                return responseCode == 200;
            }
            catch (WebException wex)
            {
                // Error statuses usually arrive as a WebException. When it carries an HTTP
                // response, its status code is kept, but its body is not read, so resContent stays
                // empty.
                if (wex.Response is HttpWebResponse r)
                {
                    responseCode = (int)r.StatusCode;
                }
                errInfo = wex.Message;
                return false;
            }
            catch (Exception ex)
            {
                errInfo = ex.Message;
                return false;
            }
        }
    }
}
