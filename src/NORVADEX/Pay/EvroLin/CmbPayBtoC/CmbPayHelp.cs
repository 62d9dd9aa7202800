using CCB_B2CPay_Util;
using CmbPayBtoC;
using Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Linq;
using NORVADEX.Pay.EvroLin.CmbPayBtoC.Model;
using NORVADEX.Pay.EvroLin.PayRecord;

namespace NORVADEX.Pay.EvroLin.CmbPayBtoC
{
    public class Submit
    {

        /// <summary>
        /// 支付方式显示 (0,招行+支付方式 1,只有支付方式 2,只有招行 其他,自定义名称)
        /// </summary>
        private string isacronym { get; set; }
        /// <summary>
        /// 接口地址
        /// </summary>
        private string api { get; set; }
        /// <summary>
        /// 机构号
        /// </summary>
        private string MER_ID { get; set; }
        /// <summary>
        /// 操作员
        /// </summary>
        private string USER_ID { get; set; }

        /// <summary>
        /// 招行开发者平台appid
        /// </summary>
        private string APPID { get; set; }
        /// <summary>
        /// 招行开发者平台secret
        /// </summary>
        private string APP_SECRET { get; set; }

        /// <summary>
        /// 秘钥串key
        /// </summary>
        private string SM_PRIVATE_KEY { get; set; }

        private string SM_PUBLIC_KEY { get; set; }
        public string _isupload { get; set; }

        /// <summary>
        /// 商品信息
        /// </summary>
        public string cbcgoods { get; set; }

        /// <summary>
        /// 设备号
        /// </summary>
        public string termId { get; set; }

        public Submit() { }

