/*
 * Builds the SQL text for a per-branch sales chart. Each branch name gets its net POS amount,
 * which is sales minus returns over @beginDate to @endDate. Unlike the brand and class charts,
 * access and branch_no filters restrict the outer branch list rather than the sales rows. The item
 * table is joined only when a class or brand filter needs it. Slots: {0} subquery filters, {1}
 * having, {2} optional item join, {3} outer where suffix.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 门店销售分析报表应用服务实现
    /// </summary>
    public class ChartBranchSaleAnalysisAppService : BaseChartAppService<BaseChartWithNotCategoryDecDTO>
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
                // noZero, when true, removes branches whose total is zero, negative or NULL.
                bool noZero = conditions["noZero"].ToObject<bool>();
                if (noZero)
                {
                    having = " having(SUM(ISNULL(pos_amt,0)-ISNULL(pos_ret_amt,0)))>0 ";
                }
            }

            string tableNameStr = string.Empty;
            // The item join is added under the same two tests that later append t_bd_item_info
            // filters. Those filters would reference a missing table if the tests ever differed.
            if ((conditions.ContainsKey("item_clsno") && (!string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim())))
                || (conditions.ContainsKey("item_brand") && (!string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))))
            {
                tableNameStr = " join t_bd_item_info on t_da_jxc_daysum.item_no=t_bd_item_info.item_no";
            }

            // Branches of trade_type '2', '5' and '6' are never listed. Grouping is by
            // branch_name, so two branches with the same name merge into one row.
            tb.Append(@" select t_bd_branch_info.branch_name as name,SUM(ISNULL(pos_amt,0)-ISNULL(pos_ret_amt,0)) as value
                                        from  t_bd_branch_info  
                                        left join 
                                        (
	                                        select pos_amt,pos_ret_amt,branch_no 
                                            from  t_da_jxc_daysum 
                                            --join t_bd_item_info on t_da_jxc_daysum.item_no=t_bd_item_info.item_no
                                            {2}
	                                        where oper_date between  @beginDate and @endDate {0}
                                        ) tb1
                                        on tb1.branch_no=t_bd_branch_info.branch_no
                                        where t_bd_branch_info.trade_type not in ('2','5','6') {3}
                                        group by t_bd_branch_info.branch_name {1} ");

            StringBuilder selectCon = new StringBuilder();
            StringBuilder whereCon = new StringBuilder();

            // A present branch_no must be a string. It filters which branch rows are listed
            // through a like match.
            if (conditions.ContainsKey("branch_no") && (!string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())))
            {
                whereCon.Append(" AND t_bd_branch_info.branch_no like @branch_no");
            }

            if (conditions.ContainsKey("item_clsno") && (!string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim())))
            {
                selectCon.Append(" AND t_bd_item_info.item_clsno like @item_clsno");

            }
            if (conditions.ContainsKey("item_brand") && (!string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim())))
            {
                selectCon.Append(" AND t_bd_item_info.item_brand like @item_brand");
            }

            // grantBranch is written into the SQL text as it is, and branch numbers are compared
            // on their first four characters.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Operator "1001" sees every branch allowed by the trade_type filter.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        if (this.IsBranchHeader(currentBranchNo))
                        {
                            // A header branch lists its child branches, plus itself when its
                            // trade_type is '1'.
                            whereCon.AppendFormat(" AND left(t_bd_branch_info.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", grantBranch);
                        }
                        else
                        {
                            whereCon.AppendFormat(" AND left(t_bd_branch_info.branch_no,4)={0}", grantBranch);
                        }
                    }
                    else
                    {
                        // Here 1=2 goes into the subquery: the branch list is kept, but each value
                        // becomes NULL.
                        selectCon.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin == true)
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // An area login at "0000" lists granted branches that are not trade_type
                        // '1'.
                        whereCon.AppendFormat(" AND left(t_bd_branch_info.branch_no,4) IN({0})", grantBranch);
                        whereCon.Append(" AND left(t_bd_branch_info.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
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
                        whereCon.Append(" AND left(t_bd_branch_info.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        // Here 1=2 goes into the outer where, so no rows are returned at all.
                        whereCon.Append(" AND 1=2");
                    }
                }
            }

            // Argument order matches the slots: selectCon {0}, having {1}, tableNameStr {2},
            // whereCon {3}.
            string sql = string.Format(tb.ToString(), selectCon, having, tableNameStr, whereCon);
            return sql;
        }
    }
}
