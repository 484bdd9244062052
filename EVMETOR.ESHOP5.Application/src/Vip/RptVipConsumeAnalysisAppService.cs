/*
 * Builds a per-branch VIP consumption report by running one SQL batch: the
 * pr_vip_analysis_of_consumption procedure is executed with date, branch and item filters, and
 * then a select reads the ##RptVipConsumeAnalysis global temporary table in the same batch.
 * GetSPParams turns the request conditions into the procedure's parameters. GetSqlString supplies
 * the per-branch select with its share ratios, and GetSumSqlString supplies the column list for
 * the totals row. Query wraps these in CTEs for sorting, filtering and row-number paging, and
 * CreateReportSum wraps them for a row count and totals.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Overrides the base report hooks and also overrides Query and CreateReportSum, so the
    /// procedure call is placed ahead of each select.
    /// </summary>
    public class RptVipConsumeAnalysisAppService : BaseReportAppService<RptVipConsumeAnalysisDTO>
    {


        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            #region sql语句
            // Each share column divides the VIP figure by the overall figure for the branch and
            // rounds to four places. It returns 0 when the denominator is 0 instead of dividing by
            // zero; for example, sale_vipnum 25 over sum_vipnum 200 gives 0.125. A missing
            // branch_vipqty becomes 0.
            string sqlStr = @"select branch_no, branch_name,
                            sum_vipnum, sale_vipnum, 
                            case sum_vipnum when 0 then 0 else round(sale_vipnum/sum_vipnum,4) end as sale_share,
                            sum_saleamt, vip_saleamt, 
                            case sum_saleamt when 0 then 0 else round(vip_saleamt/sum_saleamt,4) end as vip_saleamt_share,
                            sum_salenum,vip_salenum,
                            case sum_salenum when 0 then 0 else round(vip_salenum/sum_salenum,4) end as vip_salenum_share,
                            sum_tradnum,vip_tradnum,
                            case sum_tradnum when 0 then 0 else round(vip_tradnum/sum_tradnum,4) end as vip_tradnum_share,
                            sum_sheetprice,vip_sheetprice,isnull(branch_vipqty,0) as branch_vipqty,
                            case sum_sheetprice when 0 then 0 else round(vip_sheetprice/sum_sheetprice,4) end as price_stretch_rate
                        from ##RptVipConsumeAnalysis ";
            #endregion
            return sqlStr;
        }
        protected override string GetDefaultSort()
        {
            // Query uses this when no sort is passed or when the passed sort fails its pattern
            // check.
            return "branch_no";
        }

        protected override string GetSumSqlString()
        {
            // The totals-row ratios are recomputed from the summed numerators and denominators
            // rather than added up from per-branch ratios. isnull covers the case of no rows,
            // where every sum is NULL, so each ratio falls back to 0.
            return @"sum(sum_vipnum) as sum_vipnum,
                    sum(sale_vipnum) as sale_vipnum,
                    case when isnull(sum(sum_vipnum),0)=0 then 0 else round(isnull(sum(sale_vipnum),0)/isnull(sum(sum_vipnum),0),4) end as sale_share,
                    sum(sum_saleamt) as sum_saleamt,
                    sum(vip_saleamt) as vip_saleamt,
                    case when isnull(sum(sum_saleamt),0)=0 then 0 else round(isnull(sum(vip_saleamt),0)/isnull(sum(sum_saleamt),0),4) end as vip_saleamt_share,
                    sum(sum_salenum) as sum_salenum,
                    sum(vip_salenum) as vip_salenum,
                    case when isnull(sum(sum_salenum),0)=0 then 0 else round(isnull(sum(vip_salenum),0)/isnull(sum(sum_salenum),0),4) end as vip_salenum_share,
                    sum(sum_tradnum) as sum_tradnum,
                    sum(vip_tradnum) as vip_tradnum,
                    sum(branch_vipqty) as branch_vipqty,
                    case when isnull(sum(sum_tradnum),0)=0 then 0 else round(isnull(sum(vip_tradnum),0)/isnull(sum(sum_tradnum),0),4) end as vip_tradnum_share";
        }

        protected override string GetSPSqlString()
        {
            // The @beginDate to @itemName names on the right must match the parameters created in
            // GetSPParams, since that list is the only one both callers bind.
            string sqlStr = " EXEC dbo.pr_vip_analysis_of_consumption @from = @beginDate, @to = @endDate, @branch_no = @branchNo, @item_clsno=@itemClsNo,@item_brandno=@itemBrandNo,@item_no=@itemNo,@item_name=@itemName";
            return sqlStr;
        }

        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            // These bounds are used when no usable date is given, so the procedure always receives
            // both dates.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            // A blank or whitespace-only value counts as absent, and a value that converts to null
            // keeps the default.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? begTimeTemp = conditions["beginDate"].ToObject<DateTime?>();
                if (begTimeTemp.HasValue)
                {
                    beginDate = begTimeTemp.Value;
                }
            }
            paramList.Add(new SqlParameter("@beginDate", beginDate));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endTimeTemp = conditions["endDate"].ToObject<DateTime?>();
                if (endTimeTemp.HasValue)
                {
                    // If the end date is today or later and a time is supplied, that time becomes
                    // the cutoff. Otherwise the end moves to 23:59:59 of the given day, so the
                    // whole day is included. Both callers in this class pass null for time, so
                    // they always take the second branch.
                    if (endTimeTemp.Value.CompareTo(DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = endTimeTemp.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            paramList.Add(new SqlParameter("@endDate", endDate));
            // Each text filter becomes a prefix pattern made of the trimmed value followed by %,
            // so branch 01 gives 01%. An absent or blank value gives %, which matches any value.
            // Every parameter is always added, so the EXEC never lacks one.
            if (conditions.ContainsKey("branchNo") && !string.IsNullOrEmpty(conditions["branchNo"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branchNo", conditions["branchNo"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                paramList.Add(new SqlParameter("@branchNo", "%"));
            }
            if (conditions.ContainsKey("itemClsNo") && !string.IsNullOrEmpty(conditions["itemClsNo"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@itemClsNo", conditions["itemClsNo"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                paramList.Add(new SqlParameter("@itemClsNo", "%"));
            }
            // The condition key here is itemBrand, while the parameter it fills is @itemBrandNo.
            if (conditions.ContainsKey("itemBrand") && !string.IsNullOrEmpty(conditions["itemBrand"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@itemBrandNo", conditions["itemBrand"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                paramList.Add(new SqlParameter("@itemBrandNo", "%"));
            }
            if (conditions.ContainsKey("itemNo") && !string.IsNullOrEmpty(conditions["itemNo"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@itemNo", conditions["itemNo"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                paramList.Add(new SqlParameter("@itemNo", "%"));
            }
            if (conditions.ContainsKey("itemName") && !string.IsNullOrEmpty(conditions["itemName"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@itemName", conditions["itemName"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                paramList.Add(new SqlParameter("@itemName", "%"));
            }
            return paramList;
        }

        /// <summary>
        /// Builds a single batch. The EXEC runs first; a CTE then numbers the temp-table rows with
        /// ROW_NUMBER in the chosen order and applies the filter, and the outer select keeps the
        /// requested rn range. Both bounds are inclusive, so begin 1 and end 20 returns up to 20
        /// rows.
        /// </summary>
        public override List<RptVipConsumeAnalysisDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            string spSqlStr = GetSPSqlString();
            // Passes null for time, so the end date always extends to 23:59:59 of the requested
            // day.
            List<SqlParameter> spParam = GetSPParams(conditions, null, currentOperId, currentBranchNo,isAreaLogin, currentAreaNo);
            if (string.IsNullOrEmpty(spSqlStr))
            {
                // This check runs after GetSPParams, so errors from reading the conditions surface
                // before it.
                throw new ArgumentNullException("没有存储过程", Message.ArgNull);
            }
            string sqlStr = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            List<SqlParameter> param = GetParams(conditions, time);


            string defaultSort = GetDefaultSort();
            string filter = string.Empty;
            if (conditions.ContainsKey("filter"))
            {
                // The filter text is passed through SafeFilter and then added to the inner WHERE
                // clause as AND followed by the filter.
                filter = SafeFilter(conditions["filter"].ToObject<string>());
            }
            if (string.IsNullOrEmpty(sqlStr))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }
            string tmpSort = defaultSort;
            // The sort text is spliced into the SQL, so only letters, digits, underscores,
            // whitespace, commas and dots are accepted. Anything else falls back to branch_no.
            if (!string.IsNullOrEmpty(sort) && Regex.IsMatch(sort, @"^[\w\s,\.]+$"))
            {
                tmpSort = sort;
            }
            // The ASC or DESC keyword is added whenever a sort was passed, even if the default
            // replaced it. With no sort, ORDER BY uses SQL Server's ascending default. Each paging
            // bound is applied only when it has a value.
            string fullSql = string.Format(@"{0}; WITH det AS({1}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {2} {3}) AS rn, * FROM det WHERE 1=1 {4} ) SELECT * FROM ret WHERE 1=1  {5} {6}", spSqlStr, sqlStr, tmpSort, (!string.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : ""), (!string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : ""), (beginPosition.HasValue ? string.Format(" AND rn >= {0}", beginPosition.Value) : ""), (endPosition.HasValue ? string.Format(" AND rn <= {0}", endPosition.Value) : ""));
            // Only the procedure parameters are bound, because the select part uses none.
            var result = Repository.Database.SqlQuery<RptVipConsumeAnalysisDTO>(fullSql, spParam.ToArray());
            var list = result.ToList();
            return list;
        }

        /// <summary>
        /// Runs the procedure, then returns one row holding the count of filtered rows and the
        /// totals from GetSumSqlString.
        /// </summary>
        public override ReportSumDTO<RptVipConsumeAnalysisDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            ReportSumDTO<RptVipConsumeAnalysisDTO> retDTO = new ReportSumDTO<RptVipConsumeAnalysisDTO>();
            string spSqlStr = GetSPSqlString();
            List<SqlParameter> spParam = GetSPParams(conditions, null, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (string.IsNullOrEmpty(spSqlStr))
            {
                throw new ArgumentNullException("没有存储过程", Message.ArgNull);
            }
            string sqlStr = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string sumSqlStr = GetSumSqlString();
            string filter = string.Empty;
            if (conditions.ContainsKey("filter"))
            {
                filter = SafeFilter(conditions["filter"].ToObject<string>());
            }
            if (string.IsNullOrEmpty(sqlStr))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }
            string fullSql = string.Format(@"{0}; WITH det AS({1}) SELECT COUNT(1) AS total {2} FROM det WHERE 1=1 {3}", spSqlStr, sqlStr, (!string.IsNullOrEmpty(sumSqlStr) ? "," + sumSqlStr : ""), (!string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : ""));
            // Runs on the repository's database connection through ADO.NET. SqlDataAdapter.Fill
            // opens the connection if it is closed and restores its state afterwards.
            SqlCommand command = new SqlCommand(fullSql, Repository.Database.Connection as SqlConnection);
            command.Parameters.AddRange(spParam.ToArray());
            DataTable table = new DataTable();
            SqlDataAdapter adapter = new SqlDataAdapter(command);
            adapter.Fill(table);
            // Only the first row is read. total comes from COUNT(1), the row's columns are handed
            // to SyncPropertyValue together with retDTO.row, and that row is then marked as level
            // 0.
            if (table != null && table.Rows.Count > 0)
            {
                DataRow row = table.Rows[0];
                retDTO.total = row["total"].TryInt();
                SyncPropertyValue(retDTO.row, row);
                retDTO.row.level = 0;
            }
            // The timestamp is set even when no row came back.
            retDTO.time = DateTime.Now;
            return retDTO;
        }
    }
}
