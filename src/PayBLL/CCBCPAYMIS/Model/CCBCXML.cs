using System.Xml;
using System.Xml.XPath;

namespace PayBLL.CCBCPAYMIS.Model
{
    /// <summary>
    /// Result of one bank transaction call, filled from the response XML by the private readers
    /// below.
    /// </summary>
    public class CCBCXML
    {
        /// <summary>
        /// 出错本地提示
        /// </summary>
        public string status { get; set; }
        /// <summary>
        /// 操作成功的话就返回"0000000000"
        /// </summary>
        public string POS_RSP_CODE { get; set; }
        /// <summary>
        /// POS_RSP_CODE 代表交易状态
        /// </summary>
        public string desc { get; set; }
        /// <summary>
        /// 交易流水号
        /// </summary>
        public string CCB_Bsn_No { get; set; }
        /// <summary>
        /// 	交易类型
        /// </summary>
        public string S2P_TRANS_TYPE { get; set; }
        /// <summary>
        /// 	本次交易状态
        /// 　　	Y：已完成
        ///  　P：处理中
        ///  　N：交易失败
        /// </summary>
        public string Pos_Txn_Status { get; set; }
        /// <summary>
        /// 	返回主机交易状态
        /// 0：调用主机成功
        ///  1：调用主机失败
        ///  2：接口超时，交易未发出
        ///  3：接口超时，交易已发出
        ///  5：调用金丰主机失败
        /// </summary>
        public string Txn_Status { get; set; }
        /// <summary>
        /// 授权码
        /// </summary>
        public string Scn_Idr { get; set; }
        /// <summary>
        /// 账户扣款或冲正金额
        /// </summary>
        public string Ahn_TxnAmt { get; set; }
        /// <summary>
        /// 交易申请金额
        /// </summary>
        public string TxnAmt { get; set; }
        /// <summary>
        /// 查询结果 SUCCESS
        /// </summary>
        public string res { get; set; }
        /// <summary>
        /// 交易状态描述
        /// SUCCESS—支付成功
        /// REFUND—转入退款
        /// NOTPAY—未支付
        /// CLOSED—已关闭
        /// PAYERROR—支付失败(其他原因，如银行返回失败)
        /// </summary>
        public string trade_state_desc { get; set; }

        #region 获取xml节点数据

        /// <summary>
        /// 获取xml body节点数据
        /// </summary>
        /// <param name="xmlDocument"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private string GetXmlBodyNode(XmlDocument xmlDocument, string key)
        {
            // The path is absolute from the root, so a response with a different root or nesting
            // gives "".
            XmlNode xmlNode = xmlDocument.SelectSingleNode("/Transaction/Transaction_Body/response/" + key);
            // A missing node is returned as "" rather than null, so callers can compare strings
            // without null checks.
            return xmlNode == null ? "" : xmlNode.InnerText;
        }
        /// <summary>
        /// 获取xml header节点数据
        /// </summary>
        /// <param name="xmlDocument"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private string GetXmlHeaderNode(XmlDocument xmlDocument, string key)
        {
            // Header fields sit under tran_response, not under Transaction_Body.
            XmlNode xmlNode = xmlDocument.SelectSingleNode("/Transaction/Transaction_Header/tran_response/" + key);
            return xmlNode == null ? "" : xmlNode.InnerText;
        }
        /// <summary>
        /// 获取xml header节点数据
        /// </summary>
        /// <param name="xmlDocument"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private string GetXmlHeaderDETAIL_LISTSNode(XmlDocument xmlDocument, string key)
        {
            // SelectSingleNode returns only the first LIST, so with several detail rows only the
            // first is read.
            XmlNode xmlNode = xmlDocument.SelectSingleNode("/Transaction/Transaction_Header/tran_response/DETAIL_LISTS/LIST/" + key);
            return xmlNode == null ? "" : xmlNode.InnerText;
        }
        #endregion
    }
}
