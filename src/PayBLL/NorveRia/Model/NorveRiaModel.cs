using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PayBLL.NorveRia.Model
{
    #region 基础请求
    /// <summary>
    /// Wraps any body in the signed envelope. The constructor fills every field, so changing the
    /// envelope means changing this constructor.
    /// </summary>
    class BaseRequestVCard<T>
    {
        public BaseRequestVCard(string _appID, string _secrectKey, T _body)
        {
            appId = _appID;
            // Format "N" gives 32 hex characters with no hyphens.
            nonce = Guid.NewGuid().ToString("N"); // 32位随机字符串
            // The body is serialized once here, and the same string is both sent and signed, so it
            // must not be changed after construction.
            requestBody = Newtonsoft.Json.JsonConvert.SerializeObject(_body);

            // The timestamp is set before signing because it is part of the signed string.
            timestamp = GetCurrentTimestamp();
            // 生成签名
           sign = GenerateSign(appId, timestamp, nonce, requestBody, _secrectKey);
        }
        


        /// <summary>
        /// 合作网点 ID，由系统分配
        /// </summary>
        public string appId { get; set; }

        /// <summary>
        /// 当前时间的 Unix 时间戳（UTC）
        /// </summary>
        public string timestamp { get; set; }

        /// <summary>
        /// 随机字符串，用于防止重放攻击（建议 32 位）
        /// </summary>
        public string nonce { get; set; }

        /// <summary>
        /// 业务参数，JSON 结构体
        /// </summary>
        public string requestBody { get; set; }

        /// <summary>
        /// 签名字符串，用于防篡改校验
        /// </summary>
        public string sign { get; set; }

        /// <summary>
        /// 生成签名
        /// 签名生成规则：appId + timestamp + nonce + requestBody + secret_key
        /// </summary>
        /// <param name="appId">合作网点 ID</param>
        /// <param name="timestamp">当前时间的 Unix 时间戳</param>
        /// <param name="nonce">随机字符串</param>
        /// <param name="requestBody">业务参数 JSON</param>
        /// <param name="secretKey">与合作伙伴协商定下来的密钥 key</param>
        /// <returns>MD5 签名结果</returns>
        public string GenerateSign(string appId, string timestamp, string nonce, string requestBody, string secretKey)
        {
            // Plain concatenation with no separators, in this exact order; reordering the parts
            // breaks the signature match.
            string signString = appId + timestamp + nonce + requestBody + secretKey;

            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                // Hashed as UTF-8, so non-ASCII characters in the body affect the bytes.
                var inputBytes = System.Text.Encoding.UTF8.GetBytes(signString);
                var hashBytes = md5.ComputeHash(inputBytes);

                // 转换为32位小写16进制字符串
                var sb = new System.Text.StringBuilder();
                for (int i = 0; i < hashBytes.Length; i++)
                {
                    // "x2" gives two lower-case hex digits per byte, so 0x0A becomes "0a"; 16
                    // bytes yield 32 characters.
                    sb.Append(hashBytes[i].ToString("x2"));
                }

                return sb.ToString();
            }
        }


        /// <summary>
        /// 获取当前时间的 Unix 时间戳（UTC）
        /// </summary>
        /// <returns>当前时间的 Unix 时间戳</returns>
        public string GetCurrentTimestamp()
        {
            // A UTC epoch is needed because UtcNow is subtracted from it; a local-time epoch would
            // shift the result by the zone offset.
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // The cast truncates fractional seconds, so 1700000000.9 becomes "1700000000".
            var timestamp = (long)(DateTime.UtcNow - epoch).TotalSeconds;
            return timestamp.ToString();
        }
    }
    #endregion


    #region 创新充值金额代付
    /// <summary>
    /// Qcode is the fixed payment code used to look up the amount.
    /// </summary>
    public class VCardGetAmoRequest
    {

        /// <summary>
        /// 支付固定码
        /// </summary>
        public string Qcode { get; set; }

    }

    ///<summary>
    /// 创新充值金额代付响应
    /// 余额账户：  Data1：余额
    /// 电子卡：    Data1：卡账户余额；Data2：电子卡据
    /// </summary>
    public class VCardGetAmoResponse
    {

        /// <summary>
        /// 请求是否成功
        /// true：成功
        /// false：失败
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// 错误信息
        /// 如果失败，请排查错误信息
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Meaning depends on account type: the balance for a balance account, the card balance for
        /// an e-card.
        /// </summary>
        public string Data1 { get; set; }

        /// <summary>
        /// Only filled for an e-card.
        /// </summary>
        public string Data2 { get; set; }

    }
    #endregion



    #region 创新充值前代付
    /// <summary>
    /// ProcessType 0 is a top-up and 1 a withdrawal; the nullable fields are left out when unset.
    /// </summary>
    public class VCardRechargeRequest
    {
        /// <summary>
        /// 充值类型 
        /// 0:充值,1:提现
        /// </summary>
        public int ProcessType { get; set; }

        /// <summary>
        /// 订单号
        /// </summary>
        public string ReMark { get; set; }

        /// <summary>
        /// 收银名称
        /// </summary>
        public string CashPerid { get; set; }

        /// <summary>
        /// 收银员编码
        /// </summary>
        public string CashPern { get; set; }

        /// <summary>
        /// 支付渠道、支付方式
        /// 每个渠道的ChnalID（取值同CASH96 支付方式编码）：001：现金、004：银行卡、005：卡余额支付、023：电子钱包支付、025：储值卡收款、026：第三方支付（收款积分流水的结算字段）
        /// </summary>
        public int? ChnalID { get; set; }

        /// <summary>
        /// “预充值账户同卡账户累加”时0，“预充值账户和卡账户隔离”时1
        /// </summary>
        public int? AMO_TYPE { get; set; }

        /// <summary>
        /// 语音录入流水中要求的时间。默认和DTE_DATE保持一致。（格式如yyyyMMddHHmmss，例20200131110532）
        /// </summary>
        public string ProcessDate { get; set; }

        /// <summary>
        /// 充值类型：(1，线下充值。2.			微信充值。3.			支付宝
        /// </summary>
        public int? SalesType { get; set; }

        /// <summary>
        /// 订单号
        /// </summary>
        public string SaleNO { get; set; }

        /// <summary>
        /// 充值 卡项目
        /// </summary>
        public List<CardDetails> CARD_ITEM { get; set; }

    }
    /// <summary>
    /// SettleAmo is decimal, so money keeps exact cents here.
    /// </summary>
    public class CardDetails
    {

        /// <summary>
        /// 电子卡号 
        /// </summary>
        public string CardNO { get; set; }

        /// <summary>
        /// 卡序列号   后台创卡返回的数据
        /// </summary>
        public string SertalNo { get; set; }

        /// <summary>
        /// 执行结算金额，结算前重新校验
        /// </summary>
        public decimal SettleAmo { get; set; }

    }
    /// <summary>
    /// Data1 holds a JSON array string; CardResults parses it.
    /// </summary>
    public class VCardRechargeResponse
    {

        /// <summary>
        /// 请求是否成功
        /// true：成功
        /// false：失败
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// 错误信息
        /// 如果失败，请排查错误信息
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// 充值结果集
        /// 帮助转换为  List<CardResult>
        /// </summary>
        public string Data1 { get; set; }


        /// <summary>
        /// 解析 Data1 JSON 结果
        /// </summary>
        public List<CardResult> CardResults
        {
            // Parsed again on every read, so a caller that uses the list several times should keep
            // the result.
            get
            {
                // A blank Data1 yields an empty list, never null.
                if (string.IsNullOrWhiteSpace(Data1))
                {
                    return new List<CardResult>();
                }

                // Malformed JSON or a JSON null also yields an empty list, so a parse failure
                // looks the same as "no cards".
                try
                {
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<List<CardResult>>(Data1) ?? new List<CardResult>();
                }
                catch
                {
                    return new List<CardResult>();
                }
            }
        }

    }
    /// <summary>
    /// AMO is the amount applied to CardNO.
    /// </summary>
    public class CardResult
    {
        /// <summary>
        /// 卡号
        /// </summary>
        public string CardNO { get; set; }

        /// <summary>
        /// 金额
        /// </summary>
        public decimal AMO { get; set; }

    }
    #endregion


    #region 基础响应
    /// <summary>
    /// Code 0 means success; 5100 and 5200 separate channel-side and third-party faults.
    /// </summary>
    public class BaseResponse
    {
        /// <summary>
        /// 响应码
        /// 0：成功
        /// 5100：渠道方发生异常
        /// 5200：第三方服务器发生异常
        /// </summary>
        public int Code { get; set; }

        /// <summary>
        /// 响应码解释消息
        /// </summary>
        public string Message { get; set; }
    }
    #endregion


    #region 卡充值类
    /// <summary>
    /// 充值请求
    /// </summary>
    public class ChangeAmountRequest
    {
        /// <summary>
        /// 流水号
        /// </summary>
        public string SerialNo { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// 支付渠道ID
        /// </summary>
        public int ChannelId { get; set; }

        /// <summary>
        /// 充值类型
        /// 0：充值
        /// 1：扣费
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// 卡支付信息列表
        /// </summary>
        public List<CardPayInfo> CardPayList { get; set; }
    }

    /// <summary>
    /// 充值响应
    /// </summary>
    public class ChangeAmountResponse : BaseResponse
    {
        /// <summary>
        /// 充值结果
        /// 成功：true
        /// 失败：false
        /// </summary>
        public bool Data { get; set; }
    }

    /// <summary>
    /// 查看是否成功响应
    /// </summary>
    public class CheckSuccessResponse : BaseResponse
    {
        /// <summary>
        /// 状态
        /// 成功：true
        /// 失败：false
        /// </summary>
        public bool Data { get; set; }
    }
    #endregion


    #region 创卡请求类
    /// <summary>
    /// 创卡请求
    /// </summary>
    public class CreateCardRequest
    {
        /// <summary>
        /// 流水号
        /// </summary>
        public string SerialNo { get; set; }

        /// <summary>
        /// 会员ID
        /// </summary>
        public int MemberId { get; set; }

        /// <summary>
        /// 支付渠道ID
        /// </summary>
        public int ChannelId { get; set; }

        /// <summary>
        /// 卡列表
        /// </summary>
        public List<CardListItem> CardList { get; set; }
    }

    /// <summary>
    /// 卡列表项
    /// </summary>
    public class CardListItem
    {
        /// <summary>
        /// 卡类型
        /// </summary>
        public int CardType { get; set; }

        /// <summary>
        /// 面额
        /// </summary>
        public double FaceAmo { get; set; }

        /// <summary>
        /// 开卡数量
        /// </summary>
        public int Num { get; set; }

        /// <summary>
        /// 手机号
        /// </summary>
        public string CardNoMb { get; set; }

        /// <summary>
        /// 到期时间
        /// </summary>
        public string ExpDate { get; set; }
    }
    #endregion


    #region 创卡返回类
    /// <summary>
    /// 创卡响应
    /// </summary>
    public class CreateCardResponse : BaseResponse
    {
        /// <summary>
        /// 创卡数据
        /// </summary>
        public CreateCardData Data { get; set; }
    }

    /// <summary>
    /// 创卡数据
    /// </summary>
    public class CreateCardData
    {
        /// <summary>
        /// 流水号
        /// </summary>
        public string SerialNo { get; set; }

        /// <summary>
        /// 会员ID
        /// </summary>
        public object MemberId { get; set; }

        /// <summary>
        /// 渠道ID
        /// </summary>
        public int ChannelId { get; set; }

        /// <summary>
        /// 卡列表
        /// </summary>
        public List<CreateCardItem> CardList { get; set; }
    }

    /// <summary>
    /// 创卡项
    /// </summary>
    public class CreateCardItem
    {
        /// <summary>
        /// 卡类型
        /// </summary>
        public int CardType { get; set; }

        /// <summary>
        /// 面额
        /// </summary>
        public double FaceAmo { get; set; }

        /// <summary>
        /// 金额
        /// </summary>
        public double Amount { get; set; }

        /// <summary>
        /// 卡ID
        /// </summary>
        public int CardId { get; set; }

        /// <summary>
        /// 卡号
        /// </summary>
        public string CardNo { get; set; }

        /// <summary>
        /// 卡号手机格式
        /// </summary>
        public string CardNoMb { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public string Time { get; set; }

        /// <summary>
        /// 渠道ID
        /// </summary>
        public int ChannelId { get; set; }
    }
    #endregion
    #region 卡信息查询请求类
    /// <summary>
    /// 获取卡信息请求
    /// </summary>
    public class GetCardInfoRequest
    {
        /// <summary>
        /// 查询条件
        /// </summary>
        public CardInfoQuery Info { get; set; }
    }

    /// <summary>
    /// 卡信息查询条件
    /// </summary>
    public class CardInfoQuery
    {
        /// <summary>
        /// 卡ID
        /// </summary>
        public int? CardId { get; set; }

        /// <summary>
        /// 卡号
        /// </summary>
        public string CardNo { get; set; }

        /// <summary>
        /// 卡类型
        /// </summary>
        public string CardType { get; set; }

        /// <summary>
        /// 渠道ID
        /// </summary>
        public int? ChannelId { get; set; }

        /// <summary>
        /// 手机格式卡号
        /// </summary>
        public string CardNoMb { get; set; }
    }
    #endregion


    #region 卡信息查询返回类
    /// <summary>
    /// 获取卡信息响应
    /// </summary>
    public class GetCardInfoResponse : BaseResponse
    {
        /// <summary>
        /// 卡信息列表
        /// </summary>
        public List<CardInfo> Data { get; set; }
    }

    /// <summary>
    /// 卡信息
    /// </summary>
    public class CardInfo
    {
        /// <summary>
        /// 卡类型
        /// </summary>
        public int CardType { get; set; }

        /// <summary>
        /// 面额
        /// </summary>
        public double FaceAmo { get; set; }

        /// <summary>
        /// 可用金额
        /// </summary>
        public double Amount { get; set; }

        /// <summary>
        /// 卡ID
        /// </summary>
        public int CardId { get; set; }

        /// <summary>
        /// 卡号
        /// </summary>
        public string CardNo { get; set; }

        /// <summary>
        /// 卡号手机格式
        /// </summary>
        public string CardNoMb { get; set; }

        /// <summary>
        /// 渠道ID
        /// </summary>
        public int ChannelId { get; set; }

        /// <summary>
        /// 状态
        /// 0：正常
        /// 1：禁用
        /// 2：过期
        /// </summary>
        public int Status { get; set; }
    }
    #endregion
    /// <summary>
    /// 卡使用记录查询请求
    /// </summary>
    public class GetCardUseRecRequest
    {
        /// <summary>
        /// 页码
        /// </summary>
        public int Page { get; set; }

        /// <summary>
        /// 每页返回多少条
        /// </summary>
        public int Rows { get; set; }

        /// <summary>
        /// 起始时间
        /// </summary>
        public string DateStart { get; set; }

        /// <summary>
        /// 截止时间
        /// </summary>
        public string DateEnd { get; set; }

        /// <summary>
        /// 卡号
        /// </summary>
        public string CardNo { get; set; }

        /// <summary>
        /// 手机格式卡号
        /// </summary>
        public string CardNoMb { get; set; }

        /// <summary>
        /// 卡ID
        /// </summary>
        public int? CardId { get; set; }
    }

    #region 卡使用记录查询返回类
    /// <summary>
    /// 卡使用记录查询响应
    /// </summary>
    public class GetCardUseRecResponse : BaseResponse
    {
        /// <summary>
        /// 使用记录数据
        /// </summary>
        public CardUseRecData Data { get; set; }
    }

    /// <summary>
    /// 卡使用记录数据
    /// </summary>
    public class CardUseRecData
    {
        /// <summary>
        /// 总记录数
        /// </summary>
        public int Total { get; set; }

        /// <summary>
        /// 使用记录列表
        /// </summary>
        public List<CardUseRecItem> List { get; set; }

        /// <summary>
        /// 当前页码
        /// </summary>
        public int PageNum { get; set; }

        /// <summary>
        /// 每页大小
        /// </summary>
        public int PageSize { get; set; }

        /// <summary>
        /// 当前页数据量
        /// </summary>
        public int Size { get; set; }

        /// <summary>
        /// 起始行
        /// </summary>
        public int StartRow { get; set; }

        /// <summary>
        /// 结束行
        /// </summary>
        public int EndRow { get; set; }

        /// <summary>
        /// 总页数
        /// </summary>
        public int Pages { get; set; }

        /// <summary>
        /// 前一页
        /// </summary>
        public int PrePage { get; set; }

        /// <summary>
        /// 下一页
        /// </summary>
        public int NextPage { get; set; }

        /// <summary>
        /// 是否是第一页
        /// </summary>
        public bool IsFirstPage { get; set; }

        /// <summary>
        /// 是否是最后一页
        /// </summary>
        public bool IsLastPage { get; set; }

        /// <summary>
        /// 是否有前一页
        /// </summary>
        public bool HasPreviousPage { get; set; }

        /// <summary>
        /// 是否有下一页
        /// </summary>
        public bool HasNextPage { get; set; }

        /// <summary>
        /// 导航页码数
        /// </summary>
        public int NavigatePages { get; set; }

        /// <summary>
        /// 所有导航页号
        /// </summary>
        public List<int> NavigatepageNums { get; set; }

        /// <summary>
        /// 导航首页
        /// </summary>
        public int NavigateFirstPage { get; set; }

        /// <summary>
        /// 导航末页
        /// </summary>
        public int NavigateLastPage { get; set; }
    }

    /// <summary>
    /// 卡使用记录项
    /// </summary>
    public class CardUseRecItem
    {
        /// <summary>
        /// 卡类型
        /// </summary>
        public string CardType { get; set; }

        /// <summary>
        /// 面额
        /// </summary>
        public string Amo { get; set; }

        /// <summary>
        /// 可用金额
        /// </summary>
        public string ChangeAmo { get; set; }

        /// <summary>
        /// 卡ID
        /// </summary>
        public string CardId { get; set; }

        /// <summary>
        /// 卡号手机格式
        /// </summary>
        public string CardNoMb { get; set; }

        /// <summary>
        /// 卡号
        /// </summary>
        public string CardNo { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// 时间
        /// </summary>
        public string Time { get; set; }

        /// <summary>
        /// 渠道ID
        /// </summary>
        public string ChannelId { get; set; }
    }
    #endregion

    #region 卡使用请求类
    /// <summary>
    /// 卡使用请求
    /// </summary>
    public class UseCardRequest
    {
        /// <summary>
        /// 流水号
        /// </summary>
        public string SerialNo { get; set; }

        /// <summary>
        /// 原支付单号,退款使用
        /// </summary>
        public string SerialNoOld { get; set; }

        /// <summary>
        /// 小票号
        /// </summary>
        public string TicketNo { get; set; }

        /// <summary>
        /// 收银员工号
        /// </summary>
        public string CashierCode { get; set; }

        /// <summary>
        /// 收银机号
        /// </summary>
        public string CashdeskNo { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// 支付渠道ID
        /// </summary>
        public int ChannelId { get; set; }

        /// <summary>
        /// 操作类型
        /// 0：消费
        /// 1：退款
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// 机构ID
        /// </summary>
        public int OuId { get; set; }

        /// <summary>
        /// 卡支付信息列表
        /// </summary>
        public List<CardPayInfo> CardPayList { get; set; }
    }
    #endregion


    #region 卡使用响应类
    /// <summary>
    /// 卡使用响应
    /// </summary>
    public class UseCardResponse : BaseResponse
    {
        /// <summary>
        /// 使用结果
        /// 成功：true
        /// 失败：false
        /// </summary>
        public bool Data { get; set; }
    }
    #endregion

    #region 通用类型

    /// <summary>
    /// 卡支付信息
    /// </summary>
    public class CardPayInfo
    {
        /// <summary>
        /// 卡号
        /// </summary>
        public string CardNo { get; set; }

        /// <summary>
        /// 金额
        /// </summary>
        public decimal Amo { get; set; }
    }
    #endregion
}
