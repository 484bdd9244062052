using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class RptStockQueryBranchDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public decimal? stock_qty { get; set; }
        public decimal? large_qty { get; set; }
        public decimal? stock_amt { get; set; }
        public decimal? jcstock_amt { get; set; }
        public decimal? jcstock_qty { get; set; }
        public decimal? on_the_way_qty { get; set; }
        public decimal? sum_stock_qty { get; set; }
        public decimal? nottax_amt { get; set; }
        public decimal? stpos_amt { get; set; }
        public decimal? cj_price_rate { get; set; }
        public decimal? cj_amt { get; set; }
    }
}
