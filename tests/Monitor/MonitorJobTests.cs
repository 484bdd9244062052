using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using EVMETOR.Common;
using EVMETOR.Common.ComFun;
using EVMETOR.Common.DB;
using Xunit;

namespace EVMETOR.Tests.Monitor
{
    /// <summary>
    /// The monitor service's settings and the branch download (004), against the SQL Server stand-in
    /// that the "sql" collection starts. DBCommon is static, so the tests run in that one collection.
    /// </summary>
    [Collection("sql")]
    public class MonitorJobTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "monitor-tests-" + Guid.NewGuid().ToString("N"));
        private readonly SqlStandIn _sql;

        public MonitorJobTests(SqlStandIn sql)
        {
            _sql = sql;
            Directory.CreateDirectory(_dir);
            Connect(SqlStandIn.Port.ToString());
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private static void Connect(string port)
        {
            DBCommon.db = DBCommon.dbService = new SqlServerHelper("Data Source=127.0.0.1," + port + ";Initial Catalog=eShop;User ID=sa;Password=eShop;Encrypt=False;Connect Timeout=2");
        }

        private static List<string> Tables(string file)
        {
            List<string> names = new List<string>();
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + file))
            using (SQLiteCommand cmd = new SQLiteCommand("select name from sqlite_master where type='table'", conn))
            {
                conn.Open();
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read()) names.Add(reader.GetString(0));
                }
            }
            return names;
        }

        [Fact]
        public void BranchDownload_CreatesThePosTablesInTheBranchFile()
        {
            string file = Path.Combine(_dir, "0001.db");
            new AutoDoBranchDownDataBll().DoBranchDownData("0001", file);

            List<string> tables = Tables(file);
            foreach (string table in new[] { "t_sys_operator", "t_bd_item_info", "t_pc_branch_price", "t_rm_vip_info", "t_sys_system", "t_sys_cm_breakpoint" })
            {
                Assert.Contains(table, tables);
            }
        }

        [Fact]
        public void BranchDownload_RebuildsAFileLeftByAnEarlierRun()
        {
            string file = Path.Combine(_dir, "sub", "0002.db");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            new SqlLiteHelper("Data Source=" + file).ExecuteSql("create table old_table(a int)");

            new AutoDoBranchDownDataBll().DoBranchDownData("0002", file);

            List<string> tables = Tables(file);
            Assert.DoesNotContain("old_table", tables);
            Assert.Contains("t_bd_item_info", tables);
        }

        /// <summary>
        /// A store not limited to its own members gets the members of every store not marked members-only, those of
        /// stores whose flag was never set (NULL) included.
        /// </summary>
        [Fact]
        public void MemberDownload_TakesTheMembersOfStoresWithoutTheMembersOnlyFlag()
        {
            string file = Path.Combine(_dir, "0003.db");

            string log = _sql.LogOf(() => new AutoDoBranchDownDataDal().Down_t_rm_vip_info(new SqlLiteHelper("Data Source=" + file), "0003"));

            string query = log.Split('\n').Single(l => l.Contains("select t_rm_vip_info.* from t_rm_vip_info"));
            Assert.Contains("isnull(c.isviponly,'0')<>'1'", query);
        }

        [Fact]
        public void SystemValue_IsTheCallersDefaultWhenTheDatabaseHasNoRow()
        {
            Assert.Equal("24", DBCommon.GetSystemValue("Mt_TempSheetTime", "24"));
            Assert.Equal("02:00", DBCommon.GetSystemValue_Service("Mt_CreateDBTime", "02:00"));
        }

        [Fact]
        public void DatabaseDown_SettingsThrowAndTheLogGoesToTheFileLog()
        {
            Connect("1");
            Assert.ThrowsAny<Exception>(() => DBCommon.GetSystemValue("Mt_TempSheet", "1"));

            string marker = "monitor-test " + Guid.NewGuid().ToString("N");
            LogDal.SaveLog(marker, LogType.Error, "获取监控服务设置参数", "U", "", "eShop监控服务");
            string logFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", DateTime.Now.ToString("yyyyMMdd") + ".log");
            Assert.Contains(marker, File.ReadAllText(logFile));
        }

        [Fact]
        public void SqliteTransaction_WritesNothingWhenOneStatementFails()
        {
            SqlLiteHelper sqlite = new SqlLiteHelper("Data Source=" + Path.Combine(_dir, "tran.db"));
            sqlite.ExecuteSql("create table t(a int primary key)");
            List<SqlLiteTranParam> list = new List<SqlLiteTranParam>();
            list.Add(new SqlLiteTranParam { sql = "insert into t values(@a)", param = new[] { new SQLiteParameter("@a", 1) } });
            list.Add(new SqlLiteTranParam { sql = "insert into t values(@a)", param = new[] { new SQLiteParameter("@a", 1) } });

            Assert.ThrowsAny<SQLiteException>(() => sqlite.ExecuteSqlTran(list));
            Assert.Equal(0, sqlite.ExecuteSql("delete from t"));
        }

        [Fact]
        public void Breakpoints_KeepQuotedValuesAndTheDateOnlyForBranchPrices()
        {
            AutoDoBranchDownDataDal dal = new AutoDoBranchDownDataDal();
            string file = Path.Combine(_dir, "bk.db");
            SqlLiteHelper sqlite = new SqlLiteHelper(dal.GetSQLiteConnect(file));
            dal.CreateSqlForBreakpoint(sqlite);

            sqlite.ExecuteSql(dal.GetPointSql("0001", "O'1", "t_pc_branch_price", 500, "2015-03-07T14:05:09"));
            sqlite.ExecuteSql(dal.GetPointSql("0001", "O'1", "t_bd_item_info", 7, "2015-03-07T14:05:09"));

            DataTable dt = new DataTable();
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + file))
            using (SQLiteDataAdapter da = new SQLiteDataAdapter("select pos_id,com_table,bk_datetime,bk_flow from t_sys_cm_breakpoint order by bk_flow", conn))
            {
                da.Fill(dt);
            }
            Assert.Equal("O'1", dt.Rows[0]["pos_id"]);
            Assert.Equal(DBNull.Value, dt.Rows[0]["bk_datetime"]);
            Assert.Equal(new DateTime(2015, 3, 7, 14, 5, 9), dt.Rows[1]["bk_datetime"]);
            Assert.Equal(500m, Convert.ToDecimal(dt.Rows[1]["bk_flow"]));
        }
    }
}
