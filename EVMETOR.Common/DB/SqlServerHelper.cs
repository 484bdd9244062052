using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace EVMETOR.Common.DB
{
    /// <summary>
    /// SQL Server 数据访问帮助类（SqlClient），每次操作使用一个新连接
    /// </summary>
    public class SqlServerHelper
    {
        private readonly string _connectionString;

        public SqlServerHelper(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// 查询，返回结果表
        /// </summary>
        public DataTable GetData(string sql, params SqlParameter[] parameters)
        {
            using (SqlConnection conn = new SqlConnection(_connectionString))
            using (SqlCommand cmd = NewCommand(conn, sql, CommandType.Text, parameters))
            using (SqlDataAdapter da = new SqlDataAdapter(cmd))
            {
                DataTable dt = new DataTable();
                da.Fill(dt);
                return dt;
            }
        }

        /// <summary>
        /// 查询，返回第一行第一列（无结果为 null）
        /// </summary>
        public object GetSingle(string sql, params SqlParameter[] parameters)
        {
            using (SqlConnection conn = new SqlConnection(_connectionString))
            using (SqlCommand cmd = NewCommand(conn, sql, CommandType.Text, parameters))
            {
                conn.Open();
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// 执行SQL，返回影响行数
        /// </summary>
        public int ExecuteSql(string sql, params SqlParameter[] parameters)
        {
            using (SqlConnection conn = new SqlConnection(_connectionString))
            using (SqlCommand cmd = NewCommand(conn, sql, CommandType.Text, parameters))
            {
                conn.Open();
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 在一个事务中依次执行多条SQL，任一条出错则全部回滚并抛出异常
        /// </summary>
        public int ExecuteSqlTran(List<string> sqlList)
        {
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                using (SqlTransaction tran = conn.BeginTransaction())
                {
                    int count = 0;
                    foreach (string sql in sqlList)
                    {
                        using (SqlCommand cmd = NewCommand(conn, sql, CommandType.Text, null))
                        {
                            cmd.Transaction = tran;
                            count += cmd.ExecuteNonQuery();
                        }
                    }
                    tran.Commit();
                    return count;
                }
            }
        }

        /// <summary>
        /// 在事务中执行存储过程，出错则回滚并抛出异常
        /// </summary>
        public int RunProcedureWithTrans(string procName, params SqlParameter[] parameters)
        {
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                using (SqlTransaction tran = conn.BeginTransaction())
                using (SqlCommand cmd = NewCommand(conn, procName, CommandType.StoredProcedure, parameters))
                {
                    cmd.Transaction = tran;
                    int count = cmd.ExecuteNonQuery();
                    tran.Commit();
                    return count;
                }
            }
        }

        private static SqlCommand NewCommand(SqlConnection conn, string sql, CommandType type, SqlParameter[] parameters)
        {
            SqlCommand cmd = new SqlCommand(sql, conn);
            cmd.CommandType = type;
            if (parameters != null)
            {
                cmd.Parameters.AddRange(parameters);
            }
            return cmd;
        }
    }
}
