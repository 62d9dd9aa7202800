/*
 * Adapts a stored-value gift-card service to the payment front end's XML result format. The
 * constructor loads settings from an encrypted config file and builds the Api client. Pay looks up
 * the card behind a scanned code, checks its balance and debits it through RechargeVCard with
 * AMO_TYPE 1, then remembers the card code in Redis and in the pay record. Refund credits the same
 * card through RechargeVCard with AMO_TYPE 0, taking the card code from payRcdjson or from that
 * Redis entry. BalanceQuery reports a card's balance multiplied by 100.
 */
using PayBLL._Base;
using PayBLL.NorveRia;
using PayBLL.NorveRia.Model;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using Utils;
using NORVADEX.Pay.EvroLin.PayRecord;
using NORVADEX.Pay.EvroLin.WeixinPay;

namespace NORVADEX.Pay.EvroLin.NorveRia
{
    public class Submit
    {
        #region 私有字段
        private string codekey { get; set; }
        private string api_url { get; set; }
        private string secrectKey { get; set; }
        #endregion
        public string appId { get; set; }
        public int chnnalID { get; set; }//渠道号 从中台获取 所有接口都要用 所以只需初始化时获取一次
        public int amoType { get; set; }//是否专户消费0-否|1-是
        /// <summary>
        /// SalesType, ProcessType, ChnalID and AMO_TYPE come from the config file and are copied
        /// into every RechargeVCard request.
        /// </summary>
        public int salesType { get; set; }
        public int processType { get; set; }

        private Api api { get; set; }

        /// <summary>
        /// Logs and rethrows when the file can't be read, when url, appId or secretKey is missing
        /// or blank, or when any integer setting fails to parse.
        /// </summary>
        public Submit(string filename, string rec_organ)
        {
            XElement config = null;
            try
            {
                bool success = true;
                // The decryption key is the value returned by GetSystemInfo.GetMacAddress().
                config = FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
                if (config != null)
                {
                    api_url = config.Element("url")?.Value.Trim();
                    appId = config.Element("appId")?.Value.Trim();
                    secrectKey = config.Element("secretKey")?.Value.Trim();
                    // Missing integer settings default to "0"; settings that are present but not
                    // numeric fail parsing below.
                    string chnnalID_str = config.Element("ChnalID")?.Value.Trim() ?? "0";
                    string _amoType = config.Element("AMO_TYPE")?.Value.Trim() ?? "0";
                    string salesType = config.Element("SalesType")?.Value.Trim() ?? "0";
                    string _processType = config.Element("ProcessType")?.Value.Trim() ?? "0";

                    // Non-short-circuit & runs every TryParse; any failure leaves success false,
                    // and a failed parse still assigns 0.
                    success = success & int.TryParse(chnnalID_str, out int _chnnalID);
                    success = success & int.TryParse(_amoType, out int _amo_type);
                    success = success & int.TryParse(salesType, out int sales_type);
                    success = success & int.TryParse(_processType, out int process_type);

                    this.chnnalID = _chnnalID;
                    this.amoType = _amo_type;
                    this.salesType = sales_type;
                    this.processType = process_type;
                }
                // The client is built before validation. If config was null, success is still
                // true, but the null url makes the check below throw.
                api = new Api(api_url, appId, secrectKey);
                if (string.IsNullOrWhiteSpace(api_url) || string.IsNullOrWhiteSpace(appId) || string.IsNullOrWhiteSpace(secrectKey) || !success)
                {
                    throw new Exception("NorveRia初始化异常：请检查配置文件！");
                }
            }
            catch (Exception e)
            {
                WeixinPay.WeixinPayApiV3.Log.Error2("NorveRia", "构造函数初始异常：" + e.Message + "!");
                throw;
            }
        }

        public XmlDocument Pay(string order_id, string subject, decimal money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            var extrctionCode = "";
            try
            {
                // This overwrites the instance field, so the value stays for later calls until
                // Refund sets it back to 0.
                this.amoType = 1;//支付必须为专户消费

                // Only the text before the first ':' is sent as the query code: "ABC:9" gives
                // "ABC", and a code with no ':' is used whole.
                var qrCode = auth_code.Split(':')[0];

                var agmResult = api.GetVCardAmo(new VCardGetAmoRequest()
                {
                    Qcode = qrCode,
                });
                if (agmResult == null) return XMLResult.Faild("未获取到查卡信息", "远程错误");
                if (!agmResult.Success) return XMLResult.Faild(agmResult.ErrorMessage, "远程错误");

                // Data1 is compared after multiplying by 100: Data1 "12.50" gives 1250, so money
                // 1000 passes and 1300 fails. A non-numeric Data1 throws and is turned into a
                // failure result below.
                if (decimal.Parse(agmResult.Data1) * 100 < money) return XMLResult.Faild("余额不足", "远程错误");

                // Data2 is the card code passed as CardNO for this debit and later for the refund.
                var extractionCode = agmResult.Data2;//卡密

                var cache = new Utility.StackExchangeRedis.CsRedisHelper(13);
                // Cached per order so Refund can find the card when payRcdjson is blank; it is
                // written before the debit, so it exists even if the debit fails.
                cache.StringSet($"jh_crd_{order_id}", extractionCode);

                var rechResult = api.RechargeVCard(new List<VCardRechargeRequest>() {
                new VCardRechargeRequest()
                {
                    CashPerid=rec_man,
                    ProcessType=this.processType,
                    ReMark=subject,
                    AMO_TYPE=this.amoType,
                    CashPern=rec_man,
                    ChnalID=this.chnnalID,
                    ProcessDate=DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    SaleNO=order_id,
                    SalesType=this.salesType,
                    CARD_ITEM=new List<CardDetails>{
                        new CardDetails(){ CardNO=extractionCode, SertalNo=order_id,SettleAmo=money/100}
                    }
                } });
                if (rechResult == null) return XMLResult.Faild("未获取到卡消费信息", "远程错误");
                if (!rechResult.Success) return XMLResult.Faild(rechResult.ErrorMessage, "远程错误");

                pr.MK = extractionCode;//保存key 用于撤销 
                return XMLResult.Success(new XMLResData()
                {
                    order_id = order_id,
                    pay_detail = "",
                    pay_nd = order_id,
                    money_type = "CNY",
                    money = money.ToString(),
                    pay_info = "礼品卡",
                    payment = "礼品卡",
                });
            }
            catch (Exception e)
            {
                WeixinPay.WeixinPayApiV3.Log.Error2("NorveRia", order_id + "======支付异常：" + e.Message);
                return XMLResult.Faild(e.Message + e.InnerException?.Message + extrctionCode, "支付方法内部错误");
            }
        }

