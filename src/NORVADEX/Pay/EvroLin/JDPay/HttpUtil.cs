using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;

namespace NORVADEX.Pay.EvroLin.JDPay
{
    public class HttpUtil
    {
        public static string HttpPost(string url, string data, HttpClientHandler handler = null)
        {
            if (handler == null)
                handler = new HttpClientHandler();
            using (HttpClient client = new HttpClient(handler))
            {
                var stringContent = new StringContent(data);
                stringContent.Headers.ContentType = new MediaTypeWithQualityHeaderValue("application/json");
                var postTask = client.PostAsync(url, stringContent);
                postTask.Wait();
                var response = postTask.Result;

                response.EnsureSuccessStatusCode();//如果响应表明不成功，则抛出异常

                var responseTask = response.Content.ReadAsStringAsync();
                responseTask.Wait();
                return responseTask.Result;
            }
        }

        /// <summary>
        /// HttpGet的方式请求API
        /// </summary>
        /// <param name="Url"></param>
        /// <param name="timestamp"></param>
        /// <param name="accessKey"></param>
        /// <param name="token"></param>
        /// <param name="parms"></param>
        /// <returns></returns>
        public string HttpGet(string Url, string timestamp, string accessKey, string token, string parms)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url + (parms == "" ? "" : "/") + parms);
            int TimeOut = 20;
            try
            {
                TimeOut = int.Parse(System.Configuration.ConfigurationManager.AppSettings.Get("TimeOut"));
            }
            catch
            {
            }
            request.Timeout = TimeOut * 1000;
            request.Method = "GET";
            request.ContentType = "application/json";

            request.Headers["accessKey"] = accessKey;
            request.Headers["timestamp"] = timestamp;
            request.Headers["token"] = token;

            Stream stream = request.GetResponse().GetResponseStream();
            StreamReader streamReader = new StreamReader(stream, Encoding.GetEncoding("utf-8"));
            string strPage = streamReader.ReadToEnd();
            streamReader.Close();
            stream.Close();
            return strPage;
        }

        private void SetHeaderValue(WebHeaderCollection header, string name, string value)
        {
            var property = typeof(WebHeaderCollection).GetProperty("InnerCollection",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            if (property != null)
            {
                var collection = property.GetValue(header, null) as System.Collections.Specialized.NameValueCollection;
                collection[name] = value;
            }
        }

        /// <summary>时间戳</summary>
        /// <returns></returns>
        public string GetTimeStamp()
        {
            var timestamp = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds;
            return Convert.ToInt64(timestamp).ToString();
        }

        /// <summary> 获取请求的参数加密后的结果</summary>
        /// <returns></returns>
        public static string GetRequestParms(string merchantNo, string salt, string deskey, string systemId, SortedDictionary<string, string> parmss)
        {
            var md5Data = GetSign(parmss, salt);

            var def3Data = Security.UGetDes3EncryptStr(JsonConvert.SerializeObject(parmss), deskey);

            return JsonConvert.SerializeObject(new Model.PayRequest()
            {
                cipherJson = def3Data,
                merchantNo = merchantNo,
                sign = md5Data,
                systemId = systemId,
            });
        }

        /// <summary>
        /// 得到签名
        /// </summary>
        /// <param name="model">有序数组</param>
        /// <param name="secretKey">密钥</param>
        /// <returns></returns>
        public static string GetSign(SortedDictionary<string, string> model, string secretKey)
        {
            string str = string.Empty;
            foreach (KeyValuePair<string, string> item in model)
            {
                if (!string.IsNullOrEmpty(item.Value))
                {
                    str += string.Format("{0}={1}&", item.Key, item.Value.Trim('"'));
                }
            }
            str = str.Trim('&') + secretKey;
            return MD5Encrypt(str).ToLower();
        }


        /// <summary>
        /// 获得MD5值
        /// </summary>
        /// <param name="strText">字符串</param>
        /// <returns></returns>
        public static string MD5Encrypt(string strText)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();

            byte[] result = Encoding.UTF8.GetBytes(strText);

            result = md5.ComputeHash(result);

            md5.Clear();

            string sResult = "";

            for (int offset = 0; offset < result.Length; offset++)
            {
                sResult += Convert.ToString(result[offset], 16).PadLeft(2, '0');
            }
            return sResult.PadLeft(32, '0');
        }
    }
}
