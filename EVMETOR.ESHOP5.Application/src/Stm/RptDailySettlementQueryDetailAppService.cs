/*
 * Builds the query parameters and total columns for a daily settlement detail report, whose rows
 * carry sheet, work date, item, and signed in/return quantity and amount. GetParams turns the
 * request's condition map into SqlParameter values: a begin date and an end date that are always
 * present, plus optional prefix filters on branch, item, order person and item class.
 * GetSumSqlString and GetDefaultSort return fixed SQL text for the totals and the default
 * ordering.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class RptDailySettlementQueryDetailAppService : BaseReportAppService<RptDailySettlementQueryDetailDTO>
    {
        /// <summary>
        /// Sums the signed quantity and amount and keeps the column names, so the totals line up
        /// with the row fields of the same names.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(Creal_qty) AS Creal_qty,SUM(Csub_amt) AS Csub_amt";
        }

        protected override string GetDefaultSort()
        {
            return "item_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> _paramList = new List<SqlParameter>();
            // These are open-ended defaults: without a usable beginDate or endDate, the range runs
            // from the year 1900 to the year 9999.
            DateTime 开始日期 = new DateTime(1900, 1, 1, 0, 0, 0);   //开始日期
            DateTime 结束日期 = new DateTime(9999, 1, 1, 0, 0, 0);   //结束日期

            //Get BeginDate
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? tempDateTime = conditions["beginDate"].ToObject<DateTime?>();
                if (tempDateTime.HasValue)
                {
                    开始日期 = tempDateTime.Value;
                }
            }
            // @beginDate is added whether or not the condition was supplied, so the range is
            // always bounded on both sides.
            _paramList.Add(new SqlParameter("@beginDate", 开始日期));

            //Get EndDate
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? tempDateTime = conditions["endDate"].ToObject<DateTime?>();
                if (tempDateTime.HasValue)
                {
                    // An end date of today or later uses the caller's time stamp when one is
                    // given, so the range stops at that moment rather than at the end of the day.
                    if (DateTime.Compare(tempDateTime.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        //如果用户输入结束日期为当天日期时，优先使用前台传回来的服务器时间戳
                        结束日期 = time.Value;
                    }
                    else
                    {
                        // An earlier date, or a missing time stamp, extends to the last second of
                        // that day. For example, a date at midnight becomes 23:59:59 on the same
                        // day.
                        结束日期 = tempDateTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            _paramList.Add(new SqlParameter("@endDate", 结束日期));

            //Get BranchNo
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Each value is trimmed and gets a trailing %, so " 01 " becomes "01%" for prefix
                // matching. A missing or blank key adds no parameter at all.
                _paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                _paramList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<string>().Trim()))
            {
                _paramList.Add(new SqlParameter("@order_man", conditions["order_man"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                _paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            return _paramList;
        }  

    }
}
