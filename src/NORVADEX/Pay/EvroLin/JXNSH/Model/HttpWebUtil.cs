using System;
using System.Collections.Generic;

namespace NORVADEX.Pay.EvroLin.JXNSH.Model
{
    public class HttpWebUtil
    {
        /// <summary>
        /// 以表单方式 POST, 返回应答原文
        /// </summary>
        /// <param name="url">请求地址</param>
        /// <param name="content">key=value&amp;... 报文</param>
        /// <param name="headers">附加请求头(可空)</param>
        public static string PostForEntity(string url, string content, Dictionary<string, string> headers)
        {
            return Common.HttpHelper.PostText(url, content, "application/x-www-form-urlencoded; charset=UTF-8", headers);
        }
    }
}
