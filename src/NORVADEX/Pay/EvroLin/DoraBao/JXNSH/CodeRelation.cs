/*
 * Holds one store code together with its shop number and machine number.
 */
namespace NORVADEX.Pay.EvroLin.DoraBao.JXNSH
{
    public class CodeRelation
    {
        public string Code { get; set; }

        public string ShopNum { get; set; }

        public string MachineNum { get; set; }
    }
}
