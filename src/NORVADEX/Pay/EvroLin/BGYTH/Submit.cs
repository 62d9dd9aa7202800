/*
 * Wraps a gift card service that is reached over signed JSON POSTs, and turns each reply into the
 * XML document the caller receives. The constructor loads the endpoint, keys and optional
 * overrides from an encrypted settings file once, and every later call reads those fields. Pay
 * runs a trial calculation, then a consumption update, then a transaction report whose failure is
 * only logged. Refund sends an update of type 3 and then its own report, while Inquire and
 * BalanceQuery each make one lookup. Every request gets a fresh nonce and a sign field computed
 * over the other fields before it is posted. Pay, Inquire and Refund replace their success
 * skeleton with a HEAD-only error document on any failure, and BalanceQuery builds its results
 * through PayBLL._Base.XMLResult.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Common;
using NORVADEX.Pay.EvroLin.PayRecord;

namespace NORVADEX.Pay.EvroLin.BGYTH
{
    /// <summary>
    /// 百购一体化礼品卡支付
    /// 流程：1.礼品卡试算 → 2.礼品卡消费 → 3.交易上报
    /// 退款：礼品卡退款（updateType=3）→ 交易上报
    /// 查询：queryGiftCashFlowBySource
    /// </summary>
    public class Submit
    {
        /// <summary>
        /// 接口请求地址（百购提供的礼品卡服务地址）
        /// </summary>
        private string Url { get; set; }

        /// <summary>
        /// 服务请求标识（百购提供的appKey）
        /// </summary>
        private string AppKey { get; set; }

        /// <summary>
        /// 服务请求版本（默认1.0）
        /// </summary>
        private string MethodVer { get; set; }

        /// <summary>
        /// 签名KEY（百购提供的签名密钥）
        /// </summary>
        private string SignKey { get; set; }

        /// <summary>
        /// 礼品卡机构代码（可选，为空则用门店号）
        /// </summary>
        private string GCode { get; set; }

        /// <summary>
        /// 分部号（可选）
        /// </summary>
        private string BranId { get; set; }

        /// <summary>
        /// 收款机号（可选，为空则用机号）
        /// </summary>
        private string PosNo { get; set; }

        /// <summary>
        /// 缩略符号参数
        /// 0或空=>默认卡名（默认）
        /// 1=>礼品卡
        /// 2=>默认卡名
        /// 其他值如 "A"=>A（返回参数原始值）
        /// </summary>
        private string isacronym { get; set; }

        /// <summary>
        /// Decrypts the settings file using the MAC address from GetSystemInfo and copies each
        /// element's trimmed text into the fields. If decryption yields null, every field stays
        /// null, and later requests then fail inside their own catch blocks when Url is used.
        /// </summary>
        public Submit(string filename, string rec_organ)
        {
            try
            {
                XElement xml = Utils.FileEncrypt.DecryptFile(filename, GetSystemInfo.GetMacAddress());
                if (xml != null)
                {
                    // A missing element leaves its field null. A present element is trimmed, so
                    // whitespace-only text becomes an empty string.
                    Url = xml.Element("Url")?.Value.Trim();
                    AppKey = xml.Element("AppKey")?.Value.Trim();
                    // The 1.0 default applies only when the element is absent. An empty element
                    // yields an empty MethodVer.
                    MethodVer = xml.Element("MethodVer")?.Value.Trim() ?? "1.0";
                    SignKey = xml.Element("SignKey")?.Value.Trim();
                    GCode = xml.Element("GCode")?.Value.Trim();
                    BranId = xml.Element("BranId")?.Value.Trim();
                    PosNo = xml.Element("PosNo")?.Value.Trim();
                    // A missing or empty isacronym is stored as 0, which GetPayType maps to the
                    // default card name.
                    isacronym = xml.Element("isacronym") == null || string.IsNullOrEmpty(xml.Element("isacronym").Value) ? "0" : xml.Element("isacronym").Value.Trim();
                }
            }
            catch (Exception e)
            {
                // Any failure, including decryption, is logged and rethrown with a label prefix
                // and the inner message appended, so the constructor itself fails instead of
                // returning an object.
                NoPay.Submit.Log("BGYTHException", e.Message);
                throw new Exception("【百购一体化礼品卡】" + e.Message + e.InnerException?.Message);
            }
        }

        /// <summary>
        /// 支付：试算 + 消费 + 上报
        /// </summary>
        /// <param name="order_id">电票交易流水号</param>
        /// <param name="subject">商品名称</param>
        /// <param name="money">消费金额（分）</param>
        /// <param name="discountableMoney">可优惠部分金额（分）</param>
        /// <param name="auth_code">卡号/券码/条码</param>
        /// <param name="rec_organ">门店号</param>
        /// <param name="rec_device">机号</param>
        /// <param name="rec_man">营业员</param>
        /// <param name="goods_info">商品信息</param>
        /// <param name="pr">支付记录</param>
        /// <returns>返回XML结果</returns>
        public XmlDocument Pay(string order_id, string subject, int money, int discountableMoney,
            string auth_code, string rec_organ, string rec_device, string rec_man,
            string goods_info, ref PayRecord.PayRecord pr)
        {
            // This is the success skeleton: HEAD stays empty and result fields are appended to
            // RETURN_DATA. Every failure path replaces the whole document with BuildErrorXml,
            // which discards anything already added.
            XDocument xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement return_data = new XElement("RETURN_DATA");
            xml.Root.Add(new XElement("BODY", return_data));

            try
            {
                // money is in fen. Converting it to decimal before dividing keeps the cents: 1999
                // becomes 19.99 and is formatted as "19.99", where integer division would give 19.
                string payAmountYuan = (Convert.ToDecimal(money) / 100).ToString("0.00");
                // Strips surrounding whitespace and the characters + ? ; %. A null auth_code stays
                // null, so the Length check below throws, and the outer catch turns that into an
                // internal-error document.
                auth_code = auth_code?.Trim().Trim('+', '?', ';', '%', ' ');

                // 1. 礼品卡试算
                var calcReq = new GiftCardCalculateRequest
                {
                    GCode = string.IsNullOrEmpty(GCode) ? rec_organ : GCode,
                    TradeAmt = payAmountYuan
                };
                // A 32-character code is sent as CardEcp and anything else as QrCode. The
                // consumption request below makes the same choice, so both calls name the card the
                // same way.
                if (auth_code.Length == 32)
                {
                    calcReq.CardEcp = auth_code;
                }
                else
                {
                    calcReq.QrCode = auth_code;
                }

                string nonceStr = GenerateNonceStr();
                JObject calcParams = calcReq.ToJson(AppKey, MethodVer, nonceStr);
                // The sign is computed while the parameters do not yet contain a sign field, so it
                // must be added last. The logged JSON includes it.
                calcParams["sign"] = BGYTHClient.Sign(calcParams, SignKey);

                string calcJson = calcParams.ToString(Newtonsoft.Json.Formatting.None);
                NoPay.Submit.Log("BGYTH", order_id + " ======" + Url + "===礼品卡试算请求：" + calcJson);

                JObject calcResp = BGYTHClient.Post(Url.TrimEnd('/') + "/giftCardCalculate", calcParams, SignKey);
                string calcRespJson = calcResp.ToString(Newtonsoft.Json.Formatting.None);
                NoPay.Submit.Log("BGYTH", order_id + " ======礼品卡试算响应：" + calcRespJson);

                // A failed trial returns at once, before any consumption, and stores the trial
                // request and reply in pr.
                BGYTHResponse calcResult = BGYTHResponse.FromJson(calcResp);
                if (!calcResult.IsSuccess)
                {
                    pr.ReqMessage = calcJson;
                    pr.RepMessage = calcRespJson;
                    xml = BuildErrorXml("远程错误", "礼品卡试算失败," + calcResult.ErrorMessage);
                    var errDoc = new XmlDocument();
                    errDoc.LoadXml(xml.ToString());
                    return errDoc;
                }

                // 获取卡可用余额
                string cardAmt = calcResp.Value<string>("giftCardAmt") ?? "0";
                // The card must cover the full amount. giftCardUsed is the smaller of the balance
                // and the price, so it passes only when the balance is at least the price, and
                // then it equals the price. For example, a price of 50.00 with a balance of 30.00
                // gives 30.00, which is rejected; a balance of 80.00 gives 50.00, which proceeds.
                // A missing giftCardAmt counts as 0 and is rejected.
                decimal giftCardUsed = Math.Min(Convert.ToDecimal(cardAmt), Convert.ToDecimal(payAmountYuan));
                if (giftCardUsed <= 0 || giftCardUsed < Convert.ToDecimal(payAmountYuan))
                {
                    pr.ReqMessage = calcJson;
                    pr.RepMessage = calcRespJson;
                    xml = BuildErrorXml("远程错误", "礼品卡可用余额不足,卡可用金额:" + cardAmt + ",消费金额" + payAmountYuan);
                    var errDoc = new XmlDocument();
                    errDoc.LoadXml(xml.ToString());
                    return errDoc;
                }

                // 2. 礼品卡消费
                var updateReq = new GiftCardUpdateRequest
                {
                    GCode = string.IsNullOrEmpty(GCode) ? rec_organ : GCode,
                    Amt = giftCardUsed.ToString("0.00"),
                    UpdateType = "2",
                    BranId = BranId,
                    PosNo = string.IsNullOrEmpty(PosNo) ? rec_device : PosNo,
                    BillNo = order_id
                };
                if (auth_code.Length == 32)
                {
                    updateReq.CardEcp = auth_code;
                }
                else
                {
                    updateReq.QrCode = auth_code;
                }

                // Each request gets its own nonce, so the trial's value is not reused.
                nonceStr = GenerateNonceStr();
                JObject updateParams = updateReq.ToJson(AppKey, MethodVer, nonceStr);
                updateParams["sign"] = BGYTHClient.Sign(updateParams, SignKey);

                string updateJson = updateParams.ToString(Newtonsoft.Json.Formatting.None);
                // On this path pr records only the consumption exchange. The request is stored
                // before posting, so it is kept even if Post throws.
                pr.ReqMessage = updateJson;
                NoPay.Submit.Log("BGYTH", order_id + " ======礼品卡消费请求：" + updateJson);

                // Consumption (UpdateType 2) and refund (UpdateType 3) both go to the same
                // updateGiftCardApi endpoint.
                JObject updateResp = BGYTHClient.Post(Url.TrimEnd('/') + "/updateGiftCardApi", updateParams, SignKey);
                string updateRespJson = updateResp.ToString(Newtonsoft.Json.Formatting.None);
                pr.RepMessage = updateRespJson;
                NoPay.Submit.Log("BGYTH", order_id + " ======礼品卡消费响应：" + updateRespJson);

                BGYTHResponse updateResult = BGYTHResponse.FromJson(updateResp);
                if (updateResult.IsSuccess)
                {
                    // balance and changeAmt are passed through as text. They become empty elements
                    // when the reply lacks them.
                    string balance = updateResp.Value<string>("balance") ?? "";
                    string changeAmt = updateResp.Value<string>("changeAmt") ?? "";

                    return_data.Add(new XElement("return_code", "SUCCESS"));
                    return_data.Add(new XElement("MESSAGE", ""));
                    return_data.Add(new XElement("order_id", order_id));
                    // pay_nd echoes order_id, which was also sent as BillNo; Inquire later looks
                    // the payment up by that same number.
                    return_data.Add(new XElement("pay_nd", order_id));
                    return_data.Add(new XElement("money_type", "CNY"));
                    return_data.Add(new XElement("money", giftCardUsed.ToString("0.00")));
                    return_data.Add(new XElement("balance", balance));
                    return_data.Add(new XElement("changeAmt", changeAmt));
                    // pay_info and payment both carry the label that GetPayType chooses from
                    // isacronym.
                    return_data.Add(new XElement("pay_info", GetPayType()));
                    return_data.Add(new XElement("payment", GetPayType()));

                    // 交易上报（失败不影响主流程）
                    try
                    {
                        // The report is sent after the success fields are added, and the card has
                        // already been charged, so a reporting failure is only logged.
                        // giftCardUsed equals payAmountYuan here, so the payment line and the
                        // total carry the same amount.
                        SyncTranData(order_id, giftCardUsed.ToString("0.00"), payAmountYuan,
                            string.IsNullOrEmpty(GCode) ? rec_organ : GCode,
                            string.IsNullOrEmpty(PosNo) ? rec_device : PosNo);
                    }
                    catch (Exception e)
                    {
                        NoPay.Submit.Log("BGYTH", order_id + " ======交易上报异常(不影响支付)：" + e.Message);
                    }
                }
                else
                {
                    // A failed consumption leaves pr holding that exchange and returns an error
                    // document with the remote message.
                    xml = BuildErrorXml("远程错误", "礼品卡消费失败," + updateResult.ErrorMessage);
                }
            }
            catch (Exception ex)
            {
                // This catches any exception from the steps above, such as one caused by a null
                // Url or auth_code. The message plus any inner message goes into the error
                // document's MESSAGE.
                NoPay.Submit.Log("BGYTH", order_id + " ======礼品卡支付异常：" + ex.Message);
                xml = BuildErrorXml("礼品卡支付内部错误", ex.Message + ex.InnerException?.Message);
            }

            // The LINQ document is re-parsed from its text into the XmlDocument that the method
            // returns.
            var resultDoc = new XmlDocument();
            resultDoc.LoadXml(xml.ToString());
            return resultDoc;
        }

        /// <summary>
        /// 支付结果查询
        /// </summary>
        /// <param name="out_trade_no">电票交易流水号（即上送的billNo）</param>
        /// <param name="Pay_nd">原交易单号</param>
        /// <param name="pr">查询记录</param>
        /// <returns>XML结果</returns>
        public XmlDocument Inquire(string out_trade_no, string Pay_nd, ref QueryRecord pr)
        {
            // This uses the same empty success skeleton as Pay, and error paths replace it whole.
            XDocument xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement return_data = new XElement("RETURN_DATA");
            xml.Root.Add(new XElement("BODY", return_data));

            try
            {
                // Only BillNo is set, so the lookup uses the bill number that Pay sent as BillNo,
                // which is its order_id.
                var queryReq = new GiftCardFlowQueryRequest();
                queryReq.BillNo = out_trade_no;

                string nonceStr = GenerateNonceStr();
                JObject queryParams = queryReq.ToJson(AppKey, MethodVer, nonceStr);
                queryParams["sign"] = BGYTHClient.Sign(queryParams, SignKey);

                string queryJson = queryParams.ToString(Newtonsoft.Json.Formatting.None);
                pr.ReqMessage = queryJson;

                string url = Url.TrimEnd('/') + "/queryGiftCashFlowBySource";
                NoPay.Submit.Log("BGYTH", out_trade_no + " ======礼品卡查询请求：" + queryJson);

                JObject resp = BGYTHClient.Post(url, queryParams, SignKey);
                string respJson = resp.ToString(Newtonsoft.Json.Formatting.None);
                pr.RepMessage = respJson;
                BGYTHResponse result = BGYTHResponse.FromJson(resp);

                NoPay.Submit.Log("BGYTH", out_trade_no + " ======礼品卡查询响应：" + respJson);

                // Remote success alone is not enough. An empty or missing giftCardPayInfo array
                // still yields an error document, which discards the elements already added above.
                if (result.IsSuccess)
                {
                    return_data.Add(new XElement("return_code", "SUCCESS"));
                    return_data.Add(new XElement("MESSAGE", ""));
                    return_data.Add(new XElement("order_id", out_trade_no));

                    JArray cashFlowArr = resp["giftCardPayInfo"] as JArray;
                    if (cashFlowArr != null && cashFlowArr.Count > 0)
                    {
                        // Only the first flow entry is read.
                        JToken flow = cashFlowArr[0];
                        string changeType = flow.Value<string>("changeType") ?? "";
                        string amt = flow.Value<string>("amt") ?? "";
                        string balance = flow.Value<string>("balance") ?? "";

                        return_data.Add(new XElement("pay_nd", out_trade_no));
                        return_data.Add(new XElement("money_type", "CNY"));
                        // money is the amt text from the flow exactly as returned. It is not
                        // reformatted to two decimals the way Pay formats its amount.
                        return_data.Add(new XElement("money", amt));
                        return_data.Add(new XElement("balance", balance));
                        return_data.Add(new XElement("changeType", changeType));
                        return_data.Add(new XElement("pay_info", GetPayType()));
                        return_data.Add(new XElement("payment", GetPayType()));
                    }
                    else
                    {
                        xml = BuildErrorXml("远程错误", "未查询到礼品卡交易记录");
                    }
                }
                else
                {
                    xml = BuildErrorXml("远程错误", "礼品卡查询失败," + result.ErrorMessage);
                }
            }
            catch (Exception ex)
            {
                NoPay.Submit.Log("BGYTH", out_trade_no + " ======礼品卡查询异常：" + ex.Message);
                xml = BuildErrorXml("礼品卡查询内部错误", ex.Message + ex.InnerException?.Message);
            }

            var queryDoc = new XmlDocument();
            queryDoc.LoadXml(xml.ToString());
            return queryDoc;
        }

        /// <summary>
        /// 退款
        /// </summary>
        /// <param name="rec_organ">门店号</param>
        /// <param name="rec_device">机号</param>
        /// <param name="pay_nd">订单号（原交易billNo）</param>
        /// <param name="refund_id">退款请求单号（新生成的唯一单号）</param>
        /// <param name="orderid">原商户单号</param>
        /// <param name="money">原交易金额（分）</param>
        /// <param name="refund_amount">退款金额（分）</param>
        /// <param name="pr">退款记录</param>
        /// <returns>XML结果</returns>
        public XmlDocument Refund(string rec_organ, string rec_device, string pay_nd,
            string refund_id, string orderid, decimal money, decimal refund_amount,
            ref RefundRecord pr)
        {
            // This is the same skeleton and replacement pattern as Pay.
            XDocument xml = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement return_data = new XElement("RETURN_DATA");
            xml.Root.Add(new XElement("BODY", return_data));

            try
            {
                // money and refund_amount are already decimals in fen, so dividing by 100 keeps
                // the cents directly: 1234 becomes "12.34".
                string refundAmountYuan = (refund_amount / 100).ToString("0.00");
                string orderAmountYuan = (money / 100).ToString("0.00");

                // 礼品卡退款（updateType=3）
                var refundReq = new GiftCardUpdateRequest
                {
                    GCode = string.IsNullOrEmpty(GCode) ? rec_organ : GCode,
                    Amt = refundAmountYuan,
                    UpdateType = "3",
                    BranId = BranId,
                    PosNo = string.IsNullOrEmpty(PosNo) ? rec_device : PosNo,
                    OriBillNo = orderid,
                    BillNo = refund_id
                };

                // The request above uses refund_id as its own BillNo and orderid as OriBillNo.
                // Unlike Pay, it sets neither CardEcp nor QrCode, so the original bill number is
                // the only reference to the payment it sends.
                string nonceStr = GenerateNonceStr();
                JObject refundParams = refundReq.ToJson(AppKey, MethodVer, nonceStr);
                refundParams["sign"] = BGYTHClient.Sign(refundParams, SignKey);

                string refundJson = refundParams.ToString(Newtonsoft.Json.Formatting.None);
                // The request is stored in pr before posting, so it is kept even if Post throws.
                pr.ReqMessage = refundJson;

                string refundUrl = Url.TrimEnd('/') + "/updateGiftCardApi";
                NoPay.Submit.Log("BGYTH", refund_id + " ======礼品卡退款请求：" + refundJson);

                JObject refundResp = BGYTHClient.Post(refundUrl, refundParams, SignKey);
                string refundRespJson = refundResp.ToString(Newtonsoft.Json.Formatting.None);
                pr.RepMessage = refundRespJson;
                BGYTHResponse refundResult = BGYTHResponse.FromJson(refundResp);

                NoPay.Submit.Log("BGYTH", refund_id + " ======礼品卡退款响应：" + refundRespJson);

                // Unlike Pay, the report is sent before the success fields are added. Its failures
                // are only logged either way.
                if (refundResult.IsSuccess)
                {
                    // 交易上报（失败不影响主流程）
                    try
                    {
                        // The refund is reported under refund_id with orderid as the original
                        // bill. The two amounts passed are the refund amount and the original
                        // order amount, both in yuan text.
                        SyncTranDatarfd(refund_id, orderid, refundAmountYuan, orderAmountYuan,
                            string.IsNullOrEmpty(GCode) ? rec_organ : GCode,
                            string.IsNullOrEmpty(PosNo) ? rec_device : PosNo);
                    }
                    catch (Exception e)
                    {
                        NoPay.Submit.Log("BGYTH", refund_id + " ======退款交易上报异常：" + e.Message);
                    }

                    string balance = refundResp.Value<string>("balance") ?? "";
                    string changeAmt = refundResp.Value<string>("changeAmt") ?? "";

                    return_data.Add(new XElement("return_code", "SUCCESS"));
                    return_data.Add(new XElement("MESSAGE", ""));
                    // Both order_id and pay_nd carry refund_id, not the original order number.
                    return_data.Add(new XElement("order_id", refund_id));
                    return_data.Add(new XElement("pay_nd", refund_id));
                    return_data.Add(new XElement("money_type", "CNY"));
                    return_data.Add(new XElement("money", refundAmountYuan));
                    return_data.Add(new XElement("balance", balance));
                    return_data.Add(new XElement("changeAmt", changeAmt));
                    // pay_info gets a refund suffix after the label, while payment keeps the plain
                    // label.
                    return_data.Add(new XElement("pay_info", GetPayType() + "退款"));
                    return_data.Add(new XElement("payment", GetPayType()));
                }
                else
                {
                    xml = BuildErrorXml("远程错误", "礼品卡退款失败," + refundResult.ErrorMessage);
                }
            }
            catch (Exception ex)
            {
                NoPay.Submit.Log("BGYTH", refund_id + " ======礼品卡退款异常：" + ex.Message);
                xml = BuildErrorXml("礼品卡退款内部错误", ex.Message + ex.InnerException?.Message);
            }

            var refundDoc = new XmlDocument();
            refundDoc.LoadXml(xml.ToString());
            return refundDoc;
        }

        /// <summary>
        /// 礼品卡余额查询
        /// </summary>
        /// <param name="order_id">电票交易流水号</param>
        /// <param name="rec_organ">门店号</param>
        /// <param name="CardId">卡号/电子卡号/条码/券码</param>
        /// <param name="auth_type">收款方式</param>
        /// <param name="rec_device">机号</param>
        /// <returns>XML结果</returns>
        public XmlDocument BalanceQuery(string order_id, string rec_organ, string CardId,
            string auth_type, string rec_device)
        {
            // resp is held outside the try so the generic catch can append the raw reply to its
            // message when the failure happens after the reply arrived.
            string resp = "";
            try
            {
                // auth_type is mapped to the service's search type. CardId is sent unchanged,
                // without the trimming that Pay applies to its code.
                string searchType = GetSearchType(auth_type);

                var queryReq = new GiftCardBalanceQueryRequest();
                queryReq.SearchParam = CardId;
                queryReq.SearchType = searchType;

                string nonceStr = GenerateNonceStr();
                JObject queryParams = queryReq.ToJson(AppKey, MethodVer, nonceStr);
                queryParams["sign"] = BGYTHClient.Sign(queryParams, SignKey);

                string queryJson = queryParams.ToString(Newtonsoft.Json.Formatting.None);
                NoPay.Submit.Log("BGYTH", order_id + " ======礼品卡余额查询请求：" + queryJson);

                // Results from here on are built with PayBLL._Base.XMLResult, not with the
                // XDocument envelope the other operations use.
                JObject respJson = BGYTHClient.Post(Url.TrimEnd('/') + "/queryGiftCardBalance", queryParams, SignKey);
                resp = respJson.ToString(Newtonsoft.Json.Formatting.None);
                NoPay.Submit.Log("BGYTH", order_id + " ======礼品卡余额查询响应：" + resp);

                BGYTHResponse result = BGYTHResponse.FromJson(respJson);
                if (!result.IsSuccess)
                {
                    return PayBLL._Base.XMLResult.Faild("百购错误：" + result.ErrorMessage, "远程错误");
                }

                // A successful reply that lists no cards is still reported as a failure.
                JArray giftCardList = respJson["giftCardList"] as JArray;
                if (giftCardList == null || giftCardList.Count == 0)
                {
                    return PayBLL._Base.XMLResult.Faild("百购错误：礼品卡信息为空", "远程错误");
                }

                // Only the first card listed is used: its balance becomes money and its giftCardNo
                // becomes pay_nd.
                JToken cardInfo = giftCardList[0];
                string balance = cardInfo.Value<string>("balance") ?? "0";
                string giftCardCode = cardInfo.Value<string>("giftCardNo") ?? "";
                string memNo = cardInfo.Value<string>("memNo");

                // A missing balance counts as 0, while a non-numeric one throws and ends in the
                // generic catch. The value is reformatted, so 88.5 is returned as "88.50".
                decimal balanceYuan = Convert.ToDecimal(balance);
                return PayBLL._Base.XMLResult.Success(new PayBLL._Base.XMLResData
                {
                    MESSAGE = "",
                    order_id = order_id,
                    pay_detail = "",
                    pay_nd = giftCardCode,
                    money_type = "CNY",
                    money = balanceYuan.ToString("0.00"),
                    pay_info = GetPayType(),
                    payment = GetPayType()
                }, "");
            }
            catch (TimeoutException e)
            {
                // TimeoutException gets its own retry message. The compiler requires this more
                // specific catch to come before the general one.
                NoPay.Submit.Log("BGYTH", order_id + " ======礼品卡余额查询超时：" + e.Message);
                return PayBLL._Base.XMLResult.Faild("余额查询超时，请稍后重试", "远程错误");
            }
            catch (Exception e)
            {
                NoPay.Submit.Log("BGYTH", order_id + " ======礼品卡余额查询异常：" + e.Message);
                return PayBLL._Base.XMLResult.Faild(e.Message + e.InnerException?.Message + resp, "余额查询内部错误");
            }
        }

        /// <summary>
        /// 根据前端传入的卡类型判断SearchType
        /// 卡号/电子卡号=>1；二维码=>2；会员条码=>3
        /// </summary>
        /// <param name="auth_type">前端传入的类型</param>
        /// <returns>SearchType值</returns>
        private string GetSearchType(string auth_type)
        {
            // The check order decides overlaps: an auth_type containing both qr and vip yields 2.
            if (string.IsNullOrEmpty(auth_type))
                return "1"; // 默认按卡号+电子卡号查询

            // Matching is case-sensitive and checks only these two spellings, so Qr or Vip fall
            // through to 1.
            if (auth_type.Contains("qr") || auth_type.Contains("QR"))
                return "2"; // 二维码扫描

            if (auth_type.Contains("vip") || auth_type.Contains("VIP"))
                return "3"; // 会员条码

            return "1"; // 默认卡号+电子卡号
        }

        /// <summary>
        /// 交易上报（消费）
        /// </summary>
        private void SyncTranData(string billNo, string payAmount, string totalAmount,
            string deviceId, string posNo)
        {
            // Every step is inside this try, and the catch takes any Exception, so reporting
            // failures are logged and never reach the caller.
            try
            {
                string nonceStr = GenerateNonceStr();

                // The report is built as a raw JObject, with the common fields that the request
                // objects' ToJson supplies elsewhere set here by hand.
                var tranData = new JObject();
                tranData["appKey"] = AppKey;
                tranData["methodVer"] = MethodVer;
                tranData["nonceStr"] = nonceStr;
                // tranDate is the local clock time at which the report is built.
                tranData["tranDate"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                tranData["billNo"] = billNo;
                tranData["tranType"] = "1"; // 1:消费
                tranData["deviceId"] = deviceId;
                // amount carries the order total and the payment line carries the card amount. Pay
                // passes equal values, since the card must cover the whole price.
                tranData["amount"] = totalAmount;
                tranData["disamt"] = "0";
                tranData["remark"] = "礼品卡支付";
                tranData["isVipRight"] = "1";
                tranData["sceneMarker"] = "7";
                // The single payment line reuses billNo for both paymentNo and tranNo. Its payType
                // and the flags above are sent as constants.
                tranData["payment"] = new JArray {
                    new JObject {
                        ["paymentNo"] = billNo,
                        ["tranNo"] = billNo,
                        ["amount"] = payAmount,
                        ["payType"] = "9"
                    }
                };
                // The sign is computed only after every other field, including the payment array,
                // is in place.
                tranData["sign"] = BGYTHClient.Sign(tranData, SignKey);

                string json = tranData.ToString(Newtonsoft.Json.Formatting.None);
                NoPay.Submit.Log("BGYTH", billNo + " ======交易上报请求：" + json);

                JObject resp = BGYTHClient.Post(Url.TrimEnd('/') + "/syncTranData", tranData, SignKey);
                string respJson = resp.ToString(Newtonsoft.Json.Formatting.None);
                NoPay.Submit.Log("BGYTH", billNo + " ======交易上报响应：" + respJson);

                BGYTHResponse result = BGYTHResponse.FromJson(resp);
                if (!result.IsSuccess)
                {
                    NoPay.Submit.Log("BGYTH", billNo + " ======交易上报失败：" + result.ErrorMessage);
                }
            }
            catch (Exception e)
            {
                NoPay.Submit.Log("BGYTH", billNo + " ======交易上报异常：" + e.Message);
            }
        }

        /// <summary>
        /// 交易上报（退款）
        /// </summary>
        private void SyncTranDatarfd(string billNo, string orderid, string payAmount,
            string totalAmount, string deviceId, string posNo)
        {
            try
            {
                string nonceStr = GenerateNonceStr();

                var tranData = new JObject();
                tranData["appKey"] = AppKey;
                tranData["methodVer"] = MethodVer;
                tranData["nonceStr"] = nonceStr;
                tranData["tranDate"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                tranData["billNo"] = billNo;
                // oribillNo ties the refund report to the original order, while billNo is the
                // refund's own number.
                tranData["oribillNo"] = orderid; // 原订单号（退款时需要）
                tranData["tranType"] = "2"; // 2:退款
                tranData["deviceId"] = deviceId;
                // Both amount and the payment line carry payAmount, which is the refund amount
                // passed by Refund.
                tranData["amount"] = payAmount;
                tranData["disamt"] = "0";
                tranData["remark"] = "礼品卡退款";
                tranData["isVipRight"] = "1";
                tranData["sceneMarker"] = "7";
                tranData["payment"] = new JArray {
                    new JObject {
                        ["paymentNo"] = billNo,
                        ["tranNo"] = billNo,
                        ["amount"] = payAmount,
                        ["payType"] = "9"
                    }
                };
                // As in the consumption report, signing comes after all other fields are set.
                tranData["sign"] = BGYTHClient.Sign(tranData, SignKey);

                string json = tranData.ToString(Newtonsoft.Json.Formatting.None);
                NoPay.Submit.Log("BGYTH", billNo + " ======退款交易上报请求：" + json);

                JObject resp = BGYTHClient.Post(Url.TrimEnd('/') + "/syncTranData", tranData, SignKey);
                string respJson = resp.ToString(Newtonsoft.Json.Formatting.None);
                NoPay.Submit.Log("BGYTH", billNo + " ======退款交易上报响应：" + respJson);

                BGYTHResponse result = BGYTHResponse.FromJson(resp);
                if (!result.IsSuccess)
                {
                    NoPay.Submit.Log("BGYTH", billNo + " ======退款交易上报失败：" + result.ErrorMessage);
                }
            }
            catch (Exception e)
            {
                NoPay.Submit.Log("BGYTH", billNo + " ======退款交易上报异常：" + e.Message);
            }
        }

        /// <summary>
        /// 生成随机字符串（使用时间戳）
        /// </summary>
        private string GenerateNonceStr()
        {
            // Ticks count 100-nanosecond intervals of the local clock, giving a digit string that
            // rises over time.
            return DateTime.Now.Ticks.ToString();
        }

        /// <summary>
        /// 构建错误XML
        /// </summary>
        private XDocument BuildErrorXml(string title, string message)
        {
            // Title and message are escaped with SecurityElement.Escape, so &, < and quotes in
            // remote error text cannot break the parse. TYPE and CODE are fixed values, and BODY
            // is empty.
            return XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                "<TYPE>REMOTEACCESS</TYPE>" +
                "<CODE>200</CODE>" +
                "<TITLE>" + System.Security.SecurityElement.Escape(title) + "</TITLE>" +
                "<MESSAGE>" + System.Security.SecurityElement.Escape(message) + "</MESSAGE>" +
                "</HEAD><BODY/></WU_ROOT>");
        }

        /// <summary>
        /// 根据 isacronym 获取 pay_info / payment 统一返回值
        /// 0或空 => 默认卡名
        /// 1     => 礼品卡
        /// 2     => 默认卡名
        /// 其他  => 返回 isacronym 参数原始值
        /// </summary>
        private string GetPayType()
        {
            // Codes 0 and 2, and a null or empty value left when the constructor set nothing, all
            // give the default card name.
            if (isacronym == "0" || string.IsNullOrEmpty(isacronym))
            {
                return "星河卡";
            }
            if (isacronym == "1")
            {
                return "礼品卡";
            }
            if (isacronym == "2")
            {
                return "星河卡";
            }
            // Any other configured text, for example A, is returned unchanged as the label.
            return isacronym;
        }
    }
}
