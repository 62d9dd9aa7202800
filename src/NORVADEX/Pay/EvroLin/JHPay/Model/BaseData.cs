using System;

namespace NORVADEX.Pay.EvroLin.JHPay.Model
{
    /// <summary>
    /// 基类及数据属性
    /// </summary>
    public class BaseData
    {
        /// <summary>
        /// 获取类对象的属性名和值，返回xml字符串
        /// </summary>
        /// <returns></returns>
        public string GetXmlString()
        {
            string xmlString = string.Empty;
            System.Reflection.PropertyInfo[] PropertyList = this.GetType().GetProperties();
            foreach (System.Reflection.PropertyInfo Property in PropertyList)
            {
                //判断属性是否在Xml中出现
                object[] attrs = Property.GetCustomAttributes(typeof(DataAttribute), true);
                if (attrs.Length == 0)
                    continue;
                DataAttribute att = attrs[0] as DataAttribute;
                if (att != null)
                {
                    try
                    {
                        string name = Property.Name;
                        string value = Convert.ToString(Property.GetValue(this, null));
                        if (!string.IsNullOrEmpty(value))
                        {
                            xmlString += string.Format("<{0}>{1}</{0}>", name, System.Security.SecurityElement.Escape(value));
                        }
                        else if (att.Necessary == NecessaryEnum.M || att.Necessary == NecessaryEnum.ME)
                        {
                            throw new Exception("缺失必要参数【" + name + "】");
                        }
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
            }
            return xmlString;
        }
    }
}
