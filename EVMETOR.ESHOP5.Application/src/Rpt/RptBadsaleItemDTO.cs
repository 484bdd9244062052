using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 滞销分析（门店、仓库）的行：字段名即查询结果列名与合计列别名
    /// </summary>
    public class RptBadsaleItemDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string item_no { get; set; }
        public string item_subno { get; set; }
        public string item_name { get; set; }
        public string season_no { get; set; }
        public string season_name { get; set; }
        public string year_no { get; set; }
        public string item_clsname { get; set; }
        public string brand_name { get; set; }
        public string main_sup { get; set; }
        public string sup_flag { get; set; }
        public string build_date { get; set; }
        public decimal? sale_price { get; set; }
        public string last_saledate { get; set; }
        public string last_pmdate { get; set; }
        public string last_dmdate { get; set; }
        public decimal? stock_qty { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? profit_amt { get; set; }
    }
}
