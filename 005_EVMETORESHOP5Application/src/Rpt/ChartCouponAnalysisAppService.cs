namespace EVMETOR.ESHOP5.Application.Rpt
{
    using EVMETOR.ESHOP5.Application.Core;

    using System.Collections.Generic;
    using Newtonsoft.Json.Linq;

    /// <summary>
    ///类名：ChartCouponAnalysisAppService
    /// 描述：优惠券分析
    /// 日期：2016/2/23 10:16:07
    /// </summary>
    public class ChartCouponAnalysisAppService:BaseCategoryChartAppService<BaseChartWithCategoryDTO, ChartCouponAnalysisQueryBaseDTO>
    {
        /// <summary>
        /// Turns each month row into one category with two series values, in a fixed order: sent
        /// first, received second. The chart's series order must match.
        /// </summary>
        protected override List<BaseChartWithCategoryDTO> ConvertToCategoryDTO(List<ChartCouponAnalysisQueryBaseDTO> queryBaseDTO)
        {
            List<BaseChartWithCategoryDTO> result = new List<BaseChartWithCategoryDTO>();
     
            foreach (var baseDTO in queryBaseDTO)
            {
                List<decimal> valueList = new List<decimal>();
                valueList.Add(baseDTO.sendNum);
                valueList.Add(baseDTO.recvNum);
                // The label is the bare month number, for example 3 gives "3".
                result.Add(new BaseChartWithCategoryDTO()
                {
                    name = baseDTO.month.ToString(),
                    value = valueList
                });

            }

            return result;
        }
       
     
    }
}
