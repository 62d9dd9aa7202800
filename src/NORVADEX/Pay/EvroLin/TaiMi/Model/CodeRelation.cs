/*
 * A data record pairing a Code with ShopNum and MachineNum values, with no behaviour.
 */
namespace NORVADEX.Pay.EvroLin.TaiMi.Model
{
    public class CodeRelation
    {
        /// <summary>
        /// 名称
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 子商户号
        /// </summary>
        public string ShopNum { get; set; }

        public string MachineNum { get; set; }
    }
}
