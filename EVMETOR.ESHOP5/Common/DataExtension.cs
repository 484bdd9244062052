using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Globalization;
using System.Reflection;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// 数据转换扩展
    /// </summary>
    public static class DataExtension
    {
        /// <summary>
        /// 对象列表转 DataTable：每个公共属性一列（可空类型取其基础类型），null 写为 DBNull
        /// </summary>
        public static DataTable ToDataTable<T>(this IEnumerable<T> items)
        {
            PropertyInfo[] props = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            DataTable dt = new DataTable(typeof(T).Name);
            List<PropertyInfo> used = new List<PropertyInfo>();
            foreach (PropertyInfo p in props)
            {
                if (!p.CanRead || p.GetIndexParameters().Length > 0 || dt.Columns.Contains(p.Name)) continue;
                dt.Columns.Add(p.Name, Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType);
                used.Add(p);
            }
            if (items == null) return dt;
            foreach (T item in items)
            {
                DataRow row = dt.NewRow();
                foreach (PropertyInfo p in used)
                {
                    row[p.Name] = p.GetValue(item, null) ?? DBNull.Value;
                }
                dt.Rows.Add(row);
            }
            return dt;
        }

        /// <summary>
        /// 数据行转动态对象：列名为属性名，DBNull 为 null
        /// </summary>
        public static dynamic ToDynamicObject(this DataRow row)
        {
            IDictionary<string, object> obj = new ExpandoObject();
            foreach (DataColumn col in row.Table.Columns)
            {
                object v = row[col];
                obj[col.ColumnName] = v is DBNull ? null : v;
            }
            return obj;
        }

        /// <summary>
        /// 字符串转数值，空串或无法转换时为 0
        /// </summary>
        public static decimal ToDecimal(this string value)
        {
            decimal d;
            return decimal.TryParse((value ?? string.Empty).Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out d) ? d : 0;
        }
    }
}
