/*
 * Holds a pid, an appauthtoken and an integer proportion as three settable properties, with no
 * logic of its own.
 */
namespace NORVADEX.Business.Pay.API.AlipayComV2
{
    public class ManyAct
    {
        public string pid { get; set; }

        public string appauthtoken { get; set; }

        public int proportion { get; set; }
    }
}
