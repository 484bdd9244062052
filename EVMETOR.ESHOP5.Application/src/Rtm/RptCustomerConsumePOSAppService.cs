/*
 * Builds the SQL text, the totals expression, the default sort and the parameters for a report of
 * takings and receipt counts per store, till and day. The till is taken from characters 5 to 8 of
 * flow_no. Subquery a groups signed sale_money and distinct receipts by store prefix, till and
 * date. Subquery b totals the same per date over every store that passes the shared filter, and
 * the outer select adds till, store and area details through left joins. Each ratio divides a's
 * figure by b's and returns 0 when the divisor is null or zero.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Report of spending per store, till and day, set against the day total across the filtered
    /// stores.
    /// </summary>
    public class RptCustomerConsumePOSAppService : BaseReportAppService<RptCustomerConsumePOSDTO>
    {
        /// <summary>
        /// In subquery a every sell way except 'B' adds its sale_money, while b's sum_amt counts
        /// only 'A' and 'B' and treats the rest as 0. amt_rate is a till's takings over the day
        /// total, e.g. 150 out of 600 gives 0.25, and qty_rate uses 1.00 to avoid integer division
        /// of the two counts.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        { 
            // {0} filters both sale flow subqueries, {2} adds the salesperson filter only to
            // subquery a, and {1} filters on the store area after the joins.
            const string strSql = @" 
                     SELECT a.branch_no,
                            c.branch_name,
                            c.branch_clsno,
                           branch_clsname,
                            a.pos_id,
                           pos_desc, 
                            a.oper_date,
                            a.pos_amt,
                            a.pos_qty, b.sum_amt, 
                           b.sum_qty,
                            (case isnull(b.sum_amt,0) when 0 then 0 else a.pos_amt / b.sum_amt end)  as amt_rate,
                            (case isnull(b.sum_qty,0) when 0 then 0 else (a.pos_qty * 1.00) / (b.sum_qty * 1.00) end)  as qty_rate,
                            (case isnull(a.pos_qty,0) when 0 then 0 else a.pos_amt / a.pos_qty end)  as avg_price 
                           
                            FROM 
                            (
                                select 
                                CONVERT(varchar(10),oper_date,120) as oper_date,
                                left(branch_no,4) as branch_no,
                                substring(flow_no,5,4) as pos_id,
                                sum(case sell_way when 'B' then -sale_money else sale_money end) as pos_amt,
                                COUNT(DISTINCT flow_no) as pos_qty
                                from t_rm_saleflow WITH(nolock)
                                 {0} {2}
                                group by left(branch_no,4),substring(flow_no,5,4),CONVERT(varchar(10),oper_date,120)
                            ) a   
                            left join t_sys_pos_status on t_sys_pos_status.pos_id = a.pos_id
                            left join 
                            (
                                select 
                                CONVERT(varchar(10),oper_date,120) as oper_date,
                                sum(case sell_way when 'A' then sale_money when 'B' then -sale_money else 0 end) as sum_amt,
                                COUNT(DISTINCT flow_no) as sum_qty
                                from t_rm_saleflow WITH(nolock)
                                left join t_bd_branch_info WITH(nolock) on (t_bd_branch_info.branch_no = left(t_rm_saleflow.branch_no,4))
                                 {0}
                                group by  CONVERT(varchar(10),oper_date,120)
                            )  b on a.oper_date = b.oper_date
                            left join t_bd_branch_info c WITH(nolock) on (a.branch_no = c.branch_no)
                            left join t_bd_branch_area WITH(nolock) on t_bd_branch_area.branch_clsno = c.branch_clsno
                            {1}";
            #region 主查询
            // Conditions are qualified with t_rm_saleflow because the same fragment also goes into
            // subquery b, which joins t_bd_branch_info and brings a second branch_no column.
            StringBuilder filter = new StringBuilder();
            // Kept apart so the salesperson condition applies to subquery a only, not to the day
            // totals in b.
            StringBuilder querywhere = new StringBuilder();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // oper_date is compared with the full timestamp; the end bound from GetParams
                // decides how much of the final day counts.
                filter.Append(" AND t_rm_saleflow.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                filter.Append(" AND t_rm_saleflow.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The whole stored branch_no is matched here, while the grouping uses only its
                // first four characters.
                filter.Append(" AND t_rm_saleflow.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                // This is the same substring that subquery a reports as pos_id, so the filter "01"
                // keeps tills starting with 01 and also narrows the day totals in b.
                filter.Append(" AND substring(t_rm_saleflow.flow_no,5,4) LIKE @pos_no");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // Only subquery a receives this condition, so with sale_man set amt_rate is that
                // salesperson's till takings over the whole day's takings.
                querywhere.Append(" AND t_rm_saleflow.sale_man like @sale_man");
            }
            //权限验证
            string opeMangerBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin,currentAreaNo, true);
            // These access checks match the other two reports and must stay in step with them.
            if (currentOperId != "1001")//admin不进行权限验证
            {
                if (currentBranchNo != "0000")//总部及管辖大区不符合该要求
                {
                    if (!string.IsNullOrEmpty(opeMangerBranch))
                    {
                        if (IsBranchHeader(currentBranchNo))//总部分支机构帐号
                        {
                            // opeMangerBranch is placed in the SQL text directly, not as a
                            // parameter.
                            filter.Append(" AND left(t_rm_saleflow.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + opeMangerBranch + " or (trade_type = '1' and branch_no =" + opeMangerBranch + ") )");
                        }
                        else
                        {
                            // An ordinary store account is compared as a single value with the
                            // four-character prefix.
                            filter.Append(" AND left(t_rm_saleflow.branch_no,4)=" + opeMangerBranch);
                        }
                    }
                    else
                    {
                        // "1=2" returns nothing when the user has no granted branch.
                        filter.Append(" AND 1=2");
                    }
                }
                else
                {
                    // The area test comes before the head office case, so an area login at "0000"
                    // never reaches it.
                    if (currentBranchNo == "0000" && isAreaLogin!= false)//管辖大区
                    {
                        if (!string.IsNullOrEmpty(opeMangerBranch))
                        {
                            // opeMangerBranch is read as the contents of an IN list here.
                            filter.Append(" AND left(t_rm_saleflow.branch_no,4) IN(" + opeMangerBranch + ")");
                            // Within the area list, stores of trade_type '1' are removed.
                            filter.Append(" AND left(t_rm_saleflow.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                        }
                        else
                        {
                            filter.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo == "0000")//总部帐号
                    {
                        if (!string.IsNullOrEmpty(opeMangerBranch))
                        {
                            // Keeps head-office stores by excluding any store whose header is not
                            // "0000" or whose trade_type is '1'. Here opeMangerBranch only decides
                            // between this filter and 1=2.
                            filter.Append(" AND left(t_rm_saleflow.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                        }
                        else
                        {
                            filter.Append(" AND 1=2");
                        }
                    }
                }
            }
            #endregion
            #region 查询 where条件
            // queryBuilder fills {1}, which applies after the joins; stores without a matching c
            // row have a null branch_clsno and drop out when the area filter is set.
            StringBuilder queryBuilder = new StringBuilder();
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // Applied after the joins, to the store's area code.
                queryBuilder.Append(" AND c.branch_clsno like @branch_clsno");
            }
            #endregion

            // This is always a WHERE clause, even with no conditions, so the {2} fragment, which
            // starts with " AND", always follows a WHERE.
            var where = string.Format(" WHERE 1=1 {0}", filter.ToString());
            // With no area condition this is empty, and the outer query is left unfiltered.
            var queryWhere = queryBuilder.Length > 0 ? string.Format(" WHERE 1=1 {0}", queryBuilder.ToString()) : "";
            // The order of the arguments sets which builder fills {0}, {1} and {2}.
            var returnSql = string.Format(strSql, where, queryWhere,querywhere.ToString());
            return returnSql;
        }

        /// <summary>
        /// Returns select-list text over the report's columns. sum_amt and sum_qty repeat on every
        /// row of a day, so they are left out of the totals.
        /// </summary>
        protected override string GetSumSqlString()
        {
            // avg_price in the totals is summed amount over summed receipts, e.g. 300 over 4 gives
            // 75, not the mean of the per-row averages.
            return @"SUM(pos_amt) AS pos_amt,SUM(pos_qty) AS pos_qty,
                     --(case SUM(sum_amt) when 0 then 0 else SUM(pos_amt) / SUM(sum_amt) end)  as amt_rate,
                     --(case SUM(sum_qty) when 0 then 0 else (SUM(pos_qty) * 1.00) / (SUM(sum_qty )* 1.00) end)  as qty_rate,
                     (case SUM(pos_qty) when 0 then 0 else SUM(pos_amt) / SUM(pos_qty) end)  as avg_price ";
        }

        protected override string GetDefaultSort()
        {
            // Only branch_no is named; the order of tills and dates within a store is not set
            // here.
            return "branch_no";
        }

        /// <summary>
        /// Each parameter here goes with a condition added in GetSqlString, under the same
        /// blank-value test.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var result = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // 1900-01-01 acts as an open lower bound and stays only when the token converts to
                // a null date.
                DateTime date1 = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    date1 = beginDate.Value;
                }
                result.Add(new SqlParameter("@beginDate", date1));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime date1 = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // The supplied time becomes the upper bound only for today or later; past days
                    // end at 23:59:59.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        // For example, an endDate of today with time at 09:15 today gives a bound
                        // of 09:15; with no time, today runs to 23:59:59.
                        date1 = time.Value;
                    }
                    else
                    {
                        // A past day such as 2000-01-05 becomes 2000-01-05 23:59:59. A time part
                        // already on endDate would push the bound into the next day.
                        date1 = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                result.Add(new SqlParameter("@endDate", date1));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The input is trimmed and given a trailing "%", so "01" becomes the prefix
                // pattern "01%".
                result.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                // The pattern is matched against characters 5 to 8 of flow_no, the same text shown
                // as pos_id.
                result.Add(new SqlParameter("@pos_no", conditions["pos_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // Only the outer WHERE on c.branch_clsno reads this parameter.
                result.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // @sale_man appears only in subquery a, but it is supplied once for the whole
                // command.
                result.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            // The order of the list does not matter, because each parameter is matched by name.
            return result;

        }
    }

    /// <summary>
    /// Row shape of the report; the property names match the column aliases of the outer SELECT.
    /// </summary>
    public class RptCustomerConsumePOSDTO : BaseReportDTO
    {
        public string branch_clsno { get; set; }
        public string branch_clsname { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string pos_id { get; set; }
        public string pos_desc { get; set; }
        public string oper_date { get; set; }
        public decimal? pos_amt { get; set; }
        public decimal? sum_amt { get;set; }
        public decimal? amt_rate { get; set; }
        /// <summary>
        /// pos_qty and sum_qty hold COUNT(DISTINCT flow_no) results, so they are whole counts.
        /// </summary>
        public int? pos_qty { get; set; }
        public int? sum_qty { get; set; }
        /// <summary>
        /// This is the till's receipts over the day's receipts, e.g. 3 out of 12 gives 0.25, and 0
        /// when the day count is missing or zero.
        /// </summary>
        public decimal? qty_rate { get; set; }
        public decimal? avg_price { get; set; }
    }
}
