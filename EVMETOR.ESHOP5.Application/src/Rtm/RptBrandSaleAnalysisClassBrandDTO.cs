using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Row of the category-grouped sales report. Properties are bound by column name.
    /// </summary>
    public class RptBrandSaleAnalysisClassBrandDTO : BaseReportDTO
    {
        public string item_brand { get; set; }

        public string item_brandname { get; set; }

        public string item_clsno { get; set; }


        /// <summary>
        /// Category name alongside item_clsno, the grouping key of this report.
        /// </summary>
        public string item_clsname { get; set; }


        public Nullable<decimal> sale_qty { get; set; }

        public Nullable<decimal> sale_amt { get; set; }

        public Nullable<decimal> ret_qty { get; set; }

        public Nullable<decimal> ret_amt { get; set; }

        public Nullable<decimal> giv_qty { get; set; }

        public Nullable<decimal> giv_amt { get; set; }

        public Nullable<decimal> pre_amt { get; set; }

        public Nullable<decimal> sum_qty { get; set; }

        /// <summary>
        /// sum_qty and sum_amt are summed like the other quantities. They can be null when the
        /// query gives none.
        /// </summary>
        public Nullable<decimal> sum_amt { get; set; }

    }
}
