/*
 * Builds the SQL text, the totals expression, the default sort and the parameters for a report of
 * takings, receipts, passengers and item quantities per store and day. GetSqlString collects three
 * fragments: filter holds the user conditions plus the access rules, querywhere holds the
 * salesperson condition, and queryBuilder holds the area condition. Subquery a sums signed
 * takings, distinct receipts and passenger counts per store prefix and date. Subquery b sums
 * takings and receipts per date over every store that passes the same filter. d and e add daily
 * item quantities from the day-summary table, and the outer select turns these figures into
 * ratios. GetParams tests each condition the same way GetSqlString does, so each @name in the text
 * has a parameter.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Report of spending per store and day, set against the day total across the filtered stores,
    /// with passenger counts and ratios.
    /// </summary>
    public class RptCustomerConsumeBranchAppService : BaseReportAppService<RptCustomerConsumeBranchDTO>
    {
        /// <summary>
        /// Each ratio in the query uses CASE on ISNULL(divisor,0), so a missing or zero divisor
        /// gives 0 instead of a division error. qty_rate multiplies by 1.00 because pos_qty and
        /// sum_qty are COUNT results: 3 receipts out of a day's 12 gives 0.25 rather than integer
        /// 0. conversion works differently: it is 1.00 when there are no passengers, and otherwise
        /// receipts over passengers, e.g. 40 over 160 gives 0.25. passenger_num is summed from
        /// t_sys_passenger_flow for the row's date string and store prefix, and becomes 0 when
        /// there are no rows.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        { 
            // Placeholder {0} is the shared filter used in the sale flow subqueries, {2} holds
            // the salesperson filter that only subquery a gets, and {1} filters on the joined
            // store area after the joins.
            const string strSql = @" 
                     SELECT c.branch_no,
                            c.branch_name,
                            c.branch_clsno,
                          ( select top 1 branch_clsname from t_bd_branch_area where branch_clsno = c.branch_clsno) as branch_clsname,
                            a.oper_date,
                            a.pos_amt,
                            a.pos_qty,
                            b.sum_qty as sum_qty,
                            b.sum_amt as sum_amt,
                            d.sale_qty,
                            e.sum_sale_qty,
                            (case isnull(e.sum_sale_qty,0) when 0 then 0 else d.sale_qty / e.sum_sale_qty end)  as sale_qty_rate,
                            (case isnull(a.pos_qty,0) when 0 then 0 else d.sale_qty / a.pos_qty end)  as joint_rate,
                            (case isnull(b.sum_amt,0) when 0 then 0 else a.pos_amt / b.sum_amt end)  as amt_rate,
                            (case isnull(b.sum_qty,0) when 0 then 0 else (a.pos_qty * 1.00) / (b.sum_qty * 1.00) end)  as qty_rate,
                            (case isnull(a.pos_qty,0) when 0 then 0 else a.pos_amt / a.pos_qty end)  as avg_price, 
                            (case isnull(d.sale_qty,0) when 0 then 0 else a.pos_amt / d.sale_qty end)  as avg_sale_price, 
	                    a.passenger_num,
	                    conversion=(case a.passenger_num when 0 then 1.00 else (a.pos_qty*1.00)/(a.passenger_num*1.00) end)
                            FROM 
                            (
                                select 
                                CONVERT(varchar(10),oper_date,120) as oper_date,
                                left(branch_no,4) as branch_no,
                                sum(case sell_way when 'A' then sale_money WHEN 'B' THEN -sale_money else 0 end) as pos_amt,
                                COUNT(DISTINCT flow_no) as pos_qty,
				isnull((select SUM(passenger_num) from t_sys_passenger_flow where CONVERT(varchar(10),t_rm_saleflow.oper_date,120)=currentdate and left(t_rm_saleflow.branch_no,4)=branch_no),0) as passenger_num                            
                                from t_rm_saleflow WITH(nolock)
                                 {0} {2}
                                group by left(branch_no,4),CONVERT(varchar(10),oper_date,120)
                            ) a 
                            left join 
                            (
                                select 
                                CONVERT(varchar(10),oper_date,120) as oper_date,
                                sum(case sell_way when 'A' then sale_money when 'B' then -sale_money else 0 end) as sum_amt,
                                COUNT(DISTINCT flow_no) as sum_qty
                                from t_rm_saleflow WITH(nolock)
                                left join t_bd_branch_info WITH(nolock) on (t_bd_branch_info.branch_no = left(t_rm_saleflow.branch_no,4))
                                 {0}
                                group by CONVERT(varchar(10),oper_date,120)
                            )  b on a.oper_date = b.oper_date  
                            left join t_bd_branch_info c WITH(nolock) on (c.branch_no = a.branch_no)
                            left join t_da_branch_daysum d WITH(nolock) on (d.oper_date = a.oper_date and d.branch_no = a.branch_no)
                            left join 
                            (
                                select 
                                CONVERT(varchar(10),oper_date,120) as oper_date,
                                sum(sale_qty) as sum_sale_qty
                                from t_da_branch_daysum WITH(nolock)
                                where branch_no in (select left(t_rm_saleflow.branch_no,4) from t_rm_saleflow WITH(nolock) {0})
                                group by CONVERT(varchar(10),oper_date,120)
                            ) e on a.oper_date = e.oper_date
                            {1}";
            #region 主查询
            // Every condition here is qualified with t_rm_saleflow because {0} also goes into
            // subquery b, which joins t_bd_branch_info and so has a second branch_no column, and
            // into the IN list of subquery e.
            StringBuilder filter = new StringBuilder();
            // Kept apart from filter so the salesperson condition reaches subquery a and not the
            // day totals in b.
            StringBuilder querywhere = new StringBuilder();

            // The token is read as a string and trimmed, so whitespace-only input counts as
            // absent, both here and in GetParams.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // oper_date is compared as a full timestamp, so the end bound that GetParams
                // builds decides how much of the last day is included.
                filter.Append(" AND t_rm_saleflow.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                filter.Append(" AND t_rm_saleflow.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // This matches the whole stored branch_no, while the grouping and the access rules
                // use only its first four characters; with the "%" added in GetParams, "01"
                // matches "0101" and "0102".
                filter.Append(" AND t_rm_saleflow.branch_no LIKE @branch_no");
            }
            // Because this condition goes into filter, a till number also narrows the day totals
            // in b and the store list in e, not only the rows of a.
            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                // Characters 5 to 8 of flow_no are matched as the till number.
                filter.Append(" AND substring(t_rm_saleflow.flow_no,5,4) LIKE @pos_no");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // querywhere fills {2}, directly after {0} in subquery a, so this fragment depends
                // on where being a real WHERE clause; the computation of where below makes sure of
                // that.
                querywhere.Append(" AND t_rm_saleflow.sale_man like @sale_man");
            }
            //权限验证
            string opeMangerBranch = GetGrantBranch(currentOperId, currentBranchNo,isAreaLogin, currentAreaNo, true);
            // The access rules below match those in the other two reports.
            if (currentOperId != "1001")//admin不进行权限验证
            {
                if (currentBranchNo != "0000")//总部及管辖大区不符合该要求
                {
                    if (!string.IsNullOrEmpty(opeMangerBranch))
                    {
                        if (IsBranchHeader(currentBranchNo))//总部分支机构帐号
                        {
                            // opeMangerBranch is put into the SQL text directly, not as a
                            // parameter.
                            filter.Append(" AND left(t_rm_saleflow.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + opeMangerBranch + " or (trade_type = '1' and branch_no =" + opeMangerBranch + ") )");
                        }
                        else
                        {
                            // An ordinary store account is limited to its one granted branch,
                            // compared as a single value with the four-character prefix.
                            filter.Append(" AND left(t_rm_saleflow.branch_no,4)=" + opeMangerBranch);
                        }
                    }
                    else
                    {
                        // "1=2" makes the result empty when no branch is granted.
                        filter.Append(" AND 1=2");
                    }
                }
                else
                {
                    // This is reached only for "0000". The area test comes first, so an area login
                    // never falls into the head office case below.
                    if (currentBranchNo == "0000" && isAreaLogin!= false)//管辖大区
                    {
                        if (!string.IsNullOrEmpty(opeMangerBranch))
                        {
                            // opeMangerBranch is placed inside IN(...) here, so it is used as a
                            // list.
                            filter.Append(" AND left(t_rm_saleflow.branch_no,4) IN(" + opeMangerBranch + ")");
                            // Within the granted area list, stores of trade_type '1' are then
                            // dropped.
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
                            // Excludes every store whose header is not "0000" and every store of
                            // trade_type '1', which leaves head office's own stores.
                            // opeMangerBranch only decides between this filter and 1=2; its value
                            // is not used.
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
            // queryBuilder fills {1}, the WHERE of the outer query, where c is in scope. c comes
            // from a left join, so rows with no matching store have a null branch_clsno and drop
            // out when this filter is set.
            StringBuilder queryBuilder = new StringBuilder();
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // This filter runs on the outer query, after the joins, against the store's area
                // code.
                queryBuilder.Append(" AND c.branch_clsno like @branch_clsno");
            }
            #endregion

            // where is built when either builder has content, because {2} starts with " AND" and
            // needs a WHERE before it. With only sale_man set the result is " WHERE 1=1 ", and the
            // salesperson condition then follows it in subquery a. Subqueries b and e get where
            // but never {2}.
            var where = filter.Length > 0 || querywhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", filter.ToString()) : "";
            // With no area condition this is empty, and the outer query is left unfiltered.
            var queryWhere = queryBuilder.Length > 0 ? string.Format(" WHERE 1=1 {0}", queryBuilder.ToString()) : "";
            // Argument order must follow the placeholders: where as {0}, queryWhere as {1},
            // querywhere as {2}.
            var returnSql = string.Format(strSql, where, queryWhere,querywhere.ToString());
            return returnSql;
        }

        /// <summary>
        /// Returns select-list text over the report's columns. sum_amt, sum_qty and sum_sale_qty
        /// repeat on every store row of a day, and they are not summed here. avg_sale_price in the
        /// totals is summed takings over summed items, e.g. 600 over 40 gives 15.
        /// </summary>
        protected override string GetSumSqlString()
        {
            // Totals are ratios of summed values, not sums of the per-row ratios; the commented
            // lines keep amt_rate and qty_rate out of the totals.
            return @"SUM(pos_amt) AS pos_amt,SUM(pos_qty) AS pos_qty,SUM(sale_qty) as sale_qty,SUM(passenger_num) AS passenger_num,
                     --(case SUM(sum_amt) when 0 then 0 else SUM(pos_amt) / SUM(sum_amt) end)  as amt_rate,
                     --(case SUM(sum_qty) when 0 then 0 else (SUM(pos_qty) * 1.00) / (SUM(sum_qty )* 1.00) end)  as qty_rate,
                     (case SUM(pos_qty) when 0 then 0 else SUM(pos_amt) / SUM(pos_qty) end)  as avg_price,
                     (case SUM(sale_qty) when 0 then 0 else SUM(pos_amt) / SUM(sale_qty) end)  as avg_sale_price,
                     (case SUM(pos_qty) when 0 then 0 else SUM(sale_qty) / SUM(pos_qty) end)  as joint_rate";
        }

        protected override string GetDefaultSort()
        {
            // Only branch_no is named here, while the discount report sorts by branch and then
            // date.
            return "branch_no";
        }

        /// <summary>
        /// Parameters must match the conditions GetSqlString added; sale_man and branch_clsno get a
        /// trailing "%" for prefix matching.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var result = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // 1900-01-01 serves as an open lower bound. It stays only when the token converts
                // to a null date.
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
                // If endDate is present but parses to null, 9999-01-01 is used so the upper bound
                // has no effect.
                DateTime date1 = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // For today or a later day the supplied time is used as the cutoff, else the
                    // end of the chosen day.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        // For example, an endDate of today with time at 14:30 today gives a bound
                        // of 14:30. If time is null, today's bound is 23:59:59 instead.
                        date1 = time.Value;
                    }
                    else
                    {
                        // The added 23:59:59 assumes endDate has no time part; a value of
                        // 2000-01-05 10:00 would become 2000-01-06 09:59:59.
                        date1 = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                result.Add(new SqlParameter("@endDate", date1));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The input is trimmed before the "%" is added, so " 01 " is sent as "01%".
                result.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                // "01" becomes "01%" and is matched against characters 5 to 8 of flow_no, which
                // keeps every till number that starts with 01.
                result.Add(new SqlParameter("@pos_no", conditions["pos_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // Only the outer WHERE on c.branch_clsno reads this parameter.
                result.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // Only subquery a uses @sale_man, but the parameter is still supplied once for the
                // whole command.
                result.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            // The order of the list does not matter, because every parameter is matched by name.
            return result;
        }
    }

    /// <summary>
    /// Row shape of the report; the property names match the column aliases of the outer SELECT.
    /// </summary>
    public class RptCustomerConsumeBranchDTO : BaseReportDTO
    {
        public string branch_clsno { get; set; }
        public string branch_clsname { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string oper_date { get; set; }
        public decimal? pos_amt { get; set; }
        public decimal? sum_amt { get; set; }
        public decimal? joint_rate { get; set; }
        public decimal? amt_rate { get; set; }
        /// <summary>
        /// pos_qty and sum_qty come from COUNT(DISTINCT flow_no), so they are whole counts.
        /// </summary>
        public int? pos_qty { get; set; }
        public int? sum_qty { get; set; }
        public decimal? qty_rate { get; set; }
        public decimal? avg_price { get; set; }
        public decimal? avg_sale_price { get; set; }
        /// <summary>
        /// This is not nullable: subquery a wraps passenger_num in ISNULL(...,0), and a drives the
        /// query, so every row carries a value.
        /// </summary>
        public int passenger_num { get; set; }
        public decimal? sale_qty { get; set; }
        /// <summary>
        /// This is the day's sale_qty over stores found in the filtered sale flow, and it is the
        /// same on every row of one day.
        /// </summary>
        public decimal? sum_sale_qty { get; set; }
        /// <summary>
        /// This is sale_qty over sum_sale_qty, and it is 0 when the total is missing or zero.
        /// </summary>
        public decimal? sale_qty_rate { get; set; }
    }
}
