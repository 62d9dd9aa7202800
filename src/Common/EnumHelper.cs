/*
 * Extension methods that turn an enum value into display text, a name or a zero-padded number.
 * GetDescription takes the name Enum.GetName reports and reads that field's DescriptionAttribute.
 * GetName scans the public static fields itself for the first equal value. The EnumType overload
 * of GetValueToString chooses between the padded number and ToString.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Common
{
    /// <summary>
    /// 枚举帮助
    /// </summary>
    public static class EnumHelper
    {
        /// <summary>
        /// 枚举的 Description 特性，没有时为名称
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            if (value == null)
            {
                return "";
            }
            // A value with no member, such as 15 cast to Enum_ChannelType, makes Enum.GetName
            // return null, so the number text "15" is returned.
            var name = Enum.GetName(value.GetType(), value);
            if (name == null)
            {
                return value.ToString();
            }
            var attr = value.GetType().GetField(name).GetCustomAttribute<DescriptionAttribute>();
            return attr == null ? name : attr.Description;
        }

        /// <summary>
        /// 枚举值的名称：同值别名中先声明的一个（ToString 在同值别名中任取其一）
        /// </summary>
        public static string GetName(this Enum value)
        {
            // GetValue(null) returns each constant boxed as the enum type, so Equals must match
            // both the type and the number.
            var field = value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(f => f.GetValue(null).Equals(value));
            return field == null ? value.ToString() : field.Name;
        }

        /// <summary>
        /// 枚举的数值，左补 0 到 length 位，如 (00061, 5)
        /// </summary>
        public static string GetValueToString(this Enum value, int length)
        {
            if (value == null)
            {
                return null;
            }
            // PadLeft never shortens: 61 with length 5 gives 00061, but 139 with length 2 stays
            // 139.
            return Convert.ToInt64(value).ToString().PadLeft(length, '0');
        }

        /// <summary>
        /// 枚举取值：Int 为 3 位数值(支付方式编码)，String 为名称
        /// </summary>
        public static string GetValueToString(this Enum value, Common.Enums.EnumType type)
        {
            // With EnumType.Int, value 61 yields "061". Any other EnumType returns ToString, which
            // for a value with several names can be any one of them.
            return type == Common.Enums.EnumType.Int ? GetValueToString(value, 3) : value?.ToString();
        }
    }
}
