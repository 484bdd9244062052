using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Supplies the total row, default sort and SQL parameters for the purchase versus sales report
    /// by item.
    /// </summary>
    public class RptPurSaleItemQueryAppservice : Core.BaseReportAppService<RptPurSaleItemQueryDTO>
    {
        protected override String GetSumSqlString()
        {
            // The total row sums only the purchase, sale and difference amounts; oo_amt and dc_amt
            // get no total.
            return "SUM(pur_amt) AS pur_amt,SUM(sale_amt) AS sale_amt,SUM(diff_amt) AS diff_amt";
        }

        protected override String GetDefaultSort()
        {
            return "oper_date,item_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<String, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> spList = new List<SqlParameter>();
            // With no begin or end date the range defaults to 1900-01-01 through 9999-01-01, so an
            // empty filter covers all records.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);

            // A missing key, an empty string or a blank string all keep the default begin date.
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                DateTime? tmpBeginDate = conditions["beginDate"].ToObject<DateTime?>();
                if (tmpBeginDate != null)
                {
                    beginDate = (DateTime)tmpBeginDate;
                }
            }
            spList.Add(new SqlParameter("@beginDate", beginDate));

            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                DateTime? tmpEndDate = conditions["endDate"].ToObject<DateTime?>();
                if (tmpEndDate != null)
                {
                    // When the end date is today or later and a time is passed, that time becomes
                    // the end, so nothing after it is included.
                    if (DateTime.Compare((DateTime)tmpEndDate, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = (DateTime)time;
                    }
                    else
                    {
                        // Otherwise the end is stretched to the last second of that day, e.g.
                        // 2024-03-05 becomes 2024-03-05 23:59:59.
                        endDate = ((DateTime)tmpEndDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            spList.Add(new SqlParameter("@endDate", endDate));

            // Code filters are prefix matches: "01" becomes "01%", so every code starting with 01
            // matches; blank values add no parameter at all.
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                spList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<String>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !String.IsNullOrEmpty(conditions["item_no"].ToObject<String>().Trim()))
            {
                spList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<String>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<String>().Trim()))
            {
                spList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<String>().Trim() + "%"));
            }

            return spList;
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
