/*
 * Plain classes that Newtonsoft.Json fills from the payment API's JSON replies and from the key
 * file's store list. Submit reads CreateResponse.Root after creating a payment, PayResponse with
 * OrderData after a result query, and RefundResponse with Data after both refund and cancel calls.
 * Under Json.NET's default matching, property names bind to JSON keys without regard to case.
 * Amounts stay strings and are copied unchanged into the output XML.
 */
using System.Collections.Generic;

namespace NORVADEX.Pay.EvroLin.DoraBao.Model
{
    public class CodeRelation
    {
        public string Code { get; set; }

        public string ShopNum { get; set; }

        public string MachineNum { get; set; }
    }

    public class CreateResponse
    {
        public class Root
        {
            public Data data { get; set; }

            public string result { get; set; }
        }

        /// <summary>
        /// Inside CreateResponse this nested Data hides the top-level Data, so Root.data carries
        /// only message.
        /// </summary>
        public class Data
        {
            public string message { get; set; }
        }
    }

    public class Data
    {
        public string orderNum { get; set; }

        public string refundRequestNum { get; set; }

        public string bankRequestNum { get; set; }

        public string refundAmount { get; set; }

        public string errorCode { get; set; }

        public string errorMsg { get; set; }
    }

    public class RefundResponse
    {
        public Data data { get; set; }

        public string result { get; set; }
    }

    public class PayResponse
    {
        public OrderData data { get; set; }
        public string result { get; set; }
    }

    public class OrderData
    {
        public string bussinessType { get; set; }

        public string completeTime { get; set; }

        public string customerName { get; set; }

        public string orderAmount { get; set; }

        public string orderNum { get; set; }

        /// <summary>
        /// Submit reads only the first entry's payWay, and only to choose the payment label.
        /// </summary>
        public List<PayRecordList> payRecordList { get; set; }

        public string refundTime { get; set; }

        public string requestNum { get; set; }

        public string source { get; set; }

        public string status { get; set; }

        public string tradeFee { get; set; }

        public string type { get; set; }

        public string openId { get; set; }
    }

}
