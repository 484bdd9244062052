/*
 * Charts the number of sales tickets per hour of day from the sale flow. GetSqlString counts
 * distinct flow_no per hour within the date range and granted branches. The rows load into the
 * ChartConsumPeriodAnalysisQueryBaseDTO declared below, and ConvertToCategoryDTO maps each row to
 * a single-value chart category named by its hour.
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
    public class ChartConsumPeriodAnalysisAppService : BaseCategoryChartAppService<BaseChartWithCategoryDTO, ChartConsumPeriodAnalysisQueryBaseDTO>
    {
        /// <summary>
        /// 按销售小时统计 t_rm_saleflow 的销售笔数（不同的 flow_no），日期与门店取 GetParams 的 @beginDate/@endDate/@branch_no，限定授权门店
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The branch_no like filter is added only when ConditionString returns a non-empty
            // value.
            string where = string.IsNullOrEmpty(ConditionString(conditions, "branch_no")) ? string.Empty : " AND branch_no like @branch_no";
            // DISTINCT makes a ticket with three lines count once in its hour. Hours with no
            // tickets produce no row, and rows are sorted by hour.
            return "SELECT DATEPART(hour, oper_date) AS hourTime, COUNT(DISTINCT flow_no) AS orderNum FROM t_rm_saleflow"
                + " WHERE oper_date between @beginDate and @endDate" + where
                + GrantByBranch(null, "branch_no", null, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo)
                + " GROUP BY DATEPART(hour, oper_date) ORDER BY hourTime";
        }

        /// <summary>
        /// 转换为category的图表对象 
        /// </summary>
        /// <param name="queryBaseDTO"></param>
        /// <returns></returns>
        protected override List<BaseChartWithCategoryDTO> ConvertToCategoryDTO(List<ChartConsumPeriodAnalysisQueryBaseDTO> queryBaseDTO)
        {
            // Each row becomes one category named by the hour number, for example "14".
            List<BaseChartWithCategoryDTO> list = new List<BaseChartWithCategoryDTO>();
            foreach (var item in queryBaseDTO)
            {
                List<decimal> valueList = new List<decimal>();
                // The count is cast to decimal because the chart value list holds decimals.
                valueList.Add((decimal)item.orderNum);
                list.Add(new BaseChartWithCategoryDTO { name = item.hourTime.ToString(), value = valueList });
            }

            return list;
        }
    }

    /// <summary>
    /// 销售时段分析图表查询基础DTO
    /// </summary>
    public class ChartConsumPeriodAnalysisQueryBaseDTO
    {
        /// <summary>
        /// 销售小时
        /// </summary>
        public int hourTime { get; set; }

        /// <summary>
        /// 销售笔数
        /// </summary>
        public int orderNum { get; set; }
    }
}
