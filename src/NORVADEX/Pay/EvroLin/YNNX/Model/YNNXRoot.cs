/*
 * Defines the JSON envelopes for the YNNX gateway: requests are wrapped under a request property,
 * and replies are read from a response property whose fields are all strings.
 */
namespace NORVADEX.Pay.EvroLin.YNNX.Model
{
    /// <summary>
    /// 请求报文外层：{"request":{...}}
    /// </summary>
    public class YNNXRequestRoot<T>
    {
        public YNNXRequestRoot(T request)
        {
            this.request = request;
        }

        /// <summary>
        /// The lowercase name is serialized unchanged, producing the "request" key.
        /// </summary>
        public T request { get; set; }
    }

    /// <summary>
    /// 应答报文外层：{"response":{...}}
    /// </summary>
    public class YNNXRoot
    {
        public YNNXResponse response { get; set; }
    }

    /// <summary>
    /// 应答：code 000000 为受理成功；state 0受理中，1成功，2失败，3已关闭
    /// </summary>
    public class YNNXResponse
    {
        public string code { get; set; }
        public string msg { get; set; }
        public string subMsg { get; set; }
        public string state { get; set; }
        public string orderId { get; set; }
        /// <summary>
        /// Submit converts this with Convert.ToDecimal without scaling; a missing value becomes 0.
        /// </summary>
        public string totalAmt { get; set; }
    }
}
