/*
 * Plain data classes in which every scalar field is a string and every collection is a List.
 * Amounts, dates and codes therefore need parsing before any arithmetic or comparison. CardRoot
 * nests an Info, which holds a list of CardDataItem. QueryRoot is a single flat level that carries
 * its own list of QueryCardDataItem. Fields named code and msg appear at more than one level, so a
 * reader must choose which level's code to check. None of the classes holds any logic or
 * validation.
 */
using System.Collections.Generic;

namespace NORVADEX.Pay.EvroLin.UNBankMerchant
{
    public class CardDataItem
    {
        public string balancePoints { get; set; }
        public string billNo { get; set; }
        public string cardBalance { get; set; }
        public string cardNo { get; set; }
        public string club { get; set; }
        public string code { get; set; }
        public string expiryDate { get; set; }
        public List<string> hkCardTxns { get; set; }
        public string msg { get; set; }
        public string payMoney { get; set; }
        public string points { get; set; }
        public string terminal { get; set; }
        public string txndate { get; set; }
        public string txnid { get; set; }
        public string txntime { get; set; }
    }

    public class Info
    {
        public List<CardDataItem> cardData { get; set; }
        public string code { get; set; }
        public string msg { get; set; }
        public string orderAmount { get; set; }
        public string orderId { get; set; }
        public string payAmount { get; set; }
        public string txnDate { get; set; }
        public string txnId { get; set; }
        public string txnTime { get; set; }
    }

    /// <summary>
    /// Outer level of the card result: its own code, msg and status sit beside a nested Info that
    /// carries the order amounts and per-card entries.
    /// </summary>
    public class CardRoot
    {
        public string code { get; set; }
        public Info info { get; set; }
        public string msg { get; set; }
        public string status { get; set; }
    }
    public class QueryCardDataItem
    {
        public string cardNo { get; set; }
        public List<string> hkCardTxns { get; set; }
        public string payMoney { get; set; }
        public string points { get; set; }
        public string preTxnId { get; set; }
        public string terminal { get; set; }
    }

    /// <summary>
    /// Flat shape used for query results: order and transaction fields sit beside the per-card list
    /// instead of under a nested Info.
    /// </summary>
    public class QueryRoot
    {
        public List<QueryCardDataItem> cardData { get; set; }
        public string code { get; set; }
        public string merId { get; set; }
        public string msg { get; set; }
        public string orderAmount { get; set; }
        public string orderId { get; set; }
        public string payAmount { get; set; }
        public string status { get; set; }
        public string txnDate { get; set; }
        public string txnId { get; set; }
        public string txnTime { get; set; }
    }
}
