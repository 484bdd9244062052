/*
 * Builds the SQL text and parameter lists for three delivery reports: a per-branch gross profit
 * summary from t_da_jxc_daysum, a per-sheet gross profit list from approved DO and DI sheets
 * priced at the sender's daily cost, and a barcode-level direct delivery summary. Each app service
 * overrides GetSqlString, GetParams, GetSumSqlString and GetDefaultSort. GetSqlString writes a
 * placeholder only under the same key test that makes GetParams add its parameter, so the two must
 * change together. Operator, branch and area login decide extra WHERE text. The column-control
 * classes add price columns to a grid list according to the operator's price rights.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 配送分店毛利
    /// </summary>
    public class RptDeliveryProfitBranchAppService : BaseReportAppService<RptDeliveryProfitBranchDTO>
    {
        /// <summary>
        /// Sums per branch the incoming side (di plus mi) and the outgoing side (mo plus do) of
        /// each daysum row, valuing both at that row's cost_price. Profit is amount minus cost, and
        /// the rate is profit over amount, with 0 when the amount sums to 0. Example: an incoming
        /// amount of 200 and a cost of 150 give mi_costprofit 50 and mi_costrate 0.25. The HAVING
        /// drops branches whose incoming and outgoing quantities both sum to 0.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The single {0} placeholder takes the whole WHERE clause, so the join conditions
            // between the three comma-listed tables must stay in sbCondition.
            string commandText = @" 
SELECT  t_da_jxc_daysum.branch_no ,
        t_bd_branch_info.branch_name ,
        SUM(di_qty + mi_qty) AS mi_qty ,
        SUM(di_amt + mi_amt) AS mi_amt ,
        SUM(( di_qty + mi_qty ) * t_da_jxc_daysum.cost_price) AS mi_costamt ,
        SUM(di_amt + mi_amt) - SUM(( di_qty + mi_qty ) * t_da_jxc_daysum.cost_price) AS mi_costprofit ,
        ( CASE SUM(di_amt + mi_amt)
            WHEN 0 THEN 0
            ELSE ( SUM(di_amt + mi_amt) - SUM(( di_qty + mi_qty ) * t_da_jxc_daysum.cost_price))/SUM(di_amt + mi_amt)
          END ) AS mi_costrate ,
        SUM(mo_qty + do_qty) AS mo_qty ,
        SUM(mo_amt + do_amt) AS mo_amt ,
        SUM(( mo_qty + do_qty ) * t_da_jxc_daysum.cost_price) AS mo_costamt ,
        SUM(do_amt + mo_amt) - SUM(( do_qty + mo_qty )* t_da_jxc_daysum.cost_price) AS mo_costprofit ,
        ( CASE SUM(do_amt + mo_amt)
            WHEN 0 THEN 0
            ELSE ( SUM(do_amt + mo_amt) - SUM(( do_qty + mo_qty )* t_da_jxc_daysum.cost_price))/SUM(do_amt + mo_amt)
          END ) AS mo_costrate
FROM    t_da_jxc_daysum ,
        t_bd_item_info ,
        t_bd_branch_info
{0}
GROUP BY t_da_jxc_daysum.branch_no,
         t_bd_branch_info.branch_name
Having  sum(di_qty + mi_qty ) <> 0 OR sum(mo_qty + do_qty) <> 0";
            // The builder starts with the join conditions, so every later filter and the grant
            // text can be appended with a leading AND.
            StringBuilder sbCondition = new StringBuilder();

            // Without these two join conditions the comma-separated FROM would produce a cross
            // join of daysum, items and branches.
            sbCondition.Append(" AND t_da_jxc_daysum.item_no = t_bd_item_info.item_no");
            sbCondition.Append(" AND t_da_jxc_daysum.branch_no = t_bd_branch_info.branch_no");

            // Only the placeholder text is written here. The value arrives through GetParams,
            // which tests the same key the same way, so a key holding only spaces adds neither.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND t_da_jxc_daysum.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND t_da_jxc_daysum.oper_date <= @endDate ");
            }

            // GetParams appends "%", so this is a prefix match on the full daysum branch code, not
            // on the four-character cut used by the grant filter below.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND t_da_jxc_daysum.branch_no LIKE @branch_no");
            }
            //配送店别
            string branch_no = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" gets no branch restriction. Every other operator is limited by the
            // granted branch list.
            if (currentOperId != "1001")
            {
                // For a branch other than "0000", an empty grant list writes AND 1=2. That makes
                // the WHERE false, so the report returns no rows instead of every branch.
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branch_no))
                    {
                        // Only the first four characters of the daysum branch are compared, so
                        // sub-branch codes roll up to their four-character parent.
                        sbCondition.AppendFormat(" AND left(t_da_jxc_daysum.branch_no,4) IN({0})", branch_no);
                    }
                    else { sbCondition.Append(" AND 1=2"); }
                }
                else if (currentBranchNo == "0000")
                {
                    // A "0000" login without area login adds no branch filter and sees all
                    // branches.
                    if (isAreaLogin == true)
                    {
                        // The same empty-list rule as above applies: an area login at "0000" with
                        // nothing granted sees no rows.
                        if (!string.IsNullOrEmpty(branch_no))
                        {
                            sbCondition.AppendFormat(" AND left(t_da_jxc_daysum.branch_no,4) IN({0})", branch_no);
                        }
                        else { sbCondition.Append(" AND 1=2"); }
                    }
                }
            }
            // sbCondition always holds the two join conditions, so the WHERE branch is always
            // taken. The leading "1=1" lets every fragment start with " AND".
            string condition = sbCondition.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbCondition.ToString()) : "";
            // The built condition is a Format argument, not format text, so braces inside it are
            // copied as they stand. Only commandText must keep {0} as its sole brace pair.
            string strQuery = string.Format(commandText, condition);
            return strQuery;
        }

        /// <summary>
        /// These aliases must match the column names produced by GetSqlString, because the totals
        /// row sums over that result.
        /// </summary>
        protected override string GetSumSqlString()
        {
            // Only the outgoing quantity, cost, amount and profit and the incoming quantity and
            // amount get totals. The two rates, mi_costamt and mi_costprofit get none.
            return "SUM(mo_qty) AS mo_qty,SUM(mo_costamt) AS mo_costamt,SUM(mo_amt) AS mo_amt,\r\n" +
                   "                     SUM(mo_costprofit) AS mo_costprofit,SUM(mi_qty) AS mi_qty,SUM(mi_amt) AS mi_amt";
        }

        protected override string GetDefaultSort()
        {
            // branch_no is one of the grouped output columns of the query, so it can be sorted on
            // without further joins.
            return "branch_no";
        }

        protected override System.Collections.Generic.List<System.Data.SqlClient.SqlParameter> GetParams(System.Collections.Generic.Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, Nullable<DateTime> time)
        {
            List<SqlParameter> paraList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The token passed the string test above and is now read a second time, as a
                // nullable date.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // A beginDate that cannot be read as a date falls back to 1900-01-01, which in
                // effect removes the lower bound.
                DateTime beginDateTemp = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    beginDateTemp = beginDate.Value;
                }
                paraList.Add(new SqlParameter("@beginDate", beginDateTemp));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // An unreadable endDate falls back to the year 9999, which in effect removes the
                // upper bound.
                DateTime endDateTemp = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    //查询结束日期翌日替换为最大日期
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        // Example: for an end day of today or later, @endDate becomes the passed
                        // time, so rows after that moment are left out. With time null, the else
                        // branch runs even for a future end day.
                        endDateTemp = time.Value;
                    }
                    else
                    {
                        // The end date is made inclusive of the whole day: midnight of the chosen
                        // day becomes 23:59:59 of that day.
                        endDateTemp = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                // The parameter is added even when no date value was read, so the @endDate
                // placeholder written under the same test always has its match.
                paraList.Add(new SqlParameter("@endDate", endDateTemp));
            }

            // The same presence and non-empty test as in GetSqlString decides whether the
            // parameter is added, so each placeholder always has a matching parameter.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A trailing "%" turns the value into a prefix match for LIKE, so "01" matches
                // every branch starting with "01".
                paraList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            // An empty list is returned when no key passes its test, which matches a query holding
            // only the join and grant filters.
            return paraList;
        }
    }

    /// <summary>
    /// Adds five price columns of the branch report, all flagged "RptDeliveryProfitBranch". These
    /// are outgoing cost, amount, profit and rate with orderIndex 3 to 6, and incoming amount with
    /// orderIndex 8. None of them is added unless the operator's price rights contain All or Sale.
    /// </summary>
    class RptDeliveryProfitBranchColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// Appends to the caller's list and removes nothing. Each call builds new column objects,
        /// so calling it twice on one list adds each column twice.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            //调出成本
            t_sys_grid_column_setting colMo_costamt = new t_sys_grid_column_setting()
            {
                flag = "RptDeliveryProfitBranch",
                field = "mo_costamt",
                title = "调出成本",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 3,
                operId = ""
            };

            //调出金额
            t_sys_grid_column_setting colMo_amt = new t_sys_grid_column_setting()
            {
                flag = "RptDeliveryProfitBranch",
                field = "mo_amt",
                title = "调出金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 4,
                operId = ""
            };

            //调出毛利
            t_sys_grid_column_setting colMo_costprofit = new t_sys_grid_column_setting()
            {
                flag = "RptDeliveryProfitBranch",
                field = "mo_costprofit",
                title = "调出毛利",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 5,
                operId = ""
            };

            //调出毛利率
            t_sys_grid_column_setting colMo_costrate = new t_sys_grid_column_setting()
            {
                flag = "RptDeliveryProfitBranch",
                field = "mo_costrate",
                title = "调出毛利率",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 6,
                operId = ""
            };

            //调入金额
            t_sys_grid_column_setting colMi_amt = new t_sys_grid_column_setting()
            {
                flag = "RptDeliveryProfitBranch",
                field = "mi_amt",
                title = "调入金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 8,
                operId = ""
            };
            // Price rights are read on every call, so the columns follow the operator's current
            // rights.
            OperGrantService grantSrv = new OperGrantService();
            // Rights are looked up by the operId passed in, not by any stored state, so one
            // instance can serve different operators.
            List<PriceGrantType> grant = grantSrv.GetPriceRights(operId);

            // Sale rights add the same five columns as All, including cost and rate. An operator
            // with neither gets none of these columns.
            if (grant.Contains(PriceGrantType.All))
            {
                // The add order differs from the orderIndex values, which run 4, 5, 8, 3, 6 in the
                // order the columns are added.
                cols.Add(colMo_amt);
                cols.Add(colMo_costprofit);
                cols.Add(colMi_amt);
                cols.Add(colMo_costamt);
                cols.Add(colMo_costrate);
            }
            else
            {
                if (grant.Contains(PriceGrantType.Sale))
                {
                    cols.Add(colMo_amt);
                    cols.Add(colMo_costprofit);
                    cols.Add(colMi_amt);
                    cols.Add(colMo_costamt);
                    cols.Add(colMo_costrate);
                }
            }
        }
    }

    /// <summary>
    /// 配送按单毛利DTO
    /// </summary>
    public class RptDeliveryProfitBySheetDTO : BaseReportDTO
    {
        /// <summary>
        /// fbranch_no is the sender chosen by the query's CASE and is cut to four characters.
        /// tbranch_no is the receiver and keeps its full code.
        /// </summary>
        public string fbranch_no { get; set; }
        public string fbranch_name { get; set; }
        public string tbranch_no { get; set; }
        public string tbranch_name { get; set; }
        /// <summary>
        /// Each row is one sheet, because the query groups by sender, receiver, trans_no and
        /// sheet_no.
        /// </summary>
        public string sheet_no { get; set; }
        /// <summary>
        /// real_qty, sub_amt, cost_amt and profit_amt are signed by in_flag. DO sheets add and DI
        /// sheets subtract, so an incoming sheet shows negative totals.
        /// </summary>
        public decimal? real_qty { get; set; }
        public decimal? sub_amt { get; set; }
        public decimal? cost_price { get; set; }
        public decimal? cost_amt { get; set; }
        public decimal? profit_amt { get; set; }
        /// <summary>
        /// A fraction, not a percentage. Example: an incoming sheet with sub_amt -100 and cost_amt
        /// -80 has profit_amt -20 and profit_per -20 / -100 = 0.2, so the signs cancel. Within one
        /// group trans_no is fixed, so in_flag is constant and the unsigned zero test on sub_amt
        /// matches the signed divisor.
        /// </summary>
        public decimal? profit_per { get; set; }
    }

    /// <summary>
    /// 配送按单毛利
    /// </summary>
    public class RptDeliveryProfitBySheetAppService : BaseReportAppService<RptDeliveryProfitBySheetDTO>
    {
        /// <summary>
        /// The derived table a decides, for each sheet, which branch sent, which received and the
        /// sign in_flag. Details are joined by sheet_no, and each detail row is joined to the
        /// sender's daysum row for that item and work day. CONVERT with style 121 cuts work_date to
        /// its yyyy-mm-dd text for the oper_date match. A detail with no such daysum row drops out
        /// of the inner join and adds nothing.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Placeholder {0} filters the sheet master inside the derived table. Placeholder {1}
            // filters the derived columns fbranch_no and tbranch_no, which exist only outside it.
            string commandText = @" 
SELECT  a.fbranch_no ,
        fbranch_name = ( SELECT branch_name FROM   dbo.t_bd_branch_info WHERE  branch_no = a.fbranch_no ) ,
        a.tbranch_no ,
        tbranch_name = ( SELECT branch_name FROM   dbo.t_bd_branch_info WHERE  branch_no = a.tbranch_no ) ,
        a.trans_no ,
        a.sheet_no ,
        real_qty = sum(b.real_qty * a.in_flag) ,
        sub_amt = sum(b.sub_amt * a.in_flag) ,
        cost_amt = sum(b.real_qty * c.cost_price * a.in_flag) ,
        profit_amt = sum(( b.sub_amt - b.real_qty * c.cost_price ) * a.in_flag) ,
       CASE sum(isnull(b.sub_amt,0))
          WHEN 0 THEN 0
          ELSE sum(( b.sub_amt - b.real_qty * c.cost_price ) * a.in_flag)/ sum(( b.sub_amt * a.in_flag ))
        END AS profit_per 
FROM    ( SELECT    trans_no ,
                    sheet_no ,
                    fbranch_no = ( CASE WHEN trans_no IN ( 'DO', 'MO' ) THEN LEFT(branch_no, 4) ELSE LEFT(d_branch_no, 4) END ) ,
                    tbranch_no = ( CASE WHEN trans_no IN ( 'DO', 'MO' ) THEN d_branch_no ELSE branch_no END ) ,
                    in_flag = ( CASE WHEN trans_no IN ( 'DO', 'MO' ) THEN 1 ELSE -1 END ) ,
                    branch_flag ,
                    work_date
          FROM      t_im_sheet_master
          {0}
        ) a
        JOIN t_im_sheet_detail b ON b.sheet_no = a.sheet_no
        JOIN t_da_jxc_daysum c ON c.item_no = b.item_no AND c.oper_date = CONVERT(CHAR(10), a.work_date, 121) AND c.branch_no = fbranch_no
{1}
GROUP BY a.fbranch_no ,a.tbranch_no ,a.trans_no ,a.sheet_no";
            StringBuilder sbCondition_post = new StringBuilder();
            StringBuilder sbCondition = new StringBuilder();

            // Only approved sheets are counted.
            sbCondition_post.Append(" AND approve_flag = '1'");
            // Only DO and DI sheets pass, even though the CASE expressions also handle MO and MI.
            sbCondition_post.Append(" AND trans_no IN ( 'DO', 'DI' )");
            // The counterparty (d_branch_no for outgoing, branch_no for incoming), cut to four
            // characters, must be a branch with trade_type '8'.
            sbCondition_post.Append(@" AND ( 
			                               ( trans_no IN ( 'DO', 'MO' ) AND LEFT(d_branch_no, 4) IN ( SELECT branch_no FROM t_bd_branch_info WHERE trade_type = '8' ))
                                        OR ( trans_no IN ( 'DI', 'MI' ) AND LEFT(branch_no, 4) IN ( SELECT branch_no FROM t_bd_branch_info WHERE trade_type = '8' ))
                                       )");
            // work_date is filtered inside the derived table. GetParams may widen @endDate to
            // 23:59:59 of the end day or to the passed time.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbCondition_post.Append(" AND work_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbCondition_post.Append(" AND work_date <= @endDate ");
            }

            // This is a prefix match on the raw sheet_no, since GetParams appends "%".
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                sbCondition_post.Append("  AND sheet_no LIKE @sheet_no");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // fbranch_no, tbranch_no and trans_no are filtered on the derived table, after the
                // CASE has chosen which side is the sender.
                sbCondition.Append(" AND fbranch_no LIKE @branch_no");
            }

            // tbranch_no keeps its full code, so a prefix such as "01" matches every receiving
            // branch whose full code starts with it.
            if (conditions.ContainsKey("tbranch_no") && !string.IsNullOrEmpty(conditions["tbranch_no"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND tbranch_no LIKE @tbranch_no");
            }

            // The inner filter already limits trans_no to DO and DI. A value such as "D" therefore
            // keeps both, while "DI" keeps incoming sheets only.
            if (conditions.ContainsKey("trans_no") && !string.IsNullOrEmpty(conditions["trans_no"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND trans_no LIKE @trans_no");
            }
            //配送店别
            string branch_no = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Single quotes are doubled so the branch number can sit inside a quoted SQL literal.
            // A null branch number becomes an empty string.
            string safeBranchNo = (currentBranchNo ?? "").Replace("'", "''");
            // Operator "1001" skips every grant filter here, as in the branch report. Every other
            // operator gets exactly one of the rules below.
            if (currentOperId != "1001")
            {
                // Area login is tested before the branch number, so an area login at "0000" takes
                // this path and not the "0000" rule.
                if (isAreaLogin == true)
                {
                    // Area login restricts both branch_flag and the receiving branch to the
                    // granted list. This assumes branch_no is a ready-made IN list.
                    sbCondition.Append(" AND left(a.branch_flag,4) IN(" + branch_no + ") AND LEFT(a.tbranch_no,4) in (" + branch_no + ")");
                }
                else
                {
                    if (currentBranchNo == "0000")
                    {
                        // The "0000" login excludes any branch, on either side, whose header is
                        // not "0000".
                        sbCondition.Append("  and left(a.branch_flag,4) not in (select branch_no from t_bd_branch_info where branch_header!='0000')  ");
                        // Both sides are checked, so a row stays only when neither the branch_flag
                        // branch nor the receiver belongs to a header other than "0000".
                        sbCondition.Append("  and left(a.tbranch_no,4) not in (select branch_no from t_bd_branch_info where branch_header!='0000') ");
                    }
                    else if (IsBranchHeader(currentBranchNo))
                    {
                        // A header branch sees the branches it heads, and itself when its
                        // trade_type is '1'. The same rule is applied to the receiving branch.
                        sbCondition.Append(" and left(a.branch_flag,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "')) ");
                        // The header rule is applied twice, once to branch_flag and once to the
                        // receiver's four-character code, so both must fall in the header's group
                        // for a row to stay.
                        sbCondition.Append(" and left(a.tbranch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "'))");
                    }
                    else
                    {
                        // A plain branch is limited by branch_flag only. The receiving side is not
                        // restricted.
                        sbCondition.Append(" and left(a.branch_flag,4) = '" + safeBranchNo + "' ");
                    }

                }
            }
            // condition_post is never empty because of the fixed approval and type filters.
            // condition is empty when no filter applies, and {1} then adds nothing.
            string condition_post = sbCondition_post.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbCondition_post.ToString()) : "";
            // condition is empty for operator "1001" when no branch_no, tbranch_no or trans_no
            // filter is set. The outer query then has no WHERE.
            string condition = sbCondition.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbCondition.ToString()) : "";
            // The arguments follow placeholder order: condition_post goes to {0} and condition
            // goes to {1}.
            string strQuery = string.Format(commandText, condition_post, condition);
            return strQuery;
        }

        protected override string GetSumSqlString()
        {
            // profit_per is left out of the totals, because summing per-sheet rates would be
            // meaningless.
            return "SUM(real_qty) AS real_qty,SUM(sub_amt) AS sub_amt,SUM(cost_amt) AS cost_amt,SUM(profit_amt) AS profit_amt";
        }

        protected override string GetDefaultSort()
        {
            // fbranch_no is the four-character sender column of the result.
            return "fbranch_no";
        }

        /// <summary>
        /// Uses the same date handling as the branch report's GetParams, plus prefix parameters for
        /// tbranch_no, sheet_no and trans_no. Each key is tested exactly as in GetSqlString,
        /// because the inner and outer WHERE texts refer to these names.
        /// </summary>
        protected override System.Collections.Generic.List<System.Data.SqlClient.SqlParameter> GetParams(System.Collections.Generic.Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, Nullable<DateTime> time)
        {
            List<SqlParameter> paraList = new List<SqlParameter>();
            // Parameter presence mirrors the tests in GetSqlString. A placeholder written there
            // without its parameter would fail at execution.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDateTemp = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    beginDateTemp = beginDate.Value;
                }
                paraList.Add(new SqlParameter("@beginDate", beginDateTemp));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDateTemp = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    //查询结束日期翌日替换为最大日期
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDateTemp = time.Value;
                    }
                    else
                    {
                        // Example: an end day before today, at midnight, becomes 23:59:59 of that
                        // day, so sheets worked at any time on it pass work_date <= @endDate.
                        endDateTemp = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paraList.Add(new SqlParameter("@endDate", endDateTemp));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Prefix match: "01" becomes "01%".
                paraList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("tbranch_no") && !string.IsNullOrEmpty(conditions["tbranch_no"].ToObject<string>().Trim()))
            {
                // This receiver prefix is compared with the full receiving code, not a
                // four-character cut.
                paraList.Add(new SqlParameter("@tbranch_no", conditions["tbranch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("trans_no") && !string.IsNullOrEmpty(conditions["trans_no"].ToObject<string>().Trim()))
            {
                // "DO" becomes "DO%". Since trans_no here can only be DO or DI, a full code acts
                // as an exact match.
                paraList.Add(new SqlParameter("@trans_no", conditions["trans_no"].ToObject<string>().Trim() + "%"));
            }
            return paraList;
        }
    }

    /// <summary>
    /// Adds the sheet-level price columns sub_amt and cost_amt, and adds cost_price only when
    /// gridFlag is "RptDeliveryProfitSheet". Each column carries gridFlag as its flag, and each
    /// orderIndex is chosen from gridFlag before the columns are built.
    /// </summary>
    public class RptDeliveryProfitSheetColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// gridFlag decides the column order and whether cost_price appears at all. With the
        /// parameterless constructor it stays null.
        /// </summary>
        string gridFlag;
        /// <summary>
        /// Leaves gridFlag null, so the switch keeps the defaults, cost_price is never added and
        /// the columns carry a null flag.
        /// </summary>
        public RptDeliveryProfitSheetColumnCtrl() { }
        public RptDeliveryProfitSheetColumnCtrl(string gridFlag)
        {
            this.gridFlag = gridFlag;
        }

        /// <summary>
        /// Which columns are added depends on price rights read fresh on each call. The list is
        /// appended to, never cleared.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            //成本价
            int pOrderIndex = 8;
            //成本金额
            int cOrderIndex = 9;
            //配送金额
            int sOrderIndex = 7;
            // An unknown or null flag keeps the defaults 7, 8 and 9. Only "RptDeliveryProfitSheet"
            // ever adds cost_price.
            switch (gridFlag)
            {
                case "RptDeliveryProfitSheet":
                    // This case repeats the defaults, so it changes nothing. It lists the
                    // positions used when cost_price is present.
                    sOrderIndex = 7;
                    pOrderIndex = 8;
                    cOrderIndex = 9;
                    break;
                // pOrderIndex stays 8 here, but cost_price is never added for this flag, so no
                // order index collides.
                case "RptDeliveryProfitBySheet":   //配送按单毛利无成本价列,因此OrderIndex各减1
                    // Example: in the by-sheet grid, sub_amt moves to 6 and cost_amt to 7, one
                    // place earlier than in the sheet grid.
                    sOrderIndex = 6;
                    cOrderIndex = 7;
                    break;
            }
            //成本价
            t_sys_grid_column_setting colCost_price = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "cost_price",
                title = "成本价",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = pOrderIndex,
                operId = ""
            };

            //成本金额
            t_sys_grid_column_setting colCost_amt = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "cost_amt",
                title = "成本金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = cOrderIndex,
                operId = ""
            };

            //配送金额
            t_sys_grid_column_setting colSub_amt = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "sub_amt",
                title = "配送金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = sOrderIndex,
                operId = ""
            };
            OperGrantService grantSrv = new OperGrantService();
            List<PriceGrantType> grant = grantSrv.GetPriceRights(operId);

            // All rights add the amount and cost columns. Otherwise Cost and Sale rights each add
            // their own columns independently, and an operator with neither gets none.
            if (grant.Contains(PriceGrantType.All))
            {
                // Under All, sub_amt is added first, then cost_price for the sheet grid only, then
                // cost_amt.
                cols.Add(colSub_amt);
                if (gridFlag == "RptDeliveryProfitSheet")
                {
                    cols.Add(colCost_price);
                }

                cols.Add(colCost_amt);
            }
            else
            {
                // Cost alone adds cost_price (sheet grid only) and cost_amt, and Sale alone adds
                // sub_amt. Holding both adds all of them, in cost-first order.
                if (grant.Contains(PriceGrantType.Cost))
                {
                    if (gridFlag == "RptDeliveryProfitSheet")
                    {
                        cols.Add(colCost_price);
                    }
                    cols.Add(colCost_amt);
                }
                if (grant.Contains(PriceGrantType.Sale))
                {
                    cols.Add(colSub_amt);
                }
            }
        }
    }

    /// <summary>
    /// Builds a barcode-level summary of approved direct delivery sheets. For each four-character
    /// sending branch, four-character counterparty, item and barcode, it totals outgoing (DO) and
    /// incoming (DI) quantities, amounts at the detail's valid_price and amounts at the item's
    /// price.
    /// </summary>
    public class RptDirectDeliveryQueryBarcodeAppService : RptDirectDeliveryBaseAppService<RptDirectDeliveryQueryBarcodeDTO>
    {
        ISysSettingService sysSetSrv = new SysSettingService();

        /// <summary>
        /// 已审核直配出（DO）/入（DI）单按调出、调入分店（四位）、商品与条码汇总：数量取单据条码数量，
        /// 金额 = 数量 × 单价，进价金额 = 数量 × 商品进价；表、连接与分店、数据权限同直配单明细查询
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Each comma-listed table is joined only through the conditions the builder below
            // adds, so dropping one turns it into a cross join. Season and fabric are LEFT JOINed
            // to the item, so items without them keep their rows with null names. Example: a DO
            // line with barcode qty 3, valid_price 50 and item price 30 adds 3 to mo_qty, 150 to
            // mo_amt, 90 to mo_inprice_amt and 0 to each mi column.
            string tmpSql = @" 
SELECT  LEFT(m.branch_no, 4) AS branch_no ,
        branch_name = ( SELECT branch_name FROM t_bd_branch_info WHERE branch_no = LEFT(m.branch_no, 4)) ,
        LEFT(m.d_branch_no, 4) AS d_branch_no ,
        d_branch_name = ( SELECT branch_name FROM t_bd_branch_info WHERE branch_no = LEFT(m.d_branch_no, 4)) ,
        i.item_no , i.item_name , i.item_brand ,
        item_brandname = ( SELECT item_brandname FROM t_bd_item_brand WHERE item_brand = i.item_brand) ,
        i.price AS item_in_price ,
        bq.item_barcode , bc.color_id , bc.size_id , cc.color_name , sc.size_name ,
        i.year_no , i.season_no , sn.season_name , fb.fabric_name ,
        SUM(CASE m.trans_no WHEN 'DO' THEN bq.qty ELSE 0 END) AS mo_qty ,
        SUM(CASE m.trans_no WHEN 'DO' THEN bq.qty * d.valid_price ELSE 0 END) AS mo_amt ,
        SUM(CASE m.trans_no WHEN 'DI' THEN bq.qty ELSE 0 END) AS mi_qty ,
        SUM(CASE m.trans_no WHEN 'DI' THEN bq.qty * d.valid_price ELSE 0 END) AS mi_amt ,
        SUM(CASE m.trans_no WHEN 'DO' THEN bq.qty * i.price ELSE 0 END) AS mo_inprice_amt ,
        SUM(CASE m.trans_no WHEN 'DI' THEN bq.qty * i.price ELSE 0 END) AS mi_inprice_amt
FROM    t_im_sheet_master m ,
        t_im_sheet_detail d ,
        t_bd_branch_info e ,
        t_bd_item_info i LEFT JOIN t_bd_season_code sn ON sn.season_id = i.season_no
                         LEFT JOIN t_bd_fabric_code fb ON fb.fabric_id = i.fabric_no ,
        t_im_sheet_barcode_qty bq , t_bd_item_barcode bc , t_bd_size_code sc , t_bd_color_code cc
WHERE 1=1 {0}
GROUP BY LEFT(m.branch_no, 4) , LEFT(m.d_branch_no, 4) , i.item_no , i.item_name , i.item_brand , i.price ,
        bq.item_barcode , bc.color_id , bc.size_id , cc.color_name , sc.size_name ,
        i.year_no , i.season_no , sn.season_name , fb.fabric_name";

            // e is matched to the four-character branch_no for DO sheets and to the four-character
            // d_branch_no for DI sheets, so the branch_clsno filter tests that branch.
            var where = new StringBuilder();
            where.Append(" AND m.sheet_no = d.sheet_no");
            where.Append(" AND m.approve_flag = '1'");
            where.Append(" AND ((m.trans_no = 'DO' AND ( LEFT(m.branch_no, 4)  = e.branch_no )) OR (m.trans_no = 'DI' AND LEFT(m.d_branch_no, 4) = e.branch_no) ) ");
            where.Append(" AND d.item_no = i.item_no");
            where.Append(" AND bq.sheet_no = d.sheet_no AND bq.item_no = d.item_no");
            where.Append(" AND bc.item_barcode = bq.item_barcode AND bc.item_no = bq.item_no");
            where.Append(" AND sc.size_id = bc.size_id AND cc.color_id = bc.color_id");
            if (HasCondition(conditions, "beginDate")) where.Append(" AND m.work_date >= @beginDate ");
            if (HasCondition(conditions, "endDate")) where.Append(" AND m.work_date <= @endDate ");
            // The branch filters test the full m.branch_no and m.d_branch_no, while the output
            // groups by their four-character cut.
            if (HasCondition(conditions, "branch_no")) where.Append(" AND m.branch_no LIKE @branch_no");
            if (HasCondition(conditions, "d_branch_no")) where.Append(" AND m.d_branch_no LIKE @d_branch_no");
            if (HasCondition(conditions, "branch_clsno")) where.Append(" AND e.branch_clsno LIKE @branch_clsno");
            if (HasCondition(conditions, "sheet_no")) where.Append(" AND m.sheet_no LIKE @sheet_no");
            if (HasCondition(conditions, "item_no")) where.Append(" AND i.item_no LIKE @item_no");
            if (HasCondition(conditions, "item_clsno")) where.Append(" AND i.item_clsno LIKE @item_clsno");
            if (HasCondition(conditions, "item_brand")) where.Append(" AND i.item_brand LIKE @item_brand");
            if (HasCondition(conditions, "item_subno")) where.Append(" AND i.item_subno LIKE @item_subno");
            if (HasCondition(conditions, "item_barcode")) where.Append(" AND bq.item_barcode LIKE @item_barcode");
            if (HasCondition(conditions, "year_no")) where.Append(" AND i.year_no LIKE @year_no");
            if (HasCondition(conditions, "season_id")) where.Append(" AND i.season_no = @season_id");

            // This runs after the query filters and appends to the same builder, so its text lands
            // in the {0} after WHERE 1=1.
            AppendDirectDeliveryGrant(where, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            // The StringBuilder argument is formatted through its ToString. tmpSql has no brace
            // pair other than {0}.
            return string.Format(tmpSql, where);
        }

       /// <summary>
       /// The totals must use the column names of the query this service builds.
       /// </summary>
       protected override string GetSumSqlString()
        {
            // Both sides' quantity, amount and item-price amount columns get totals. item_in_price
            // itself has none.
            return "SUM(mo_qty) AS mo_qty,SUM(mo_amt) AS mo_amt,SUM(mi_qty) AS mi_qty,SUM(mi_amt) AS mi_amt,SUM(mo_inprice_amt) AS mo_inprice_amt,SUM(mi_inprice_amt) AS mi_inprice_amt";
        }

        protected override string GetDefaultSort()
        {
            // The sort lists store, counterparty store, item, colour and size, so one item's
            // colour and size rows stay together.
            return "branch_no,d_branch_no,item_no,color_id,size_id";
        }

        /// <summary>
        /// Builds the parameters for the filters above, using the same date rules as the other
        /// reports. Every text filter except season_id becomes a prefix match.
        /// </summary>
        protected override System.Collections.Generic.List<System.Data.SqlClient.SqlParameter> GetParams(System.Collections.Generic.Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, Nullable<DateTime> time)
        {
            List<SqlParameter> paraList = new List<SqlParameter>();
            // Each key mirrors a placeholder in the query. A key that is missing or only
            // whitespace adds no parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDateTemp = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    beginDateTemp = beginDate.Value;
                }
                paraList.Add(new SqlParameter("@beginDate", beginDateTemp));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // A null token leaves the year-9999 fallback in place, so the range has no
                // practical upper end.
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDateTemp = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    //查询结束日期翌日替换为最大日期
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDateTemp = time.Value;
                    }
                    else
                    {
                        endDateTemp = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paraList.Add(new SqlParameter("@endDate", endDateTemp));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // branch_no and d_branch_no values become prefix patterns, compared in the query
                // with the full sheet codes.
                paraList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@d_branch_no", conditions["d_branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // season_id is matched exactly and gets no trailing "%", unlike the other filters.
                paraList.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            // Called after all filter parameters are in the list, on the same list that is
            // returned.
            AddLoginBranchParam(paraList);
            return paraList;
        }
    }
}
