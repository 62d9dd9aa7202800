/*
 * Builds MD5 signatures for request parameters. Getsign has GetParamSrc sort the pairs by key and
 * join the non-empty ones as key=value with &. It then appends the key and returns the lowercase
 * hex MD5 of the UTF-8 text. GetMD5 hashes a string in a chosen encoding and returns uppercase
 * hex, and GetMd5 hex-encodes the MD5 of ASCII bytes through a nibble table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;

namespace NORVADEX.Pay.EvroLin.TFBankPay.Model
{
    public class SignHelper
    {
        public static string GetMD5(string encypStr, string charset = "UTF-8")
        {
            MD5CryptoServiceProvider m5 = new MD5CryptoServiceProvider();
            byte[] inputBye;
            try
            {  inputBye = Encoding.GetEncoding(charset).GetBytes(encypStr);
                
            }
            catch (Exception ex)
            { 
                // An unknown charset name makes GetEncoding throw, so the text is encoded as
                // GB2312 instead and the error is only printed to the console.
                inputBye = Encoding.GetEncoding("GB2312").GetBytes(encypStr);
                Console.WriteLine(ex);
            } 
            byte[] outputByte = m5.ComputeHash(inputBye);
            
            return BitConverter.ToString(outputByte).Replace("-", "").ToUpper();

        }



        /// <summary>
        /// 获取SIGN签名
        /// </summary>
        /// <param name="dic">参数列表（除掉sign_type、sign这对参数）</param>
        public static string Getsign(Dictionary<string, object> dic ,string key)
        {
            // The key follows the last pair with no separator: {b:"2", a:"1", sign:"x"} with key K
            // hashes "a=1&b=2K".
            var signStr = GetParamSrc(dic) + key;
            var sign = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(signStr)).Select(v => v.ToString("x2"));
            return String.Join("", sign).ToLower();
        }
        private static string GetParamSrc(Dictionary<String, object> paramsMap)
        {
            // Keys are ordered with the default string comparer, which is culture-aware rather
            // than ordinal.
            var vDic = paramsMap.OrderBy(objDic => objDic.Key);
            var buf = new StringBuilder();

            foreach (KeyValuePair<string, object> pair in vDic)
            {
                string key = pair.Key;
                // A null value gives a null string here, which the emptiness checks on the next line skip.
                string val = pair.Value?.ToString();

                // Pairs whose text is empty or the literal "null" are dropped, and so are sign and
                // sign_type.
                if (System.String.IsNullOrEmpty(val) == false && !"null".Equals(val) && null != val && !val.Equals(""))
                {
                    if (!key.Equals("sign") && !key.Equals("sign_type"))
                    {
                        buf.Append(key + "=" + val + "&");
                    }
                }
            }

            // Removes the trailing &. It needs at least one kept pair, since an empty buffer makes
            // Substring throw ArgumentOutOfRangeException.
            return buf.ToString().Substring(0, buf.ToString().Length - 1);

         
        }



      
        private string GetMd5(string sDataIn)
        {
            char[] hexDigits = {'0', '1', '2', '3', '4', '5', '6',
                '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F'};
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] bTemp = System.Text.Encoding.ASCII.GetBytes(sDataIn);
            byte[] md = md5.ComputeHash(bTemp);

            int j = md.Length;
            char[] str = new char[j * 2];
            int k = 0;
            for (int i = 0; i < j; i++)
            {
                byte byte0 = md[i];
                // High nibble first: byte 0xAB gives 'A' then 'B'.
                str[k++] = hexDigits[byte0 >> 4 & 0xf];
                str[k++] = hexDigits[byte0 & 0xf];
            }
            return new string(str);
        }
    }
}
