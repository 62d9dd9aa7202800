/*
 * Takes barcode payments and order inquiries for the partial PayWebSubmit class. ReadAutoFacePay
 * and Inquire send their arguments, plus the instance's CpnId and Area, to a remote service
 * through HttpHander, and IsBsinessSuccess judges the reply. FaceInfo pays directly instead. It
 * decodes the channel and pay type from Auth_type, refuses orders whose local pay log already
 * shows success, and picks a merchant account record. It then builds that account's configuration
 * and sends the payment to one of three channel submitters. Along the way it fills a PayRecord
 * with the order, the account and the outcome, and adds the company and area pair to a shared
 * cache list.
 */
using PayModel;
using PayModel.Base;
using PayModel.CommonPayModel;
using PayModel.DBPayModel;
using PayModel.DTOPayModel;
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Common;

using System.Text.RegularExpressions;
using NORVADEX.Pay.EvroLin.WeixinPay;
using System.Linq;
using Common.Enums;
using NORVADEX.Pay.EvroLin.UnionPay;
using NORVADEX.Pay.EvroLin.PayRecord;
using NORVADEX.Pay.EvroLin.Lcsw;
using Newtonsoft.Json;
using System.Diagnostics;

namespace PayBLL
{
    /// <summary>
    /// 流水日志表 业务逻辑层
    /// </summary>
    public partial class PayWebSubmit : PayModel.Base.PayBase
    {
        #region 条码支付
        /// <summary>
        /// 条码支付
        /// </summary>
        /// <param name="OrderId">订单号</param>
        /// <param name="Subject">标题</param>
        /// <param name="Money">订单金额</param>
        /// <param name="DiscountableMoney">可优惠金额</param>
        /// <param name="Auth_type">支付方式</param>
        /// <param name="Auth_code">防伪码</param>
        /// <param name="Rec_organ">收款机构</param>
        /// <param name="Rec_device">收款终端编号</param>
        /// <param name="Rec_man">操作人</param>
        /// <param name="Goods_info">商品信息</param>
        /// <returns>返回银行数据库通知标志</returns>
        public TipResult ReadAutoFacePay(string OrderId, string Subject, int Money, int DiscountableMoney, string Auth_type, string Auth_code, string Rec_organ, string Rec_device, string Rec_man,
            string Goods_info)
        {
            string retrn_result = "";
            TipResult x = new TipResult();
            x.Success = true;
            var sc = new Common.HttpHander();
            try
            {
                // A SortedDictionary keeps the parameters ordered by key whatever the order of the
                // Add calls below. Add throws on a duplicate key, but every key here is a distinct
                // literal.
                System.Collections.Generic.SortedDictionary<string, string> sortedSN = new System.Collections.Generic.SortedDictionary<string, string>();
                sortedSN.Add("order_id", OrderId);
                sortedSN.Add("subject", Subject);
                sortedSN.Add("money", Money.ToString());
                sortedSN.Add("discountableMoney", DiscountableMoney.ToString());
                sortedSN.Add("auth_type", Auth_type);
                sortedSN.Add("auth_code", Auth_code);
                sortedSN.Add("rec_organ", Rec_organ);
                sortedSN.Add("rec_device", Rec_device);
                sortedSN.Add("rec_man", Rec_man);
                sortedSN.Add("goods_info", Goods_info);
                sortedSN.Add("cpnId", CpnId);
                sortedSN.Add("area", Area);
                // "PayV2" names the remote action. Any failure while building or sending the
                // request goes to the catch below.
                retrn_result = sc.HttpGet(sortedSN, "PayV2");

            }
            catch (Exception ex)
            {
                // The original exception becomes only part of the message text, prefixed with the
                // method name. It is not attached as an inner exception.
                throw new System.Exception("ReadAutoFacePay()" + ex.Message);
            }
            // The service's reply decides Success and is handed back in Data.
            x.Success = this.IsBsinessSuccess(retrn_result);
            x.Data = retrn_result;
            return x;
        }

