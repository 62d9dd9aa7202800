/*
 * Plain property bags with no behaviour: ResultInfo, and PayResult with its nested PayNumber,
 * shape flat result records, while Entities only groups two further nested classes, Config and
 * MerInfo. Apart from PayResult.data, which holds a PayNumber, every property is a string. Any
 * amount, time or status value is therefore carried as text and has to be parsed by whatever code
 * reads it.
 */
namespace NORVADEX.Pay.EvroLin.YouBabePay
{
    public class ResultInfo
    {
        public string company { get; set; }
        public string payment { get; set; }
        public string return_code { get; set; }
        public string return_msg { get; set; }
        public string pay_nd { get; set; }
        public string order_id { get; set; }
    }
    public class PayResult
    {
        public string sign { get; set; }
        public string code { get; set; }
        public string msg { get; set; }
        /// <summary>
        /// Nests the detail record one level below sign, code and msg, so reading a detail field
        /// means going through data, which stays null when nothing was assigned.
        /// </summary>
        public PayNumber data { get; set; }
    }
    public class PayNumber
    {
        public string tradeNo { get; set; }
        public string payTime { get; set; }
        public string prdOrdNo { get; set; }
        public string status { get; set; }
        public string msg { get; set; }
        public string ordAmt { get; set; }
        public string refNo { get; set; }
        public string amt { get; set; }
        public string refTime { get; set; }
    }
    public class Entities
    {
        /// <summary>
        /// A nested class, so code outside refers to it as Entities.Config; the same holds for
        /// MerInfo.
        /// </summary>
        public class Config
        {
            public string Url { get; set; }
            public string Merno { get; set; }
            public string Key { get; set; }
            public string Callbackurl { get; set; }
            public string Mernos { get; set; }

            public string ChildMernos { get; set; }
            public string isacronym { get; set; }
        }
        public class MerInfo
        {
            public string organ { get; set; }
            public string merno { get; set; }
        }
    }
}
