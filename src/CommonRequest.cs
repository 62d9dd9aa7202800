/*
 * Sends an HTTP request and returns the response body as text, decoded with the encoding named by
 * coding. For GET, para is appended straight to url. For POST, para is sent as a form-urlencoded
 * body with a 20-second timeout. Exceptions are logged with their inner message. After a failure,
 * GET returns the exception message, while POST returns whatever had been read, normally an empty
 * string.
 */
using System;
using System.Net;
using System.IO;
using System.Xml.Serialization;
using System.Text;
using System.Data;

public class CommonRequest
{
    /// <summary>
    /// 从指定URL请求接口
    /// </summary>
    /// <param name="url">调用通用支付平台接口的URI，如：http://yeepay.com/service/interface </param>
    /// <param name="para">请求串</param>
    /// <param name="method">get 或 post，默认为get</param>
    /// <param name="coding">UTF-8 或 GBK，默认为UTF-8</param>
    /// <returns></returns>
    public static string SendRequest(string url, string para, string method = "GET",string coding="UTF-8")
    {
        string strReturn = "";
        // A missing url yields null, which differs from the empty string returned for an
        // unrecognised method.
        if (url == null || url == "")
        {
            return null;
        }

        // An empty method falls back to GET. The ToUpper comparisons make the method
        // case-insensitive, and any other verb skips both branches and returns "".
        if (method == null || method == "")
        {
            method = "GET";
        }

        //发送请求串
        if (method.ToUpper() == "GET")
        { //get方式

            StreamReader srResponser = null;
            try
            {
                // No separator is added, so the caller must supply it, e.g. para = "?a=1&b=2".
                WebRequest httpRequest = WebRequest.Create(url + para);//GET方式提交的URL
                httpRequest.Method = "GET";
                srResponser = new StreamReader(httpRequest.GetResponse().GetResponseStream(), Encoding.GetEncoding(coding));
                strReturn = srResponser.ReadToEnd();
            }
            catch (Exception e)
            {
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Ysepay", "http请求异常:" + e.Message + e.InnerException?.Message);
                // The exception text is returned in place of a response body.
                return  e.Message ;
            }
            finally
            {
                if (srResponser != null) { srResponser.Dispose(); srResponser.Close(); }
            }
        }

        //用post方式发送
        if (method.ToUpper() == "POST")
        {
            StreamReader srPost = null;
            try
            {
                HttpWebRequest httpPost = ((HttpWebRequest)WebRequest.Create(url));
                httpPost.Method = "POST";
                httpPost.ContentType = "application/x-www-form-urlencoded";
                // 20000 ms applies to both GetRequestStream and GetResponse.
                httpPost.Timeout = 20000;
                // ContentLength must be the encoded byte count, not the character count. One
                // Chinese character takes two bytes in GBK and three in UTF-8.
                byte[] bytes = Encoding.GetEncoding(coding).GetBytes(para);//即将POST提交的数据 编码到byte[] bytes
                httpPost.ContentLength = bytes.Length;
                Stream reqStream = httpPost.GetRequestStream();
                reqStream.Write(bytes, 0, bytes.Length); //把数据put提交到Stream
                using (WebResponse response = httpPost.GetResponse())
                {
                    srPost = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding(coding));
                    strReturn = srPost.ReadToEnd();
                }
                reqStream.Dispose();
                reqStream.Close();
                httpPost.Abort();
            }
            catch (Exception e)
            {
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Ysepay", "http请求异常:" + e.Message + e.InnerException?.Message);
                // strReturn is still "" unless the body had been fully read before the failure.
                return strReturn;
            }
            finally
            {
                if (srPost != null) { srPost.Dispose(); srPost.Close(); }
            }
        }
        return strReturn;
    }



}
