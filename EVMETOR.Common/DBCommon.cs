using System;
using System.Configuration;
using System.Data.SqlClient;
using EVMETOR.Common.DB;

namespace EVMETOR.Common
{
    /// <summary>
    /// 数据库公共操作：连接SQL Server，读写系统参数表 t_sys_system
    /// </summary>
    public static class DBCommon
    {
        /// <summary>
        /// 程序使用的SQL Server连接（监控中心、前台数据下传）
        /// </summary>
        public static SqlServerHelper db;

        /// <summary>
        /// 监控服务使用的SQL Server连接，DbConnect 后与 db 为同一连接
        /// </summary>
        public static SqlServerHelper dbService;

        /// <summary>
        /// 按配置文件的 ConnectionString 建立数据库连接
        /// </summary>
        public static void DbConnect()
        {
            string connectionString = Gfunc.GetConfigValue("ConnectionString", "");
            if (connectionString == "")
            {
                throw new ConfigurationErrorsException("数据库连接配置信息(ConnectionString)缺失");
            }
            db = new SqlServerHelper(connectionString);
            dbService = db;
        }

        /// <summary>
        /// 读取系统参数，无此参数时返回默认值
        /// </summary>
        public static string GetSystemValue(string sysVarId, string defaultValue)
        {
            return ReadSystemValue(db, sysVarId, defaultValue);
        }

        /// <summary>
        /// 监控服务读取系统参数，无此参数时返回默认值
        /// </summary>
        public static string GetSystemValue_Service(string sysVarId, string defaultValue)
        {
            return ReadSystemValue(dbService, sysVarId, defaultValue);
        }

        /// <summary>
        /// 保存系统参数：存在则修改，不存在则新增
        /// </summary>
        public static void SetSystemValue(string sysVarId, string sysVarValue)
        {
            if (db.ExecuteSql("update t_sys_system set sys_var_value=@sys_var_value where sys_var_id=@sys_var_id", SystemParams(sysVarId, sysVarValue)) == 0)
            {
                db.ExecuteSql("insert into t_sys_system(sys_var_id,sys_var_value) values(@sys_var_id,@sys_var_value)", SystemParams(sysVarId, sysVarValue));
            }
        }

        private static string ReadSystemValue(SqlServerHelper helper, string sysVarId, string defaultValue)
        {
            object value = helper.GetSingle("select sys_var_value from t_sys_system where sys_var_id=@sys_var_id", new SqlParameter("@sys_var_id", sysVarId));
            return value == null || value == DBNull.Value ? defaultValue : value.ToString();
        }

        private static SqlParameter[] SystemParams(string sysVarId, string sysVarValue)
        {
            return new SqlParameter[] { new SqlParameter("@sys_var_id", sysVarId), new SqlParameter("@sys_var_value", sysVarValue ?? "") };
        }
    }
}
