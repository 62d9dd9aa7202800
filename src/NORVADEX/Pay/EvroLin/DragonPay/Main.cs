/*
 * Assembles DragonPay request parameters in sorted dictionaries keyed by upper-case field names,
 * with TXCODE PAY100 for a payment and PAY101 for a query. The pay path reads the merchant number
 * from a static configuration shared by all instances. Each of the four methods returns an empty
 * string.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NORVADEX.Pay.EvroLin.DragonPay
{
   public class Main
    {
        /// <summary>
        /// Static, so every Main instance shares one configuration. It must be assigned before Pay
        /// runs, since Pay reads config.MERCHANTID from it.
        /// </summary>
        static Entity.Config config { get; set; }
        /// <summary>
        /// 指付
        /// </summary>
        /// <param name="orderid">订单号</param>
        /// <param name="subject">商品描述</param>
        /// <param name="authno">授权码</param>
        /// <param name="money">金额</param>
        /// <param name="deviceno">终端编号</param>
        /// <returns></returns>
        public string Pay(string orderid, string subject, string authno, Int32 money, string deviceno)
        {
            SortedDictionary<string, string> parms = new SortedDictionary<string, string>();
            // Fields without a value are still added as empty strings, so the map always holds the
            // same set of keys.
            parms.Add("MERFLAG", "");
            parms.Add("MERCHANTID",config.MERCHANTID);
            parms.Add("POSID",deviceno);
            parms.Add("TERMNO1", "");
            parms.Add("TERMNO2", "");
            parms.Add("BRANCHID", "");
            parms.Add("ORDERID", orderid);
            parms.Add("QRCODE", authno);
            // money is in hundredths and is converted to whole units by dividing by 100: 1234
            // gives "12.34" and 100 gives "1". The text follows double formatting under the
            // current culture.
            parms.Add("AMOUNT", ((Convert.ToDouble(money)/100)).ToString());//金额，单位为元
            parms.Add("TXCODE", "PAY100");
            parms.Add("PROINFO", subject);
            parms.Add("REMARK1", "");
            parms.Add("REMARK2", "");
            return "";
        }
        /// <summary>
        /// 扫一扫查询
        /// </summary>
        /// <returns></returns>
        public string Serch()
        {
            // Every query field is filled with an empty string, and only TXCODE carries a value,
            // PAY101.
            SortedDictionary<string, string> parms = new SortedDictionary<string, string>();
            parms.Add("MERFLAG", "");
            parms.Add("MERCHANTID","");
            parms.Add("POSID","");
            parms.Add("TERMNO1","");
            parms.Add("TERMNO2","");
            parms.Add("BRANCHID","");
            parms.Add("ORDERID","");
            parms.Add("QRYTIME", "");
            // SortedDictionary.Add throws ArgumentException on a duplicate key, so this second
            // QRYTIME write uses the indexer.
            parms["QRYTIME"] = "";
            parms.Add("QRCODETYPE","");
            parms.Add("TXCODE", "PAY101");
            return "";
        }
        /// <summary>
        /// 扫一扫退款
        /// </summary>
        /// <returns></returns>
        public string Refund()
        {
            return "";
        }
        /// <summary>
        /// 扫一扫撤销
        /// </summary>
        /// <returns></returns>
        public string Cancel()
        {
            return "";

        }


    }


   


}
