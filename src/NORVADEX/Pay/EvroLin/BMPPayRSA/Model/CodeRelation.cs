/*
 * Plain data pairing a Code with an mch_id and terminal_id.
 */
namespace NORVADEX.Pay.EvroLin.BMPPayRSA.Model
{
    public class CodeRelation
    {
        public string Code { get; set; }
        public string mch_id { get; set; }
        public string terminal_id { get; set; }
    }
}
