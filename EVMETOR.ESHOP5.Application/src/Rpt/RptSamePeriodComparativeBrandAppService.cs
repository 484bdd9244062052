/*
 * Adds the totals expression and the default sort column (item_brand) to the brand-level
 * same-period comparison service. The DTO part adds two profit ratio fields.
 */
using System;
using System.Web;
using System.Data.SqlClient;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;


namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptSamePeriodComparativeBrandAppService : BaseReportAppService<RptSamePeriodComparativeBrandDTO>
    {
        /// <summary>
        /// These are the same totals as the branch comparison, summing each period's quantity,
        /// amount and profit. No ratio is totaled.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sameMonth_amt) AS sameMonth_amt,SUM(sameMonth_qty) AS sameMonth_qty,SUM(prevMonth_amt) AS prevMonth_amt,
                    SUM(prevMonth_profitamt) AS prevMonth_profitamt,SUM(thisMonth_profitamt) AS thisMonth_profitamt,SUM(sameMonth_profitamt) AS sameMonth_profitamt,
SUM(prevMonth_qty) AS prevMonth_qty,SUM(thisMonth_amt) AS thisMonth_amt,SUM(thisMonth_qty) AS thisMonth_qty";
        }

        protected override string GetDefaultSort()
        {
            return "item_brand";
        }

    }

    public partial class RptSamePeriodComparativeBrandDTO : BaseReportDTO
    {

        /// <summary>
        /// Not included in the totals row above.
        /// </summary>
        public decimal? samemonth_parat { get; set; }//同比

        public decimal? thismonth_parat { get; set; }//环比

    }
}
