/*
 * Builds the daily stock-movement report query, with one row per branch, day and item from
 * t_da_jxc_daysum joined to the item and branch tables, plus the totals expression, default sort
 * and SQL parameters for the inherited report base. The conditions dictionary drives two methods
 * in step: RowSql appends an AND filter for each non-blank code key, and GetParams adds the
 * matching parameter under the same test. The date parameters are always bound, with wide defaults
 * when unset, and each code filter is a prefix match. A new filter needs both its fragment and its
 * parameter, or the query names an undeclared parameter.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Report service for the daily summary; the sum SQL, default sort and parameters below feed
    /// the shared report base.
    /// </summary>
    public class RptDaysumAnalysisAppService : Application.Core.BaseReportAppService<RptDaysumAnalysisDTO>
    {
        /// <summary>
        /// 行查询：日进销存 t_da_jxc_daysum 每门店、每天、每商品一行（列同按商品汇总的日统计报表），条件与 GetParams 相同
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Passes the operator, branch, trade type and area through unchanged, because RowSql
            // needs them for the grant filters.
            return RowSql(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
        }

        /// <summary>
        /// 日统计的行，周统计（RptWeeksumAnalysis，同参数）取同样的行
        /// </summary>
        internal string RowSql(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Each fragment starts with AND so it can follow the date test. The two grant calls
            // append whatever restriction the base returns for d.branch_no and b.item_brand, based
            // on the current operator and branch or area login.
            string where = Where(conditions, "branch_no", " AND d.branch_no like @branch_no")
                + Where(conditions, "item_clsno", " AND b.item_clsno like @item_clsno")
                + Where(conditions, "item_no", " AND d.item_no like @item_no")
                + Where(conditions, "sup_no", " AND b.main_supcust like @sup_no")
                + Where(conditions, "branch_area", " AND isnull(t_bd_branch_info.branch_clsno, '') like @branch_area")
                + GrantByBranch("d", "branch_no", null, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo)
                + GrantByBrand("b", "item_brand", null, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // Derived columns: mi and mo fold in di and do, so mi_qty 5 with di_qty 2 shows 7;
            // pi_amt_notax divides by 1 plus purchase_tax, so 113 at 0.13 gives 100; sale_total is
            // so_amt plus pos_amt minus pos_ret_amt; pos_send_amt sums sale-flow lines with
            // sell_way 'C' whose oper_date, formatted by style 120 as yyyy-mm-dd, equals
            // d.oper_date. The INNER JOIN drops daysum rows whose item is missing from
            // t_bd_item_info, while the LEFT JOIN keeps rows whose branch is missing, with null
            // branch columns.
            return @"SELECT d.branch_no, t_bd_branch_info.branch_name, t_bd_branch_info.branch_clsno,
                branch_clsname=(select top 1 branch_clsname from t_bd_branch_area where branch_clsno=t_bd_branch_info.branch_clsno),
                d.oper_date, d.item_no, b.item_name, b.item_clsno, item_clsname=(select item_clsname from t_bd_item_cls where item_clsno=b.item_clsno),
                b.item_brand, brand_name=(select top 1 item_brandname from t_bd_item_brand where item_brand=b.item_brand),
                isnull(d.init_qty,0) as init_qty, isnull(d.init_amt,0) as init_amt, isnull(d.init_amt2,0) as init_amt2,
                isnull(d.pi_qty,0) as pi_qty, isnull(d.pi_amt,0) as pi_amt, isnull(d.pi_amt,0)/(1+isnull(b.purchase_tax,0)) as pi_amt_notax,
                isnull(d.so_qty,0) as so_qty, isnull(d.so_amt,0) as so_amt,
                isnull(d.mi_qty,0) + isnull(d.di_qty,0) as mi_qty, isnull(d.mi_amt,0) + isnull(d.di_amt,0) as mi_amt,
                isnull(d.mo_qty,0) + isnull(d.do_qty,0) as mo_qty, isnull(d.mo_amt,0) + isnull(d.do_amt,0) as mo_amt,
                isnull(d.pos_qty,0) as pos_qty, isnull(d.pos_amt,0) as pos_amt, isnull(d.pos_ret_qty,0) as pos_ret_qty, isnull(d.pos_ret_amt,0) as pos_ret_amt,
                isnull(d.pos_send_qty,0) as pos_send_qty,
                pos_send_amt=isnull((select sum(source_price * sale_qnty) from t_rm_saleflow s where s.sell_way = 'C' and s.branch_no = d.branch_no
                    and s.item_no = d.item_no and convert(char(10),s.oper_date,120) = d.oper_date),0),
                isnull(d.oo_qty,0) as oo_qty, isnull(d.oo_amt,0) as oo_amt, isnull(d.settle_qty,0) as settle_qty,
                isnull(d.settle_amt,0) as settle_amt, isnull(d.settle_amt2,0) as settle_amt2, isnull(d.settle_amt,0)/(1+isnull(b.purchase_tax,0)) as nosettle_amt,
                compute_settle_amt=d.settle_amt - (d.init_amt + d.pi_amt - d.avg_cost_amt + (isnull(d.mi_amt,0) + isnull(d.di_amt,0)) - (isnull(d.mo_amt,0) + isnull(d.do_amt,0)) + d.oo_amt),
                isnull(d.avg_cost_amt,0) as avg_cost_amt, isnull(d.avg_profit_amt,0) as avg_profit_amt, isnull(d.cost_change_amt,0) as cost_change_amt,
                b.price as cost_price, b.sale_price, b.purchase_tax, b.main_supcust,
                sup_name=(select sup_name from t_bd_supcust_info where supcust_flag='S' and supcust_no=b.main_supcust),
                b.pro_code1, b.pro_code2, b.pro_code3, b.pro_code4, b.pro_code5, b.pro_code6, b.year_no,
                season_no=(select season_name from t_bd_season_code where season_id=b.season_no),
                sale_total=isnull(d.so_amt,0) + isnull(d.pos_amt,0) - isnull(d.pos_ret_amt,0)
                FROM t_da_jxc_daysum d INNER JOIN t_bd_item_info b ON b.item_no = d.item_no
                LEFT JOIN t_bd_branch_info ON t_bd_branch_info.branch_no = d.branch_no
                WHERE d.oper_date >= @beginDate AND d.oper_date <= @endDate" + where;
        }

        /// <summary>
        /// Returns the fragment only when the key exists and its trimmed value is non-empty; a
        /// missing key, empty string or whitespace-only value yields an empty string. GetParams
        /// applies the same test before adding each parameter, which keeps placeholders and
        /// parameters matched.
        /// </summary>
        private static string Where(Dictionary<string, JToken> conditions, string key, string where)
        {
            return conditions.ContainsKey(key) && !string.IsNullOrEmpty(conditions[key].ToObject<string>()?.Trim()) ? where : string.Empty;
        }

        /// <summary>
        /// Every alias summed here is a column produced by the row query, including the derived
        /// compute_settle_amt and sale_total; prices, tax and text columns are left out.
        /// </summary>
        protected override string GetSumSqlString()
        {
            // Each alias must match a property of RptDaysumAnalysisDTO so the totals row binds; a
            // column left out here stays null in the totals.
            return   @"SUM(init_qty) AS init_qty,
                     SUM(init_amt) AS init_amt,
                     SUM(pi_qty) AS pi_qty,
                     SUM(pi_amt) AS pi_amt,
                     SUM(so_qty) AS so_qty,
                     SUM(so_amt) AS so_amt,
                     SUM(mi_qty) AS mi_qty,
                     SUM(mi_amt) AS mi_amt,
                     SUM(mo_qty) AS mo_qty,
                     SUM(mo_amt) AS mo_amt,
                     SUM(pos_qty) AS pos_qty,
                     SUM(pos_amt) AS pos_amt,
                     SUM(settle_qty) AS settle_qty,
                     SUM(settle_amt) AS settle_amt,
                     SUM(pos_ret_qty) AS pos_ret_qty,
                     SUM(pos_ret_amt) AS pos_ret_amt,
                     SUM(pos_send_qty) AS pos_send_qty,
                     SUM(pos_send_amt) AS pos_send_amt,
                     SUM(oo_qty) AS oo_qty,
                     SUM(oo_amt) AS oo_amt,
                     SUM(avg_cost_amt) AS avg_cost_amt,
                     SUM(avg_profit_amt) AS avg_profit_amt,
                     SUM(cost_change_amt) AS cost_change_amt,
                     SUM(compute_settle_amt) as compute_settle_amt,
                     SUM(sale_total) as sale_total ";
        }

        protected override string GetDefaultSort()
        {
            // The sort is by date, then item, so a multi-day query lists each day's items
            // together.
            return "oper_date asc,item_no asc";
        }

        /// <summary>
        /// Parameter names must equal the placeholders RowSql emits. time is an optional cut-off
        /// that affects only the end bound.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> list = new List<SqlParameter>();

            // With no begin or end date, these wide bounds leave the date range open rather than
            // returning nothing.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);//开始时间
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);//结束时间


            //日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                // A non-empty string that still converts to null leaves the default bound in
                // place.
                var date = conditions["beginDate"].ToObject<DateTime?>();
                if (date != null)
                    beginDate = (DateTime)date;
            }
            // The begin and end date parameters are always added, even when unset, because the
            // query may refer to them without a check.
            list.Add(new System.Data.SqlClient.SqlParameter("@beginDate", beginDate));

            // The end date follows the same presence test as the begin date; a value that converts
            // to null keeps the wide default.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()))
            {
                var date2 = conditions["endDate"].ToObject<DateTime?>();
                // When the end date is today or later and a time was supplied, that exact time
                // becomes the end bound. With time null, or with an earlier end date, the bound is
                // the day's last second.
                if (date2 != null)
                {
                    //判断查询会话日期是否为日结日，如果是，则查询到零点测试，不是，则查询到23：59：59
                    if (DateTime.Compare((DateTime)date2, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = (DateTime)time;
                    }else
                    {
                        // Otherwise the end bound is the last second of that day, e.g. 2024-03-05
                        // becomes 2024-03-05 23:59:59.
                        endDate = ((DateTime)date2).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }

                }
            }
            // Added in every case, so the query's upper date test always has a value.
            list.Add(new System.Data.SqlClient.SqlParameter("@endDate", endDate));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                // The trailing % turns each code filter into a prefix match, e.g. "01" matches
                // "01", "0102" and so on; a blank value adds no parameter at all.
                list.Add(new System.Data.SqlClient.SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            // The class filter applies to b.item_clsno in the item table, not to a daysum column.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                list.Add(new System.Data.SqlClient.SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            // The item filter matches d.item_no, so a short code also returns every longer item
            // code that starts with it.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                list.Add(new System.Data.SqlClient.SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            // sup_no is compared with the item's main_supcust, so only each item's main supplier
            // is matched.
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>()?.Trim()))
            {
                list.Add(new System.Data.SqlClient.SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim() + "%"));
            }
            // The SQL compares this prefix with isnull(branch_clsno, ''), so rows whose branch has
            // no class, or has no branch record at all, never match a non-empty area filter.
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>()?.Trim()))
            {
                list.Add(new System.Data.SqlClient.SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            // The list holds the two date parameters plus one entry for each non-blank code
            // filter, matching the fragments RowSql added.
            return list;
        }
    } 
}
