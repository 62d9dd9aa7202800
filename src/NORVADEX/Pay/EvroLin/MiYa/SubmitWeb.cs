/*
 * Builds signed XML requests for a payment gateway, posts them to a configured URL and turns each
 * reply into a WU_ROOT/HEAD/BODY/RETURN_DATA document for the caller. The constructor reads
 * account, key, URL and option values from an encrypted config file. Pay, Pay_H, Inquire, Refund
 * and Cancel each resolve the store's account and key from the optional store mapping. Each then
 * fills a dictionary of A header fields (A6 selects the operation) and B data fields, signs it
 * with MiYaTools.GetSign, adds the signature as A8, and wraps request and data elements in one xml
 * root. Pay hands auth type "016" to Pay_H, and both poll Inquire while the gateway reports
 * PAYWAIT; reply fields C1 to C23 become return codes, amounts, JSON detail strings and a payment
 * label from GetPayType.
 */
using Common;
using Common.Enums;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Utils;

namespace NORVADEX.Pay.EvroLin.MiYa
{
    /// <summary>
    /// One instance holds the settings loaded by the constructor, but every operation may overwrite
    /// the account and key fields, so state changes between calls on the same instance.
    /// </summary>
    public class SubmitWeb
    {
        #region 构造方法
        /// <summary>
        /// Sent as A2. Set from the required ReceivablesAccount config element and replaced by the
        /// matching CodeRelation entry whenever the store mapping is active.
        /// </summary>
        private string ReceivablesAccount;
        /// <summary>
        /// Key handed to MiYaTools.GetSign together with the sign dictionary; it follows the same
        /// replacement rule as ReceivablesAccount.
        /// </summary>
        private string appsecret;

        /// <summary>
        /// Store mapping matched by CodeRelation.Code against the store argument. The constructor
        /// replaces this empty list with null when openidkey is missing or empty; it stays empty
        /// only if decryption fails. Lookup runs only when the list is non-empty and its first
        /// entry has a Code, so a first entry without a Code turns lookup off for every store.
        /// </summary>
        List<CodeRelation> codeRelations = new List<CodeRelation>();

        #region 是否上传商品 
        /// <summary>
        /// Defaults to "1" when the element is missing. With "1", Pay adds B5 whenever goods_info
        /// is not exactly "[]", even if no listed goods matched; Pay_H does not read this field.
        /// </summary>
        private string _isupload;//是否上传全部商品
        string openId;
        /// <summary>
        /// Defaults to "1" when missing, empty or only whitespace after the null check; it is null
        /// only if the constructor returned early. GetPayType returns any value other than 0, 1 or
        /// 2 as the payment label itself.
        /// </summary>
        private string isacronym;  //0未备注 1 只备注支付缩写 2只备注渠道缩写  3自定义缩写
        /// <summary>
        /// Comma-separated goods ids from the Gds element; when non-empty, Pay uses it in place of
        /// pr.ActGoods. Pay_H always uses pr.ActGoods.
        /// </summary>
        private string migds;
        /// <summary>
        /// Endpoint for every Post; it keeps "" if the url element is missing or decryption fails.
        /// </summary>
        string url = "";
        /// <summary>
        /// If decryption throws, the constructor returns with account and key null and url empty,
        /// and later calls run with those values. After a successful decrypt, a missing
        /// ReceivablesAccount or appsecret element throws NullReferenceException because both are
        /// read without a null check, while the other elements fall back to defaults.
        /// </summary>
        public SubmitWeb(string filename)
        {
            XElement root = null;
            try
            {
                // The decryption key is the value returned by GetMacAddress(); any exception here
                // is swallowed and ends the constructor.
                root = FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
            }
            catch (Exception)
            {
                return;
            }
            ReceivablesAccount = root.Element("ReceivablesAccount").Value.Trim();
            _isupload = root.Element("isupload") != null ? root.Element("isupload").Value.Trim() : "1";
            url = root.Element("url") != null ? root.Element("url").Value.Trim() : url;
            appsecret = root.Element("appsecret").Value.Trim();
            // openidkey must hold a JSON array of CodeRelation objects; invalid JSON throws out of
            // the constructor because this line is outside the try block.
            codeRelations = root.Element("openidkey") != null && !string.IsNullOrEmpty(root.Element("openidkey").Value) ? JsonConvert.DeserializeObject<List<CodeRelation>>(root.Element("openidkey").Value.Trim()) : null;
            isacronym = string.IsNullOrEmpty(root.Element("isacronym")?.Value) ? "1" : root.Element("isacronym")?.Value.Trim();
            migds = root.Element("Gds") != null ? root.Element("Gds").Value.Trim() : "";
        }
        #endregion

