/*
 * Builds the SQL text for a brand chart of net sales quantity, which is quantities sold plus sent
 * out minus returned over @beginDate to @endDate. Slot {0} takes the branch_no and branch-access
 * filters on the day summary, and {1} takes the optional having clause. Inner joins are used, so
 * only brands with matching day-summary rows appear.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 销售对比分析(数量)报表应用服务实现
    /// </summary>
    public class ChartSaleQtyAnalysisBrandAppService : BaseChartAppService<BaseChartWithNotCategoryDecDTO>
    {

        /// <summary>
        /// SQL语句
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="isAreaLogin"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder tb = new StringBuilder();
            string having = string.Empty;
            if (conditions.ContainsKey("noZero"))
            {
                // noZero, when true, removes brands whose net quantity is zero or negative.
                bool noZero = conditions["noZero"].ToObject<bool>();
                if (noZero)
                {
                    having = " having(SUM(ISNULL(pos_qty,0)+ISNULL(pos_send_qty,0)-isnull(pos_ret_qty,0)))>0 ";
                }
            }

            // 10 sold, 2 sent and 1 returned give 11. Items are matched to brands on the first two
            // characters of the item brand code, and items with no matching brand row are left
            // out.
            tb.Append(@"select t_bd_item_brand.item_brandname as name,SUM(ISNULL(pos_qty,0)+ISNULL(pos_send_qty,0)-isnull(pos_ret_qty,0)) as value from t_da_jxc_daysum 
                        join t_bd_item_info  on t_da_jxc_daysum.item_no=t_bd_item_info.item_no
                        join t_bd_item_brand on left(t_bd_item_info.item_brand,2)=t_bd_item_brand.item_brand
                        where oper_date between  @beginDate and @endDate {0} 
                        group by t_bd_item_brand.item_brandname {1}");

            StringBuilder selectCon = new StringBuilder();
            // A present branch_no must be a string. It becomes a like filter on the day summary's
            // branch.
            if (conditions.ContainsKey("branch_no") && (!string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())))
            {
                selectCon.Append(" AND t_da_jxc_daysum.branch_no like @branch_no");
            }

            // grantBranch is written into the SQL text as it is, and branch numbers are compared
            // on their first four characters.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Operator "1001" gets no branch restriction.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        if (this.IsBranchHeader(currentBranchNo))
                        {
                            // A header branch counts its child branches, plus itself when its
                            // trade_type is '1'.
                            selectCon.AppendFormat(" AND left(t_da_jxc_daysum.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", grantBranch);
                        }
                        else
                        {
                            selectCon.AppendFormat(" AND left(t_da_jxc_daysum.branch_no,4)={0}", grantBranch);
                        }
                    }
                    else
                    {
                        // Because all joins are inner, 1=2 makes the query return no rows.
                        selectCon.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin == true)
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // An area login at "0000" keeps only granted branches that are not
                        // trade_type '1'.
                        selectCon.AppendFormat(" AND left(t_da_jxc_daysum.branch_no,4) IN({0})", grantBranch);
                        selectCon.Append(" AND left(t_da_jxc_daysum.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        selectCon.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // Without area login, grantBranch only decides whether this exclusion or
                        // 1=2 applies.
                        selectCon.Append(" AND left(t_da_jxc_daysum.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        selectCon.Append(" AND 1=2");
                    }
                }
            }

            // The template has slots {0} and {1} only.
            string sql = string.Format(tb.ToString(), selectCon, having);
            return sql;
        }
    }
}
