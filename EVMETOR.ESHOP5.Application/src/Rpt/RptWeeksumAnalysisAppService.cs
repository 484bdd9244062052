/*
 * Weekly analysis report that takes its rows from the daily report's query,
 * RptDaysumAnalysisAppService.RowSql, called with the same conditions and login details, and adds
 * its own summary expression, sort and parameters. GetSumSqlString totals the listed quantity and
 * amount columns, and GetDefaultSort orders by date and then by item. GetParams adds @beginDate
 * and @endDate on every call, but adds the five prefix filters only when their condition is
 * present and not blank.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 分析报表查询AppService
    /// </summary>
    public class RptWeeksumAnalysisAppService : BaseReportAppService<RptWeeksumAnalysisDTO>
    {
        /// <summary>
        /// 行查询：与日统计（同参数、同条件）相同的每门店、每天、每商品的日进销存行
        /// </summary>
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // A new RptDaysumAnalysisAppService is created on each call, so any change to the
            // daily row query also changes the rows of this report.
            return new RptDaysumAnalysisAppService().RowSql(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
        }

        protected override string GetSumSqlString()
        {
            // Only these totals are produced; init_amt2, settle_amt2, nosettle_amt, cost_price,
            // sale_price and purchase_tax from the DTO have no SUM here.
            return @"SUM(init_qty) AS init_qty,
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
                     SUM(cost_change_amt) AS cost_change_amt";
        }

        protected override string GetDefaultSort()
        {
            return "oper_date asc,item_no asc";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();

            #region 查询条件
            // These open-ended defaults mean both date parameters are added on every call,
            // whatever the conditions hold.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            // The ?. guards a JSON null, whose string form is null. If ToObject<DateTime?> still
            // yields null, the default stays in place.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                DateTime? operBegDate = conditions["beginDate"].ToObject<DateTime?>();
                //1.获取起始日期（默认是1900-01-01）
                if (operBegDate != null && operBegDate.HasValue)
                {
                    beginDate = operBegDate.Value;
                }

            }
            parms.Add(new SqlParameter("@beginDate", beginDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()))
            {
                DateTime? operEndDate = conditions["endDate"].ToObject<DateTime?>();
                //2.获取结束日期（默认是9999-01-01）
                if (operEndDate != null && operEndDate.HasValue)
                {
                    // Pushes the chosen end day to its last whole second, so times during that day
                    // still fall inside the range: midnight of a day becomes 23:59:59 of the same
                    // day.
                    endDate = operEndDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
            }

            parms.Add(new SqlParameter("@endDate", endDate));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                // The trailing % turns this into a prefix value: branch code A01 is sent as A01%,
                // which matches any code that begins with it. item_clsno, item_no, sup_no and
                // branch_area below follow the same pattern.
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                parms.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }


            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                parms.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>()?.Trim()))
            {
                parms.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>()?.Trim()))
            {
                parms.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            #endregion

            return parms;
        }

        /// <summary>
        /// 结算日。0 月 1 周 2 天-2表示昨天
        /// </summary>
        public string WeekSettleDay
        {
            get
            {
                // Each get calls ConfigManager.GetDBConfig with the key WeekSettle_Day and "2" as
                // the second argument; this class caches nothing.
                return ConfigManager.GetDBConfig<string>("WeekSettle_Day", "2");
            }
        }
    }
}
