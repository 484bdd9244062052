using System;
using System.Data.SqlClient;

namespace EVMETOR.Common
{
    /// <summary>
    /// 日志类型
    /// </summary>
    public enum LogType
    {
        普通日志,
        Error
    }

    /// <summary>
    /// 操作日志：写入数据库 t_sys_operator_log
    /// </summary>
    public static class LogDal
    {
        /// <summary>
        /// 保存一条操作日志。数据库写不进时（如连不上），日志与原因改记文件日志，不抛出异常，
        /// 因为调用方多在 catch 中记录错误。
        /// </summary>
        /// <param name="content">日志内容</param>
        /// <param name="logType">日志类型</param>
        /// <param name="funName">功能名称</param>
        /// <param name="handleType">操作类型，如 U</param>
        /// <param name="operId">操作员</param>
        /// <param name="appName">程序名称</param>
        public static void SaveLog(string content, LogType logType, string funName, string handleType, string operId, string appName)
        {
            try
            {
                DBCommon.db.ExecuteSql("insert into t_sys_operator_log(oper_date,oper_id,computer_name,trans_no,branch_no,description,memo,modify_type,modify_values,table_name) "
                    + "values(getdate(),@oper_id,@computer_name,@trans_no,'',@description,@memo,@modify_type,@modify_values,'')",
                    new SqlParameter("@oper_id", operId ?? ""),
                    new SqlParameter("@computer_name", Environment.MachineName),
                    new SqlParameter("@trans_no", funName ?? ""),
                    new SqlParameter("@description", content ?? ""),
                    new SqlParameter("@memo", appName ?? ""),
                    new SqlParameter("@modify_type", handleType ?? ""),
                    new SqlParameter("@modify_values", logType.ToString()));
            }
            catch (Exception ex)
            {
                FileOper.WriteLog(string.Format("[{0}][{1}][{2}] {3}（日志未能写入数据库：{4}）", appName, funName, logType, content, ex.Message));
            }
        }
    }
}
