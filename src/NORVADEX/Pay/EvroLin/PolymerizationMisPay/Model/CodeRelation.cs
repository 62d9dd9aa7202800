/*
 * Maps a store or register code to the merchant, terminal and institution codes used for it.
 */
namespace NORVADEX.Pay.EvroLin.PolymerizationMisPay.Model
{
    public class CodeRelation
    {
        /// <summary>
        /// 门店code或收银机code
        /// </summary>
        public string Code { get; set; }
        public string merCode { get; set; }
        public string terminalCode { get; set; }
        public string braCode { get; set; }
    }
}
