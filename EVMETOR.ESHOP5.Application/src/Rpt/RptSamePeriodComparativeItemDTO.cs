/*
 * Holds one item's row for a same-period comparison report: quantity, amount and profit amount for
 * the same month, the previous month and this month, plus two pairs of ratio-named figures. It
 * only carries values, and every numeric field is nullable, so a figure left unset stays null
 * instead of becoming zero.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System.Data.SqlClient;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSamePeriodComparativeItemDTO : BaseReportDTO
    {
        public string item_no { get; set; }
        public string item_name { get; set; }
        public decimal? sameMonth_qty { get; set; }
        public decimal? prevMonth_qty { get; set; }
        public decimal? thisMonth_qty { get; set; }
        public decimal? sameMonth_amt { get; set; }
        public decimal? prevMonth_amt { get; set; }
        public decimal? thisMonth_amt { get; set; }
        public decimal? samemonth_rat { get; set; }
        public decimal? thismonth_rat { get; set; }
        public decimal? prevMonth_profitamt { get; set; }
        public decimal? thisMonth_profitamt { get; set; }
        public decimal? sameMonth_profitamt { get; set; }
        public decimal? samemonth_parat { get; set; }
        public decimal? thismonth_parat { get; set; }
    }

}
