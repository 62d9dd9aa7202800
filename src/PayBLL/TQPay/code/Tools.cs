/*
 * Helpers for the TQPay request path. getJsonParam copies the known fields from a Hashtable into a
 * DataMessage, stamped with the current Unix time in milliseconds from CurrentTimeMillis.
 * fillFullRequestMessage then copies that message into a DataMessageNew, sets the given sign
 * string and serializes it to JSON. GetPayType classifies a scanned auth code by its length and
 * first two characters, and GetClientLocalIPv4Address reports the host's address or a fixed
 * fallback.
 */
using Common;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;


namespace PayBLL.TQPay.code
{
    public class Tools

    {


        /// <summary>
        /// Unix epoch in UTC; it is paired with DateTime.UtcNow so that local time zone offsets
        /// never enter the difference.
        /// </summary>
        private static readonly DateTime Jan1st1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// 获取1970年距离现在的毫秒
        /// </summary>
        /// <returns></returns>
        public static long CurrentTimeMillis()
        {
            // The fractional milliseconds are truncated by the cast, so 1.9 ms becomes 1.
            return (long)(DateTime.UtcNow - Jan1st1970).TotalMilliseconds;
        }
        /// <summary>
        ///  * 支付通道
        ///   * WECHAT :微信支付
        ///   *ALIPAY ；支付宝支付
        ///   * UNIONPAY：银联支付
        /// </summary>
        /// <param name="auth_code"></param>
        /// <returns></returns>
        public static string GetPayType(string auth_code)
        {

            // auth_code must not be null. An empty code skips every check and returns null.
            int len = auth_code.Length;
            if (len != 0)
            {
                // The comma appended to the two-character prefix lets only whole list entries
                // match. For example, "134567890123456789" has length 18 and prefix "13"; "13," is
                // found, so the result is WECHAT.
                if (len == 18 && "10,11,12,13,14,15,".IndexOf(auth_code.Substring(0, 2) + ",") != -1)
                {
                    return "WECHAT";
                }
                // This is checked after WECHAT, so an 18-character code starting "25" fails the
                // first test and lands here as ALIPAY.
                if (len > 15 && len < 25 && "25,26,27,28,29,30,".IndexOf(auth_code.Substring(0, 2) + ",") != -1)
                {
                    return "ALIPAY";
                }
                if (len == 19 && "62,63,64,".IndexOf(auth_code.Substring(0, 2) + ",") != -1)
                {
                    return "UNIONPAY";
                }
            }

            // Codes with an unmatched length or prefix also fall through to null.
            return null;


        }

        /// <summary>
        /// The DataMessage fields are copied one by one, and queryResult becomes the sign field of
        /// the serialized JSON.
        /// </summary>
        public static string fillFullRequestMessage(string queryResult, DataMessage requestMsgBody)
        {
            DataMessageNew newDataMessage = new DataMessageNew();
            newDataMessage.reqData = requestMsgBody.reqData;
            newDataMessage.signType = requestMsgBody.signType;
            newDataMessage.version = requestMsgBody.version;
            newDataMessage.orgId = requestMsgBody.orgId;
            newDataMessage.reqId = requestMsgBody.reqId;
            newDataMessage.timestamp = requestMsgBody.timestamp;
            newDataMessage.sign = queryResult;
            return JsonConvert.SerializeObject(newDataMessage);
        }

        public static DataMessage getJsonParam(Hashtable reqData)
        {
            long timestamp = CurrentTimeMillis();
            // The cast requires reqId to be a string or absent; any other type throws.
            string reqid = (String)reqData["reqId"];
            DataMessage requestMsgBody = new DataMessage();
            // orgId is required: a missing key makes ToString throw on null.
            requestMsgBody.orgId = reqData["orgId"].ToString();
            requestMsgBody.reqId = reqid;
            requestMsgBody.version = "1.0";
            requestMsgBody.signType = "RSA";
            requestMsgBody.timestamp = timestamp;
            // Only keys present with non-null values are copied, so absent fields are left out of
            // reqData rather than sent as null. Each key is distinct, so Add cannot collide.
            Dictionary<string, string> quest = new Dictionary<string, string>();
            if (reqData["mno"] != null)
            {
                quest.Add("mno", reqData["mno"].ToString());

            }
            if (reqData["ordNo"] != null)
            {
                quest.Add("ordNo", reqData["ordNo"].ToString());

            }
            if (reqData["authCode"] != null)
            {
                quest.Add("authCode", reqData["authCode"].ToString());

            }
            if (reqData["amt"] != null)
            {
                quest.Add("amt", reqData["amt"].ToString());

            }
            if (reqData["discountAmt"] != null)
            {
                quest.Add("discountAmt", reqData["discountAmt"].ToString());

            }
            if (reqData["payType"] != null)
            {
                quest.Add("payType", reqData["payType"].ToString());

            }
            if (reqData["subject"] != null)
            {
                quest.Add("subject", reqData["subject"].ToString());

            }
            if (reqData["tradeSource"] != null)
            {
                quest.Add("tradeSource", reqData["tradeSource"].ToString());

            }
            if (reqData["trmIp"] != null)
            {
                quest.Add("trmIp", reqData["trmIp"].ToString());

            }
            if (reqData["origOrderNo"] != null)
            {
                quest.Add("origOrderNo", reqData["origOrderNo"].ToString());

            }
            if (reqData["goodsTag"] != null)
            {
                quest.Add("goodsTag", reqData["goodsTag"].ToString());

            }
            if (reqData["couponDetail"] != null)
            {
                quest.Add("couponDetail", reqData["couponDetail"].ToString());

            }
            if (reqData["extend"] != null)
            {
                quest.Add("extend", reqData["extend"].ToString());

            }
            if (reqData["storeId"] != null)
            {
                quest.Add("storeId", reqData["storeId"].ToString());

            }
            if (reqData["storeNum"] != null)
            {
                quest.Add("storeNum", reqData["storeNum"].ToString());

            }
            if (reqData["ylTrmNo"] != null)
            {
                quest.Add("ylTrmNo", reqData["ylTrmNo"].ToString());

            }
            if (reqData["subAppid"] != null)
            {
                quest.Add("subAppid", reqData["subAppid"].ToString());

            }

            requestMsgBody.reqData = quest;
            return requestMsgBody;
        }

        public static string GetClientLocalIPv4Address()
        {
            try
            {

                // The first address the host name resolves to is used, whatever its family or
                // order.
                return System.Net.Dns.Resolve(System.Net.Dns.GetHostName()).AddressList[0].ToString();
            }
            catch
            {

                // Any resolution failure yields this fixed string instead of an exception.
                return "123.123.123.123";
            }

        }

    }
}
