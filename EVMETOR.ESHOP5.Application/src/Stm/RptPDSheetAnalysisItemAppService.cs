/*
 * Builds the per-item stocktake profit/loss query and its parameters for the report base class.
 * GetSqlString joins the shared column, line-source and condition fragments from
 * RptPDSheetAnalysisSql with item-level amounts, and passes the filter keys it supports. GetParams
 * binds a value for each of those keys the request fills in, plus @begindate and @enddate, which
 * it always binds. GetSumSqlString names the numeric columns that the totals row adds up.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// Stocktake profit/loss per item, with filters for item, branch, class, brand, sheet, barcode
    /// and the colour, size, year and season fields.
    /// </summary>
    public class RptPDSheetAnalysisItemAppService : Core.BaseReportAppService<RptPDSheetAnalysisItemDTO>
    {
        /// <summary>
        /// 已审核盘点单的盘点行（按商品条码），带审核人、处理状态与摘要，盈亏与盘点金额按进价、售价；
        /// 盘点行不带生产日期与保质期，为空（见 RptPDSheetAnalysisSql）。
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Operator "1001", and branch "0000" when not logged in by area, get a null grant; any
            // other login passes the branch list from GetGrantBranch to the condition builder.
            string grant = currentOperId == "1001" || (currentBranchNo == "0000" && !isAreaLogin) ? null : GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Each amount is a quantity times an item price. A balance of -2 with price 3.5 and
            // sale price 5 gives in_amt -7 and sale_amt -10, and a count of 10 gives inPrice 35
            // and salePrice 50. produce_date and valid_date are typed NULL columns, so those DTO
            // fields always come back null. The keys passed to Where are the same ten that
            // GetParams checks.
            return "SELECT " + RptPDSheetAnalysisSql.LineColumns + @", m.confirm_man, (SELECT oper_name FROM t_sys_operator WHERE oper_id = m.confirm_man) AS confirm_name,
                q.stock_qty, q.check_qty, q.balance_qty, q.process_status, q.memo, i.sale_price,
                q.balance_qty * i.price AS in_amt, q.balance_qty * i.sale_price AS sale_amt, q.check_qty * i.price AS inPrice, q.check_qty * i.sale_price AS salePrice,
                CAST(NULL AS datetime) AS produce_date, CAST(NULL AS datetime) AS valid_date"
                + RptPDSheetAnalysisSql.SumLines + RptPDSheetAnalysisSql.Where(conditions, "@begindate", "@enddate", grant,
                    "item_no", "branch_no", "item_clsno", "item_brand", "sheet_no", "item_barcode", "color_id", "size_id", "year_no", "season_id");
        }

        /// <summary>
        /// Each alias repeats a column name from the main query, so renaming a column there means
        /// renaming it here as well.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(stock_qty) AS stock_qty,SUM(check_qty) AS check_qty,
                     SUM(balance_qty) AS balance_qty,SUM(in_amt) AS in_amt,SUM(sale_amt) AS sale_amt,SUM(inPrice) AS inPrice,SUM(salePrice) AS salePrice";
        }
        /// <summary>
        /// Dates are handled as in the branch report: no lower limit by default, and the end is
        /// capped at the supplied time for today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();//参数
            // These extreme dates apply when a date is missing, so both date parameters are always
            // bound.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);

            //开始日期、结束日期
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? _beginDate = conditions["beginDate"].ToObject<DateTime?>();
                if (_beginDate != null)
                {
                    beginDate = (DateTime)_beginDate;
                }

            }
            parameters.Add(new SqlParameter("@begindate", beginDate));

            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? _endDate = conditions["endDate"].ToObject<DateTime?>();
                if (_endDate != null)
                {
                    // An end date before today becomes that day at 23:59:59. Today or later with a
                    // supplied time becomes that time, and today or later with no time also
                    // becomes 23:59:59 of the chosen day.
                    if (DateTime.Compare((DateTime)_endDate, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = (DateTime)time;
                    }

                    else
                    {
                        endDate = ((DateTime)_endDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            parameters.Add(new SqlParameter("@enddate", endDate));
            // Prefix filters append "%", so item 6901 matches every item number that starts with
            // 6901.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("color_id") && !string.IsNullOrEmpty(conditions["color_id"].ToObject<string>().Trim()))
            {
                // Colour, size and season must match exactly, with no "%" added. The other text
                // filters match by prefix.
                parameters.Add(new SqlParameter("@color_id", conditions["color_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("size_id") && !string.IsNullOrEmpty(conditions["size_id"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@size_id", conditions["size_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                // The year is matched as a prefix even though it is a code.
                parameters.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // The season must match exactly, like colour and size.
                parameters.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }

            return parameters;
        }
        protected override string GetDefaultSort()
        {
            // Default sort is by item number.
            return "item_no";
        }
    }
}
