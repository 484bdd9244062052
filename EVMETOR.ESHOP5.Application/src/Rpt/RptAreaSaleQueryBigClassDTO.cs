/*
 * One row of the sales report by area and top-level item class; item_clsno holds the two-character
 * prefix that the query groups by.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptAreaSaleQueryBigClassDTO : BaseReportDTO
    {

        public string branch_clsno { get; set; } // 网点大区
        public string branch_clsname { get; set; }
        public string item_clsno { get; set; } // 分类
        public string item_clsname { get; set; }
        public decimal? so_amt { get; set; } //销售额
    }
}
