namespace NORVADEX.Pay.EvroLin.VellelixPosCard
{
        /// <summary>
        /// Payment request for a member-card sale: authorisation code, amount, register and store.
        /// Money is decimal, so amounts keep exact cents.
        /// </summary>
        public class CahePay
        {
            /// <summary>
            /// 支付授权码
            /// </summary>
            public string auth_code { get; set; }

            /// <summary>
            /// 支付金额
            /// </summary>
            public decimal money { get; set; }

            /// <summary>
            /// 支付收银机
            /// </summary>
            public string rec_device { get; set; }

            /// <summary>
            /// 支付门市
            /// </summary>
            public string devo { get; set; }

    }
}
