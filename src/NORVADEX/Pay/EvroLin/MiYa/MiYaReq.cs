/*
 * Builds the fixed-width text request for the native payment call. The properties hold one value
 * per field, and ToString lays them out in a set order, padding every field after TransactionCode
 * to its width with trailing spaces through CompletionLen. Submit fills one instance per
 * transaction and sends the characters of its ToString result to PayTrans.
 */
using log4net;
using Newtonsoft.Json;
using System;
using System.Web;

namespace NORVADEX.Pay.EvroLin.MiYa
{
    //报文请求
    public class MiYaReq
    {
        #region 属性
        /// <summary>
        /// 交易代码：交易唯一标识，表示为该交易类型
        /// </summary>
        public string TransactionCode { get; set; }


        /// <summary>
        /// 客户编号：每个客户唯一会员编号，如门店分配的客户编号等
        /// </summary>
        public string StoreNo { get; set; }


        /// <summary>
        /// 操作员编号：每个客户内单个操作员唯一标识，例：门店操作员编号
        /// </summary>
        public string OperatorNo { get; set; }


        /// <summary>
        /// 终端编号：每个客户内单个收款终端唯一标识
        /// </summary>
        public string PosNo { get; set; }


        /// <summary>
        /// 订单编号：订单号，原订单号信息回调
        /// </summary>
        public string OrderNo { get; set; }


        /// <summary>
        /// 付款码：包含付款二维码信息的国际条码
        /// </summary>
        public string PaymentCode { get; set; }


        /// <summary>
        /// 消费金额：包含2位有效小数
        /// </summary>
        public string AmountMoney { get; set; }


        /// <summary>
        /// 本次操作凭证号
        /// </summary>
        public string PosSerial { get; set; }


        /// <summary>
        /// 退单订单号：退货交易流水
        /// </summary>
        public string ReturnOrderNo { get; set; }


        /// <summary>
        /// 二维码分类：客户收款终端唯一标识
        /// </summary>
        public string HeavyCodeClassification { get; set; } = "A";


        /// <summary>
        /// 备用字段：空格补全
        /// </summary>
        public string Spare { get; set; }


        /// <summary>
        /// 活动标识：保留字段
        /// </summary>
        public string CommodityInformation { get; set; } = "0";
        #endregion

        #region 自定义方法

        public override string ToString()
        {
            // TransactionCode is added without padding, so its length shifts every later field.
            // With the two-character codes Submit uses, the other eleven fields add 1100
            // characters (15+15+15+64+30+12+64+64+12+808+1), for 1102 in all. Any field longer
            // than its width makes CompletionLen throw, so no request string is produced.
            return this.TransactionCode + CompletionLen(this.StoreNo, 15) + CompletionLen(this.OperatorNo, 15) + CompletionLen(this.PosNo, 15) + CompletionLen(this.OrderNo, 64) + CompletionLen(this.PaymentCode, 30) + CompletionLen(this.AmountMoney, 12) + CompletionLen(this.PosSerial, 64) + CompletionLen(this.ReturnOrderNo, 64) + CompletionLen(this.HeavyCodeClassification, 12) + CompletionLen(this.Spare, 808) + CompletionLen(this.CommodityInformation, 1);
        }
        /// <summary>
        /// 字符串补全
        /// </summary>
        /// <param name="originally"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        public static string CompletionLen(string originally, int len)
        {
            // A null input leaves leng at 0, because reading Length throws and the catch swallows
            // it. The loop then builds the padding onto null, so null with len 15 yields 15
            // spaces.
            int leng = 0;
            try
            {
                leng = originally.Length;
            }
            catch
            {

            }
            if (leng < len)
            {
                // Example: "ABC" with len 15 gets 12 spaces appended. A value that is already
                // exactly len characters long is returned unchanged.
                for (int i = 0; i < (len - leng); i++)
                {
                    originally += " ";
                }
            }
            else if (leng > len)
            {
                throw new Exception("post data error");
            }
            return originally;
        }
        #endregion
    }
}
