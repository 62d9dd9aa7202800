/*
 * Runs one payment that the till submits: it checks the payment code held in ann, masks goods
 * names, stops orders already logged as paid, and picks a merchant account into cpnMchinAcctRlt,
 * either from the cloud goods check or from the regular lookup. From that account it fills pr,
 * sets the shared auth_type field, and turns a remote ActCfg into XML configuration text. It then
 * caches and logs pr as pending, and calls the channel class chosen by the account's PayChannel,
 * which writes its response to the result field. Status, message and transaction number are then
 * taken from result, and actid and bancrd are set before result is returned. The account must be
 * chosen before auth_type, strCfgs and pr are built, and the pending log must come before
 * dispatch.
 */
using Common;
using Newtonsoft.Json;
using PayModel.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace PayBLL
{
	/// <summary>
	/// Web提交方式
	/// </summary>
	public partial class PayWebSubmit : PayBase
	{
		/// <summary>
		/// 提交支付
		/// </summary>
		public override string SubmitPay()
		{
			Common.TipResult tipResult = new Common.TipResult { Success = true };
			System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
			sw.Start();
			// xmlDoc is loaded only in the 易办事 and 米雅 branches. Each turns a channel's string
			// output into XML, and result takes its InnerXml.
			System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
			// Unless the payment code contains "00113", is one of the four listed codes, or CpnId
			// is "001457", every goods_name value in Goods_info is replaced with a fixed
			// placeholder name before any channel or the cloud goods check sees it.
			if (!this.ann.Auth_type.Contains("00113") && this.ann.Auth_type != "0100124018" && this.ann.Auth_type != "0100116019" && this.ann.Auth_type != "0100065018" && this.ann.Auth_type != "0100015000" && this.ann.CpnId != "001457")
			{
				// The lookbehind and lookahead keep the "goods_name" and "price" markers and
				// replace only the text between them. The match is lazy, so each goods_name is cut
				// at the nearest following "price". Singleline lets a name that spans line breaks
				// be replaced too.
				this.ann.Goods_info = Regex.Replace(this.ann.Goods_info, @"(?<=(goods_name))[.\s\S]*?(?=(price))", "\":\"商品名称\", \"", RegexOptions.Singleline);
			}
			// The payment code must have at least 10 characters, because the two Substring calls
			// below read positions 2 to 9. A shorter code would make Substring throw, so it is
			// rejected here with a readable message instead. Characters past position 9 are
			// ignored.
			if (this.ann.Auth_type.Length < 10)
			{
				// A plain Exception is thrown here, before any account lookup, caching or logging.
				// A malformed code therefore leaves no pending entry. For example, a
				// seven-character code such as "ABCDEFG" stops here.
				throw new Exception("收银支付代码错误,当前传递的代码为:" + this.ann.Auth_type + ",当前支付前置机支付代码长度为10位,请检查数据库支付代码配置");
			}
			// Semicolons are stripped from Subject before it is logged, cached or sent to any
			// channel.
			this.ann.Subject = this.ann.Subject.Replace(";", "");//去除;号

			// Characters 2 to 6 of the payment code select the channel, and characters 7 to 9
			// select the assigned payment method. For a code "XX12345678", the channel part is
			// "12345" and the method part is "678". Enum.Parse accepts a numeric string even when
			// no member has that value, and throws only on a non-numeric text that is not a member
			// name.
			Common.Enums.Enum_ChannelType channelType = (Common.Enums.Enum_ChannelType)Enum.Parse(typeof(Common.Enums.Enum_ChannelType), this.ann.Auth_type.Substring(2, 5));//渠道模块
			// authType is read only by the 付款码 test for the two listed CpnIds below. The payment
			// type that reaches the channels comes from the chosen account instead.
			Common.Enums.Enum_AuthType authType = (Common.Enums.Enum_AuthType)Enum.Parse(typeof(Common.Enums.Enum_AuthType), this.ann.Auth_type.Substring(7, 3));//分配支付方式

			// auth_type starts as the request's own payment type, but it is overwritten from the
			// chosen account's PayTyp further down. Only that later value reaches the channels.
			Common.Enums.Enum_AuthType payType = this.ann.GetPayTyp();
			// payType is what the cloud check and both account lookups receive. The request's own
			// type therefore decides which account is picked, and the picked account's type then
			// decides what the channel is told.
			auth_type = payType.GetValueToString(Common.Enums.EnumType.Int);
			//全流程支付记录
			var pl = new PayLogHelper().ReadLocalPaylogs(this.ann.OrderId);
			if (pl != null && pl.Stt == Common.Enums.Enum_PayStatuss.成功)
			{
				// CustomException is thrown here instead of a plain Exception, before anything is
				// cached or logged for this attempt, so a repeated paid order leaves no new
				// pending entry.
				throw new PayModel.CommonPayModel.CustomException("当前订单已支付成功");
			}
			// cfg must not be null before the ref call and before the final ActBanks read. That is
			// why an empty instance exists even when no cloud check runs.
			PayModel.ActCfg cfg = new PayModel.ActCfg();

			// tx records which selection path ran (0, 1 or 3) and only appears in the log lines.
			// cfg is replaced by the cloud check's out value when that check runs, and otherwise
			// stays an empty ActCfg.
			DynamoDB.CpnActMchinRcd cp_result = null; int tx = 0;
			// For these two CpnIds, the cloud goods check is used only for a 付款码 payment on a
			// channel other than 建行全渠道, 聚合支付 and 聚合Mis支付. Even then it is limited to the
			// 嘉联EASY2PAY channel list. In every other case for these CpnIds, cp_result stays null
			// and the regular account lookup below is used.
			if (this.ann.CpnId == "100798" || this.ann.CpnId == "001820")
			{
                // For these two CpnIds, any method other than 付款码 skips the cloud branch entirely.
                // tx stays 0, cp_result stays null, and the regular lookup below is used.
                if (authType == Common.Enums.Enum_AuthType.付款码)
				{
					if (channelType == Common.Enums.Enum_ChannelType.建行全渠道 || channelType == Common.Enums.Enum_ChannelType.聚合支付 || channelType== Common.Enums.Enum_ChannelType.聚合Mis支付)
					{
						// Leaving cp_result null sends these three channels to the regular account
						// lookup in the else branch further down.
						cp_result = null; 
					}
					else
					{
                        // tx is 0 here, the same value as when no cloud check runs for these
                        // companies, so the log alone does not tell those two cases apart. It
                        // becomes 3 only if the cloud result is then used.
                        tx = 0;
                        // The channel text passed is the same five characters that were parsed
                        // into channelType. A null return means the check found no account, and
                        // control falls to the regular lookup below.
                        cp_result = this.ann.TryCloudCheckGoods(this.ann.Auth_type.Substring(2, 5), this.ann.Goods_info, this.ann.OrderId, payType, this.ann.Money, ref cfg, new List<Common.Enums.Enum_ChannelType> { Common.Enums.Enum_ChannelType.嘉联EASY2PAY});
					}
				}
			}
			else
            {
                // A tx of 1 marks that the unrestricted cloud check ran for a company other than
                // the two listed ones.
                tx = 1;
                // All other companies always go through the cloud goods check, with no channel
                // restriction.
                cp_result = this.ann.TryCloudCheckGoods(this.ann.Auth_type.Substring(2, 5), this.ann.Goods_info, this.ann.OrderId, payType, this.ann.Money, ref cfg);
            }
			// A cloud result is used only when passAuth_type is false. Otherwise the regular
			// account for the payment type and channel is looked up, even if the cloud check
			// returned an account.
			if (!passAuth_type && cp_result != null)
			{
                // tx is set to 3 before the channel override below. A log showing 3 therefore does
                // not prove the cloud account was kept, because that branch can still switch to
                // the regular account.
                tx = 3;
				//只在此处 进行账识别
				this.cpnMchinAcctRlt = cp_result;
				// IsLkdrw, IsUpGoods and ActGoods are set only on this cloud path. On the regular
				// path in the else branch they keep whatever values pr already held.
				pr.IsLkdrw = 1;//拉卡拉开单
				pr.IsUpGoods = cp_result.IsUpGoods;
				pr.ActGoods = cp_result.ActGoods;
				// The channel is read from the cloud result before any replacement, so the test
				// below judges the cloud check's choice and not the regular account's channel.
				var payChannel = this.cpnMchinAcctRlt.PayChannel;
				// If the cloud check picked one of the three listed channels for these two
				// companies, that choice is discarded. The regular account is used instead, and
				// the cloud-order flags are reset, so the record does not claim goods were
				// uploaded for an account that was not used.
				if ((this.ann.CpnId == "100798" || this.ann.CpnId == "001820") && (payChannel == Common.Enums.Enum_ChannelType.建行全渠道 || payChannel == Common.Enums.Enum_ChannelType.聚合支付 || payChannel == Common.Enums.Enum_ChannelType.聚合Mis支付))
				{
					// The regular lookup uses the request's payType and the channel parsed from
					// the payment code. The account chosen here may therefore sit on a different
					// channel from the one the cloud check returned.
					this.cpnMchinAcctRlt = this.ann.GetCpnActMchinRcd(payType, channelType);//从常规账户比较稳定一些
					pr.IsLkdrw = 0;
					pr.IsUpGoods = false;
					pr.ActGoods = "";
				}
			}
			else
			{
				// This path runs when passAuth_type is true or when no cloud result exists. It
				// uses the same arguments as the override inside the cloud branch.
				this.cpnMchinAcctRlt = this.ann.GetCpnActMchinRcd(payType, channelType);
			}
			// From here on, cpnMchinAcctRlt must not be null. Both lookup paths must return an
			// account, or this log call throws before any payment record is written.
			NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Systemerrorlog", string.Format("支付账户信息：{0}===={1}----{2}_{3}_{4}", tx, this.ann.OrderId, this.ann.Area, this.cpnMchinAcctRlt.Act, this.cpnMchinAcctRlt.PayTyp));
			// Area is assigned again after the configuration step, with the same value.
			pr.Area = this.ann.Area;
			// pr.CpnID holds the account's company ID, while ERPCpnId keeps the company ID the
			// request came with. The two can differ.
			pr.CpnID = this.cpnMchinAcctRlt.CpnID;
			pr.ERPCpnId = this.ann.CpnId;
			pr.OrgID = this.ann.Rec_organ;
			// AuthCode starts as the raw auth code. For channel "00118" it is rewritten with a
			// date prefix after the Redis cache step.
			pr.AuthCode = this.ann.Auth_code;
			pr.RecDevice = this.ann.Rec_device;
			pr.RecMan = this.ann.Rec_man;
			// PayID is the order ID, and it is also the Redis key used below, so the cache entry
			// and the order share one key.
			pr.PayID = this.ann.OrderId;
			// Typ is fixed to 被扫, which matches the type passed to every LogRecod call in this
			// method.
			pr.Typ = Common.Enums.Enum_PayTyp.被扫;
			// Price holds the raw Money value, before any division by 100 that some channel
			// branches apply to the amount they send.
			pr.Price = this.ann.Money;
			pr.IP = Common.IPHelper.getIPAddr(null);
            // pr keeps the account's ActCfg as stored, either a remote location or inline text. It
            // does not get the XML that strCfgs may become below.
            pr.ActCfg = this.cpnMchinAcctRlt.ActCfg;
			// The payment type passed to channels is the selected account's PayTyp as an integer
			// string, not the type parsed from the request. For example, the 嘉联EASY2PAY branch
			// compares it with "018".
			auth_type = this.cpnMchinAcctRlt.PayTyp.GetValueToString(Common.Enums.EnumType.Int);
			string strCfgs = "";
			// If the lookup below fails, channels receive the account's ActCfg unchanged. This is
			// either inline configuration text or the remote location itself.
			strCfgs = this.cpnMchinAcctRlt.ActCfg;
			// Any failure inside this block is swallowed: fetching the remote content, parsing the
			// JSON, or a null list reaching ToList. In each case strCfgs keeps the raw ActCfg.
			try
			{
				// An ActCfg that contains "http" is treated as a remote location. Its content is a
				// JSON list of key/value/comment entries, which is turned into the same XML
				// configuration form that inline configs use.
				if (this.cpnMchinAcctRlt.ActCfg.Contains("http"))
				{//是否远程配置存储
					StringBuilder sb = new StringBuilder();
					sb.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
					sb.AppendLine("<configuration>");
					// GetAWSContent fetches the text at the ActCfg location, and DeserializeObject
					// expects a JSON array of PayconfigDTO. ToList copies it before ForEach, so
					// entries are written in array order.
					JsonConvert.DeserializeObject<List<PayModel.DTOPayModel.PayconfigDTO>>(Common.AwsHelper.GetAWSContent(this.cpnMchinAcctRlt.ActCfg)).ToList().ForEach((a) =>
					{
						// Each entry becomes a comment line plus one element. For example, Keyname
						// "mch_id", Keyval "100" and Comment "merchant" produce <!--merchant-->
						// followed by <mch_id>100</mch_id>.
						sb.AppendLine("<!--" + AcctHelper.XmlComment(a.Comment) + "-->");
						// Keyval goes through SecurityElement.Escape, so characters such as &, <
						// and > become entities. Keyname is written as it stands and must already
						// be a valid XML element name for channels that parse strCfgs;
						// StringBuilder itself does no checking.
						sb.AppendLine("<" + a.Keyname + ">" + System.Security.SecurityElement.Escape(a.Keyval) + "</" + a.Keyname + ">");
					});
					sb.AppendLine("</configuration>");
					// strCfgs is replaced only after the whole list has been written. A failure
					// partway through therefore leaves the raw ActCfg in place, not partial XML.
					strCfgs = sb.ToString();
                }
			}
			catch (Exception)
			{

			}
            sw.Stop();
            pr.Area = this.ann.Area;
			// PayChannel, PayTyp and PID all come from the selected account, so the record shows
			// where the money was actually routed, not what the request asked for.
			pr.PayChannel = this.cpnMchinAcctRlt.PayChannel.GetValueToString(5);//渠道
			pr.PayTyp = auth_type;//端口
			// The account's Act is copied to actid at the end as well, and it is the key used to
			// pick the bank card out of cfg.
			pr.PID = this.cpnMchinAcctRlt.Act;//账户ID
			// Stt is set to 支付中 before the Redis step, so the cached copy shows the pending state.
			pr.Stt = Common.Enums.Enum_PayStatuss.支付中;
			// These two company-specific overrides run before the record is cached and logged, so
			// the cached record, the log and the channel call all see the same values.
			if (this.ann.CpnId == "000128") this.ann.vercertificate_count = "1";//固定
			// For 000138, this replaces the semicolon-stripped Subject set near the top. The
			// 威富通MIS branch can still overwrite Subject later.
			if(this.ann.CpnId == "000138") this.ann.Subject = this.ann.OrderId; //固定

			try
			{
				// The pending record is cached in Redis database 13 under the order ID.
				// Random.Next(1, 10) gives an expiry of 1 to 9 whole minutes, because the upper
				// bound is exclusive. Cache failures are ignored, so payment does not depend on
				// Redis being available.
				Utility.StackExchangeRedis.CsRedisHelper redisHelper = new Utility.StackExchangeRedis.CsRedisHelper(13);
				// A new Random is created on each call, so the expiry varies between requests. For
				// example, Next(1, 10) returning 4 gives a 4-minute lifetime for the cached copy
				// of pr.
				redisHelper.StringSet<NORVADEX.Pay.EvroLin.PayRecord.PayRecordHelp>(pr.PayID, pr, TimeSpan.FromMinutes(new Random().Next(1, 10)));
			}
			catch (Exception)
			{

			}
			pr.Stt = Common.Enums.Enum_PayStatuss.支付中;//正常支付状态
            // For channel code "00118", only the recorded AuthCode gets the current local date
            // (yyyyMMdd) plus "T" as a prefix. Channel calls still receive the unmodified
            // ann.Auth_code.
            if(pr.PayChannel == "00118")
            {
                // This runs after the Redis cache step. The cached copy keeps the plain auth code,
                // while LogRecod and later writes see the prefixed one. For example, an auth code
                // "ABC" becomes the eight-digit date, then "T", then "ABC".
                pr.AuthCode = System.DateTime.Now.ToString("yyyyMMdd") + "T" + this.ann.Auth_code;
            }
            // The record is logged with status 支付中 before the channel is called. An order that
            // fails in the channel, or hits an unsupported channel, still leaves a pending entry.
            this.ann.LogRecod(pr, Common.Enums.Enum_PayTyp.被扫);
			try
			{
				// This keeps an in-memory list of companies seen by this process, together with
				// the port (Area) each company was first seen with. A company is added once and
				// its port is never updated. The 10-minute expiry is reset only when a new company
				// is added. Cache errors are ignored.
				if (Common.DataCache.GetCache("PayMachineRcdACT")!=null)
				{
					// GetCache is called twice, once to test and once to read. If another type is
					// stored under this key, the cast throws and the empty catch swallows it. The
					// list is changed in place, so an addition is visible through the cached
					// instance even before SetCache runs.
					var old_acts = (List<PayModel.PayMachineRcdACT>)Common.DataCache.GetCache("PayMachineRcdACT");
					if (!old_acts.Exists((a) => { return a.CpnId == this.ann.CpnId; })) {
						old_acts.Add(new PayModel.PayMachineRcdACT { CpnId = this.ann.CpnId, Port = this.ann.Area });
						Common.DataCache.SetCache("PayMachineRcdACT", old_acts, TimeSpan.FromMinutes(10));
					}
				}
				else
				{
					// With nothing cached, a new one-entry list is stored for the current company
					// and Area, with the same 10-minute expiry used for additions.
					Common.DataCache.SetCache("PayMachineRcdACT", new List<PayModel.PayMachineRcdACT> { new PayModel.PayMachineRcdACT { CpnId = this.ann.CpnId, Port = this.ann.Area } }, TimeSpan.FromMinutes(10));
				}
			}
			catch (Exception)
			{

			}
            // This second log line repeats tx and the account ID from the first one and marks that
            // account setup has finished and channel selection starts.
            NORVADEX.Pay.EvroLin.NoPay.Submit.Log("Systemerrorlog", string.Format("支付账户信息：{0}===={1}----{2},{3},开始选择支付", tx, this.ann.OrderId, this.ann.Area, this.cpnMchinAcctRlt.Act));
            // The record is written a second time just before dispatch. For the 抖音, 快手 and 聚合快手
            // channels, it is written once more inside their branch.
            this.ann.LogRecod(pr, Common.Enums.Enum_PayTyp.被扫);
            // Channels differ in units. Some branches divide Money and DiscountableMoney by 100
            // (1234 becomes 12.34), while others pass the raw values. The unit used in each branch
            // must match what that channel's Submit class expects. Most channels also replace pr
            // through their ref parameter, so fields set above survive only if the channel copies
            // them.
            switch (this.cpnMchinAcctRlt.PayChannel)
			{
                // Both amounts are converted to decimal and divided by 100. For example, Money
                // 1000 becomes 10 and DiscountableMoney 5 becomes 0.05. auth_type is passed last,
                // just before ref pr.
                case Common.Enums.Enum_ChannelType.天翔支付:
					result = new TQPay.Submit(strCfgs, this.ann.Rec_organ).Pay(this.ann.OrderId, this.ann.Subject, Convert.ToDecimal(this.ann.Money) / 100, Convert.ToDecimal(this.ann.DiscountableMoney) / 100, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, auth_type, ref pr).InnerXml;
					break;
				// Only Money is divided by 100 in this branch, while DiscountableMoney is cast to
				// decimal unchanged. Money 1234 and DiscountableMoney 1234 therefore arrive as
				// 12.34 and 1234.
				case Common.Enums.Enum_ChannelType.盛付通:
                    // The type derived from the auth code is cached under the order ID for one day
                    // before this channel is called.
                    Common.DataCache.SetCache(this.ann.OrderId, NORVADEX.Pay.EvroLin.Untils.GetTyp(this.ann.Auth_code), TimeSpan.FromDays(1));
					result = new NXPay.Submit(strCfgs, this.ann.Rec_organ).Pay(this.ann.OrderId, this.ann.Subject, Convert.ToDecimal(this.ann.Money) / 100, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, auth_type, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.睿科共和:
					// Money is passed raw, and the order ID goes to the constructor as well as to
					// Pay.
					result = new MeldeNo.Submit(strCfgs, this.ann.Rec_organ, this.ann.OrderId).Pay(this.ann.OrderId, this.ann.Subject, this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, auth_type, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.兴业银码:
					result = new PRIVONEXPay.Submit(strCfgs, this.ann.Rec_organ, this.ann.Rec_device).Pay(this.ann.OrderId, this.ann.Subject, this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, auth_type, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.金泰LIS:
					// Only 扫码, 刷脸 and 正扫 payment types are handled here. Any other type leaves
					// result at the value it had before the switch.
					if (this.cpnMchinAcctRlt.PayTyp == Common.Enums.Enum_AuthType.扫码 || this.cpnMchinAcctRlt.PayTyp == Common.Enums.Enum_AuthType.刷脸)
					{
						// 扫码 and 刷脸 share this one V3Helper call, so the two are told apart only
						// by the auth_type passed first.
						result = new NORVADEX.Pay.EvroLin.WeixinPay.V3Helper(strCfgs).Pay(auth_type, this.ann.OrderId, this.ann.Subject,
						   this.ann.Money, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					}
					else if (this.cpnMchinAcctRlt.PayTyp == Common.Enums.Enum_AuthType.正扫)
					{
						var aluXmlDoc = new System.Xml.XmlDocument();
						// This channel returns an object rather than an XmlDocument. Its string
						// form is parsed so that result is XML like the other branches; a non-XML
						// string makes LoadXml throw.
						aluXmlDoc.LoadXml(new NORVADEX.Business.Pay.API.AlipayComV2.Submit(strCfgs
						   ).Pay(this.ann.OrderId, this.ann.Subject, this.ann.Money, this.ann.DiscountableMoney, this.ann.Auth_code,
						   this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, this.ann.paykey, ref pr).ToString());
						result = aluXmlDoc.InnerXml;
					}
					break;
				case Common.Enums.Enum_ChannelType.和融融:
					// This and the following Submit branches that take auth_type first pass Money
					// raw and DiscountableMoney cast to decimal. Mostly only their constructor
					// arguments differ.
					result = new NORVADEX.Pay.EvroLin.HRZF.Submit(this.ann.Rec_organ, this.ann.Rec_device, strCfgs).Pay(auth_type, this.ann.OrderId, this.ann.Subject,
					   this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.海联支付:
					result = new NORVADEX.Pay.EvroLin.LordaTor.Submit(this.ann.Rec_organ, this.ann.Rec_device, strCfgs).Pay(auth_type, this.ann.OrderId, this.ann.Subject,
					   this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.富卡:
					result = new NORVADEX.Pay.EvroLin.GFPay.Submit(this.ann.Rec_organ, this.ann.Rec_device, strCfgs).Pay(auth_type, this.ann.OrderId, this.ann.Subject,
					  this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.杏云账户:
					result = new NORVADEX.Pay.EvroLin.BRIRIMEX.Submit(this.ann.Rec_organ, this.ann.Rec_device, strCfgs).Pay(auth_type, this.ann.OrderId, this.ann.Subject,
					  this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.江苏银行:
					result = new NORVADEX.Pay.EvroLin.JYPay.Submit(this.ann.Rec_organ, this.ann.Rec_device, strCfgs).Pay(auth_type, this.ann.OrderId, this.ann.Subject,
					  this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.随行信惠:
					result = new NORVADEX.Pay.EvroLin.SXXHPay.Submit(this.ann.Rec_organ, this.ann.Rec_device, strCfgs).Pay(auth_type, this.ann.OrderId, this.ann.Subject,
					  this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.拜银智能:
					result = new NORVADEX.Pay.EvroLin.BYZNPos.Submit(this.ann.Rec_organ, this.ann.Rec_device, strCfgs).Pay(auth_type, this.ann.OrderId, this.ann.Subject,
					  this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.农行一网通:
					result = new NORVADEX.Pay.EvroLin.AgricultureBank.Submit(this.ann.Rec_organ, this.ann.Rec_device, strCfgs).Pay(auth_type, this.ann.OrderId, this.ann.Subject,
					  this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.光通新生:
					result = new NORVADEX.Pay.EvroLin.GTXYPay.Submit(this.ann.Rec_organ, strCfgs).Pay(auth_type, this.ann.OrderId, this.ann.Subject,
					  this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.米收:
					result = new NORVADEX.Pay.EvroLin.MSPay.Submit(this.ann.Rec_organ, strCfgs).Pay(auth_type, this.ann.OrderId, this.ann.Subject,
					  this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.翼富:
					result = new NORVADEX.Pay.EvroLin.BestPayYF.Submit(this.ann.Rec_organ, strCfgs).Pay(auth_type, this.ann.OrderId, this.ann.Subject,
					  this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.交银跨境:
					result = new NORVADEX.Pay.EvroLin.JDDPay.Submit(this.ann.Rec_organ, strCfgs).Pay(auth_type, this.ann.OrderId, this.ann.Subject,
					  this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.中行国际支付:
					result = new NORVADEX.Pay.EvroLin.BOCPay.Submit(this.ann.Rec_organ, strCfgs).Pay(auth_type, this.ann.OrderId, this.ann.Subject,
					  this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.融三江:
					// This extra entry goes to the RSCard-http log instead of Systemerrorlog and
					// carries no tx value.
					NORVADEX.Pay.EvroLin.NoPay.Submit.Log("RSCard-http", string.Format("支付账户信息：{0}----{1}_{2}_{3}", this.ann.OrderId, this.ann.Area, this.cpnMchinAcctRlt.Act, this.cpnMchinAcctRlt.PayTyp));
					result = new NORVADEX.Pay.EvroLin.RSCard.Submit(this.ann.Rec_organ, strCfgs).Pay(auth_type, this.ann.OrderId, this.ann.Subject,
					  this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.海科:
					result = new NORVADEX.Pay.EvroLin.HZPay.Submit(this.ann.Rec_organ, strCfgs, this.ann.Rec_device).Pay(auth_type, this.ann.OrderId, this.ann.Subject,
					  this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.嘉联:
					result = new NORVADEX.Pay.EvroLin.JLPay.Submit(this.ann.Rec_organ, strCfgs).Pay(auth_type, this.ann.OrderId, this.ann.Subject,
					  this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.嘉联EASY2PAY:
					// "018" is the integer string taken from the account's PayTyp, and it selects
					// the PayPos call instead of Pay.
					if (auth_type == "018")
					{
						result = new NORVADEX.Pay.EvroLin.JLPay.SubmitV2(this.ann.Rec_organ, this.ann.Rec_device, auth_type, strCfgs).PayPos(auth_type, this.ann.OrderId, this.ann.Subject,
						  this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					}
					else
					{
						result = new NORVADEX.Pay.EvroLin.JLPay.SubmitV2(this.ann.Rec_organ, this.ann.Rec_device, auth_type, strCfgs).Pay(auth_type, this.ann.OrderId, this.ann.Subject,
						  this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					}
					break;
				case Common.Enums.Enum_ChannelType.兴业收钱吧:
					result = new NORVADEX.Pay.EvroLin.XYSQB.Submit(strCfgs, this.ann.Rec_organ, this.ann.Rec_device).Pay(auth_type, this.ann.OrderId, this.ann.Subject,
						  this.ann.Money, this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.重庆银行:
					result = new NORVADEX.Pay.EvroLin.CQPay.Submit(this.ann.Rec_organ, strCfgs).Pay(auth_type, this.ann.OrderId, this.ann.Subject,
					  this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.重庆农商行:
					result = new NORVADEX.Pay.EvroLin.CDRCB.Submit(this.ann.Rec_organ, strCfgs).Pay(auth_type, this.ann.OrderId, this.ann.Subject,
					  this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.建行全渠道:
					result = new NORVADEX.Pay.EvroLin.CCBQYFSDK.Submit(this.ann.Rec_organ, this.ann.Rec_device, strCfgs).Pay(auth_type, this.ann.OrderId, this.ann.Subject,
					  this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.长沙银行:
					result = new NORVADEX.Pay.EvroLin.ZalsaRioPay.Submit(this.ann.Rec_organ, strCfgs).Pay(auth_type, this.ann.OrderId, this.ann.Subject,
					  this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.云Pos:
					result = new NORVADEX.Pay.EvroLin.CloudPos.Submit(this.ann.Rec_organ, this.ann.Rec_device, strCfgs).Pay(auth_type, this.ann.OrderId, this.ann.Subject,
					  this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.PAYCOO:
					result = new NORVADEX.Pay.EvroLin.PAYCOOPLUS.Submit(this.ann.Rec_organ, strCfgs).Pay(auth_type, this.ann.OrderId, this.ann.Subject,
					  this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.常规中金:
					// CpnId is passed twice to Pay, once before auth_type and once just before ref
					// pr.
					result = new NORVADEX.Pay.EvroLin.ChinaTM.Submit(this.ann.Rec_organ, strCfgs).Pay(this.ann.CpnId, auth_type, this.ann.OrderId, this.ann.Subject,
					  this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, this.ann.CpnId, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.公积金:
					result = new NORVADEX.Pay.EvroLin.CQRCB.Submit(this.ann.Rec_organ, strCfgs).Pay(auth_type, this.ann.OrderId, this.ann.Subject,
					  this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.YY支付:
					result = new NORVADEX.Pay.EvroLin.YYPay.Submit(this.ann.Rec_organ, strCfgs).Pay(auth_type, this.ann.OrderId, this.ann.Subject,
					  this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.建行企业付:
					result = new NORVADEX.Pay.EvroLin.CCBQYF.Submit(this.ann.Rec_device, strCfgs).Pay(auth_type, this.ann.OrderId, this.ann.Subject,
					  this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.连商银企:
					result = new NORVADEX.Pay.EvroLin.NORRIVELPay.Submit(this.ann.Rec_organ, strCfgs).Pay(auth_type, this.ann.OrderId, this.ann.Subject,
					  this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.AP:
					result = new NORVADEX.Pay.EvroLin.UnifiedAP.Submit(this.ann.Rec_organ, strCfgs).Pay(auth_type, this.ann.OrderId, this.ann.Subject,
					  this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.聚合支付:
					result = new NORVADEX.Pay.EvroLin.PolymerizationPay.Submit(this.ann.Rec_organ, this.ann.Rec_device, strCfgs).Pay(auth_type, this.ann.OrderId, this.ann.Subject,
					  this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.聚合Mis支付:
					result = new NORVADEX.Pay.EvroLin.PolymerizationMisPay.Submit(this.ann.Rec_organ, this.ann.Rec_device, strCfgs).Pay(auth_type, this.ann.OrderId, this.ann.Subject,
					  this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.联动优势:
					result = new NORVADEX.Pay.EvroLin.UnionPayOCPay.Submit(this.ann.Rec_organ, this.ann.Rec_device, strCfgs).Pay(auth_type, this.ann.OrderId, this.ann.Subject,
					  this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, this.ann.CpnId, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.魔笛:
					// This branch and the others without an out argument leave pr as it was built
					// above, so its status is set only by the lines after the switch.
					result = new NORVADEX.Pay.EvroLin.XFPay.Submit(strCfgs).Pay(auth_type, this.ann.OrderId, this.ann.Subject, this.ann.Money, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.瀚华安派:
					result = new NORVADEX.Pay.EvroLin.HHAPAY.Submit(this.ann.Rec_organ, strCfgs).Pay(auth_type, this.ann.OrderId, this.ann.Subject,
					  this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.安派瀚华V2:
					result = new NORVADEX.Pay.EvroLin.HHAPAY.SubmitV2(this.ann.Rec_organ, this.ann.Rec_device, strCfgs).Pay(auth_type, this.ann.OrderId, this.ann.Subject,
					  this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.富友刷卡:
					result = new NORVADEX.Pay.EvroLin.FshowsPay.Submit(strCfgs).Pay(auth_type, this.ann.OrderId, this.ann.Subject, this.ann.Money, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.合利宝:
					// The constructor receives the organisation and device, and Pay receives the
					// same values again among its arguments.
					result = new NORVADEX.Pay.EvroLin.BestPay.Submit(this.ann.Rec_organ, this.ann.Rec_device, strCfgs).Pay(auth_type, this.ann.OrderId, this.ann.Subject, this.ann.Money, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.付呗:
					result = new NORVADEX.Pay.EvroLin.FwchuangPay.Submit(strCfgs).Pay(auth_type, this.ann.OrderId, this.ann.Subject, this.ann.Money, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType._51秒付:
					result = new NORVADEX.Pay.EvroLin._51byodPay.Submit(strCfgs).Pay(auth_type, this.ann.OrderId, this.ann.Subject, this.ann.Money, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.汇付:
					result = new NORVADEX.Pay.EvroLin.WxPay.SybWxPayService(strCfgs, this.ann.Rec_organ).payV2(this.ann.Money, this.ann.OrderId, auth_type, this.ann.Subject, this.ann.Goods_info, "", this.ann.Auth_code, "127.0.0.1", "",
						this.ann.Rec_organ, this.ann.Rec_man, this.ann.Rec_device, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.易办事:
					// Pay's return value is turned into text with ToString and parsed by the
					// shared xmlDoc. If that text is not XML, LoadXml throws after the pending
					// entry has already been logged.
					xmlDoc.LoadXml(new NORVADEX.Pay.EvroLin.YiPay.Submit(strCfgs).Pay(this.ann.OrderId, this.ann.Subject, this.ann.Money, this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).ToString());
					result = xmlDoc.InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.米雅:
					// This follows the 易办事 pattern and also passes CpnId. Only one switch branch
					// runs per call, so sharing xmlDoc never mixes two responses.
					xmlDoc.LoadXml(new NORVADEX.Pay.EvroLin.MiYa.SubmitWeb(strCfgs).Pay(auth_type, this.ann.OrderId, this.ann.Subject, this.ann.Money, this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, this.ann.CpnId, ref pr).ToString());
					result = xmlDoc.InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.LAMIC:
					// Both amounts are divided by 100 here. For example, 250 becomes 2.50.
					result = new NORVADEX.Pay.EvroLin.Lamic.Submit(this.ann.Rec_device, strCfgs).Pay(this.ann.OrderId, this.ann.Subject, Convert.ToDecimal(this.ann.Money) / 100, Convert.ToDecimal(this.ann.DiscountableMoney) / 100, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.杜拉保:
					result = new NORVADEX.Pay.EvroLin.DoraBao.Submit(this.ann.Rec_organ, strCfgs).Pay(this.ann.OrderId, this.ann.Subject, Convert.ToDecimal(this.ann.Money) / 100, Convert.ToDecimal(this.ann.DiscountableMoney) / 100, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.银盛支付:
					result = new NORVADEX.Pay.EvroLin.Ysepay.Submit(this.ann.Rec_organ, strCfgs).Pay(this.ann.OrderId, this.ann.Subject, Convert.ToDecimal(this.ann.Money) / 100, Convert.ToDecimal(this.ann.DiscountableMoney) / 100, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.抖音支付:
				case Common.Enums.Enum_ChannelType.快手支付:
				case Common.Enums.Enum_ChannelType.聚合快手支付:
					{
						// These three channels log the pending record once more right before their
						// call.
						this.ann.LogRecod(pr, Common.Enums.Enum_PayTyp.被扫);
						// Money is passed raw while DiscountableMoney is divided by 100, so Money
						// 1000 and DiscountableMoney 1000 arrive as 1000 and 10.
						// vercertificate_count, which is fixed to "1" above for CpnId 000128, and
						// certificateID are also passed.
						result = new NORVADEX.Pay.EvroLin.DouYin.Submit(this.ann.Rec_organ, strCfgs).Pay(this.ann.OrderId, this.ann.Subject, this.ann.Money,
							Convert.ToDecimal(this.ann.DiscountableMoney) / 100, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man,
							this.ann.Goods_info, this.ann.vercertificate_count, ref pr, this.ann.certificateID).InnerXml;
						break;
					}
				case Common.Enums.Enum_ChannelType.抵消券:
					// This branch passes the full ten-character ann.Auth_type as its type
					// argument, not the account-derived auth_type. Both amounts are divided by
					// 100.
					result = new NORVADEX.Pay.EvroLin.Witeoff.Submit(this.ann.Rec_organ, strCfgs).Pay(this.ann.Auth_type, this.ann.OrderId, this.ann.Subject, Convert.ToDecimal(this.ann.Money) / 100,
						Convert.ToDecimal(this.ann.DiscountableMoney) / 100, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info,
						this.ann.vercertificate_count, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.美团点评:
					// The constructor receives pr.CpnID, which is the account's company, then the
					// request's CpnId and Area. Both amounts are divided by 100.
					result = new NORVADEX.Pay.EvroLin.MeiTuandianping.Submit(this.ann.Rec_organ, strCfgs, pr.CpnID, this.ann.CpnId,this.ann.Area).Pay(this.ann.OrderId, this.ann.Subject, Convert.ToDecimal(this.ann.Money) / 100, Convert.ToDecimal(this.ann.DiscountableMoney) / 100, this.ann.Auth_code,
						this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, this.ann.vercertificate_count, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.美团点评V1:
					result = new NORVADEX.Pay.EvroLin.MeiTuandianping.SubmitV2(this.ann.Rec_organ, this.ann.Rec_device, strCfgs).Pay(this.ann.OrderId, this.ann.Subject, Convert.ToDecimal(this.ann.Money) / 100, Convert.ToDecimal(this.ann.DiscountableMoney) / 100, this.ann.Auth_code, 
						this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, this.ann.vercertificate_count, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.搏盾:
					// Money is passed raw while DiscountableMoney is divided by 100, the same mix
					// as the 抖音 branch.
					result = new NORVADEX.Pay.EvroLin.TaiMi.Submit(this.ann.Rec_organ, strCfgs).Pay(this.ann.OrderId, this.ann.Subject, this.ann.Money, Convert.ToDecimal(this.ann.DiscountableMoney) / 100, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.交银扫码:
					// Both amounts are cast to decimal without scaling, so 1234 stays 1234.
					result = new NORVADEX.Pay.EvroLin.JXNSH.Submit(this.ann.Rec_organ, strCfgs).Pay(this.ann.OrderId, this.ann.Subject, (decimal)this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.华兴通:
					result = new NORVADEX.Pay.EvroLin.HXTPay.Submit(this.ann.Rec_organ, strCfgs).Pay(auth_type, this.ann.OrderId, this.ann.Subject, this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.融通支付:
					result = new NORVADEX.Pay.EvroLin.IxdaNo.Submit(this.ann.Rec_organ, strCfgs).Pay(this.ann.OrderId, this.ann.Subject,
						Convert.ToDecimal(this.ann.Money) / 100, Convert.ToDecimal(this.ann.DiscountableMoney) / 100, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info,
						ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.京东:
					result = new NORVADEX.Pay.EvroLin.JDPay.Submit(strCfgs).Pay(this.ann.OrderId, this.ann.Subject, this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, auth_type, ref pr).InnerXml;

					break;
				case Common.Enums.Enum_ChannelType.联拓富:
					result = new NORVADEX.Pay.EvroLin.Liantuofu.Submit(strCfgs, this.ann.Rec_organ).Pay(this.ann.OrderId, this.ann.Subject, this.ann.Money, this.ann.DiscountableMoney, this.ann.Auth_code,
						this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.秦钱支付:
					result = new NORVADEX.Pay.EvroLin.Cynelin.Submit(strCfgs).Pay(this.ann.OrderId, this.ann.Subject, this.ann.Money, this.ann.DiscountableMoney,
						this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.工行下啦:
					result = new NORVADEX.Pay.EvroLin.QrCodePayICBC.Submit(strCfgs, this.ann.Rec_organ).Pay(this.ann.OrderId, auth_type, this.ann.Subject,
						this.ann.Money, this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.威富通MIS:
					{
						// For this account and organisation, Subject is replaced with a fixed text
						// before the call.
						if (this.cpnMchinAcctRlt.CpnID == "2000000261" && this.ann.Rec_organ == "1006")
						{
							this.ann.Subject = "军营超市农产品进出口收款";
						}
						result = new NORVADEX.Pay.EvroLin.SwiftpassV2.Submit(strCfgs).Pay(this.ann.OrderId, this.ann.Subject, (decimal)this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
						break;
					}
				case Common.Enums.Enum_ChannelType.数银传输:
					result = new NORVADEX.Pay.EvroLin.ShuLetterPay.Submit(strCfgs, this.ann.Rec_organ).Pay(this.ann.OrderId, this.ann.Subject, (decimal)this.ann.Money,
						(decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.泰富:
					result = new NORVADEX.Pay.EvroLin.TFBankPay.Submit(strCfgs, this.ann.Rec_organ).Pay(this.ann.OrderId, this.ann.Subject,
						(decimal)this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.唯创龙:
					result = new NORVADEX.Pay.EvroLin.VellelixPosCard.Submit(strCfgs).Pay(this.ann.OrderId, this.ann.Subject,
						(decimal)this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.富友新增:
					result = new NORVADEX.Pay.EvroLin.Fuiou.Submit(strCfgs, this.ann.Rec_organ).Pay(this.ann.OrderId, this.ann.Subject,
						(decimal)this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ,
						this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, auth_type, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.LCSW:
					result = new NORVADEX.Pay.EvroLin.Lcsw.Submit(strCfgs, this.ann.Rec_organ).Pay(this.ann.OrderId, this.ann.Subject,
						(decimal)this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, auth_type, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.中邮信合:
					// Both amounts are divided by 100, and auth_type comes second, after the order
					// ID.
					result = new NORVADEX.Pay.EvroLin.PRIRODORPay.Submit(strCfgs, this.ann.Rec_organ).Pay(this.ann.OrderId, auth_type, this.ann.Subject,
						Convert.ToDecimal(this.ann.Money) / 100, Convert.ToDecimal(this.ann.DiscountableMoney) / 100, this.ann.Auth_code, this.ann.Rec_organ,
						this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.农信扫码:
					result = new NORVADEX.Pay.EvroLin.HNNXPay.Submit(strCfgs, this.ann.Rec_organ, this.ann.Rec_device).Pay(this.ann.OrderId, this.ann.Subject,
						Convert.ToDecimal(this.ann.Money) / 100, Convert.ToDecimal(this.ann.DiscountableMoney) / 100, this.ann.Auth_code, this.ann.Rec_organ,
						this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.中信Mis:
					result = new NORVADEX.Pay.EvroLin.TrustPay.Submit(strCfgs, this.ann.Rec_organ).Pay(this.ann.OrderId, this.ann.Subject,
						Convert.ToDecimal(this.ann.Money) / 100, Convert.ToDecimal(this.ann.DiscountableMoney) / 100, this.ann.Auth_code, this.ann.Rec_organ,
						this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, auth_type, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.联动escan:
					result = new NORVADEX.Pay.EvroLin.ExternalPay.Submit(strCfgs, this.ann.Rec_organ).Pay(auth_type, this.ann.OrderId, this.ann.Subject,
						Convert.ToDecimal(this.ann.Money) / 100, Convert.ToDecimal(this.ann.DiscountableMoney) / 100, this.ann.Auth_code, this.ann.Rec_organ,
						this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.越秀支付:
					result = new NORVADEX.Pay.EvroLin.YNNX.Submit(strCfgs, this.ann.Rec_device).Pay(auth_type, this.ann.OrderId, this.ann.Subject,
						this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ,
						this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.招商银行:
					result = new NORVADEX.Pay.EvroLin.CmbchinaPay.Submit(strCfgs, this.ann.Rec_organ).Pay(auth_type, this.ann.OrderId, this.ann.Subject,
						this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ,
						this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.交行金融付:
					result = new NORVADEX.Pay.EvroLin.BankComm.Submit(strCfgs, this.ann.Rec_organ).Pay(auth_type, this.ann.OrderId, this.ann.Subject,
						this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ,
						this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.酷点VIP:
					result = new NORVADEX.Pay.EvroLin.KuDianVip.Submit(strCfgs, this.ann.Rec_device, auth_type).Pay(auth_type, this.ann.OrderId, this.ann.Subject,
						this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ,
						this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.招行银企:
					result = new NORVADEX.Pay.EvroLin.CmbPayBtoC.Submit(strCfgs, this.ann.Rec_organ).Pay(auth_type, this.ann.OrderId, this.ann.Subject,
						this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ,
						this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.宝盟:
					result = new NORVADEX.Pay.EvroLin.BMPPay.Submit(strCfgs).Pay(auth_type, this.ann.OrderId, this.ann.Subject,
						this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ,
						this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.宝盟RSA:
					result = new NORVADEX.Pay.EvroLin.BMPPayRSA.Submit(strCfgs, this.ann.Rec_organ).Pay(auth_type, this.ann.OrderId, this.ann.Subject,
						this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ,
						this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.柳州订单式:
					result = new NORVADEX.Pay.EvroLin.LZBank.Submit(strCfgs, this.ann.Rec_organ).Pay(auth_type, this.ann.OrderId, this.ann.Subject,
						this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ,
						this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.广州银商:
					result = new NORVADEX.Pay.EvroLin.UNBankMerchant.Submit(strCfgs, this.ann.Rec_organ).Pay(this.ann.OrderId, this.ann.Subject, Convert.ToDecimal(this.ann.Money) / 100, Convert.ToDecimal(this.ann.DiscountableMoney) / 100,
						this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.YApi:
					result = new NORVADEX.Pay.EvroLin.YApi.Submit(strCfgs, this.ann.Rec_organ).Pay(this.ann.OrderId, this.ann.Subject, this.ann.Money, this.ann.DiscountableMoney,
						auth_type, this.ann.Auth_code, this.ann.Rec_organ,
						this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.北京长沙科技:
					result = new NORVADEX.Pay.EvroLin.RALVAREN.Submit(strCfgs, this.ann.Rec_device).Pay(auth_type, this.ann.OrderId, this.ann.Subject,
						this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ,
						this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.建行村村:
					// pr is not passed to this call, so only the lines after the switch change
					// pr's status for this channel.
					result = new NORVADEX.Pay.EvroLin.CCBCPAYMIS.Submit(this.ann.Rec_organ, strCfgs).Pay(this.ann.OrderId, this.ann.Subject, (decimal)this.ann.Money, (decimal)this.ann.DiscountableMoney,
						this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info).InnerXml;
					break;
                case Common.Enums.Enum_ChannelType.悠联短名模式:
					result = new NORVADEX.Pay.EvroLin.YouLian.Submit(strCfgs).Pay(this.ann.OrderId, this.ann.Subject, this.ann.Money, (decimal)this.ann.DiscountableMoney, auth_type,
						this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.众云:
					result = new NORVADEX.Pay.EvroLin.ZYBank.Submit(this.ann.Rec_organ, strCfgs).Pay(this.ann.OrderId, this.ann.Subject, (decimal)this.ann.Money, (decimal)this.ann.DiscountableMoney,
					this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.海尔收贝:
					result = new NORVADEX.Pay.EvroLin.SJPay.Submit(this.ann.Rec_organ, strCfgs).Pay(this.ann.OrderId, this.ann.Subject, (decimal)this.ann.Money, (decimal)this.ann.DiscountableMoney,
					this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.平台商户:
					result = new NORVADEX.Pay.EvroLin.Platform.Submit(this.ann.Rec_organ, strCfgs).Pay(this.ann.OrderId, this.ann.Subject, this.ann.Money, (decimal)this.ann.DiscountableMoney,
					auth_type, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.新大陆阴阳盒子:
					result = new NORVADEX.Pay.EvroLin.XYNS.Submit(strCfgs, this.ann.Rec_device).Pay(auth_type, this.ann.OrderId, this.ann.Subject,
						this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ,
						this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, this.ann.Area, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.常规中金渠道:
					result = new NORVADEX.Pay.EvroLin.NorveRia.Submit(strCfgs, this.ann.Rec_device).Pay(this.ann.OrderId, this.ann.Subject,
						(decimal)this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ,
						this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
                case Common.Enums.Enum_ChannelType.优联卡劵:
                    // As in the 平安 branch, the full ann.Auth_type code is passed, not auth_type.
                    result = new NORVADEX.Pay.EvroLin.DORTATECGiftCard.Submit(strCfgs, this.ann.Rec_organ).Pay(this.ann.OrderId, this.ann.Subject,
                        this.ann.Money, this.ann.DiscountableMoney, this.ann.Auth_type, this.ann.Auth_code, this.ann.Rec_organ,
                        this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
                    break;
                case Common.Enums.Enum_ChannelType.平安:
					result = new NORVADEX.Pay.EvroLin.PINGAN.Submit(strCfgs, this.ann.Rec_organ).Pay(this.ann.OrderId, this.ann.Subject,
						this.ann.Money, this.ann.DiscountableMoney, this.ann.Auth_type, this.ann.Auth_code, this.ann.Rec_organ,
						this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.众邦PAYMIS:
					result = new NORVADEX.Pay.EvroLin.ZXYHPAY.Submit(strCfgs, this.ann.Rec_organ).Pay(this.ann.OrderId, this.ann.Subject,
						this.ann.Money, this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ,
						this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.景瀚:
					result = new NORVADEX.Pay.EvroLin.JPY.Submit(strCfgs, this.ann.Rec_organ).Pay(this.ann.OrderId, this.ann.Subject, (decimal)this.ann.Money, (decimal)this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ,
						this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
                case Common.Enums.Enum_ChannelType.备用收钱吧:
                    result = new NORVADEX.Pay.EvroLin.BGYTH.Submit(strCfgs, this.ann.Rec_organ).Pay(this.ann.OrderId, this.ann.Subject, this.ann.Money, this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ,
                        this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
                    break;
                case Common.Enums.Enum_ChannelType.翼支付数据中台:
					result = new NORVADEX.Pay.EvroLin.BestpayOffline.Submit(strCfgs, this.ann.Rec_organ,this.ann.Rec_device).Pay(this.ann.OrderId, this.ann.Subject, this.ann.Money, this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ,
						this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.嘉盟PAYMIS:
					result = new NORVADEX.Pay.EvroLin.SOLVEFEN.Submit(strCfgs, this.ann.Rec_organ).Pay(this.ann.OrderId, this.ann.Subject, this.ann.Money, this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ,
						this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.新乐山无卡:
				case Common.Enums.Enum_ChannelType.新乐山卡:
					// 新乐山无卡 and 新乐山卡 share this one call, so the channel value alone does not
					// change what is sent.
					result = new NORVADEX.Pay.EvroLin.RennonexPay.Submit(strCfgs, this.ann.Rec_organ).Pay(this.ann.OrderId, this.ann.Subject, this.ann.Money, this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ,
						this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.通联CARDMIS:
					// The fourth constructor argument is passed as null.
					result = new NORVADEX.Pay.EvroLin.TongLianCard.Submit(strCfgs, this.ann.Rec_organ, this.ann.Rec_device, null).Pay(this.ann.OrderId, this.ann.Subject,
						this.ann.Money, this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ,
						this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info, ref pr).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.浙江爱心券:
					result = new NORVADEX.Pay.EvroLin.GXHelpCoupon.Submit(strCfgs, this.ann.Rec_organ).Pay(this.ann.OrderId, this.ann.Subject,
						this.ann.Money, this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ,
						this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.江苏人才卡:
					result = new NORVADEX.Pay.EvroLin.JiangSuTalent.Submit(strCfgs, this.ann.Rec_organ).Pay(this.ann.OrderId, this.ann.Subject,
						this.ann.Money, this.ann.DiscountableMoney, this.ann.Auth_code, this.ann.Rec_organ,
						this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.进华农商:
					result = new NORVADEX.Pay.EvroLin.JHNSH.Submit(strCfgs, this.ann.Rec_organ).Pay(this.ann.OrderId, this.ann.Subject,
						this.ann.Money, this.ann.DiscountableMoney, auth_type, this.ann.Auth_code, this.ann.Rec_organ,
						this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info).InnerXml;
					break;
				case Common.Enums.Enum_ChannelType.嘉联近场EASYPAYMIS:
					result = new NORVADEX.Pay.EvroLin.JLPayV5.Submit(strCfgs, this.ann.Rec_organ, this.ann.Rec_device).Pay(this.ann.OrderId, this.ann.Subject,
						this.ann.Money, this.ann.DiscountableMoney, auth_type, this.ann.Auth_code, this.ann.Rec_organ,
						this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info).InnerXml;
					break;
                case Common.Enums.Enum_ChannelType.中金:
                    // The entity carries Money as text in amount, the goods info, the auth code in
                    // remark and the order ID in merchantSeq. selectTradeType is empty, and
                    // neither DiscountableMoney nor pr is sent.
                    result = new NORVADEX.Pay.EvroLin.CmbcPay.CmbcMain(strCfgs).PayOrder(new NORVADEX.Pay.EvroLin.CmbcPay.CmbcPayEntity()
                    {
                        amount = this.ann.Money.ToString(),
                        orderInfo = this.ann.Goods_info,
                        remark = this.ann.Auth_code,
                        selectTradeType = "",
                        merchantSeq = this.ann.OrderId
                    }).InnerXml;
                    break;
                case Common.Enums.Enum_ChannelType.联通支付:
                    // Goods_info and Rec_organ each appear twice in this argument list.
                    result = new NORVADEX.Pay.EvroLin.UnicomPay.UnicomPayMain(strCfgs).PayOrder(this.ann.Subject, this.ann.OrderId, this.ann.Money, this.ann.Auth_code, this.ann.Goods_info, this.ann.Rec_organ, this.ann.Goods_info, this.ann.Rec_organ).InnerXml;
                    break;
                case Common.Enums.Enum_ChannelType.联通无感支付:
                    // Money is passed as its ToString text, not as a number.
                    result = new NORVADEX.Pay.EvroLin.UnicomPay.UnicomCertificate(strCfgs).Pay(this.ann.OrderId, this.ann.Auth_code, this.ann.Money.ToString(), this.ann.Goods_info, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Subject).InnerXml;
                    break;
                case Common.Enums.Enum_ChannelType.移动支付:
                    // The first argument is an empty string, and Money is sent as text.
                    result = new NORVADEX.Pay.EvroLin.ChinaMobilePay.ChinaMobilePayMain(strCfgs).Pay("", this.ann.OrderId, this.ann.Money.ToString(), this.ann.Auth_code, this.ann.Rec_organ).InnerXml;
                    break;
                case Common.Enums.Enum_ChannelType.移动和包:
                    result = new NORVADEX.Pay.EvroLin.Cashsell.CashsellMain(strCfgs).Pay(this.ann.OrderId, this.ann.Auth_code, this.ann.Money, this.ann.Rec_organ, this.ann.Rec_device).InnerXml;
                    break;
                case Common.Enums.Enum_ChannelType.银联刷脸:
                    // Subject is passed twice here, while the 浦发刷脸 call below passes it once,
                    // followed by three empty strings.
                    result = new NORVADEX.Pay.EvroLin.SwiftPass.SwiftPassPay(strCfgs).PayOrder(this.ann.Money, this.ann.Auth_code, this.ann.OrderId, this.ann.Subject, this.ann.Subject, "", "", "", this.ann.Rec_device, this.ann.Rec_man, this.ann.Rec_organ, this.ann.Goods_info, ref pr).InnerXml;
                    break;
                case Common.Enums.Enum_ChannelType.浦发刷脸:
                    result = new NORVADEX.Pay.EvroLin.SwiftPassSpdb.SwiftPassPay(strCfgs).PayOrder(this.ann.Money, this.ann.Auth_code, this.ann.OrderId, this.ann.Subject, "", "", "", this.ann.Rec_device, this.ann.Rec_man, this.ann.Rec_organ, this.ann.Goods_info, ref pr).InnerXml;
                    break;
                case Common.Enums.Enum_ChannelType.度小满:
                    // This channel receives only the auth code and the amount; the order ID,
                    // subject and device are not sent.
                    result = new NORVADEX.Pay.EvroLin.WeiZhongPay.BaiduWallet(strCfgs).WeiZhongPay(this.ann.Auth_code, this.ann.Money).InnerXml;
                    break;
                case Common.Enums.Enum_ChannelType.有啊支付:
                    // Some Main-style channels return the result string directly rather than an
                    // XmlDocument, so no InnerXml is taken.
                    result = new NORVADEX.Pay.EvroLin.YouBabePay.PayMain(strCfgs).ScanPay(this.ann.OrderId, this.ann.Auth_code, this.ann.Money, auth_type, this.ann.Rec_organ);
                    break;
                case Common.Enums.Enum_ChannelType.首单易:
                    result = new NORVADEX.Pay.EvroLin.XMEasyPay.XMEasyPayMain(strCfgs).Pay(this.ann.OrderId, this.ann.Money, this.ann.Subject, this.ann.Auth_code, auth_type, this.ann.Rec_device, "", this.ann.Rec_man, this.ann.Rec_organ);
                    break;
                case Common.Enums.Enum_ChannelType.微众:
                    result = new NORVADEX.Pay.EvroLin.WeBankPay.Main(strCfgs).Pay(this.ann.OrderId, this.ann.Money, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Subject, string.Empty);
                    break;
                case Common.Enums.Enum_ChannelType.新绿网:
                    result = new NORVADEX.Pay.EvroLin.NewGreen.Main(strCfgs).Pay(this.ann.OrderId, this.ann.Auth_code, this.ann.Money, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Goods_info);
                    break;
                case Common.Enums.Enum_ChannelType.中国银联钱包:
                    // This branch passes the literal 0 and ref pr. The 银联钱包 call below passes the
                    // same 0 but no pr.
                    result = new NORVADEX.Pay.EvroLin.ChinaUms.Main(strCfgs).Pay(this.ann.OrderId, this.ann.Subject, this.ann.Auth_code, this.ann.Money, this.ann.Rec_man, this.ann.Rec_organ, this.ann.Rec_device, 0, this.ann.Goods_info, auth_type, ref pr);
                    break;
                case Common.Enums.Enum_ChannelType.银联钱包:
                    result = new NORVADEX.Pay.EvroLin.ChinaUmsv2.Main(strCfgs).Pay(this.ann.OrderId, this.ann.Subject, this.ann.Auth_code, this.ann.Money, this.ann.Rec_man, this.ann.Rec_organ, this.ann.Rec_device, 0, this.ann.Goods_info, auth_type);
                    break;
                case Common.Enums.Enum_ChannelType.乐联:
                    result = new NORVADEX.Pay.EvroLin.UnionPay.Main(strCfgs).Pay(this.ann.Auth_code, this.ann.OrderId, this.ann.Money, this.ann.Rec_device, this.ann.Rec_organ);
                    break;
                case Common.Enums.Enum_ChannelType.亲加:
                    result = new NORVADEX.Pay.EvroLin.QinGJPay.Main(strCfgs).Pay(this.ann.OrderId, this.ann.Auth_code, this.ann.Money);
                    break;
                case Common.Enums.Enum_ChannelType.付通:
                    result = new NORVADEX.Pay.EvroLin.SwiftPass.MainV2(strCfgs).pay(this.ann.OrderId, this.ann.Subject, this.ann.Money, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_man, this.ann.Rec_device);
                    break;
                case Common.Enums.Enum_ChannelType.新汇付天下:
                    result = new NORVADEX.Pay.EvroLin.NewBestPay.Main(strCfgs).Pay(this.ann.OrderId, this.ann.Money, this.ann.Subject, this.ann.Auth_code, this.ann.Rec_man, this.ann.Rec_organ,this.ann.Goods_info);
                    break;
                case Common.Enums.Enum_ChannelType.威富通话支付宝:
                    result = new NORVADEX.Pay.EvroLin.QrCodePay.Main(strCfgs).Pay(this.ann.OrderId, auth_type, this.ann.Subject, this.ann.Money, this.ann.Auth_code, string.Empty, this.ann.Rec_device);
                    break;
                case Common.Enums.Enum_ChannelType.建行龙支付:
                    // pr is passed by value, not by ref. This call therefore cannot replace the
                    // variable pr, unlike the branches that use ref.
                    result = new NORVADEX.Pay.EvroLin.CCBPay.Main(strCfgs).Pay(auth_type, this.ann.OrderId, this.ann.Auth_code, this.ann.Money, this.ann.Rec_device, this.ann.Subject, this.ann.Rec_organ, this.ann.Goods_info,pr);
                    break;
                case Common.Enums.Enum_ChannelType.普路通:
                    // The 普路通, 汇收银 and 广电运通 branches pass auth_type after the two amounts and send
                    // no pr.
                    result = new NORVADEX.Pay.EvroLin.PlutusPay.Submit(strCfgs).Pay(this.ann.OrderId, this.ann.Subject, this.ann.Money, this.ann.DiscountableMoney, auth_type, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info).InnerXml;
                    break;
                case Common.Enums.Enum_ChannelType.汇收银:
                    result = new NORVADEX.Pay.EvroLin.HsPay.Submit(strCfgs, this.ann.Rec_organ).Pay(this.ann.OrderId, this.ann.Subject, this.ann.Money, this.ann.DiscountableMoney, auth_type, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info).InnerXml;
                    break;
                case Common.Enums.Enum_ChannelType.广电运通:
                    result = new NORVADEX.Pay.EvroLin.GRGBankingPay.Submit(strCfgs).Pay(this.ann.OrderId, this.ann.Subject, this.ann.Money, this.ann.DiscountableMoney, auth_type, this.ann.Auth_code, this.ann.Rec_organ, this.ann.Rec_device, this.ann.Rec_man, this.ann.Goods_info).InnerXml;
                    break;
                // Unsupported channel codes throw only after the pending record has been cached
                // and logged.
                default:
                    // The message begins with the full payment code from the request, not with the
                    // account's channel value.
                    throw new Exception(this.ann.Auth_type + "当前程序版本不支持改渠道代码,请联系开发人员");
            }
            // Status and message are derived from the channel's response. A channel that left
            // result empty or unchanged is judged by whatever result contains.
            pr.Stt = this.ann.IsBsinessSuccess(result) ? Common.Enums.Enum_PayStatuss.成功 : Common.Enums.Enum_PayStatuss.失败;
            // GetErrorMsg is called on every result, whether the payment succeeded or not.
            pr.Msg = this.ann.GetErrorMsg(result);
			try
			{
				// HttpContext.Current is null outside a web request, so any failure here records
				// an empty port instead of aborting after the payment has already been sent.
				pr.LocalPort = HttpContext.Current.Request.Url.Port.ToString();
			}
			catch (Exception)
			{
				pr.LocalPort = "";
			}
			// The transaction number is read from the pay_nd node for every channel except these
			// three. For them, TransID keeps whatever their out record carried.
			if (this.cpnMchinAcctRlt.PayChannel != Common.Enums.Enum_ChannelType.抖音支付 && this.cpnMchinAcctRlt.PayChannel != Common.Enums.Enum_ChannelType.快手支付 && this.cpnMchinAcctRlt.PayChannel != Common.Enums.Enum_ChannelType.聚合快手支付)
				pr.TransID = this.ann.GetXmlNode(result, "pay_nd");
			// Amt gets the raw Money value, in the same units as Price, however the chosen branch
			// scaled the amount it sent.
			pr.Amt = this.ann.Money;
			// actid and bancrd are set only after a channel returns. If a branch throws, both keep
			// their earlier values.
			actid = this.cpnMchinAcctRlt.Act;
			// cfg is filled only when the cloud check ran. Otherwise ActBanks is normally absent
			// and bancrd ends as null; the null-conditional operators avoid a throw either way.
			bancrd = cfg.ActBanks?.FirstOrDefault(c => c.Act == this.cpnMchinAcctRlt.Act)?.BankCrd;
			// The response text from the channel is returned as the branch produced it. The
			// status, message and TransID set after the switch stay in pr, and this method does
			// not call LogRecod again after dispatch.
			return result;
        }
	}
}
