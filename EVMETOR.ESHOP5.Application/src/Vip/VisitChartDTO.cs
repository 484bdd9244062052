/*
 * Holds one chart row: a question label in satisfaction_degree, and how many visits gave that
 * question each rating from 1 to 4.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 满意度回访柱状图表数据DTO
    /// </summary>
    public class VisitChartDTO : BaseReportDTO
    {
        public string satisfaction_degree { get; set; }
        public int? count_1 { get; set; }
        public int? count_2 { get; set; }
        public int? count_3 { get; set; }
        public int? count_4 { get; set; }
    }
}
