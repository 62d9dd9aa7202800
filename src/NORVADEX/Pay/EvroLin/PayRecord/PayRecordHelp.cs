/*
 * Holds one payment transaction record and publishes it. Record caches the record in Redis through
 * CsRedisHelper and keeps Redis lists of reporting terminals. It then passes the whole object as
 * JSON to LoggerHelper.writeToEs. TaskRecordToMysql copies selected fields into a CpnHafYearOrder
 * row in MySQL on a background task, and QueryOrderMyswl reads back a stored row for a company,
 * area and order. PayRecord, QueryRecord, RefundRecord and CancelRecord are subclasses for each
 * kind of operation; only PayRecord changes the defaults. Exceptions inside each persistence
 * method are caught and written with LoggerHelper.Log rather than thrown.
 */
using Common;
using Common.Enums;
using Newtonsoft.Json;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using Utility.StackExchangeRedis;
using QuateRo.Domain.Model.Entities;
using DAL;

namespace NORVADEX.Pay.EvroLin.PayRecord
{
    public class PayRecordHelp
    {
        /// <summary>
        /// 日志记录根目录
        /// </summary>
        public static string LogPath = AppDomain.CurrentDomain.BaseDirectory + "\\PayRecord\\";

        private static string _bucketName = "paylognoaccount/";

        /// <summary>
        /// Serializes LogToMySql inserts within the process. TaskRecordToMysql runs each insert on
        /// a pool thread, so concurrent records wait here and are added one at a time.
        /// </summary>
        private static readonly object Locker = new object();

