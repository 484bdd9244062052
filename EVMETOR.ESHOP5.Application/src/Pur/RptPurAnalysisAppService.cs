/*
 * Produces a purchase-analysis report from SQL Server, returning either one page of rows or a
 * single row of totals. Query and QuerySum each send one batch: first the stored procedure
 * pr_get_item_pur_Analysis, then a CTE over the global temporary table ##RptItemPur_Analysiss,
 * filtered by an optional caller filter. GetParams turns the caller's conditions into pattern
 * parameters, and both paths then add the operator, login branch, area-login flag and area number
 * the procedure also expects. RptPurAnalysisDTO receives the selected columns by name.
 * RptPurAnalysisGridColumnCtrl adds the cost price and amount grid columns only for operators
 * holding the Cost or Purchase price right.
 */
namespace EVMETOR.ESHOP5.Application.Pur
{
    using Newtonsoft.Json.Linq;
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Common;
    using EVMETOR.ESHOP5.Domain.Admin.Contract;
    using EVMETOR.ESHOP5.Domain.Admin.Implement;
    using EVMETOR.ESHOP5.Entity;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Entity;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Report service whose SQL pieces (procedure call, detail select, sum list, parameters,
    /// default sort) are assembled by Query for paged rows and by QuerySum for totals.
    /// </summary>
    public class RptPurAnalysisAppService : BasePurchaseReportAppService<RptPurAnalysisDTO>
    {
        /// <summary>
        /// Ignores every argument and returns a fixed select, so all filtering happens through the
        /// procedure parameters and the caller's filter. Query and QuerySum wrap this text in a CTE
        /// named det. CONVERT style 23 renders newprod_tiem as yyyy-mm-dd text, which is why the
        /// DTO holds it as a string.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = @"	select 
								item_no,item_picture,
								stock_qty ,
								cost_price,
								stock_amt,
								item_name, 
								item_subno, 
								item_clsno,  
								item_brand,
								item_brandname, 
								purchase_spec,  
								main_supcust, 
								item_clsname,
								item_size,
								purchase_tax
								,item_clsno0,
								item_kbname,
								unit_no,
								sup_name,
								po_cycle,
								prev_week_saleqty,
								avg_4week_saleqty,
								cur_week_saleqty,
								route_qty,
								safe_qty,
								recomm_qty,
								saleDays , 
								pro_code1,
								pro_code2,  
								pro_code3,  
								pro_code4,
							    item_barcode,
                                color_id,
                                color_name,
                                size_id,
                                size_name,
                                season_name,
                                year_no,
                                CONVERT(VARCHAR(15), newprod_tiem, 23) AS newprod_tiem
							from ##RptItemPur_Analysiss ";
            return sql;
        }
        protected virtual string GetProcSqlString()
        {


            StringBuilder strSql = new StringBuilder();
            strSql.Append(@"exec pr_get_item_pur_Analysis 
								@oper_id=@oper_id,@login_branch_no=@login_branch_no,@isAreaLogin=@isAreaLogin,
								@AreaNo=@AreaNo,@branch_no=@branch_no,@item_no=@item_no,@item_clsno=@item_clsno,@item_brand=@item_brand,@supcust_no=@supcust_no,@year_no=@year_no,@season_no=@season_no,@item_barcode=@item_barcode;");


            return strSql.ToString();
        }

        /// <summary>
        /// Column list placed after COUNT in QuerySum's select, with a leading comma. Its aliases
        /// match DTO property names, so CreateReportSum can copy them onto the summary row.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(stock_qty) AS stock_qty ,SUM(stock_amt) AS stock_amt,
                     SUM(prev_week_saleqty) AS prev_week_saleqty,
                     SUM(cur_week_saleqty) AS cur_week_saleqty,SUM(route_qty) AS route_qty,
                     SUM(recomm_qty) AS recomm_qty
                   ";
        }

        /// <summary>
        /// Always returns the same eight parameters, whatever the conditions contain. A present,
        /// non-blank value is trimmed and gets a trailing %: " 01 " becomes "01%". A missing or
        /// blank key yields "%" alone, so the procedure still receives a value. The time argument
        /// is not read.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {

            List<SqlParameter> parameters = new List<SqlParameter>();

            // ------ [branch_no门店编号] ------ //
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                parameters.Add(new SqlParameter("@branch_no", "%"));
            }

