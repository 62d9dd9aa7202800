/*
 * Carries a card number and its password as two settable strings, with no checks on either.
 */
namespace NORVADEX.Pay.EvroLin.HXTPay
{
    public class CardInfo
    {
        public string cardNo { get; set; }
        public string password { get; set; }
    }
}
