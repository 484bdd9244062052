/*
 * Builds the SQL for a chart of net quantity sold per top-level item category over a date range.
 * Each daily summary row is joined to its item. The item is then joined to the category whose
 * number equals the first two characters of the item's category number, so sales roll up to the
 * two-character level. Slot 0 of the template takes WHERE predicates for the optional branch
 * filter and branch visibility, and slot 1 takes an optional HAVING clause. Dates and @branch_no
 * remain SQL parameters.
 */
namespace EVMETOR.ESHOP5.Application.Rpt
{
    using EVMETOR.ESHOP5.Application.Core;

    using System.Linq;
    using System;
    using System.Collections.Generic;
    using System.Text;
    using Newtonsoft.Json.Linq;

    /// <summary>
    ///类名：ChartSaleQtyAnalysisClsAppService
    /// 描述：纵销分析，按类型
    /// 日期：2016/2/23 10:17:22
    /// </summary>
    public class ChartSaleQtyAnalysisClsAppService:BaseChartAppService<BaseChartWithNotCategoryDecDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sbSql = new StringBuilder();
		    string strHavingOrderBy = string.Empty;
            if (conditions.ContainsKey("noZero"))
            {
                var bNoZero = conditions["noZero"].ToObject<bool>();
                if (bNoZero)
                {
                    // Applied after grouping, so a category is removed only when its summed net
                    // quantity is not above 0, even if single items in it are positive.
                    strHavingOrderBy = " having(SUM(ISNULL(pos_qty,0)+ISNULL(pos_send_qty,0)-isnull(pos_ret_qty,0)))>0 ";
                }
            }


            // Example: item category 0105 joins category row 01, so every item whose category
            // starts with 01 adds into that one name.
            sbSql.Append(@"select t_bd_item_cls.item_clsname as name,SUM(ISNULL(pos_qty,0)+ISNULL(pos_send_qty,0)-isnull(pos_ret_qty,0)) as value from t_da_jxc_daysum 
                        join t_bd_item_info  on t_da_jxc_daysum.item_no=t_bd_item_info.item_no
                        join t_bd_item_cls on left(t_bd_item_info.item_clsno,2)=t_bd_item_cls.item_clsno
                        where oper_date between  @beginDate and @endDate {0} 
                        group by t_bd_item_cls.item_clsname {1}");
          

            // 拼接搜索条件
            StringBuilder strWhere = new StringBuilder();
            // A blank or whitespace-only branch_no adds no filter; otherwise the bound @branch_no
            // value is used as a LIKE pattern.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND t_da_jxc_daysum.branch_no like @branch_no");
            }

            // Runs before the operator checks, so it is called even for operator 1001, whose
            // result is then not used.
            string grantBrand = GetGrantBranch(currentOperId,currentBranchNo,isAreaLogin,currentAreaNo,true);
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")//（1）门店账号只能看自己的数据 
                {//区域、公司和总部属于为0000
                    if (!string.IsNullOrEmpty(grantBrand))
                    {
                        if (IsBranchHeader(currentBranchNo))//(2)如果是分公司：可以看到下属门店及直营中心
                        {
                            strWhere.AppendFormat(" AND left(t_da_jxc_daysum.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", grantBrand);
                        }
                        else
                        {
                            strWhere.AppendFormat(" AND left(t_da_jxc_daysum.branch_no,4)={0}", grantBrand);
                        }
                    }
                    else
                    {
                        strWhere.Append(" AND 1=2");
                    }
          
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)//(3):区域负责人/公司/总部可以看到自己/下属分公司/下属门店及直营中心
                {
                    if (!string.IsNullOrEmpty(grantBrand))
                    {
                        // Area login: only branches in the grant list, minus any branch with
                        // trade_type '1'.
                        strWhere.AppendFormat(" AND left(t_da_jxc_daysum.branch_no,4) IN({0})", grantBrand);
                        strWhere.Append(" AND left(t_da_jxc_daysum.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        strWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000") //(4):公司/总部负责人可以看到自己/下属门店及直营中心
                {
                    if (!string.IsNullOrEmpty(grantBrand))
                    {
                        // The grant list is not inserted here; branches under a header other than
                        // '0000' or with trade_type '1' are excluded.
                        strWhere.Append(" AND left(t_da_jxc_daysum.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        strWhere.Append(" AND 1=2");
                    }
                }
            }

            // Filters go into WHERE and the HAVING text goes after GROUP BY; with no filters, both
            // slots become empty strings.
            string result = string.Format(sbSql.ToString(), strWhere, strHavingOrderBy);
            return result;
        }

 }
}
