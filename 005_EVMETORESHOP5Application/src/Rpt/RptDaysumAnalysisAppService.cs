using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Report service for the daily summary; the sum SQL, default sort and parameters below feed
    /// the shared report base.
    /// </summary>
    public class RptDaysumAnalysisAppService : Application.Core.BaseReportAppService<RptDaysumAnalysisDTO>
    {
        protected override string GetSumSqlString()
        {
            // Each alias must match a property of RptDaysumAnalysisDTO so the totals row binds; a
            // column left out here stays null in the totals.
            return   @"SUM(init_qty) AS init_qty,
                     SUM(init_amt) AS init_amt,
                     SUM(pi_qty) AS pi_qty,
                     SUM(pi_amt) AS pi_amt,
                     SUM(so_qty) AS so_qty,
                     SUM(so_amt) AS so_amt,
                     SUM(mi_qty) AS mi_qty,
                     SUM(mi_amt) AS mi_amt,
                     SUM(mo_qty) AS mo_qty,
                     SUM(mo_amt) AS mo_amt,
                     SUM(pos_qty) AS pos_qty,
                     SUM(pos_amt) AS pos_amt,
                     SUM(settle_qty) AS settle_qty,
                     SUM(settle_amt) AS settle_amt,
                     SUM(pos_ret_qty) AS pos_ret_qty,
                     SUM(pos_ret_amt) AS pos_ret_amt,
                     SUM(pos_send_qty) AS pos_send_qty,
                     SUM(pos_send_amt) AS pos_send_amt,
                     SUM(oo_qty) AS oo_qty,
                     SUM(oo_amt) AS oo_amt,
                     SUM(avg_cost_amt) AS avg_cost_amt,
                     SUM(avg_profit_amt) AS avg_profit_amt,
                     SUM(cost_change_amt) AS cost_change_amt,
                     SUM(compute_settle_amt) as compute_settle_amt,
                     SUM(sale_total) as sale_total ";
        }

        protected override string GetDefaultSort()
        {
            // The sort is by date, then item, so a multi-day query lists each day's items
            // together.
            return "oper_date asc,item_no asc";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> list = new List<SqlParameter>();

            // With no begin or end date, these wide bounds leave the date range open rather than
            // returning nothing.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);//开始时间
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);//结束时间


            //日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A non-empty string that still converts to null leaves the default bound in
                // place.
                var date = conditions["beginDate"].ToObject<DateTime?>();
                if (date != null)
                    beginDate = (DateTime)date;
            }
            // The begin and end date parameters are always added, even when unset, because the
            // query may refer to them without a check.
            list.Add(new System.Data.SqlClient.SqlParameter("@beginDate", beginDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var date2 = conditions["endDate"].ToObject<DateTime?>();
                if (date2 != null)
                {
                    //判断查询会话日期是否为日结日，如果是，则查询到零点测试，不是，则查询到23：59：59
                    if (DateTime.Compare((DateTime)date2, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = (DateTime)time;
                    }else
                    {
                        // Otherwise the end bound is the last second of that day, e.g. 2024-03-05
                        // becomes 2024-03-05 23:59:59.
                        endDate = ((DateTime)date2).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }

                }
            }
            list.Add(new System.Data.SqlClient.SqlParameter("@endDate", endDate));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % turns each code filter into a prefix match, e.g. "01" matches
                // "01", "0102" and so on; a blank value adds no parameter at all.
                list.Add(new System.Data.SqlClient.SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                list.Add(new System.Data.SqlClient.SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                list.Add(new System.Data.SqlClient.SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                list.Add(new System.Data.SqlClient.SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                list.Add(new System.Data.SqlClient.SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            return list;
        }
    } 
}
