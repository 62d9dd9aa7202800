using System;

namespace NORVADEX.Pay.EvroLin.KeeperClient
{
    //入参结构题定义
    public struct InputStruct
    {

        /// <summary>
        /// 【必填】
        /// 交易类型，定义见备注
        /// </summary>
        public string TransType { get; set; }
        /// <summary>
        /// 【必填】
        /// 交易金额
        /// </summary>
        public string TransAmount { get; set; }
        /// <summary>
        /// 【选填】
        /// 原交易系统跟踪号
        /// </summary>
        public string OldHostTrace { get; set; }
        /// <summary>
        /// 【选填】
        /// 原交易传输日期时间（MMDDhhmmss），只有撤销原交易才有必要填
        /// </summary>
        public string OldTransDate { get; set; }
        /// <summary>
        /// 【选填】
        /// 原交易授权码
        /// </summary>
        public string OldAuthNo { get; set; }
        /// <summary>
        /// 【必填】
        /// 交易流水号
        /// </summary>
        public string OutTradeNo { get; set; }
        /// <summary>
        /// 【必填】
        /// 收银台号
        /// </summary>
        public string CashPcNum { get; set; }
        /// <summary>
        /// 【必填】
        /// 操作员
        /// </summary>
        public string CashierNum { get; set; }
        /// <summary>
        /// 【必填】
        /// 二维码（由银联产生二维码字符串）
        /// </summary>
        public string QrCode { get; set; }
        /// <summary>
        /// 【选填】
        /// 扩展信息，退款时传退款单号
        /// </summary>
        public string MchtRefundNo { get; set; }
        /// <summary>
        /// 【选填】
        /// 参考系统参考号
        /// </summary>
        public string CposOrderId { get; set; }
        /// <summary>
        /// 【选填】
        /// 统一支付平台参考号
        /// </summary>
        public string ItpOrderId { get; set; }
        /// <summary>
        /// 【选填】
        /// 终端号
        /// </summary>
        public string Reserve { get; set; }

    }

    //出参结构体
    public struct OutStruct
    {
        /// <summary>
        /// 交易类型
        /// </summary>
        public string TransType { get; set; }
        /// <summary>
        /// 原交易类型
        /// </summary>
        public string OldTranType { get; set; }
        /// <summary>
        /// 卡有效期（YYMM）
        /// </summary>
        public string ExpDate { get; set; }
        /// <summary>
        /// 交易批次号
        /// </summary>
        public string BatchNum { get; set; }
        /// <summary>
        /// POS系统跟踪号
        /// </summary>
        public string PosTraceNum { get; set; }
        /// <summary>
        /// 交易时间
        /// </summary>
        public string TransDateTime { get; set; }
        /// <summary>
        /// 授权号
        /// </summary>
        public string AuthorNum { get; set; }
        /// <summary>
        /// 系统跟踪号
        /// </summary>
        public string HostTrace { get; set; }
        /// <summary>
        /// 交易金额（元）
        /// </summary>
        public string TransAmount { get; set; }
        /// <summary>
        /// 优惠金额：当优惠金额等于0时，表示用户没有参加优惠，优惠金额大于0时，CardHoldAmount=TransAmount-优惠金额
        /// </summary>
        public string CardHoldAmount { get; set; }
        /// <summary>
        /// 二维码类型
        /// </summary>
        public string QrType { get; set; }
        /// <summary>
        /// 参考系统参考号
        /// </summary>
        public string CposOrderId { get; set; }
        /// <summary>
        /// 统一支付平台参考号
        /// </summary>
        public string ItpOrderId { get; set; }
        /// <summary>
        /// 预留域，包含用户账户退款信息
        /// </summary>
        public string Reserve { get; set; }
    }


    /// <summary>
    /// Bridge to the bank terminal library's misposTrans entry point.
    /// </summary>
    public class Submit
    {
        /// <summary>
        /// The library is loaded by bare name (beside the application or on the search path) and
        /// called with stdcall and ANSI strings.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("KeeperClient.dll", EntryPoint = "misposTrans", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern int misposTrans(InputStruct inputStruct, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.VBByRefStr)]ref OutStruct outStruct);

         public string Pay()
        {
            InputStruct input = new InputStruct();
            OutStruct output = new OutStruct();

            try
            {
              
                // Both structs are passed empty and the return code is ignored.
                misposTrans(input, ref output);
                return "dsds";
            }
            catch (Exception ex)
            {
                // Loading or marshalling failures, such as a missing DLL, come back as text
                // instead of being thrown.
                return ex.Message + "----" + ex.InnerException?.Message;
            }
        }

    }
}
