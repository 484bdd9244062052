using System;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Domain.Core
{
    /// <summary>
    /// 系统参数读取：参数按参数号(sys_var_id)存放在 t_sys_system 中
    /// </summary>
    public static class ConfigManager
    {
        /// <summary>
        /// 读取一条系统参数记录，不存在时返回 null。
        /// 参数每次都从数据库读取，fromCache 只为兼容调用方保留。
        /// </summary>
        public static t_sys_system GetConfig(string varId, bool fromCache)
        {
            if (string.IsNullOrEmpty(varId))
            {
                return null;
            }
            using (EvmetorRepository rep = new EvmetorRepository())
            {
                return rep.t_sys_system.AsNoTracking().FirstOrDefault(t => t.sys_var_id == varId);
            }
        }

        /// <summary>
        /// 读取系统参数值并转换为 T；参数不存在、值为空或无法转换时返回调用方给出的默认值
        /// </summary>
        public static T GetDBConfig<T>(string varId, T defaultVal = default(T))
        {
            t_sys_system sys = GetConfig(varId, true);
            if (sys == null || sys.sys_var_value == null)
            {
                return defaultVal;
            }
            string val = sys.sys_var_value.Trim();
            if (typeof(T) == typeof(string))
            {
                return (T)(object)val;
            }
            try
            {
                Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                return (T)Convert.ChangeType(val, type);
            }
            catch (FormatException)
            {
                return defaultVal;
            }
            catch (InvalidCastException)
            {
                return defaultVal;
            }
            catch (OverflowException)
            {
                return defaultVal;
            }
        }
    }
}
