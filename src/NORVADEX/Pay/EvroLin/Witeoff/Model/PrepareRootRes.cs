/*
 * Response shape for the ticket and ticket-search calls in Submit: result and msg at the top, then
 * a query with totals, groupNo, checkCode and a detailList. Each detail item describes one coupon
 * batch. Submit treats result 1 as success, and Inquire reads query.totalAmount as the settled
 * money.
 */
using System.Collections.Generic;

namespace NORVADEX.Pay.EvroLin.Witeoff.Model
{
    public class DetailItem
    {

        public int couponQty { get; set; }
        public string batchNo { get; set; }
        public string amount { get; set; }
        public string templateName { get; set; }
        public string returnCpnFlag { get; set; }
        public string couponType { get; set; }
        public string templateCode { get; set; }
    }

    public class DetailList
    {

        public List<DetailItem> detail { get; set; }
    }

    public class Query
    {

        public string totalAmount { get; set; }
        public string totalCouponQty { get; set; }
        public DetailList detailList { get; set; }
        public string groupNo { get; set; }
        public string checkCode { get; set; }
    }

    public class PrepareRootRes
    {

        public int result { get; set; }
        public string msg { get; set; }
        public Query query { get; set; }
        public string returnTime { get; set; }
    }

}
