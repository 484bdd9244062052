/*
 * One row of the per-area daily sales report; oper_date is yyyy-mm-dd text from convert style 120.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptAreaSaleQueryDayDTO: BaseReportDTO
    {
       
        public string branch_clsno { get; set; } //门店网点
        public string branch_clsname { get; set; }
        public string oper_date { get; set; }  //日期
        public decimal? rmb_amt { get; set; } //现金销售额
        public decimal? so_amt { get; set; } //销售额
    }
}
