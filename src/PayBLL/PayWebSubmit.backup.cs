using PayModel.Base;

namespace PayBLL
{
    public partial class PayWebSubmit : PayBase
    {
    }
}
