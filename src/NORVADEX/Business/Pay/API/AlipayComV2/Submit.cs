/*
 * Wraps Alipay face-to-face calls (barcode pay, order query, refund, cancel, bill download URL
 * lookup, smile-pay initialise and ftoken query) and turns each reply into a
 * WU_ROOT/HEAD/BODY/RETURN_DATA XML document whose return_code is SUCCESS, USER_PAYING or a mapped
 * error. The constructor loads an encrypted config file and builds one service client. Pay,
 * Inquire, Refund and Cancel then share the mutable account fields _pid, _usrToken and
 * serviceClient. When _isManyAct is "0", Pay picks one account from a weighted list cached in
 * DataCache, while Inquire, Refund and Cancel go through HandleManyAct, which tries each
 * configured account in turn. The isdigui flag stops those inner calls from re-entering
 * HandleManyAct, and the account fields stay on the last account used until another call changes
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Configuration;
using Com.Alipay.Model;
using System.Net.Http.Headers;
using Common;
using Aop.Api.Request;
using Aop.Api.Response;
using Com.Alipay.Business;
using System.Diagnostics;
using Aop.Api.Domain;
using PayBLL._Base;
using Newtonsoft.Json;
using NORVADEX.Pay.EvroLin.NoPay;
using NORVADEX.Pay.EvroLin.AliPay.AlipayComV2.Model;
using NORVADEX.Pay.EvroLin.PayRecord;

namespace NORVADEX.Business.Pay.API.AlipayComV2
{
    public sealed class Submit
    {
        //是否是单次返回
        private bool isdigui = false;

        /// <summary>
        /// Goods-id text from the optional alipayGds element, empty when absent. Pay keeps a goods
        /// line in goods_detail when its goods_id occurs anywhere in this string, which is a
        /// substring test, or when the id is in pr.ActGoods.
        /// </summary>
        private String alipayGds
        {
            get;
            set;
        }

        /// <summary>
        /// 网关
        /// </summary>
        string _uri = string.Empty;
        /// <summary>
        /// 合作者身份
        /// </summary>
        string _pid = string.Empty;
        /// <summary>
        /// 应用ID
        /// </summary>
        string _appid = string.Empty;
        /// <summary>
        /// 门店是否拆分
        /// </summary>
        private string _isManyAct = string.Empty;

        /// <summary>
        /// 门店拆分的多个pid
        /// </summary>
        private string _manyAct = string.Empty;

        /// <summary>
        /// 门店拆分是否需要拼接
        /// </summary>
        private string _isChai = "0";

        /// <summary>
        /// 应用私钥
        /// </summary>
        string _sslcert = string.Empty;
        /// <summary>
        /// 支付宝公钥
        /// </summary>
        string _pslcert = string.Empty;
        /// <summary>
        /// 编码格式
        /// </summary>
        string _charset = "utf-8";
        /// <summary>
        /// _sign_type and _version, together with _charset, go into every CreateClientInstance call
        /// here. DownloadurlQuery and Cancel build their own DefaultAopClient with literal "RSA2",
        /// "1.0" and "GBK" instead.
        /// </summary>
        string _sign_type = "RSA2";
        private readonly string _version = "1.0";
        /// <summary>
        /// 应用授权token
        /// </summary>
        private string _usrToken = string.Empty;
        /// <summary>
        /// 是否专网
        /// </summary>
        private string _isZL = "0";
        /// <summary>
        /// Payment label source for GetPayment: "0" means the default label, and any other text is
        /// returned as it is. The constructor also uses "0" when the isacronym element is missing
        /// or empty.
        /// </summary>
        private string isacronym = "0";
        /// <summary>
        /// When "0", Pay sends a goods_detail list for every payment; otherwise it does so only
        /// when pr.IsUpGoods is true. The constructor uses "1" if the isupload element is missing.
        /// </summary>
        private string _isupload = "0";


        /// <summary>
        /// Client for the trade pay, query, refund and face calls. It is rebuilt each time
        /// HandleManyAct changes _pid and _usrToken, so later calls go to the account selected
        /// last.
        /// </summary>
        Com.Alipay.IAlipayTradeService serviceClient;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="filename"></param>
        public Submit(string filename)
        {
            XElement xdata = null;
            try
            {
                // The config file is decrypted with this machine's MAC address as the key
                // argument. On any exception, or when uri_v2, appid, sslcert or pid is missing or
                // blank, the constructor returns early: all fields keep their initial values and
                // serviceClient is never created.
                xdata = Utils.FileEncrypt.DecryptFile(filename, Common.GetSystemInfo.GetMacAddress());
            }
            catch (Exception ex)
            {
                return;
            }
            if (xdata.Element("uri_v2") == null || string.IsNullOrEmpty(xdata.Element("uri_v2").Value.Trim()))
            {
                return;
            }
            if (xdata.Element("appid") == null || string.IsNullOrEmpty(xdata.Element("appid").Value.Trim()))
            {
                return;
            }

            if (xdata.Element("sslcert") == null || string.IsNullOrEmpty(xdata.Element("sslcert").Value.Trim()))
            {
                return;
            }
            if (xdata.Element("pid") == null || string.IsNullOrEmpty(xdata.Element("pid").Value.Trim()))
            {
                return;
            }

            // Required values are stored trimmed. pslcert, appauthtoken and isZL are read without
            // a presence check, so the file has to contain them for the constructor to get past
            // these lines.
            this._uri = xdata.Element("uri_v2").Value.Trim();
            _pid = xdata.Element("pid")?.Value.Trim();
            _appid = xdata.Element("appid")?.Value.Trim();
            _sslcert = xdata.Element("sslcert").Value.Trim();
            _pslcert = xdata.Element("pslcert").Value.Trim();
            _usrToken = xdata.Element("appauthtoken").Value.Trim();
            _isZL= xdata.Element("isZL").Value.Trim();
            // Optional elements fall back to defaults. isupload and isManyAct become "1", so goods
            // upload happens only when flagged and multi-account mode is off. manyAct and
            // alipayGds become empty, and isChai becomes "0".
            _isupload = xdata.Element("isupload") != null ? xdata.Element("isupload").Value.Trim() : "1";
            _isManyAct = xdata.Element("isManyAct") != null ? xdata.Element("isManyAct").Value.Trim() : "1";
            _manyAct = xdata.Element("manyAct") != null ? xdata.Element("manyAct").Value.Trim() : "";
            _isChai = xdata.Element("isChai") != null ? xdata.Element("isChai").Value.Trim() : "0";
            this.alipayGds = xdata.Element("alipayGds") != null ? xdata.Element("alipayGds").Value.Trim() : "";
            this.isacronym = xdata.Element("isacronym") == null || string.IsNullOrEmpty(xdata.Element("isacronym").Value) ? "0" : xdata.Element("isacronym").Value.Trim();
            // The service client is built once here for the account in the file; multi-account
            // mode later replaces it for each account it uses.
            serviceClient = Com.Alipay.F2FBiz.CreateClientInstance(_uri, _appid, _sslcert, _version, _sign_type, _pslcert, _charset, _usrToken);
        }

        /// <summary>
        /// </summary>
        /// <param name="Date"></param>
        /// <returns></returns>
        public String DownloadurlQuery(String Date)
        {
            // Uses a separate client with GBK charset rather than serviceClient, and signs with
            // the current _usrToken. Date is inserted verbatim into bill_date, so it has to be in
            // the form the bill service accepts. Only the download URL from the response is
            // returned.
            Aop.Api.IAopClient client = new Aop.Api.DefaultAopClient(_uri, _appid, _sslcert,
            "json", "1.0", "RSA2", _pslcert, "GBK", false);
            //AlipayDataDataserviceBillDownloadurlQueryRequest：支付宝账单下载地址查询API接口
            AlipayDataDataserviceBillDownloadurlQueryRequest _request = new AlipayDataDataserviceBillDownloadurlQueryRequest();
            _request.BizContent = "{\"bill_type\":\"trade\",\"bill_date\":\"" + Date + "\"  }";
            //请求

            AlipayDataDataserviceBillDownloadurlQueryResponse response = client.Execute(_request, "", _usrToken);
            return response.BillDownloadUrl;
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="auth_type">校验方式</param>
        /// <param name="order_id">订单号</param>
        /// <param name="pay_nd">支付单号</param>
        /// <param name="rec_organ"></param>
        /// <param name="pr"></param>
        /// <returns></returns>
        public XDocument Inquire(string auth_type, string order_id, string pay_nd, string rec_organ, ref QueryRecord pr)
        {
            // Apart from the HandleManyAct branch, every outcome either fills RETURN_DATA inside
            // this skeleton or, on a non-network exception, replaces the whole document with an
            // error HEAD and an empty BODY.
            XDocument result = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");

            XElement xEReturn_DATA = new XElement("RETURN_DATA");
            
            result.Root.Add(new XElement("BODY", xEReturn_DATA));
            //单机模式
            try
            {
                // In multi-account mode a top-level call goes to HandleManyAct with type 0. That
                // method calls back into Inquire for each account with isdigui set, so the second
                // pass falls through to the single-account query below.
                if (_isManyAct == "0" && !isdigui)
                {
                    //门店模式
                    return HandleManyAct(0, auth_type, order_id, pay_nd, rec_organ, null, 0, 0, null, null, null);
                }

                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("AlPayV2.0", order_id);
                AlipayF2FQueryResult response = serviceClient.tradeQuery(order_id);
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("AlPayV2.0", Newtonsoft.Json.JsonConvert.SerializeObject(response));
                // UNKNOWN with no response object is reported as a configuration or network
                // problem; with a response object it is reported as a system error to retry. The
                // same text goes into pr.Msg.
                if (response.Status.Equals(ResultEnum.UNKNOWN))
                {
                    xEReturn_DATA.Add(new XElement("return_code", "SYSTEM_ERROR"));
                    xEReturn_DATA.Add(new XElement("MESSAGE", response.response == null ? "配置或网络异常，请检查" : "系统异常，请重试"));
                    pr.Msg = response.response == null ? "配置或网络异常，请检查" : "系统异常，请重试";
                }
                else
                {
                        // Code 20000 is reported as service unavailable, 10003 as still paying,
                        // and any other code except 10000 is mapped through toEvrolinCode_.
                        if (response.response.Code.Equals("20000"))
                        {
                            xEReturn_DATA.Add(new XElement("return_code", "SYSTEM_ERROR"));
                            xEReturn_DATA.Add(new XElement("MESSAGE", "服务不可用"));
                            pr.Msg = "服务不可用";
                        }
                        else if (response.response.Code.Equals("10003"))
                        {
                            xEReturn_DATA.Add(new XElement("return_code", "USER_PAYING"));
                            xEReturn_DATA.Add(new XElement("MESSAGE", response.response.SubMsg));
                            xEReturn_DATA.Add(new XElement("pay_nd", ""));
                            pr.Msg = response.response.SubMsg;
                        }
                        else if (!response.response.Code.Equals("10000"))
                        {
                            xEReturn_DATA.Add(new XElement("return_code", toEvrolinCode_(response.response.SubCode)));
                            xEReturn_DATA.Add(new XElement("MESSAGE", response.response.SubMsg));
                            pr.Msg = response.response.SubMsg;
                        }
                        else
                        {
                            // With code 10000 the trade status decides the result. WAIT_BUYER_PAY
                            // is reported as USER_PAYING with an empty pay_nd, and TRADE_CLOSED as
                            // ORDER_CLOSED. Every other status is reported as SUCCESS with the
                            // full payment details.
                            if (response.response.TradeStatus.Equals("WAIT_BUYER_PAY"))
                            {
                                //支付中
                                xEReturn_DATA.Add(new XElement("return_code", "USER_PAYING"));
                                xEReturn_DATA.Add(new XElement("MESSAGE", "等待买家付款"));
                                xEReturn_DATA.Add(new XElement("pay_nd", ""));
                                pr.Msg = "等待买家付款";
                            }
                            else if (response.response.TradeStatus.Equals("TRADE_CLOSED"))
                            {
                                //交易关闭
                                xEReturn_DATA.Add(new XElement("return_code", "ORDER_CLOSED"));
                                xEReturn_DATA.Add(new XElement("MESSAGE", "交易关闭"));
                                pr.Msg = "交易关闭";
                            }
                            else
                            {
                                //查询成功
                                xEReturn_DATA.Add(new XElement("return_code", "SUCCESS"));
                                xEReturn_DATA.Add(new XElement("MESSAGE", response.response.SubMsg));
                                xEReturn_DATA.Add(new XElement("order_id", response.response.OutTradeNo));
                                xEReturn_DATA.Add(new XElement("pay_nd", response.response.TradeNo));
                                xEReturn_DATA.Add(new XElement("thirdOrderId", response.response.TradeNo));
                                xEReturn_DATA.Add(new XElement("money_type", "CNY"));
                                xEReturn_DATA.Add(new XElement("payment", GetPayment()));
                                // TotalAmount is a yuan string; decimal multiplication keeps it
                                // exact, so "12.34" becomes 1234 fen.
                                xEReturn_DATA.Add(new XElement("money", Convert.ToInt32(Convert.ToDecimal(response.response.TotalAmount) * 100)));
                                StringBuilder fundinfo = new StringBuilder();
                                // pay_info is a flat "channel name:amount," list with one entry
                                // per fund bill and a trailing comma. FundChannel_ turns the
                                // channel code into a display name, and the amount stays in yuan,
                                // for example COUPON with 1.00 gives "支付宝红包:1.00,".
                                foreach (TradeFundBill item in response.response.FundBillList)
                                {
                                    fundinfo.Append(FundChannel_(item.FundChannel) + ":" + item.Amount + ",");
                                }
                                if (fundinfo.Length > 0)
                                {
                                    xEReturn_DATA.Add(new XElement("pay_info", fundinfo.ToString()));
                                }

                                // pay_detail is a hand-built JSON object keyed "0", "1" and so on,
                                // with all amounts in fen. Entry 0 is the buyer's cash payment
                                // (type 1). Then come type 2 for each voucher's merchant share
                                // above zero, type 3 for each other-party share above zero, and
                                // type 4 for every fund bill. It is built only when BuyerPayAmount
                                // is present; otherwise pay_detail is an empty element.
                                string strPayDetail = string.Empty;
                                if (!string.IsNullOrEmpty(response.response.BuyerPayAmount))
                                {
                                    // Amounts go through double, so rounding matters. 0.29 * 100
                                    // is 28.999999999999996 in double; Math.Round gives 29, where
                                    // a plain int cast would give 28.
                                    strPayDetail += "{ \"0\" : { \"type\" : 1, \"code\" : \"0\", \"name\" : \"现金\", \"money\" : " + ((int)Math.Round(double.Parse(response.response.BuyerPayAmount) * 100)).ToString("F0") + " }";
                                    // i numbers the entries after the cash entry, so keys stay
                                    // consecutive when a share is zero and skipped. For example, a
                                    // voucher with merchant share 0 and other share 2.00 becomes
                                    // key "1" of type 3 with 200.
                                    int i = 1;
                                    if (response.response.VoucherDetailList != null && response.response.VoucherDetailList.Count > 0)
                                    {
                                        foreach (VoucherDetail item in response.response.VoucherDetailList)
                                        {
                                            if (double.Parse(item.MerchantContribute) > 0)
                                            {
                                                strPayDetail += ",\"" + i.ToString() + "\" : { \"type\" : 2, \"code\" : \"" + item.Id + "\", \"name\" : \"" + item.Name + "\", \"money\" : " + ((int)Math.Round(double.Parse(item.MerchantContribute) * 100)).ToString("F0") + "  }";
                                                i++;
                                            }
                                            if (double.Parse(item.OtherContribute) > 0)
                                            {
                                                strPayDetail += ",\"" + i.ToString() + "\" : { \"type\" : 3, \"code\" : \"" + item.Id + "\", \"name\" : \"" + item.Name + "\", \"money\" : " + ((int)Math.Round(double.Parse(item.OtherContribute) * 100)).ToString("F0") + "  }";
                                                i++;
                                            }
                                        }
                                    }
                                    foreach (TradeFundBill item in response.response.FundBillList)
                                    {
                                        strPayDetail += ",\"" + i.ToString() + "\" : { \"type\" : 4, \"code\" : \"" + 0.ToString() + "\", \"name\" : \"" + item.FundChannel + "\", \"money\" : " + ((int)Math.Round(double.Parse(item.Amount) * 100)).ToString("F0") + "  }";
                                        i++;
                                    }
                                }
                                // The closing brace is added only when the opening object was
                                // started, which leaves pay_detail empty when BuyerPayAmount was
                                // missing.
                                if (string.Empty != strPayDetail)
                                {
                                    strPayDetail += "}";
                                }
                                xEReturn_DATA.Add(new XElement("pay_detail", strPayDetail));

                                string strGoodsDetail = string.Empty;
                                // pay_goods_detail lists per-goods discounts from
                                // DiscountGoodsDetail with keys starting at "1". A JSON parse
                                // failure or a null result becomes an empty list rather than an
                                // error, which gives an empty element.
                                if (!string.IsNullOrEmpty(response.response.DiscountGoodsDetail))
                                {
                                    List<DiscountGood> discount = new List<DiscountGood>();
                                    try
                                    {
                                        discount = Newtonsoft.Json.JsonConvert.DeserializeObject<List<DiscountGood>>(response.response.DiscountGoodsDetail);
                                        if (discount == null)
                                        {
                                            discount = new List<DiscountGood>();
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        discount = new List<DiscountGood>();
                                    }
                                    int i = 1;
                                    foreach (var item in discount)
                                    {
                                        strGoodsDetail += "\"" + i.ToString() + "\" : {\"code\" : \"" + item.goods_id + "\", \"name\" : \"" + item.goods_name + "\", \"discount_amount\" :" + ((int)Math.Round(double.Parse(item.discount_amount.ToString()) * 100)).ToString("F0") + ", \"voucher_id\" : \"" + item.voucher_id + "\" }, ";
                                        i++;
                                    }
                                }
                                if (string.Empty != strGoodsDetail)
                                {
                                    strGoodsDetail = "{" + strGoodsDetail.TrimEnd(',') + "}";
                                }

                                xEReturn_DATA.Add(new XElement("pay_goods_detail", strGoodsDetail));
                            }
                        }


                }
            }
            catch (WebException ex)
            {
                // A network exception during the query is reported as TIME_OUT with the order_id
                // echoed and an empty pay_nd; pr.Msg is left unchanged.
                xEReturn_DATA.Add(new XElement("return_code", "TIME_OUT"));
                xEReturn_DATA.Add(new XElement("MESSAGE", "网络异常,请检查服务器网络"));
                xEReturn_DATA.Add(new XElement("order_id", order_id));
                xEReturn_DATA.Add(new XElement("pay_nd", ""));
            }
            catch (Exception ex)
            {
                // SecurityElement.Escape turns characters such as < and & in the exception text
                // into entities, so XDocument.Parse still succeeds. When there is no inner
                // exception, the ?. yields null and only ex.Message remains.
                result = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>Inquire方法内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.InnerException?.Message + ex.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }

            return result;
        }

        /// <summary>
        /// 缴费 
        /// </summary>
        /// <param name="order_id">订单号</param>
        /// <param name="subject">交易标题</param>
        /// <param name="money">交易总额</param>
        /// <param name="auth_code">付款码</param>
        /// <param name="goods_info">商品列表信息 格式为[{"goods_id":"apple-01","goods_name":"ipad","quantity":1,"price":11400}]</param>
        /// <returns></returns>
        public XDocument Pay(string order_id, string subject, int money,int discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, string paykey, ref PayRecord pr)
        {
            // money is the full amount in fen and is also written into pr.Amt. discountableMoney
            // is not sent to the service.
            XDocument result = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");

            XElement xEReturn_DATA = new XElement("RETURN_DATA");
            try
            {
                //单机模式
                result.Root.Add(new XElement("BODY", xEReturn_DATA));
                //门店拆分模式
                if (_isManyAct == "0")
                {
                    // Pay does not loop over accounts. HandleManyAct(order_id) picks one account
                    // for this order and switches _pid, _usrToken and serviceClient before
                    // anything below reads them, so pr.PID records the account actually used.
                    HandleManyAct(order_id);
                }

                pr.PID = _pid;
                pr.Amt = money;

                string scenetype = "bar_code";
                // Codes that start with "fp" and are exactly 35 characters long are sent with
                // scene security_code; all others use bar_code. For example, a 35-character code
                // starting with "fp" goes as security_code, while a 34-character one goes as
                // bar_code.
                if (auth_code.IndexOf("fp") == 0 && auth_code.Length == 35)
                {
                    scenetype = "security_code";
                }
                var payit = new Com.Alipay.Domain.AlipayTradePayContentBuilder();
                payit.seller_id = _pid;
                payit.out_trade_no = order_id;
                payit.scene = scenetype;
                payit.auth_code = auth_code;
                // money is in fen and total_amount in yuan: 1234 becomes "12.34", and 100 becomes
                // "1" because double.ToString drops trailing zeros.
                payit.total_amount = (money / 100.0).ToString();
                payit.operator_id = rec_man;
                payit.subject = subject;
                payit.body = "Micropay";
                payit.terminal_id = rec_device;
                // The trade expires after three minutes if it is not completed.
                payit.timeout_express = "3m";
                payit.store_id = rec_organ;
                // These options ask for the fund bill list, voucher details and discounted goods
                // detail, which the success branch turns into pay_info, pay_detail and
                // pay_goods_detail.
                payit.query_options = new List<string> { "fund_bill_list", "voucher_detail_list", "discount_goods_detail" };
                string cycode = "";
                string today = DateTime.Now.ToString("yyyyMMdd");
                try
                {
                    // cycode is the part of order_id between the device prefix and the first
                    // occurrence of the current year. For rec_device "T1" and order_id "T1" + "A9"
                    // + the four-digit year + more, it starts at index 2 with length 4 - 2 = 2,
                    // giving "A9". If the year is absent, the negative length throws and cycode is
                    // empty.
                    cycode = order_id.Substring(rec_device.Length, order_id.IndexOf(DateTime.Now.Year.ToString()) - rec_device.Length);
                }
                catch (Exception)
                {
                    cycode = "";
                }
                // merchant_order_no is device + cycode + today's yyyyMMdd, so payments with the
                // same device and cycode on one day share it. The previous value from DataCache is
                // only logged.
                string cyorderid = rec_device + cycode + today;
                string cyrekey = DataCache.GetCache(cyorderid)?.ToString();
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("AlPayV2.0", "当前拆分号：" + cyorderid + ",上一笔拆分号：" + cyrekey);
                payit.merchant_order_no = cyorderid;

                // When _isZL is "0", extend_params carries a sys_service_provider_id; with any
                // other value no extend_params is sent.
                if ("0" == _isZL)
                {
                    payit.extend_params = new Com.Alipay.Model.ExtendParams()
                    {
                        sys_service_provider_id = "YOUR_SYS_SERVICE_PROVIDER_ID"
                    };
                }

                try
                {
                    // Goods detail is sent when pr.IsUpGoods is true or _isupload is "0".
                    // goods_info has to be a JSON array of GoodsInfo, and only lines whose
                    // goods_id is in pr.ActGoods or occurs in alipayGds are kept. A null or
                    // malformed goods_info throws inside this block, and the catch sends an empty
                    // list instead.
                    if (pr.IsUpGoods || _isupload == "0")
                    {
                        var ActGoods = pr.ActGoods;

                        List<GoodsInfo> goodinfos = new List<GoodsInfo>();
                        var objs = Newtonsoft.Json.JsonConvert.DeserializeObject<List<GoodsInfo>>(goods_info);

                            //只上送优惠购物券相关商品信息
                            objs.ForEach(x =>
                            {
                                if ((ActGoods != null && ActGoods.Contains(x.goods_id)) || (alipayGds != null && alipayGds.Contains(x.goods_id)))
                                {
                                    goodinfos.Add(new GoodsInfo()
                                    {
                                        goods_id = x.goods_id,
                                        goods_name = x.goods_name,
                                        quantity = Convert.ToInt32(x.quantity * 10000 / 10000),
                                        price = Convert.ToDecimal(x.price)
                                    });
                                }

                            });

                        payit.goods_detail = goodinfos;

                        NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Alipay", "单品优惠" + goods_info);
                    }
                    else
                    {
                        payit.goods_detail = new List<GoodsInfo>();
                    }

                }
                catch (Exception ex)
                {
                    payit.goods_detail = new List<GoodsInfo>();
                }


                // paykey, when given, is passed through unchanged as terminal_params.
                if (!string.IsNullOrEmpty(paykey))
                {
                    payit.terminal_params = paykey;
                }

                // The stopwatch times only tradePay, and the elapsed milliseconds are logged
                // together with the response.
                Stopwatch watch = new Stopwatch();
                watch.Start();
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("AlPayV2.0", Newtonsoft.Json.JsonConvert.SerializeObject(payit));

                AlipayF2FPayResult response = serviceClient.tradePay(payit);

                watch.Stop();

                // The merchant-order key is cached for 30 minutes once tradePay returns, whatever
                // its status, including UNKNOWN and error codes.
                DataCache.SetCache(cyorderid, cyorderid, TimeSpan.FromMinutes(30));
                NORVADEX.Pay.EvroLin.NoPay.Submit.Log("AlPayV2.0", order_id + Newtonsoft.Json.JsonConvert.SerializeObject(response) + "耗时：" + watch.ElapsedMilliseconds);
                // UNKNOWN ends the call at once without a follow-up query, and the message asks
                // for a retry with a new external order number.
                if (response.Status.Equals(ResultEnum.UNKNOWN))
                {

                    pr.Msg = "网络异常，请检查网络配置后，更换外部订单号重试";
                    xEReturn_DATA.Add(new XElement("return_code", "SYSTEM_ERROR"));
                    xEReturn_DATA.Add(new XElement("MESSAGE", "网络异常，请检查网络配置后，更换外部订单号重试"));
                    return result;

                }
                // Code 20000 ends with SYSTEM_ERROR. pr.Msg gets SubMsg with ASCII commas changed
                // to full-width ones and line breaks to spaces, while MESSAGE keeps the original
                // text.
                if (response.response.Code.Equals("20000"))
                {
                    pr.Msg = response.response.SubMsg.Replace(',', '，').Replace('\n', ' ');
                    xEReturn_DATA.Add(new XElement("return_code", "SYSTEM_ERROR"));
                    xEReturn_DATA.Add(new XElement("MESSAGE", response.response.SubMsg));
                    return result;
                }
                else if (response.response.Code.Equals("10003"))
                {
                    // Code 10003 means the payment is still waiting on the buyer. The poll count
                    // comes from the LMPollingTimes app setting and falls back to 6 when the
                    // setting is missing or not a number. With the 2-second wait after each
                    // USER_PAYING poll, 6 polls sleep at most about 12 seconds in total.
                    int polling = 6;
                    try
                    {
                        polling = int.Parse(ConfigurationManager.AppSettings.Get("LMPollingTimes"));
                    }
                    catch
                    {
                        polling = 6;
                    }

                    var queryRecord = new QueryRecord();
                    watch = new Stopwatch();
                    watch.Start();
                    for (int i = 0; i < polling; i++)
                    {
                        // Each poll goes through Inquire against the account this payment was
                        // sent to, without trying the other accounts.
                        bool wasdigui = isdigui;
                        isdigui = true;
                        var res = Inquire(string.Empty, order_id, string.Empty, rec_organ, ref queryRecord);
                        isdigui = wasdigui;
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(res.ToString());
                        // Any other query outcome ends the loop and becomes the Pay result,
                        // whether SUCCESS, an error code or an exception document. The test is a
                        // plain text search over the whole XML, so USER_PAYING anywhere in it
                        // counts as still paying.
                        if (doc.InnerXml.IndexOf("USER_PAYING") != -1)
                        {
                            Thread.Sleep(2000);
                        }
                        else
                        {
                            return res;
                        }
                    }
                    watch.Stop();
                    NORVADEX.Pay.EvroLin.NoPay.Submit.Log("AlPayV2.0", order_id + "查询耗时：" + watch.ElapsedMilliseconds);
                    // If every poll still shows USER_PAYING, Pay returns USER_PAYING with the
                    // original pay response's SubMsg and stores "USER_PAYING" in pr.Msg, leaving
                    // the order open for later queries.
                    pr.Msg = "USER_PAYING";
                    xEReturn_DATA.Add(new XElement("return_code", "USER_PAYING"));
                    xEReturn_DATA.Add(new XElement("MESSAGE", response.response.SubMsg));
                    xEReturn_DATA.Add(new XElement("pay_nd", ""));
                    return result;
                }
                else if (!response.response.Code.Equals("10000"))
                {
                    // Other non-10000 codes go through toEvrolinCode_. MESSAGE here carries the
                    // raw response Body rather than SubMsg, and pr.Msg is not set.
                    xEReturn_DATA.Add(new XElement("return_code", toEvrolinCode_(response.response.SubCode)));
                    xEReturn_DATA.Add(new XElement("MESSAGE", response.response.Body));
                    return result;
                }
                // On success pr gets the buyer logon id and the trade number.
                pr.UID = response.response.BuyerLogonId;
                pr.TransID = response.response.TradeNo;
                //支付成功
                xEReturn_DATA.Add(new XElement("return_code", "SUCCESS"));
                xEReturn_DATA.Add(new XElement("MESSAGE", response.response.SubMsg));
                xEReturn_DATA.Add(new XElement("order_id", response.response.OutTradeNo));
                xEReturn_DATA.Add(new XElement("pay_nd", response.response.TradeNo));//支付宝交易号
                xEReturn_DATA.Add(new XElement("thirdOrderId", response.response.TradeNo));
                xEReturn_DATA.Add(new XElement("money_type", "CNY"));
                xEReturn_DATA.Add(new XElement("payment", GetPayment()));
                // The money element repeats the requested fen amount rather than an amount taken
                // from the response.
                xEReturn_DATA.Add(new XElement("money", money));
                StringBuilder fundinfo = new StringBuilder();
                foreach (TradeFundBill item in response.response.FundBillList)
                {

                    fundinfo.Append(FundChannel_(item.FundChannel) + ":" + item.Amount + ",");
                }
                if (fundinfo.Length > 0)
                {
                    xEReturn_DATA.Add(new XElement("pay_info", fundinfo.ToString()));
                }
                xEReturn_DATA.Add(new XElement("user_id", response.response.BuyerUserId));
                xEReturn_DATA.Add(new XElement("is_subscribe", "N"));
                // pay_detail is built with the same keys, types and fen rounding as in Inquire.
                string strPayDetail = string.Empty;
                if (!string.IsNullOrEmpty(response.response.BuyerPayAmount))
                {
                    strPayDetail += "{ \"0\" : { \"type\" : 1, \"code\" : \"0\", \"name\" : \"现金\", \"money\" : " + ((int)Math.Round(double.Parse(response.response.BuyerPayAmount) * 100)).ToString("F0") + " }";
                    int i = 1;
                    if (response.response.VoucherDetailList != null && response.response.VoucherDetailList.Count > 0)
                    {
                        foreach (VoucherDetail item in response.response.VoucherDetailList)
                        {
                            // The voucher entries here have no inner braces, as in Inquire.
                            if (double.Parse(item.MerchantContribute) > 0)
                            {
                                strPayDetail += ",\"" + i.ToString() + "\" : { \"type\" : 2, \"code\" : \"" + item.Id + "\", \"name\" : \"" + item.Name + "\", \"money\" : " + ((int)Math.Round(double.Parse(item.MerchantContribute) * 100)).ToString("F0") + "  }";
                                i++;
                            }
                            if (double.Parse(item.OtherContribute) > 0)
                            {
                                strPayDetail += ", \"" + i.ToString() + "\" : { \"type\" : 3, \"code\" : \"" + item.Id + "\", \"name\" : \"" + item.Name + "\", \"money\" : " + ((int)Math.Round(double.Parse(item.OtherContribute) * 100)).ToString("F0") + "  }";
                                i++;
                            }
                        }
                    }
                    foreach (TradeFundBill item in response.response.FundBillList)
                    {
                        strPayDetail += ",\"" + i.ToString() + "\" : { \"type\" : 4, \"code\" : \"" + 0.ToString() + "\", \"name\" : \"" + item.FundChannel + "\", \"money\" : " + ((int)Math.Round(double.Parse(item.Amount) * 100)).ToString("F0") + "  }";
                        i++;
                    }
                }
                if (string.Empty != strPayDetail)
                {
                    strPayDetail += "}";
                }
                xEReturn_DATA.Add(new XElement("pay_detail", strPayDetail));

                string strGoodsDetail = string.Empty;
                // An unreadable or null DiscountGoodsDetail gives an empty discount list, and
                // therefore an empty pay_goods_detail element.
                if (!string.IsNullOrEmpty(response.response.DiscountGoodsDetail))
                {
                    List<DiscountGood> discount = new List<DiscountGood>();
                    try
                    {
                        discount = Newtonsoft.Json.JsonConvert.DeserializeObject<List<DiscountGood>>(response.response.DiscountGoodsDetail);
                        if (discount == null)
                        {
                            discount = new List<DiscountGood>();
                        }
                    }
                    catch (Exception)
                    {
                        discount = new List<DiscountGood>();
                    }
                    int i = 0;
                    foreach (var item in discount)
                    {
                        strGoodsDetail += "\"" + i.ToString() + "\" : {\"code\" : \"" + item.goods_id + "\", \"name\" : \"" + item.goods_name + "\", \"discount_amount\" :" + ((int)Math.Round(double.Parse(item.discount_amount.ToString()) * 100)).ToString("F0") + ", \"voucher_id\" : \"" + item.voucher_id + "\" }, ";
                        i++;
                    }
                }
                if (string.Empty != strGoodsDetail)
                {
                    strGoodsDetail = "{" + strGoodsDetail.TrimEnd(',') + "}";
                }
                xEReturn_DATA.Add(new XElement("pay_goods_detail", strGoodsDetail));
            }
            catch (WebException ex)
            {
                // The TIME_OUT elements added here are not what the caller receives, because this
                // branch returns the document from the follow-up Inquire below. isdigui is saved
                // and restored around that call so Inquire stays on the current account.
                xEReturn_DATA.Add(new XElement("return_code", "TIME_OUT"));
                xEReturn_DATA.Add(new XElement("MESSAGE", "网络异常,请检查服务器网络"));
                xEReturn_DATA.Add(new XElement("order_id", order_id));
                xEReturn_DATA.Add(new XElement("pay_nd", ""));

                //查询，只查本次支付所用的账户
                var queryRecord = new QueryRecord();
                bool wasdigui = isdigui;
                isdigui = true;
                var res = Inquire("", order_id, "", rec_organ, ref queryRecord);
                isdigui = wasdigui;
                return res;
            }
            catch (Exception ex)
            {
                // Same error document shape as Inquire's catch, titled for Pay, with the escaped
                // exception text.
                result = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>Pay方法内部错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.InnerException?.Message + ex.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            return result;
        }

        /// <summary>
        /// 退款
        /// </summary>
        /// <param name="refund_id"></param>
        /// <param name="order_id"></param>
        /// <param name="pay_nd"></param>
        /// <param name="money"></param>
        /// <param name="refund_fee"></param>
        /// <param name="rec_organ"></param>
        /// <param name="rec_device"></param>
        /// <param name="rec_man"></param>
        /// <param name="pr"></param>
        /// <returns></returns>
        public XDocument Refund(string auth_type, string refund_id, string order_id, string pay_nd, int money, int refund_fee, string rec_organ, string rec_device, string rec_man,  string reason,ref RefundRecord pr)
        {
            XDocument result = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
            // A top-level refund in multi-account mode goes to HandleManyAct with type 1, which
            // tries each account until one returns SUCCESS; those inner calls run with isdigui
            // true and continue below. Refund has no try/catch, so exceptions from the service
            // call reach the caller, and in that mode HandleManyAct catches them.
            if (_isManyAct == "0" && !isdigui)
            {
                //门店模式
                return HandleManyAct(1, auth_type, order_id, pay_nd, rec_organ, refund_id, money, refund_fee, rec_device, rec_man, reason);
            }

           

            pr.PID = _pid;

            var payit = new Com.Alipay.Domain.AlipayTradeRefundContentBuilder();
            payit.out_trade_no = order_id;
            // pay_nd, when given, is sent as trade_no alongside out_trade_no. refund_id becomes
            // out_request_no, which identifies this refund request.
            if (!string.IsNullOrEmpty(pay_nd))
            {
                payit.trade_no = pay_nd;
            }
            payit.out_request_no = refund_id;
            // refund_fee is in fen, so 250 becomes "2.5"; money, the order total, is not sent.
            payit.refund_amount = (Convert.ToDouble(refund_fee) / 100.0).ToString();
            payit.refund_reason = reason;

            NORVADEX.Pay.EvroLin.NoPay.Submit.Log("AlPayV2.0", Newtonsoft.Json.JsonConvert.SerializeObject(payit));
            var response = serviceClient.tradeRefund(payit);
            NORVADEX.Pay.EvroLin.NoPay.Submit.Log("AlPayV2.0", Newtonsoft.Json.JsonConvert.SerializeObject(response));

            XElement xEReturn_DATA = new XElement("RETURN_DATA");
            result.Root.Add(new XElement("BODY", xEReturn_DATA));
            // For UNKNOWN, pr.Msg and MESSAGE point to the manual refund process when a response
            // object came back, or to a configuration or network check when none did.
            if (response.Status.Equals(ResultEnum.UNKNOWN))
            {
                pr.Msg = (response.response == null ? "配置或网络异常，请检查" : "系统异常，请走人工退款流程").Replace(',', '，').Replace('\n', ' ');
                xEReturn_DATA.Add(new XElement("return_code", "SYSTEM_ERROR"));
                xEReturn_DATA.Add(new XElement("MESSAGE", response.response == null ? "配置或网络异常，请检查" : "系统异常，请走人工退款流程"));
                return result;
            }
            // The codes map as in Pay: 20000 gives SYSTEM_ERROR, 10003 gives USER_PAYING, and
            // other non-10000 codes go through toEvrolinCode_. Each case stores SubMsg in pr.Msg
            // with full-width commas and spaces in place of line breaks.
            if (response.response.Code.Equals("20000"))
            {
                pr.Msg = response.response.SubMsg.Replace(',', '，').Replace('\n', ' ');
                xEReturn_DATA.Add(new XElement("return_code", "SYSTEM_ERROR"));
                xEReturn_DATA.Add(new XElement("MESSAGE", response.response.SubMsg));
                return result;
            }
            else if (response.response.Code.Equals("10003"))
            {
                pr.Msg = response.response.SubMsg.Replace(',', '，').Replace('\n', ' ');
                xEReturn_DATA.Add(new XElement("return_code", "USER_PAYING"));
                xEReturn_DATA.Add(new XElement("MESSAGE", response.response.SubMsg));
                xEReturn_DATA.Add(new XElement("pay_nd", ""));
                return result;
            }
            else if (!response.response.Code.Equals("10000"))
            {
                pr.Msg = response.response.SubMsg.Replace(',', '，').Replace('\n', ' ');
                xEReturn_DATA.Add(new XElement("return_code", toEvrolinCode_(response.response.SubCode)));
                xEReturn_DATA.Add(new XElement("MESSAGE", response.response.SubMsg));
                return result;
            }
            pr.UID = response.response.BuyerLogonId;
            pr.TransID = response.response.TradeNo;

            xEReturn_DATA.Add(new XElement("return_code", "SUCCESS"));
            xEReturn_DATA.Add(new XElement("MESSAGE", response.response.SubMsg));
            xEReturn_DATA.Add(new XElement("pay_nd", response.response.TradeNo));
            xEReturn_DATA.Add(new XElement("money_type", "CNY"));
            xEReturn_DATA.Add(new XElement("payment", GetPayment()));
            // RefundFee from the response is a yuan string converted to fen, so "2.50" gives 250.
            // refund_info lists each refund fund channel in the same form as pay_info.
            xEReturn_DATA.Add(new XElement("refund_fee", Convert.ToInt32(Convert.ToDecimal(response.response.RefundFee) * 100)));
            StringBuilder sbInfo = new StringBuilder();
            foreach (TradeFundBill item in response.response.RefundDetailItemList)
            {
                sbInfo.Append(FundChannel_(item.FundChannel) + ":" + item.Amount + ",");
            }
            if (sbInfo.Length > 0)
            {
                xEReturn_DATA.Add(new XElement("refund_info", sbInfo.ToString()));
            }
            return result;
        }

        /// <summary>
        /// 撤销订单 
        /// </summary>
        /// <param name="order_id"></param>
        /// <param name="organ"></param>
        /// <param name="device"></param>
        /// <param name="man"></param>
        /// <param name="depth"></param>
        /// <returns></returns>
        public XDocument Cancel(string order_id, string organ, string device, string man, int depth = 0)
        {
            // A top-level cancel in multi-account mode goes through HandleManyAct with type 2.
            if (_isManyAct == "0" && !isdigui)
            {
                return HandleManyAct(2, null, order_id, null, organ, null, 0, 0, device, man, null);
            }

            XDocument result = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");

            XElement xEReturn_DATA = new XElement("RETURN_DATA");
            result.Root.Add(new XElement("BODY", xEReturn_DATA));
            // depth counts retries, and a call with depth 11 stops with Fail. So at most 11 cancel
            // requests, depths 0 to 10, are sent for one order.
            if (depth > 10)
            {
                xEReturn_DATA.Add(new XElement("return_code", "Fail"));
                xEReturn_DATA.Add(new XElement("MESSAGE", "尝试再次撤销"));
                return result;
            }

            // Cancel builds its own client instead of using serviceClient but signs with the
            // current _usrToken, so in multi-account mode it acts for whichever account
            // HandleManyAct selected.
            Aop.Api.IAopClient client = new Aop.Api.DefaultAopClient(_uri, _appid, _sslcert,
                "json", "1.0", "RSA2", _pslcert, "GBK", false);
            AlipayTradeCancelRequest request = new AlipayTradeCancelRequest();
            request.BizContent = "{\"out_trade_no\":\"" + order_id + "\",  }";

            //请求 
            AlipayTradeCancelResponse response = client.Execute(request, "", _usrToken);
            // Only code 10000 counts as success. On failure the raw SubCode becomes return_code
            // without going through toEvrolinCode_.
            if (response.Code == "10000")
            {
                // A 10000 reply whose RetryFlag is anything but "N" triggers another cancel with
                // depth raised by one; only a reply with RetryFlag "N" produces SUCCESS. Failures
                // return the raw SubCode as return_code.
                if (response.RetryFlag != "N")
                {
                    return Cancel(order_id, organ, device, man, ++depth);
                }
                xEReturn_DATA.Add(new XElement("return_code", "SUCCESS"));
                xEReturn_DATA.Add(new XElement("MESSAGE", response.SubMsg));
                xEReturn_DATA.Add(new XElement("pay_nd", response.TradeNo));
                xEReturn_DATA.Add(new XElement("order_id", response.OutTradeNo));
            }
            else
            {
                xEReturn_DATA.Add(new XElement("return_code", response.SubCode));
                xEReturn_DATA.Add(new XElement("MESSAGE", response.SubMsg));
            }



            return result;
        }
        /// <summary>
        /// Turns a failed smile-pay initialise response into text. Three known SubCodes get fixed
        /// messages. Otherwise it uses SubMsg if present, then the detailed ret_code_sub, then Msg,
        /// and "调用失败" when all of these are empty.
        /// </summary>
        private static string GetFacepayErrorMsg(ZolozAuthenticationSmilepayInitializeResponse response)
        {
            switch (response.SubCode)
            {
                case "INVALID_PARAMETER":
                    {
                        return "请求入参无效，请检查参数格式";
                    }
                case "SYSTEM_ERROR":
                    {
                        return "系统繁忙，一般为支付宝系统问题，可以重新发起请求";
                    }
                case "BIZ_ERROR":
                    {
                        return "业务异常，请根据详细返回码（ret_code_sub）排查问题";
                    }
                default:
                    {
                        if (!string.IsNullOrEmpty(response.SubMsg))
                        {
                            return response.SubMsg;
                        }
                        break;
                    }
            }
            if (!string.IsNullOrEmpty(response.ret_code_sub))
            {
                return string.Format("业务异常，详细返回码：{0}", response.ret_code_sub);
            }
            if (!string.IsNullOrEmpty(response.Msg))
            {
                return response.Msg;
            }
            return "调用失败";
        }
        /// <summary>
        /// 获取刷脸一码付初始化透出的参数
        /// </summary>
        /// <param name="_bizContent">biz_content格式的业务请求内容，JSON 格式，包含request_parameter_info、face_data、customer_info</param>
        public XmlDocument GetAliPayFaceAuthinfo(string _bizContent)
        {
            // The caller's biz_content JSON goes straight to the initialise call, and a null
            // response is reported as a remote error.
            ZolozAuthenticationSmilepayInitializeResponse response = serviceClient.smilepayInitialize(_bizContent);
            if (response == null)
            {
                return XMLResult.Faild("调用支付宝刷脸初始化接口异常，请稍后重试", "远程错误");
            }
            System.Console.WriteLine(response.Body);
            //刷脸配置申请结果查询
            var ret_code_sub = response.ret_code_sub;
            // Success needs code 10000 and either no ret_code_sub or Z3161; an empty ret_code_sub
            // is reported to the caller as Z3161. zim_id and zim_init_client_data go into
            // other_info only when they are non-empty.
            var isbwSuccess = (string.IsNullOrEmpty(ret_code_sub) || ret_code_sub == "Z3161");
            if (response.Code == "10000" & isbwSuccess)
            {
                var datares = new XMLResData();
                datares.pay_info = "支付宝刷脸";
                datares.payment = "支付宝刷脸";
                datares.other_info = new Dictionary<String, object>();
                datares.other_info.Add("ret_code_sub", string.IsNullOrEmpty(ret_code_sub) ? "Z3161" : ret_code_sub);
                datares.other_info.Add("ret_message_sub", isbwSuccess ? "操作成功" : response.ret_code_sub);
                if (!string.IsNullOrEmpty(response.zim_id))
                {
                    datares.other_info.Add("zim_id", response.zim_id);
                }
                if (!string.IsNullOrEmpty(response.zim_init_client_data))
                {
                    datares.other_info.Add("zim_init_client_data", response.zim_init_client_data);
                }
                return XMLResult.Success(datares, "操作成功");
            }
            return XMLResult.Faild(GetFacepayErrorMsg(response), "远程错误");

        }
        /// <summary>
        /// Maps ftoken-query failures: eight known SubCodes get fixed messages, and any other code
        /// falls back to SubMsg, then Msg, then "调用失败".
        /// </summary>
        private static string GetFacepayQueryErrorMsg(ZolozAuthenticationCustomerFtokenQueryResponse response)
        {
            switch (response.SubCode)
            {
                case "SYSTEM_ERROR":
                    {
                        return "系统繁忙，服务器异常，可能发生了网络或者系统异常，导致服务调用失败，商户可以用同样的请求发起重试";
                    }
                case "INVALID_PARAMETER":
                    {
                        return "请求入参无效，请根据接口返回的参数非法的具体错误信息，修改参数后进行重试";
                    }
                case "BIZ_ERROR":
                    {
                        return "业务异常，请排查人脸是否比对成功";
                    }
                case "FTOKEN_INVALID":
                    {
                        return "FTOKEN非法，请检查FTOKEN是否有效以及是否人脸比对通过";
                    }
                case "TOKEN_CONSUMED":
                    {
                        return "token已经消费，请重新尝试";
                    }
                case "TOKEN_EXPIRED":
                    {
                        return "token已经过期，请重新尝试";
                    }
                case "TOKEN_NOT_FOUND":
                    {
                        return "ftoken不存在，请检查下ftoken是否正确";
                    }
                case "UID_NOT_FOUND":
                    {
                        return "支付宝用户ID匹配不对，请检查ftoken是否正确";
                    }
                default:
                    {
                        if (!string.IsNullOrEmpty(response.SubMsg))
                        {
                            return response.SubMsg;
                        }
                        if (!string.IsNullOrEmpty(response.Msg))
                        {
                            return response.Msg;
                        }
                        return "调用失败";
                    }
            }
        }
        /// <summary>
        /// 查询刷脸一码付认证结果
        /// </summary>
        /// <param name="ftoken">ftoken经Base64编码后放入二维码的值中</param>
        /// <param name="biz_type">单据类型，当推出的二维码用于下单收款时，固定为pay；当推出的二维码用于无条件停车优惠权益下发时，固定为deduct。</param>
        /// <param name="zim_id">唯一标识,为刷脸设备传入SDK的这次刷脸行为的唯一标识（该值可以不传）</param>
        public XmlDocument GetAliPayFacepayOrderQuery(string ftoken, string biz_type, string zim_id)
        {
            Com.Alipay.Domain.ZolozAuthenticationCustomerFtokenQueryContentBuilder _bizModel = new Com.Alipay.Domain.ZolozAuthenticationCustomerFtokenQueryContentBuilder()
            {
                ftoken = ftoken,
                biz_type = biz_type,
                zim_id = zim_id
            };
            ZolozAuthenticationCustomerFtokenQueryResponse response = serviceClient.ftokenQuery(_bizModel);
            if (response == null)
            {
                return XMLResult.Faild("调用支付宝刷脸订单查询接口异常，请稍后重试", "远程错误");
            }
            System.Console.WriteLine(response.Body);
            // Unlike the initialise call, success here requires code 10000 and no SubCode at all.
            // Each identity field goes into other_info only when present, and uid_tel_pair_list is
            // stored as a JSON string.
            if (response.Code == "10000" && string.IsNullOrEmpty(response.SubCode))
            {
                var datares = new XMLResData();
                datares.pay_info = "支付宝刷脸";
                datares.payment = "支付宝刷脸";
                datares.other_info = new Dictionary<String, object>();
                if (!string.IsNullOrEmpty(response.uid))
                {
                    datares.other_info.Add("uid", response.uid);
                }
                if (!string.IsNullOrEmpty(response.open_id))
                {
                    datares.other_info.Add("open_id", response.open_id);
                }
                if (response.uid_tel_pair_list != null && response.uid_tel_pair_list.Count > 0)
                {
                    datares.other_info.Add("uid_tel_pair_list", Newtonsoft.Json.JsonConvert.SerializeObject(response.uid_tel_pair_list));
                }
                if (!string.IsNullOrEmpty(response.age_check_result))
                {
                    datares.other_info.Add("age_check_result", response.age_check_result);
                }
                if (!string.IsNullOrEmpty(response.cert_no))
                {
                    datares.other_info.Add("cert_no", response.cert_no);
                }
                if (!string.IsNullOrEmpty(response.cert_name))
                {
                    datares.other_info.Add("cert_name", response.cert_name);
                }
                if (!string.IsNullOrEmpty(response.face_id))
                {
                    datares.other_info.Add("face_id", response.face_id);
                }
                return XMLResult.Success(datares, "操作成功");
            }
            return XMLResult.Faild(GetFacepayQueryErrorMsg(response), "远程错误");
        }

        /// <summary>
        /// 处理错误码统一全U
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        private string toEvrolinCode_(string code)
        {
            // Codes are compared upper-cased, so "acq.trade_not_exist" still maps to
            // ORDER_NOTEXIST. Null, empty and unlisted codes all become SYSTEM_ERROR.
            switch (string.IsNullOrEmpty(code) ? null : code.ToUpper())
            {
                case "ACQ.INVALID_PARAMETER":
                case "ACQ.ACCESS_FORBIDDEN":
                case "ACQ.TOTAL_FEE_EXCEED":
                case "ACQ.EXIST_FORBIDDEN_WORD":
                case "ACQ.PARTNER_ERROR":
                case "ACQ.BUYER_SELLER_EQUAL":
                case "ACQ.TRADE_BUYER_NOT_MATCH":
                case "ACQ.REFUND_AMT_NOT_EQUAL_TOTAL":
                case "ACQ.SMILE_PAY_MERCHANT_NOT_MATCH"://Smile To Pay
                    return "PARAM_ERROR";
                case "ACQ.CONTEXT_INCONSISTENT":
                    return "SIGN_ERROR";
                case "ACQ.TRADE_HAS_SUCCESS":
                    return "ORDER_PAID";
                case "ACQ.TRADE_HAS_CLOSE":
                    return "ORDER_CLOSED";
                case "ACQ.BUYER_ENABLE_STATUS_FORBID":
                case "ACQ.ERROR_BALANCE_PAYMENT_DISABLE":
                    return "NO_AUTH";
                case "ACQ.USER_FACE_PAYMENT_SWITCH_OFF":
                case "ACQ.PAYMENT_AUTH_CODE_INVALID":
                case "ACQ.MOBILE_PAYMENT_SWITCH_OFF":
                case "ACQ.PULL_MOBILE_CASHIER_FAIL":
                case "ACQ.PAYMENT_FAIL":
                case "ACQ.BUYER_PAYMENT_AMOUNT_DAY_LIMIT_ERROR":
                case "ACQ.BUYER_PAYMENT_AMOUNT_MONTH_LIMIT_ERROR":
                case "ACQ.ERROR_BUYER_CERTIFY_LEVEL_LIMIT":
                case "ACQ.NO_PAYMENT_INSTRUMENTS_AVAILABLE":
                    return "AUTH_CODE_ERROR";
                case "ACQ.SELLER_BALANCE_NOT_ENOUGH":
                case "ACQ.REASON_TRADE_BEEN_FREEZEN":
                case "ACQ.BUYER_BALANCE_NOT_ENOUGH":
                case "ACQ.BUYER_BANKCARD_BALANCE_NOT_ENOUGH":
                    return "INSUFFICIENT_BALANCE";
                case "ACQ.TRADE_NOT_EXIST":
                    return "ORDER_NOTEXIST";
                default:
                    return "SYSTEM_ERROR";
            }

        }
        /// <summary>
        /// Gives the display name for a fund channel code, compared upper-cased; unlisted codes get
        /// "未知渠道".
        /// </summary>
        private string FundChannel_(string code)
        {
            switch (code.ToUpper())
            {
                case "COUPON":
                    return "支付宝红包";
                case "ALIPAYACCOUNT":
                    return "支付宝余额";
                case "POINT":
                    return "集分宝";
                case "DISCOUNT":
                    return "折扣券";
                case "PCARD":
                    return "预付卡";
                case "FINANCEACCOUNT":
                    return "余额宝";
                case "MCARD":
                    return "商家储值卡";
                case "MDISCOUNT":
                    return "商户优惠券";
                case "MCOUPON":
                    return "商户红包";
                case "PCREDIT":
                    return "蚂蚁花呗";
                default:
                    return "未知渠道";
            }
        }
        /// <summary>
        /// 获取具体
        /// </summary>
        /// <returns></returns>
        private string GetPayment()
        {
            if (this.isacronym == "0")
            {
                return "支付宝";
            }
            return this.isacronym;
        }

        /// <summary>
        /// 根据多门店进行支付渠道的轮训和写死
        /// </summary>
        void HandleManyAct(string order_id)
        {
            // Picks one account for a payment. order_idlist in DataCache holds recent order ids,
            // and the new id is appended while the list has fewer than 1000 entries. Once the list
            // reaches 1000, or is missing, it restarts with just this id, so positions run from 0
            // to 999.
            List<string> order = (List<string>)DataCache.GetCache("order_idlist");
            List<ManyAct> cachemanyActList = (List<ManyAct>)DataCache.GetCache("manyActList");
            if (order != null && order.Count < 1000)
            {
                order.Add(order_id);
                DataCache.SetCache("order_idlist", order);
            }
            else
            {
                order = new List<string>();
                order.Add(order_id);
                DataCache.SetCache("order_idlist", order);
            }

            if (cachemanyActList == null)
            {
                // On a cache miss the manyAct JSON is expanded into a weighted list where each
                // account appears 1000 × proportion / 100 times. Fractions round up because the
                // loop runs while i < count, so 33.5 gives 34 entries. With proportions 30 and 70
                // the list holds 300 and 700 entries, and the shuffled list is stored in the
                // cache.
                var manyActs = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ManyAct>>(_manyAct);
                cachemanyActList = new List<ManyAct>();
                manyActs.ForEach(x =>
                {
                    var count = 1000 * (Convert.ToDecimal(x.proportion) / 100);
                    for (int i = 0; i < count; i++)
                    {
                        cachemanyActList.Add(x);
                    }
                });
                var shuffledActs = RandomSortList(cachemanyActList);
                DataCache.SetCache("manyActList", shuffledActs);
            }

            // The account is the weighted entry at this order's position in order_idlist.
            // FindIndex returns the first match, so a repeated order_id reuses its earlier
            // position while the list lasts. A position past the end of the weighted list falls
            // back to entry 0; the order at index 300 takes weighted entry 300.
            int num = order.FindIndex(item => item.Equals(order_id));
            if (num >= cachemanyActList.Count)
            {
                num = 0;
            }
            ManyAct manyAct = cachemanyActList[num];
            // Switching _pid, _usrToken and serviceClient here is what sends the following
            // tradePay to the chosen account.
            _pid = manyAct.pid;
            _usrToken = manyAct.appauthtoken;
            serviceClient = Com.Alipay.F2FBiz.CreateClientInstance(_uri, _appid, _sslcert, _version, _sign_type, _pslcert, _charset, _usrToken);
        }


        /// <summary>
        /// Builds a random permutation by inserting each item at a random index from 0 to the
        /// current count. The input list is left unchanged, and a new Random is created for each
        /// call.
        /// </summary>
        public List<T> RandomSortList<T>(List<T> ListT)
        {
            Random random = new Random();
            List<T> newList = new List<T>();
            foreach (T item in ListT)
            {
                newList.Insert(random.Next(newList.Count + 1), item);
            }
            return newList;
        }

        /// <summary>
        /// Runs a query (type 0), refund (type 1) or cancel (type 2) against each account in
        /// manyAct order, rebuilding serviceClient for each, and stops at the first result with
        /// return_code SUCCESS. If none succeeds, the last account's document is returned and the
        /// account fields stay on that account. An empty account list returns an empty XDocument.
        /// </summary>
        public XDocument HandleManyAct(int type, string auth_type, string order_id, string pay_nd, string rec_organ, string refund_id, int money, int refund_fee, string rec_device, string rec_man, string reason)
        { 
            try
            {
                // isdigui has to be true before the calls below so that Inquire, Refund and Cancel
                // run their single-account path instead of coming back here; the finally block
                // sets it to false on every exit.
                isdigui = true;
                var manyActs = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ManyAct>>(_manyAct);
                QueryRecord qr = new QueryRecord();
                RefundRecord rr = new RefundRecord();
                bool isSuccess = false;
                XDocument xdoc = new XDocument();
                //测试渠道
                foreach (var item in manyActs)
                {
                    _pid = item.pid;
                    _usrToken = item.appauthtoken;
                    serviceClient = Com.Alipay.F2FBiz.CreateClientInstance(_uri, _appid, _sslcert, _version, _sign_type, _pslcert, _charset, _usrToken);
                    switch (type)
                    {
                        case 0:
                            xdoc = this.Inquire(auth_type, order_id, pay_nd, rec_organ, ref qr);
                            isSuccess = IsBsinessSuccess(xdoc.ToString());
                            break;
                        case 1:
                            xdoc = this.Refund(auth_type, refund_id, order_id, pay_nd, money, refund_fee, rec_organ, rec_device, rec_man, reason,ref rr);
                            isSuccess = IsBsinessSuccess(xdoc.ToString());
                            break;
                        case 2:
                            xdoc = this.Cancel(order_id, rec_organ, rec_device, rec_man, 0);
                            isSuccess = IsBsinessSuccess(xdoc.ToString());
                            break;
                    }
                    if (isSuccess)
                    {
                        break;
                    }
                }

                return xdoc;
            }
            catch (Exception ex)
            {
                XDocument result = XDocument.Parse("<WU_ROOT><HEAD xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/></WU_ROOT>");
                XElement xEReturn_DATA = new XElement("RETURN_DATA");
                result.Root.Add(new XElement("BODY", xEReturn_DATA));
                // Any exception returns an error HEAD titled 系统错误 with the escaped message,
                // including a bad manyAct JSON or an exception thrown by Refund.
                return XDocument.Parse("<WU_ROOT><HEAD xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>系统错误</TITLE><MESSAGE>" + System.Security.SecurityElement.Escape(ex.InnerException?.Message + ex.Message) + "</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            finally
            {
                isdigui = false;
            }
        }


        /// <summary>
        /// 检测返回的状态结果是否为SUCCESS
        /// </summary>
        /// <param name="xmlresult"></param>
        /// <returns></returns>
        private bool IsBsinessSuccess(string xmlresult)
        {

            // Parses the result text and reads /WU_ROOT/BODY/RETURN_DATA/return_code. Error
            // documents with an empty BODY have no such node and count as failure, which makes
            // HandleManyAct try the next account.
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xmlresult);
            var returnCode = xmlDoc.SelectSingleNode("/WU_ROOT/BODY/RETURN_DATA/return_code");
            if (returnCode == null)
            {
                return false;
            }
            return returnCode.InnerText == "SUCCESS";
        }
    }
}
