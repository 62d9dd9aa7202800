/*
 * Forwards the current cancel request to the payment interface. Form and query-string values are
 * merged into an ordinal-sorted dictionary, company and area are forced to the constructor's
 * values, and the call goes to the method named by the request path.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Common;

namespace PayModel.Base
{
    /// <summary>
    /// 渠道撤销：把当前撤销请求（收银机传的参数）原样交给支付接口 PayUrl 上的同名方法
    /// </summary>
    public class SubmitChannelCancel
    {
        private readonly string area;
        private readonly string cpnId;

        public SubmitChannelCancel(string area, string cpnId)
        {
            this.area = area;
            this.cpnId = cpnId;
        }

        /// <summary>
        /// 转发撤销，返回支付接口的结果 XML
        /// </summary>
        public string ToChannelCancel()
        {
            // Needs HttpContext.Current, so this only works on a thread that is handling a
            // request.
            var request = HttpContext.Current.Request;
            var postdata = new SortedDictionary<string, string>(StringComparer.Ordinal);
            foreach (var source in new[] { request.Form, request.QueryString })
            {
                foreach (string key in source.AllKeys)
                {
                    // Form is read first, so a key present in both sources keeps the form value;
                    // empty keys are skipped.
                    if (!string.IsNullOrEmpty(key) && !postdata.ContainsKey(key))
                    {
                        postdata.Add(key, source[key]);
                    }
                }
            }
            postdata["cpnId"] = cpnId;
            postdata["area"] = area;
            // Cancel、Cancelpolling、CancelRefund：按调用的方法名转发
            string method = (request.PathInfo ?? "").Trim('/');
            return new HttpHander().HttpGet(postdata, string.IsNullOrEmpty(method) ? "Cancel" : method);
        }
    }
}
