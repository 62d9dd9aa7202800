/*
 * Plain data classes: a request with function, key and a free-form body dictionary, and a reply
 * with code, message and untyped data.
 */
using System.Collections.Generic;

namespace PayBLL.XYPay.code
{
    public class XYRequestModel
    {
        public string function { get; set; }
        public string key { get; set; }
        public Dictionary<string, object> body { get; set; }
    }
    public class RetrunModel {
        public string code { get; set; }
        public string message { get; set; }
        public object data { get; set; }
    }
    public class dataclas {
        /// <summary>
        /// Starts as an empty list, so it is never null unless it is replaced.
        /// </summary>
        public List<string> store_list { get; set; } = new List<string>();
    }
}
