using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Slow-selling report per branch or warehouse; this class only builds the totals, the default
    /// sort and the query parameters from the user's filters.
    /// </summary>
    public class RptBadSaleItemWhAppService : BaseReportAppService<RptBadsaleItemDTO>
    {
        protected override string GetSumSqlString()
        {
            // Every alias here repeats its source column name, so the totals row lines up with the
            // same fields as the detail rows.
            return "SUM(stock_qty) AS stock_qty,SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt,SUM(profit_amt) AS profit_amt";
        }
        protected override string GetDefaultSort()
        {
            // Default order groups rows by branch first and then by item within each branch.
            return @"branch_no,item_no";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time = null)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            // With no begin date, 1900-01-01 stands for an open lower bound, so the date parameter
            // is always supplied.
            DateTime beginDate = new DateTime(1900, 1, 1);
            DateTime endDate = new DateTime(9999, 1, 1);

            // A blank or whitespace-only date is treated the same as no date at all.
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? _1 = conditions["beginDate"].ToObject<DateTime?>();
                if (_1 != null) beginDate = _1.Value;
            }
            // Both date parameters are added on every call, whichever filters are present.
            paramList.Add(new SqlParameter("@as_bdate", beginDate));
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? _2 = conditions["endDate"].ToObject<DateTime?>();
                if (_2 != null)
                {
                    // An end date of today or later, when a cutoff time is passed in, is replaced
                    // by that time instead of end of day.
                    if (DateTime.Compare(_2.Value, System.DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        // Otherwise the end date is stretched to 23:59:59 of that day, e.g.
                        // 2020-03-05 becomes 2020-03-05 23:59:59.
                        endDate = _2.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            paramList.Add(new SqlParameter("@as_edate", endDate));

            // A missing or blank quantity filter becomes 0; a present value that is not a whole
            // number makes Convert.ToInt32 throw.
            if (!conditions.ContainsKey("an_qty") || String.IsNullOrEmpty(conditions["an_qty"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@an_qty", (object)0));
            }
            else
            {
                paramList.Add(new SqlParameter("@an_qty", Convert.ToInt32(conditions["an_qty"])));
            }
            // Unlike the other filters, a blank branch_no is still sent and then becomes "%",
            // which matches every branch.
            if (conditions.ContainsKey("branch_no"))
            {
                string branchno = conditions["branch_no"].ToString().Trim();
                paramList.Add(new SqlParameter("@branch_no", branchno + "%"));
                // The first four characters of the branch number are sent as a second parameter
                // only when the input has at least four characters.
                if (branchno.Length >= 4)
                {
                    paramList.Add(new SqlParameter("@branch_no1", branchno.Substring(0, 4)));
                }
            }
            // Code-like filters get a trailing "%" so they match as prefixes; supcust_no and
            // season_id are sent without it and must match exactly.
            if (conditions.ContainsKey("item_brand") && !String.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !String.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !String.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !String.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !String.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("year_no") && !String.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !String.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            return paramList;
        }
    }
}
