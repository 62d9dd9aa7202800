/*
 * Runs query, pay, refund and cancel transactions through the native PayTrans call and turns each
 * reply into a WU_ROOT XML document. The constructor reads a collection account and a list mapping
 * store codes to OpenIds from miya.config. Each method swaps the incoming organ code for a
 * matching OpenId and fills a MiYaReq with its transaction code (12 query, 11 pay, 14 refund, 13
 * cancel). It then sends the request, decodes the 4096-byte reply with Encoding.Default and parses
 * it with MiYaRes. Every returned document carries a return_code, and Pay and Refund also write
 * the account, message and transaction number into the record passed by ref.
 */
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Linq;
using NORVADEX.Pay.EvroLin.PayRecord;
using NORVADEX.Pay.EvroLin.YiPay.Model;

namespace NORVADEX.Pay.EvroLin.MiYa
{
    /// <summary>
    /// The configuration is loaded once per instance. ReceivablesAccount and openidlst are the only
    /// state the transaction methods read, and they stay null and empty respectively when the
    /// config file cannot be loaded.
    /// </summary>
    public class Submit
    {
        /// <summary>
        /// 客户公司收款账号，流水过来后从这个配置里面读取
        /// </summary>
        string ReceivablesAccount;
        string openId;
        /// <summary>
        /// Native entry point. The request goes in as the characters of MiYaReq.ToString(), and the
        /// reply is written into a byte buffer that the caller allocates.
        /// </summary>
        [DllImport("APay.dll")]
        public static extern int PayTrans(char[] request, byte[] response);
        /// <summary>
        /// Starts as an empty list so the store-number lookups still work when the constructor
        /// returns early. A successful load replaces it with the list parsed from openidkey.
        /// </summary>
        private List<OpenIDOrgID> openidlst = new List<OpenIDOrgID>();
        public Submit()
        {
            XElement xconfig = null;
            try
            {
                // The file is read from the application base directory. A load or parse error
                // leaves the defaults in place instead of throwing.
                xconfig = XDocument.Load(AppDomain.CurrentDomain.BaseDirectory + "miya.config").Root;
            }
            catch
            {
                return;
            }
            ReceivablesAccount = xconfig.Element("ReceivablesAccount").Value.Trim();
            // openidkey holds a JSON array of OpenIDOrgID objects. Each method matches its organ
            // code against Code and uses the matching OpenId as the store number.
            openidlst = JsonConvert.DeserializeObject<List<OpenIDOrgID>>(xconfig.Element("openidkey").Value.Trim());
        }
        public XDocument Inquire(string auth_type, string order_id, string pay_nd, string rec_organ, ref QueryRecord pr)
        {
            string rec_device = string.Empty;
            string rec_man = string.Empty;
            string storeno = rec_organ;
            #region 使用传入的openid，否则从配置文件里面获取openid
            // The first entry whose Code equals rec_organ wins. If no entry matches, or the match
            // has an empty OpenId, rec_organ itself is sent. Example: with {Code "S01", OpenId
            // "X9"}, "S01" becomes "X9" and "S02" stays "S02".
            if (openidlst != null && openidlst.Count > 0)
            {
                var openidmodel = openidlst.FirstOrDefault(x => x.Code == rec_organ);
                if (openidmodel != null && !string.IsNullOrEmpty(openidmodel.OpenId))
                {
                    storeno = openidmodel.OpenId;
                }
            }
            #endregion
            // Operator and terminal are empty here, so CompletionLen sends each as 15 spaces.
            // order_id doubles as the operation serial and must fit in 64 characters.
            char[] inData = new MiYaReq()
            {
                TransactionCode = "12",//交易代码：交易唯一标识，表示为该交易类型，固定12表示为查询
                StoreNo = storeno,//客户编号：每个客户唯一会员编号，如门店分配的客户编号等
                OperatorNo = rec_man,//操作员编号：每个客户内单个操作员唯一标识，例：门店操作员编号
                PosNo = rec_device,//终端编号：每个客户内单个收款终端唯一标识
                OrderNo = order_id,//订单编号：订单号，原订单号信息回调
                PaymentCode = "",//付款码：包含付款二维码信息的国际条码
                AmountMoney = "",//消费金额：包含2位有效小数
                PosSerial = order_id,//本次操作凭证号
                ReturnOrderNo = "",//退单订单号：退货交易流水
                HeavyCodeClassification = "A",//二维码分类：客户收款终端唯一标识
                Spare = "",//备用字段：空格补全
                CommodityInformation = "0"//活动标识：保留字段
            }.ToString().ToCharArray();
            // The reply buffer is a fixed 4096 bytes. MiYaRes needs at least 146 decoded
            // characters to parse the header and 1249 to parse a successful reply.
            byte[] outData = new byte[4096];

            PayTrans(inData, outData);
            string resData = Encoding.Default.GetString(outData);
            // Response skeleton shared by all four methods: WU_ROOT holding HEAD and
            // BODY/RETURN_DATA. returnData is attached before it is filled, so elements added to
            // it later appear in the returned document.
            XDocument resultInfo = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement returnData = new XElement("RETURN_DATA");
            resultInfo.Root.Add(new XElement("BODY", returnData));
            if (resData != null && string.IsNullOrEmpty(resData))
            {
                returnData.Add(new XElement("return_code", "SYSTEM_ERROR"));
                returnData.Add(new XElement("MESSAGE", "网络异常，请检查网络配置后，更换外部订单号重试"));
                return resultInfo;
            }

            // A return code other than "000000" is passed through together with the description
            // from the reply. The order status is examined only after this check passes.
            MiYaRes res = new MiYaRes(resData);
            if (res.ReturnCode != "000000")
            {
                returnData.Add(new XElement("return_code", res.ReturnCode));
                returnData.Add(new XElement("MESSAGE", res.ReturnDescription));
                return resultInfo;
            }
            if (res.OrderStatus == "PAYSUCCESS")
            {
                returnData.Add(new XElement("return_code", "SUCCESS"));
                returnData.Add(new XElement("MESSAGE", res.OrderStatusDescription));
                returnData.Add(new XElement("order_id", order_id));
                returnData.Add(new XElement("pay_nd", res.TransactionNo));
                returnData.Add(new XElement("money_type", "CNY"));
                // "1" maps to 微信, "2" to 支付宝, "5" to 翼支付, and any other value to "(米雅)".
                returnData.Add(new XElement("payment", res.ToolType == "1" ? "微信" : (res.ToolType == "2" ? "支付宝" : (res.ToolType == "5" ? "翼支付" : "(米雅)"))));
                // money is the reply's TransactionAmount converted with int.Parse, not the amount
                // that was requested.
                returnData.Add(new XElement("money", int.Parse(res.TransactionAmount)));
            }
            else
            {
                // A successful call with any status other than PAYSUCCESS reports that status
                // string as return_code. For example, PAYFAIL comes back with the MESSAGE
                // 付款失败(重新下单).
                returnData.Add(new XElement("return_code", res.OrderStatus));
                returnData.Add(new XElement("MESSAGE", res.OrderStatusDescription));
                return resultInfo;
            }
            return resultInfo;
        }
        /// <summary>
        /// Sends transaction code 11 to pay a whole order with the scanned code. The record amount
        /// and the request both use money.
        /// </summary>
        public XDocument Pay(string order_id, string subject, int money, int discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref NORVADEX.Pay.EvroLin.PayRecord.PayRecord pr)
        {
            // PID and Amt are written before the call, so the record carries the collection
            // account and amount even when the payment fails.
            pr.PID = ReceivablesAccount;
            pr.Amt = money;
            string storeno = rec_organ;
            #region 使用传入的openid，否则从配置文件里面获取openid
            if (openidlst != null && openidlst.Count > 0)
            {
                var openidmodel = openidlst.FirstOrDefault(x => x.Code == rec_organ);
                if (openidmodel != null && !string.IsNullOrEmpty(openidmodel.OpenId))
                {
                    storeno = openidmodel.OpenId;
                }
            }
            #endregion
            // Code 11 sends the scanned auth_code, which must fit in 30 characters, and money as
            // plain integer text: for example, 1250 becomes "1250" padded to 12 characters. An
            // oversized field makes CompletionLen throw before PayTrans is called.
            char[] inData = new MiYaReq()
            {
                TransactionCode = "11",//交易代码：0x31交易唯一标识，表示为该交易类型，固定11表示为整单支付（用于此MIS接口）
                StoreNo = storeno,//客户编号：每个客户唯一会员编号，如门店分配的客户编号等
                OperatorNo = rec_man,//操作员编号：每个客户内单个操作员唯一标识，例：门店操作员编号
                PosNo = rec_device,//终端编号：每个客户内单个收款终端唯一标识
                OrderNo = order_id,//订单编号：订单号，原订单号信息回调
                PaymentCode = auth_code,//付款码：包含付款二维码信息的国际条码
                AmountMoney = money.ToString(),//消费金额：包含2位有效小数
                PosSerial = order_id,//本次操作凭证号
                ReturnOrderNo = "",//退单订单号：退货交易流水
                HeavyCodeClassification = "A",//二维码分类：客户收款终端唯一标识
                Spare = "",//备用字段：空格补全
                CommodityInformation = "0"//活动标识：保留字段
            }.ToString().ToCharArray();
            byte[] outData = new byte[4096];

            PayTrans(inData, outData);

            XDocument resultInfo = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement returnData = new XElement("RETURN_DATA");
            resultInfo.Root.Add(new XElement("BODY", returnData));

            string resData = Encoding.Default.GetString(outData);
            if (resData != null && string.IsNullOrEmpty(resData))
            {
                // Every message stored on the record has ASCII commas replaced with full-width
                // commas and newlines replaced with spaces. The XML MESSAGE keeps the original
                // text.
                pr.Msg = "网络异常，请检查网络配置后，更换外部订单号重试".Replace(',', '，').Replace('\n', ' ');
                returnData.Add(new XElement("return_code", "SYSTEM_ERROR"));
                returnData.Add(new XElement("MESSAGE", "网络异常，请检查网络配置后，更换外部订单号重试"));
                return resultInfo;
            }
            MiYaRes res = new MiYaRes(resData);
            if (res.ReturnCode != "000000")
            {
                pr.Msg = res.ReturnDescription.Replace(',', '，').Replace('\n', ' ');
                returnData.Add(new XElement("return_code", res.ReturnCode));
                returnData.Add(new XElement("MESSAGE", res.ReturnDescription));
                return resultInfo;
            }
            if (res.OrderStatus == "PAYSUCCESS")
            {
                // TransID is set only on PAYSUCCESS. Other outcomes leave it as it was and fill
                // Msg instead.
                pr.TransID = res.TransactionNo;
                returnData.Add(new XElement("return_code", "SUCCESS"));
                returnData.Add(new XElement("MESSAGE", res.OrderStatusDescription));
                returnData.Add(new XElement("order_id", order_id));
                returnData.Add(new XElement("pay_nd", res.TransactionNo));
                returnData.Add(new XElement("money_type", "CNY"));
                // "1" maps to 微信, "3" to 支付宝, "5" to 翼支付, and any other value to "(米雅)".
                returnData.Add(new XElement("payment", res.ToolType == "1" ? "微信" : (res.ToolType == "3" ? "支付宝" : (res.ToolType == "5" ? "翼支付" : "(米雅)"))));
                returnData.Add(new XElement("money", int.Parse(res.TransactionAmount)));
            }
            else
            {
                pr.Msg = res.OrderStatusDescription.Replace(',', '，').Replace('\n', ' ');
                returnData.Add(new XElement("return_code", res.OrderStatus));
                returnData.Add(new XElement("MESSAGE", res.OrderStatusDescription));
                return resultInfo;
            }
            return resultInfo;
        }
        public XDocument Refund(string auth_type, string refund_id, string order_id, string pay_nd, int money, int refund_fee, string rec_organ, string rec_device, string rec_man, string reason, ref NORVADEX.Pay.EvroLin.PayRecord.PayRecord pr)
        {
            // PayTyp is set to "98" and PID to the collection account before the call, so both are
            // written on every outcome.
            pr.PayTyp = "98";
            pr.PID = ReceivablesAccount;
            string storeno = rec_organ;
            #region 使用传入的openid，否则从配置文件里面获取openid
            if (openidlst != null && openidlst.Count > 0)
            {
                var openidmodel = openidlst.FirstOrDefault(x => x.Code == rec_organ);
                if (openidmodel != null && !string.IsNullOrEmpty(openidmodel.OpenId))
                {
                    storeno = openidmodel.OpenId;
                }
            }
            #endregion
            // Code 14 puts refund_fee in the amount field and refund_id in the 64-character return
            // order field, alongside the original order_id. The payment code stays blank.
            char[] inData = new MiYaReq()
            {
                TransactionCode = "14",//交易代码：交易唯一标识，表示为该交易类型，固定14表示为退货
                StoreNo = storeno,//客户编号：每个客户唯一会员编号，如门店分配的客户编号等
                OperatorNo = rec_man,//操作员编号：每个客户内单个操作员唯一标识，例：门店操作员编号
                PosNo = rec_device,//终端编号：每个客户内单个收款终端唯一标识
                OrderNo = order_id,//订单编号：订单号，原订单号信息回调
                PaymentCode = "",//付款码：包含付款二维码信息的国际条码
                AmountMoney = refund_fee.ToString(),//消费金额：包含2位有效小数
                PosSerial = order_id,//本次操作凭证号(flow)
                ReturnOrderNo = refund_id,//退单订单号：退货交易流水
                HeavyCodeClassification = "A",//二维码分类：客户收款终端唯一标识
                Spare = "",//备用字段：空格补全
                CommodityInformation = "0"//活动标识：保留字段
            }.ToString().ToCharArray();
            byte[] outData = new byte[4096];

            PayTrans(inData, outData);
            string resData = Encoding.Default.GetString(outData);

            XDocument resultInfo = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement returnData = new XElement("RETURN_DATA");
            resultInfo.Root.Add(new XElement("BODY", returnData));
            if (resData != null && string.IsNullOrEmpty(resData))
            {
                pr.Msg = "网络异常，请检查网络配置后，更换外部订单号重试".Replace(',', '，').Replace('\n', ' ');
                returnData.Add(new XElement("return_code", "SYSTEM_ERROR"));
                returnData.Add(new XElement("MESSAGE", "网络异常，请检查网络配置后，更换外部订单号重试"));
                return resultInfo;
            }
            MiYaRes res = new MiYaRes(resData);
            if (res.ReturnCode != "000000")
            {
                pr.Msg = res.ReturnDescription.Replace(',', '，').Replace('\n', ' ');
                returnData.Add(new XElement("return_code", res.ReturnCode));
                returnData.Add(new XElement("MESSAGE", res.ReturnDescription));
                return resultInfo;
            }
            // Success here depends only on the return code, without a check of the order status.
            // The refund_fee in the result echoes the requested amount rather than a value read
            // from the reply.
            pr.TransID = res.TransactionNo;
            returnData.Add(new XElement("return_code", "SUCCESS"));
            returnData.Add(new XElement("pay_nd", res.TransactionNo));
            returnData.Add(new XElement("money_type", "CNY"));
            returnData.Add(new XElement("payment", res.ToolType == "1" ? "微信" : (res.ToolType == "3" ? "支付宝" : (res.ToolType == "5" ? "翼支付" : "(米雅)"))));
            returnData.Add(new XElement("refund_fee", refund_fee.ToString()));
            return resultInfo;
        }
        public XDocument Cancel(string order_id, string organ, string device, string man, int depth = 0)
        {
            // Cancel takes no payment record, so it reports its outcome only through the returned
            // XML.
            XDocument outXML = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement returnData = new XElement("RETURN_DATA");
            outXML.Root.Add(new XElement("BODY", returnData));

            string storeno = organ;
            #region 使用传入的openid，否则从配置文件里面获取openid
            if (openidlst != null && openidlst.Count > 0)
            {
                var openidmodel = openidlst.FirstOrDefault(x => x.Code == organ);
                if (openidmodel != null && !string.IsNullOrEmpty(openidmodel.OpenId))
                {
                    storeno = openidmodel.OpenId;
                }
            }
            #endregion
            // Code 13 leaves the payment code and amount empty, and CompletionLen pads them to 30
            // and 12 spaces.
            char[] inData = new MiYaReq()
            {
                TransactionCode = "13",//交易代码：交易唯一标识，表示为该交易类型，固定13订单已经撤销
                StoreNo = storeno,//客户编号：每个客户唯一会员编号，如门店分配的客户编号等
                OperatorNo = man,//操作员编号：每个客户内单个操作员唯一标识，例：门店操作员编号
                PosNo = device,//终端编号：每个客户内单个收款终端唯一标识
                OrderNo = order_id,//订单编号：订单号，原订单号信息回调
                PaymentCode = string.Empty,//付款码：包含付款二维码信息的国际条码
                AmountMoney = string.Empty,//消费金额：包含2位有效小数
                PosSerial = order_id,//本次操作凭证号(flow)
                ReturnOrderNo = "",//退单订单号：退货交易流水
                HeavyCodeClassification = "A",//二维码分类：客户收款终端唯一标识
                Spare = "",//备用字段：空格补全
                CommodityInformation = "0"//活动标识：保留字段
            }.ToString().ToCharArray();
            byte[] outData = new byte[4096];

            PayTrans(inData, outData);
            string resData = Encoding.Default.GetString(outData);

            if (resData != null && string.IsNullOrEmpty(resData))
            {
                returnData.Add(new XElement("return_code", "SYSTEM_ERROR"));
                returnData.Add(new XElement("MESSAGE", "网络异常，请检查网络配置后重试"));
                return outXML;
            }
            MiYaRes res = new MiYaRes(resData);
            if (res.ReturnCode != "000000")
            {
                returnData.Add(new XElement("return_code", res.ReturnCode));
                returnData.Add(new XElement("MESSAGE", res.ReturnDescription));
                return outXML;
            }
            // Only the return code decides success. MESSAGE carries ReturnDescription, and pay_nd
            // carries the gateway's transaction number.
            returnData.Add(new XElement("return_code", "SUCCESS"));
            returnData.Add(new XElement("MESSAGE", res.ReturnDescription));
            returnData.Add(new XElement("pay_nd", res.TransactionNo));
            returnData.Add(new XElement("order_id", order_id));
            return outXML;
        }
    }
}
