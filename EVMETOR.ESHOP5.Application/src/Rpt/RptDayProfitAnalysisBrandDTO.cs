/*
 * Holds one row of the daily brand profit report: the branch and its class, the date, the brand
 * and a supply flag, then quantity, sales, cost, profit and a percentage. These figures are
 * nullable decimals, so a missing value stays null rather than zero.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptDayProfitAnalysisBrandDTO : BaseReportDTO
    {
        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string oper_date { get; set; }

        public string branch_clsno { get; set; }

        public string branch_clsname { get; set; }

        public string item_brand { get; set; }

        public string item_brandname { get; set; }

        public string item_sup_flag { get; set; }

        public Nullable<decimal> sale_qty { get; set; }

        public Nullable<decimal> sale_amt { get; set; }

        public Nullable<decimal> avg_cost_amt { get; set; }

        public Nullable<decimal> avg_profit_amt { get; set; }

        public Nullable<decimal> avg_percent { get; set; }
    }
}
