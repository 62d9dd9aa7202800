/*
 * Helpers for plain HTTP calls: ParseDictionary turns sorted parameters into a URL-encoded query
 * string, and HttpGet issues a GET and returns the body as UTF-8 text, with its timeout taken from
 * configuration.
 */
using System;
using System.Text;
using System.Net;
using System.IO;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Web;

namespace NORVADEX.Pay.EvroLin.Cynelin
{
    public class CynelinHelper
    {
        /// <summary>
        /// 解析字典为以键值对组成字符串，加&隔开
        /// </summary>
        /// <param name="params"></param>
        /// <returns></returns>
        public static string ParseDictionary(SortedDictionary<string, string> @params)
        {
            // Keys come out in the SortedDictionary's key order, null or empty values are dropped,
            // and only values are URL-encoded, so {a:"1", b:"", c:"x y"} gives "a=1&c=x+y".
            string postData = string.Empty;
            if (@params.Count == 0)
            {
                return postData;
            }
            else
            {
                foreach (string key in @params.Keys)
                {
                    if (!string.IsNullOrEmpty(@params[key]))
                    {
                        postData += key + "=" + HttpUtility.UrlEncode(@params[key]) + "&";
                    }
                }
                postData = postData.TrimEnd('&');
                return postData;
            }
        }

        public static string HttpGet(string Url, string parms)
        {
            // A non-empty parms is appended after a slash, and an empty one leaves Url unchanged.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url + (parms == "" ? "" : "/") + parms);
            // Timeout is read in seconds from the TimeOut app setting; a missing or non-numeric
            // value keeps 20, which becomes 20000 ms.
            int timeOut = 20;
            try
            {
                timeOut = int.Parse(System.Configuration.ConfigurationManager.AppSettings.Get("TimeOut"));
            }
            catch { }
            request.Timeout = timeOut * 1000;
            request.Method = "GET";
            request.ContentType = "application/json";
            Stream stream = ((HttpWebResponse)request.GetResponse()).GetResponseStream();
            StreamReader reader = new StreamReader(stream, Encoding.GetEncoding("utf-8"));
            string result = reader.ReadToEnd();
            reader.Close();
            stream.Close();
            return result;
        }
    }
}
