/*
 * Runs micropay, order query and refund calls against the payment gateway using credentials
 * decrypted from a parameter file. Each call builds a parameter dictionary, signs it with
 * PostData.GetSign and the secret key, serializes it with ToXml, and posts it. The XML reply is
 * converted into a WU_ROOT document whose BODY/RETURN_DATA holds either an error code with MESSAGE
 * or the paid order fields. Pay and Refund fall back on polling Inquire when the gateway answers
 * USERPAYING, and Pay also queries once after SYSTEMERROR. Only Refund posts through HttpService
 * with the client certificate.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Common;
using PayModel;

namespace NORVADEX.Pay.EvroLin.QQPay
{
    public class Submit
    {
        /// <summary>
        /// These credentials are filled only by the constructor. key is the signing secret and is
        /// never itself added to a request.
        /// </summary>
        private string appid = string.Empty;        //QQICBS平台分配的公众账号
        private string mch_id = string.Empty;       //QQICBS平台分配的商户号
        private string key = string.Empty;          //QQICBS平台分配的秘钥
        /// <summary>
        /// These are used only by Refund: the password is sent as its MD5 hash, and the certificate
        /// file path is relative to the web application root.
        /// </summary>
        private string op_user_passwd = string.Empty;       //操作员密码
        private string op_user_id = string.Empty;           //操作员帐号
        private string sslcert = string.Empty;              //证书文件
        private string sslcertpassword = string.Empty;      //证书密码

        public Submit(string filename)
        {
            string paramFile = filename;
            XElement ent = null;
            try
            {
                // Decryption takes the MAC address returned for this machine as an input, so that
                // value must match the one the file was prepared with.
                ent = Utils.FileEncrypt.DecryptFile(paramFile, GetSystemInfo.GetMacAddress());
            }
            catch (Exception ex)
            {
                // A decryption failure is only logged; ent then stays null, so the first element
                // read below throws and the constructor still fails.
                NoPay.Submit.Log("qqPayException", ex.Message);
            }
            // All seven elements must exist, because Element returns null for a missing one and
            // reading Value then throws.
            appid = ent.Element("appid").Value.Trim();
            mch_id = ent.Element("mch_id").Value.Trim();
            key = ent.Element("key").Value.Trim();
            op_user_id = ent.Element("op_user_id").Value.Trim();
            op_user_passwd = ent.Element("op_user_passwd").Value.Trim();
            sslcert = ent.Element("sslcert").Value.Trim();
            sslcertpassword = ent.Element("sslcertpassword").Value.Trim();
        }

        /// <summary>
        /// 订单查询交易
        /// </summary>
        /// <param name="auth_type">授权类型</param>
        /// <param name="order_id">订单号</param>
        /// <param name="pay_nd"></param>
        /// <param name="rec_organ"></param>
        /// <returns></returns>
        public XDocument Inquire(string auth_type, string order_id, string pay_nd, string rec_organ, ref NORVADEX.Pay.EvroLin.PayRecord.QueryRecord pr)
        {
            Model.PostData spd = new Model.PostData();
            Dictionary<string, string> sParams = new Dictionary<string, string>
            {
                { "appid", appid },
                { "mch_id", mch_id },
                { "nonce_str", Guid.NewGuid().ToString("N")},
                { "out_trade_no", order_id}
            };

            // Sign is computed before it is added, so it covers only the four request fields.
            string sign = spd.GetSign(sParams, key);
            sParams.Add("sign", sign);
            string xml = spd.ToXml(sParams);

            string resp = spd.Post(Model.PostData.Url_Refresh, xml);

            // Every outcome returns this same envelope, and callers read RETURN_DATA for
            // return_code or result_code plus MESSAGE.
            XDocument xd = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement RETURN_DATA = new XElement("RETURN_DATA");
            xd.Root.Add(new XElement("BODY", RETURN_DATA));
            // An empty reply maps to SYSTEM_ERROR.
            if (string.IsNullOrEmpty(resp))
            {
                RETURN_DATA.Add(new XElement("return_code", "SYSTEM_ERROR"));
                RETURN_DATA.Add(new XElement("MESSAGE", "获得支付结果失败"));

                return xd;
            }

            XElement respData = XDocument.Parse(resp).Root;
            // Checks run in order: communication status (return_code), then business result
            // (result_code), then the order's trade_state. The first failure decides which code is
            // reported.
            if (respData.Element("return_code").Value.Trim() != "SUCCESS")
            {
                RETURN_DATA.Add(new XElement("return_code", respData.Element("return_code").Value.Trim()));
                RETURN_DATA.Add(new XElement("MESSAGE", respData.Element("return_msg").Value.Trim()));

                return xd;
            }

            if (respData.Element("result_code").Value.Trim() != "SUCCESS")
            {
                // A business failure is reported under result_code holding err_code, not under
                // return_code. err_code and err_code_des must be present, or reading Value throws.
                RETURN_DATA.Add(new XElement("result_code", respData.Element("err_code").Value.Trim()));
                RETURN_DATA.Add(new XElement("MESSAGE", respData.Element("err_code_des").Value.Trim()));

                return xd;
            }

            // An order that is not paid is written as result_code holding its trade_state.
            string trade_state = ((string)respData.Element("trade_state") ?? "").Trim();
            // A missing trade_state reads as empty and so counts as not paid.
            if (trade_state != "SUCCESS")
            {
                RETURN_DATA.Add(new XElement("result_code", trade_state));
                RETURN_DATA.Add(new XElement("MESSAGE", ((string)respData.Element("trade_state_desc") ?? "").Trim()));

                return xd;
            }

            // On success, pay_nd takes the gateway's transaction_id and money takes its cash_fee
            // as returned, while money_type is always written as CNY.
            RETURN_DATA.Add(new XElement("return_code", "SUCCESS"));
            RETURN_DATA.Add(new XElement("MESSAGE", ""));
            RETURN_DATA.Add(new XElement("order_id", order_id));
            RETURN_DATA.Add(new XElement("pay_nd", respData.Element("transaction_id").Value.Trim()));
            RETURN_DATA.Add(new XElement("money_type", "CNY"));
            RETURN_DATA.Add(new XElement("money", respData.Element("cash_fee").Value.Trim()));
            RETURN_DATA.Add(new XElement("pay_info", ""));
            RETURN_DATA.Add(new XElement("payment", "QQ钱包"));
            return xd;
        }

        /// <summary>
        /// QQ钱包支付接口
        /// </summary>
        /// <param name="order_id">订单号</param>
        /// <param name="subject">标题</param>
        /// <param name="money">总金额</param>
        /// <param name="discountableMoney"></param>
        /// <param name="auth_code">授权码</param>
        /// <param name="rec_organ">商户号</param>
        /// <param name="rec_device">设备号</param>
        /// <param name="rec_man">操作员号</param>
        /// <param name="goods_info">商品信息</param>
        /// <returns></returns>
        public XDocument Pay(string order_id, string subject, int money, int discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref NORVADEX.Pay.EvroLin.PayRecord.PayRecord pr)
        {
            Model.PostData spd = new Model.PostData();
            // attach joins rec_organ, rec_device and rec_man with hyphens, as in "O1-D2-M3".
            // total_fee is money formatted with no decimals, so 1500 gives "1500".
            Dictionary<string, string> sParams = new Dictionary<string, string> {
                { "appid", appid },
                { "mch_id", mch_id },
                { "nonce_str", Guid.NewGuid().ToString("N") },
                { "body", subject },
                { "attach", rec_organ + "-" + rec_device + "-" + rec_man },
                { "out_trade_no", order_id },
                { "fee_type", "CNY" },
                { "total_fee", money.ToString("F0") },
                { "spbill_create_ip", "123.12.12.123" },

                { "device_info", rec_device },
                { "auth_code", auth_code },
                { "trade_type", "MICROPAY" }
            };

            // As in Inquire, sign is computed over the fields above and then appended, so it is
            // not part of its own input.
            string sign = spd.GetSign(sParams, key);
            sParams.Add("sign", sign);

            string xml = spd.ToXml(sParams);
            // Micropay goes through PostData.Post without a client certificate.
            string resp = spd.Post(Model.PostData.Url_Micropay, xml);

            XDocument xd = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement RETURN_DATA = new XElement("RETURN_DATA");
            xd.Root.Add(new XElement("BODY", RETURN_DATA));
            if (string.IsNullOrEmpty(resp))
            {
                RETURN_DATA.Add(new XElement("return_code", "SYSTEM_ERROR"));
                RETURN_DATA.Add(new XElement("MESSAGE", "获得支付结果失败"));

                return xd;
            }

            XElement respData = XDocument.Parse(resp).Root;
            // A failed return_code is reported directly, without any follow-up query.
            if (respData.Element("return_code").Value.Trim() != "SUCCESS")
            {
                RETURN_DATA.Add(new XElement("return_code", respData.Element("return_code").Value.Trim()));
                RETURN_DATA.Add(new XElement("MESSAGE", respData.Element("return_msg").Value.Trim()));

                return xd;
            }

            if (respData.Element("result_code").Value.Trim() != "SUCCESS")
            {
                #region QQ等待用户输入密码状态
                NORVADEX.Pay.EvroLin.PayRecord.QueryRecord par = new NORVADEX.Pay.EvroLin.PayRecord.QueryRecord();
                // For SYSTEMERROR, the result of a single Inquire on order_id is returned in place
                // of the pay reply.
                if (respData.Element("err_code").Value.Trim() == "SYSTEMERROR")
                {
                    return this.Inquire(string.Empty, order_id, string.Empty, rec_organ, ref par);
                }
                // USERPAYING starts polling of the order instead of reporting the error at once.
                if (respData.Element("err_code").Value.Trim() == "USERPAYING")
                {
                    // The polling count comes from the LMPollingTimes setting and defaults to 10.
                    // Each failed try is followed by a 2-second sleep, so ten fruitless tries
                    // block this thread for at least 20 s. A value of zero or less skips polling.
                    int times = 10;
                    try
                    {
                        times = int.Parse(System.Configuration.ConfigurationManager.AppSettings.Get("LMPollingTimes"));
                    }
                    catch
                    {
                        times = 10;
                    }
                    for (int i = 0; i < times; i++)
                    {
                        XDocument xdUserPaying = this.Inquire(string.Empty, order_id, string.Empty, rec_organ, ref par);
                        XmlDocument xdUserPayingValidate = new XmlDocument();
                        // The XDocument is reloaded into an XmlDocument only to read its InnerXml
                        // text for the search below.
                        xdUserPayingValidate.LoadXml(xdUserPaying.ToString());
                        
                        // Any occurrence of the text SUCCESS in the query document ends polling.
                        // Inquire's success branch writes return_code SUCCESS, and that document
                        // is returned as the Pay result.
                        if (xdUserPayingValidate.InnerXml.IndexOf("SUCCESS") != -1)
                        {
                            return xdUserPaying;
                        }
                        System.Threading.Thread.Sleep(2000);
                    }
                }
                #endregion

                // This is reached for other err_code values and when polling ran out, and it
                // reports the reply's original err_code and description.
                RETURN_DATA.Add(new XElement("result_code", respData.Element("err_code").Value.Trim()));
                RETURN_DATA.Add(new XElement("MESSAGE", respData.Element("err_code_des").Value.Trim()));
                return xd;
            }

            // The success fields mirror Inquire's but are taken from the micropay reply.
            RETURN_DATA.Add(new XElement("return_code", "SUCCESS"));
            RETURN_DATA.Add(new XElement("MESSAGE", ""));
            RETURN_DATA.Add(new XElement("order_id", order_id));
            RETURN_DATA.Add(new XElement("pay_nd", respData.Element("transaction_id").Value.Trim()));
            RETURN_DATA.Add(new XElement("money_type", "CNY"));
            RETURN_DATA.Add(new XElement("money", respData.Element("cash_fee").Value.Trim()));
            RETURN_DATA.Add(new XElement("pay_info", ""));
            RETURN_DATA.Add(new XElement("payment", "QQ钱包"));

            return xd;
        }


        /// <summary>
        /// QQ扫码退款接口
        /// </summary>
        /// <param name="auth_type">授权类型</param>
        /// <param name="refund_id">退款单号</param>
        /// <param name="order_id">订单号</param>
        /// <param name="pay_nd">对应正向交易的平台交易流水订单号</param>
        /// <param name="money">原有交易总金额</param>
        /// <param name="refund_fee">要退款的金额</param>
        /// <param name="rec_organ">商户号</param>
        /// <param name="rec_device">设备号</param>
        /// <param name="rec_man">操作员号</param>
        /// <param name="reason">退款原因</param>
        /// <returns></returns>
        public XDocument Refund(string auth_type, string refund_id, string order_id, string pay_nd, int money, int refund_fee, string rec_organ, string rec_device, string rec_man, string reason, ref NORVADEX.Pay.EvroLin.PayRecord.PayRecord pr)
        {
            Model.PostData spd = new Model.PostData();
            // op_user_passwd is sent as the uppercase MD5 hex of the stored password and is part
            // of the signed fields; refund_fee and total_fee are plain integer strings.
            Dictionary<string, string> sParams = new Dictionary<string, string> {
                { "appid", appid },
                { "mch_id", mch_id },
                { "nonce_str", Guid.NewGuid().ToString("N")},
                { "out_trade_no", order_id },
                { "out_refund_no", refund_id },
                { "refund_fee", refund_fee.ToString("F0")},
                { "total_fee", money.ToString("F0")},
                { "op_user_id", op_user_id },
                { "op_user_passwd", spd.GetMD5(op_user_passwd) }
            };

            string sign = spd.GetSign(sParams, key);
            sParams.Add("sign", sign);
            string xml = spd.ToXml(sParams);
            // Refunds go through HttpService.Post with isUseCert true, so the client certificate
            // from sslcert is attached and a current HTTP context is required.
            string resp = Model.HttpService.Post(xml, Model.PostData.Url_Refund, true, 10, sslcert, sslcertpassword);

            XDocument xd = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement RETURN_DATA = new XElement("RETURN_DATA");
            xd.Root.Add(new XElement("BODY", RETURN_DATA));
            // Refund replies are mapped into the same envelope as Inquire and Pay, with
            // SYSTEM_ERROR for an empty reply.
            if (string.IsNullOrEmpty(resp))
            {
                RETURN_DATA.Add(new XElement("return_code", "SYSTEM_ERROR"));
                RETURN_DATA.Add(new XElement("MESSAGE", "获得支付结果失败"));
                return xd;
            }
            XElement respData = XDocument.Parse(resp).Root;
            // Communication failures are reported the same way as in Pay.
            if (respData.Element("return_code").Value.Trim() != "SUCCESS")
            {
                RETURN_DATA.Add(new XElement("return_code", respData.Element("return_code").Value.Trim()));
                RETURN_DATA.Add(new XElement("MESSAGE", respData.Element("return_msg").Value.Trim()));
                return xd;
            }

            // SYSTEMERROR is reported as the refund error. USERPAYING is handled as in Pay; the
            // document returned then comes from an order query on order_id and describes the order, not the refund.
            if (respData.Element("result_code").Value.Trim() != "SUCCESS")
            {
                NORVADEX.Pay.EvroLin.PayRecord.QueryRecord par = new NORVADEX.Pay.EvroLin.PayRecord.QueryRecord();
                if (respData.Element("err_code").Value.Trim() == "SYSTEMERROR")
                {
                    RETURN_DATA.Add(new XElement("result_code", respData.Element("err_code").Value.Trim()));
                    RETURN_DATA.Add(new XElement("MESSAGE", respData.Element("err_code_des").Value.Trim()));
                    return xd;
                }
                else if (respData.Element("err_code").Value.Trim() == "USERPAYING")
                {
                    int times = 10;
                    try
                    {
                        times = int.Parse(System.Configuration.ConfigurationManager.AppSettings.Get("LMPollingTimes"));
                    }
                    catch
                    {
                        times = 10;
                    }
                    for (int i = 0; i < times; i++)
                    {
                        XDocument xdUserPaying = this.Inquire(string.Empty, order_id, string.Empty, rec_organ, ref par);
                        XmlDocument xdUserPayingValidate = new XmlDocument();
                        xdUserPayingValidate.LoadXml(xdUserPaying.ToString());
                        if (xdUserPayingValidate.InnerXml.IndexOf("SUCCESS") != -1)
                        {
                            return xdUserPaying;
                        }
                        System.Threading.Thread.Sleep(2000);
                    }
                }

                // Other err_code values, and USERPAYING once every poll has failed, end here with
                // the refund reply's error code and description.
                RETURN_DATA.Add(new XElement("result_code", respData.Element("err_code").Value.Trim()));
                RETURN_DATA.Add(new XElement("MESSAGE", respData.Element("err_code_des").Value.Trim()));

                return xd;
            }

            // A successful refund reply must carry transaction_id and cash_fee, which fill pay_nd
            // and money as in Pay.
            RETURN_DATA.Add(new XElement("return_code", "SUCCESS"));
            RETURN_DATA.Add(new XElement("MESSAGE", ""));
            RETURN_DATA.Add(new XElement("order_id", order_id));
            RETURN_DATA.Add(new XElement("pay_nd", respData.Element("transaction_id").Value.Trim()));
            RETURN_DATA.Add(new XElement("money_type", "CNY"));
            RETURN_DATA.Add(new XElement("money", respData.Element("cash_fee").Value.Trim()));
            RETURN_DATA.Add(new XElement("pay_info", ""));
            RETURN_DATA.Add(new XElement("payment", "QQ钱包"));

            return xd;
        }

    }
}
