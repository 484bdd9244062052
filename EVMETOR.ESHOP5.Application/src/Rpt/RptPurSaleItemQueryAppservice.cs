/*
 * Gives the item-level purchase and sale report its totals SQL and default sort through
 * BaseReportAppService overrides, and declares the row DTO those queries fill.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptPurSaleItemQueryAppservice : Core.BaseReportAppService<RptPurSaleItemQueryDTO>
    {
        protected override String GetSumSqlString()
        {
            // Only the purchase, sale and difference amounts are totalled; oo_amt and dc_amt exist
            // on the DTO but are not in this fragment.
            return "SUM(pur_amt) AS pur_amt,SUM(sale_amt) AS sale_amt,SUM(diff_amt) AS diff_amt";
        }

        protected override String GetDefaultSort()
        {
            // Rows order by date first, then by item number within each date.
            return "oper_date,item_no";
        }

    }

    public class RptPurSaleItemQueryDTO : Core.BaseReportDTO
    {
        public Nullable<DateTime> oper_date { get; set; }
        public String item_no { get; set; }
        public String item_name { get; set; }

        public Nullable<decimal> pur_amt { get; set; }
        public Nullable<decimal> sale_amt { get; set; }
        public Nullable<decimal> diff_amt { get; set; }
        public Nullable<decimal> oo_amt { get; set; }
        public Nullable<decimal> dc_amt { get; set; }
    }
}
