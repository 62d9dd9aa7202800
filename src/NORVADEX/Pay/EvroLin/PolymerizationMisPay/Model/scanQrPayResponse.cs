/*
 * Holds a gateway reply's code, message and payment data; Submit reads its pay, refund and cancel
 * replies into it.
 */
using System;

namespace NORVADEX.Pay.EvroLin.PolymerizationMisPay.Model
{
    public class scanQrPayResponse
    {
        public String code { get; set; }
        public String msg { get; set; }
        /// <summary>
        /// 支付业务数据
        /// </summary>
        public scanQrPay data { get; set; }

    
    }
}
