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
        /// 转换为category的图表对象 
        /// </summary>
        /// <param name="queryBaseDTO"></param>
        /// <returns></returns>
        protected override List<BaseChartWithCategoryDTO> ConvertToCategoryDTO(List<ChartConsumPeriodAmtAnalysisQueryBaseDTO> queryBaseDTO)
        {
            // One chart entry per row, named by the hour with a single decimal value.
            List<BaseChartWithCategoryDTO> list = new List<BaseChartWithCategoryDTO>();
            foreach (var item in queryBaseDTO)
            {
                List<decimal> valueList = new List<decimal>();
                valueList.Add(item.orderNum);
                // The hour number becomes the category label, e.g. 14 becomes "14".
                list.Add(new BaseChartWithCategoryDTO { name = item.hourTime.ToString(), value = valueList });
            }

            return list;
        }
    }
}
