using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// Overstock report: finds slow-moving items within an analysis window, with limits set by an
    /// analysis day count and a quantity.
    /// </summary>
    public class RptOverStockAppService : Core.BaseReportAppService<RptOverStockDTO>
    {
        protected override string GetSumSqlString()
        {
            // The totals row sums stock and the sale and receipt quantities. Dates and text
            // columns are not summed.
            return "SUM(stock_qty) AS stock_qty,SUM(f_sale_qty) AS f_sale_qty,SUM(sale_qty) AS sale_qty,SUM(d_pi_qty) AS d_pi_qty";
        }
        protected override string GetDefaultSort()
        {
            // Default sort is by item number.
            return "item_no";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {

            List<SqlParameter> parameters = new List<SqlParameter>();//参数

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("an_day") && !string.IsNullOrEmpty(conditions["an_day"].ToObject<string>().Trim()))
            {

                // Convert.ToInt32 throws when the day value is not a whole number, so a bad filter
                // fails the request.
                parameters.Add(new SqlParameter("@an_day", Convert.ToInt32(conditions["an_day"].ToObject<string>())));
            }
            else
            {
                // With no day filter, the analysis window defaults to 30 days.
                parameters.Add(new SqlParameter("@an_day", 30));
            }
            if (conditions.ContainsKey("an_qty") && !string.IsNullOrEmpty(conditions["an_qty"].ToObject<string>().Trim()))
            {

                parameters.Add(new SqlParameter("@an_qty", Convert.ToInt32(conditions["an_qty"].ToObject<string>())));
            }
            else
            {
                // With no quantity filter, the quantity threshold defaults to 5.
                parameters.Add(new SqlParameter("@an_qty", 5));
            }




            return parameters;
        }
    }
}
