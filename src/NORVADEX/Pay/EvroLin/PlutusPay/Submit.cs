/*
 * Sends pay, query, reverse, refund and refund-query requests to a remote payment gateway and
 * turns each reply into a small XML document for the caller. The constructor loads the gateway
 * URL, developer id, hex AES key, signing keys and a device-to-sn table from an encrypted settings
 * file, and the five gateway operations all depend on those fields being set. Each operation finds
 * the sn for the device, builds a JSON body, AES-encrypts it, Base64-encodes it, signs the
 * ciphertext bytes and posts devId, content and signature through doRequest. doRequest verifies
 * the reply signature and decrypts its content. The calling method then maps the decrypted status
 * to a return_code under WU_ROOT/BODY/RETURN_DATA, and any exception is caught in that method and
 * reported in the same XML shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Security.Cryptography;
using NORVADEX.Pay.EvroLin.NoPay;
using NORVADEX.Pay.EvroLin.PayRecord;
using PayModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading;
using Common;
using PayBLL;

namespace NORVADEX.Pay.EvroLin.PlutusPay
{
    /// <summary>
    /// 盈播平台
    /// </summary>  
    public class Submit
    {
        // 请求地址
        private string URL;

        // 商户id 在平台查看
        private string devId;

        // AES密钥(十六进制)
        private string aesKey;

        // rsa私钥
        private string PrvKey;
        // rsa平台公钥
        private string PubKey;
        /// <summary>
        /// Device-to-sn table deserialized from the Relations JSON. Each operation takes the first
        /// entry whose device equals the given device and sends its sn. It stays null if the
        /// constructor returned early, so every lookup throws and ends in the operation's catch
        /// block.
        /// </summary>
        private List<PlutusPayModel> Relations;


        /// <summary>
        /// Reads settings from an encrypted file. A missing or blank element returns before any
        /// field is assigned, leaving all six null. An exception from the Relations JSON comes
        /// after the other five are set, leaving only Relations null. Every exception is swallowed,
        /// so bad settings only show up when an operation fails.
        /// </summary>
        public Submit(String filename)
        {
            XElement xxx = null;
            try
            {
                // The file is decrypted with the value of GetSystemInfo.GetMacAddress() as the
                // second argument; a null result makes the first Element call throw, which the
                // empty catch swallows.
                xxx = Utils.FileEncrypt.DecryptFile(filename, GetSystemInfo.GetMacAddress());

                // Checks run in a fixed order and stop at the first absent element; because of
                // Trim, an element holding only spaces counts as blank.
                if (xxx.Element("URL") == null || string.IsNullOrEmpty(xxx.Element("URL").Value.Trim()))
                {
                    return;
                }
                else if (xxx.Element("devId") == null || string.IsNullOrEmpty(xxx.Element("devId").Value.Trim()))
                {
                    return;
                }
                else if (xxx.Element("aesKey") == null || string.IsNullOrEmpty(xxx.Element("aesKey").Value.Trim()))
                {
                    return;
                }
                else if (xxx.Element("PrvKey") == null || string.IsNullOrEmpty(xxx.Element("PrvKey").Value.Trim()))
                {
                    return;
                }
                else if (xxx.Element("PubKey") == null || string.IsNullOrEmpty(xxx.Element("PubKey").Value.Trim()))
                {
                    return;
                }
                else if (xxx.Element("Relations") == null || string.IsNullOrEmpty(xxx.Element("Relations").Value.Trim()))
                {
                    return;
                }

                // Values are trimmed so stray whitespace around the URL or the keys never reaches
                // request building or hex parsing.
                URL = xxx.Element("URL").Value.Trim();
                devId = xxx.Element("devId").Value.Trim();
                aesKey = xxx.Element("aesKey").Value.Trim();
                PrvKey = xxx.Element("PrvKey").Value.Trim();
                PubKey = xxx.Element("PubKey").Value.Trim();
                // Relations holds JSON text inside the XML element. A JSON null gives a null list,
                // and malformed JSON throws into the empty catch after the other five fields are
                // already set.
                Relations = JsonConvert.DeserializeObject<List<PlutusPayModel>>(xxx.Element("Relations").Value.Trim());
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// 支付 
        /// </summary>
        /// <param name="order_id">订单号</param>
        /// <param name="subject">商品标题</param>
        /// <param name="money">支付金额,单位为 分</param>
        /// <param name="discountableMoney">参与优惠金额,单位为 分</param> 
        /// <param name="auth_type">-</param>
        /// <param name="auth_code">用于被扫支付时向用户侧读取淘宝条形码、二维码等内容的身份标识</param> 
        /// <param name="rec_organ">商户号</param>
        /// <param name="rec_device">机具号</param>
        /// <param name="rec_man">结算员(商家POS的操作员)</param>
        /// <param name="goods_info">商品名称</param>
        /// <returns></returns>
        public XmlDocument Pay(string order_id, string subject, int money, int discountableMoney, string auth_type, string auth_code, string rec_organ, string rec_device, string rec_man,string goods_info)
        {
            // The reply skeleton is built before the try, so every path, the catch included, fills
            // the same RETURN_DATA element and returns WU_ROOT holding an empty HEAD plus
            // BODY/RETURN_DATA.
            XDocument xdoc = null;
            xdoc = XDocument.Parse("<WU_ROOT>" +
                   "<HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" />" +
                   "</WU_ROOT>");
            XElement temp_Data = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", temp_Data));
            try
            {
                // With no device given, the first eight characters of order_id serve as the device
                // key. An order_id shorter than eight characters throws
                // ArgumentOutOfRangeException, which the catch reports as code 10001.
                if (string.IsNullOrEmpty(rec_device))
                {
                    rec_device = order_id.Substring(0, 8);
                }
                // String equality here is ordinal, so device matching is case-sensitive, and with
                // duplicate device entries only the first sn is used.
                var model = Relations.FirstOrDefault(t => t.device == rec_device);
                if (model == null)
                {
                    // Thrown so that the catch reports the unconfigured device as return_code
                    // 10001 with this message.
                    throw new Exception("找不到设备对应的SN，请修改配置");
                }
                //支付
                //1.构造报文信息

                JObject jObject = new JObject();
                // sn comes from the matched Relations entry; the device string itself is never
                // sent.
                jObject.Add("sn", model.sn);
                jObject.Add("outTradeId", order_id);//①商户订单号，必须保证唯一性,字母、数字组合，最长32位
                jObject.Add("authCode", auth_code);//②授权码，即扫码设备拿到的扫CODE的内容
                // money goes out unchanged as an integer number of fen, so 12.34 yuan arrives as
                // 1234.
                jObject.Add("tradeAmount", money);//③交易金额，单位：分
                jObject.Add("payTypeId", "0");//④支付方式标识 0到平台选渠道
                jObject.Add("remark", goods_info); //商品名称

                Dictionary<String, String> result = new Dictionary<String, String>();
                result.Add("devId", devId);
                // The JSON text is UTF-8 encoded, encrypted with the key that strToToHexByte
                // parses from aesKey, then Base64-encoded. With PKCS7 padding, a 50-byte body
                // becomes 64 bytes of ciphertext, or 88 Base64 characters. If AesEncrypt returns
                // null, Convert.ToBase64String throws ArgumentNullException into the catch.
                result.Add("content", Convert.ToBase64String(AesEncrypt(Encoding.UTF8.GetBytes(jObject.ToString()), strToToHexByte(aesKey))));
                // The signature covers the raw ciphertext bytes, recovered by decoding the content
                // entry just added, not the Base64 text or the plaintext. doRequest verifies
                // replies over the same kind of bytes.
                result.Add("signature", Tools.SignatureFormatter(PrvKey, Convert.FromBase64String(result.FirstOrDefault(t => t.Key == "content").Value), "SHA256"));
                NoPay.Submit.Log("PlutusPay", "request-----" + order_id + "----" + JsonConvert.SerializeObject(result));
                // doRequest throws on a non-zero code or a failed signature check, so those cases
                // reach the catch and come back as 10001.
                Dictionary<String, String> map = doRequest(result, "/v2/pay");
                NoPay.Submit.Log("PlutusPay", "response-----" + order_id + "----" + JsonConvert.SerializeObject(map));
                // Only a non-empty reply with code "0" has its content parsed; by now content is
                // already decrypted JSON text.
                if (map != null && map.Count > 0 && map["code"].ToString() == "0")
                {
                    // The decrypted content must be a flat JSON object whose values convert to
                    // strings; a nested object or array makes the deserializer throw into the
                    // catch.
                    Dictionary<String, String> resultMap = (Dictionary<String, String>)JsonConvert.DeserializeObject(map["content"], typeof(Dictionary<String, String>));
                    // Status "1" means paid. "0" means still in progress and maps to USER_PAYING
                    // so the caller queries later. Any other value is FAIL, with the gateway's
                    // remark as MESSAGE. A missing status, tradeId, payTypeId or remark key throws
                    // KeyNotFoundException into the catch.
                    if (resultMap["status"].ToString() == "1")
                    {
                        temp_Data.Add(new XElement("return_code", "SUCCESS"));
                        temp_Data.Add(new XElement("MESSAGE", "交易成功"));
                        // payment carries a display name from TypeName, which is empty for an
                        // unrecognised channel code.
                        temp_Data.Add(new XElement("payment", TypeName(resultMap["payTypeId"].ToString())));
                        temp_Data.Add(new XElement("pay_nd", resultMap["tradeId"].ToString()));
                        // Every decrypted field is also copied as a child element named after its
                        // key. A key that is not a valid XML name makes XElement throw, and the
                        // trade id appears both as pay_nd and as tradeId.
                        foreach (var item in resultMap)
                        {
                            temp_Data.Add(new XElement(item.Key, item.Value));
                        }
                        XmlDocument req = new XmlDocument();
                        // The XDocument is serialised and reparsed to return an XmlDocument, the
                        // type every operation returns.
                        req.LoadXml(xdoc.ToString());
                        return req;

                    }
                    else if (resultMap["status"].ToString() == "0")
                    {
                        // This branch adds no payment element; unlike the success and failure
                        // branches, payTypeId is not read for an in-progress trade.
                        temp_Data.Add(new XElement("return_code", "USER_PAYING"));
                        temp_Data.Add(new XElement("MESSAGE", "需要查询"));
                        temp_Data.Add(new XElement("pay_nd", resultMap["tradeId"].ToString()));
                        foreach (var item in resultMap)
                        {
                            temp_Data.Add(new XElement(item.Key, item.Value));
                        }
                        XmlDocument req = new XmlDocument();
                        req.LoadXml(xdoc.ToString());
                        return req;
                    }
                    else
                    {
                        temp_Data.Add(new XElement("return_code", "FAIL"));
                        temp_Data.Add(new XElement("MESSAGE", resultMap["remark"].ToString()));
                        temp_Data.Add(new XElement("payment", TypeName(resultMap["payTypeId"].ToString())));
                        temp_Data.Add(new XElement("pay_nd", resultMap["tradeId"].ToString()));
                        foreach (var item in resultMap)
                        {
                            temp_Data.Add(new XElement(item.Key, item.Value));
                        }
                        XmlDocument req = new XmlDocument();
                        req.LoadXml(xdoc.ToString());
                        return req;
                    }

                }
                else
                {
                    // Reached when map is null, empty or has a code other than "0"; it returns a
                    // fixed FAIL message with no gateway fields.
                    temp_Data.Add(new XElement("return_code", "FAIL"));
                    temp_Data.Add(new XElement("MESSAGE", "交易失败"));
                    XmlDocument req = new XmlDocument();
                    req.LoadXml(xdoc.ToString());
                    return req;
                }

            }
            catch (Exception e)
            {
                // The full exception text is logged under a separate error log name. return_code
                // 10001 sets these exceptions apart from a FAIL status decoded from a reply.
                NoPay.Submit.Log("PlutusPayerror", e.Message + "--------" + e.ToString());
                temp_Data.Add(new XElement("return_code", "10001"));
                temp_Data.Add(new XElement("MESSAGE", "错误信息：" + e.Message));
                XmlDocument req = new XmlDocument();
                req.LoadXml(xdoc.ToString());
                NoPay.Submit.Log("PlutusPayerror", e.Message);
                return req;
            }
        }


        /// <summary>
        /// 查询 
        /// </summary> 
        /// <param name="order_id">订单号 (本系统订单号)</param>
        /// <param name="rec_organ">机构号</param>
        /// <param name="pr">订单记录</param>
        /// <param name="device">设备号</param>
        /// <returns></returns>
        public XmlDocument Inquire(string order_id, string rec_organ, ref QueryRecord pr, string device = "")
        {
            // Same request pipeline as Pay, sending only sn and outTradeId to /v2/query. It also
            // records the outcome in pr and, for final states, in the order store through
            // PayLogHelper.
            XDocument xdoc = null;

            xdoc = XDocument.Parse("<WU_ROOT>" +
                   "<HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" />" +
                   "</WU_ROOT>");
            XElement temp_Data = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", temp_Data));
            try
            {
                if (string.IsNullOrEmpty(device))
                {
                    // Same default as Pay: the first eight characters of order_id, with a shorter
                    // id ending in the catch as 10001.
                    device = order_id.Substring(0, 8);
                }
                var model = Relations.FirstOrDefault(t => t.device == device);
                if (model == null)
                {
                    throw new Exception("找不到设备对应的SN，请修改配置");
                }
                //1.构造报文信息

                JObject jObject = new JObject();
                jObject.Add("sn", model.sn);
                jObject.Add("outTradeId", order_id);//①商户订单号，必须保证唯一性,字母、数字组合，最长32位

                //2.传输数据
                Dictionary<String, String> result = new Dictionary<String, String>();
                result.Add("devId", devId);
                result.Add("content", Convert.ToBase64String(AesEncrypt(Encoding.UTF8.GetBytes(jObject.ToString()), strToToHexByte(aesKey))));
                result.Add("signature", Tools.SignatureFormatter(PrvKey, Convert.FromBase64String(result.FirstOrDefault(t => t.Key == "content").Value), "SHA256"));
                Dictionary<String, String> map = doRequest(result, "/v2/query");

                if (map != null && map.Count > 0 && map["code"].ToString() == "0")
                {
                    Dictionary<String, String> resultMap = (Dictionary<String, String>)JsonConvert.DeserializeObject(map["content"], typeof(Dictionary<String, String>));
                    // Status "1" sets SUCCESS on pr and in the order store. "0" sets only pr to
                    // UNKNOWN and leaves the stored state alone. Any other status sets NOTSEND in
                    // both.
                    if (resultMap["status"].ToString() == "1")
                    {
                        pr.Stt = Common.Enums.Enum_PayStatuss.SUCCESS;
                        // pr and the order store are updated before any reply field is read, so
                        // they stay at SUCCESS even if a later step throws into the catch.
                        new PayLogHelper().UpdateOrderstate(order_id, Common.Enums.Enum_PayStatuss.SUCCESS);
                        temp_Data.Add(new XElement("return_code", "SUCCESS"));
                        temp_Data.Add(new XElement("MESSAGE", "支付成功"));
                        temp_Data.Add(new XElement("pay_nd", resultMap["tradeId"].ToString()));
                        temp_Data.Add(new XElement("payment", TypeName(resultMap["payTypeId"].ToString())));
                        foreach (var item in resultMap)
                        {
                            temp_Data.Add(new XElement(item.Key, item.Value));
                        }
                        XmlDocument req = new XmlDocument();
                        req.LoadXml(xdoc.ToString());
                        return req;

                    }
                    else if (resultMap["status"].ToString() == "0")
                    {
                        pr.Stt = Common.Enums.Enum_PayStatuss.UNKNOWN;
                        temp_Data.Add(new XElement("return_code", "USER_PAYING"));
                        temp_Data.Add(new XElement("MESSAGE", "需要查询"));
                        temp_Data.Add(new XElement("pay_nd", resultMap["tradeId"].ToString()));
                        temp_Data.Add(new XElement("payment", TypeName(resultMap["payTypeId"].ToString())));
                        foreach (var item in resultMap)
                        {
                            temp_Data.Add(new XElement(item.Key, item.Value));
                        }
                        XmlDocument req = new XmlDocument();
                        req.LoadXml(xdoc.ToString());
                        return req;
                    }
                    else
                    {
                        // The FAIL branch writes NOTSEND both to pr and to the order store before
                        // building the reply.
                        pr.Stt = Common.Enums.Enum_PayStatuss.NOTSEND;
                        new PayLogHelper().UpdateOrderstate(order_id, Common.Enums.Enum_PayStatuss.NOTSEND);
                        temp_Data.Add(new XElement("return_code", "FAIL"));
                        temp_Data.Add(new XElement("MESSAGE", resultMap["remark"].ToString()));
                        temp_Data.Add(new XElement("pay_nd", resultMap["tradeId"].ToString()));
                        temp_Data.Add(new XElement("payment", TypeName(resultMap["payTypeId"].ToString())));
                        foreach (var item in resultMap)
                        {
                            temp_Data.Add(new XElement(item.Key, item.Value));
                        }
                        XmlDocument req = new XmlDocument();
                        req.LoadXml(xdoc.ToString());
                        return req;
                    }

                }
                else
                {
                    // Neither this branch nor the catch touches pr or the order store, so the
                    // record keeps whatever status it had before the call.
                    temp_Data.Add(new XElement("return_code", "FAIL"));
                    temp_Data.Add(new XElement("MESSAGE", "交易失败"));
                    XmlDocument req = new XmlDocument();
                    req.LoadXml(xdoc.ToString());
                    return req;
                }
            }
            catch (Exception e)
            {
                NoPay.Submit.Log("PlutusPayerror", e.Message + "--------" + e.ToString());
                temp_Data.Add(new XElement("return_code", "10001"));
                temp_Data.Add(new XElement("MESSAGE", "错误信息：" + e.Message));
                XmlDocument req = new XmlDocument();
                req.LoadXml(xdoc.ToString());
                NoPay.Submit.Log("PlutusPayerror", e.Message);
                return req;
            }
        }

        /// <summary>
        /// 撤销 
        /// </summary> 
        /// <param name="order_id">订单号</param> 
        /// <param name="rec_organ">机构号</param>
        /// <param name="rec_device">设备号</param>
        /// <returns></returns>
        public XmlDocument Cancel(string order_id, string rec_organ, string rec_device)
        {
            // Reverses a trade by its merchant order number through /v2/reverse, using the same
            // device default and sn lookup as Pay.
            XDocument xdoc = null;

            xdoc = XDocument.Parse("<WU_ROOT>" +
                   "<HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" />" +
                   "</WU_ROOT>");
            XElement temp_Data = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", temp_Data));
            try
            {
                if (string.IsNullOrEmpty(rec_device))
                {
                    rec_device = order_id.Substring(0, 8);
                }
                var model = Relations.FirstOrDefault(t => t.device == rec_device);
                if (model == null)
                {
                    throw new Exception("找不到设备对应的SN，请修改配置");
                }

                JObject jObject = new JObject();
                jObject.Add("sn", model.sn);
                jObject.Add("outTradeId", order_id);//①商户订单号，必须保证唯一性,字母、数字组合，最长32位

                //2.传输数据
                Dictionary<String, String> result = new Dictionary<String, String>();
                result.Add("devId", devId);
                result.Add("content", Convert.ToBase64String(AesEncrypt(Encoding.UTF8.GetBytes(jObject.ToString()), strToToHexByte(aesKey))));
                result.Add("signature", Tools.SignatureFormatter(PrvKey, Convert.FromBase64String(result.FirstOrDefault(t => t.Key == "content").Value), "SHA256"));
                Dictionary<String, String> map = doRequest(result, "/v2/reverse");

                if (map != null && map.Count > 0 && map["code"].ToString() == "0")
                {
                    Dictionary<String, String> resultMap = (Dictionary<String, String>)JsonConvert.DeserializeObject(map["content"], typeof(Dictionary<String, String>));
                    // Success here is status "2", not "1" as in the other operations. "0" still
                    // maps to USER_PAYING, and anything else is FAIL with the gateway's remark.
                    if (resultMap["status"].ToString() == "2")
                    {
                        temp_Data.Add(new XElement("return_code", "SUCCESS"));
                        temp_Data.Add(new XElement("MESSAGE", "撤销成功"));
                        temp_Data.Add(new XElement("pay_nd", resultMap["tradeId"].ToString()));
                        foreach (var item in resultMap)
                        {
                            temp_Data.Add(new XElement(item.Key, item.Value));
                        }
                        XmlDocument req = new XmlDocument();
                        req.LoadXml(xdoc.ToString());
                        return req;

                    }
                    else if (resultMap["status"].ToString() == "0")
                    {
                        temp_Data.Add(new XElement("return_code", "USER_PAYING"));
                        temp_Data.Add(new XElement("MESSAGE", "需要查询"));
                        temp_Data.Add(new XElement("pay_nd", resultMap["tradeId"].ToString()));
                        foreach (var item in resultMap)
                        {
                            temp_Data.Add(new XElement(item.Key, item.Value));
                        }
                        XmlDocument req = new XmlDocument();
                        req.LoadXml(xdoc.ToString());
                        return req;
                    }
                    else
                    {
                        temp_Data.Add(new XElement("return_code", "FAIL"));
                        temp_Data.Add(new XElement("MESSAGE", resultMap["remark"].ToString()));
                        temp_Data.Add(new XElement("pay_nd", resultMap["tradeId"].ToString()));
                        foreach (var item in resultMap)
                        {
                            temp_Data.Add(new XElement(item.Key, item.Value));
                        }
                        XmlDocument req = new XmlDocument();
                        req.LoadXml(xdoc.ToString());
                        return req;
                    }

                }
                else
                {
                    // A reply that is not code "0" yields a fixed FAIL message without gateway
                    // fields.
                    temp_Data.Add(new XElement("return_code", "FAIL"));
                    temp_Data.Add(new XElement("MESSAGE", "撤销失败"));
                    XmlDocument req = new XmlDocument();
                    req.LoadXml(xdoc.ToString());
                    return req;
                }

            }
            catch (Exception e)
            {
                // Only the message is logged here, not the full exception text as in Pay and
                // Inquire.
                NoPay.Submit.Log("PlutusPayerror", e.Message);
                temp_Data.Add(new XElement("return_code", "10001"));
                temp_Data.Add(new XElement("MESSAGE", "错误信息：" + e.Message));
                XmlDocument req = new XmlDocument();
                req.LoadXml(xdoc.ToString());
                return req;
            }

        }

        /// <summary>
        /// 退款
        /// </summary> 
        /// <param name="refund_id">退款订单号</param>
        /// <param name="pay_nd">订单号(平台订单)</param>
        /// <param name="refund_fee">退款金额</param>
        /// <param name="rec_organ">机构号</param>
        /// <param name="rec_device">设备号</param>
        /// <param name="order_id">本系统订单号</param>
        /// <returns></returns>
        public XmlDocument Refund(string refund_id, string pay_nd, int refund_fee, string rec_organ, string rec_device, string order_id)
        {
            // Refunds refund_fee fen of the gateway trade pay_nd under the merchant refund id
            // refund_id. A cached refund and an in-progress result are both resolved through
            // refundQuery instead of another refund call.
            XDocument xdoc = null;
            xdoc = XDocument.Parse("<WU_ROOT>" +
                   "<HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" />" +
                   "</WU_ROOT>");
            XElement temp_Data = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", temp_Data));
            try
            {
                // order_id is used only for the default device and the cache check; the request
                // body names the trade by pay_nd.
                if (string.IsNullOrEmpty(rec_device))
                {
                    rec_device = order_id.Substring(0, 8);
                }
                // When RefundCache.GetRefundRedis returns true for this refund, order and trade,
                // nothing is posted to /v2/refund. The current refund state from refundQuery is
                // returned as is, before the device is even checked against Relations here.
                if (RefundCache.GetRefundRedis(refund_id, order_id, pay_nd))//判断是否存在退的单子
                {
                    return refundQuery(rec_device,refund_id);
                }
                var model = Relations.FirstOrDefault(t => t.device == rec_device);
                if (model == null)
                {
                    throw new Exception("找不到设备对应的SN，请修改配置");
                }
                JObject jObject = new JObject();
                jObject.Add("sn", model.sn);
                // The refund targets the gateway trade id, not the merchant order number used by
                // Pay, Inquire and Cancel.
                jObject.Add("tradeId", pay_nd);
                jObject.Add("outRefundId", refund_id);
                // Amount in fen as an integer, so refunding 5.00 yuan sends 500.
                jObject.Add("refundAmount", refund_fee);
                Dictionary<String, String> result = new Dictionary<String, String>();
                result.Add("devId", devId);
                result.Add("content", Convert.ToBase64String(AesEncrypt(Encoding.UTF8.GetBytes(jObject.ToString()), strToToHexByte(aesKey))));
                result.Add("signature", Tools.SignatureFormatter(PrvKey, Convert.FromBase64String(result.FirstOrDefault(t => t.Key == "content").Value), "SHA256"));
                Dictionary<String, String> map = doRequest(result, "/v2/refund");

                if (map != null && map.Count > 0 && map["code"].ToString() == "0")
                {
                    Dictionary<String, String> resultMap = (Dictionary<String, String>)JsonConvert.DeserializeObject(map["content"], typeof(Dictionary<String, String>));
                    if (resultMap["status"].ToString() == "1")
                    {
                        temp_Data.Add(new XElement("return_code", "SUCCESS"));
                        temp_Data.Add(new XElement("MESSAGE", "退款成功"));
                        temp_Data.Add(new XElement("pay_nd", resultMap["tradeId"].ToString()));
                        foreach (var item in resultMap)
                        {
                            temp_Data.Add(new XElement(item.Key, item.Value));
                        }
                        XmlDocument req = new XmlDocument();
                        req.LoadXml(xdoc.ToString());
                        return req;

                    }
                    else if (resultMap["status"].ToString() == "0")//退款中，不知道成功失败 
                    {
                        // Waits two seconds on the calling thread, then queries once. If the
                        // refund is still pending, that query's USER_PAYING reply is returned;
                        // there is no further polling.
                        Thread.Sleep(2000);
                        return refundQuery(rec_device, refund_id);
                    }
                    else
                    {
                        temp_Data.Add(new XElement("return_code", "FAIL"));
                        temp_Data.Add(new XElement("MESSAGE", resultMap["remark"].ToString()));
                        temp_Data.Add(new XElement("pay_nd", resultMap["tradeId"].ToString()));
                        foreach (var item in resultMap)
                        {
                            temp_Data.Add(new XElement(item.Key, item.Value));
                        }
                        XmlDocument req = new XmlDocument();
                        req.LoadXml(xdoc.ToString());
                        return req;
                    }

                }
                else
                {
                    // A reply that is not code "0" yields a fixed FAIL message without gateway
                    // fields.
                    temp_Data.Add(new XElement("return_code", "FAIL"));
                    temp_Data.Add(new XElement("MESSAGE", "退款失败"));
                    XmlDocument req = new XmlDocument();
                    req.LoadXml(xdoc.ToString());
                    return req;
                }

            }
            catch (Exception e)
            {
                NoPay.Submit.Log("PlutusPayerror", e.Message);
                // This catch reports FAIL rather than 10001, the same code as a gateway refusal;
                // only MESSAGE, with its 错误信息 prefix, differs.
                temp_Data.Add(new XElement("return_code", "FAIL"));
                temp_Data.Add(new XElement("MESSAGE", "错误信息：" + e.Message));
                XmlDocument req = new XmlDocument();
                req.LoadXml(xdoc.ToString());
                return req;
            }
        }

        /// <summary>
        /// 退款查询
        /// </summary>
        /// <param name="rec_device"></param>
        /// <param name="refund_id"></param>
        /// <returns></returns>
        public XmlDocument refundQuery(string rec_device,string refund_id)
        {
            // Looks up a refund by outRefundId through /v2/refundQuery, either called directly or
            // from Refund. rec_device is looked up as given, with no default taken from an order
            // number.
            XDocument xdoc = null;
            xdoc = XDocument.Parse("<WU_ROOT>" +
                   "<HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" />" +
                   "</WU_ROOT>");
            XElement temp_Data = new XElement("RETURN_DATA");
            xdoc.Root.Add(new XElement("BODY", temp_Data));
            try
            {
                var model = Relations.FirstOrDefault(t => t.device == rec_device);
                if (model == null)
                {
                    throw new Exception("找不到设备对应的SN，请修改配置");
                }
                JObject jObject = new JObject();
                jObject.Add("sn", model.sn);
                jObject.Add("outRefundId", refund_id);

                Dictionary<String, String> result = new Dictionary<String, String>();
                result.Add("devId", devId);
                result.Add("content", Convert.ToBase64String(AesEncrypt(Encoding.UTF8.GetBytes(jObject.ToString()), strToToHexByte(aesKey))));
                result.Add("signature", Tools.SignatureFormatter(PrvKey, Convert.FromBase64String(result.FirstOrDefault(t => t.Key == "content").Value), "SHA256"));
                Dictionary<String, String> map = doRequest(result, "/v2/refundQuery");


                if (map != null && map.Count > 0 && map["code"].ToString() == "0")
                {
                    Dictionary<String, String> resultMap = (Dictionary<String, String>)JsonConvert.DeserializeObject(map["content"], typeof(Dictionary<String, String>));
                    // Status "1" is a completed refund. "0" is still processing and comes back as
                    // USER_PAYING for a later query. Anything else is FAIL with the gateway's
                    // remark.
                    if (resultMap["status"].ToString() == "1")
                    {
                        temp_Data.Add(new XElement("return_code", "SUCCESS"));
                        temp_Data.Add(new XElement("MESSAGE", "退款成功"));
                        temp_Data.Add(new XElement("pay_nd", resultMap["tradeId"].ToString()));
                        foreach (var item in resultMap)
                        {
                            temp_Data.Add(new XElement(item.Key, item.Value));
                        }
                        XmlDocument req = new XmlDocument();
                        req.LoadXml(xdoc.ToString());
                        return req;

                    }
                    else if (resultMap["status"].ToString() == "0")//退款中，不知道成功失败 
                    {
                        temp_Data.Add(new XElement("return_code", "USER_PAYING"));
                        temp_Data.Add(new XElement("MESSAGE", "需要查询"));
                        temp_Data.Add(new XElement("pay_nd", resultMap["tradeId"].ToString()));
                        foreach (var item in resultMap)
                        {
                            temp_Data.Add(new XElement(item.Key, item.Value));
                        }
                        XmlDocument req = new XmlDocument();
                        req.LoadXml(xdoc.ToString());
                        return req;
                    }
                    else
                    {
                        temp_Data.Add(new XElement("return_code", "FAIL"));
                        temp_Data.Add(new XElement("MESSAGE", resultMap["remark"].ToString()));
                        temp_Data.Add(new XElement("pay_nd", resultMap["tradeId"].ToString()));
                        foreach (var item in resultMap)
                        {
                            temp_Data.Add(new XElement(item.Key, item.Value));
                        }
                        XmlDocument req = new XmlDocument();
                        req.LoadXml(xdoc.ToString());
                        return req;
                    }

                }
                else
                {
                    // A reply that is not code "0" yields a fixed FAIL message without gateway
                    // fields.
                    temp_Data.Add(new XElement("return_code", "FAIL"));
                    temp_Data.Add(new XElement("MESSAGE", "退款失败"));
                    XmlDocument req = new XmlDocument();
                    req.LoadXml(xdoc.ToString());
                    return req;
                }
            }
            catch (Exception e)
            {
                NoPay.Submit.Log("PlutusPayerror", e.Message + "--------" + e.ToString());
                temp_Data.Add(new XElement("return_code", "10001"));
                temp_Data.Add(new XElement("MESSAGE", "错误信息：" + e.Message));
                XmlDocument req = new XmlDocument();
                req.LoadXml(xdoc.ToString());
                NoPay.Submit.Log("PlutusPayerror", e.Message);
                return req;
            }
        }

        /// <summary>
        /// Maps the four channel codes the gateway returns in payTypeId to Chinese display names.
        /// Any other code, including null, falls to default and yields an empty string, which still
        /// produces a payment element with no text.
        /// </summary>
        public string TypeName(string type)
        {
            string name = "";
            switch (type)
            {
                case "1003":
                    name = "微信";
                    break;
                case "1004":
                    name = "支付宝";
                    break;
                case "1010":
                    name = "全渠道支付";
                    break;
                case "1026":
                    name = "银联支付";
                    break;
                default:
                    break;
            }
            return name;
        }

        /// <summary>
        /// Posts param as a JSON object to the base URL plus the path, for example URL plus
        /// "/v2/pay", then checks and decrypts the reply. A code other than "0" throws with the
        /// reply's msg, and a failed signature check throws 验签失败; both reach the caller's catch. On
        /// success, the returned map keeps code and the other top-level fields, drops signature,
        /// and holds decrypted plaintext JSON in content.
        /// </summary>
        Dictionary<String, String> doRequest(Dictionary<String, String> param, string url)
        {

            NoPay.Submit.Log("PlutusPay", JsonConvert.SerializeObject(new { url = this.URL + url, data = param }));
            // The body is the JSON of devId, content and signature; the third argument 0 is passed
            // unchanged to Tools.PostMoths.
            string responseData = Tools.PostMoths(this.URL + url, JsonConvert.SerializeObject(param), 0);
            NoPay.Submit.Log("PlutusPay", responseData);

            // The reply must be a flat JSON object of string values; a missing code key throws
            // KeyNotFoundException.
            Dictionary<String, String> map = (Dictionary<String, String>)JsonConvert.DeserializeObject(responseData, typeof(Dictionary<String, String>));
            if ("0".Equals(map["code"]))
            {
                String signature = map["signature"];
                String content = map["content"];
                // signature is removed so the map handed back does not carry it; content is kept
                // in a local because its entry is replaced below.
                map.Remove("signature");
                // Verification runs over the decoded ciphertext bytes with the key in PubKey,
                // mirroring how requests are signed, and decryption happens only after it passes.
                if (Tools.VerifySign(Convert.FromBase64String(content), Convert.FromBase64String(signature), PubKey, "SHA256"))
                {
                    // Decryption parses aesKey with strToHexByte, while encryption uses
                    // strToToHexByte. A failed decryption returns null, and Encoding.GetString
                    // then throws ArgumentNullException into the caller's catch.
                    var plainContent = AesDecrypt(Convert.FromBase64String(content), strToHexByte(aesKey));
                    map["content"] = Encoding.UTF8.GetString(plainContent);
                    return map;
                }
                else
                {
                    throw new Exception("验签失败");
                }
            }
            else
            {
                throw new Exception(map["msg"]);
            }
        }

        /// <summary>
        /// AES(CBC,PKCS7,零向量)加解密，出错时返回null
        /// </summary>
        private static byte[] AesTransform(byte[] data, byte[] key, Func<Aes, ICryptoTransform> cryptor)
        {
            // Both directions share one setup. The key length picks the AES variant: 16, 24 or 32
            // bytes, from 32, 48 or 64 hex characters. The IV is sixteen zero bytes, and CBC with
            // PKCS7 pads a 20-byte input to 32 bytes. A key of any other length, or bad padding on
            // decrypt, throws and comes back as null.
            try
            {
                using (Aes aes = Aes.Create())
                {
                    aes.Key = key;
                    aes.IV = new byte[16];
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;
                    using (ICryptoTransform transform = cryptor(aes))
                    {
                        // TransformFinalBlock handles the whole buffer in one call, adding padding
                        // on encrypt and stripping it on decrypt.
                        return transform.TransformFinalBlock(data, 0, data.Length);
                    }
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// AES加密
        /// </summary>
        internal static byte[] AesEncrypt(byte[] data, byte[] key)
        {
            return AesTransform(data, key, aes => aes.CreateEncryptor());
        }

        /// <summary>
        /// AES解密
        /// </summary>
        internal static byte[] AesDecrypt(byte[] data, byte[] key)
        {
            return AesTransform(data, key, aes => aes.CreateDecryptor());
        }

        /// <summary>
        /// 进行字符串16字节转二进制
        /// </summary>
        /// <param name="hexString">加密字符串</param>
        /// <returns></returns>
        private byte[] strToHexByte(string hexString)
        {
            // Spaces are removed first, so "0A 1B" and "0A1B" both give the bytes 0x0A, 0x1B. Each
            // pair of characters is parsed as one base-16 byte, and a non-hex pair makes
            // Convert.ToByte throw FormatException.
            hexString = hexString.Replace(" ", "");
            if ((hexString.Length % 2) != 0)
                hexString += " ";
            byte[] returnBytes = new byte[hexString.Length / 2];
            for (int i = 0; i < returnBytes.Length; i++)
            {
                returnBytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            }
            return returnBytes;
        }

        /// <summary>
        /// 进行字符串16字节转二进制
        /// </summary>
        /// <param name="hexString">加密字符串</param>
        /// <returns></returns>
        private static byte[] strToToHexByte(string hexString)
        {
            // Same parsing as strToHexByte, but static. Requests encrypt with this one while
            // doRequest decrypts with the other, so both must keep producing the same bytes from
            // aesKey.
            hexString = hexString.Replace(" ", "");
            if ((hexString.Length % 2) != 0)
                hexString += " ";
            byte[] returnBytes = new byte[hexString.Length / 2];
            for (int i = 0; i < returnBytes.Length; i++)
            {
                returnBytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            }
            return returnBytes;
        }

    }
}
