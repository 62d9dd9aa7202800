/*
 * One store-to-merchant entry from the CodeRelation JSON list; Code is matched against rec_organ.
 */
namespace NORVADEX.Pay.EvroLin.Fuiou
{
    /// <summary>
    /// 门店与富友商户号、终端号对应关系
    /// </summary>
    public class CodeRelation
    {
        public string Code { get; set; }
        public string mchnt_cd { get; set; }
        public string term_id { get; set; }
    }
}