        /// <summary>
        /// 招行支付配置
        /// </summary>
        /// <param name="filename">文件路径</param>
        /// <param name="rec_organ">网点号</param>
        public Submit(string filename, string rec_organ)
        {
            XElement xel = null;
            try
            {
                xel = Utils.FileEncrypt.DecryptFile(filename, GetSystemInfo.GetMacAddress());
                if (xel != null)
                {

                    termId = "00000000";
                    api = xel.Element("api")?.Value.Trim();
                    MER_ID = xel.Element("MER_ID")?.Value.Trim();
                    USER_ID = xel.Element("USER_ID")?.Value.Trim();
                    APPID = xel.Element("APPID")?.Value.Trim();
                    APP_SECRET = xel.Element("APP_SECRET")?.Value.Trim();
                    SM_PRIVATE_KEY = xel.Element("SM_PRIVATE_KEY")?.Value.Trim();
                    SM_PUBLIC_KEY = xel.Element("SM_PUBLIC_KEY")?.Value.Trim();
                    cbcgoods = xel.Element("cbcgoods") == null || string.IsNullOrEmpty(xel.Element("cbcgoods").Value) ? "" : xel.Element("cbcgoods").Value.Trim();
                    isacronym = xel.Element("isacronym") == null || string.IsNullOrEmpty(xel.Element("isacronym").Value) ? "0" : xel.Element("isacronym").Value.Trim();
                    _isupload = xel.Element("isupload") != null ? xel.Element("isupload").Value.Trim() : "1";
                    List<CodeRelation> codeRelations = JsonConvert.DeserializeObject<List<CodeRelation>>(xel.Element("CodeRelation").Value.Trim());
                    var c = codeRelations?.FirstOrDefault(x => x.Code == rec_organ);
                    if (c != null)
                    {
                        USER_ID = c.USER_ID;
                        if (!string.IsNullOrEmpty(c.termId))
                        {
                            termId = c.termId;
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                throw new Exception("加载配置出错,请检查" + ex.Message + ex.InnerException?.Message);
            }
        }

        /// <summary>
        /// 支付接口
        /// </summary>
        /// <param name="auth_type">支付类型( 10:条码,20:二维码) </param>
        /// <param name="order_id">订单号(商户订单号)</param>
        /// <param name="subject">商品信息</param>
        /// <param name="money">支付金额(单位:分)</param>
        /// <param name="discountableMoney">可优惠金额</param>
        /// <param name="auth_code">支付授权码(条码)</param>
        /// <param name="rec_organ">机构编码</param>
        /// <param name="rec_device">设备(终端号)</param>
        /// <param name="rec_man">收银员</param>
        /// <param name="goods_info">商品详细列表</param>
        /// <returns></returns>
        public System.Xml.XmlDocument Pay(string auth_type, string order_id, string subject, int money, decimal discountableMoney, string auth_code, string rec_organ, string rec_device, string rec_man, string goods_info, ref PayRecord.PayRecord pr)
        {
            XDocument result = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement rdate = new XElement("RETURN_DATA");
            result.Root.Add(new XElement("BODY", rdate));
            string resultstr = "";
            try
            {
                NoPay.Submit.Log("CmbPayBtoC", order_id + "====支付请求参数开始:");
                Dictionary<string, string> sortedParams = BasesortedParams();
                Dictionary<string, string> bizContent = new Dictionary<string, string>
             {
                 { "merId", MER_ID},
                 { "orderId", order_id },
                 { "authCode", auth_code },
                 { "userId", USER_ID },
                 { "termId", termId },
                 { "notifyUrl", "https://cn.bing.com/" },
                 { "txnAmt", money.ToString() },
                 { "currencyCode", "156" },
                 { "body", order_id },
                 { "tradeScene", "OFFLINE" },
                 { "attach", rec_organ }
             };
                //处理商品信息折扣优惠
                var goodInfos = JsonConvert.DeserializeObject<List<YGoodsInfo>>(goods_info);
                List<PostGoods> postGoods = new List<PostGoods>();
                string codes = ((PayRecordHelp)pr)?.ActGoods;
                codes += cbcgoods;
                bool isP = new Common.GoodSHelper().Isup(goods_info, codes, ref postGoods);
                if (((PayRecordHelp)pr).IsUpGoods || _isupload == "1") { isP = true; }
                var codeList = codes?.Split(',')?.ToList();
                if (isP)
                {
                    List<GoodsInfo> goodinfos = new List<GoodsInfo>();
                    goodInfos.ToList().ForEach(x =>
                    {
                        if (codeList.Exists(c => c == x.goods_id))
                        {
                            int goodsQuantity = Convert.ToInt32(x.quantity * 10000 / 10000);
                            goodsQuantity = goodsQuantity == 0 ? 1 : goodsQuantity;
                            goodinfos.Add(new GoodsInfo()
                            {
                                goods_id = x.goods_id,
                                goods_name = x.goods_name,
                                quantity = goodsQuantity,
                                price = Convert.ToInt32(x.price * 100)
                            });
                        }
                    });
                    var cn = JsonConvert.SerializeObject(new GoodsDetail()
                    {
                        cost_price = money,
                        goods_detail = goodinfos
                    });
                    if (goodinfos.Count > 0)
                    {
                        bizContent.Add("itemDiscount", cn);
                        NoPay.Submit.Log("CmbPayBtoC", "单品优惠itemDiscount:" + cn);
                    }
                }
                var ip = DataCache.GetCache("CmbPayBtoCdevice_ip");
                if (ip == null)
                {
                    ip = IPHelper.GetPid();
                    DataCache.SetCache("CmbPayBtoCdevice_ip", ip);
                }
                var ips = JsonConvert.SerializeObject(new { ip = ip, deviceType = "11", deviceId = GetSystemInfo.GetMacAddress() });
                NoPay.Submit.Log("CmbPayBtoC", order_id + "ip信息:" + ips);
                string terminalInfo = global::CmbPayBtoC.Sm4Crypto.EncryptCBC(new global::CmbPayBtoC.Sm4Crypto(ips));
                sortedParams.Add("encryptKey", GmUtil.generateSmSignPub("1234567890123456", SM_PUBLIC_KEY));

                bizContent.Add("terminalInfo", terminalInfo);
                bizContent = bizContent.OrderBy(m => m.Key).ToDictionary(p => p.Key, o => o.Value);
                sortedParams.Add("biz_content", JsonConvert.SerializeObject(bizContent));
                sortedParams.Add("sign", SignUtil.GetSign(sortedParams, SM_PRIVATE_KEY));
                NoPay.Submit.Log("CmbPayBtoC", order_id + "====支付请求参数:" + JsonConvert.SerializeObject(sortedParams));
                NoPay.Submit.Log("CmbPayBtoC", order_id + "====支付请求头:" + JsonConvert.SerializeObject(GetHeader(sortedParams)));
                resultstr = WebUtil.PostForEntity(api + ApiUrl.Unifiedorder, JsonConvert.SerializeObject(sortedParams), GetHeader(sortedParams));
                NoPay.Submit.Log("CmbPayBtoC", order_id + "====支付响应参数:" + resultstr);
                var res = JsonConvert.DeserializeObject<CBCResponseRoot>(resultstr);
                if (res.returnCode == "SUCCESS")
                {
                    if (res.respCode == "SUCCESS")
                    {
                        var data = JsonConvert.DeserializeObject<BIZRoot>(Query(order_id, false).biz_content);
                        if (data.tradeState == "S")
                        {
                            rdate.Add(new XElement("return_code", "SUCCESS"));
                            rdate.Add(new XElement("MESSAGE", ""));
                            rdate.Add(new XElement("order_id", order_id));
                            rdate.Add(new XElement("pay_nd", data.cmbOrderId));
                            rdate.Add(new XElement("thirdOrderId", data.thirdOrderId));
                            rdate.Add(new XElement("money_type", "CNY"));
                            rdate.Add(new XElement("money", Convert.ToDecimal(data.txnAmt) / 100));
                            rdate.Add(new XElement("pay_info", "招行_支付"));
                            string p = GetPayType(data.payType);
                            rdate.Add(new XElement("payment", p));
                        }
                        else if (data.tradeState == "P")
                        {
                            rdate.Add(new XElement("return_code", "TIME_OUT"));
                            rdate.Add(new XElement("MESSAGE", "用户支付中,请稍后查询"));
                            rdate.Add(new XElement("order_id", order_id));
                            rdate.Add(new XElement("pay_nd", ""));
                        }
                        else
                        {
                            result = XDocument.Parse($@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>支付失败,支付状态为:{data.tradeState}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        }
                    }
                    else
                    {
                        result = XDocument.Parse($@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>下单成功 支付失败,{System.Security.SecurityElement.Escape(resultstr)}</MESSAGE></HEAD><BODY/></WU_ROOT>");

                    }


                }
                else
                {
                    result = XDocument.Parse($@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>下单失败 :{System.Security.SecurityElement.Escape(resultstr)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (WebException ex)
            {
                NoPay.Submit.Log("CmbPayBtoC", order_id + "======客户端网络异常：" + ex.Message + ex.InnerException?.Message);
                rdate.Add(new XElement("return_code", "TIME_OUT"));
                rdate.Add(new XElement("MESSAGE", "客户端网络异常,请检查服务器网络"));
                rdate.Add(new XElement("order_id", order_id));
                rdate.Add(new XElement("pay_nd", ""));
                System.Threading.Thread.Sleep(2000);
                return Inquire(order_id, "", auth_type, rec_organ);
            }
            catch (Exception ex)
            {

                result = XDocument.Parse($@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>支付内部错误</TITLE><MESSAGE>{System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + resultstr)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(result.ToString());

            return xmlDoc;
        }
        /// <summary>
        /// 查询接口
        /// </summary>
        /// <param name="order_id">订单号(商户订单号)</param>
        /// <param name="pay_nd">支付訂單號(招行支付宝等三方平台订单号)</param>
        /// <param name="auth_type">支付类型( 10:条码,20:二维码) </param>
        /// <returns></returns>
        public System.Xml.XmlDocument Inquire(string order_id, string pay_nd, string auth_type, string rec_organ)
        {
            XDocument result = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement rdate = new XElement("RETURN_DATA");
            result.Root.Add(new XElement("BODY", rdate));
            string resultstr = "";
            try
            {
                var msg = QueryIN(order_id, true);
                if (msg.respCode == "SUCCESS")
                {
                    var data = JsonConvert.DeserializeObject<BIZRoot>(msg.biz_content);
                    if (data.tradeState == "S")
                    {
                        rdate.Add(new XElement("return_code", "SUCCESS"));
                        rdate.Add(new XElement("MESSAGE", ""));
                        rdate.Add(new XElement("order_id", order_id));
                        rdate.Add(new XElement("pay_nd", data.cmbOrderId));
                        rdate.Add(new XElement("thirdOrderId", data.thirdOrderId));
                        rdate.Add(new XElement("money_type", "CNY"));
                        rdate.Add(new XElement("money", Convert.ToDecimal(data.txnAmt) / 100));
                        rdate.Add(new XElement("pay_info", "招行_支付"));
                        string p = GetPayType(data.payType);
                        rdate.Add(new XElement("payment", p));
                    }
                    else if (data.tradeState == "P")
                    {
                        rdate.Add(new XElement("return_code", "TIME_OUT"));
                        rdate.Add(new XElement("MESSAGE", "用户支付中,请稍后查询"));
                        rdate.Add(new XElement("order_id", order_id));
                        rdate.Add(new XElement("pay_nd", ""));
                    }
                    else
                    {
                        result = XDocument.Parse($@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>查询失败,支付状态为:{data.tradeState}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                }
                else
                {
                    result = XDocument.Parse($@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>查询失败 支付失败,{resultstr}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (WebException)
            {
                rdate.Add(new XElement("return_code", "TIME_OUT"));
                rdate.Add(new XElement("MESSAGE", "客户端网络异常,请检查服务器网络"));
                rdate.Add(new XElement("order_id", order_id));
                rdate.Add(new XElement("pay_nd", ""));
            }
            catch (Exception ex)
            {

                result = XDocument.Parse($@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>查询内部错误</TITLE><MESSAGE>{System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + resultstr)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(result.ToString());

            return xmlDoc;
        }
        /// <summary>
        /// 退款接口
        /// </summary>
        /// <param name="refund_id">退款订单号</param>
        /// <param name="order_id">订单号(商户订单号)</param>
        /// <param name="pay_nd">支付訂單號(招行支付宝等三方平台订单号)</param>
        /// <param name="money">退款金额</param>
        /// <param name="refund_fee">退款手续费</param>
        /// <param name="auth_type">支付类型( 10:条码,20:二维码) </param>
        /// <param name="rec_device">设备(终端号)</param>
        /// <param name="rec_man">收银员</param>
        /// <param name="reason">退款原因</param>
        /// <returns></returns>
        public System.Xml.XmlDocument Refund(string refund_id, string order_id, string pay_nd, int money, int refund_fee, string auth_type, string rec_organ, string rec_device, string rec_man, string reason)
        {
            XDocument result = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement rdate = new XElement("RETURN_DATA");
            result.Root.Add(new XElement("BODY", rdate));
            string resultstr = "";
            try
            {
                if (RefundCache.GetRefundRedis(refund_id, order_id, pay_nd))
                {
                    XmlDocument xmlDocs = new XmlDocument();
                    var msg = QueryRfund(refund_id);
                    if (msg.respCode == "SUCCESS")
                    {
                        var data = JsonConvert.DeserializeObject<BIZRoot>(msg.biz_content);
                        if (data.tradeState == "S")
                        {
                            data = JsonConvert.DeserializeObject<BIZRoot>(Query(order_id, false).biz_content);
                            rdate.Add(new XElement("return_code", "SUCCESS"));
                            rdate.Add(new XElement("MESSAGE", ""));
                            rdate.Add(new XElement("order_id", order_id));
                            rdate.Add(new XElement("pay_nd", data.cmbOrderId));
                            rdate.Add(new XElement("money_type", "CNY"));
                            rdate.Add(new XElement("money", Convert.ToDecimal(data.txnAmt) / 100));
                            rdate.Add(new XElement("pay_info", "招行_支付"));
                            string p = GetPayType(data.payType);
                            rdate.Add(new XElement("payment", p));
                        }
                        else
                        {
                            result = XDocument.Parse($@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>退款失败,退款状态为:{data.tradeState}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        }
                    }
                    else
                    {
                        result = XDocument.Parse($@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>退款失败,{System.Security.SecurityElement.Escape(resultstr)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                    xmlDocs.LoadXml(result.ToString());
                    return xmlDocs;
                }
                Dictionary<string, string> sortedParams = BasesortedParams();
                Dictionary<string, string> bizContent = new Dictionary<string, string>
            {
                { "merId", MER_ID},
                { "orderId", refund_id.ToString() },
                { "userId", USER_ID },
                { "origOrderId", order_id },
                 { "txnAmt", money.ToString() },
                { "refundAmt", refund_fee.ToString() }
            };
                bizContent = bizContent.OrderBy(m => m.Key).ToDictionary(p => p.Key, o => o.Value);

                sortedParams.Add("biz_content", JsonConvert.SerializeObject(bizContent));
                sortedParams.Add("sign", SignUtil.GetSign(sortedParams, SM_PRIVATE_KEY));
                NoPay.Submit.Log("CmbPayBtoC", order_id + "====退款请求参数:" + JsonConvert.SerializeObject(sortedParams));
                NoPay.Submit.Log("CmbPayBtoC", order_id + "====退款请求头:" + JsonConvert.SerializeObject(GetHeader(sortedParams)));
                resultstr = global::CmbPayBtoC.WebUtil.PostForEntity(api + ApiUrl.refund, JsonConvert.SerializeObject(sortedParams), GetHeader(sortedParams));
                NoPay.Submit.Log("CmbPayBtoC", order_id + "====退款响应参数:" + resultstr);

                var res = JsonConvert.DeserializeObject<CBCResponseRoot>(resultstr);
                if (res.returnCode == "SUCCESS")
                {
                    var msg = QueryRfund(refund_id);
                    if (msg.respCode == "SUCCESS")
                    {
                        var data = JsonConvert.DeserializeObject<BIZRoot>(msg.biz_content);
                        if (data.tradeState == "S")
                        {
                            data = JsonConvert.DeserializeObject<BIZRoot>(Query(order_id, false).biz_content);
                            rdate.Add(new XElement("return_code", "SUCCESS"));
                            rdate.Add(new XElement("MESSAGE", ""));
                            rdate.Add(new XElement("order_id", order_id));
                            rdate.Add(new XElement("pay_nd", data.cmbOrderId));
                            rdate.Add(new XElement("money_type", "CNY"));
                            rdate.Add(new XElement("money", Convert.ToDecimal(data.txnAmt) / 100));
                            rdate.Add(new XElement("pay_info", "招行_支付"));
                            string p = GetPayType(data.payType);
                            rdate.Add(new XElement("payment", p));
                        }
                        else
                        {
                            result = XDocument.Parse($@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>退款失败,退款状态为:{data.tradeState}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                        }
                    }
                    else
                    {
                        result = XDocument.Parse($@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>退款失败,{System.Security.SecurityElement.Escape(resultstr)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                }
                else
                {
                    result = XDocument.Parse($@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>退款失败 :{System.Security.SecurityElement.Escape(resultstr)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
            }
            catch (WebException)
            {
                XmlDocument xmlDocs = new XmlDocument();
                try
                {
                var msg = QueryRfund(refund_id);
                if (msg.respCode == "SUCCESS")
                {
                    var data = JsonConvert.DeserializeObject<BIZRoot>(msg.biz_content);
                    if (data.tradeState == "S")
                    {
                        data = JsonConvert.DeserializeObject<BIZRoot>(Query(order_id, false).biz_content);
                        rdate.Add(new XElement("return_code", "SUCCESS"));
                        rdate.Add(new XElement("MESSAGE", ""));
                        rdate.Add(new XElement("order_id", order_id));
                        rdate.Add(new XElement("pay_nd", data.cmbOrderId));
                        rdate.Add(new XElement("money_type", "CNY"));
                        rdate.Add(new XElement("money", Convert.ToDecimal(data.txnAmt) / 100));
                        rdate.Add(new XElement("pay_info", "招行_支付"));
                        string p = GetPayType(data.payType);
                        rdate.Add(new XElement("payment", p));
                    }
                    else
                    {
                        result = XDocument.Parse($@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>退款失败,退款状态为:{data.tradeState}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                    }
                }
                else
                {
                    result = XDocument.Parse($@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>远程错误</TITLE><MESSAGE>退款失败,{System.Security.SecurityElement.Escape(resultstr)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
                }
                catch (Exception ex)
                {
                    result = XDocument.Parse($@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款内部错误</TITLE><MESSAGE>{System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + resultstr)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
                }
                xmlDocs.LoadXml(result.ToString());
                return xmlDocs;
            }
            catch (Exception ex)
            {
                result = XDocument.Parse($@"<WU_ROOT><HEAD xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""><TYPE>REMOTEACCESS</TYPE><CODE>200</CODE><TITLE>退款内部错误</TITLE><MESSAGE>{System.Security.SecurityElement.Escape(ex.Message + ex.InnerException?.Message + resultstr)}</MESSAGE></HEAD><BODY/></WU_ROOT>");
            }
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(result.ToString());

            return xmlDoc;
        }
        /// <summary>
        /// 撤单支付
        /// </summary>
        /// <param name="auth_type">支付类型( 10:条码,20:二维码) </param>
        /// <param name="order_id">订单号(商户订单号)</param>
        /// <param name="rec_organ">机构编码</param>
        /// <param name="rec_device">设备(终端号)</param>
        /// <param name="rec_man">收银员</param>
        /// <param name="pay_nd">支付訂單號(招行支付宝等三方平台订单号)</param>
        /// <param name="cancel_Id">撤销Id</param>
        /// <param name="money">支付金额(单位:分)</param>
        /// <returns></returns>
        public System.Xml.XmlDocument Cancel(string auth_type, string order_id, string rec_organ, string rec_device, string rec_man, string pay_nd, string cancel_Id, int money)
        {
            XDocument result = XDocument.Parse(@"<WU_ROOT><HEAD xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""/></WU_ROOT>");
            XElement rdate = new XElement("RETURN_DATA");
            result.Root.Add(new XElement("BODY", rdate));



            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(result.ToString());

            return xmlDoc;
        }

        /// <summary>
        /// 对账接口
        /// </summary>
        public void Dowload()
        {
            Dictionary<string, string> sortedParams = BasesortedParams();
            Dictionary<string, string> bizContent = new Dictionary<string, string>
            {
                { "merId", MER_ID},
                { "billDate", "20220325" }
            };
            bizContent = bizContent.OrderBy(m => m.Key).ToDictionary(p => p.Key, o => o.Value);
            sortedParams.Add("biz_content", JsonConvert.SerializeObject(bizContent));
            sortedParams.Add("sign", SignUtil.GetSign(sortedParams, SM_PRIVATE_KEY));
            NoPay.Submit.Log("CmbPayBtoC", "====账单请求参数:" + JsonConvert.SerializeObject(sortedParams));
            NoPay.Submit.Log("CmbPayBtoC", "====账单请求头:" + JsonConvert.SerializeObject(GetHeader(sortedParams)));
            var resultstr = global::CmbPayBtoC.WebUtil.PostForEntity(api + ApiUrl.statementurl, JsonConvert.SerializeObject(sortedParams), GetHeader(sortedParams));
            NoPay.Submit.Log("CmbPayBtoC", "====账单响应参数:" + resultstr);
        }

        #region 私有接口

        /// <summary>
        /// 查询订单
        /// </summary>
        /// <param name="order_id">交易单号</param>
        /// <param name="isquery">是否只查询一次</param>
        /// <returns></returns>
        private CmbPayBtoC.Model.CBCResponseRoot Query(string order_id, bool isquery = false, string orderNum = "")
        {
            string CBMPOLLINGTIMES = ConfigurationManager.AppSettings["LMPollingTimes"];
            int lop = Convert.ToInt32(string.IsNullOrEmpty(CBMPOLLINGTIMES) ? "45" : CBMPOLLINGTIMES);
            string resultstr = "";
            if (isquery) { lop = 1; }
            CBCResponseRoot result = new CBCResponseRoot();
            try
            {
                Dictionary<string, string> sortedParams = BasesortedParams();
                Dictionary<string, string> bizContent = new Dictionary<string, string>
                {
                    { "merId", MER_ID},
                    { "orderId", order_id.ToString() },
                    { "userId", USER_ID }
                };
                bizContent = bizContent.OrderBy(m => m.Key).ToDictionary(p => p.Key, o => o.Value);
                sortedParams.Add("biz_content", JsonConvert.SerializeObject(bizContent));
                sortedParams.Add("sign", SignUtil.GetSign(sortedParams, SM_PRIVATE_KEY));
                NoPay.Submit.Log("CmbPayBtoC", string.Format("{0} {1}====查询请求参数:", order_id, lop) + JsonConvert.SerializeObject(sortedParams));
                NoPay.Submit.Log("CmbPayBtoC", order_id + "====查询请求头:" + JsonConvert.SerializeObject(GetHeader(sortedParams)));
                while (lop > 0)
                {
                    resultstr = global::CmbPayBtoC.WebUtil.PostForEntity(api + ApiUrl.orderquery, JsonConvert.SerializeObject(sortedParams), GetHeader(sortedParams));
                    NoPay.Submit.Log("CmbPayBtoC", order_id + "====查询响应参数:" + resultstr);
                    result = JsonConvert.DeserializeObject<NORVADEX.Pay.EvroLin.CmbPayBtoC.Model.CBCResponseRoot>(resultstr);
                    if (result.returnCode == "SUCCESS" && result.respCode == "SUCCESS")
                    {
                        var biz = JsonConvert.DeserializeObject<BIZRoot>(result.biz_content);
                        if (biz.tradeState == "P")
                        {
                            lop = lop - 1;
                            System.Threading.Thread.Sleep(2000);
                        }
                        else
                        {
                            lop = -1;
                        }
                    }
                    else
                    {
                        lop = -1;
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-DoraBao", "查询异常" + ex.Message + resultstr);
                throw new Exception("查询异常" + ex.Message + resultstr);
            }
        }

        private CmbPayBtoC.Model.CBCResponseRoot QueryIN(string order_id, bool isquery = false, string orderNum = "")
        {
            int lop = 1;
            string resultstr = "";
            if (isquery) { lop = 1; }
            CBCResponseRoot result = new CBCResponseRoot();
            try
            {
                Dictionary<string, string> sortedParams = BasesortedParams();
                Dictionary<string, string> bizContent = new Dictionary<string, string>
                {
                    { "merId", MER_ID},
                    { "orderId", order_id.ToString() },
                    { "userId", USER_ID }
                };
                bizContent = bizContent.OrderBy(m => m.Key).ToDictionary(p => p.Key, o => o.Value);
                sortedParams.Add("biz_content", JsonConvert.SerializeObject(bizContent));
                sortedParams.Add("sign", SignUtil.GetSign(sortedParams, SM_PRIVATE_KEY));
                NoPay.Submit.Log("CmbPayBtoC", string.Format("{0} {1}====查询请求参数:", order_id, lop) + JsonConvert.SerializeObject(sortedParams));
                NoPay.Submit.Log("CmbPayBtoC", order_id + "====查询请求头:" + JsonConvert.SerializeObject(GetHeader(sortedParams)));
                while (lop > 0)
                {
                    resultstr = global::CmbPayBtoC.WebUtil.PostForEntity(api + ApiUrl.orderquery, JsonConvert.SerializeObject(sortedParams), GetHeader(sortedParams));
                    NoPay.Submit.Log("CmbPayBtoC", order_id + "====查询响应参数:" + resultstr);
                    result = JsonConvert.DeserializeObject<NORVADEX.Pay.EvroLin.CmbPayBtoC.Model.CBCResponseRoot>(resultstr);
                    if (result.returnCode == "SUCCESS" && result.respCode == "SUCCESS")
                    {
                        var biz = JsonConvert.DeserializeObject<BIZRoot>(result.biz_content);
                        if (biz.tradeState == "P")
                        {
                            lop = lop - 1;
                            System.Threading.Thread.Sleep(2000);
                        }
                        else
                        {
                            lop = -1;
                        }
                    }
                    else
                    {
                        lop = -1;
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-DoraBao", "查询异常" + ex.Message + resultstr);
                throw new Exception("查询异常" + ex.Message + resultstr);
            }
        }

        /// <summary>
        /// 查询退款订单
        /// </summary>
        /// <param name="order_id">交易单号</param>
        /// <returns></returns>
        private CmbPayBtoC.Model.CBCResponseRoot QueryRfund(string order_id, string orderNum = "")
        {
            string RFDCBMPOLLINGTIMES = ConfigurationManager.AppSettings["RFDLMPollingTimes"];
            int RFDlop = Convert.ToInt32(string.IsNullOrEmpty(RFDCBMPOLLINGTIMES) ? "45" : RFDCBMPOLLINGTIMES);
            string resultstr = "";
            CBCResponseRoot result = new CBCResponseRoot();
            try
            {
                Dictionary<string, string> sortedParams = BasesortedParams();
                Dictionary<string, string> bizContent = new Dictionary<string, string>
                {
                    { "merId", MER_ID},
                    { "orderId", order_id.ToString() },
                    { "userId", USER_ID }
                };
                bizContent = bizContent.OrderBy(m => m.Key).ToDictionary(p => p.Key, o => o.Value);
                sortedParams.Add("biz_content", JsonConvert.SerializeObject(bizContent));
                sortedParams.Add("sign", SignUtil.GetSign(sortedParams, SM_PRIVATE_KEY));
                NoPay.Submit.Log("CmbPayBtoC", string.Format("{0}=={1}====退款查询请求参数:", order_id, RFDlop) + JsonConvert.SerializeObject(sortedParams));
                NoPay.Submit.Log("CmbPayBtoC", string.Format("{0}=={1}==退款查询请求头:", order_id, RFDlop) + JsonConvert.SerializeObject(GetHeader(sortedParams)));
                while (RFDlop-- > 0)
                {
                    resultstr = global::CmbPayBtoC.WebUtil.PostForEntity(api + ApiUrl.refundquery, JsonConvert.SerializeObject(sortedParams), GetHeader(sortedParams));
                    NoPay.Submit.Log("CmbPayBtoC", order_id + "====退款查询响应参数:" + resultstr);
                    result = JsonConvert.DeserializeObject<NORVADEX.Pay.EvroLin.CmbPayBtoC.Model.CBCResponseRoot>(resultstr);
                    if (result.returnCode == "SUCCESS" && result.respCode == "SUCCESS")
                    {
                        var biz = JsonConvert.DeserializeObject<BIZRoot>(result.biz_content);
                        if (biz.tradeState == "P")
                        {
                            RFDlop = RFDlop - 1;
                            System.Threading.Thread.Sleep(3000);
                        }
                        else
                        {
                            RFDlop = -1;
                        }
                    }
                    else
                    {
                        RFDlop = -1;
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                WeixinPay.WeixinPayApiV3.Log.Error2("MicroPay-DoraBao", "退款查询异常" + ex.Message + resultstr);
                throw new Exception("退款查询异常" + ex.Message + resultstr);
            }
        }

        public Dictionary<string, string> BasesortedParams()
        {
            return new Dictionary<string, string>
            {
                { "version", "0.0.1" },
                { "encoding", "UTF-8" },
                 { "signMethod", "02" }
            };
        }

        private string GetPayType(string payType)
        {
            string p = "";
            switch (payType)
            {
                case "WX":
                    p += "微信";
                    break;
                case "ZF":
                    p += "支付宝";
                    break;
                case "YL":
                    p += "云闪付";
                    break;
                default:
                    p = "其他";
                    break;
            }
            // 0 招行支付方式 1 只有支付方式 2 只有招行 其他 自定义名称
            if (isacronym == "0" || string.IsNullOrEmpty(isacronym)) { p = "招行" + p; }
            else if (isacronym == "1") { }
            else if (isacronym == "2") { p = "招行"; }
            else { p = isacronym; }
            return p;
        }

        private Dictionary<string, string> GetHeader(Dictionary<string, string> sortedParams)
        {
            long timestamp = ConvertDateTime(System.DateTime.Now) / 10000000;
            Dictionary<string, string> appSecretDict = new Dictionary<string, string>
            {
                { "appid", APPID},
                { "secret", APP_SECRET},
                { "sign", sortedParams["sign"] },
                { "timestamp", "" + timestamp }
            };
            string apiSign = global::CmbPayBtoC.MD5Util.GetMD5(SignUtil.GetSignContent(appSecretDict), "UTF-8");
            Dictionary<string, string> headers = new Dictionary<string, string>
            {
                { "appid", APPID},
                { "timestamp",  "" + timestamp},
                { "apisign", apiSign}
            };
            return headers;
        }

        private static long ConvertDateTime(System.DateTime time)
        {
            System.DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1, 0, 0, 0, 0));
            return time.Ticks - startTime.Ticks;
        }
        #endregion

    }
#if false // GoodsInfo、GoodsDetail 与 ApiUrl.cs 中同名类重复，编译使用 ApiUrl.cs 的一份
    public class GoodsInfo
    {
        /// <summary>
        /// 商品编号，由商户传入
        /// </summary>
        public string goods_id { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string goods_name { get; set; }

        /// <summary>
        /// 商品数量
        /// </summary>
        public Int32 quantity { get; set; }

        /// <summary>
        /// 商品单价，单位为分
        /// </summary>
        public Int32 price { get; set; }


    }

    public class GoodsDetail
    {

        public Int32 cost_price { get; set; }

        public List<GoodsInfo> goods_detail { get; set; }
    }
#endif

}
