/*
 * Reuses the XFPay submit logic for the 51 channel, passing channel labels to the base constructor
 * and offering a query that takes no query record.
 */
using System.Xml;
using NORVADEX.Pay.EvroLin.PayRecord;

namespace NORVADEX.Pay.EvroLin._51byodPay
{
    /// <summary>
    /// 51买单（刷卡支付、查询、退款）：与讯飞支付同一接口协议（配置、签名、报文、应答均相同），查询不带支付记录
    /// </summary>
    public class Submit : XFPay.Submit
    {
        public Submit(string filename) : base(filename, "51byodPay", "51买单", "51买单", "51买单", "51微信", "51支付宝")
        {
        }

        /// <summary>
        /// 查询
        /// </summary>
        public XmlDocument Inquire(string auth_type, string order_id, string pay_nd, string rec_organ)
        {
            // This null local only fills the base overload's ref parameter and is never returned.
            QueryRecord pr = null;
            return Inquire(auth_type, order_id, pay_nd, rec_organ, ref pr);
        }
    }
}
