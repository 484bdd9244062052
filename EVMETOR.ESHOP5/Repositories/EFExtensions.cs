using System.Data;
using System.Data.Common;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// EF6 Database 的 ADO.NET 扩展:SQL 结果填进 DataTable
    /// </summary>
    public static class EFExtensions
    {
        /// <summary>
        /// 执行 SQL(或存储过程),第一个结果集填进 DataTable;参数为 DbParameter(SqlParameter)
        /// </summary>
        public static DataTable SqlQueryForDatatable(this Database db, string sql, CommandType commandType = CommandType.Text, params object[] parameters)
        {
            var ds = SqlQueryForDataSet(db, sql, commandType, parameters);
            var table = ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
            ds.Tables.Remove(table);
            return table;
        }

        internal static DataSet SqlQueryForDataSet(this Database db, string sql, CommandType commandType, object[] parameters)
        {
            var conn = db.Connection;
            bool opened = false;
            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
                opened = true;
            }
            try
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = sql;
                    cmd.CommandType = commandType;
                    if (db.CommandTimeout.HasValue)
                        cmd.CommandTimeout = db.CommandTimeout.Value;
                    if (db.CurrentTransaction != null)
                        cmd.Transaction = db.CurrentTransaction.UnderlyingTransaction;
                    if (parameters != null)
                    {
                        foreach (var p in parameters)
                        {
                            if (p != null)
                                cmd.Parameters.Add(p);
                        }
                    }
                    var ds = new DataSet();
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (!reader.IsClosed)
                        {
                            var table = new DataTable();
                            table.Load(reader);
                            ds.Tables.Add(table);
                        }
                    }
                    // 参数对象可被调用方再次使用
                    cmd.Parameters.Clear();
                    return ds;
                }
            }
            finally
            {
                if (opened)
                    conn.Close();
            }
        }
    }
}
