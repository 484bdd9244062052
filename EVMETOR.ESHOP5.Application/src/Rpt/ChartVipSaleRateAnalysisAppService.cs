/*
 * Builds the SQL for a chart counting, per VIP card type, how many sale flows were made with cards
 * of that type. The inner query takes distinct pairs of type name and flow number, so a flow with
 * several item lines counts once. The outer query counts those pairs per type. Only slot 0 of the
 * template is filled, holding the optional branch, category and brand filters and the branch
 * visibility rules.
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
    ///类名：ChartVipSaleRateAnalysisAppService
    /// 描述：销售统计
    /// 日期：2016/2/23 10:16:07
    /// </summary>
    public class ChartVipSaleRateAnalysisAppService:BaseChartAppService<BaseChartWithNotCategoryIntDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sbSql = new StringBuilder();

            // Any flow with at least one sell_way 'B' line is left out entirely, not just that
            // line. oper_date is cut to its yyyy-MM-dd text before the between test, so a sale
            // late on the end day still counts when @endDate is a bare date.
            sbSql.Append(@"select type_name as name,COUNT(1) as value from 
                                (select distinct t_rm_vip_type.type_name,t_rm_saleflow.flow_no from t_rm_saleflow 
                                join t_bd_item_info  on t_rm_saleflow.item_no=t_bd_item_info.item_no
                                join t_rm_vip_info on t_rm_saleflow.card_id=t_rm_vip_info.card_id
                                join t_rm_vip_type on t_rm_vip_info.card_type=t_rm_vip_type.[type_id]
                                where not exists (select 8 from t_rm_saleflow b where sell_way='B' and t_rm_saleflow.flow_no=b.flow_no) 
                                and (CONVERT(varchar(10),t_rm_saleflow.oper_date,20) between @beginDate and @endDate ) {0} ) tb
                       group by type_name");

            // 拼接搜索条件
            StringBuilder strWhere = new StringBuilder();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND t_rm_saleflow.branch_no like @branch_no");
            }
            // item_clsno and item_brand filter item lines before DISTINCT, so a flow is counted if
            // any of its lines match.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND t_bd_item_info.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND t_bd_item_info.item_brand like @item_brand");
            }
            string grantBrand = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 skips the visibility rules; every other operator falls into a branch
            // case below by login branch and area flag.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")//（1）门店账号只能看自己的数据
                {//区域、公司和总部属于为0000
                    if (!string.IsNullOrEmpty(grantBrand))
                    {
                        if (IsBranchHeader(currentBranchNo))//(2)如果是分公司：可以看到下属门店及直营中心
                        {
                            strWhere.AppendFormat(" AND left(t_rm_saleflow.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", grantBrand);
                        }
                        else
                        {
                            // Ordinary branch: only rows whose first four branch_no characters
                            // equal grantBrand as written into the SQL.
                            strWhere.AppendFormat(" AND left(t_rm_saleflow.branch_no,4)={0}", grantBrand);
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
                        strWhere.AppendFormat(" AND left(t_rm_saleflow.branch_no,4) IN({0})", grantBrand);
                        strWhere.Append(" AND left(t_rm_saleflow.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        // A missing grant list yields no rows rather than all rows.
                        strWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000") //(4):公司/总部负责人可以看到自己/下属门店及直营中心
                {
                    if (!string.IsNullOrEmpty(grantBrand))
                    {
                        strWhere.Append(" AND left(t_rm_saleflow.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        strWhere.Append(" AND 1=2");
                    }
                }
            }
            // Places the collected predicates into {0}; with none, the inner WHERE ends at the
            // date test.
            string result = string.Format(sbSql.ToString(), strWhere, currentBranchNo);
            return result;
        }

    }
}
