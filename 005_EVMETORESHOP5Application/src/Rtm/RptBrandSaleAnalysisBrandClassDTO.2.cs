namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// This holds one brand and class row. per is sale_amt divided by amt, and is 0 when amt is 0.
    /// The amounts are nullable.
    /// </summary>
    public class RptBrandSaleAnalysisBrandClassDTO : Core.BaseReportDTO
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

        public decimal? amt { get; set; }

        public decimal? per { get; set; }
    }
}
