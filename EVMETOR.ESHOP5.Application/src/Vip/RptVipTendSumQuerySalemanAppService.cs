/*
 * Supplies the parameter list, the SUM column list and the default sort that BaseReportAppService
 * asks this report for. GetParams maps the request's condition dictionary to named SQL parameters.
 * Dates become a closed range, and branch and sale_man codes become LIKE prefixes. @tc always gets
 * a value, and @sale_id appears only when sale_flag is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class RptVipTendSumQuerySalemanAppService : BaseReportAppService<RptVipTendSumQuerySalemanDTO>
    {

        /// <summary>
        /// Totals are summed over the num1 and tc output columns, so the report's query must alias
        /// its columns with exactly these names.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(num1) AS num1,SUM(tc) AS tc";
        }


        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginTime = conditions["beginDate"].ToObject<DateTime?>();
                // Fallback floor, used only when the token converts to a null DateTime.
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginTime.HasValue)
                {
                    beginDate = beginTime.Value;
                }
                parms.Add(new SqlParameter("@beginDate", beginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endTime = conditions["endDate"].ToObject<DateTime?>();
                // Fallback ceiling, used only when the token converts to a null DateTime.
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endTime.HasValue)
                {
                    // For an end date of today or later with a time given, that time becomes the
                    // cutoff. For a past day D, or when no time is passed, the cutoff is D
                    // 23:59:59, so the whole last day is included.
                    if (DateTime.Compare(endTime.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = endTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parms.Add(new SqlParameter("@endDate", endDate));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % turns this into a prefix match: " 01 " becomes "01%".
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }

            // @tc is always sent, defaulting to "0" when it is absent or blank, so the query can
            // reference it unconditionally.
            if (conditions.ContainsKey("tc") && !string.IsNullOrEmpty(conditions["tc"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@tc", conditions["tc"].ToObject<string>().Trim()));
            }
            else
            {
                parms.Add(new SqlParameter("@tc", "0"));
            }

            // With sale_flag true, @sale_id is added, holding empty text when sale_id is missing.
            // With sale_flag false or absent, no @sale_id is added at all.
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                parms.Add(new SqlParameter("@sale_id", (conditions.ContainsKey("sale_id") && conditions["sale_id"] != null) ? conditions["sale_id"].ToString() : ""));
            }

            return parms;
        }

        protected override string GetDefaultSort()
        {
            return "branch_no desc";
        }
    }

}
