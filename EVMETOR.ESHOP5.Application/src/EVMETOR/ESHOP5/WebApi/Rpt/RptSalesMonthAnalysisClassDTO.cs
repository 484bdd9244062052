/*
 * Holds one row of the per-class report from RptSalesMonthAnalysisClassAppService. group_no and
 * group_name are the item_clsno and item_clsname of the class that matches the first two
 * characters of an item's class number.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.WebApi.Rpt
{
    public class RptSalesMonthAnalysisClassDTO : BaseReportDTO
    {
        /// <summary>
        /// These are null for items whose two-character class prefix has no row in t_bd_item_cls,
        /// and all such rows share one group.
        /// </summary>
        public string group_no { get; set; }
        public string group_name { get; set; }

        /// <summary>
        /// These are nullable so that a SUM over only NULL values can arrive as null instead of
        /// failing or turning into zero.
        /// </summary>
        public decimal? amt_1 { get; set; }
        public decimal? amt_2 { get; set; }
        public decimal? amt_3 { get; set; }
        public decimal? amt_4 { get; set; }
        public decimal? amt_5 { get; set; }
        public decimal? amt_6 { get; set; }
        public decimal? amt_7 { get; set; }
        public decimal? amt_8 { get; set; }
        public decimal? amt_9 { get; set; }
        public decimal? amt_10 { get; set; }
        public decimal? amt_11 { get; set; }
        public decimal? amt_12 { get; set; }

        public decimal? prof_1 { get; set; }
        public decimal? prof_2 { get; set; }
        public decimal? prof_3 { get; set; }
        public decimal? prof_4 { get; set; }
        public decimal? prof_5 { get; set; }
        public decimal? prof_6 { get; set; }
        public decimal? prof_7 { get; set; }
        public decimal? prof_8 { get; set; }
        public decimal? prof_9 { get; set; }
        public decimal? prof_10 { get; set; }
        public decimal? prof_11 { get; set; }
        public decimal? prof_12 { get; set; }
    }
}
