/*
 * Supplies the purchase-order status summary report's totals, default sort and SQL parameters to
 * the grouped report base class, and adds amount columns to its grid only for operators holding a
 * price right. The begin and end date parameters are always added, falling back to wide defaults
 * when a value is absent or does not parse. Branch and supplier codes become prefix patterns,
 * while the sheet number becomes a contains pattern. The grid controller builds four amount
 * columns, copies the flag of the first existing column into them and appends them to the list it
 * is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购订单状态跟查汇总应用服务
    /// </summary>
    public partial class PurOrderStatusSummaryAppService : BaseGroupReportAppService<PurOrderStatusSummaryDTO>
    {

        /// <summary>
        /// An empty list: this report defines no extra ordering fields of its own.
        /// </summary>
        protected override List<string> GetOrderByFields()
        {
            return new List<string>
            { 
                
            };
        }

        /// <summary>
        /// Order-level values are averaged while the purchase-in quantity and amount are summed;
        /// when every row in a group repeats the same order value, AVG returns that value once,
        /// whereas SUM would multiply it by the row count.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"AVG(real_qty) AS real_qty, AVG(sheet_amt) AS sheet_amt,
AVG(pi_total_amt) AS pi_total_amt, AVG(diff_amt) AS diff_amt,
SUM(pi_qty) AS pi_qty, SUM(pi_amt) AS pi_amt";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no, sheet_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paraValues = new List<SqlParameter>();
            // Uses 1900-01-01 whenever beginDate is missing or TryParse rejects the token's text,
            // so @begin_date is always present.
            DateTime fromDT = new DateTime(1900, 1, 1);
            if (conditions.ContainsKey("beginDate"))
            {
                string fromStr = conditions["beginDate"].ToString().Trim();
                DateTime parsedFrom;
                if (DateTime.TryParse(fromStr, out parsedFrom))
                {
                    fromDT = parsedFrom;
                }
            }
            paraValues.Add(new SqlParameter("@begin_date", fromDT));

            // A missing or unparseable endDate falls back to 9000-01-01.
            DateTime toDT = new DateTime(9000, 1, 1);
            if (conditions.ContainsKey("endDate"))
            {
                string toStr = conditions["endDate"].ToString().Trim();
                DateTime parsedTo;
                if (DateTime.TryParse(toStr, out parsedTo))
                {
                    toDT = parsedTo;
                }
            }
            // Keeps only the date part and sets the time to 23:59:59, so a parsed end of any time
            // of day, or the 9000-01-01 default, becomes the last whole second of that day.
            paraValues.Add(new SqlParameter("@end_date", new DateTime(toDT.Year, toDT.Month, toDT.Day, 23, 59, 59)));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paraValues.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                paraValues.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }

            // A leading and trailing "%" turns the sheet number into a contains match, so "123"
            // matches any sheet number holding that text.
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                paraValues.Add(new SqlParameter("@sheet_no", "%" + conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }

            return paraValues;
        }
    }

    public class PurOrderStatusSummaryGridColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// cols must hold at least one entry, because every new column copies cols[0].flag; an
        /// empty list makes the indexing throw. The new columns are appended at the end of the
        /// list, with orderIndex values 7, 8, 9 and 21 carrying their intended positions.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Each amount column is right-aligned, uses the "amount" formatter, is visible and
            // printable, and has an empty operId.
            t_sys_grid_column_setting col_sheet_amt = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "sheet_amt",
                title = "订单金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 7,
                operId = ""
            };
            t_sys_grid_column_setting col_pi_total_amt = new t_sys_grid_column_setting
            {
                flag = cols[0].flag,
                field = "pi_total_amt",
                title = "已采购总额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 8,
                operId = ""
            };
            t_sys_grid_column_setting col_diff_amt = new t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "diff_amt",
                title = "差额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 9,
                operId = ""
            };
            t_sys_grid_column_setting col_pi_amt = new t_sys_grid_column_setting()
            {
                flag = cols[0].flag,
                field = "pi_amt",
                title = "采购金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 21,
                operId = ""
            };
            Domain.Admin.Implement.OperGrantService grantService = new Domain.Admin.Implement.OperGrantService();
            // The operator's price rights decide whether any amount column is shown at all.
            var rights = grantService.GetPriceRights(operId);
            // NormalQuery and ConfidentialityQuery both add the same four columns; an operator
            // holding neither gets none, so order and purchase amounts stay off the grid.
            if (rights.Contains(Domain.Admin.Contract.PriceGrantType.NormalQuery))
            {
                cols.Add(col_sheet_amt);
                cols.Add(col_pi_total_amt);
                cols.Add(col_diff_amt);
                cols.Add(col_pi_amt);
            }
            else if (rights.Contains(Domain.Admin.Contract.PriceGrantType.ConfidentialityQuery))
            {
                cols.Add(col_sheet_amt);
                cols.Add(col_pi_total_amt);
                cols.Add(col_diff_amt);
                cols.Add(col_pi_amt);
            }
        }
    }
}
