/*
 * Saves a string dictionary describing a barcode payment to Redis database 13 for one day, under a
 * key built from an operation name and an order id.
 */
using System;
using System.Collections.Generic;

namespace BLL
{
    /// <summary>
    /// 条码支付临时信息（退款码写入的 payrcd 退款信息），存 Redis 13 库一天
    /// </summary>
    public static class BarCodePayTemp
    {
        public const string global_code = "global_code";
        public const string orderid = "orderid";
        public const string OPERATION_PAY = "pay";

        public static void SetBarCodePay(string operation, string orderId, Dictionary<string, string> pay)
        {
            // The key takes the form BarCodePay_{operation}_{orderId}, so operation OPERATION_PAY
            // with order 1001 writes BarCodePay_pay_1001.
            new Utility.StackExchangeRedis.CsRedisHelper(13).StringSet<Dictionary<string, string>>("BarCodePay_" + operation + "_" + orderId, pay, TimeSpan.FromDays(1));
        }
    }
}
