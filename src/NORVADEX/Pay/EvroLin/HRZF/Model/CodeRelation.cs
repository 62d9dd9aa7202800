/*
 * CodeRelation links a code to an external id and app id. refundRelation holds a refund's order,
 * merchant, amount and status as strings.
 */
namespace NORVADEX.Pay.EvroLin.HRZF.Model
{
    public class CodeRelation
    {
        public string Code { get; set; }

        public string externalId { get; set; }

        public string appid { get; set; }
    }
    public class refundRelation
    {
     
        public string orderNo { get; set; }
        public string merNo { get; set; }
        public string refundAmount { get; set; }
        public string status { get; set; }
    }
}
