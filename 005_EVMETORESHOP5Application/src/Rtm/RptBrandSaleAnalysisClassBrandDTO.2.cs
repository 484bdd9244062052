using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// One row per product class and brand. Property names equal the column aliases returned by
    /// this report's query, and amounts are nullable decimals.
    /// </summary>
    public class RptBrandSaleAnalysisClassBrandDTO : BaseReportDTO
    {

        public string item_brand { get; set; }

        public string item_brandname { get; set; }

        public string item_clsno { get; set; }

        public string item_clsname { get; set; }

        public decimal? sale_qty { get; set; }

        public decimal? sale_amt { get; set; }

        public decimal? ret_qty { get; set; }

        public decimal? ret_amt { get; set; }

        public decimal? giv_qty { get; set; }

        public decimal? giv_amt { get; set; }

        public decimal? pre_amt { get; set; }

        public decimal? sum_qty { get; set; }

        public decimal? sum_amt { get; set; }

    }
}
