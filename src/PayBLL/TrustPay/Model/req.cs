/*
 * Empty request model class with no members in the TrustPay model namespace.
 */
namespace PayBLL.TrustPay.Model
{
    class req
    {
    }
}
