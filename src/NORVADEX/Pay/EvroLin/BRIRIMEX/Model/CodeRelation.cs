/*
 * Plain data classes for a payment service's replies: a top-level result with error code, message,
 * timestamp and signature, which nests a payment summary and the provider's original reply with
 * per-card details, plus shapes for query and refund results. No type has logic, and amounts,
 * times and codes are held as strings, except the card balance.
 */
using System.Collections.Generic;

namespace NORVADEX.Pay.EvroLin.BRIRIMEX.Model
{
   public class CodeRelation
    {
        public string orgid { get; set; }
        public string rec_device { get; set; }/*操作员*/
        public string termNo { get; set; }//网点

    }

    /// <summary>
    /// Shares its shape field for field with payResponsecard, so a change to one class does not
    /// carry over to the other.
    /// </summary>
    public class payResponse
    {
        //"errcode":"5008","errmsg":"消耗原交易失败","timestamp":"2017-07-28 20:42:10"
        public string errcode { get; set; }
        public string errmsg { get; set; }
        public string timestamp { get; set; }
        public string sign { get; set; }
        public PayresponseData response { get; set; }
        /// <summary>
        /// Carries the provider's own msg, code and info reply beside the summarised response, so
        /// card-level detail is read from info.cardData.
        /// </summary>
        public Payoriginal_responseData original_response { get; set; }
      
    }

    public class payResponsecard
    {
        //"errcode":"5008","errmsg":"消耗原交易失败","timestamp":"2017-07-28 20:42:10"
        public string errcode { get; set; }
        public string errmsg { get; set; }
        public string timestamp { get; set; }
        public string sign { get; set; }
        public PayresponseData response { get; set; }
        public Payoriginal_responseData original_response { get; set; }

    }

    public class PayresponseData
    {
        public string resume { get; set; }
        public string bank { get; set; }
        public string trade_id { get; set; }
        public string card_no { get; set; }
        public string total_amount { get; set; }
        public string pay_amount { get; set; }
        public string merchant_id { get; set; }
        public string terminal_id { get; set; }
        public string timestamp { get; set; }
        public string status { get; set; }
        public string balance { get; set; }
    }

    public class Payoriginal_responseData
    {
        public string msg { get; set; }
        public string code { get; set; }
        public PayinfoData info { get; set; }
    }

    public class PayinfoData
    {
        /// <summary>
        /// Has no initializer, so this list is null, not empty, when nothing sets it; check before
        /// iterating.
        /// </summary>
        public List<PaycardData> cardData { get; set; }
        public string amount { get; set; }
        public string billAmount { get; set; }
        public string orderNo { get; set; }
        public string txnTime { get; set; }
        public string txnDate { get; set; }
        public string txnId { get; set; }


    }

    public class PaycardData
    {
        public string expiryDate { get; set; }
        public string payMoney { get; set; }
        public string balancePoints { get; set; }
        /// <summary>
        /// Unlike the other money fields, which are strings, this is a decimal and is 0 when unset.
        /// </summary>
        public decimal cardBalance { get; set; }
        public string preTxnId { get; set; }
        public string activedDate { get; set; }
        public string terminal { get; set; }
        public string cardNo { get; set; }
        public string points { get; set; }
    }
    public class queryResponse
    {
        public string code { get; set; }
        public string msg { get; set; }
        /// <summary>
        /// Raw text kept beside the typed bizInfoModel below; nothing in these classes fills one
        /// from the other.
        /// </summary>
        public string bizInfo { get; set; }
        public bizInfo bizInfoModel { get; set; }
    }
    public class bizInfo
    {
        public string rspCode { get; set; }
        public string rspMsg { get; set; }
        public string chanlNo { get; set; }
        public string oldTxId { get; set; }
        public string endTime { get; set; }
        public string txAmt { get; set; }
    }

    /// <summary>
    /// Flat refund result combining the top-level code and msg with fields that bizInfo nests, plus
    /// the original sequence number and fee.
    /// </summary>
    public class refundRelation
    {
        public string code { get; set; }
        public string msg { get; set; }
        public string oldTxId { get; set; }
        public string endTime { get; set; }
        public string txAmt { get; set; }
        public string oldTxSeqNo { get; set; }
        public string feeAmt { get; set; }
    }
}
