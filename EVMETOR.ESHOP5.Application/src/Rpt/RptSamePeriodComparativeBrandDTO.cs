/*
 * One report row per brand. The property names equal the query's column aliases, with thisMonth,
 * prevMonth and sameMonth standing for the month of operdate, the month before and that month a
 * year earlier.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    ///  数据传输对象
    /// </summary>
    public partial class RptSamePeriodComparativeBrandDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public decimal? sameMonth_qty { get; set; }
        public decimal? prevMonth_qty { get; set; }
        public decimal? thisMonth_qty { get; set; }
        public decimal? sameMonth_amt { get; set; }
        public decimal? prevMonth_amt { get; set; }
        public decimal? thisMonth_amt { get; set; }
        /// <summary>
        /// Amount growth against the same month last year and against the previous month: (current
        /// - base) / base, or 1 when the base is 0 and there were sales.
        /// </summary>
        public decimal? samemonth_rat { get; set; }
        public decimal? thismonth_rat { get; set; }
        public decimal? prevMonth_profitamt {get;set;}
        public decimal? thisMonth_profitamt { get; set; }
        public decimal? sameMonth_profitamt { get; set; }
    }
}
