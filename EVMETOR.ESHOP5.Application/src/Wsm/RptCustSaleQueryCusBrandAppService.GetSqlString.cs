/*
 * Builds the SQL text for a report that totals approved sales ('SO') and returns ('RI') for each
 * pair of customer and item brand. The method puts together one string of AND filters and then a
 * GROUP BY tail, and drops them into the {0} slot of a query that wraps a grouped inner select.
 * The filters come from optional request conditions, from the branch scope of the current operator
 * and branch, and from item data rights. Request values are referenced as named parameters such as
 * @beginDate, so whoever runs the string must bind them. Branch and right lists are embedded as
 * text.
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
    public partial class RptCustSaleQueryCusBrandAppService : BaseReportAppService<RptCustSaleQueryCusBrandDTO>
    {
        /// <summary>
        /// The inner select gives one row per customer and brand; the outer select adds profit_per.
        /// sml_qty nets returns out of sales, with send_qty counted as 0 when null. For example, an
        /// SO line with real_qty 10 and send_qty 2, plus an RI line with real_qty 3 and send_qty
        /// null, gives 12 - 3 = 9. return_qty and return_amt are multiplied by -1. cost_amt uses
        /// cost_price, or fn_get_avg_cost when it is null, multiplied by the quantity divided by
        /// tr1.item_qty. That divisor is 1 when the outer apply finds no matching combination row.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            #region 查询SQL
            // profit_per is a ratio string, not a percentage: avg_amt / sml_amt rounded to 2
            // places. For example, 25 / 100 gives '0.25', which the export turns into a
            // percentage. A zero sml_amt yields '0' instead of dividing by zero. Numerator and
            // denominator both net out returns.
            string selSql = @" 
select * , 
           case sml_amt when 0 then '0'
            else convert(varchar,Round(convert(float,avg_amt)/convert(float,sml_amt),2)) end 
             as profit_per
           from ( 
              SELECT	t_bd_supcust_info.supcust_no as sup_no, --客户编码
		                            t_bd_supcust_info.sup_name as sup_name, --客户名称
		                            t_bd_item_brand.item_brand as brand_no, --品牌编码
		                            t_bd_item_brand.item_brandname as brand_name, --品牌名称
                                    sum(case t_wm_sheet_master.trans_no when 'SO' then t_wm_sheet_detail.real_qty else 0 end) as real_qty, ---销售数量  
                                    (sum(case t_wm_sheet_master.trans_no when 'SO' then (t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0)) else 0 end)-
                                    sum(case t_wm_sheet_master.trans_no when 'RI' then (t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0)) else 0 end)) as sml_qty, --小计金额
                                    sum(case t_wm_sheet_master.trans_no when 'RI' then t_wm_sheet_detail.real_qty else 0 end)*-1 as return_qty, ---退货数量  
                                    sum(case t_wm_sheet_master.trans_no when 'SO' then t_wm_sheet_detail.real_qty * valid_price  else 0 end ) as sub_amt,  --销售金额
                                    sum(case t_wm_sheet_master.trans_no when 'SO' then t_wm_sheet_detail.real_qty * valid_price  else 0 end )-
                                    sum(case t_wm_sheet_master.trans_no when 'RI' then t_wm_sheet_detail.real_qty * valid_price  else 0 end ) as sml_amt,--小计金额
                                    sum(case t_wm_sheet_master.trans_no when 'RI' then t_wm_sheet_detail.real_qty * valid_price  else 0 end )*-1 as return_amt  ,---退货金额
                                    sum((case t_wm_sheet_master.trans_no when 'RI' then -1 else 1 end)* isnull(t_wm_sheet_detail.send_qty,0)) as send_qty,  
		                            sum((case t_wm_sheet_master.trans_no when 'RI' then -1 else 1 end)* isnull(t_wm_sheet_detail.send_qty * valid_price,0)) as send_amt,  
                                    sum(case t_wm_sheet_master.trans_no when 'SO' then (isnull((t_wm_sheet_detail.cost_price),dbo.fn_get_avg_cost(t_wm_sheet_detail.item_no,t_wm_sheet_master.branch_no)) *((t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0))/isnull(tr1.item_qty,1))) 
                                            when 'RI' then -(isnull((t_wm_sheet_detail.cost_price),dbo.fn_get_avg_cost(t_wm_sheet_detail.item_no,t_wm_sheet_master.branch_no)) *((t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0))/isnull(tr1.item_qty,1))) else 0 end ) as cost_amt,  --成本金额
                                     sum((case t_wm_sheet_master.trans_no when 'RI' then -1 when 'SO' then 1 else 0 end)* (t_wm_sheet_detail.sub_amt - isnull((t_wm_sheet_detail.cost_price),dbo.fn_get_avg_cost(t_wm_sheet_detail.item_no,t_wm_sheet_master.branch_no)) *((t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0))/isnull(tr1.item_qty,1))) ) as avg_amt, 
                                    sum(case when t_wm_sheet_master.trans_no ='SO' then t_wm_sheet_detail.real_qty * 
                                    t_wm_sheet_detail.valid_price  / (1 + t_wm_sheet_detail.tax)
                                    when t_wm_sheet_master.trans_no ='RI' then t_wm_sheet_detail.real_qty * 
                                    t_wm_sheet_detail.valid_price / (1 + t_wm_sheet_detail.tax) * -1
                                    when t_wm_sheet_master.trans_no ='CO' and 
                                    left(t_wm_sheet_master.voucher_no,2)='SO' then t_wm_sheet_detail.real_qty * t_wm_sheet_detail.valid_price  / (1 + 
                                    t_wm_sheet_detail.tax)
                                    when t_wm_sheet_master.trans_no ='CO' and 
                                    left(t_wm_sheet_master.voucher_no,2)='RI' then t_wm_sheet_detail.real_qty * t_wm_sheet_detail.valid_price / (1 + 
                                    t_wm_sheet_detail.tax) * -1
                                    else 0 end) as sub_amt_tax ,--不含税售价金额
                                   -- profit_per='0.00%',---毛利率
                                    (sum(case t_wm_sheet_master.trans_no when 'SO' then t_wm_sheet_detail.real_qty * valid_price  else 0 end )-
                                    sum(case t_wm_sheet_master.trans_no when 'RI' then t_wm_sheet_detail.real_qty * valid_price  else 0 end )-
                                    sum(case when t_wm_sheet_master.trans_no ='SO' then t_wm_sheet_detail.real_qty * 
                                    t_wm_sheet_detail.valid_price  / (1 + t_wm_sheet_detail.tax)
                                    when t_wm_sheet_master.trans_no ='RI' then t_wm_sheet_detail.real_qty * 
                                    t_wm_sheet_detail.valid_price / (1 + t_wm_sheet_detail.tax) * -1
                                    when t_wm_sheet_master.trans_no ='CO' and 
                                    left(t_wm_sheet_master.voucher_no,2)='SO' then t_wm_sheet_detail.real_qty * t_wm_sheet_detail.valid_price  / (1 + 
                                    t_wm_sheet_detail.tax)
                                    when t_wm_sheet_master.trans_no ='CO' and 
                                    left(t_wm_sheet_master.voucher_no,2)='RI' then t_wm_sheet_detail.real_qty * t_wm_sheet_detail.valid_price / (1 + 
                                    t_wm_sheet_detail.tax) * -1
                                    else 0 end)) as tax_amt --税额 
                            from t_bd_item_info
                            inner join t_bd_item_brand on t_bd_item_info.item_brand=t_bd_item_brand.item_brand
                            inner join t_wm_sheet_master on 1=1
                            inner join t_wm_sheet_detail on t_bd_item_info.item_no=t_wm_sheet_detail.item_no and t_wm_sheet_master.sheet_no=t_wm_sheet_detail.sheet_no
                            inner join t_bd_supcust_info on t_wm_sheet_master.supcust_no=t_bd_supcust_info.supcust_no
                            outer apply (  select top 1 tc.item_qty 
                                        from t_bd_item_info ti 
                                        join t_bd_item_combsplit tc on ti.item_no=tc.comb_item_no 
                                        where ti.combine_sta='4' and tc.item_no=t_wm_sheet_detail.item_no
                                        ) as tr1 
            {0}";
            #endregion
            // Each fragment starts with " AND" so they chain after the "WHERE 1=1" added later.
            // The GROUP BY tail is also appended here, last of all.
            StringBuilder strWhere = new StringBuilder();
            // Keeps sheets to sales and returns only.
            strWhere.Append(" AND (t_wm_sheet_master.trans_no='SO' or t_wm_sheet_master.trans_no='RI') ");
            // Only sheets whose approve_flag is '1' are counted.
            strWhere.Append(" AND t_wm_sheet_master.approve_flag='1'");
            // Only counterparties flagged 'C' are counted.
            strWhere.Append(" AND t_bd_supcust_info.supcust_flag = 'C'");
            // Each optional condition applies only when its key exists and its value, after
            // trimming, is non-empty. A missing key, a JSON null or an all-blank string skips that
            // filter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                // This is an inclusive lower bound on work_date.
                strWhere.Append(" AND t_wm_sheet_master.work_date >= @beginDate ");
            }

            // This is an inclusive upper bound on work_date. It can be used with or without
            // beginDate.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()))
            {
                strWhere.Append(" AND t_wm_sheet_master.work_date <= @endDate ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                // LIKE acts as equality unless the bound value carries wildcards such as %. The
                // same holds for the other LIKE filters below.
                strWhere.Append(" AND t_wm_sheet_master.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>()?.Trim()))
            {
                strWhere.Append(" AND t_wm_sheet_master.supcust_no like @supcust_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                strWhere.Append(" AND t_bd_item_info.item_no like @item_no");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>()?.Trim()))
            {
                strWhere.Append(" AND t_bd_item_info.item_brand like @item_brand");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>()?.Trim()))
            {
                // Compares the first four characters of the sheet's branch_no with the branches
                // whose class matches @branch_area.
                strWhere.Append(" AND left(t_wm_sheet_master.branch_no,4) in(select branch_no from t_bd_branch_info where branch_clsno like @branch_area )");
            }
            if (conditions.ContainsKey("supcust_clsno") && !string.IsNullOrEmpty(conditions["supcust_clsno"].ToObject<string>()?.Trim()))
            {
                // The subquery repeats the 'C' flag, so the class filter can only match customer
                // codes.
                strWhere.Append(" AND t_wm_sheet_master.supcust_no in (select supcust_no from t_bd_supcust_info where supcust_flag ='C' and supcust_clsno like @supcust_clsno)");
            }
            // grantBranch is spliced in as SQL text, not as a parameter. Its content must
            // therefore already be valid where it lands: a single value after "=" and a list
            // inside IN(...). It is computed even when operator "1001" skips every use of it.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" gets no branch restriction at all.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // When IsBranchHeader is true, scope covers the branches headed by
                        // grantBranch, plus grantBranch itself when its trade_type is '1'.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            strWhere.Append(" AND left(t_wm_sheet_master.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            // Otherwise the scope is only sheets whose four-character branch
                            // prefix equals grantBranch.
                            strWhere.Append(" AND left(t_wm_sheet_master.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                    {
                        // With no granted branch, 1=2 makes the report return no rows instead of
                        // every branch.
                        strWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    // This path is for branch "0000" when isAreaLogin is true.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // Limits the report to the granted list of branches.
                        strWhere.Append(" AND left(t_wm_sheet_master.branch_no,4) IN(" + grantBranch + ")");
                        // Also drops branches with trade_type '1', even if they are in the granted
                        // list.
                        strWhere.Append(" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        // With no granted branch, 1=2 makes the report return no rows.
                        strWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    // For branch "0000" without area login, grantBranch is only tested for
                    // emptiness and its content is not used.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // Excludes branches whose branch_header is not '0000' and branches with
                        // trade_type '1'.
                        strWhere.Append(" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        // With no granted branch, 1=2 makes the report return no rows.
                        strWhere.Append(" AND 1=2");
                    }
                }
            }

            DataRightType type;
            string itemRightStr;
            // Item rights filter rows only when priceRight is true. Otherwise hasData, type and
            // itemRightStr are ignored, although CheckDataGrant is still called.
            bool priceRight = this.UsePriceDataAuthorization();
            // Fills type and itemRightStr through out parameters. itemRightStr is later placed
            // inside IN(...) as text.
            bool hasData = this.CheckDataGrant(currentOperId, out type, out itemRightStr);
            if (priceRight)
            {
                if (hasData)
                {
                    // When hasData is true but type is neither of the two handled values, no item
                    // filter is added.
                    if (type == DataRightType.公司品牌)
                    {
                        // Reads the brand_one_level_6bit setting, with "0" as the default.
                        var paranValue = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (paranValue == "1")
                        {
                            // When the setting is "1", the full brand code must appear in the
                            // rights list.
                            strWhere.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", itemRightStr);
                        }
                        else
                        {
                            // Otherwise the brand matches on its first two or first one
                            // characters. For example, brand '0305' passes if the list holds '03'
                            // or '0'.
                            strWhere.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", itemRightStr);
                        }
                    }
                    else if (type == DataRightType.宝迪商品类型)
                    {
                        // Class rights use the same prefix rule of one or two characters on
                        // item_clsno.
                        strWhere.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", itemRightStr);
                    }
                }
                else
                {
                    // With price rights switched on but no grant, 1=2 makes the report return no
                    // rows.
                    strWhere.Append(" AND 1=2");
                }
            }

            // This must be the last append. It closes the derived table with ") a", so any filter
            // added after it would fall outside the WHERE clause. Grouping by customer code and
            // name plus brand code and name gives one row per customer and brand.
            strWhere.Append(@"  group by t_bd_supcust_info.supcust_no,t_bd_supcust_info.sup_name,t_bd_item_brand.item_brand,t_bd_item_brand.item_brandname )a  ");
            string strWhereStr = strWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", strWhere.ToString()) : "";
            // selSql holds no braces other than {0}; any brace added to it later would need
            // doubling. strWhereStr is passed as an argument to Format, so braces inside it are
            // left as they are.
            string querySql = string.Format(selSql, strWhereStr);
            // The string is returned without being run. Binding the named parameters is left to
            // whoever executes it.
            return querySql;
        }
    }

}
