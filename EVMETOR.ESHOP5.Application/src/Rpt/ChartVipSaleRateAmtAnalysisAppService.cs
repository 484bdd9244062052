/*
 * Builds the SQL for a chart of net card payment amounts grouped by VIP card type. Payment rows
 * are joined to the card, its type and the payment branch, and kept only when a matching sale flow
 * exists. Filters go into two builders. strWhere holds payment and branch columns for the outer
 * WHERE. strWhereSaleFlow holds item columns for inside the EXISTS subquery, because the item
 * table is joined only there. Branch visibility follows the operator and login branch, and project
 * roles are further limited to granted item categories.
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
    ///类名：ChartVipSaleRateAmtAnalysisAppService
    /// 描述：会员售卡金额分析
    /// 日期：2016/3/21 15:37
    /// </summary>
    public class ChartVipSaleRateAmtAnalysisAppService : BaseChartAppService<BaseChartWithNotCategoryDecDTO>
    {
       protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sbSql = new StringBuilder();

            // Label and value share one sum, in which rows with sell_way 'B' count negative.
            // Payments of 100 and 30, with the 30 marked 'B', give value 70 and a label of the
            // type name followed by 【70.00元】.
            sbSql.Append(@"select (RTRIM(t_rm_vip_type.type_name)+' 【'+convert(varchar(20),convert(decimal(16,2),SUM((case sell_way when 'B' then -1 else 1 end)*ISNULL(pay_amount,0))))+'元】') as name,SUM((case sell_way when 'B' then -1 else 1 end)*ISNULL(pay_amount,0)) as value 
from t_rm_payflow with(nolock)
                                join t_rm_vip_info with(nolock) on t_rm_payflow.card_id=t_rm_vip_info.card_id
                                join t_rm_vip_type with(nolock) on t_rm_vip_info.card_type=t_rm_vip_type.[type_id]
                                join t_bd_branch_info with(nolock) on t_bd_branch_info.branch_no=left(t_rm_payflow.branch_no,4)
                                where 
                                exists (select 8 from t_rm_saleflow with(nolock) join t_bd_item_info with(nolock) on t_rm_saleflow.item_no=t_bd_item_info.item_no where t_rm_payflow.flow_no=t_rm_saleflow.flow_no {1})
                                and t_rm_payflow.oper_date between @beginDate and @endDate  {0}
                       group by t_rm_vip_type.type_name");
            StringBuilder strWhere = new StringBuilder();
            // Collects the item-category and brand predicates and the project-role restriction;
            // its contents go to slot {1}.
            StringBuilder strWhereSaleFlow = new StringBuilder();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND t_rm_payflow.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                strWhereSaleFlow.Append(" AND t_bd_item_info.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                strWhereSaleFlow.Append(" AND t_bd_item_info.item_brand like @item_brand");
            }
            
            // branch_clsno and divOrganizationType test the joined t_bd_branch_info row, which
            // matches the first four characters of the payment branch.
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND t_bd_branch_info.branch_clsno like @branch_clsno");
            }
            // divOrganizationType is compared with = rather than LIKE, so it must equal trade_type
            // exactly.
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND t_bd_branch_info.trade_type=@divOrganizationType");
            }
            string grantBrand = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Same four visibility cases as the other chart services, applied to the payment
            // flow's branch.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")//（1）门店账号只能看自己的数据
                {//区域、公司和总部属于为0000
                    if (!string.IsNullOrEmpty(grantBrand))
                    {
                        if (IsBranchHeader(currentBranchNo))//(2)如果是分公司：可以看到下属门店及直营中心
                        {
                            strWhere.AppendFormat(" AND left(t_rm_payflow.branch_no,4) IN( select branch_no from t_bd_branch_info with(nolock) where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", grantBrand);
                        }
                        else
                        {
                            strWhere.AppendFormat(" AND left(t_rm_payflow.branch_no,4)={0}", grantBrand);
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
                        strWhere.AppendFormat(" AND left(t_rm_payflow.branch_no,4) IN({0})", grantBrand);
                        strWhere.Append(" AND left(t_rm_payflow.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where trade_type='1' )");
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
                        // Not a grant-list filter: rows are excluded when their four-character
                        // branch is under another header or has trade_type '1'.
                        strWhere.Append(" AND left(t_rm_payflow.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        strWhere.Append(" AND 1=2");
                    }
                }
            }

           
            
           
            // Project-role operators see only sales of items whose two-character category appears
            // among their grants with data_type 0 and data_grant 1.
            bool isProjectRole = IsProjectRole(currentOperId);
            if (isProjectRole)
            {
                // The operator id is embedded as a quoted literal with single quotes doubled; a
                // null id becomes an empty string.
                strWhereSaleFlow.AppendFormat(@" AND left(t_bd_item_info.item_clsno,2) IN (SELECT data_no FROM t_sys_oper_data_grant 
				    WHERE data_grant=1 and data_type=0 AND oper_id='{0}') ", (currentOperId ?? string.Empty).Replace("'", "''")); //取得创建该项目能看到的管理部
            }

            // Order matters: strWhere fills {0} in the outer WHERE and strWhereSaleFlow fills {1}
            // inside EXISTS. Swapping them would refer to tables not joined at that level.
            string result = string.Format(sbSql.ToString(), strWhere, strWhereSaleFlow);
            return result;
        }

    }
}
