/*
 * Plain data holders for the CQRCB channel's responses: account statement, pay, query and refund
 * results, plus a record tying a code to device, branch, terminal, fee-unit and merchant
 * identifiers. Every member is a string auto-property with no logic, so amounts, times and codes
 * stay as text and any parsing or checking happens in the code that reads them. Several responses
 * carry a top-level code/msg pair, and a nested business payload may arrive as a raw string
 * (bizInfo).
 */
namespace NORVADEX.Pay.EvroLin.CQRCB.Model
{
    /// <summary>
    /// 对账返回对象
    /// </summary>
    public class AccountStatementResponse
    {

        public string code { get; set; }

        public string msg { get; set; }

        public string endTime { get; set; }

        /// <summary>
        /// 交易接口成功返回的信息
        /// </summary>
        public string bizInfo { get; set; }
    }
    /// <summary>
    /// 交易接口成功返回的信息
    /// </summary>
    public class bizInfoModel
    {
        public string bizMsg { get; set; }

    }
    /// <summary>
    /// Holds rspCode, rspMsg, attachFile and data as strings; bizInfoModel.bizMsg is itself a plain
    /// string, so no typed link exists between that class and this one.
    /// </summary>
    public class bizMsgModel
    {
        public string rspCode { get; set; }
        public string rspMsg { get; set; }
        public string attachFile { get; set; }

        public string data { get; set; }
    }
    public class CodeRelation
    {
        public string Code { get; set; }

        /// <summary>
        /// 设备节点号
        /// </summary>
        public string devcNo { get; set; }

        /// <summary>
        /// 交易网点编号
        /// </summary>
        public string loctnNo { get; set; }

        /// <summary>
        /// 终端号
        /// </summary>
        public string termNo { get; set; }

        /// <summary>
        /// 费用单位
        /// </summary>
        public string feeUnitCd { get; set; }

        /// <summary>
        /// 商户号
        /// </summary>
        public string appid { get; set; }
    }
    public class payResponse
    {

        public string code { get; set; }

        public string msg { get; set; }

        public string endTime { get; set; }

        public string oldTxId { get; set; }
    }
    public class queryResponse
    {

        public string code { get; set; }

        public string msg { get; set; }

        /// <summary>
        /// 交易接口成功返回的信息
        /// </summary>
        public string bizInfo { get; set; }

        /// <summary>
        /// The property is named bizInfoModel but its type is the bizInfo class below, not the
        /// bizInfoModel class; it is independent of the raw bizInfo string above, and nothing here
        /// fills one from the other.
        /// </summary>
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

    public class refundRelation
    {
        public string code { get; set; }
        public string msg { get; set; }

        public string oldTxId { get; set; }

        public string endTime { get; set; }

        /// <summary>
        /// txAmt and feeAmt are kept as text, so turning them into numbers is left to whoever reads
        /// this object.
        /// </summary>
        public string txAmt { get; set; }

        public string oldTxSeqNo { get; set; }

        public string feeAmt { get; set; }
    }
}
