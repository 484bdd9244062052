/*
 * Supplies the totals expression for the goods sales amount report and defines its row type, which
 * carries sale and stock quantities, sale amount, cost, profit and margin alongside item, branch,
 * brand, class and season data.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using System.Dynamic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.Common;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptGoodSalesAmtAppService : BaseReportAppService<RptGoodSalesAmtDTO>
    {
        /// <summary>
        /// Sums the quantity and money columns. avg_rate is recomputed from the summed profit and
        /// sales rather than summed, and it is 0 when total sales are 0, which avoids a division by
        /// zero; e.g. profit 30 over sales 120 gives 0.25.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(sale_qty) AS sale_qty,SUM(stock_qty) AS stock_qty,SUM(sale_amt) AS sale_amt,SUM(avg_costamt) AS avg_costamt,SUM(avg_profitamt) AS avg_profitamt,(case SUM(sale_amt) when 0 then 0 else SUM(avg_profitamt)/SUM(sale_amt) end) AS avg_rate";
        }

    }
    public class RptGoodSalesAmtDTO : BaseReportDTO
    {
        public string item_no { get; set; }

        public string item_name { get; set; }

        public string item_subno { get; set; }

        public string branch_no { get; set; }

        public string item_brandname { get; set; }

        public Nullable<decimal> sale_qty { get; set; }

        public Nullable<decimal> sale_amt { get; set; }

        public Nullable<decimal> avg_costamt { get; set; }

        public Nullable<decimal> avg_profitamt { get; set; }

        /// <summary>
        /// Margin as a fraction, matching the avg_rate ratio in GetSumSqlString.
        /// </summary>
        public Nullable<decimal> avg_rate { get; set; }

        public Nullable<decimal> avg_saleprice { get; set; }

        public string item_clsno { get; set; }

        public string item_clsname { get; set; }

        public string p_item_clsno { get; set; }

        public string p_item_clsname { get; set; }

        public Nullable<decimal> stock_qty { get; set; }

        public string item_brand { get; set; }

        public string brand_name { get; set; }
        public string item_size { get; set; }
        public string unit_no { get; set; }
        public string year_no { get; set; }
        public string season_no { get; set; }
        public string season_name { get; set; }
        public string build_date { get; set; }
    }
}
