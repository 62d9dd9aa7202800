/*
 * Handles the payment requests beyond plain pay and refund: reversal, member and phone lookups,
 * channel-account resolution for the front-end machine, balance queries, prepare (verification)
 * calls, and a pay/inquire/refund trio for member balances. Most methods follow one path: resolve
 * the company id and area, choose a channel configuration through GetPayChannel,
 * PayLogHelper.GetActCfg or GetXYfilename, build that channel's Submit object with it, and return
 * its XML as a string. They rely on instance state from the base class (CpnId, Area, IsOnline,
 * Auth_type, OrderId, Goods_info, Money, Rec_device), which must be filled before the call.
 * Failures mostly become a WU_ROOT envelope whose HEAD carries TYPE REMOTEACCESS, CODE 200 and the
 * error text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Xml;
using PayModel;
using System.Xml.Linq;
using Newtonsoft.Json;
using Common;
using System.Configuration;
using NORVADEX.Pay.EvroLin.IxdaNo;
using NORVADEX.Pay.EvroLin.VellelixPosCard;
using NORVADEX.Pay.EvroLin;
using PayModel.DTOPayModel;
namespace PayBLL
{
    /// <summary>
    /// 支付Web服务实现
    /// </summary>
    public partial class PayWebSubmit : PayModel.Base.PayBase
    {          
        #region 43101.6.桂享宝冲正实现
        /// <summary>
        /// Reverses an order on the channel whose type matches this method's channel enum and
        /// returns a WU_ROOT string. On success or a plain failure, BODY/RETURN_DATA holds
        /// return_code SUCCESS or FAIL plus MESSAGE. Any exception replaces the whole document with
        /// an error HEAD and an empty BODY.
        /// </summary>
        public string UnicomCongz(string orderid, string money, string cpnId, string area)
        {
            // An empty cpnId replaces both cpnId and area with the configured defaults, even when
            // the caller passed an area. A supplied cpnId keeps the caller's area, even if that
            // area is null.
            if (string.IsNullOrEmpty(cpnId))
            {
                cpnId = System.Configuration.ConfigurationManager.AppSettings["ErpCpnId"];
                area = System.Configuration.ConfigurationManager.AppSettings["Area"];
            }
            XDocument doc = null;
            // The skeleton only has HEAD; BODY with RETURN_DATA is appended next. bodyElement is
            // kept as a reference, so later Adds land inside doc without looking the node up
            // again.
            doc = XDocument.Parse("<WU_ROOT>" + "<HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" />" + "</WU_ROOT>");

            XElement bodyElement = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", bodyElement));
            try
            {
                string resultCode = "";
                string resultMessage = "";
                // Passes the instance IsOnline property. The branch below instead reads the
                // IsOnline app setting as a string, so the two can disagree.
                PayModel.ActCfg actcfg = PayLogHelper.GetActCfg(cpnId, area, IsOnline);
                string filename = "";

                // Takes the first record of the matching channel type in list order. Any further
                // records for the same channel are ignored.
                DynamoDB.CpnActMchinRcd rtnCpn = actcfg.cpnActMchinRcd.Where(x => x.PayChannel == Common.Enums.Enum_ChannelType.和多利接口桂享宝 ).FirstOrDefault();
                if (rtnCpn == null)
                {
                    throw new Exception("当前企业未配置相关支付通道,或没有启用相关支付通道,请联系相关负责人");
                }
                // Only the exact setting "0" builds the name from Act and PayTyp: Act "A1" with
                // PayTyp "X" gives "A1X". Any other value, including a missing setting, uses the
                // record's ActCfg.
                if (ConfigurationManager.AppSettings.Get("IsOnline") == "0")
                {
                    filename = string.Format("{0}{1}", rtnCpn.Act, rtnCpn.PayTyp);
                }
                else
                {
                    filename = rtnCpn.ActCfg;
                }
                NORVADEX.Pay.EvroLin.UnicomPay.UnicomCertificate uni = new NORVADEX.Pay.EvroLin.UnicomPay.UnicomCertificate(filename);

                // Cz returns a bool, so a rejected reversal is reported as FAIL rather than
                // thrown. Only exceptions reach the catch below.
                if (uni.Cz(orderid, money))
                {
                    resultCode = "SUCCESS";
                    resultMessage = "冲正成功";
                }
                else
                {
                    resultCode = "FAIL";
                    resultMessage = "冲正失败";
                }
                bodyElement.Add(new XElement("return_code", resultCode));
                bodyElement.Add(new XElement("MESSAGE", resultMessage));
            }
            catch (Exception ex)
            {
                // ex.ToString() already repeats the message and adds the stack trace. Escape turns
                // <, >, & and quotes into entities so the concatenated text still parses.
                doc = XDocument.Parse("<WU_ROOT>" +
                       "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>FwtCongz内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.ToString()) + "</MESSAGE></HEAD>" +
                       "<BODY/>" +
                   "</WU_ROOT>");
            }
            // XDocument.ToString() is indented text. Reloading it into an XmlDocument (whitespace
            // not preserved) and reading InnerXml returns it compact and without an XML
            // declaration.
            XmlDocument r = new XmlDocument();
            r.LoadXml(doc.ToString());
            return r.InnerXml;
        }
        #endregion

        /// <summary>
        /// Maps a lookup type to a channel call and returns that call's string unchanged. An
        /// unknown type throws, and nothing here catches it, so the exception reaches the caller.
        /// </summary>
        public string GetMemberNo(string type,string dynamicCode, string date,string cpnId, string area)
        {
            if (string.IsNullOrEmpty(cpnId))
            {
                cpnId = System.Configuration.ConfigurationManager.AppSettings["ErpCpnId"];
                area = System.Configuration.ConfigurationManager.AppSettings["Area"];
            }
            switch (type)
            {
                //联通
                case "UnionWest":
                    // Uses the configuration of the company and area resolved above, not the
                    // instance CpnId/Area used by BalanceQuery and GetPrepare.
                    return new NORVADEX.Pay.EvroLin.UnionWest.Main(GetPayChannel(cpnId, area, IsOnline, Common.Enums.Enum_ChannelType.联通西柚卡)).GetMemberByDynamic(dynamicCode);

                //微众
                case "WeBank":
                    return new NORVADEX.Pay.EvroLin.WeBankPay.Main(GetPayChannel(cpnId, area, IsOnline, Common.Enums.Enum_ChannelType.微众卡)).GetPhone(dynamicCode, date);
                //紫薇
                case "ZIWEI":
                    // Uses the same channel configuration as "UnionWest" but calls a different
                    // method that also takes the date.
                    return new NORVADEX.Pay.EvroLin.UnionWest.Main(GetPayChannel(cpnId, area, IsOnline, Common.Enums.Enum_ChannelType.联通西柚卡)).GetMemberByDynamicForZW(dynamicCode, date);
                case "AWARD"://优领取号
                    // Takes no channel configuration, so cpnId and area have no effect on this
                    // case.
                    return new NORVADEX.Pay.EvroLin.UWAwardNum.Main().PokemonGo(dynamicCode);
                default:
                    throw new Exception("当前代码不可用");
            }
        }


        /// <summary>
        /// A type starting with "99" takes the same call as the "WeBank" case in GetMemberNo, with
        /// phoneNo passed where that method passes dynamicCode. Every other type goes to
        /// NoPay(type). type must be non-null, because StartsWith is called on it directly.
        /// </summary>
        public string GetPhoneNo(string phoneNo, string date, string type, string cpnId, string area)
        {
            if (string.IsNullOrEmpty(cpnId))
            {
                cpnId = System.Configuration.ConfigurationManager.AppSettings["ErpCpnId"];
                area = System.Configuration.ConfigurationManager.AppSettings["Area"];
            }
            if (type.StartsWith("99"))
            {
                return new NORVADEX.Pay.EvroLin.WeBankPay.Main(GetPayChannel(cpnId, area, IsOnline, Common.Enums.Enum_ChannelType.微众卡)).GetPhone(phoneNo, date);
            }
            else
            {
                return new NORVADEX.Pay.EvroLin.NoPay.Submit().NoPay(type).InnerXml;
            }
        }
        #region 20.前置机项目V1.5版本获取相关参数
        /// <summary>
        /// Serves the front-end machine: checks the order and the 10-character Auth_type, picks the
        /// merchant channel record, and returns it DES-encrypted together with a rebuilt
        /// 10-character pay code. On failure, only a MESSAGE element is added to RETURN_DATA and no
        /// return_code appears.
        /// </summary>
        public XmlDocument GetPayChanneAct()
        {
            XDocument doc = XDocument.Parse("<WU_ROOT>" +
               "<HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" />" +
               "</WU_ROOT>");
            XElement bodyElement = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", bodyElement));
            PayChanneAct payChanneAct = new PayChanneAct();
            try
            {
                //重新定义Auth_type
                if (this.Auth_type.Length < 10)
                {
                    throw new PayModel.CommonPayModel.CustomException(this.Auth_type + "当前支付代码错误,请检查收银机传递的支付代码,新前置机支付代码长度为10位");
                }
                // Characters 2 to 6 of Auth_type are the channel code: "0100065018" gives "00065".
                // Enum.Parse reads a digit string as the enum's numeric value, here 65.
                Common.Enums.Enum_ChannelType enum_ChannelType = (Common.Enums.Enum_ChannelType)Enum.Parse(typeof(Common.Enums.Enum_ChannelType), this.Auth_type.Substring(2, 5));
                Common.Enums.Enum_AuthType enum_AuthType = GetPayTyp();
                // Reads the local pay log for this order. Only a record with status SUCCESS blocks
                // the call, so a missing record or any other status continues.
                NORVADEX.Pay.EvroLin.PayRecord.PayRecordHelp temppayrecord = new PayLogHelper().ReadLocalPaylogs(this.OrderId);
                if (temppayrecord != null && temppayrecord.Stt == Common.Enums.Enum_PayStatuss.SUCCESS)
                {
                    throw new PayModel.CommonPayModel.CustomException("当前订单已支付成功");
                }
                if (this.Auth_type != "0100065018" && this.Auth_type != "0100015000")
                {
                    // For every auth type except the two listed, each goods name is replaced with
                    // a fixed placeholder. The lazy match runs from just after "goods_name" to
                    // just before the next "price". For example, {"goods_name":"Apple","price":5}
                    // becomes {"goods_name":"<placeholder>", "price":5}. Singleline lets a name
                    // span line breaks, and every occurrence in the text is replaced.
                    this.Goods_info = System.Text.RegularExpressions.Regex.Replace(this.Goods_info, @"(?<=(goods_name))[.\s\S]*?(?=(price))", "\":\"商品名称\", \"", System.Text.RegularExpressions.RegexOptions.Singleline);
                }
                PayModel.ActCfg actCfg = new PayModel.ActCfg();
                // Tries a cloud goods check first. actCfg is passed by ref, so the callee may fill
                // it.
                var cpnMchinAcctRlt = TryCloudCheckGoods(this.Auth_type.Substring(2, 5), this.Goods_info, this.OrderId, enum_AuthType, this.Money, ref actCfg, null);
                // A non-null result marks the reply with IsLkdrw = 1 and copies its goods flags.
                // Otherwise the record comes from GetCpnActMchinRcd using the parsed auth type and
                // channel.
                if (cpnMchinAcctRlt != null)
                {
                    payChanneAct.cpnMchinAcctRlt = cpnMchinAcctRlt;
                    payChanneAct.IsLkdrw = 1;
                    payChanneAct.IsUpGoods = cpnMchinAcctRlt.IsUpGoods;
                    payChanneAct.ActGoods = cpnMchinAcctRlt.ActGoods;
                }
                else
                {
                    payChanneAct.cpnMchinAcctRlt = GetCpnActMchinRcd(enum_AuthType, enum_ChannelType);
                }
                // Rebuilds a 10-character code as "01", then the channel value at width 5, then
                // "000". If the helper yields "00065", the code is "0100065000".
                string payChannel = "01" + Common.EnumHelper.GetValueToString(payChanneAct.cpnMchinAcctRlt.PayChannel, 5) + "000";
                // The whole PayChanneAct object is serialised as JSON and then DES-encrypted to
                // Base64, so the receiver must decrypt before it can deserialise.
                string cpnActMchinRcdjson = JsonConvert.SerializeObject(payChanneAct);
                bodyElement.Add(new XElement("return_code", "SUCCESS"));
                bodyElement.Add(new XElement("MESSAGE", ""));
                bodyElement.Add(new XElement("cpnMchinAcctRlt", Common.DESEncrypt.EncryptBase64(cpnActMchinRcdjson)));
                bodyElement.Add(new XElement("payChannel", payChannel));
            }
            catch (Exception ex)
            {
                bodyElement.Add(new XElement("MESSAGE", ex.Message + ex.InnerException?.Message));
            }
            XmlDocument r = new XmlDocument();
            r.LoadXml(doc.ToString());
            return r;
        }
        #endregion

        #region 18.余额查询
        /// <summary>
        /// Returns the raw XML of the chosen channel's balance query. Channels are resolved from
        /// the instance CpnId and Area, not from the cpnId and area parameters, which are only
        /// logged. An auth_type that matches no case leaves result empty, and the empty string is
        /// returned. Exceptions become an XMLResult.Faild reply.
        /// </summary>
        public override string BalanceQuery(string order_id, string rec_organ, string CardId, string OldPwd, string cpnId, string area, string auth_type = "84")
        {
            try
            {
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("BalanceQuery_Params_InStr", "rec_organ:" + rec_organ + "--CardId:" + CardId + "--cpnId:" + cpnId + "--area:" + area + "--auth_type:" + auth_type);
                //auth_type转换切换前置机版本1.0/1.2
                if (auth_type.Contains("00124"))
                {
                    // Any code containing "00124", such as "0100124019" or a bare "00124", is
                    // normalised to "0100124018" so one case serves both code formats. "00126" is
                    // handled the same way below.
                    auth_type = "0100124018";
                }
                else if (auth_type.Contains("00126"))
                {
                    auth_type = "0100126018";
                }
                // 与云端通讯组织XML返回数据
                string result = string.Empty;
                string file = string.Empty;
                switch (auth_type)
                {
                    // "84" is the parameter's default value, so a call without auth_type queries
                    // this channel.
                    case "84":
                    case "0100020007":
                        file = GetPayChannel(this.CpnId, this.Area, this.IsOnline, Common.Enums.Enum_ChannelType.武腾NPOS卡);
                        result = new NORVADEX.Pay.EvroLin.VellelixPosCard.Submit(file).BalanceQuery(order_id, rec_organ, CardId, OldPwd).InnerXml;
                        break;
                    case "0100061018":
                        file = GetPayChannel(this.CpnId, this.Area, this.IsOnline, Common.Enums.Enum_ChannelType.联动商户号储值);
                        result = new NORVADEX.Pay.EvroLin.UNBankMerchant.Submit(file).BalanceQuery(order_id, rec_organ, CardId, OldPwd).InnerXml;
                        break;
                    case "0100116019":
                        file = GetPayChannel(this.CpnId, this.Area, this.IsOnline, Common.Enums.Enum_ChannelType.聚合码付);
                        result = new NORVADEX.Pay.EvroLin.HRZF.Submit(rec_organ, "", file).BalanceQuery(order_id, rec_organ, CardId, OldPwd).InnerXml;
                        break;
                    case "0100119018":
                        file = GetPayChannel(this.CpnId, this.Area, this.IsOnline, Common.Enums.Enum_ChannelType.珩华行);
                        result = new NORVADEX.Pay.EvroLin.LordaTor.Submit(rec_organ, "", file).BalanceQuery(order_id, rec_organ, CardId, OldPwd).InnerXml;
                        break;
                    case "0100065018":
                        file = GetPayChannel(this.CpnId, this.Area, this.IsOnline, Common.Enums.Enum_ChannelType.力生礼券卡);
                        result = new NORVADEX.Pay.EvroLin.IxdaNo.Submit(rec_organ, file).BalanceQuery(order_id, rec_organ, CardId, OldPwd).InnerXml;
                        break;
                    case "0100058018":
                    case "00058":
                        file = GetPayChannel(this.CpnId, this.Area, this.IsOnline, Common.Enums.Enum_ChannelType.华讯通);
                        result = new NORVADEX.Pay.EvroLin.HXTPay.Submit(rec_organ, file).BalanceQuery(order_id, rec_organ, CardId, OldPwd).InnerXml;
                        break;
                    case "0100100018":
                    case "0100100019":
                        file = GetPayChannel(this.CpnId, this.Area, this.IsOnline, Common.Enums.Enum_ChannelType.融数微信和支付宝);
                        result = new NORVADEX.Pay.EvroLin.RSCard.Submit(rec_organ, file).BalanceQuery(order_id, rec_organ, CardId, OldPwd).InnerXml;
                        break;
                    case "0100120018":
                        file = GetPayChannel(this.CpnId, this.Area, this.IsOnline, Common.Enums.Enum_ChannelType.金和礼品卡);
                        result = new NORVADEX.Pay.EvroLin.NorveRia.Submit(file, rec_organ).BalanceQuery(order_id, rec_organ, CardId, OldPwd).InnerXml;
                        break;
                    case "0100126018":
                    case "0100124018":
                        file = GetPayChannel(this.CpnId, this.Area, this.IsOnline, Common.Enums.Enum_ChannelType.信乐莘);
                        result = new NORVADEX.Pay.EvroLin.RennonexPay.Submit(file, rec_organ).BalanceQuery(order_id, rec_organ, CardId, OldPwd).InnerXml;
                        break;
                    case "0100121018":
                    case "0100121019":
                        file = GetPayChannel(this.CpnId, this.Area, this.IsOnline, Common.Enums.Enum_ChannelType.永辉里);
                        // This channel takes auth_type and the instance Rec_device in place of
                        // OldPwd.
                        result = new NORVADEX.Pay.EvroLin.DORTATECGiftCard.Submit(file, rec_organ).BalanceQuery(order_id, rec_organ, CardId, auth_type, this.Rec_device).InnerXml;
                        break;
                    case "0100117018":
                    case "0100117019":
                        file = GetPayChannel(this.CpnId, this.Area, this.IsOnline, Common.Enums.Enum_ChannelType.兴业银房卡);
                        // This channel is constructed with empty organisation values, and an empty
                        // rec_organ is passed to its query.
                        result = new NORVADEX.Pay.EvroLin.BRIRIMEX.Submit("", "", file).BalanceQuery(order_id, "", CardId, OldPwd).InnerXml;
                        break;
                    case "0100132018":
                    case "0100132019":
                        file = GetPayChannel(this.CpnId, this.Area, this.IsOnline, Common.Enums.Enum_ChannelType.冰果云提);
                        // Same argument shape as the channel above: auth_type and Rec_device
                        // rather than the password.
                        result = new NORVADEX.Pay.EvroLin.BGYTH.Submit(file, rec_organ).BalanceQuery(order_id, rec_organ, CardId, auth_type, this.Rec_device).InnerXml;
                        break;
                    case "0100134019":
                        file = GetPayChannel(this.CpnId, this.Area, this.IsOnline, Common.Enums.Enum_ChannelType.共享接管);
                        result = new NORVADEX.Pay.EvroLin.GXHelpCoupon.Submit(file, rec_organ).BalanceQuery(order_id, rec_organ, CardId, OldPwd).InnerXml;
                        break;
                    case "0100136019":
                        file = GetPayChannel(this.CpnId, this.Area, this.IsOnline, Common.Enums.Enum_ChannelType.江苏人才集团);
                        result = new NORVADEX.Pay.EvroLin.JiangSuTalent.Submit(file, rec_organ).BalanceQuery(order_id, rec_organ, CardId, OldPwd).InnerXml;
                        break;
                }

                // The output log records the empty string too when no case matched.
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("BalanceQuery_Params_OutStr", "result:" + result);
                return result;
            }
            catch (Exception ex)  //异常处理
            {
                return PayBLL._Base.XMLResult.Faild(ex.Message, "支付方法内部错误").InnerXml;
            }
        }
        #endregion

        #region 1. 准备支付（生成支付订单）
        /// <summary>
        /// Prepares (verifies) a code on the chosen channel and returns that channel's XML. An
        /// unsupported auth_type throws inside the try, so it comes back as an error envelope, not
        /// as an exception. Channels are resolved from the instance CpnId and Area, and the cpnId
        /// and area parameters are only logged.
        /// </summary>
        public override string GetPrepare(string auth_code, string auth_type, string rec_organ, string cpnId, string area, int money, string phone, string remrk)
        {
            XDocument doc = XDocument.Parse("<WU_ROOT>" +
                "<HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" />" +
                "</WU_ROOT>");
            XElement bodyElement = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", bodyElement));

            NORVADEX.Pay.EvroLin.NoPay.Submit.Log("GetPrepare_Params_InStr", "auth_type:" + auth_type + "auth_code:" + auth_code + "rec_organ:" + rec_organ + "--cpnId:" + cpnId + "--area:" + area + "--auth_type:" + auth_type);
            try
            {
                string result = string.Empty;
                string file = "";
                PayModel.ActCfg actcfg;
                // Every case except the "收银机" case (0100114018/0100114025) is listed under one
                // auth_type.
                switch (auth_type)
                {
                    case "0100080018":
                        file = GetPayChannel(this.CpnId, this.Area, this.IsOnline, Common.Enums.Enum_ChannelType.飞凡000);
                        try
                        {
                            // A config value containing "http" is treated as a remote JSON list of
                            // key/value entries and rewritten into XML config text. After that,
                            // file holds the XML content itself, not a file name. If fetching or
                            // parsing throws, the empty catch leaves file as the original value
                            // from GetPayChannel.
                            if (file.Contains("http"))
                            {
                                StringBuilder sw = new StringBuilder();
                                sw.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                                sw.AppendLine("<configuration>");
                                JsonConvert.DeserializeObject<List<PayModel.DTOPayModel.PayconfigDTO>>(Common.AwsHelper.GetAWSContent(file)).ForEach(a =>
                                {
                                    sw.AppendLine("<!--" + AcctHelper.XmlComment(a.Comment) + "-->");
                                    // Each entry becomes one element named by Keyname, with an XML
                                    // comment above it. Keyname "appid" with Keyval "a&b" gives
                                    // <appid>a&amp;b</appid>. Keyname is not escaped, so it must
                                    // already be a valid element name.
                                    sw.AppendLine("<" + a.Keyname + ">" + System.Security.SecurityElement.Escape(a.Keyval) + "</" + a.Keyname + ">");
                                });
                                sw.AppendLine("</configuration>");
                                file = sw.ToString();
                            }
                        }
                        catch (Exception ex)
                        {

                        }
                        // This case and the two below share one Submit type and differ only in the
                        // channel enum used to resolve the configuration.
                        result = new NORVADEX.Pay.EvroLin.DouYin.Submit(rec_organ, file).Prepare(auth_code).InnerXml;
                        break;
                    case "0100086018":
                        file = GetPayChannel(this.CpnId, this.Area, this.IsOnline, Common.Enums.Enum_ChannelType.抖店);
                        try
                        {
                            if (file.Contains("http"))
                            {
                                StringBuilder sw = new StringBuilder();
                                sw.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                                sw.AppendLine("<configuration>");
                                JsonConvert.DeserializeObject<List<PayModel.DTOPayModel.PayconfigDTO>>(Common.AwsHelper.GetAWSContent(file)).ForEach(a =>
                                {
                                    sw.AppendLine("<!--" + AcctHelper.XmlComment(a.Comment) + "-->");
                                    sw.AppendLine("<" + a.Keyname + ">" + System.Security.SecurityElement.Escape(a.Keyval) + "</" + a.Keyname + ">");
                                });
                                sw.AppendLine("</configuration>");
                                file = sw.ToString();
                            }
                        }
                        catch (Exception ex)
                        {

                        }
                        result = new NORVADEX.Pay.EvroLin.DouYin.Submit(rec_organ, file).Prepare(auth_code).InnerXml;
                        break;
                    case "0100135018":
                        file = GetPayChannel(this.CpnId, this.Area, this.IsOnline, Common.Enums.Enum_ChannelType.萤石);
                        try
                        {
                            if (file.Contains("http"))
                            {
                                StringBuilder sw = new StringBuilder();
                                sw.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                                sw.AppendLine("<configuration>");
                                JsonConvert.DeserializeObject<List<PayModel.DTOPayModel.PayconfigDTO>>(Common.AwsHelper.GetAWSContent(file)).ForEach(a =>
                                {
                                    sw.AppendLine("<!--" + AcctHelper.XmlComment(a.Comment) + "-->");
                                    sw.AppendLine("<" + a.Keyname + ">" + System.Security.SecurityElement.Escape(a.Keyval) + "</" + a.Keyname + ">");
                                });
                                sw.AppendLine("</configuration>");
                                file = sw.ToString();
                            }
                        }
                        catch (Exception ex)
                        {

                        }
                        result = new NORVADEX.Pay.EvroLin.DouYin.Submit(rec_organ, file).Prepare(auth_code).InnerXml;
                        break;
                    case "0100087018":
                        file = GetPayChannel(this.CpnId, this.Area, this.IsOnline, Common.Enums.Enum_ChannelType.美团点评);
                        try
                        {
                            if (file.Contains("http"))
                            {
                                StringBuilder sw = new StringBuilder();
                                sw.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                                sw.AppendLine("<configuration>");
                                JsonConvert.DeserializeObject<List<PayModel.DTOPayModel.PayconfigDTO>>(Common.AwsHelper.GetAWSContent(file)).ForEach(a =>
                                {
                                    sw.AppendLine("<!--" + AcctHelper.XmlComment(a.Comment) + "-->");
                                    sw.AppendLine("<" + a.Keyname + ">" + System.Security.SecurityElement.Escape(a.Keyval) + "</" + a.Keyname + ">");
                                });
                                sw.AppendLine("</configuration>");
                                file = sw.ToString();
                            }
                        }
                        catch (Exception ex)
                        {

                        }
                        // This channel needs the company id from the stored account configuration
                        // as well as the instance CpnId and Area.
                        actcfg = PayLogHelper.GetActCfg(this.CpnId, this.Area, this.IsOnline);
                        result = new NORVADEX.Pay.EvroLin.MeiTuandianping.Submit(rec_organ, file, actcfg.CpnId, this.CpnId, this.Area).Prepare(auth_code).InnerXml;
                        break;
                    case "0100103018":
                        file = GetPayChannel(this.CpnId, this.Area, this.IsOnline, Common.Enums.Enum_ChannelType.美团点评接口版);
                        try
                        {
                            if (file.Contains("http"))
                            {
                                StringBuilder sw = new StringBuilder();
                                sw.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                                sw.AppendLine("<configuration>");
                                JsonConvert.DeserializeObject<List<PayModel.DTOPayModel.PayconfigDTO>>(Common.AwsHelper.GetAWSContent(file)).ForEach(a =>
                                {
                                    sw.AppendLine("<!--" + AcctHelper.XmlComment(a.Comment) + "-->");
                                    sw.AppendLine("<" + a.Keyname + ">" + System.Security.SecurityElement.Escape(a.Keyval) + "</" + a.Keyname + ">");
                                });
                                sw.AppendLine("</configuration>");
                                file = sw.ToString();
                            }
                        }
                        catch (Exception ex)
                        {

                        }
                        actcfg = PayLogHelper.GetActCfg(this.CpnId, this.Area, this.IsOnline);
                        // Uses the second-version submitter, which is constructed with an empty
                        // second argument.
                        result = new NORVADEX.Pay.EvroLin.MeiTuandianping.SubmitV2(rec_organ, "", file).Prepare(auth_code).InnerXml;
                        break;
                    case "0100114025":
                    case "0100114018":
                        file = GetPayChannel(this.CpnId, this.Area, this.IsOnline, Common.Enums.Enum_ChannelType.收银机);
                        try
                        {
                            if (file.Contains("http"))
                            {
                                StringBuilder sw = new StringBuilder();
                                sw.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                                sw.AppendLine("<configuration>");
                                JsonConvert.DeserializeObject<List<PayModel.DTOPayModel.PayconfigDTO>>(Common.AwsHelper.GetAWSContent(file)).ForEach(a =>
                                {
                                    sw.AppendLine("<!--" + AcctHelper.XmlComment(a.Comment) + "-->");
                                    sw.AppendLine("<" + a.Keyname + ">" + System.Security.SecurityElement.Escape(a.Keyval) + "</" + a.Keyname + ">");
                                });
                                sw.AppendLine("</configuration>");
                                file = sw.ToString();
                            }
                        }
                        catch (Exception ex)
                        {

                        }
                        // Only this channel receives phone, money, the auth_type itself and the
                        // remark.
                        result = new NORVADEX.Pay.EvroLin.Witeoff.Submit(rec_organ, file).Prepare(auth_code, phone, money, auth_type, remrk).InnerXml;
                        break;
                    default:
                        // The message includes the offending auth_type, so the error envelope
                        // shows which code was rejected.
                        throw new Exception("当前支付代码--" + auth_type + "--不支持,系统暂未对接该支付代码渠道,或前置机版本未升级,请联系支付管理员");
                }
                // The success path logs the channel's reply before returning it. The catch logs
                // the error envelope under the same key.
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("GetPrepare_Params_OutStr", "auth_type:" + auth_type + "auth_code:" + auth_code + "rec_organ:" + rec_organ + "--cpnId:" + cpnId + "--area:" + area + "--auth_type:" + auth_type + "result:" + result);
                return result;
            }
            catch (Exception ex)
            {
                // Only ex.Message is escaped and returned here, unlike UnicomCongz, which also
                // includes the stack trace.
                doc = XDocument.Parse("<WU_ROOT>" +
                       "<HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message) + "</MESSAGE></HEAD>" +
                       "<BODY/>" +
                   "</WU_ROOT>");
                XmlDocument r = new XmlDocument();
                r.LoadXml(doc.ToString());
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("GetPrepare_Params_OutStr", "auth_type:" + auth_type + "auth_code:" + auth_code + "rec_organ:" + rec_organ + "--cpnId:" + cpnId + "--area:" + area + "--auth_type:" + auth_type + "result:" + r.InnerXml);
                return r.InnerXml;
            }
        }
        #endregion

        /// <summary>
        /// Charges a member balance. Config resolution and the channel Pay call run inside
        /// RunWithTry. If tipResult reports failure, the reply is an error envelope carrying
        /// tipResult.Message. Inputs are logged, and the result is logged with the elapsed
        /// milliseconds of the whole call.
        /// </summary>
        public string XYPay(string order_id, int money, string auth_code)
        {
            Common.LoggerHelper.PayLog("PayV2_Params_InStr", "西亚会员余额消费--orderid:" + order_id + "--money:" + money.ToString() + "--auth_code:" + auth_code);
            DynamoDB.CpnActMchinRcd cpnMchinAcctRlt = null;
            Stopwatch stopwatchPay = new Stopwatch();
            stopwatchPay.Start();
            string result = "";
            // The lambda marks success before doing any work, so Success stays true only when the
            // body runs to completion under RunWithTry.
            Common.TipResult tipResult = new TipResult().RunWithTry(x =>
            {
                x.Success = true;
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start(); //  开始监视代码运行时间
                // GetXYfilename supplies the configuration name and fills cpnMchinAcctRlt through
                // its out parameter.
                var XmlFileName = GetXYfilename(out cpnMchinAcctRlt);
                stopwatch.Stop(); //  停止监视
                result = new PayBLL.XYPay.Submit(XmlFileName).Pay(order_id, money, auth_code).InnerXml;
            });
            stopwatchPay.Stop();
            string reply = "";
            if (tipResult.Success)
            {
                reply = result;
            }
            else
            {
                // In this envelope, HEAD sits inside BODY, whereas the other error replies in this
                // class place HEAD directly under WU_ROOT.
                reply = "<WU_ROOT>" +
                            "<BODY><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + tipResult.Message + "</MESSAGE></HEAD>" +
                            "</BODY>" +
                        "</WU_ROOT>";
            }
            // Elapsed time comes from stopwatchPay, so it covers configuration lookup and the
            // channel call together.
            Common.LoggerHelper.PayLog("PayV2_Result_OutStr", "orderid:" + order_id
                + "--money:" + money.ToString() + "--auth_code:" + auth_code
                + "---\n result:" + reply + "\n" + tipResult.Message + "\n支付时间：" + stopwatchPay.ElapsedMilliseconds.ToString());
            return reply;
        }
        /// <summary>
        /// Looks up the result of a member-balance transaction. It follows XYPay's pattern and
        /// differs only in the Inquire call and the logged fields.
        /// </summary>
        public string XYInquire(string orderId, string mobile, string logMonth, string balanceType)
        {
            Common.LoggerHelper.PayLog("Inquire_Params_InStr", "西亚会员余额交易结果查询--orderid:" + orderId + "--mobile:" + mobile + "--logMonth:" + logMonth + "--balanceType:" + balanceType);
            DynamoDB.CpnActMchinRcd cpnMchinAcctRlt = null;
            Stopwatch stopwatchPay = new Stopwatch();
            stopwatchPay.Start();
            string result = "";
            Common.TipResult tipResult = new TipResult().RunWithTry(x =>
            {
                x.Success = true;
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start(); //  开始监视代码运行时间
                var XmlFileName = GetXYfilename(out cpnMchinAcctRlt);
                stopwatch.Stop(); //  停止监视
                result = new PayBLL.XYPay.Submit(XmlFileName).Inquire(orderId, mobile, logMonth, balanceType).InnerXml;
            });
            stopwatchPay.Stop();
            string reply = "";
            if (tipResult.Success)
            {
                reply = result;
            }
            else
            {
                reply = "<WU_ROOT>" +
                            "<BODY><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + tipResult.Message + "</MESSAGE></HEAD>" +
                            "</BODY>" +
                        "</WU_ROOT>";
            }
            Common.LoggerHelper.PayLog("Inquire_Result_OutStr", "orderid:" + orderId + "--mobile:" + mobile + "--logMonth:" + logMonth + "--balanceType:" + balanceType
                + "---\n result:" + reply + "\n" + tipResult.Message + "\n支付时间：" + stopwatchPay.ElapsedMilliseconds.ToString());
            return reply;
        }
        /// <summary>
        /// Refunds a member-balance payment. It follows XYPay's pattern and passes amount, mobile
        /// and sourceId to the channel's Refund call.
        /// </summary>
        public string XYRefund(string orderId, int amount, string mobile, string sourceId)
        {
            Common.LoggerHelper.PayLog("Refund_Params_InStr", "西亚会员余额退款--orderid:" + orderId + "--mobile:" + mobile + "--amount:" + amount.ToString() + "--sourceId:" + sourceId);
            DynamoDB.CpnActMchinRcd cpnMchinAcctRlt = null;
            Stopwatch stopwatchPay = new Stopwatch();
            stopwatchPay.Start();
            string result = "";
            Common.TipResult tipResult = new TipResult().RunWithTry(x =>
            {
                x.Success = true;
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start(); //  开始监视代码运行时间
                var XmlFileName = GetXYfilename(out cpnMchinAcctRlt);
                stopwatch.Stop(); //  停止监视
                result = new PayBLL.XYPay.Submit(XmlFileName).Refund(orderId, amount, mobile, sourceId).InnerXml;
            });
            stopwatchPay.Stop();
            string reply = "";
            if (tipResult.Success)
            {
                reply = result;
            }
            else
            {
                reply = "<WU_ROOT>" +
                            "<BODY><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + tipResult.Message + "</MESSAGE></HEAD>" +
                            "</BODY>" +
                        "</WU_ROOT>";
            }
            // The log reuses the pay timing label, although here it measures the refund call.
            Common.LoggerHelper.PayLog("Refund_Result_OutStr", "orderid:" + orderId + "--mobile:" + mobile + "--amount:" + amount.ToString() + "--sourceId:" + sourceId
                + "---\n result:" + reply + "\n" + tipResult.Message + "\n支付时间：" + stopwatchPay.ElapsedMilliseconds.ToString());
            return reply;
        }
    }
}
