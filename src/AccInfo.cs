/*
 * Holds one account record (ids, cash and points balances, validity dates, state codes and order
 * or bill references) as private fields behind public get/set properties, and renders a record as
 * a flat XML fragment. The constructor sets every string field except orderId to an empty string
 * and every number to zero, so the XML shows empty elements or zeros for unset values. orderId
 * starts as null. Both XML methods walk the public properties by reflection and write one element
 * per property, named after it. They differ only in whether the row is wrapped in an outer account
 * element.
 */
using System;
using System.Linq;
using System.Text;

public class AccInfo
{
    //账户编号
    private string accID;
    //实体卡号
    private string cardFace;
    //消费者ID
    private string guestID;
    //账户类型（0、金额账户;1、积分账户）
    private int accType;
    //金额账户面值
    private decimal cashFace;
    //金额账户余额
    private decimal cashBala;
    //积分账户面值
    private decimal tokenFace;
    //积分账户余额
    private decimal tokenBala;
    //终身消费积分
    private decimal sellSum;
    //产生账户的流水号
    private string actID;
    //已使用积分额
    private decimal useSave;
    //账户生效时间
    private DateTime beginDate;
    //账户失效时间
    private DateTime endDate;
    //逻辑状态（0、准备状态;1、发售状态）
    private int tState;
    //记录是否已经开发票, 0为未开，1为已开
    private int ifInvoice;
    // 账户状态 表示账户是否冻结，1为正常状态，0为冻结，2为生效状态，6表示账户被更改    3：余额过期 流程状态：0：未分配，1：已分配   
    private int accState;
    //账户所属组织
    private string organID;
    //账户使用组织
    private string useOrgan;
    //账户上次活动截至日
    private string lastDate;
    //账户拥有者
    private string companyID;
    //终端类型 bit
    private int shopType;
    //账户类型0 过账户或透支账户，1 自动油站账户，2 虚拟账户用于判断账户类型（会员、油站）  
    private int accClass;
    //备注
    private string remark;
    //同posooid
    private string posid;
    //订单号
    private string receid;
    //单据id
    private string billid;
    //相关组织
    private string relorgan;
    //消费时间
    private DateTime? consumptiondate;
    //订单号
    private string orderId;

