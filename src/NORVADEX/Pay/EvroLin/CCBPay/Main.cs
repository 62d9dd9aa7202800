/*
 * Runs payment, status query, cancel, refund and refund lookup for one config file against a
 * QR-code payment gateway and a locally reachable XML platform. Pay, Serch, Serch2 and Cancel each
 * build a key=value message and encrypt it with the last 30 characters of KEY through
 * Tools.MCipherEncryptor. They post it with merchant, POS and branch ids via Tools.PostMoths, then
 * map the JSON RESULT field onto a Tools.BuildResult string. Refund and RefundQuery instead build
 * a TX XML document and post it to a local port through RefundHttp. All methods share one mutable
 * config, whose POSID and KEY may be rewritten per call, and a count that limits query retries;
 * some auth types are handed to MainSZRMB instead.
 */
using Common.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PayModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using NORVADEX.Pay.EvroLin.BestPayV2.Entities;
using ResultInfo = NORVADEX.Pay.EvroLin.BestPayV2.Entities.ResultInfo;
using NORVADEX.Pay.EvroLin.NoPay;
using NORVADEX.Pay.EvroLin.PayRecord;

namespace NORVADEX.Pay.EvroLin.CCBPay
{
    /// <summary>
    /// One instance wraps one config file. POSID, KEY and count are changed in place, so each call
    /// on an instance sees what earlier calls left behind.
    /// </summary>
    public class Main
    {
        /// <summary>
        /// Loaded once by Tools.Init. Pay, Serch, Serch2 and Cancel overwrite its POSID and KEY
        /// from the POSIDs table, and Pay can also swap KEY for GROUPMCHKEY. These changes persist
        /// for later calls on this instance, including the POS_CODE that RefundQuery sends.
        /// </summary>
        private Model.Config config { get; set; }
        /// <summary>
        /// Query attempt counter, starting at 1. Serch raises it on every call and sends it as
        /// QRYTIME, while Serch2 raises it only before a retry. Both stop polling once it passes
        /// 10, and nothing here lowers it again.
        /// </summary>
        private int count { get; set; }

        /// <summary>
        /// Kept so that calls handed to MainSZRMB can open the same config file.
        /// </summary>
        private string Filename { get; set; }

        public Main(string filename)
        {
            this.Filename = filename;
            count = 1;
            // count starts at 1, which sets how many polls the first query chain on this instance
            // gets (see Serch and Serch2).
            config = Tools.Init(filename);
        }