        public static object _lock = new object();
        /// <summary>
        /// 企业代码
        /// </summary>
        public string CpnID { get; set; } = string.Empty;
        /// <summary>
        /// ERP主控表CPNID
        /// </summary>
        public string ERPCpnId { get; set; } = string.Empty;
        /// <summary>
        /// 门店号
        /// </summary>
        public string OrgID { get; set; } = string.Empty;
        /// <summary>
        /// 收银员
        /// </summary>
        public string RecMan { get; set; } = string.Empty;
        /// <summary>
        /// 收银机
        /// </summary>
        public string RecDevice { get; set; } = string.Empty;
        /// <summary>
        /// 支付方式
        /// </summary>
        public string PayTyp { get; set; } = string.Empty;
        /// <summary>
        /// 收款帐号
        /// </summary>
        public string PID { get; set; } = string.Empty;
        /// <summary>
        /// 买方帐号
        /// </summary>
        public string UID { get; set; } = string.Empty;
        /// <summary>
        /// 备注
        /// </summary>
        public string Msg { get; set; } = string.Empty;
        /// <summary>
        /// ReqDt and Dt are read from the clock separately, so they can differ by a few ticks. H
        /// takes Dt's hour, for example 14 for a record created at 14:35. Each instance gets a
        /// fresh GUID as its ID.
        /// </summary>
        public PayRecordHelp()
        {
            ReqDt = DateTime.Now;
            Dt = DateTime.Now;
            H = Dt.Hour;
            ID = Guid.NewGuid().ToString();
        }
        /// <summary>
        /// 
        /// </summary>
        public string Idkey { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public string ID { get; set; }
        /// <summary>
        /// 交易时间所属小时
        /// </summary>
        public int? H { get; set; }

        /// <summary>
        /// 商户订单号
        /// </summary>
        public string PayID { get; set; }
        /// <summary>
        /// 第三方单据号
        /// </summary>
        public string TransID { get; set; }
        /// <summary>
        /// 支付通道
        /// </summary>
        public string PayChannel { get; set; }
        /// <summary>
        /// 交易状态(0-待支付 1-已支付 2-已退款 3-已撤销
        /// </summary>
        public Enum_PayStatuss Stt { get; set; }
        /// <summary>
        /// 交易类型[0-支付 1-查询 2-撤销 3-退款]
        /// </summary>
        public Enum_PayTyp Typ { get; set; }
        /// <summary>
        /// 通道代码
        /// </summary>
        public string Auth_type { get; set; }
        /// <summary>
        /// 交易金额
        /// </summary>
        public int Price { get; set; }
        /// <summary>
        /// 折扣金额
        /// </summary>
        public int Disc { get; set; }
        /// <summary>
        /// 减免金额（单元：分）
        /// </summary>
        public int DerAmt { get; set; }
        /// <summary>
        /// 实付金额
        /// </summary>
        public int Amt { get; set; }
        /// <summary>
        /// 商户承担金额（单元：分）
        /// </summary>
        public int CpnAmt { get; set; }
        /// <summary>
        /// 第三方承担金额（单元：分）
        /// </summary>
        public int OthAmt { get; set; }
        /// <summary>
        /// 支付平台承担金额（单元：分）
        /// </summary>
        public int WuAmt { get; set; }
        /// <summary>
        /// 退款单号
        /// </summary>
        public string RfundID { get; set; }
        /// <summary>
        /// 退款金额
        /// </summary>
        public int RfundAmt { get; set; }
        /// <summary>
        /// 撤销单号
        /// </summary>
        public string RvokID { get; set; }
        /// <summary>
        /// 撤销金额(全额撤销)
        /// </summary>
        public int CancelMoney { get; set; }
        /// <summary>
        /// 请求时间
        /// </summary>
        public DateTime ReqDt { get; set; }
        /// <summary>
        /// 业务日期
        /// </summary>
        public DateTime Dt { get; set; }
        /// <summary>
        /// 响应完成时间
        /// </summary>
        public DateTime ResDt { get; set; }
        /// <summary>
        /// 响应时长
        /// </summary>
        public int ResTimes { get; set; }
        /// <summary>
        /// 支付方信息,如微信返回的openid信息
        /// </summary>
        public string Payment { get; set; }
        /// <summary>
        /// 参与平台活动
        /// </summary>
        public int IsLkdrw { get; set; }
        /// <summary>
        /// 活动编号
        /// </summary>
        public int BllNo { get; set; }
        /// <summary>
        /// 奖品池序号
        /// </summary>
        public int Rdx { get; set; }
        /// <summary>
        /// 支付耗时备注
        /// </summary>
        public string PayDt { get; set; }
        /// <summary>
        /// 区域
        /// </summary>
        public string Area { get; set; }
        /// <summary>
        /// 客户端扫码结果
        /// </summary>
        public string AuthCode { get; set; }

        /// <summary>
        /// 支付账户配置信息
        /// </summary>
        public string ActCfg { get; set; }

        /// <summary>
        /// 0-客户端上传 1-AWS本地 2-PayWaayApi
        /// </summary>
        public int AuthTyp { get; set; }
        /// <summary>
        /// 前置机端口
        /// </summary>
        public string LocalPort { get; set; }
        /// <summary>
        /// 前置机IP
        /// </summary>
        public string IP { get; set; }
        /// <summary>
        /// 前置机Mac地址
        /// </summary>
        public string Mac { get; set; }
        /// <summary>
        /// 是否SKU上传
        /// </summary>
        public bool IsUpGoods { get; set; }
        /// <summary>
        /// 上传的商品
        /// </summary>
        public string ActGoods { get; set; }
        /// <summary>
        /// SKU上传结果
        /// </summary>
        public string Payinfo { get; set; }
        /// <summary>
        /// 订单的商品信息包
        /// </summary>
        public string GodsInfo { get; set; }
        /// <summary>
        /// 渠道密钥信息(退款、撤销时使用)
        /// </summary>
        public string MK { get; set; }
        /// <summary>
        /// 渠道请求报文
        /// </summary>
        public string ReqMessage { get; set; }
        /// <summary>
        /// 渠道应答报文
        /// </summary>
        public string RepMessage { get; set; }

        /// <summary>
        /// 记录一条支付信息
        /// </summary>
        public void Record()
        {
            // TaskRecord is called directly, not started on a task, so the caller waits for the
            // Redis calls and the log write it makes.
            TaskRecord();
        }

        /// <summary>
        /// 异步记录日志  实例化订单对象
        /// </summary>
        private void TaskRecord()
        {
            try
            {
                // The Redis bookkeeping runs only when both CpnID and Area are set. The GodsInfo
                // encoding and the log write below run either way.
                if (!string.IsNullOrEmpty(CpnID) && !string.IsNullOrEmpty(Area))
                {
                    var key = "orders";
                    CsRedisHelper redisHelper = new CsRedisHelper(13);
                    // Caches the whole record under its PayID. Next(1, 10) returns 1 to 9 because
                    // the upper bound is exclusive, so the entry lives 1 to 9 minutes.
                    redisHelper.StringSet(PayID, this, TimeSpan.FromMinutes(new Random().Next(1, 10)));
                    key = "heartbeat";
                    // A new heartbeat entry is pushed only when no entry matches this ERPCpnId and
                    // Area, and only for a Completed payment that has a LocalPort. Other records
                    // leave the list unchanged.
                    if (redisHelper.ListByOne<PayRecordHelp>(key, x => x.ERPCpnId == this.ERPCpnId && x.Area == this.Area) == null)
                    {
                        if (!string.IsNullOrEmpty(LocalPort) && Stt == Enum_PayStatuss.Completed)
                            redisHelper.ListRightPush(key, this);

                    }
                    // Whenever the list holds exactly one element, its expiry is reset to one
                    // hour. With two or more entries the expiry is not touched here, so the list
                    // lapses an hour after the last call that saw a single element.
                    if (redisHelper.ListLength(key) == 1)
                    {
                        redisHelper.KeyExpire(key, TimeSpan.FromHours(1));
                    }
                    //前置机端口记录

                    key = "payMachineRcd";
                    // The payMachineRcd list gets one entry per CpnID and Area pair, with Area
                    // stored as Port. Each entry also holds the local port and the full path of
                    // the application's base directory.
                    if (redisHelper.ListByOne<PayModel.PayMachineRcd>(key, x => x.Port == this.Area && x.CpnId == this.CpnID) == null)
                    {
                        if (!string.IsNullOrEmpty(CpnID) && !string.IsNullOrEmpty(Area))
                        {
                            redisHelper.ListRightPush(key, new PayModel.PayMachineRcd() { CpnId = this.CpnID, Port = this.Area, Localport = LocalPort, Path = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).FullName });
                        }
                    }                   
                    // The report goes out only for calls made during minutes 10, 20, 30, 40 or 50
                    // of an hour. For example, 09:20:45 reports but 09:21 and 09:00 do not, and
                    // every record within a qualifying minute reports again.
                    if (DateTime.Now.Minute == 10 || DateTime.Now.Minute == 20 || DateTime.Now.Minute == 30 || DateTime.Now.Minute == 40 || DateTime.Now.Minute == 50)
                    {
                        LoggerHelper.PayMachineReport(CpnID,IP,Area);
                    }
                }
                // Encodes GodsInfo in place before serialization, so the object keeps the encoded
                // form afterwards. Calling Record twice on the same instance encodes it twice.
                this.GodsInfo = EncryptBase64(this.GodsInfo);

                // Serializes every public property of the record with Json.NET, including the
                // request and response messages.
                LoggerHelper.writeToEs(this.CpnID, this.ERPCpnId, this.Area, this.PayID, this.PayChannel, JsonConvert.SerializeObject(this), "payrecord");

            }
            catch (Exception ex)
            {
                LoggerHelper.Log($"本地订单日志记录失败,"+ex.Message+ex.InnerException?.Message);
            }
        }

