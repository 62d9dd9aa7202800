/*
 * Holds a pairing of a code string with a device ID.
 */
namespace NORVADEX.Pay.EvroLin.XYNS.Model
{
    public class CodeRelation
    {
        public string Code { get; set; }
        public string DeviceID { get; set; }
    }
}
