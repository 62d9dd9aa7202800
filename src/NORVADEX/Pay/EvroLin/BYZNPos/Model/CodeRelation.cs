/*
 * Holds Code together with termId, merId and PublicKey as settable strings.
 */
namespace NORVADEX.Pay.EvroLin.BYZNPos.Model
{
    public class CodeRelation
    {

        public string Code { get; set; }

        public string termId { get; set; }

        public string merId { get; set; }

        public string PublicKey { get; set; }
    }
}
