/*
 * CardInfo carries one card's data (identifiers, password fields, state and limit numbers, holder
 * contact details) and turns it into a small XML fragment. Its 30 private fields each back exactly
 * one public get/set property. The constructor gives every field a non-null starting value.
 * StructToXmlString then reads the properties of the instance it is given through reflection, so
 * the XML always mirrors the public property list rather than the fields.
 */
using System;
using System.Data;
using System.Text;
using System.Reflection;

namespace NORVADEX.Pay.EvroLin.VellelixPosCard.Model
{
    public class CardInfo
	{
		#region       构造函数
		
		/// <summary>
		/// Every string starts as "" and every number as 0, so a freshly built instance serializes
		/// each string property as an empty element (for example &lt;CardID&gt;&lt;/CardID&gt;) and
		/// each number as "0" (for example &lt;CardState&gt;0&lt;/CardState&gt;).
		/// </summary>
		public CardInfo()
		{
			cardID="";
			makeOrgan="";
			cardType="";
			cardFace="";
			guestID="";
			oldPwd="";
			newPwd="";
			cardState=0;
			cardPrimal=0;
			useMax=0;
			useOrgan="";
			usePwd=0;
			// default(DateTime) is DateTime.MinValue, not an empty value, so an unset StartDate
			// still produces text in the XML, formatted by the current culture.
			startDate=default(System.DateTime);
			_phone="";
			message="";
			remark1="";
			remark2="";
			rel_shop_type=0;
			address="";
			email="";
			idcard="";
			cusname="";
            cussex = "";
			organ="";
			birthday="";
			otherinfo="";
            babybirthday="";
            ct_statu="";
            membersource=0;
            pwd="";
		}
		#endregion
		
		#region       变量


		/// <summary>
		/// Only these fields hold state. The serializer never reads them directly, so a new field
		/// shows up in the XML only if it also gets a public property.
		/// </summary>
		private string cardID;
		private string makeOrgan;
		private string cardType;
		private string cardFace;
		private string guestID;
		private string oldPwd;
		private string newPwd;
		private int cardState;
		private int cardPrimal;
		private decimal useMax;
		private System.DateTime startDate;
		private string useOrgan;
		private int usePwd;
		private string _phone;
		private string message;
		private string remark1;
		private string remark2;
		private int rel_shop_type;
		private string address;
		private string email;
		private string idcard;
		private string cusname;
		private string organ;
		private string birthday;
		private string otherinfo;
        private string babybirthday;
        private string ct_statu;
        private int membersource;
        private string pwd;
        private string cussex;
        #endregion
        #region      属性

        /// <summary>
        /// Each property name becomes an XML tag name in StructToXmlString, so renaming a property
        /// also changes the XML a consumer receives. Declaration order here is not a promise of
        /// element order, because GetProperties does not guarantee to return members in source
        /// order.
        /// </summary>
        public string Idcard
        {
            get { return idcard; }
            set { idcard = value; }
        }
        public string CardID
        {
            get { return cardID; }
            set { cardID = value; }
        }
        public string MakeOrgan
        {
            get { return makeOrgan; }
            set { makeOrgan = value; }
        }
        public string CardType
        {
            get { return cardType; }
            set { cardType = value; }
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
        public string OldPwd
        {
            get { return oldPwd; }
            set { oldPwd = value; }
        }
        public string NewPwd
        {
            get { return newPwd; }
            set { newPwd = value; }
        }
        public int CardState
        {
            get { return cardState; }
            set { cardState = value; }
        }
        public int CardPrimal
        {
            get { return cardPrimal; }
            set { cardPrimal = value; }
        }
        public decimal UseMax
        {
            get { return useMax; }
            set { useMax = value; }
        }
        public System.DateTime StartDate
        {
            get { return startDate; }
            set { startDate = value; }
        }
        public int UsePwd
        {
            get { return usePwd; }
            set { usePwd = value; }
        }
        public string UseOrgan
        {
            get { return useOrgan; }
            set { useOrgan = value; }
        }
        public string Phone
        {
            get { return _phone; }
            set { _phone = value; }
        }
        public string Email
        {
            get { return email; }
            set { email = value; }
        }
        public string Address
        {
            get { return address; }
            set { address = value; }
        }
        public int Rel_shop_type
        {
            get { return rel_shop_type; }
            set { rel_shop_type = value; }
        }
        public string Message
        {
            get { return message; }
            set { message = value; }
        }
        public string Remark1
        {
            get { return remark1; }
            set { remark1 = value; }
        }
        public string Remark2
        {
            get { return remark2; }
            set { remark2 = value; }
        }
        public string Cusname
        {
            get { return cusname; }
            set { cusname = value; }
        }
        public string Cussex
        {
            get { return cussex; }
            set { cussex = value; }
        }
        public string Organ
        {
            get { return organ; }
            set { organ = value; }
        }
        public string Birthday
        {
            get { return birthday; }
            set { birthday = value; }
        }
        public string Otherinfo
        {
            get { return otherinfo; }
            set { otherinfo = value; }
        }
        public int Membersource
        {
            get { return membersource; }
            set { membersource = value; }
        }
        public string BabyBirthday
        {
            get { return babybirthday; }
            set { babybirthday = value; }
        }
        public string CtStatu
        {
            get { return ct_statu; }
            set { ct_statu = value; }
        }
        public string Pwd
        {
            get { return pwd; }
            set { pwd = value; }
        }

         #endregion
            /// <summary>
            /// The method reads values from the cardInfo argument, not from this instance, so
            /// a.StructToXmlString(b) serializes b. A null argument makes PropertyInfo.GetValue
            /// throw, because every property here is an instance property.
            /// </summary>
            public string StructToXmlString(CardInfo cardInfo)
        {
            StringBuilder StrXml = new StringBuilder();
            // The output always has one <card> root holding a single <row>, with one child element
            // per property. Password properties such as OldPwd, NewPwd and Pwd are included like
            // any other.
            StrXml.Append("<card>");
            StrXml.Append("<row>");
            // Properties are taken from typeof(CardInfo), not from the runtime type. A subclass
            // instance therefore contributes only these 30 properties.
            foreach (PropertyInfo P in typeof(CardInfo).GetProperties())
            {
                // Values are XML-escaped, so a value containing "<" or "&" is written as entities.
                StrXml.Append("<" + P.Name + ">");
                // A null value writes nothing. Numbers and dates use the
                // current culture's ToString, so a decimal UseMax of 12.5 may come out as "12,5"
                // under some cultures.
                StrXml.Append(System.Security.SecurityElement.Escape(Convert.ToString(P.GetValue(cardInfo, null))));
                // The closing tag repeats P.Name, so opening and closing names always match.
                StrXml.Append("</" + P.Name + ">");
            }
            StrXml.Append("</row>");
            StrXml.Append("</card>");
            return StrXml.ToString().Trim();
        }
    }
}
