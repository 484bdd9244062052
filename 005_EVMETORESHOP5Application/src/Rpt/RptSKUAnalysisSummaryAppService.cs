using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 单品销售分析汇总表AppService
    /// </summary>
    public class RptSKUAnalysisSummaryAppService : BaseReportAppService<RptSKUAnalysisSummaryDTO>
    {
        protected override string GetSumSqlString()
        {
            return "SUM(stock_qty) AS stock_qty,SUM(stock_amt) AS stock_amt,SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt,SUM(income_qty) AS income_qty,SUM(income_amt) AS income_amt";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no,item_no";
        }

        /// <summary>
        /// Unlike the season report, the dates and store parameters are always supplied, so the SQL
        /// can refer to them without checks.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> listParams = new List<SqlParameter>();

            // 开始日期
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A string that is not blank but gives no date leaves the default in place.
                DateTime? ret = conditions["beginDate"].ToObject<DateTime?>();
                if (ret.HasValue)
                {
                    beginDate = ret.Value;
                }
            }
            listParams.Add(new SqlParameter("@beginDate", beginDate));

            // 结束日期 
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? ret = conditions["endDate"].ToObject<DateTime?>();
                if (ret.HasValue)
                {
                    // An end date of today or later is capped at the caller's time when one is
                    // passed. Otherwise it is stretched to 23:59:59 so the whole day is included,
                    // e.g. 2-Mar becomes 2-Mar 23:59:59.
                    if (DateTime.Compare(ret.Value, DateTime.Now.Date) >= 0
                        && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = ret.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            listParams.Add(new SqlParameter("@endDate", endDate));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                listParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                // A bare % matches every store when none is chosen.
                listParams.Add(new SqlParameter("@branch_no", "%"));
            }

            // Category and area are added only when given, so the SQL that uses them must handle
            // their absence.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                listParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                listParams.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }

            return listParams;
        }
    }
}
