/*
 * Works out which payment method a scanned payment code belongs to and picks the company's
 * configured merchant channel record for a payment. It also wraps several channel calls behind XML
 * string replies: bank terminal activation, WeChat and Alipay face-pay credentials, and a
 * SwiftPass reversal. The methods share instance state from the partial class: GetPayTyp(string)
 * stores its argument in Auth_code before the private GetPayTyp reads it, and the channel lookups
 * read Auth_type, Pay_nd, CpnId, Area and IsOnline, so those must be set first. Replies built here
 * use a WU_ROOT envelope with HEAD and BODY/RETURN_DATA, the path that IsBsinessSuccess,
 * GetXmlNode and GetErrorMsg read back. Configuration comes from PayLogHelper.GetActCfg, and its
 * stored records and channel rules are merged before matching.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Common;
using Common.Enums;
using DynamoDB;
using PayModel;
using PayModel.Base;
using PayModel.DBPayModel;
using NORVADEX.Pay.EvroLin;
using NORVADEX.Pay.EvroLin.CCBQYF;
using NORVADEX.Pay.EvroLin.NoPay;
using System.Configuration;

namespace PayBLL
{
    public partial class PayWebSubmit : PayBase
    {
        /// <summary>
        /// 随机打乱List
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="ListT"></param>
        /// <returns></returns>
        public List<T> RandomSortList<T>(List<T> ListT)
        {
            // Insertion shuffle: each item goes to a random slot from 0 to the current count
            // inclusive, which gives every ordering an equal chance. For [a, b], a lands at 0,
            // then b at 0 gives [b, a] and b at 1 gives [a, b]. The input list is left unchanged
            // and a new list is returned.
            Random random = new Random();
            List<T> newList = new List<T>();
            foreach (T item in ListT)
            {
                newList.Insert(random.Next(newList.Count + 1), item);
            }
            return newList;
        }
        /// <summary>
        /// 获取支付方式
        /// </summary>
        private Enum_AuthType GetPayTyp()
        {
            // Auth_code must be non-null, since its length is read before the try block.
            int lenght = this.Auth_code.Length;
            try
            {
                // A nonzero pay type taken from Auth_type wins over any inference from the code
                // itself; 0 means not yet known.
                Enum_AuthType Enum_AuthType = 0;
                if (Auth_type != null)
                {
                    // The pay type sits in characters 7 to 9 of Auth_type, while the channel
                    // occupies 2 to 6 (see GetCpnActMchinRcd). A string shorter than ten
                    // characters, or a value Enum.Parse rejects, throws and ends in the generic
                    // error below.
                    Enum_AuthType = (Enum_AuthType)Enum.Parse(typeof(Enum_AuthType), this.Auth_type.Substring(7, 3));
                }
                if (Enum_AuthType != 0)
                {
                    return Enum_AuthType;
                }
                else if (lenght != 0)//支付宝、微信
                {
                    // Rules are tried in order and the first match wins, so the prefix checks come
                    // before the length checks. A code starting with "01" or "00" is UnionPay POS
                    // at any length, and "624" is caught here before the 62/63/64 rule further
                    // down can see it.
                    if (this.Auth_code.StartsWith("01") || this.Auth_code.StartsWith("00"))//银联
                    {
                        return Enum_AuthType.UPCPOS;//银联POS
                    }
                    else if (this.Auth_code.StartsWith("624"))
                    {
                         return Enum_AuthType.UPCPOS_BXLP; //银联_百信联票务
                    }
                    else if (lenght >= 18 && "10,11,12,13,14,15,16,17,18,19,".IndexOf(this.Auth_code.Substring(0, 2) + ",") != -1)
                    {
                        return Enum_AuthType.WX;//微信
                    }
                    else if (lenght > 15 && lenght < 25 && "25,26,27,28,29,30,".IndexOf(this.Auth_code.Substring(0, 2) + ",") != -1)
                    {
                        return Enum_AuthType.ALIPAY;//支付宝
                    }
                    else if (lenght == 35 && this.Auth_code.IndexOf("fp") == 0)
                    {
                        return Enum_AuthType.ALIPAY;//支付宝
                    }
                    else if (lenght == 19 && "62,63,64,".IndexOf(this.Auth_code.Substring(0, 2) + ",") != -1)
                    {
                        return Enum_AuthType.BXLP; //百信联票务
                    }
                    else if (lenght == 18 && "91,92,93,".IndexOf(this.Auth_code.Substring(0, 2) + ",") != -1)
                    {
                        return Enum_AuthType.JF; //京东支付
                    }
                    else if (lenght == 18 && "51,52,53,".IndexOf(this.Auth_code.Substring(0, 2) + ",") != -1)
                    {
                        return Enum_AuthType.CFT; //财付通
                    }
                    else if (lenght == 19 || lenght == 18)
                    {
                        string code2 = this.Auth_code.Substring(0, 2);
                        if ("66,88,".IndexOf(code2 + ",") != -1)
                        {
                            return Enum_AuthType.ZYT; //中原通
                        }
                    }
                    // Substring(0, 9) is evaluated only when the length is exactly 19, because of
                    // the short-circuit. A 19-character code with that nine-character prefix, or a
                    // 19- or 32-character code starting 71, is ZYT.
                    if ((lenght == 19 && "682734201,".IndexOf(this.Auth_code.Substring(0, 9) + ",") != -1) || ((lenght == 19 || lenght == 32) && "71,".IndexOf(this.Auth_code.Substring(0, 2) + ",") != -1))
                    {
                        return Enum_AuthType.ZYT; //中原通
                    }
                    else if (this.Auth_code.Contains("Alsavex"))
                    {
                        return Enum_AuthType.WX;//微信
                    }
                    else
                    {
                        throw new Exception("扫码的付款码暂不支持" + this.Auth_code + ",请切换微信/支付宝付款码");
                    }
                }
                else
                {
                    // Reached when Auth_code is empty.
                    throw new Exception("未扫描到付款码" + this.Auth_code + ",请重新扫描顾客微信/支付宝付款码");
                }
            }
            catch (Exception)
            {
                throw new Exception("当前支付付款码错误" + this.Auth_code + ",请重新扫码支付");
            }
        }

        /// <summary>
        /// 获取支付方式 1微信 2支付宝
        /// </summary>
        public XmlDocument GetPayTyp(string Auth_code)
        {
            // Public entry that reports the detected method as XML instead of throwing.
            LoggerHelper.PayLog("GetPayTyp_InStr", Auth_code);
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement returndataentity = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", returndataentity));
            // Stores the code on the instance because the private overload reads Auth_code rather
            // than taking a parameter. Auth_type is left as it is, so a nonzero value there still
            // takes precedence.
            this.Auth_code = Auth_code;
            int lenght = 0;
            try
            {
                // A null code throws here, and the outer catch then adds only a MESSAGE element,
                // with no return_code.
                lenght = Auth_code.Length;
                if (lenght != 0)//支付宝、微信
                {
                    bool state = false;
                    string message = "";
                    try
                    {
                        // This is the name of the detected enum value; a blank name leaves state
                        // false even without an exception.
                        message = GetPayTyp().GetName();
                        if (!string.IsNullOrWhiteSpace(message))
                        {
                            state = true;
                        }
                    }
                    catch (Exception)
                    {
                        message = "获取支付方式以失败，当前支付付款码错误" + Auth_code + ",请检查";
                    }

                    // return_code is SUCCESS whenever a non-empty code was given, so callers must
                    // read IsTrue to know whether detection worked. Auth_type carries the enum
                    // name on success and the error text on failure, and MESSAGE is empty on
                    // success. An empty code adds no elements at all.
                    returndataentity.Add(new XElement("return_code", "SUCCESS"));
                    returndataentity.Add(new XElement("MESSAGE", state ? "" : message));
                    returndataentity.Add(new XElement("IsTrue", state));
                    returndataentity.Add(new XElement("Auth_type", message));
                }
            }
            catch (Exception)
            {
                returndataentity.Add(new XElement("MESSAGE", "当前支付未传递付款码" + Auth_code));
            }
            XmlDocument xmlDocument = new XmlDocument();
            // Round-trips the XDocument text through XmlDocument because the method returns the
            // System.Xml type.
            xmlDocument.LoadXml(doc.ToString());
            LoggerHelper.PayLog("GetPayTyp_OutStr", doc.ToString());
            return xmlDocument;
        }

        /// <summary>
        /// 根据支付类型获取商户实际支付通道配置
        /// </summary>
        /// <param name="act">支付通道</param>
        /// <returns></returns>
        public PayModel.DBPayModel.CpnActMchinRcd GetCpnActMchinRcd(string act = "")
        {
            // Characters 2 to 6 of Auth_type name the channel. This parse sits outside the try, so
            // a short or unknown value throws to the caller instead of returning null.
            Enum_ChannelType paychannlcode = (Enum_ChannelType)Enum.Parse(typeof(Enum_ChannelType), this.Auth_type.Substring(2, 5));
            DynamoDB.CpnActMchinRcd cpnActMchinRcdmodel = null;
            try
            {
                ActCfg actCfg = PayLogHelper.GetActCfg(this.CpnId, this.Area, this.IsOnline);
                // Rule-derived entries are appended to the same list object actCfg holds, after
                // the stored records, so FirstOrDefault prefers a stored record over a rule with
                // the same channel and type.
                List<DynamoDB.CpnActMchinRcd> cpnActMchinRcdlist = actCfg.cpnActMchinRcd;

                actCfg.actChannelCfgRul.ForEach((obj) =>
                {
                    DynamoDB.CpnActMchinRcd cpnActMchinRcdmodel1 = new DynamoDB.CpnActMchinRcd();
                    cpnActMchinRcdmodel1.PayTyp = obj.PayTyp;
                    cpnActMchinRcdmodel1.PayChannel = obj.PayChannel;
                    cpnActMchinRcdmodel1.ActCfg = obj.ActCfg;
                    cpnActMchinRcdmodel1.Act = obj.Act;
                    cpnActMchinRcdlist.Add(cpnActMchinRcdmodel1);
                });

                // An explicit act wins. Otherwise the WX channel is split by Pay_nd, and any other
                // channel takes the first record on that channel whatever its pay type.
                if (!string.IsNullOrEmpty(act))
                {
                    cpnActMchinRcdmodel = cpnActMchinRcdlist.Where(a => a.Act == act).FirstOrDefault();
                }
                else if (paychannlcode == Enum_ChannelType.WX)//微信
                {
                    // To select the WX pay type, Pay_nd must be longer than two characters and
                    // start with "42"; a Pay_nd of exactly "42" goes to the ALIPAY branch.
                    if (paychannlcode == Enum_ChannelType.WX && this.Pay_nd.Length > 2 && this.Pay_nd.Substring(0, 2) == "42")
                    {
                        cpnActMchinRcdmodel = cpnActMchinRcdlist.Where(a => a.PayChannel == Enum_ChannelType.WX && a.PayTyp == Enum_AuthType.WX).FirstOrDefault();
                        if (cpnActMchinRcdmodel == null)
                        {
                            // The fallback matches rules on PayTyp alone, so it can return a rule
                            // whose PayChannel is not WX, which the list query above would have
                            // skipped. If no rule matches, the property access throws, the catch
                            // logs it and the method returns null.
                            ActChannelCfgRul actChannelCfgRul = actCfg.actChannelCfgRul.Where(c => c.PayTyp == Enum_AuthType.WX).FirstOrDefault();
                            cpnActMchinRcdmodel = new DynamoDB.CpnActMchinRcd { Act = actChannelCfgRul.Act, ActCfg = actChannelCfgRul.ActCfg, PayTyp = actChannelCfgRul.PayTyp, PayChannel = actChannelCfgRul.PayChannel };
                        }
                    }
                    else
                    {
                        // On the WX channel any other Pay_nd selects the record whose pay type is
                        // ALIPAY, the same pairing the Alipay face-pay methods below look for.
                        cpnActMchinRcdmodel = cpnActMchinRcdlist.Where(a => a.PayChannel == Enum_ChannelType.WX && a.PayTyp == Enum_AuthType.ALIPAY).FirstOrDefault();
                        if (cpnActMchinRcdmodel == null)
                        {
                            ActChannelCfgRul actChannelCfgRul = actCfg.actChannelCfgRul.Where(c => c.PayTyp == Enum_AuthType.ALIPAY).FirstOrDefault();
                            cpnActMchinRcdmodel = new DynamoDB.CpnActMchinRcd { Act = actChannelCfgRul.Act, ActCfg = actChannelCfgRul.ActCfg, PayTyp = actChannelCfgRul.PayTyp, PayChannel = actChannelCfgRul.PayChannel };
                        }
                    }
                }
                else
                {
                    cpnActMchinRcdmodel = cpnActMchinRcdlist.Where(a => a.PayChannel == paychannlcode).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                // Lookup errors are only logged, and the caller sees null.
                LoggerHelper.Log("GetCpnActMchinRcd：" + ex.Message + ex.InnerException?.Message);
            }


            if (cpnActMchinRcdmodel != null)
            {
                // PayTyp is handed back as a string built by EnumHelper.GetValueToString with
                // argument 3, while channel, ActCfg and Act are copied as they are.
                return new PayModel.DBPayModel.CpnActMchinRcd
                {
                    PayTyp = EnumHelper.GetValueToString(cpnActMchinRcdmodel.PayTyp, 3),
                    PayChannel = cpnActMchinRcdmodel.PayChannel,

                    ActCfg = cpnActMchinRcdmodel.ActCfg,
                    Act = cpnActMchinRcdmodel.Act,
                };
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// 根据支付类型获取商户实际支付通道配置-根据支付通道获取
        /// </summary>
        public PayModel.DBPayModel.CpnActMchinRcd GetCpnActMchinRcdCh(string PayChannel, string payTyp)
        {
            // Same lookup as GetCpnActMchinRcd, but the channel comes from the PayChannel argument
            // instead of Auth_type, with no act override and no Pay_nd test. An unknown channel
            // name throws before the try.
            Enum_ChannelType paychannlcode = (Enum_ChannelType)Enum.Parse(typeof(Enum_ChannelType), PayChannel);
            DynamoDB.CpnActMchinRcd cpnActMchinRcdmodel = null;
            try
            {

                ActCfg actCfg = PayLogHelper.GetActCfg(this.CpnId, this.Area, this.IsOnline);

                List<DynamoDB.CpnActMchinRcd> cpnActMchinRcdlist = actCfg.cpnActMchinRcd;
                actCfg.actChannelCfgRul.ForEach((obj) =>
                {
                    DynamoDB.CpnActMchinRcd cpnActMchinRcdmodel1 = new DynamoDB.CpnActMchinRcd();
                    cpnActMchinRcdmodel1.PayTyp = obj.PayTyp;
                    cpnActMchinRcdmodel1.PayChannel = obj.PayChannel;
                    cpnActMchinRcdmodel1.ActCfg = obj.ActCfg;
                    cpnActMchinRcdmodel1.Act = obj.Act;
                    cpnActMchinRcdlist.Add(cpnActMchinRcdmodel1);
                });

                if (paychannlcode == Enum_ChannelType.WX)//微信
                {
                    // Only the exact string "001" selects the WX pay type; any other payTyp,
                    // including null, selects ALIPAY. There is no rule fallback here, although
                    // rule entries were already merged into the list.
                    if (payTyp == "001")//传统支付方式
                    {
                        cpnActMchinRcdmodel = cpnActMchinRcdlist.Where(a => a.PayChannel == Enum_ChannelType.WX && a.PayTyp == Enum_AuthType.WX).FirstOrDefault();
                    }
                    else
                    {
                        cpnActMchinRcdmodel = cpnActMchinRcdlist.Where(a => a.PayChannel == Enum_ChannelType.WX && a.PayTyp == Enum_AuthType.ALIPAY).FirstOrDefault();
                    }
                }
                else
                {
                    cpnActMchinRcdmodel = cpnActMchinRcdlist.Where(a => a.PayChannel == paychannlcode).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                LoggerHelper.Log("GetCpnActMchinRcd：" + ex.Message + ex.InnerException?.Message);
            }


            // Returns null when nothing matched or when the lookup threw.
            if (cpnActMchinRcdmodel != null)
            {
                return new PayModel.DBPayModel.CpnActMchinRcd
                {
                    PayTyp = EnumHelper.GetValueToString(cpnActMchinRcdmodel.PayTyp, 3),
                    PayChannel = cpnActMchinRcdmodel.PayChannel,

                    ActCfg = cpnActMchinRcdmodel.ActCfg,
                    Act = cpnActMchinRcdmodel.Act,
                };
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// 交易是否成功
        /// </summary>
        /// <param name="xmlresult"></param>
        /// <returns></returns>
        private bool IsBsinessSuccess(string xmlresult)
        {
            // Returns true only when return_code exists and its text is exactly "SUCCESS". A
            // missing node gives false, and so does text that fails to parse as XML, after the raw
            // text is logged.
            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(xmlresult);
                XmlNode xmlNode = xmlDocument.SelectSingleNode("/WU_ROOT/BODY/RETURN_DATA/return_code");
                if (xmlNode == null)
                {
                    return false;
                }
                else
                {
                    return xmlNode.InnerText == "SUCCESS";
                }
            }
            catch (Exception)
            {
                LoggerHelper.Log(xmlresult);
                return false;
            }

        }

        /// <summary>
        /// 返回值解析
        /// </summary>
        /// <param name="xmlresult"></param>
        /// <returns></returns>
        private string GetXmlNode(string xmlresult, string key)
        {
            // Empty or null input gives "". Otherwise key is appended to the RETURN_DATA path; for
            // example, key "MESSAGE" reads /WU_ROOT/BODY/RETURN_DATA/MESSAGE. There is no try
            // here, so malformed XML throws to the caller, while a missing node gives "".
            if (!string.IsNullOrEmpty(xmlresult))
            {
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(xmlresult);
                XmlNode xmlNode = xmlDocument.SelectSingleNode("/WU_ROOT/BODY/RETURN_DATA/" + key);
                if (xmlNode == null)
                {
                    return "";
                }
                else
                {
                    return xmlNode.InnerText;
                }
            }
            else
            {
                return "";
            }

        }

        private string GetErrorMsg(string xmlresult)
        {
            try
            {
                XmlDocument xmlDocument = new XmlDocument();

                xmlDocument.LoadXml(xmlresult);
                XmlNode xmlNode = xmlDocument.SelectSingleNode("/WU_ROOT/BODY/RETURN_DATA/return_msg");
                XmlNode xmlNode1 = xmlDocument.SelectSingleNode("/WU_ROOT/BODY/RETURN_DATA/MESSAGE");
                // A non-empty return_msg wins; otherwise MESSAGE is used. Null comes back when
                // neither node exists, and text that fails to parse gives "" after being logged.
                if (xmlNode != null && !string.IsNullOrEmpty(xmlNode.InnerText))
                {
                    return xmlNode.InnerText;
                }
                else
                {
                    return xmlNode1 != null ? xmlNode1.InnerText : null;
                }
            }
            catch (Exception)
            {
                LoggerHelper.Log(xmlresult);
                return "";
            }

        }

        /// <summary>
        /// 获取微信或支付宝通道
        /// </summary>
        /// <param name="cpnId"></param>
        /// <param name="area"></param>
        /// <param name="IsOnline"></param>
        /// <param name="enum_ChannelType"></param>
        /// <returns></returns>
        private string GetPayChannel(string cpnId, string area, string IsOnline, Enum_ChannelType enum_ChannelType)
        {
            // 验证所选通道是否已经配置
            ActCfg actCfg = PayLogHelper.GetActCfg(cpnId, area, IsOnline);
            // The lookup uses the IsOnline argument, but the string format below follows the
            // IsOnline application setting, which can differ from it.
            string actCfgstr = "";

            // Takes the first record on the channel regardless of pay type. If there is no record,
            // it throws with the channel description, company and area in the message.
            DynamoDB.CpnActMchinRcd pay = actCfg.cpnActMchinRcd.Where(x => x.PayChannel == enum_ChannelType).FirstOrDefault();
            if (pay == null)
            {
                throw new Exception("[券支付]当前所选通道:" + EnumHelper.GetDescription(enum_ChannelType) + ",未在当前企业" + cpnId + ",当前区域" + area + "配置,请联系相关负责人");
            }
            if (ConfigurationManager.AppSettings.Get("IsOnline") == "0")
            {
                // With the setting "0" the result is Act followed by PayTyp formatted as text, so
                // Act "X" with PayTyp WX gives "XWX". Any other setting returns the stored ActCfg.
                actCfgstr = string.Format("{0}{1}", pay.Act, pay.PayTyp);
            }
            else
            {
                actCfgstr = pay.ActCfg;
            }

            return actCfgstr;
        }

        /// <summary>
        /// 主扫激活
        /// </summary>
        /// <param name="cpnId"></param>
        /// <param name="area"></param>
        /// <param name="rec_organ"></param>
        /// <returns></returns>
        public string CCBMispayActive(string cpnId, string area, string rec_organ)
        {
            // CpnId and Area are stored on the instance first, because the channel lookups in this
            // class read those fields rather than parameters.
            this.CpnId = cpnId;
            this.Area = area;
            var pay = GetCpnActMchinRcd(Enum_AuthType.WX, Enum_ChannelType.CCBQYF);
            // The ActCfg of the WX pay-type record on the CCBQYF channel, together with rec_organ,
            // configures the terminal activation call.
            NORVADEX.Pay.EvroLin.CCBQYF.Submit model = new NORVADEX.Pay.EvroLin.CCBQYF.Submit(rec_organ, pay.ActCfg);
            return model.MispayActive();
        }
        #region 微信人脸支付
        /// <summary>
        /// 获取微信人脸支付调支付SDK调用凭证
        /// </summary>
        /// <param name="rec_organ"></param>
        /// <param name="rec_oranName"></param>
        /// <param name="rec_device"></param>
        /// <param name="rawdata">人脸识别成功后 返回的信息</param>
        /// <param name="cpnId"></param>
        /// <param name="area"></param>
        /// <returns></returns>
        public string GetWxPayFaceAuthinfo(string rec_organ, string rec_oranName,
            string rec_device, string rawdata, string cpnId, string area)
        {
            // Uses the instance IsOnline, not a parameter. Configuration problems throw before the
            // try, while failures of the SDK credential call are turned into an error envelope.
            ActCfg actCfg = PayLogHelper.GetActCfg(cpnId, area, IsOnline);
            if (actCfg == null || !(actCfg.cpnActMchinRcd.Count > 0))
            {
                throw new Exception("未获取当前企业微信配置,请联系管理员!");
            }
            else if (actCfg.cpnActMchinRcd.Where(a => a.PayChannel == Enum_ChannelType.WX && a.PayTyp == Enum_AuthType.WX).FirstOrDefault() == null)
            {
                throw new Exception("当前企业未配置微信支付,请联系管理员!");
            }

            string returnInfo = string.Empty;
            NORVADEX.Pay.EvroLin.NoPay.Submit.Log("GetWxPayFaceAuthinfo_Params_InStr", "rec_organ:" + rec_organ + "--rec_oranName:" + rec_oranName +
                "--rec_device:" + rec_device + "--rawdata:" + rawdata);
            try
            {
                // The lookup is repeated here after the check above has confirmed a match exists,
                // and the InnerXml of the returned document becomes the reply.
                returnInfo = new NORVADEX.Pay.EvroLin.WeixinPay.V3Helper(actCfg.cpnActMchinRcd.Where(
                a => a.PayChannel == Enum_ChannelType.WX && a.PayTyp == Enum_AuthType.WX).FirstOrDefault().ActCfg).GetWxPayFaceAuthinfo(rec_organ, rec_oranName, rec_device, rawdata).InnerXml;
            }
            catch (Exception ex)
            {
                // The error envelope carries the exception text in HEAD/MESSAGE and an empty BODY,
                // so IsBsinessSuccess on it returns false.
                returnInfo = "<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" " +
                    "xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE>" +
                    "<CODE>200</CODE><TITLE>系统异常</TITLE><MESSAGE>" + ex.Message + ex + "InnerException:" + ex.InnerException?.Message
                    + "</MESSAGE></HEAD><BODY/></WU_ROOT>";
            }

            NORVADEX.Pay.EvroLin.NoPay.Submit.Log("GetWxPayFaceAuthinfo_Params_OutStr", returnInfo);

            return returnInfo;
        }
        #endregion

        #region 支付宝刷脸付
        /// <summary>
        /// 获取支付宝刷脸付调支付SDK调用凭证,业务类型传zolozAuthentication.custom.FTOKEN.pay
        /// </summary>
        public string GetAliPayFaceAuthinfo(string cpnId, string area, string bizContent)
        {
            // Alipay settings are stored as a record on the WX channel with the ALIPAY pay type.
            // Unlike the WeChat method, configuration problems come back as a failure result
            // string instead of an exception.
            ActCfg actCfg = PayLogHelper.GetActCfg(cpnId, area, IsOnline);
            if (actCfg == null || !(actCfg.cpnActMchinRcd.Count > 0))
            {
                return _Base.XMLResult.ToResultString(_Base.XMLResult.Faild("未获取当前企业支付宝配置,请联系管理员!", "内部错误"));
            }
            else if (actCfg.cpnActMchinRcd.Where(a => a.PayChannel == Enum_ChannelType.WX && a.PayTyp == Enum_AuthType.ALIPAY).FirstOrDefault() == null)
            {
                return _Base.XMLResult.ToResultString(_Base.XMLResult.Faild("未获取当前企业支付宝配置,请联系管理员!", "内部错误"));
            }

            string returnInfo = string.Empty;
            NORVADEX.Pay.EvroLin.NoPay.Submit.Log("GetAliPayFaceAuthinfo_Params_InStr", "bizContent:" + bizContent);
            try
            {
                returnInfo = new NORVADEX.Business.Pay.API.AlipayComV2.Submit(actCfg.cpnActMchinRcd.Where(
                a => a.PayChannel == Enum_ChannelType.WX && a.PayTyp == Enum_AuthType.ALIPAY).FirstOrDefault().ActCfg).GetAliPayFaceAuthinfo(bizContent).InnerXml;
            }
            catch (Exception ex)
            {
                // An exception returns the failure string directly, so the output log line below
                // is written only on success.
                return _Base.XMLResult.ToResultString(_Base.XMLResult.Faild(ex.Message
                    + ex + "InnerException:" + ex.InnerException?.Message, "系统异常"));
            }
            NORVADEX.Pay.EvroLin.NoPay.Submit.Log("GetAliPayFaceAuthinfo_Params_OutStr", returnInfo);

            return returnInfo;
        }

        /// <summary>
        /// 发起刷脸支付
        /// </summary>
        public string GetAliPayFacepayOrderQuery(string cpnId, string area, string ftoken, string biz_type, string zim_id)
        {
            // Uses the same checks and failure handling as GetAliPayFaceAuthinfo, here passing
            // ftoken, biz_type and zim_id on to start the face payment.
            ActCfg actCfg = PayLogHelper.GetActCfg(cpnId, area, IsOnline);
            if (actCfg == null || !(actCfg.cpnActMchinRcd.Count > 0))
            {
                return _Base.XMLResult.ToResultString(_Base.XMLResult.Faild("未获取当前企业支付宝配置,请联系管理员!", "内部错误"));
            }
            else if (actCfg.cpnActMchinRcd.Where(a => a.PayChannel == Enum_ChannelType.WX && a.PayTyp == Enum_AuthType.ALIPAY).FirstOrDefault() == null)
            {
                return _Base.XMLResult.ToResultString(_Base.XMLResult.Faild("当前企业未配置支付宝支付,请联系管理员!", "内部错误"));
            }

            string returnInfo = string.Empty;
            NORVADEX.Pay.EvroLin.NoPay.Submit.Log("GetAliPayFacepayOrderQuery_Params_InStr", "ftoken:" + ftoken +
                ",biz_type:" + biz_type + ",zim_id:" + zim_id);
            try
            {
                returnInfo = new NORVADEX.Business.Pay.API.AlipayComV2.Submit(actCfg.cpnActMchinRcd.Where(
                a => a.PayChannel == Enum_ChannelType.WX && a.PayTyp == Enum_AuthType.ALIPAY).FirstOrDefault().ActCfg).GetAliPayFacepayOrderQuery(ftoken, biz_type, zim_id).InnerXml;
            }
            catch (Exception ex)
            {
                return _Base.XMLResult.ToResultString(_Base.XMLResult.Faild(ex.Message
                    + ex + "InnerException:" + ex.InnerException?.Message, "系统异常"));
            }
            NORVADEX.Pay.EvroLin.NoPay.Submit.Log("GetAliPayFacepayOrderQuery_Params_OutStr", returnInfo);

            return returnInfo;
        }
        #endregion
        /// <summary>
        /// 冲正调用
        /// </summary>
        /// <param name="orderID"></param>
        /// <returns></returns>
        public string FwtCongz(string orderID, string cpnId, string area)
        {
            // When cpnId is empty, both company and area come from the ErpCpnId and Area
            // application settings, even if an area was passed in.
            if (string.IsNullOrEmpty(cpnId))
            {
                cpnId = ConfigurationManager.AppSettings["ErpCpnId"];
                area = ConfigurationManager.AppSettings["Area"];
            }

            XDocument doc = null;
            //初始化返回xml
            doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement returndataentity = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", returndataentity));
            try
            {
                string code;
                string message;
                ActCfg actCfg = PayLogHelper.GetActCfg(cpnId, area, IsOnline);
                // The reversal uses the first record on the MYT channel, whatever its pay type.
                var cpnActMchinRcdmodel = actCfg.cpnActMchinRcd.Where(x => x.PayChannel == Enum_ChannelType.MYT).FirstOrDefault();
                if (cpnActMchinRcdmodel == null)
                {
                    throw new Exception("当前企业未配置相关支付通道,或没有启用相关支付通道,请联系相关负责人");
                }
                string actCfgstr = "";
                // Same choice as GetPayChannel: the IsOnline setting "0" builds Act plus PayTyp,
                // and anything else uses the stored ActCfg.
                if (ConfigurationManager.AppSettings.Get("IsOnline") == "0")
                {
                    actCfgstr = string.Format("{0}{1}", cpnActMchinRcdmodel.Act, cpnActMchinRcdmodel.PayTyp);
                }
                else
                {
                    actCfgstr = cpnActMchinRcdmodel.ActCfg;
                }
                // The SwiftPass reversal of the order decides the answer: 1 when it succeeded, 0
                // otherwise.
                var result = new NORVADEX.Pay.EvroLin.SwiftPass.SwiftPassPay(actCfgstr).ReserveOrder(orderID) ? 1 : 0;
                if (result != 0)
                {
                    code = "SUCCESS";
                    message = "冲正成功";
                }
                else
                {
                    code = "FAIL";
                    message = "冲正失败";
                }

                // Whether the reversal succeeds or fails, the reply has return_code SUCCESS or
                // FAIL and a MESSAGE, both readable through IsBsinessSuccess and GetErrorMsg.
                returndataentity.Add(new XElement("return_code", code));
                returndataentity.Add(new XElement("MESSAGE", message));
            }

            catch (Exception ex)
            {
                // Any exception, including missing configuration, replaces the whole document with
                // a HEAD-only error envelope whose BODY has no RETURN_DATA, so IsBsinessSuccess
                // reads it as false.
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" " +
                    "xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE>" +
                    "<TITLE>FwtCongz内部错误</TITLE><MESSAGE>" + ex.Message + ex + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }

            System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();

            xmlDocument.LoadXml(doc.ToString());
            // Returns the XML text rather than the document object.
            return xmlDocument.InnerXml;
        }
    }
}