        /// <summary>
        /// Sends a PAY100 payment for authCode, with money in cents, and returns the
        /// Tools.BuildResult string. A WebException becomes TIME_OUT. Any other exception becomes
        /// FAIL with the caller's orderId, including the code checks below, a code shorter than two
        /// characters, a KEY under 30 characters, or a response lacking a field the chosen branch
        /// reads. A Q result is not answered here but handed to Serch with polling on.
        /// </summary>
        public string Pay(string authType, string orderId, string authCode, int money, string deviceId, string subject, string organ, string goods_info, PayRecord.PayRecord pr)
        {

            try
            {
                // codetype "0" turns code filtering off. "1" applies the fixed length-and-prefix
                // rule below, and any other value is read as a comma list of allowed two-character
                // prefixes.
                if (this.config.codetype != "0")
                {
                    if (this.config.codetype == "1")
                    {
                        // Rejects only when both tests fail. A 19-character code passes whatever
                        // its prefix, and a code of any other length passes when its first two
                        // characters plus a comma occur in the list string, so "6312345" passes on
                        // "63,". A code shorter than two characters throws in Substring and ends
                        // as FAIL.
                        if (authCode.Length != 19 && "62,63,65,".IndexOf(authCode.Substring(0, 2) + ",") == -1)
                        {
                            throw new Exception("当前支付只限建行生活,请出示只限建行生活付款码");
                        }
                    }
                    else
                    {
                        // Exact match of the two-character prefix against each listed entry. With
                        // codetype "10,11", a code starting "10" passes and one starting "12" is
                        // rejected. Entries are not trimmed, so a listed " 11" never matches.
                        var codeTypes = this.config.codetype.Split(',').ToList();
                        var codePrefix = authCode.Substring(0, 2);
                        if (!codeTypes.Contains(codePrefix))
                        {
                            throw new Exception("当前付款码不在允许范围之内,请扫描建行生活付款码");
                        }
                    }
                }
                // Either the auth type or a code starting "01" routes to MainSZRMB, but only when
                // SBTYPE is "1"; otherwise such codes go on through the normal PAY100 path.
                // goods_info and pr are not passed along.
                if (authType == "015" || authCode.StartsWith("01"))
                {
                    if (this.config.SBTYPE == "1")
                    {
                        return new MainSZRMB(Filename).Pay(authType, orderId, authCode, money, deviceId, subject, organ);
                    }
                }
                string ticketType = string.Empty;
                string payType = "";
                // Only these four auth types get a QRCODETYPE and a channel label. Any other type
                // leaves ticketType empty, so QRCODETYPE is dropped from the message, and the
                // label stays empty for GetPayType.
                switch (authType)
                {
                    case "010":
                        ticketType = "1";
                        payType = "龙支付";
                        break;
                    case "001":
                        ticketType = "2";
                        payType = "微信";
                        break;
                    case "002":
                        ticketType = "3";
                        payType = "支付宝";
                        break;
                    case "005":
                        ticketType = "4";
                        payType = "银联";
                        break;
                }
                // POSIDs is a JSON list of CodeRelation entries. The first entry whose Code equals
                // organ (POSIDType "0") or deviceId (any other POSIDType) supplies POSID, and also
                // KEY when its KEY is not empty. With no match, the current values stay, and they
                // may be left over from an earlier call on this instance.
                if (!string.IsNullOrEmpty(this.config.POSIDs))
                {
                    var posids = JsonConvert.DeserializeObject<List<CodeRelation>>(this.config.POSIDs);
                    if (this.config.POSIDType == "0")
                    {
                        var posid = posids.FirstOrDefault(x => x.Code == organ);
                        if (posid != null)
                        {
                            this.config.POSID = posid.POSID;
                            if (!string.IsNullOrEmpty(posid.KEY))
                            {
                                this.config.KEY = posid.KEY;
                            }
                        }
                    }
                    else
                    {
                        var posid = posids.FirstOrDefault(x => x.Code == deviceId);
                        if (posid != null)
                        {
                            this.config.POSID = posid.POSID;
                            if (!string.IsNullOrEmpty(posid.KEY))
                            {
                                this.config.KEY = posid.KEY;
                            }
                        }
                    }
                }
                var sourceStringDic = new Dictionary<string, string>();
                sourceStringDic.Add("MERFLAG", this.config.MERFLAG);
                sourceStringDic.Add("MERCHANTID", this.config.MERCHANTID);
                sourceStringDic.Add("POSID", this.config.POSID);

                // With MERFLAG "2", POSID is repeated as both terminal numbers.
                if (this.config.MERFLAG == "2")
                {
                    sourceStringDic.Add("TERMNO1", this.config.POSID);
                    sourceStringDic.Add("TERMNO2", this.config.POSID);
                }
                sourceStringDic.Add("BRANCHID", this.config.BRANCHID);
                var groupchantid = "";
                // The group id is the literal "JTSH:" followed by GROUPMCH, GROUPMCHPOSD and
                // GROUPMCHBRANCHID with no separators, so "G1", "P2" and "B3" give "JTSH:G1P2B3".
                // The same string goes into the encrypted message and into the outer form below.
                if (!string.IsNullOrEmpty(this.config.GROUPMCH))
                {
                    groupchantid = "JTSH:" + this.config.GROUPMCH + this.config.GROUPMCHPOSD + this.config.GROUPMCHBRANCHID;
                    sourceStringDic.Add("GROUPMCH", groupchantid ?? "");
                    // This runs after the POSIDs step, so the group key wins over any per-POS KEY,
                    // and it stays in config for later calls.
                    this.config.KEY = this.config.GROUPMCHKEY;
                }
                sourceStringDic.Add("ORDERID", orderId);
                sourceStringDic.Add("QRCODE", authCode);
                sourceStringDic.Add("QRCODETYPE", ticketType);
                // money is in cents and is sent in whole units: 1234 becomes "12.34", 100 becomes
                // "1" and 5 becomes "0.05".
                sourceStringDic.Add("AMOUNT", (Convert.ToDouble(money) / 100).ToString());
                sourceStringDic.Add("TXCODE", "PAY100");
                sourceStringDic.Add("PROINFO", subject);
                sourceStringDic.Add("REMARK1", organ);

                #region 加入商品信息
                // Configured Gds wins; pr is cast to PayRecordHelp for ActGoods only when Gds is
                // blank. The cast runs before the isupload test, so with blank Gds a null pr, or a
                // pr of another type, throws and the payment ends as FAIL even when goods upload
                // is off.
                var goods = String.IsNullOrWhiteSpace(this.config.Gds) ? ((PayRecord.PayRecordHelp)pr).ActGoods : this.config.Gds;

                // Goods are uploaded only when isupload is "0" and some goods ids are known.
                // goods_info must be a JSON array of PayGoodsInfo, and a null goods_info uploads
                // nothing.
                if (this.config.isupload == "0" && !string.IsNullOrWhiteSpace(goods))
                {
                    var arrGoods = goods.Split(',').ToList();
                    // Blank entries are dropped, but kept entries are not trimmed, so "A1, B2"
                    // keeps " B2", which a goods_id of "B2" will not match.
                    arrGoods.RemoveAll(c => string.IsNullOrWhiteSpace(c.Trim()));
                    var payGoods = goods_info == null ? null : JsonConvert.DeserializeObject<List<PayGoodsInfo>>(goods_info);

                    var uploadGoods = new List<Dictionary<string, object>>();
                    if (arrGoods != null && payGoods != null)
                    {
                        // The upload format follows the wallet detected from authCode, not
                        // authType. Codes of any other kind add no goods fields.
                        var codePayType = AuthTypeHelper.GetPayType(authCode);
                        if (codePayType == Enum_AuthType.WEIXIN)
                        {
                            // Only goods whose goods_id is in the configured list are sent. For
                            // the list "A1,B2" and goods A1 and C3, only A1 goes up.
                            foreach (var tmp in payGoods)
                            {
                                if (arrGoods.Contains(tmp.goods_id))
                                {
                                    var dic = new Dictionary<string, object>();
                                    dic.Add("goods_id", tmp.goods_id);
                                    // The name is URL-encoded here, unlike in the ALIPAY branch
                                    // below.
                                    dic.Add("goods_name", HttpUtility.UrlEncode(tmp.goods_name));
                                    dic.Add("quantity", tmp.quantity_int);
                                    dic.Add("price", tmp.price_int);
                                    uploadGoods.Add(dic);
                                }
                            }
                            if (uploadGoods.Count > 0)
                            {
                                var uploadData = new Dictionary<string, object>();
                                // cost_price is the full amount in cents as a string, not the
                                // divided AMOUNT, so 1234 stays "1234".
                                uploadData.Add("cost_price", money.ToString());
                                uploadData.Add("receipt_id", orderId);
                                uploadData.Add("goods_detail", uploadGoods);
                                // detail is added only when at least one goods line matched, as
                                // one JSON object wrapping those lines.
                                sourceStringDic.Add("detail", JsonConvert.SerializeObject(uploadData));
                            }
                        }
                        else if (codePayType == Enum_AuthType.ALIPAY)
                        {
                            foreach (var tmp in payGoods)
                            {
                                if (arrGoods.Contains(tmp.goods_id))
                                {
                                    var dic = new Dictionary<string, object>();
                                    dic.Add("goods_id", tmp.goods_id);
                                    // The same goods_id fills both id fields.
                                    dic.Add("alipay_goods_id", tmp.goods_id);
                                    dic.Add("goods_name", tmp.goods_name);
                                    dic.Add("quantity", tmp.quantity_int);
                                    dic.Add("price", tmp.price_int);
                                    uploadGoods.Add(dic);
                                }
                            }
                            if (uploadGoods.Count > 0)
                            {
                                // This branch sends a bare JSON array, without the cost_price and
                                // receipt_id wrapper that the WEIXIN branch uses.
                                sourceStringDic.Add("goods_detail_ali", JsonConvert.SerializeObject(uploadGoods));
                            }
                        }
                    }
                }
                #endregion

                // Entries whose value is null or empty are left out, so unset optional fields such
                // as BRANCHID, GROUPMCH or QRCODETYPE vanish instead of being sent as "KEY=".
                // Values are joined as they stand, with no URL encoding.
                string mes = string.Join("&", sourceStringDic.Where(p => !string.IsNullOrEmpty(p.Value)).Select(p => p.Key + "=" + p.Value));
                // The plaintext message is logged before it is encrypted.
                Submit.Log("CBBPay", orderId + "支付报文:" + mes);
                // The cipher key is the last 30 characters of KEY, so a 40-character KEY uses
                // characters 10 to 39. A KEY shorter than 30 characters throws here.
                var m = new Tools.MCipherEncryptor(config.KEY.Substring(config.KEY.Length - 30));
                var en = m.doEncrypt(mes);
                string result = "";
                // With a group merchant, the outer form also carries GROUPMCH as the composed
                // group id. The merchant, POS and branch ids are sent outside the encrypted
                // ccbParam in both branches.
                if (!string.IsNullOrEmpty(this.config.GROUPMCH))
                {
                    result = Tools.PostMoths(config.URL, "MERCHANTID=" + config.MERCHANTID + "&POSID=" + config.POSID + "&BRANCHID=" + config.BRANCHID + "&GROUPMCH=" + groupchantid + "&ccbParam=" + en);
                }
                else
                {
                    result = Tools.PostMoths(config.URL, "MERCHANTID=" + config.MERCHANTID + "&POSID=" + config.POSID + "&BRANCHID=" + config.BRANCHID + "&ccbParam=" + en);
                }
                Submit.Log("CBBPay", orderId + "支付响应：" + result);
                // The response must be JSON. If a field read by the branch taken below (RESULT,
                // ERRCODE, ERRMSG, ORDERID or QRCODETYPE) is absent, ToString on null throws and
                // the call ends as FAIL with the caller's orderId.
                var json = JObject.Parse(result);
                // An empty RESULT together with an ERRCODE is a rejection, reported as FAIL with
                // ERRMSG.
                if (string.IsNullOrEmpty(json["RESULT"].ToString()) && !string.IsNullOrEmpty(json["ERRCODE"].ToString()))
                {
                    return Tools.BuildResult(new ResultInfo() { company = "建行", return_msg = json["ERRMSG"].ToString(), return_code = "FAIL", order_id = json["ORDERID"].ToString() });
                }
                if (json["RESULT"].ToString() == "N")
                {
                    return Tools.BuildResult(new ResultInfo() { company = "建行", return_msg = json["ERRMSG"].ToString(), return_code = "FAIL", order_id = json["ORDERID"].ToString() });
                }
                if (json["RESULT"].ToString() == "Y")
                {
                    // Only Y counts as paid. payment is the channel label mapped through
                    // GetPayType.
                    return Tools.BuildResult(new ResultInfo() { payment = GetPayType(payType), company = "建行", return_msg = "支付成功", return_code = "SUCCESS", order_id = json["ORDERID"].ToString() });
                }
                if (json["RESULT"].ToString() == "Q")
                {
                    // Q hands off to Serch with isFor set. This call may block while Serch polls
                    // every 3 seconds, and Serch's result string is returned as is.
                    return Serch(authCode, orderId, authType, deviceId, organ, true);
                }
                if (json["RESULT"].ToString() == "U")
                {
                    // U is reported as USER_PAYING without polling. payment here is the raw
                    // QRCODETYPE from the response, not a GetPayType label.
                    return Tools.BuildResult(new ResultInfo() { payment = json["QRCODETYPE"].ToString(), company = "建行", return_msg = "等待支付", return_code = "USER_PAYING", order_id = json["ORDERID"].ToString() });
                }
                // Any other RESULT value is a FAIL carrying ERRMSG.
                return Tools.BuildResult(new ResultInfo() { company = "建行", return_msg = json["ERRMSG"].ToString(), return_code = "FAIL", order_id = json["ORDERID"].ToString() });
            }
            catch (WebException wex)
            {
                return Tools.BuildResult(new ResultInfo()
                {
                    payment = "",
                    company = "建行",
                    return_msg = "客户端网络异常,请检查服务器网络",
                    return_code = "TIME_OUT",
                    order_id = orderId,
                });
            }
            catch (Exception ex)
            {
                return Tools.BuildResult(new ResultInfo() { payment = "", company = "建行", return_msg = "支付内部错误", return_code = "FAIL", order_id = orderId });
            }
        }