        /// <summary>
        /// 码付
        /// </summary>
        /// <param name="OrderId">订单号</param>
        /// <param name="Subject">标题</param>
        /// <param name="Money">订单金额</param>
        /// <param name="DiscountableMoney">可优惠金额</param>
        /// <param name="Auth_type">支付方式</param>
        /// <param name="Auth_code">防伪码</param>
        /// <param name="Rec_organ">收款机构</param>
        /// <param name="Rec_device">收款终端编号</param>
        /// <param name="Rec_man">操作人</param>
        /// <param name="Goods_info">商品信息</param>
        public TipResult FaceInfo(string OrderId, string Subject, int Money, int DiscountableMoney, string Auth_type, string Auth_code, string Rec_organ,
            string Rec_device, string Rec_man, string Goods_info)
        {
            TipResult x = new TipResult();
            x.Success = true;
            System.Diagnostics.Stopwatch s = new Stopwatch();
            s.Start();
            // Auth_type must have at least ten characters, because the substrings below read up to
            // index 9. A null Auth_type fails here with a NullReferenceException instead of this
            // message.
            if (Auth_type.Length<10)
            {
                throw new System.Exception(Auth_type+ "当前支付代码错误,请检查收银机传递的支付代码,新前置机支付代码长度为10位");
            }
            // Characters 2–6 select the channel and characters 7–9 select the pay type. For a code
            // "ABCDEFGHIJ", "CDEFG" is parsed as Enum_ChannelType and "HIJ" as Enum_AuthType, and
            // characters 0–1 are not read. Enum.Parse throws if a part is neither a number nor a
            // member name.
            Enum_ChannelType enum_ChannelType = (Enum_ChannelType)System.Enum.Parse(typeof(Enum_ChannelType), Auth_type.Substring(2, 5));
            Enum_AuthType enum_AuthType = (Enum_AuthType)System.Enum.Parse(typeof(Enum_AuthType), Auth_type.Substring(7, 3));
            string PayTyp = "";

            // This value is provisional. It is replaced below by the pay type of the chosen
            // account record.
            PayTyp = Common.EnumHelper.GetValueToString(enum_AuthType, 3);
            x.Success = true;
            XmlDocument xmlDoc = new XmlDocument();
            var pr = new NORVADEX.Pay.EvroLin.PayRecord.PayRecord();
            string result = "";
            // Only a local log in the 交易成功 state blocks the payment. A missing log or any other
            // state lets the order be paid, or paid again.
            var localpaylog = new PayLogHelper().ReadLocalPaylogs(OrderId);
            if (localpaylog != null)
            {
                if (localpaylog.Stt == Enum_PayStatuss.交易成功)
                {
                    throw new PayModel.CommonPayModel.CustomException("当前订单已支付成功");
                }
            }
            // For every Auth_type except this one code, each product name in Goods_info is masked.
            // The lazy match runs from just after "goods_name" to the next "price". For example,
            // {"goods_name":"Tea","price":5} becomes {"goods_name":"商品名称", "price":5}.
            if (Auth_type != "0100065018")
            {
                Goods_info = Regex.Replace(Goods_info, @"(?<=(goods_name))[.\s\S]*?(?=(price))", "\":\"商品名称\", \"", RegexOptions.Singleline);
            }
            //检测优惠码是否有效
            PayModel.ActCfg actCfg = new PayModel.ActCfg();
            DynamoDB.CpnActMchinRcd cpnMchinAcctRlt = null;
            // TryCloudCheckGoods returns an account record when the goods qualify for an activity,
            // and it may fill actCfg through the ref parameter. A non-null record marks the
            // PayRecord with IsLkdrw = 1 and copies its goods flags. On null, the account is
            // looked up from the pay type and channel decoded above.
            var checkRlt = this.TryCloudCheckGoods(Auth_type.Substring(2, 5), Goods_info, OrderId, enum_AuthType, Money, ref actCfg);
            if (checkRlt != null)
            {
                cpnMchinAcctRlt = checkRlt;
                pr.IsLkdrw = 1;
                pr.IsUpGoods = checkRlt.IsUpGoods;
                pr.ActGoods = checkRlt.ActGoods;
            }
            else
            {
                cpnMchinAcctRlt = this.GetCpnActMchinRcd(enum_AuthType, enum_ChannelType);
            }

            pr.Area = Area;
            pr.CpnID = cpnMchinAcctRlt.CpnID;
            pr.ERPCpnId = this.CpnId;
            pr.OrgID = Rec_organ;
            pr.AuthCode = Auth_code;
            pr.RecDevice = Rec_device;
            pr.RecMan = Rec_man;
            pr.PayID = OrderId;
            pr.Typ = Enum_PayTyp._条码支付;

            pr.Price = Money;
            pr.ActCfg = cpnMchinAcctRlt.ActCfg;
            // The record's own pay type replaces the one derived from Auth_type. From here on the
            // channel call and the PayRecord use the record's type.
            PayTyp = Common.EnumHelper.GetValueToString(cpnMchinAcctRlt.PayTyp, 3);
            string webconfig = "";
            // By default, ActCfg is used as the channel configuration text exactly as stored.
            webconfig = cpnMchinAcctRlt.ActCfg;
            s.Stop();
            pr.Area = Area;
            pr.PayChannel = Common.EnumHelper.GetValueToString(cpnMchinAcctRlt.PayChannel, 5);
            pr.PayTyp = PayTyp;
            pr.PID = cpnMchinAcctRlt.Act;
            try
            {
                // When ActCfg contains "http", it is treated as a location. The content fetched
                // from it is read as a JSON list of PayconfigDTO and rewritten as an XML
                // configuration document. Each entry becomes an XML comment holding its Comment,
                // then an element named Keyname holding the escaped Keyval. Any failure is
                // ignored, and webconfig keeps the raw ActCfg.
                if (cpnMchinAcctRlt.ActCfg.Contains("http"))
                {
                    StringBuilder sw = new StringBuilder();
                    sw.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                    sw.AppendLine("<configuration>");
                    JsonConvert.DeserializeObject<List<PayconfigDTO>>(AwsHelper.GetAWSContent(cpnMchinAcctRlt.ActCfg)).ToList().ForEach(a => { sw.AppendLine("<!--" + AcctHelper.XmlComment(a.Comment) + "-->"); sw.AppendLine("<" + a.Keyname + ">" + System.Security.SecurityElement.Escape(a.Keyval) + "</" + a.Keyname + ">"); });
                    sw.AppendLine("</configuration>");
                    webconfig = sw.ToString();
                }
            }
            catch (Exception ex)
            {


            }
            try
            {
                if (cpnMchinAcctRlt.ActCfg.Contains("http"))
                {
                    StringBuilder sw = new StringBuilder();
                    sw.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                    sw.AppendLine("<configuration>");
                    JsonConvert.DeserializeObject<List<PayconfigDTO>>(AwsHelper.GetAWSContent(cpnMchinAcctRlt.ActCfg)).ToList().ForEach(a => { sw.AppendLine("<!--" + AcctHelper.XmlComment(a.Comment) + "-->"); sw.AppendLine("<" + a.Keyname + ">" + System.Security.SecurityElement.Escape(a.Keyval) + "</" + a.Keyname + ">"); });
                    sw.AppendLine("</configuration>");
                    webconfig = sw.ToString();
                }
            }
            catch (Exception ex)
            {


            }
            try
            {
                // The "PayMachineRcdACT" cache holds one entry per CpnId and Area pair. The
                // current pair is appended only if it is absent, and the list is written back
                // either way, or created on the first call. Errors here are ignored and the
                // payment proceeds.
                var CacheList = Common.DataCache.GetCache("PayMachineRcdACT");
                if (CacheList != null)
                {
                    var CacheLists = (List<PayMachineRcdACT>)CacheList;
                    if (!CacheLists.Exists(p => p.CpnId == CpnId && p.Port == Area))
                    {
                        CacheLists.Add(new PayMachineRcdACT()
                        {
                            CpnId = CpnId,
                            Port = Area
                        });
                        Common.DataCache.SetCache("PayMachineRcdACT", CacheLists);
                    }
                }
                else
                {
                    Common.DataCache.SetCache("PayMachineRcdACT", new List<PayMachineRcdACT>() {
                            new PayMachineRcdACT(){

                            CpnId=CpnId,
                            Port=Area
                            }
                        });
                }
            }
            catch (Exception ex)
            {

            }
            // Only the channel of the chosen account record decides the submitter; the channel
            // decoded from Auth_type does not. Each submitter receives webconfig and returns an
            // XmlDocument, and only its InnerXml is kept. Only the 连迅 submitter gets the PayRecord
            // by ref.
            switch (cpnMchinAcctRlt.PayChannel)
            {
                case Enum_ChannelType.连迅:
                    result = new NORVADEX.Pay.EvroLin.Lcsw.Submit(webconfig, Rec_organ).FacePay(OrderId, Subject, Money, DiscountableMoney, Auth_code, Rec_organ, Rec_device, Rec_man, Goods_info, PayTyp, ref pr).InnerXml;
                    break;
                case Enum_ChannelType.酷点:
                    result = new NORVADEX.Pay.EvroLin.KuDianVip.Submit(webconfig, Rec_device, PayTyp).WxFaceInfo(OrderId, Subject, Money, DiscountableMoney, Auth_code, Rec_organ, Rec_device, Rec_man, Goods_info).InnerXml;
                    break;
                case Enum_ChannelType.威富通:
                    // For 威富通 with a pay type other than 微信 or 支付宝, no call is made and result
                    // stays an empty string.
                    if (cpnMchinAcctRlt.PayTyp == Enum_AuthType.微信 || cpnMchinAcctRlt.PayTyp == Enum_AuthType.支付宝)
                    {
                        result = new NORVADEX.Pay.EvroLin.WeixinPay.V3Helper(webconfig).GetWxPayFaceAuthinfo(Rec_organ, Rec_organ, Rec_device, Auth_code).InnerXml;
                    }
                    break;
                default:
                    // Any other channel stops the payment here, before a status is recorded.
                    throw new System.Exception(Auth_type + "当前渠道支付暂未对接,请联系开发人员");
            }

            // The outcome is read from the channel's reply. The same text yields the status, the
            // error message and, below, the transaction id from its "pay_nd" node.
            pr.Stt = this.IsBsinessSuccess(result) ? Enum_PayStatuss.交易成功 : Enum_PayStatuss.交易失败;
            pr.Msg = this.GetErrorMsg(result);
            try
            {
                // Outside a web request HttpContext.Current is null, so the exception is caught
                // and the port is left empty.
                pr.LocalPort = System.Web.HttpContext.Current.Request.Url.Port.ToString();
            }
            catch (Exception ex)
            {
                pr.LocalPort = "";

            }
            pr.TransID = this.GetXmlNode(result, "pay_nd");
            pr.Amt = Money;
            // The returned result always has Success = true. Failures surface only as exceptions,
            // and the channel reply is handed back in Data.
            x.Data = result;
            return x;
        }

