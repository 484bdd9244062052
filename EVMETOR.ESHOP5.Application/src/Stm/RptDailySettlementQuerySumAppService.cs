/*
 * Supplies the parameters and total columns for a daily settlement summary report, whose rows are
 * per branch and item with signed in/return quantity and amount. GetParams reads the request's
 * condition map and always emits @beginDate and @endDate. It emits the branch, item, order person
 * and item class parameters only when those keys hold non-blank text. The sum and sort methods
 * return constant SQL fragments.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class RptDailySettlementQuerySumAppService : BaseReportAppService<RptDailySettlementQuerySumDTO>
    {
        /// <summary>
        /// Totals keep the same column names as the per-row values, so they can be shown against
        /// the same fields.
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
            // These wide defaults apply when the date conditions are absent, blank or convert to
            // null: the start is the year 1900 and the end is the year 9999.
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
            // @beginDate is always added, whether it came from the request or from the default.
            _paramList.Add(new SqlParameter("@beginDate", 开始日期));

            //Get EndDate
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? tempDateTime = conditions["endDate"].ToObject<DateTime?>();
                if (tempDateTime.HasValue)
                {
                    // The comparison is against today's date at midnight, so any end date from
                    // today onward qualifies for the caller's time stamp when that stamp is not
                    // null.
                    if (DateTime.Compare(tempDateTime.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        //如果用户输入结束日期为当天日期时，优先使用前台传回来的服务器时间戳
                        结束日期 = time.Value;
                    }
                    else
                    {
                        // Otherwise the end becomes the last second of the chosen day. For
                        // example, a day at 00:00:00 becomes 23:59:59.
                        结束日期 = tempDateTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            _paramList.Add(new SqlParameter("@endDate", 结束日期));

            //Get BranchNo
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A trimmed value plus %, for example "A1" becoming "A1%", matches every code that
                // starts with the entered text.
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
