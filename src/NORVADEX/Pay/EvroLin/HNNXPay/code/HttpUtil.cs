using System.Collections.Generic;

namespace NORVADEX.Pay.EvroLin.HNNXPay.code
{
    public class HttpUtil
    {
        /// <summary>
        /// POST JSON 业务报文, 公共头放在 HTTP 请求头中, 返回应答原文
        /// </summary>
        public string HttpPost(string url, string body, Dictionary<string, string> header)
        {
            return Common.HttpHelper.PostText(url, body, "application/json; charset=UTF-8", header);
        }
    }
}
