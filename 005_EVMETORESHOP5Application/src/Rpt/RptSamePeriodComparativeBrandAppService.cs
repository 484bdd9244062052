using System;
using System.Web;
using System.Data.SqlClient;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;


namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Brand-level version of the month-on-month and year-on-year comparison; parameters are the
    /// same as the branch report's.
    /// </summary>
    public class RptSamePeriodComparativeBrandAppService : BaseReportAppService<RptSamePeriodComparativeBrandDTO>
    {
        /// <summary>
        /// The ratio columns are left out of the footer because summing per-row ratios would give a
        /// meaningless total.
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

        /// <summary>
        /// An empty or missing operdate defaults to today's date as a yyyy-MM-dd string, and the
        /// time argument is not used.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            string date = null;
            if (conditions.ContainsKey("operdate") && !string.IsNullOrEmpty(conditions["operdate"].Value<string>().Trim()))
            {
                date = conditions["operdate"].Value<string>();
            }
            else
            {
                date = DateTime.Now.ToString("yyyy-MM-dd");
            }
            paramList.Add(new SqlParameter("@operdate", date));
            // Branch and area filters become prefix patterns, so "01" matches every code that
            // starts with it.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].Value<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].Value<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].Value<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_area", conditions["branch_area"].Value<string>().Trim() + "%"));
            }
            return paramList;
        }
    }

    public class RptSamePeriodComparativeBrandDTO : BaseReportDTO
    {
        public string item_brand { get; set; }
        public string item_brandname { get; set; }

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

        public decimal? samemonth_parat { get; set; }//同比

        public decimal? thismonth_parat { get; set; }//环比

    }
}
