using System;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// Property names must equal the SQL column aliases to be filled. Figures are nullable so that
    /// a NULL aggregate maps without error.
    /// </summary>
    public class RptPurchaseItemQueryBranchDTO : Core.BaseReportDTO
    {
        public String branch_no { get; set; }
        public String branch_name { get; set; }

        public decimal? pi_qty { get; set; }
        public decimal? return_qty { get; set; }
        public decimal? pi_amt { get; set; }
        public decimal? return_amt { get; set; }
        public decimal? give_qty { get; set; }
        public decimal? sub_amt_tax { get; set; }
        public decimal? plus_amt { get; set; }
        public decimal? sub_qty { get; set; }
        public decimal? sub_amt { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? total_sale_qty { get; set; }
        public decimal? total_sale_amt { get; set; }
        public decimal? profit_amt { get; set; }
        public decimal? profit_rate { get; set; }
    }
    /// <summary>
    /// The same figures as the store report, keyed by brand instead, plus new_item_qty.
    /// </summary>
    public class RptPurchaseItemQueryBrandDTO : Core.BaseReportDTO
    {
        public String item_brand { get; set; }
        public String item_brandname { get; set; }
        public decimal? pi_qty { get; set; }
        public decimal? return_qty { get; set; }
        public decimal? pi_amt { get; set; }
        public decimal? return_amt { get; set; }
        public decimal? give_qty { get; set; }
        public decimal? sub_amt_tax { get; set; }
        public decimal? plus_amt { get; set; }
        public decimal? sub_qty { get; set; }
        public decimal? sub_amt { get; set; }
        public decimal? sale_amt { get; set; }
        public int? new_item_qty { get; set; }
        public decimal? total_sale_qty { get; set; }
        public decimal? total_sale_amt { get; set; }
        public decimal? profit_amt { get; set; }
        public decimal? profit_rate { get; set; }
    }
}