    /// <summary>
    /// orderId is not assigned here and stays null, unlike the other string fields; consumptiondate
    /// is explicitly null.
    /// </summary>
    public AccInfo()
    {
        this.accID = "";
        this.cardFace = "";
        this.guestID = "";
        this.accType = 0;
        this.cashFace = 0;
        this.cashBala = 0;
        this.tokenFace = 0;
        this.tokenBala = 0;
        this.sellSum = 0;
        this.actID = "";
        this.useSave = 0;
        this.tState = 0;
        this.ifInvoice = 0;
        this.accState = 0;
        this.organID = "";
        this.useOrgan = "";
        this.lastDate = "";
        // new DateTime() is DateTime.MinValue, so an unset BeginDate serializes as that minimum
        // date rather than as an empty element.
        this.beginDate = new DateTime();
        // The default end date is a fixed far-future value rather than the minimum DateTime,
        // unlike beginDate.
        this.endDate = new DateTime(2099, 12, 30);
        this.companyID = "";
        this.shopType = 0;
        this.accClass = 0;
        this.remark = "";
        this.posid = "";
        this.receid = "";
        this.billid = "";
        this.relorgan = "";
        this.consumptiondate = null;
    }
    public string AccID
    {
        get { return accID; }
        set { accID = value; }
    }
    public string CardFace
    {
        get { return cardFace; }
        set { cardFace = value; }
    }
    public string GuestID
    {
        get { return guestID; }
        set { guestID = value; }
    }
    public int AccType
    {
        get { return accType; }
        set { accType = value; }
    }
    public decimal CashFace
    {
        get { return cashFace; }
        set { cashFace = value; }
    }
    public decimal CashBala
    {
        get { return cashBala; }
        set { cashBala = value; }
    }
    public decimal TokenFace
    {
        get { return tokenFace; }
        set { tokenFace = value; }
    }
    public decimal TokenBala
    {
        get { return tokenBala; }
        set { tokenBala = value; }
    }
    public decimal SellSum
    {
        get { return sellSum; }
        set { sellSum = value; }
    }
    public string ActID
    {
        get { return actID; }
        set { actID = value; }
    }
    public decimal UseSave
    {
        get { return useSave; }
        set { useSave = value; }
    }
    public DateTime BeginDate
    {
        get { return beginDate; }
        set { beginDate = value; }
    }
    public DateTime EndDate
    {
        get { return endDate; }
        set { endDate = value; }
    }
    public int TState
    {
        get { return tState; }
        set { tState = value; }
    }
    public int IfInvoice
    {
        get { return ifInvoice; }
        set { ifInvoice = value; }
    }
    public int AccState
    {
        get { return accState; }
        set { accState = value; }
    }
    public string OrganID
    {
        get { return organID; }
        set { organID = value; }
    }
    public string UseOrgan
    {
        get { return useOrgan; }
        set { useOrgan = value; }
    }
    public string LastDate
    {
        get { return lastDate; }
        set { lastDate = value; }
    }
    public string CompanyID
    {
        get { return companyID; }
        set { companyID = value; }
    }
    public int ShopType
    {
        get { return shopType; }
        set { shopType = value; }
    }
    public int AccClass
    {
        get { return accClass; }
        set { accClass = value; }
    }
    public string Remark
    {
        get { return remark; }
        set { remark = value; }
    }
    public string Posid
    {
        get { return posid; }
        set { posid = value; }
    }
    public string Receid
    {
        get { return receid; }
        set { receid = value; }
    }
    public string Billid
    {
        get { return billid; }
        set { billid = value; }
    }
    public string OrderId
    {
        get { return orderId; }
        set { orderId = value; }
    }
    public string Relorgan
    {
        get { return relorgan; }
        set { relorgan = value; }
    }
    /// <summary>
    /// Nullable, so when unset the XML methods write an empty ConsumptionDate element.
    /// </summary>
    public DateTime? ConsumptionDate
    {
        get { return consumptiondate; }
        set { consumptiondate = value; }
    }

    /// <summary>
    /// 结构转XML字符串
    /// </summary>
    /// <param name="accInfo"></param>
    /// <returns></returns>
    public string StructsToXmlString(AccInfo accInfo)
    {
        // Serializes the accInfo argument, not this instance. StringBuilder.Append(object) writes
        // the value's ToString() and nothing for null, so a null OrderId becomes an empty OrderId
        // element. Decimals and dates are formatted with the current culture's ToString.
        StringBuilder sbxml = new StringBuilder();
        sbxml.Append("<row>");
        // Element order is whatever order GetProperties returns. A null accInfo makes GetValue
        // throw, because every property here is an instance property.
        foreach (System.Reflection.PropertyInfo item in typeof(AccInfo).GetProperties())
        {
            sbxml.Append("<" + item.Name + ">");
            sbxml.Append(item.GetValue(accInfo, null));
            sbxml.Append("</" + item.Name + ">");
        }
        sbxml.Append("</row>");
        // Trim changes nothing here, because the text always starts with "<" and ends with ">".
        return sbxml.ToString().Trim();
    }
    /// <summary>
    /// 结构转XML字符串
    /// </summary>
    /// <param name="accInfo"></param>
    /// <returns></returns>
    public string StructToXmlString(AccInfo accInfo)
    {
        // Produces the same row as StructsToXmlString, wrapped as account, then row, then the
        // property elements.
        StringBuilder sbxml = new StringBuilder();
        sbxml.Append("<account>");
        sbxml.Append("<row>");
        foreach (System.Reflection.PropertyInfo item in typeof(AccInfo).GetProperties())
        {
            sbxml.Append("<" + item.Name + ">");
            sbxml.Append(item.GetValue(accInfo, null));
            sbxml.Append("</" + item.Name + ">");
        }
        sbxml.Append("</row>");
        sbxml.Append("</account>");
        return sbxml.ToString().Trim();
    }
    
}
