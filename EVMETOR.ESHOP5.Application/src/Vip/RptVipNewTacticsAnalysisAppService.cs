/*
 * Builds the monthly conversion report for new members. GetSPParams maps the year and branch
 * conditions to the pr_tactics_analysis parameters. Query and CreateReportSum send that exec in a
 * single batch ahead of a select over the ##RptVipNewTacticsAnalysis table. Query adds row
 * numbering, the filter and a row window and maps the rows onto RptVipNewTacticsAnalysisDTO, while
 * CreateReportSum returns only a row count because no sum columns are defined. Export reruns Query
 * with no paging, using the summary's timestamp, puts the year in front of the month column title
 * and writes the rows to an Excel file.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员新老策略分析
    /// </summary>
    public class RptVipNewTacticsAnalysisAppService : BaseReportAppService<RptVipNewTacticsAnalysisDTO>
    {
        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            var prams = new List<SqlParameter>();

            if (conditions.ContainsKey("year"))
            {
                prams.Add(new SqlParameter("@year", conditions["year"].ToObject<string>()));
            }

            if (conditions.ContainsKey("branchNo"))
            {
                prams.Add(new SqlParameter("@branch_no", conditions["branchNo"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                prams.Add(new SqlParameter("@branch_no", "%"));
            }
            return prams;
        }

        protected override string GetSPSqlString()
        {
            // The exec names both @year and @branch_no as arguments, and the parameters bound with
            // it are matched to them by name.
            return "exec pr_tactics_analysis @year=@year,@branch_no=@branch_no;";
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,string currentBranchNo, string currentBranchTradeType,bool isAreaLogin, string currentAreaNo)
        {
            // one_percent and two_percent divide each consumer count by the new member count. They
            // return 0 when n_vip_num is 0 and are not rounded, unlike the gift certificate
            // report's ratios.
            return @"select 
                        sort_id,
                        month,
                        n_vip_num,
                        saledate_one_num,
                        saledate_two_num,
                        case when n_vip_num=0 then 0 else isnull(saledate_one_num,0)/isnull(n_vip_num,0) end  as one_percent,
                        case when n_vip_num=0 then 0 else isnull(saledate_two_num,0)/isnull(n_vip_num,0) end  as two_percent
                    from ##RptVipNewTacticsAnalysis";
        }

        protected override string GetSumSqlString()
        {
            // An empty string makes CreateReportSum select only COUNT(1) as total, so the summary
            // query yields no aggregate columns.
            return string.Empty;
        }

        protected override string GetDefaultSort()
        {
            // Months are ordered by sort_id unless the caller gives a sort that passes the pattern
            // check.
            return "sort_id asc";
        }

        /// <summary>
        /// Same batch shape as the gift certificate report: the exec, det over the select, ret
        /// adding ROW_NUMBER in the chosen order after the filter, then the inclusive rn window.
        /// Null positions return every row, which Export relies on.
        /// </summary>
        public override List<RptVipNewTacticsAnalysisDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            var spSqlString = GetSPSqlString();
            // time is passed as null; the GetSPParams in this class does not read it.
            var spSqlPrams = GetSPParams(conditions, null, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (string.IsNullOrEmpty(spSqlString))
            {
                throw new ArgumentNullException("没有存储过程", Message.ArgNull);
            }
            var sqlString = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            var prams = GetParams(conditions, time);
            var defaultSort = GetDefaultSort();
            var filter = string.Empty;
            if (conditions.ContainsKey("filter"))
            {
                filter = SafeFilter(conditions["filter"].ToObject<string>());
            }
            if (string.IsNullOrEmpty(sqlString))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            var sortTemp = defaultSort;
            // A caller sort is accepted only if it is made of word characters, whitespace, commas
            // and dots.
            if (!string.IsNullOrEmpty(sort) && Regex.IsMatch(sort, @"^[\w\s,\.]+$"))
            {
                sortTemp = sort;
            }
            var newSqlString = string.Format("{0}; WITH det AS({1}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {2} {3}) AS rn, * FROM det WHERE 1=1 {4} ) SELECT * FROM ret WHERE 1=1  {5} {6}",
                spSqlString,
                sqlString,
                sortTemp,
                !string.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : "",
                !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "",
                beginPosition != null ? string.Format(" AND rn >= {0}", beginPosition.Value) : "",
                endPosition != null ? string.Format(" AND rn <= {0}", endPosition.Value) : ""
                );
            // Only the procedure parameters are bound; they serve the exec at the head of the
            // batch.
            var query = Repository.Database.SqlQuery<RptVipNewTacticsAnalysisDTO>(newSqlString, spSqlPrams.ToArray());
            var rows = query.ToList();
            return rows;
        }

        /// <summary>
        /// Runs the procedure, then counts the rows of the filtered select. With no sum columns the
        /// result holds only total, which is read from the first row, and the summary is stamped
        /// with the current time.
        /// </summary>
        public override ReportSumDTO<RptVipNewTacticsAnalysisDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var sum = new ReportSumDTO<RptVipNewTacticsAnalysisDTO>();

            var spSqlString = GetSPSqlString();
            var spSqlPrams = GetSPParams(conditions, null, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (string.IsNullOrEmpty(spSqlString))
            {
                throw new ArgumentNullException("没有存储过程", Message.ArgNull);
            }
            var sqlString = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            var sumCulumns = GetSumSqlString();
            var filter = string.Empty;
            if (conditions.ContainsKey("filter"))
            {
                filter = SafeFilter(conditions["filter"].ToObject<string>());
            }
            if (string.IsNullOrEmpty(sqlString))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            var newSqlString = string.Format("{0}; WITH det AS({1}) SELECT COUNT(1) AS total {2} FROM det WHERE 1=1 {3}",
                spSqlString,
                sqlString,
                !string.IsNullOrEmpty(sumCulumns) ? ("," + sumCulumns) : "",
                !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : ""
                );

            // A raw SqlCommand and a DataTable are used because the result is a count rather than
            // a DTO row.
            var conn = (Repository.Database.Connection as SqlConnection);
            var cmd = new SqlCommand(newSqlString, conn);
            cmd.Parameters.AddRange(spSqlPrams.ToArray());

            var sumTable = new DataTable();
            var apter = new SqlDataAdapter(cmd);
            apter.Fill(sumTable);
            if (sumTable != null && sumTable.Rows.Count > 0)
            {
                var r = sumTable.Rows[0];
                sum.total = SIConverter.TryInt(r["total"]);
                SyncPropertyValue(sum.row, r);
                sum.row.level = 0;
            }

            sum.time = DateTime.Now;
            return sum;
        }

        /// <summary>
        /// Returns false with error set when there is nothing to export or any step throws; on
        /// success filePath receives the path returned by createExcel.
        /// </summary>
        public override bool Export(string sort, bool asc, ReportSumDTO<RptVipNewTacticsAnalysisDTO> sum, List<ExcelColumn> columns, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, ref string filePath, ref string error)
        {
            try
            {
                DateTime? time = null;
                if (sum != null)
                {
                    // When a summary is supplied, its timestamp is forwarded as the query time.
                    time = sum.time;
                }
                // Null positions disable the row window, so every matching row is exported.
                var datas = Query(null, null, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);
                if (datas.Count == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }
                HandleExportDatas(datas);
                //修改月份标题
                foreach (var item in columns)
                {
                    // Each column whose field is month gets the year and 年 put in front of its
                    // title. This reads conditions["year"] directly, so a month column needs the
                    // year condition; without it the exception is caught and reported through
                    // error.
                    if (item.field.Equals("month"))
                    {
                        item.title = conditions["year"].ToObject<string>() + "年" + item.title;
                    }
                }

                var formatter = CreateExcelColumnFormatterDic();
                var style = CreateExcelColumnStyleDic();
                // Columns are written in orderIndex order, whatever their order in the request.
                var cs = columns.OrderBy(e => e.orderIndex).ToList();
                filePath = createExcel(datas, cs, formatter, style, conditions);
                return true;
            }
            catch (Exception e)
            {
                // Any exception's message is returned through error instead of being rethrown.
                error = e.Message;
                return false;
            }
        }
    }

    /// <summary>
    /// 会员新老策略分析DTO
    /// </summary>
    public class RptVipNewTacticsAnalysisDTO : BaseReportDTO
    {
        /// <summary>
    	/// 排序id
    	/// </summary>
        public int sort_id { get; set; }
        /// <summary>
    	/// 月份
    	/// </summary>
        public string month { get; set; }
        /// <summary>
    	/// 新增会员数
    	/// </summary>
        public decimal n_vip_num { get; set; }
        /// <summary>
    	/// X日内消费会员数 
    	/// </summary>
        public decimal saledate_one_num { get; set; }
         /// <summary>
    	/// 额外X日内消费会员数 
    	/// </summary>
        public decimal saledate_two_num { get; set; }
        /// <summary>
    	/// X日内转化率 
    	/// </summary>
        public decimal one_percent { get; set; }
        /// <summary>
    	/// 额外X日内转化率
    	/// </summary>
        public decimal two_percent { get; set; }
    }
}
