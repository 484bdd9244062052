using System;
using System.Linq;
using System.Web;
using System.Data.SqlClient;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;


namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Category-level comparison report; the depth of grouping comes from item_clsno_len.
    /// </summary>
    public class RptSamePeriodComparativeClassAppService : BaseReportAppService<RptSamePeriodComparativeClassDTO>
    {
        protected override string GetSumSqlString()
        {
            return @"SUM(sameMonth_amt) AS sameMonth_amt,SUM(sameMonth_qty) AS sameMonth_qty,SUM(prevMonth_amt) AS prevMonth_amt,
                    SUM(prevMonth_profitamt) AS prevMonth_profitamt,SUM(thisMonth_profitamt) AS thisMonth_profitamt,SUM(sameMonth_profitamt) AS sameMonth_profitamt,
SUM(prevMonth_qty) AS prevMonth_qty,SUM(thisMonth_amt) AS thisMonth_amt,SUM(thisMonth_qty) AS thisMonth_qty";
        }

        protected override string GetDefaultSort()
        {
            return "item_clsno";
        }

        /// <summary>
        /// operdate falls back to today's date when it is blank; branch and area values become
        /// prefix patterns.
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
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].Value<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].Value<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !String.IsNullOrEmpty(conditions["branch_area"].Value<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_area", conditions["branch_area"].Value<string>().Trim() + "%"));
            }
            // The level is multiplied by 2, so level 3 groups on the first 6 characters of the
            // category code. A non-numeric value throws in Convert.ToInt32. When the key is absent
            // no parameter is added, so the fallback of 2 inside the call is never used.
            if (conditions.ContainsKey("item_clsno_len") && !String.IsNullOrEmpty(conditions["item_clsno_len"].Value<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_clsno_len", conditions.Keys.Contains("item_clsno_len") ? Convert.ToInt32(conditions["item_clsno_len"].Value<string>()) * 2 : 2));
            }

            return paramList;
        }
    }

    public class RptSamePeriodComparativeClassDTO : BaseReportDTO
    {
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }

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
