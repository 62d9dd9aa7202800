/*
 * Holds a code paired with a poi_id, both as plain strings.
 */
namespace NORVADEX.Pay.EvroLin.Witeoff.Model
{
    public class CodeRelation
    {
        public string Code { get; set; }
        public string poi_id { get; set; }
    }

}
