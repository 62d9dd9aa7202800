/*
 * Builds the signature for WeiZhong requests. ToUrl joins the sorted, non-empty parameters as
 * key=value pairs, and MakeSign appends "&key=" with a key, then returns the uppercase MD5 hex of
 * the UTF-8 text. BaiduWallet.WeiZhongPay calls the two-argument overload.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace NORVADEX.Pay.EvroLin.WeiZhongPay
{
    public class WXMD5
    {
        private SortedDictionary<string, object> m_values = new SortedDictionary<string, object>();

        /// <summary>   
        /// Md5签名  
        /// </summary>   
        public static String MakeSign(SortedDictionary<string, object> m_values)
        {
            //转url格式  
            string str = ToUrl(m_values);
            //在string后加入API KEY  
            str += "&key=" + "YOUR_API_KEY";
            //MD5加密  
            var md5 = MD5.Create();
            var bs = md5.ComputeHash(Encoding.UTF8.GetBytes(str));
            var sb = new StringBuilder();
            foreach (byte b in bs)
            {
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString().ToUpper();

        }
        /// <summary>   
        /// Md5签名  
        /// </summary>   
        public static String MakeSign(SortedDictionary<string, object> m_values,string workkey)
        {
            //转url格式  
            string str = ToUrl(m_values);
            //在string后加入API KEY  
            str += "&key=" + workkey;
            //MD5加密  
            var md5 = MD5.Create();
            // With {auth_code: A, cashid: C} and key K, the hashed text is
            // "auth_code=A&cashid=C&key=K"; if every value is empty, it is just "&key=K".
            var bs = md5.ComputeHash(Encoding.UTF8.GetBytes(str));
            var sb = new StringBuilder();
            foreach (byte b in bs)
            {
                sb.Append(b.ToString("x2"));
            }
            // "x2" gives lowercase pairs, and ToUpper makes the 32-character result uppercase.
            return sb.ToString().ToUpper();

        }

        /// <summary>  
        /// 格式化参数格式化成url参数 
        /// </summary>  
        public static string ToUrl(SortedDictionary<string, object> m_values)
        {
            string buff = "";
            foreach (KeyValuePair<string, object> pair in m_values)
            {
                if (pair.Value == null)
                {
                    // A null value stops signing with an exception instead of being skipped.
                    throw new Exception("签名内部含有值为null的字段!");
                }
                // sign is left out of its own input and empty-string values are dropped; the pairs
                // keep the SortedDictionary order.
                if (pair.Key != "sign" && pair.Value.ToString() != "")
                {
                    buff += pair.Key + "=" + pair.Value + "&";
                }
            }
            // Removes the trailing '&' left by the loop.
            buff = buff.Trim('&');
            return buff;
        }
    }
}
