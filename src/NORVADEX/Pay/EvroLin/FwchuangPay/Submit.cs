/*
 * Uses the inherited gateway client unchanged for configuration, payment and refund, and adds a
 * query overload without a record argument that forwards a null record, so only the result
 * document is returned.
 */
using System.Xml;
using NORVADEX.Pay.EvroLin.PayRecord;

namespace NORVADEX.Pay.EvroLin.FwchuangPay
{
    /// <summary>
    /// 付呗（富汇付）通道：与 FshowsPay 同一开放平台协议（配置、签名、支付、退款均相同），查询不带支付记录
    /// </summary>
    public class Submit : FshowsPay.Submit
    {
        public Submit(string filename) : base(filename)
        {
        }

        /// <summary>
        /// 查询
        /// </summary>
        public XmlDocument Inquire(string auth_type, string order_id, string pay_nd, string rec_organ)
        {
            QueryRecord pr = null;
            return Inquire(auth_type, order_id, pay_nd, rec_organ, ref pr);
        }
    }
}