        /// <summary>
        /// 支付
        /// </summary>
        /// <param name="auth_type"></param>
        /// <param name="order_id"></param>
        /// <param name="subject"></param>
        /// <param name="money">金额  以元为单位</param>
        /// <param name="discountableMoney">可优惠金额 元为单位</param>
        /// <param name="auth_code"></param>
        /// <param name="rec_organ"></param>
        /// <param name="rec_device"></param>
        /// <param name="rec_man"></param>
        /// <param name="goods_info"></param>
        /// <param name="erpid"></param>
        /// <returns></returns>
        public XDocument Pay(string auth_type, string order_id, string subject, int money, int discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, string erpid, ref PayRecord.PayRecord pr)
        {

            // Auth type "016" leaves before any mapping or goods work here; Pay_H repeats the
            // store lookup itself and receives erpid as the key for decoding auth_code.
            if (auth_type == "016")
            {
                return Pay_H(order_id, subject, money, discountableMoney, auth_code, rec_organ, rec_device, rec_man, goods_info, erpid, ref pr);
            }
            // When the mapping is active, an unmatched rec_organ throws instead of falling back to
            // the config account, and a match overwrites both instance fields for this call and
            // any later one.
            if (codeRelations != null && codeRelations.Count > 0 && codeRelations.FirstOrDefault().Code != null)
            {
                CodeRelation codeRelation = codeRelations.FirstOrDefault(x => x.Code == rec_organ);
                if (codeRelation == null)
                {
                    throw new Exception("当前门店未匹配到账户,请检查");
                }
                ReceivablesAccount = codeRelation.ReceivablesAccount;
                appsecret = codeRelation.appsecret;
            }
            Dictionary<string, string> signParams = new Dictionary<string, string>();
            Dictionary<string, string> requestParams = new Dictionary<string, string>();
            Dictionary<string, string> dataParams = new Dictionary<string, string>();
            // A1 to A7 form the common header. A6 is the operation code: "A" here, "H" in Pay_H,
            // "B" in Inquire, "C" in Refund and "E" in Cancel.
            signParams.Add("A1", "A");
            signParams.Add("A2", ReceivablesAccount);
            signParams.Add("A3", rec_organ);
            signParams.Add("A4", rec_device);
            signParams.Add("A5", rec_man);
            signParams.Add("A6", "A");
            signParams.Add("A7", "1.5");
            // requestParams is the same dictionary object as signParams, not a copy. The B fields and A8 added
            // later through signParams therefore also appear inside the request element.
            requestParams = signParams;

            var postGoods = new List<Common.PostGoods>();
            var actGoods = string.IsNullOrEmpty(migds) ? pr.ActGoods : migds;
            // Isup also fills postGoods through its ref argument; the result is forced true when
            // _isupload is "1".
            var isup = new Common.GoodSHelper().Isup(goods_info, actGoods, ref postGoods) || _isupload == "1";
            var good = string.Empty;
            List<MiyPostGood> goods = new List<MiyPostGood>();
            // Keeps only postGoods whose goods_id appears in actGoods. Example: actGoods "G1,G3"
            // with postGoods G1, G2 and G3 yields goods G1 and G3 and sets isup true; no match
            // leaves goods empty and isup unchanged.
            if (!string.IsNullOrEmpty(actGoods) && postGoods != null && postGoods.Count > 0)
            {
                List<string> values = actGoods.Split(',').ToList();
                if (values != null && values.Count > 0)
                {
                    foreach (var item in postGoods)
                    {
                        if (values.Exists(i => i == item.goods_id))
                        {
                            isup = true;
                            goods.Add(new MiyPostGood
                            {
                                goodsId = item.goods_id,
                                goodsName = item.goods_name,
                                price = item.price.ToString(),
                                quantity = Convert.ToInt32(item.quantity * 1000 / 1000)
                            });
                        }
                    }
                    if (goods.Count > 0)
                    {
                        good = JsonConvert.SerializeObject(goods);

                    }
                }
            }
            #region 是否上送优惠商品
            // B1 order id, B2 auth code, B3 subject and B4 money go into both dictionaries, so the
            // data element carries the same values that were signed.
            signParams.Add("B1", order_id);
            signParams.Add("B2", auth_code);
            signParams.Add("B3", subject);
            signParams.Add("B4", money.ToString());
            // B5 needs upload enabled and goods_info other than the literal "[]". If goods is
            // empty it is still sent, as "[]", the serialization of an empty list.
            if (isup || _isupload == "1")
            {
                if (goods_info != "[]")
                {
                    signParams.Add("B5", Newtonsoft.Json.JsonConvert.SerializeObject(goods));
                }
            }
            dataParams.Add("B1", order_id);
            dataParams.Add("B2", auth_code);
            dataParams.Add("B3", subject);
            dataParams.Add("B4", money.ToString());
            if (isup || _isupload == "1")
            {
                if (goods_info != "[]")
                {
                    dataParams.Add("B5", Newtonsoft.Json.JsonConvert.SerializeObject(goods));
                }
            }

            #endregion
            MiYaTools tool = new MiYaTools();
            // The signature covers every entry in signParams, both A and B fields. It is computed before
            // A8 exists, so the signature never signs itself.
            string signStr = tool.GetSign(signParams, appsecret);
            requestParams.Add("A8", signStr);
            // ToXml builds one element per dictionary under the given name; the two are joined
            // under a single xml root with a UTF-8 declaration.
            string requestXml = tool.ToXml(requestParams, "request");
            string dataXml = tool.ToXml(dataParams, "data");
            string sendstr = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><xml>" + requestXml + dataXml + "</xml>";
            NoPay.Submit.Log("QQPayDegParamsSign", "request：" + sendstr);
            // A null or empty reply does not throw; it becomes a SYSTEM_ERROR document below.
            string result = tool.Post(url, sendstr);
            NoPay.Submit.Log("QQPayDegParamsSign", result);
            // Every outcome uses this same shell, with the result fields added to
            // BODY/RETURN_DATA.
            XDocument xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement body = new XElement("RETURN_DATA");
            xDoc.Root.Add(new XElement("BODY", body));
            #region NEWPAYEND
            if (string.IsNullOrEmpty(result))
            {
                body.Add(new XElement("return_code", "SYSTEM_ERROR"));
                body.Add(new XElement("MESSAGE", "获得支付结果失败"));
                return xDoc;
            }
            // The reply must be well-formed XML with C1 and C2; otherwise XDocument.Parse or the
            // element access throws to the caller.
            var pay = XDocument.Parse(result).Root;
            if (pay.Element("C1").Value.Trim() != "SUCCESS")
            {
                // The ?. access turns a missing C3 or C4 into an empty element instead of an
                // exception.
                body.Add(new XElement("return_code", pay.Element("C3")?.Value.Trim()));
                body.Add(new XElement("MESSAGE", pay.Element("C4")?.Value.Trim()));
                return xDoc;
            }
            string tradeState = pay.Element("C2").Value.Trim();
            if (tradeState != "PAYSUCCESS")
            {
                if (tradeState == "PAYWAIT")
                {
                    PayRecord.QueryRecord queryRecord = new PayRecord.QueryRecord();
                    // Polls Inquire up to 12 times and sleeps 5000 ms after each reply that still
                    // shows PAYWAIT, so the calling thread can block about 60 seconds plus request
                    // time. The first reply without that text is returned as is, so a paid order
                    // comes back in Inquire's layout rather than the one built below.
                    for (int i = 0; i < 12; i++)
                    {
                        XDocument queryresults = Inquire(string.Empty, order_id, string.Empty, rec_organ, ref queryRecord);
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(queryresults.ToString());
                        // The text is searched anywhere in the query XML, including MESSAGE, not
                        // just result_code.
                        if (doc.InnerXml.IndexOf("PAYWAIT") != -1)
                        {
                            System.Threading.Thread.Sleep(5000);
                        }
                        else
                        {
                            return queryresults;
                        }
                    }
                }
                // Reached for other trade states or after all 12 waits; the codes go under
                // result_code, not return_code, and come from the original pay reply.
                body.Add(new XElement("result_code", pay.Element("C3")?.Value.Trim()));
                body.Add(new XElement("MESSAGE", pay.Element("C4")?.Value.Trim()));
                return xDoc;
            }
            // A success reply must contain C6, C7, C8 and C10; a missing one throws
            // NullReferenceException instead of producing an error document.
            body.Add(new XElement("return_code", "SUCCESS"));
            body.Add(new XElement("MESSAGE", ""));
            body.Add(new XElement("order_id", order_id));
            //平台流水
            body.Add(new XElement("pay_nd", pay.Element("C6").Value.Trim()));
            //币种
            body.Add(new XElement("money_type", "CNY"));
            //金额
            body.Add(new XElement("money", pay.Element("C7").Value.Trim()));
            //现金金额通道优惠活动金额平台优惠活动金额
            //C10   [1960]|[0.8][0][0]     [现金]|[渠道活动优惠]|[平台活动优惠]
            string[] arr = pay.Element("C10")?.Value.Trim().Split('|');
            // Only the first C10 part loses a leading "["; the second and third go straight to
            // double.Parse, which uses the current culture and throws on brackets or text. Fewer
            // than three parts throw IndexOutOfRangeException. Example: "19.6|0|0.8" gives cash
            // 1960, code 1 money 80 and code 2 money 0.
            string detail = "";
            // C10 holds cash | channel discount | platform discount. Each part is multiplied by 100
            // and rounded, as in Inquire. For example, "0.8" gives 80.
            detail = detail + "{\"0\" : { \"type\" : 0, \"code\" : \"0\", \"name\" : \"现金\", \"money\" : " + ((int)Math.Round(double.Parse(arr[0].TrimStart('[')) * 100)).ToString("F0") + " }";
            // Code 1 takes the third C10 part and code 2 the second; Inquire keeps the same parts
            // under the opposite codes with type values 1 to 3, so codes are not comparable
            // between the two layouts.
            detail = detail + ",\"1\" : { \"type\" : 1, \"code\" : \"1\", \"name\" : \"平台补贴金额\", \"money\" : " + ((int)Math.Round(double.Parse(arr[2]) * 100)).ToString("F0") + "  }";
            // Math.Round rounds halves to even, so 0.125 becomes 12, not 13.
            detail = detail + ",\"2\" : { \"type\" : 2, \"code\" : \"2\", \"name\" : \"商户补贴金额\", \"money\" : " + ((int)Math.Round(double.Parse(arr[1]) * 100)).ToString("F0") + "  }";
            // detail is never empty at this point, so the outer closing brace is always appended.
            if (string.Empty != detail)
            {
                detail += "}";
            }
            body.Add(new XElement("pay_detail", detail));
            //商品优惠
            string goodDetail = string.Empty;
            // C23 is an optional JSON array of discounted goods; a missing element, invalid JSON
            // or a null result all leave pay_goods_detail empty.
            var goodMsg = pay.Element("C23") == null ? "" : pay.Element("C23")?.Value.Trim();
            if (!string.IsNullOrEmpty(goodMsg))
            {
                List<DiscountGood> discountGoods = new List<DiscountGood>();
                try
                {
                    discountGoods = JsonConvert.DeserializeObject<List<DiscountGood>>(goodMsg);
                    if (discountGoods == null)
                    {
                        discountGoods = new List<DiscountGood>();
                    }
                }
                catch (Exception)
                {
                    discountGoods = new List<DiscountGood>();
                }
                int count = 1;
                foreach (var item in discountGoods)
                {
                    // Entries are keyed "1", "2" and so on, built by string concatenation with
                    // discount_amount written unquoted.
                    goodDetail = goodDetail + "\"" + count + "\" : {\"code\" : \"" + item.goods_id + "\", \"name\" : \"" + item.goods_name + "\", \"discount_amount\" :" + item.discount_amount + ", \"voucher_id\" : \"" + item.voucher_id + "\" }, ";
                    count++;
                }

            }
            if (string.Empty != goodDetail)
            {
                // Drops the trailing ", " and wraps the entries, so two items give {"1" : {...},
                // "2" : {...}}.
                goodDetail = "{" + goodDetail.TrimEnd(',', ' ') + "}";
            }
            body.Add(new XElement("pay_goods_detail", goodDetail));
            body.Add(new XElement("pay_info", ""));
            //微信为"微信";支付宝为"支付宝";京东为"京东" ; QQ钱包为"QQ钱包",中间用逗号分割，如：微信,支付宝
            body.Add(new XElement("payment", GetPayType(pay.Element("C8").Value)));
            return xDoc;
            #endregion
        }
        /// <summary>
        /// Base64 of the bytes from Encoding.Default, whose code page depends on the runtime and
        /// system settings, so non-ASCII input can produce different bytes on different setups.
        /// </summary>
        private static string EncryptBase64(string encryptStr)
        {
            return Convert.ToBase64String(Encoding.Default.GetBytes(encryptStr));
        }

