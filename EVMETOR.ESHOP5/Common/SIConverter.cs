using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// 宽松的类型转换（也可作扩展方法）：null、DBNull、空值或无法转换时返回缺省值
    /// </summary>
    public static class SIConverter
    {
        private static object Unwrap(object value)
        {
            if (value == null || value is DBNull) return null;
            JValue jv = value as JValue;
            if (jv != null) return jv.Value;
            return value;
        }

        public static string TryStr(this object value, string defaultValue = "")
        {
            value = Unwrap(value);
            if (value == null) return defaultValue;
            if (value is DateTime) return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss");
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static decimal TryDec(this object value, decimal defaultValue = 0)
        {
            value = Unwrap(value);
            if (value == null) return defaultValue;
            if (value is bool) return (bool)value ? 1 : 0;
            if (value is IConvertible && !(value is string))
            {
                try { return Convert.ToDecimal(value, CultureInfo.InvariantCulture); }
                catch (Exception) { return defaultValue; }
            }
            decimal d;
            if (decimal.TryParse(value.ToString().Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out d)) return d;
            return defaultValue;
        }

        public static int TryInt(this object value, int defaultValue = 0)
        {
            value = Unwrap(value);
            if (value == null) return defaultValue;
            int i;
            if (value is string && int.TryParse(((string)value).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) return i;
            decimal d = TryDec(value, decimal.MinValue);
            if (d == decimal.MinValue || d > int.MaxValue || d < int.MinValue) return defaultValue;
            return (int)decimal.Truncate(d);
        }

        public static bool TryBool(this object value, bool defaultValue = false)
        {
            value = Unwrap(value);
            if (value == null) return defaultValue;
            if (value is bool) return (bool)value;
            string s = value.ToString().Trim();
            if (s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase)) return true;
            if (s == "0" || s.Equals("false", StringComparison.OrdinalIgnoreCase)) return false;
            return defaultValue;
        }

        public static DateTime? TryDateTime(this object value)
        {
            value = Unwrap(value);
            if (value == null) return null;
            if (value is DateTime) return (DateTime)value;
            DateTime dt;
            if (DateTime.TryParse(value.ToString().Trim(), CultureInfo.CurrentCulture, DateTimeStyles.None, out dt)) return dt;
            return null;
        }

        /// <summary>
        /// 转日期，转换不了时返回缺省值
        /// </summary>
        public static DateTime TryDateTime(this object value, DateTime defaultValue)
        {
            return TryDateTime(value) ?? defaultValue;
        }

        /// <summary>
        /// 截取不超过 length 个字符
        /// </summary>
        public static string GetString(this string value, int length)
        {
            if (string.IsNullOrEmpty(value) || value.Length <= length) return value;
            return value.Substring(0, length);
        }

        /// <summary>
        /// 浅复制对象的全部可读写属性
        /// </summary>
        public static T Clone<T>(T source)
        {
            if (source == null) return default(T);
            Type type = source.GetType();
            object target = Activator.CreateInstance(type);
            foreach (PropertyInfo p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
                {
                    p.SetValue(target, p.GetValue(source, null), null);
                }
            }
            return (T)target;
        }

        /// <summary>
        /// DataTable 的每一行按列名（不分大小写）填入 T 的同名属性
        /// </summary>
        public static List<T> ConvertToModel<T>(this DataTable table) where T : new()
        {
            List<T> list = new List<T>();
            if (table == null) return list;
            PropertyInfo[] props = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (DataRow row in table.Rows)
            {
                T model = new T();
                foreach (PropertyInfo p in props)
                {
                    if (!p.CanWrite || !table.Columns.Contains(p.Name)) continue;
                    object v = row[p.Name];
                    if (v == null || v is DBNull) continue;
                    p.SetValue(model, ChangeType(v, p.PropertyType), null);
                }
                list.Add(model);
            }
            return list;
        }

        /// <summary>
        /// 转为目标类型（支持可空类型与枚举）
        /// </summary>
        private static object ChangeType(object value, Type type)
        {
            Type t = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || value is DBNull) return null;
            if (t.IsInstanceOfType(value)) return value;
            if (t.IsEnum) return Enum.Parse(t, value.ToString());
            if (t == typeof(bool)) return TryBool(value);
            if (t == typeof(Guid)) return new Guid(value.ToString());
            return Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
        }
    }
}
