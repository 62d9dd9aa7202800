/*
 * Holds the header fields of a card-service message and writes them out as a <header><row> XML
 * fragment by reflecting over its public properties. Any property added to this class therefore
 * becomes one more element in every header that Submit encrypts and sends.
 */
using System;
using System.Reflection;
using System.Text;

namespace NORVADEX.Pay.EvroLin.VellelixPosCard.Model
{
    /// <summary>
    /// 卡服务报文头
    /// </summary>
    public class HDR
    {
        /// <summary>
        /// 命令字（33 支付、32 余额查询、96 配额查询 等）
        /// </summary>
        public int Command { get; set; }
        public int PosType { get; set; }
        public string CorpID { get; set; } = "";
        public string Organ { get; set; } = "";
        public int ShopType { get; set; }
        public string PosID { get; set; } = "";
        public string BillID { get; set; } = "";
        public string ReceID { get; set; } = "";
        public DateTime CurTime { get; set; }
        /// <summary>
        /// 动态密钥
        /// </summary>
        public string Credential { get; set; } = "";
        public string KeyID { get; set; } = "";
        public int Op { get; set; }

        /// <summary>
        /// 结构转XML字符串：&lt;header&gt;&lt;row&gt;…&lt;/row&gt;&lt;/header&gt;
        /// </summary>
        public string StructToXmlString(HDR hdr)
        {
            StringBuilder sbxml = new StringBuilder();
            sbxml.Append("<header>");
            sbxml.Append("<row>");
            foreach (PropertyInfo item in typeof(HDR).GetProperties())
            {
                // Values are read from the hdr argument, not from the instance the method is
                // called on. Callers pass the same object for both.
                object value = item.GetValue(hdr, null);
                sbxml.Append("<" + item.Name + ">");
                // A DateTime is written as "yyyy-MM-dd HH:mm:ss". Other values go through
                // StringBuilder.Append(object), so Command 33 becomes <Command>33</Command>, and a
                // null string leaves the tags empty.
                sbxml.Append(value is DateTime ? ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss") : value);
                sbxml.Append("</" + item.Name + ">");
            }
            sbxml.Append("</row>");
            sbxml.Append("</header>");
            return sbxml.ToString();
        }
    }
}
