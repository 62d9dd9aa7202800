/*
 * Holds a code, its receivables account and an appsecret value.
 */
namespace NORVADEX.Pay.EvroLin.MiYa
{
    public class CodeRelation
    {
        public string Code { get; set; }

        public string ReceivablesAccount { get; set; }

        public string appsecret { get; set; }
    }
}