        public XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ, string cpnID, string area)
        {
            try
            {
                throw new Exception("还未开通");
            }
            catch (Exception e)
            {
                return XMLResult.Faild(e.Message, "查询方法内部错误");
            }
        }
        public XmlDocument InquireRefund(string refund_id, string order_id, string pay_nd, int money, decimal refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            try
            {
                throw new Exception("还未开通");
            }
            catch (Exception e)
            {
                return XMLResult.Faild(e.Message, "查询退款方法内部错误");
            }
        }

        public XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, decimal refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason, string payRcdjson)
        {
            try
            {
                this.amoType = 0;//退款必须为普通账户

                var cache = new Utility.StackExchangeRedis.CsRedisHelper(13);
                // payRcdjson is used directly as the card code, not parsed; only when it is blank
                // is the code cached by Pay read.
                if (string.IsNullOrWhiteSpace(payRcdjson))

                    payRcdjson = cache.StringGet($"jh_crd_{order_id}");

                if (string.IsNullOrWhiteSpace(payRcdjson)) throw new Exception("未获取到支付卡记录信息");
                var extractionCode = payRcdjson;
                var rechResult = api.RechargeVCard(new List<VCardRechargeRequest>() {
                new VCardRechargeRequest()
                {
                    CashPerid=rec_man,
                    ProcessType=this.processType,
                    ReMark=reason,
                    AMO_TYPE= this.amoType,
                    CashPern=rec_man,
                    ChnalID=this.chnnalID,
                    ProcessDate=DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    SaleNO=refund_id,
                    SalesType=this.salesType,
                    CARD_ITEM=new List<CardDetails>{
                        new CardDetails(){ CardNO=extractionCode, SertalNo=refund_id,SettleAmo=refund_fee/100}
                    }
                } });
                if (rechResult == null) return XMLResult.Faild("未获取到卡退款(账户增)信息", "远程错误");
                if (!rechResult.Success) return XMLResult.Faild(rechResult.ErrorMessage, "远程错误");

                return XMLResult.Success(new XMLResData()
                {
                    MESSAGE = "",
                    order_id = order_id,
                    pay_detail = "",
                    pay_nd = refund_id,
                    money_type = "CNY",
                    money = refund_fee.ToString(),
                    pay_info = "礼品卡退款",
                    payment = "礼品卡退款",
                });
            }
            catch (Exception e)
            {
                WeixinPay.WeixinPayApiV3.Log.Error2("NorveRia", refund_id + "======退款异常：" + e.Message);
                return XMLResult.Faild(e.Message, "退款方法内部错误");
            }
        }
        public XmlDocument Cancel(string out_trade_no, string pay_nd)
        {
            try
            {
                throw new Exception("还未开通");
            }
            catch (Exception e)
            {
                return XMLResult.Faild(e.Message, "撤销内部错误");
            }
        }

        public XmlDocument BalanceQuery(string order_id, string rec_organ, string CardId, string OldPwd)
        {
            var extrctionCode = "";
            try
            {
                // CardId is sent whole as Qcode, without the ':' split that Pay applies.
                var agmResult = api.GetVCardAmo(new VCardGetAmoRequest()
                {
                    Qcode = CardId,
                });
                return XMLResult.Success(new XMLResData()
                {
                    MESSAGE = "",
                    order_id = order_id,
                    pay_detail = "",
                    pay_nd = CardId,
                    money_type = "CNY",
                    money = ((int)(decimal.Parse(agmResult.Data1) * 100)).ToString(),
                    pay_info = "礼品卡",
                    payment = "礼品卡",
                });
            }
            catch (Exception e)
            {
                WeixinPay.WeixinPayApiV3.Log.Error2("NorveRia", order_id + "======余额查询异常：" + e.Message);
                return XMLResult.Faild(e.Message + e.InnerException?.Message + extrctionCode, "余额查询内部错误");
            }
        }
    }
}