        /// <summary>
        /// Returns null for null input. Any other string, including an empty one, becomes Base64 of
        /// its bytes in the system default encoding: for example "ab" gives "YWI=" and "" gives "".
        /// </summary>
        private static string EncryptBase64(string encryptStr)
        {
            if (encryptStr == null)
                return encryptStr;
            //使用System.Convert
            return Convert.ToBase64String(Encoding.Default.GetBytes(encryptStr));
        }
        /// <summary>
        /// 当前记录写入订单库(后台执行，失败只记日志)
        /// </summary>
        public void TaskRecordToMysql()
        {
            // The returned Task is discarded, so the caller is not told when or whether the insert
            // finished. The lambda captures this instance, so changes made to it before the task
            // runs can reach the row.
            System.Threading.Tasks.Task.Run(() => LogToMySql(this));
        }

        /// <summary>
        /// 订单库中该企业、区域、订单号的最新一条记录；没有或出错时为 null
        /// </summary>
        public CpnHafYearOrder QueryOrderMyswl(string cpnId, string area, string orderId)
        {
            try
            {
                // The mysqlconn app setting, when non-empty, overrides Const.MySqlConstr.
                // LogToMySql picks its connection string the same way.
                string conn = Const.MySqlConstr;
                if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings.Get("mysqlconn")))
                {
                    conn = ConfigurationManager.AppSettings.Get("mysqlconn");
                }
                using (var db = new DbContextTools().DbContext(conn))
                {
                    // Find receives the three equality filters, the column name Dt and the count
                    // 1. FirstOrDefault yields null when no row comes back.
                    return db.CpnHafYearOrders.Find(new System.Collections.Generic.Dictionary<string, object> { { "CpnID", cpnId }, { "Area", area }, { "PayID", orderId } }, "Dt", 1).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                LoggerHelper.Log("mysql订单查询失败:" + ex.Message + ex.InnerException?.Message);
                return null;
            }
        }
        /// <summary>
        /// 订单数据插入mySql
        /// </summary>
        /// <param name="ob"></param>
        public void LogToMySql(PayRecordHelp ob)
        {
            try
            {
                // Unless ERPCpnId, Area and PayChannel are all non-empty, nothing is written and
                // the method returns without logging.
                if (!string.IsNullOrEmpty(ob.ERPCpnId) && !string.IsNullOrEmpty(ob.Area) && !string.IsNullOrEmpty(ob.PayChannel))
                {
                    lock (Locker)
                    {
                        // The row's CpnID comes from ERPCpnId. Price is stored as text and Amt
                        // takes the amount actually paid.
                        CpnHafYearOrder co = new CpnHafYearOrder() { ID = Guid.NewGuid().ToString(), CpnID = ob.ERPCpnId, Area = ob.Area, PayID = ob.PayID, Act = ob.PID, Dt = DateTime.Now, PayTyp = ob.PayTyp, PayChannel = ob.PayChannel, OrgID = ob.OrgID, RecDevice = ob.RecDevice, RecMan = ob.RecMan, TransID = ob.TransID, Stt = ob.Stt, Typ = ob.Typ, Auth_type = ob.Auth_type, PID = ob.PID, UID = ob.UID, Price = ob.Price.ToString(), Amt = ob.Amt, ResDt = ob.ResDt, Msg = ob.Msg, AuthCode = ob.AuthCode, LocalPort = ob.LocalPort, IP = ob.IP, ActCfg = ob.ActCfg, Mac = ob.Mac };
                        var out1 = JsonConvert.SerializeObject(co);
                        string conn = Const.MySqlConstr;

                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings.Get("mysqlconn")))
                        {
                            conn = ConfigurationManager.AppSettings.Get("mysqlconn");
                        }
                        // Uses a new context for each insert, disposed right after SaveChanges,
                        // while Locker is still held.
                        using (var db = new DbContextTools().DbContext(conn))
                        {
                            db.CpnHafYearOrders.Add(co);
                            db.SaveChanges();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerHelper.Log($"mysql订单日志写入失败:" + ex.Message + ex.InnerException?.Message);
            }
        }
    }
  
    /// <summary>
    /// 缴费记录
    /// </summary>
    public class PayRecord : PayRecordHelp
    {
        /// <summary>
        /// Starts the record as Pending. Dt is read from the clock again after the base constructor
        /// has already set it, while H and ReqDt keep the base values. For example, if the base
        /// sets Dt at 10:59:59.999 and this line runs at 11:00:00.001, H stays 10.
        /// </summary>
        public PayRecord()
        {
            Stt = Enum_PayStatuss.Pending;
            Dt = DateTime.Now;
        

        }
    }
    /// <summary>
    /// 查询记录
    /// </summary>
    public class QueryRecord : PayRecordHelp
    {
        /// <summary>
        /// Keeps every base default. Stt stays at the zero value of Enum_PayStatuss, because only
        /// PayRecord sets it.
        /// </summary>
        public QueryRecord()
        {
        }
    }
    /// <summary>
    /// 退款
    /// </summary>
    public class RefundRecord : PayRecordHelp
    {
        public RefundRecord()
        {
        }
    }
    /// <summary>
    /// 撤销
    /// </summary>
    public class CancelRecord: PayRecordHelp
    {
        public CancelRecord()
        {
        }
    }
}