        /// <summary>
        /// Treats the last character as a check digit and compares it with GetENAChkCode over the
        /// rest. Null or one-character codes, a non-digit last character and any exception all
        /// return false. Example: "123457" passes because GetENAChkCode("12345") is 7.
        /// </summary>
        public static bool ChkENACode(string code)
        {
            try
            {
                if (string.IsNullOrEmpty(code) || code.Length < 2)
                {
                    return false;
                }
                var chkCode = GetENAChkCode(code.Substring(0, code.Length - 1));
                string str = code.Substring(code.Length - 1, 1);
                int num = 0;
                if (!int.TryParse(str, out num))
                {
                    return false;
                }
                return chkCode == num;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Mod-10 check digit counted from the right: odd positions weigh 3, even positions 1, and
        /// the result is 10 minus the sum's remainder, with 10 turned into 0. Example "12345": odd
        /// 5+3+1 = 9, even 4+2 = 6, 6 + 27 = 33, remainder 3, digit 7.
        /// </summary>
        public static int GetENAChkCode(string code)
        {
            try
            {
                int evenSum = 0, oddSum = 0;
                for (int i = 1; i <= code.Length; i++)
                {
                    int j;
                    // Non-digit characters add nothing but still take a position, so they shift
                    // the weights of the digits to their left.
                    if (int.TryParse(code[code.Length - i].ToString(), out j))
                    {
                        if (i % 2 == 0)
                        {
                            evenSum += j;
                        }
                        else
                        {
                            oddSum += j;
                        }
                    }
                }
                int remainder = (evenSum + (oddSum * 3)) % 10;
                var checkcode = (10 - remainder);
                if (checkcode == 10)
                {
                    checkcode = 0;
                }
                return checkcode;
            }
            catch (Exception)
            {
                // A null code throws on Length and yields 0, the same result an empty code gets
                // from the arithmetic.
                return 0;
            }
        }
        /// <summary>
        /// Reads all but the last 13 characters as a number, subtracts the next 10 characters as a
        /// second number and ignores the final 3. Example: "123456789" + "0000000089" + "999" gives
        /// 123456789 - 89 = 123456700; with erpCode "12" the result is "3456700". A code shorter
        /// than 13 characters, non-numeric parts or an erpCode longer than the result all end in
        /// one exception carrying the code.
        /// </summary>
        public static string WkqErpDecryption(string erpCode, string code)
        {
            try
            {
                string iso = code.Substring(0, code.Length - 13);
                decimal num = Convert.ToDecimal(iso);//金额
                decimal chk = Convert.ToDecimal(code.Substring(code.Length - 13, 10));//校验
                decimal difference = num - chk;
                // The result is padded with zeros back to the length of iso.
                return difference.ToString().PadLeft(iso.Length, '0').Substring(erpCode.Length);
            }
            catch (Exception)
            {
                throw new Exception($"扫码格式不正确,{code}");
            }
        }
        /// <summary>
        /// Used for auth type "016": auth_code is decoded with WkqErpDecryption using the erpid
        /// passed in as cpnid, Base64-encoded and sent as B2 with A6 "H". Unlike Pay, goods come
        /// only from pr.ActGoods, _isupload is not read, B5 is always present and empty when
        /// nothing matched, the B fields are removed from the request element after signing, and
        /// messages go under return_msg instead of MESSAGE.
        /// </summary>
        private XDocument Pay_H(string order_id, string subject, int money, int discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, string cpnid, ref PayRecord.PayRecord pr)
        {
            // A code that does not fit WkqErpDecryption's layout throws here, before any request
            // is sent.
            auth_code = WkqErpDecryption(cpnid, auth_code);//解密
            NoPay.Submit.Log("QQPayDegParamsSign", $"{order_id}-支付请求解密卡号");
            auth_code = EncryptBase64(auth_code);//base64加密
            // As in the other methods, store matching only applies when the first mapping entry
            // has a Code.
            if (codeRelations != null && codeRelations.Count > 0 && codeRelations.FirstOrDefault().Code != null)
            {
                CodeRelation codeRelation = codeRelations.FirstOrDefault(x => x.Code == rec_organ);
                if (codeRelation == null)
                {
                    throw new Exception("当前门店未匹配到账户,请检查");
                }
                ReceivablesAccount = codeRelation.ReceivablesAccount;
                appsecret = codeRelation.appsecret;
            }
            Dictionary<string, string> signParams = new Dictionary<string, string>();
            Dictionary<string, string> requestParams = new Dictionary<string, string>();
            Dictionary<string, string> dataParams = new Dictionary<string, string>();
            // goods_info must be valid JSON for a PostGood list; otherwise this throws before the
            // request is built.
            List<PostGood> goodsInfoList = JsonConvert.DeserializeObject<List<PostGood>>(goods_info);

            var postGoods = new List<Common.PostGoods>();
            var actGoods = pr.ActGoods;
            var isup = new Common.GoodSHelper().Isup(goods_info, actGoods, ref postGoods);
            var good = string.Empty;
            List<MiyPostGood> goods = new List<MiyPostGood>();
            if (!string.IsNullOrEmpty(actGoods) && postGoods != null && postGoods.Count > 0)
            {
                List<string> values = actGoods.Split(',').ToList();
                if (values != null && values.Count > 0)
                {
                    foreach (var item in postGoods)
                    {
                        if (values.Exists(i => i == item.goods_id))
                        {
                            isup = true;
                            goods.Add(new MiyPostGood
                            {
                                goodsId = item.goods_id,
                                goodsName = item.goods_name,
                                price = item.price.ToString(),
                                quantity = Convert.ToInt32(item.quantity * 1000 / 1000)
                            });
                            break;
                        }

                    }
                    if (goods.Count > 0)
                    {
                        good = JsonConvert.SerializeObject(goods);
                    }
                }
            }


            signParams.Add("A1", "A");
            signParams.Add("A2", ReceivablesAccount);
            signParams.Add("A3", rec_organ);
            signParams.Add("A4", rec_device);

            signParams.Add("A5", rec_man);
            signParams.Add("A6", "H");
            signParams.Add("A7", "1.5");
            requestParams = signParams;
            signParams.Add("B1", order_id);
            signParams.Add("B2", auth_code);
            signParams.Add("B3", subject);
            signParams.Add("B4", money.ToString());
            signParams.Add("B5", isup ? good : "");
            dataParams.Add("B1", order_id);
            dataParams.Add("B2", auth_code);
            dataParams.Add("B3", subject);
            dataParams.Add("B4", money.ToString());
            dataParams.Add("B5", isup ? good : "");
            MiYaTools tool = new MiYaTools();
            // Signed while B1 to B5 are still in the dictionary, so the signature covers the data
            // fields even though they leave the request element next.
            string signStr = tool.GetSign(signParams, appsecret);
            // requestParams aliases signParams, so the B fields are removed after signing. This leaves only the A
            // fields and A8 in the request element.
            requestParams.Remove("B1");
            requestParams.Remove("B2");
            requestParams.Remove("B3");
            requestParams.Remove("B4");
            requestParams.Remove("B5");
            requestParams.Add("A8", signStr);
            string requestXml = tool.ToXml(requestParams, "request");
            string dataXml = tool.ToXml(dataParams, "data");
            string sendstr = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><xml>" + requestXml + dataXml + "</xml>";
            NoPay.Submit.Log("QQPayDegParamsSign", $"{order_id}-支付请求" + requestXml);
            string result = tool.Post(url, sendstr);
            NoPay.Submit.Log("QQPayDegParamsSign", $"{order_id}-支付响应" + result);
            XDocument xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement body = new XElement("RETURN_DATA");
            xDoc.Root.Add(new XElement("BODY", body));
            #region NEWPAYEND
            if (string.IsNullOrEmpty(result))
            {
                body.Add(new XElement("return_code", "SYSTEM_ERROR"));
                body.Add(new XElement("return_msg", "获得支付结果失败"));
                return xDoc;
            }
            var pay = XDocument.Parse(result).Root;
            // Unlike Pay, C3 and C4 are read without null checks, so a failure reply lacking them
            // throws NullReferenceException.
            if (pay.Element("C1").Value.Trim() != "SUCCESS")
            {
                body.Add(new XElement("return_code", pay.Element("C3").Value.Trim()));
                body.Add(new XElement("return_msg", pay.Element("C4").Value.Trim()));
                return xDoc;
            }
            string tradeState = pay.Element("C2").Value.Trim();
            if (tradeState != "PAYSUCCESS")
            {
                if (tradeState == "PAYWAIT")
                {
                    PayRecord.QueryRecord queryRecord = new PayRecord.QueryRecord();
                    // Same 12 tries with 5000 ms waits as in Pay; a finished query is returned in
                    // Inquire's layout, which uses MESSAGE rather than return_msg.
                    for (int i = 0; i < 12; i++)
                    {
                        XDocument queryresults = Inquire(string.Empty, order_id, string.Empty, rec_organ, ref queryRecord);
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(queryresults.ToString());
                        if (doc.InnerXml.IndexOf("PAYWAIT") != -1)
                        {
                            System.Threading.Thread.Sleep(5000);
                        }
                        else
                        {
                            return queryresults;
                        }
                    }
                }
                body.Add(new XElement("result_code", pay.Element("C3").Value.Trim()));
                body.Add(new XElement("return_msg", pay.Element("C4").Value.Trim()));
                return xDoc;
            }
            body.Add(new XElement("return_code", "SUCCESS"));
            body.Add(new XElement("return_msg", ""));
            body.Add(new XElement("order_id", order_id));
            //平台流水
            body.Add(new XElement("pay_nd", pay.Element("C6").Value.Trim()));
            //币种
            body.Add(new XElement("money_type", "CNY"));
            //金额
            body.Add(new XElement("money", pay.Element("C7").Value.Trim()));
            //现金金额通道优惠活动金额平台优惠活动金额
            //C10   [1960]|[0.8][0][0]     [现金]|[渠道活动优惠]|[平台活动优惠]
            string[] arr = pay.Element("C10").Value.Trim().Split('|');
            // Same C10 handling as Pay: the first part loses its "[", the third part goes under
            // code 1 and the second under code 2, each multiplied by 100 and rounded.
            string detail = "";
            detail = detail + "{\"0\" : { \"type\" : 0, \"code\" : \"0\", \"name\" : \"现金\", \"money\" : " + ((int)Math.Round(double.Parse(arr[0].TrimStart('[')) * 100)).ToString("F0") + " }";
            detail = detail + ",\"1\" : { \"type\" : 1, \"code\" : \"1\", \"name\" : \"平台补贴金额\", \"money\" : " + ((int)Math.Round(double.Parse(arr[2]) * 100)).ToString("F0") + "  }";
            detail = detail + ",\"2\" : { \"type\" : 2, \"code\" : \"2\", \"name\" : \"商户补贴金额\", \"money\" : " + ((int)Math.Round(double.Parse(arr[1]) * 100)).ToString("F0") + "  }";
            if (string.Empty != detail)
            {
                detail += "}";
            }
            body.Add(new XElement("pay_detail", detail));
            //商品优惠
            string goodDetail = string.Empty;
            var goodMsg = pay.Element("C23") == null ? "" : pay.Element("C23")?.Value.Trim();
            if (!string.IsNullOrEmpty(goodMsg))
            {
                List<DiscountGood> discountGoods = new List<DiscountGood>();
                try
                {
                    discountGoods = JsonConvert.DeserializeObject<List<DiscountGood>>(goodMsg);
                    if (discountGoods == null)
                    {
                        discountGoods = new List<DiscountGood>();
                    }
                }
                catch (Exception)
                {
                    discountGoods = new List<DiscountGood>();
                }
                int count = 1;
                foreach (var item in discountGoods)
                {
                    goodDetail = goodDetail + "\"" + count + "\" : {\"code\" : \"" + item.goods_id + "\", \"name\" : \"" + item.goods_name + "\", \"discount_amount\" :" + item.discount_amount + ", \"voucher_id\" : \"" + item.voucher_id + "\" }, ";
                    count++;
                }

            }
            if (string.Empty != goodDetail)
            {
                goodDetail = "{" + goodDetail.TrimEnd(',', ' ') + "}";
            }
            body.Add(new XElement("pay_goods_detail", goodDetail));
            body.Add(new XElement("pay_info", ""));
            body.Add(new XElement("payment", GetPayType(pay.Element("C8").Value)));
            return xDoc;
            #endregion
        }
        /// <summary>
        /// Queries an order with A6 "B" and only B1 in the data element; auth_type and pay_nd are
        /// not sent. Apart from the returned document, its only effect on pr is setting Stt to
        /// SUCCESS_FAIL for trade states other than PAYSUCCESS and PAYWAIT. Pay and Pay_H call it
        /// with a new QueryRecord while polling.
        /// </summary>
        public XDocument Inquire(string auth_type, string order_id, string pay_nd, string rec_organ, ref PayRecord.QueryRecord pr)
        {
            if (codeRelations != null && codeRelations.Count > 0 && codeRelations.FirstOrDefault().Code != null)
            {
                CodeRelation codeRelation = codeRelations.FirstOrDefault(x => x.Code == rec_organ);
                if (codeRelation == null)
                {
                    throw new Exception("当前门店未匹配到账户,请检查");
                }
                ReceivablesAccount = codeRelation.ReceivablesAccount;
                appsecret = codeRelation.appsecret;
            }
            Dictionary<string, string> signParams = new Dictionary<string, string>();
            Dictionary<string, string> requestParams = new Dictionary<string, string>();
            Dictionary<string, string> dataParams = new Dictionary<string, string>();
            signParams.Add("A1", "A");
            signParams.Add("A2", ReceivablesAccount);
            signParams.Add("A3", rec_organ);
            signParams.Add("A4", rec_organ);
            signParams.Add("A5", rec_organ);
            signParams.Add("A6", "B");
            signParams.Add("A7", "1.5");
            requestParams = signParams;
            signParams.Add("B1", order_id);
            dataParams.Add("B1", order_id);
            MiYaTools tool = new MiYaTools();
            // Signed with B1 included, then B1 is removed so the request element holds only A1 to
            // A8.
            string signStr = tool.GetSign(signParams, appsecret);
            requestParams.Remove("B1");
            requestParams.Add("A8", signStr);
            string requestXml = tool.ToXml(requestParams, "request");
            string dataXml = tool.ToXml(dataParams, "data");
            string sendstr = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><xml>" + requestXml + dataXml + "</xml>";
            NoPay.Submit.Log("QQPayDegParamsSign", order_id + "-查询请求" + sendstr);
            string result = tool.Post(url, sendstr);
            NoPay.Submit.Log("QQPayDegParamsSign", order_id + "-查询响应" + result);
            XDocument xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement body = new XElement("RETURN_DATA");
            xDoc.Root.Add(new XElement("BODY", body));
            #region NEWPAYEND
            if (string.IsNullOrEmpty(result))
            {
                body.Add(new XElement("return_code", "SYSTEM_ERROR"));
                body.Add(new XElement("MESSAGE", "获得支付结果失败"));
                return xDoc;
            }
            var pay = XDocument.Parse(result).Root;
            if (pay.Element("C1").Value.Trim() != "SUCCESS")
            {
                body.Add(new XElement("return_code", pay.Element("C3")?.Value.Trim()));
                body.Add(new XElement("MESSAGE", pay.Element("C4")?.Value.Trim()));
                return xDoc;
            }
            string tradeState = pay.Element("C2").Value.Trim();
            // Every non-PAYSUCCESS state other than PAYWAIT marks the record SUCCESS_FAIL. PAYWAIT
            // is kept under result_code so Pay's polling loop can detect it.
            if (tradeState != "PAYSUCCESS")
            {
                // Unlike the failure branch above, C3 and C4 are read here without null checks.
                body.Add(new XElement("return_code", pay.Element("C3").Value.Trim()));
                body.Add(new XElement("MESSAGE", pay.Element("C4").Value.Trim()));
                if (tradeState == "PAYWAIT")
                {
                    body.Add(new XElement("result_code", tradeState));
                }
                else
                {
                    pr.Stt = Enum_PayStatuss.SUCCESS_FAIL;
                }
            }
            else
            {
                // On success the body lists return_code, MESSAGE, order_id, pay_nd, money_type,
                // money, pay_info and payment before the detail fields; C6, C7, C8 and C10 must be
                // present.
                body.Add(new XElement("return_code", "SUCCESS"));
                body.Add(new XElement("MESSAGE", ""));
                body.Add(new XElement("order_id", order_id));
                //平台流水
                body.Add(new XElement("pay_nd", pay.Element("C6").Value.Trim()));
                //币种
                body.Add(new XElement("money_type", "CNY"));
                //金额
                body.Add(new XElement("money", pay.Element("C7").Value.Trim()));
                body.Add(new XElement("pay_info", ""));
                body.Add(new XElement("payment", GetPayType(pay.Element("C8").Value)));
                //现金金额通道优惠活动金额平台优惠活动金额
                //C10   [1960]|[0.8][0][0]     [现金]|[渠道活动优惠]|[平台活动优惠]
                string[] arr = pay.Element("C10").Value.Trim().Split('|');
                // Here amounts are multiplied by 100 and rounded. For example, a discount
                // part of "0.8" becomes 80. The first part only has its leading "[" trimmed.
                string detail = "{";
                // Type values here run 1 to 3, and the second C10 part is code 1 while the third
                // is code 2, the reverse of the codes Pay and Pay_H assign.
                detail = detail + "\"0\" : { \"type\" : 1, \"code\" : \"0\", \"name\" : \"现金\", \"money\" : " + ((arr[0] == null) ? "0" : ((int)Math.Round(double.Parse((arr[0]).TrimStart('[')) * 100)).ToString("F0")) + " }";
                detail = detail + ",\"1\" : { \"type\" : 2, \"code\" : \"1\", \"name\" : \"商户优惠金额\", \"money\" : " + ((arr[1] == null) ? "0" : ((int)Math.Round(double.Parse(arr[1]) * 100)).ToString("F0")) + "  }";
                detail = detail + ",\"2\" : { \"type\" : 3, \"code\" : \"2\", \"name\" : \"平台优惠金额\", \"money\" : " + ((arr[2] == null) ? "0" : ((int)Math.Round(double.Parse(arr[2]) * 100)).ToString("F0")) + "  }";
                if (string.Empty != detail)
                {
                    detail += "}";
                }
                body.Add(new XElement("pay_detail", detail));
                // Same C23 handling as Pay, collected into this local goods string.
                string goods = string.Empty;
                var goodMsg = pay.Element("C23") == null ? "" : pay.Element("C23")?.Value.Trim();
                if (!string.IsNullOrEmpty(goodMsg))
                {
                    List<DiscountGood> discountGoods = new List<DiscountGood>();
                    try
                    {
                        discountGoods = JsonConvert.DeserializeObject<List<DiscountGood>>(goodMsg);
                        if (discountGoods == null)
                        {
                            discountGoods = new List<DiscountGood>();
                        }
                    }
                    catch (Exception)
                    {
                        discountGoods = new List<DiscountGood>();
                    }
                    int count = 1;
                    foreach (var item in discountGoods)
                    {
                        goods = goods + "\"" + count + "\" : {\"code\" : \"" + item.goods_id + "\", \"name\" : \"" + item.goods_name + "\", \"discount_amount\" :" + item.discount_amount + ", \"voucher_id\" : \"" + item.voucher_id + "\" }, ";
                        count++;
                    }

                }
                if (string.Empty != goods)
                {
                    goods = "{" + goods.TrimEnd(',', ' ') + "}";
                }
                body.Add(new XElement("pay_goods_detail", goods));
            }
            #endregion
            return xDoc;
        }
        /// <summary>
        /// Requests a refund with A6 "C": B1 order id, B2 refund id and B4 refund_fee are signed,
        /// sent in the data element and removed from the request element. money, pay_nd, reason and
        /// auth_type are not sent. Success needs C1 SUCCESS and C2 REFUNDSUCCESS; refund_fee in the
        /// result echoes the argument, not a reply field.
        /// </summary>
        public XDocument Refund(string auth_type, string refund_id, string order_id, string pay_nd, int money, int refund_fee, string rec_organ, string rec_device, string rec_man, string reason, ref PayRecord.RefundRecord pr)
        {
            // The shell is built before the store lookup, but an unmatched store still throws
            // rather than returning it.
            XDocument xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            if (codeRelations != null && codeRelations.Count > 0 && codeRelations.FirstOrDefault().Code != null)
            {
                CodeRelation codeRelation = codeRelations.FirstOrDefault(x => x.Code == rec_organ);
                if (codeRelation == null)
                {
                    throw new Exception("当前门店未匹配到账户,请检查");
                }
                ReceivablesAccount = codeRelation.ReceivablesAccount;
                appsecret = codeRelation.appsecret;
            }
            Dictionary<string, string> signParams = new Dictionary<string, string>();
            Dictionary<string, string> requestParams = new Dictionary<string, string>();
            Dictionary<string, string> dataParams = new Dictionary<string, string>();
            signParams.Add("A1", "A");
            signParams.Add("A2", ReceivablesAccount);
            signParams.Add("A3", rec_organ);
            signParams.Add("A4", rec_device);
            signParams.Add("A5", rec_man);
            signParams.Add("A6", "C");
            signParams.Add("A7", "1.5");
            requestParams = signParams;
            signParams.Add("B1", order_id);
            signParams.Add("B2", refund_id);
            signParams.Add("B4", refund_fee.ToString());
            dataParams.Add("B1", order_id);
            dataParams.Add("B2", refund_id);
            dataParams.Add("B4", refund_fee.ToString());
            MiYaTools tool = new MiYaTools();
            string signStr = tool.GetSign(signParams, appsecret);
            // requestParams aliases signParams, so the refund fields are removed after signing to keep them out
            // of the request element.
            requestParams.Remove("B1");
            requestParams.Remove("B2");
            requestParams.Remove("B4");
            requestParams.Add("A8", signStr);
            string requestXml = tool.ToXml(requestParams, "request");
            string dataXml = tool.ToXml(dataParams, "data");
            string sendstr = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><xml>" + requestXml + dataXml + "</xml>";
            NoPay.Submit.Log("QQPayDegParamsSign", order_id + "-退款请求" + sendstr);
            string result = tool.Post(url, sendstr);
            NoPay.Submit.Log("QQPayDegParamsSign", order_id + "-退款响应" + result);
            XElement body = new XElement("RETURN_DATA");
            xDoc.Root.Add(new XElement("BODY", body));
            #region NEWPAYEND
            if (string.IsNullOrEmpty(result))
            {
                body.Add(new XElement("return_code", "SYSTEM_ERROR"));
                body.Add(new XElement("MESSAGE", "提交请求失败"));
                return xDoc;
            }
            var pay = XDocument.Parse(result).Root;
            if (pay.Element("C1").Value.Trim() != "SUCCESS")
            {
                body.Add(new XElement("return_code", pay.Element("C3")?.Value.Trim()));
                body.Add(new XElement("MESSAGE", pay.Element("C4")?.Value.Trim()));
                return xDoc;
            }
            string refundType = pay.Element("C2").Value.Trim();
            if (refundType != "REFUNDSUCCESS")
            {
                // A handled but unsuccessful refund reports C3 under result_code, as Pay does.
                body.Add(new XElement("result_code", pay.Element("C3")?.Value.Trim()));
                body.Add(new XElement("MESSAGE", pay.Element("C4")?.Value.Trim()));
                return xDoc;
            }
            body.Add(new XElement("return_code", "SUCCESS"));
            body.Add(new XElement("pay_nd", pay.Element("C6")?.Value.Trim()));
            body.Add(new XElement("money_type", "CNY"));
            // The payment label comes from C10 here, not C8, and is read without a null check, so
            // a success reply lacking it throws.
            body.Add(new XElement("payment", GetPayType(pay.Element("C10").Value)));
            body.Add(new XElement("refund_fee", refund_fee.ToString()));
            #endregion
            return xDoc;
        }
        /// <summary>
        /// Cancels an order with A6 "E" and B1 order id. As in Pay, B1 stays in the shared request
        /// dictionary after signing. Nothing is logged, and a C2 other than CANCELSUCCESS reports
        /// C3 under return_code, not result_code.
        /// </summary>
        public XDocument Cancel(string order_id, string organ, string device, string man, int depth = 0)
        {
            #region NEWPAYSTART
            if (codeRelations != null && codeRelations.Count > 0 && codeRelations.FirstOrDefault().Code != null)
            {
                CodeRelation codeRelation = codeRelations.FirstOrDefault(x => x.Code == organ);
                if (codeRelation == null)
                {
                    throw new Exception("当前门店未匹配到账户,请检查");
                }
                ReceivablesAccount = codeRelation.ReceivablesAccount;
                appsecret = codeRelation.appsecret;
            }
            Dictionary<string, string> signParams = new Dictionary<string, string>();
            Dictionary<string, string> requestParams = new Dictionary<string, string>();
            Dictionary<string, string> dataParams = new Dictionary<string, string>();
            signParams.Add("A1", "A");
            signParams.Add("A2", ReceivablesAccount);
            signParams.Add("A3", organ);
            signParams.Add("A4", device);
            signParams.Add("A5", man);
            signParams.Add("A6", "E");
            signParams.Add("A7", "1.5");
            requestParams = signParams;
            signParams.Add("B1", order_id);
            dataParams.Add("B1", order_id);
            MiYaTools tool = new MiYaTools();
            string signStr = tool.GetSign(signParams, appsecret);
            requestParams.Add("A8", signStr);
            string requestXml = tool.ToXml(requestParams, "request");
            string dataXml = tool.ToXml(dataParams, "data");
            string sendstr = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><xml>" + requestXml + dataXml + "</xml>";
            string result = tool.Post(url, sendstr);
            XDocument xDoc = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            XElement body = new XElement("RETURN_DATA");
            xDoc.Root.Add(new XElement("BODY", body));

            if (string.IsNullOrEmpty(result))
            {
                body.Add(new XElement("return_code", "SYSTEM_ERROR"));
                body.Add(new XElement("MESSAGE", "获得支付结果失败"));
                return xDoc;
            }
            var pay = XDocument.Parse(result).Root;
            if (pay.Element("C1").Value.Trim() != "SUCCESS")
            {
                body.Add(new XElement("return_code", pay.Element("C3")?.Value.Trim()));
                body.Add(new XElement("MESSAGE", pay.Element("C4")?.Value.Trim()));
                return xDoc;
            }
            string cancelType = pay.Element("C2").Value.Trim();
            if (cancelType != "CANCELSUCCESS")
            {
                body.Add(new XElement("return_code", pay.Element("C3").Value.Trim()));
                body.Add(new XElement("MESSAGE", pay.Element("C4").Value.Trim()));
                return xDoc;
            }
            body.Add(new XElement("return_code", "SUCCESS"));
            // The success reply must carry C4 and C6; C4 is echoed as MESSAGE.
            body.Add(new XElement("MESSAGE", pay.Element("C4").Value.Trim()));
            body.Add(new XElement("pay_nd", pay.Element("C6").Value.Trim()));
            body.Add(new XElement("order_id", order_id));
            #endregion
            return xDoc;
        }

        /// <summary>
        /// Maps a channel code to a label, then shapes it by isacronym: "0" or empty gives a fixed
        /// prefix plus the label, except "YA", which returns its label alone; "1" gives the label
        /// alone; "2" gives only the prefix; any other value is returned unchanged as the label.
        /// Codes not listed map to the "other" label.
        /// </summary>
        private string GetPayType(string payType)
        {
            var miPayType = "";
            //1	微信扫码	2	微信服务窗	3	支付宝扫码	4	支付宝服务窗	5	翼支付扫码	8	京东扫码	10	QQ扫码	N	银联扫码
            switch (payType)
            {
                case "N":
                    miPayType = "云闪付"; //CBPAY银联扫码
                    break;
                case "3":
                    miPayType = "支付宝"; //ALIPAY
                    break;
                case "1":
                    miPayType = "微信"; //WXPAY
                    break;
                case "5":
                    miPayType = "翼支付"; //BESTPAY
                    break;
                case "YA":
                    miPayType = "一码付";
                    break;
                default:
                    miPayType = "其他";
                    break;
            }

            // isacronym is empty only when the element held whitespace, and null only when the
            // constructor returned early.
            if (isacronym == "0" || string.IsNullOrEmpty(isacronym)) //未备注
            {
                if (payType == "YA")
                {
                    return "一码付";
                }
                return "米雅" + miPayType;
            }
            else if (isacronym == "1") //只备注支付缩写
            {
                { return miPayType; }
            }
            else if (isacronym == "2") //只备注渠道缩写
            {
                return "米雅";

            }
            else
            {
                return isacronym;
            }
        }
        #endregion
    }





}
