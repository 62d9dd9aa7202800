/*
 * Carries transData and its signMsg as a pair of strings.
 */
namespace NORVADEX.Pay.EvroLin.BYZNPos.Model
{
    public class Response
    {
        public string transData { get; set; }
        public string signMsg { get; set; }
    }
}