            // ------ [item_no商品编号] ------ //
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                parameters.Add(new SqlParameter("@item_no", "%"));
            }

            // ------ [item_clsno分类编码] ------ //
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                parameters.Add(new SqlParameter("@item_clsno", "%"));
            }

            // ------ [item_brand品牌编码] ------ //
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                parameters.Add(new SqlParameter("@item_brand", "%"));
            }

            // ------ [supcust_no供应商] ------ //
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                parameters.Add(new SqlParameter("@supcust_no", "%"));
            }

            // ------ [item_barcode条码] ------ //
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                parameters.Add(new SqlParameter("@item_barcode", "%"));
            }

            //--年度
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                parameters.Add(new SqlParameter("@year_no", "%"));
            }

            //--季节
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // The condition key here is season_id, but the parameter it feeds is @season_no,
                // which is the name the procedure call uses.
                parameters.Add(new SqlParameter("@season_no", conditions["season_id"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                parameters.Add(new SqlParameter("@season_no", "%"));
            }

            return parameters;
        }

        protected override string GetDefaultSort()
        {
            return "item_no asc";
        }


        /// <summary>
        /// Builds one batch that runs the procedure, wraps GetSqlString in det, numbers the rows as
        /// rn by the chosen sort and filters by the rn range. It then reads the result into DTOs
        /// inside a read-uncommitted transaction.
        /// </summary>
        public override List<RptPurAnalysisDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {

            string baseSql = this.GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string procSql = this.GetProcSqlString();
            List<SqlParameter> parameters = this.GetParams(conditions, time);

            // These four values are not part of GetParams and are added here, on top of its eight
            // parameters. QuerySum repeats the same four, so both batches call the procedure with
            // the same arguments. isAreaLogin is sent as the text "1" or "0".
            parameters.Add(new SqlParameter("@oper_id", SqlDbType.VarChar, 8) { SqlValue = currentOperId });
            parameters.Add(new SqlParameter("@login_branch_no", SqlDbType.VarChar, 8) { SqlValue = currentBranchNo });
            parameters.Add(new SqlParameter("@isAreaLogin", SqlDbType.VarChar, 1) { SqlValue = isAreaLogin ? "1" : "0" });
            parameters.Add(new SqlParameter("@AreaNo", SqlDbType.VarChar, 20) { SqlValue = currentAreaNo });

            string defaultSort = this.GetDefaultSort();
            string filter = string.Empty;
            if (conditions.ContainsKey("filter"))
            {
                // The filter string is spliced into the SQL text after AND, not passed as a
                // parameter, so it has to be valid against det's column names.
                filter = SafeFilter(conditions["filter"].ToObject<string>());
            }
            if (string.IsNullOrEmpty(baseSql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            string strSort = defaultSort;
            // A caller sort is used only if it consists of word characters, whitespace, commas and
            // dots: "stock_qty, item_no" is accepted, while "item_no;x" falls back to
            // GetDefaultSort. The result is spliced into ORDER BY.
            if (!string.IsNullOrEmpty(sort) && Regex.IsMatch(sort, @"^[\w\s,\.]+$"))
            {
                strSort = sort;
            }
            string strAsc = string.Empty;
            // The direction is added only when the caller supplied a sort, because the default
            // sort already ends in asc.
            if (!string.IsNullOrEmpty(sort))
            {
                strAsc = asc ? "ASC" : "DESC";
            }
            string strWhere = string.Empty;
            if (!string.IsNullOrEmpty(filter))
            {
                strWhere = string.Format("AND {0}", filter);
            }
            // rn starts at 1 and both bounds are inclusive: begin 21 and end 40 return the second
            // page of 20. A missing bound leaves that side open, and with neither bound every row
            // comes back.
            string strPagerBegin = beginPosition.HasValue ? string.Format(" AND rn >= {0}", beginPosition.Value) : "";
            string strPagerEnd = endPosition.HasValue ? string.Format(" AND rn <= {0}", endPosition.Value) : "";

            // Example of the shape produced: set ARITHABORT ON; exec ...;; WITH det AS(select
            // ...), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY item_no asc ) AS rn, * FROM det
            // WHERE 1=1 ) SELECT * FROM ret WHERE 1=1 AND rn >= 1 AND rn <= 20 ; set ARITHABORT
            // OFF. The WHERE 1=1 lets each optional clause start with AND.
            string sql = string.Format(@"set ARITHABORT ON; {0}; WITH det AS({1}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {2} {3}) AS rn, * FROM det WHERE 1=1 {4} ) SELECT * FROM ret WHERE 1=1 {5} {6} ; set ARITHABORT OFF "
                , procSql, baseSql, strSort, strAsc, strWhere, strPagerBegin, strPagerEnd);
            // ReadUncommitted lets the report read rows other transactions have not yet committed.
            using (DbContextTransaction trans = Repository.Database.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted))
            {
                try
                {


                    var query = Repository.Database.SqlQuery<RptPurAnalysisDTO>(sql, parameters.ToArray());

                    // SqlQuery executes lazily, so ToList has to run before Commit for the rows to
                    // be read inside the transaction.
                    List<RptPurAnalysisDTO> list = query.ToList();
                    trans.Commit();
                    return list;
                }

                catch (Exception ex)
                {
                    // On any failure the transaction is rolled back and the exception is thrown
                    // again to the caller.
                    trans.Rollback();
                    throw ex;
                }
            }

        }

        /// <summary>
        /// Fills the summary from the first row of QuerySum: total comes from the COUNT column, and
        /// the other columns are handed to SyncPropertyValue with the summary row. When no table or
        /// no row comes back, total and the row stay as constructed, yet time is still set.
        /// </summary>
        public override ReportSumDTO<RptPurAnalysisDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {

            ReportSumDTO<RptPurAnalysisDTO> reportSum = new ReportSumDTO<RptPurAnalysisDTO>();
            DataTable dtSum = QuerySum(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            if (dtSum != null && dtSum.Rows.Count > 0)
            {
                DataRow dr = dtSum.Rows[0];
                reportSum.total = SIConverter.TryInt(dr["total"]);
                SyncPropertyValue(reportSum.row, dr);
                reportSum.row.level = 0;
            }

            reportSum.time = DateTime.Now;
            return reportSum;
        }

        /// <summary>
        /// Mirrors Query without paging or sorting, counting and summing det under the same filter,
        /// so total covers every row the same conditions would match. It runs on its own
        /// SqlConnection, opened from the context's connection string rather than through
        /// Repository.Database.
        /// </summary>
        private DataTable QuerySum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {

            string baseSql = this.GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string procSql = this.GetProcSqlString();
            string sumSql = this.GetSumSqlString();
            string filter = string.Empty;
            if (conditions.ContainsKey("filter"))
            {
                filter = SafeFilter(conditions["filter"].ToObject<string>());
            }
            List<SqlParameter> parameters = this.GetParams(conditions, null);

            parameters.Add(new SqlParameter("@oper_id", SqlDbType.VarChar, 8) { SqlValue = currentOperId });
            parameters.Add(new SqlParameter("@login_branch_no", SqlDbType.VarChar, 8) { SqlValue = currentBranchNo });
            parameters.Add(new SqlParameter("@isAreaLogin", SqlDbType.VarChar, 1) { SqlValue = isAreaLogin ? "1" : "0" });
            parameters.Add(new SqlParameter("@AreaNo", SqlDbType.VarChar, 20) { SqlValue = currentAreaNo });
            if (string.IsNullOrEmpty(baseSql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }
            string strWhere = string.Empty;
            if (!string.IsNullOrEmpty(filter))
            {
                strWhere = string.Format("AND {0}", filter);
            }

            // COUNT(2) counts every row, since the constant is never null. With the sum list the
            // select becomes SELECT COUNT(2) AS total ,SUM(stock_qty) AS stock_qty, ... FROM det
            // WHERE 1=1 AND <filter>.
            string sql = string.Format(@"set ARITHABORT ON; {0}; WITH det AS({1}) SELECT COUNT(2) AS total {2} FROM det WHERE 1=1 {3} ;set ARITHABORT OFF  "
                , procSql, baseSql, string.IsNullOrEmpty(sumSql) ? "" : "," + sumSql, strWhere);


            using (SqlConnection conn = new SqlConnection(Repository.Database.Connection.ConnectionString))
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }


                using (SqlTransaction trans = conn.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted))
                {
                    try
                    {
                        SqlCommand cmd = new SqlCommand(sql, conn, trans);
                        // 360 seconds for the whole batch, procedure included, before the command
                        // times out.
                        cmd.CommandTimeout = 360;
                        cmd.Parameters.AddRange(parameters.ToArray());
                        DataTable dt = new DataTable();
                        SqlDataAdapter sda = new SqlDataAdapter(cmd);
                        // Fill reads the single aggregate row into dt before Commit, so the
                        // returned table no longer depends on the connection disposed right after.
                        sda.Fill(dt);
                        trans.Commit();
                        return dt;
                    }
                    catch (Exception ex)
                    {
                        trans.Rollback();
                        throw ex;
                    }
                }
            }

        }

    }

    /// <summary>
    /// Row type filled by name from the report's result columns: a property whose column is absent
    /// from the select keeps its default. BaseReportDTO supplies members such as level, which
    /// CreateReportSum sets on the summary row.
    /// </summary>
    public class RptPurAnalysisDTO : BaseReportDTO
    {


        public string item_clsno0 { get; set; }


        public string item_clsno { get; set; }


        public string item_subno { get; set; }


        public string item_no { get; set; }


        public string item_name { get; set; }


        public string item_brand { get; set; }


        public string item_brandname { get; set; }


        public int? po_cycle { get; set; }


        public decimal? purchase_spec { get; set; }


        public string unit_no { get; set; }


        public decimal? stock_qty { get; set; }

        public decimal? cost_price { get; set; }

        public decimal? stock_amt { get; set; }

        public decimal? prev_week_saleqty { get; set; }


        public decimal? avg_4week_saleqty { get; set; }


        public decimal? cur_week_saleqty { get; set; }


        public decimal? route_qty { get; set; }


        public decimal? safe_qty { get; set; }


        public decimal? saleDays { get; set; }

        public decimal? recomm_qty { get; set; }


        public string main_supcust { get; set; }


        public string sup_name { get; set; }


        public string pro_code1 { get; set; }


        public string pro_code2 { get; set; }


        public string pro_code3 { get; set; }


        public string pro_code4 { get; set; }

        public string pro_code5 { get; set; }

        public string pro_code6 { get; set; }


        public string year_no { get; set; }


        public string season_name { get; set; }


        public string item_barcode { get; set; }

        public string color_id { get; set; }


        public string color_name { get; set; }


        public string size_id { get; set; }


        public string size_name { get; set; }

        /// <summary>
        /// Held as text because the select converts newprod_tiem to a yyyy-mm-dd string.
        /// </summary>
        public string newprod_tiem { get; set; }
    }

    /// <summary>
    /// Adds the price-dependent columns of the RptPurAnalysis grid according to the operator's
    /// price rights, appending them to the list it is given.
    /// </summary>
    public class RptPurAnalysisGridColumnCtrl : IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {

            OperGrantService srv = new OperGrantService();
            List<PriceGrantType> types = srv.GetPriceRights(operId);
            // Both columns are built as visible, sortable, printable and formatted as amounts, at
            // order positions 12 and 13. The operId value is an empty string.
            t_sys_grid_column_setting colCost = new t_sys_grid_column_setting() { flag = "RptPurAnalysis", field = "cost_price", title = "成本价", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 12, operId = "" };

            t_sys_grid_column_setting colMoney = new t_sys_grid_column_setting() { flag = "RptPurAnalysis", field = "stock_amt", title = "金额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 13, operId = "" };

            // Holding either the Cost or the Purchase right adds the cost price and amount
            // columns. With neither right, both columns are left out of the list.
            if (types.Contains(PriceGrantType.Cost))
            {
                cols.Add(colCost);
                cols.Add(colMoney);
            }
            else if (types.Contains(PriceGrantType.Purchase))
            {
                cols.Add(colCost);
                cols.Add(colMoney);
            }
        }
    }
}
