/*
 * Maps each row of a DataTable onto a new T by reflection, copying each column whose name matches
 * a writable public property of T and skipping DBNull cells. A property named othid is also filled
 * from an id column, so a result set that names its key id still fills that property. Rows come
 * out in table order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace PayBLL.ERPHelper
{
    /// <summary>
    ///  DataTable转泛型
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class DtToList<T> where T : new()
    {
        /// <summary>
        /// DataTable转泛型列表
        /// </summary>
        /// <param name="dt">DataTable实例</param>
        /// <returns></returns>
        public static List<T> ConvertToModel(System.Data.DataTable dt)
        {
            // 定义集合
            List<T> ts = new List<T>();

            //定义 临时属性值
            string tempName = "";

            // An empty table skips the loop and returns an empty list.
            foreach (DataRow dr in dt.Rows)
            {
                // The new() constraint gives each row a fresh instance, so properties with no
                // matching column or a DBNull cell keep T's defaults.
                T t = new T();
                //获取所有的字段
                PropertyInfo[] propertys = t.GetType().GetProperties();

                foreach (PropertyInfo pi in propertys)
                {
                    tempName = pi.Name;

                    // DataColumnCollection.Contains ignores case, so a property Name also matches
                    // a column NAME.
                    if (dt.Columns.Contains(tempName))
                    {
                        if (pi.CanWrite)
                        {
                            object value = dr[tempName];

                            //value为数据库中column名
                            if (value != DBNull.Value)
                            {
                                // SetValue does no conversion: a column type that can't be
                                // assigned to the property throws, e.g. an Int64 column into an
                                // int property.
                                pi.SetValue(t, value, null);
                            }
                        }

                    }
                    
                    //---主键的特殊处理---//
                    {
                        //假设实体的Column比DataSet中的Column大

                        //转换工具中会判断model的字段是否与数据库中的列匹配，没有匹配的话就会报错： table doesn’t contain column xx ...


                        //这对主键字段进行特殊的处理，原因是在编写存储过程时，有一个“主键”字段没有赋值。

                        //于是修改成比较首先判断DataSet中是否是主键的列。
                        if (tempName == "othid")
                        {

                            //主键列的名称
                            if (dt.Columns.Contains("id"))
                            {
                                // This runs after the ordinary match, so when a table has both
                                // othid and id columns, a non-null id overwrites the othid value.
                                if (pi.CanWrite)
                                {
                                    object value = dr["id"];

                                    //value为数据库中column名
                                    if (value != DBNull.Value)
                                    {
                                        pi.SetValue(t, value, null);
                                    }
                                }

                            }
                        }
                    }
                    //---主键的特殊处理---//

                }
                ts.Add(t);

            }
            return ts;

        }
    }
}
