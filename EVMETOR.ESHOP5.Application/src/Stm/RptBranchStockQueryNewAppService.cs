/*
 * Builds and runs the branch stock report. Each call first executes the stored procedure
 * pr_rpt_item_branch_stock, passing prefix patterns built from the request conditions plus the
 * operator, login branch and trade type. In the same batch it then selects the report columns from
 * the global temporary table ##report. Query wraps that select in a CTE, numbers the rows with
 * ROW_NUMBER and returns one page. QuerySum runs the same batch but returns a row count and the
 * summed total_qty, which CreateReportSum copies into a ReportSumDTO. Both run inside a
 * ReadUncommitted transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using System.Text;
using System.Text.RegularExpressions;

using System.Linq.Expressions;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.PublicComponent;
using System.Data.Entity;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class RptBranchStockQueryNewAppService : BaseReportAppService<RptBranchStockQueryNewDTO>

	{

        /// <summary>
        /// Ignores every argument and returns a fixed select from ##report. That table is only read
        /// after GetProcSqlString's exec in the same batch, so this text cannot run on its own. Its
        /// column list decides which RptBranchStockQueryNewDTO properties get filled.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql =@"select branch_no, branch_name, item_no, item_subno, item_name,
item_barcode, color_name, size_name, season_name, year_no,
in_price, sale_price, total_qty
from ##report ";

            return sql;

        }
        protected virtual string GetProcSqlString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("exec pr_rpt_item_branch_stock @branch_no=@branch_no,@item_no=@item_no,@item_clsno=@item_clsno,@item_subno=@item_subno,@sup_no=@sup_no,@item_brand=@item_brand,@branch_area=@branch_area,@oper_id=@oper_id,@season_id=@season_id,@year_no=@year_no,@item_barcode=@item_barcode,@login_branch_no=@login_branch_no,@trade_type=@trade_type;");
            return sb.ToString(); ;
        }

        /// <summary>
        /// 获取汇总列
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // isnull makes rows with a null quantity count as zero in the sum. The alias total_qty
            // matches the DTO property of the same name.
            return " SUM(isnull(total_qty,0)) AS total_qty "; 
        }

        /// <summary>
        /// Unlike reports that only add parameters for the conditions given, this method always
        /// adds all ten parameters the exec needs. A present, non-blank value is trimmed and gets a
        /// trailing "%", e.g. " A01 " becomes "A01%". A missing or blank condition becomes a bare
        /// "%". A key whose JSON value is null makes ToObject&lt;string&gt;() return null, so Trim
        /// throws NullReferenceException.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> list = new List<SqlParameter>();

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))//上级店铺代码
            {
                list.Add(new SqlParameter("@branch_no",  conditions["branch_no"].ToObject<string>().Trim()+"%"));
            }
            else
            {

                list.Add(new SqlParameter("@branch_no", "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))//款号代码
            {
                list.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim()+"%"));
            }
            else
            {
                list.Add(new SqlParameter("@item_no", "%"));

            }

            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))//货号代码
            {
                list.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim()+"%"));
            }
            else
            {
                list.Add(new SqlParameter("@item_subno", "%"));

            }

            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))//地区代码
            {
                list.Add(new SqlParameter("@branch_area",  conditions["branch_area"].ToObject<string>().Trim()+"%"));
            }
            else
            {

                list.Add(new SqlParameter("@branch_area", "%"));

            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))//分类
            {
                list.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()+"%"));
            }
            else
            {
                list.Add(new SqlParameter("@item_clsno", "%"));

            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))//品牌代码
            {
                list.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()+"%"));
            }
            else
            {
                list.Add(new SqlParameter("@item_brand", "%"));

            }

            // The request key is "supplier", but the procedure parameter is @sup_no.
            if (conditions.ContainsKey("supplier") && !string.IsNullOrEmpty(conditions["supplier"].ToObject<string>().Trim()))//供应链代码
            {
                list.Add(new SqlParameter("@sup_no", conditions["supplier"].ToObject<string>().Trim()+"%"));
            }
            else
            {

                list.Add(new SqlParameter("@sup_no", "%"));
            }


            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))//条码
            {
                list.Add(new SqlParameter("@item_barcode",conditions["item_barcode"].ToObject<string>().Trim()+"%"));
            }
            else
            {
                list.Add(new SqlParameter("@item_barcode", "%"));

            }

            //年份
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim()+"%"));
            }
            else
            {

                list.Add(new SqlParameter("@year_no", "%"));

            }

            //季节
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()+"%"));
            }
            else
            {

                list.Add(new SqlParameter("@season_id", "%"));

            }

            return list;
        }

		/// <summary>
        /// 用于暂时存储需要排序的临时表的默认order by 条件子句（不是sql字符串）
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Used when the caller passes no sort, or a sort the regex in Query rejects. It
            // carries its own direction because Query only adds ASC or DESC for a caller-supplied
            // sort.
            return "item_no asc";
        }

        /// <summary>
        /// Puts the exec, the ##report select, the ordering, the optional filter and the row bounds
        /// into one SQL batch. It runs that batch through the repository's Entity Framework
        /// database and returns the mapped rows.
        /// </summary>
        public override List<RptBranchStockQueryNewDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            var sqlString = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);//生成sql字符串

            var procString = GetProcSqlString();

            var sqlParams = GetParams(conditions, time);//生成SqlParameter［］参数列表

            // These three parameters come from the logged-in context rather than from conditions.
            // They complete the set of thirteen that the exec string names.
            sqlParams.Add(new SqlParameter("@oper_id", SqlDbType.VarChar, 8) { SqlValue = currentOperId });
            sqlParams.Add(new SqlParameter("@login_branch_no", SqlDbType.VarChar, 8) { SqlValue = currentBranchNo });
            sqlParams.Add(new SqlParameter("@trade_type", SqlDbType.VarChar, 20) { SqlValue = currentBranchTradeType });

            string defaultSort = this.GetDefaultSort();


            string filter = string.Empty;//后置过滤，类似UI里面过滤条件，但该条件在分页前执行，一般用于两表关联查询时，第一表的过滤条件

            if (conditions.ContainsKey("filter"))
            {
                filter = SafeFilter(conditions["filter"].ToObject<string>());
            }
            if (string.IsNullOrEmpty(sqlString))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            //排序字段只允许列名字符
            if (!string.IsNullOrEmpty(sort) && !Regex.IsMatch(sort, @"^[\w\s,.\[\]]+$"))
            {
                sort = null;
            }

            var orderConditionString = defaultSort;
            if (!string.IsNullOrEmpty(sort))
            {
                orderConditionString = sort;
            }



            // The filter sits in ret's WHERE clause, so ROW_NUMBER counts only the rows that pass
            // it. The bounds are inclusive and start at 1: begin 21 and end 40 returns the 20 rows
            // numbered 21 to 40. With neither bound set, every row is returned.
            var fullSqlString = string.Format(@"set ARITHABORT ON; {0}; WITH det AS({1}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {2} {3}) AS rn, * FROM det WHERE 1=1 {4} ) SELECT * FROM ret WHERE 1=1 {5} {6} ; set ARITHABORT OFF ", procString, sqlString, orderConditionString, !string.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : "", !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "", (beginPosition.HasValue) ? string.Format(" AND rn >= {0}", beginPosition.Value) : "", (endPosition.HasValue) ? string.Format(" AND rn <= {0}", endPosition.Value) : "");

             
            // SqlQuery is lazily enumerated, so ToList must run before Commit for the query to
            // execute inside this transaction.
            using (var transaction = Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted))
            {
                try
                {


                    var result = Repository.Database.SqlQuery<RptBranchStockQueryNewDTO>(fullSqlString, sqlParams.ToArray());

                    List<RptBranchStockQueryNewDTO> plist = result.ToList();

                    transaction.Commit();
                    return plist;
                }

                catch (Exception ex)
                {
                    // The transaction is rolled back before the exception is rethrown to the
                    // caller.
                    transaction.Rollback();
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Only the first row of QuerySum's table is used. Its total column becomes sum.total, and
        /// the other columns are copied into sum.row. The level is forced to 0. The timestamp is
        /// set even when no row came back.
        /// </summary>
        public override ReportSumDTO<RptBranchStockQueryNewDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            ReportSumDTO<RptBranchStockQueryNewDTO> sum = new ReportSumDTO<RptBranchStockQueryNewDTO>();

            var dt = this.QuerySum(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            if (dt != null && dt.Rows.Count > 0)
            {
                var row = dt.Rows[0];
                sum.total = SIConverter.TryInt(row["total"]);
                SyncPropertyValue(sum.row, row);                
                sum.row.level = 0;
            }

            sum.time = DateTime.Now;

            return sum;
        }

        /// <summary>
        /// Repeats Query's parameter and filter setup but never pages or sorts. It passes null as
        /// the time to GetParams, which this class ignores anyway.
        /// </summary>
        private DataTable QuerySum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {

            var sqlString = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);//生成sql字符串
            var procString = GetProcSqlString();
            var sumSql = GetSumSqlString();

            string filter = string.Empty;//后置过滤，类似UI里面过滤条件，但该条件在分页前执行，一般用于两表关联查询时，第一表的过滤条件

            if (conditions.ContainsKey("filter"))
            {
                filter = SafeFilter(conditions["filter"].ToObject<string>());
            }

            var sqlParams = this.GetParams(conditions,null);//生成SqlParameter［］参数列表
            sqlParams.Add(new SqlParameter("@oper_id", SqlDbType.VarChar, 8) { SqlValue = currentOperId });
            sqlParams.Add(new SqlParameter("@login_branch_no", SqlDbType.VarChar, 8) { SqlValue = currentBranchNo });
            sqlParams.Add(new SqlParameter("@trade_type", SqlDbType.VarChar, 20) { SqlValue = currentBranchTradeType });
            if (string.IsNullOrEmpty(sqlString))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            // COUNT(2) counts every row because the constant is never null. With a filter the tail
            // reads "SELECT COUNT(2) AS total , SUM(isnull(total_qty,0)) AS total_qty FROM det
            // WHERE 1=1 AND <filter>".
            var fullSqlString = string.Format(@"set ARITHABORT ON; {0}; WITH det AS({1}) SELECT COUNT(2) AS total {2} FROM det WHERE 1=1 {3} ;set ARITHABORT OFF  ", procString, sqlString, !string.IsNullOrEmpty(sumSql) ? ("," + sumSql) : ""
                , !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "");
                
            //执行

            using (SqlConnection sqlConnection = new SqlConnection(this.Repository.Database.Connection.ConnectionString))
            {
                if (sqlConnection.State != ConnectionState.Open)
                {
                    sqlConnection.Open();
                }

                using (var transaction = sqlConnection.BeginTransaction(IsolationLevel.ReadUncommitted))
                {
                    try
                    {

                        var command = new SqlCommand(fullSqlString, sqlConnection,transaction);
                        // The timeout is 360 seconds, because the batch includes the whole
                        // procedure run as well as the aggregate.
                        command.CommandTimeout = 360;
                        command.Parameters.AddRange(sqlParams.ToArray());

                        var newDataTable = new DataTable();


                        SqlDataAdapter dataAdapter = new SqlDataAdapter(command);
                        // Fill executes the command inside the transaction and loads the single
                        // aggregate row.
                        dataAdapter.Fill(newDataTable);

                        transaction.Commit();
                        return newDataTable;
                    }

                    catch (Exception ex)
                    {
                        transaction.Rollback();
                        throw ex;
                    }
                }
            }
        }

	}

}