        /// <summary>
        /// Queries payment status with PAY101, sending authCode and count as QRYTIME. When isFor is
        /// true, a Q result waits 3 seconds and recurses until count passes 10. Reached from Pay on
        /// a fresh instance, that is up to 10 queries with QRYTIME 2 to 11 and 9 waits, about 27
        /// seconds. Exceptions are caught as in Pay.
        /// </summary>
        public string Serch(string authCode, string orderId, string authType, string deviceId, string rec_organ, bool isFor = false)
        {
            try
            {
                // This check allows the same "62", "63" and "65" prefixes that Pay allows.
                if (this.config.codetype == "1" && authCode.Length != 19 && "62,63,65,".IndexOf(authCode.Substring(0, 2) + ",") == -1)
                {
                    // Only codetype "1" is checked here; the prefix list that Pay enforces for
                    // other codetype values is not checked again.
                    throw new Exception("当前支付只限用龙支付,请出示龙支付付款码");
                }
                // count is raised after the code check on every attempt, so even the first query
                // sends a QRYTIME one above the stored value.
                this.count++;
                // Unlike Pay, only authType "015" routes to MainSZRMB here. A code starting "01"
                // under another auth type is queried through PAY101.
                if (authType == "015" && this.config.SBTYPE == "1")
                {
                    return new MainSZRMB(Filename).Serch(authCode, orderId, authType, deviceId, rec_organ);
                }
                string payType = "";
                switch (authType)
                {
                    case "010":
                        payType = "龙支付";
                        break;
                    case "001":
                        payType = "微信";
                        break;
                    case "002":
                        payType = "支付宝";
                        break;
                    case "005":
                        payType = "银联";
                        break;

                }
                // Same POSIDs lookup as Pay, keyed on rec_organ or deviceId. Unlike Pay, KEY is
                // not replaced by GROUPMCHKEY here.
                if (!string.IsNullOrEmpty(this.config.POSIDs))
                {
                    var posids = JsonConvert.DeserializeObject<List<CodeRelation>>(this.config.POSIDs);
                    if (this.config.POSIDType == "0")
                    {
                        var posid = posids.FirstOrDefault(x => x.Code == rec_organ);
                        if (posid != null)
                        {
                            this.config.POSID = posid.POSID;
                            if (!string.IsNullOrEmpty(posid.KEY))
                            {
                                this.config.KEY = posid.KEY;
                            }
                        }
                    }
                    else
                    {
                        var posid = posids.FirstOrDefault(x => x.Code == deviceId);
                        if (posid != null)
                        {
                            this.config.POSID = posid.POSID;
                            if (!string.IsNullOrEmpty(posid.KEY))
                            {
                                this.config.KEY = posid.KEY;
                            }
                        }
                    }
                }
                var sourceStringDic = new Dictionary<string, string>();
                sourceStringDic.Add("MERFLAG", this.config.MERFLAG);
                sourceStringDic.Add("MERCHANTID", this.config.MERCHANTID);
                sourceStringDic.Add("POSID", this.config.POSID);
                if (this.config.MERFLAG == "2")
                {
                    sourceStringDic.Add("TERMNO1", this.config.POSID);
                    sourceStringDic.Add("TERMNO2", this.config.POSID);
                }
                sourceStringDic.Add("BRANCHID", this.config.BRANCHID);
                // GROUPMCH goes in raw, not as the "JTSH:" group id that Pay builds, and the outer
                // form below has no GROUPMCH field.
                sourceStringDic.Add("GROUPMCH", this.config.GROUPMCH);
                sourceStringDic.Add("ORDERID", orderId);
                sourceStringDic.Add("QRYTIME", this.count.ToString());

                sourceStringDic.Add("QRCODE", authCode);
                sourceStringDic.Add("TXCODE", "PAY101");

                string mes = string.Join("&", sourceStringDic.Where(p => !string.IsNullOrEmpty(p.Value)).Select(p => p.Key + "=" + p.Value));
                var m = new Tools.MCipherEncryptor(config.KEY.Substring(config.KEY.Length - 30));
                var en = m.doEncrypt(mes);
                Submit.Log("CBBPay", orderId + "查询报文：" + mes);
                // The outer form with the encrypted payload is logged as well as the plaintext.
                Submit.Log("CBBPay", orderId + "查询报文加密：" + "MERCHANTID=" + config.MERCHANTID + "&POSID=" + config.POSID + "&BRANCHID=" + config.BRANCHID + "&ccbParam=" + en);
                string result = Tools.PostMoths(config.URL, "MERCHANTID=" + config.MERCHANTID + "&POSID=" + config.POSID + "&BRANCHID=" + config.BRANCHID + "&ccbParam=" + en);
                Submit.Log("CBBPay", orderId + "查询响应：" + result);

                var json = JObject.Parse(result);
                if (string.IsNullOrEmpty(json["RESULT"].ToString()) && !string.IsNullOrEmpty(json["ERRCODE"].ToString()))
                {
                    return Tools.BuildResult(new ResultInfo() { company = "建行", return_msg = json["ERRMSG"].ToString(), return_code = "FAIL", order_id = json["ORDERID"].ToString() });
                }
                if (json["RESULT"].ToString() == "N")
                {
                    return Tools.BuildResult(new ResultInfo() { company = "建行", return_msg = json["ERRMSG"].ToString(), return_code = "FAIL", order_id = json["ORDERID"].ToString() });
                }
                if (json["RESULT"].ToString() == "Y")
                {
                    return Tools.BuildResult(new ResultInfo() { company = "建行", payment = GetPayType(payType), return_msg = "支付成功", return_code = "SUCCESS", order_id = json["ORDERID"].ToString() });
                }
                if (json["RESULT"].ToString() == "Q")
                {
                    // Polling happens only with isFor; a call with isFor false returns USER_PAYING
                    // on the first Q. Because count is shared, a chain started after earlier
                    // queries on this instance gets fewer attempts.
                    if (count <= 10 && isFor)
                    {
                        System.Threading.Thread.Sleep(3000);
                        return Serch(authCode, orderId, authType, deviceId, rec_organ, isFor);
                    }
                    return Tools.BuildResult(new ResultInfo() { company = "建行", return_msg = "等待支付", return_code = "USER_PAYING", order_id = json["ORDERID"].ToString() });
                }
                // U never polls, even with isFor set.
                if (json["RESULT"].ToString() == "U")
                {

                    return Tools.BuildResult(new ResultInfo() { company = "建行", return_msg = "等待支付", return_code = "USER_PAYING", order_id = json["ORDERID"].ToString() });
                }
                return Tools.BuildResult(new ResultInfo() { company = "建行", return_msg = json["ERRMSG"].ToString(), return_code = "FAIL", order_id = json["ORDERID"].ToString() });

            }
            catch (WebException wex)
            {
                return Tools.BuildResult(new ResultInfo()
                {
                    payment = "",
                    company = "建行",
                    return_msg = "客户端网络异常,请检查服务器网络",
                    return_code = "TIME_OUT",
                    order_id = orderId,
                });
            }
            catch (Exception ex)
            {
                return Tools.BuildResult(new ResultInfo() { payment = "", company = "建行", return_msg = "查询内部错误", return_code = "FAIL", order_id = orderId });
            }

        }
        /// <summary>
        /// This is the PAY102 lookup by order id and QR type; no QR code is sent. POSIDs are
        /// matched by organ only, and a matched entry replaces KEY only when the entry's KEY is
        /// not empty.
        /// </summary>
        public string Serch2(string authCode, string orderId, string authType, string deviceId, string rec_organ)
        {
            try
            {
                string ticketType = string.Empty;
                string payType = "";
                // The mapping matches Pay. Any other auth type leaves QRCODETYPE empty, so it is
                // dropped from the message and the lookup rests on the order id alone.
                switch (authType)
                {
                    case "010":
                        ticketType = "1";
                        payType = "龙支付";
                        break;
                    case "001":
                        ticketType = "2";
                        payType = "微信";
                        break;
                    case "002":
                        ticketType = "3";
                        payType = "支付宝";
                        break;
                    case "005":
                        ticketType = "4";
                        payType = "银联";
                        break;
                }

                if (!string.IsNullOrEmpty(this.config.POSIDs))
                {
                    var posids = JsonConvert.DeserializeObject<List<CodeRelation>>(this.config.POSIDs);
                    var posid = posids.FirstOrDefault(x => x.Code == rec_organ);
                    if (posid != null)
                    {
                        this.config.POSID = posid.POSID;
                        if (!string.IsNullOrEmpty(posid.KEY))
                        {
                            this.config.KEY = posid.KEY;
                        }
                    }
                }
                var sourceStringDic = new Dictionary<string, string>();
                sourceStringDic.Add("MERFLAG", this.config.MERFLAG);
                sourceStringDic.Add("MERCHANTID", this.config.MERCHANTID);
                sourceStringDic.Add("POSID", this.config.POSID);
                if (this.config.MERFLAG == "2")
                {
                    sourceStringDic.Add("TERMNO1", this.config.POSID);
                    sourceStringDic.Add("TERMNO2", this.config.POSID);
                }
                sourceStringDic.Add("BRANCHID", this.config.BRANCHID);
                // As in Serch, GROUPMCH is sent raw and the outer form omits it.
                sourceStringDic.Add("GROUPMCH", this.config.GROUPMCH);
                sourceStringDic.Add("ORDERID", orderId);
                sourceStringDic.Add("QRCODETYPE", ticketType);
                sourceStringDic.Add("TXCODE", "PAY102");
                string mes = string.Join("&", sourceStringDic.Where(p => !string.IsNullOrEmpty(p.Value)).Select(p => p.Key + "=" + p.Value));
                var m = new Tools.MCipherEncryptor(config.KEY.Substring(config.KEY.Length - 30));
                var en = m.doEncrypt(mes);
                Submit.Log("CBBPay", orderId + "查询报文：" + mes);
                Submit.Log("CBBPay", orderId + "查询报文加密：" + "MERCHANTID=" + config.MERCHANTID + "&POSID=" + config.POSID + "&BRANCHID=" + config.BRANCHID + "&ccbParam=" + en);
                string result = Tools.PostMoths(config.URL, "MERCHANTID=" + config.MERCHANTID + "&POSID=" + config.POSID + "&BRANCHID=" + config.BRANCHID + "&ccbParam=" + en);
                Submit.Log("CBBPay", orderId + "查询响应：" + result);
                var json = JObject.Parse(result);
                if (string.IsNullOrEmpty(json["RESULT"].ToString()) && !string.IsNullOrEmpty(json["ERRCODE"].ToString()))
                {
                    return Tools.BuildResult(new ResultInfo() { company = "建行", return_msg = json["ERRMSG"].ToString(), return_code = "FAIL", order_id = json["ORDERID"].ToString() });
                }
                if (json["RESULT"].ToString() == "N")
                {
                    return Tools.BuildResult(new ResultInfo() { company = "建行", return_msg = json["ERRMSG"].ToString(), return_code = "FAIL", order_id = json["ORDERID"].ToString() });
                }
                if (json["RESULT"].ToString() == "Y")
                {
                    return Tools.BuildResult(new ResultInfo() { company = "建行", payment = GetPayType(payType), return_msg = "支付成功", return_code = "SUCCESS", order_id = json["ORDERID"].ToString() });
                }
                if (json["RESULT"].ToString() == "Q")
                {
                    // count is tested here before it is raised, and polling does not depend on a
                    // flag. A fresh instance therefore makes up to 11 queries with 10 waits of 3
                    // seconds, about 30 seconds. Queries made earlier through Serch on the same
                    // instance shorten this.
                    if (count <= 10)
                    {
                        count++;
                        System.Threading.Thread.Sleep(3000);
                        return Serch2(authCode, orderId, authType, deviceId, rec_organ);
                    }
                    else
                    {
                        return Tools.BuildResult(new ResultInfo() { company = "建行", return_msg = "等待支付", return_code = "USER_PAYING", order_id = json["ORDERID"].ToString() });
                    }
                }
                if (json["RESULT"].ToString() == "U")
                {

                    return Tools.BuildResult(new ResultInfo() { company = "建行", return_msg = "等待支付", return_code = "USER_PAYING", order_id = json["ORDERID"].ToString() });
                }
                return Tools.BuildResult(new ResultInfo() { company = "建行", return_msg = json["ERRMSG"].ToString(), return_code = "FAIL", order_id = json["ORDERID"].ToString() });

            }
            catch (WebException wex)
            {
                return Tools.BuildResult(new ResultInfo()
                {
                    payment = "",
                    company = "建行",
                    return_msg = "客户端网络异常,请检查服务器网络",
                    return_code = "TIME_OUT",
                    order_id = orderId,
                });
            }
            catch (Exception ex)
            {

                return Tools.BuildResult(new ResultInfo() { payment = "", company = "建行", return_msg = "查询内部错误", return_code = "FAIL", order_id = orderId });
            }

        }
        /// <summary>
        /// Sends PAY103 to cancel an order. It has no try block, so the SBTYPE refusal, a short
        /// KEY, request errors and malformed responses all reach the caller as exceptions.
        /// </summary>
        public string Cancel(string authCode, string orderId, string authType, string deviceId, string rec_orgn)
        {
            // When SBTYPE is "1", these codes are refused outright rather than handed to
            // MainSZRMB.
            if (authType == "015" || authCode.StartsWith("01"))
            {
                if (this.config.SBTYPE == "1")
                {
                    throw new Exception("银企直连数币不支持撤销");
                }
            }
            string payType = "";
            switch (authType)
            {
                case "010":
                    payType = "龙支付";
                    break;
                case "001":
                    payType = "微信";
                    break;
                case "002":
                    payType = "支付宝";
                    break;
                case "005":
                    payType = "银联";
                    break;
            }
            if (!string.IsNullOrEmpty(this.config.POSIDs))
            {
                var posids = JsonConvert.DeserializeObject<List<CodeRelation>>(this.config.POSIDs);
                // One-line form of Pay's POSIDs rule: rec_orgn when POSIDType is "0", deviceId
                // otherwise.
                var posid = posids.FirstOrDefault(x => x.Code == (this.config.POSIDType == "0" ? rec_orgn : deviceId));
                if (posid != null)
                {
                    this.config.POSID = posid.POSID;
                    if (!string.IsNullOrEmpty(posid.KEY))
                    {
                        this.config.KEY = posid.KEY;
                    }
                }
            }
            var sourceStringDic = new Dictionary<string, string>();
            sourceStringDic.Add("MERFLAG", this.config.MERFLAG);
            sourceStringDic.Add("MERCHANTID", this.config.MERCHANTID);
            sourceStringDic.Add("POSID", this.config.POSID);
            if (this.config.MERFLAG == "2")
            {
                sourceStringDic.Add("TERMNO1", this.config.POSID);
                sourceStringDic.Add("TERMNO2", this.config.POSID);
            }
            sourceStringDic.Add("BRANCHID", this.config.BRANCHID);
            sourceStringDic.Add("GROUPMCH", this.config.GROUPMCH);
            sourceStringDic.Add("ORDERID", orderId);
            sourceStringDic.Add("TXCODE", "PAY103");
            sourceStringDic.Add("QRCODE", authCode);


            string mes = string.Join("&", sourceStringDic.Where(p => !string.IsNullOrEmpty(p.Value)).Select(p => p.Key + "=" + p.Value));
            var m = new Tools.MCipherEncryptor(config.KEY.Substring(config.KEY.Length - 30));
            var en = m.doEncrypt(mes);

            Submit.Log("CBBPay", "撤销报文：" + "MERCHANTID=" + config.MERCHANTID + "&POSID=" + config.POSID + "&BRANCHID=" + config.BRANCHID + "&ccbParam=" + en);
            string result = Tools.PostMoths(config.URL, "MERCHANTID=" + config.MERCHANTID + "&POSID=" + config.POSID + "&BRANCHID=" + config.BRANCHID + "&ccbParam=" + en);
            Submit.Log("CBBPay", orderId + "撤销响应" + result);
            var json = JObject.Parse(result);
            if (string.IsNullOrEmpty(json["RESULT"].ToString()) && !string.IsNullOrEmpty(json["ERRCODE"].ToString()))
            {
                return Tools.BuildResult(new ResultInfo() { company = "建行", return_msg = json["ERRMSG"].ToString(), return_code = "FAIL", order_id = json["ORDERID"].ToString() });
            }
            if (json["RESULT"].ToString() == "N")
            {
                return Tools.BuildResult(new ResultInfo() { company = "建行", return_msg = json["ERRMSG"].ToString(), return_code = "FAIL", order_id = json["ORDERID"].ToString() });
            }
            if (json["RESULT"].ToString() == "Y")
            {
                return Tools.BuildResult(new ResultInfo() { company = "建行", payment = GetPayType(payType), return_msg = "撤销成功", return_code = "SUCCESS", order_id = json["ORDERID"].ToString() });
            }
            // Only Y succeeds. Any other RESULT, Q and U included, is FAIL with a fixed message
            // rather than ERRMSG.
            return Tools.BuildResult(new ResultInfo() { company = "建行", return_msg = "撤销失败", return_code = "FAIL", order_id = json["ORDERID"].ToString() });
        }

