/*
 * Charts net sales amount by hour of day from the sale flow. GetSqlString returns one row per hour
 * with hourTime and orderNum. These rows arrive as ChartConsumPeriodAmtAnalysisQueryBaseDTO
 * objects, and ConvertToCategoryDTO turns each into a chart category. Branch access is appended by
 * GrantByBranch on the branch_no column.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System.Collections.Generic;
using System.Data.SqlClient;


namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 销售时段分析报表应用服务实现
    /// </summary>
    public class ChartConsumPeriodAmtAnalysisAppService : BaseCategoryChartAppService<BaseChartWithCategoryDTO, ChartConsumPeriodAmtAnalysisQueryBaseDTO>
    {
        /// <summary>
        /// 按销售小时统计 t_rm_saleflow 的销售金额（退货 B 为负，赠送 C 不计），日期与门店取 GetParams 的 @beginDate/@endDate/@branch_no，限定授权门店
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The branch_no like filter is added only when ConditionString yields a non-empty
            // value.
            string where = string.IsNullOrEmpty(ConditionString(conditions, "branch_no")) ? string.Empty : " AND branch_no like @branch_no";
            // Within an hour, sales of 100, a 'B' line of 30 and a 'C' line of 50 give 70. Hours
            // without rows are absent, and rows come ordered by hour.
            return "SELECT DATEPART(hour, oper_date) AS hourTime, ISNULL(SUM(case sell_way when 'C' then 0 when 'B' then -sale_money else sale_money end),0) AS orderNum FROM t_rm_saleflow"
                + " WHERE oper_date between @beginDate and @endDate" + where
                + GrantByBranch(null, "branch_no", null, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo)
                + " GROUP BY DATEPART(hour, oper_date) ORDER BY hourTime";
        }

        /// <summary>
        /// 转换为category的图表对象 
        /// </summary>
        /// <param name="queryBaseDTO"></param>
        /// <returns></returns>
        protected override List<BaseChartWithCategoryDTO> ConvertToCategoryDTO(List<ChartConsumPeriodAmtAnalysisQueryBaseDTO> queryBaseDTO)
        {
            // Produces one category per hour, named by the hour number, so 9 becomes "9". Its
            // value list holds a single amount.
            List<BaseChartWithCategoryDTO> list = new List<BaseChartWithCategoryDTO>();
            foreach (var item in queryBaseDTO)
            {
                List<decimal> valueList = new List<decimal>();
                valueList.Add(item.orderNum);
                list.Add(new BaseChartWithCategoryDTO { name = item.hourTime.ToString(), value = valueList });
            }

            return list;
        }
    }
}
