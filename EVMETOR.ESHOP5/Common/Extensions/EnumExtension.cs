using System;
using System.ComponentModel;
using System.Reflection;

namespace EVMETOR.ESHOP5.Common.Extensions
{
    /// <summary>
    /// 枚举扩展：取 Description 特性的文字与枚举的整数值
    /// </summary>
    public static class EnumExtension
    {
        /// <summary>
        /// 枚举值的 Description 文字；没有该特性时返回枚举名
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            string name = Enum.GetName(value.GetType(), value);
            if (name == null) return value.ToString();
            FieldInfo field = value.GetType().GetField(name);
            DescriptionAttribute attr = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return attr == null ? name : attr.Description;
        }

        /// <summary>
        /// 同 GetDescription
        /// </summary>
        public static string GetEnumDescription(this Enum value)
        {
            return GetDescription(value);
        }

        /// <summary>
        /// 枚举的整数值
        /// </summary>
        public static int GetEnumInt(this Enum value)
        {
            return Convert.ToInt32(value);
        }
    }

    /// <summary>
    /// 柜组销售状态（按整数文本存于 sale_status）
    /// </summary>
    public enum ESaleStatus
    {
        [Description("关闭")]
        关闭 = 0,
        [Description("开启")]
        开启 = 1,
        [Description("禁止销售")]
        禁止销售 = 0,
        [Description("允许销售")]
        允许销售 = 1,
    }

    /// <summary>
    /// 进销存查询常量
    /// </summary>
    public enum EJxcCxConst
    {
        /// <summary>
        /// 未选（表示全部，不加过滤）
        /// </summary>
        [Description("全部")]
        INoVal = -1,
    }
}
