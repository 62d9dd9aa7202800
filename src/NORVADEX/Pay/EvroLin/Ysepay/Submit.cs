/*
 * Builds, signs and sends barcode payment, order query and refund requests to a payment gateway,
 * and turns each reply into a WU_ROOT XML document for the caller. The constructor reads merchant
 * settings from an encrypted config file. Each request then starts from BaseParms, adds a JSON
 * biz_content, is sorted, signed with the configured certificate and posted, and the JSON reply is
 * deserialized. Pay stores the order's date in Redis under the order id plus "cache", then polls
 * Query until the trade leaves a pending state or the tries run out. Query and Refund read that
 * stored date back to fill the shop date, and REFUNDInquire checks that it exists. Success results
 * fill BODY/RETURN_DATA, while failures put TYPE, CODE, TITLE and MESSAGE into HEAD and leave BODY
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORVADEX.Pay.EvroLin.NoPay;
using System.Web;
using Newtonsoft.Json;
using NORVADEX.Pay.EvroLin.Ysepay.Model;
using Utility.StackExchangeRedis;
using System.Xml;
using System.Xml.Linq;
using NORVADEX.Pay.EvroLin.Ysepay.Utils;

namespace NORVADEX.Pay.EvroLin.Ysepay
{
    /// <summary>
    /// An instance carries one merchant configuration, chosen at construction. Every signed request
    /// reads seller_id, partner_id and the certificate fields from it, so changing them afterwards
    /// changes what later requests send and how they are signed.
    /// </summary>
    public class Submit
    {
        /// <summary>
        /// Controls how GetPayType labels the channel: "0" or empty adds a prefix, "1" gives the
        /// bare label, "2" gives one fixed text, and any other value is returned as the label
        /// itself.
        /// </summary>
        private string isacronym { get; set; }
        public string _isupload { get; set; }

        public string partner_id { get; set; }        //商户ID
        public string seller_id { get; set; }         //二级商户ID
        public string business_code { get; set; }     //商户认证类型   "BUSINESS_TYPE_A"
        public string certpath { get; set; }          //银盛公钥证书       不同环境有不同的公钥证书，请签约后向银盛申请。
        public string certpwd { get; set; }           //银盛私钥证书       不同环境有不同的私钥证书，请签约后向银盛申请。
        public string Gds { get; set; }          //商品集合
        /// <summary>
        /// rec_organ picks a seller from the CodeRelation list, and filename is handed to the
        /// decryption helper. If the helper returns null, every setting stays null, including
        /// isacronym, so GetPayType then behaves as it does for "0" and Pay falls back to the
        /// record's goods list.
        /// </summary>
        public Submit(string rec_organ, string filename)
        {
            try
            {
                //如果使用的商户信息配置文件有密文需求，可以在此进行解密
                XElement configs = global::Utils.FileEncrypt.DecryptFile(filename, "");
                if (configs != null)
                {
                    // Each ?. means a missing element leaves that setting null instead of
                    // throwing.
                    partner_id = configs.Element("partner_id")?.Value.Trim();
                    seller_id = configs.Element("seller_id")?.Value.Trim();
                    business_code = configs.Element("business_code")?.Value.Trim();
                    certpath = configs.Element("certpath")?.Value.Trim();
                    certpwd = configs.Element("certpwd")?.Value.Trim();
                    // A missing or empty isacronym element falls back to "1"; otherwise the
                    // trimmed text is kept.
                    isacronym = configs.Element("isacronym") == null || string.IsNullOrEmpty(configs.Element("isacronym").Value) ? "1" : configs.Element("isacronym").Value.Trim();
                    // CodeRelation holds a JSON array of YsepayCodeRelation. Malformed JSON throws
                    // here and reaches the catch below, which passes it on to the caller.
                    var codeRelations = configs.Element("CodeRelation") == null ? null : JsonConvert.DeserializeObject<List<YsepayCodeRelation>>(configs.Element("CodeRelation").Value.Trim());
                    // Only the first entry whose Code equals rec_organ exactly is used. With no
                    // match, the seller_id read from the config stays in force.
                    YsepayCodeRelation yscode = codeRelations?.FirstOrDefault(x => x.Code == rec_organ);
                    if (yscode != null)
                    {
                        seller_id = yscode.Seller_id;
                    }
                    // Gds becomes "" when absent, so Pay can fall back to the payment record's
                    // goods list.
                    Gds = configs.Element("Gds") != null ? configs.Element("Gds").Value.Trim() : "";
                }
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }
        /// <summary>
        /// Runs one barcode payment and returns its outcome as XML. Exceptions raised while
        /// building, sending or reading the request become a "系统错误" document. money is sent as text
        /// in total_amount. goods_info is a JSON list of YGoodsInfo, used only when a goods-id list
        /// exists; pr supplies that list when Gds is empty.
        /// </summary>
        public XmlDocument Pay(string order_id, string subject, decimal money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref NORVADEX.Pay.EvroLin.PayRecord.PayRecord pr)
        {
            // Default envelope with an empty HEAD and BODY/RETURN_DATA. Success branches fill
            // content, while failure branches replace reDoc entirely, leaving content detached and
            // unused.
            XDocument reDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement content = new XElement("RETURN_DATA");
            reDoc.Root.Add(new XElement("BODY", content));
            string restr = "";

            try
            {
                // The timestamp in these base parameters is taken now, so the signature covers
                // this moment's time.
                PayDictionary pd = BaseParms("ysepay.online.barcodepay");  //此次支付请求的业务报文集合

                //处理商品信息
                List<UnGoodDetail> ylgoodinfosdetial = new List<UnGoodDetail>();
                GoodsDetail zfbgoodDetail = new GoodsDetail();
                List<GoodsInfo> aligoodinfos = new List<GoodsInfo>();
                //处理 deail 商品信息
                string actgoods = string.IsNullOrEmpty(Gds) ? pr.ActGoods : Gds;

                // shopdate is today's date as yyyyMMdd. The same format is cached in Redis after
                // acceptance and later sent back as shopdate by Query and Refund.
                Dictionary<string, object> dicin = new Dictionary<string, object>
                {
                    {"out_trade_no", order_id},    //商户网站唯一订单号
                    {"shopdate", DateTime.Now.ToString("yyyyMMdd")},            //交易日期  YYYYMMdd
                    {"subject", subject},           //订单标题
                    {"total_amount", money.ToString()},     //订单总金额
                    {"currency", "CNY"},                    //货币类型  默认CNY 人民币
                    {"seller_id", seller_id},            //收款银盛支付用户编号
                    {"timeout_express", "96h"},   //交易超时时间，该时间从发起支付的时间开始算
                    {"business_code", business_code},   //商户的认证类型
                    {"auth_code", auth_code},   //授权码 
                    {"scene", "bar_code"},   //固定填写bar_code
                    {"device_info", rec_device}   //终端设备编号
                };

                #region 根据卡类型生成商品信息
                // Item details are attached only when a goods-id list exists; otherwise
                // biz_content carries no item detail at all.
                if (!string.IsNullOrEmpty(actgoods))
                {
                    // goods_info must be JSON for a list of YGoodsInfo. Invalid JSON throws and
                    // ends as a system-error document.
                    List<YGoodsInfo> lstgoods = JsonConvert.DeserializeObject<List<YGoodsInfo>>(goods_info);//获取完整商品信息
                    List<YGoodsInfo> goodsinfolsts = new List<YGoodsInfo>();
                    if (!string.IsNullOrEmpty(actgoods) && lstgoods != null && lstgoods.Count > 0)
                    {
                        // actgoods is a comma-separated list of ids matched by exact string, so
                        // spaces around commas make an id miss. For example, "A1,B2" keeps the A1
                        // and B2 records in that order.
                        string[] goodsids = actgoods.Split(',');//收款商品编码
                        if (goodsids != null && goodsids.Length > 0)
                        {
                            List<string> lstgood = new List<string>(goodsids);
                            foreach (var item in lstgood)
                            {
                                // Ids not present in goods_info are skipped. An id listed twice
                                // adds the same record twice.
                                if (lstgoods.Exists(i => i.goods_id == item))
                                {
                                    goodsinfolsts.Add(lstgoods.FirstOrDefault(i => i.goods_id == item));
                                }

                            }

                        }
                    }

                    if (goodsinfolsts != null && goodsinfolsts.Count > 0)
                    {
                        // The auth code's length and first two digits choose the item format.
                        // Appending a comma before IndexOf makes only whole list entries match:
                        // prefix "26" becomes "26,", which does not occur in "62,63,64,". Each
                        // branch tests the length first, so Substring only sees codes of at least
                        // 16 characters. Codes that match no branch send no item details.
                        if (auth_code.Length == 19 && "62,63,64,".IndexOf(auth_code.Substring(0, 2) + ",") != -1)
                        {
                            //62 银联借记卡
                            //63 银联贷记
                            //64 银联预付卡
                            goodsinfolsts.ToList().ForEach(x =>
                            {
                                // The quantity is converted to a whole number, and items whose
                                // result is zero or less are left out.
                                int quantity = Convert.ToInt32((x.quantity * 10000) / 10000);
                                if (quantity > 0)
                                {
                                    // price here is the line total in hundredths, unit price times
                                    // quantity times 100: a unit price of 3.50 with quantity 2
                                    // gives 700.
                                    ylgoodinfosdetial.Add(new UnGoodDetail() { goods_id = x.goods_id, goods_name = x.goods_name, quantity = Convert.ToInt32((x.quantity * 10000) / 10000), price = Convert.ToInt32((x.price * quantity) * 100) });
                                }
                            });
                            dicin.Add("unionPayGoodsDetails", ylgoodinfosdetial);
                        }
                        else if ((auth_code.Length == 18 && "10,11,12,13,14,15,".IndexOf(auth_code.Substring(0, 2) + ",") != -1))
                        {
                            //微信 ， A 卡
                            //10/11/12/13/14/15:微信
                            //25/26/27/28/29/30 指支付宝
                            //彩生活、微民生和蚂蚁财富Ⅲ类用户不建议传送详细的商品信息
                            List<GoodsInfo> goodinfos = new List<GoodsInfo>();
                            // This list is wrapped in a GoodsDetail and sent under the "detail"
                            // key.
                            goodsinfolsts.ToList().ForEach(x =>
                            {
                                int quantity = Convert.ToInt32((x.quantity * 10000) / 10000);
                                if (quantity > 0)
                                {
                                    // price here is the unscaled line total: a unit price of 3.50
                                    // with quantity 2 gives 7.00.
                                    goodinfos.Add(new GoodsInfo() { goods_id = x.goods_id, goods_name = x.goods_name, quantity = quantity, price = x.price * quantity });
                                }


                            });
                            decimal sunprice = goodinfos.Sum(a => a.price);
                            zfbgoodDetail.goods_detail = goodinfos;
                            dicin.Add("detail", zfbgoodDetail);
                        }
                        else if ((auth_code.Length > 15 && auth_code.Length < 25 && "25,26,27,28,29,30,".IndexOf(auth_code.Substring(0, 2) + ",") != -1))
                        {
                            //微信 ， A 卡
                            //10/11/12/13/14/15:微信
                            //25/26/27/28/29/30 指支付宝
                            //彩生活、微民生和蚂蚁财富Ⅲ类用户不建议传送详细的商品信息

                            goodsinfolsts.ToList().ForEach(x =>
                            {
                                // Same whole-number quantity rule as the other branches; items
                                // whose quantity is zero or less are dropped.
                                if (Convert.ToInt32((x.quantity * 10000) / 10000) > 0)
                                {
                                    // price here is the unit price in hundredths, not multiplied
                                    // by quantity: 3.50 gives 350 whatever the quantity.
                                    aligoodinfos.Add(new GoodsInfo() { goods_id = x.goods_id, goods_name = x.goods_name, quantity = Convert.ToInt32((x.quantity * 10000) / 10000), price = Convert.ToInt32((x.price) * 100) });
                                }
                            });
                            // aligoodinfos was created before the branches, so this key is sent
                            // even when every item was dropped.
                            dicin.Add("aliGoodsDetails", aligoodinfos);
                        }


                    }

                }
                #endregion
                // biz_content is one serialized JSON parameter, so it takes part in sorting and
                // signing like any other.
                pd.Add("biz_content", JsonConvert.SerializeObject(dicin)); //业务入参
                // Sorting must come before the string is built, because the signature is computed
                // over that exact string.
                pd.Sort(PaySortEnum.Asc);//入参排序

                // This string is the signed input. sign is added only afterwards, so it is not
                // part of its own input, and the string is then rebuilt so the posted body carries
                // the URL-encoded sign.
                string parmar = pd.GetParmarStr();//拼接入参 string值            
                //待签字入参          

                pd.Add("sign", HttpUtility.UrlEncode(CommonYSPAY.SignEncrypt(parmar, certpath, certpwd)));
                parmar = pd.GetParmarStr();//拼接入参 string值       

                //打印银盛请求报文
                NoPay.Submit.Log("Ysepay", order_id + "======支付请求报文：" + parmar);
                // The rebuilt string is posted as the request body, and the reply is expected to
                // be JSON.
                restr = CommonRequest.SendRequest("https://qrcode.ysepay.com/gateway.do", parmar, "POST", "UTF-8");

                //打印银盛响应报文
                NoPay.Submit.Log("Ysepay", order_id + "======支付响应报文：" + restr);
                // A reply that is not JSON for PayResponse, or that lacks the response object,
                // throws and is reported as a system error.
                PayResponse presponse = JsonConvert.DeserializeObject<PayResponse>(restr);
                // "10000" means the gateway accepted the request, not that the buyer has paid,
                // which is why a status query follows.
                if (presponse.ysepay_online_barcodepay_response.code == "10000")
                {
                    // The order date goes to Redis database 13 under the trimmed order id plus
                    // "cache". This must happen before Query, which is called with an empty
                    // ordertime and would otherwise throw.
                    CsRedisHelper red = new CsRedisHelper(13);
                    red.StringSet(order_id.Trim() + "cache", DateTime.Now.ToString("yyyyMMdd"), null);
                    // isFor true gives Query 60 tries instead of one.
                    var msg = Query("", order_id, true);
                    // "3501" is the code Query builds itself when polling ends with the trade
                    // still pending, so whether the buyer paid is unknown.
                    if (msg.ysepay_online_trade_order_query_response.code == "3501")
                    {
                        reDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" " +
                            "xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE>" +
                            "<MESSAGE>下单成功,查询超时,请确认顾客是否付款成功</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                    else
                    {
                        // Any other final status, such as TRADE_CLOSED, is reported as a failed
                        // payment with the gateway's sub_msg.
                        if (msg.ysepay_online_trade_order_query_response.trade_status == "TRADE_SUCCESS")
                        {
                            content.Add(new XElement("return_code", "SUCCESS"));
                            content.Add(new XElement("MESSAGE", ""));
                            content.Add(new XElement("order_id", msg.ysepay_online_trade_order_query_response.out_trade_no));
                            content.Add(new XElement("pay_nd", msg.ysepay_online_trade_order_query_response.trade_no));
                            content.Add(new XElement("money_type", "CNY"));
                            content.Add(new XElement("money", msg.ysepay_online_trade_order_query_response.total_amount));
                            content.Add(new XElement("pay_info", "银盛_支付"));
                            // The channel comes from the bank_type of the first pay_detail_list
                            // entry. A missing list or entry passes null, which GetPayType maps to
                            // "其他".
                            string paychannel = GetPayType(msg.ysepay_online_trade_order_query_response.pay_detail_list?.FirstOrDefault()?.bank_type);
                            content.Add(new XElement("payment", paychannel));

                        }
                        else
                        {
                            reDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>支付失败,支付状态为:" + msg.ysepay_online_trade_order_query_response.sub_msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");

                        }

                    }
                }
                else
                {
                    // The payment call itself was refused here, so no date is cached and no query
                    // is made.
                    reDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>接口调用失败 :" + presponse.ysepay_online_barcodepay_response.sub_msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }

            }
            catch (Exception ex)
            {
                // The message is escaped so characters such as < or & cannot break the XML being
                // parsed.
                reDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }

            // The XDocument is handed back as an XmlDocument through its text form.
            XmlDocument _xml = new XmlDocument();
            _xml.LoadXml(reDoc.ToString());
            return _xml;
        }

        /**
         * 查询
         */
        public XmlDocument Inquire(string ordertime, string out_trade_no, string pay_no, string payRcdjson)
        {
            // Looks up one order once, without waiting on pending trades, and reports it in the
            // same XML shapes as Pay, with pay_info marking a query result.
            XDocument reDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement content = new XElement("RETURN_DATA");
            reDoc.Root.Add(new XElement("BODY", content));

            try
            {
                try
                {
                    // A Dt value in payRcdjson replaces ordertime. If the JSON cannot be parsed,
                    // the exception is swallowed and the passed ordertime is kept.
                    if (!String.IsNullOrEmpty(payRcdjson))
                    {
                        ordertime = JsonConvert.DeserializeObject<NORVADEX.Pay.EvroLin.PayRecord.PayRcdjson>(payRcdjson).Dt;
                    }
                }
                catch (Exception)
                {
                }
                var dtime = new HttpUtil().GetTimeStamp();
                // Without isFor, Query makes one try, so a pending trade comes back as the "3501"
                // result.
                var msg = Query(ordertime, out_trade_no);
                // In this case sub_msg holds Query's own text saying the tries ran out.
                if (msg.ysepay_online_trade_order_query_response.code == "3501")
                {
                    reDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>接口调用失败：" + msg.ysepay_online_trade_order_query_response.sub_msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
                else
                {
                    // Query returns either "10000" or "3501" and throws on anything else, so the
                    // else branch covers final statuses other than TRADE_SUCCESS.
                    if (msg.ysepay_online_trade_order_query_response.code == "10000" && msg.ysepay_online_trade_order_query_response.trade_status == "TRADE_SUCCESS")
                    {
                        content.Add(new XElement("return_code", "SUCCESS"));
                        content.Add(new XElement("MESSAGE", ""));
                        content.Add(new XElement("order_id", msg.ysepay_online_trade_order_query_response.out_trade_no));
                        content.Add(new XElement("pay_nd", msg.ysepay_online_trade_order_query_response.trade_no));
                        content.Add(new XElement("money_type", "CNY"));
                        content.Add(new XElement("money", msg.ysepay_online_trade_order_query_response.total_amount));
                        content.Add(new XElement("pay_info", "银盛_查询"));
                        string paychannel = GetPayType(msg.ysepay_online_trade_order_query_response.pay_detail_list?.FirstOrDefault()?.bank_type);
                        //TRADE_SUCCESS（支付成功）、WAIT_BUYER_PAY（未支付）、TRADE_CLOSED（待退款）、TRADE_REFUND（已退款）、TRADE_PROCESS(处理中)
                        content.Add(new XElement("payment", paychannel));
                    }
                    else
                    {
                        reDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>支付失败,支付状态为:" + msg.ysepay_online_trade_order_query_response.sub_msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                }

            }
            catch (Exception ex)
            {
                reDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");

            }

            XmlDocument _xml = new XmlDocument();
            _xml.LoadXml(reDoc.ToString());
            return _xml;
        }
        /**
         * 退款   
         */
        public XmlDocument Refund(string ordertime, string out_trade_no, string refund_id, int money, decimal refund_amount, string payRcdjson)
        {
            // Refunds part or all of an order and confirms the result with one refund query.
            // refund_id is sent with the refund and reused as the request number when querying its
            // state.
            XDocument reDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement content = new XElement("RETURN_DATA");
            reDoc.Root.Add(new XElement("BODY", content));

            try
            {
                try
                {
                    if (!String.IsNullOrEmpty(payRcdjson))
                    {
                        // Same Dt override as in Inquire.
                        ordertime = JsonConvert.DeserializeObject<NORVADEX.Pay.EvroLin.PayRecord.PayRcdjson>(payRcdjson).Dt;
                    }
                }
                catch (Exception)
                {
                }
                // An explicit ordertime wins here, and Redis is consulted only when it is empty,
                // the reverse of Query, which prefers the cached date.
                if (string.IsNullOrEmpty(ordertime)) { 
                    // This reads the key Pay writes. With no cached date and no ordertime the
                    // refund stops with an exception, reported as a system error.
                    var ordertimestr = new CsRedisHelper(13).StringGet(out_trade_no.Trim() + "cache");
                    if (ordertimestr == null)
                    {
                        if (string.IsNullOrEmpty(ordertime))
                        {
                            throw new Exception("当前订单日期已过期,无法查询数据");
                        }
                    }
                    else
                    {
                        ordertime = ordertimestr;
                    }
                }

                PayDictionary pd = BaseParms("ysepay.online.trade.refund");  //此次支付请求的业务报文集合           
                // shopdate must be the original payment date as yyyyMMdd. refund_amount is divided
                // by 100 before sending: 1250 goes out as 12.5, while the success XML below
                // reports 1250 unchanged.
                pd.Add("biz_content", JsonConvert.SerializeObject(new
                {
                    out_trade_no = out_trade_no,                          //原二维码支付接口请求时 上送的商户订单号
                    seller_id = seller_id,
                    shopdate = ordertime,
                    refund_reason = "商户发起退款",
                    refund_amount = refund_amount / 100,                      //退款的金额
                    refund_id = refund_id                      //退款交易的流水号该字段为可选字段，当商户调用退款流程时，上送该字段，之后退款查询时需要带上退款流水号。
                }));
                pd.Sort(PaySortEnum.Asc);//入参排序     
                string parmar = pd.GetParmarStr();//拼接入参 string值
                pd.Add("sign", HttpUtility.UrlEncode(CommonYSPAY.SignEncrypt(parmar, certpath, certpwd)));
                parmar = pd.GetParmarStr();//拼接入参 string值       

                NoPay.Submit.Log("Ysepay", out_trade_no + "======退款请求报文：" + parmar);
                string restr = CommonRequest.SendRequest("https://openapi.ysepay.com/gateway.do", parmar, "POST", "UTF-8");
                NoPay.Submit.Log("Ysepay", out_trade_no + "======退款响应报文：" + restr);
                PayResponserfd presponse = JsonConvert.DeserializeObject<PayResponserfd>(restr);
                // "10000" only means the refund request was accepted; its final state is checked
                // by REFUNDInquire.
                if (presponse.ysepay_online_trade_refund_response.code == "10000")
                {
                    // Called without isFor, so there is a single query. A refund still
                    // "in_process" comes back as the "3501" result and is shown as a failure with
                    // that sub_msg.
                    var refundQuery = REFUNDInquire(ordertime, out_trade_no, refund_id);
                    if (refundQuery.ysepay_online_trade_refund_query_response.code == "10000" && refundQuery.ysepay_online_trade_refund_query_response.refund_state == "success")
                    {
                        // A fresh envelope is built so RETURN_DATA holds only the refund fields.
                        reDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                        content = new XElement("RETURN_DATA");
                        reDoc.Root.Add(new XElement("BODY", content));
                        content.Add(new XElement("return_code", "SUCCESS"));
                        content.Add(new XElement("return_msg", ""));
                        content.Add(new XElement("order_id", out_trade_no));
                        content.Add(new XElement("pay_detail", ""));
                        // pay_nd is the refund serial from the refund reply, not from the query.
                        content.Add(new XElement("pay_nd", presponse.ysepay_online_trade_refund_response.refundsn));
                        content.Add(new XElement("money_type", "CNY"));
                        content.Add(new XElement("money", refund_amount));
                        content.Add(new XElement("pay_info", "银盛退款"));
                        content.Add(new XElement("payment", "银盛退款"));
                    }
                    else
                    {
                        reDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款</TITLE><MESSAGE>退款失败:" + refundQuery.ysepay_online_trade_refund_query_response.sub_msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }

                }
                else
                {
                    reDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款</TITLE><MESSAGE>退款失败:" + presponse.ysepay_online_trade_refund_response.sub_msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (Exception ex)
            {
                reDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }

            XmlDocument _xml = new XmlDocument();
            _xml.LoadXml(reDoc.ToString());
            return _xml;
        }

        /**
         *撤销   
         */
        public XmlDocument Cancel(string out_trade_no, string pay_nd)
        {
            // Returns the default envelope, an empty HEAD and an empty RETURN_DATA; no request is
            // sent.
            XDocument reDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement content = new XElement("RETURN_DATA");
            reDoc.Root.Add(new XElement("BODY", content));


            XmlDocument _xml = new XmlDocument();
            _xml.LoadXml(reDoc.ToString());
            return _xml;
        }

        /**
        * 查询 
        */
        private PayResponsequery Query(string ordertime, string orderNum = "", bool isFor = false)
        {
            //尝试次数
            int trynum = 1;
            // Returns the first non-pending order status, or a locally built "3501" result when
            // the tries run out. It throws when the gateway reports a failed call, and any
            // exception is rethrown carrying only its message.
            if (isFor)
            {
                trynum = 60;
            }
            string restr = "";
            try
            {
                CsRedisHelper red = new CsRedisHelper(13);
                // The date cached by Pay takes priority over the ordertime argument, which is used
                // only when nothing is cached. With neither, the request cannot be built and an
                // exception is thrown.
                string ordertimestr = red.StringGet(orderNum.Trim() + "cache");
                if (ordertimestr == null)
                {
                    if (string.IsNullOrEmpty(ordertime))
                    {
                        throw new Exception("当前订单时间已过期无法查询");
                    }
                    else
                    {
                        ordertimestr = ordertime;
                    }
                }
                /////交易查询入参赋值///
                PayDictionary pd = BaseParms("ysepay.online.trade.order.query");
                // shopdate must be the yyyyMMdd date the order was placed on, so the gateway can
                // find the order.
                pd.Add("biz_content", JsonConvert.SerializeObject(new
                {
                    out_trade_no = orderNum,                         //"需查询的订单编号"
                    seller_id = seller_id,
                    shopdate = ordertimestr                          //"YYYYMMdd"            
                }));
                pd.Sort(PaySortEnum.Asc);//入参排序

                string parmar = pd.GetParmarStr();//拼接入参 string值
                pd.Add("sign", HttpUtility.UrlEncode(CommonYSPAY.SignEncrypt(parmar, certpath, certpwd)));
                parmar = pd.GetParmarStr();//拼接入参 string值 
                NoPay.Submit.Log("Ysepay", orderNum + "查询请求" + parmar);
                // A pending reply uses two tries, one in this test and one inside the branch. So
                // 60 tries allow at most 30 requests about one second apart, and a single try
                // allows exactly one request.
                while (trynum-- > 0)
                {
                    restr = CommonRequest.SendRequest("https://search.ysepay.com/gateway.do", parmar, "POST", "UTF-8");
                    NoPay.Submit.Log("Ysepay", orderNum + "查询结果" + restr);
                    PayResponsequery Returndatanew = JsonConvert.DeserializeObject<PayResponsequery>(restr);
                    // Any code other than "10000" throws with msg and sub_msg, ending the polling
                    // at once.
                    if (Returndatanew.ysepay_online_trade_order_query_response.code == "10000")
                    {
                        //等待支付，1秒时或处理中后再次调用查询接口 （ 线上扫码枪一般是30秒过期，所以大于30次后自动撤销不做全额退款可以不操作）
                        if (Returndatanew.ysepay_online_trade_order_query_response.trade_status == "WAIT_BUYER_PAY" || Returndatanew.ysepay_online_trade_order_query_response.trade_status == "TRADE_PROCESS" || Returndatanew.ysepay_online_trade_order_query_response.trade_status == "TRADE_ABNORMALITY")
                        {
                            //TRADE_SUCCESS（支付成功）、WAIT_BUYER_PAY（未支付）、TRADE_CLOSED（待退款）、TRADE_REFUND（已退款）、TRADE_PROCESS(处理中)
                            trynum--;
                            // One-second pause between polls; it blocks the calling thread.
                            System.Threading.Thread.Sleep(1000);
                        }
                        else
                        {
                            // Any status outside the three pending ones is returned at once.
                            trynum = -1;
                            return Returndatanew;
                        }
                    }
                    else//接口返回失败
                    {
                        throw new Exception(Returndatanew.ysepay_online_trade_order_query_response.msg + Returndatanew.ysepay_online_trade_order_query_response.sub_msg);
                    }
                }

                // Reached only when every try saw a pending status; Pay and Inquire test for this
                // "3501" code.
                return new PayResponsequery { ysepay_online_trade_order_query_response = new Ysepay_online_barcodepay_response { code = "3501", sub_msg = "查询次数超限" } };
            }
            catch (Exception ex)
            {
                // Only the message is kept, so callers' error XML shows the original text.
                throw new Exception(ex.Message);
            }

        }

        /**
         * 退款查询 
         */
        private PayResponserfdquery REFUNDInquire(string ordertime, string orderNum, string out_request_no, bool isFor = false)
        {
            //尝试次数
            int trynum = 1;
            // Polls the state of one refund request. The polling works as in Query, with
            // "in_process" as the only pending state and the same two tries per request.
            if (isFor)
            {
                trynum = 60;
            }
            string restr = "";
            try
            {
                CsRedisHelper red = new CsRedisHelper(13);
                // The cached date is only checked for presence. Neither it nor ordertime goes into
                // the request, which names the refund by order number and request number alone.
                string ordertimestr = red.StringGet(orderNum.Trim() + "cache");
                /////交易查询入参赋值///
                if (ordertimestr == null)
                {
                    if (string.IsNullOrEmpty(ordertime))
                    {
                        throw new Exception("当前订单时间已过期无法查询");
                    }
                }
                PayDictionary pd = BaseParms("ysepay.online.trade.refund.query");
                pd.Add("biz_content", JsonConvert.SerializeObject(new
                {
                    out_trade_no = orderNum,                         //"需查询的订单编号"
                    out_request_no = out_request_no                          //退款流水号
                }));
                pd.Sort(PaySortEnum.Asc);//入参排序

                string parmar = pd.GetParmarStr();//拼接入参 string值
                pd.Add("sign", HttpUtility.UrlEncode(CommonYSPAY.SignEncrypt(parmar, certpath, certpwd)));
                parmar = pd.GetParmarStr();//拼接入参 string值 

                while (trynum-- > 0)
                {
                    restr = CommonRequest.SendRequest("https://search.ysepay.com/gateway.do", parmar, "POST", "UTF-8");
                    NoPay.Submit.Log("Ysepay", orderNum + "查询结果" + restr);
                    PayResponserfdquery Returndatanew = JsonConvert.DeserializeObject<PayResponserfdquery>(restr);
                    if (Returndatanew.ysepay_online_trade_refund_query_response.code == "10000")
                    {
                        //退款处理中，1秒后再次调用查询接口
                        if (Returndatanew.ysepay_online_trade_refund_query_response.refund_state == "in_process")
                        {
                            //退款中、success（成功）、fail（失败）
                            trynum--;
                            System.Threading.Thread.Sleep(1000);
                        }
                        else
                        {
                            trynum = -1;
                            return Returndatanew;
                        }
                    }
                    else//接口返回失败
                    {
                        // A code other than "10000" throws here, and Refund reports it as a system
                        // error.
                        throw new Exception(Returndatanew.ysepay_online_trade_refund_query_response.msg + Returndatanew.ysepay_online_trade_refund_query_response.sub_msg);
                    }
                }

                // Returned when the tries run out with the refund still in_process; Refund shows
                // this sub_msg as the failure reason.
                return new PayResponserfdquery { ysepay_online_trade_refund_query_response = new Ysepay_online_barcodepay_response { code = "3501", sub_msg = "查询次数超限" } };
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

        }

        /**
        * 基础入参赋值
        */
        public PayDictionary BaseParms(string method) //method 服务名称  
        {
            // Each call builds a new dictionary with the common parameters, so callers can add
            // biz_content and sign without affecting one another. The timestamp is taken at the
            // moment of the call.
            return new PayDictionary
            {
                { "method", method },//服务名称
                { "partner_id", partner_id },     //商户编号
                { "timestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") },   //时间戳
                { "charset", "utf-8" },                 //字符编码集
                { "sign_type", "RSA" },                 //签名算法
                { "version", "3.0" },                   //版本号
                { "notify_url", "http://127.0.0.1" }       //异步通知地址  
            };
        }

        /// <summary>
        /// 转换支付类型
        /// </summary>
        /// <param name="payType"></param>
        /// <returns></returns>
        private string GetPayType(string payType)
        {
            string sResult = "";
            // Maps a bank_type code to a channel label; a null or unlisted code falls through to
            // "其他".
            switch (payType)
            {
                case "9000010":
                case "1902000":
                case "10010001":
                    sResult = "微信";
                    break;
                case "1903000":
                case "10000012":
                case "900000001":
                    sResult = "支付宝";
                    break;
                case "9001002":
                case "3085840":
                case "10810001":
                    sResult = "银联";
                    break;
                case "1904000":
                    sResult = "QQ";
                    break;
                default:
                    sResult = "其他";
                    break;
            }
            // Example with bank_type "1903000", labelled "支付宝": isacronym "0" prefixes it with
            // "银盛", "1" returns it bare, "2" returns "银盛支付" for every code, and a value such as
            // "X" returns "X".
            if (isacronym == "0" || string.IsNullOrEmpty(isacronym))
            {
                return "银盛" + sResult;
            }
            else if (isacronym == "1")
            {
                return sResult;
            }
            else if (isacronym == "2")
            {
                return "银盛支付";
            }
            else
                return isacronym;
        }
    }
}
