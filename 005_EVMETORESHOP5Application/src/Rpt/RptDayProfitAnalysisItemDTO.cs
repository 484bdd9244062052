using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// One row per store and item. avg_sale_price, price and sale_price are only shown when the
    /// price rights allow them.
    /// </summary>
    public class RptDayProfitAnalysisItemDTO : BaseReportDTO
    {
        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string oper_date { get; set; }

        public string item_no { get; set; }

        public string item_subno { get; set; }

        public string item_name { get; set; }

        public string item_sup_flag { get; set; }

        public Nullable<decimal> so_qty { get; set; }

        public Nullable<decimal> so_amt { get; set; }

        public Nullable<decimal> avg_cost_amt { get; set; }

        public Nullable<decimal> avg_profit_amt { get; set; }

        public Nullable<decimal> avg_percent { get; set; }

        /// <summary>
        /// These three fields match the avg_sale_price, price and sale_price grid columns that the
        /// grid column control adds.
        /// </summary>
        public Nullable<decimal> avg_sale_price { get; set; }

        public Nullable<decimal> price { get; set; }

        public Nullable<decimal> sale_price { get; set; }

        public string item_clsno { get; set; }

        public string item_clsname { get; set; }

        public string item_brand { get; set; }

        public string item_brandname { get; set; }

        public string supcust_name { get; set; }
    }
}
