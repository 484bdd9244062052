using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;


namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// One row per store, counter and payment method, with the amount assigned to it.
    /// </summary>
    public class RptBrandSaleAnalysisGroupPayWayDTO : BaseReportDTO
    {
        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string counter_id { get; set; }

        public string counter_name { get; set; }

        public string pay_way { get; set; }

        public string pay_name { get; set; }

        public decimal? assign_amount { get; set; }

    }

    /// <summary>
    /// Only the parameters and totals are built here; the query text comes from elsewhere.
    /// </summary>
    public class RptBrandSaleAnalysisGroupPayWayAppService : BaseReportAppService<RptBrandSaleAnalysisGroupPayWayDTO>
    {

        protected override string GetSumSqlString()
        {
            return "SUM(assign_amount) AS assign_amount";
        }

        /// <summary>
        /// Each parameter is added only for a non-empty condition, so the query text must use a
        /// placeholder only when that same condition is present.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {

            var sqlParams = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // An unreadable start date becomes 1900-01-01; an unreadable end date becomes
                // 9999-01-01.
                DateTime bDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue == true)
                {
                    bDate = beginDate.Value;
                }
                sqlParams.Add(new SqlParameter("@beginDate", bDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime eDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue == true)
                {
                    // For an end date of today or later, the passed time is used; otherwise the
                    // range runs to 23:59:59 of the end day.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        eDate = time.Value;
                    }
                    else
                    {
                        eDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlParams.Add(new SqlParameter("@endDate", eDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The store code gets a trailing %, so it matches as a prefix; counter, payment
                // method, item and flow number are matched exactly, with no %.
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("counter_id") && !string.IsNullOrEmpty(conditions["counter_id"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@counter_id", conditions["counter_id"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@pay_way", conditions["pay_way"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@flow_no", conditions["flow_no"].ToObject<string>().Trim()));
            }
            return sqlParams;
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
    }
}
