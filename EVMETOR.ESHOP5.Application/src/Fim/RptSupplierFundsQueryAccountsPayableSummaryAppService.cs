/*
 * Builds the SQL for the supplier accounts-payable summary report. It returns one row per supplier
 * with payable, paid, discount, unpaid and stock amounts, plus opening and closing unpaid balances
 * and PB-type balances. GetSqlString chooses between two query shapes using the
 * HistoryAccountByAccdate database setting. Both shapes collect their filters in a StringBuilder
 * and splice them into a template with string.Format. GetParams adds @beginDate, @endDate,
 * @branch_no, @sup_no and @sup_area under the same key tests that make the SQL refer to them, so
 * the two must be changed together.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// 供应商资金-查询供应商账款汇总应用服务
    /// </summary>
    public class RptSupplierFundsQueryAccountsPayableSummaryAppService : BaseReportAppService<RptSupplierFundsQueryAccountsPayableSummaryDTO>
    {
        /// <summary>
        /// 根据查询参数和操作员，机构等获取Sql语句
        /// </summary>
        /// <param name="conditions">查询参数</param>
        /// <param name="currentOperId">当前操作员ID</param>
        /// <param name="currentBranchNo">当前机构</param>
        /// <param name="currentBranchTradeType">当前机构经营类型</param>
        /// <param name="isAreaLogin">是否地区登录</param>
        /// <param name="currentAreaNo">当前地区编码</param>
        /// <returns>sql语句</returns>
        protected string GetSqlString2(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // In this variant PB rows are zeroed out of every inner sum and come back only through
            // the joined subquery b, split by acc_date. last_no_pay_amt is the unpaid amount of
            // the six other types entered before @beginDate, plus the PB balance dated before it.
            // total_no_pay_amt adds this period's unpaid amount and the in-range PB amount.
            // Example: opening 100, PB before 20, period unpaid 50, PB in range 10 gives
            // last_no_pay_amt 120, pb_balances 60 and total_no_pay_amt 180.
            var sql = @" 
              select supcust_no,sup_name,should_amt,already_amt,sheet_amt,should_amt2,already_amt2,no_pay_amt,stock_amt,
              isnull(pb_sheet_amt,0) as pb_sheet_amt,(isnull(pb_sheet_amt,0)+no_pay_amt)as pb_balances,
                isnull((select sum(cc.should_amt-cc.already_amt-isnull(cc.already_amt2,0))
                        from t_fm_recpay_flow cc where cc.supcust_no = a.supcust_no and cc.trans_no in ('PI','RO','FG','DX','LY','KB') and cc.oper_date < @beginDate),0.00) + isnull(pb_last_sheet_amt,0) as last_no_pay_amt,
               isnull((select sum(cc.should_amt-cc.already_amt-isnull(cc.already_amt2,0))
                        from t_fm_recpay_flow cc where cc.supcust_no = a.supcust_no and cc.trans_no in ('PI','RO','FG','DX','LY','KB') and cc.oper_date < @beginDate),0.00) + isnull(pb_last_sheet_amt,0)
                            + no_pay_amt + isnull(pb_sheet_amt,0)  as total_no_pay_amt
              from (
                          SELECT t_bd_supcust_info.supcust_no,  --编码
                                t_bd_supcust_info.sup_name, ---名称
                                should_amt = sum(case when trans_no = 'PB' then 0 else t_fm_recpay_flow.should_amt end),  --应付
                                already_amt = sum(case when trans_no ='PB' then 0 else t_fm_recpay_flow.already_amt end),   --已付
                                sheet_amt = sum(case when trans_no = 'PB' then 0 else t_fm_recpay_flow.sheet_amt end),
                                should_amt2 = sum(case when trans_no = 'PB' then 0 else isnull(t_fm_recpay_flow.should_amt2,0) end),  ---优惠
                                already_amt2 = sum(case when trans_no = 'PB' then 0 else isnull(t_fm_recpay_flow.already_amt2,0) end),
                                sum(case when trans_no = 'PB' then 0 else t_fm_recpay_flow.should_amt-t_fm_recpay_flow.already_amt-isnull(t_fm_recpay_flow.already_amt2,0) end) as no_pay_amt,
                                stock_amt=isnull((select sum(stock_qty*avg_cost) from t_im_branch_stock where item_no in (select item_no from t_bd_item_info 
                                where main_supcust=t_bd_supcust_info.supcust_no)),0)---库存金额
                           FROM t_fm_recpay_flow
                           left join t_bd_supcust_info on t_fm_recpay_flow.supcust_no = t_bd_supcust_info.supcust_no
                          {0}";
            // Everything appended here follows WHERE 1=1, including the GROUP BY and the join to b
            // added at the end, so the order of appends is the order of the final statement.
            var sqlCommon = new StringBuilder();
            sqlCommon.Append(" AND t_bd_supcust_info.supcust_flag = 'S'");
            // Only rows not yet fully settled are kept: should_amt (null read as 0) must differ
            // from already_amt plus the discount already_amt2. A row of 100 with 80 paid and 20
            // discount drops out.
            sqlCommon.Append(" AND isnull(t_fm_recpay_flow.should_amt,0)<>(t_fm_recpay_flow.already_amt+isnull(t_fm_recpay_flow.already_amt2,0))");
            ///应付汇总 查询需求： 
            ///期初结余=期初的是+期初发生的返利是
            ///本期发生的应付
            ///本期发生的已付
            ///期末结余=期初结余+本期发生金额-本期发生已付金额 
            ///应付排	除期初返利金额的
            sqlCommon.Append(" AND (( t_fm_recpay_flow.trans_no in ('PI','RO','FG','DX','LY','KB')");
            
            // The append just above opens two parentheses, and the @endDate clause below closes
            // both. The begin-date test here therefore narrows only the six non-PB types.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sqlCommon.Append(" AND t_fm_recpay_flow.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // After this clause the filter reads ((six types and oper_date in range) or (PB
                // and acc_date in range)). Every condition appended later applies to both
                // alternatives.
                sqlCommon.Append(" AND t_fm_recpay_flow.oper_date <= @endDate ) or (t_fm_recpay_flow.trans_no = 'PB' AND acc_date >= @beginDate and acc_date <= @endDate) )");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams gives @branch_no a trailing %, so this is a prefix match on branch_no.
                // A null branch is compared as an empty string.
                sqlCommon.Append(" AND isnull(t_fm_recpay_flow.branch_no,'') like @branch_no");
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                sqlCommon.Append(" AND t_fm_recpay_flow.supcust_no =  @sup_no");
            }
            if (conditions.ContainsKey("sup_area") && !string.IsNullOrEmpty(conditions["sup_area"].ToObject<string>().Trim()))
            {
                sqlCommon.Append(" AND t_bd_supcust_info.supcust_clsno = @sup_area");
            }
            
            //获取用户授权门店
            string branchStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            //判断是否总部
            if (currentOperId != "1001")
            {
                // Operator "1001" skips every branch restriction. For any other operator,
                // branchStr from GetGrantBranch is placed straight into the SQL text, so it must
                // already be SQL that fits after = or inside IN(...).
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branchStr))
                    {
                        //判断是否门头门店（后台自己调整 并非实体门店）
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // For a header branch, a row is kept when the first four characters of
                            // its branch_no name a branch under that header. The header branch
                            // itself also counts when its trade_type is '1'.
                            sqlCommon.AppendFormat(" AND left(t_fm_recpay_flow.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", branchStr);
                        }
                        else
                        {
                            // A branch that is not a header sees only rows whose four-character
                            // branch prefix equals branchStr.
                            sqlCommon.AppendFormat(" AND left(t_fm_recpay_flow.branch_no,4)={0}", branchStr);
                        }

                    }
                    else
                    {
                        // With no granted branch, 1=2 makes the query return no rows rather than
                        // all rows.
                        sqlCommon.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(branchStr))
                    {
                        // An area login at 0000 sees rows whose four-character branch prefix is in
                        // the granted list.
                        sqlCommon.AppendFormat(" AND left(t_fm_recpay_flow.branch_no,4) IN({0})", branchStr);
                    }
                    else
                    {
                        sqlCommon.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(branchStr))
                    {
                        // At 0000 without an area login, the granted list is only checked for
                        // emptiness. Rows are then kept unless their prefix is a branch that has a
                        // header other than 0000 and a trade_type other than '5'.
                        sqlCommon.Append(" AND left(t_fm_recpay_flow.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where (branch_header != '0000' and trade_type!='5') )");
                    }
                    else
                    {
                        sqlCommon.Append(" AND 1=2");
                    }
                }
            }
            if (conditions.ContainsKey("IsSupVisible"))
            {
                bool isSupVisible = conditions["IsSupVisible"].ToObject<bool>();
            }
            //价格授权改为只能看见授权范围的价格
            //涉及功能点：
            //报表：供应商资金-查询供应商账款汇总，
            //分析报表：供应商-资金分析
            if (currentOperId != "1001")
            {
                // This supplier-visibility filter is separate from the row branch filter.
                // currentBranchNo must name an existing branch, because the fields of the returned
                // branch are read directly.
                var branchService = new BranchService();
                var branch = branchService.GetBranchInfo(currentBranchNo);
                if (branch.trade_type == "1" || branch.branch_header != "0000")
                {
                    // A trade_type '1' branch coded 0012 uses 0012; a branch of another type under
                    // header 0010 uses 0010. A supplier then qualifies if its branch_grant is that
                    // branch (only when its trade_type is '1') or any branch under it.
                    var sup_branch_no = branch.trade_type == "1" ? branch.branch_no : branch.branch_header;
                    sqlCommon.AppendFormat(" AND t_bd_supcust_info.branch_grant in (select branch_no from t_bd_branch_info where (branch_no = '{0}' and trade_type = '1') or branch_header = '{0}') ", sup_branch_no);
                }
                else
                {
                    // A branch that is neither trade_type '1' nor under a header sees only
                    // suppliers granted to 0000.
                    sqlCommon.AppendFormat(" AND t_bd_supcust_info.branch_grant = '{0}' ", "0000");
                }
            }
            // The GROUP BY and the join below go into sqlCommon, so they land inside the {0} slot
            // after the filters and close the derived table a.
            sqlCommon.Append(" GROUP BY t_bd_supcust_info.supcust_no,t_bd_supcust_info.sup_name");
            // b totals each supplier's unsettled PB rows by acc_date: rows in range become
            // pb_sheet_amt, rows before @beginDate become pb_last_sheet_amt. It refers to both
            // @beginDate and @endDate, so both parameters must be supplied for this variant.
            sqlCommon.Append(@"  )as a left join   
                      ( select supcust_no as pb_supcust_no,
                        SUM(isnull(case when acc_date >= @beginDate and acc_date <= @endDate then should_amt - already_amt - isnull(already_amt2,0) else 0 end,0.00))  as pb_sheet_amt,
                        SUM(isnull(case when acc_date < @beginDate then should_amt - already_amt - isnull(already_amt2,0) else 0 end,0.00))  as pb_last_sheet_amt
                        from t_fm_recpay_flow 
                        where trans_no='PB' 
                        and ( should_amt <> already_amt + isnull(already_amt2,0) ) 
                        group by  supcust_no
                       ) as b on a.supcust_no=b.pb_supcust_no");
            //加上查询条件
            var whereSql = sqlCommon.Length > 0 ? string.Format(" WHERE 1=1 {0}", sqlCommon.ToString()) : "";
            // sqlCommon is never empty here, so whereSql always starts with WHERE 1=1. The
            // template passes through string.Format, so any literal brace added to it must be
            // doubled.
            var finalSql = string.Format(sql, whereSql);
            return finalSql;
        }
        /// <summary>
        /// 根据查询参数和操作员，机构等获取Sql语句
        /// </summary>
        /// <param name="conditions">查询参数</param>
        /// <param name="currentOperId">当前操作员ID</param>
        /// <param name="currentBranchNo">当前机构</param>
        /// <param name="currentBranchTradeType">当前机构经营类型</param>
        /// <param name="isAreaLogin">是否地区登录</param>
        /// <param name="currentAreaNo">当前地区编码</param>
        /// <returns>sql语句</returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // When HistoryAccountByAccdate is "1", GetSqlString2 is used, which dates PB rows by
            // acc_date. Any other value, including the null default for a missing setting, uses
            // the query below.
            var HistoryAccountByAccdate = ConfigManager.GetDBConfig<string>("HistoryAccountByAccdate", null); //应付款按会计日期查询
            if(HistoryAccountByAccdate=="1")
            {
                return GetSqlString2(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            }


            // The inner query keeps only the six non-PB types, and every unsettled PB row of the
            // supplier is added through b with no date limit. last_no_pay_amt is the six-type
            // unpaid amount before @beginDate. total_no_pay_amt is the six-type unpaid amount over
            // all dates plus pb_sheet_amt, so it ignores @endDate, branch and the other filters.
            // avg_cost_amt values the stock of items whose main supplier is this one, in branches
            // matching {1}.
            var sql = @" 
              select supcust_no,sup_name,should_amt,already_amt,sheet_amt,should_amt2,already_amt2,no_pay_amt,stock_amt,
              isnull(pb_sheet_amt,0) as pb_sheet_amt,(isnull(pb_sheet_amt,0)+no_pay_amt)as pb_balances,
                isnull((select sum(cc.should_amt-cc.already_amt-isnull(cc.already_amt2,0))
                        from t_fm_recpay_flow cc where cc.supcust_no = a.supcust_no and cc.trans_no in ('PI','RO','FG','DX','LY','KB') and cc.oper_date < @beginDate),0.00) as last_no_pay_amt,
                isnull((select sum(dd.should_amt-dd.already_amt-isnull(dd.already_amt2,0)) 
                        from t_fm_recpay_flow dd where dd.supcust_no = a.supcust_no and dd.trans_no in ('PI','RO','FG','DX','LY','KB')),0.00) + isnull(pb_sheet_amt,0) as total_no_pay_amt,
                avg_cost_amt
              from (
                          SELECT t_bd_supcust_info.supcust_no,  --编码
                                t_bd_supcust_info.sup_name, ---名称
                                should_amt = sum(t_fm_recpay_flow.should_amt),  --应付
                                already_amt = sum(t_fm_recpay_flow.already_amt),   --已付
                                sheet_amt = sum(t_fm_recpay_flow.sheet_amt),
                                should_amt2 = sum(isnull(t_fm_recpay_flow.should_amt2,0)),  ---优惠
                                already_amt2 = sum(isnull(t_fm_recpay_flow.already_amt2,0)),
                                sum(t_fm_recpay_flow.should_amt-t_fm_recpay_flow.already_amt-isnull(t_fm_recpay_flow.already_amt2,0))
                                as no_pay_amt,
                                stock_amt=isnull((select sum(stock_qty*avg_cost) from t_im_branch_stock where item_no in (select item_no from t_bd_item_info 
                                where main_supcust=t_bd_supcust_info.supcust_no)),0),---库存金额
(
select sum(amt.avg_cost_amt) from 
(
    SELECT SUM(a.stock_qty * a.avg_cost) AS avg_cost_amt FROM t_im_branch_stock a 
    LEFT JOIN t_bd_item_info b ON a.item_no = b.item_no
    WHERE b.main_supcust = t_bd_supcust_info.supcust_no AND a.branch_no LIKE {1} GROUP BY a.item_no
) amt)  as avg_cost_amt
                           FROM t_fm_recpay_flow
                           left join t_bd_supcust_info on t_fm_recpay_flow.supcust_no = t_bd_supcust_info.supcust_no
                          {0}";
            var sqlCommon = new StringBuilder();
            sqlCommon.Append(" AND t_bd_supcust_info.supcust_flag = 'S'");
            sqlCommon.Append(" AND t_fm_recpay_flow.trans_no in ('PI','RO','FG','DX','LY','KB')");
            sqlCommon.Append(" AND isnull(t_fm_recpay_flow.should_amt,0)<>(t_fm_recpay_flow.already_amt+isnull(t_fm_recpay_flow.already_amt2,0))");
            // Unlike GetSqlString2, both date bounds here filter oper_date on their own, and
            // either one can be absent.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sqlCommon.Append(" AND t_fm_recpay_flow.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sqlCommon.Append(" AND t_fm_recpay_flow.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlCommon.Append(" AND isnull(t_fm_recpay_flow.branch_no,'') like @branch_no");
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                sqlCommon.Append(" AND t_fm_recpay_flow.supcust_no =  @sup_no");
            }
            if (conditions.ContainsKey("sup_area") && !string.IsNullOrEmpty(conditions["sup_area"].ToObject<string>().Trim()))
            {
                sqlCommon.Append(" AND t_bd_supcust_info.supcust_clsno = @sup_area");
            }
            
            //获取用户授权门店
            string branchStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            //判断是否总部
            if (currentOperId != "1001")
            {
                // The branch restriction repeats the one in GetSqlString2, and the two copies must
                // stay in step.
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branchStr))
                    {
                        //判断是否门头门店（后台自己调整 并非实体门店）
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sqlCommon.AppendFormat(" AND left(t_fm_recpay_flow.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", branchStr);
                        }
                        else
                        {
                            sqlCommon.AppendFormat(" AND left(t_fm_recpay_flow.branch_no,4)={0}", branchStr);
                        }

                    }
                    else
                    {
                        sqlCommon.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(branchStr))
                    {
                        sqlCommon.AppendFormat(" AND left(t_fm_recpay_flow.branch_no,4) IN({0})", branchStr);
                    }
                    else
                    {
                        sqlCommon.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(branchStr))
                    {
                        sqlCommon.Append(" AND left(t_fm_recpay_flow.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where (branch_header != '0000' and trade_type!='5') )");
                    }
                    else
                    {
                        sqlCommon.Append(" AND 1=2");
                    }
                }
            }
            if (conditions.ContainsKey("IsSupVisible"))
            {
                bool isSupVisible = conditions["IsSupVisible"].ToObject<bool>();
            }
            //价格授权改为只能看见授权范围的价格
            //涉及功能点：
            //报表：供应商资金-查询供应商账款汇总，
            //分析报表：供应商-资金分析
            if (currentOperId != "1001")
            {
                // This supplier-visibility filter uses the same branch_grant rule as
                // GetSqlString2.
                var branchService = new BranchService();
                var branch = branchService.GetBranchInfo(currentBranchNo);
                if (branch.trade_type == "1" || branch.branch_header != "0000")
                {
                    var sup_branch_no = branch.trade_type == "1" ? branch.branch_no : branch.branch_header;
                    sqlCommon.AppendFormat(" AND t_bd_supcust_info.branch_grant in (select branch_no from t_bd_branch_info where (branch_no = '{0}' and trade_type = '1') or branch_header = '{0}') ", sup_branch_no);
                }
                else
                {
                    sqlCommon.AppendFormat(" AND t_bd_supcust_info.branch_grant = '{0}' ", "0000");
                }
            }
            sqlCommon.Append(" GROUP BY t_bd_supcust_info.supcust_no,t_bd_supcust_info.sup_name");
            // Here b sums all unsettled PB rows of each supplier regardless of date, and that sum
            // becomes pb_sheet_amt.
            sqlCommon.Append(@"  )as a left join   
                      ( select supcust_no as pb_supcust_no,SUM(should_amt - already_amt - isnull(already_amt2,0))  as pb_sheet_amt
                        from t_fm_recpay_flow where trans_no='PB' and ( should_amt <> already_amt + isnull(already_amt2,0) )  
                        group by  supcust_no
                       ) as b on a.supcust_no=b.pb_supcust_no");
            //加上查询条件
            var whereSql = sqlCommon.Length > 0 ? string.Format(" WHERE 1=1 {0}", sqlCommon.ToString()) : "";
            //总部门店
            var tkBranchNo = (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())) ? "@branch_no" : "'%'";

            // {1} is @branch_no when a branch was given, otherwise the literal '%' that matches
            // every branch. Example: branch 0012 becomes LIKE '0012%', which matches stock in 0012
            // and 001201.
            var finalSql = string.Format(sql, whereSql, tkBranchNo);
            return finalSql;
        }

        /// <summary>
        /// 获取汇总金额时的Sql
        /// </summary>
        /// <returns>返回Sql字符串</returns>
        protected override string GetSumSqlString()
        {
            // stock_amt is totalled only when the add_sup_stockamt setting is on. Neither form
            // totals avg_cost_amt, sheet_amt or should_amt2.
            ISysSettingService sysSettingService = new SysSettingService();
            bool is_stock_amt_show = sysSettingService.ShowSysVarId("add_sup_stockamt");
            if (is_stock_amt_show)
            {
                return @"SUM(pb_sheet_amt) AS pb_sheet_amt,SUM(should_amt) AS should_amt,SUM(already_amt) AS already_amt,SUM(already_amt2) AS already_amt2,
                     SUM(no_pay_amt) AS no_pay_amt,SUM(pb_balances) AS pb_balances,SUM(stock_amt) AS stock_amt,sum(last_no_pay_amt) as last_no_pay_amt,sum(total_no_pay_amt) as total_no_pay_amt";
            }
            else
            {
                return @"SUM(pb_sheet_amt) AS pb_sheet_amt,SUM(should_amt) AS should_amt,SUM(already_amt) AS already_amt,SUM(already_amt2) AS already_amt2,
                     SUM(no_pay_amt) AS no_pay_amt,SUM(pb_balances) AS pb_balances,sum(last_no_pay_amt) as last_no_pay_amt,sum(total_no_pay_amt) as total_no_pay_amt";
            }
        }

        /// <summary>
        /// 获取默认排序字段
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // The report is ordered by supplier code unless another sort is given.
            return "supcust_no";
        }

        /// <summary>
        /// 获取参数（数据来源的方式，包括：存储过程、视图、SqlString三种方式）
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="time">时间</param>
        /// <returns>参数集合，参数类型见：System.Data.SqlClient.SqlParameter</returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Each parameter is added under the same key-present, non-blank test that makes
            // GetSqlString refer to it, so the names in the SQL and in this list line up.
            var sqlParams = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // If the begin date converts to no value, the lower bound falls back to the fixed
                // earliest date here.
                var param_begin_date = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    param_begin_date = beginDate.Value;
                }
                sqlParams.Add(new SqlParameter("@beginDate", param_begin_date));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                var param_end_date = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // An end date of today or later, with a time supplied, is replaced by that
                    // time. Otherwise the bound is pushed to 23:59:59 of its own day so the whole
                    // day is included. With no value, the fixed far-future date above is used.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        param_end_date = time.Value;
                    }
                    else
                    {
                        param_end_date = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlParams.Add(new SqlParameter("@endDate", param_end_date));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes @branch_no a prefix pattern: 0012 becomes 0012%, which both
                // queries compare with LIKE.
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("sup_area") && !string.IsNullOrEmpty(conditions["sup_area"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@sup_area", conditions["sup_area"].ToObject<string>().Trim()));
            }
            return sqlParams;
        }
    }
}
