/*
 * One row of the per-area sales total; property names match the query's column aliases.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    // 区域销售额统计
    public class RptAreaSaleQuerySumDTO : BaseReportDTO
    {
        public string branch_clsno { get; set; } // 网点大区
        public string branch_clsname { get; set; } // 网点大区名称
        public decimal? so_amt { get; set; } //销售额
    }
}
