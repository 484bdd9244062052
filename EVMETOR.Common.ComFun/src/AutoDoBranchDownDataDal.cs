/*
 * Fills a point-of-sale terminal's SQLite file from central SQL Server tables. Create_* methods
 * each run one CREATE TABLE through SqlLiteHelper.ExecuteSql. The matching Down_* methods read
 * server rows through DBCommon.db, bind every DataRow to SQLiteParameter values for an insert
 * (mostly insert or ignore), and pass the list to ExecuteSqlTran. The only shared state is
 * version, read once in the constructor. t_sys_operator, t_bd_item_info and t_rm_vip_info change
 * their columns with it, so a table's Create and Down must run under the same value, with Create
 * first. GetMaxFlowID, GetLastModifyTime and GetPointSql work out resume positions and return
 * breakpoint insert text without running it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using EVMETOR.Common.DB;
using System.Text;
using System.Data.SQLite;
namespace EVMETOR.Common.ComFun
{
    /// <summary>
    /// The class keeps no connection of its own. Server reads go through the static DBCommon.db,
    /// and every SQLite write goes through the SqlLiteHelper handed to each method. One instance
    /// can therefore fill several terminal files in turn, provided the version it read when
    /// constructed fits all of them.
    /// </summary>
    public class AutoDoBranchDownDataDal
    {
        /// <summary>
        /// It is compared by exact, case-sensitive equality with "eShop5". Any other text selects
        /// the base table layouts and the base insert column lists.
        /// </summary>
        private string version = string.Empty;
        /// <summary>
        /// The setting is read only here and the field is never reassigned, so a configuration
        /// change reaches only instances built afterwards.
        /// </summary>
        public AutoDoBranchDownDataDal()
        {
            // The result of GetConfigValue is stored unchanged. The shown code only compares it
            // with "eShop5" and never trims or lowercases it.
            version = Gfunc.GetConfigValue("Version", "");
        }

        #region 下传相关
        /// <summary>
        /// 获取所有门店
        /// </summary>
        /// <returns></returns>
        public DataTable GetAllBranchInfo(string branch_no = "") 
        {
            // Only four-character branch numbers are listed, excluding '0000' and trade_type '2'.
            // An empty filter makes like '%%' match every such branch.
            String sSql = "select branch_no,branch_name from t_bd_branch_info where LEN(branch_no)=4 and branch_no<>'0000' "
                        + " and trade_type<>'2' and branch_no like '%' + @branch_no + '%' ";
            // Matching is by substring on the four-character number. A filter of "01" lists 0101,
            // 0102 and 1001 alike, while "0101" lists only that branch. The parameter carries the
            // text, so it is never spliced into the statement.
            return DBCommon.db.GetData(sSql, new SqlParameter[] { new SqlParameter("@branch_no", branch_no ?? "") });
        }

        /// <summary>
        /// 获取SQLite链接字符串
        /// </summary>
        /// <param name="sqlitePath"></param>
        /// <returns></returns>
        public string GetSQLiteConnect(string sqlitePath) 
        {
            // NewDatabase=True is passed on every call to the SQLite connection string.
            return "Data Source=" + sqlitePath + ";NewDatabase=True;Emulator=True;Encoding=UTF8;";
        }

        /// <summary>
        /// 获取POS机统计信息
        /// </summary>
        /// <param name="branch_no"></param>
        /// <returns></returns>
        public DataTable GetPosStatusInfo(string branch_no) 
        {
            // This returns one row per POS registered for the branch, with only the two columns
            // the caller needs. A null branch_no is sent as "", which finds only rows whose
            // branch_no is empty.
            String sSql = "select branch_no,pos_id from t_sys_pos_status where branch_no=@branch_no";
            return DBCommon.db.GetData(sSql, new SqlParameter[] { new SqlParameter("@branch_no", branch_no ?? "") });
        }

        /// <summary>
        /// 创建断点门店数据SQL
        /// </summary>
        /// <param name="sqlite"></param>
        public void CreateSqlForDataLog(SqlLiteHelper sqlite)
        {
            // This is a plain CREATE TABLE without "if not exists". On a file that already holds
            // t_sys_cm_data, SQLite rejects the statement, and what happens next is up to
            // ExecuteSql. Because com_no is integer primary key autoincrement, it is the rowid,
            // and SQLite hands out ids that keep rising and are not reused after deletes.
            String sSql = "CREATE TABLE t_sys_cm_data(\r\n                                 com_no integer primary key autoincrement,\r\n                                 key1 varchar(30),\r\n                                 key2 varchar(30),\r\n                                 key3 varchar(30),\r\n                                 key4 varchar(30),\r\n                                 key6 varchar(30),\r\n                                 key7 varchar(30) )";
            sqlite.ExecuteSql(sSql);
        }

        /// <summary>
        /// 创建门店状态SQL
        /// </summary>
        /// <param name="sqlite"></param>
        public void Creat_t_sys_pos_status(SqlLiteHelper sqlite)
        {
            // flow_id is declared integer PRIMARY KEY, which SQLite treats as the rowid.
            // Down_t_sys_pos_status carries the server's flow_id across, and insert or ignore
            // drops any row whose flow_id is already local. That insert names every column, so a
            // DEFAULT never applies. A server NULL in branch_no, pos_id, pos_store, oper_date,
            // last_time or last_cashier breaks NOT NULL, and the row is skipped.
            String sSql = "CREATE TABLE t_sys_pos_status(\r\n                                    flow_id integer PRIMARY KEY not null,\r\n\t                                branch_no varchar(8) NOT NULL,\r\n\t                                pos_id varchar(4) NOT NULL,\r\n\t                                pos_mac varchar(20) NULL,\r\n\t                                pos_desc varchar(20) NULL,\r\n\t                                pos_store varchar(6) NOT NULL,\r\n\t                                host_ip varchar(20) NULL,\r\n\t                                host_name varchar(20) NULL,\r\n\t                                oper_date varchar(8) NOT NULL,\r\n\t                                amount numeric(16, 4) NULL DEFAULT ((0)),\r\n\t                                order_qty decimal(6, 0) NULL DEFAULT ((0)),\r\n\t                                last_time datetime NOT NULL,\r\n\t                                last_cashier varchar(10) NOT NULL,\r\n\t                                status varchar(1) NULL DEFAULT ('(0)'),\r\n\t                                other varchar(20) NULL\r\n                                 )";
            sqlite.ExecuteSql(sSql);
        }

        /// <summary>
        /// 门店
        /// </summary>
        /// <param name="sqlite"></param>
        public void CreateSqlForBreakpoint(SqlLiteHelper sqlite)
        {
            // The key is (branch_no, pos_id, com_table), so one breakpoint row is held per table
            // for each POS. GetPointSql produces a plain insert. A second breakpoint for the same
            // three values therefore breaks the key constraint instead of replacing the first one.
            String sSql = "create table t_sys_cm_breakpoint ( \r\n                                 branch_no varchar(8) not null,\r\n                                 pos_id varchar(4) not null,\r\n                                 com_table varchar(40) not null,\r\n                                 bk_sheetno varchar(40) null,\r\n                                 bk_date varchar(10) null,\r\n                                 bk_datetime datetime null,\r\n                                 bk_flow decimal(16) null,\r\n                                 constraint PK_T_SYS_CM_BREAKPOINT primary key  (branch_no, pos_id, com_table))";
            sqlite.ExecuteSql(sSql);
        }

        /// <summary>
        /// 获取断点号
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public long GetMaxFlowID(string tableName, long minFlowId)
        {
            // This count reads com_table on the server's t_sys_cm_data, not the local SQLite table
            // created above, whose columns are only key1 to key7.
            String sSql = "select isnull(max(com_no),0) from t_sys_cm_data where com_table = @com_table";
            // tableName selects rows by com_table, and a null tableName is sent as "". isnull
            // turns an empty match into 0, and SIString.TryLong turns the returned scalar into the
            // long compared with minFlowId below.
            long maxFlowId = SIString.TryLong(DBCommon.db.GetSingle(sSql, new SqlParameter[] { new SqlParameter("@com_table", tableName ?? "") }));
            // If the caller's minFlowId is already past the table's largest com_no, the largest
            // com_no is returned. This can be smaller than minFlowId.
            if (minFlowId > maxFlowId)
            {
                // Example: minFlowId 1000 against a largest com_no of 900 returns 900 at once. The
                // second query is never run.
                return maxFlowId;
            }
            else
            {
                // minFlowId is a long and is formatted straight into the SQL. Only com_table goes
                // through a parameter.
                sSql = string.Format("select isnull(max(com_no),0) from t_sys_cm_data where com_no > {0} and com_table = @com_table",minFlowId);
                // Example: minFlowId 500 with com_no values 480, 520 and 620 for this table gives
                // 620, the newest row beyond the caller's point. When minFlowId equals the largest
                // com_no, this branch still runs, finds nothing above it, and falls through to the
                // zero case below.
                maxFlowId = SIString.TryLong(DBCommon.db.GetSingle(sSql, new SqlParameter[] { new SqlParameter("@com_table", tableName ?? "") }));
                // With no rows above minFlowId, max() gives 0 through isnull, and the breakpoint
                // stays at minFlowId instead of falling back to 0. For example, minFlowId 500 with
                // nothing newer returns 500.
                if (maxFlowId == 0)
                {
                    maxFlowId = minFlowId;
                }
                // In this branch the result is never below minFlowId. It is either the largest
                // com_no above it or minFlowId itself.
                return maxFlowId;
            }
        }

        /// <summary>
        /// 获取商品最后修改时间
        /// </summary>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        public string GetLastModifyTime(string branchNo)
        {
            // This reads the newest modify_date among this branch's price rows on the server.
            // "1=1" only lets every real condition start with "and". The branch number is bound as
            // a parameter, and a null is sent as "".
            string sSql = "select max(modify_date) from t_pc_branch_price a where 1=1 and branch_no = @branch_no";

            // When the branch has no price rows, max() is NULL and null is returned. GetPointSql
            // then writes the breakpoint without bk_datetime.
            DateTime? maxModifyDate = SIString.TryDateTime(DBCommon.db.GetSingle(sSql, new SqlParameter[] { new SqlParameter("@branch_no", branchNo ?? "") }));
            // Only HasValue decides the outcome. There is no range check, so any date the server
            // returns is formatted and passed on.
            if (!maxModifyDate.HasValue)
            {
                // A null return is distinct from an empty string. GetPointSql tests lastModifyDate
                // against null, so only null takes the path without bk_datetime.
                return null;
            }
            else
            {
                // The "s" format gives a sortable local time with no zone, for example
                // 2015-03-07T14:05:09.
                return maxModifyDate.Value.ToString("s");
            }
        }

        /// <summary>
        /// 获取断点SQL
        /// </summary>
        /// <param name="branchNo"></param>
        /// <param name="posId"></param>
        /// <param name="tableName"></param>
        /// <param name="maxFlowId"></param>
        /// <param name="lastModifyDate"></param>
        /// <returns></returns>
        public string GetPointSql(string branchNo, string posId, string tableName, long maxFlowId, string lastModifyDate = null)
        {
            // The statement is assembled in a StringBuilder and returned as one line with a
            // trailing space.
            StringBuilder sb = new StringBuilder();
            // Values are written into SQL literals, so each single quote is doubled to keep the
            // statement well-formed. An input of O'Neil becomes O''Neil.
            string safeBranchNo = (branchNo ?? "").Replace("'", "''");
            string safePosId = (posId ?? "").Replace("'", "''");
            // A null table name becomes "". The statement then still fills all three key columns,
            // with an empty com_table.
            string safeTableName = (tableName ?? "").Replace("'", "''");
            // Only branch prices carry a datetime breakpoint, and only when a last modify time
            // exists. Every other table records only bk_flow.
            if (tableName == "t_pc_branch_price" && lastModifyDate != null)
            {
                // pos_Id differs in case from the created column pos_id. SQLite matches column
                // names without regard to case, so both spellings name the same column.
                sb.Append("insert into t_sys_cm_breakpoint (branch_no,pos_Id,com_table,bk_datetime,bk_flow) ");
                // Example: branch 0101, POS 01 and maxFlowId 620, with lastModifyDate T as the "s"
                // text from GetLastModifyTime, give values
                // ('0101','01','t_pc_branch_price','T',620). The time goes in as quoted text.
                // maxFlowId is written as a bare number through its default formatting.
                sb.AppendFormat("values ('{0}','{1}','{2}','{3}',{4}) ", safeBranchNo, safePosId, safeTableName, lastModifyDate.Replace("'", "''"), maxFlowId);
            }
            else
            {
                sb.Append("insert into t_sys_cm_breakpoint (branch_no,pos_Id,com_table,bk_flow) ");
                // Example: branch 0101, POS 01, table t_bd_item_info and maxFlowId 0 give values
                // ('0101','01','t_bd_item_info',0). bk_sheetno, bk_date and bk_datetime are left
                // NULL.
                sb.AppendFormat("values ('{0}','{1}','{2}',{3}) ", safeBranchNo, safePosId, safeTableName, maxFlowId);
            }
            // The text is returned, not executed. Running it against the SQLite file, and only
            // once for each branch, POS and table, is up to the caller, because the breakpoint key
            // rejects a second plain insert with the same three values.
            return sb.ToString();
        }

        /// <summary>
        /// POS状态SQL
        /// </summary>
        /// <param name="sqlite"></param>
        /// <param name="branch_no"></param>
        public void Down_t_sys_pos_status(SqlLiteHelper sqlite, String branch_no)
        {
            // The insert text is built once, and ToString is called again for every row. All
            // queued statements share identical SQL and differ only in their parameter values.
            StringBuilder sbInsert = new StringBuilder();
            // Every download uses insert or ignore. A row whose key already exists locally is left
            // unchanged rather than updated.
            sbInsert.Append("insert or ignore into t_sys_pos_status(flow_id,branch_no,pos_id,pos_mac,pos_desc,pos_store,host_ip,host_name,oper_date,amount,order_qty,last_time,last_cashier,status,other)");
            sbInsert.Append(" values (@flow_id,@branch_no,@pos_id,@pos_mac,@pos_desc,@pos_store,@host_ip,@host_name,@oper_date,@amount,@order_qty,@last_time,@last_cashier,@status,@other)");
            StringBuilder sbSelect = new StringBuilder();
            // "1=1" only lets the branch condition start with "and". The alias a is not referenced
            // elsewhere in the text.
            sbSelect.Append("select * from t_sys_pos_status a where 1=1 and a.branch_no = @branch_no ");

            // Only this branch's POS rows are read, through a bound @branch_no. The whole result
            // is held in memory as one DataTable before anything is written locally.
            DataTable dt = DBCommon.db.GetData(sbSelect.ToString(), new SqlParameter[] { new SqlParameter("@branch_no", branch_no ?? "") });
            List<SqlLiteTranParam> ysSqlParam = new List<SqlLiteTranParam>();
            // Together, the null and empty checks mean ExecuteSqlTran is not called at all when
            // the server has no rows, and the local table stays as it was.
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    SqlLiteTranParam param = new SqlLiteTranParam();
                    param.sql = sbInsert.ToString();
                    // Each parameter takes the DataRow value as it is, so a server NULL arrives as
                    // DBNull and is stored as NULL. Every name must match a placeholder in
                    // sbInsert. Reading a column that the server result lacks makes the DataRow
                    // indexer throw before anything is written, because the write happens only
                    // after the loop.
                    param.param = new SQLiteParameter[] { 
                        new SQLiteParameter("@flow_id",dr["flow_id"]),
                        new SQLiteParameter("@branch_no",dr["branch_no"]),
                        new SQLiteParameter("@pos_id",dr["pos_id"]),
                        new SQLiteParameter("@pos_mac",dr["pos_mac"]),
                        new SQLiteParameter("@pos_desc",dr["pos_desc"]),
                        new SQLiteParameter("@pos_store",dr["pos_store"]),
                        new SQLiteParameter("@host_ip",dr["host_ip"]),
                        new SQLiteParameter("@host_name",dr["host_name"]),
                        new SQLiteParameter("@oper_date",dr["oper_date"]),
                        new SQLiteParameter("@amount",dr["amount"]),
                        new SQLiteParameter("@order_qty",dr["order_qty"]),
                        new SQLiteParameter("@last_time",dr["last_time"]),
                        new SQLiteParameter("@last_cashier",dr["last_cashier"]),
                        new SQLiteParameter("@status",dr["status"]),
                        new SQLiteParameter("@other",dr["other"])
                    };

                    // One SqlLiteTranParam is queued per server row. This method has no 50000
                    // flush, so the list grows with the full row count.
                    ysSqlParam.Add(param);
                }
                // All queued rows go to SQLite in a single ExecuteSqlTran call, after the loop has
                // finished.
                sqlite.ExecuteSqlTran(ysSqlParam);
            }

            #region 释放资源

            sbInsert = null;
            sbSelect = null;
            if (ysSqlParam != null)
            {
                ysSqlParam.Clear();
                ysSqlParam = null;
            }
            if (dt != null)
            {
                // The DataTable is disposed only after the SQLite write, once its rows are no
                // longer read.
                dt.Dispose();
            }

            #endregion
        }

        /// <summary>
        /// 创建收银员SQL
        /// </summary>
        /// <param name="sqlite"></param>
        public void Create_t_sys_operator(SqlLiteHelper sqlite)
        {
            // oper_id is the only key. If the server query returns two rows with the same oper_id,
            // insert or ignore keeps whichever comes first and drops the other. oper_name is NOT
            // NULL, so an operator row without a name is skipped.
            String sSql = "CREATE TABLE t_sys_operator(\r\n\t                            oper_id varchar(6) NOT NULL,\r\n\t                            oper_name nvarchar(20) NOT NULL,\r\n\t                            oper_pw varchar(50) NULL,\r\n\t                            oper_status varchar(4) NULL DEFAULT ('0'),\r\n\t                            oper_type varchar(4) NULL,\r\n\t                            last_time datetime NULL,\r\n\t                            output_rate numeric(3, 2) NULL DEFAULT ((1)),\r\n\t                            branch_no varchar(8) NULL,\r\n\t                            cashier_flag varchar(1) NULL DEFAULT ('0'),\r\n\t                            data_grant varchar(1) NULL DEFAULT ('0'),\r\n\t                            confirm_pw varchar(10) NULL,\r\n\t                            cashier_grant varchar(30) NULL,\r\n\t                            limit_discount numeric(3, 2) NULL DEFAULT ((1)),\r\n\t                            save_discount numeric(3, 2) NULL DEFAULT ((1)),\r\n\t                            contral_center varchar(1) NULL DEFAULT ('0'),\r\n\t                            price_grant varchar(10) NULL DEFAULT ('11111'),\r\n\t                            cashier_dct_one numeric(16, 4) NULL DEFAULT ((0)),\r\n\t                            cashier_dct_all numeric(16, 4) NULL DEFAULT ((0)),\r\n\t                            area_no varchar(6) NULL,\r\n\t                            discount_rate numeric(4, 2) NULL,\r\n                             CONSTRAINT PK_T_SYS_OPERATOR PRIMARY KEY (oper_id)\r\n                            ) ";
            // The "eShop5" version adds audit_flag. The insert in Down_t_sys_operator must use the
            // column list that matches the table created here.
            if (version == "eShop5")
            {
                // This is the same layout with audit_flag before the key. audit_flag defaults to
                // '0' only when an insert leaves it out, and the eShop5 insert in
                // Down_t_sys_operator does name it.
                sSql = "CREATE TABLE t_sys_operator(\r\n\t                            oper_id varchar(6) NOT NULL,\r\n\t                            oper_name nvarchar(20) NOT NULL,\r\n\t                            oper_pw varchar(50) NULL,\r\n\t                            oper_status varchar(4) NULL DEFAULT ('0'),\r\n\t                            oper_type varchar(4) NULL,\r\n\t                            last_time datetime NULL,\r\n\t                            output_rate numeric(3, 2) NULL DEFAULT ((1)),\r\n\t                            branch_no varchar(8) NULL,\r\n\t                            cashier_flag varchar(1) NULL DEFAULT ('0'),\r\n\t                            data_grant varchar(1) NULL DEFAULT ('0'),\r\n\t                            confirm_pw varchar(10) NULL,\r\n\t                            cashier_grant varchar(30) NULL,\r\n\t                            limit_discount numeric(3, 2) NULL DEFAULT ((1)),\r\n\t                            save_discount numeric(3, 2) NULL DEFAULT ((1)),\r\n\t                            contral_center varchar(1) NULL DEFAULT ('0'),\r\n\t                            price_grant varchar(10) NULL DEFAULT ('11111'),\r\n\t                            cashier_dct_one numeric(16, 4) NULL DEFAULT ((0)),\r\n\t                            cashier_dct_all numeric(16, 4) NULL DEFAULT ((0)),\r\n\t                            area_no varchar(6) NULL,\r\n\t                            discount_rate numeric(4, 2) NULL,\r\n                                audit_flag char(1) NULL DEFAULT ('0'),\r\n                             CONSTRAINT PK_T_SYS_OPERATOR PRIMARY KEY (oper_id)\r\n                            ) ";
            }
            sqlite.ExecuteSql(sSql);
        }

        /// <summary>
        /// 创建营业员SQL
        /// </summary>
        /// <param name="sqlite"></param>
        public void Create_t_rm_saleman(SqlLiteHelper sqlite)
        {
            // sale_id alone is the key, although branch_no is a column. Down_t_rm_saleman reads
            // this branch's rows and the 'ALL' rows. When both hold the same sale_id, the row the
            // server returns first is kept, since that select has no ORDER BY.
            String sSql = "create table t_rm_saleman (\r\n                                                branch_no varchar(8),\r\n                                                sale_id varchar(6),\r\n                                                sale_name nvarchar(20),\r\n                                                sale_status varchar(1),\r\n                                                memo varchar(20),\r\n                                                return_rate numeric(5,4) default(0.00),\r\n                                                sale_duty varchar(4),\r\n                                                sale_duty_rate numeric(5,4) default(0.00),\r\n                                                constraint pk_t_rm_saleman primary key(sale_id) )";
            sqlite.ExecuteSql(sSql);
        }

        /// <summary>
        /// 创建折扣权限SQL
        /// </summary>
        /// <param name="sqlite"></param>
        public void Create_t_sys_oper_data_grant(SqlLiteHelper sqlite)
        {
            // Unlike the other Create methods, this one uses "if not exists", so calling it on a
            // file that already has the table does nothing instead of failing. oper_id, data_type,
            // data_no and data_grant are NOT NULL. other is nullable, and the download never fills
            // it.
            String sSql = "create table if not exists t_sys_oper_data_grant (\r\n                        oper_id varchar(6) NOT NULL,\r\n\t                    data_type char(1) NOT NULL,\r\n\t                    data_no char(6) NOT NULL,\r\n                        data_grant char(1) NOT NULL,\r\n\t                    other varchar(20) NULL,\r\n                        constraint pk_t_bd_item_brand primary key(oper_id,data_type,data_no))";
            sqlite.ExecuteSql(sSql);
        }

        /// <summary>
        /// 收银员SQL
        /// </summary>
        /// <param name="sqlite"></param>
        /// <param name="branch_no"></param>
        public void Down_t_sys_operator(SqlLiteHelper sqlite, String branch_no)
        {
            StringBuilder sbSelect = new StringBuilder();
            // Operator '1001' is always included whatever its branch, together with this branch's
            // and 'ALL' cashiers. Only rows with cashier_flag '1' are sent.
            sbSelect.Append("select * from t_sys_operator where 1=1 and (branch_no = @branch_no or branch_no = 'ALL' or oper_id = '1001') and cashier_flag = '1' ");

            StringBuilder sbInsert = new StringBuilder();
            // Columns and parameters depend on version, and version must match the value used when
            // the table was created, or the insert names a missing column.
            if (version == "eShop5")
            {
                // The eShop5 list has twenty-one columns and the base list has twenty; the only
                // difference is audit_flag. The parameter arrays built per row below follow the
                // same choice, so every placeholder gets a value.
                sbInsert.Append("insert or ignore into t_sys_operator (oper_id,oper_name,oper_pw,oper_status,oper_type,last_time,output_rate,branch_no,cashier_flag,data_grant,confirm_pw,");
                sbInsert.Append("cashier_grant,limit_discount,save_discount,contral_center,price_grant,cashier_dct_one,cashier_dct_all,area_no,discount_rate,audit_flag) ");
                sbInsert.Append("values (@oper_id,@oper_name,@oper_pw,@oper_status,@oper_type,@last_time,@output_rate,@branch_no,@cashier_flag,@data_grant,@confirm_pw,");
                sbInsert.Append("@cashier_grant,@limit_discount,@save_discount,@contral_center,@price_grant,@cashier_dct_one,@cashier_dct_all,@area_no,@discount_rate,@audit_flag) ");
            }
            else
            {
                // This base list must stay in step with the twenty parameters in the else branch
                // of the row loop. A column added here without a parameter leaves its placeholder
                // unbound.
                sbInsert.Append("insert or ignore into t_sys_operator (oper_id,oper_name,oper_pw,oper_status,oper_type,last_time,output_rate,branch_no,cashier_flag,data_grant,confirm_pw,");
                sbInsert.Append("cashier_grant,limit_discount,save_discount,contral_center,price_grant,cashier_dct_one,cashier_dct_all,area_no,discount_rate) ");
                sbInsert.Append("values (@oper_id,@oper_name,@oper_pw,@oper_status,@oper_type,@last_time,@output_rate,@branch_no,@cashier_flag,@data_grant,@confirm_pw,");
                sbInsert.Append("@cashier_grant,@limit_discount,@save_discount,@contral_center,@price_grant,@cashier_dct_one,@cashier_dct_all,@area_no,@discount_rate) ");
            }

            // The branch filter is bound as a parameter. 'ALL', '1001' and the cashier_flag '1'
            // are fixed literals in the text. oper_pw and confirm_pw travel with the other columns
            // without any change.
            DataTable dt = DBCommon.db.GetData(sbSelect.ToString(), new SqlParameter[] { new SqlParameter("@branch_no", branch_no ?? "") });
            List<SqlLiteTranParam> ysSqlParam = new List<SqlLiteTranParam>();
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    SqlLiteTranParam param = new SqlLiteTranParam();
                    param.sql = sbInsert.ToString();
                    // The version is tested again for each row instead of once. version is only
                    // set in the constructor, so every row takes the same branch as the insert
                    // text chosen above.
                    if (version == "eShop5")
                    {
                        // In this branch the server result must contain audit_flag. If it does
                        // not, the DataRow indexer throws while the list is being built, and no
                        // operator is written for this call.
                        param.param = new SQLiteParameter[] { 
                            new SQLiteParameter("@oper_id",dr["oper_id"]),
                            new SQLiteParameter("@oper_name",dr["oper_name"]),
                            new SQLiteParameter("@oper_pw",dr["oper_pw"]),
                            new SQLiteParameter("@oper_status",dr["oper_status"]),
                            new SQLiteParameter("@oper_type",dr["oper_type"]),
                            new SQLiteParameter("@last_time",dr["last_time"]),
                            new SQLiteParameter("@output_rate",dr["output_rate"]),
                            new SQLiteParameter("@branch_no",dr["branch_no"]),
                            new SQLiteParameter("@cashier_flag",dr["cashier_flag"]),
                            new SQLiteParameter("@data_grant",dr["data_grant"]),
                            new SQLiteParameter("@confirm_pw",dr["confirm_pw"]),
                            new SQLiteParameter("@cashier_grant",dr["cashier_grant"]),
                            new SQLiteParameter("@limit_discount",dr["limit_discount"]),
                            new SQLiteParameter("@save_discount",dr["save_discount"]),
                            new SQLiteParameter("@contral_center",dr["contral_center"]),
                            new SQLiteParameter("@price_grant",dr["price_grant"]),
                            new SQLiteParameter("@cashier_dct_one",dr["cashier_dct_one"]),
                            new SQLiteParameter("@cashier_dct_all",dr["cashier_dct_all"]),
                            new SQLiteParameter("@area_no",dr["area_no"]),
                            new SQLiteParameter("@discount_rate",dr["discount_rate"]),
                            new SQLiteParameter("@audit_flag",dr["audit_flag"])
                    };
                    }
                    else
                    {
                        // Twenty parameters match the twenty placeholders of the base insert, in
                        // the same order as its column list.
                        param.param = new SQLiteParameter[] { 
                            new SQLiteParameter("@oper_id",dr["oper_id"]),
                            new SQLiteParameter("@oper_name",dr["oper_name"]),
                            new SQLiteParameter("@oper_pw",dr["oper_pw"]),
                            new SQLiteParameter("@oper_status",dr["oper_status"]),
                            new SQLiteParameter("@oper_type",dr["oper_type"]),
                            new SQLiteParameter("@last_time",dr["last_time"]),
                            new SQLiteParameter("@output_rate",dr["output_rate"]),
                            new SQLiteParameter("@branch_no",dr["branch_no"]),
                            new SQLiteParameter("@cashier_flag",dr["cashier_flag"]),
                            new SQLiteParameter("@data_grant",dr["data_grant"]),
                            new SQLiteParameter("@confirm_pw",dr["confirm_pw"]),
                            new SQLiteParameter("@cashier_grant",dr["cashier_grant"]),
                            new SQLiteParameter("@limit_discount",dr["limit_discount"]),
                            new SQLiteParameter("@save_discount",dr["save_discount"]),
                            new SQLiteParameter("@contral_center",dr["contral_center"]),
                            new SQLiteParameter("@price_grant",dr["price_grant"]),
                            new SQLiteParameter("@cashier_dct_one",dr["cashier_dct_one"]),
                            new SQLiteParameter("@cashier_dct_all",dr["cashier_dct_all"]),
                            new SQLiteParameter("@area_no",dr["area_no"]),
                            new SQLiteParameter("@discount_rate",dr["discount_rate"])
                    };
                    }
                    ysSqlParam.Add(param);
                }

                // All operators go to SQLite in one ExecuteSqlTran call. Existing oper_id values
                // keep their local rows because of insert or ignore.
                sqlite.ExecuteSqlTran(ysSqlParam);
            }

            #region 释放资源

            sbSelect = null;
            sbInsert = null;
            if (ysSqlParam != null)
            {
                ysSqlParam.Clear();
                ysSqlParam = null;
            }
            if (dt != null)
            {
                dt.Dispose();
            }

            #endregion
        }

        /// <summary>
        /// 营业员SQL
        /// </summary>
        /// <param name="sqlite"></param>
        /// <param name="branch_no"></param>
        public void Down_t_rm_saleman(SqlLiteHelper sqlite, String branch_no)
        {
            StringBuilder sbSelect = new StringBuilder();
            // This reads rows for this branch plus those marked 'ALL'. Unlike Down_t_sys_operator,
            // there is no status or flag filter, so every sale_status value is downloaded.
            sbSelect.Append("select * from t_rm_saleman where 1=1 and (branch_no = @branch_no or branch_no = 'ALL')");

            StringBuilder sbInsert = new StringBuilder();
            // All eight local columns are named. An explicit NULL from the server stays NULL,
            // because SQLite applies the 0.00 defaults of return_rate and sale_duty_rate only to
            // omitted columns.
            sbInsert.Append("insert or ignore into t_rm_saleman (branch_no,sale_id,sale_name,sale_status,memo,return_rate,sale_duty,sale_duty_rate)");
            sbInsert.Append(" values (@branch_no,@sale_id,@sale_name,@sale_status,@memo,@return_rate,@sale_duty,@sale_duty_rate)");

            // The branch number is bound as @branch_no, and a null is sent as "", which then
            // matches only rows with an empty branch_no or 'ALL'.
            DataTable dt = DBCommon.db.GetData(sbSelect.ToString(), new SqlParameter[] { new SqlParameter("@branch_no", branch_no ?? "") });
            List<SqlLiteTranParam> ysSqlParam = new List<SqlLiteTranParam>();
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    SqlLiteTranParam param = new SqlLiteTranParam();
                    param.sql = sbInsert.ToString();
                    // Values are passed exactly as read. No conversion is applied to the rate
                    // columns, so their type on the local side follows the type of the DataRow
                    // values.
                    param.param = new SQLiteParameter[] { 
                        new SQLiteParameter("@branch_no",dr["branch_no"]),
                        new SQLiteParameter("@sale_id",dr["sale_id"]),
                        new SQLiteParameter("@sale_name",dr["sale_name"]),
                        new SQLiteParameter("@sale_status",dr["sale_status"]),
                        new SQLiteParameter("@memo",dr["memo"]),
                        new SQLiteParameter("@return_rate",dr["return_rate"]),
                        new SQLiteParameter("@sale_duty",dr["sale_duty"]),
                        new SQLiteParameter("@sale_duty_rate",dr["sale_duty_rate"])
                    };

                    ysSqlParam.Add(param);
                }

                // The saleman rows go to SQLite in one call, as there is no 50000 split here.
                sqlite.ExecuteSqlTran(ysSqlParam);
            }

            #region 释放资源

            sbInsert = null;
            if (ysSqlParam != null)
            {
                ysSqlParam.Clear();
                ysSqlParam = null;
            }
            if (dt != null)
            {
                dt.Dispose();
            }

            #endregion
        }

        /// <summary>
        /// 下传商品折扣权限
        /// </summary>
        /// <param name="sqlite"></param>
        /// <param name="branch_no"></param>
        public void Down_t_sys_oper_data_grant(SqlLiteHelper sqlite, String branch_no)
        {
            StringBuilder sbSelect = new StringBuilder();
            // AppendFormat with no placeholders behaves like Append here. Every server row is
            // read, with no branch or operator condition.
            sbSelect.AppendFormat("select * from t_sys_oper_data_grant where 1=1");

            StringBuilder sbInsert = new StringBuilder();
            // other is not inserted and stays NULL. A row with NULL in any of the four NOT NULL
            // columns, or with an oper_id, data_type and data_no already present, is skipped by
            // insert or ignore.
            sbInsert.Append("insert or ignore into t_sys_oper_data_grant (oper_id,data_type,data_no,data_grant)");
            sbInsert.Append(" values (@oper_id,@data_type,@data_no,@data_grant)");

            // GetData is called without a parameter array because the query text has no
            // placeholders.
            DataTable dt = DBCommon.db.GetData(sbSelect.ToString());
            List<SqlLiteTranParam> ysSqlParam = new List<SqlLiteTranParam>();
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    SqlLiteTranParam param = new SqlLiteTranParam();
                    param.sql = sbInsert.ToString();
                    param.param = new SQLiteParameter[] { 
                        new SQLiteParameter("@oper_id",dr["oper_id"]),
                        new SQLiteParameter("@data_type",dr["data_type"]),
                        new SQLiteParameter("@data_no",dr["data_no"]),
                        new SQLiteParameter("@data_grant",dr["data_grant"]),
                    };

                    ysSqlParam.Add(param);
                }

                // All grant rows are written in one ExecuteSqlTran call.
                sqlite.ExecuteSqlTran(ysSqlParam);
            }

            #region 释放资源

            sbInsert = null;
            if (ysSqlParam != null)
            {
                ysSqlParam.Clear();
                ysSqlParam = null;
            }
            if (dt != null)
            {
                dt.Dispose();
            }

            #endregion
        }

        /// <summary>
        /// 创建系统参数SQL
        /// </summary>
        /// <param name="sqlite"></param>
        public void Create_t_sys_system(SqlLiteHelper sqlite)
        {
            // sys_var_id is the key. Down_t_sys_system uses insert or ignore, so a later run
            // leaves an existing setting's local value unchanged even when the server value
            // differs.
            String sSql = "create table t_sys_system (\r\n                                        sys_var_id varchar(20),\r\n                                        sys_var_value varchar(40),\r\n                                        constraint pk_t_sys_system primary key(sys_var_id) )";
            sqlite.ExecuteSql(sSql);
        }

        /// <summary>
        /// 创建系统分店参数SQL
        /// </summary>
        /// <param name="sqlite"></param>
        public void Create_t_sys_branch_option(SqlLiteHelper sqlite)
        {
            // var_id is the key, and there is no branch_no column. The file can therefore hold the
            // options of one branch only, namely those that Down_t_sys_branch_option was given.
            String sSql = "create table t_sys_branch_option (\r\n                                        var_id varchar(24),\r\n                                        var_value varchar(100),\r\n                                        constraint pk_t_sys_branch_option primary key(var_id) )";
            sqlite.ExecuteSql(sSql);
        }

        /// <summary>
        /// 系统参数SQL
        /// </summary>
        /// <param name="sqlite"></param>
        /// <param name="branch_no"></param>
        public void Down_t_sys_system(SqlLiteHelper sqlite, String branch_no)
        {
            StringBuilder sbInsert = new StringBuilder();
            // Only the key and the value are inserted, matching the two columns selected below.
            sbInsert.Append("insert or ignore into t_sys_system (sys_var_id,sys_var_value) ");
            sbInsert.Append("values (@sys_var_id,@sys_var_value)");
            StringBuilder sbSelect = new StringBuilder();
            // Settings with sys_ver_flag '3' are never sent to the terminal.
            sbSelect.AppendFormat("select sys_var_id,sys_var_value from t_sys_system where 1=1 and sys_ver_flag <> '3'");

            // The query has no parameters. Only the sys_ver_flag condition narrows the rows.
            DataTable dt = DBCommon.db.GetData(sbSelect.ToString());
            List<SqlLiteTranParam> ysSqlParam = new List<SqlLiteTranParam>();
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    SqlLiteTranParam param = new SqlLiteTranParam();
                    param.sql = sbInsert.ToString();
                    // Both values are bound as they come from the server. A NULL sys_var_value is
                    // stored as NULL, because the local table does not require it.
                    param.param = new SQLiteParameter[] { 
                        new SQLiteParameter("@sys_var_id",dr["sys_var_id"]),
                        new SQLiteParameter("@sys_var_value",dr["sys_var_value"])
                    };

                    ysSqlParam.Add(param);
                }

                sqlite.ExecuteSqlTran(ysSqlParam);
            }

            #region 释放资源

            sbSelect = null;
            sbInsert = null;
            if (ysSqlParam != null)
            {
                ysSqlParam.Clear();
                ysSqlParam = null;
            }
            if (dt != null)
            {
                dt.Dispose();
            }

            #endregion
        }

        /// <summary>
        /// 系统分店参数SQL
        /// </summary>
        /// <param name="sqlite"></param>
        /// <param name="branch_no"></param>
        public void Down_t_sys_branch_option(SqlLiteHelper sqlite, String branch_no)
        {
            StringBuilder sbInsert = new StringBuilder();
            sbInsert.Append("insert or ignore into t_sys_branch_option (var_id,var_value) ");
            sbInsert.Append("values (@var_id,@var_value)");

            StringBuilder sbSelect = new StringBuilder();
            // Only var_id and var_value are read. The branch serves only as the filter, because
            // the local table has no place to store it.
            sbSelect.Append("select var_id,var_value from t_sys_branch_option where 1=1 and branch_no = @branch_no");

            // branch_no is bound as @branch_no, and null is sent as "".
            DataTable dt = DBCommon.db.GetData(sbSelect.ToString(), new SqlParameter[] { new SqlParameter("@branch_no", branch_no ?? "") });
            List<SqlLiteTranParam> ysSqlParam = new List<SqlLiteTranParam>();
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    SqlLiteTranParam param = new SqlLiteTranParam();
                    param.sql = sbInsert.ToString();
                    param.param = new SQLiteParameter[] { 
                        new SQLiteParameter("@var_id",dr["var_id"]),
                        new SQLiteParameter("@var_value",dr["var_value"])
                    };

                    ysSqlParam.Add(param);
                }

                // These branch options are written in one ExecuteSqlTran call, and existing var_id
                // rows are kept as they are.
                sqlite.ExecuteSqlTran(ysSqlParam);
            }

            #region 释放资源

            sbInsert = null;
            if (ysSqlParam != null)
            {
                ysSqlParam.Clear();
                ysSqlParam = null;
            }
            if (dt != null)
            {
                dt.Dispose();
            }

            #endregion
        }

        /// <summary>
        /// 创建门店SQL
        /// </summary>
        /// <param name="sqlite"></param>
        public void Create_t_bd_branch_info(SqlLiteHelper sqlite)
        {
            // The key constraint name is in square brackets, which SQLite accepts as identifier
            // quoting. The table has no isviponly column. That flag is read on the server only, by
            // GetIsVipOnly.
            String sSql = "CREATE TABLE t_bd_branch_info(\r\n\t                            branch_no varchar(8) NOT NULL,\r\n\t                            branch_name varchar(30) NOT NULL,\r\n\t                            branch_man varchar(16) NULL,\r\n\t                            property varchar(1) NULL,\r\n\t                            branch_clsno varchar(6) NULL,\r\n\t                            address varchar(40) NULL,\r\n\t                            zip varchar(10) NULL,\r\n\t                            branch_email varchar(40) NULL,\r\n\t                            branch_tel varchar(18) NULL,\r\n\t                            branch_fax varchar(18) NULL,\r\n\t                            area numeric(10, 2) NULL,\r\n\t                            display_flag varchar(1) NOT NULL DEFAULT ('1'),\r\n\t                            trade_type varchar(1) NULL DEFAULT ('1'),\r\n\t                            account varchar(1) NULL DEFAULT ('0'),\r\n\t                            indep_bal varchar(1) NULL DEFAULT ('0'),\r\n\t                            dc_no varchar(8) NULL,\r\n\t                            com_date_up datetime NULL,\r\n\t                            com_date_down datetime NULL,\r\n\t                            com_oper_up varchar(6) NULL,\r\n\t                            com_oper_down varchar(6) NULL,\r\n\t                            pi_limited numeric(18, 2) NULL,\r\n\t                            dec_rate numeric(18, 4) NULL DEFAULT ((0)),\r\n\t                            price_ratio numeric(18, 4) NULL,\r\n\t                            price_option varchar(1) NULL,\r\n\t                            vip_flag varchar(1) NULL,\r\n\t                            vip_quota numeric(16, 4) NULL,\r\n\t                            vip_type varchar(1) NULL DEFAULT ('0'),\r\n\t                            acc_flag varchar(1) NULL DEFAULT ('0'),\r\n\t                            query_local_flag varchar(1) NULL DEFAULT ('0'),\r\n\t                            operator_flag varchar(1) NULL DEFAULT ('0'),\r\n\t                            zbtg_flag varchar(1) NULL DEFAULT ('0'),\r\n\t                            com_init varchar(1) NULL DEFAULT ('0'),\r\n\t                            init_date datetime NULL,\r\n\t                            com_grant varchar(1) NULL DEFAULT ('1'),\r\n\t                            sysBranch_no varchar(4) NULL,\r\n\t                            branch_up varchar(8) NULL,\r\n                             CONSTRAINT [PK_T_BD_BRANCH_INFO] PRIMARY KEY (branch_no)\r\n                            ) ";
            sqlite.ExecuteSql(sSql);
        }

        /// <summary>
        /// 门店SQL
        /// </summary>
        /// <param name="sqlite"></param>
        /// <param name="branch_no"></param>
        public void Down_t_bd_branch_info(SqlLiteHelper sqlite, String branch_no)
        {
            StringBuilder sbInsert = new StringBuilder();
            // The insert names all 36 columns of the local table, so no DEFAULT ever takes effect.
            // A NULL branch_name or display_flag from the server breaks NOT NULL, and insert or
            // ignore skips that branch row.
            sbInsert.Append("insert or ignore into t_bd_branch_info(branch_no,branch_name,branch_man,property,branch_clsno,address,zip,branch_email,branch_tel,branch_fax,area,display_flag,");
            sbInsert.Append("trade_type,account,indep_bal,dc_no,com_date_up,com_date_down,com_oper_up,com_oper_down,pi_limited,dec_rate,price_ratio,price_option,vip_flag,vip_quota,vip_type,");
            sbInsert.Append("acc_flag,query_local_flag,operator_flag,zbtg_flag,com_init,init_date,com_grant,sysBranch_no,branch_up) ");
            sbInsert.Append("values (@branch_no,@branch_name,@branch_man,@property,@branch_clsno,@address,@zip,@branch_email,@branch_tel,@branch_fax,@area,@display_flag,");
            sbInsert.Append("@trade_type,@account,@indep_bal,@dc_no,@com_date_up,@com_date_down,@com_oper_up,@com_oper_down,@pi_limited,@dec_rate,@price_ratio,@price_option,@vip_flag,@vip_quota,@vip_type,");
            sbInsert.Append("@acc_flag,@query_local_flag,@operator_flag,@zbtg_flag,@com_init,@init_date,@com_grant,@sysBranch_no,@branch_up) ");


            StringBuilder sbSelect = new StringBuilder();
            // Every branch on the server is downloaded, not only the requesting one.
            sbSelect.Append("select * from t_bd_branch_info a where 1=1 ");
            DataTable dt = DBCommon.db.GetData(sbSelect.ToString());
            List<SqlLiteTranParam> ysSqlParam = new List<SqlLiteTranParam>();
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    SqlLiteTranParam param = new SqlLiteTranParam();
                    param.sql = sbInsert.ToString();
                    // Date columns such as com_date_up and init_date are passed as the DataRow
                    // holds them. No TryDateTime conversion is applied here, unlike in
                    // Down_t_rm_plan_master.
                    param.param = new SQLiteParameter[] { 
                        new SQLiteParameter("@branch_no",dr["branch_no"]),
                        new SQLiteParameter("@branch_name",dr["branch_name"]),
                        new SQLiteParameter("@branch_man",dr["branch_man"]),
                        new SQLiteParameter("@property",dr["property"]),
                        new SQLiteParameter("@branch_clsno",dr["branch_clsno"]),
                        new SQLiteParameter("@address",dr["address"]),
                        new SQLiteParameter("@zip",dr["zip"]),
                        new SQLiteParameter("@branch_email",dr["branch_email"]),
                        new SQLiteParameter("@branch_tel",dr["branch_tel"]),
                        new SQLiteParameter("@branch_fax",dr["branch_fax"]),
                        new SQLiteParameter("@area",dr["area"]),
                        new SQLiteParameter("@display_flag",dr["display_flag"]),
                        new SQLiteParameter("@trade_type",dr["trade_type"]),
                        new SQLiteParameter("@account",dr["account"]),
                        new SQLiteParameter("@indep_bal",dr["indep_bal"]),
                        new SQLiteParameter("@dc_no",dr["dc_no"]),
                        new SQLiteParameter("@com_date_up",dr["com_date_up"]),
                        new SQLiteParameter("@com_date_down",dr["com_date_down"]),
                        new SQLiteParameter("@com_oper_up",dr["com_oper_up"]),
                        new SQLiteParameter("@com_oper_down",dr["com_oper_down"]),
                        new SQLiteParameter("@pi_limited",dr["pi_limited"]),
                        new SQLiteParameter("@dec_rate",dr["dec_rate"]),
                        new SQLiteParameter("@price_ratio",dr["price_ratio"]),
                        new SQLiteParameter("@price_option",dr["price_option"]),
                        new SQLiteParameter("@vip_flag",dr["vip_flag"]),
                        new SQLiteParameter("@vip_quota",dr["vip_quota"]),
                        new SQLiteParameter("@vip_type",dr["vip_type"]),
                        new SQLiteParameter("@acc_flag",dr["acc_flag"]),
                        new SQLiteParameter("@query_local_flag",dr["query_local_flag"]),
                        new SQLiteParameter("@operator_flag",dr["operator_flag"]),
                        new SQLiteParameter("@zbtg_flag",dr["zbtg_flag"]),
                        new SQLiteParameter("@com_init",dr["com_init"]),
                        new SQLiteParameter("@init_date",dr["init_date"]),
                        new SQLiteParameter("@com_grant",dr["com_grant"]),
                        new SQLiteParameter("@sysBranch_no",dr["sysBranch_no"]),
                        new SQLiteParameter("@branch_up",dr["branch_up"])
                    };

                    ysSqlParam.Add(param);
                }
                // All branch rows are written in one call.
                sqlite.ExecuteSqlTran(ysSqlParam);
            }

            #region 释放资源

            if (ysSqlParam != null)
            {
                ysSqlParam.Clear();
                ysSqlParam = null;
            }
            if (dt != null)
            {
                dt.Dispose();
            }
            sbSelect = null;
            sbInsert = null;

            #endregion
        }

        /// <summary>
        /// 商品大类SQL
        /// </summary>
        /// <param name="sqlite"></param>
        public void Create_t_bd_item_cls(SqlLiteHelper sqlite)
        {
            // item_clsno is the key, so a class number the server repeats is stored once. The
            // return_rate and comp_rate defaults apply only when omitted, and Down_t_bd_item_cls
            // always supplies both.
            String sSql = "create table t_bd_item_cls(\r\n                                   item_clsno varchar(12),\r\n                                   item_clsname nvarchar(20), \r\n                                   item_flag varchar(1),\r\n                                   cls_parent varchar(12),\r\n                                   display_flag varchar(1),\r\n                                   return_rate numeric(5,4) default(0.00),\r\n                                   comp_rate numeric(16,4) default(1.00),\r\n                                   constraint pk_t_bd_item_cls primary key(item_clsno)\r\n                                   )";
            sqlite.ExecuteSql(sSql);
        }

        /// <summary>
        /// 创建商品品牌
        /// </summary>
        /// <param name="sqlite"></param>
        public void Create_t_bd_item_brand(SqlLiteHelper sqlite)
        {
            // There is no key, and every column is nullable. Insert or ignore has nothing to
            // conflict with, so each run of Down_t_bd_item_brand appends every brand again.
            String sSql = "CREATE TABLE t_bd_item_brand(\r\n\t                        item_brand varchar(6) null,\r\n\t                        item_brandname nvarchar(50) null,\r\n\t                        item_flag varchar(1) null,\r\n\t                        brand_parent varchar(6) null,\r\n\t                        display_flag varchar(1) null,\r\n\t                        return_rate numeric(5, 4) null,\r\n\t                        comp_rate numeric(16, 4) null,\r\n\t                        trans_flag varchar(1) null\r\n                              ) ";
            sqlite.ExecuteSql(sSql);
        }

        /// <summary>
        /// 商品大类SQL
        /// </summary>
        /// <param name="sqlite"></param>
        /// <param name="branch_no"></param>
        public void Down_t_bd_item_cls(SqlLiteHelper sqlite, String branch_no)
        {
            StringBuilder sbSelect = new StringBuilder();
            // Every class is read, and the branch_no argument does not narrow it.
            sbSelect.Append("select * from t_bd_item_cls a where 1=1 ");

            StringBuilder sbInsert = new StringBuilder();
            // All seven columns are named. Server NULLs in return_rate and comp_rate therefore
            // stay NULL instead of taking 0.00 and 1.00.
            sbInsert.Append("insert or ignore into t_bd_item_cls (item_clsno ,item_clsname ,item_flag ,cls_parent ,display_flag ,return_rate ,comp_rate) ");
            sbInsert.Append("values ( @item_clsno ,@item_clsname ,@item_flag ,@cls_parent ,@display_flag ,@return_rate ,@comp_rate )");

            DataTable dt = DBCommon.db.GetData(sbSelect.ToString());
            List<SqlLiteTranParam> ysSqlParam = new List<SqlLiteTranParam>();
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    SqlLiteTranParam param = new SqlLiteTranParam();
                    param.sql = sbInsert.ToString();
                    param.param = new SQLiteParameter[] { 
                        new SQLiteParameter("@item_clsno",dr["item_clsno"]),
                        new SQLiteParameter("@item_clsname",dr["item_clsname"]),
                        new SQLiteParameter("@item_flag",dr["item_flag"]),
                        new SQLiteParameter("@cls_parent",dr["cls_parent"]),
                        new SQLiteParameter("@display_flag",dr["display_flag"]),
                        new SQLiteParameter("@return_rate",dr["return_rate"]),
                        new SQLiteParameter("@comp_rate",dr["comp_rate"])};

                    ysSqlParam.Add(param);
                }
                sqlite.ExecuteSqlTran(ysSqlParam);
            }

            #region 释放资源

            if (ysSqlParam != null)
            {
                ysSqlParam.Clear();
                ysSqlParam = null;
            }
            if (dt != null)
            {
                dt.Dispose();
            }
            sbSelect = null;
            sbInsert = null;

            #endregion
        }

        /// <summary>
        /// 商品品牌
        /// </summary>
        /// <param name="sqlite"></param>
        /// <param name="branch_no"></param>
        public void Down_t_bd_item_brand(SqlLiteHelper sqlite, String branch_no)
        {
            StringBuilder sbSelect = new StringBuilder();
            // All brand columns are read, but only item_brand and item_brandname are bound below.
            sbSelect.Append("select * from t_bd_item_brand ");

            StringBuilder sbInsert = new StringBuilder();
            // Only brand and name are copied. The other brand columns stay NULL, because the local
            // table declares no defaults.
            sbInsert.Append("insert or ignore into t_bd_item_brand (item_brand ,item_brandname) ");
            sbInsert.Append("values ( @item_brand ,@item_brandname)");

            // This query has no parameters, so GetData is called with the text alone.
            DataTable dt = DBCommon.db.GetData(sbSelect.ToString());
            List<SqlLiteTranParam> ysSqlParam = new List<SqlLiteTranParam>();
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    SqlLiteTranParam param = new SqlLiteTranParam();
                    param.sql = sbInsert.ToString();
                    // Only two parameters are built, matching the two placeholders of the brand
                    // insert.
                    param.param = new SQLiteParameter[] { 
                        new SQLiteParameter("@item_brand",dr["item_brand"]),
                        new SQLiteParameter("@item_brandname",dr["item_brandname"])};

                    ysSqlParam.Add(param);
                }
                sqlite.ExecuteSqlTran(ysSqlParam);
            }

            #region 释放资源

            if (ysSqlParam != null)
            {
                ysSqlParam.Clear();
                ysSqlParam = null;
            }
            if (dt != null)
            {
                dt.Dispose();
            }
            sbSelect = null;
            sbInsert = null;

            #endregion
        }

        /// <summary>
        /// 创建商品资料
        /// </summary>
        /// <param name="sqlite"></param>
        public void Create_t_bd_item_info(SqlLiteHelper sqlite)
        {
            // item_no is the key. price, base_price, combine_sta and status are NOT NULL with
            // defaults, but the download names them, so a server NULL there makes insert or ignore
            // skip the item instead of taking the default.
            String sSql = "CREATE TABLE t_bd_item_info(\r\n                            item_no varchar(40) NOT NULL,\r\n                            item_subno varchar(30) NOT NULL DEFAULT (0),\r\n                            item_name varchar(60) NULL,\r\n                            item_subname varchar(60) NULL,\r\n                            item_clsno varchar(20),\r\n                            item_brand varchar(20),\r\n                            item_brandname varchar(20) NULL,\r\n                            unit_no varchar(4) NULL,\r\n                            item_size varchar(20) NULL,\r\n                            price numeric(16, 4) NOT NULL DEFAULT (0),\r\n                            base_price numeric(16, 4) NOT NULL DEFAULT (0),\r\n                            sale_price numeric(16, 4) NULL DEFAULT (0),\r\n                            vip_price numeric(16, 4) NULL DEFAULT (0),\r\n                            combine_sta varchar(1) NOT NULL DEFAULT (0),\r\n                            measure_flag varchar(1) NULL,\r\n                            status varchar(1) NOT NULL DEFAULT (1),\r\n                            sale_flag varchar(1) NULL DEFAULT (0),\r\n                            display_flag varchar(1) NULL DEFAULT (1),\r\n                            po_cycle smallint NULL DEFAULT (0),\r\n                            so_cycle smallint NULL DEFAULT (0),\r\n                            automin_flag varchar(1) NULL DEFAULT (1),\r\n                            en_gift varchar(1) NULL DEFAULT (0),\r\n                            change_price varchar(1) NULL DEFAULT (0),\r\n                            en_dis varchar(1) NULL DEFAULT (0),\r\n                            branch_price varchar(1) NULL DEFAULT (0),\r\n                            item_com varchar(1) NULL DEFAULT (0),\r\n                            purchase_tax numeric(4, 2) NULL DEFAULT (0.17),\r\n                            sale_tax numeric(4, 2) NULL DEFAULT (0.17),\r\n                            purchase_spec numeric(8, 2) NULL DEFAULT (1),\r\n                            shipment_spec numeric(8, 2) NULL DEFAULT (1),\r\n                            item_supcust varchar(60) NULL,\r\n                            main_supcust varchar(8) NULL DEFAULT (0),\r\n                            item_sup_flag varchar(1) NULL,\r\n                            sup_rate numeric(16, 4) NULL,\r\n                            item_stock varchar(1) NULL DEFAULT (0),\r\n                            build_date datetime NULL,\r\n                            abc varchar(1),\r\n                            item_rem varchar(10) NULL,\r\n                            sale_min_price numeric(16, 4) NULL DEFAULT (0),\r\n                            vip_acc_flag varchar(1) NULL,\r\n                            vip_acc_num numeric(16, 4) NULL,\r\n                            dpfm_type varchar(1) NULL DEFAULT (0),\r\n                            return_rate numeric(16, 4) NULL,\r\n                            scheme_price numeric(16, 4) NULL DEFAULT (0),\r\n                            vip_price2 numeric(16, 4) NULL,\r\n                            vip_price3 numeric(16, 4) NULL,\r\n                            vip_price4 numeric(16, 4) NULL,\r\n                            vip_price5 numeric(16, 4) NULL,\r\n                            valid_days numeric(16, 4) NULL,\r\n                            product_area varchar(18) NULL,\r\n                            memo varchar(200) NULL,\r\n                            base_price1 numeric(16, 4) NULL,\r\n                            base_price2 numeric(16, 4) NULL,\r\n                            base_price3 numeric(16, 4) NULL,\r\n                            base_price4 numeric(16, 4) NULL,\r\n                            base_price5 numeric(16, 4) NULL,\r\n                            base_price6 numeric(16, 4) NULL,\r\n                            base_price7 numeric(16, 4) NULL,\r\n                            base_price8 numeric(16, 4) NULL,\r\n                            base_sn_flag varchar(1) NULL DEFAULT (0),\r\n                            stock_type varchar(40) NULL,                            \r\n                            CONSTRAINT PK_T_BD_ITEM_INFO PRIMARY KEY (item_no)\r\n                            ) ";
            if (version == "eShop5")
            {
                // The eShop5 layout adds not_sale_days and pro_code1 to pro_code6.
                // Down_t_bd_item_info fills the six pro_code columns but not not_sale_days, which
                // therefore stays NULL on downloaded items.
                sSql = "CREATE TABLE t_bd_item_info(\r\n                            item_no varchar(40) NOT NULL,\r\n                            item_subno varchar(30) NOT NULL DEFAULT (0),\r\n                            item_name varchar(60) NULL,\r\n                            item_subname varchar(60) NULL,\r\n                            item_clsno varchar(20),\r\n                            item_brand varchar(20),\r\n                            item_brandname varchar(20) NULL,\r\n                            unit_no varchar(4) NULL,\r\n                            item_size varchar(20) NULL,\r\n                            price numeric(16, 4) NOT NULL DEFAULT (0),\r\n                            base_price numeric(16, 4) NOT NULL DEFAULT (0),\r\n                            sale_price numeric(16, 4) NULL DEFAULT (0),\r\n                            vip_price numeric(16, 4) NULL DEFAULT (0),\r\n                            combine_sta varchar(1) NOT NULL DEFAULT (0),\r\n                            measure_flag varchar(1) NULL,\r\n                            status varchar(1) NOT NULL DEFAULT (1),\r\n                            sale_flag varchar(1) NULL DEFAULT (0),\r\n                            display_flag varchar(1) NULL DEFAULT (1),\r\n                            po_cycle smallint NULL DEFAULT (0),\r\n                            so_cycle smallint NULL DEFAULT (0),\r\n                            automin_flag varchar(1) NULL DEFAULT (1),\r\n                            en_gift varchar(1) NULL DEFAULT (0),\r\n                            change_price varchar(1) NULL DEFAULT (0),\r\n                            en_dis varchar(1) NULL DEFAULT (0),\r\n                            branch_price varchar(1) NULL DEFAULT (0),\r\n                            item_com varchar(1) NULL DEFAULT (0),\r\n                            purchase_tax numeric(4, 2) NULL DEFAULT (0.17),\r\n                            sale_tax numeric(4, 2) NULL DEFAULT (0.17),\r\n                            purchase_spec numeric(8, 2) NULL DEFAULT (1),\r\n                            shipment_spec numeric(8, 2) NULL DEFAULT (1),\r\n                            item_supcust varchar(60) NULL,\r\n                            main_supcust varchar(8) NULL DEFAULT (0),\r\n                            item_sup_flag varchar(1) NULL,\r\n                            sup_rate numeric(16, 4) NULL,\r\n                            item_stock varchar(1) NULL DEFAULT (0),\r\n                            build_date datetime NULL,\r\n                            abc varchar(1),\r\n                            item_rem varchar(10) NULL,\r\n                            sale_min_price numeric(16, 4) NULL DEFAULT (0),\r\n                            vip_acc_flag varchar(1) NULL,\r\n                            vip_acc_num numeric(16, 4) NULL,\r\n                            dpfm_type varchar(1) NULL DEFAULT (0),\r\n                            return_rate numeric(16, 4) NULL,\r\n                            scheme_price numeric(16, 4) NULL DEFAULT (0),\r\n                            vip_price2 numeric(16, 4) NULL,\r\n                            vip_price3 numeric(16, 4) NULL,\r\n                            vip_price4 numeric(16, 4) NULL,\r\n                            vip_price5 numeric(16, 4) NULL,\r\n                            valid_days numeric(16, 4) NULL,\r\n                            product_area varchar(18) NULL,\r\n                            memo varchar(200) NULL,\r\n                            base_price1 numeric(16, 4) NULL,\r\n                            base_price2 numeric(16, 4) NULL,\r\n                            base_price3 numeric(16, 4) NULL,\r\n                            base_price4 numeric(16, 4) NULL,\r\n                            base_price5 numeric(16, 4) NULL,\r\n                            base_price6 numeric(16, 4) NULL,\r\n                            base_price7 numeric(16, 4) NULL,\r\n                            base_price8 numeric(16, 4) NULL,\r\n                            base_sn_flag varchar(1) NULL DEFAULT (0),\r\n                            stock_type varchar(40) NULL,\r\n                            not_sale_days smallint null,\r\n                            pro_code1 varchar(6) NULL,\r\n                            pro_code2 varchar(6) NULL,\r\n                            pro_code3 varchar(6) NULL,\r\n                            pro_code4 varchar(6) NULL,\r\n                            pro_code5 varchar(6) NULL,\r\n                            pro_code6 varchar(6) NULL,\r\n                            CONSTRAINT PK_T_BD_ITEM_INFO PRIMARY KEY (item_no)\r\n                            ) ";
            }
            sqlite.ExecuteSql(sSql);
        }

        /// <summary>
        /// 创建POS机本地商品修改流水单
        /// </summary>
        /// <param name="sqlite"></param>
        public void Create_t_bd_item_update_flow(SqlLiteHelper sqlite)
        {
            // flow_no is an autoincrement rowid assigned locally. The download never supplies it,
            // so no insert can clash on the key, and each run adds every selected row again. flag
            // and type default to '1' only when an insert leaves them out.
            String sSql = "CREATE TABLE t_bd_item_update_flow(\r\n\t                                    flow_no integer primary key autoincrement,\r\n\t                                    old_itemno varchar(40) NULL,\r\n\t                                    new_itemno varchar(40) NULL,\r\n\t                                    item_name varchar(60) NULL,\r\n\t                                    oper_date datetime NULL,\r\n\t                                    oper_id varchar(6) NULL,\r\n\t                                    flag varchar(1) NOT NULL DEFAULT ('1'),\r\n\t                                    type varchar(1) NOT NULL DEFAULT ('1'),\r\n\t                                    memo varchar(20) NULL )";
            sqlite.ExecuteSql(sSql);
        }

        /// <summary>
        /// POS机本地商品修改流水单SQL
        /// </summary>
        /// <param name="sqlite"></param>
        /// <param name="branch_no"></param>
        public void Down_t_bd_item_update_flow(SqlLiteHelper sqlite, String branch_no)
        {
            // Only flow rows with com_flag '1' are sent. The local flow_no is autoincrement, so
            // the server flow number is not kept.
            String strSelect = "select * from t_bd_item_update_flow where com_flag='1' ";

            StringBuilder sbInsert = new StringBuilder();
            // flag and type are supplied from the server row. A NULL in either breaks NOT NULL,
            // and insert or ignore skips that flow row.
            sbInsert.Append("insert or ignore into t_bd_item_update_flow (old_itemno,new_itemno,item_name,oper_date,oper_id,flag,type,memo) ");
            sbInsert.Append(" values(@old_itemno,@new_itemno,@item_name,@oper_date,@oper_id,@flag,@type,@memo)");

            // The text has no parameters and no branch condition. Only com_flag narrows the rows.
            DataTable dt = DBCommon.db.GetData(strSelect);
            List<SqlLiteTranParam> ysSqlParam = new List<SqlLiteTranParam>();
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    SqlLiteTranParam param = new SqlLiteTranParam();
                    param.sql = sbInsert.ToString();
                    // Eight parameters are built per row, one for each placeholder. The server's
                    // own flow number is not read.
                    param.param = new SQLiteParameter[] { 
                            new SQLiteParameter("@old_itemno",dr["old_itemno"]),
                            new SQLiteParameter("@new_itemno",dr["new_itemno"]),
                            new SQLiteParameter("@item_name",dr["item_name"]),
                            new SQLiteParameter("@oper_date",dr["oper_date"]),
                            new SQLiteParameter("@oper_id",dr["oper_id"]),
                            new SQLiteParameter("@flag",dr["flag"]),
                            new SQLiteParameter("@type",dr["type"]),
                            new SQLiteParameter("@memo",dr["memo"])};

                    ysSqlParam.Add(param);
                }

                sqlite.ExecuteSqlTran(ysSqlParam);
            }

            #region 释放资源

            sbInsert = null;
            if (ysSqlParam != null)
            {
                ysSqlParam.Clear();
                ysSqlParam = null;
            }
            if (dt != null)
            {
                dt.Dispose();
            }

            #endregion
        }

        /// <summary>
        /// 商品资料
        /// </summary>
        /// <param name="sqlite"></param>
        /// <param name="branch_no"></param>
        public void Down_t_bd_item_info(SqlLiteHelper sqlite, String branch_no)
        {
            StringBuilder sbSelect = new StringBuilder();
            sbSelect.Append("select * from t_bd_item_info a where 1=1 ");

            StringBuilder sbInsert = new StringBuilder();
            // The eShop5 list adds the six pro_code columns after stock_type. The two parameter
            // arrays in the row loop follow the same version choice.
            if (version == "eShop5")
            {
                sbInsert.Append("insert or ignore into t_bd_item_info (item_no,item_subno,item_name,item_subname,item_clsno,item_brand,item_brandname,unit_no,item_size,price,base_price,sale_price,");
                sbInsert.Append("vip_price,combine_sta,measure_flag,status,sale_flag,display_flag,po_cycle,so_cycle,automin_flag,en_gift,change_price,en_dis,branch_price,item_com,");
                sbInsert.Append("purchase_tax,sale_tax,purchase_spec,shipment_spec,item_supcust,main_supcust,item_sup_flag,sup_rate,item_stock,build_date,abc,item_rem,sale_min_price,");
                sbInsert.Append("vip_acc_flag,vip_acc_num,dpfm_type,return_rate,scheme_price,vip_price2,vip_price3,vip_price4,vip_price5,valid_days,");
                sbInsert.Append("product_area,memo,base_price1,base_price2,base_price3,base_price4,base_price5,base_price6,base_price7,base_price8,base_sn_flag,stock_type,");
                sbInsert.Append("pro_code1,pro_code2,pro_code3,pro_code4,pro_code5,pro_code6 )");
                sbInsert.Append(" values(@item_no,@item_subno,@item_name,@item_subname,@item_clsno,@item_brand,@item_brandname,@unit_no,@item_size,@price,@base_price,@sale_price,");
                sbInsert.Append("@vip_price,@combine_sta,@measure_flag,@status,@sale_flag,@display_flag,@po_cycle,@so_cycle,@automin_flag,@en_gift,@change_price,@en_dis,@branch_price,@item_com,");
                sbInsert.Append("@purchase_tax,@sale_tax,@purchase_spec,@shipment_spec,@item_supcust,@main_supcust,@item_sup_flag,@sup_rate,@item_stock,@build_date,@abc,@item_rem,@sale_min_price,");
                sbInsert.Append("@vip_acc_flag,@vip_acc_num,@dpfm_type,@return_rate,@scheme_price,@vip_price2,@vip_price3,@vip_price4,@vip_price5,@valid_days,");
                sbInsert.Append("@product_area,@memo,@base_price1,@base_price2,@base_price3,@base_price4,@base_price5,@base_price6,@base_price7,@base_price8,@base_sn_flag,@stock_type,");
                sbInsert.Append("@pro_code1,@pro_code2,@pro_code3,@pro_code4,@pro_code5,@pro_code6 )");
            }
            else
            {
                // The base list ends at stock_type and matches the parameter array in the else
                // branch below.
                sbInsert.Append("insert or ignore into t_bd_item_info (item_no,item_subno,item_name,item_subname,item_clsno,item_brand,item_brandname,unit_no,item_size,price,base_price,sale_price,");
                sbInsert.Append("vip_price,combine_sta,measure_flag,status,sale_flag,display_flag,po_cycle,so_cycle,automin_flag,en_gift,change_price,en_dis,branch_price,item_com,");
                sbInsert.Append("purchase_tax,sale_tax,purchase_spec,shipment_spec,item_supcust,main_supcust,item_sup_flag,sup_rate,item_stock,build_date,abc,item_rem,sale_min_price,");
                sbInsert.Append("vip_acc_flag,vip_acc_num,dpfm_type,return_rate,scheme_price,vip_price2,vip_price3,vip_price4,vip_price5,valid_days,");
                sbInsert.Append("product_area,memo,base_price1,base_price2,base_price3,base_price4,base_price5,base_price6,base_price7,base_price8,base_sn_flag,stock_type )");
                sbInsert.Append(" values(@item_no,@item_subno,@item_name,@item_subname,@item_clsno,@item_brand,@item_brandname,@unit_no,@item_size,@price,@base_price,@sale_price,");
                sbInsert.Append("@vip_price,@combine_sta,@measure_flag,@status,@sale_flag,@display_flag,@po_cycle,@so_cycle,@automin_flag,@en_gift,@change_price,@en_dis,@branch_price,@item_com,");
                sbInsert.Append("@purchase_tax,@sale_tax,@purchase_spec,@shipment_spec,@item_supcust,@main_supcust,@item_sup_flag,@sup_rate,@item_stock,@build_date,@abc,@item_rem,@sale_min_price,");
                sbInsert.Append("@vip_acc_flag,@vip_acc_num,@dpfm_type,@return_rate,@scheme_price,@vip_price2,@vip_price3,@vip_price4,@vip_price5,@valid_days,");
                sbInsert.Append("@product_area,@memo,@base_price1,@base_price2,@base_price3,@base_price4,@base_price5,@base_price6,@base_price7,@base_price8,@base_sn_flag,@stock_type )");
            }

            // The row count is read once before paging. Rows added or removed on the server during
            // the download are not seen by the page count.
            int totalRecord = SIString.TryInt(DBCommon.db.GetSingle("select count(*) from t_bd_item_info"));
            // Pages of 100000 rows are read from the server, while the SQLite side is written
            // every 50000 statements, so one full page normally yields two writes.
            int pageSize = 100000;
            // This is a zero-based page index. Page n asks for ROW_NUMBER ids above n * pageSize.
            int currentIndex = 0;
            // Ceiling division of totalRecord by pageSize. 250000 rows give 3 pages, 200000 rows
            // give 2, and an empty table gives 0, so the loop never runs.
            int totalPage = totalRecord % pageSize == 0 ? totalRecord / pageSize : (totalRecord / pageSize) + 1;
            // {0} is the number of rows already read and {1} is the page size; string.Format fills
            // both as numbers. For the second page the text reads SELECT top 100000 item.* FROM
            // (...) AS item WHERE item.id>100000 ORDER BY item.id. Each row carries an extra id
            // column, which the mapping ignores because it reads columns by name.
            string strCmdFormat = "SELECT top {1} item.* FROM"
                                                + " (SELECT ROW_NUMBER() OVER(ORDER BY item_no) AS id,* FROM t_bd_item_info) AS item"
                                                + " WHERE item.id>{0} ORDER BY item.id";

            // dt is reassigned for each page, and after the loop it holds the last page read.
            DataTable dt = null;
            // One list is shared across pages, so the 50000 threshold counts statements over the
            // whole download, not per page.
            List<SqlLiteTranParam> ysSqlParam = new List<SqlLiteTranParam>();
            // Pages are fetched from SQL Server by ROW_NUMBER over item_no. With 250000 items and
            // pageSize 100000, totalPage is 3, and the pages ask for id>0, id>100000 and
            // id>200000. ROW_NUMBER starts at 1, so the pages follow row order and do not
            // overlap.
            while (currentIndex < totalPage) //分页读取商品资料
            {
                // Each page is a fresh query, and ROW_NUMBER is computed again each time. Pages
                // line up only while the set of item_no values stays the same between calls.
                dt = DBCommon.db.GetData(string.Format(strCmdFormat, currentIndex * pageSize, pageSize));
                // A page may come back null or empty. The page index still advances, so the loop
                // always ends after totalPage queries.
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        SqlLiteTranParam param = new SqlLiteTranParam();
                        param.sql = sbInsert.ToString();
                        // The branch chosen here must match the insert text chosen above. Both
                        // read the same version field, so they always agree.
                        if (version == "eShop5")
                        {
                            // Only valid_days passes through SIString.TryDec. Every other value
                            // goes in as read, so a DBNull becomes NULL. In this branch the server
                            // result must contain pro_code1 to pro_code6, or the DataRow indexer
                            // throws.
                            param.param = new SQLiteParameter[] { 
                            new SQLiteParameter("@item_no",dr["item_no"]),
                            new SQLiteParameter("@item_subno",dr["item_subno"]),
                            new SQLiteParameter("@item_name",dr["item_name"]),
                            new SQLiteParameter("@item_subname",dr["item_subname"]),
                            new SQLiteParameter("@item_clsno",dr["item_clsno"]),
                            new SQLiteParameter("@item_brand",dr["item_brand"]),
                            new SQLiteParameter("@item_brandname",dr["item_brandname"]),
                            new SQLiteParameter("@unit_no",dr["unit_no"]),
                            new SQLiteParameter("@item_size",dr["item_size"]),
                            new SQLiteParameter("@price",dr["price"]),
                            new SQLiteParameter("@base_price",dr["base_price"]),
                            new SQLiteParameter("@sale_price",dr["sale_price"]),
                            new SQLiteParameter("@vip_price",dr["vip_price"]),
                            new SQLiteParameter("@combine_sta",dr["combine_sta"]),
                            new SQLiteParameter("@measure_flag",dr["measure_flag"]),
                            new SQLiteParameter("@status",dr["status"]),
                            new SQLiteParameter("@sale_flag",dr["sale_flag"]),
                            new SQLiteParameter("@display_flag",dr["display_flag"]),
                            new SQLiteParameter("@po_cycle",dr["po_cycle"]),
                            new SQLiteParameter("@so_cycle",dr["so_cycle"]),
                            new SQLiteParameter("@automin_flag",dr["automin_flag"]),
                            new SQLiteParameter("@en_gift",dr["en_gift"]),
                            new SQLiteParameter("@change_price",dr["change_price"]),
                            new SQLiteParameter("@en_dis",dr["en_dis"]),
                            new SQLiteParameter("@branch_price",dr["branch_price"]),
                            new SQLiteParameter("@item_com",dr["item_com"]),
                            new SQLiteParameter("@purchase_tax",dr["purchase_tax"]),
                            new SQLiteParameter("@sale_tax",dr["sale_tax"]),
                            new SQLiteParameter("@purchase_spec",dr["purchase_spec"]),
                            new SQLiteParameter("@shipment_spec",dr["shipment_spec"]),
                            new SQLiteParameter("@item_supcust",dr["item_supcust"]),
                            new SQLiteParameter("@main_supcust",dr["main_supcust"]),
                            new SQLiteParameter("@item_sup_flag",dr["item_sup_flag"]),
                            new SQLiteParameter("@sup_rate",dr["sup_rate"]),
                            new SQLiteParameter("@item_stock",dr["item_stock"]),
                            new SQLiteParameter("@build_date",dr["build_date"]),
                            new SQLiteParameter("@abc",dr["abc"]),
                            new SQLiteParameter("@item_rem",dr["item_rem"]),
                            new SQLiteParameter("@sale_min_price",dr["sale_min_price"]),
                            new SQLiteParameter("@vip_acc_flag",dr["vip_acc_flag"]),
                            new SQLiteParameter("@vip_acc_num",dr["vip_acc_num"]),
                            new SQLiteParameter("@dpfm_type",dr["dpfm_type"]),
                            new SQLiteParameter("@return_rate",dr["return_rate"]),
                            new SQLiteParameter("@scheme_price",dr["scheme_price"]),
                            new SQLiteParameter("@vip_price2",dr["vip_price2"]),
                            new SQLiteParameter("@vip_price3",dr["vip_price3"]),
                            new SQLiteParameter("@vip_price4",dr["vip_price4"]),
                            new SQLiteParameter("@vip_price5",dr["vip_price5"]),
                            new SQLiteParameter("@valid_days",SIString.TryDec(dr["valid_days"])),
                            new SQLiteParameter("@product_area",dr["product_area"]),
                            new SQLiteParameter("@memo",dr["memo"]),
                            new SQLiteParameter("@base_price1",dr["base_price1"]),
                            new SQLiteParameter("@base_price2",dr["base_price2"]),
                            new SQLiteParameter("@base_price3",dr["base_price3"]),
                            new SQLiteParameter("@base_price4",dr["base_price4"]),
                            new SQLiteParameter("@base_price5",dr["base_price5"]),
                            new SQLiteParameter("@base_price6",dr["base_price6"]),
                            new SQLiteParameter("@base_price7",dr["base_price7"]),
                            new SQLiteParameter("@base_price8",dr["base_price8"]),
                            new SQLiteParameter("@base_sn_flag",dr["base_sn_flag"]),
                            new SQLiteParameter("@stock_type",dr["stock_type"]),
                            new SQLiteParameter("@pro_code1",dr["pro_code1"]),
                            new SQLiteParameter("@pro_code2",dr["pro_code2"]),
                            new SQLiteParameter("@pro_code3",dr["pro_code3"]),
                            new SQLiteParameter("@pro_code4",dr["pro_code4"]),
                            new SQLiteParameter("@pro_code5",dr["pro_code5"]),
                            new SQLiteParameter("@pro_code6",dr["pro_code6"])
                        };
                        }
                        else
                        {
                            // This is the same mapping without the pro_code columns, and
                            // valid_days is again converted with TryDec.
                            param.param = new SQLiteParameter[] { 
                            new SQLiteParameter("@item_no",dr["item_no"]),
                            new SQLiteParameter("@item_subno",dr["item_subno"]),
                            new SQLiteParameter("@item_name",dr["item_name"]),
                            new SQLiteParameter("@item_subname",dr["item_subname"]),
                            new SQLiteParameter("@item_clsno",dr["item_clsno"]),
                            new SQLiteParameter("@item_brand",dr["item_brand"]),
                            new SQLiteParameter("@item_brandname",dr["item_brandname"]),
                            new SQLiteParameter("@unit_no",dr["unit_no"]),
                            new SQLiteParameter("@item_size",dr["item_size"]),
                            new SQLiteParameter("@price",dr["price"]),
                            new SQLiteParameter("@base_price",dr["base_price"]),
                            new SQLiteParameter("@sale_price",dr["sale_price"]),
                            new SQLiteParameter("@vip_price",dr["vip_price"]),
                            new SQLiteParameter("@combine_sta",dr["combine_sta"]),
                            new SQLiteParameter("@measure_flag",dr["measure_flag"]),
                            new SQLiteParameter("@status",dr["status"]),
                            new SQLiteParameter("@sale_flag",dr["sale_flag"]),
                            new SQLiteParameter("@display_flag",dr["display_flag"]),
                            new SQLiteParameter("@po_cycle",dr["po_cycle"]),
                            new SQLiteParameter("@so_cycle",dr["so_cycle"]),
                            new SQLiteParameter("@automin_flag",dr["automin_flag"]),
                            new SQLiteParameter("@en_gift",dr["en_gift"]),
                            new SQLiteParameter("@change_price",dr["change_price"]),
                            new SQLiteParameter("@en_dis",dr["en_dis"]),
                            new SQLiteParameter("@branch_price",dr["branch_price"]),
                            new SQLiteParameter("@item_com",dr["item_com"]),
                            new SQLiteParameter("@purchase_tax",dr["purchase_tax"]),
                            new SQLiteParameter("@sale_tax",dr["sale_tax"]),
                            new SQLiteParameter("@purchase_spec",dr["purchase_spec"]),
                            new SQLiteParameter("@shipment_spec",dr["shipment_spec"]),
                            new SQLiteParameter("@item_supcust",dr["item_supcust"]),
                            new SQLiteParameter("@main_supcust",dr["main_supcust"]),
                            new SQLiteParameter("@item_sup_flag",dr["item_sup_flag"]),
                            new SQLiteParameter("@sup_rate",dr["sup_rate"]),
                            new SQLiteParameter("@item_stock",dr["item_stock"]),
                            new SQLiteParameter("@build_date",dr["build_date"]),
                            new SQLiteParameter("@abc",dr["abc"]),
                            new SQLiteParameter("@item_rem",dr["item_rem"]),
                            new SQLiteParameter("@sale_min_price",dr["sale_min_price"]),
                            new SQLiteParameter("@vip_acc_flag",dr["vip_acc_flag"]),
                            new SQLiteParameter("@vip_acc_num",dr["vip_acc_num"]),
                            new SQLiteParameter("@dpfm_type",dr["dpfm_type"]),
                            new SQLiteParameter("@return_rate",dr["return_rate"]),
                            new SQLiteParameter("@scheme_price",dr["scheme_price"]),
                            new SQLiteParameter("@vip_price2",dr["vip_price2"]),
                            new SQLiteParameter("@vip_price3",dr["vip_price3"]),
                            new SQLiteParameter("@vip_price4",dr["vip_price4"]),
                            new SQLiteParameter("@vip_price5",dr["vip_price5"]),
                            new SQLiteParameter("@valid_days",SIString.TryDec(dr["valid_days"])),
                            new SQLiteParameter("@product_area",dr["product_area"]),
                            new SQLiteParameter("@memo",dr["memo"]),
                            new SQLiteParameter("@base_price1",dr["base_price1"]),
                            new SQLiteParameter("@base_price2",dr["base_price2"]),
                            new SQLiteParameter("@base_price3",dr["base_price3"]),
                            new SQLiteParameter("@base_price4",dr["base_price4"]),
                            new SQLiteParameter("@base_price5",dr["base_price5"]),
                            new SQLiteParameter("@base_price6",dr["base_price6"]),
                            new SQLiteParameter("@base_price7",dr["base_price7"]),
                            new SQLiteParameter("@base_price8",dr["base_price8"]),
                            new SQLiteParameter("@base_sn_flag",dr["base_sn_flag"]),
                            new SQLiteParameter("@stock_type",dr["stock_type"])};
                        }

                        // The statement is queued before the size check, so the batch that reaches
                        // the threshold includes this row.
                        ysSqlParam.Add(param);

                        // The insert list is flushed once it reaches 50000 statements, which
                        // bounds memory and transaction size. A new list is then created, and the
                        // older list is left to the collector.
                        if (ysSqlParam.Count >= 50000)
                        {
                            // Example: 230000 items are written at 50000, 100000, 150000 and
                            // 200000 rows, and the last 30000 wait for the call after the loop.
                            // With exactly 250000, the fifth write empties the list, and the final
                            // check finds nothing.
                            sqlite.ExecuteSqlTran(ysSqlParam);
                            ysSqlParam = new List<SqlLiteTranParam>();
                        }
                    }
                }
                // The index advances whether or not the page returned rows.
                currentIndex++;
            }

            // Statements still held after the last page are written here. Without this step, up to
            // 49999 trailing rows would never reach SQLite.
            if (ysSqlParam.Count > 0)  //批量插入数据
            {
                sqlite.ExecuteSqlTran(ysSqlParam);
            }

            #region 释放资源

            if (ysSqlParam != null)
            {
                ysSqlParam.Clear();
                ysSqlParam = null;
            }
            if (dt != null)
            {
                dt.Dispose();
            }
            sbSelect = null;
            sbInsert = null;

            #endregion
        }

        /// <summary>
        /// 商品门店价格
        /// </summary>
        /// <param name="sqlite"></param>
        public void Create_t_pc_branch_price(SqlLiteHelper sqlite)
        {
            // The key is (branch_no, item_no), so the same item can carry one price row per
            // branch. The price columns default to 0 only when an insert omits them, and the
            // download omits none.
            String sSql = "create table t_pc_branch_price (\r\n                                        branch_no  varchar(8),\r\n                                        item_no    varchar(40),\r\n                                        price      numeric(16,4) default(0),\r\n                                        base_price numeric(16,4) default(0),\r\n                                        sale_price numeric(16,4) default(0),\r\n                                        vip_price  numeric(16,4) default(0),\r\n                                        scheme_price numeric(16,4) default(0),\r\n                                        vip_price2  numeric(16,4) default(0),\r\n                                        vip_price3  numeric(16,4) default(0),\r\n                                        vip_price4  numeric(16,4) default(0),\r\n                                        vip_price5  numeric(16,4) default(0),\r\n                                        price_list  varchar(20),\r\n                                        sale_flag   varchar(1),\r\n                                        constraint pk_t_pc_branch_price primary key(branch_no,item_no) )";
            sqlite.ExecuteSql(sSql);
        }

        /// <summary>
        /// 商品门店价格
        /// </summary>
        /// <param name="sqlite"></param>
        /// <param name="branch_no"></param>
        public void Down_t_pc_branch_price(SqlLiteHelper sqlite, String branch_no)
        {
            StringBuilder sbSelect = new StringBuilder();
            sbSelect.Append("select * from t_pc_branch_price a where 1=1 and branch_no = @branch_no ");

            StringBuilder sbInsert = new StringBuilder();
            // All thirteen columns are named, so server NULLs stay NULL instead of taking the 0
            // defaults.
            sbInsert.Append("insert or ignore into t_pc_branch_price (branch_no,item_no,price,base_price,sale_price,vip_price,scheme_price,vip_price2,vip_price3,vip_price4,vip_price5,price_list,sale_flag) ");
            sbInsert.Append("values (@branch_no,@item_no,@price,@base_price,@sale_price,@vip_price,@scheme_price,@vip_price2,@vip_price3,@vip_price4,@vip_price5,@price_list,@sale_flag)");

            // The count query is built by replacing "*" with "count(*)" in the select text. This
            // relies on the select containing no other asterisk.
            int totalRecord = SIString.TryInt(DBCommon.db.GetSingle(sbSelect.ToString().Replace("*","count(*)"), new SqlParameter[] { new SqlParameter("@branch_no", branch_no ?? "") }));
            // This is the same page size as the item download. A branch with 100001 price rows
            // needs 2 pages, and the second page holds one row.
            int pageSize = 100000;
            int currentIndex = 0;
            // Worked values: 99999 rows give 1 page, 100000 give 1, 100001 give 2, and 0 give 0,
            // so no query is made.
            int totalPage = totalRecord % pageSize == 0 ? totalRecord / pageSize : (totalRecord / pageSize) + 1;
            // The inner query is filtered by the same @branch_no as the count, so that row numbers
            // and the page count describe one and the same set of rows.
            string strCmdFormat = "SELECT top {1} pc.* FROM" 
                                                + " (SELECT ROW_NUMBER() OVER(ORDER BY branch_no,item_no) AS id,* FROM t_pc_branch_price where 1=1 and branch_no=@branch_no) AS pc"
                                                + " WHERE pc.id>{0} ORDER BY pc.id";

            // As in the item download, dt ends up holding the last page fetched.
            DataTable dt = null;
            List<SqlLiteTranParam> ysSqlParam = new List<SqlLiteTranParam>();
            // This loop uses the same paging and 50000 flush rule as the item download, with
            // pages that do not overlap.
            while (currentIndex < totalPage) //分页读取商品门店价格
            {
                // @branch_no is bound again for every page, because each page is a separate query.
                // The offset and page size are numbers formatted into the text.
                dt = DBCommon.db.GetData(string.Format(strCmdFormat, currentIndex * pageSize, pageSize), new SqlParameter[] { new SqlParameter("@branch_no", branch_no ?? "") });
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        SqlLiteTranParam param = new SqlLiteTranParam();
                        param.sql = sbInsert.ToString();
                        // Values are bound without conversion. The server's branch_no is written
                        // as it comes, which here equals the requested branch because of the
                        // filter.
                        param.param = new SQLiteParameter[] { 
                            new SQLiteParameter("@branch_no",dr["branch_no"]),
                            new SQLiteParameter("@item_no",dr["item_no"]),
                            new SQLiteParameter("@price",dr["price"]),
                            new SQLiteParameter("@base_price",dr["base_price"]),
                            new SQLiteParameter("@sale_price",dr["sale_price"]),
                            new SQLiteParameter("@vip_price",dr["vip_price"]),
                            new SQLiteParameter("@scheme_price",dr["scheme_price"]),
                            new SQLiteParameter("@vip_price2",dr["vip_price2"]),
                            new SQLiteParameter("@vip_price3",dr["vip_price3"]),
                            new SQLiteParameter("@vip_price4",dr["vip_price4"]),
                            new SQLiteParameter("@vip_price5",dr["vip_price5"]),
                            new SQLiteParameter("@price_list",dr["price_list"]),
                            new SQLiteParameter("@sale_flag",dr["sale_flag"])
                        };

                        ysSqlParam.Add(param);

                        // The threshold counts across pages, as in Down_t_bd_item_info. With
                        // 120000 price rows, writes happen at 50000 and 100000, and 20000 remain
                        // for the final call.
                        if (ysSqlParam.Count >= 50000)
                        {
                            sqlite.ExecuteSqlTran(ysSqlParam);
                            ysSqlParam = new List<SqlLiteTranParam>();
                        }
                    }
                }
                currentIndex++;
            }

            // This writes the remainder. Since the list persists across pages, only one partial
            // batch can be left over at this point.
            if (ysSqlParam.Count > 0)  //批量插入数据
            {
                sqlite.ExecuteSqlTran(ysSqlParam);
            }

            #region 释放资源
            if (ysSqlParam != null)
            {
                ysSqlParam.Clear();
                ysSqlParam = null;
            }
            if (dt != null)
            {
                dt.Dispose();
            }
            sbSelect = null;
            sbInsert = null;

            #endregion
        }

        /// <summary>
        /// 创建商品条码
        /// </summary>
        /// <param name="sqlite"></param>
        public void Create_t_bd_item_barcode(SqlLiteHelper sqlite)
        {
            // The key is the pair, so an item may have several barcodes and one barcode may belong
            // to several items. Only an exact repeated pair is skipped.
            String sSql = "create table t_bd_item_barcode(\r\n                                        item_no      varchar(40),\r\n                                        item_barcode varchar(40),\r\n                                        constraint pk_t_bd_item_barcode primary key(item_no,item_barcode) )";
            sqlite.ExecuteSql(sSql);
        }

        /// <summary>
        /// 商品条码
        /// </summary>
        /// <param name="sqlite"></param>
        public void Down_t_bd_item_barcode(SqlLiteHelper sqlite)
        {
            StringBuilder sbSelect = new StringBuilder();
            // There is no branch condition, and only the two key columns are selected.
            sbSelect.Append("select a.item_no, a.item_barcode from t_bd_item_barcode a where 1=1 ");

            StringBuilder sbInsert = new StringBuilder();
            sbInsert.Append("insert or ignore into t_bd_item_barcode (item_no, item_barcode)");
            // The column list and "values" meet without a space, giving item_barcode)values. The
            // closing parenthesis separates the tokens, so SQLite reads it as a normal insert.
            sbInsert.Append("values (@item_no, @item_barcode)");

            DataTable dt = DBCommon.db.GetData(sbSelect.ToString());
            List<SqlLiteTranParam> ysSqlParam = new List<SqlLiteTranParam>();
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    SqlLiteTranParam param = new SqlLiteTranParam();
                    param.sql = sbInsert.ToString();
                    // Two parameters are built per barcode row, matching the two placeholders.
                    param.param = new SQLiteParameter[] { 
                        new SQLiteParameter("@item_no",dr["item_no"]),
                        new SQLiteParameter("@item_barcode",dr["item_barcode"])};

                    ysSqlParam.Add(param);
                }
                // All barcodes are written in one ExecuteSqlTran call, with no 50000 split.
                sqlite.ExecuteSqlTran(ysSqlParam);
            }

            #region 释放资源

            if (ysSqlParam != null)
            {
                ysSqlParam.Clear();
                ysSqlParam = null;
            }
            if (dt != null)
            {
                dt.Dispose();
            }
            sbSelect = null;
            sbInsert = null;

            #endregion
        }

        /// <summary>
        /// 创建组合组件
        /// </summary>
        /// <param name="sqlite"></param>
        public void Create_t_bd_item_combsplit(SqlLiteHelper sqlite)
        {
            // The key is (comb_item_no, item_no), so each component appears once per combination
            // item. The tab characters before relation_px are whitespace to SQLite.
            String sSql = "create table t_bd_item_combsplit (\r\n                                 comb_item_no varchar(40),\r\n                                 item_no varchar(40),\r\n                                 item_qty numeric(16,4),\r\n        \t\t\t             relation_px varchar(1),\r\n                                 constraint pk_t_bd_item_combsplit primary key(comb_item_no,item_no) )";
            sqlite.ExecuteSql(sSql);
        }

        /// <summary>
        /// 组合组件
        /// </summary>
        /// <param name="sqlite"></param>
        public void Down_t_bd_item_combsplit(SqlLiteHelper sqlite)
        {
            StringBuilder sbSelect = new StringBuilder();
            // Every combination row on the server is read.
            sbSelect.Append("select * from t_bd_item_combsplit a where 1=1 ");

            StringBuilder sbInsert = new StringBuilder();
            // All four columns are named. A repeated pair on the server keeps the first row
            // returned.
            sbInsert.Append("insert or ignore into t_bd_item_combsplit (comb_item_no,item_no,item_qty,relation_px) ");
            sbInsert.Append("values (@comb_item_no,@item_no,@item_qty,@relation_px)");

            DataTable dt = DBCommon.db.GetData(sbSelect.ToString());
            List<SqlLiteTranParam> ysSqlParam = new List<SqlLiteTranParam>();
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    SqlLiteTranParam param = new SqlLiteTranParam();
                    param.sql = sbInsert.ToString();
                    param.param = new SQLiteParameter[] { 
                        new SQLiteParameter("@comb_item_no",dr["comb_item_no"]),
                        new SQLiteParameter("@item_no",dr["item_no"]),
                        new SQLiteParameter("@item_qty",dr["item_qty"]),
                        new SQLiteParameter("@relation_px",dr["relation_px"])
                    };

                    ysSqlParam.Add(param);
                }
                // The combination rows are written in one call.
                sqlite.ExecuteSqlTran(ysSqlParam);
            }

            #region 释放资源

            if (ysSqlParam != null)
            {
                ysSqlParam.Clear();
                ysSqlParam = null;
            }
            if (dt != null)
            {
                dt.Dispose();
            }
            sbSelect = null;
            sbInsert = null;

            #endregion
        }

        /// <summary>
        /// 创建特价规则
        /// </summary>
        /// <param name="sqlite">SQLite帮助类</param>
        public void Create_t_rm_plan_rule(SqlLiteHelper sqlite)
        {
            // The key is (rule_no, range_flag). Every column except rule_condition is NOT NULL.
            string sSql = "create table t_rm_plan_rule(\r\n                                rule_no varchar(2) NOT NULL,\r\n\t                            range_flag varchar(1) NOT NULL,\r\n\t                            rule_describe varchar(200) NOT NULL,\r\n\t                            rule_condition varchar(100) NULL,\r\n\t                            rule_result varchar(100) NOT NULL,\r\n\t                            plu_flag varchar(1) NOT NULL,\r\n                                constraint PK_T_RM_PLAN_RULE primary key(rule_no,range_flag)\r\n                                )";
            sqlite.ExecuteSql(sSql);
        }

        /// <summary>
        /// 创建特价促销
        /// </summary>
        /// <param name="sqlite">SQLite帮助类</param>
        public void Create_t_rm_plan_master(SqlLiteHelper sqlite)
        {
            // plan_no is the key. begin_date, end_date, oper_date and the NOT NULL text columns
            // must be supplied, and Down_t_rm_plan_master binds a value for every column.
            string sSql = "create table t_rm_plan_master(\r\n                                plan_no varchar(20) NOT NULL,\r\n                                plan_name varchar(50) NOT NULL,\r\n                                plan_memo varchar(200) NOT NULL,\r\n                                begin_date datetime NOT NULL,\r\n                                end_date datetime NOT NULL,\r\n                                week varchar(7) NOT NULL,\r\n                                vip_type varchar(6) NULL,\r\n                                oper_date datetime NOT NULL,\r\n                                oper_man varchar(6) NULL,\r\n                                confirm_date datetime NULL,\r\n                                confirm_man varchar(6) NULL,\r\n                                stop_date datetime NULL,\r\n                                stop_man varchar(6) NULL,\r\n                                approve_flag varchar(1) NOT NULL,\r\n                                rule_no varchar(2) NOT NULL,\r\n                                range_flag varchar(1) NOT NULL,\r\n                                constraint PK_T_RM_PLAN_MASTER primary key(plan_no)\r\n                                )";
            sqlite.ExecuteSql(sSql);
        }

        /// <summary>
        /// 创建特价促销明细
        /// </summary>
        /// <param name="sqlite">SQLite帮助类</param>
        public void Create_t_rm_plan_detail(SqlLiteHelper sqlite)
        {
            // The key is (plan_no, row_id, rule_para), so one rule parameter is stored per detail
            // row of a plan.
            string sSql = "create table t_rm_plan_detail(\r\n                                plan_no varchar(20) NOT NULL,\r\n                                row_id numeric(14, 0) NOT NULL,\r\n                                rule_para varchar(10) NOT NULL,\r\n                                rule_val varchar(50) NULL,\r\n                                constraint PK_T_RM_PLAN_MASTER primary key(plan_no,row_id,rule_para)\r\n                                )";
            sqlite.ExecuteSql(sSql);
        }

        /// <summary>
        /// 下传特价促销
        /// </summary>
        /// <param name="sqlite">SQLite帮助类</param>
        /// <param name="branch_no">门店编码</param>
        public void Down_t_rm_plan_master(SqlLiteHelper sqlite, String branch_no)
        {
            // The most recently entered plan is always sent, even when it is not approved, through
            // the plan_no=@plan_no branch of the filter. An empty plan_no matches nothing.
            string sSql = "select top 1 plan_no from t_rm_plan_master order by oper_date desc ";
            // This picks the plan with the newest oper_date across all branches, without any
            // approval or branch condition. The result only widens the approval part of the filter
            // below.
            Object oPlanNo = DBCommon.db.GetSingle(sSql);
            // oPlanNo is an object, so DBNull is tested by reference against DBNull.Value. Both a
            // missing row and a NULL value become "" before ToString.
            if (oPlanNo == null || oPlanNo == DBNull.Value)
            {
                oPlanNo = "";
            }

            StringBuilder sbSelect = new StringBuilder();
            StringBuilder sbLimit = new StringBuilder();
            // AppendFormat has no placeholders here, so the text is appended as it stands.
            sbSelect.AppendFormat("select * from t_rm_plan_master ");
            // Plans are kept while getdate() is not past fn_get_time(end_date,1), and only for
            // plans assigned to this branch in t_rm_plan_branch.
            sbLimit.Append(" where 1=1 and (approve_flag = '1' or plan_no=@plan_no) and getdate()<=dbo.fn_get_time(end_date,1) and plan_no in (select plan_no from t_rm_plan_branch where branch_no =@branch_no) ");
            // @plan_no and @branch_no are both bound. The newest plan must still be linked to this
            // branch in t_rm_plan_branch and not be past its end, or it is not returned.
            DataTable dt = DBCommon.db.GetData(sbSelect.ToString() + sbLimit.ToString(), new SqlParameter[] { new SqlParameter("@plan_no", oPlanNo.ToString()), new SqlParameter("@branch_no", branch_no ?? "") });

            // Insert or ignore on plan_no means a plan already in the local file keeps its old
            // values, even if the server row has since changed, for example by a later stop_date.
            string sInsert = " INSERT OR IGNORE INTO t_rm_plan_master(plan_no,plan_name,plan_memo,begin_date,end_date,week,vip_type,oper_date,oper_man,confirm_date,confirm_man,stop_date,stop_man,approve_flag,rule_no,range_flag)\r\n                                     VALUES (@plan_no,@plan_name,@plan_memo,@begin_date,@end_date,@week,@vip_type,@oper_date,@oper_man,@confirm_date,@confirm_man,@stop_date,@stop_man,@approve_flag,@rule_no,@range_flag)";

            List<SqlLiteTranParam> ysSqlParam = new List<SqlLiteTranParam>();
            // With no matching plans, nothing is written, and the local master table keeps
            // whatever it held.
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    SqlLiteTranParam param = new SqlLiteTranParam();
                    param.sql = sInsert;
                    // Text columns go through TryStr and Trim, so padded char values lose trailing
                    // blanks. Every date column goes through TryDateTime with DateTime.Now as the
                    // second argument, including the nullable confirm_date and stop_date.
                    param.param = new SQLiteParameter[] { 
                        new SQLiteParameter("@plan_no",SIString.TryStr(dr["plan_no"]).Trim()),
                        new SQLiteParameter("@plan_name",SIString.TryStr(dr["plan_name"]).Trim()),
                        new SQLiteParameter("@plan_memo",SIString.TryStr(dr["plan_memo"]).Trim()),
                        new SQLiteParameter("@begin_date",SIString.TryDateTime(dr["begin_date"],DateTime.Now)),
                        new SQLiteParameter("@end_date",SIString.TryDateTime(dr["end_date"],DateTime.Now)),
                        new SQLiteParameter("@week",SIString.TryStr(dr["week"]).Trim()),
                        new SQLiteParameter("@vip_type",SIString.TryStr(dr["vip_type"]).Trim()),
                        new SQLiteParameter("@oper_date",SIString.TryDateTime(dr["oper_date"],DateTime.Now)),
                        new SQLiteParameter("@oper_man",SIString.TryStr(dr["oper_man"]).Trim()),
                        new SQLiteParameter("@confirm_date",SIString.TryDateTime(dr["confirm_date"],DateTime.Now)),
                        new SQLiteParameter("@confirm_man",SIString.TryStr(dr["confirm_man"]).Trim()),
                        new SQLiteParameter("@stop_date",SIString.TryDateTime(dr["stop_date"],DateTime.Now)),
                        new SQLiteParameter("@stop_man",SIString.TryStr(dr["stop_man"]).Trim()),
                        new SQLiteParameter("@approve_flag",SIString.TryStr(dr["approve_flag"]).Trim()),
                        new SQLiteParameter("@rule_no",SIString.TryStr(dr["rule_no"]).Trim()),
                        new SQLiteParameter("@range_flag",SIString.TryStr(dr["range_flag"]).Trim())
                    };

                    ysSqlParam.Add(param);
                }

                // The plans are written in one call.
                sqlite.ExecuteSqlTran(ysSqlParam);
            }

            #region 释放资源

            if (ysSqlParam != null)
            {
                ysSqlParam.Clear();
                ysSqlParam = null;
            }
            if (dt != null)
            {
                dt.Dispose();
            }
            sbSelect = null;

            #endregion

        }

        /// <summary>
        /// 下传特价促销明细
        /// </summary>
        /// <param name="sqlite">SQLite帮助类</param>
        /// <param name="branch_no">门店编码</param>
        public void Down_t_rm_plan_detail(SqlLiteHelper sqlite, String branch_no)
        {
            // The newest-plan lookup is repeated on its own. The filter below matches the one in
            // Down_t_rm_plan_master only when both run against the same server state.
            string sSql = "select top 1 plan_no from t_rm_plan_master order by oper_date desc ";
            Object oPlanNo = DBCommon.db.GetSingle(sSql);
            if (oPlanNo == null || oPlanNo == DBNull.Value)
            {
                oPlanNo = "";
            }

            StringBuilder sbLimit = new StringBuilder();
            // This is the same filter text as in Down_t_rm_plan_master, placed inside a subquery
            // on t_rm_plan_master.
            sbLimit.Append(" where 1=1 and (approve_flag = '1' or plan_no=@plan_no) and getdate()<=dbo.fn_get_time(end_date,1) and plan_no in (select plan_no from t_rm_plan_branch where branch_no =@branch_no) ");

            StringBuilder sbSelect = new StringBuilder();
            // Details use the same plan filter as Down_t_rm_plan_master, so that the local detail
            // rows belong to the plans sent there. Only detail rows with stop_flag '0' are
            // included.
            sbSelect.AppendFormat("select * from t_rm_plan_detail where plan_no in (select plan_no from t_rm_plan_master {0}) and stop_flag = '0'", sbLimit.ToString());
            // The resulting text reads select * from t_rm_plan_detail where plan_no in (select
            // plan_no from t_rm_plan_master where 1=1 and ...) and stop_flag = '0'. The same two
            // parameters serve the subquery.
            DataTable dt = DBCommon.db.GetData(sbSelect.ToString(), new SqlParameter[] { new SqlParameter("@plan_no", oPlanNo.ToString()), new SqlParameter("@branch_no", branch_no ?? "") });

            // Detail rows that repeat (plan_no, row_id, rule_para) keep the local copy.
            string sInsert = " INSERT OR IGNORE INTO t_rm_plan_detail(plan_no,row_id,rule_para,rule_val) VALUES (@plan_no,@row_id,@rule_para,@rule_val) ";

            List<SqlLiteTranParam> ysSqlParam = new List<SqlLiteTranParam>();
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    SqlLiteTranParam param = new SqlLiteTranParam();
                    param.sql = sInsert;
                    // row_id is converted with TryInt, and the other values with TryStr and Trim.
                    // stop_flag serves only as a filter and is not stored locally.
                    param.param = new SQLiteParameter[] { 
                        new SQLiteParameter("@plan_no",SIString.TryStr(dr["plan_no"]).Trim()),
                        new SQLiteParameter("@row_id",SIString.TryInt(dr["row_id"])),
                        new SQLiteParameter("@rule_para",SIString.TryStr(dr["rule_para"]).Trim()),
                        new SQLiteParameter("@rule_val",SIString.TryStr(dr["rule_val"]).Trim())
                    };

                    ysSqlParam.Add(param);
                }

                sqlite.ExecuteSqlTran(ysSqlParam);
            }

            #region 释放资源

            if (ysSqlParam != null)
            {
                ysSqlParam.Clear();
                ysSqlParam = null;
            }
            if (dt != null)
            {
                dt.Dispose();
            }
            sbSelect = null;

            #endregion
        }

        /// <summary>
        /// 下传特价规则
        /// </summary>
        /// <param name="sqlite">SQLite帮助类</param>
        public void Down_t_rm_plan_rule(SqlLiteHelper sqlite)
        {
            StringBuilder sbSelect = new StringBuilder();
            // Every rule is read. Rules are not narrowed by branch or plan.
            sbSelect.AppendFormat(" select * from t_rm_plan_rule ");
            DataTable dt = DBCommon.db.GetData(sbSelect.ToString());

            // A rule whose (rule_no, range_flag) is already local is kept unchanged.
            string sInsert = " INSERT OR IGNORE INTO t_rm_plan_rule(rule_no,range_flag,rule_describe,rule_condition,rule_result,plu_flag) VALUES (@rule_no,@range_flag,@rule_describe,@rule_condition,@rule_result,@plu_flag) ";

            List<SqlLiteTranParam> ysSqlParam = new List<SqlLiteTranParam>();
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    SqlLiteTranParam param = new SqlLiteTranParam();
                    param.sql = sInsert;
                    // All six values are trimmed strings from TryStr, and rule_condition is the
                    // only column the local table lets be NULL.
                    param.param = new SQLiteParameter[] { 
                        new SQLiteParameter("@rule_no",SIString.TryStr(dr["rule_no"]).Trim()),
                        new SQLiteParameter("@range_flag",SIString.TryStr(dr["range_flag"]).Trim()),
                        new SQLiteParameter("@rule_describe",SIString.TryStr(dr["rule_describe"]).Trim()),
                        new SQLiteParameter("@rule_condition",SIString.TryStr(dr["rule_condition"]).Trim()),
                        new SQLiteParameter("@rule_result",SIString.TryStr(dr["rule_result"]).Trim()),
                        new SQLiteParameter("@plu_flag",SIString.TryStr(dr["plu_flag"]).Trim())
                    };

                    ysSqlParam.Add(param);
                }

                sqlite.ExecuteSqlTran(ysSqlParam);
            }

            #region 释放资源

            if (ysSqlParam != null)
            {
                ysSqlParam.Clear();
                ysSqlParam = null;
            }
            if (dt != null)
            {
                dt.Dispose();
            }
            sbSelect = null;
            sInsert = null;

            #endregion
        }

        /// <summary>
        /// 创建POS机付款方式
        /// </summary>
        /// <param name="sqlite"></param>
        public void Create_t_bd_payment_info(SqlLiteHelper sqlite)
        {
            // The key is (pay_way, pay_flag), so the same pay_way can appear once for each
            // pay_flag. pay_name is NOT NULL and has no default.
            String sSql = "CREATE TABLE t_bd_payment_info(\r\n\t                                pay_way varchar(3) NOT NULL,\r\n\t                                pay_flag varchar(1) NOT NULL DEFAULT ('0'),\r\n\t                                pay_name varchar(20) NOT NULL,\r\n\t                                rate numeric(10, 4) NULL DEFAULT ((1)),\r\n\t                                default_amt numeric(16, 4) NULL DEFAULT ((0)),\r\n\t                                acc_flag varchar(1) NULL,\r\n\t                                jf_flag varchar(1) NULL,\r\n\t                                pay_memo varchar(30) NULL,\r\n                                 CONSTRAINT PK_T_BD_PAYMENT_INFO PRIMARY KEY (pay_way,pay_flag)\r\n                                ) ";
            sqlite.ExecuteSql(sSql);
        }

        /// <summary>
        /// POS机付款方式
        /// </summary>
        /// <param name="sqlite"></param>
        public void Down_t_bd_payment_info(SqlLiteHelper sqlite)
        {
            StringBuilder sbInsert = new StringBuilder();
            // All eight columns are named. A server NULL in pay_name makes insert or ignore skip
            // that payment, and a NULL rate stays NULL instead of taking 1.
            sbInsert.Append("insert or ignore into t_bd_payment_info (pay_way,pay_flag,pay_name,rate,default_amt,acc_flag,jf_flag,pay_memo) ");
            sbInsert.Append(" values (@pay_way,@pay_flag,@pay_name,@rate,@default_amt,@acc_flag,@jf_flag,@pay_memo) ");

            StringBuilder sbSelect = new StringBuilder();
            // AppendFormat has no placeholders, and all payment rows are read.
            sbSelect.AppendFormat("select * from t_bd_payment_info where 1=1 ");

            DataTable dt = DBCommon.db.GetData(sbSelect.ToString());
            List<SqlLiteTranParam> ysSqlParam = new List<SqlLiteTranParam>();
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    SqlLiteTranParam param = new SqlLiteTranParam();
                    param.sql = sbInsert.ToString();
                    // Eight values are bound as read, one per placeholder.
                    param.param = new SQLiteParameter[] { 
                            new SQLiteParameter("@pay_way",dr["pay_way"]),
                            new SQLiteParameter("@pay_flag",dr["pay_flag"]),
                            new SQLiteParameter("@pay_name",dr["pay_name"]),
                            new SQLiteParameter("@rate",dr["rate"]),
                            new SQLiteParameter("@default_amt",dr["default_amt"]),
                            new SQLiteParameter("@acc_flag",dr["acc_flag"]),
                            new SQLiteParameter("@jf_flag",dr["jf_flag"]),
                            new SQLiteParameter("@pay_memo",dr["pay_memo"])};

                    ysSqlParam.Add(param);
                }

                sqlite.ExecuteSqlTran(ysSqlParam);
            }

            #region 释放资源

            if (ysSqlParam != null)
            {
                ysSqlParam.Clear();
                ysSqlParam = null;
            }
            if (dt != null)
            {
                dt.Dispose();
            }

            #endregion
        }

        /// <summary>
        /// 创建数据字典
        /// </summary>
        /// <param name="sqlite"></param>
        public void Create_t_bd_base_code(SqlLiteHelper sqlite)
        {
            // The key is (type_no, code_id). The tabs between the first two names and their types
            // are whitespace to SQLite.
            String sSql = "create table t_bd_base_code (\r\n                                type_no\tvarchar(2),\r\n                                code_id\tvarchar(4),\r\n                                code_name varchar(30),\r\n                                english_name varchar(30),\r\n                                code_type varchar(20),\r\n                                memo varchar(255),\r\n                                constraint pk_t_bd_base_code primary key(type_no,code_id) )";
            sqlite.ExecuteSql(sSql);
        }

        /// <summary>
        /// 数据字典
        /// </summary>
        /// <param name="sqlite"></param>
        public void Down_t_bd_base_code(SqlLiteHelper sqlite)
        {
            StringBuilder sbInsert = new StringBuilder();
            // All six columns are named, and a repeated (type_no, code_id) keeps the first row.
            sbInsert.Append("insert or ignore into t_bd_base_code (type_no,code_id,code_name,english_name,code_type,memo) ");
            sbInsert.Append("values (@type_no,@code_id,@code_name,@english_name,@code_type,@memo)");

            StringBuilder sbSelect = new StringBuilder();
            sbSelect.AppendFormat("select * from t_bd_base_code where 1=1 ");

            // Every dictionary row is read, with no filter.
            DataTable dt = DBCommon.db.GetData(sbSelect.ToString());
            List<SqlLiteTranParam> ysSqlParam = new List<SqlLiteTranParam>();
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    SqlLiteTranParam param = new SqlLiteTranParam();
                    param.sql = sbInsert.ToString();
                    param.param = new SQLiteParameter[] { 
                        new SQLiteParameter("@type_no",dr["type_no"]),
                        new SQLiteParameter("@code_id",dr["code_id"]),
                        new SQLiteParameter("@code_name",dr["code_name"]),
                        new SQLiteParameter("@english_name",dr["english_name"]),
                        new SQLiteParameter("@code_type",dr["code_type"]),
                        new SQLiteParameter("@memo",dr["memo"])};

                    ysSqlParam.Add(param);
                }

                sqlite.ExecuteSqlTran(ysSqlParam);
            }

            #region 释放资源

            sbInsert = null;
            sbSelect = null;
            if (ysSqlParam != null)
            {
                ysSqlParam.Clear();
                ysSqlParam = null;
            }
            if (dt != null)
            {
                dt.Dispose();
            }

            #endregion
        }

        /// <summary>
        /// 创建会员类型
        /// </summary>
        /// <param name="sqlite"></param>
        public void Create_t_rm_vip_type(SqlLiteHelper sqlite)
        {
            // There is no key. Insert or ignore in Down_t_rm_vip_type has nothing to conflict
            // with, so repeating the download adds every type again.
            String strSql = "create table t_rm_vip_type (\r\n                                type_id              varchar(2)           null,\r\n                                type_name            varchar(30)          null,\r\n                                sale_way             varchar(1)           null,\r\n                                discount             numeric(5,4)         null,\r\n                                oper_id              varchar(6)           null,\r\n                                oper_date            datetime             null,\r\n                                acc_flag             varchar(1)           null,\r\n                                acc_amt              numeric(16,4)        null,\r\n                                sale_amt             numeric(16,4)        null,\r\n                                limit_times          numeric(16)          null,\r\n                                card_type            varchar(40)          null,\r\n                                ic_type              varchar(40)          null,\r\n                                saving_flag          varchar(1)           null,\r\n                                memo                 varchar(60)          null,\r\n                                price_type           integer              null,\r\n                                item_flag            varchar(1)           null,\r\n                                update_acc           numeric(16,4)        null,\r\n                                update_amt           numeric(16,4)        null\r\n                  )";
            sqlite.ExecuteSql(strSql);
        }

        /// <summary>
        /// 创建会员类型卡折
        /// </summary>
        /// <param name="sqlite"></param>
        public void Create_t_rm_vip_discount(SqlLiteHelper sqlite)
        {
            // The table has no key and no constraints, and Down_t_rm_vip_discount fills it with
            // plain inserts.
            String strSql = "create table t_rm_vip_discount (\r\n                                vip_type varchar(2),\r\n                                acc_num  numeric(6),\r\n                                acc_disc numeric(3,2)\r\n                 )";
            sqlite.ExecuteSql(strSql);
        }

        /// <summary>
        /// 创建会员资料
        /// </summary>
        /// <param name="sqlite"></param>
        public void Create_t_rm_vip_info(SqlLiteHelper sqlite)
        {
            // There is no key constraint, so insert or ignore in Down_t_rm_vip_info inserts every
            // member row on every run. change_amt defaults to 0 and is absent from both insert
            // lists, so downloaded rows always hold 0 there.
            String sSql = "create table t_rm_vip_info (\r\n                                card_id              varchar(20)          null,\r\n                                card_no              varchar(20)          null,\r\n                                card_type            varchar(2)           null,\r\n                                vip_name             nvarchar(20)           null,\r\n                                vip_sex              varchar(2)           null,\r\n                                vip_tel              varchar(20)          null,\r\n                                mobile               varchar(20)          null,\r\n                                vip_email            varchar(30)          null,\r\n                                social_id            varchar(18)          null,\r\n                                bth_flag             varchar(1)           null,\r\n                                birthday             datetime             null,\r\n                                vip_add              varchar(80)          null,\r\n                                vip_zip              varchar(10)          null,\r\n                                vip_tax              numeric(12,2)        null,\r\n                                vip_start_date       datetime             null,\r\n                                vip_end_date         datetime             null,\r\n                                sav_start_date       datetime             null,\r\n                                sav_end_date         datetime             null,\r\n                                use_num              int                  null,\r\n                                save_amt             numeric(12,2)        null,\r\n                                residual_amt         varchar(40)          null,\r\n                                consum_amt           numeric(12,2)        null,\r\n                                consum_count         int                  null,\r\n                                card_status          varchar(1)           null,\r\n                                now_acc_num          numeric(10,2)        null,\r\n                                acc_num              numeric(10,2)        null,\r\n                                dec_num              numeric(10,2)        null,\r\n                                branch_no            varchar(6)           null,\r\n                                oper_date            datetime             null,\r\n                                pass                 varchar(40)          null,\r\n                                father_card          varchar(20)          null,\r\n                                item_amt             numeric(12,2)        null,\r\n                                source_card_id       varchar(20)          null,\r\n                                marriage             varchar(20)          null,\r\n                                duty                 varchar(20)          null,\r\n                                degree               varchar(20)          null,\r\n                                vip_credentials      varchar(1)           null,\r\n                                vip_work             varchar(1)           null,\r\n                                vip_intent           varchar(1)           null,\r\n                                photo                varchar(128)         null,\r\n                                picture_type         varchar(4)           null,\r\n                                vip_add1             varchar(128)         null,\r\n                                memo                 varchar(60)          null,\r\n                                vip_add2             varchar(128)         null,\r\n                                vip_spec_date1       datetime             null,\r\n                                vip_spec_date2       datetime             null,\r\n                                vip_spec_date3       datetime             null,\r\n                                oper_id              varchar(6)           null,\r\n                                modify_date          datetime             null,\r\n                                com_flag             varchar(1)           null,\r\n\t                            homeplace            varchar(20)          NULL,\r\n\t                            reg_place            varchar(20)          NULL,\r\n\t                            live_place            varchar(20)         NULL,\r\n\t                            company varchar(40) NULL,\r\n                                favor varchar(50) NULL,\r\n                                change_amt numeric(16,4) default(0)\r\n                                )";
            if (version == "eShop5")
            {
                // The eShop5 layout adds sale_id at the end, and the eShop5 insert fills it.
                sSql = "create table t_rm_vip_info (\r\n                                card_id              varchar(20)          null,\r\n                                card_no              varchar(20)          null,\r\n                                card_type            varchar(2)           null,\r\n                                vip_name             nvarchar(20)           null,\r\n                                vip_sex              varchar(2)           null,\r\n                                vip_tel              varchar(20)          null,\r\n                                mobile               varchar(20)          null,\r\n                                vip_email            varchar(30)          null,\r\n                                social_id            varchar(18)          null,\r\n                                bth_flag             varchar(1)           null,\r\n                                birthday             datetime             null,\r\n                                vip_add              varchar(80)          null,\r\n                                vip_zip              varchar(10)          null,\r\n                                vip_tax              numeric(12,2)        null,\r\n                                vip_start_date       datetime             null,\r\n                                vip_end_date         datetime             null,\r\n                                sav_start_date       datetime             null,\r\n                                sav_end_date         datetime             null,\r\n                                use_num              int                  null,\r\n                                save_amt             numeric(12,2)        null,\r\n                                residual_amt         varchar(40)          null,\r\n                                consum_amt           numeric(12,2)        null,\r\n                                consum_count         int                  null,\r\n                                card_status          varchar(1)           null,\r\n                                now_acc_num          numeric(10,2)        null,\r\n                                acc_num              numeric(10,2)        null,\r\n                                dec_num              numeric(10,2)        null,\r\n                                branch_no            varchar(6)           null,\r\n                                oper_date            datetime             null,\r\n                                pass                 varchar(40)          null,\r\n                                father_card          varchar(20)          null,\r\n                                item_amt             numeric(12,2)        null,\r\n                                source_card_id       varchar(20)          null,\r\n                                marriage             varchar(20)          null,\r\n                                duty                 varchar(20)          null,\r\n                                degree               varchar(20)          null,\r\n                                vip_credentials      varchar(1)           null,\r\n                                vip_work             varchar(1)           null,\r\n                                vip_intent           varchar(1)           null,\r\n                                photo                varchar(128)         null,\r\n                                picture_type         varchar(4)           null,\r\n                                vip_add1             varchar(128)         null,\r\n                                memo                 varchar(60)          null,\r\n                                vip_add2             varchar(128)         null,\r\n                                vip_spec_date1       datetime             null,\r\n                                vip_spec_date2       datetime             null,\r\n                                vip_spec_date3       datetime             null,\r\n                                oper_id              varchar(6)           null,\r\n                                modify_date          datetime             null,\r\n                                com_flag             varchar(1)           null,\r\n\t                            homeplace            varchar(20)          NULL,\r\n\t                            reg_place            varchar(20)          NULL,\r\n\t                            live_place            varchar(20)         NULL,\r\n\t                            company varchar(40) NULL,\r\n                                favor varchar(50) NULL,\r\n                                change_amt numeric(16,4) default(0),\r\n                                sale_id varchar(6) null\r\n                                )";
            }
            sqlite.ExecuteSql(sSql);
        }

        /// <summary>
        /// 下传会员类型
        /// </summary>
        /// <param name="sqlite"></param>
        public void Down_t_rm_vip_type(SqlLiteHelper sqlite)
        {
            StringBuilder sbInsert = new StringBuilder();
            // All eighteen columns of the local table are named, so no DEFAULT is involved.
            sbInsert.Append("insert or ignore into t_rm_vip_type (");
            sbInsert.Append("type_id,type_name,sale_way,discount,oper_id,oper_date,acc_flag,acc_amt,sale_amt,limit_times,");
            sbInsert.Append("card_type,ic_type,saving_flag,memo,price_type,item_flag,update_acc,update_amt)");
            sbInsert.Append("values (@type_id,@type_name,@sale_way,@discount,@oper_id,@oper_date,@acc_flag,@acc_amt,@sale_amt,@limit_times,");
            sbInsert.Append("@card_type,@ic_type,@saving_flag,@memo,@price_type,@item_flag,@update_acc,@update_amt)");

            StringBuilder sbSelect = new StringBuilder();
            sbSelect.AppendFormat("select * from t_rm_vip_type where 1=1 ");

            // Every member type is read, with no parameters.
            DataTable dt = DBCommon.db.GetData(sbSelect.ToString());
            List<SqlLiteTranParam> ysSqlParam = new List<SqlLiteTranParam>();
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    SqlLiteTranParam param = new SqlLiteTranParam();
                    param.sql = sbInsert.ToString();
                    // Eighteen values are bound as read, matching the placeholders in order.
                    param.param = new SQLiteParameter[] { 
                        new SQLiteParameter("@type_id",dr["type_id"]),
                        new SQLiteParameter("@type_name",dr["type_name"]),
                        new SQLiteParameter("@sale_way",dr["sale_way"]),
                        new SQLiteParameter("@discount",dr["discount"]),
                        new SQLiteParameter("@oper_id",dr["oper_id"]),
                        new SQLiteParameter("@oper_date",dr["oper_date"]),
                        new SQLiteParameter("@acc_flag",dr["acc_flag"]),
                        new SQLiteParameter("@acc_amt",dr["acc_amt"]),
                        new SQLiteParameter("@sale_amt",dr["sale_amt"]),
                        new SQLiteParameter("@limit_times",dr["limit_times"]),
                        new SQLiteParameter("@card_type",dr["card_type"]),
                        new SQLiteParameter("@ic_type",dr["ic_type"]),
                        new SQLiteParameter("@saving_flag",dr["saving_flag"]),
                        new SQLiteParameter("@memo",dr["memo"]),
                        new SQLiteParameter("@price_type",dr["price_type"]),
                        new SQLiteParameter("@item_flag",dr["item_flag"]),
                        new SQLiteParameter("@update_acc",dr["update_acc"]),
                        new SQLiteParameter("@update_amt",dr["update_amt"])};

                    ysSqlParam.Add(param);
                }

                sqlite.ExecuteSqlTran(ysSqlParam);
            }

            #region 释放资源

            sbInsert = null;
            sbSelect = null;
            if (ysSqlParam != null)
            {
                ysSqlParam.Clear();
                ysSqlParam = null;
            }
            if (dt != null)
            {
                dt.Dispose();
            }

            #endregion
        }

        /// <summary>
        /// 下传会员类型卡折
        /// </summary>
        /// <param name="sqlite"></param>
        public void Down_t_rm_vip_discount(SqlLiteHelper sqlite)
        {
            StringBuilder sbInsert = new StringBuilder();
            // This is a plain insert, unlike the other tables. The local table has no key, so a
            // second run adds duplicate rows instead of ignoring them.
            sbInsert.Append("insert into t_rm_vip_discount (vip_type,acc_num,acc_disc) ");
            sbInsert.Append("values (@vip_type,@acc_num,@acc_disc)");

            StringBuilder sbSelect = new StringBuilder();
            sbSelect.AppendFormat("select * from t_rm_vip_discount where 1=1 ");

            // Every discount row is read, and all are appended locally.
            DataTable dt = DBCommon.db.GetData(sbSelect.ToString());
            List<SqlLiteTranParam> ysSqlParam = new List<SqlLiteTranParam>();
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    SqlLiteTranParam param = new SqlLiteTranParam();
                    param.sql = sbInsert.ToString();
                    // Three values are bound per row, with no conversion.
                    param.param = new SQLiteParameter[] { 
                        new SQLiteParameter("@vip_type",dr["vip_type"]),
                        new SQLiteParameter("@acc_num",dr["acc_num"]),
                        new SQLiteParameter("@acc_disc",dr["acc_disc"])};

                    ysSqlParam.Add(param);
                }

                sqlite.ExecuteSqlTran(ysSqlParam);
            }

            #region 释放资源

            sbInsert = null;
            sbSelect = null;
            if (ysSqlParam != null)
            {
                ysSqlParam.Clear();
                ysSqlParam = null;
            }
            if (dt != null)
            {
                dt.Dispose();
            }

            #endregion
        }

        /// <summary>
        /// 获取只下传独立会员门店标记
        /// </summary>
        /// <returns></returns>
        public static string GetIsVipOnly(string branchNo)
        {
            // Both NULL and empty isviponly are reported as '0', and a missing branch also yields
            // "0" through the TryStr default. Only four-character branch numbers match.
            string sSql = " select (case when isnull(isviponly,'0')='' then '0' else isnull(isviponly,'0') end) from t_bd_branch_info where branch_no = @branchNo and len(branch_no) = 4 ";
            // The parameter is typed VarChar, and its value is set on the next line instead of in
            // the constructor.
            SqlParameter[] param ={
                                   new SqlParameter("@branchNo",SqlDbType.VarChar)
                               };
            // The value is assigned directly, with no null-to-empty step as in the other queries
            // of this class.
            param[0].Value = branchNo;
            // Trim runs after the default is applied, so a stored '1 ' comes back as "1".
            // Down_t_rm_vip_info then compares it with "0".
            return SIString.TryStr(DBCommon.db.GetSingle(sSql, param), "0").Trim();
        }

        /// <summary>
        /// 下传会员资料
        /// </summary>
        /// <param name="sqlite"></param>
        public void Down_t_rm_vip_info(SqlLiteHelper sqlite, string branch_no)
        {
            StringBuilder sbInsert = new StringBuilder();
            // The eShop5 list adds sale_id. Columns such as father_card, photo, oper_id,
            // modify_date and com_flag are in neither list and stay NULL.
            if (version == "eShop5")
            {
                sbInsert.Append("insert or ignore into t_rm_vip_info (card_id,card_no,card_type,vip_name,vip_sex,vip_tel,mobile,vip_email,social_id,bth_flag,birthday, ");
                sbInsert.Append("vip_add,vip_zip,vip_tax,vip_start_date,vip_end_date,sav_start_date,sav_end_date,use_num,save_amt,residual_amt,consum_amt,consum_count,");
                sbInsert.Append("card_status,now_acc_num,acc_num,dec_num,branch_no,oper_date,pass,homeplace,reg_place,live_place,company,favor,memo,sale_id)");
                sbInsert.Append(" values (@card_id,@card_no,@card_type,@vip_name,@vip_sex,@vip_tel,@mobile,@vip_email,@social_id,@bth_flag,@birthday, ");
                sbInsert.Append("@vip_add,@vip_zip,@vip_tax,@vip_start_date,@vip_end_date,@sav_start_date,@sav_end_date,@use_num,@save_amt,@residual_amt,@consum_amt,@consum_count,");
                sbInsert.Append("@card_status,@now_acc_num,@acc_num,@dec_num,@branch_no,@oper_date,@pass,@homeplace,@reg_place,@live_place,@company,@favor,@memo,@sale_id)");
            }
            else
            {
                // The base list has 36 columns and matches the 36 parameters in the else branch of
                // the row loop.
                sbInsert.Append("insert or ignore into t_rm_vip_info (card_id,card_no,card_type,vip_name,vip_sex,vip_tel,mobile,vip_email,social_id,bth_flag,birthday, ");
                sbInsert.Append("vip_add,vip_zip,vip_tax,vip_start_date,vip_end_date,sav_start_date,sav_end_date,use_num,save_amt,residual_amt,consum_amt,consum_count,");
                sbInsert.Append("card_status,now_acc_num,acc_num,dec_num,branch_no,oper_date,pass,homeplace,reg_place,live_place,company,favor,memo)");
                sbInsert.Append(" values (@card_id,@card_no,@card_type,@vip_name,@vip_sex,@vip_tel,@mobile,@vip_email,@social_id,@bth_flag,@birthday, ");
                sbInsert.Append("@vip_add,@vip_zip,@vip_tax,@vip_start_date,@vip_end_date,@sav_start_date,@sav_end_date,@use_num,@save_amt,@residual_amt,@consum_amt,@consum_count,");
                sbInsert.Append("@card_status,@now_acc_num,@acc_num,@dec_num,@branch_no,@oper_date,@pass,@homeplace,@reg_place,@live_place,@company,@favor,@memo)");
            }

            StringBuilder sbSelect = new StringBuilder();
            // WITH(NOLOCK) reads without taking shared locks, so rows being changed by other
            // sessions may be read before they commit. The left join keeps members whose branch_no
            // has no t_bd_branch_info row, and their c columns are NULL.
            sbSelect.AppendFormat("select t_rm_vip_info.* from t_rm_vip_info WITH(NOLOCK)  left join t_bd_branch_info c on t_rm_vip_info.branch_no = c.branch_no where 1=1 ");
            //是否只允许下传独立会员门店商品信息
            string isViponly = GetIsVipOnly(branch_no);
            // Branch "0000" skips the isviponly filter and receives every member. Other branches
            // get either only their own members, when isviponly is '1', or members of branches not
            // marked '1'.
            if (branch_no != "0000")
            {
                if (isViponly == "0")
                {
                    // isnull maps a NULL flag to '0', including the NULL from a member whose
                    // branch is missing from t_bd_branch_info, so such members pass. Example:
                    // branch 0102, flagged '0', receives members of 0101 and 0102 but not of a
                    // branch 0103 flagged '1'.
                    sbSelect.Append(" and isnull(c.isviponly,'0')<>'1' ");
                }
                else
                {
                    // Any GetIsVipOnly result other than "0" takes this branch. The member must
                    // belong to the requesting branch, and that branch must be flagged '1' on the
                    // server.
                    sbSelect.Append(" and c.isviponly='1' and t_rm_vip_info.branch_no=@branch_no ");
                }
            }

            // @branch_no is always bound, whichever condition was appended.
            DataTable dt = DBCommon.db.GetData(sbSelect.ToString(), new SqlParameter[] { new SqlParameter("@branch_no", branch_no ?? "") });
            List<SqlLiteTranParam> ysSqlParam = new List<SqlLiteTranParam>();
            // Both the 50000 write and the remainder write sit inside this check, so an empty
            // result makes no call at all.
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    SqlLiteTranParam param = new SqlLiteTranParam();
                    param.sql = sbInsert.ToString();
                    if (version == "eShop5")
                    {
                        // For eShop5 the server result must include sale_id. The other 36
                        // parameters match the base list.
                        param.param = new SQLiteParameter[] { 
                        new SQLiteParameter("@card_id",dr["card_id"]),
                        new SQLiteParameter("@card_no",dr["card_no"]),
                        new SQLiteParameter("@card_type",dr["card_type"]),
                        new SQLiteParameter("@vip_name",dr["vip_name"]),
                        new SQLiteParameter("@vip_sex",dr["vip_sex"]),
                        new SQLiteParameter("@vip_tel",dr["vip_tel"]),
                        new SQLiteParameter("@mobile",dr["mobile"]),
                        new SQLiteParameter("@vip_email",dr["vip_email"]),
                        new SQLiteParameter("@social_id",dr["social_id"]),
                        new SQLiteParameter("@bth_flag",dr["bth_flag"]),
                        new SQLiteParameter("@birthday",dr["birthday"]),
                        new SQLiteParameter("@vip_add",dr["vip_add"]),
                        new SQLiteParameter("@vip_zip",dr["vip_zip"]),
                        new SQLiteParameter("@vip_tax",dr["vip_tax"]),
                        new SQLiteParameter("@vip_start_date",dr["vip_start_date"]),
                        new SQLiteParameter("@vip_end_date",dr["vip_end_date"]),
                        new SQLiteParameter("@sav_start_date",dr["sav_start_date"]),
                        new SQLiteParameter("@sav_end_date",dr["sav_end_date"]),
                        new SQLiteParameter("@use_num",dr["use_num"]),
                        new SQLiteParameter("@save_amt",dr["save_amt"]),
                        new SQLiteParameter("@residual_amt",dr["residual_amt"]),
                        new SQLiteParameter("@consum_amt",dr["consum_amt"]),
                        new SQLiteParameter("@consum_count",dr["consum_count"]),
                        new SQLiteParameter("@card_status",dr["card_status"]),
                        new SQLiteParameter("@now_acc_num",dr["now_acc_num"]),
                        new SQLiteParameter("@acc_num",dr["acc_num"]),
                        new SQLiteParameter("@dec_num",dr["dec_num"]),
                        new SQLiteParameter("@branch_no",dr["branch_no"]),
                        new SQLiteParameter("@oper_date",dr["oper_date"]),
                        new SQLiteParameter("@pass",dr["pass"]),
                        new SQLiteParameter("@homeplace",dr["homeplace"]),
                        new SQLiteParameter("@reg_place",dr["reg_place"]),
                        new SQLiteParameter("@live_place",dr["live_place"]),
                        new SQLiteParameter("@company",dr["company"]),
                        new SQLiteParameter("@favor",dr["favor"]),
                        new SQLiteParameter("@memo",dr["memo"]),
                        new SQLiteParameter("@sale_id",dr["sale_id"])
                    };
                    }
                    else
                    {
                        // These 36 parameters follow the base insert's column order.
                        param.param = new SQLiteParameter[] { 
                        new SQLiteParameter("@card_id",dr["card_id"]),
                        new SQLiteParameter("@card_no",dr["card_no"]),
                        new SQLiteParameter("@card_type",dr["card_type"]),
                        new SQLiteParameter("@vip_name",dr["vip_name"]),
                        new SQLiteParameter("@vip_sex",dr["vip_sex"]),
                        new SQLiteParameter("@vip_tel",dr["vip_tel"]),
                        new SQLiteParameter("@mobile",dr["mobile"]),
                        new SQLiteParameter("@vip_email",dr["vip_email"]),
                        new SQLiteParameter("@social_id",dr["social_id"]),
                        new SQLiteParameter("@bth_flag",dr["bth_flag"]),
                        new SQLiteParameter("@birthday",dr["birthday"]),
                        new SQLiteParameter("@vip_add",dr["vip_add"]),
                        new SQLiteParameter("@vip_zip",dr["vip_zip"]),
                        new SQLiteParameter("@vip_tax",dr["vip_tax"]),
                        new SQLiteParameter("@vip_start_date",dr["vip_start_date"]),
                        new SQLiteParameter("@vip_end_date",dr["vip_end_date"]),
                        new SQLiteParameter("@sav_start_date",dr["sav_start_date"]),
                        new SQLiteParameter("@sav_end_date",dr["sav_end_date"]),
                        new SQLiteParameter("@use_num",dr["use_num"]),
                        new SQLiteParameter("@save_amt",dr["save_amt"]),
                        new SQLiteParameter("@residual_amt",dr["residual_amt"]),
                        new SQLiteParameter("@consum_amt",dr["consum_amt"]),
                        new SQLiteParameter("@consum_count",dr["consum_count"]),
                        new SQLiteParameter("@card_status",dr["card_status"]),
                        new SQLiteParameter("@now_acc_num",dr["now_acc_num"]),
                        new SQLiteParameter("@acc_num",dr["acc_num"]),
                        new SQLiteParameter("@dec_num",dr["dec_num"]),
                        new SQLiteParameter("@branch_no",dr["branch_no"]),
                        new SQLiteParameter("@oper_date",dr["oper_date"]),
                        new SQLiteParameter("@pass",dr["pass"]),
                        new SQLiteParameter("@homeplace",dr["homeplace"]),
                        new SQLiteParameter("@reg_place",dr["reg_place"]),
                        new SQLiteParameter("@live_place",dr["live_place"]),
                        new SQLiteParameter("@company",dr["company"]),
                        new SQLiteParameter("@favor",dr["favor"]),
                        new SQLiteParameter("@memo",dr["memo"])};
                    }

                    ysSqlParam.Add(param);

                    // Member rows come back from one unpaged query. Only the SQLite side is split
                    // into transactions of at most 50000 statements.
                    if (ysSqlParam.Count >= 50000)
                    {
                        // Example: 120000 members are written at 50000 and 100000, and the last
                        // 20000 go in the remainder call below.
                        sqlite.ExecuteSqlTran(ysSqlParam);
                        ysSqlParam = new List<SqlLiteTranParam>();
                    }
                }

                // The remainder is written inside the row check. If the query returned no rows,
                // nothing was queued and nothing is written.
                if (ysSqlParam.Count > 0)
                {
                    sqlite.ExecuteSqlTran(ysSqlParam);
                }

            }

            #region 释放资源

            sbInsert = null;
            if (ysSqlParam != null)
            {
                ysSqlParam.Clear();
                ysSqlParam = null;
            }
            if (dt != null)
            {
                dt.Dispose();
            }

            #endregion
        }

        /// <summary>
        /// 创建机器菜单图
        /// </summary>
        /// <param name="sqlite"></param>
        public void Create_t_sys_plukey_item(SqlLiteHelper sqlite)
        {
            // The table is created only for "eShop5". Other versions have no t_sys_plukey_item.
            if (version == "eShop5")
            {
                // The table is created only under eShop5, with item_no as the key. The carriage
                // returns and tabs in the text are whitespace to SQLite.
                String sSql = "CREATE TABLE t_sys_plukey_item(\r\t\t                        item_no varchar(20) NOT NULL PRIMARY KEY,\r\t\t                        item_name varchar(50) NULL,\r\t\t                        memo varchar(50) NULL   )";
                sqlite.ExecuteSql(sSql);
            }
        }

        /// <summary>
        /// 创建称重量方类SQL
        /// </summary>
        /// <param name="sqlite"></param>
        public void Create_t_rm_balance(SqlLiteHelper sqlite)
        {
            // The key is named pk_t_sys_plukey, the same name used by t_sys_plukey below.
            string sSql = "CREATE TABLE t_rm_balance (\r\n                            [flow] varchar(6)      NULL ,\r\n                            [partno] varchar(6)    NULL ,\r\n                            [id] varchar(6)        NULL ,\r\n                            [item_no] varchar(13)  NOT NULL ,\r\n                            [weighing] varchar(1)  NULL ,\r\n                            [usedate] varchar(3)  NULL ,\r\n                            [bartype] varchar(2)  NULL ,\r\n                            [unit] varchar(1)  NULL ,\r\n                            [tare] decimal(14, 4) NULL ,\r\n                            [packtype] varchar(1)  NULL ,\r\n                            [packweight] decimal(14, 4) NULL ,\r\n                            [packerror] varchar(2)  NULL ,\r\n                            [account] varchar(10)  NULL ,\r\n                            [other1] varchar(10)  NULL ,\r\n                            [other2] varchar(10)  NULL ,\r\n                            [other3] varchar(10)  NULL ,\r\n                            [other4] varchar(10)  NULL ,\r\n                            [other5] varchar(10)  NULL ,\r\n                            [other6] varchar(10)  NULL ,\r\n                            [other7] varchar(10)  NULL ,\r\n                            [other8] varchar(10)  NULL ,\r\n                            constraint pk_t_sys_plukey primary key(item_no)\r\n                            )";
            // item_no is NOT NULL and the key, so each item has at most one row here. The
            // bracketed names are quoted identifiers to SQLite.
            sqlite.ExecuteSql(sSql);
        }

        /// <summary>
        /// 创建POS机功能键缓存SQL
        /// </summary>
        /// <param name="sqlite"></param>
        public void Create_t_rm_function(SqlLiteHelper sqlite)
        {
            // func_id is NOT NULL and the key. The tab characters in the text are whitespace to
            // SQLite.
            string sSql = "CREATE TABLE t_rm_function (\r\n                            func_id\tvarchar(4) not null,\r\n                            func_name varchar(20),\r\n                            func_udname varchar(20),\r\n                            pos_key\tvarchar(10),\r\n                            flag\tvarchar(1),\r\n                            type\tvarchar(1),\r\n                            memo\tvarchar(255),\r\n                            constraint pk_t_rm_function primary key(func_id) )";
            sqlite.ExecuteSql(sSql);
        }

        /// <summary>
        /// 创建POS机本地错误日志表SQL
        /// </summary>
        /// <param name="sqlite"></param>
        public void Create_t_sys_error_info(SqlLiteHelper sqlite)
        {
            // The declared type is int rather than INTEGER, so flow_id is an ordinary key column
            // and not SQLite's rowid, and it is not assigned automatically.
            string sSql = "CREATE TABLE t_sys_error_info(\r\n                           flow_id int, \r\n                           error_no varchar(20),\r\n                           error_info varchar(255),\r\n                           constraint pk_t_sys_error_info primary key(flow_id))";
            sqlite.ExecuteSql(sSql);
        }

        /// <summary>
        /// 创建信息反馈POSSQL
        /// </summary>
        /// <param name="sqlite"></param>
        public void Create_t_sys_mailmsg_info(SqlLiteHelper sqlite)
        {
            // flow_id INTEGER primary key is the rowid, so an insert that leaves it out or passes
            // NULL gets the next number. msg_subject, msg_type, msg_flag and oper_id are NOT NULL.
            String sSql = "CREATE TABLE t_sys_mailmsg_info (\r\n                            flow_id       INTEGER  primary key NOT NULL,\r\n                            msg_from      varchar(6) null,\r\n                            msg_branch    varchar(512) null,\r\n                            msg_oper      varchar(512) null,\r\n                            msg_subject   varchar(30) not null,\r\n                            msg_detail    varchar(1024) null,\r\n                            msg_type      varchar(1) not null,\r\n                            msg_flag      varchar(1) not null,\r\n                            oper_id       varchar(4) not null,\r\n                            oper_date     datetime null,\r\n                            com_flag      varchar(1) null )";
            sqlite.ExecuteSql(sSql);
        }

        /// <summary>
        /// 创建POS机功能键商品绑定表SQL
        /// </summary>
        /// <param name="sqlite"></param>
        public void Create_t_sys_plukey(SqlLiteHelper sqlite)
        {
            // Only item_no is required. plu_key is a single nullable character.
            String sSql = "CREATE TABLE t_sys_plukey (\r\n                            item_no varchar(20) not null,\r\n                            item_name varchar(50) null,\r\n                            plu_key varchar(1) null,\r\n                            memo varchar(50) null,\r\n                            constraint pk_t_sys_plukey primary key(item_no)\r\n                            )";
            sqlite.ExecuteSql(sSql);
        }

        /// <summary>
        /// 创建本地POS机客显设置SQL
        /// </summary>
        /// <param name="sqlite"></param>
        public void Create_t_sys_pos_display(SqlLiteHelper sqlite)
        {
            // flowid INTEGER primary key is the rowid. dev_name, dev_std and port_type are
            // required, and disp_light defaults to 0 when it is omitted.
            string sSql = "CREATE TABLE t_sys_pos_display (\r\n                                flowid      INTEGER primary key NOT NULL,\r\n                                dev_name    varchar(60) not null,\r\n                                dev_std     smallint  not null,\r\n                                port_type   varchar(3) not null,\r\n                                baudrate    numeric(8) null,\r\n                                parity      varchar(1) null,\r\n                                databit     smallint null,\r\n                                stopbit     smallint null,\r\n                                flag_dtr    smallint null,\r\n                                flag_rts    smallint null,\r\n                                disp_lines  smallint null,\r\n                                disp_lang   varchar(4) null,\r\n                                disp_length smallint null,\r\n                                init_cmd    varchar(30) null,\r\n                                disp_cmd_10 varchar(30) null,\r\n                                disp_cmd_11 varchar(30) null,\r\n                                disp_cmd_12 varchar(30) null,\r\n                                disp_cmd_20 varchar(30) null,\r\n                                disp_cmd_21 varchar(30) null,\r\n                                disp_cmd_22 varchar(30) null,\r\n                                disp_light  smallint default(0),\r\n                                disp_black  varchar(40) null,\r\n                                disp_price  varchar(40) null,\r\n                                disp_total  varchar(40) null,\r\n                                disp_paid   varchar(40) null,\r\n                                disp_chge   varchar(40) null,\r\n                                func_sound  smallint null,\r\n                                sound_cmd1  varchar(40) null,\r\n                                sound_cmd2  varchar(40) null,\r\n                                sound_cmd3  varchar(40) null\r\n                                )";
            sqlite.ExecuteSql(sSql);
        }

        /// <summary>
        /// 创建本地POS机打印机设置SQL
        /// </summary>
        /// <param name="sqlite"></param>
        public void Create_t_sys_pos_printer(SqlLiteHelper sqlite)
        {
            // flowid is again the rowid. dev_name, dev_std and port_type are required, and every
            // other printer setting may be NULL.
            string sSql = "CREATE TABLE t_sys_pos_printer (\r\n                            flowid        INTEGER primary key NOT NULL,\r\n                            dev_name      varchar(60) not null,\r\n                            dev_std       smallint    not null,\r\n                            port_type     varchar(3)  not null,\r\n                            baudrate      numeric(8)  null,\r\n                            parity        varchar(1)  null,\r\n                            databit       smallint null,\r\n                            stopbit       smallint null,\r\n                            flag_dtr      smallint null,\r\n                            flag_rts      smallint null,\r\n                            printer_hz    varchar(1)  null,\r\n                            printer_type  integer  null,\r\n                            printer_delay integer  null,\r\n                            printer_init  varchar(40) null,\r\n                            printer_big   varchar(40) null,\r\n                            printer_cut   varchar(40) null )";
            sqlite.ExecuteSql(sSql);
        }

        #endregion
        
    }
}
