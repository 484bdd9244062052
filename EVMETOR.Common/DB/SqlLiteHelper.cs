using System.Collections.Generic;
using System.Data.SQLite;

namespace EVMETOR.Common.DB
{
    /// <summary>
    /// SQLite 数据访问帮助类（System.Data.SQLite），库文件不存在时自动创建
    /// </summary>
    public class SqlLiteHelper
    {
        private readonly string _connectionString;

        public SqlLiteHelper(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// 执行SQL，返回影响行数
        /// </summary>
        public int ExecuteSql(string sql)
        {
            using (SQLiteConnection conn = new SQLiteConnection(_connectionString))
            using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
            {
                conn.Open();
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 在一个事务中执行带参数的SQL列表，任一条出错则全部回滚并抛出异常
        /// </summary>
        public int ExecuteSqlTran(List<SqlLiteTranParam> sqlList)
        {
            using (SQLiteConnection conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();
                using (SQLiteTransaction tran = conn.BeginTransaction())
                {
                    int count = 0;
                    foreach (SqlLiteTranParam item in sqlList)
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand(item.sql, conn, tran))
                        {
                            if (item.param != null)
                            {
                                cmd.Parameters.AddRange(item.param);
                            }
                            count += cmd.ExecuteNonQuery();
                        }
                    }
                    tran.Commit();
                    return count;
                }
            }
        }
    }

    /// <summary>
    /// SQLite 事务中的一条SQL及其参数
    /// </summary>
    public class SqlLiteTranParam
    {
        public string sql;
        public SQLiteParameter[] param;
    }
}
