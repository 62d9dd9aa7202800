/*
 * Data holder with three settable string properties: orgid, rec_device and termNo.
 */
namespace NORVADEX.Pay.EvroLin.XYSQB
{
    public class CodeRelation
    {
        public string orgid { get; set; }
        public string rec_device { get; set; }
        public string termNo { get; set; }
    }
}
