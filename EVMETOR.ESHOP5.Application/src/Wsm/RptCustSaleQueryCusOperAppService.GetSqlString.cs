/*
 * Builds the SQL text for a customer sales summary report, grouped by salesperson and customer,
 * from 'SO' (sale) and 'RI' (return) sheets with approve_flag '1'. GetSqlString starts from a
 * fixed query template whose single {0} slot is filled with a WHERE clause assembled in sbWhere.
 * That clause holds the fixed sheet filters, optional user conditions from the conditions
 * dictionary, branch rules from GetGrantBranch and IsBranchHeader, and brand or category rules
 * from CheckDataGrant. The GROUP BY and the closing of the derived table are appended to the same
 * builder last, so every filter must be added before them. The returned string still contains
 * named parameters such as @beginDate and @item_no.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;


namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 客户销售汇总创建
    /// </summary>
    public partial class RptCustSaleQueryCusOperAppService : BaseReportAppService<RptCustSaleQueryCusOperDTO>
    {
        /// <summary>
        /// 获取sql语句
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            #region 原始SQL
            // The {0} slot receives the WHERE clause, the GROUP BY and the ")a" that closes the
            // derived table, so the outer select computes profit_per per group from avg_amt /
            // sml_amt, rounded to two places as text. When sml_amt is 0 the result is '0', which
            // avoids dividing by zero. For example, avg_amt 250 and sml_amt 1000 give '0.25'.
            // avg_amt and sml_amt are both net of returns. When a detail item is a
            // component of a combine_sta '4' item, cost quantity is divided by tr1.item_qty;
            // otherwise it is divided by 1. A null cost_price falls back to fn_get_avg_cost for
            // that item and branch.
            string sqlTemp = @" 
select * , 
           case sml_amt when 0 then '0'
            else convert(varchar,Round(convert(float,avg_amt)/convert(float,sml_amt),2)) end 
             as profit_per
           from ( 
              SELECT       t_wm_sheet_master.supcust_no as sup_no,  --客户编码 
                           t_bd_supcust_info.sup_name as sup_name,--客户名称   
                           t_wm_sheet_master.order_man as order_man , ---业务员编码 
                           t_sys_operator.oper_name as oper_name,---业务员名称
                           -- '' as item_no, --款号
                           -- '' as item_name,--品名  
                           -- '' as item_sub,--自编码
                           isnull(null,0) as tax_amt,
                           isnull(null,0) as sub_amt_tax,
                           sum(case t_wm_sheet_master.trans_no when 'SO' then t_wm_sheet_detail.real_qty else 0 end) as real_qty, --销售数量
                           (sum(case t_wm_sheet_master.trans_no when 'SO' then (t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0)) else 0 end)-
                           sum(case t_wm_sheet_master.trans_no when 'RI' then (t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0)) else 0 end)) as sml_qty, --小计数量
                           sum(case t_wm_sheet_master.trans_no when 'RI' then t_wm_sheet_detail.real_qty else 0 end)*-1 as return_qty, --退货数量 
                           sum(case t_wm_sheet_master.trans_no when 'SO' then t_wm_sheet_detail.real_qty * valid_price  else 0 end ) as sub_amt,--销售金额
                           (sum(case t_wm_sheet_master.trans_no when 'SO' then t_wm_sheet_detail.real_qty * valid_price  else 0 end )-
                           sum(case t_wm_sheet_master.trans_no when 'RI' then t_wm_sheet_detail.real_qty * valid_price  else 0 end ))as sml_amt,--小计金额
                           sum(case t_wm_sheet_master.trans_no when 'RI' then t_wm_sheet_detail.real_qty * valid_price  else 0 end )*-1 as return_amt,  --退货金额
                           sum((case t_wm_sheet_master.trans_no when 'RI' then -1 else 1 end)* isnull(t_wm_sheet_detail.send_qty,0)) as send_qty,  
                           sum(case t_wm_sheet_master.trans_no when 'SO' then (isnull((t_wm_sheet_detail.cost_price),dbo.fn_get_avg_cost(t_wm_sheet_detail.item_no,t_wm_sheet_master.branch_no)) *((t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0))/isnull(tr1.item_qty,1))) 
                           when 'RI' then -(isnull((t_wm_sheet_detail.cost_price),dbo.fn_get_avg_cost(t_wm_sheet_detail.item_no,t_wm_sheet_master.branch_no)) *((t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0))/isnull(tr1.item_qty,1))) else 0 end ) as cost_amt,  --成本金额
                           sum((case t_wm_sheet_master.trans_no when 'RI' then -1 when 'SO' then 1 else 0 end)* (t_wm_sheet_detail.sub_amt - isnull((t_wm_sheet_detail.cost_price),dbo.fn_get_avg_cost(t_wm_sheet_detail.item_no,t_wm_sheet_master.branch_no)) *((t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0))/isnull(tr1.item_qty,1))) ) as avg_amt, 
                          -- profit_per='0.00%',---毛利率
		                  sum((case t_wm_sheet_master.trans_no when 'RI' then -1 else 1 end)* isnull(t_wm_sheet_detail.send_qty * valid_price,0)) as send_amt 
                FROM t_wm_sheet_master left join t_wm_sheet_detail on ( t_wm_sheet_detail.sheet_no = t_wm_sheet_master.sheet_no )
                     left outer join t_bd_supcust_info on ( t_wm_sheet_master.supcust_no = t_bd_supcust_info.supcust_no and t_bd_supcust_info.supcust_flag = 'C' )
					 left outer join t_sys_operator on (t_wm_sheet_master.order_man =t_sys_operator.oper_id)
                    outer apply (  select top 1 tc.item_qty 
                                from t_bd_item_info ti 
                                join t_bd_item_combsplit tc on ti.item_no=tc.comb_item_no 
                                where ti.combine_sta='4' and tc.item_no=t_wm_sheet_detail.item_no
                                ) as tr1 
                    left join t_bd_item_info on t_bd_item_info.item_no = t_wm_sheet_detail.item_no 
            {0}";
            #endregion

            #region 拼接SQL
            // Every fragment begins with AND, because the WHERE prefix added at the end supplies
            // "1=1" for the first AND to follow.
            StringBuilder sbWhere = new StringBuilder();

            // 单据类型(SO:销售 RI:退货)及审核状态
            sbWhere.Append(" AND ( t_wm_sheet_master.trans_no = 'SO' or t_wm_sheet_master.trans_no = 'RI' ) ");
            // Restricting trans_no to 'SO' and 'RI' means the template's CASE expressions always
            // take one of those two branches. For example, one SO row with real_qty 10 and
            // send_qty 2 plus one RI row with real_qty 3 and send_qty 0 give real_qty 10, sml_qty
            // 12 - 3 = 9 and return_qty -3.
            sbWhere.Append(" AND t_wm_sheet_master.approve_flag='1'");
            
            // 日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A date filter is added only when the key exists and its trimmed value is
                // non-empty. The value is referenced through @beginDate and is not written into
                // the text.
                sbWhere.Append(" AND t_wm_sheet_master.work_date >= @beginDate ");
            }
            // Works the same way as beginDate; both bounds are inclusive, and either can be given
            // alone.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_wm_sheet_master.work_date <= @endDate ");
            }

            // 机构
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // LIKE is used, so the parameter value may carry wildcards; a value without
                // wildcards matches only equal branch numbers.
                sbWhere.Append(" AND t_wm_sheet_master.branch_no like @branch_no");
            }

            // 商户
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // Filters on the sheet's customer number, with the same LIKE matching as
                // branch_no.
                sbWhere.Append(" AND t_wm_sheet_master.supcust_no like @supcust_no");
            }

            // 商品编码
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // This compares a detail column, so it keeps only matching detail rows, and the
                // sums cover just those items rather than whole sheets.
                sbWhere.Append(" AND t_wm_sheet_detail.item_no like @item_no");
            }

            // 地区
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // Only the first four characters of the sheet's branch_no are compared with branch
                // numbers whose branch_clsno matches @branch_area.
                sbWhere.Append(" AND left(t_wm_sheet_master.branch_no,4) in(select branch_no from t_bd_branch_info where branch_clsno like @branch_area ) ");
            }

            // 商户类型
            if (conditions.ContainsKey("supcust_clsno") && !string.IsNullOrEmpty(conditions["supcust_clsno"].ToObject<string>().Trim()))
            {
                // Keeps sheets whose customer is a 'C' record in t_bd_supcust_info with a matching
                // class. Customer numbers without such a record are dropped.
                sbWhere.Append(" AND t_wm_sheet_master.supcust_no in (select supcust_no from t_bd_supcust_info where supcust_flag ='C' and supcust_clsno like @supcust_clsno) ");
            }

            // 权限
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // The branch rules below are skipped entirely for operator "1001".
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    // An empty grantBranch makes this branch add "1=2", so the report returns no
                    // rows.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // grantBranch is inserted into the text as it stands, so it must already
                        // be valid SQL for a comparison.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // For a header branch, it matches branches whose branch_header equals
                            // grantBranch, or a trade_type '1' branch with that number.
                            sbWhere.Append(@" AND left(t_wm_sheet_master.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            // For other branches, only sheets whose four-character branch prefix
                            // equals grantBranch are kept.
                            sbWhere.Append(@" AND left(t_wm_sheet_master.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                    {
                        sbWhere.Append(@" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // In this case grantBranch is used inside IN(...), so it must be a SQL
                        // list of branch numbers.
                        sbWhere.Append(@" AND left(t_wm_sheet_master.branch_no,4) IN(" + grantBranch + ")");
                        // Even among the granted branches, sheets from trade_type '1' branches are
                        // excluded.
                        sbWhere.Append(@" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        sbWhere.Append(@" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // Here grantBranch is only checked for emptiness. The filter keeps
                        // branches whose header is '0000' and whose trade_type is not '1'.
                        sbWhere.Append(@" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sbWhere.Append(@" AND 1=2");
                    }
                }
            }
            DataRightType dataGrantType = new DataRightType();
            string grantValue = null;
            var use = UsePriceDataAuthorization(); //检查是否启用权限系统
            // CheckDataGrant runs even when authorization is off. Its out values replace the
            // initial dataGrantType and grantValue and are used only when use is true.
            var hasDataGrant = CheckDataGrant(currentOperId, out dataGrantType, out grantValue); //检查操作员是否授权
            // When authorization is off, no brand or category filter is added.
            if (use)//启用权限
            {
                if (hasDataGrant)//有权限
                {
                    // Only brand and category grants add filters; any other grant type leaves the
                    // items unrestricted.
                    if (dataGrantType == DataRightType.品牌)
                    {
                        var brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // With the setting "1", item_brand must equal a granted value. Otherwise
                        // its first two or first one characters must appear in grantValue, which
                        // is placed inside IN(...) and so must be a SQL list.
                        if (brand_one_level_6bit == "1")
                            sbWhere.AppendFormat(@" AND (t_bd_item_info.item_brand IN({0})) ", grantValue);
                        else
                            sbWhere.AppendFormat(@" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", grantValue);
                    }
                    else if (dataGrantType == DataRightType.品类)
                    {
                        // Category grants use the same one-or-two-character prefix match on
                        // item_clsno.
                        sbWhere.AppendFormat(@" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", grantValue);
                    }
                }
                else //未授权，默认无权限
                {
                    // When authorization is on and the operator has no grant, "1=2" empties the
                    // report.
                    sbWhere.Append(" AND 1=2");
                }
            }

            // This must be the last append. It ends the WHERE, groups by salesperson and customer,
            // and closes the derived table "a" that the outer select reads profit_per from.
            sbWhere.Append("  group by t_wm_sheet_master.order_man,t_sys_operator.oper_name,t_wm_sheet_master.supcust_no,   t_bd_supcust_info.sup_name  )a  ");
            // The "1=1" gives the leading AND of the first fragment something to follow.
            string sqlWhere = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : "";
            // The template has no other braces, so {0} is the only placeholder that string.Format
            // fills.
            string sqlStr = string.Format(sqlTemp, sqlWhere);

            #endregion

            return sqlStr;
        }

    }
}