        #endregion

        /// <summary>
        /// 银行查询交易
        /// </summary>
        /// <param name="OrderId">订单号</param>
        /// <param name="Pay_nd">支付单号</param>
        /// <param name="Auth_type">支付方式</param>
        /// <param name="Rec_organ">收款机构</param>
        public TipResult Inquire(string OrderId, string Pay_nd, string Auth_type, string Rec_organ)
        {
            string retrn_result = "";
            TipResult x = new TipResult();
            x.Success = true;
            var sc = new Common.HttpHander();
            try
            {
                // As in ReadAutoFacePay, the keys are sorted before sending, and the instance's
                // CpnId and Area travel with the call's own arguments.
                System.Collections.Generic.SortedDictionary<string, string> sortedSN = new System.Collections.Generic.SortedDictionary<string, string>();
                sortedSN.Add("order_id", OrderId);
                sortedSN.Add("pay_nd", Pay_nd);
                sortedSN.Add("auth_type", Auth_type);
                sortedSN.Add("rec_organ", Rec_organ);
                sortedSN.Add("cpnId", CpnId);
                sortedSN.Add("area", Area);
                // Inquire sends the order, the pay number and the company/area context. The
                // service's reply decides Success and is handed back in Data.
                retrn_result = sc.HttpGet(sortedSN, "Inquire");

            }
            catch (Exception ex)
            {
                // As with PayV2, a failure becomes a new exception whose message is "Inquire()"
                // followed by the original message.
                throw new System.Exception("Inquire()" + ex.Message);
            }
            x.Success = this.IsBsinessSuccess(retrn_result);
            x.Data = retrn_result;
            return x;
        }


    }
}
