/*
 * Holds a card, its code and an integer expiry time.
 */
namespace PayBLL.IxdaNo.Model
{
    public class CardCode
    {
        public string card { get; set; }
        public string code { get; set; }
        public int expire_time { get; set; }
    }
}
