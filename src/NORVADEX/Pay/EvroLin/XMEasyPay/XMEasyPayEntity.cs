/*
 * Defines the two data shapes for this gateway. PayRoot receives a gateway reply; callers parse
 * each reply as a JSON array and read only its first element. ResultInfo carries the outcome that
 * XMEasyPayTools.BuildResult turns into the XML string returned to callers.
 */
using System.Xml.Serialization;

namespace NORVADEX.Pay.EvroLin.XMEasyPay
{
    public class XMEasyPayEntity
    {
        /// <summary>
        /// Each property becomes one XML element in BuildResult, with return_msg written under the
        /// MESSAGE tag. Null or empty values are written as empty elements, so an unset field never
        /// causes an error.
        /// </summary>
        public class ResultInfo
        {
            public string return_code { get; set; }
            public string return_msg { get; set; }
            public string order_id { get; set; }
            public string pay_nd { get; set; }
            public string payment { get; set; }
            public string company { get; set; }
        }

        /// <summary>
        /// Json.NET binds these properties to reply keys by name. A responseCode of "00" is the
        /// only value that leads to signature checking. Pay and Refund branch on transResult, while
        /// Serch branches on transStatus.
        /// </summary>
        public class PayRoot
        {
            public string timeStamp { get; set; }
            public string responseCode { get; set; }
            public string noticeMessage { get; set; }
            public string responseErrorcode { get; set; }
            public string errorMsg { get; set; }


            public string orderId { get; set; }
            public string refundOrderId { get; set; }
            public string refundTransId { get; set; }
            /// <summary>
            /// 交易返回码 API错误码，固定字符串：S0000000
            /// </summary>
            public string resultCode { get; set; }
            /// <summary>
            /// 支付交易结果描述，展示给用户侧看的提示文本
            /// </summary>
            public string resultMsg { get; set; }
            public string spnsorSp { get; set; }
            public string tokenId { get; set; }
            public string transId { get; set; }
            /// <summary>
            /// 查询交易结果：1 处理中 2成功处理 3可能成功，需要轮询查询 4失败，可原单重涛  5失败，需要换单号重涛
            ///交易操作结果：1 同意退款 2 拒绝退款 3 拒绝交易
            /// </summary>
            public string transResult { get; set; }
            public string transStatus { get; set; }
            public string isFreeze { get; set; }
            public string consumerAccountName { get; set; }
            public string consumerAccountNo { get; set; }
            public string acquirerType { get; set; }
            public string merFundAmount { get; set; }
            public string fundAmount { get; set; }
        }
    }
}
