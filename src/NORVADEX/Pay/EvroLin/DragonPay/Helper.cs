/*
 * Declares an empty Helper class with only a parameterless constructor.
 */
namespace NORVADEX.Pay.EvroLin.DragonPay
{
   public class Helper
    {
        public Helper()
        {

        }
    }
}
