/*
 * Builds the SQL text for a chart of net quantity sold per item name over a date range, read from
 * the daily summary table joined to item info. The method fills a two-slot template. Slot 0 gets
 * extra WHERE predicates: an optional branch filter plus branch visibility rules chosen from the
 * operator and login branch. Slot 1 gets an optional HAVING clause. Values such as @beginDate,
 * @endDate and @branch_no stay as SQL parameters that must be bound when the query runs.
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
    ///类名：ChartSaleQtyAnalysisAppService
    /// 描述：销售统计
    /// 日期：2016/2/23 10:16:27
    /// </summary>
    public class ChartSaleQtyAnalysisAppService:BaseChartAppService<BaseChartWithNotCategoryDecDTO>
    {
        /// <summary>
        /// Returns SQL, not data; grantBrand from GetGrantBranch is written in as literal text,
        /// while user filters stay parameters.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sbSql = new StringBuilder();
		    string strHavingOrderBy = string.Empty;
            if (conditions.ContainsKey("noZero"))
            {
                // noZero only has an effect when it is present and true; a false or missing value
                // leaves every grouped item in the result.
                var bNoZero = conditions["noZero"].ToObject<bool>();
                if (bNoZero)
                {
                    // Drops items whose net quantity is zero or negative: sold 5, sent 2, returned
                    // 7 gives 0, and that row is removed.
                    strHavingOrderBy = " having(SUM(ISNULL(pos_qty,0)+ISNULL(pos_send_qty,0)-isnull(pos_ret_qty,0)))>0 ";
                }
            }


            // Net quantity is sold plus sent minus returned, with NULLs counted as 0; {0} lands
            // inside WHERE after the date range, and {1} lands after GROUP BY.
            sbSql.Append(@"select t_bd_item_info.item_name as name,SUM(ISNULL(pos_qty,0)+ISNULL(pos_send_qty,0) -isnull(pos_ret_qty,0)) as value from t_da_jxc_daysum 
                        join t_bd_item_info  on t_da_jxc_daysum.item_no=t_bd_item_info.item_no
                        where oper_date between  @beginDate and @endDate {0} 
                        group by t_bd_item_info.item_name {1}");
          

            // 拼接搜索条件
            StringBuilder strWhere = new StringBuilder();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND t_da_jxc_daysum.branch_no like @branch_no");
            }

            string grantBrand = GetGrantBranch(currentOperId,currentBranchNo,isAreaLogin,currentAreaNo,true);
            // Operator 1001 gets no visibility filter at all and sees every branch.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")//（1）门店账号只能看自己的数据
                {//区域、公司和总部属于为0000
                    if (!string.IsNullOrEmpty(grantBrand))
                    {
                        if (IsBranchHeader(currentBranchNo))//(2)如果是分公司：可以看到下属门店及直营中心
                        {
                            // Branch header: keep rows whose first four branch_no characters name
                            // a branch under this header, or this branch itself when its
                            // trade_type is '1'.
                            strWhere.AppendFormat(" AND left(t_da_jxc_daysum.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", grantBrand);
                        }
                        else
                        {
                            strWhere.AppendFormat(" AND left(t_da_jxc_daysum.branch_no,4)={0}", grantBrand);
                        }
                    }
                    else
                    {
                        // An empty grant list means nothing is visible, so an always-false
                        // predicate returns no rows.
                        strWhere.Append(" AND 1=2");
                    }
          
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)//(3):区域负责人/公司/总部可以看到自己/下属分公司/下属门店及直营中心
                {
                    if (!string.IsNullOrEmpty(grantBrand))
                    {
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
                        // Here grantBrand is only tested for emptiness; rows are excluded when
                        // their four-character branch has another header or trade_type '1'.
                        strWhere.Append(" AND left(t_da_jxc_daysum.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        strWhere.Append(" AND 1=2");
                    }
                }
            }

            string result = string.Format(sbSql.ToString(), strWhere, strHavingOrderBy);
            return result;
        }

    }
}
