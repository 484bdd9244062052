/*
 * Holds one row of the daily category profit report: the branch and its class, the date, the item
 * category and a supply flag, then quantity, amount, cost, profit and a percentage, each a
 * nullable decimal.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptDayProfitAnalysisClassDTO : BaseReportDTO
    {
        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string oper_date { get; set; }

        public string branch_clsno { get; set; }

        public string branch_clsname { get; set; }

        public string item_clsno { get; set; }

        public string item_clsname { get; set; }

        public string item_sup_flag { get; set; }

        public Nullable<decimal> so_qty { get; set; }

        public Nullable<decimal> so_amt { get; set; }

        public Nullable<decimal> avg_cost_amt { get; set; }

        public Nullable<decimal> avg_profit_amt { get; set; }

        public Nullable<decimal> avg_percent { get; set; }
    }
}
