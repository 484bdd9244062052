using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// 对象映射：按属性名（不分大小写）把源对象的值复制到新的目标对象，类型不同时做转换
    /// </summary>
    public static class AutoMapperHelper
    {
        public static T MapTo<T>(object source) where T : new()
        {
            if (source == null) return default(T);
            T target = new T();
            Dictionary<string, PropertyInfo> src = source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .GroupBy(p => p.Name, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);
            foreach (PropertyInfo p in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                PropertyInfo sp;
                if (!p.CanWrite || p.GetIndexParameters().Length > 0 || !src.TryGetValue(p.Name, out sp)) continue;
                object v = sp.GetValue(source, null);
                if (v == null)
                {
                    if (!p.PropertyType.IsValueType || Nullable.GetUnderlyingType(p.PropertyType) != null) p.SetValue(target, null, null);
                    continue;
                }
                Type t = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                if (t.IsInstanceOfType(v))
                {
                    p.SetValue(target, v, null);
                }
                else if (v is IConvertible && typeof(IConvertible).IsAssignableFrom(t))
                {
                    p.SetValue(target, t.IsEnum ? Enum.Parse(t, v.ToString()) : Convert.ChangeType(v, t), null);
                }
            }
            return target;
        }

        public static List<T> MapToList<T>(IEnumerable source) where T : new()
        {
            List<T> list = new List<T>();
            if (source == null) return list;
            foreach (object item in source) list.Add(MapTo<T>(item));
            return list;
        }
    }
}
