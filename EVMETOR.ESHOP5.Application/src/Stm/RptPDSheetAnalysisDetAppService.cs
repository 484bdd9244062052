/*
 * Builds the SQL and parameters for a per-line stocktake detail report whose rows fill
 * RptPDSheetAnalysisDetDTO. BaseReportAppService<RptPDSheetAnalysisDetDTO> drives the calls.
 * GetSqlString joins four pieces: a select list, the shared line source
 * RptPDSheetAnalysisSql.CountLines, a status join, and a WHERE clause built by
 * RptPDSheetAnalysisSql.Where from the request conditions. GetParams turns the same conditions
 * into SqlParameters, whose names must agree with those handed to that builder. GetSumSqlString
 * names the totals.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class RptPDSheetAnalysisDetAppService : BaseReportAppService<RptPDSheetAnalysisDetDTO>
    {
        /// <summary>
        /// 已审核盘点单所属的已审核盘点记录单（check_no 为盘点单号，sheet_no 为记录单号）的每一记录行：盘点数为记录行数量，
        /// 账存、售价为记录行所记，盈亏为两者之差，盘点金额按记录行售价；处理状态取盘点单的同商品条码汇总行。
        /// @sheet_no 与其他盘点分析一样按盘点单号。
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Operator "1001", or branch "0000" when not logged in by area, gets a null grant, so
            // no branch list reaches the WHERE builder. Every other login passes the branches
            // GetGrantBranch returns, called with its last argument true.
            string grant = currentOperId == "1001" || (currentBranchNo == "0000" && !isAreaLogin) ? null : GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // The select list uses aliases m, cm, q, i, b, clr, sz and sn, so the CountLines text
            // must define them and end where the LEFT JOIN can follow. balance_qty treats a
            // missing quantity as zero: stock 10 with no count gives 0 - 10 = -10. check_amt is a
            // plain product, so in SQL it is NULL when real_qty or sale_price is NULL. The status
            // join matches a NULL barcode to an empty one by applying ISNULL to both sides.
            return @"SELECT m.branch_no, dbo.fn_get_branch_name(m.branch_no) AS branch_name, cm.check_no, cm.sheet_no,
                q.item_no, i.item_subno, i.item_name, i.item_size, q.sale_price, q.stock_qty, q.real_qty AS check_qty,
                ISNULL(q.real_qty, 0) - ISNULL(q.stock_qty, 0) AS balance_qty, s.process_status, q.real_qty * q.sale_price AS check_amt,
                q.item_barcode, b.color_id, b.size_id, clr.color_name, sz.size_name, i.year_no, i.season_no, sn.season_name"
                + RptPDSheetAnalysisSql.CountLines + @"
            LEFT JOIN t_im_check_sum s ON s.sheet_no = m.sheet_no AND s.item_no = q.item_no AND ISNULL(s.item_barcode, '') = ISNULL(q.item_barcode, '')"
                + RptPDSheetAnalysisSql.Where(conditions, "@begindate", "@enddate", grant,
                    "branch_no", "sheet_no", "item_clsno", "item_brand", "item_no", "item_barcode", "color_id", "size_id", "year_no", "season_id");
        }

        /// <summary>
        /// Totals the two quantities, their difference and the amount, and leaves the price out.
        /// Each name is an alias in GetSqlString's select list, so renaming one there means
        /// renaming it here too.
        /// </summary>
        protected override string GetSumSqlString()
        {
            string sql = @"SUM(stock_qty) AS stock_qty,SUM(check_qty) AS check_qty,
                     SUM(balance_qty) AS balance_qty,SUM(check_amt) AS check_amt";
            return sql;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> result = new List<SqlParameter>();

            // The far-past and far-future defaults leave a bound open when it is not given or does
            // not parse to a value.
            var beginDate = new DateTime(1900, 1, 1);
            var endDate = new DateTime(9999, 1, 1);

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? value = conditions["beginDate"].ToObject<DateTime?>();
                if (value != null)
                {
                    beginDate = value.Value;
                }
            }
            result.Add(new SqlParameter("@begindate", beginDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? value = conditions["endDate"].ToObject<DateTime?>();
                if (null != value)
                {
                    // An end day of today or later is replaced by the caller's time when one is
                    // given, so the range stops at that moment. Any other end day, including today
                    // when no time is passed, is widened to its last second: a day D becomes D
                    // 23:59:59.
                    if (DateTime.Compare(value.Value, DateTime.Now.Date) >= 0 && null != time)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = value.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            result.Add(new SqlParameter("@enddate", endDate));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Most text filters get a trailing % wildcard, which turns them into prefix
                // patterns: a branch_no of "01" becomes "01%".
                result.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));

            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("color_id") && !string.IsNullOrEmpty(conditions["color_id"].ToObject<string>().Trim()))
            {
                // color_id, size_id and season_id are passed as exact values, with no wildcard.
                result.Add(new SqlParameter("@color_id", conditions["color_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("size_id") && !string.IsNullOrEmpty(conditions["size_id"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@size_id", conditions["size_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            return result;
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
    }
}
