/*
 * Builds the daily item movement report: a summary row, paged detail rows, an Excel export, and
 * four drill-down grids for one item. CreateReportSum turns the filter dictionary into SQL
 * parameters through GetParameters and runs the summary stored procedure. Query and Export both go
 * through QueryNew, and Export reuses the summary's timestamp for its query. GetItemInventory and
 * GetItemSaleInfo fetch per-branch tables from stored procedures with any number of value columns,
 * then use AddDynamicSummary to add a row-total column and a grand-total row. GetItemPurchaseInfo
 * and GetItemInfo run inline SQL, and every grid method returns an anonymous object with an
 * isSucceed flag and a message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Newtonsoft.Json.Linq;
using EVMETOR.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptItemDailyVariationAnalysisAppService : BaseReportAppService<RptItemDailyVariationAnalysisDTO>
    {
        /// <summary>
        /// Runs the report's stored procedure in summary mode and copies the measure fields of its
        /// first result row onto ret.row; a filter that matches nothing returns ret with only time
        /// and level set.
        /// </summary>
        public override ReportSumDTO<RptItemDailyVariationAnalysisDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo
            , string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            ReportSumDTO<RptItemDailyVariationAnalysisDTO> ret = new ReportSumDTO<RptItemDailyVariationAnalysisDTO>();
            // Summary flag 1 with an index window of 1 to 10. Every filter key from the conditions
            // becomes a parameter here, so conditions must contain queryType, beginDate and
            // endDate, or the dictionary indexer throws.
            var list = GetParameters(1, 1, 10, conditions);
            // The EXEC text below names @orderBy, so it must be added even though a summary has no
            // visible ordering.
            list.Add(new SqlParameter("@orderBy", "branch_no ASC"));
            // Parameters bind by name, not by position. Every name in this EXEC string must be
            // produced by GetParameters or added above, or SQL Server rejects the call.
            var sum = Repository.Database.SqlQuery<RptItemDailyVariationAnalysisDTO>(
                @"exec sp_item_daily_variation_rpt @queryType, @summary, @BeginDate, @EndDate, @begin_index, @end_index
                , @item_no, @branch_clsno, @branch_no, @item_clsno, @supcust_no, @fabric_no, @lining_no, @price_option, @pro_code1, @pro_code2, @pro_code3, @pro_code4, @pro_code5
                , @pro_code6, @pro_code7, @pro_code8, @pro_code9,@year,@season, @stock_qty_begin, @stock_qty_end, @cost_amt_begin, @cost_amt_end , @entry_stock_days_begin , @entry_stock_days_end
                , @sale_qnty_begin, @sale_qnty_end, @sale_amt_begin, @sale_amt_end, @pi_qty_begin, @pi_qty_end, @pi_amt_begin , @pi_amt_end, @turnover_rate_begin, @turnover_rate_end
                , @turnover_days_begin, @turnover_days_end, @stock_sale_rate_begin, @stock_sale_rate_end, @sold_out_rate_begin , @sold_out_rate_end, @orderBy", list.ToArray()).FirstOrDefault();
            // FirstOrDefault yields null when the procedure returns no row, and then the copy is
            // skipped.
            if (sum != null)
            {
                // The total row count comes from the same row as the sums and is copied to
                // ret.total, not to ret.row.
                ret.total = sum.total;
                ret.row.stock_qty = sum.stock_qty;
                ret.row.cost_amt = sum.cost_amt;
                ret.row.previous_settle_qty = sum.previous_settle_qty;
                ret.row.previous_settle_amt = sum.previous_settle_amt;
                ret.row.previous_settle_amt2 = sum.previous_settle_amt2;
                ret.row.init_qty = sum.init_qty;
                ret.row.init_amt = sum.init_amt;
                ret.row.init_amt2 = sum.init_amt2;
                ret.row.di_qty = sum.di_qty;
                ret.row.di_amt = sum.di_amt;
                ret.row.do_qty = sum.do_qty;
                ret.row.do_amt = sum.do_amt;
                ret.row.sale_qnty = sum.sale_qnty;
                ret.row.sale_amt = sum.sale_amt;
                ret.row.ret_sale_qnty = sum.ret_sale_qnty;
                ret.row.ret_sale_amt = sum.ret_sale_amt;
                ret.row.pre_week_sale_qnty_1 = sum.pre_week_sale_qnty_1;
                ret.row.pre_week_sale_qnty_2 = sum.pre_week_sale_qnty_2;
                ret.row.pre_week_sale_qnty_3 = sum.pre_week_sale_qnty_3;
                ret.row.pre_week_sale_qnty_4 = sum.pre_week_sale_qnty_4;
                ret.row.pre_week_sale_qnty_5 = sum.pre_week_sale_qnty_5;
                ret.row.pi_qty = sum.pi_qty;
                ret.row.pi_amt = sum.pi_amt;
                ret.row.ro_qty = sum.ro_qty;
                ret.row.ro_amt = sum.ro_amt;
                ret.row.ri_cnt = sum.ri_cnt;
                ret.row.pd_in_qty = sum.pd_in_qty;
                ret.row.pd_in_amt = sum.pd_in_amt;
                ret.row.pd_out_qty = sum.pd_out_qty;
                ret.row.pd_out_amt = sum.pd_out_amt;
                ret.row.oo_qty = sum.oo_qty;
                ret.row.oo_amt = sum.oo_amt;
            }

            // Export later passes this timestamp to QueryNew, which ties an export to the summary
            // that was shown.
            ret.time = DateTime.Now;
            // Level 0 marks this row as the top-level summary row.
            ret.row.level = 0;
            return ret;
        }

        /// <summary>
        /// Wraps QueryNew and returns only its rows. When there is no result or no rows it returns
        /// null, not an empty list, so callers must check for null.
        /// </summary>
        public override List<RptItemDailyVariationAnalysisDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            var result = QueryNew(beginPosition, endPosition, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);
            if (result != null && result.Rows.Count > 0)
            {
                return result.Rows;
            }

            return null;
        }

        /// <summary>
        /// Exports all matching rows to an Excel file, with the summary appended as the last row.
        /// It returns false and sets error on an empty result or any exception, and sets filePath
        /// only on success.
        /// </summary>
        public override bool Export(string sort, bool asc, ReportSumDTO<RptItemDailyVariationAnalysisDTO> sum
            , List<ExcelColumn> columns, Dictionary<string, JToken> conditions, string currentOperId
            , string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo
            , ref string filePath, ref string error)
        {
            try
            {
                // Time stays null when no summary is passed, so QueryNew then gets no timestamp.
                DateTime? time = null;
                if (null != sum)
                {
                    time = sum.time;
                }
                // Null begin and end positions ask QueryNew for rows without position bounds,
                // unlike the paged Query call.
                var result = QueryNew(null, null, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);
                // A zero total stops the export with a message before any file is created.
                if (result.Total == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }
                // The detail rows are formatted before the summary row is added, so the summary
                // row is handled only by HandleExportSumDatas and never by both methods.
                HandleExportDatas(result.Rows);
                if (null != sum)
                {
                    // The caller's summary row is replaced by the Summary that QueryNew computed,
                    // so the totals match the exported rows.
                    sum.row = result.Summary;
                }
                if (null != sum && null != sum.row)
                {
                    HandleExportSumDatas(sum.row);
                    // The summary is added after the details, so it becomes the last line of the
                    // sheet.
                    result.Rows.Add(sum.row);
                }
                Dictionary<string, ExcelColumnFormatter> formatter = base.CreateExcelColumnFormatterDic();
                Dictionary<string, string> styles = base.CreateExcelColumnStyleDic();
                // Columns are sorted by orderIndex into a new list, and the caller's list keeps
                // its order.
                var cols = columns.OrderBy(e => e.orderIndex).ToList();
                // createExcel writes the rows, including the appended summary, and returns the
                // path it created.
                filePath = createExcel(result.Rows, cols, formatter, styles, conditions);
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, including one from a null result above, becomes a false return
                // with the exception's message.
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Builds the full parameter list for the report procedure from three groups: fixed control
        /// values, text filters and numeric range bounds. isSummary, beginIndex and endIndex are
        /// passed through unchanged.
        /// </summary>
        private IList<SqlParameter> GetParameters(int isSummary, int beginIndex, int endIndex, Dictionary<string, JToken> conditions)
        {
            // Text filters: each key always yields a parameter, so the procedure gets every name
            // whatever the caller sent.
            Func<Dictionary<string, JToken>, IList<SqlParameter>> getCondition = input =>
            {
                var keys = new[] { "branch_clsno", "branch_no", "item_no", "item_clsno", "item_brand", "supcust_no", "fabric_no", "lining_no", "price_option", "pro_code1", "pro_code2", "pro_code3", "pro_code4", "pro_code5", "pro_code6", "pro_code7", "pro_code8", "pro_code9", "year" };
                // A non-blank value gets a trailing % wildcard, and a missing or blank key becomes
                // an empty string. Example: branch_no "0101" becomes "0101%", and branch_no "  "
                // becomes "".
                var list = keys.Select(k => new SqlParameter(string.Format("@{0}", k), input.ContainsKey(k) && !string.IsNullOrWhiteSpace(input[k].ToObject<string>()) ? input[k].ToObject<string>() + '%' : string.Empty)).ToList();
                return list;
            };
            // Numeric range bounds: each begin/end pair is sent as decimals.
            Func<Dictionary<string, JToken>, IList<SqlParameter>> getSection = input =>
            {
                var keys = new[] { "stock_qty_begin", "stock_qty_end", "cost_amt_begin", "cost_amt_end", "entry_stock_days_begin", "entry_stock_days_end", "sale_qnty_begin", "sale_qnty_end", "sale_amt_begin", "sale_amt_end"
                    , "pi_qty_begin", "pi_qty_end", "pi_amt_begin", "pi_amt_end", "turnover_rate_begin", "turnover_rate_end", "turnover_days_begin", "turnover_days_end", "stock_sale_rate_begin" ,"stock_sale_rate_end"
                    , "sold_out_rate_begin" , "sold_out_rate_end"
                };
                var list = keys.Select(k =>
                {
                    // A missing key leaves the bound at 0.
                    decimal v = 0;
                    if (input.ContainsKey(k))
                    {
                        var invalue = input[k].ToObject<string>();
                        // The text value goes through SIString.TryDec with 0 as its fallback
                        // argument.
                        v = SIString.TryDec(invalue, 0);
                    }
                    // Every bound is sent as a decimal parameter, whether or not the caller gave
                    // it.
                    return new SqlParameter(string.Format("@{0}", k), v);
                }).ToList();
                return list;
            };

            var param1 = getCondition(conditions);
            var param2 = getSection(conditions);
            // Control parameters. queryType defaults to 1 and season to "00" when their tokens are
            // null. Both dates fall back to 30 days before now. Only season, brandGrant and
            // clsGrant are checked with ContainsKey, so queryType, beginDate and endDate must be
            // present as keys.
            var commons = new List<SqlParameter>()
            {
              new SqlParameter("@queryType",conditions["queryType"]!=null?conditions["queryType"].ToObject<int>():1),
              new SqlParameter("@season",conditions.ContainsKey("season")&&conditions["season"]!=null?conditions["season"].ToObject<string>():"00"),
              new SqlParameter("@summary",isSummary),
              new SqlParameter("@BeginDate",conditions["beginDate"]!=null?conditions["beginDate"].ToObject<DateTime>():DateTime.Now.AddDays(-30)),
              new SqlParameter("@EndDate",conditions["endDate"]!=null?conditions["endDate"].ToObject<DateTime>():DateTime.Now.AddDays(-30)),
              new SqlParameter("@begin_index",beginIndex),
              new SqlParameter("@end_index",endIndex),
              new SqlParameter("@brandGrant",conditions.ContainsKey("brandGrant")&&conditions["brandGrant"]!=null?conditions["brandGrant"].ToObject<string>():""),
              new SqlParameter("@clsGrant",conditions.ContainsKey("clsGrant")&&conditions["clsGrant"]!=null?conditions["clsGrant"].ToObject<string>():""),
            };
            // Order in the combined list does not matter, because the EXEC text binds by parameter
            // name.
            commons = commons.Concat(param1).Concat(param2).ToList();
            return commons;
        }

        #region 获取第二栅格数据

        /// <summary>
        /// 获取商品每日动销分析——库存
        /// </summary>
        public object GetItemInventory(JObject args)
        {
            try
            {
                // args must hold queryType and item_no, or the indexer returns null and ToObject
                // throws, which the catch below reports as a failure.
                var queryType = args["queryType"].ToObject<int>();
                var item_no = args["item_no"].ToObject<string>();
                SqlParameter[] parameters = new[]
                {
                    new SqlParameter("@queryType", queryType){ SqlDbType = SqlDbType.Int, Size = 4},
                    new SqlParameter("@item_no", item_no){ SqlDbType = SqlDbType.VarChar, Size = 40},
                };
                // The stored procedure returns one row per branch with an open-ended set of value
                // columns after the three fixed ones.
                var dt = Repository.Database.SqlQueryForDatatable("sp_item_daily_variation_branch_stock_rpt", CommandType.StoredProcedure, parameters);
                var baseColumns = new[] { "branch_no", "branch_name", "item_no" };
                // Every column not in baseColumns counts as a value column to be summed. This list
                // is taken before AddDynamicSummary adds its total column, so the total column is
                // never summed into itself.
                var summaryCols = dt.Columns.OfType<DataColumn>().Select(c => c.ColumnName).Except(baseColumns).ToList();
                // Adds the row-total column under the given title and appends the grand-total row.
                AddDynamicSummary(dt, summaryCols, "库存合计");
                // colorColumns tells the client which columns are dynamic, and table holds the
                // rows plus the added total row and column.
                return new { isSucceed = true, data = new { colorColumns = summaryCols, table = dt }, message = string.Empty };
            }
            catch (Exception ex)
            {
                // Errors are logged and returned as isSucceed false with the exception message, so
                // the client gets a result object instead of a thrown error.
                Logger.Error(ex);
                return new { isSucceed = false, message = ex.Message };
            }
        }

        /// <summary>
        /// 获取商品每日动销分析——销售
        /// </summary>
        public object GetItemSaleInfo(JObject args)
        {
            try
            {
                // Same pattern as GetItemInventory, plus a date range. Missing begin_date or
                // end_date makes ToObject throw, which is reported through the catch.
                var queryType = args["queryType"].ToObject<int>();
                var item_no = args["item_no"].ToObject<string>();
                var begin_date = args["begin_date"].ToObject<DateTime>();
                var end_date = args["end_date"].ToObject<DateTime>();
                SqlParameter[] parameters = new[]
                {
                    new SqlParameter("@queryType", queryType){ SqlDbType = SqlDbType.Int, Size = 4},
                    new SqlParameter("@item_no", item_no){ SqlDbType = SqlDbType.VarChar, Size = 40},
                    new SqlParameter("@BeginDate", begin_date){ SqlDbType = SqlDbType.DateTime, Size = 8},
                    new SqlParameter("@EndDate", end_date){ SqlDbType = SqlDbType.DateTime, Size = 8},
                };
                // This procedure also returns per-branch rows with a variable set of value columns
                // after branch_no, branch_name and item_no.
                var dt = Repository.Database.SqlQueryForDatatable("sp_item_daily_variation_branch_sale_rpt", CommandType.StoredProcedure, parameters);
                var baseColumns = new[] { "branch_no", "branch_name", "item_no" };
                // Computed before the total column exists, for the same reason as in
                // GetItemInventory.
                var summaryCols = dt.Columns.OfType<DataColumn>().Select(c => c.ColumnName).Except(baseColumns).ToList();
                AddDynamicSummary(dt, summaryCols, "销售总数");
                return new { isSucceed = true, data = new { colorColumns = summaryCols, table = dt }, message = string.Empty };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return new { isSucceed = false, message = ex.Message };
            }
        }

        /// <summary>
        /// 给dataTable添加一个合计列
        /// </summary>
        private void AddDynamicSummary(DataTable dt, IList<string> colorColumns, string summaryTitle)
        {
            // The decimal total column is added before the row check, so an empty table still
            // gains the column but gets no total row.
            dt.Columns.Add(new DataColumn(summaryTitle, typeof(decimal)));
            // Adds up one row's value columns, treating DBNull as 0. A non-numeric value makes
            // Convert.ToDecimal throw. Example: values 2, DBNull and 3 give 5.
            Func<DataRow, IList<string>, decimal> getSummary = (dr, summaryCols) =>
            {
                decimal sum = 0;
                foreach (var item in summaryCols)
                {
                    sum += !DBNull.Value.Equals(dr[item]) ? Convert.ToDecimal(dr[item]) : 0;
                }
                return sum;
            };
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dataRow in dt.Rows)
                {
                    // Row totals are filled in first, so the grand-total row below can sum the
                    // total column too.
                    dataRow[summaryTitle] = getSummary(dataRow, colorColumns);
                }
                // The grand-total row is created but not yet added, so the Compute calls below do
                // not count it. The table must have a branch_name column for the label.
                var dr = dt.NewRow();
                dr["branch_name"] = "合计";
                // Brackets let Compute accept column names that contain spaces or symbols. A
                // column whose values are all DBNull sums to DBNull.
                dr[summaryTitle] = dt.Compute(string.Format("SUM([{0}])", summaryTitle), null);
                foreach (var column in colorColumns)
                {
                    dr[column] = dt.Compute(string.Format("SUM([{0}])", column), null);
                }
                // Adding the row last puts the grand total at the bottom of the grid.
                dt.Rows.Add(dr);
            }
        }

        /// <summary>
        /// 获取商品每日动销分析——进货
        /// </summary>
        public object GetItemPurchaseInfo(JObject args)
        {
            try
            {
                // Takes item_no and a date range from args; queryType is not used by this grid.
                var item_no = args["item_no"].ToObject<string>();
                var begin_date = args["begin_date"].ToObject<DateTime>();
                var end_date = args["end_date"].ToObject<DateTime>();
                SqlParameter[] parameters = new[]
                {
                    new SqlParameter("@item_no", item_no){ SqlDbType = SqlDbType.VarChar, Size = 40},
                    new SqlParameter("@BeginDate", begin_date){ SqlDbType = SqlDbType.DateTime, Size = 8},
                    new SqlParameter("@EndDate", end_date){ SqlDbType = SqlDbType.DateTime, Size = 8},
                };
                // Sums approved PI sheets for the item per four-character branch prefix and per
                // day, with the day formatted with CONVERT style 23. valid_price is amount divided
                // by quantity, or 0 when the quantity is 0. The WHERE filter on b.item_no drops
                // masters that have no matching detail row, and branch names are joined on the
                // shortened branch code.
                const string getDataSql = @";WITH data AS(SELECT LEFT(a.branch_no, 4) AS branch_no, CONVERT(VARCHAR(10), a.oper_date, 23) AS oper_date, b.item_no, SUM(b.real_qty) AS real_qty
                , SUM(b.sub_amt) AS sub_amt, CASE SUM(b.real_qty) WHEN 0 THEN 0 ELSE SUM(b.sub_amt) / SUM(b.real_qty) END AS valid_price
		        FROM t_pm_sheet_master a LEFT JOIN dbo.t_pm_sheet_detail b ON b.sheet_no = a.sheet_no 
		        where a.trans_no='PI' AND a.oper_date BETWEEN @BeginDate AND @EndDate AND a.approve_flag = '1' AND b.item_no = @item_no 
		        GROUP BY LEFT(a.branch_no, 4), b.item_no, CONVERT(VARCHAR(10), a.oper_date, 23))
		        SELECT t1.*,t2.branch_name FROM data t1 LEFT JOIN dbo.t_bd_branch_info t2 ON t2.branch_no = t1.branch_no ORDER BY t1.branch_no, t1.oper_date";
                var dt = Repository.Database.SqlQueryForDatatable(getDataSql, CommandType.Text, parameters);
                // The total row is added only when there is data, so an empty result is returned
                // as an empty table.
                if (dt != null && dt.Rows.Count > 0)
                {
                    var dr = dt.NewRow();
                    dr["branch_name"] = "合计";
                    // Sums across all branches and days. Compute runs before the total row is
                    // added, so the total row is not counted.
                    dr["real_qty"] = dt.Compute("SUM(real_qty)", null);
                    dr["sub_amt"] = dt.Compute("SUM(sub_amt)", null);
                    // The total row's price is total amount over total quantity, not an average of
                    // row prices. It is 0 when the total quantity is DBNull or 0. Example: rows
                    // (10 units, 500) and (5 units, 200) give 700 / 15 ≈ 46.67.
                    dr["valid_price"] = DBNull.Value.Equals(dr["real_qty"]) || Convert.ToDecimal(dr["real_qty"]) == 0 ? 0 : dt.Compute("SUM(sub_amt) / SUM(real_qty)", null);
                    dt.Rows.Add(dr);
                }
                // data is the table itself, without the colorColumns wrapper the other two grids
                // use.
                return new { isSucceed = true, data = dt, message = string.Empty };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return new { isSucceed = false, message = ex.Message };
            }
        }

        /// <summary>
        /// 获取商品每日动销分析——商品信息
        /// </summary>
        public object GetItemInfo(JObject args)
        {
            try
            {
                var item_no = args["item_no"].ToObject<string>();
                // A blank item number returns failure with an empty message and runs no query.
                if (string.IsNullOrWhiteSpace(item_no))
                {
                    return new { isSucceed = false, message = "" };
                }

                // Loads one item with its lookup names. QUOTENAME(code)+name gives labels such as
                // "[01]name". gross_profit_rate is (sale_price − price) / sale_price, rounded to 4
                // places and 0 when sale_price is 0: sale 100 and purchase 60 give 0.4. The CASE
                // blocks turn code values into display text, and pro_code1..15 join base codes of
                // types S1–S9, SF, SG, SH, SJ, SM and SN.
                const string sql =
                    @"SELECT a.item_no, a.item_name , a.item_subno, a.item_rem, a.item_brand, QUOTENAME(a.item_brand) + b.item_brandname AS item_brandname, a.item_subname, a.item_clsno, QUOTENAME(a.item_clsno) + c.item_clsname AS item_clsname
	                , a.item_size, a.main_supcust, QUOTENAME(a.main_supcust) + d.sup_name AS sup_name, a.unit_no, d.sale_way
	                , CASE d.sale_way WHEN 'A' THEN '购销' WHEN 'B' THEN '代销' WHEN 'C' THEN  '联营' WHEN 'D' THEN '租赁' WHEN 'E' THEN '自产' WHEN 'F' THEN '扣率代销' ELSE '' END AS sale_way_text
	                , d.discount, a.purchase_spec, CASE a.sale_price WHEN 0 THEN 0 ELSE ROUND((a.sale_price - a.price) / a.sale_price, 4) END AS gross_profit_rate
	                , a.combine_sta, CASE a.combine_sta WHEN '0' THEN '普通商品' WHEN '1' THEN '捆绑商品' WHEN '2' THEN '制单拆分' WHEN '3' THEN '制单组合' ELSE '' END AS item_type_text
	                , a.year_no, a.code_order, CASE a.code_order WHEN '0' THEN '款号+花色+尺码' WHEN '1' THEN '款号+尺码+花色' WHEN '4' THEN '款号+花色' WHEN '2' THEN '款号+尺码' WHEN '3' THEN '款号' ELSE	'' END AS code_order_text
	                , a.season_no, e.season_name, a.price AS purchase_price, a.sale_price, a.base_price, a.sale_min_price, a.scheme_price, a.vip_price, a.tags_price
	                , ISNULL(a.fabric_no, '') AS fabric_no, ISNULL(f.fabric_name, '') AS fabric_name, ISNULL(a.lining_no, '') AS lining_no, ISNULL(g.lining_name, '') AS lining_name, a.price_property, h.price_feature_name
	                , a.item_stock, a.en_dis, a.change_price, a.en_gift, a.vip_acc_flag, a.branch_price, a.item_supcust, a.product_area, a.item_englishname, a.purchase_tax, a.sale_tax, a.po_cycle
	                , a.sale_flag, CASE a.sale_flag WHEN '0' THEN '正常' WHEN '1' THEN '停售' WHEN '2' THEN '淘汰' WHEN '3' THEN '停购' ELSE '' END AS sale_flag_text
	                , CONVERT(VARCHAR(15), a.newprod_tiem, 23) AS newprod_tiem, a.dpfm_type, CASE a.dpfm_type WHEN '0' THEN '按比例' WHEN '1' THEN '按金额' ELSE '' END AS dpfm_type_text, a.return_rate
	                , a.safe_standard, a.exec_standard, a.item_level, a.model, a.memo, a.vip_acc_num, CONVERT(VARCHAR(15), a.build_date, 23) AS build_date, a.new_oper_id, i.oper_name AS new_oper_name, CONVERT(VARCHAR(15), a.modify_date, 23) AS modify_date, a.modify_oper_id, j.oper_name AS modify_oper_name
	                , a.vip_price2, a.vip_price3, a.vip_price4, a.vip_price5, a.base_price1, a.base_price2, a.base_price3, a.base_price4, a.base_price5, a.base_price6, a.base_price7, a.base_price8
	                , a.pro_code1, a.pro_code2, a.pro_code3, a.pro_code4, a.pro_code5, a.pro_code6, a.pro_code7, a.pro_code8, a.pro_code9, a.pro_code10, a.pro_code11, a.pro_code12, a.pro_code13, a.pro_code14, a.pro_code15
	                , ISNULL(t1.code_name, '') AS pro_name1, ISNULL(t2.code_name, '') AS pro_name2, ISNULL(t3.code_name, '') AS pro_name3, ISNULL(t4.code_name, '') AS pro_name4, ISNULL(t5.code_name, '') AS pro_name5
	                , ISNULL(t6.code_name, '') AS pro_name6, ISNULL(t7.code_name, '') AS pro_name7, ISNULL(t8.code_name, '') AS pro_name8, ISNULL(t9.code_name, '') AS pro_name9, ISNULL(t10.code_name, '') AS pro_name10
	                , ISNULL(t11.code_name, '') AS pro_name11, ISNULL(t12.code_name, '') AS pro_name12, ISNULL(t13.code_name, '') AS pro_name13, ISNULL(t14.code_name, '') AS pro_name14, ISNULL(t15.code_name, '') AS pro_name15
                FROM dbo.t_bd_item_info a
                LEFT JOIN dbo.t_bd_item_brand b ON b.item_brand = a.item_brand
                LEFT JOIN dbo.t_bd_item_cls c ON c.item_clsno = a.item_clsno
                LEFT JOIN dbo.t_bd_supcust_info d ON d.supcust_no = a.main_supcust AND d.supcust_flag = 'S'
                LEFT JOIN dbo.t_bd_season_code e ON e.season_id = a.season_no
                LEFT JOIN dbo.t_bd_fabric_code f ON f.fabric_id = a.fabric_no
                LEFT JOIN dbo.t_bd_lining_code g ON g.lining_id = a.lining_no
                LEFT JOIN dbo.t_bd_price_feature_code h ON h.price_feature_id = a.price_property
                LEFT JOIN dbo.t_sys_operator i on i.oper_id = a.new_oper_id
                LEFT JOIN dbo.t_sys_operator j ON j.oper_id = a.modify_oper_id
                LEFT JOIN dbo.t_bd_base_code t1 ON t1.code_id = a.pro_code1 AND t1.code_type = 'S1'
                LEFT JOIN dbo.t_bd_base_code t2 ON t2.code_id = a.pro_code2 AND t2.code_type = 'S2'
                LEFT JOIN dbo.t_bd_base_code t3 ON t3.code_id = a.pro_code3 AND t3.code_type = 'S3'
                LEFT JOIN dbo.t_bd_base_code t4 ON t4.code_id = a.pro_code4 AND t4.code_type = 'S4'
                LEFT JOIN dbo.t_bd_base_code t5 ON t5.code_id = a.pro_code5 AND t5.code_type = 'S5'
                LEFT JOIN dbo.t_bd_base_code t6 ON t6.code_id = a.pro_code6 AND t6.code_type = 'S6'
                LEFT JOIN dbo.t_bd_base_code t7 ON t7.code_id = a.pro_code7 AND t7.code_type = 'S7'
                LEFT JOIN dbo.t_bd_base_code t8 ON t8.code_id = a.pro_code8 AND t8.code_type = 'S8'
                LEFT JOIN dbo.t_bd_base_code t9 ON t9.code_id = a.pro_code9 AND t9.code_type = 'S9'
                LEFT JOIN dbo.t_bd_base_code t10 ON t10.code_id = a.pro_code10 AND t10.code_type = 'SF'
                LEFT JOIN dbo.t_bd_base_code t11 ON t11.code_id = a.pro_code11 AND t11.code_type = 'SG'
                LEFT JOIN dbo.t_bd_base_code t12 ON t12.code_id = a.pro_code12 AND t12.code_type = 'SH'
                LEFT JOIN dbo.t_bd_base_code t13 ON t13.code_id = a.pro_code13 AND t13.code_type = 'SJ'
                LEFT JOIN dbo.t_bd_base_code t14 ON t14.code_id = a.pro_code14 AND t14.code_type = 'SM'
                LEFT JOIN dbo.t_bd_base_code t15 ON t15.code_id = a.pro_code15 AND t15.code_type = 'SN'
                WHERE a.item_no = @item_no";
                // An unknown item number returns an empty table with isSucceed still true.
                var dt = Repository.Database.SqlQueryForDatatable(sql, CommandType.Text, new SqlParameter("@item_no", item_no));
                // Loads the names and use flags of the same fifteen code types used in the joins
                // above, so the client can label and show or hide each pro_name column.
                const string getBaseCodeTypeSql = @"SELECT type_no, [type_name], use_flag from dbo.t_bd_basecode_type WHERE type_no IN('S1','S2','S3','S4','S5','S6','S7','S8','S9','SF','SG','SH','SJ','SM','SN')";
                var baseCodeTypes = Repository.Database.SqlQueryForDatatable(getBaseCodeTypeSql, CommandType.Text);
                // The code-type table is returned beside the item data under the property name
                // baseCodeTypes.
                return new { isSucceed = true, message = string.Empty, data = dt, baseCodeTypes };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return new { isSucceed = false, message = ex.Message };
            }
        }
        #endregion
    }
}
