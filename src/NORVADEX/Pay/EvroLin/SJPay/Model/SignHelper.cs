/*
 * Builds signing material: a lowercase hex SHA-256 digest of a UTF-8 string, and a key=value
 * string joined with ampersands from a sorted dictionary. HexString produces uppercase hex, which
 * SignSHA256 lowercases. ParseDictionary follows the dictionary's key order, so the same entries
 * always give the same string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace NORVADEX.Pay.EvroLin.SJPay.Model
{
   public  class SignHelper
    {

       #region SHA256加密算法
       /// <summary>
       /// SHA256函数
       /// </summary>
       /// <param name="str">原始字符串</param>
       /// <returns>SHA256加密后的字符串</returns>
       public static string SignSHA256(string key)
       {
           byte[] bytes;
           bytes = Encoding.GetEncoding("UTF-8").GetBytes(key);
           SHA256CryptoServiceProvider SHA256 = new SHA256CryptoServiceProvider();
           return HexString(SHA256.ComputeHash(bytes)).ToLower();
       }

       #endregion

       public static string HexString(byte[] baSrc)
       {

           if (baSrc == null)
           {
               // A null array gives an empty string rather than an exception.
               return "";
           }

           int nLen = baSrc.Length;
           StringBuilder oBuilder = new StringBuilder(nLen * 2);
           for (int i = 0; i < nLen; i++)
           {
               char ch;
               //取byte的高4位   
               byte b = (byte)((baSrc[i] & 0xf0) >> 4);
               // Nibbles 0–9 map to '0'–'9' and 10–15 map to 'A'–'F', so the byte 0xAB becomes
               // "AB".
               if (b < 10)
               {
                   ch = (char)(0x30 + b);
               }
               else
               {
                   ch = (char)(0x41 + b - 0xa);
               }
               oBuilder.Append(ch);
               //取byte的低4位   
               b = (byte)(baSrc[i] & 0xf);
               if (b < 10)
               {
                   ch = (char)(0x30 + b);
               }
               else
               {
                   ch = (char)(0x41 + b - 0xa);
               }
               oBuilder.Append(ch);
           }
           return oBuilder.ToString();
       }


       /// <summary>
       /// 将字典类型的数据拼接成字符串
       /// </summary>
       /// <param name="params"></param>
       /// <returns></returns>
       public static string ParseDictionary(SortedDictionary<string, object> @params)
       {
           string signParams = string.Empty;
           // An empty dictionary returns the empty string at once.
           if (@params.Count == 0)
               return signParams;

           foreach (string key in @params.Keys)
           {
               // An entry whose value is null or prints as empty is dropped, key included.
               if (@params[key] == null || string.IsNullOrEmpty(@params[key].ToString()))
                   continue;

               // For {a=1, b=null, c=x} the loop builds "a=1&c=x&".
               signParams += string.Format("{0}={1}&", key, @params[key]);
           }

           #region 去除最后的 &
           // Trimming turns "a=1&c=x&" into "a=1&c=x".
           signParams = signParams.TrimEnd('&');
           #endregion

           return signParams;
       }
    }
}
