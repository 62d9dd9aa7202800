/*
 * Talks to a card payment service over signed JSON for one store: balance query, payment, payment
 * status polling, refund and refund status polling. Each result goes back to the caller as an
 * XmlDocument in a WU_ROOT/HEAD/BODY envelope. The constructor fixes appid, merchantId, key and
 * base url, and every request reuses them. Each operation signs the key-sorted union of its
 * envelope and content maps through getParamSrc and Sign, then posts JSON. Pay hands pending or
 * network-failed payments to Inquire, and Refund hands pending or repeated refunds to
 * RefundInquire. Inquire reads a card number that Pay cached under the order id.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Common;
using System.Net;
using System.Web;
using NORVADEX.Pay.EvroLin;
using Newtonsoft.Json;
using NORVADEX.Pay.EvroLin.PayRecord;
using Utils;
using NORVADEX.Pay.EvroLin.RSCard.Model;

namespace NORVADEX.Pay.EvroLin.RSCard
{
    /// <summary>
    /// Instances carry one store's credentials, which the constructor resolves. Build a new
    /// instance for a different store code rather than reusing one.
    /// </summary>
    public class Submit
    {
		/// <summary>
		/// Platform application id sent as appId in every request and included in the signed
		/// string. It comes from the config "appid" element, or from the matching CodeRelation
		/// entry when one is configured.
		/// </summary>
		private string appid { get; set; }

        /// <summary>
        /// Merchant id sent and signed with every request. Like appid, it is replaced by the
        /// store's CodeRelation entry when the config has a CodeRelation list.
        /// </summary>
        private string merchantId { get; set; }

        /// <summary>
        /// Key handed to RSAClass.sign for every request signature. It is read only from the config
        /// "Privatekey" element, so every store in a CodeRelation list signs with the same key.
        /// </summary>
        private string Privatekey { get; set; }

        /// <summary>
        /// Base address of the service. Each operation appends its own path, such as
        /// "/account-pay-api/v2/account/trade/pay", so the value should not end with a slash.
        /// </summary>
        private string url { get; set; }
		/// <summary>
		/// Controls the "payment" value that GetPayType reports. This default of "1" survives only
		/// when the decrypted config is null; any loaded config sets it to "0" when the element is
		/// missing or empty.
		/// </summary>
		private string isacronym { get; set; } = "1";
		
		/// <summary>
		/// Parsed CodeRelation list from the config; the constructor picks this store's entry from
		/// it.
		/// </summary>
		private List<CodeRelation> CodeRelationList { get; set; }
		/// <summary>
        /// 初始化
        /// </summary>
        /// <param name="recorgan"></param>
        /// <param name="filename"></param>
        public Submit(string recorgan, string filename)
        {
            // Declared outside the try so that a null result from DecryptFile simply leaves every
            // field unset instead of failing.
            XElement config = null;
            try
            {
                NoPay.Submit.Log("RSCard-http", "获取配置开始");
                 // Decrypts the config file, passing the machine's MAC address from GetSystemInfo
                 // to the decryption routine. Moving the file to another machine therefore changes
                 // what this call receives.
                 config = Utils.FileEncrypt.DecryptFile(filename, GetSystemInfo.GetMacAddress());
                NoPay.Submit.Log("RSCard-http", "获取配置结束");
                if (config != null)
                {
					// Missing or empty element gives "0", any other text is trimmed. For example "
					// 1 " becomes "1" (fixed label) and "ABC" becomes "ABC", which GetPayType then
					// returns as-is.
					isacronym = config.Element("isacronym") == null || string.IsNullOrEmpty( config.Element("isacronym").Value )? "0" : config.Element("isacronym").Value.Trim();

					appid = config.Element("appid")?.Value;

                    url = config.Element("url")?.Value;

                    merchantId = config.Element("merchantId")?.Value;

                    Privatekey = config.Element("Privatekey")?.Value;

					////记录门店关联编号merchantId
					string strcode = config.Element("CodeRelation")?.Value.Trim();
					// With no CodeRelation text, the single appid/merchantId pair from the config
					// applies to every store code passed in.
					if (! string.IsNullOrEmpty(strcode))
					{
						// Expects a JSON array of objects with Code, appid and merchantId;
						// malformed JSON throws here and is rewrapped by the catch below.
						List<CodeRelation> codelist = JsonConvert.DeserializeObject<List<CodeRelation>>(strcode);
						this.CodeRelationList = codelist;
						// Exact, case-sensitive match on the store code. With duplicate codes the
						// first entry in the array wins.
						CodeRelation code = codelist.FirstOrDefault(x => x.Code == recorgan);
						if (code == null)
						{
							// A configured list that lacks this store is fatal: the object is
							// never built, so no request can go out with the wrong merchant.
							throw new Exception("前置机未找到当前门店 " + recorgan + " 的商户配置信息,请检查支付配置");
						}
						else
						{
							// Overrides the top-level appid and merchantId, so per-store values
							// always beat the defaults read above.
							this.appid = code.appid;
							this.merchantId = code.merchantId;
						}
					}
				}
			}
            catch (Exception ex)
            {
                // Every constructor failure, including the missing-store case, is rethrown as a
                // plain Exception whose message joins a prefix with the original and inner
                // messages.
                throw new Exception("加载配置出错,请检查" + ex.Message + ex.InnerException?.Message);
            }

        }

		/// <summary>
        /// 余额查询
        /// </summary>
        /// <param name="order_id"></param>
        /// <param name="rec_organ"></param>
        /// <returns></returns>
        public XmlDocument BalanceQuery(string order_id, string rec_organ, string Cardid, string OldPwd)
        {
            // Default reply: an empty RETURN_DATA with no return_code. It is what callers get back
            // if no branch below replaces it.
            XDocument doc_reponse = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement nodeReturn = new XElement("RETURN_DATA");
            doc_reponse.Root.Add(new XElement("BODY", nodeReturn));

            string responseJson = "";

            try
            {

                // Envelope fields. They are signed together with the content fields but are
                // serialized at the top level of the JSON.
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("appId", this.appid);//分配的平台应用id
                parameters.Add("merchantId", this.merchantId);  //分配的商户id
                parameters.Add("timestamp", GetTimeStamp());//当前时间戳（虚拟系统）精确到毫秒
                parameters.Add("version", "2.0.0");//版本号

                Dictionary<string, string> content = new Dictionary<string, string>();
                // Requests a single record (page 1, size 1), since only the first balance entry is
                // read below.
                content.Add("isPage", "0"); //是否分页 （0 是 1 否）
                content.Add("pageNum", "1");//页码
                content.Add("pageSize", "1");//每页多少条
                content.Add("physicalCardNo", Cardid); 	     //物理卡号
                // Flattened string copy used only for signing. A null appid or merchantId makes
                // ToString throw, which ends in the internal-error reply.
                Dictionary<string, string> allPar = new Dictionary<string, string>();
                foreach (var v in parameters)
                {
                    allPar.Add(v.Key, v.Value.ToString());
                }
                foreach (var c in content)
                    allPar.Add(c.Key, c.Value);
                // Content is attached after allPar is built, so the nested object is serialized
                // but never signed as a value; only its flattened keys are.
                parameters.Add("content", content);

                string prestr = getParamSrc(allPar);


                // Sign is added last so that it is excluded from the string it signs.
                parameters.Add("sign", Sign(prestr, Privatekey, "UTF-8"));

                string req_data = JsonConvert.SerializeObject(parameters);
                NoPay.Submit.Log("RSCard", Cardid + "======余额查询请求报文：" + req_data);
                responseJson = HttpHelper.HttpPost(url + "/account-pay-api/v2/account/trade/query/balance", req_data, null);
                NoPay.Submit.Log("RSCard", Cardid + "======余额查询响应报文：" + responseJson);

                // The service signals success with code "200" as a string; a null or unparsable
                // body falls to the failure branch through the null-conditional checks.
                var respSale = JsonConvert.DeserializeObject<DataResponse<balanceResponse>>(responseJson);
                if (respSale?.code == "200")
                {
                    // A successful call with an empty or missing balanceInfo list is treated as
                    // "card not found" rather than as a zero balance.
                    if (respSale?.data?.balanceInfo?.Count > 0)
                    {
                        doc_reponse = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                        nodeReturn = new XElement("RETURN_DATA");
                        doc_reponse.Root.Add(new XElement("BODY", nodeReturn));
                        nodeReturn.Add(new XElement("return_code", "SUCCESS"));
                        nodeReturn.Add(new XElement("return_msg", ""));
                        // Only the first balance entry is reported, matching the page size of 1
                        // requested above.
                        nodeReturn.Add(new XElement("balance", respSale?.data?.balanceInfo[0]?.balance));
                        nodeReturn.Add(new XElement("pay_info", "仁寿一卡通_余额查询"));
                    }
                    else
                    {
                        // Card number is concatenated straight into the XML text, so characters
                        // such as '<' or '&' in it make Parse throw and land in the internal-error
                        // reply.
                        doc_reponse = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>余额查询</TITLE><MESSAGE>未查询到" + Cardid + "卡信息</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                }
                else
                {
                    // Service-side failure: code and msg go into HEAD/MESSAGE and BODY is left
                    // empty.
                    doc_reponse = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>余额查询</TITLE><MESSAGE>余额失败:" + respSale?.code + "；" + respSale?.msg + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }

            }
            catch (WebException wex)
            {
                // On a network error only a log entry is written; the reply stays the initial
                // envelope with an empty RETURN_DATA.
                NoPay.Submit.Log("RSCard_Echase", Cardid + "======客户端网络异常：" + wex.Message + wex.InnerException?.Message);
                new QueryRecord();
            }
            catch (Exception ex)
            {
                // Exception text and the raw response are escaped with SecurityElement.Escape
                // before being placed inside MESSAGE.
                doc_reponse = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + responseJson) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }

            // Every reply is built with LINQ to XML and converted to XmlDocument at the end,
            // because callers expect XmlDocument.
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(doc_reponse.ToString());
            return doc;
        }
        /// <summary>
        /// 支付
        /// </summary>
        /// <param name="auth_type">订单类型</param>
        /// <param name="order_id">我方订单ID</param>
        /// <param name="subject">描述</param>
        /// <param name="money">支付金额</param>
        /// <param name="auth_code">唯一编号</param>
        /// <param name="rec_organ">机构</param>
        /// <param name="rec_device">收银机</param>
        /// <param name="rec_man">操作工</param>
        /// <returns></returns>
        public XmlDocument Pay(string auth_type, string order_id, string subject, int money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            XDocument doc_reponse = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement nodeReturn = new XElement("RETURN_DATA");
            doc_reponse.Root.Add(new XElement("BODY", nodeReturn));

            string responseJson = "";

            try
            {

                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("appId", this.appid);//分配的平台应用id
                parameters.Add("merchantId", this.merchantId);  //分配的商户id
                parameters.Add("timestamp", GetTimeStamp());//当前时间戳（虚拟系统）精确到毫秒
                parameters.Add("version", "2.0.0");//版本号

                Dictionary<string, string> content = new Dictionary<string, string>();
				// Type "019" pays with an account QR code; every other type is treated as a
				// physical card.
				if (auth_type == "019")
				{
					content.Add("accountQrcode", auth_code); //虚拟卡编号
					content.Add("payMode", "account_qrcode");	     //支付方式
				}
				else
				{
					// A card value such as "A,B" sends A as cardNoCheck and B as cardNo, and B is
					// what gets cached. Any part after a second comma is dropped.
					if (auth_code.Contains(","))
					{
						content.Add("cardNoCheck", auth_code.Split(',')[0]); 	     //物理卡号
						auth_code = auth_code.Split(',')[1];
					}
					content.Add("cardNo", auth_code); 	     //物理卡号
					content.Add("payMode", "physical_card");	     //支付方式
					// Caches order id → card number for one day. Inquire reads this entry later to
					// fetch the balance after a pending or network-failed payment, so it must be
					// written before the request is sent.
					DataCache.SetCache(order_id, auth_code, TimeSpan.FromDays(1.0));
				}
				content.Add("outTradeNo", order_id);		 //商户订单号    
                content.Add("scene", "supermarket");	 //支付场景
                // money is in hundredths: 1234 becomes the decimal 12.34 and is sent as "12.34".
                // The subject carries the same amount text.
                content.Add("subject", (Convert.ToDecimal(money) / 100).ToString());		 //订单标题    
                content.Add("totalAmount", (Convert.ToDecimal(money) / 100).ToString());		 //订单金额
                // Combined map for the signature; a content key equal to an envelope key would
                // make Add throw an ArgumentException.
                Dictionary<string, string> allPar = new Dictionary<string, string>();
                foreach (var v in parameters)
                {
                    allPar.Add(v.Key, v.Value.ToString());
                }
                foreach (var c in content)
                    allPar.Add(c.Key, c.Value);
                parameters.Add("content", content);

                string prestr = getParamSrc(allPar);


                parameters.Add("sign", Sign(prestr, Privatekey, "UTF-8"));

                string req_data = JsonConvert.SerializeObject(parameters);
                NoPay.Submit.Log("RSCard", order_id + "======支付请求报文：" + req_data);
                // A timeout or connection failure throws WebException, which switches this call to
                // polling through Inquire below.
                responseJson = HttpHelper.HttpPost(url + "/account-pay-api/v2/account/trade/pay", req_data, null);
                NoPay.Submit.Log("RSCard", order_id + "======支付响应报文：" + responseJson);

                var respSale = JsonConvert.DeserializeObject<DataResponse<payResponse>>(responseJson);
                if (respSale?.code == "200")
                {
                    // Only "trade_success" counts as paid here; Inquire additionally accepts
                    // "trade_finished".
                    if (respSale?.data?.tradeStatus == "trade_success")
                    {
                        doc_reponse = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                        nodeReturn = new XElement("RETURN_DATA");
                        doc_reponse.Root.Add(new XElement("BODY", nodeReturn));
                        nodeReturn.Add(new XElement("return_code", "SUCCESS"));
                        nodeReturn.Add(new XElement("return_msg", ""));
                        nodeReturn.Add(new XElement("order_id", order_id));
                        nodeReturn.Add(new XElement("pay_nd", respSale?.data?.tradeNo));
                        nodeReturn.Add(new XElement("money_type", "CNY"));
                        // Echoes the caller's integer amount in hundredths, not the service's
                        // figure.
                        nodeReturn.Add(new XElement("money", money));
						// QR-code payments report no balance because no card number applies.
						if (auth_type != "019")
						{
							nodeReturn.Add(new XElement("balance", respSale?.data?.balance));
						}
                        // Label from GetPayType, derived from the isacronym setting.
                        nodeReturn.Add(new XElement("payment", GetPayType()));
                        nodeReturn.Add(new XElement("pay_info", "仁寿一卡通_支付"));
                    }
                    else if (respSale?.data?.tradeStatus == "wait_buyer_pay")
                    {
                        // A pending payment is polled to a final state; Inquire's reply replaces
                        // this method's reply entirely.
                        return Inquire(order_id, "", auth_type, rec_organ, true);
                    }
                    else
                    {
                        // Any other trade status, such as a closed or failed trade, is reported
                        // with both status code and name.
                        doc_reponse = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付失败</TITLE><MESSAGE>支付失败:" + respSale?.code + "_" + respSale?.msg + "；" + respSale?.data?.tradeStatus + "_" + respSale?.data?.tradeStatusName + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                }
                else
                {
                    doc_reponse = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付失败</TITLE><MESSAGE>支付失败:" + respSale?.code + "_" + respSale?.msg + "；" + respSale?.data?.tradeStatus + "_" + respSale?.data?.tradeStatusName + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }

            }
            catch (WebException wex)
            {
                NoPay.Submit.Log("CQRCBRSA_Echase", order_id + "======客户端网络异常：" + wex.Message + wex.InnerException?.Message);
                new QueryRecord();
                // The request may have reached the service, so the order is queried (with polling)
                // before reporting; rec_organ is passed empty here.
                return Inquire(order_id, "", auth_type, "", true);
            }
            catch (Exception ex)
            {
                doc_reponse = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + responseJson) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(doc_reponse.ToString());
            return doc;
        }

        /// <summary>
        /// 交易查询
        /// </summary>
        /// <param name="order_id">系统订单号</param>
        /// <param name="auth_type">订单类型</param>
        /// <param name="rec_organ">机构编号</param>
        /// <returns>交易查询xml</returns>
        public XmlDocument Inquire(string order_id, string pay_nd,string auth_type, string rec_organ, bool isFor = false)
        {
            XDocument doc_reponse = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement nodeReturn = new XElement("RETURN_DATA");
            doc_reponse.Root.Add(new XElement("BODY", nodeReturn));

            string responseJson = "";

            try
            {
                // Without isFor, exactly one query is made. Pay sets isFor to true so that pending
                // payments are polled.
                int queryTimes = 1;
                if (isFor)
                {
                    string times = ConfigurationManager.AppSettings["LMPollingTimes"];
                    // LMPollingTimes defaults to 45. A non-numeric setting throws FormatException,
                    // which ends in the internal-error reply.
                    queryTimes = Convert.ToInt32(string.IsNullOrEmpty(times) ? "45" : times);
                }
                // Terminal branches set queryTimes to -1 to leave the loop. The pending branch
                // subtracts 5 per round, so 45 gives nine queries: 45→40→…→0.
                while (queryTimes > 0)
                {

                    Dictionary<string, object> parameters = new Dictionary<string, object>();
                    parameters.Add("appId", this.appid);//分配的平台应用id
                    parameters.Add("merchantId", this.merchantId);  //分配的商户id
                    parameters.Add("timestamp", GetTimeStamp());//当前时间戳（虚拟系统）精确到毫秒
                    parameters.Add("version", "2.0.0");//版本号

                    Dictionary<string, string> content = new Dictionary<string, string>();
                    content.Add("outTradeNo", order_id);
                    // Asks only for the order status of outTradeNo; the pay_nd argument is not
                    // part of the request.
                    content.Add("queryOption", "only_order");        //只查订单
                    Dictionary<string, string> allPar = new Dictionary<string, string>();
                    foreach (var v in parameters)
                    {
                        allPar.Add(v.Key, v.Value.ToString());
                    }
                    foreach (var c in content)
                        allPar.Add(c.Key, c.Value);
                    parameters.Add("content", content);

                    string prestr = getParamSrc(allPar);


                    parameters.Add("sign", Sign(prestr, Privatekey, "UTF-8"));

                    string req_data = JsonConvert.SerializeObject(parameters);
                    NoPay.Submit.Log("RSCard", order_id + "======查询请求报文：" + req_data);
                    responseJson = HttpHelper.HttpPost(url + "/account-pay-api/v2/account/trade/query", req_data, null);
                    NoPay.Submit.Log("RSCard", order_id + "======查询响应报文：" + responseJson);

                    var respSale = JsonConvert.DeserializeObject<DataResponse<queryResponse>>(responseJson);
                    if (respSale?.code == "200")
                    {
                        // Both "trade_success" and "trade_finished" are reported as paid.
                        if (respSale?.data?.tradeStatus == "trade_success" || respSale?.data?.tradeStatus == "trade_finished")
                        {
                            doc_reponse = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                            nodeReturn = new XElement("RETURN_DATA");
                            doc_reponse.Root.Add(new XElement("BODY", nodeReturn));
                            nodeReturn.Add(new XElement("return_code", "SUCCESS"));
                            nodeReturn.Add(new XElement("return_msg", ""));
                            nodeReturn.Add(new XElement("order_id", order_id));
                            nodeReturn.Add(new XElement("pay_nd", respSale?.data?.tradeNo));
                            nodeReturn.Add(new XElement("money_type", "CNY"));
							if (auth_type != "019")
							{
								// Card number cached by Pay. A missing entry gives null, and the
								// balance lookup then returns no balance node.
								string cardNo = DataCache.GetCache(order_id)?.ToString();
								// Balance comes from a second request. If BalanceQuery fails,
								// SelectSingleNode returns null and the element is written empty
								// as <balance />.
								nodeReturn.Add(new XElement("balance", BalanceQuery(order_id, rec_organ, cardNo, "").SelectSingleNode("//balance")?.InnerText));
							}
                            // Converts the service's amount back to hundredths: "12.34" → 12.34 ×
                            // 100 = 1234.00, sent as "1234.00" with the decimal scale kept.
                            nodeReturn.Add(new XElement("money", (Convert.ToDecimal(respSale?.data?.totalAmount) * 100).ToString()));
                            nodeReturn.Add(new XElement("pay_info", "仁寿一卡通_查询"));
                            nodeReturn.Add(new XElement("payment", GetPayType()));
                            // Paid: stop polling and keep this reply.
                            queryTimes = -1;
                        }
                        else if (respSale?.data?.tradeStatus == "wait_buyer_pay")
                        {
                            // Still pending: the reply is replaced each round, so if polling runs
                            // out, the last pending message is what the caller receives. With the
                            // default of 45 that means nine rounds, about 18 seconds of sleeping.
                            queryTimes = queryTimes - 5;
                            doc_reponse = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + respSale?.code + ";" + respSale?.msg + "-" + respSale?.data?.tradeStatus + ";" + respSale?.data?.tradeStatusName + ":交易关闭，包括主动取消，超时未支付关闭，交易失败关闭</MESSAGE></HEAD><BODY/></WU_ROOT>");
                            // Two-second pause between polls. A single query (isFor false) still
                            // sleeps once before returning the pending reply.
                            System.Threading.Thread.Sleep(2000);
                        }
                        else
                        {
                            doc_reponse = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询失败</TITLE><MESSAGE>查询失败:远程返回错误" + respSale?.code + "_" + respSale?.msg + "；" + respSale?.data?.tradeStatus + "_" + respSale?.data?.tradeStatusName + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                            // Unknown or closed status ends polling at once with an error reply.
                            queryTimes = -1;
                        }
                    }
                    else
                    {
                        doc_reponse = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询失败</TITLE><MESSAGE>查询失败:远程返回错误" + respSale?.code + "_" + respSale?.msg + "；" + respSale?.data?.tradeStatus + "_" + respSale?.data?.tradeStatusName + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        // A non-"200" code also ends polling on the first occurrence.
                        queryTimes = -1;
                    }
                }

            }
            catch (WebException wex)
            {
                // A network error during any poll ends the loop; the raw text of the last response
                // is appended to the message.
                doc_reponse = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(wex.Message + wex.InnerException?.Message + responseJson) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                doc_reponse = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + responseJson) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(doc_reponse.ToString());
            return doc;
        }


        /// <summary>
        /// 退款
        /// </summary>
        /// <param name="refund_id">我方退款ID</param>
        /// <param name="order_id">我方订单ID</param>
        /// <param name="pay_nd">VP支付ID</param>
        /// <param name="money">原支付金额</param>
        /// <param name="refund_fee">退款金额</param>
        /// <param name="auth_type">退款方式</param>
        /// <param name="rec_organ">机构</param>
        /// <param name="rec_device">收银机</param>
        /// <param name="rec_man">操作工</param>
        /// <param name="reason">备注</param>
        /// <returns>退款Xml</returns>
        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            XDocument doc_reponse = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement nodeReturn = new XElement("RETURN_DATA");
            doc_reponse.Root.Add(new XElement("BODY", nodeReturn));

            string responseJson = "";

            try
            {
                //处理退款已申请过了
                if (RefundCache.GetRefundRedis(refund_id, order_id, pay_nd))
                {
                    // When RefundCache.GetRefundRedis returns true for this refund, no new refund
                    // is sent; the outcome is looked up with RefundInquire instead.
                    return RefundInquire(refund_id, order_id, auth_type, rec_organ);
                }


                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("appId", this.appid);//分配的平台应用id
                parameters.Add("merchantId", this.merchantId);  //分配的商户id
                parameters.Add("timestamp", GetTimeStamp());//当前时间戳（虚拟系统）精确到毫秒
                parameters.Add("version", "2.0.0");//版本号

                Dictionary<string, string> content = new Dictionary<string, string>();
                // Refund serial from the caller. RefundInquire uses it to find this refund later,
                // so it must not be reused for another refund.
                content.Add("outRefundNo", refund_id); //退货操作流水号（外部系统产生的退货请求流水号，调用方需保证全局唯一）
                content.Add("outTradeNo", order_id);	 //商户订单号 
                // refund_fee is in hundredths, as in Pay: 500 becomes "5". The subject repeats the
                // same amount text.
                content.Add("refundAmount", (Convert.ToDecimal(refund_fee) / 100).ToString());		 //本次退货金额
                content.Add("subject", (Convert.ToDecimal(refund_fee) / 100).ToString());		 //订单标题 
                // Service trade number from the original payment (pay_nd in Pay's reply).
                content.Add("tradeNo", pay_nd);	 //业务支付平台支付操作流水号（被退货的业务支付平台的支付操作流水号）
                Dictionary<string, string> allPar = new Dictionary<string, string>();
                foreach (var v in parameters)
                {
                    allPar.Add(v.Key, v.Value.ToString());
                }
                foreach (var c in content)
                    allPar.Add(c.Key, c.Value);
                parameters.Add("content", content);

                string prestr = getParamSrc(allPar);


                parameters.Add("sign", Sign(prestr, Privatekey, "UTF-8"));

                string req_data = JsonConvert.SerializeObject(parameters);
                NoPay.Submit.Log("RSCard", order_id + "======退款请求报文：" + req_data);
                responseJson = HttpHelper.HttpPost(url + "/account-pay-api/v2/account/trade/refund", req_data, null);
                NoPay.Submit.Log("RSCard", order_id + "======退款响应报文：" + responseJson);

                var respSale = JsonConvert.DeserializeObject<DataResponse<refundResponse>>(responseJson);
                if (respSale?.code == "200")
                {
                    // Only "refund_success" is final here; pending refunds are polled below.
                    if (respSale?.data?.refundStatus == "refund_success")
                    {
                        doc_reponse = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                        nodeReturn = new XElement("RETURN_DATA");
                        doc_reponse.Root.Add(new XElement("BODY", nodeReturn));
                        nodeReturn.Add(new XElement("return_code", "SUCCESS"));
                        nodeReturn.Add(new XElement("return_msg", ""));
                        nodeReturn.Add(new XElement("order_id", order_id));
                        nodeReturn.Add(new XElement("pay_nd", respSale?.data?.tradeNo));
                        nodeReturn.Add(new XElement("money_type", "CNY"));
                        // Reports the caller's refund_fee in hundredths, not the service's refund
                        // amount.
                        nodeReturn.Add(new XElement("money", refund_fee));
                        nodeReturn.Add(new XElement("payment", GetPayType()));
                        nodeReturn.Add(new XElement("pay_info", "仁寿一卡通_退款"));
                    }
                    else if (respSale?.data?.refundStatus == "wait_refund")
                    {
                        // Pending refund: polled to completion, and RefundInquire's reply is
                        // returned in place of this method's.
                        return RefundInquire(refund_id, order_id, auth_type, rec_organ);
                    }
                    else
                    {
                        doc_reponse = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款失败</TITLE><MESSAGE>退款失败:" + respSale?.code + "_" + respSale?.msg + "；" + respSale?.data?.refundStatus + "_" + respSale?.data?.refundStatusName + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                }
                else
                {
                    doc_reponse = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款失败</TITLE><MESSAGE>退款失败:" + respSale?.code + "_" + respSale?.msg + "；" + respSale?.data?.refundStatus + "_" + respSale?.data?.refundStatusName + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }

            }
            catch (WebException wex)
            {
                doc_reponse = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(wex.Message + wex.InnerException?.Message + responseJson) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                doc_reponse = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + responseJson) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(doc_reponse.ToString());
            return doc;
        }
        /// <summary>
        /// 退款查询
        /// </summary>
        /// <param name="refund_id"></param>
        /// <param name="auth_type"></param>
        /// <param name="rec_organ"></param>
        /// <returns></returns>
        public XmlDocument RefundInquire(string refund_id, string orderNo, string auth_type, string rec_organ)
        {
            XDocument doc_reponse = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement nodeReturn = new XElement("RETURN_DATA");
            doc_reponse.Root.Add(new XElement("BODY", nodeReturn));

            string responseJson = "";

            try
            {
                // Refunds always poll, using RFDLMPollingTimes (default 45). As in Inquire, each
                // pending round subtracts 5 and sleeps two seconds.
                string times = ConfigurationManager.AppSettings["RFDLMPollingTimes"];
                int queryTimes = Convert.ToInt32(string.IsNullOrEmpty(times) ? "45" : times);
                while (queryTimes > 0)
                {

                    Dictionary<string, object> parameters = new Dictionary<string, object>();
                    parameters.Add("appId", this.appid);//分配的平台应用id
                    parameters.Add("merchantId", this.merchantId);  //分配的商户id
                    parameters.Add("timestamp", GetTimeStamp());//当前时间戳（虚拟系统）精确到毫秒
                    parameters.Add("version", "2.0.0");//版本号

                    Dictionary<string, string> content = new Dictionary<string, string>();
                    content.Add("outRefundNo", refund_id);
                    content.Add("outTradeNo", orderNo);
                    Dictionary<string, string> allPar = new Dictionary<string, string>();
                    foreach (var v in parameters)
                    {
                        allPar.Add(v.Key, v.Value.ToString());
                    }
                    foreach (var c in content)
                        allPar.Add(c.Key, c.Value);
                    parameters.Add("content", content);

                    string prestr = getParamSrc(allPar);


                    parameters.Add("sign", Sign(prestr, Privatekey, "UTF-8"));

                    string req_data = JsonConvert.SerializeObject(parameters);
                    NoPay.Submit.Log("RSCard", refund_id + "======查询请求报文：" + req_data);
                    responseJson = HttpHelper.HttpPost(url + "/account-pay-api/v2/account/trade/refund/query", req_data, null);
                    NoPay.Submit.Log("RSCard", refund_id + "======查询响应报文：" + responseJson);

                    var respSale = JsonConvert.DeserializeObject<DataResponse<refundqueryResponse>>(responseJson);
                    if (respSale?.code == "200")
                    {
                        // Accepts "refund_success" and "trade_finished" as completed refunds.
                        if (respSale?.data?.refundStatus == "refund_success" || respSale?.data?.refundStatus == "trade_finished")
                        {
                            doc_reponse = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                            nodeReturn = new XElement("RETURN_DATA");
                            doc_reponse.Root.Add(new XElement("BODY", nodeReturn));
                            nodeReturn.Add(new XElement("return_code", "SUCCESS"));
                            nodeReturn.Add(new XElement("return_msg", ""));
                            // Order id and trade number are taken from the service response, not
                            // from the arguments.
                            nodeReturn.Add(new XElement("order_id", respSale?.data?.outTradeNo));
                            nodeReturn.Add(new XElement("pay_nd", respSale?.data?.tradeNo));
                            nodeReturn.Add(new XElement("money_type", "CNY"));
                            // Refund amount back to hundredths: "5.00" × 100 = 500.00, written as
                            // "500.00".
                            nodeReturn.Add(new XElement("money", (Convert.ToDecimal(respSale?.data?.refundAmount) * 100).ToString()));
                            nodeReturn.Add(new XElement("pay_info", "仁寿一卡通_查询"));
                            nodeReturn.Add(new XElement("payment", GetPayType()));
                            queryTimes = -1;
                        }
                        else if (respSale?.data?.refundStatus == "wait_refund")
                        {
                            // Pending: subtract 5 and poll again; after the last round the pending
                            // message stays as the reply.
                            queryTimes = queryTimes - 5;
                            doc_reponse = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付查询</TITLE><MESSAGE>查询失败:" + respSale?.code + ";" + respSale?.msg + "-" + respSale?.data?.refundStatus + ";" + respSale?.data?.refundStatusName + ":交易关闭，包括主动取消，超时未支付关闭，交易失败关闭</MESSAGE></HEAD><BODY/></WU_ROOT>");
                            System.Threading.Thread.Sleep(2000);
                        }
                        else
                        {
                            doc_reponse = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付失败</TITLE><MESSAGE>支付失败:" + respSale?.code + "_" + respSale?.msg + "；" + respSale?.data?.refundStatus + "_" + respSale?.data?.refundStatusName + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                            queryTimes = -1;
                        }
                    }
                    else
                    {
                        doc_reponse = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付失败</TITLE><MESSAGE>支付失败:" + respSale?.code + "_" + respSale?.msg + "；" + respSale?.data?.refundStatus + "_" + respSale?.data?.refundStatusName + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        queryTimes = -1;
                    }
                }

            }
            catch (WebException wex)
            {
                doc_reponse = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>客户端网络异常</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(wex.Message + wex.InnerException?.Message + responseJson) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            catch (Exception ex)
            {
                doc_reponse = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退货查询内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + responseJson) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(doc_reponse.ToString());
            return doc;
        }


        /// <summary>
        /// 撤销
        /// </summary>
        /// <param name="order_id">我方订单号</param>
        /// <param name="rec_organ">机构</param>
        /// <param name="rec_device">收银机</param>
        /// <param name="rec_man">操作工</param>
        /// <param name="cancel_Id">撤销ID</param>
        /// <returns>撤销结果</returns>
        public XmlDocument Cancel(string auth_type, string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_Id, int money)
        {
            // Sends nothing to the service and returns the envelope with an empty RETURN_DATA and
            // no return_code, whatever the arguments.
            XDocument doc_reponse = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement nodeReturn = new XElement("RETURN_DATA");
            doc_reponse.Root.Add(new XElement("BODY", nodeReturn));
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(doc_reponse.ToString());
            return doc;
        }

        #region

        /// <summary>
        /// Returns milliseconds elapsed since 1970-01-01 measured against UTC, as decimal text; one
        /// second past that instant gives "1000".
        /// </summary>
        public string GetTimeStamp()
        {
            DateTime dateStart = new System.DateTime(1970, 1, 1);
            long timeStamp = (long)(DateTime.UtcNow - dateStart).TotalMilliseconds; // 相差毫秒数
            return timeStamp.ToString();
        }

        /// <summary>
        /// Builds the string to be signed: entries sorted by key and joined as key=value with
        /// '&amp;'. For {b:"2", a:"1"} it returns "a=1&amp;b=2". Values are not encoded.
        /// </summary>
        public static string getParamSrc(Dictionary<string, string> paramsMap)
        {
            // Uses the default string comparer for the sort; the service side must sort the same
            // way for signatures to match.
            var objDicOrder = paramsMap.OrderBy(objDic => objDic.Key);
            StringBuilder prestr = new StringBuilder();
            foreach (var pair in objDicOrder)
            {
                var strPara = pair.Key;
                var strArgs = pair.Value.ToString();
                prestr.Append(strPara + "=" + strArgs + "&");
            }
            // Drops the trailing '&'. An empty map would make Substring throw, but every caller
            // adds four envelope fields first.
            return prestr.ToString().Substring(0, prestr.ToString().Length - 1);
        }
        /// <summary>
        /// Signs prestr with RSAClass.sign and percent-encodes the result so it can travel as text.
        /// The charset argument does not affect the output.
        /// </summary>
        public static string Sign(string prestr, string key, string _input_charset)
        {
            string sign = RSAClass.sign(prestr, key);
            // Uppercase encoding is requested, so the encoded signature uses %2B rather than %2b.
            return UrlEncode(sign, Encoding.UTF8, true);
        }
        /// <summary>
        /// With cap set, encodes one character at a time and uppercases only characters whose
        /// encoding is longer than one character. So "a+/=" becomes "a%2B%2F%3D", while a space
        /// (encoded as "+") is kept as a literal space.
        /// </summary>
        public static string UrlEncode(string text, Encoding encod, bool cap = true)
        {
            if (cap)//true 大写
            {
                StringBuilder builder = new StringBuilder();
                foreach (char c in text)
                {
                    // A length above 1 means the character was escaped; single-character results
                    // are appended unchanged.
                    if (HttpUtility.UrlEncode(c.ToString(), encod).Length > 1)
                    {
                        builder.Append(HttpUtility.UrlEncode(c.ToString(), encod).ToUpper());
                    }
                    else
                    {
                        builder.Append(c);
                    }
                }
                return builder.ToString();
            }
            // Without cap, the library's lowercase-hex encoding of the whole string is returned.
            return HttpUtility.UrlEncode(text, encod);
        }

        /// <summary>
        /// Value written into each reply's "payment" element.
        /// </summary>
        private string GetPayType()
        {
            if (isacronym == "1")
			{
                return "仁寿一卡通";
			}
            // Any other setting, including the "0" given for a missing element, is reported
            // verbatim as the payment label.
            return isacronym;
        }

        #endregion
    }
}
