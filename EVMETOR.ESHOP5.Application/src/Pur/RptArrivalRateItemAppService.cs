/*
 * Builds the SQL text and parameters for the purchase arrival report grouped by item, as overrides
 * of BasePurchaseReportAppService. It follows the same path as the category version. GetSqlString
 * joins item info with approved PO sheet details and masters, then adds date, item, sheet,
 * order-status, branch and branch-grant filters. It formats them into a parenthesized SELECT
 * grouped by item_no. GetParams has to produce exactly the parameters whose placeholders were
 * emitted. The sum list and the default sort complete the report definition.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;


namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购到货分析表-按商品-数据导出
    /// </summary>
    public class RptArrivalRateItemAppService : BasePurchaseReportAppService<RptArrivalRateItemDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // item_picture is not a grouped column, so SQL Server requires an aggregate here; max
            // picks one picture per item. The name comes from dbo.fn_get_item_name. Measures are
            // computed as in the category report: for 50 real and 50 ordered, real_rat is 1 and
            // unreal_qty is 0. When real_qty sums to 0, real_rat is 0 and no division happens.
            // Literal braces other than {0} would need doubling for string.Format.
            string sqlMain = @"--mainWith AS
                        (
                            SELECT  a.item_no, item_picture=max(a.item_picture),
                                    item_name = dbo.fn_get_item_name(a.item_no),
                                    sum(t_pm_sheet_detail.real_qty) as real_qty,  
                                    sum(t_pm_sheet_detail.real_qty*t_pm_sheet_detail.valid_price) as real_amt,
                                    sum(t_pm_sheet_detail.order_qty) as order_qty,
                                    (case sum(t_pm_sheet_detail.real_qty) when 0 then 0
                                    else (sum(t_pm_sheet_detail.order_qty))/
                                    sum(t_pm_sheet_detail.real_qty)end) as real_rat,
                                    sum(t_pm_sheet_detail.order_qty*t_pm_sheet_detail.valid_price) as order_amt,
                                    sum(t_pm_sheet_detail.real_qty - t_pm_sheet_detail.order_qty) as unreal_qty, sum((t_pm_sheet_detail.real_qty-t_pm_sheet_detail.order_qty)*t_pm_sheet_detail.valid_price) as unreal_amt,--未到货金额
                                    sum(t_pm_sheet_detail.real_qty * t_pm_sheet_detail.valid_price * t_pm_sheet_detail.tax / (1 + t_pm_sheet_detail.tax)) as tax_amt, 
                                    sum(t_pm_sheet_detail.real_qty * (t_pm_sheet_detail.sale_price - t_pm_sheet_detail.valid_price)) as plus_amt
                            FROM  t_bd_item_info a,  
                                  t_pm_sheet_detail,   
                                  t_pm_sheet_master
                            {0}

                            Group by   a.item_no
                        )

                           ";


            StringBuilder sqlWhere = new StringBuilder();

            // These conditions link detail to master and item info, since FROM only lists the
            // tables. They keep approved PO sheets only.
            sqlWhere.Append(@" AND ( t_pm_sheet_detail.sheet_no = t_pm_sheet_master.sheet_no ) 
                             and ( a.item_no = t_pm_sheet_detail.item_no )  
                             and  ( t_pm_sheet_master.trans_no = 'PO') 
                             AND  ( t_pm_sheet_master.approve_flag='1')

                            ");


            // Each filter is appended only when its key exists with a non-empty trimmed value.
            // GetParams repeats that test so the placeholders and parameters stay paired.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(@"  AND t_pm_sheet_master.work_date >= @beginDate");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(@" AND t_pm_sheet_master.work_date <= @endDate ");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Both fragments use @item_no, and the single parameter from GetParams serves both
                // occurrences. The value carries a trailing '%', so '69' matches any item number
                // starting with 69.
                sqlWhere.Append(@" AND a.item_no like @item_no");
                sqlWhere.Append(@" AND t_pm_sheet_detail.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(@" AND t_pm_sheet_master.sheet_no LIKE @sheet_no");
            }
            // When orderStop is absent, empty or '0', sheets with order_status 3 are excluded. Any
            // other value includes them.
            if (!conditions.Keys.Contains("orderStop") || string.IsNullOrEmpty(conditions["orderStop"].ToObject<string>().Trim()) || conditions["orderStop"].ToObject<string>().Trim() == "0")
            {
                sqlWhere.Append(@" and t_pm_sheet_master.order_status <> 3  ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(@" AND t_pm_sheet_master.branch_no like @branch_no");
            }

            // The grant text is placed inside IN(...) against the first four characters of
            // branch_no. Operator "1001" bypasses this. Otherwise an empty grant appends 1=2,
            // which yields an empty report.
            string wheresql = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            {
                if (currentOperId != "1001")
                {
                    if (!string.IsNullOrEmpty(wheresql))
                    {
                        sqlWhere.Append(@" AND left(t_pm_sheet_master.branch_no,4) IN(" + wheresql + ")");
                    }
                    else
                    {
                        sqlWhere.Append(@" AND 1=2");
                    }
                }
            }

            // The fixed join text guarantees sqlWhere has content, so WHERE 1=1 is always prefixed
            // and every fragment can start with AND.
            string sqlWheres = sqlWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sqlWhere.ToString()) : "";
            string newsql = string.Format(sqlMain, sqlWheres);
            return newsql;
        }

        /// <summary>
        /// These are totals over the per-item rows, using their aliases. real_rat is omitted
        /// because per-item ratios do not add up to an overall ratio.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(real_qty) AS real_qty,SUM(real_amt) AS real_amt,SUM(plus_amt) AS plus_amt ,SUM(tax_amt) AS tax_amt,SUM(order_qty) AS order_qty,
                     SUM(order_amt) AS order_amt,SUM(unreal_qty) AS unreal_qty,SUM(unreal_amt) AS unreal_amt

                   ";
        }

        /// <summary>
        /// Only filters present in conditions produce parameters, matching the placeholders
        /// GetSqlString appended under the same checks.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime startTime = new DateTime(1900, 1, 1, 0, 0, 0);
                // A conversion yielding no value keeps the fixed earliest start.
                if (beginDate.HasValue)
                {
                    startTime = beginDate.Value;
                }
                sqlParams.Add(new SqlParameter("@beginDate", startTime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime lastTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // An end day of today or later, with a time supplied, uses that time as the
                    // bound. Otherwise the bound is 23:59:59 of the end day, so rows from that
                    // whole day are included.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        lastTime = time.Value;
                    }
                    else
                    {
                        lastTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlParams.Add(new SqlParameter("@endDate", lastTime));
            }

            // The trailing '%' turns both item_no LIKE fragments into prefix matches.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            return sqlParams;
        }
        /// <summary>
        /// Sorts by item number, the grouped column.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_no";
        }
    }
}
