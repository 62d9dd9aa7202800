/*
 * Binds a native payment library through P/Invoke: one sequential ANSI struct of fixed-size inline
 * strings, plus five stdcall functions that each take that struct by reference with a URL and a
 * timeout. Callers fill the struct, and because it is passed by ref, the native side can write
 * response fields back into the same instance. Each ByValTStr field holds at most SizeConst minus
 * one characters, since the last slot is kept for the null terminator. For example, the amount
 * field fits 12 digits. Sign-in is the only call without a work-key argument, and the other four
 * calls take the key it returns as a plain string.
 */
using System.Runtime.InteropServices;

namespace NORVADEX.Pay.EvroLin.GRGBankingPay
{
    /// <summary>
    /// 广电运通收单接口（厂商 8583 报文库 GRGBankingPay.dll 的导出函数）。
    /// 报文组包、加密、通讯均在厂商库内完成：调用方填写 t8583，库按 URL 与超时（毫秒）收发，
    /// 返回 0 表示通讯完成，交易结果看 m_acRespCode，应答字段写回 t8583。
    /// </summary>
    public class Tools
    {
        /// <summary>
        /// All five imports share this name, so the library can be renamed in one place. The DLL is
        /// loaded on the first call to any import rather than when Tools is referenced. A missing
        /// library therefore shows up as an exception at that first call.
        /// </summary>
        private const string DllName = "GRGBankingPay.dll";

        /// <summary>
        /// 8583 报文字段
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct t8583
        {
            /// <summary>
            /// 交易金额（分，左补0至12位）
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 13)]
            public string m_acAmount;
            /// <summary>
            /// 终端号
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 17)]
            public string m_acTermCode;
            /// <summary>
            /// 付款码/平台流水
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 129)]
            public string m_acPrivate;
            /// <summary>
            /// 支付类型
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 65)]
            public string m_acDetail;
            /// <summary>
            /// 终端流水号（6位）
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 7)]
            public string m_acTraceSerial;
            /// <summary>
            /// 应答码，00 成功
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 3)]
            public string m_acRespCode;
            /// <summary>
            /// 附加数据（签到密钥/工作密钥）
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1025)]
            public string m_acAddition;
        }

        /// <summary>
        /// 签到，应答 m_acAddition 为工作密钥
        /// </summary>
        [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int iPostSignin(ref t8583 request, string url, int timeout);

        /// <summary>
        /// 付款码支付
        /// </summary>
        [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int iPostMicropay(ref t8583 request, string workKey, string url, int timeout);

        /// <summary>
        /// 订单查询
        /// </summary>
        [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int iPostOrderQuery(ref t8583 request, string workKey, string url, int timeout);

        /// <summary>
        /// 撤销（当笔冲正）
        /// </summary>
        [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int iPostRefund(ref t8583 request, string workKey, string url, int timeout);

        /// <summary>
        /// 退货
        /// </summary>
        [DllImport(DllName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int iPostRefundOther(ref t8583 request, string workKey, string url, int timeout);
    }
}
