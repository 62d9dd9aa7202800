/*
 * Sends GF gateway card-code payments, payment queries, refunds and refund queries, and turns each
 * reply into the WU_ROOT XML the caller consumes. The constructor loads merchant settings from an
 * encrypted configuration file and may pick the merchant number by device or store. Each request
 * method then builds a Header/Body dictionary pair, signs its JSON with SM2, encrypts it with the
 * instance's SM4 key, and wraps that key with SM2 for the encryptKey header. Pay and Refund hand
 * off to Inquire and RefundInquire when the gateway reports an undecided state, and those two poll
 * every two seconds up to a configured count. The request methods catch their exceptions and
 * report them inside the returned XML, while constructor errors are thrown.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using Common;
using log4net.Appender;
using Newtonsoft.Json;
using NORVADEX.Pay.EvroLin.GFPay.SM;
using NORVADEX.Pay.EvroLin.NoPay;
using NORVADEX.Pay.EvroLin.PayRecord;

namespace NORVADEX.Pay.EvroLin.GFPay
{
    public class Submit
    {
        /// <summary>
        /// Chooses the payment label built by GetPayType; it stays 1 only when no configuration
        /// node is loaded.
        /// </summary>
        private string isacronym { get; set; } = "1";
        /// <summary>
        /// Sent as mchId and also as clerkId and storeId; the CodeRelation mapping may override it.
        /// </summary>
        private string mchId { get; set; }
        private string instId { get; set; }
        private string appId { get; set; }
        /// <summary>
        /// Hex D value of the merchant SM2 private key, used by Sign and also passed to
        /// HttpHelper.HttpPosts.
        /// </summary>
        private string privkey { get; set; }
        /// <summary>
        /// Raw DER bytes of the platform public key decoded from the hex cbcPubKey setting.
        /// </summary>
        public static byte[] cbcPubKeys;
        /// <summary>
        /// Uncompressed point derived from cbcPubKeys and used by GetSM2SM4; being static, it holds
        /// the key from the latest constructor that found a cbcPubKey and is shared by all
        /// instances.
        /// </summary>
        public static byte[] cbcPubKeyByte;
        private string cbcPubKey { get; set; }
        /// <summary>
        /// Sent as the certId header beside each signature.
        /// </summary>
        private string certId { get; set; }
        /// <summary>
        /// Base address; each method appends the appId, the trade code and the fixed
        /// 1.0.0/iprs-payservice-input path.
        /// </summary>
        private string url { get; set; }
        /// <summary>
        /// Reads settings from the XML returned by decrypting filename with the machine's MAC
        /// address; if that yields null, every field keeps its default. recorgan and device are
        /// used only to choose a CodeRelation entry.
        /// </summary>
        public Submit(string recorgan, string device, string filename)
        {
            XElement node_business = null;
            try
            {
                node_business = Utils.FileEncrypt.DecryptFile(filename, GetSystemInfo.GetMacAddress());
                if (node_business != null)
                {
                    // A missing or empty element yields 0, while any other value is trimmed and
                    // kept.
                    isacronym = node_business.Element("isacronym") == null || string.IsNullOrEmpty(node_business.Element("isacronym").Value) ? "0" : node_business.Element("isacronym").Value.Trim();
                    url = node_business.Element("url")?.Value;
                    mchId = node_business.Element("mchId")?.Value;
                    certId = node_business.Element("certId")?.Value;
                    appId = node_business.Element("appId")?.Value;
                    instId = node_business.Element("instId")?.Value;
                    privkey = node_business.Element("privkey")?.Value;
                    cbcPubKey = node_business.Element("cbcPubKey")?.Value;
                    if (string.IsNullOrWhiteSpace(cbcPubKey) == false)
                    {
                        // Hex text becomes DER bytes and then the 65-byte point that SM2
                        // encryption needs; when the setting is blank this is skipped and any
                        // earlier static value stays in place.
                        cbcPubKeys = Org.BouncyCastle.Utilities.Encoders.Hex.Decode(cbcPubKey);
                        cbcPubKeyByte = SM2Util.GetPublicKeyFormDER(cbcPubKeys);
                    }
                    // A JSON array of Code/mchId pairs; when present, it decides mchId for this
                    // instance.
                    var codeRelationText = node_business.Element("CodeRelation")?.Value.Trim();
                    if (!string.IsNullOrEmpty(codeRelationText))
                    {
                        List<CodeRelation> list = JsonConvert.DeserializeObject<List<CodeRelation>>(codeRelationText);
                        CodeRelation codeRelation = new CodeRelation();
                        // A device match takes precedence over a store match: with entries for
                        // store S1 and device D1, device D1 in store S1 gets D1's mchId.
                        codeRelation = list.FirstOrDefault(x => x.Code == device);
                        if (codeRelation == null)
                        {
                            codeRelation = list.FirstOrDefault(x => x.Code == recorgan);
                            if (codeRelation == null)
                            {
                                // Thrown inside the try, so it reaches the caller rewrapped by the
                                // catch below with its text appended.
                                throw new Exception("前置机未找到当前收银机" + device + "或门店" + recorgan + "的商户配置信息,请检查支付配置");
                            }
                        }
                        mchId = codeRelation.mchId;
                    }
                }
            }
            catch (Exception ex)
            {
                // Every load failure, including bad JSON, a bad key or a missing mapping, surfaces
                // as a new Exception whose message carries the original and inner messages; the
                // original exception object is not attached.
                throw new Exception("加载配置出错,请检查" + ex.Message + ex.InnerException?.Message);
            }
        }
        /// <summary>
        /// Created once per instance by the field initializer, so every request from this instance
        /// encrypts with the same 16-byte SM4 key and sends that key wrapped in encryptKey.
        /// </summary>
        private byte[] sm4key = SM4Util.GenerateKey(128);
        /// <summary>
        /// Sends one micropayJH request for the scanned auth_code and money, and returns result
        /// XML. On success it fills RETURN_DATA, on failure it returns a HEAD with TYPE, CODE,
        /// TITLE and MESSAGE, and when the result must be polled it returns the output of Inquire.
        /// </summary>
        public XmlDocument Pay(string auth_type, string order_id, string subject, int money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            // Starting skeleton; the success branch rebuilds it and the failure branches replace
            // it entirely.
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement return_data = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", return_data));
            XmlDocument xmlDoc = new XmlDocument();
            string result = "";
            try
            {
                // senderSN carries the order id, and requestTime is local time as yyyyMMddHHmmss.
                Dictionary<string, string> Header = new Dictionary<string, string>()
                {
                    {"version", "1.0.0"},
                    {"instId",instId},
                    {"appId", appId},
                    {"productCode", "productCode"},
                    {"tradeCode","micropayJH"},
                    {"requestTime", DateTime.Now.ToString("yyyyMMddHHmmss")},
                    {"senderSN", order_id}
                };

                // totalFee is the integer money as text, so 1250 becomes "1250". Here timestamp is
                // local yyyyMMddHHmmss, while the other requests use Unix seconds from
                // GetTimeStamp, and nonce is a 32-character hex GUID.
                Dictionary<string, string> Body = new Dictionary<string, string>()
                {
                    {"mchId", mchId},
                    {"mchOrdNo", order_id},
                    {"terminalId",Common.GetSystemInfo.GetMac()},
                    {"terminalType", "APISELF"},
                    {"ipAddress", IPHelper.getIPAddr(null)},
                    {"authCode", auth_code},
                    {"totalFee", money+""},
                    {"clerkId",mchId},
                    {"body", "支付"},
                    {"timestamp", DateTime.Now.ToString("yyyyMMddHHmmss")},
                    {"nonce", Guid.NewGuid().ToString().Replace("-", "") }
                };
                Dictionary<string, object> sign = new Dictionary<string, object>()
                {
                    {"Header", Header},
                    {"Body", Body},
                };
                // The signature and the encrypted body are both computed from this same
                // serialization of Header and Body, and this text is also what gets logged.
                string InputData = JsonConvert.SerializeObject(sign);
                // The SM2 signature covers the plaintext JSON, not the encrypted body.
                string signature = SM2Util.Sign(JsonConvert.SerializeObject(sign), privkey);

                // Passed to HttpHelper.HttpPosts alongside the body; encryptKey is the instance's
                // SM4 key encrypted to the platform public key, given as Base64 of C1C3C2.
                Dictionary<string, string> headers = new Dictionary<string, string>()
                {
                    {"certId", certId},
                    {"signType", "SM2"},
                    {"signature", signature},
                    {"encryptKey", GetSM2SM4(InputData)},
                    {"encryptType", "SM4"}
                };

                // The request body is Base64 of the SM4-CBC ciphertext of the same JSON.
                string POST_CONTENT = GetSM4(InputData);
                NoPay.Submit.Log("GFPay", order_id + "======支付请求报文：" + InputData);
                result = HttpHelper.HttpPosts(url + "/" + appId + "/payService/micropayJH/1.0.0/iprs-payservice-input", POST_CONTENT, headers, privkey, order_id);
                NoPay.Submit.Log("GFPay", order_id + "======支付响应报文：" + result);
                // The reply is read as JSON with a Header map and a PaymentResponse Body; an empty
                // reply deserializes to null and falls to the failure branch.
                DataResponse<PaymentResponse> ReturnObj = JsonConvert.DeserializeObject<DataResponse<PaymentResponse>>(result);
                // Success needs errorCode 000000 together with needQuery N; the money element
                // reports the caller's amount, not a figure from the reply.
                if (ReturnObj?.Body?.errorCode == "000000" && ReturnObj?.Body?.needQuery == "N")
                {
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                    return_data = new XElement("RETURN_DATA");
                    doc.Root.Add(new XElement("BODY", return_data));
                    return_data.Add(new XElement("return_code", "SUCCESS"));
                    return_data.Add(new XElement("return_msg", ""));
                    return_data.Add(new XElement("order_id", order_id));
                    // pay_nd is the gateway's ordNo, the reference handed back to the caller.
                    return_data.Add(new XElement("pay_nd", ReturnObj?.Body?.ordNo));
                    return_data.Add(new XElement("money_type", "CNY"));
                    return_data.Add(new XElement("money", money));
                    return_data.Add(new XElement("pay_info", "广发_支付"));
                    return_data.Add(new XElement("payment", GetPayType(ReturnObj?.Body?.txnType)));
                }
                else if (ReturnObj?.Body?.errorCode == "000000" && ReturnObj?.Body?.needQuery == "Y")
                {
                    // needQuery Y means the outcome is not final, so the order is polled by its
                    // mchOrdNo with isFor true and that result is returned unchanged.
                    return Inquire(order_id, "", auth_type, rec_device, true);
                }
                else
                {
                    // Escape turns characters such as < and & in the gateway text into entities,
                    // so the concatenated XML still parses.
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付交易</TITLE><MESSAGE>付款失败:" + System.Security.SecurityElement.Escape(ReturnObj?.Body?.errorCode + "；" + ReturnObj?.Body?.errorMsg) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (System.Net.WebException ex)
            {
                NoPay.Submit.Log("CloudPos_Echase", order_id + "======客户端网络异常：" + ex.Message + ex.InnerException?.Message);
                QueryRecord query = new QueryRecord();
                // A network failure leaves the payment outcome unknown, so instead of reporting an
                // error the order is polled the same way as for needQuery Y.
                return Inquire(order_id, "", auth_type, rec_device, true);
            }
            catch (Exception ex)
            {
                // result holds the raw reply if the failure came after the HTTP call, for example
                // in deserialization, and is empty otherwise.
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + result) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            xmlDoc.LoadXml(doc.ToString());
            return xmlDoc;
        }

        /// <summary>
        /// Queries an order by mchOrdNo; with isFor false it sends a single query, and with isFor
        /// true it repeats while the state is USERPAYING.
        /// </summary>
        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string Rec_device, bool isFor = false)
        {
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement return_data = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", return_data));
            string result = "";
            try
            {
                int number = 1;
                if (isFor)
                {
                    string SettingNumber = ConfigurationManager.AppSettings["LMPollingTimes"];
                    // The default is 45 attempts with a 2-second sleep after each USERPAYING
                    // reply, so a payment that never settles stops after about 90 seconds of
                    // waiting plus request time; a non-numeric setting throws and is reported as
                    // an internal query error.
                    number = Convert.ToInt32(string.IsNullOrEmpty(SettingNumber) ? "45" : SettingNumber);
                }
                // Each branch either decrements number or sets it to -1, so the loop ends on the
                // first final answer or when the attempts run out.
                while (number > 0)
                {
                    Dictionary<string, string> Header = new Dictionary<string, string>()
                {
                    {"version", "1.0.0"},
                    {"instId",instId},
                    {"appId", appId},
                    {"productCode", "productCode"},
                    {"tradeCode","orderQuery"},
                    {"requestTime", DateTime.Now.ToString("yyyyMMddHHmmss")},
                    {"senderSN", order_id}
                };

                    // timestamp here is Unix seconds from GetTimeStamp.
                    Dictionary<string, string> Body = new Dictionary<string, string>()
                {
                    {"mchId", mchId},
                    {"mchOrdNo", order_id},
                    {"timestamp", GetTimeStamp()},
                    {"nonce", Guid.NewGuid().ToString().Replace("-", "")}
                };
                    Dictionary<string, object> sign = new Dictionary<string, object>()
                {
                    {"Header", Header},
                    {"Body", Body},
                };
                    string InputData = JsonConvert.SerializeObject(sign);
                    string signature = SM2Util.Sign(JsonConvert.SerializeObject(sign), privkey);

                    Dictionary<string, string> headers = new Dictionary<string, string>()
                {
                    {"certId", certId},
                    {"signType", "SM2"},
                    {"signature", signature},
                    {"encryptKey",  GetSM2SM4(InputData) },
                    {"encryptType", "SM4"}
                };
                    string POST_CONTENT = GetSM4(InputData);
                    NoPay.Submit.Log("GFPay", order_id + "======查询请求报文：" + InputData);
                    // Each attempt is a fresh signed and encrypted request with a new nonce and
                    // timestamp; the reply string stays in result for error messages.
                    result = HttpHelper.HttpPosts(url + "/" + appId + "/payService/orderQuery/1.0.0/iprs-payservice-input", POST_CONTENT, headers, privkey, order_id);
                    NoPay.Submit.Log("GFPay", order_id + "======查询响应报文：" + result);
                    DataResponse<InquireResponse> ReturnObj = JsonConvert.DeserializeObject<DataResponse<InquireResponse>>(result);

                    // A query counts as successful on errorCode SUCCESS, not the 000000 that Pay
                    // checks.
                    if (ReturnObj?.Body?.errorCode == "SUCCESS" && ReturnObj?.Body?.txnState == "SUCCESS")
                    {
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                        return_data = new XElement("RETURN_DATA");
                        doc.Root.Add(new XElement("BODY", return_data));
                        return_data.Add(new XElement("return_code", "SUCCESS"));
                        return_data.Add(new XElement("return_msg", ""));
                        return_data.Add(new XElement("order_id", order_id));
                        return_data.Add(new XElement("pay_nd", ReturnObj?.Body?.ordNo));
                        return_data.Add(new XElement("money_type", "CNY"));
                        // The amount reported here comes from the reply's totalFee, not from the
                        // caller.
                        return_data.Add(new XElement("money", ReturnObj?.Body?.totalFee));
                        return_data.Add(new XElement("pay_info", "广发_查询"));
                        return_data.Add(new XElement("payment", GetPayType(ReturnObj?.Body?.txnType)));
                        number = -1;
                    }
                    else if (ReturnObj?.Body?.errorCode == "SUCCESS" && ReturnObj?.Body?.txnState == "USERPAYING")
                    {
                        // If this was the last attempt, the failure document built here is what
                        // gets returned.
                        number--;
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + System.Security.SecurityElement.Escape(ReturnObj?.Body?.txnState + ";" + ReturnObj?.Body?.txnStateDesc) + ":交易关闭，包括主动取消，超时未支付关闭，交易失败关闭</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        // Blocks the calling thread between polls.
                        Thread.Sleep(2000);
                    }
                    else
                    {
                        // Any other state or error code, including a null reply, ends polling at
                        // once with a failure document.
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + System.Security.SecurityElement.Escape(ReturnObj?.Body?.txnState + "；" + ReturnObj?.Body?.errorMsg + "_" + ReturnObj?.Body?.txnStateDesc) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        number = -1;
                    }
                }
            }
            catch (System.Net.WebException ex)
            {
                // Network errors are not retried here; they end the loop and are reported as XML.
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + result) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + result) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(doc.ToString());
            return xmlDoc;
        }

        /// <summary>
        /// Applies for a refund of refund_fee out of the order total money, or goes straight to
        /// RefundInquire when RefundCache.GetRefundRedis returns true for this refund; a PROCESSING
        /// reply is also handed to RefundInquire.
        /// </summary>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            XmlDocument xmlDoc = new XmlDocument();
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement return_data = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", return_data));
            string result = "";
            try
            {
                // Checked before any request, so a true result means this call sends no
                // refundApply at all.
                if (RefundCache.GetRefundRedis(refund_id, order_id, pay_nd))
                {
                    return RefundInquire(refund_id, order_id, auth_type, rec_device);
                }
                Dictionary<string, string> Header = new Dictionary<string, string>()
                {
                    {"version", "1.0.0"},
                    {"instId",instId},
                    {"appId", appId},
                    {"productCode", "productCode"},
                    {"tradeCode", "refundApply"},
                    {"requestTime", DateTime.Now.ToString("yyyyMMddHHmmss")},
                    {"senderSN", order_id}
                };

                // totalFee is the original order amount and refundFee the part returned, both
                // integers as text; mchRefOrdNo identifies this refund and is the value
                // RefundInquire matches on.
                Dictionary<string, string> Body = new Dictionary<string, string>()
                {
                    {"mchId", mchId},
                    {"mchOrdNo", order_id},
                    {"mchRefOrdNo", refund_id},
                    {"totalFee", money+""},
                    {"refundFee",refund_fee+""},
                    {"storeId", mchId},
                    {"clerkId", mchId},
                    {"timestamp", GetTimeStamp()},
                    {"nonce", Guid.NewGuid().ToString().Replace("-", "")}
                };

                Dictionary<string, object> sign = new Dictionary<string, object>()
                {
                    {"Header", Header},
                    {"Body", Body},
                };
                string InputData = JsonConvert.SerializeObject(sign);
                string signature = SM2Util.Sign(JsonConvert.SerializeObject(sign), privkey);

                Dictionary<string, string> headers = new Dictionary<string, string>()
                {
                    {"certId", certId},
                    {"signType", "SM2"},
                    {"signature", signature},
                    {"encryptKey",  GetSM2SM4(InputData) },
                    {"encryptType", "SM4"}
                };

                string POST_CONTENT = GetSM4(InputData);
                NoPay.Submit.Log("GFPay", order_id + "======退货请求报文：" + InputData);
                // Same request path as Pay, with refundApply as the trade code.
                result = HttpHelper.HttpPosts(url + "/" + appId + "/payService/refundApply/1.0.0/iprs-payservice-input", POST_CONTENT, headers, privkey, order_id);
                NoPay.Submit.Log("GFPay", order_id + "======退货响应报文：" + result);
                DataResponse<RefundResponse> ReturnObj = JsonConvert.DeserializeObject<DataResponse<RefundResponse>>(result);
                // This branch fills the starting skeleton directly; money reports refund_fee, and
                // payment passes an empty type, which lands in the default case of GetPayType.
                if (ReturnObj?.Body?.errorCode == "SUCCESS" && ReturnObj?.Body?.refundState == "SUCCESS")
                {
                    return_data.Add(new XElement("return_code", "SUCCESS"));
                    return_data.Add(new XElement("return_msg", ""));
                    return_data.Add(new XElement("order_id", order_id));
                    return_data.Add(new XElement("pay_nd", ReturnObj?.Body?.ordNo));
                    return_data.Add(new XElement("money_type", "CNY"));
                    return_data.Add(new XElement("money", refund_fee));
                    return_data.Add(new XElement("pay_info", "广发_退款"));
                    return_data.Add(new XElement("payment", GetPayType("")));
                }
                else if (ReturnObj?.Body?.errorCode == "SUCCESS" && ReturnObj?.Body?.refundState == "PROCESSING")
                {
                    //查询退货
                    return RefundInquire(refund_id, order_id, auth_type, rec_device);
                }
                else
                {
                    // errorCode and errorMsg are joined into the message, and a null reply leaves
                    // only the separator.
                    doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款</TITLE><MESSAGE>退款失败:" + System.Security.SecurityElement.Escape(ReturnObj?.Body?.errorCode + "；" + ReturnObj?.Body?.errorMsg) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (System.Net.WebException ex)
            {
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + result) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + result) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            xmlDoc.LoadXml(doc.ToString());
            return xmlDoc;
        }

        /// <summary>
        /// Polls refundOrderQuery for refund_id under order orderNo and reports the state of that
        /// one refund record.
        /// </summary>
        public XmlDocument RefundInquire(string refund_id,string orderNo, string auth_type, string rec_organ)
        {
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement return_data = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", return_data));
            string result = "";
            try
            {
                // Uses its own setting, RFDLMPollingTimes, with a default of 45, and always polls;
                // unlike Inquire, it has no single-query mode.
                string SettingNumber = ConfigurationManager.AppSettings["RFDLMPollingTimes"];
                int number = Convert.ToInt32(string.IsNullOrEmpty(SettingNumber) ? "45" : SettingNumber);
                while (number > 0)
                {
                    // senderSN is the refund id here, not the order id.
                    Dictionary<string, string> Header = new Dictionary<string, string>()
                {
                    {"version", "1.0.0"},
                    {"instId",instId},
                    {"appId", appId},
                    {"productCode", "productCode"},
                    {"tradeCode","refundOrderQuery"},
                    {"requestTime", DateTime.Now.ToString("yyyyMMddHHmmss")},
                    {"senderSN", refund_id }
                };

                    Dictionary<string, string> Body = new Dictionary<string, string>()
                {
                    {"mchId", mchId},
                    {"mchOrdNo", orderNo},
                    {"mchRefOrdNo", refund_id},
                    {"timestamp", GetTimeStamp()},
                    {"nonce", Guid.NewGuid().ToString().Replace("-", "") }
                };
                    Dictionary<string, object> sign = new Dictionary<string, object>()
                {
                    {"Header", Header},
                    {"Body", Body},
                };
                    string InputData = JsonConvert.SerializeObject(sign);
                    string signature = SM2Util.Sign(JsonConvert.SerializeObject(sign), privkey);

                    Dictionary<string, string> headers = new Dictionary<string, string>()
                {
                    {"certId", certId},
                    {"signType", "SM2"},
                    {"signature", signature},
                    {"encryptKey",  GetSM2SM4(InputData) },
                    {"encryptType", "SM4"}
                };

                    string POST_CONTENT = GetSM4(InputData);
                    NoPay.Submit.Log("GFPay", refund_id + "======退款查询请求报文：" + InputData);
                    result = HttpHelper.HttpPosts(url + "/" + appId + "/payService/refundOrderQuery/1.0.0/iprs-payservice-input", POST_CONTENT, headers, privkey, orderNo);
                    NoPay.Submit.Log("GFPay", refund_id + "======退款查询响应报文：" + result);
                    DataResponse<RefundInquireResponse> ReturnObj = JsonConvert.DeserializeObject<DataResponse<RefundInquireResponse>>(result);
                    // A reply can list several refunds of the order; only the record whose
                    // mchRefOrdNo matches refund_id decides the outcome, and a missing list or
                    // record leaves mchref null, which falls to the failure branch.
                    var mchref = ReturnObj?.Body?.data?.Where(m => m.mchRefOrdNo == refund_id)?.FirstOrDefault();
                    if (ReturnObj?.Body?.errorCode == "SUCCESS" && mchref?.refundState == "SUCCESS")
                    {
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                        return_data = new XElement("RETURN_DATA");
                        doc.Root.Add(new XElement("BODY", return_data));
                        return_data.Add(new XElement("return_code", "SUCCESS"));
                        return_data.Add(new XElement("return_msg", ""));
                        // order_id in this result carries refund_id, and no money element is
                        // added.
                        return_data.Add(new XElement("order_id", refund_id));
                        return_data.Add(new XElement("pay_nd", ReturnObj?.Body?.ordNo));
                        return_data.Add(new XElement("money_type", "CNY"));
                        return_data.Add(new XElement("pay_info", "广发_退款查询"));
                        return_data.Add(new XElement("payment", GetPayType(ReturnObj?.Body?.txnType)));
                        number = -1;
                    }
                    else if (ReturnObj?.Body?.errorCode == "SUCCESS" && mchref?.refundState == "PROCESSING")
                    {
                        // Same wait-and-retry as Inquire: a default of 45 rounds at 2 seconds
                        // each.
                        number--;
                        // This document carries the latest reply's code and message and is
                        // returned only if the attempts run out.
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + System.Security.SecurityElement.Escape(ReturnObj?.Body?.errorCode + ";" + ReturnObj?.Body?.errorMsg) + ":交易关闭，包括主动取消，超时未支付关闭，交易失败关闭</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        Thread.Sleep(2000);
                    }
                    else
                    {
                        // Any state other than SUCCESS or PROCESSING ends polling immediately.
                        doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + System.Security.SecurityElement.Escape(ReturnObj?.Body?.errorCode + "；" + ReturnObj?.Body?.errorMsg) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        number = -1;
                    }
                }
            }
            catch (System.Net.WebException ex)
            {
                // Network errors stop polling and are reported as XML together with any reply
                // already received.
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + result) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退货查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + result) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(doc.ToString());
            return xmlDoc;
        }

        public XmlDocument Cancel(string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_Id, int money)
        {
            XDocument doc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement return_data = new XElement("RETURN_DATA");
            doc.Root.Add(new XElement("BODY", return_data));
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(doc.ToString());
            return xmlDoc;
        }

        /// <summary>
        /// Returns whole seconds since the Unix epoch in UTC as text; Convert.ToInt64 rounds to the
        /// nearest second, so 100.6 elapsed seconds gives "101".
        /// </summary>
        public string GetTimeStamp()
        {
            TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            return Convert.ToInt64(ts.TotalSeconds).ToString();
        }

        /// <summary>
        /// Maps the gateway txnType to a channel name, then applies isacronym: 0 prefixes 广发, 1
        /// returns the channel alone, 2 returns the fixed 广发支付, and any other value is returned
        /// itself as the label. For example, weixin.micropay with isacronym 0 gives 广发微信, and an
        /// unknown or null type gives 其他 under mode 1.
        /// </summary>
        private string GetPayType(string pay_type)
        {
            string type = "";
            switch (pay_type)
            {
                case "alipay.micropay":
                    type = "支付宝";
                    break;
                case "weixin.micropay":
                    type = "微信";
                    break;
                case "unionpay.micropay":
                    type = "银联";
                    break;
                default:
                    type = "其他";
                    break;
            }
            if (isacronym == "0")
                return "广发" + type;
            else if (isacronym == "1")
                return type;
            else if (isacronym == "2")
                return "广发支付";
            else
                return isacronym;
        }
        /// <summary>
        /// Encrypts the UTF-8 text with the instance's sm4key in CBC mode, using the same 16 bytes
        /// as both key and IV, and returns Base64; the hex encode and decode give back the key
        /// bytes unchanged.
        /// </summary>
        public string GetSM4(string data)
        {
            string sm4keyHash = Org.BouncyCastle.Utilities.Encoders.Hex.ToHexString(sm4key, 0, sm4key.Length);
            return Convert.ToBase64String(SM4Util.EncryptCBC(Encoding.UTF8.GetBytes(data), Org.BouncyCastle.Utilities.Encoders.Hex.Decode(sm4keyHash), Org.BouncyCastle.Utilities.Encoders.Hex.Decode(sm4keyHash)));
        }
        /// <summary>
        /// Encrypts the instance's 16-byte sm4key under the static platform key cbcPubKeyByte and
        /// returns Base64 of the 113-byte C1C3C2 ciphertext; a constructor must have loaded
        /// cbcPubKey beforehand.
        /// </summary>
        public string GetSM2SM4(string data)
        {
            string sm4keyHash = Org.BouncyCastle.Utilities.Encoders.Hex.ToHexString(sm4key, 0, sm4key.Length);
            return Convert.ToBase64String(SM2Util.Encrypt(cbcPubKeyByte, Org.BouncyCastle.Utilities.Encoders.Hex.Decode(sm4keyHash)));
        }
    }
}
