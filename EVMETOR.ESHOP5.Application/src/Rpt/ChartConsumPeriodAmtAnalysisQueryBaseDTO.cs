namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 销售时段分析图表查询基础DTO
    /// </summary>
    public class ChartConsumPeriodAmtAnalysisQueryBaseDTO
    {
        /// <summary>
        /// 销售小时
        /// </summary>
        public int hourTime { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal orderNum { get; set; }
    }
}
