/*
 * Pay result type that adds nothing to the inherited fields.
 */
namespace NORVADEX.Pay.EvroLin.QQPay.Model
{
    public class ResultPay : ResultBase
    {

    }
}