        /// <summary>
        /// 退款查询
        /// </summary>
        /// <param name="order_id">订单号</param>
        /// <param name="refund_id">退款流水号</param>
        /// <param name="startDate">起始日期</param>
        /// <param name="endDate">结束日期</param>
        /// <param name="page">页码</param>
        /// <returns></returns>
        public RefundQueryResult RefundQuery(string order_id, string refund_id = "", string startDate = "", string endDate = "", int page = 1)
        {
            // Fills a RefundQueryResult instead of returning a result string. Any exception,
            // whether from RefundHttp, XML parsing or field access, is caught and reported as
            // Success false with ReturnCode "ERROR" and the exception message.
            var result = new RefundQueryResult();
            try
            {
                // Empty dates default to today, so with both omitted the window is today from
                // 00:00 to 23:59, as set in TX_INFO below. Both dates are in yyyyMMdd form.
                if (string.IsNullOrEmpty(startDate))
                {
                    startDate = DateTime.Now.ToString("yyyyMMdd");
                }
                if (string.IsNullOrEmpty(endDate))
                {
                    endDate = DateTime.Now.ToString("yyyyMMdd");
                }

                XmlDocument xmlDoc = new XmlDocument();
                // The document declares GB2312 and standalone. TX is the only root; the header
                // fields, TX_INFO, SIGN_INFO and SIGNCERT are appended under it in that order.
                XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "GB2312", "yes");
                xmlDoc.AppendChild(xmldecl);
                XmlElement xmlElemRoot = xmlDoc.CreateElement("", "TX", "");
                xmlDoc.AppendChild(xmlElemRoot);
                XmlNode xml = xmlDoc.SelectSingleNode("TX");

                var dt = new Dictionary<string, string>();
                // The serial is local time in the 17-digit yyyyMMddHHmmssfff form, while Refund
                // uses the 14-digit form to the second.
                dt.Add("REQUEST_SN", DateTime.Now.ToString("yyyyMMddHHmmssfff"));
                dt.Add("CUST_ID", config.MERCHANTID);
                dt.Add("USER_ID", config.USER_ID);
                dt.Add("PASSWORD", config.PASSWORD);
                dt.Add("TX_CODE", "5W1003");
                dt.Add("LANGUAGE", "CN");
                foreach (var t in dt.Keys)
                {
                    XmlElement xmlElemChild = xmlDoc.CreateElement(t);
                    xmlElemChild.InnerText = dt[t];
                    xml.AppendChild(xmlElemChild);
                }

                XmlElement xmlElemChild1 = xmlDoc.CreateElement("TX_INFO");
                var dic = new Dictionary<string, string>();
                dic.Add("START", startDate);
                dic.Add("STARTHOUR", "00");
                dic.Add("STARTMIN", "00");
                dic.Add("END", endDate);
                dic.Add("ENDHOUR", "23");
                dic.Add("ENDMIN", "59");
                // Empty filters such as KIND, ACCOUNT, MONEY and STATUS are still written as empty
                // elements; unlike the PAY messages, nothing is dropped here.
                dic.Add("KIND", "");
                // Order id, POS code and the date window narrow the lookup. CheckRefundExists
                // matches the refund number itself in the returned list.
                dic.Add("ORDER", order_id);
                dic.Add("ACCOUNT", "");
                dic.Add("MONEY", "");
                dic.Add("NORDERBY", "2");
                dic.Add("PAGE", page.ToString());
                dic.Add("POS_CODE", config.POSID);
                dic.Add("STATUS", "");

                foreach (var t in dic.Keys)
                {
                    XmlElement xmlElemChild = xmlDoc.CreateElement(t);
                    xmlElemChild.InnerText = dic[t];
                    xmlElemChild1.AppendChild(xmlElemChild);
                }
                xml.AppendChild(xmlElemChild1);
                XmlElement xmlElemChildSign = xmlDoc.CreateElement("SIGN_INFO");
                // SIGN_INFO and SIGNCERT are sent as empty elements.
                xmlElemChildSign.InnerText = "";
                xml.AppendChild(xmlElemChildSign);
                XmlElement xmlElemChildCert = xmlDoc.CreateElement("SIGNCERT");
                xmlElemChildCert.InnerText = "";
                xml.AppendChild(xmlElemChildCert);

                string requestXML = xmlDoc.InnerXml;
                string ip = "127.0.0.1";
                // The password element is masked in the log by a non-greedy regex.
                Submit.Log("CBBPay", order_id + "---退款查询请求：" + Regex.Replace(requestXML, "<PASSWORD>.*?</PASSWORD>", "<PASSWORD>******</PASSWORD>"));
                // The host is the fixed local address and the port comes from config.Port.
                // RefundHttp throws on connection failure, and the catch below turns that into
                // ERROR.
                string responseXml = RefundHttp(ip, this.config.Port, requestXML);
                Submit.Log("CBBPay", order_id + "---退款查询响应：" + responseXml);

                xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(responseXml);
                // //TX finds a TX element anywhere in the response. Without one, the result is
                // returned with no code or message set.
                XmlNode xn = xmlDoc.SelectSingleNode("//TX");
                if (xn != null)
                {
                    result.ReturnCode = xn.SelectSingleNode("RETURN_CODE")?.InnerText ?? "";
                    result.ReturnMsg = xn.SelectSingleNode("RETURN_MSG")?.InnerText ?? "";

                    // Only "000000" sets Success. Any other code is returned with the platform's
                    // RETURN_CODE and RETURN_MSG and no list.
                    if (result.ReturnCode == "000000")
                    {
                        result.Success = true;
                        XmlNode txInfo = xn.SelectSingleNode("TX_INFO");
                        if (txInfo != null)
                        {
                            // Page numbers that are missing or not integers become 0 instead of
                            // throwing.
                            result.TotalPage = int.TryParse(txInfo.SelectSingleNode("TPAGE")?.InnerText, out int tPage) ? tPage : 0;
                            result.CurrentPage = int.TryParse(txInfo.SelectSingleNode("CUR_PAGE")?.InnerText, out int curPage) ? curPage : 0;
                            result.Notice = txInfo.SelectSingleNode("NOTICE")?.InnerText ?? "";

                            // Each LIST child of TX_INFO is one refund record. Absent fields
                            // become empty strings, so Status or RefundCode may be "".
                            XmlNodeList refundNodes = txInfo.SelectNodes("LIST");
                            if (refundNodes != null)
                            {
                                foreach (XmlNode node in refundNodes)
                                {
                                    var item = new RefundQueryItem
                                    {
                                        TranDate = node.SelectSingleNode("TRAN_DATE")?.InnerText ?? "",
                                        RefundDate = node.SelectSingleNode("REFUND_DATE")?.InnerText ?? "",
                                        OrderNumber = node.SelectSingleNode("ORDER_NUMBER")?.InnerText ?? "",
                                        RefundAccount = node.SelectSingleNode("REFUND_ACCOUNT")?.InnerText ?? "",
                                        PayAmount = node.SelectSingleNode("PAY_AMOUNT")?.InnerText ?? "",
                                        RefundAmount = node.SelectSingleNode("REFUNDEMENT_AMOUNT")?.InnerText ?? "",
                                        PosCode = node.SelectSingleNode("POS_CODE")?.InnerText ?? "",
                                        UserId = node.SelectSingleNode("USERID")?.InnerText ?? "",
                                        Status = node.SelectSingleNode("STATUS")?.InnerText ?? "",
                                        RefundCode = node.SelectSingleNode("REFUND_CODE")?.InnerText ?? "",
                                        Remark1 = node.SelectSingleNode("REM1")?.InnerText ?? "",
                                        Remark2 = node.SelectSingleNode("REM2")?.InnerText ?? "",
                                        PayMode = node.SelectSingleNode("PAY_MODE")?.InnerText ?? "",
                                        OrigAmount = node.SelectSingleNode("Orig_Amt")?.InnerText ?? "",
                                        RefundSettleAmount = node.SelectSingleNode("Txn_ClrgAmt")?.InnerText ?? "",
                                        RefundFee = node.SelectSingleNode("MrchCmsn_Amt")?.InnerText ?? "",
                                        BankSerialNo = node.SelectSingleNode("OriOvrlsttnEV_Trck_No")?.InnerText ?? "",
                                        MerchantSerialNo = node.SelectSingleNode("MsgRp_Jrnl_No")?.InnerText ?? "",
                                        CardAttrBitmap = node.SelectSingleNode("Crd_Attr_Bmp_Def_ID")?.InnerText ?? "",
                                        IssueBankNo = node.SelectSingleNode("DstCrd_IssuBnk_InsNo")?.InnerText ?? ""
                                    };
                                    result.RefundList.Add(item);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ReturnCode = "ERROR";
                result.ReturnMsg = ex.Message;
                Submit.Log("CBBPay", order_id + "---退款查询异常：" + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// 检查退款流水号是否已存在
        /// </summary>
        /// <param name="order_id">订单号</param>
        /// <param name="refund_id">退款流水号</param>
        /// <returns>true-已存在，false-不存在</returns>
        public bool CheckRefundExists(string order_id, string refund_id)
        {
            // Refund uses this as a duplicate guard. It returns true only when a matching record
            // is found and false in every other case, failures included.
            try
            {
                // 查询最近30天的退款记录
                var startDate = DateTime.Now.AddDays(-30).ToString("yyyyMMdd");
                // The end date is today, so the window covers 31 calendar days, counting both
                // ends.
                var endDate = DateTime.Now.ToString("yyyyMMdd");

                // refund_id is passed through, but the match against it is made on the list below.
                var queryResult = RefundQuery(order_id, refund_id, startDate, endDate, 1);

                if (queryResult.Success && queryResult.RefundList.Count > 0)
                {
                    // 检查是否有相同的退款流水号
                    var exists = queryResult.RefundList.FirstOrDefault(x => x.RefundCode == refund_id && (x.Status == "0" || x.Status == "成功"));
                    // A match needs the same refund number and a Status of "0" or the literal
                    // success text. Records with any other status do not count.
                    if (exists != null)
                    {
                        Submit.Log("CBBPay", order_id + "---退款查询发现已存在退款记录，退款流水号：" + refund_id + "，状态：" + exists.Status);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Submit.Log("CBBPay", order_id + "---退款查询检查异常：" + ex.Message);
                // 查询失败时不阻塞退款，继续执行
            }
            // Reached on no match, on a failed or empty query, and after an exception, so Refund
            // goes ahead in all of those cases.
            return false;
        }

        /// <summary>
        /// Sends a refund of refund_fee cents for order_id through the local XML platform and
        /// returns a result string. It has no try block: exceptions inside CheckRefundExists are
        /// caught there, but RefundHttp failures, unparsable response XML or a missing RETURN_CODE
        /// reach the caller.
        /// </summary>
        public string Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            // 0. 先查询是否已存在相同的退款流水号
            if (CheckRefundExists(order_id, refund_id))
            {
                return Tools.BuildResult(new ResultInfo()
                {
                    company = "建行",
                    return_msg = "退款失败:已发起过退款操作，请确认是否到账",
                    return_code = "FAIL",
                    order_id = order_id
                });
            }

            // The duplicate check has already run, so a match found there also blocks refunds that
            // would go to MainSZRMB.
            if (auth_type == "015" && this.config.SBTYPE == "1")
            {
                var main = new MainSZRMB(Filename);
                return main.Refund(refund_id, order_id, pay_nd, money, refund_fee, auth_type, rec_organ, rec_device, rec_man, reason);
            }
            string payType = "";
            switch (auth_type)
            {
                case "010":
                    payType = "龙支付";
                    break;
                case "001":
                    payType = "微信";
                    break;
                case "002":
                    payType = "支付宝";
                    break;
                case "005":
                    payType = "银联";
                    break;

            }
            XmlDocument xmlDoc = new XmlDocument();
            XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "GB2312", "yes");
            xmlDoc.AppendChild(xmldecl);
            XmlElement xmlElemRoot = xmlDoc.CreateElement("", "TX", "");
            xmlDoc.AppendChild(xmlElemRoot);
            XmlNode xml = xmlDoc.SelectSingleNode("TX");
            var dt = new Dictionary<string, string>();
            // The serial is local time to the second.
            dt.Add("REQUEST_SN", DateTime.Now.ToString("yyyyMMddHHmmss"));
            // A group merchant sends GROUPMCH as customer id, transaction 5W1024 and the group
            // credentials. Below, it also adds Mrch_No with the plain merchant id and posts to
            // GROUPMCHPort.
            if (!string.IsNullOrEmpty(this.config.GROUPMCH))
            {
                dt.Add("CUST_ID", this.config.GROUPMCH);
                dt.Add("TX_CODE", "5W1024");
                dt.Add("USER_ID", this.config.GROUPMCHUSER_ID);
                dt.Add("PASSWORD", this.config.GROUPMCHPASSWORD);
            }
            else
            {
                dt.Add("CUST_ID", config.MERCHANTID);
                dt.Add("TX_CODE", "5W1004");
                dt.Add("USER_ID", config.USER_ID);
                dt.Add("PASSWORD", config.PASSWORD);
            }
            dt.Add("LANGUAGE", "CN");
            foreach (var t in dt.Keys)
            {
                XmlElement xmlElemChild = xmlDoc.CreateElement(t);
                xmlElemChild.InnerText = dt[t];
                xml.AppendChild(xmlElemChild);
            }

            XmlElement xmlElemChild1 = xmlDoc.CreateElement("TX_INFO");
            dt = new Dictionary<string, string>();
            // refund_fee, not money, is divided as a decimal, so 1234 becomes 12.34.
            dt.Add("MONEY", (Convert.ToDecimal(refund_fee) / 100).ToString());
            dt.Add("ORDER", order_id);
            dt.Add("REFUND_CODE", refund_id);
            if (!string.IsNullOrEmpty(this.config.GROUPMCH))
            {
                dt.Add("Mrch_No", config.MERCHANTID);
            }
            foreach (var t in dt.Keys)
            {
                XmlElement xmlElemChild = xmlDoc.CreateElement(t);
                xmlElemChild.InnerText = dt[t];
                xmlElemChild1.AppendChild(xmlElemChild);
            }
            xml.AppendChild(xmlElemChild1);
            xmlElemChild1 = xmlDoc.CreateElement("SIGN_INFO");
            xmlElemChild1.InnerText = "";
            xml.AppendChild(xmlElemChild1);
            xmlElemChild1 = xmlDoc.CreateElement("SIGNCERT");
            xmlElemChild1.InnerText = "";
            xml.AppendChild(xmlElemChild1);
            //非银企直连
            string requestXML = xmlDoc.InnerXml;
            string ip = "127.0.0.1";
            // The password is masked only in the logged copy.
            Submit.Log("CBBPay", order_id + "---退款请求：" + Regex.Replace(requestXML, "<PASSWORD>.*?</PASSWORD>", "<PASSWORD>******</PASSWORD>"));
            string responseXml = "";
            if (!string.IsNullOrEmpty(this.config.GROUPMCH))
            {
                responseXml = RefundHttp(ip, this.config.GROUPMCHPort, requestXML);
            }
            else
            {
                responseXml = RefundHttp(ip, this.config.Port, requestXML);
            }
            xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(responseXml);
            XmlNode xn = xmlDoc.SelectSingleNode("//TX");
            if (xn != null)
            {
                // RETURN_CODE must exist under TX. If it is missing, InnerText throws, and with no
                // try here the exception reaches the caller.
                string returnCode = xn.SelectSingleNode("RETURN_CODE").InnerText;
                if (returnCode == "000000")
                {
                    return Tools.BuildResult(new ResultInfo() { company = "建行", payment = GetPayType(payType), return_msg = "退款成功", return_code = "SUCCESS", order_id = order_id });
                }
                else
                {
                    var returnMsg = xn.SelectSingleNode("RETURN_MSG")?.InnerText;
                    // The raw response is logged only on the failure paths; a success returns
                    // without logging it.
                    Submit.Log("CBBPay", order_id + "---退款响应：" + responseXml);
                    // For this return code and a refund number over 30 characters, the length is
                    // appended to the message, so a 32-character refund_id yields a message ending
                    // in the length 32.
                    if (returnCode == "0130Z1101003" && refund_id.Length > 30)
                    {
                        return Tools.BuildResult(new ResultInfo() { company = "建行", return_msg = string.Format("退款失败,{0}(退款单号长度:{1})", returnMsg, refund_id.Length), return_code = "FAIL", order_id = order_id });
                    }
                    return Tools.BuildResult(new ResultInfo() { company = "建行", return_msg = "退款失败," + returnMsg, return_code = "FAIL", order_id = order_id });
                }
            }
            // Reached when the response has no TX element.
            Submit.Log("CBBPay", order_id + "---退款响应：" + responseXml);
            return Tools.BuildResult(new ResultInfo() { company = "建行", return_msg = "退款失败", return_code = "FAIL", order_id = order_id });
        }

        public static string RefundHttp(string urlStr, string port, string requestXml)
        {
            try
            {
                string postData = "requestXml=" + requestXml;
                string url = string.Format("http://{0}:{1}", urlStr, port);
                System.Net.HttpWebRequest httpWebRequest = null;
                httpWebRequest = (HttpWebRequest)WebRequest.Create(url);

                int timeOut = 20;
                try
                {
                    timeOut = int.Parse(System.Configuration.ConfigurationManager.AppSettings.Get("TimeOut"));
                }
                catch
                {
                }
                httpWebRequest.Timeout = timeOut * 1000;
                httpWebRequest.Method = "POST";
                httpWebRequest.Timeout = 20000;
                httpWebRequest.ContentType = "text/xml";
                byte[] bytesToPost = Encoding.UTF8.GetBytes(postData);
                httpWebRequest.ContentLength = bytesToPost.Length;
                var streamWriter = httpWebRequest.GetRequestStream();
                streamWriter.Write(bytesToPost, 0, bytesToPost.Length);
                streamWriter.Close();
                HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();

                // The reply is decoded as GB2312 whatever charset the response declares.
                StreamReader responseStream = new StreamReader(httpWebResponse.GetResponseStream(), Encoding.GetEncoding("GB2312"));
                return responseStream.ReadToEnd().Trim();
            }
            catch (WebException webError)
            {
                throw new Exception("无法链接到建行外联客户端平台,请检查外联平台是否启动");
            }
            catch (Exception ex)
            {

                throw ex;
            }

        }

        /// <summary>
        /// Maps the channel label onto the payment field according to isacronym. "0" gives one
        /// fixed label whatever the channel, "1" returns the label as passed, and "2" prefixes it
        /// with the company label. Any other value, null included, is returned itself as the label.
        /// With "1" and an unmapped auth type, the result is an empty string.
        /// </summary>
        private string GetPayType(string payType)
        {
            string payName = "";
            if (this.config.isacronym == "0")
            {
                payName = "龙支付";
            }
            else
            {
                if (this.config.isacronym == "1")
                {
                    return payType;
                }
                else if (this.config.isacronym == "2")
                {
                    return "建行" + payType;
                }
                else
                {
                    return this.config.isacronym;
                }
            }
            return payName;
        }
    }
}
