/*
 * Plain data class for one goods line: an item code with a decimal quantity and price.
 */
using Common;
using Common.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PayBLL.XYPay.code;
using Utils;
using NORVADEX.Pay.EvroLin.PayRecord;

namespace PayBLL.XYPay
{
    public class XYgoods
    {
        public string code { get; set; }
        public decimal qty { get; set; }
        public decimal price { get; set; }
    }
}
