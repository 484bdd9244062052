/*
 * One row of the brand-grouped sales report: brand and item class codes and names, sale, return
 * and gift quantities and amounts, pre_amt, the sum columns, amt and the per ratio, with numeric
 * names matching the aliases in the totals SQL.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptBrandSaleAnalysisBrandClassDTO : BaseReportDTO
    {
        public string item_brand { get; set; }

        public string item_brandname { get; set; }

        public string item_clsno { get; set; }


        public string item_clsname { get; set; }


        public Nullable<decimal> sale_qty { get; set; }

        public Nullable<decimal> sale_amt { get; set; }

        public Nullable<decimal> ret_qty { get; set; }

        public Nullable<decimal> ret_amt { get; set; }

        public Nullable<decimal> giv_qty { get; set; }

        public Nullable<decimal> giv_amt { get; set; }

        public Nullable<decimal> pre_amt { get; set; }

        public Nullable<decimal> sum_qty { get; set; }

        public Nullable<decimal> sum_amt { get; set; }

        /// <summary>
        /// 合计销售额
        /// </summary>
        public Nullable<decimal> amt { get; set; }


        /// <summary>
        /// Share of sale_amt in amt, 0 when amt totals 0.
        /// </summary>
        public Nullable<decimal> per { get; set; }

    }
}
