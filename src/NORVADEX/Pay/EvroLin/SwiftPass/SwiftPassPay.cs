/*
 * Sends scan-code payment, reversal, refund and order-query requests to a payment gateway and
 * returns WU_ROOT XML documents, or a bool for reversal. Each call fills a fresh RequestHandler,
 * signs with cfg's merchant private key, posts XML through the shared PayHttpClient and verifies
 * the reply against the platform public key before reading status and result_code. The constructor
 * loads cfg from a file decrypted with the MAC address. A call may overwrite cfg's mch_id and key
 * from a store's MerInfo entry, and that change stays for later calls. PayOrder passes unclear
 * results to SerchPayOrder, which retries by recursion while the instance's lunxun counter stays
 * positive.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Xml;
using System.Xml.Linq;
using System.Linq;
using NORVADEX.Pay.EvroLin.Comm.goods;
using NORVADEX.Pay.EvroLin.NoPay;
using NORVADEX.Pay.EvroLin.PayRecord;

namespace NORVADEX.Pay.EvroLin.SwiftPass
{
    /// <summary>
    /// An instance keeps state between calls: cfg, lunxun, reqHandler and the shared HTTP and
    /// response handlers are all overwritten by each request, so calls on one instance are not
    /// independent.
    /// </summary>
    public class SwiftPassPay
    {
        /// <summary>
        /// JSON list of MerInfo entries matched by Organ; when the MerInfo element is missing it
        /// stays null, DeserializeObject then throws in each call, and the empty catch leaves cfg
        /// unchanged.
        /// </summary>
        private string merInfo { get; set; }

        /// <summary>
        /// "1" makes PayOrder consider goods detail even when pr.IsUpGoods is false; any other
        /// value, or a missing element, leaves it to pr.IsUpGoods.
        /// </summary>
        private string _isupload { get; set; }
        /// <summary>
        /// Replaced by a new RequestHandler at the start of each call.
        /// </summary>
        private RequestHandler reqHandler;
        ClientResponseHandler resHandler = new ClientResponseHandler();
        /// <summary>
        /// One HTTP client and one response handler are reused for every call; setReqContent and
        /// setContent overwrite what the previous call left.
        /// </summary>
        PayHttpClient pay = new PayHttpClient();
        Dictionary<string, string> cfg = new Dictionary<string, string>();

        /// <summary>
        /// Remaining query retries for SerchPayOrder: 10 until the constructor loads valid
        /// settings, then LMPollingTimes or 30. Calls without isfor decrement it, and only an isfor
        /// call (which sets 1) raises it again, so retries used by one order are gone for the next.
        /// </summary>
        int lunxun = 10;
        public SwiftPassPay(string filename)
        {
            XElement xe = null;
            try
            {
                xe = global::Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
            }
            catch (Exception)
            {
                // A decryption failure leaves cfg empty and the object is still built; every later
                // call then fails at its first cfg["req_url"] lookup, which ReserveOrder turns
                // into false and the others throw as KeyNotFoundException.
                return;
            }
            // req_url, mch_id and version must all be present and non-blank; otherwise cfg stays
            // empty just as after a decryption failure, and lunxun keeps 10.
            if ((xe.Element("req_url") != null && !string.IsNullOrEmpty(xe.Element("req_url").Value.Trim()) && xe.Element("mch_id") != null && !string.IsNullOrEmpty(xe.Element("mch_id").Value.Trim())
                && xe.Element("version") != null && !string.IsNullOrEmpty(xe.Element("version").Value.Trim())))
            {
                cfg.Add("req_url", xe.Element("req_url").Value.Trim());
                cfg.Add("mch_id", xe.Element("mch_id").Value.Trim());
                cfg.Add("version", xe.Element("version").Value.Trim());
                _isupload = xe.Element("isupload") != null ? xe.Element("isupload").Value.Trim() : "0";
                // A missing or empty Isup element is stored as "0".
                var isUp = xe.Element("Isup") == null || string.IsNullOrEmpty(xe.Element("Isup").Value) ? "0": xe.Element("Isup").Value.Trim();
                cfg.Add("Isup", isUp);
                cfg.Add("SwiftGds", xe.Element("SwiftGds")?.Value.Trim());
                // notify_url is a single space and PayOrder sends it unchanged.
                cfg.Add("notify_url", " ");
                cfg.Add("mchPrivateKey", xe.Element("mchPrivateKey")?.Value.Trim());
                // A missing key element is stored as null, and cfg["platPublicKey"].ToString()
                // then throws NullReferenceException when a reply is verified.
                cfg.Add("platPublicKey", xe.Element("platPublicKey")?.Value.Trim());
                if (xe.Element("MerInfo") != null && !string.IsNullOrEmpty(xe.Element("MerInfo").Value.Trim()))
                    merInfo = xe.Element("MerInfo").Value;
                var pollingSetting = System.Configuration.ConfigurationManager.AppSettings["LMPollingTimes"];

                // An LMPollingTimes of "5" allows five retries; a non-numeric value throws
                // FormatException out of the constructor, since this line is outside the try.
                lunxun = Convert.ToInt32(string.IsNullOrEmpty(pollingSetting) ? "30" : pollingSetting);
            }
        }

        public XmlDocument SwiftPassMain()
        {
            return null;
        }


        /// <summary>
        /// 主扫支付调用扫描枪
        /// </summary>
        /// <param name="TotleMoney">支付金额 (分)</param>
        /// <param name="AuthCode">扫描后的支付码</param>
        /// <param name="OrderCode">订单号</param>
        /// <param name="GoodsContent">商品名称</param>
        /// <param name="Tbattach">附加信息</param>
        /// <param name="StartTime">交易开始时间（yyyyMMddHHmmss）</param>
        /// <param name="EndTime">交易结束时间（yyyyMMddHHmmss）</param>
        /// <returns></returns>
        public XmlDocument PayOrder(int TotleMoney, string AuthCode, string OrderCode, string GoodsContent, string Tbattach, string StartTime, string EndTime, string IP, string OpId, string uid, string mid, string goods_info, ref PayRecord.PayRecord pr)
        {
            System.Xml.Linq.XDocument ray_doc = null;
            // Every branch below adds to this RETURN_DATA and returns its own XmlDocument, unless
            // it hands the whole result to SerchPayOrder.
            ray_doc = System.Xml.Linq.XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement bodynode = new XElement("RETURN_DATA");
            ray_doc.Root.Add(new XElement("BODY", bodynode));
            // Checks run before any configuration is read, in the order amount, order number,
            // description, auth code, and the first failure returns with a local code from 10001
            // to 10004.
            if (TotleMoney <= 0)
            {
                bodynode.Add(new XElement("return_code", "10001"));
                bodynode.Add(new XElement("MESSAGE", "支付金额不能为小于等于0"));
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(ray_doc.ToString());
                return doc;
            }
            if (string.IsNullOrEmpty(OrderCode))
            {
                bodynode.Add(new XElement("return_code", "10002"));
                bodynode.Add(new XElement("MESSAGE", "订单号不能为空"));
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(ray_doc.ToString());
                return doc;
            }
            if (string.IsNullOrEmpty(GoodsContent))
            {
                bodynode.Add(new XElement("return_code", "10003"));
                bodynode.Add(new XElement("MESSAGE", "商品描述不能为空"));
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(ray_doc.ToString());
                return doc;
            }
            if (string.IsNullOrEmpty(AuthCode))
            {
                bodynode.Add(new XElement("return_code", "10004"));
                bodynode.Add(new XElement("MESSAGE", "付款授权码不能为空"));
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(ray_doc.ToString());
                return doc;
            }
            try
            {
                // mid picks the store's MerInfo entry; with no match, or with bad or missing
                // MerInfo JSON (errors are swallowed), cfg keeps its values, which may be another
                // store's from an earlier call.
                var merof = JsonConvert.DeserializeObject<List<MerInfo>>(merInfo).Where(p => p.Organ == mid).FirstOrDefault();
                if (merof != null)
                {
                    cfg["key"] = merof.Key;
                    cfg["mch_id"] = merof.Merno;
                }
            }
            catch
            {
            }

            reqHandler = new RequestHandler(null);
            reqHandler.setGateUrl(cfg["req_url"].ToString());
            reqHandler.setParameter("auth_code", AuthCode);
            reqHandler.setParameter("out_trade_no", OrderCode);
            reqHandler.setParameter("body", GoodsContent);
            reqHandler.setParameter("sign_type", "RSA_1_256");
            reqHandler.setParameter("attach", Tbattach);
            // TotleMoney is sent as integer cents, e.g. 1250 for 12.50 yuan.
            reqHandler.setParameter("total_fee", TotleMoney.ToString());
            reqHandler.setParameter("mch_create_ip", "127.0.0.1");
            reqHandler.setParameter("time_start", StartTime);
            reqHandler.setParameter("time_expire", EndTime);
            reqHandler.setParameter("service", "unified.trade.micropay");
            reqHandler.setParameter("mch_id", cfg["mch_id"].ToString());
            reqHandler.setParameter("version", cfg["version"].ToString());
            reqHandler.setParameter("notify_url", cfg["notify_url"].ToString());
            // With no OpId the two device fields get different fixed defaults, "0000" and "0001";
            // with OpId both get the same value.
            reqHandler.setParameter("op_device_id", string.IsNullOrEmpty(OpId) ? "0000" : OpId);
            reqHandler.setParameter("device_info", string.IsNullOrEmpty(OpId) ? "0001" : OpId);
            reqHandler.setParameter("attach", mid);
            // Goods detail is attempted when the record asks for it or the settings force it with
            // isupload "1", and sent only if an ActGoods id is found in goods_info.
            if (pr.IsUpGoods || _isupload == "1")
            {
                // A goods_info that is null or not valid JSON throws out of PayOrder, since this
                // block has no try.
                List<YGoodsInfo> goods = JsonConvert.DeserializeObject<List<YGoodsInfo>>(goods_info);
                string ptgoods = pr.ActGoods;
                bool isfind = false;
                List<YGoodsInfo> list = new List<YGoodsInfo>(); //匹配的商品详情列表
                if (!string.IsNullOrEmpty(ptgoods) && goods != null && goods.Count > 0)
                {
                    // ActGoods is a comma-separated id list, e.g. "A1,B2".
                    string[] goodsparts = ptgoods.Split(',');
                    if (goodsparts != null && goodsparts.Length > 0)
                    {
                        List<string> list_goods = new List<string>(goodsparts);
                        foreach (string g in list_goods)
                        {
                            if (goods.Exists(i => i.goods_id == g))
                            {
                                isfind = true;// 查找到该套餐商品
                                list.Add(goods.Where(i => i.goods_id == g).FirstOrDefault());
                                // The loop stops at the first id found, so list never holds more
                                // than one item: with ActGoods "A1,B2" and both in goods_info,
                                // only A1 is sent.
                                break;
                            }
                        }
                    }
                }
                if (isfind)
                {
                    List<GoodsInfo> goodinfos = new List<GoodsInfo>();
                    // quantity is rounded to a whole number by Convert.ToInt32, and price is
                    // multiplied by 100 and rounded, e.g. 12.5 gives 1250.
                    list.ToList().ForEach(x => goodinfos.Add(new GoodsInfo
                    {
                        goods_id = x.goods_id,
                        goods_name = x.goods_name,
                        quantity = Convert.ToInt32((x.quantity * 10000) / 10000),
                        price = Convert.ToInt32(x.price * 100)
                    }));
                    // cost_price is the full order amount in cents, not the sum of the listed
                    // goods.
                    var goodsDetailJson = JsonConvert.SerializeObject(new GoodsDetail()
                    {
                        cost_price = TotleMoney,
                        goods_detail = goodinfos
                    });

                    reqHandler.setParameter("goods_detail", goodsDetailJson);
                }
            }
            reqHandler.setParameter("op_user_id", uid);
            reqHandler.setParameter("op_shop_id", mid);
            reqHandler.setParameter("nonce_str", Utils.random());
            reqHandler.createSign(cfg["mchPrivateKey"]);

            string data = Utils.toXml(reqHandler.getAllParameters());

            // The anonymous object puts the outgoing request XML under "response" and leaves
            // "request" empty.
            NoPay.Submit.Log("SwiftPassPay", JsonConvert.SerializeObject(new
            {
                request = "",
                response = data
            }));
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("url", reqHandler.getGateUrl());
            dic.Add("data", data);
            pay.setReqContent(dic);
            // pay.call returning false means no usable HTTP reply; the response code and error
            // text go into MESSAGE under return_code NNDEFIND.
            if (pay.call())
            {
                resHandler.setContent(pay.getResContent());

                Hashtable t = resHandler.getAllParameters();
                NoPay.Submit.Log("SwiftPass-Pay", JsonConvert.SerializeObject(new { request = "支付响应", response = JsonConvert.SerializeObject(t) }));

                // A reply whose signature fails verification is not read further; the caller sees
                // SING_ERROR plus AuthCode|OrderCode.
                if (resHandler.isTenpaySign(cfg["platPublicKey"].ToString()))
                {
                    // int.Parse throws if status or result_code is missing or non-numeric, and
                    // PayOrder has no try here, so the exception reaches the caller.
                    if (int.Parse(t["status"].ToString()) == 0
                        && int.Parse(t["result_code"].ToString()) == 0)
                    {
                        bodynode.Add(new XElement("return_code", "SUCCESS"));
                        bodynode.Add(new XElement("MESSAGE", ""));
                        bodynode.Add(new XElement("order_id", OrderCode));
                        // pay_nd is the gateway's transaction_id; money echoes the requested
                        // TotleMoney rather than an amount from the reply.
                        bodynode.Add(new XElement("pay_nd", t["transaction_id"]));
                        bodynode.Add(new XElement("money_type", "RMB"));
                        bodynode.Add(new XElement("money", TotleMoney.ToString()));
                        bodynode.Add(new XElement("pay_info", "威富通_支付"));
                        bodynode.Add(new XElement("payment", GetPayMent(t["trade_type"].ToString())));
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(ray_doc.ToString());
                        return doc;
                    }
                    else
                    {
                        // The Hashtable is turned into a JObject so err_code and err_msg can be
                        // read by name; if err_code is absent, the ToString call below throws.
                        JObject obj = JObject.Parse(JsonConvert.SerializeObject(t));

                        // A missing need_query and "Y" both hand over to SerchPayOrder with isfor
                        // false, so the shared lunxun countdown governs retries; only another
                        // need_query value returns the gateway's error.
                        if (obj["need_query"] == null)
                        {
                            PayRecord.QueryRecord qq = new PayRecord.QueryRecord();
                            // The query's document replaces this one, with mid passed as the organ
                            // for the store lookup.
                            return SerchPayOrder(OrderCode, "", false, mid, false, ref qq);
                        }
                        else if (t["need_query"].ToString() == "Y")
                        {
                            PayRecord.QueryRecord qq = new PayRecord.QueryRecord();
                            return SerchPayOrder(OrderCode, "", false, mid, false, ref qq);
                        }


                        bodynode.Add(new XElement("return_code", obj["err_code"].ToString()));
                        bodynode.Add(new XElement("MESSAGE", obj["err_msg"].ToString()));
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(ray_doc.ToString());
                        return doc;
                    }
                }
                else
                {
                    bodynode.Add(new XElement("return_code", "SING_ERROR"));
                    bodynode.Add(new XElement("MESSAGE", "签名错误"));
                    bodynode.Add(new XElement("return_ordercode", AuthCode + "|" + OrderCode));
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(ray_doc.ToString());
                    return doc;
                }

            }
            else
            {
                bodynode.Add(new XElement("return_code", "NNDEFIND"));
                bodynode.Add(new XElement("MESSAGE", " 错误代码：" + pay.getResponseCode().ToString() + ",错误信息：" + pay.getErrInfo()));
                bodynode.Add(new XElement("return_data", AuthCode + "|" + OrderCode));
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(ray_doc.ToString());
                return doc;
            }
        }


        /// <summary>
        /// 撤销订单
        /// </summary>
        /// <param name="OrderCode">订单号</param>
        public bool ReserveOrder(string OrderCode)
        {
            try
            {
                try
                {
                    // OrderCode can carry a store as "order|organ": "A100|S01" reverses A100 using
                    // the MerInfo entry for S01, and without "|" cfg is used as it stands.
                    if (OrderCode.Contains("|"))
                    {
                        string organ = OrderCode.Split('|')[1];
                        OrderCode = OrderCode.Split('|')[0];
                        var merof = JsonConvert.DeserializeObject<List<MerInfo>>(merInfo).Where(p => p.Organ == organ).FirstOrDefault();
                        if (merof != null)
                        {
                            cfg["key"] = merof.Key;
                            cfg["mch_id"] = merof.Merno;
                        }
                    }

                }
                catch
                {
                }
                // The reversal uses only out_trade_no and the shared cfg, so without a "|organ"
                // suffix it goes out under whichever mch_id cfg last held.
                reqHandler = new RequestHandler(null);
                reqHandler.setGateUrl(cfg["req_url"].ToString());
                reqHandler.setParameter("out_trade_no", OrderCode);
                reqHandler.setParameter("service", "unified.micropay.reverse");
                reqHandler.setParameter("mch_id", cfg["mch_id"].ToString());
                reqHandler.setParameter("version", cfg["version"].ToString());
                reqHandler.setParameter("sign_type", "RSA_1_256");
                reqHandler.setParameter("nonce_str", Utils.random());
                reqHandler.createSign(cfg["mchPrivateKey"]);
                string data = Utils.toXml(reqHandler.getAllParameters());
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("url", reqHandler.getGateUrl());
                dic.Add("data", data);
                pay.setReqContent(dic);
                if (pay.call())
                {
                    resHandler.setContent(pay.getResContent());

                    Hashtable t = resHandler.getAllParameters();

                    if (resHandler.isTenpaySign(cfg["platPublicKey"].ToString()))
                    {
                        // Returns true only for a verified reply with status and result_code both
                        // 0; transport failure, bad signature, nonzero codes or any exception
                        // caught by the outer catch give false, with nothing logged.
                        if (int.Parse(t["status"].ToString()) == 0
                            && int.Parse(t["result_code"].ToString()) == 0)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                        return false;

                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }

        }


        /// <summary>
        /// 退款
        /// </summary>
        /// <param name="tbout_trade_no">订单编号</param>
        /// <param name="tbtransaction_id">威富通单号</param>
        /// <param name="tbout_refund_no">退款单号(商户单号唯一)</param>
        /// <param name="tbtotal_fee">总金额(分)</param>
        /// <param name="tbrefund_fee">退款金额(分)</param>
        /// <param name="Drrefund_channel">退款渠道(ORIGINAL 原路退款 BALANCE 账户余额退款)</param>
        /// <returns></returns>
        public XmlDocument ReturnOrder(string tbout_trade_no, string tbtransaction_id, string tbout_refund_no, double tbtotal_fee, double tbrefund_fee, string Drrefund_channel, string organ)
        {
            System.Xml.Linq.XDocument ray_doc = null;
            ray_doc = System.Xml.Linq.XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement bodynode = new XElement("RETURN_DATA");
            ray_doc.Root.Add(new XElement("BODY", bodynode));

            reqHandler = new RequestHandler(null);

            // The positive-amount check applies to tbtotal_fee, the order total.
            if (tbtotal_fee <= 0)
            {
                bodynode.Add(new XElement("return_code", "10002"));
                bodynode.Add(new XElement("MESSAGE", "退还金额不能为小于等于0"));
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(ray_doc.ToString());
                return doc;
            }

            if (string.IsNullOrEmpty(tbout_refund_no))
            {
                bodynode.Add(new XElement("return_code", "10003"));
                bodynode.Add(new XElement("MESSAGE", "商户退款单号不能为空"));
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(ray_doc.ToString());
                return doc;
            }
            try
            {
                // Same store override as PayOrder, keyed by organ; it persists in cfg afterwards.
                var merof = JsonConvert.DeserializeObject<List<MerInfo>>(merInfo).Where(p => p.Organ == organ).FirstOrDefault();
                if (merof != null)
                {
                    cfg["key"] = merof.Key;
                    cfg["mch_id"] = merof.Merno;
                }
            }
            catch
            {
            }
            reqHandler.setGateUrl(cfg["req_url"].ToString());
            reqHandler.setParameter("out_trade_no", tbout_trade_no);
            reqHandler.setParameter("out_refund_no", tbout_refund_no);
            // Amounts are doubles formatted with ToString under the current culture, so 100 is
            // sent as "100" and 99.5 as "99.5".
            reqHandler.setParameter("total_fee", tbtotal_fee.ToString());
            reqHandler.setParameter("refund_fee", tbrefund_fee.ToString());
            reqHandler.setParameter("refund_channel", "ORIGINAL");
            reqHandler.setParameter("sign_type", "RSA_1_256");
            reqHandler.setParameter("service", "unified.trade.refund");
            reqHandler.setParameter("mch_id", cfg["mch_id"].ToString());
            reqHandler.setParameter("version", cfg["version"].ToString());
            // op_user_id carries the merchant number from cfg, after any store override.
            reqHandler.setParameter("op_user_id", cfg["mch_id"]);
            reqHandler.setParameter("nonce_str", Utils.random());
            reqHandler.createSign(cfg["mchPrivateKey"]);
            string data = Utils.toXml(reqHandler.getAllParameters());

            NoPay.Submit.Log("SwiftPassPay", JsonConvert.SerializeObject(new
            {
                request = "",
                response = data
            }));

            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("url", reqHandler.getGateUrl());
            dic.Add("data", data);
            pay.setReqContent(dic);
            if (pay.call())
            {
                resHandler.setContent(pay.getResContent());
                Hashtable t = resHandler.getAllParameters();

                if (resHandler.isTenpaySign(cfg["platPublicKey"].ToString()))
                {
                    if (int.Parse(t["status"].ToString()) == 0 && int.Parse(t["result_code"].ToString()) == 0)
                    {
                        bodynode.Add(new XElement("return_code", "SUCCESS"));
                        bodynode.Add(new XElement("MESSAGE", "提交退款成功"));
                        bodynode.Add(new XElement("company", "威富通"));
                        // On success every reply field is copied into RETURN_DATA as an element
                        // named after its key, after return_code, MESSAGE and company; a key that
                        // is not a valid XML name would throw here.
                        foreach (DictionaryEntry ha in t)
                        {
                            bodynode.Add(new XElement(ha.Key.ToString(), ha.Value.ToString()));
                        }

                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(ray_doc.ToString());
                        return doc;

                    }
                    else
                    {
                        JObject obj = JObject.Parse(JsonConvert.SerializeObject(t));
                        bodynode.Add(new XElement("return_code", obj["err_code"].ToString()));
                        bodynode.Add(new XElement("MESSAGE", obj["err_msg"].ToString()));
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(ray_doc.ToString());
                        return doc;
                    }
                }
                else
                {
                    bodynode.Add(new XElement("return_code", "SIGN_ERROR"));
                    bodynode.Add(new XElement("MESSAGE", "签名错误"));
                    // On a bad signature the reply appears as JSON in return_data and is also
                    // passed, with bodynode by ref, to Utils.HashtableToXml.
                    bodynode.Add(new XElement("return_data", JsonConvert.SerializeObject(t)));
                    Utils.HashtableToXml(t, ref bodynode);
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(ray_doc.ToString());
                    return doc;
                }
            }
            else
            {
                // A transport failure is reported as 10004 with the client's response code and
                // error text.
                bodynode.Add(new XElement("return_code", "10004"));
                bodynode.Add(new XElement("MESSAGE", "错误代码：" + pay.getResponseCode().ToString() + ",错误信息：" + pay.getErrInfo()));
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(ray_doc.ToString());
                return doc;
            }
        }

        /// <summary>
        /// 查询订单
        /// </summary>
        /// <param name="tbout_trade_no"></param>
        /// <returns></returns>
        public XmlDocument SerchPayOrder(string tbout_trade_no, string tbtransaction_id, bool IsCz, string organ, bool isfor, ref PayRecord.QueryRecord qr)
        {
            // isfor true allows one retry. A first USERPAYING reply leads to one recursive call at
            // lunxun 0, and a second USERPAYING ends as a failure document, so at most two
            // requests are made. Otherwise the counter drops by one per call.
            if (isfor)
            {
                lunxun = 1;
            }
            else
            {
                // With lunxun 30 from the constructor, calls run at 29, 28 … 0: thirty requests
                // and twenty-nine 3-second waits, about 87 seconds. lunxun then ends at 0, so the
                // next order's query makes one request with no retry.
                lunxun--;

            }
            System.Xml.Linq.XDocument ray_doc = null;
            ray_doc = System.Xml.Linq.XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            System.Xml.Linq.XElement bodynode = new System.Xml.Linq.XElement("RETURN_DATA");
            ray_doc.Root.Add(new System.Xml.Linq.XElement("BODY", bodynode));
            reqHandler = new RequestHandler(null);

            // The empty-number check comes after the counter has already moved.
            if (string.IsNullOrEmpty(tbout_trade_no))
            {
                bodynode.Add(new System.Xml.Linq.XElement("return_code", "10001"));
                bodynode.Add(new System.Xml.Linq.XElement("MESSAGE", "商户订单号不能为空"));
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(ray_doc.ToString());
                return doc;
            }
            try
            {
                var merof = JsonConvert.DeserializeObject<List<MerInfo>>(merInfo).Where(p => p.Organ == organ).FirstOrDefault();
                if (merof != null)
                {
                    cfg["key"] = merof.Key;
                    cfg["mch_id"] = merof.Merno;
                }
            }
            catch
            {
            }

            reqHandler.setGateUrl(cfg["req_url"].ToString());
            reqHandler.setParameter("out_trade_no", tbout_trade_no);
            reqHandler.setParameter("service", "unified.trade.query");
            reqHandler.setParameter("mch_id", cfg["mch_id"].ToString());
            reqHandler.setParameter("version", cfg["version"].ToString());
            reqHandler.setParameter("sign_type", "RSA_1_256");
            reqHandler.setParameter("nonce_str", Utils.random());

            reqHandler.createSign(cfg["mchPrivateKey"]);

            string data = Utils.toXml(reqHandler.getAllParameters());

            NoPay.Submit.Log("SwiftPassPay", JsonConvert.SerializeObject(new
            {
                request = "",
                response = data
            }));
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("url", reqHandler.getGateUrl());
            dic.Add("data", data);
            pay.setReqContent(dic);
            // A failed HTTP call returns 10004 at once; only gateway replies that ask for it lead
            // to a retry.
            if (pay.call())
            {
                resHandler.setContent(pay.getResContent());

                Hashtable t = resHandler.getAllParameters();
                NoPay.Submit.Log("SwiftPassPay", JsonConvert.SerializeObject(new
                {
                    request = "查询响应",
                    response = JsonConvert.SerializeObject(t)
                }));
                if (resHandler.isTenpaySign(cfg["platPublicKey"].ToString()))
                {
                    if (int.Parse(t["status"].ToString()) == 0
                         && int.Parse(t["result_code"].ToString()) == 0)
                    {
                        // trade_state must be present: a missing key makes ToString throw, and the
                        // exception leaves SerchPayOrder.
                        if (t["trade_state"].ToString() == "SUCCESS")
                        {
                            bodynode.Add(new System.Xml.Linq.XElement("return_code", "SUCCESS"));
                            bodynode.Add(new System.Xml.Linq.XElement("MESSAGE", ""));
                            bodynode.Add(new XElement("order_id", tbout_trade_no));
                            bodynode.Add(new XElement("pay_nd", t["transaction_id"]));
                            bodynode.Add(new XElement("money_type", "RMB"));
                            // Unlike PayOrder, money here is the reply's total_fee, parsed as an
                            // int.
                            bodynode.Add(new XElement("money", int.Parse(t["total_fee"].ToString())));
                            bodynode.Add(new XElement("pay_info", "威富通_支付"));
                            bodynode.Add(new XElement("payment", GetPayMent(t["trade_type"].ToString())));
                            XmlDocument doc = new XmlDocument();
                            doc.LoadXml(ray_doc.ToString());
                            return doc;
                        }
                        else if (t["trade_state"].ToString() == "USERPAYING" && lunxun > 0)
                        {
                            // Each retry sleeps 3 seconds and recurses rather than loops, so the
                            // call stack grows by one frame per retry and the innermost document
                            // is returned unchanged.
                            System.Threading.Thread.Sleep(3000);
                            return SerchPayOrder(tbout_trade_no, tbtransaction_id, IsCz, organ, false, ref qr);
                        }
                        else
                        {
                            // States other than SUCCESS, and USERPAYING once retries run out, come
                            // back with the trade_state text as return_code.
                            bodynode.Add(new System.Xml.Linq.XElement("return_code", t["trade_state"].ToString()));
                            bodynode.Add(new System.Xml.Linq.XElement("MESSAGE", "查询失败"));
                            bodynode.Add(new XElement("company", "威富通"));
                            XmlDocument doc = new XmlDocument();
                            doc.LoadXml(ray_doc.ToString());
                            return doc;
                        }
                    }
                    else
                    {
                        // A Hashtable returns null for a missing key, so here an absent need_query
                        // does not retry, unlike in PayOrder; only "Y" or an empty value does,
                        // while lunxun is positive.
                        if ((t["need_query"]?.ToString() == "Y" || t["need_query"]?.ToString() == "") && lunxun > 0)
                        {
                            System.Threading.Thread.Sleep(3000);
                            return SerchPayOrder(tbout_trade_no, tbtransaction_id, IsCz, organ, false, ref qr);
                        }
                        JObject obj = JObject.Parse(JsonConvert.SerializeObject(t));
                        // The ?. operators let a missing err_code or err_msg become an empty
                        // element instead of throwing.
                        bodynode.Add(new System.Xml.Linq.XElement("return_code", obj["err_code"]?.ToString()));
                        bodynode.Add(new System.Xml.Linq.XElement("MESSAGE", obj["err_msg"]?.ToString()));
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(ray_doc.ToString());
                        return doc;
                    }
                }
                else
                {
                    bodynode.Add(new System.Xml.Linq.XElement("return_code", "SIGN_ERROR"));
                    bodynode.Add(new System.Xml.Linq.XElement("MESSAGE", "签名错误"));
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(ray_doc.ToString());
                    return doc;
                }
            }
            else
            {
                bodynode.Add(new System.Xml.Linq.XElement("return_code", "10004"));
                bodynode.Add(new System.Xml.Linq.XElement("MESSAGE", "错误代码：" + pay.getResponseCode().ToString() + ",错误信息：" + pay.getErrInfo()));
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(ray_doc.ToString());
                return doc;
            }
        }

        /// <summary>
        /// Picks a label by substring, testing weixin, alipay, jdpay, qq, shiming and unionpay in
        /// that order; the first hit wins and no hit returns an empty string, e.g. a trade_type
        /// containing "alipay" gives 支付宝.
        /// </summary>
        private string GetPayMent(string str)
        {
            string payments = "";
            if (str.Contains("weixin"))
            {
                payments = "微信";
            }
            else if (str.Contains("alipay"))
            {

                payments = "支付宝";
            }
            else if (str.Contains("jdpay"))
            {
                payments = "京东";
            }
            else if (str.Contains("qq"))
            {
                payments = "QQ钱包";
            }
            else if (str.Contains("shiming"))
            {
                payments = "会员卡";
            }
            else if (str.Contains("unionpay"))
            {
                payments = "银联";
            }
            return payments;
        }
    }
}
