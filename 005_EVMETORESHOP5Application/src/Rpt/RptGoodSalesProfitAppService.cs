using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using System.Dynamic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.Common;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Gross profit report; same parameters and totals as the sales amount report, sorted by
    /// profit.
    /// </summary>
    public class RptGoodSalesProfitAppService : BaseReportAppService<RptGoodSalesProfitDTO>
    {
        protected override string GetSumSqlString()
        {
            // avg_rate totals as total profit over total sales, 0 when sales sum to zero.
            return "SUM(sale_qty) AS sale_qty,SUM(stock_qty) AS stock_qty,SUM(sale_amt) AS sale_amt,SUM(avg_costamt) AS avg_costamt,SUM(avg_profitamt) AS avg_profitamt,(case SUM(sale_amt) when 0 then 0 else SUM(avg_profitamt)/SUM(sale_amt) end) AS avg_rate";
        }

        protected override string GetDefaultSort()
        {
            return "avg_profitamt desc";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var parameters = new List<SqlParameter>();

            DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();

                if (beginDate.HasValue)
                {
                    beginTime = beginDate.Value;
                }

            }

            parameters.Add(new SqlParameter("@beginDate", beginTime));


            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                if (endDate.HasValue)
                {
                    // Today or later with a cut-off time ends at that time; earlier dates end at
                    // 23:59:59.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endTime = time.Value;
                    }
                    else
                    {
                        endTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }

            parameters.Add(new SqlParameter("@endDate", endTime));



            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            // Always added, even when empty, because the SQL is given this name unconditionally.
            parameters.Add(new SqlParameter("@branch_no_ser", conditions.ContainsKey("branch_no") ? conditions["branch_no"].ToObject<string>().Trim() : ""));
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@as_item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }


            return parameters;
        }
    }




}
