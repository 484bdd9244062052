using System;
using System.Collections.Generic;
using System.Data;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// 泛型转换（也可作扩展方法）：null、DBNull 或转换失败时返回缺省值
    /// </summary>
    public static class Converter
    {
        public static T Get<T>(this object value, T defaultValue = default(T))
        {
            if (value == null || value is DBNull) return defaultValue;
            if (value is T) return (T)value;
            try
            {
                Type t = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                if (t == typeof(bool)) return (T)(object)SIConverter.TryBool(value, Convert.ToBoolean(defaultValue));
                string s = Convert.ToString(value).Trim();
                if (s.Length == 0 && t != typeof(string)) return defaultValue;
                return (T)(t.IsEnum ? Enum.Parse(t, s) : Convert.ChangeType(s, t));
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// DataTable 的行转为对象列表（列名对应属性名，不分大小写）
        /// </summary>
        public static List<T> GetModelList<T>(DataTable table) where T : new()
        {
            return SIConverter.ConvertToModel<T>(table);
        }
    }
}
