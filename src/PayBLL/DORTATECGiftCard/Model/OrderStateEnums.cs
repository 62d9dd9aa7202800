/*
 * Lists order states with Chinese display text in Description attributes; the values jump from 4
 * to 9, so a failed order is 9, not 5.
 */
using System.ComponentModel;

namespace PayBLL.DORTATECGiftCard.Model
{
    /// <summary>
    ///     订单状态 0：订单生成 1：支付中 2：支付成功 3：退款中、4：退款成功 9：下单失败
    /// </summary>
    public enum OrderStateEnums
    {
        [Description("订单生成")]
        Created = 0,

        [Description("支付中")]
        ToBePayed = 1,

        [Description("支付成功")]
        Success = 2,

        [Description("退款中")]
        Refunding = 3,

        [Description("退款成功")]
        RefundSucces = 4,

        [Description("下单失败")]
        Failed = 9
    }
}
