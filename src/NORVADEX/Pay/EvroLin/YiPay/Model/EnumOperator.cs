/*
 * Reads enum metadata by reflection and wraps it for display and lookup. EnumOperator turns an
 * enum type or value into EnumItem objects, gathered in EnumCollection, a typed list. Each item
 * holds the numeric value, the member name (Code) and the DescriptionAttribute text, or the name
 * when there is none (Name). Other methods convert ids or names back to enum values with a
 * fallback supplied by the caller, and test Flags values with the bit check (x | v) == x. Values
 * are unboxed with (int), so these methods expect enums whose underlying type is int.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using System.ComponentModel;

namespace NORVADEX.Pay.EvroLin.YiPay.Model
{
    /// <summary>
    /// 枚举项
    /// </summary>
    public class EnumItem
    {
        /// <summary>
        /// Value, code and name default to 0 and empty strings, so a default-constructed item shows
        /// an empty name.
        /// </summary>
        private int _value;
        private string _code = string.Empty;
        private string _name = string.Empty;

        public EnumItem()
        {

        }

        /// <summary>
        /// With no display name given, the code doubles as the name.
        /// </summary>
        public EnumItem(int value, string code)
        {
            this._value = value;
            this._code = code;
            this._name = code;
        }

        public EnumItem(int value, string code, string name)
        {
            this._value = value;
            this._code = code;
            this._name = name;
        }

        /// <summary>
        /// 枚举值
        /// </summary>
        public int Value
        {
            set { _value = value; }
            get { return _value; }
        }

        public string Code
        {
            set { _code = value; }
            get { return _code; }
        }

        public string Name
        {
            set { _name = value; }
            get { return _name; }
        }

        /// <summary>
        /// Returns the display name, so bound lists and string concatenation show it rather than
        /// the type name.
        /// </summary>
        public override string ToString()
        {
            return this._name;
        }

        /// <summary>
        /// The hash is the enum value itself. Equals is not overridden, so Contains and Remove on
        /// EnumCollection still compare items by reference.
        /// </summary>
        public override int GetHashCode()
        {
            return this._value;
        }

    }

    /// <summary>
    /// 枚举项集合
    /// </summary>
    public class EnumCollection : CollectionBase, IEnumerable<EnumItem>
    {
        /// <summary>
        /// 索引器
        /// </summary>
        /// <param name="index">索引号</param>
        /// <returns></returns>
        public EnumItem this[int index]
        {
            set { List[index] = value; }
            // Casts back from the untyped CollectionBase list; the cast relies on elements having
            // been added through the typed members.
            get { return (EnumItem)List[index]; }

        }

        /// <summary>
        /// 枚举
        /// </summary>
        /// <returns></returns>
        public new IEnumerator<EnumItem> GetEnumerator()
        {
            // Hides CollectionBase's untyped enumerator so that foreach yields EnumItem. It reads
            // List.Count on each step, so it walks the list as it stands at that moment.
            for (int i = 0; i < this.List.Count; i++)
            {
                yield return this[i];
            }
        }

        /// <summary>
        /// 增加项
        /// </summary>
        /// <param name="inObj"></param>
        /// <returns></returns>
        public int Add(EnumItem inObj)
        {
            // Returns the index at which the item was stored.
            return (List.Add(inObj));
        }

        /// <summary>
        /// 插入项
        /// </summary>
        /// <param name="index"></param>
        /// <param name="inObj"></param>
        public void Insert(int index, EnumItem inObj)
        {
            List.Insert(index, inObj);
        }

        /// <summary>
        /// 移除项
        /// </summary>
        /// <param name="inObj"></param>
        public void Remove(EnumItem inObj)
        {
            List.Remove(inObj);
        }

        /// <summary>
        /// 检查项是否在集合中
        /// </summary>
        /// <param name="inObj"></param>
        /// <returns></returns>
        public bool Contains(EnumItem inObj)
        {
            return List.Contains(inObj);
        }

        /// <summary>
        /// Joins names with commas; for example, A and B give "A,B", and an empty collection gives
        /// an empty string. TrimEnd also strips any commas that end the last name.
        /// </summary>
        public string GetNames()
        {
            string s = string.Empty;
            foreach (EnumItem item in List)
            {
                s += item.Name + ",";
            }
            return s.TrimEnd(',');
        }

    }

    /// <summary>
    /// 提取枚举信息操作类
    /// </summary>
    public static class EnumOperator
    {

        /// <summary>
        /// 获取枚举项的描述
        /// </summary>
        /// <param name="value"> 枚举项 </param>
        public static string GetEnumDescription(Enum value)
        {
            // For a defined value, value.ToString() is the member name. For an undefined number,
            // or a Flags combination such as "A, B", no field matches, so that text is returned as
            // it is.
            return GetEnumDescription(value.GetType(), value.ToString());
        }

        public static string GetEnumDescription(Type type, string name)
        {
            // Enum members are public static fields, so GetField finds them by exact name. The
            // attribute lookup ignores inherited attributes and takes the first Description found.
            FieldInfo field = type.GetField(name);
            if (field != null)
            {
                DescriptionAttribute[] objDescAttrs = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (objDescAttrs.Length > 0)
                {
                    return objDescAttrs[0].Description;
                }
                else
                {
                    return name;
                }
            }
            else
            {
                return name;
            }
        }

        /// <summary>
        /// 按枚举类型提取枚举项的数据
        /// </summary>
        /// <param name="enumtype"></param>
        /// <returns></returns>
        public static EnumCollection GetEnumCollectionByEnum(Type enumtype)
        {
            // Enum.GetNames and Enum.GetValues both list members in value order, so index i pairs
            // each name with its value. The (int) unboxing throws for enums not based on int.
            EnumCollection enumcoll = new EnumCollection();
            string[] _namearry = Enum.GetNames(enumtype);
            Array _valuearry = Enum.GetValues(enumtype);
            for (int i = 0; i < _namearry.Length; i++)
            {
                EnumItem messageenum = new EnumItem();
                messageenum.Value = (int)_valuearry.GetValue(i);
                messageenum.Code = _namearry[i];
                messageenum.Name = GetEnumDescription((Enum)_valuearry.GetValue(i));
                enumcoll.Add(messageenum);
            }
            return enumcoll;
        }

        /// <summary>
        /// 按枚举类型提取枚举项的数据
        /// </summary>
        /// <param name="enumtype"></param>
        /// <returns></returns>
        public static EnumCollection GetEnumCollectionByFlagsIDs(Type enumtype, int ids)
        {
            EnumCollection enumcoll = new EnumCollection();
            string[] _namearry = Enum.GetNames(enumtype);
            Array _valuearry = Enum.GetValues(enumtype);
            for (int i = 0; i < _namearry.Length; i++)
            {
                int _tmpValue = (int)_valuearry.GetValue(i);
                // Keeps members whose bits are all set in ids; zero is skipped because it would
                // always pass. For ids 5 and members 1, 2, 4, members 1 and 4 are kept, while 2
                // gives 7 and is dropped. A composite member such as 3 is kept only if both of its
                // bits are set.
                if (_tmpValue != 0 && (ids | _tmpValue) == ids)
                {
                    EnumItem messageenum = new EnumItem();
                    messageenum.Value = _tmpValue;
                    messageenum.Code = _namearry[i];
                    messageenum.Name = GetEnumDescription((Enum)_valuearry.GetValue(i));
                    enumcoll.Add(messageenum);
                }
            }
            return enumcoll;
        }

        public static string GetEnumDescriptionToShowPage(Type enumtype, object enumvalue, Enum defaultvalue)
        {
            // enumvalue's text must parse as an int, or int.Parse throws. An undefined number
            // yields the default's description.
            return GetEnumDescription(GetEnumByID(enumtype, int.Parse(enumvalue.ToString()), defaultvalue));
        }


        /// <summary>
        /// 获取用符号隔开的Flags枚举的值的组合
        /// </summary>
        /// <param name="enumtype"></param>
        /// <param name="ids"></param>
        /// <returns></returns>
        public static string GetEnumDescriptionCollToShowPage(Type enumtype, string ids, Enum defaultvalue)
        {
            // Uses a comma both to split the ids and to join the descriptions.
            return GetEnumDescriptionCollToShowPage(enumtype, ids, defaultvalue, ",");
        }


        /// <summary>
        /// 获取用符号隔开的Flags枚举的值的组合
        /// </summary>
        /// <param name="enumtype"></param>
        /// <param name="ids"></param>
        /// <returns></returns>
        public static string GetEnumDescriptionCollToShowPage(Type enumtype, string ids, Enum defaultvalue, string padd)
        {
            return GetEnumDescriptionCollToShowPage(enumtype, ids, ',', defaultvalue, padd);
        }

        /// <summary>
        /// 获取用符号隔开的Flags枚举的值的组合
        /// </summary>
        /// <param name="enumtype"></param>
        /// <param name="ids"></param>
        /// <returns></returns>
        public static string GetEnumDescriptionCollToShowPage(Type enumtype, string ids, char splitchar, Enum defaultvalue, string padd)
        {
            string str = string.Empty;
            // Empty pieces are skipped, so "1,,2" or a trailing separator causes no parse error;
            // ids must not be null.
            string[] arryValue = ids.Split(splitchar);
            foreach (string idstr in arryValue)
            {
                if (!string.IsNullOrEmpty(idstr))
                {
                    str += GetEnumDescriptionToShowPage(enumtype, idstr, defaultvalue) + padd;
                }
            }
            if (!string.IsNullOrEmpty(str))
            {
                // Removes the one trailing separator. With a null padd nothing was appended, so
                // nothing is cut. Ids "1,2" with padd "/" give "D1/D2", where D1 and D2 are the
                // descriptions.
                str = str.Substring(0, str.Length - (padd ?? string.Empty).Length);
            }
            return str;
        }


        /// <summary>
        /// 按枚举类型提取枚举项的数据,排除某枚举
        /// </summary>
        /// <param name="enumtype"></param>
        /// <returns></returns>
        public static EnumCollection GetEnumCollectionByEnum(Type enumtype, params Enum[] exEnum)
        {
            // Exclusion compares underlying numbers through GetHashCode, so an excluded value from
            // another enum type with the same number also removes the member. A null or empty
            // exEnum excludes nothing.
            EnumCollection enumcoll = new EnumCollection();
            string[] _namearry = Enum.GetNames(enumtype);
            Array _valuearry = Enum.GetValues(enumtype);
            for (int i = 0; i < _namearry.Length; i++)
            {
                int tmpvalue = (int)_valuearry.GetValue(i);
                bool isex = false;
                EnumItem messageenum;
                if (exEnum != null && exEnum.Length > 0)
                {
                    for (int j = 0; j < exEnum.Length; j++)
                    {
                        if (exEnum[j].GetHashCode() == tmpvalue)
                        {
                            isex = true;
                            break;
                        }

                    }
                }
                if (isex == false)
                {
                    messageenum = new EnumItem();
                    messageenum.Value = (int)_valuearry.GetValue(i);
                    messageenum.Code = _namearry[i];
                    messageenum.Name = GetEnumDescription((Enum)_valuearry.GetValue(i));
                    enumcoll.Add(messageenum);
                }
            }
            return enumcoll;
        }


        /// <summary>
        /// 根据枚举的类型和枚举的值提取枚举项
        /// </summary>
        /// <param name="enumtype"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static EnumItem GetEnumItemByEnum(Type enumtype, Enum value)
        {
            // Returns null when no member of enumtype has value's number. Because the match is by
            // number alone, it also works when value belongs to another enum type.
            EnumItem messageenum = null;
            string[] _namearry = Enum.GetNames(enumtype);
            Array _valuearry = Enum.GetValues(enumtype);
            for (int i = 0; i < _namearry.Length; i++)
            {
                int tmpvalue = (int)_valuearry.GetValue(i);
                if (tmpvalue == value.GetHashCode())
                {
                    messageenum = new EnumItem();
                    messageenum.Value = (int)_valuearry.GetValue(i);
                    messageenum.Code = _namearry[i];
                    messageenum.Name = GetEnumDescription((Enum)_valuearry.GetValue(i));
                    break;
                }
            }
            return messageenum;
        }

        /// <summary>
        /// 根据枚举类型,获取枚举项对于ID的名称
        /// </summary>
        /// <param name="type"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public static string GetEnumNameByID(Type type, int id)
        {
            string enumname = string.Empty;
            // IsDefined needs id to match the enum's underlying type and is false for Flags
            // combinations, so such ids yield an empty string rather than a name.
            if (Enum.IsDefined(type, id))
            {
                string _name = Enum.GetName(type, id);
                enumname = GetEnumDescription(type, _name);
            }
            return enumname;
        }

        /// <summary>
        /// 根据枚举类型,获取枚举项对于ID的Code
        /// </summary>
        /// <param name="type"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public static string GetEnumCodeByID(Type type, int id)
        {
            string enumcode = string.Empty;
            if (Enum.IsDefined(type, id))
            {
                // Returns the raw member name, not the description.
                enumcode = Enum.GetName(type, id);
            }
            return enumcode;
        }

        /// <summary>
        ///  根据枚举类型,ID返回枚举项
        /// </summary>
        /// <param name="type"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public static Enum GetEnumByID(Type type, int id, Enum defaultvalue)
        {
            Enum enu = defaultvalue;
            // Undefined ids, including Flags combinations, return defaultvalue instead of an
            // unnamed enum value.
            if (Enum.IsDefined(type, id))
            {
                enu = (Enum)Enum.Parse(type, id.ToString());
            }
            return enu;
        }

        /// <summary>
        /// 根据枚举类型,Code返回枚举项
        /// </summary>
        /// <param name="type"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        public static Enum GetEnumByCode(Type type, string code, Enum defaultvalue)
        {
            Enum enu = defaultvalue;
            // Both IsDefined and Parse match the name case-sensitively. A number in string form is
            // not a defined name, so it returns defaultvalue.
            if (Enum.IsDefined(type, code))
            {
                enu = (Enum)Enum.Parse(type, code);
            }
            return enu;
        }


        /// <summary>
        /// 根据Flags枚举类型,ID返回枚举项
        /// </summary>
        /// <param name="type"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public static Enum GetEnumByFlagsID(Type type, int id, Enum defaultvalue)
        {
            Enum enu = defaultvalue;

            try
            {
                // Unlike GetEnumByID, this accepts any number, so a combination such as 5 comes
                // back as a combined value. The catch applies only when Parse fails, for example
                // with a number outside the underlying type's range.
                enu = (Enum)Enum.Parse(type, id.ToString());
            }
            catch
            {
                enu = defaultvalue;
            }
            return enu;
        }

        /// <summary>
        /// 检查Flags枚举类型是否包含在枚举集合中
        /// </summary>
        /// <param name="flags"></param>
        /// <param name="checkedvalue"></param>
        /// <returns></returns>
        public static bool CheckedFlagsEnumContains(Enum flags, Enum checkedvalue)
        {
            int flagsvalue = flags.GetHashCode();
            int checkvalue = checkedvalue.GetHashCode();
            // True when every bit of checkedvalue is set in flags. Flags 6 with 2 gives true; with
            // 1 it gives 7 and false. A zero checkedvalue is always contained.
            return ((flagsvalue | checkvalue) == flagsvalue) ? true : false;
        }

        /// <summary>
        /// 将Flags枚举类型转化List
        /// </summary>
        /// <param name="type"></param>
        /// <param name="flags"></param>
        /// <returns></returns>
        public static List<Enum> ConvertFlagsEnumToList(Type type, Enum flags)
        {
            List<Enum> _list = new List<Enum>();

            string[] _namearry = Enum.GetNames(type);
            Array _valuearry = Enum.GetValues(type);

            int flagsvalue = flags.GetHashCode();
            for (int i = 0; i < _namearry.Length; i++)
            {
                int _tmpValue = (int)_valuearry.GetValue(i);
                // Uses the same bit test as GetEnumCollectionByFlagsIDs but returns the enum
                // values themselves, in value order. A zero flags value yields an empty list.
                if (_tmpValue != 0 && (flagsvalue | _tmpValue) == flagsvalue)
                {
                    _list.Add((Enum)_valuearry.GetValue(i));
                }
            }
            return _list;
        }
    }
}
